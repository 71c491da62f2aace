/*
 * Builds and keeps the tree of UI fields for one creator mode: either a searchable list of assets
 * split into custom and original groups, or an edit form that an asset handler supplies.
 * MC_FieldMaster makes one holder for each list mode and one for each edit mode. List holders are
 * built at once through Build(). Edit holders are built through Build(DatabaseID) the first time
 * ToggleVisible finds them unbuilt. Each list entry stores its asset ID string as ParamName, and
 * MC_FieldMaster parses that back into a DatabaseID. CurrentlySelectedField holds this holder's
 * selection, and the field master both writes and reads it when modes switch.
 */
using System;
using System.Collections.Generic;
using Landfall.TABS;
using GarneNo.Assets;
using GarneNo.Database;
using GarneNo.Helpers;
using UnityEngine;

namespace GarneNo.Fields {
    public class MC_FieldHolder {
        public MC_UIElement CurrentlySelectedField;
        private MC_FieldHolder ThisRef;
        public MC_UIGroup RootField;
        public MC_UIGroup CustomGroup;
        public MC_UIGroup OriginalGroup;
        /// <summary>
        /// Set only by Build(DatabaseID) and InitWithAsset, so a holder built with Build() leaves
        /// it unset.
        /// </summary>
        public object AssetItem;
        public ModeType modeType;
        public AssetType assetType;
        public MC_FieldHolder( ModeType mode ) {
            modeType = mode;
            // Derived from the mode, so a list holder and an edit holder of the same family share
            // one asset type, and that type picks the handler and the display names.
            assetType = MC_HelperFunctions.ModeTypeToAssetType( modeType );

            ThisRef = this;
        }
        /// <summary>
        /// Destroys any earlier tree, then makes an unnamed root whose first child is the search
        /// field, followed by the groups that BuildListFields fills.
        /// </summary>
        public void Build() {
            if ( RootField != null )
                RootField.Destroy();

            RootField = new MC_UIGroup( "" , "" , false , false );
            // Resetting both groups makes the first AddItemToFieldList call create fresh groups
            // under the new root instead of adding to groups of the destroyed tree.
            CustomGroup = null;
            OriginalGroup = null;
            RootField.AddData( UI_FieldType.SEARCHFIELD , "" , "" , assetType , false , true );

            BuildListFields();

            // This needs at least one listed item and a non-empty original group, because
            // OriginalGroup stays null until an item is added.
            CurrentlySelectedField = OriginalGroup.ChildList[ 0 ];
            // Runs after InitFieldHolders has stored this holder in FieldHolderList, since
            // SwitchMode looks this mode up there and reads this holder's selection.
            MC_FieldMaster._instance.SwitchMode( modeType );
        }
        /// <summary>
        /// Looks up the asset and records its ID, object and mode on MCCreatorController. It then
        /// replaces the tree with the form returned by BuildEditFields.
        /// </summary>
        public void Build( DatabaseID assetID ) {
            AssetItem = MC_DatabaseMaster._instance.GetItemByGUID( assetID , assetType );
            MCCreatorController._instance.ActiveAssetID = assetID;
            MCCreatorController._instance.ActiveAsset = AssetItem;
            MCCreatorController._instance.CurrentMode = modeType;

            if ( RootField != null )
                RootField.Destroy();

            RootField = BuildEditFields();
            // BuildEditFields returns null for any asset type outside its four branches. In that
            // case nothing is drawn, RootField stays null, and the next ToggleVisible tries the
            // build again.
            if ( RootField == null )
                return;

            // While the flag is set, DataToAsset skips MCModelViewer.RefreshDisplay, so values
            // written during the redraw do not refresh the model one by one.
            MCCreatorController._instance.PauseRefresh = true;
            RootField.Redraw();
            MCCreatorController._instance.PauseRefresh = false;
        }
        /// <summary>
        /// Walks the database list that matches the list mode and adds one entry per asset, keyed
        /// by its GUID. Null entries are skipped in the unit, faction, prop and weapon branches;
        /// modes with no branch add nothing.
        /// </summary>
        public void BuildListFields() {
            if ( modeType == ModeType.HOME_UNITS )
                foreach ( IDatabaseEntity unitBP in MC_DatabaseMaster._instance.db.UnitList ) {
                    // A hard cast: an entry that is not a UnitBlueprint throws here, and the null
                    // check below only filters out null entries.
                    UnitBlueprint unitAsset = (UnitBlueprint) unitBP;
                    if ( unitAsset != null )
                        AddItemToFieldList( MC_DatabaseMaster._instance.GetDisplayNameFromItem( unitAsset , AssetType.UNIT ) , unitAsset.Entity.GUID );
                }
            else if ( modeType == ModeType.HOME_FACTIONS )
                foreach ( IDatabaseEntity factionEnt in MC_DatabaseMaster._instance.db.FactionList ) {
                    Faction factionAsset = (Faction) factionEnt;
                    if ( factionAsset != null )
                        AddItemToFieldList( MC_DatabaseMaster._instance.GetDisplayNameFromItem( factionAsset , AssetType.FACTION ) , factionAsset.Entity.GUID );
                }
            else if ( modeType == ModeType.HOME_PROPS )
                foreach ( GameObject propGO in MC_DatabaseMaster._instance.db.CharacterPropList ) {
                    // The GUID is read from the PropItem component, so each prop object must carry
                    // one.
                    if ( propGO != null )
                        AddItemToFieldList( MC_DatabaseMaster._instance.GetDisplayNameFromItem( propGO , AssetType.PROP ) , propGO.GetComponent<PropItem>().Entity.GUID );
                }
            else if ( modeType == ModeType.HOME_WEAPONS )
                foreach ( GameObject weaponGO in MC_DatabaseMaster._instance.db.WeaponList ) {
                    if ( weaponGO != null )
                        AddItemToFieldList( MC_DatabaseMaster._instance.GetDisplayNameFromItem( weaponGO , AssetType.WEAPON ) , weaponGO.GetComponent<WeaponItem>().Entity.GUID );
                }
            else if ( modeType == ModeType.HOME_PROJECTILES )
                foreach ( ProjectileEntity projEnt in MC_DatabaseMaster._instance.db.GetProjectiles() ) {
                    AddItemToFieldList( MC_DatabaseMaster._instance.GetDisplayNameFromItem( projEnt.gameObject , AssetType.PROJECTILE ) , projEnt.Entity.GUID );
                }
        }
        /// <summary>
        /// Dispatches on assetType to the singleton handler for that type, whose InitFields returns
        /// the root group of the form.
        /// </summary>
        public MC_UIGroup BuildEditFields() {
            if ( assetType == AssetType.UNIT )
                return MC_AssetHandler_Unit._instance.InitFields();
            else if ( assetType == AssetType.FACTION )
                return MC_AssetHandler_Faction._instance.InitFields();
            else if ( assetType == AssetType.WEAPON )
                return MC_AssetHandler_Weapon._instance.InitFields();
            else if ( assetType == AssetType.PROJECTILE )
                return MC_AssetHandler_Projectile._instance.InitFields();

            return null;
        }
        /// <summary>
        /// Returns the new entry after placing it as the last child of its group in the shared
        /// transform hierarchy.
        /// </summary>
        public MC_UIData AddItemToFieldList( string itemName , DatabaseID id ) {
            var CustomGroupItemCount = 0;
            var OriginalGroupItemCount = 0;
            // Both groups are created together on the first call after Build resets them. The
            // header text follows the mode: HOME_WEAPONS gives "CUSTOM WEAPONS" and "ORIGINAL
            // WEAPONS", and an unlisted mode gives an empty suffix.
            if ( CustomGroup == null ) {
                string editType = "";
                if ( modeType == ModeType.HOME_UNITS )
                    editType = "UNITS";
                else if ( modeType == ModeType.HOME_FACTIONS )
                    editType = "FACTIONS";
                else if ( modeType == ModeType.HOME_PROPS )
                    editType = "PROPS";
                else if ( modeType == ModeType.HOME_WEAPONS )
                    editType = "WEAPONS";
                else if ( modeType == ModeType.HOME_PROJECTILES )
                    editType = "PROJECTILES";

                CustomGroup = RootField.AddGroup( "" , $"CUSTOM {editType}" , true , true );
                OriginalGroup = RootField.AddGroup( "" , $"ORIGINAL {editType}" , true , true );
            }

            // The target index is the header's sibling index plus the current child count plus
            // one. Example: a header at index 1 with 3 entries at 2, 3 and 4 puts the new entry at
            // 5. GetSiblingIndex is read live, so a header that was pushed down by earlier inserts
            // is still handled.
            CustomGroupItemCount = CustomGroup.FieldItem.fieldObject.transform.GetSiblingIndex() + CustomGroup.ChildList.Count + 1;
            OriginalGroupItemCount = OriginalGroup.FieldItem.fieldObject.transform.GetSiblingIndex() + OriginalGroup.ChildList.Count + 1;

            // IsVanilla decides the group: non-vanilla IDs go to the custom group, all others to
            // the original group.
            var customField = !MC_DatabaseMaster._instance.IsVanilla( id );
            MC_UIData listField = null;

            if ( customField ) {
                // ParamName is the ID's string form, which GetIDFromFieldParamName parses back.
                // The two formats must stay in step.
                listField = CustomGroup.AddData( UI_FieldType.HOME_ITEM , $"{id.ToString()}" , itemName , assetType );
                listField.FieldItem.fieldObject.transform.SetSiblingIndex( CustomGroupItemCount );
            }
            else {
                listField = OriginalGroup.AddData( UI_FieldType.HOME_ITEM , $"{id.ToString()}" , itemName , assetType );
                listField.FieldItem.fieldObject.transform.SetSiblingIndex( OriginalGroupItemCount );
            }

            return listField;
        }

