/*
 * Turns database items into JSON .mc files in SavedFiles and reads them back. Save looks the item
 * up by ID, has MC_ItemSerializer turn it into its serialized form, moves the file of an old name
 * aside, keeps a history copy of the current file, writes the new one and then mirrors SavedFiles
 * through MC_SaveGuard. LoadAll goes through icons, projectiles, weapons, units and factions in
 * that order, then asks MC_UnitRefs to retry. Deleting moves the file into BackupFiles and drops
 * its mirror copy. The folder paths sit in fields that Save, LoadAll, LoadOne and CopyToBackup
 * refresh from MCInit, and DeleteSave uses SavePath as one of those calls last left it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Landfall.TABS;
using GarneNo.Database;
using Sirenix.Serialization;
using UnityEngine;

namespace GarneNo
{
	// Loads and saves units. A failed load is logged, skipped and kept for the editor to show.
	public class MC_SaveLoad
	{
		public void Init(MCInit mcInit)
		{
			if (MCCreatorController._instance.DebugMode) {
				MC_Log.Info("INIT SAVELOAD - " + ((mcInit != null) ? mcInit.ToString() : null));
			}
			this.db = MC_Compat.LegacyDb();
		}

		// Write the file to a .tmp first, then copy it over the save, so a failed write never leaves a
		// truncated save. Also keeps the previous save as a timestamped copy under BackupFiles/History.
		public void Save(DatabaseID itemID, AssetType assetType, string prevName, string newName)
		{
			if (MCCreatorController._instance.DebugMode) {
				MC_Log.Info("MC_SaveLoad.Save - " + assetType.ToString() + " - " + itemID.ToString());
			}
			this.SavePath = MCInit._instance.Path_SaveFiles;
			// With no SavedFiles folder nothing is written and nothing is mirrored.
			if (!Directory.Exists(this.SavePath)) {
				return;
			}
			object obj = MC_DatabaseMaster._instance.GetItemByGUID(itemID, assetType);
			object obj2 = MC_ItemSerializer._instance.Serialize(obj, assetType);
			// This runs before the new file is written, so a renamed item's old file is moved to
			// BackupFiles and not left next to the new one.
			this.CheckForPreviousSavesAndBackup(prevName, newName, assetType);
			// The name comes from the item's current display name, not from newName: a unit shown
			// as Knight saves to MC_UNIT_Knight.mc.
			string text = "MC_" + assetType.ToString() + "_" + MC_DatabaseMaster._instance.GetDisplayNameFromGUID(itemID, assetType) + this.FileType;
			string text2 = Path.Combine(this.SavePath, text);
			byte[] value = SerializationUtility.SerializeValue<object>(obj2, DataFormat.JSON);
			// This runs before the write, so the history copy holds the previous contents.
			this.KeepHistory(text2);
			string text3 = text2 + ".tmp";
			File.WriteAllBytes(text3, value);
			// If the write or the copy throws, the exception goes to the caller and the mirror
			// step below does not run.
			File.Copy(text3, text2, true);
			File.Delete(text3);
			// Units live in SavedFiles, which a mod update replaces; keep a copy outside the game folder.
			MC_SaveGuard.Mirror(this.SavePath);
		}

		// Copy the current file to BackupFiles/History (keeps the last 5 per unit) so a fumbled edit or a
		// save that went wrong can be dug out from outside the game.
		private void KeepHistory(string savePath)
		{
			try {
				if (!File.Exists(savePath)) {
					return;
				}
				string text = Path.Combine(MCInit._instance.Path_BackupFiles, "History");
				Directory.CreateDirectory(text);
				string text2 = Path.GetFileNameWithoutExtension(savePath);
				// The stamp is local time to the second, so two saves within one second share a
				// history file and the later one overwrites it.
				File.Copy(savePath, Path.Combine(text, text2 + "_" + DateTime.Now.ToString("yyyyMMdd_HHmmss") + this.FileType), true);
				string[] files = Directory.GetFiles(text, text2 + "_????????_??????" + this.FileType);
				// ordinal: the timestamps sort oldest first
				Array.Sort<string>(files, StringComparer.Ordinal);
				// The list includes the copy just made. With 7 matches, indices 0 and 1 are
				// deleted and the newest 5 remain.
				for (int i = 0; i < files.Length - 5; i++) {
					File.Delete(files[i]);
				}
			} catch (Exception ex) {
				// A history failure is only logged, and Save goes on to write the file.
				Debug.LogWarning("UC++ : could not keep save history: " + ex.Message);
			}
		}

		public void DeleteSave(DatabaseID itemID, AssetType assetType)
		{
			// The file to move aside is found by the item's current display name.
			string displayNameFromGUID = MC_DatabaseMaster._instance.GetDisplayNameFromGUID(itemID, assetType);
			this.BackupIfExists(displayNameFromGUID, assetType);
		}

		public void LoadAll()
		{
			this.SavePath = MCInit._instance.Path_SaveFiles;
			this.CustomIconsPath = MCInit._instance.Path_CustomIcons;
			this.LoadAllType(AssetType.ICON);
			this.LoadAllType(AssetType.PROJECTILE);
			this.LoadAllType(AssetType.WEAPON);
			this.LoadAllType(AssetType.UNIT);
			this.LoadAllType(AssetType.FACTION);
			// This runs once, after all five types have been tried.
			MC_UnitRefs.Retry("after loading the saves", true);
		}

		public void LoadAllType(AssetType assetType)
		{
			// icons load from CustomIcons, everything else from SavedFiles
			string[] array = Directory.GetFiles(assetType == AssetType.ICON ? this.CustomIconsPath : this.SavePath);
			string text = "MC_" + assetType.ToString() + "_";
			foreach (string text2 in array) {
				try {
					// Every file in the folder is passed in, and LoadType ignores names it does
					// not handle.
					this.LoadType(assetType, text2);
				} catch (Exception ex) {
					Debug.LogError("UC++ : could not load " + Path.GetFileName(text2) + " - skipped. " + ((ex != null) ? ex.ToString() : null));
					// A SavedFiles file without this type's prefix that throws is still logged,
					// but it is not listed for the editor.
					if (assetType == AssetType.ICON || Path.GetFileName(text2).StartsWith(text)) {
						MC_SaveLoad.FailedLoads.Add(Path.GetFileName(text2) + "  (" + ex.GetType().Name + ": " + ex.Message + ")");
					}
				}
			}
		}

		public void LoadOne(AssetType assetType, string filePath)
		{
			this.SavePath = MCInit._instance.Path_SaveFiles;
			this.CustomIconsPath = MCInit._instance.Path_CustomIcons;
			this.LoadType(assetType, filePath);
		}

		private void LoadType(AssetType assetType, string filePath)
		{
			switch (assetType) {
			case AssetType.ICON:
				// Icon files that are not .png are passed over without a message.
				if (filePath.EndsWith(".png")) {
					Texture2D texture2D = new Texture2D(2, 2);
					ImageConversion.LoadImage(texture2D, File.ReadAllBytes(filePath));
					Sprite sprite = Sprite.Create(texture2D, new Rect(Vector2.zero, new Vector2((float)texture2D.width, (float)texture2D.height)), new Vector2((float)(texture2D.width / 2), (float)(texture2D.height / 2)));
					string text = Path.GetFileName(filePath);
					sprite.name = text.Substring(0, text.IndexOf(".") - 1);
					DatabaseID databaseID = DatabaseID.NewID();
					databaseID.m_modID = -3000;
					MC_DatabaseMaster._instance.AddItemToDatabase<Sprite>(ref sprite, AssetType.ICON, databaseID);
				}
				return;
			case AssetType.PROJECTILE:
				if (filePath.Contains("MC_PROJECTILE_")) {
					MC_ItemSerializer._instance.DeSerialize(SerializationUtility.DeserializeValue<MC_SerializedProjectile>(File.ReadAllBytes(filePath), DataFormat.JSON), assetType);
				}
				break;
			}
			// Weapons, units and factions are not handled by the switch and fall through to these
			// checks, which test the full path for the prefix.
			if (assetType == AssetType.WEAPON && filePath.Contains("MC_WEAPON_")) {
				MC_SerializedWeapon data = SerializationUtility.DeserializeValue<MC_SerializedWeapon>(File.ReadAllBytes(filePath), DataFormat.JSON);
				MC_ItemSerializer._instance.DeSerialize(data, assetType);
			}
			if (assetType == AssetType.UNIT && filePath.Contains("MC_UNIT_")) {
				MC_SerializedUnitBlueprint data2 = SerializationUtility.DeserializeValue<MC_SerializedUnitBlueprint>(File.ReadAllBytes(filePath), DataFormat.JSON);
				MC_ItemSerializer._instance.DeSerialize(data2, assetType);
			}
			if (assetType == AssetType.FACTION && filePath.Contains("MC_FACTION_")) {
				MC_SerializedFaction data3 = SerializationUtility.DeserializeValue<MC_SerializedFaction>(File.ReadAllBytes(filePath), DataFormat.JSON);
				MC_ItemSerializer._instance.DeSerialize(data3, assetType);
			}
		}

		private void CheckForPreviousSavesAndBackup(string prevName, string newName, AssetType assetType)
		{
			// rename: the old file must go, otherwise the unit exists under two names on the next load
			if (prevName != newName) {
				this.BackupIfExists(prevName, assetType);
			}
		}

		private void BackupIfExists(string itemName, AssetType assetType)
		{
			// The name is built the same way as in Save, so it finds the file Save wrote for that
			// item.
			string text = "MC_" + assetType.ToString() + "_" + itemName + this.FileType;
			string text2 = Path.Combine(this.SavePath, text);
			if (File.Exists(text2)) {
				this.CopyToBackup(itemName, assetType);
			}
		}

		private void CopyToBackup(string itemName, AssetType assetType)
		{
			// Both paths are read fresh here, so a move never uses an outdated folder.
			this.SavePath = MCInit._instance.Path_SaveFiles;
			this.BackupPath = MCInit._instance.Path_BackupFiles;
			string path = Path.Combine(this.SavePath, "MC_" + assetType.ToString() + "_" + itemName + this.FileType);
			string path2 = Path.Combine(this.BackupPath, "MC_" + assetType.ToString() + "_" + itemName + this.FileType);
			int num = 1;
			// Example: with MC_UNIT_Knight.mc and MC_UNIT_Knight_1.mc already in BackupFiles, the
			// loop tries _1 and then _2, and the file moves to MC_UNIT_Knight_2.mc.
			// DeletedInEditor accepts these _N names.
			while (File.Exists(path2)) {
				path2 = Path.Combine(this.BackupPath, "MC_" + assetType.ToString() + "_" + itemName + "_" + num.ToString() + this.FileType);
				num++;
			}
			// Move takes the file out of SavedFiles. Forget then drops the mirror copy, so the
			// unit is not put back on the next start.
			File.Move(path, path2);
			MC_SaveGuard.Forget(Path.GetFileName(path));
		}

		private LandfallUnitDatabase db;

		/// <summary>
		/// The extension used in every file name and search pattern in this class.
		/// </summary>
		private string FileType = ".mc";

		private string SavePath = "";

		private string CustomIconsPath = "";

		private string BackupPath = "";

		public static readonly MC_SaveLoad _instance = new MC_SaveLoad();

		// "MC_WEAPON_Rifle_dev.mc  (InvalidCastException: ...)" - read by the editor's load banner.
		public static readonly List<string> FailedLoads = new List<string>();
	}
}
