/*
 * Drives the creator's item workflow through one shared instance: showing the list, starting,
 * finishing or cancelling an edit, and creating, cloning or deleting items. Each method turns the
 * current ModeType into an AssetType, then coordinates the field lists, database lookups, asset
 * handling, saving, the picker and the model viewer. ActiveAsset and ActiveAssetID hold the item
 * being shown or edited, while the field master's CurrentlySelectedAssetID holds the list
 * selection, and most operations end by pointing ActiveAssetID back at that selection. FinishEdit
 * and CancelEdit act on the id that StartEdit read from the prepared asset.
 */
using GarneNo.Assets;
using GarneNo.Database;
using GarneNo.Fields;
using GarneNo.Helpers;
using Landfall.TABS;
using UnityEngine;

namespace GarneNo
{
    public class MCCreatorController
    {
        /// <summary>
        /// The private constructor leaves this as the only instance, and other classes read
        /// DebugMode and CurrentMode through it.
        /// </summary>
        public static readonly MCCreatorController _instance = new MCCreatorController();

        ////////////////////
        // CREATOR_CONTROLLER

        private MCCreatorController() { }

        // Creator Variables:
        //// LandfallDB
        public bool DebugMode = false;
        public LandfallUnitDatabase db;

        // Creator State and params:
        public ModeType CurrentMode;
        private object ActiveAssetUndoData;
        /// <summary>
        /// The item shown in the model viewer or being edited; its real type follows CurrentMode,
        /// which is how the viewer knows to cast it to UnitBlueprint, Faction or GameObject.
        /// </summary>
        public object ActiveAsset;
        /// <summary>
        /// Id of ActiveAsset; during an edit it comes from the prepared asset and is set beside the
        /// selection's id in FinishEdit.
        /// </summary>
        public DatabaseID ActiveAssetID;
        public bool PauseRefresh;
        /// <summary>
        /// Set false by StartEdit and true by Init and FinishEdit.
        /// </summary>
        public bool CurrentAssetSaved;

        // METHODS
        public void Init()
        {
            db = LandfallUnitDatabase.GetDatabase();
            PauseRefresh = false;
            // The creator starts in the unit home list with nothing pending to save.
            CurrentMode = ModeType.HOME_UNITS;
            CurrentAssetSaved = true;
        }

        // Overload for the following
        public void StartList(ModeType mode)
        {
            // SwitchMode runs first because the selected id read on the next line is taken from
            // the field master after the switch.
            MC_FieldMaster._instance.SwitchMode(mode);
            ActiveAssetID = MC_FieldMaster._instance.CurrentlySelectedAssetID;
            ActiveAsset = MC_DatabaseMaster._instance.GetItemByGUID(
                ActiveAssetID,
                MC_HelperFunctions.ModeTypeToAssetType(mode)
                );
            // The viewer reads ActiveAsset, so it is refreshed only after the asset is set; the
            // scroller then brings the selected field into view.
            MCModelViewer._instance.RefreshDisplay();
            MCCreator._instance.MainScroller.ScrollToTarget(MC_FieldMaster._instance.CurrentlySelectedField);
        }

        /// <summary>
        /// Prepares the selected item for editing, binds the edit fields to it and shows it;
        /// CurrentAssetSaved stays false until FinishEdit.
        /// </summary>
        public void StartEdit(ModeType mode)
        {
            AssetType assetType = MC_HelperFunctions.ModeTypeToAssetType(mode);
            CurrentAssetSaved = false;           
            // Each edit starts with its own undo stack, so an undo never reaches into another item.
            MC_Undo.Clear();

            // The id is read back from the asset PrepareForEdit returns rather than reused from
            // the selection, so FinishEdit and CancelEdit can tell the edited asset and the
            // selected one apart.
            ActiveAsset = MC_AssetHandler._instance.PrepareForEdit(
                MC_FieldMaster._instance.CurrentlySelectedAssetID,
                assetType
                );
            ActiveAssetID = MC_DatabaseMaster._instance.GetItemGUID(
                ActiveAsset,
                assetType
                );

            MC_FieldMaster._instance.GetEditFieldHolder().InitWithAsset(ActiveAssetID);

            MC_FieldMaster._instance.SwitchMode(mode);

            MCModelViewer._instance.RefreshDisplay();
        }

