/*
 * Declares the kinds of entries in the editor's field tree and the input widgets a field can use;
 * InitFields tags each entry with one UI_FieldType value.
 */
namespace GarneNo.Fields
{
    public enum UI_ElementType
    {
        GROUP,
        LIST,
        DATA
    }

    public enum UI_FieldType
    {
        SEARCHFIELD,
        EDITTEXT,
        PICKITEM,
        ITEM,
        LISTITEM,
        FLOAT,
        INT,
        BOOL,
        DROPDOWN,
        VECTOR3,
        MATERIAL,
        SPRITE,
        SOUND,
        ADD,
        SPACER,
        TOGGLE,
        HOME_ITEM,
        FACTION_UNIT,
        FACTION_ADDUNIT,
        BUTTON,
        NOTE,
        FACTION_SORT,
        FACTION_COLOR
    }
}
