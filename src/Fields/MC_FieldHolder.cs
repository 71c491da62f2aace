using System;
using System.IO;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Landfall.TABS;
using GarneNo.Assets;
using GarneNo.Database;
using GarneNo.Helpers;
using Sirenix.Serialization;

namespace GarneNo.Fields
{
	/// <summary>
	/// Holds one picker list or edit tree per mode. Picker items are direct children of the content
	/// panel, not of their group objects, so order comes from sibling indices.
	/// </summary>
	public class MC_FieldHolder
	{
		// Root field. Identical to the "body" of a json. Contains all fields.
		public MC_UIElement CurrentlySelectedField;
		public MC_UIGroup RootField;
		MC_FieldHolder ThisRef;
		public MC_UIGroup CustomGroup;
		public MC_UIGroup PremadeGroup;
		public MC_UIGroup ModdedGroup;
		public MC_UIGroup OriginalGroup;
		// The categories seen in the left picker panel: one collapsible group per category observed in the game's database.
		private readonly Dictionary<string, MC_UIGroup> CategoryGroups = new Dictionary<string, MC_UIGroup>();


		public object AssetItem;
		public ModeType modeType;
		public AssetType assetType;

		// Scene and language the current edit tree was built for.
		private string treeKey;

		public MC_FieldHolder(ModeType mode)
		{
			modeType = mode;
			assetType = MC_HelperFunctions.ModeTypeToAssetType(modeType);
			ThisRef = this;
		}


		// Preferred tear-down of an outgoing field tree: hides it at once and defers the per-field
		// teardown into a coroutine, a batch per frame, so it never spikes a frame. Falls back to
		// synchronous destruction outside a MonoBehaviour context (scene teardown).
		private const int DestroyPerFrame = 120;

		/// <summary>
		/// StartCoroutine needs an active, enabled host. Without one, or when the root object is
		/// already gone, the tree is destroyed at once.
		/// </summary>
		private static void DiscardRoot(MC_UIGroup old)
		{
			MonoBehaviour host = null;
			if (MC_EditorTools.Instance != null && MC_EditorTools.Instance.isActiveAndEnabled)
				host = MC_EditorTools.Instance;
			else if (MCCreator._instance != null && MCCreator._instance.isActiveAndEnabled)
				host = MCCreator._instance;

			if (host == null || old.FieldItem == null || old.FieldItem.fieldObject == null)
			{
				old.Destroy();
				return;
			}

			var fields = new List<MC_UIField>(1024);
			Transform content = MCCreator._instance != null && MCCreator._instance.ContentPanel != null
				? MCCreator._instance.ContentPanel.transform
				: null;
			// Collects fields before hiding the root, because the flat layout leaves fields
			// outside the root object's hierarchy.
			CollectForDestroy(old, fields, content);
			// Immediate visual vanish; only the expensive teardown is deferred.
			old.FieldItem.fieldObject.SetActive(false);
			host.StartCoroutine(DestroySlowly(fields));
		}

		/// <summary>
		/// Children are added before their parent, so the batched teardown always destroys leaves
		/// first.
		/// </summary>
		private static void CollectForDestroy(MC_UIElement element, List<MC_UIField> into, Transform content)
		{
			if (element == null) return;

			if (element.ChildList != null)
				foreach (var child in element.ChildList)
					CollectForDestroy(child, into, content);

			if (element is MC_UIList list && list.ListItem != null)
				CollectForDestroy(list.ListItem, into, content);

			var field = element.FieldItem;
			if (field != null)
			{
				// Fields sitting directly in the content panel are not hidden by deactivating the
				// root, so each one is hidden here.
				if (content != null && field.fieldObject != null && field.fieldObject.transform.parent == content)
					field.fieldObject.SetActive(false);
				into.Add(field);
			}
		}

		private static System.Collections.IEnumerator DestroySlowly(List<MC_UIField> fields)
		{
			for (int i = 0; i < fields.Count; i++)
			{
				fields[i].Destroy();
				// With 120 per frame, 500 fields yield four times and take five frames.
				if ((i + 1) % DestroyPerFrame == 0)
					yield return null;
			}
		}