        /// <summary>
        /// Commits the edit: the list either gains an entry or the selected item is replaced, then
        /// the item and its dependents are saved and the creator returns to the list mode.
        /// </summary>
        public void FinishEdit()
        {
            AssetType assetType = MC_HelperFunctions.ModeTypeToAssetType(CurrentMode);
            ModeType listMode = MC_HelperFunctions.ModeTypeToListMode(CurrentMode);

            // Both names are read before any replacement, so Save gets the stored item's name as
            // the old one and the edited asset's name as the new one.
            string oldDisplayName = MC_DatabaseMaster._instance.GetDisplayNameFromGUID(
                MC_FieldMaster._instance.CurrentlySelectedAssetID,
                assetType
                );
            string newDisplayName = MC_DatabaseMaster._instance.GetDisplayNameFromGUID(
                ActiveAssetID,
                assetType
                );

            // When the selected id's m_modID is -1 the edited asset gets its own list entry, which
            // becomes the selection; otherwise ReplaceAsset receives the edited id and the
            // selected id, and the selected field is redrawn.
            if (MC_FieldMaster._instance.CurrentlySelectedAssetID.m_modID == -1)
            {
                MC_UIData newField  = MC_FieldMaster._instance.GetListFieldHolder().
                    AddItemToFieldList(newDisplayName, ActiveAssetID);                

                MC_FieldMaster._instance.UpdateSelectedField(newField);
            }
            else
            {
                MC_AssetHandler._instance.ReplaceAsset(
                    ActiveAssetID,
                    MC_FieldMaster._instance.CurrentlySelectedAssetID,
                    assetType
                    );
                MC_FieldMaster._instance.CurrentlySelectedField.Redraw();
            }
            // Whichever branch ran, the selection's id is used from here on for ActiveAssetID,
            // saving and dependents.
            ActiveAssetID = MC_FieldMaster._instance.CurrentlySelectedAssetID;

            MC_SaveLoad._instance.Save(MC_FieldMaster._instance.CurrentlySelectedAssetID,
                assetType,
                oldDisplayName,
                newDisplayName          
                );
            // Assets that use the edited one are saved again, so they carry the change.
            MC_Dependencies.ResaveDependents(MC_FieldMaster._instance.CurrentlySelectedAssetID, assetType);

            CurrentAssetSaved = true;
            MCPicker._instance.RebuildList(assetType);
            MCCreator._instance.CreatorSwitchMode(listMode);
        }

        /// <summary>
        /// Destroys the asset under ActiveAssetID, which StartEdit took from the prepared asset,
        /// then shows the selected item again.
        /// </summary>
        public void CancelEdit()
        {
            AssetType assetType = MC_HelperFunctions.ModeTypeToAssetType(_instance.CurrentMode);
            MC_AssetHandler._instance.DestroyAsset(ActiveAssetID, assetType);

            ActiveAssetID = MC_FieldMaster._instance.CurrentlySelectedAssetID;
            ActiveAsset = MC_DatabaseMaster._instance.GetItemByGUID(
                ActiveAssetID,
                assetType);
        }

        /// <summary>
        /// Creates an item by cloning the first item of the current type, emptying it, naming it
        /// uniquely, listing, selecting and saving it; projectile modes return at once.
        /// </summary>
        public void NewItem()
        {
            AssetType assetType = MC_HelperFunctions.ModeTypeToAssetType(CurrentMode);
            if (assetType == AssetType.PROJECTILE) return;
            // The template is the item at index 0, turned into its id because CloneAsset takes an
            // id.
            ActiveAsset = MC_AssetHandler._instance.CloneAsset(
                MC_DatabaseMaster._instance.GetItemGUID(
                    MC_DatabaseMaster._instance.GetItemByIndex(0, assetType),
                    assetType),
                assetType);

            ActiveAssetID = MC_DatabaseMaster._instance.GetItemGUID(ActiveAsset, assetType);

            MC_FieldMaster._instance.CurrentlySelectedAssetID = ActiveAssetID;

            // Units and other types default to this name and factions to EmptyFaction; either goes
            // through GetUniqueName before it is set.
            string newName = "Blanky";
            if (assetType == AssetType.UNIT)
            {
                // A new unit keeps the template's other settings but has no right-hand weapon and
                // no props.
                UnitBlueprint bp = ((UnitBlueprint)ActiveAsset);
                bp.RightWeapon = null;
                bp.m_propData = new PropItemData[0];
                bp.m_props = new GameObject[0];
                ActiveAsset = bp;
            }
            else if (assetType == AssetType.FACTION)
            {
                newName = "EmptyFaction";
                ((Faction)ActiveAsset).Units = new UnitBlueprint[0];
            }

            newName = MC_DatabaseMaster._instance.GetUniqueName(newName, assetType);
            MC_DatabaseMaster._instance.SetItemName(ActiveAsset, newName, assetType);

            MC_UIData newField = MC_FieldMaster._instance.GetListFieldHolder().
                AddItemToFieldList(newName, ActiveAssetID);

            MC_FieldMaster._instance.UpdateSelectedField(newField);

            // The new name is passed as both the old and the new display name.
            MC_SaveLoad._instance.Save(MC_FieldMaster._instance.CurrentlySelectedAssetID, assetType, newName, newName);

            MCPicker._instance.RebuildList(assetType);
            MCCreator._instance.CreatorSwitchMode(MC_HelperFunctions.ModeTypeToListMode(CurrentMode));
        }

