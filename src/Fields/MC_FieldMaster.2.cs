/*
 * A singleton that owns every field holder, keyed by mode, and tracks the active mode and the
 * selected list entry. Init must run once before use. It gathers field templates from the
 * creator's content panel, creates a list holder and an edit holder for each of five asset
 * families (building only the list holders), and activates the units list. A mode switch hides the
 * old holder, carries the list selection across and shows the new holder. The selected entry's
 * ParamName is parsed into CurrentlySelectedAssetID, which edit holders read when they build on
 * first use.
 */
using System;
using System.Collections.Generic;
using Landfall.TABS;
using GarneNo.Database;
using GarneNo.Helpers;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace GarneNo.Fields {
    public class MC_FieldMaster {
        public static readonly MC_FieldMaster _instance = new MC_FieldMaster();

        public LandfallUnitDatabase db;
        /// <summary>
        /// Keyed by each template's lowercased name, so two children whose names differ only in
        /// case make Add throw.
        /// </summary>
        public Dictionary<string , GameObject> FieldTypes;
        public GameObject ButtonPrefab;
        public Dictionary<ModeType , MC_FieldHolder> FieldHolderList;
        /// <summary>
        /// Can be a list mode or an edit mode; the Get methods map it to the holder they need.
        /// </summary>
        private ModeType CurrentlyActiveMode;
        public MC_UIElement CurrentlySelectedField;

        public DatabaseID CurrentlySelectedAssetID;

        /// <summary>
        /// Private, so _instance is the only instance.
        /// </summary>
        MC_FieldMaster() {
        }

        public void Init() {
            db = LandfallUnitDatabase.GetDatabase();
            InitFieldTypes();
            FieldHolderList = new Dictionary<ModeType , MC_FieldHolder>();
            // Must be set before InitFieldHolders, because each list Build calls SwitchMode, which
            // first hides FieldHolderList[CurrentlyActiveMode]. Units are created first, so that
            // lookup succeeds from the first build on.
            CurrentlyActiveMode = ModeType.HOME_UNITS;
            InitFieldHolders();
            SwitchMode( ModeType.HOME_UNITS );
        }

        void InitFieldTypes() {
            FieldTypes = new Dictionary<string , GameObject>();
            for ( int i = 0; i < MCCreator._instance.ContentPanel.transform.childCount; i++ ) {
                var fieldType = MCCreator._instance.ContentPanel.transform.GetChild( i ).gameObject;
                FieldTypes.Add( fieldType.name.ToLower() , fieldType );
            }
            foreach ( GameObject gObj in FieldTypes.Values ) {
                // Templates are moved out of the content panel onto the canvas and deactivated.
                gObj.transform.SetParent( MCCreator._instance.CreatorCanvas.transform );
                gObj.SetActive( false );
            }
            // Requires a child named "field_name" in any case; otherwise the lookup throws
            // KeyNotFoundException.
            ButtonPrefab = FieldTypes[ "field_name" ];
        }

        void InitFieldHolders() {
            InitFieldHolders( ModeType.HOME_UNITS , ModeType.EDIT_UNIT );
            InitFieldHolders( ModeType.HOME_FACTIONS , ModeType.EDIT_FACTION );
            InitFieldHolders( ModeType.HOME_PROJECTILES , ModeType.EDIT_PROJECTILES );
            InitFieldHolders( ModeType.HOME_WEAPONS , ModeType.EDIT_WEAPON );
            InitFieldHolders( ModeType.HOME_PROPS , ModeType.EDIT_PROPS );
        }
        /// <summary>
        /// The list holder is stored before Build because Build calls SwitchMode, which looks it
        /// up; the edit holder is only constructed here.
        /// </summary>
        void InitFieldHolders( ModeType listMode , ModeType editMode ) {
            FieldHolderList[ listMode ] = new MC_FieldHolder( listMode );
            FieldHolderList[ listMode ].Build();

            FieldHolderList[ editMode ] = new MC_FieldHolder( editMode );
        }

        /// <summary>
        /// The selection always comes from the list holder of the new mode's family, so going from
        /// list to edit keeps the same asset. It is set before the new holder is shown, so an edit
        /// holder that builds on first use reads the current CurrentlySelectedAssetID.
        /// </summary>
        public void SwitchMode( ModeType mode ) {
            FieldHolderList[ CurrentlyActiveMode ].ToggleVisible( false );
            CurrentlyActiveMode = mode;
            UpdateSelectedField( FieldHolderList[ MC_HelperFunctions.ModeTypeToListMode( mode ) ].CurrentlySelectedField );
            FieldHolderList[ CurrentlyActiveMode ].ToggleVisible( true );
        }

        /// <summary>
        /// Clears the old highlight, stores the element on the list holder and here, parses its ID
        /// and highlights it. The element must be non-null because its ParamName is read.
        /// </summary>
        public void UpdateSelectedField( MC_UIElement fieldElement ) {
            SetActiveColor( false );
            GetListFieldHolder().CurrentlySelectedField = fieldElement;
            CurrentlySelectedField = fieldElement;
            CurrentlySelectedAssetID = GetIDFromFieldParamName( CurrentlySelectedField );
            SetActiveColor( true );
        }

        /// <summary>
        /// Removes the selected entry, then SelectFirstField picks the first custom entry or else
        /// the first original one. SelectFirstField ends in SwitchMode, which already updates the
        /// selection and highlight; the next two lines read that result back.
        /// </summary>
        public void DeleteSelectedField() {
            GetListFieldHolder().RemoveItemFromFieldList( CurrentlySelectedAssetID );
            GetListFieldHolder().SelectFirstField( true );
            CurrentlySelectedField = GetListFieldHolder().CurrentlySelectedField;
            CurrentlySelectedAssetID = GetIDFromFieldParamName( CurrentlySelectedField );
        }

        /// <summary>
        /// Lowercases the text to match SearchList, which compares against lowercased display
        /// names.
        /// </summary>
        public void FinderSearch( string txt ) {
            FieldHolderList[ MC_HelperFunctions.ModeTypeToListMode( CurrentlyActiveMode ) ].SearchList( txt.ToLower() );
        }

        public MC_FieldHolder GetActiveFieldHolder() {
            return FieldHolderList[ CurrentlyActiveMode ];
        }

        public MC_FieldHolder GetListFieldHolder() {
            return FieldHolderList[ MC_HelperFunctions.ModeTypeToListMode( CurrentlyActiveMode ) ];
        }
        public MC_FieldHolder GetListFieldHolder( AssetType assetType ) {
            if (MCCreatorController._instance.DebugMode) Debug.Log("+MC_FieldMaster FieldHolderList = " + FieldHolderList);
            return FieldHolderList[ MC_HelperFunctions.AssetTypeToListMode( assetType ) ];
        }

        public MC_FieldHolder GetEditFieldHolder() {
            return FieldHolderList[ MC_HelperFunctions.ModeTypeToEditMode( CurrentlyActiveMode ) ];
        }

        /// <summary>
        /// Highlights the selection in yellow or reverts it to white. Nothing happens when there is
        /// no selection or its field object is gone.
        /// </summary>
        public void SetActiveColor( bool active ) {
            if ( CurrentlySelectedField == null || CurrentlySelectedField.FieldItem.fieldObject == null )
                return;

            if ( active )
                CurrentlySelectedField.SetColor( new Color( 0.83f , 0.82f , 0.28f ) );
            else
                CurrentlySelectedField.SetColor( Color.white , true );
        }

        /// <summary>
        /// Parses ParamName as a mod ID followed by a local ID. Null or empty names, or names whose
        /// first two characters are not an integer, give a default DatabaseID. The rest of the name
        /// must be digits.
        /// </summary>
        public DatabaseID GetIDFromFieldParamName( MC_UIElement field ) {
            int modID = 0;
            int localID = 0;
            if ( field.ParamName == null || field.ParamName == "" || !Int32.TryParse( field.ParamName.Substring( 0 , 2 ) , out modID ) )
                return new DatabaseID();

            // A two-character prefix below -2 means a five-character mod ID. Example: "-5123407"
            // gives -5 from the prefix, then mod ID -5123 and local ID 407. "1042" gives mod ID 10
            // and local ID 42, and a "-2" prefix stays on the two-character path.
            if ( modID < -2 ) {
                modID = Int32.Parse( field.ParamName.Substring( 0 , 5 ) );
                localID = Int32.Parse( field.ParamName.Substring( 5 ) );
            }
            else {
                modID = Int32.Parse( field.ParamName.Substring( 0 , 2 ) );
                localID = Int32.Parse( field.ParamName.Substring( 2 ) );
            }

            return new DatabaseID() { m_modID = modID , m_ID = localID };
        }
    }
}
