/*
 * Edits creator assets held in the shared database. It clones an asset so it can be edited under a
 * new ID, later swaps the edited clone in under the original ID, and repoints factions, units and
 * weapons at it. Reads and writes of the active asset's parameters go first to the per-type
 * handler (unit, faction, weapon, projectile), then fall back to reflection over fields,
 * optionally on a named component. Material slots are read and written through the MC_Matlist
 * component on a GameObject. The class keeps no state of its own and works through the
 * MC_DatabaseMaster and MCCreatorController singletons.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using Landfall.TABS;
using GarneNo.Helpers;
using TFBGames;
using UnityEngine;

namespace GarneNo.Assets
{
    public class MC_AssetHandler
    {
        /// <summary>
        /// Single shared instance, created when the class is first used; callers reach every method
        /// through it.
        /// </summary>
        public static readonly MC_AssetHandler _instance = new MC_AssetHandler();
        public void Init()
        {
            
        }

        /// <summary>
        /// Editing starts from a copy: the original stays untouched in the database, and the
        /// returned clone, registered under its own new ID, is what the editor changes.
        /// </summary>
        public object PrepareForEdit(DatabaseID originalID, AssetType assetType)
        {
            object newAsset = CloneAsset(originalID, assetType);
            return newAsset;
        }
        
        /// <summary>
        /// Looks up the original by ID, instantiates a copy through the database, gives it a new ID
        /// derived from the original and registers it, so the clone can be found by that ID
        /// straight away. The clone is returned and the original is not changed.
        /// </summary>
        public object CloneAsset(DatabaseID originalID, AssetType assetType)
        {
            if (MCCreatorController._instance.DebugMode) Debug.Log("CloneAsset " + assetType.ToString() + " - " + originalID);
            // Get Asset
            object originalAsset = Database.MC_DatabaseMaster._instance.GetItemByGUID(originalID, assetType);

            // Clone Asset
            object newAsset = Database.MC_DatabaseMaster._instance.InstantiateItem(originalAsset, assetType);
            if (MCCreatorController._instance.DebugMode) Debug.Log("CloneAsset GOT CLONE = " + newAsset);

            // Get New GUID
            DatabaseID newGUID = Database.MC_DatabaseMaster._instance.GetNewID(originalID, assetType);
            // The ID is written into the clone before it is added, so the stored entry and the
            // item's own GUID match.
            Database.MC_DatabaseMaster._instance.SetItemGUID(ref newAsset, assetType, newGUID);

            // Add Asset to list
            Database.MC_DatabaseMaster._instance.AddItemToDatabase(ref newAsset, assetType, newGUID);
            if (MCCreatorController._instance.DebugMode) Debug.Log("CloneAsset DONE - " + newAsset);

            // Return new asset
            return newAsset;
        }

        /// <summary>
        /// Delegates to the type-specific handler for units, weapons and projectiles; any other
        /// type is returned unchanged. The same reference that was passed in is returned.
        /// </summary>
        public object CloneAllSubAssets(ref object item, AssetType assetType)
        {
            if (MCCreatorController._instance.DebugMode) Debug.Log("CloneAllSubAssets " + assetType.ToString() + " " + item);

            if (assetType == AssetType.UNIT) MC_AssetHandler_Unit._instance.CloneAllSubAssets((UnitBlueprint)item);
            if (assetType == AssetType.WEAPON) MC_AssetHandler_Weapon._instance.CloneAllSubAssets((GameObject)item);
            if (assetType == AssetType.PROJECTILE) MC_AssetHandler_Projectile._instance.CloneAllSubAssets((GameObject)item);

            return item;
        }

        /// <summary>
        /// Makes the edited asset take the place of the original. The old asset is destroyed, and
        /// the new one is removed under its temporary ID, re-stamped with the old ID and added back
        /// under it, so lookups by the old ID now find the edited version. For units, weapons and
        /// projectiles, references held by other assets are then updated.
        /// </summary>
        public void ReplaceAsset(DatabaseID NewAssetID, DatabaseID OldAssetID, AssetType assetType)
        {
            if (MCCreatorController._instance.DebugMode)
                Debug.Log("ReplaceAsset " + assetType.ToString() + " NewID:" + NewAssetID + " OldID:" + OldAssetID);

            // Get New Asset
            object newAsset = Database.MC_DatabaseMaster._instance.GetItemByGUID(NewAssetID, assetType);
            if (MCCreatorController._instance.DebugMode)
                Debug.Log("ReplaceAsset NEW ASSET = " + newAsset);

            // Destroy old Asset
            switch (assetType)
            {
                // The factions containing the old unit are read while it is still in the database,
                // before DestroyAsset runs. They are then passed to ApplyItemToAssets so the
                // replacement can be added to each of them.
                case AssetType.UNIT:
                {
                    // Get Factions for unit
                    Faction[] factions = Database.MC_DatabaseMaster._instance.db.GetFactionsByUnit(OldAssetID);
                    DestroyAsset(OldAssetID, assetType);

                    Database.MC_DatabaseMaster._instance.RemoveItemFromDatabase(NewAssetID, assetType); // Remove new asset from database
                    Database.MC_DatabaseMaster._instance.SetItemGUID(ref newAsset, assetType, OldAssetID);
                    Database.MC_DatabaseMaster._instance.AddItemToDatabase(ref newAsset, assetType, OldAssetID);

                    // Apply item to other assets
                    ApplyItemToAssets(newAsset, assetType, OldAssetID, factions);

                    break;
                }
                case AssetType.WEAPON:
                {
                    DestroyAsset(OldAssetID, assetType);

                    Database.MC_DatabaseMaster._instance.RemoveItemFromDatabase(NewAssetID, assetType); // Remove new asset from database
                    Database.MC_DatabaseMaster._instance.SetItemGUID(ref newAsset, assetType, OldAssetID);
                    Database.MC_DatabaseMaster._instance.AddItemToDatabase(ref newAsset, assetType, OldAssetID);

                    // Apply item to other assets
                    ApplyItemToAssets(newAsset, assetType, OldAssetID);

                    break;
                }
                case AssetType.PROJECTILE:
                {
                    DestroyAsset(OldAssetID, assetType);

                    Database.MC_DatabaseMaster._instance.RemoveItemFromDatabase(NewAssetID, assetType); // Remove new asset from database
                    Database.MC_DatabaseMaster._instance.SetItemGUID(ref newAsset, assetType, OldAssetID);
                    Database.MC_DatabaseMaster._instance.AddItemToDatabase(ref newAsset, assetType, OldAssetID);

                    // Apply item to other assets
                    ApplyItemToAssets(newAsset, assetType, OldAssetID);

                    break;
                }
                // Other asset types are only swapped in the database; no other assets are
                // repointed.
                default:
                {
                    DestroyAsset(OldAssetID, assetType);

                    Database.MC_DatabaseMaster._instance.RemoveItemFromDatabase(NewAssetID, assetType); // Remove new asset from database
                    Database.MC_DatabaseMaster._instance.SetItemGUID(ref newAsset, assetType, OldAssetID);
                    Database.MC_DatabaseMaster._instance.AddItemToDatabase(ref newAsset, assetType, OldAssetID);

                    break;
                }
            }
        }

        /// <summary>
        /// Unit sub-assets are destroyed first. The item is then fetched by ID while its entry
        /// still exists, the entry is removed, and the fetched object is passed to DestroyItem.
        /// </summary>
        public void DestroyAsset(DatabaseID assetID, AssetType assetType)
        {
            if (MCCreatorController._instance.DebugMode)
                Debug.Log("DESTORYING ASSET = " + assetID);

            // Destroy Children
            if (assetType == AssetType.UNIT)
                MC_AssetHandler_Unit._instance.DestroyAllSubAssets(assetID);

            // Destroy new Asset
            object asset = Database.MC_DatabaseMaster._instance.GetItemByGUID(assetID, assetType);
            Database.MC_DatabaseMaster._instance.RemoveItemFromDatabase(assetID, assetType);
            Database.MC_DatabaseMaster._instance.DestroyItem(asset, assetType);
        }

        /// <summary>
        /// Reads a parameter of the active asset, whose type comes from the current creator mode.
        /// The per-type handler answers first and signals an unknown parameter by returning the
        /// string "ParamNotFound". Only then does the generic path run: special handling for
        /// "Pitch" and for names containing "Ref", otherwise a reflected field read through
        /// GetValue.
        /// </summary>
        public object DataFromAsset(string paramName, int listIndex, int parentListIndex)
        {
            object asset = MCCreatorController._instance.ActiveAsset;
            AssetType assetType = MC_HelperFunctions.ModeTypeToAssetType(MCCreatorController._instance.CurrentMode);

            // If the mode maps to none of the four types, value stays null, and the check below
            // returns that null without trying the generic path.
            object value = null;
            if (assetType == AssetType.UNIT)
                value = MC_AssetHandler_Unit._instance.DataFromAsset(paramName, (UnitBlueprint)asset, listIndex, parentListIndex);
            if (assetType == AssetType.FACTION)
                value = MC_AssetHandler_Faction._instance.DataFromAsset(paramName, (Faction)asset, listIndex, parentListIndex);
            if (assetType == AssetType.WEAPON)
                value = MC_AssetHandler_Weapon._instance.DataFromAsset(paramName, (GameObject)asset, listIndex, parentListIndex);
            if (assetType == AssetType.PROJECTILE)
                value = MC_AssetHandler_Projectile._instance.DataFromAsset(paramName, ((GameObject)asset).gameObject, listIndex, parentListIndex);
            
            // If we got data, then no more processing needed
            try
            {
                // A non-string result such as an int, bool or DatabaseID makes the string cast
                // throw, and the catch returns it as it is. A null passes the cast and is
                // returned, as is any other string. Only the sentinel string falls through to the
                // code below.
                if ((string) value == "ParamNotFound") value = null;
                else return value;
            }
            catch (Exception e)
            {
                return value;
            }

            // Do any additional processing of required values
            
            // Set Pitch Label
            if (paramName == "Pitch")
            {
                // Pitch is derived from the stored sound reference string; a missing or empty
                // reference gives the default pitch 1.
                string stringName = (string)GetValue(ref asset, paramName, assetType);

                if (stringName == null || stringName == "")
                    return 1;

                string[] names = stringName.Split(char.Parse("/"));
                string category;
                
                if (stringName.ToLower().Contains("p="))
                {
                    // An inline pitch of the form "p=<number>)" takes priority over the category
                    // value. For "Cat/Name (p=1.5)", the text after "p=" is "1.5)", which is cut
                    // at ")" to "1.5" and parsed with the invariant culture to 1.5f. If parsing
                    // fails, the category lookup below is used.
                    int strindex = stringName.ToLower().IndexOf("p=") + 2;
                    string pstring = stringName.Substring(strindex);
                    int strindex1 = pstring.ToLower().IndexOf(")");
                    string p = pstring.Substring(0, strindex1);

                    float pitch = 1;
                    if (float.TryParse(p, NumberStyles.Float, CultureInfo.InvariantCulture, out pitch))
                        return pitch;
                }

                // Otherwise the text before the first "/" names a sound category. The pitch
                // multiplier of the first sound bank category with exactly that name is returned,
                // or null if none matches.
                category = names[0];
                string soundName = names[1];
                
                SoundCategory[] categories = ServiceLocator.GetService<SoundPlayer>().soundBank.Categories;
                for (int i = 0; i < categories.Length; i++)
                {
                    if (categories[i].categoryName == category)
                        return categories[i].pitchMultiplier;
                }
                return null;
            }
            // catch Soundbank refs and get the stringname
            else if (paramName.Contains("Ref"))
            {
                // Sound reference fields are shown as their stored string, with null or empty
                // shown as "None".
                string stringName = (string)GetValue(ref asset, paramName, assetType);
                return stringName != null && stringName != "" ? stringName : "None";
            } 
            // attempt to get value
            return GetValue(ref asset, paramName, assetType);
        }

        /// <summary>
        /// Writes a parameter of the active asset. Only the unit handler's result is recorded in
        /// found, so for factions, weapons and projectiles the generic path below also runs after
        /// their handler. Names containing "Ref" are stored as a sound string; any other name is
        /// written by reflection through SetValue, which does nothing when no matching field
        /// exists.
        /// </summary>
        public void DataToAsset(string paramName, object value, int listIndex, int parentListIndex)
        {
            object asset = MCCreatorController._instance.ActiveAsset;
            AssetType assetType = MC_HelperFunctions.ModeTypeToAssetType(MCCreatorController._instance.CurrentMode);

            bool found = false;
            // Attempt to access data from specific class - 
            // Pass the value if found
            if (assetType == AssetType.UNIT)
                found = MC_AssetHandler_Unit._instance.DataToAsset(paramName, (UnitBlueprint)asset, value, listIndex, parentListIndex);
            if (assetType == AssetType.FACTION)
                MC_AssetHandler_Faction._instance.DataToAsset(paramName, (Faction)asset, value, listIndex, parentListIndex);
            if (assetType == AssetType.WEAPON)
                MC_AssetHandler_Weapon._instance.DataToAsset(paramName, (GameObject)asset, value, listIndex, parentListIndex);
            if (assetType == AssetType.PROJECTILE)
                MC_AssetHandler_Projectile._instance.DataToAsset(paramName,(GameObject)asset, value, listIndex, parentListIndex);

            // Return if we set a value
            if (found) return;
            
            // Do any additional processing of required values

            if (paramName.Contains("Ref"))
            {
                string sound = "";
                // A DatabaseID is resolved to the sound item's string and a string is used
                // directly; null or any other type stores an empty string.
                if (value != null)
                    if (value is DatabaseID)
                        sound = (string)Database.MC_DatabaseMaster._instance.GetItemByGUID((DatabaseID)value, AssetType.SOUND);
                    else
                        if (value is string)
                            sound = (string)value;
                // SetValue takes the value by ref, so the string is boxed into a local object
                // first.
                object newValue = sound;
                SetValue(ref asset, paramName, ref newValue, assetType);
                return;
            }
            // Push data into primary asset
            SetValue(ref asset, paramName, ref value, assetType);
        }

        /// <summary>
        /// Returns 0 for a null asset; otherwise the count comes from the asset's MC_Matlist
        /// component.
        /// </summary>
        public int GetMaterialCount(GameObject asset, AssetType type)
        {
            if (asset == null) return 0;
            
            MC_Matlist matList = GetMatlist(asset, type);
            return matList.GetMatCount();
        }
        
        /// <summary>
        /// Maps the material in slot index back to its database ID; a null asset gives a default
        /// DatabaseID.
        /// </summary>
        public DatabaseID GetMaterial(GameObject asset, AssetType type, int index)
        {
            if (asset == null) return new DatabaseID();
            
            MC_Matlist matList = GetMatlist(asset, type);
            Material mat = matList.GetMaterial(index);
            return Database.MC_DatabaseMaster._instance.GetItemGUID(mat, AssetType.MATERIAL);
        }
        
        /// <summary>
        /// Resolves the material by ID and writes it into slot index of the asset's MC_Matlist; a
        /// null asset is ignored.
        /// </summary>
        public void SetMaterial(GameObject asset, AssetType type, int index, DatabaseID matID)
        {
            if (asset == null) return;
            
            Material mat = (Material)Database.MC_DatabaseMaster._instance.GetItemByGUID(matID, AssetType.MATERIAL);
            GetMatlist(asset, type).SetMaterial(mat, index);
        }

        public string[] GetMaterialNamesList(GameObject asset, AssetType type)
        {
            if (MCCreatorController._instance.DebugMode) Debug.Log("GetMaterialNamesList - " + asset + " " + Database.MC_DatabaseMaster._instance.GetItemGUID(asset, type));
            MC_Matlist matList = GetMatlist(asset, type);
            return matList.GetMaterialNames();
        }

        /// <summary>
        /// Name i is looked up as a material and written to slot i, so the array order sets the
        /// slot order. A null asset is ignored.
        /// </summary>
        public void SetMaterialsByName(GameObject asset, string[] mats, AssetType type)
        {
            if (asset == null) return;
            
            MC_Matlist matList = GetMatlist(asset, type);

            for (int i = 0; i < mats.Length; i++)
            {
                Material mat = (Material)Database.MC_DatabaseMaster._instance.GetItemByName(mats[i], AssetType.MATERIAL, true);
                matList.SetMaterial(mat, i);
            }
        }
        
        /// <summary>
        /// Every material accessor goes through here; the list is the MC_Matlist component on the
        /// GameObject itself, not on a child.
        /// </summary>
        private MC_Matlist GetMatlist(GameObject asset, AssetType type)
        {
            if (MCCreatorController._instance.DebugMode) Debug.Log("GetMatlist - " + asset + " " + Database.MC_DatabaseMaster._instance.GetItemGUID(asset, type));
            return asset.GetComponent<MC_Matlist>();
        }

        /// <summary>
        /// Repoints other assets at a replacement that now carries assetID. A unit is appended to
        /// each faction in preFetch, which must be the Faction[] read before the old unit was
        /// destroyed. Weapons and projectiles are matched by GUID against the assets that use them;
        /// each use gets its own clone carrying the old copy's transform, and the old copy is then
        /// destroyed. Only entries whose mod ID is below -1 are considered.
        /// </summary>
        private void ApplyItemToAssets(object newAsset, AssetType assetType, DatabaseID assetID, object preFetch = null)
        {
            if (MCCreatorController._instance.DebugMode) Debug.Log("ApplyItemToAssets rangeweapon " + assetType.ToString() + " " + newAsset + " " + assetID);

            // If unit, replace to faction
            if (assetType == AssetType.UNIT)
            {
                Faction[] factions = (Faction[])preFetch;
                
                foreach (Faction faction in factions)
                {
                    // Faction.Units is an array, so a list copy is extended and written back.
                    List<UnitBlueprint> unitList = new List<UnitBlueprint>(faction.Units);
                    unitList.Add((UnitBlueprint)newAsset);
                    faction.Units = unitList.ToArray();
                }
            }

            // If Weapon, replace to units
            if (assetType == AssetType.WEAPON)
            {
                // Update Units
                foreach (IDatabaseEntity item in Database.MC_DatabaseMaster._instance.db.UnitList)
                {
                    UnitBlueprint unitB = (UnitBlueprint)item;
                    if (unitB.Entity.GUID.m_modID < -1)
                    {
                        // Left
                        if (unitB.LeftWeapon != null && Database.MC_DatabaseMaster._instance.GetItemGUID(unitB.LeftWeapon, AssetType.WEAPON) == assetID)
                        {
                            // Each matching hand gets its own clone, with the transform copied
                            // from the weapon it replaces; the old instance is destroyed after the
                            // swap.
                            GameObject oldAsset = unitB.LeftWeapon;
                            newAsset = Database.MC_DatabaseMaster._instance.CloneItemGameObject(newAsset, AssetType.WEAPON);
                            MC_AssetHandler_Weapon._instance.TransferWeaponTransform(unitB.LeftWeapon, (GameObject)newAsset);
                            unitB.LeftWeapon = (GameObject)newAsset;
                            Database.MC_DatabaseMaster._instance.DestroyItem(oldAsset, AssetType.WEAPON);
                        }
                        // Right
                        if (unitB.RightWeapon != null && Database.MC_DatabaseMaster._instance.GetItemGUID(unitB.RightWeapon, AssetType.WEAPON) == assetID)
                        {
                            GameObject oldAsset = unitB.RightWeapon;
                            newAsset = Database.MC_DatabaseMaster._instance.CloneItemGameObject(newAsset, AssetType.WEAPON);
                            MC_AssetHandler_Weapon._instance.TransferWeaponTransform(unitB.RightWeapon, (GameObject)newAsset);
                            unitB.RightWeapon = (GameObject)newAsset;
                            Database.MC_DatabaseMaster._instance.DestroyItem(oldAsset, AssetType.WEAPON);
                        }
                    }
                }
            }
            
            // If Projectile, replace to weapons
            if (assetType == AssetType.PROJECTILE)
            {
                // Update Weapons
                foreach (GameObject item in Database.MC_DatabaseMaster._instance.db.WeaponList)
                {
                    // The weapon's own ID is kept so the recursive call below can repoint units at
                    // the updated weapon.
                    DatabaseID entityID = item.GetComponent<WeaponItem>().Entity.GUID;
                    if (entityID.m_modID < -1)
                    {
                        RangeWeapon rangeweapon = item.GetComponentInChildren<RangeWeapon>();
                        if (MCCreatorController._instance.DebugMode) Debug.Log("ApplyItemToAssets CHECKING rangeweapon " + rangeweapon);
                        if (MCCreatorController._instance.DebugMode) Debug.Log("ApplyItemToAssets CHECKING rangeweapon ObjectToSpawn " + (rangeweapon != null ? rangeweapon.ObjectToSpawn : null));
                        // A weapon qualifies when its RangeWeapon spawns a projectile whose GUID
                        // equals the replaced ID.
                        if (rangeweapon != null && rangeweapon.ObjectToSpawn != null && rangeweapon.ObjectToSpawn.GetComponent<ProjectileEntity>().Entity.GUID == assetID)
                        {
                            GameObject oldAsset = rangeweapon.ObjectToSpawn;
                            GameObject t1 = (GameObject)newAsset;
                            t1 = (GameObject)Database.MC_DatabaseMaster._instance.CloneItemGameObject(t1, AssetType.PROJECTILE);
                            // t1 is a fresh clone of newAsset. The transform is copied onto t1, and
                            // t1 itself is assigned. newAsset stays as the database entry.
                            MC_AssetHandler_Weapon._instance.TransferWeaponTransform(rangeweapon.ObjectToSpawn, t1);
                            t1.AddComponent<Projectile>(); // Yellow light junk
                            rangeweapon.ObjectToSpawn = t1;
                            Database.MC_DatabaseMaster._instance.DestroyItem(oldAsset, AssetType.PROJECTILE);
                            
                            // Update the weapon to push the Projectile update
                            ApplyItemToAssets(rangeweapon.gameObject, AssetType.WEAPON, entityID);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Reads a field by name through reflection, either on the item or on one of its
        /// components. A name like "Comp:speed" fetches the component named Comp (on the UnitBase
        /// object for units) and reads its field speed; without a colon, the field is read from the
        /// item itself. Public and non-public instance fields are found but properties are not, and
        /// an unknown name returns null. item is passed by ref because, for a unit with a component
        /// name, it is replaced by the UnitBase.
        /// </summary>
        public object GetValue(ref object item, string paramName, AssetType assetType)
        {
            // Try to get Component info
            object component = TryGetComponent(ref item, paramName, assetType);
            
            // Get the target object
            object target = component == null ? item : component;
            
            // trim if paramname is a component
            if (paramName.Contains(":")) paramName = paramName.Substring(paramName.IndexOf(":") + 1);
            
            // Get the type and field
            Type type = target.GetType();
            FieldInfo fieldType = type.GetField(paramName, BindingFlags.Instance
                                                           | BindingFlags.Public | BindingFlags.NonPublic);
            if (fieldType != null)
                return fieldType.GetValue(target);
            
            
            // Value Not Found
            return null;
        }

        /// <summary>
        /// Writes a field using the same name rules as GetValue; an unknown field name leaves the
        /// target unchanged. If the named component is missing, the field is looked up on the item,
        /// which for units has already been swapped to UnitBase.
        /// </summary>
        public void SetValue(ref object item, string paramName, ref object value, AssetType assetType)
        {
            // Try to get Component info
            object component = TryGetComponent(ref item, paramName, assetType);
            
            // Get the target object
            object target = component == null ? item : component;
            
            // trim if paramname is a component
            if (paramName.Contains(":")) paramName = paramName.Substring(paramName.IndexOf(":") + 1);
            
            // Get the type and field
            Type type = target.GetType();
            FieldInfo fieldType = type.GetField(paramName, BindingFlags.Instance
                                                           | BindingFlags.Public | BindingFlags.NonPublic);
            if (fieldType != null)
                fieldType.SetValue(target, value);
        }

        /// <summary>
        /// Returns the component named before the colon, or null when the name has no colon or no
        /// such component exists. For units, item is first replaced with the blueprint's UnitBase
        /// GameObject, and the caller sees this change through ref. Other items must already be
        /// GameObjects.
        /// </summary>
        private object TryGetComponent(ref object item, string paramName, AssetType assetType)
        {
            // Check if component is needed
            if (paramName.Contains(":"))
            {
                // Update Grab if we are editing units
                if (assetType == AssetType.UNIT) item = ((UnitBlueprint)item).UnitBase;
                
                // Try to get component
                object component = ((GameObject)item).GetComponent(paramName.Substring(0, paramName.IndexOf(":")));
                if (component != null) return component;
            }
            
            // Return null if no component
            return null;
        } 
        
        /// <summary>
        /// Relies on array covariance: the as-cast to IEnumerable&lt;object&gt; succeeds only for
        /// arrays of reference types, and for a value-type T it yields null.
        /// </summary>
        public List<object> ListToListObject<T>(T[] list)
        {
            object newList = list;
            return (newList as IEnumerable<object>).Cast<object>().ToList();
        }
    }
}