        /// <summary>
        /// Removes CurrentlySelectedField, not an entry looked up by id; the id only chooses the
        /// group through m_modID &lt;= -2. Callers must pass the selected entry's ID, as
        /// DeleteSelectedField does. DestroyImmediate removes its object at once instead of at
        /// frame end.
        /// </summary>
        public void RemoveItemFromFieldList( DatabaseID id ) {
            if ( id.m_modID <= -2 ) {
                CustomGroup.ChildList.Remove( CurrentlySelectedField );
                GameObject.DestroyImmediate( CurrentlySelectedField.FieldItem.fieldObject.gameObject );
            }
            else {
                OriginalGroup.ChildList.Remove( CurrentlySelectedField );
                GameObject.DestroyImmediate( CurrentlySelectedField.FieldItem.fieldObject.gameObject );
            }
        }

        /// <summary>
        /// Looks up the asset and runs Build(assetID) with refresh paused. Build clears the flag
        /// itself after its redraw, so the outer pair adds no cover beyond that point.
        /// </summary>
        public void InitWithAsset( DatabaseID assetID ) {
            AssetItem = MC_DatabaseMaster._instance.GetItemByGUID( assetID , assetType );
            MCCreatorController._instance.PauseRefresh = true;
            Build( assetID );
            MCCreatorController._instance.PauseRefresh = false;
        }