		// Builds fields based on input mode
		public void Build()
		{
			if (RootField != null)
				DiscardRoot(RootField);

			// The group references are cleared so the next AddItemToFieldList sees CustomGroup as
			// null and recreates the category folders.
			RootField = new MC_UIGroup("", "", false, false);
			CustomGroup = null;
			PremadeGroup = null;
			ModdedGroup = null;
			OriginalGroup = null;

			RootField.AddData(UI_FieldType.SEARCHFIELD, "", "", assetType, false, true);

			BuildListFields();

			// Requires at least one vanilla item, because OriginalGroup is set only when a
			// category folder is created.
			CurrentlySelectedField = OriginalGroup.ChildList[0];

			MC_FieldMaster._instance.SwitchMode(modeType);
		}


		public void Build(DatabaseID assetID)
		{
			if (MCCreatorController._instance.DebugMode)
				Debug.Log("MC_FieldHodler.Build = " + assetID);

			if (MCCreatorController._instance.DebugMode)
				Debug.Log("MC_FieldHolder.Build = " + assetID);

			AssetItem = MC_DatabaseMaster._instance.GetItemByGUID(assetID, assetType);

			if (MCCreatorController._instance.DebugMode)
				Debug.Log("MC_FieldHolder.Build AssetItem = " + AssetItem);

			MCCreatorController._instance.ActiveAssetID = assetID;
			MCCreatorController._instance.ActiveAsset   = AssetItem;
			MCCreatorController._instance.CurrentMode   = modeType;

			double buildT = MC_LoadTiming.Now;
			// A unit panel is reused while the scene and language stay the same; otherwise the old root
			// is disposed asynchronously by DiscardRoot and a fresh tree is built.
			string path;
			// Only units are reused. Faction, weapon and projectile panels are rebuilt on every
			// selection.
			if (CanReuseTree())
			{
				path = "reused panel";
			}
			else
			{
				if (RootField != null)
					DiscardRoot(RootField);
				RootField = BuildEditFields();
				treeKey = TreeKey();
				path = "built panel";
			}

			double drawT = MC_LoadTiming.Now;
			if (RootField != null)
			{
				// Refresh is held off while values are redrawn into the fields.
				MCCreatorController._instance.PauseRefresh = true;
				RootField.Redraw();
				MCCreatorController._instance.PauseRefresh = false;
			}
			MC_LoadTiming.Log("fields " + assetType + ": " + path + " in " + (drawT - buildT).ToString("0") + " ms, drew values in " + MC_LoadTiming.Ms(drawT));
		}


		// Identifies the scene and language an edit tree was built for.
		private static string TreeKey()
		{
			string language = "";
			// If the language cannot be read, the key falls back to the scene handle alone
			// followed by "|".
			try
			{
				language = MC_Lang.Language;
			}
			catch (Exception) { }
			return UnityEngine.SceneManagement.SceneManager.GetActiveScene().handle.ToString() + "|" + language;
		}


		// Only a live unit tree built for the current scene and language can be reused.
		private bool CanReuseTree()
		{
			// A destroyed Unity object compares equal to null, so a torn-down tree is never
			// reused.
			if (assetType != AssetType.UNIT || RootField == null || RootField.FieldItem == null || RootField.FieldItem.fieldObject == null)
				return false;

			return treeKey != null && treeKey == TreeKey();
		}


		// Starts building list fields based on input mode.
		public void BuildListFields()
		{
			batchingList = true;
			pendingItems.Clear();
			// The finally block clears the flag even if collection throws. In that case the flush
			// is skipped, and the queued items are cleared by the next call.
			try
			{
				CollectListItems();
			}
			finally
			{
				batchingList = false;
			}
			FlushPendingItems();
		}


