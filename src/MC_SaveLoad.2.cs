/*
 * Writes editor-made items to disk as binary files and reads them back. Save looks the item up in
 * MC_DatabaseMaster, converts it with MC_ItemSerializer and writes it with the Sirenix serializer
 * to MC_<asset type>_<display name>.mc. LoadAll reverses that and also loads loose PNG icons as
 * sprites. A renamed or deleted item's old file is moved into the backup folder under a free name
 * rather than removed. Paths come from MCInit and are cached in fields, so Save or LoadAll must
 * run before DeleteSave.
 */
using System;
using Landfall.TABS;
using System.IO;
using Sirenix.Serialization;
using UnityEngine;
using UnityEngine.UI;

using TargetingType = TABS_ENUMS.TargetingType;
using Stats = TABS_ENUMS.Stats;
using ItemType = TABS_ENUMS.ItemType;
using BillyTheKid.Main;
using GarneNo.Database;

namespace GarneNo {
	public class MC_SaveLoad {
        public static readonly MC_SaveLoad _instance = new MC_SaveLoad();


        private LandfallUnitDatabase db;
        private string FileType = ".mc";

        private string SavePath = "";
        private string CustomIconsPath = "";
        private string BackupPath = "";
        

        public void Init(MCInit mcInit) {
            if (MCCreatorController._instance.DebugMode) { Debug.Log("INIT SAVELOAD - " + mcInit); }
            // Init only caches the unit database; the folders are read from MCInit at each Save,
            // LoadAll and backup.
            db = LandfallUnitDatabase.GetDatabase();
        }

        // ----------------------------------------------------------------------------------
        public void Save(DatabaseID itemID, AssetType assetType, string prevName, string newName) {
            if (MCCreatorController._instance.DebugMode) { Debug.Log("MC_SaveLoad.Save - " + assetType.ToString() + " - " + itemID.ToString()); }
            SavePath = MCInit._instance.Path_SaveFiles;

            // Without the save folder, nothing is written and no backup is made.
            if (Directory.Exists(SavePath) == false) {
                return;
            }

            object item = MC_DatabaseMaster._instance.GetItemByGUID(itemID, assetType);
            object serializedObj = MC_ItemSerializer._instance.Serialize(item, assetType);

            // Runs before the write, so on a rename the file under the old name is moved away;
            // with the name unchanged, the new write overwrites the file in place.
            CheckForPreviousSavesAndBackup(prevName, newName, assetType);
            // E.g. a UNIT named Knight is written to MC_UNIT_Knight.mc; LoadAllType finds files by
            // this prefix.
            string itemName = "MC_" + assetType.ToString() + "_" + MC_DatabaseMaster._instance.GetDisplayNameFromGUID(itemID, assetType) + FileType;
            string fullSavePath = Path.Combine(SavePath, itemName);
            byte[] bytes = SerializationUtility.SerializeValue(serializedObj, DataFormat.Binary);
           
            File.WriteAllBytes(fullSavePath, bytes);
        }

        // ----------------------------------------------------------------------------------
        private void CheckForPreviousSavesAndBackup(string prevName, string newName, AssetType assetType) {
            // A rename from "Knight" to "Paladin" moves MC_UNIT_Knight.mc to the backups; Save
            // then writes the new name's file.
            if (prevName != newName) {
                BackupIfExists(prevName, assetType);
            }
        }

        // ----------------------------------------------------------------------------------
        public void DeleteSave(DatabaseID itemID, AssetType assetType) {
            string itemName = MC_DatabaseMaster._instance.GetDisplayNameFromGUID(itemID, assetType);
            BackupIfExists(itemName, assetType);
        }

        // ----------------------------------------------------------------------------------
        private void BackupIfExists(string itemName, AssetType assetType) {
            string item = "MC_" + assetType.ToString() + "_" + itemName + FileType;
            
            // Does nothing when no file exists under that name, e.g. on the first save of a new
            // item.
            if (File.Exists(Path.Combine(SavePath, item))) {
                CopyToBackup(itemName, assetType);
            }
        }