        /// <summary>
        /// Edit holders are built on first use from the field master's selected asset ID; a hide
        /// call can trigger that build too. The null-conditional call covers a build that produced
        /// no form.
        /// </summary>
        public void ToggleVisible( bool visible ) {
            if ( MC_HelperFunctions.IsEditMode(modeType) && RootField == null )
                Build(MC_FieldMaster._instance.CurrentlySelectedAssetID);

            RootField?.SetVisible( visible );
        }

        /// <summary>
        /// With true, the first custom entry is preferred and the first original entry is the
        /// fallback; with false, the first original entry is always taken. Either path needs a
        /// non-empty original group when it falls through to it.
        /// </summary>
        public void SelectFirstField( bool CustomListOrOriginalList ) {
            if ( CustomListOrOriginalList ) {
                if ( CustomGroup.ChildList.Count > 0 )
                    CurrentlySelectedField = CustomGroup.ChildList[ 0 ];
                else
                    CurrentlySelectedField = OriginalGroup.ChildList[ 0 ];
            }
            else
                CurrentlySelectedField = OriginalGroup.ChildList[ 0 ];

            // SwitchMode passes the new selection on to the field master, which updates its ID and
            // highlight.
            MC_FieldMaster._instance.SwitchMode( modeType );
        }

        /// <summary>
        /// Shows entries whose lowercased display name contains txt and hides the rest, in both
        /// groups. txt is expected lowercase already, as FinderSearch supplies it, and an empty
        /// string shows every entry.
        /// </summary>
        public void SearchList( string txt ) {
            foreach ( MC_UIElement curField in CustomGroup.ChildList ) {
                if ( curField.DisplayName.ToLower().Contains( txt ) )
                    curField.SetVisible( true );
                else
                    curField.SetVisible( false );
            }
            
            foreach ( MC_UIElement curField in OriginalGroup.ChildList ) {
                if ( curField.DisplayName.ToLower().Contains( txt ) )
                    curField.SetVisible( true );
                else
                    curField.SetVisible( false );
            }
        }
    }
}