		// Collects names and ids only; the grouping and the ordering are decided in FlushPendingItems
		// for the whole list at once.
		private void CollectListItems()
		{
			if (modeType == ModeType.HOME_UNITS)
			{
				UnitBlueprint itemTemp;
				foreach (Landfall.TABS.IDatabaseEntity unitEntity in MC_DatabaseMaster._instance.db.UnitList)
				{
					itemTemp = ((UnitBlueprint)unitEntity);

					if (itemTemp != null)
					{
						string name = MC_DatabaseMaster._instance.GetDisplayNameFromItem(itemTemp, AssetType.UNIT);
						AddItemToFieldList(name, itemTemp.Entity.GUID);
					}
				}
			}
			else if (modeType == ModeType.HOME_FACTIONS)
			{
				Faction itemTemp;
				foreach (Landfall.TABS.IDatabaseEntity factionEntity in MC_DatabaseMaster._instance.db.FactionList)
				{
					itemTemp = ((Faction)factionEntity);

					if (itemTemp != null)
					{
						string name = MC_DatabaseMaster._instance.GetDisplayNameFromItem(itemTemp, AssetType.FACTION);
						AddItemToFieldList(name, itemTemp.Entity.GUID);
					}
				}
			}
			else if (modeType == ModeType.HOME_PROPS)
			{
				foreach (GameObject propGameObject in MC_DatabaseMaster._instance.db.CharacterPropList)
				{
					if (propGameObject != null)
					{
						string name = MC_DatabaseMaster._instance.GetDisplayNameFromItem(propGameObject, AssetType.PROP);
						// Every prop in the list must carry a PropItem, and every weapon a
						// WeaponItem, or GetComponent returns null and this throws.
						AddItemToFieldList(name, propGameObject.GetComponent<Landfall.TABS.PropItem>().Entity.GUID);
					}
				}
			}
			else if (modeType == ModeType.HOME_WEAPONS)
			{
				foreach (GameObject weaponGameObject in MC_DatabaseMaster._instance.db.WeaponList)
				{
					if (weaponGameObject != null)
					{
						string name = MC_DatabaseMaster._instance.GetDisplayNameFromItem(weaponGameObject, AssetType.WEAPON);
						AddItemToFieldList(name, weaponGameObject.GetComponent<Landfall.TABS.WeaponItem>().Entity.GUID);
					}
				}
			}
			else if (modeType == ModeType.HOME_PROJECTILES)
			{
				foreach (Landfall.TABS.ProjectileEntity itemTemp in MC_DatabaseMaster._instance.db.GetProjectiles())
				{
					string name = MC_DatabaseMaster._instance.GetDisplayNameFromItem(itemTemp.gameObject, AssetType.PROJECTILE);
					AddItemToFieldList(name, itemTemp.Entity.GUID);
				}
			}
		}


		// Builds fields based on input mode
		public MC_UIGroup BuildEditFields()
		{
			if (assetType == AssetType.UNIT)
				return MC_AssetHandler_Unit._instance.InitFields();

			if (assetType == AssetType.FACTION)
				return MC_AssetHandler_Faction._instance.InitFields();

			if (assetType == AssetType.WEAPON)
				return MC_AssetHandler_Weapon._instance.InitFields();

			if (assetType == AssetType.PROJECTILE)
				return MC_AssetHandler_Projectile._instance.InitFields();

			return null;
		}


		// ===== List population batching =====
		// Inside a batch AddItemToFieldList only records the item; the whole list is categorized,
		// ordered and emitted by FlushPendingItems in one pass, where the category is computed once per
		// asset and the on-disk saves are read once instead of per item. Outside a batch the calls emit
		// at once.
		private bool batchingList;
		private readonly List<KeyValuePair<string, DatabaseID>> pendingItems = new List<KeyValuePair<string, DatabaseID>>();
		private HashSet<string> savedNames;


		// Adds item to findable database.
		public MC_UIData AddItemToFieldList(string itemName, DatabaseID id)
		{
			// Ensure appropriate category group names are created.
			if (CustomGroup == null)
			{
				string CatName = "";
				if (modeType == ModeType.HOME_UNITS)
					CatName = "UNITS";
				else if (modeType == ModeType.HOME_FACTIONS)
					CatName = "FACTIONS";
				else if (modeType == ModeType.HOME_PROPS)
					CatName = "PROPS";
				else if (modeType == ModeType.HOME_WEAPONS)
					CatName = "WEAPONS";
				else if (modeType == ModeType.HOME_PROJECTILES)
					CatName = "PROJECTILES";

				CustomGroup = RootField.AddGroup("", "CUSTOM " + CatName, true, true);
				OriginalGroup = null;
				CategoryGroups.Clear();
			}

			if (batchingList)
			{
				pendingItems.Add(new KeyValuePair<string, DatabaseID>(itemName, id));
				return null;
			}

			// Origin 0 custom, 1 premade, 2 modded, 3 vanilla. FlushPendingItems sorts on these
			// numbers, so the folders appear in that order.
			int origin = Origin(itemName, id);
			MC_UIGroup targetGroup;
			if (origin == 1)
			{
				if (PremadeGroup == null)
					PremadeGroup = RootField.AddGroup("", "PREMADES", true, true);
				targetGroup = PremadeGroup;
			}
			else if (origin == 0)
				targetGroup = CustomGroup;
			else if (origin == 2)
			{
				if (ModdedGroup == null)
					ModdedGroup = RootField.AddGroup("", "MODDED", true, true);
				targetGroup = ModdedGroup;
			}
			else
				targetGroup = GetCategoryGroup(MC_Names.Category(itemName, id, assetType));

			// New items go to the bottom of their parent folder (end of its subtree in the flat layout).
			int insertIndex = targetGroup.FieldItem.fieldObject.transform.GetSiblingIndex() + targetGroup.ChildList.Count + 1;
			MC_UIData addedItem = targetGroup.AddData(UI_FieldType.HOME_ITEM, MC_Compat.EncodeID(id), MC_Names.Pretty(itemName), assetType, false, true);
			addedItem.FieldItem.fieldObject.transform.SetSiblingIndex(insertIndex);
			return addedItem;
		}


