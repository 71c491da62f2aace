/*
 * Holds enums shared by the creator. AssetType names the kind of database item a call works on,
 * and ModeType names editor screens and keys MC_FieldMaster's field holders, with EDIT_WEAPON
 * selecting the weapon being edited. FieldType and PropType list further kinds of fields and
 * properties.
 */
namespace GarneNo
{
    /* ----- ES [TYPE DECLARATION] ----- */
    public enum AssetType
    {
        /// <summary>
        /// InitFields also passes UNIT as the asset type for plain weapon value fields.
        /// </summary>
        UNIT, //[BLUEPRINT]
        UNITBASE,
        FACTION,
        WEAPON,
        PROP,
        COMBATMOVE,
        MATERIAL,
        ICON,
        PROJECTILE,
        SOUND,
        FX,
        GOOGLYEYES, // [COSMETICS]
        NONE
    }

    public enum FieldType
    {
        GROUP,
        LIST,
        PROPERTYGROUP,
        VALUE
    }

    public enum ModeType
    {
        MAIN_MENU,
        HOME,
        EDIT_UNIT,
        EDIT_FACTION,
        EDIT_WEAPON,
        EDIT_PROPS,
        EDIT_PROJECTILES,
        HOME_UNITS,
        HOME_FACTIONS,
        HOME_WEAPONS,
        HOME_PROPS,
        HOME_UNITBASES,
        HOME_PROJECTILES
    }

    public enum PropType
    {
        GROUP,
        UNIT,
        UNITBASE,
        WEAPON,
        PROP,
        COMBATMOVE,
        SPRITE,
        EDITTEXT,
        FLOAT,
        INT,
        BOOL,
        VECTOR3,
        FACTION,
        FACTIONUNIT,
        MATERIAL,
        ADD,
        SPACER,
        NAME,
        SOUND,
        PROJECTILE,
        PLAYBUTTON
    }
}
