/*
 * A single shared instance coordinates the creator's field panels. Init first takes every child of
 * the content panel as a field template, keyed by its lower-cased name. It moves those templates
 * onto the creator canvas and hides them. It then creates one holder per list mode and one per
 * edit mode, and builds the list holders at once. SwitchMode hides the holder of the current mode,
 * shows the holder of the new one, and restores the selection kept by the matching list holder.
 * The selected field is stored both here and on the list holder, with its asset ID decoded from
 * the field's param name. Init must run before any other member is used.
 */
using System.Collections.Generic;
using UnityEngine;
using GarneNo.Helpers;

using TABS.UnitEditor;
using Landfall.TABS;
using Landfall.TABS.AI.Components;
using Landfall.Modding;
using Landfall.TABS.AI;

namespace GarneNo.Fields
{
    public class MC_FieldMaster
    {
        /// <summary>
        /// Created when the type is first used; the private constructor keeps this the only
        /// instance. The instance is unusable until Init has run.
        /// </summary>
        public static readonly MC_FieldMaster _instance = new MC_FieldMaster();

        public LandfallUnitDatabase db;

        /// <summary>
        /// Keys are lower-cased names of the content panel's children. "field_name" must be among
        /// them, because the button prefab is taken from that entry.
        /// </summary>
        public Dictionary<string, GameObject> FieldTypes;
        public GameObject ButtonPrefab;
        /// <summary>
        /// Holds both the list-mode and edit-mode holders, each keyed by its own mode.
        /// </summary>
        public Dictionary<ModeType, MC_FieldHolder> FieldHolderList;
        /// <summary>
        /// Starts unset, so Init assigns it before SwitchMode reads it.
        /// </summary>
        private ModeType CurrentlyActiveMode;

        public MC_UIElement CurrentlySelectedField;
        public DatabaseID CurrentlySelectedAssetID;

        private MC_FieldMaster() { }

        
        public void Init()
        {
            this.db = MC_Compat.LegacyDb();
            InitFieldTypes();
            this.FieldHolderList = new Dictionary<ModeType, MC_FieldHolder>();
            // SwitchMode begins by hiding the holder for the current mode, so this key must
            // already exist once the holders are built.
            this.CurrentlyActiveMode = ModeType.HOME_UNITS;
            InitFieldHolders();

            SwitchMode(ModeType.HOME_UNITS);
        }

        private void InitFieldTypes()
        {
            if (MCCreatorController._instance.DebugMode) { Debug.Log("MC_FieldMaster.InitFieldTypes.."); }
            this.FieldTypes = new Dictionary<string, GameObject>();

            // Templates are only collected here and reparented in the second loop. Reparenting
            // inside this loop would shrink childCount and shift the indices, so every other child
            // would be skipped.
            for (int i = 0; i < MCCreator._instance.ContentPanel.transform.childCount; i++)
            {
                var child = MCCreator._instance.ContentPanel.transform.GetChild(i).gameObject;
                if (MCCreatorController._instance.DebugMode) { Debug.Log("MC_FieldMaster.InitFieldTypes ADDING TYPE - " + child.name.ToLowerInvariant()); }
                // Add throws on a duplicate key, so two children whose names differ only in letter
                // case make Init fail.
                this.FieldTypes.Add(child.name.ToLowerInvariant(), child);
            }

            foreach (var fieldType in this.FieldTypes.Values)
            {
                fieldType.transform.SetParent(MCCreator._instance.CreatorCanvas.transform);
                fieldType.SetActive(false);
            }
            // Throws KeyNotFoundException if no child is named "field_name" in any casing.
            this.ButtonPrefab = this.FieldTypes["field_name"];
        }

        private void InitFieldHolders()
        {
            InitFieldHolders(ModeType.HOME_UNITS, ModeType.EDIT_UNIT);
            InitFieldHolders(ModeType.HOME_FACTIONS, ModeType.EDIT_FACTION);
            InitFieldHolders(ModeType.HOME_PROJECTILES, ModeType.EDIT_PROJECTILES);
            InitFieldHolders(ModeType.HOME_WEAPONS, ModeType.EDIT_WEAPON);
            InitFieldHolders(ModeType.HOME_PROPS, ModeType.EDIT_PROPS);
        }