        // ----------------------------------------------------------------------------------
        private void CopyToBackup(string itemName, AssetType assetType) {
            SavePath = MCInit._instance.Path_SaveFiles;
            BackupPath = MCInit._instance.Path_BackupFiles;

            string currentItemPath = Path.Combine(SavePath, "MC_" + assetType.ToString() + "_" + itemName + FileType);
            string backupItemPath = Path.Combine(BackupPath, "MC_" + assetType.ToString() + "_" + itemName + FileType);
            
            // Finds a free backup name by numbering: if MC_UNIT_Knight.mc is taken, it tries
            // MC_UNIT_Knight_1.mc, then _2 and so on, so older backups are kept.
            int i = 1;
            while (File.Exists(backupItemPath)) {
                backupItemPath = Path.Combine(BackupPath, "MC_" + assetType.ToString() + "_" + itemName + "_" + i.ToString() + FileType);
                i++;
            }

            File.Move(currentItemPath, backupItemPath);
        }

        // ----------------------------------------------------------------------------------
		public void LoadAll() {
            SavePath = MCInit._instance.Path_SaveFiles;
            CustomIconsPath = MCInit._instance.Path_CustomIcons;
            
			// Loads each type after the types its saved form refers to: weapons hold projectile
			// IDs, units hold weapon IDs and factions hold unit IDs.
			LoadAllType(AssetType.ICON);
			LoadAllType(AssetType.PROJECTILE);
			LoadAllType(AssetType.WEAPON);
			LoadAllType(AssetType.UNIT);
            LoadAllType(AssetType.FACTION);
        }

        // ----------------------------------------------------------------------------------
		public void LoadAllType(AssetType assetType) {
             
            object savedMasterFile = null;

            // Icons come from their own folder as PNG files rather than from save files; each
            // becomes a sprite registered under a new ID whose mod ID is set to -3000.
            if (assetType == AssetType.ICON) {
                string[] customIconGUIDs = Directory.GetFiles(CustomIconsPath);
                foreach (var iconGUID in customIconGUIDs) {
                    if (iconGUID.EndsWith(".png")) {
                        // LoadImage resizes the texture to the PNG's dimensions before the sprite
                        // is cut from it.
                        Texture2D tex = new Texture2D(2, 2);
                        tex.LoadImage(File.ReadAllBytes(iconGUID));
                        Sprite sprite = Sprite.Create(tex, new Rect(Vector2.zero, new Vector2(tex.width, tex.height)), new Vector2((float)(tex.width / 2), (float)(tex.height / 2)));
                        sprite.name = Path.GetFileName(iconGUID).Substring(0, Path.GetFileName(iconGUID).IndexOf(".") - 1);
                        DatabaseID newID = DatabaseID.NewID();
                        newID.m_modID = -3000;
                        MC_DatabaseMaster._instance.AddItemToDatabase(ref sprite, AssetType.ICON, newID);
                    }
                }
                return;
            }

            // Each call scans the whole save folder and picks files by the prefix Save writes,
            // e.g. MC_WEAPON_; the test looks at the full path, not just the file name.
            string[] savedFilePaths = Directory.GetFiles(SavePath);

            foreach (var path in savedFilePaths) {

                if (assetType == AssetType.PROJECTILE && path.Contains("MC_PROJECTILE_")) {
                    // Each file is decoded into the serialized class for its type and passed to
                    // MC_ItemSerializer along with the asset type.
                    savedMasterFile = SerializationUtility.DeserializeValue<MC_SerializedProjectile>(File.ReadAllBytes(path), DataFormat.Binary);
                    MC_ItemSerializer._instance.DeSerialize(savedMasterFile, assetType);
                }


                if (assetType == AssetType.WEAPON && path.Contains("MC_WEAPON_")) {
                    savedMasterFile = SerializationUtility.DeserializeValue<MC_SerializedWeapon>(File.ReadAllBytes(path), DataFormat.Binary);
                    MC_ItemSerializer._instance.DeSerialize(savedMasterFile, assetType);
                }

                if (assetType == AssetType.UNIT && path.Contains("MC_UNIT_")) {
                    savedMasterFile = SerializationUtility.DeserializeValue<MC_SerializedUnitBlueprint>(File.ReadAllBytes(path), DataFormat.Binary);
                    MC_ItemSerializer._instance.DeSerialize(savedMasterFile, assetType);
                }

                if (assetType == AssetType.FACTION && path.Contains("MC_FACTION_")) {
                    savedMasterFile = SerializationUtility.DeserializeValue<MC_SerializedFaction>(File.ReadAllBytes(path), DataFormat.Binary);
                    MC_ItemSerializer._instance.DeSerialize(savedMasterFile, assetType);
                }
            }
         }
	}
}
