/*
 * Runs a picker that lets the user choose an asset, such as a unit, weapon, projectile, prop,
 * icon, material or sound, for a field of the asset being edited. Init builds one button row per
 * database item for every asset type and keeps the rows hidden under one shared content panel.
 * SpawnPicker or SpawnPickerAdd records which field is being edited, shows only the rows of that
 * field's mode, and opens either the card browser or the classic list. A row click resolves the
 * item to its GUID and pushes it to the asset straight away. OK keeps that value, and Cancel
 * pushes back the value read when the picker opened. CurrentMode picks the rows to show and
 * PrevMode the rows to hide, so PrevMode must be set after each show for the next hide to reach
 * the same rows.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Landfall.TABS;
using GarneNo.Helpers;
using GarneNo.Fields;
using GarneNo.Database;

using GarneNo.Assets;
namespace GarneNo{
	public class MCPicker : MonoBehaviour
	{
		/// <summary>
		/// The shared instance through which every button and input listener below calls back.
		/// </summary>
		public static readonly MCPicker _instance = new MCPicker();
		//========================================INITIALIZATION========================================
		Dictionary<int, string> FieldDict_Factions;
		List<GameObject> FieldList_Factions;
		Dictionary<int, string> FieldDict_Units;
		List<GameObject> FieldList_Units;
		Dictionary<int, string> FieldDict_UnitBases;
		List<GameObject> FieldList_UnitBases;
		Dictionary<int, string> FieldDict_Weapons;
		List<GameObject> FieldList_Weapons;
		Dictionary<int, string> FieldDict_Projectiles;
		List<GameObject> FieldList_Projectiles;
		Dictionary<int, string> FieldDict_FX;
		List<GameObject> FieldList_FX;
		Dictionary<int, string> FieldDict_Props;
		List<GameObject> FieldList_Props;
		Dictionary<int, string> FieldDict_Icons;
		List<GameObject> FieldList_Icons;
		Dictionary<int, string> FieldDict_Materials;
		List<GameObject> FieldList_Materials;
		Dictionary<int, string> FieldDict_CombatMoves;
		List<GameObject> FieldList_CombatMoves;
		Dictionary<int, string> FieldDict_Sounds;
		List<GameObject> FieldList_Sounds;

		GameObject CreatorCanvas;
		GameObject AssetPicker;
		GameObject Content;
		GameObject FieldPrefab;
		GameObject FindInput;
		Color defaultNoColor = Color.clear;

		/// <summary>
		/// CurrentMode selects which pair is shown, searched and resolved against the database.
		/// PrevMode is the mode last shown, and ToggleFields(false) hides that mode's rows.
		/// </summary>
		public AssetType CurrentMode;
		AssetType PrevMode;
		String CurrentParam;
		MC_UIElement CurrentField;
		bool AddingToList;
		int CurrentListIndex;
		/// <summary>
		/// OriginalValue is what the field held when the picker opened, and it is null when adding
		/// a list entry. CurrentValue is the last pick, and ValuePicked tells whether any row was
		/// clicked since opening.
		/// </summary>
		object OriginalValue;
		object CurrentValue;
		bool ValuePicked;
		Dictionary<int, string> CurrentDict;
		List<GameObject> CurrentList;
		String FindInputDefaultText;
		GameObject CancelButton;

		public List<AssetType> AssetTypesWhichShouldNOTBeCloned = new List<AssetType>()
		{
			AssetType.UNIT,
			AssetType.PROJECTILE,
			AssetType.COMBATMOVE,
			AssetType.MATERIAL,
			AssetType.ICON,
			AssetType.SOUND,
			AssetType.FX
		};

		private MCPicker(){}
		public void Init()
		{
			// The canvas must already exist on MCCreator before this is called.
			CreatorCanvas = MCCreator._instance.CreatorCanvas;
			AssetPicker = MCCreator._instance.CreatorCanvas.transform.FindChildRecursive("DataPicker").gameObject;

			FindInput 	= AssetPicker.transform.Find("Title Area/Finder/FindInput/InputText").gameObject;
			Content 	= AssetPicker.transform.Find("Scroll View/Viewport/Content").gameObject;
			// The first child of Content serves as the row template. It is moved out to the canvas
			// and disabled, so it is cloned for every row but never appears or gets searched as a
			// choice.
			FieldPrefab = Content.transform.GetChild(0).gameObject;

			FieldPrefab.transform.SetParent(CreatorCanvas.transform);
			FieldPrefab.SetActive(false);

			// Any mode works here because CreateFieldDicts(true) rebuilds every type regardless of
			// CurrentMode.
			CurrentMode = AssetType.PROP;

			CreateFieldDicts(true);

			SetupPicker();

			// Each RebuildList call sets CurrentMode and rebuilds only that type, so these four
			// types are built a second time. CurrentMode ends as FACTION.
			RebuildList(AssetType.UNIT);
			RebuildList(AssetType.PROJECTILE);
			RebuildList(AssetType.WEAPON);
			RebuildList(AssetType.FACTION);
		}
		private void SetupPicker()
		{
			AssetPicker.transform.Find("Title Area/Text").gameObject.GetComponent<Text>().text = "Item Picker";

			// The input is found again here and replaces the FindInput found in Init. Its starting
			// text is kept so KillDataPicker can restore it.
			GameObject finder = AssetPicker.transform.FindChildRecursive("InputText").gameObject;
				finder.GetComponent<InputField>().onValueChanged.AddListener(delegate(string str) {MCPicker._instance.SearchDataPicker(str);});
			GameObject ok = AssetPicker.transform.FindChildRecursive("Btn_OK").gameObject;
				ok.GetComponent<Button>().onClick.AddListener(delegate() {MCPicker._instance.ClickOK();});
			GameObject cancel = AssetPicker.transform.FindChildRecursive("Btn_Cancel").gameObject;
				cancel.GetComponent<Button>().onClick.AddListener(delegate() {MCPicker._instance.ClickCANCEL();});

			FindInput = finder;
			FindInputDefaultText = FindInput.GetComponent<InputField>().text;
			// The picker starts hidden until SpawnPicker or SpawnPickerAdd opens it.
			AssetPicker.SetActive(false);
		}
		//========================================CREATION========================================
		public void CreateFieldDicts(bool rebuildAll)
		{
			// A block runs when its type matches CurrentMode or when rebuildAll is set. It first
			// destroys that type's old rows, so it can run again after the database changes.
			if(CurrentMode == AssetType.UNIT 			| rebuildAll)
			{
				if(MCCreatorController._instance.DebugMode)
					Debug.Log("UNIT");

				DestroyList(ref FieldList_Units);

				FieldDict_Units = new Dictionary<int, string>();
				FieldList_Units = new List<GameObject>();

				// The gray only survives if the list is empty. Each item replaces rgb with a
				// palette colour, so the trailing "None" row takes the last item's colour.
				Color randomColor = new Color(Color.gray.r, Color.gray.g, Color.gray.b);
				List<float> rgb = new List<float>(){randomColor.r, randomColor.g, randomColor.b};
				
				// The counter is both the dictionary key and the row's position in
				// FieldList_Units. ClickFIELD passes it to GetItemByIndex, so database order and
				// row order must match.
				int fieldCounter = 0;
				foreach(UnityEngine.Object obj in MCCreator._instance.db.UnitList)
				{
					UnitBlueprint item = (UnitBlueprint)obj;
					randomColor = MCCreator._instance.GetRandomPalletteColor();
					rgb = new List<float>(){randomColor.r, randomColor.g, randomColor.b};

					string niceName = MC_DatabaseMaster._instance.GetDisplayNameFromItem(item, AssetType.UNIT);
					GameObject newField = CreateDataPickerField(fieldCounter, "text", niceName, null, null, rgb);
					FieldDict_Units.Add(fieldCounter, niceName.ToLower());
					FieldList_Units.Add(newField);

					fieldCounter++;
				}
				// 9999 is the index UpdateFieldData treats as "None", which leaves the value null.
				// The row is appended last, so the counter keys stay aligned with list positions,
				// but it is shown first in the layout.
				FieldList_Units.Add(CreateDataPickerField(9999, "text", "None", null, null, rgb));
				FieldList_Units[FieldList_Units.Count-1].transform.SetAsFirstSibling();
			}
			if(CurrentMode == AssetType.COMBATMOVE 		| rebuildAll)
			{
				if(MCCreatorController._instance.DebugMode)
					Debug.Log("COMBATMOVE");

				DestroyList(ref FieldList_CombatMoves);

				FieldList_CombatMoves = new List<GameObject>();
				FieldDict_CombatMoves = new Dictionary<int, string>();

				Color randomColor = new Color(Color.gray.r, Color.gray.g, Color.gray.b);
				List<float> rgb = new List<float>(){randomColor.r, randomColor.g, randomColor.b};

				int fieldCounter = 0;
				foreach(GameObject item in MCCreator._instance.db.CombatMoveList)
				{
					string niceName = MC_DatabaseMaster._instance.GetDisplayNameFromItem(item, AssetType.COMBATMOVE);
					randomColor = MCCreator._instance.GetRandomPalletteColor();
					rgb = new List<float>(){randomColor.r, randomColor.g, randomColor.b};
					GameObject newField = CreateDataPickerField(fieldCounter, "text", niceName, null, null, rgb);
					FieldDict_CombatMoves.Add(fieldCounter, niceName.ToLower());
					FieldList_CombatMoves.Add(newField);

					fieldCounter++;
				}
				FieldList_CombatMoves.Add(CreateDataPickerField(9999, "text", "None", null, null, rgb));
				FieldList_CombatMoves[FieldList_CombatMoves.Count-1].transform.SetAsFirstSibling();
			}
			if(CurrentMode == AssetType.UNITBASE 		| rebuildAll)
			{
				if(MCCreatorController._instance.DebugMode)
					Debug.Log("UNITBASE");

				DestroyList(ref FieldList_UnitBases);

				FieldList_UnitBases = new List<GameObject>();
				FieldDict_UnitBases = new Dictionary<int, string>();

				// Unit bases get no "None" row, so every choice here resolves to a database item.
				Color randomColor = MCCreator._instance.GetRandomPalletteColor();
				List<float> rgb = new List<float>(){randomColor.r, randomColor.g, randomColor.b};

				int fieldCounter = 0;
				foreach(GameObject item in MCCreator._instance.db.UnitBaseList)
				{
					string niceName = MC_DatabaseMaster._instance.GetDisplayNameFromItem(item, AssetType.UNITBASE);
					randomColor = MCCreator._instance.GetRandomPalletteColor();
					rgb = new List<float>(){randomColor.r, randomColor.g, randomColor.b};
					GameObject newField = CreateDataPickerField(fieldCounter, "text", niceName, null, null, rgb);
					FieldDict_UnitBases.Add(fieldCounter, niceName.ToLower());
					FieldList_UnitBases.Add(newField);

					fieldCounter++;
				}
			}
			// Factions also get no "None" row.
			if(CurrentMode == AssetType.FACTION 		| rebuildAll)
			{
				if(MCCreatorController._instance.DebugMode)
					Debug.Log("FACTION");

				DestroyList(ref FieldList_Factions);

				FieldList_Factions = new List<GameObject>();
				FieldDict_Factions = new Dictionary<int, string>();

				Color randomColor = MCCreator._instance.GetRandomPalletteColor();
				List<float> rgb = new List<float>(){randomColor.r, randomColor.g, randomColor.b};

				int fieldCounter = 0;
				foreach(UnityEngine.Object obj in MCCreator._instance.db.FactionList)
				{
					Faction item = (Faction)obj;
					string niceName = MC_DatabaseMaster._instance.GetDisplayNameFromItem(item, AssetType.FACTION);
					randomColor = MCCreator._instance.GetRandomPalletteColor();
					rgb = new List<float>(){randomColor.r, randomColor.g, randomColor.b};
					GameObject newField = CreateDataPickerField(fieldCounter, "text", niceName, null, null, rgb);
					FieldDict_Factions.Add(fieldCounter, niceName.ToLower());
					FieldList_Factions.Add(newField);

					fieldCounter++;
				}
			}
			if(CurrentMode == AssetType.WEAPON 			| rebuildAll)
			{
				if(MCCreatorController._instance.DebugMode)
					Debug.Log("WEAPON");

				DestroyList(ref FieldList_Weapons);

				FieldList_Weapons = new List<GameObject>();
				FieldDict_Weapons = new Dictionary<int, string>();

				Color randomColor = new Color(Color.gray.r, Color.gray.g, Color.gray.b);
				List<float> rgb = new List<float>(){randomColor.r, randomColor.g, randomColor.b};

				// Here the loop index i is the key, and it is the index later passed to
				// GetItemByIndex for WEAPON.
				List<GameObject> weaponList = MC_DatabaseMaster._instance.GetGameObjList("Weapons");
				for(int i=0; i<weaponList.Count; i++)
				{
					GameObject item = weaponList[i];
					string niceName = MC_DatabaseMaster._instance.GetDisplayNameFromItem(item, AssetType.WEAPON);
					randomColor = MCCreator._instance.GetRandomPalletteColor();
					rgb = new List<float>(){randomColor.r, randomColor.g, randomColor.b};
					GameObject newField = CreateDataPickerField(i, "text", niceName, null, null, rgb);
					FieldDict_Weapons.Add(i, niceName.ToLower());
					FieldList_Weapons.Add(newField);
				}
				FieldList_Weapons.Add(CreateDataPickerField(9999, "text", "None", null, null, rgb));
				FieldList_Weapons[FieldList_Weapons.Count-1].transform.SetAsFirstSibling();
			}
			if(CurrentMode == AssetType.PROJECTILE 		| rebuildAll)
			{
				if(MCCreatorController._instance.DebugMode)
					Debug.Log("PROJECTILE");

				DestroyList(ref FieldList_Projectiles);

				FieldList_Projectiles = new List<GameObject>();
				FieldDict_Projectiles = new Dictionary<int, string>();

				Color randomColor = new Color(Color.gray.r, Color.gray.g, Color.gray.b);
				List<float> rgb = new List<float>(){randomColor.r, randomColor.g, randomColor.b};

				// Projectile rows are named from the entity's GameObject, and the entity's
				// position in this array becomes the click index.
				ProjectileEntity[] projs = MC_DatabaseMaster._instance.db.GetProjectiles();
				for(int i=0; i<projs.Length; i++)
				{
					ProjectileEntity item = projs[i];
					string niceName = MC_DatabaseMaster._instance.GetDisplayNameFromItem(item.gameObject, AssetType.PROJECTILE);
					randomColor = MCCreator._instance.GetRandomPalletteColor();
					rgb = new List<float>(){randomColor.r, randomColor.g, randomColor.b};
					GameObject newField = CreateDataPickerField(i, "text", niceName, null, null, rgb);
					FieldDict_Projectiles.Add(i, niceName.ToLower());
					FieldList_Projectiles.Add(newField);
				}
				FieldList_Projectiles.Add(CreateDataPickerField(9999, "text", "None", null, null, rgb));
				FieldList_Projectiles[FieldList_Projectiles.Count-1].transform.SetAsFirstSibling();
			}
			if(CurrentMode == AssetType.FX 				| rebuildAll)
			{
				if(MCCreatorController._instance.DebugMode)
					Debug.Log("FX");

				DestroyList(ref FieldList_FX);

				FieldList_FX = new List<GameObject>();
				FieldDict_FX = new Dictionary<int, string>();

				Color randomColor = new Color(Color.gray.r, Color.gray.g, Color.gray.b);
				List<float> rgb = new List<float>(){randomColor.r, randomColor.g, randomColor.b};

				// The order comes from enumerating the FX dictionary's values, and that order is
				// what the indices refer to.
				List<GameObject> fxList = new List<GameObject>(MC_DatabaseMaster._instance.FX.Values);
				for(int i=0; i<fxList.Count; i++)
				{
					GameObject item = fxList[i];
					string niceName = MC_DatabaseMaster._instance.GetDisplayNameFromItem(item, AssetType.FX);
					randomColor = MCCreator._instance.GetRandomPalletteColor();
					rgb = new List<float>(){randomColor.r, randomColor.g, randomColor.b};
					GameObject newField = CreateDataPickerField(i, "text", niceName, null, null, rgb);
					FieldDict_FX.Add(i, niceName.ToLower());
					FieldList_FX.Add(newField);
				}
				FieldList_FX.Add(CreateDataPickerField(9999, "text", "None", null, null, rgb));
				FieldList_FX[FieldList_FX.Count-1].transform.SetAsFirstSibling();
			}
			if(CurrentMode == AssetType.PROP 			| rebuildAll)
			{
				if(MCCreatorController._instance.DebugMode)
					Debug.Log("PROP");

				DestroyList(ref FieldList_Props);

				FieldList_Props = new List<GameObject>();
				FieldDict_Props = new Dictionary<int, string>();

				// Every prop row shares this one gray colour, because the loop never picks a
				// palette colour. Props get no "None" row.
				Color randomColor = new Color(Color.gray.r, Color.gray.g, Color.gray.b);
				List<float> rgb = new List<float>(){randomColor.r, randomColor.g, randomColor.b};

				List<GameObject> propList = MC_DatabaseMaster._instance.GetGameObjList("CharacterProps");
				for(int i=0; i<propList.Count; i++)
				{
					GameObject item = propList[i];
					string niceName = MC_DatabaseMaster._instance.GetDisplayNameFromItem(item, AssetType.PROP);
					GameObject newField = CreateDataPickerField(i, "text", niceName, null, null, rgb);
					FieldDict_Props.Add(i, niceName.ToLower());
					FieldList_Props.Add(newField);
				}
			}
			if(CurrentMode == AssetType.ICON 			| rebuildAll)
			{
				if(MCCreatorController._instance.DebugMode)
					Debug.Log("ICON");

				DestroyList(ref FieldList_Icons);

				FieldList_Icons = new List<GameObject>();
				FieldDict_Icons = new Dictionary<int, string>();

				Color randomColor = MCCreator._instance.GetRandomPalletteColor();
				List<float> rgb = new List<float>(){randomColor.r, randomColor.g, randomColor.b};

				// Icon rows show the sprite itself instead of text. Search matches the sprite's
				// asset name, lowercased.
				List<Sprite> icons = new List<Sprite>(MC_DatabaseMaster._instance.Sprites.Values);
				for(int i=0; i<icons.Count; i++)
				{
					Sprite item = icons[i];
					randomColor = MCCreator._instance.GetRandomPalletteColor();
					rgb = new List<float>(){randomColor.r, randomColor.g, randomColor.b};
					GameObject newField = CreateDataPickerField(i, "sprite", "", item, null, rgb);
					string lowerName = item.name.ToLower();
					FieldDict_Icons.Add(i, lowerName);
					FieldList_Icons.Add(newField);
				}
			}
			if(CurrentMode == AssetType.MATERIAL 		| rebuildAll)
			{
				if(MCCreatorController._instance.DebugMode)
					Debug.Log("MATERIAL");

				DestroyList(ref FieldList_Materials);

				FieldList_Materials = new List<GameObject>();
				FieldDict_Materials = new Dictionary<int, string>();

				// A material whose row could not be built is skipped. The counter then keys the
				// dictionary by the row's actual position in FieldList_Materials, which
				// SearchDataPicker needs when it indexes CurrentList by key. The click still
				// carries i.
				List<Material> materials = new List<Material>(MC_DatabaseMaster._instance.Materials.Values);
				int counter = 0;
				for(int i=0; i<materials.Count; i++)
				{
					Material item = materials[i];
					GameObject newField = CreateDataPickerField(i, "color", "", null, item);
					if(newField != null)
					{
						FieldDict_Materials.Add(counter, item.name.ToLower());
						FieldList_Materials.Add(newField);
						counter++;
					}
				}
			}
			if(CurrentMode == AssetType.SOUND 			| rebuildAll)
			{
				if(MCCreatorController._instance.DebugMode)
					Debug.Log("SOUND");

				DestroyList(ref FieldList_Sounds);

				FieldList_Sounds = new List<GameObject>();
				FieldDict_Sounds = new Dictionary<int, string>();

				// Sounds are stored as paths. A new palette colour is drawn only when the first
				// path segment changes. For example, "a/x", "a/y" and "b/z" give two colours, so a
				// folder's consecutive entries share one colour.
				List<string> sounds = new List<string>(MC_DatabaseMaster._instance.Sounds.Values);
				Color randomColor = Color.red;
				List<float> rgb = null;
				string oldFolder = "";
				for(int i=0; i<sounds.Count; i++)
				{
					string folder = sounds[i].Split(char.Parse("/"))[0];
					if(folder != oldFolder)
					{
						oldFolder = folder;
						randomColor = MCCreator._instance.GetRandomPalletteColor();
						rgb = new List<float>(){randomColor.r, randomColor.g, randomColor.b};
					}
					string lowerName = sounds[i];
					GameObject newField = CreateDataPickerField(i, "text", lowerName, null, null, rgb);
					FieldDict_Sounds.Add(i, lowerName.ToLower());
					FieldList_Sounds.Add(newField);
				}
			}
		}
		/// <summary>
		/// This clones the template and fills it according to type. "text" shows the name, "sprite"
		/// shows the image, and "color" tints the row with the material's colour. Every row is
		/// parented to Content at 90×90, and its click listener captures index.
		/// </summary>
		GameObject CreateDataPickerField(int index, string type, string name="", Sprite sprite=null, Material mat=null, List<float> rgb=null)
		{
			GameObject newField = GameObject.Instantiate(FieldPrefab);
			if(type == "text")
			{
				newField.name = name;
				GameObject textChild = newField.transform.Find("Text").gameObject;
					(newField.transform.Find("Content")).gameObject.SetActive(false);

				// The hover colour is dark gray. The label does not take raycasts, so clicks reach
				// the row's button.
				newField.AddComponent<MC_MouseOverBtn>().ColorOver = new Color(0.17f, 0.17f, 0.17f, 1f);
				if(rgb != null)
					newField.GetComponent<Image>().color = new Color(rgb[0], rgb[1], rgb[2]);

				Text realText = textChild.GetComponent<Text>();
				realText.text = name;
				realText.raycastTarget = false;
				realText.resizeTextForBestFit = true;
				realText.alignment = TextAnchor.MiddleCenter;
			}
			else if(type == "sprite")
			{
				newField.name = sprite.name;
				(newField.transform.GetChild(1)).gameObject.SetActive(false);
				if(rgb != null)
					newField.GetComponent<Image>().color = new Color(rgb[0], rgb[1], rgb[2]);
				
				newField.AddComponent<MC_MouseOverBtn>().ColorOver = new Color(0.17f, 0.17f, 0.17f, 1f);

				Image icon = newField.transform.GetChild(0).GetComponent<Image>();
				icon.raycastTarget = false;
				icon.preserveAspect = true;
				icon.sprite = sprite;
				newField.GetComponent<LayoutElement>().minHeight = 80;
			}
			else if(type == "color")
			{
				String niceName = "NoName";
				// If reading the name throws, as it does for a null material, the clone is
				// destroyed and null is returned. CreateFieldDicts leaves such a material out.
				try{
					niceName = mat.name;
				}catch{
					GameObject.Destroy(newField);
					return null;
					}
				newField.name = niceName;
				(newField.transform.GetChild(0)).gameObject.SetActive(false);
				(newField.transform.GetChild(1)).GetComponent<Text>().text = niceName;

				// Shaders without "_Color" leave the row black.
				Color tempColor = Color.black;
				if(mat.HasProperty("_Color"))
					tempColor = mat.color;
				newField.GetComponent<Image>().color = tempColor;
			}

			newField.transform.SetParent(this.Content.transform);
			newField.transform.localPosition = Vector3.zero;
			newField.GetComponent<RectTransform>().sizeDelta = new Vector2(90, 90);
			newField.GetComponent<Button>().onClick.AddListener(delegate() { MCPicker._instance.ClickFIELD(index); });

			return newField;
		}
		void DestroyList(ref List<GameObject> list)
		{
			// A type's first build has no list yet, so there is nothing to destroy.
			if(list == null) return;

			foreach(GameObject obj in list)
				GameObject.Destroy(obj);
			list = new List<GameObject>();
		}
		//========================================OPERATIONS========================================
		void ClickOK()
		{
			// The value was already pushed on the field click. OK pushes it once more and closes.
			// With no pick, the asset is left as it is.
			if(ValuePicked)
				PushToAsset(CurrentValue);
			KillDataPicker();
		}
		void ClickCANCEL()
		{
			// The original is restored only when a choice was pushed; otherwise the asset is
			// left as it is.
			if(ValuePicked)
				PushToAsset(OriginalValue);
			KillDataPicker();
		}
		void ClickFIELD(int assetIndex)
		{
			UpdateFieldData(assetIndex, CurrentParam);
		}
		/// <summary>
		/// Index 9999 is the "None" row and produces a null value. Any other index is looked up in
		/// CurrentMode's database list and converted to its GUID. The value is pushed immediately,
		/// so the asset updates live before OK or Cancel.
		/// </summary>
		void UpdateFieldData(int assetIndex, String paramName)
		{
			object valueFromAsset = null;

			if(assetIndex != 9999)
			{
				valueFromAsset = MC_DatabaseMaster._instance.GetItemByIndex(assetIndex, CurrentMode);
				valueFromAsset = MC_DatabaseMaster._instance.GetItemGUID(valueFromAsset, CurrentMode);
			}

			CurrentValue = valueFromAsset;
			ValuePicked = true;
			PushToAsset(CurrentValue);
		}

		void PushToAsset(object value)
		{
			// For a list, only one of unitIndex or groupIndex is set, depending on whether the
			// list item is a group, and the other stays -1. The value is written under the list
			// item's parameter, the field is redrawn and the model view is refreshed.
			if(AddingToList)
			{ 										//adding list item
				int unitIndex = -1;
				int groupIndex = -1;
				MC_UIList listField = ((MC_UIList)CurrentField);
				if(listField.ListItem is MC_UIGroup)
					groupIndex = CurrentListIndex;
				else
					unitIndex = CurrentListIndex;

				MC_AssetHandler._instance.DataToAsset(listField.ListItem.ParamName, value, unitIndex, groupIndex);
				CurrentField.Redraw();

				MCModelViewer._instance.RefreshDisplay();
			}
			else
			{ 										//NOT a list
				// A failure on a single field is only logged, and the picker stays usable.
				try{ CurrentField.FieldItem.PushToAsset(value); }
				catch
				{Debug.Log("MCPicker PROBLEM - PushToAsset - " + value);}
			}
		}
		//========================================FIELDS========================================
		public void SpawnPickerAdd(MC_UIList field)
		{
			// CurrentListIndex is set one past the last entry, so the pick creates a new entry.
			// OriginalValue stays null, so Cancel after a pick pushes null to that slot.
			AddingToList = true;
			CurrentParam = field.ParamName;
			CurrentField = field;

			CurrentMode = AssetType.NONE;

			if(field.ListItem is MC_UIGroup)
			{
				CurrentListIndex = field.ChildList.Count;

				// For a group, the mode comes from the first data child that affects its parent
				// and has an asset type other than NONE. If no child qualifies, the mode stays
				// NONE and no row set is shown.
				foreach(MC_UIElement childField in ((MC_UIGroup)field.ListItem).ChildList)
				{
					if(childField is MC_UIData)
					{
						MC_UIData childData = ((MC_UIData)childField);

						if(childData.AffectsParent)
							CurrentMode = childData.valueAssetType;
						if(CurrentMode != AssetType.NONE)
							break;
					}
				}
			}
			else
			{
				CurrentListIndex = field.ChildList.Count;

				CurrentMode = ((MC_UIData)field.ListItem).valueAssetType;
			}

			OriginalValue = null;
			CurrentValue = null;
			ValuePicked = false;

			PopulatePicker();

			// PrevMode is set after populating, so the next ToggleFields(false) hides exactly the
			// rows shown here.
			PrevMode = CurrentMode;
			// The card browser, where it handles this mode, opens in place of the classic list.
			if (MC_ItemBrowser.TryOpen(this)) return;
			AssetPicker.SetActive(true);
		}
		public void SpawnPicker(MC_UIData field)
		{
			AddingToList = false;
			CurrentParam = field.ParamName;
			CurrentField = field;

			CurrentMode = field.valueAssetType;
			// The field's current value is read from its own list position so Cancel can restore
			// it.
			OriginalValue = MC_AssetHandler._instance.DataFromAsset(field.ParamName, field.ListIndex, field.ParentListIndex);
			CurrentValue  = null;
			ValuePicked = false;
			
			PopulatePicker();

			PrevMode = CurrentMode;
			// The card browser, where it handles this mode, opens in place of the classic list.
			if (MC_ItemBrowser.TryOpen(this)) return;
			AssetPicker.SetActive(true);
		}
		public void PopulatePicker()
		{
			// First the previous mode's rows are hidden, then the current mode's rows are shown.
			// Showing also points CurrentDict and CurrentList at the current mode for search.
			ToggleFields(false);
			ToggleFields(true);
		}
		void SearchDataPicker(string txt)
		{
			// The match is a lowercase substring test against the dictionary, so empty text shows
			// every row. Typing "sw" shows "sword" and hides "axe". The "None" rows have no
			// dictionary entry and are never hidden here.
			string inputLower = txt.ToLower();
			foreach(KeyValuePair<int, string> item in CurrentDict)
				if(item.Value.Contains(inputLower))
					CurrentList[item.Key].SetActive(true);
				else
					CurrentList[item.Key].SetActive(false);
		}
		public void KillDataPicker()
		{
			// This hides the rows of PrevMode, the mode shown last, and restores the search box's
			// starting text.
			ToggleFields(false);
			FindInput.GetComponent<InputField>().text = FindInputDefaultText;
			AssetPicker.SetActive(false);
		}
		/// <summary>True while the picker is shown.</summary>
		public bool IsOpen { get { return AssetPicker != null && AssetPicker.activeSelf; } }
		/// <summary>
		/// True while the picker is open on a unit's clothing. slot is the clothing entry being
		/// picked for: one past the end when adding, -1 when the field is not in a list.
		/// </summary>
		public bool TryOnSlot(out int slot)
		{
			// Adding gives the new entry's position. Otherwise the field's own list index is used,
			// or its parent's when its own is negative. For example, ListIndex -1 with
			// ParentListIndex 3 gives 3. The slot is set even when the method returns false.
			slot = AddingToList ? CurrentListIndex
				: CurrentField == null ? -1 : CurrentField.ListIndex >= 0 ? CurrentField.ListIndex : CurrentField.ParentListIndex;
			// It is true only when the picker is visible, the mode is PROP and the asset being
			// edited is a unit blueprint.
			return IsOpen && CurrentMode == AssetType.PROP && MCCreatorController._instance.ActiveAsset is UnitBlueprint;
		}
		/// <summary>The names of a mode's choices, by position (lowercased), as the search reads them.</summary>
		public Dictionary<int, string> DictFor(AssetType mode)
		{
			switch(mode)
			{
				case AssetType.UNIT: 		return FieldDict_Units;
				case AssetType.COMBATMOVE: 	return FieldDict_CombatMoves;
				case AssetType.UNITBASE: 	return FieldDict_UnitBases;
				case AssetType.FACTION: 	return FieldDict_Factions;
				case AssetType.WEAPON: 		return FieldDict_Weapons;
				case AssetType.PROJECTILE: 	return FieldDict_Projectiles;
				case AssetType.FX: 			return FieldDict_FX;
				case AssetType.PROP: 		return FieldDict_Props;
				case AssetType.ICON: 		return FieldDict_Icons;
				case AssetType.MATERIAL: 	return FieldDict_Materials;
				case AssetType.SOUND: 		return FieldDict_Sounds;
			}
			// NONE or any other type yields null.
			return null;
		}
		// The card browser (MC_ItemBrowser) works on the picker's own state.
		public bool BrowserAdding { get { return AddingToList; } }
		public object BrowserOriginal { get { return OriginalValue; } }
		/// <summary>Closing the browser without a pick: as Cancel.</summary>
		public void BrowserCancel() { ClickCANCEL(); }
		/// <summary>A card picked by its database index (9999: None): as a field click, then OK.</summary>
		public void BrowserPick(int assetIndex)
		{
			// The pick is pushed once by UpdateFieldData and again by ClickOK, and ClickOK then
			// closes the picker.
			UpdateFieldData(assetIndex, CurrentParam);
			ClickOK();
		}
		/// <summary>Shows the classic list instead of the browser.</summary>
		public void ShowClassic() { AssetPicker.SetActive(true); }
		public void ToggleFields(bool enable)
		{
			// Showing uses CurrentMode and hiding uses PrevMode, so the rows hidden are the ones
			// shown last even if CurrentMode has changed since.
			AssetType curMode;
			if(enable)
				curMode = CurrentMode;
			else
				curMode = PrevMode;

			// At most one branch matches. When none does, as with NONE, no rows change and
			// CurrentDict and CurrentList keep their earlier targets.
			if(curMode == AssetType.UNIT 			) 	EnableFields(ref FieldDict_Units, 			ref FieldList_Units, enable);
			if(curMode == AssetType.COMBATMOVE 		)	EnableFields(ref FieldDict_CombatMoves, 	ref FieldList_CombatMoves, enable);
			if(curMode == AssetType.UNITBASE 		)	EnableFields(ref FieldDict_UnitBases, 		ref FieldList_UnitBases, enable);
			if(curMode == AssetType.FACTION 		)	EnableFields(ref FieldDict_Factions, 		ref FieldList_Factions, enable);
			if(curMode == AssetType.WEAPON 			) 	EnableFields(ref FieldDict_Weapons, 		ref FieldList_Weapons, enable);
			if(curMode == AssetType.PROJECTILE 		) 	EnableFields(ref FieldDict_Projectiles, 	ref FieldList_Projectiles, enable);
			if(curMode == AssetType.FX 				) 	EnableFields(ref FieldDict_FX, 				ref FieldList_FX, enable);
			if(curMode == AssetType.PROP 			) 	EnableFields(ref FieldDict_Props, 			ref FieldList_Props, enable);
			if(curMode == AssetType.ICON 			) 	EnableFields(ref FieldDict_Icons, 			ref FieldList_Icons, enable);
			if(curMode == AssetType.MATERIAL 		) 	EnableFields(ref FieldDict_Materials, 		ref FieldList_Materials, enable);
			if(curMode == AssetType.SOUND 			) 	EnableFields(ref FieldDict_Sounds, 			ref FieldList_Sounds, enable);
		}
		void EnableFields(ref Dictionary<int, string> fieldNameDict, ref List<GameObject> fieldList, bool trueOrFalse)
		{
			// The last set toggled becomes the one searched.
			CurrentDict = fieldNameDict;
			CurrentList = fieldList;
			foreach(GameObject field in fieldList)
				field.SetActive(trueOrFalse);
		}
		public void RebuildList(ModeType mode)
		{
			// A mode with no mapping here leaves CurrentMode unchanged, so whatever mode was
			// current gets rebuilt.
			if(mode == ModeType.HOME_UNITS) 		CurrentMode = AssetType.UNIT;
			if(mode == ModeType.HOME_FACTIONS) 		CurrentMode = AssetType.FACTION;
			if(mode == ModeType.HOME_WEAPONS) 		CurrentMode = AssetType.WEAPON;
			if(mode == ModeType.HOME_PROPS) 		CurrentMode = AssetType.PROP;
			if(mode == ModeType.HOME_PROJECTILES) 	CurrentMode = AssetType.PROJECTILE;

			CreateFieldDicts(false);
		}
		public void RebuildList(AssetType mode)
		{
			// This also changes CurrentMode, which the next PopulatePicker or ToggleFields(true)
			// will show.
			CurrentMode = mode;
			CreateFieldDicts(false);
		}
	}
}
