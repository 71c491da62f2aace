/*
 * Reads and writes fields of the creator's active asset, and clones, replaces and destroys assets
 * held by MC_DatabaseMaster. DataFromAsset and DataToAsset first give a parameter name to the
 * handler for the current asset type. If that handler does not take it, they fall back to
 * reflection on a field, where a "Component:field" prefix first picks a component. CloneAsset
 * registers an edited copy under a new ID. ReplaceAsset later moves that copy onto the old ID and
 * repoints the factions, units or weapons that held the old object. Material calls go through the
 * asset's MC_Matlist component.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using System;
using Landfall.Modding;
using Landfall.TABS;
using TMPro;
using InControl;
using Sirenix.OdinInspector;
using UnityEngine.SceneManagement;
using Pathfinding;
using UnityEngine.UI;

using HarmonyLib;
using System.Reflection;
using System.Reflection.Emit;


using GarneNo.Database;

using GarneNo.Helpers;

namespace GarneNo.Assets
{
	// Base Class
	//----------------------------
	public class MC_AssetHandler
	{
		/// <summary>
		/// Created with the type; Init has an empty body.
		/// </summary>
		public readonly static MC_AssetHandler _instance = new MC_AssetHandler();
		public       void Init(){}

		/// <summary>
		/// Editing never touches the original, because this returns a registered clone that has its
		/// own ID.
		/// </summary>
		public object PrepareForEdit(DatabaseID originalID, AssetType assetType)
		{		
			return CloneAsset(originalID, assetType);
		}

		/// <summary>
		/// Steps run in this order: fetch the original, instantiate a copy, give it a new ID
		/// derived from the original, write that ID into the copy, then add it to the database. The
		/// database key and the copy's own GUID therefore match. The result is the copy, already
		/// registered.
		/// </summary>
		public object CloneAsset(DatabaseID originalID, AssetType assetType)
		{
			if (MCCreatorController._instance.DebugMode) {Debug.Log("MC_AssetHandler.CloneAsset " + assetType.ToString() + " - " + originalID);}

			//-------------------
			// Get Asset
			object originalItem = MC_DatabaseMaster._instance.GetItemByGUID(originalID, assetType);

			//-------------------
			// Instantiate
			object newItem = MC_DatabaseMaster._instance.InstantiateItem(originalItem, assetType);

			//-------------------
			// Unit - Make Copies of the Unit Power Store
			if (assetType == AssetType.UNIT)
			{
				// Unit power store data is copied from the original blueprint to the clone by this
				// explicit call, and only for units.
				MC_UnitPowerStore.CopyData(originalItem as UnitBlueprint, newItem as UnitBlueprint);
			}			

			if (MCCreatorController._instance.DebugMode) {Debug.Log("MC_AssetHandler.CloneAsset GOT CLONE = " + newItem);}

			//-------------------
			// New DatabaseID
			DatabaseID newID = MC_DatabaseMaster._instance.GetNewID(originalID, assetType);

			//-------------------
			// Give New GUID
			MC_DatabaseMaster._instance.SetItemGUID<object>(ref newItem, assetType, newID);

			//-------------------
			// Add to Database
			MC_DatabaseMaster._instance.AddItemToDatabase<object>(ref newItem, assetType, newID);

			if (MCCreatorController._instance.DebugMode) {Debug.Log("MC_AssetHandler.CloneAsset DONE - " + newItem);}

			return newItem;
		}

		/// <summary>
		/// Only units, weapons and projectiles are dispatched. Any other type is left untouched,
		/// and the same reference is returned.
		/// </summary>
		public object CloneAllSubAssets(ref object item, AssetType assetType)
		{
			if (MCCreatorController._instance.DebugMode) {Debug.Log("MC_AssetHandler.CloneAllSubAssets " + assetType.ToString() + " " + item);}

			if (assetType == AssetType.UNIT)		{MC_AssetHandler_Unit._instance.CloneAllSubAssets((UnitBlueprint)item);}
			if (assetType == AssetType.WEAPON)		{MC_AssetHandler_Weapon._instance.CloneAllSubAssets((GameObject)item);}

			if (assetType == AssetType.PROJECTILE)	{MC_AssetHandler_Projectile._instance.CloneAllSubAssets((GameObject)item);}

			return item;
		}

		/// <summary>
		/// Makes the edited copy take over the old ID. For example, if editing unit A produced
		/// clone B, A's object is destroyed, B is removed under B, restamped as A and re-added
		/// under A. Then every holder of A is repointed to the new object.
		/// </summary>
		public void ReplaceAsset(DatabaseID NewAssetID, DatabaseID OldAssetID, AssetType assetType)
		{
			if (MCCreatorController._instance.DebugMode) {Debug.Log("MC_AssetHandler.ReplaceAsset " + assetType.ToString() + " NewID:" + NewAssetID + " OldID:" + OldAssetID);}

			object newAsset = MC_DatabaseMaster._instance.GetItemByGUID(NewAssetID, assetType);
			DatabaseID oldAssetID = OldAssetID;

			if (MCCreatorController._instance.DebugMode) {Debug.Log("MC_AssetHandler.ReplaceAsset NEW ASSET = " + newAsset);}

			// Buf needed db references
			switch(assetType)
			{
				case AssetType.UNIT:
					// Fetched before DestroyAsset, since that call removes the old unit from the
					// database.
					Faction[] FactionsByUnit = MC_DatabaseMaster._instance.db.GetFactionsByUnit(OldAssetID);

					DestroyAsset(OldAssetID, assetType);
					MC_DatabaseMaster._instance.RemoveItemFromDatabase(NewAssetID, assetType);
					MC_DatabaseMaster._instance.SetItemGUID<object>(ref newAsset, assetType, oldAssetID);
					MC_DatabaseMaster._instance.AddItemToDatabase<object>(ref newAsset, assetType, oldAssetID);
					ApplyItemToAssets(newAsset, assetType, oldAssetID, FactionsByUnit);

					break;

				case AssetType.WEAPON:
				{
					DestroyAsset(OldAssetID, assetType);
					MC_DatabaseMaster._instance.RemoveItemFromDatabase(NewAssetID, assetType);
					MC_DatabaseMaster._instance.SetItemGUID<object>(ref newAsset, assetType, oldAssetID);
					MC_DatabaseMaster._instance.AddItemToDatabase<object>(ref newAsset, assetType, oldAssetID);
					ApplyItemToAssets(newAsset, assetType, oldAssetID);
				}
				break;

				case AssetType.PROJECTILE:
				{
					DestroyAsset(OldAssetID, assetType);
					MC_DatabaseMaster._instance.RemoveItemFromDatabase(NewAssetID, assetType);
					MC_DatabaseMaster._instance.SetItemGUID<object>(ref newAsset, assetType, oldAssetID);
					MC_DatabaseMaster._instance.AddItemToDatabase<object>(ref newAsset, assetType, oldAssetID);
					ApplyItemToAssets(newAsset, assetType, oldAssetID);
				}
				break;

				// Other types are only re-keyed; nothing that refers to them is patched.
				default:
					DestroyAsset(OldAssetID, assetType);
					MC_DatabaseMaster._instance.RemoveItemFromDatabase(NewAssetID, assetType);
					MC_DatabaseMaster._instance.SetItemGUID<object>(ref newAsset, assetType, oldAssetID);
					MC_DatabaseMaster._instance.AddItemToDatabase<object>(ref newAsset, assetType, oldAssetID);
					
					break;
			}
		}

		/// <summary>
		/// For units, sub-assets are destroyed while the unit is still registered. The item must
		/// also be fetched before it is removed, because the lookup goes by ID.
		/// </summary>
		public void DestroyAsset(DatabaseID assetID, AssetType assetType)
		{
			if (MCCreatorController._instance.DebugMode) {Debug.Log("MC_AssetHandler.DestroyAsset = " + assetID);}

			// Destroy Sub Assets
			if (assetType == AssetType.UNIT) {MC_AssetHandler_Unit._instance.DestroyAllSubAssets(assetID);}

			// Item
			object asset = MC_DatabaseMaster._instance.GetItemByGUID(assetID, assetType);

			// Remove References
			MC_DatabaseMaster._instance.RemoveItemFromDatabase(assetID, assetType);

			// Destroy Item
			MC_DatabaseMaster._instance.DestroyItem(asset, assetType);
		}

		/// <summary>
		/// Reads from the creator's active asset for the current mode. A handler declines a name by
		/// returning the string "ParamNotFound"; any other value, including null, is returned as
		/// is. For types with no case below, val stays null, which is not "ParamNotFound", so such
		/// types always get null.
		/// </summary>
		public object DataFromAsset(string paramName, int listIndex, int parentListIndex)
		{	
			object asset = MCCreatorController._instance.ActiveAsset;
            AssetType assetType = MC_HelperFunctions.ModeTypeToAssetType(MCCreatorController._instance.CurrentMode);
            object val = null;

			
			//-------------------------
            // Specific Cases
            switch(assetType)
			{
				case AssetType.UNIT: 		val = MC_AssetHandler_Unit._instance.DataFromAsset(paramName, (UnitBlueprint)asset, listIndex, parentListIndex);            			break;
				case AssetType.FACTION: 	val = MC_AssetHandler_Faction._instance.DataFromAsset(paramName, (Faction)asset, listIndex, parentListIndex);            			break;
				
				case AssetType.WEAPON: 		val = MC_AssetHandler_Weapon._instance.DataFromAsset(paramName, (GameObject)asset, listIndex, parentListIndex);            			break;
				case AssetType.PROJECTILE: 	val = MC_AssetHandler_Projectile._instance.DataFromAsset(paramName, (GameObject)asset, listIndex, parentListIndex);            			break;
			}	

			//-------------------------
			// Success?
			if (((val as string) != "ParamNotFound")) 	{ return val; }
            val = null;

			//-------------------------
            // Base Data
            int i=0;

			// The stored text is a sound reference such as "Cat/Snd (p=1.5)". An explicit "p="
			// value wins; otherwise the pitch multiplier of the named category is used. A null or
			// empty reference gives 1, and an unknown category gives null.
			if (paramName == "Pitch")
			{
				string val1 = (string)GetValue(ref asset, paramName, assetType); if (val1 == null || val1 == "") {return 1;}

				string[] strings = val1.Split(char.Parse("/"));

				string category, sound;

				// Search for (p=
				if (val1.ToLowerInvariant().Contains("p="))
				{
					// The +2 skips past "p=". For "Cat/Snd (p=1.5)", sub is "1.5)", return1 is
					// "1.5" and 1.5 is returned. If it doesn't parse, the category lookup follows.
					int pIndex = val1.ToLowerInvariant().IndexOf("p=") + 2;

					string sub = val1.Substring(pIndex); 
					int subIndex = sub.ToLowerInvariant().IndexOf(")"); 
					string return1 = sub.Substring(0,subIndex);

					float rVal = 1.0f;

					if (float.TryParse(return1, out rVal))
					{
						return rVal;
					}
				}

				// The reference is expected to contain a '/', and the part before it is the sound
				// bank category name.
				category = strings[0]; sound = strings[1];

				var sndCats = ServiceLocator.GetService<SoundPlayer>().soundBank.Categories;
				for (i=0; i<sndCats.Length; i++)
				{
					if (sndCats[i].categoryName == category)
					{
						return sndCats[i].pitchMultiplier;
					}
				}

				return null;
			}

			// Any name containing "Ref" reads as a string, with null or empty shown as "None".
			if (paramName.Contains("Ref"))
			{
				string val1 = (string)GetValue(ref asset, paramName, assetType);

				if (val1 == null || val1 == "") { return "None"; }
				else { return val1;}
			}
			
			// Plain field read, or a prefixed component field read.
			return GetValue(ref asset, paramName, assetType);
			
		}

		/// <summary>
		/// Writes into the active asset directly, since it is held by reference. A true result from
		/// a type handler means the write is done. The faction handler's result isn't kept, so
		/// faction params are also written by reflection.
		/// </summary>
		public void DataToAsset(string paramName, object value, int listIndex, int parentListIndex)
		{
			if (MCCreatorController._instance.DebugMode) {Debug.Log("+MC_AssetHandler.DataToAsset - " + paramName + " - " + value + " - " + listIndex + " - " + parentListIndex);}

			// Asset is stored by refrecnce, no need to GET and SET

			//-------------------------
			// Vars
			object asset = MCCreatorController._instance.ActiveAsset;
            AssetType assetType = MC_HelperFunctions.ModeTypeToAssetType(MCCreatorController._instance.CurrentMode);
			bool val = false;

			//-------------------------
            // Specific Cases
            switch(assetType)
			{
				case AssetType.UNIT: 		val = MC_AssetHandler_Unit._instance.DataToAsset(paramName, (UnitBlueprint)asset, value, listIndex, parentListIndex);            				break;
				case AssetType.FACTION: 	MC_AssetHandler_Faction._instance.DataToAsset(paramName, (Faction)asset, value, listIndex, parentListIndex);            				break;
				
				case AssetType.WEAPON: 		val = MC_AssetHandler_Weapon._instance.DataToAsset(paramName, (GameObject)asset, value, listIndex, parentListIndex);            		

										// A true result from the weapon handler ends the call only
										// for these prefixes and the two spawn rows it sets. Other
										// weapon params are also written by the reflection path below.
										val = val && (paramName.StartsWith("MeleeWeaponSpawn:") || paramName.StartsWith("MCTrail:") || paramName.StartsWith("MCMuzzle:")
											|| paramName.StartsWith("MCM:") || paramName.StartsWith("MCMB:") || paramName.StartsWith("MCHitFx:") || paramName.StartsWith("MCSnd:")
											|| paramName == "RangeWeapon:ObjectToSpawn" || paramName == "RangeWeapon:unitToSpawn");
										
										break;

				case AssetType.PROJECTILE: 	val = MC_AssetHandler_Projectile._instance.DataToAsset(paramName, (GameObject)asset, value, listIndex, parentListIndex);            			break;
			}	

			if (val)
			{
				return;
			}

			// Params containing "Ref" always store a sound name string. A DatabaseID is resolved
			// through the SOUND table, a string is kept as is, and null or any other type stores
			// "".
			if (paramName.Contains("Ref"))
			{
				string soundName = ""; 

				if (value != null)
				{
					if (value is DatabaseID) 	{ soundName  = (string)MC_DatabaseMaster._instance.GetItemByGUID((DatabaseID)value, AssetType.SOUND); }
						else if (value is string) { soundName = (string) value; }
				}

				object passVal = soundName;

				SetValue(ref asset, paramName, ref passVal, assetType);	
			}
			else
			{
				// The value is stored without conversion, so it must already match the field's
				// type.
				SetValue(ref asset, paramName, ref value, assetType);	
			}
		}

		//----------------------------------
		// Materials
		//----------------------------------

		public int GetMaterialCount(GameObject asset, AssetType type)
		{
			// A null asset counts as having no materials.
			if (asset == null) {return 0;}

			return GetMatlist(asset, type).GetMatCount();
		}

		public Material GetMaterial(GameObject asset, AssetType type, int index)
		{
			if (asset == null) {return null;}

			return GetMatlist(asset, type).GetMaterial(index);	
		}

		public void SetMaterial(GameObject asset, AssetType type, int index, Material mat)
		{			
			if (asset == null) {return;}

			GetMatlist(asset, type).SetMaterial(mat, index);
		}

		public string[] GetMaterialNamesList(GameObject asset, AssetType type)
		{
			if (MCCreatorController._instance.DebugMode) {Debug.Log("GetMaterialNamesList - " + asset + " " + MC_DatabaseMaster._instance.GetItemGUID(asset, type));}

			return GetMatlist(asset, type).GetMaterialNames();
		}

		/// <summary>
		/// Material names are resolved one at a time and written to slots 0, 1, 2 and so on in
		/// array order. A null asset is only checked after the debug log, which reads mats.Length.
		/// </summary>
		public void SetMaterialsByName(GameObject asset, string[] mats, AssetType type)
		{
			if (MCCreatorController._instance.DebugMode) {Debug.Log("MC_AssetHandler.SetMaterialsByName - " + type + " " + asset + " withMatCount:" + mats.Length);}

			if (asset == null) {return;}

			MC_Matlist matlist = GetMatlist(asset, type);			

			if (MCCreatorController._instance.DebugMode) {Debug.Log("MC_AssetHandler.SetMaterialsByName GOT MATLIST - " + matlist);}

			for (int i=0; i<mats.Length; i++)
			{
				if (MCCreatorController._instance.DebugMode) {Debug.Log("MC_AssetHandler.SetMaterialsByName TRYING TO GET MAT " + i + " BY NAME - " + mats[i]);}

				Material mat = (Material)MC_DatabaseMaster._instance.GetItemByName(mats[i], AssetType.MATERIAL, true);

				if (MCCreatorController._instance.DebugMode) {Debug.Log("MC_AssetHandler.SetMaterialsByName GOT MAT " + i + " - " + mat);}

				matlist.SetMaterial(mat, i);
			}
		}

		//-------------------
		private MC_Matlist GetMatlist(GameObject asset, AssetType type)
		{
			if (MCCreatorController._instance.DebugMode) {Debug.Log("MC_AssetHandler.GetMatlist - " + type + " " + asset);}

			// Only the root GameObject is searched, not its children.
			return asset.GetComponent<MC_Matlist>();
		}

		//---------------------
		private void ApplyItemToAssets(object newAsset, AssetType assetType, DatabaseID assetID, object preFetch = null)
		{
			if (MCCreatorController._instance.DebugMode) {Debug.Log("ApplyItemToAssets rangeweapon " + assetType + " " + newAsset + " " + assetID);}

			if (assetType == AssetType.UNIT)
			{
				Faction[] factions = (Faction[])preFetch;

				foreach (Faction f in factions)
				{
					// Construct new Units but put the new unit in the place of the previous, to maintain unit order
					List<UnitBlueprint> builtUnitList = new List<UnitBlueprint>();

					// The faction's units are rebuilt without the old ID, and the index where it
					// first appeared is remembered. Null units and units without an Entity are
					// dropped. For example, [X, A, Y] with A replaced gives [X, Y] with
					// listPosition 1, and the insert below makes [X, new, Y]. If A was absent, the
					// new unit is appended.
					int listPosition = -1;
					foreach (UnitBlueprint ub in f.Units)
					{
						if (ub != null && ub.Entity != null)
						{
							if (ub.Entity.GUID != assetID)	{ builtUnitList.Add(ub); }
								else if (listPosition < 0) {listPosition = builtUnitList.Count;}
						}
					}

					// Insert the modified unit at the position of the old unit, or at the end if that doesn't exist
					builtUnitList.Insert(listPosition < 0 ? builtUnitList.Count : listPosition, (UnitBlueprint)newAsset);

					f.Units = builtUnitList.ToArray();
					// Re-sorting by cost, only when the faction's auto-sort is on, happens before
					// the faction is sanitized.
					if (MC_AssetHandler_Faction.GetAutoSort(f)) { MC_AssetHandler_Faction._instance.SortByCost(f, false); };
					MC_Compat.SanitizeFaction(f);
				}
			}

			// Apply Changes

			// Weapons are OUTSIDE of the Asset we just changed (ie. The Unit) so need to also
			// update thie weapon in those assets by Unit
			if (assetType == AssetType.WEAPON)
			{
				// Only units whose mod ID is below -1 are checked. Each hand that holds the
				// replaced weapon gets its own fresh clone, takes over the old weapon's transform,
				// and the old object is destroyed.
				foreach (IDatabaseEntity item in MC_DatabaseMaster._instance.db.UnitList)
				{
					UnitBlueprint ub = (UnitBlueprint)item;

					// IF THIS WEAPON IS CUSTOM
					if (ub.Entity.GUID.m_modID < -1)
					{ 
						if (ub.LeftWeapon != null && MC_DatabaseMaster._instance.GetItemGUID(ub.LeftWeapon, AssetType.WEAPON) == assetID) 
						{ 
							GameObject oldWeapon = ub.LeftWeapon; 
							// newAsset is overwritten with each clone, so a right-hand copy is
							// cloned from the left-hand copy made just before.
							newAsset = MC_DatabaseMaster._instance.CloneItemGameObject(newAsset, AssetType.WEAPON);
							MC_AssetHandler_Weapon._instance.TransferWeaponTransform(ub.LeftWeapon, (GameObject)newAsset);
							ub.LeftWeapon = (GameObject)newAsset; 
							MC_DatabaseMaster._instance.DestroyItem(oldWeapon, AssetType.WEAPON);
						}

						if (ub.RightWeapon != null && MC_DatabaseMaster._instance.GetItemGUID(ub.RightWeapon, AssetType.WEAPON) == assetID) 
						{ 
							GameObject oldWeapon = ub.RightWeapon; 
							newAsset = MC_DatabaseMaster._instance.CloneItemGameObject(newAsset, AssetType.WEAPON);
							MC_AssetHandler_Weapon._instance.TransferWeaponTransform(ub.RightWeapon, (GameObject)newAsset);
							ub.RightWeapon = (GameObject)newAsset; 
							MC_DatabaseMaster._instance.DestroyItem(oldWeapon, AssetType.WEAPON);
						}
					}
				}
			}

			// Projectiles are INSIDE of the Asset we just changed (ie. The Weapon) so we need to

			if (assetType == AssetType.PROJECTILE)
			{
				foreach (GameObject item in MC_DatabaseMaster._instance.db.WeaponList)
				{
					// Each custom weapon whose RangeWeapon spawns a projectile with the replaced
					// ID gets a fresh projectile clone. The clone is given a TFBGames.Projectile
					// component if it lacks one, and the old spawn object is destroyed.
					DatabaseID oldWeaponID = item.GetComponent<WeaponItem>().Entity.GUID;

					// IF THIS ASSET IS CUSTOM
					if (oldWeaponID.m_modID < -1)
					{
						RangeWeapon rw = item.GetComponentInChildren<RangeWeapon>();

						if (MCCreatorController._instance.DebugMode) {Debug.Log("ApplyItemToAssets CHECKING rangeweapon " + rw);}
						if (MCCreatorController._instance.DebugMode && rw != null) {Debug.Log("ApplyItemToAssets CHECKING rangeweapon ObjectToSpawn " + rw.ObjectToSpawn);}

						ProjectileEntity proj = rw != null && rw.ObjectToSpawn != null ? rw.ObjectToSpawn.GetComponent<ProjectileEntity>() : null;

						if (proj != null && proj.Entity.GUID == assetID)
						{
							GameObject oldProjectile = rw.ObjectToSpawn;
							GameObject newProjectile = MC_DatabaseMaster._instance.CloneItemGameObject(newAsset, AssetType.PROJECTILE);

							if (newProjectile.GetComponent<TFBGames.Projectile>() == null) { newProjectile.AddComponent<TFBGames.Projectile>(); }

							rw.ObjectToSpawn = newProjectile;

							// The registered database item itself is never destroyed here, even if
							// a weapon pointed straight at it.
							if (oldProjectile != null && oldProjectile != (GameObject)newAsset)	{MC_DatabaseMaster._instance.DestroyItem(oldProjectile, AssetType.PROJECTILE);}

							// The weapon's contents have changed, so it is pushed on to the units
							// that hold copies of it, through the WEAPON branch.
							ApplyItemToAssets(item, AssetType.WEAPON, oldWeaponID);
						}
					}
				}
			}
		}

		//---------------------

		public object GetValue(ref object item, string paramName, AssetType assetType)
		{
			// Subcomponent for prefix (eg. "PlayerBlueprint:Name" -> item.PlayerBlueprint.Name) 
			object comp = TryGetComponent(ref item, paramName, assetType);
			// With no matching component, the field is read on item, which for a prefixed unit
			// param is already the UnitBase. Only fields are read, public or not, never
			// properties. A name with no matching field gives null.
			object target = comp == null ? item : comp;

			// Remove prefix
			if (paramName.Contains(":"))
			{
				// For "RangeWeapon:ObjectToSpawn", the field name left is "ObjectToSpawn".
				paramName = paramName.Substring(paramName.IndexOf(":") + 1);
			}

			// Fields
			FieldInfo fi = target.GetType().GetField(paramName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
			if (fi != null) {
				return fi.GetValue(target);
			}

			return null;
		}

		public void SetValue(ref object item, string paramName, ref object value, AssetType assetType)
		{
			// Subcomponent for prefix (eg. "PlayerBlueprint:Name" -> item.PlayerBlueprint.Name) 
			object comp = TryGetComponent(ref item, paramName, assetType);
			object target = comp == null ? item : comp;

			// Remove prefix
			if (paramName.Contains(":"))
			{
				paramName = paramName.Substring(paramName.IndexOf(":") + 1);
			}

			if (paramName == "soundRef" || paramName == "soundEffectRef")
			{
				// These two names are first tried as public properties with the first letter
				// raised, such as "soundRef" to "SoundRef". If that property is missing or has no
				// setter, the field path below is used.
				var prop = target.GetType().GetProperty(char.ToUpperInvariant(paramName[0]) + paramName.Substring(1), BindingFlags.Instance | BindingFlags.Public);
				if (prop != null && prop.CanWrite)
				{
					prop.SetValue(target, value);
					return;
				}
			}

			// Fields
			FieldInfo fi = target.GetType().GetField(paramName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
			// A name with no matching field is ignored without error.
			if (fi != null) {fi.SetValue(target, value);}

			return;
		}

		/// <summary>
		/// item is passed by ref, so for units the caller's item is replaced by UnitBase whenever
		/// the name has a prefix. The prefix is matched by type name: first on the root GameObject,
		/// then on children including inactive ones, and the first match wins. A name without ':'
		/// gives null.
		/// </summary>
		private object TryGetComponent(ref object item, string paramName, AssetType assetType)
		{
			// Subcomponent for prefix (eg. "PlayerBlueprint:Name" -> unit.PlayerBlueprint.Name) 
			if (paramName.Contains(":"))
			{
				// Unit blueprint doesn't hold the values so need to get the UnitBase 
				if (assetType == AssetType.UNIT) { item = ((UnitBlueprint)item).UnitBase; }

				// Continue on as normal
				string comp = paramName.Substring(0,paramName.IndexOf(":"));

				object c = ((GameObject)item).GetComponent(comp);

				// Casting to Component uses Unity's equality, so a destroyed component counts as
				// null.
				if (c != null && (Component)c != null) {return c;}

				foreach (Component comp1 in ((GameObject)item).GetComponentsInChildren<Component>(true))
				{
					if (comp1 != null && comp1.GetType().Name == comp)	{return comp1;}
				}
			}

			return null;
		}

		//-------------------------
		public List<object> ListToListObject<T>(T[] list)
		{
			// Copies each element, boxed, into a new list.
			return list.Cast<object>().ToList<object>();
		}
	}
}