        /// <summary>
        /// Copies the selected item under a unique form of its display name and selects the copy,
        /// then saves and returns to the list mode like NewItem.
        /// </summary>
        public void CloneItem()
        {
            AssetType assetType = MC_HelperFunctions.ModeTypeToAssetType(CurrentMode);

            ActiveAsset = MC_AssetHandler._instance.CloneAsset(MC_FieldMaster._instance.CurrentlySelectedAssetID, assetType);
            ActiveAssetID = MC_DatabaseMaster._instance.GetItemGUID(ActiveAsset, assetType);

            string newDisplayName = MC_DatabaseMaster._instance.GetDisplayNameFromGUID(ActiveAssetID, assetType);
            newDisplayName = MC_DatabaseMaster._instance.GetUniqueName(newDisplayName, assetType);
            MC_DatabaseMaster._instance.SetItemName(ActiveAsset, newDisplayName, assetType);

            MC_UIData newField = MC_FieldMaster._instance.GetListFieldHolder().
                AddItemToFieldList(newDisplayName, ActiveAssetID);

            MC_FieldMaster._instance.UpdateSelectedField(newField);

            MC_SaveLoad._instance.Save(MC_FieldMaster._instance.CurrentlySelectedAssetID, assetType, newDisplayName, newDisplayName);

            MCPicker._instance.RebuildList(assetType);
            MCCreator._instance.CreatorSwitchMode(MC_HelperFunctions.ModeTypeToListMode(CurrentMode));
        }

        /// <summary>
        /// Removes the save file, the unit's faction entries, the asset and its list field in that
        /// order, then shows whatever item is selected afterwards.
        /// </summary>
        public void DeleteAsset()
        {
            ModeType listMode = MC_HelperFunctions.ModeTypeToListMode(CurrentMode);
            AssetType assetType = MC_HelperFunctions.ModeTypeToAssetType(CurrentMode);           
            // Captured before DeleteSelectedField can change the selection.
            DatabaseID idToDelete = MC_FieldMaster._instance.CurrentlySelectedAssetID;

            MC_SaveLoad._instance.DeleteSave(idToDelete, assetType);
            // Custom factions drop the unit from their rosters (and are re-saved) while it still
            // exists to be matched.
            if (assetType == AssetType.UNIT) MC_Dependencies.RemoveUnitFromFactions(idToDelete);
            MC_AssetHandler._instance.DestroyAsset(idToDelete, assetType);
            MC_FieldMaster._instance.DeleteSelectedField();

            ActiveAssetID = MC_FieldMaster._instance.CurrentlySelectedAssetID;
            ActiveAsset = MC_DatabaseMaster._instance.GetItemByGUID(
                MC_FieldMaster._instance.CurrentlySelectedAssetID,
                assetType
                );

            MCPicker._instance.RebuildList(assetType);
            MCCreator._instance.CreatorSwitchMode(listMode);
        }

        /// <summary>
        /// Plays the named effect at the main camera's position through the game's SoundPlayer
        /// service; in DebugMode the camera and sound name are logged first.
        /// </summary>
        public void PlaySound(string sound)
        {
            if (_instance.DebugMode) Debug.Log("PLAYSOUND = " + Camera.main + " - " + sound);
            ServiceLocator.GetService<SoundPlayer>()
                .PlaySoundEffect(sound, 1f, Camera.main.transform.position,
                default(SoundEffectVariations.MaterialType), null, 1f);
        }

        /// <summary>
        /// Copies a GameObject, UnitBlueprint or Faction and returns it as T; any other T returns
        /// default(T) without copying. Unless throwaway is true the copy gets HideFlags.DontSave,
        /// so Unity neither saves it with a scene nor unloads it as an unused asset.
        /// </summary>
        public T gInstantiate<T>(T asset, bool throwaway = false)
        {
            if (typeof(T) == typeof(GameObject))
            {
                GameObject temp = UnityEngine.Object.Instantiate(asset as GameObject);

                if (!throwaway) temp.hideFlags = HideFlags.DontSave;

                return (T)System.Convert.ChangeType(temp, typeof(T));
            }

            if (typeof(T) == typeof(UnitBlueprint))
            {
                UnitBlueprint temp = UnityEngine.Object.Instantiate(asset as UnitBlueprint);

                if (!throwaway) temp.hideFlags = HideFlags.DontSave;

                return (T)System.Convert.ChangeType(temp, typeof(T));
            }

            if (typeof(T) == typeof(Faction))
            {
                Faction temp = UnityEngine.Object.Instantiate(asset as Faction);

                if (!throwaway) temp.hideFlags = HideFlags.DontSave;

                return (T)System.Convert.ChangeType(temp, typeof(T));
            }

            return default(T);
        }
    }
}