		// Where an asset belongs: 1 premade, 0 custom (mine), 2 modded, 3 vanilla.
		private int Origin(string itemName, DatabaseID id)
		{
			if (MC_DatabaseMaster._instance.IsVanilla(id))
				return 3;

			bool own = MC_DatabaseMaster._instance.IsOwn(id, assetType);
			if (own && (modeType == ModeType.HOME_UNITS || modeType == ModeType.HOME_FACTIONS) && MC_Hooks.Premade(itemName))
				return 1;

			// Any own preset with recorded picker categories is a premade.
			if (own && itemName != null && MC_PickerCategories.Tabs.ContainsKey(assetType + ":" + itemName))
				return 1;

			// Outside a batch everything else is custom; inside one, only own presets saved on disk are.
			return savedNames == null ? 0 : (own && savedNames.Contains(itemName ?? "")) ? 0 : 2;
		}


		// The preset names currently on disk for a model, without the prefix or the extension.
		private static HashSet<string> SavedNames(AssetType type)
		{
			// The comparison ignores case. MC_UNIT_Knight.mc yields "Knight". A missing folder
			// gives an empty set, so every own non-premade item then lands in MODDED.
			var names = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
			try
			{
				string prefix = "MC_" + type + "_";
				foreach (string path in Directory.GetFiles(MCInit._instance.Path_SaveFiles, prefix + "*.mc"))
					names.Add(Path.GetFileNameWithoutExtension(path).Substring(prefix.Length));
			}
			catch (Exception) { }
			return names;
		}


		// The group of one category folder in the picker panel, created on first use.
		private MC_UIGroup GetCategoryGroup(string category)
		{
			if (!CategoryGroups.TryGetValue(category, out var group))
			{
				group = RootField.AddGroup("", category.ToUpperInvariant(), true, true);
				CategoryGroups[category] = group;
				// OriginalGroup is the first category folder created. After sorting, that is the
				// first vanilla category.
				if (OriginalGroup == null)
					OriginalGroup = group;
			}
			return group;
		}


		private IEnumerable<MC_UIGroup> AllListGroups()
		{
			if (CustomGroup != null) yield return CustomGroup;
			if (PremadeGroup != null) yield return PremadeGroup;
			if (ModdedGroup != null) yield return ModdedGroup;
			foreach (var group in CategoryGroups.Values) yield return group;
		}


		// Categorizes, orders and emits everything collected since the batch began. Ordering outside a
		// category folder keeps the priority custom, then premade, then modded, then categories.
		private void FlushPendingItems()
		{
			var items = new List<KeyValuePair<string, DatabaseID>>(pendingItems);
			pendingItems.Clear();

			savedNames = SavedNames(assetType);
			var categories = new Dictionary<DatabaseID, string>();
			var origins = new Dictionary<DatabaseID, int>();
			foreach (var item in items)
			{
				// Only vanilla items get a category. Other items get "", which leaves them ordered
				// by name within their origin.
				categories[item.Value] = MC_DatabaseMaster._instance.IsVanilla(item.Value) ? MC_Names.Category(item.Key, item.Value, assetType) : "";
				// Origin reads savedNames, so it must be loaded first. Items with a duplicate ID
				// share one entry here but are still emitted twice.
				origins[item.Value] = Origin(item.Key, item.Value);
			}

			items.Sort((a, b) =>
			{
				int byOrigin = origins[a.Value].CompareTo(origins[b.Value]);
				if (byOrigin != 0) return byOrigin;

				string ca = categories[a.Value], cb = categories[b.Value];
				int byCategory = MC_Names.CategorySortKey(ca).CompareTo(MC_Names.CategorySortKey(cb));
				if (byCategory == 0) byCategory = string.Compare(ca, cb, StringComparison.OrdinalIgnoreCase);
				if (byCategory == 0) byCategory = string.Compare(MC_Names.Pretty(a.Key), MC_Names.Pretty(b.Key), StringComparison.OrdinalIgnoreCase);
				return byCategory;
			});

			foreach (var item in items)
				AddItemToFieldList(item.Key, item.Value);

			// Cleared so later single adds fall back to the custom rule.
			savedNames = null;

			// The title lines were built while the groups were still empty; set the final counts now.
			foreach (var group in AllListGroups())
			{
				try
				{
					var label = group.FieldItem.fieldObject.GetComponentInChildren<UnityEngine.UI.Text>(true);
					// Gives titles like "CUSTOM UNITS  (3)". Later single adds do not update this
					// count.
					if (label != null) label.text = group.DisplayName + "  (" + group.ChildList.Count + ")";
				}
				catch (Exception) { }
			}
		}