        /// <summary>
        /// Only the list holder is built here; the edit holder is constructed and left unbuilt.
        /// </summary>
        private void InitFieldHolders(ModeType listMode, ModeType editMode)
        {
            this.FieldHolderList[listMode] = new MC_FieldHolder(listMode);
            this.FieldHolderList[listMode].Build();
            this.FieldHolderList[editMode] = new MC_FieldHolder(editMode); 
        }

        public void SwitchMode(ModeType mode)
        {
            // The old holder is hidden before the mode changes, because the lookup depends on
            // CurrentlyActiveMode.
            this.FieldHolderList[this.CurrentlyActiveMode].ToggleVisible(false);
            this.CurrentlyActiveMode = mode;
            // The selection comes from the holder found through ModeTypeToListMode of the new
            // mode, so the list and edit modes of a pair share one selected field.
            UpdateSelectedField(this.FieldHolderList[this.CurrentlyActiveMode.ModeTypeToListMode()].CurrentlySelectedField);  
            this.FieldHolderList[this.CurrentlyActiveMode].ToggleVisible(true);
        }

        public void UpdateSelectedField(MC_UIElement fieldElement)
        {
            // Removes the highlight from the old selection before it is replaced. The new one is
            // highlighted after its ID is decoded.
            this.SetActiveColor(false);
            GetListFieldHolder().CurrentlySelectedField = fieldElement;
            this.CurrentlySelectedField = fieldElement;
            // fieldElement must not be null, since decoding reads its ParamName.
            this.CurrentlySelectedAssetID = GetIDFromFieldParamName(this.CurrentlySelectedField);
            this.SetActiveColor(true);
        }

        public void DeleteSelectedField()
        {
            // Removal goes by the stored asset ID, not by the field object. The list holder then
            // chooses a new first field, and its choice is copied back here.
            GetListFieldHolder().RemoveItemFromFieldList(this.CurrentlySelectedAssetID);
            GetListFieldHolder().SelectFirstField(true);
            this.CurrentlySelectedField = GetListFieldHolder().CurrentlySelectedField;
            this.CurrentlySelectedAssetID = GetIDFromFieldParamName(this.CurrentlySelectedField);
        }

        public void FinderSearch(string txt)
        {
            // Search text is lower-cased before it reaches the list holder.
            FieldHolderList[this.CurrentlyActiveMode.ModeTypeToListMode()].SearchList(txt.ToLowerInvariant());
        }

        // Null where the holder is missing (before Init); the callers test for it.
        private MC_FieldHolder Holder(ModeType mode)
        {
            MC_FieldHolder holder = null;
            this.FieldHolderList?.TryGetValue(mode, out holder);
            return holder;
        }

        /// <summary>
        /// Unlike Holder, this indexer throws KeyNotFoundException before Init or for a mode with
        /// no holder.
        /// </summary>
        public MC_FieldHolder GetActiveFieldHolder()
        {
            return this.FieldHolderList[this.CurrentlyActiveMode];
        }

        public MC_FieldHolder GetListFieldHolder() // used when you need a list
        {
            return Holder(this.CurrentlyActiveMode.ModeTypeToListMode());
        }

        public MC_FieldHolder GetListFieldHolder(AssetType assetType)
        {
            if (MCCreatorController._instance.DebugMode) { Debug.Log("+MC_FieldMaster FieldHolderList = " + this.FieldHolderList?.ToString()); }
            return Holder(assetType.AssetTypeToListMode());
        }

        public MC_FieldHolder GetEditFieldHolder()
        {
            return Holder(this.CurrentlyActiveMode.ModeTypeToEditMode());
        }

        public void SetActiveColor(bool active)
        {
            // Nothing happens when no field is selected or when its UI object is gone.
            if (this.CurrentlySelectedField != null && this.CurrentlySelectedField.FieldItem.fieldObject != null)
            {
                if (active)
                {
                    // Highlight colour for the selected row; clearing it uses white.
                    this.CurrentlySelectedField.SetColor(new Color(0.83f, 0.82f, 0.28f));
                }
                else
                {
                    this.CurrentlySelectedField.SetColor(Color.white, true);
                }
            }
        }

        /// <summary>
        /// The field's ParamName holds the encoded ID; a null field throws here.
        /// </summary>
        public DatabaseID GetIDFromFieldParamName(MC_UIElement field)
        {
            return MC_Compat.DecodeID(field.ParamName);
        }
    }
}