		// Removes the currently selected item from the find database.
		public void RemoveItemFromFieldList(DatabaseID id)
		{
			if (CurrentlySelectedField.ParentElement is MC_UIGroup parentElement)
				parentElement.ChildList.Remove(CurrentlySelectedField);

			UnityEngine.Object.DestroyImmediate(CurrentlySelectedField.FieldItem.fieldObject);
		}


	   // Loads the field editor picebox item with the data of the newly selected Asset by assetID.
		public void InitWithAsset(DatabaseID assetID)
		{
			if (MCCreatorController._instance.DebugMode)
				Debug.Log("MC_FieldHodler.InitWithAsset " + modeType + " = " + assetID);

			AssetItem = MC_DatabaseMaster._instance.GetItemByGUID(assetID, assetType);

			MCCreatorController._instance.PauseRefresh = true;
			Build(assetID);
			MCCreatorController._instance.PauseRefresh = false;
		}


		// Toggles the visiblity of the controller fields.
		public void ToggleVisible(bool visible)
		{
			// Only reconstruct in edit mode
			if (MC_HelperFunctions.IsEditMode(modeType) && RootField == null)
			{
				Build(MC_FieldMaster._instance.CurrentlySelectedAssetID);
			}

			RootField.SetVisible(visible);
		}


		// Updates the currently selected item for easier selection in code
		public void SelectFirstField(bool CustomListOrOriginalList)
		{
			// True prefers the first custom item and falls back to the first vanilla item when the
			// custom list is empty.
			if (CustomListOrOriginalList)
			{
				if (CustomGroup.ChildList.Count > 0) // If custom list contains any items
				{
					CurrentlySelectedField = CustomGroup.ChildList[0];
				}
				else // If the custom list is empty
				{
					CurrentlySelectedField = OriginalGroup.ChildList[0];
				}
			}
			else
			{
				CurrentlySelectedField = OriginalGroup.ChildList[0];
			}

			MC_FieldMaster._instance.SwitchMode(modeType);
		}


		// Show list items that pass the category filter; empty category folders drop away with their last item.
		public void FilterList(HashSet<string> names)
		{
			// A null set means no filter, so every item and folder is shown again.
			if (names == null)
			{
				SearchList("");
				return;
			}

			foreach (var group in AllListGroups())
			{
				bool anyVisible = false;
				foreach (var child in group.ChildList)
				{
					// Names must match a display name exactly, and a folder with no match is
					// hidden, custom folder included.
					bool visible = names.Contains(child.DisplayName);
					child.SetVisible(visible);
					anyVisible |= visible;
				}

				group.FieldItem.fieldObject.SetActive(anyVisible);
			}
		}


		// Search list variant: a matching item shows even with its category closed, and its folder with it.
		public void SearchList(string txt)
		{
			txt = (txt ?? "").ToLowerInvariant();
			foreach (var group in AllListGroups())
			{
				bool groupTitleMatch = txt != "" && group.DisplayName.ToLowerInvariant().Contains(txt);
				bool anyVisible = false;
				foreach (var child in group.ChildList)
				{
					bool visible = txt == "" || groupTitleMatch || child.DisplayName.ToLowerInvariant().Contains(txt)
						|| child.ParamName.ToLowerInvariant().Contains(txt);
					// Items in a closed folder stay hidden unless a search is active.
					child.SetVisible(visible && (group.IsOpen || txt != ""));
					anyVisible |= visible;
				}

				// Custom and premade folders stay visible even with no match.
				group.FieldItem.fieldObject.SetActive(anyVisible || txt == "" || group == CustomGroup || group == PremadeGroup);
			}
		}
	}
}
