/*
 * Gives DatabaseID keys to assets the game holds only as lists or inside prefabs, such as combat
 * moves, spawned effects, sprites, materials and sound names, and answers lookups by ID, name and
 * index through one shared instance. Init must run first: it fetches the database and calls
 * CreateDatabase, and until then db and the tables are null. Units, factions, unit bases, weapons,
 * props and projectiles go through MC_Compat under each item's own GUID; the rest live in local
 * dictionaries. Items given to AddItemToDatabase are remembered so name lookups can favour them,
 * and OnDestroy strips MC_Compat-managed items whose mod ID is below -1.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Landfall.TABS;
using HarmonyLib;
using UnityEngine;
using UnityEngine.UI;
using Landfall.TABS.UnitEditor;
using Landfall.TABS.AI.Behavior;
using TableView;
using game = Landfall.TABS.GameManager;
using GarneNo.Assets;
using RenteVia;
using tabs = Landfall.TABS.TABSMain;

namespace GarneNo.Database
{
    /// <summary>
    /// One instance, created eagerly in the static field below and reached through _instance, so
    /// every caller shares the same dictionaries and warning sets.
    /// </summary>
    public class MC_DatabaseMaster
    {
        public static readonly MC_DatabaseMaster _instance = new MC_DatabaseMaster();

        /// <summary>
        /// Assigned by Init; any method that reads db before Init has run throws a
        /// NullReferenceException.
        /// </summary>
        public LandfallUnitDatabase db;

        // Lookup tables filled by CreateDatabase, keyed by a DatabaseID given out there.
        public Dictionary<DatabaseID, GameObject> CombatMoves;

        public Dictionary<DatabaseID, AttackEffect> WeaponAnims;
        /// <summary>
        /// Prefabs that weapons and projectiles spawn (SpawnObject, MeleeWeaponSpawn and
        /// ProjectileHit targets), gathered by CreateDatabase with one entry per distinct object.
        /// </summary>
        public Dictionary<DatabaseID, GameObject> FX;
        /// <summary>
        /// Every Sprite Unity had loaded when CreateDatabase ran, inserted in name order; several
        /// sprites can share a name.
        /// </summary>
        public Dictionary<DatabaseID, Sprite> Sprites;
        /// <summary>
        /// Materials of unit bases, weapons and props plus TeamColor blue materials; GetItemGUID
        /// also adds any material it is asked about that is not yet present.
        /// </summary>
        public Dictionary<DatabaseID, Material> Materials;
        /// <summary>
        /// Sound bank entries stored as "category/soundRef" strings; the string is both the value
        /// and its display name.
        /// </summary>
        public Dictionary<DatabaseID, string> Sounds;

        /// <summary>
        /// Three fixed component names, keyed by IDs taken straight from NewID without the -1 mod
        /// ID the other tables set.
        /// </summary>
        public Dictionary<DatabaseID, string> MovementComponents;

        /// <summary>
        /// Eye prefabs referenced by EyeSpawner components on unit bases, one entry per distinct
        /// prefab even when many bases share it.
        /// </summary>
        public Dictionary<DatabaseID, GameObject> GooglyEyeDict;

        // Unit IDs already reported as missing, so each is warned about once.
        private readonly HashSet<string> missingUnitWarned = new HashSet<string>();

        // Items this plugin added to the database.
        private readonly HashSet<object> ownItems = new HashSet<object>();

        // One warning per clashing (type,name) pair. A generator run that checks
        // every unit by name would otherwise say this on every node of every tree.
        private readonly HashSet<string> clashWarned = new HashSet<string>();

        /// <summary>
        /// Private so that _instance is the only way to reach the registry.
        /// </summary>
        private MC_DatabaseMaster() { }

        /// <summary>
        /// Removes, in turn, user factions, user units, unit bases, weapons, props and projectiles
        /// whose GUID has a mod ID below -1. IDs made by GetNewID start at -4000, so they qualify,
        /// while the -1 IDs handed out in CreateDatabase do not. Each pass gathers the IDs first
        /// and removes them in a second loop, so the collection being enumerated is not changed
        /// while its enumerator is live.
        /// </summary>
        public void OnDestroy()
        {
            if (MCCreatorController._instance.DebugMode)
            {
                Debug.Log("ON DESTROY..");
            }

            // Reused by all six passes and cleared after each, so IDs of one kind never reach the
            // removal loop of the next.
            List<DatabaseID> user_ids = new List<DatabaseID>();

            // Remove all users units, factions & assets that this plugin has created
            foreach (var fac in db.FactionList)
            {
                Faction item = fac as Faction;
                if (item.Entity.GUID.m_modID < -1)
                {
					user_ids.Add(item.Entity.GUID);
                }
            }
			foreach (var guid in user_ids)
			{
                // Factions and units are removed by GUID through MC_Compat, not by their position
                // in the database lists.
                MC_Compat.RemoveUserFaction(guid);
            }
            user_ids.Clear();

            foreach (var unit in db.UnitList)
            {
                UnitBlueprint item = unit as UnitBlueprint;
                if (item.Entity.GUID.m_modID < -1)
                {
                    user_ids.Add(item.Entity.GUID);
                }
            }
            foreach (var guid in user_ids)
            {
                MC_Compat.RemoveUserUnit(guid);
            }
            user_ids.Clear();

            foreach (var obj in db.UnitBaseList)
            {
                // The unit-base GUID comes from the Unit component on the root object through
                // GetItemGUID; weapons and props below go the same way with their own components.
                var guid = GetItemGUID(obj, AssetType.UNITBASE);
                if (guid.m_modID < -1)
                {
                    user_ids.Add(guid);
                }
            }
            foreach (var guid in user_ids)
            {
                // Removal goes by position: GetItemIndexByID finds the index in db.UnitBaseList
                // and the index overload of RemoveFromGameObjList reads the GUID back from that
                // slot of its own snapshot. When nothing matches, GetItemIndexByID returns 9999,
                // which that overload's range check ignores.
                RemoveFromGameObjList("UnitBases", GetItemIndexByID(guid, AssetType.UNITBASE));
            }
            user_ids.Clear();

            foreach (var obj in db.WeaponList)
            {
                var guid = GetItemGUID(obj, AssetType.WEAPON);
                if (guid.m_modID < -1)
                {
                    user_ids.Add(guid);
                }
            }
            foreach (var guid in user_ids)
            {
                RemoveFromGameObjList("Weapons", GetItemIndexByID(guid, AssetType.WEAPON));
            }
            user_ids.Clear();

            foreach (var obj in db.CharacterPropList)
            {
                var guid = GetItemGUID(obj, AssetType.PROP);
                if (guid.m_modID < -1)
                {
                    user_ids.Add(guid);
                }
            }
            foreach (var guid in user_ids)
            {
                RemoveFromGameObjList("CharacterProps", GetItemIndexByID(guid, AssetType.PROP));
            }
            user_ids.Clear();

            // db.GetProjectiles() yields components rather than GameObjects, so the component's
            // GameObject is handed to GetItemGUID.
            foreach (var obj in db.GetProjectiles())
            {
                var guid = GetItemGUID(obj.gameObject, AssetType.PROJECTILE);
                if (guid.m_modID < -1)
                {
                    user_ids.Add(guid);
                }
            }
            foreach (var guid in user_ids)
            {
                // The index here is the position in db.GetProjectiles(), then checked against the
                // range of the "Projectiles" snapshot.
                RemoveFromGameObjList("Projectiles", GetItemIndexByID(guid, AssetType.PROJECTILE));
            }
            user_ids.Clear();
        }

        /// <summary>
        /// Order matters: CreateDatabase reads db for every table it builds.
        /// </summary>
        public void Init()
        {
            db = MC_Compat.LegacyDb();
            CreateDatabase();
        }

        /// <summary>
        /// Rebuilds every local table from scratch, so calling it again discards entries added
        /// later through AddItemToDatabase or SetItemGUID, and every combat move, effect, sprite,
        /// material, sound and eye is given a freshly made ID. It also writes into the database
        /// itself: unit bases with an empty Entity.Name get their GameObject name, and unit bases
        /// that share a GUID are given new ones.
        /// </summary>
        public void CreateDatabase()
        {
            CombatMoves = new Dictionary<DatabaseID, GameObject>();
            FX = new Dictionary<DatabaseID, GameObject>();
            WeaponAnims = new Dictionary<DatabaseID, AttackEffect>();
            Sprites = new Dictionary<DatabaseID, Sprite>();
            Materials = new Dictionary<DatabaseID, Material>();
            Sounds = new Dictionary<DatabaseID, string>();
            GooglyEyeDict = new Dictionary<DatabaseID, GameObject>();
            MovementComponents = new Dictionary<DatabaseID, string>();

            // Some mods will share the same blueprint, so we will need to update their guids
            List<DatabaseID> guids = new List<DatabaseID>();
            // Parallel lists: index i in both describes the same duplicate, a name and the GUID it
            // clashed on.
            List<string> duplicates_names = new List<string>();
            List<DatabaseID> duplicates_guids = new List<DatabaseID>();

            // Pass one: the first base seen with a GUID keeps it, and each later base with that
            // GUID is recorded by name and ID for pass two.
            for (int i = 0; i < db.UnitBaseList.Count; i++)
            {
                var obj = db.UnitBaseList[i];
                var obj_unit = obj.GetComponentInChildren<Unit>();
                // Name lookups for unit bases compare Entity.Name, so filling it lets such a base
                // be found by its GameObject name.
                if (obj_unit.Entity.Name == "")
                {
                    obj_unit.Entity.Name = obj.name;
                }
                var cur_guid = obj_unit.Entity.GUID;
                // guids is a List, so each Contains is a linear scan over the IDs seen so far.
                if (!guids.Contains(cur_guid))
                {
                    guids.Add(cur_guid);
                }
                else
                {
                    duplicates_names.Add(obj.name);
                    duplicates_guids.Add(cur_guid);
                }
            }

            // Pass two: for each recorded name, the first base in the list with that name and that
            // ID gets its m_ID raised until the ID is not among those gathered so far. With IDs 7
            // and 8 both taken, an ID of 7 becomes 9.
            for (int i = 0; i < duplicates_names.Count; i++)
            {
                string dup_name = duplicates_names[i];
                var dup_guid = duplicates_guids[i];

                for (int j = 0; j < db.UnitBaseList.Count; j++)
                {
                    var obj = db.UnitBaseList[j];

                    if (obj.name == dup_name && obj.GetComponentInChildren<Unit>().Entity.GUID == dup_guid)
                    {
                        var obj_unit = obj.GetComponentInChildren<Unit>();

                        var new_guid = obj_unit.Entity.GUID;
                        // A base raised here no longer carries dup_guid, so the next recorded
                        // duplicate of the same name and ID lands on the next such base. With
                        // three bases named A holding ID 7, and 8 taken but 9 and 10 free, the
                        // first two become 9 and 10 and the last keeps 7.
                        while (guids.Contains(new_guid))
                        {
                            new_guid.m_ID++;
                        }
                        obj_unit.Entity.GUID = new_guid;
                        // Adding the new ID stops a later duplicate from being raised onto it.
                        guids.Add(new_guid);
                        // Only one base is changed per recorded duplicate.
                        break;
                    }

                }
            }

            // ContainsValue is a linear scan over the eye table; it keeps a prefab shared by many
            // bases to a single entry.
            foreach (var obj in db.UnitBaseList)
            {
                //get googly eyes
                EyeSpawner eye_spawner = obj.GetComponentInChildren<EyeSpawner>();
                if ((eye_spawner != null) && !GooglyEyeDict.ContainsValue(eye_spawner.eyeObject))
                {
					// Mod ID -1 sits outside OnDestroy's below -1 test and inside IsGameItem's
					// range of -2 to 0, so these entries count as the game's.
					DatabaseID new_guid = DatabaseID.NewID();
					new_guid.m_modID = -1;
                    var eyedata = eye_spawner.eyeObject;
                    MC_Compat.AddUnique(GooglyEyeDict, new_guid, eyedata);
                }
            }
            // Unlike eyes and effects, combat moves are not checked for repeats: each list entry
            // gets its own fresh ID.
            foreach (var obj in db.CombatMoveList)
            {
                // New DatabaseIDs
                DatabaseID new_guid = DatabaseID.NewID();
				new_guid.m_modID = -1;
				var cur_data = obj;
                MC_Compat.AddUnique(CombatMoves, new_guid, cur_data);
            }
            //get projectiles and the effects they spawn
            var cache1 = new List<GameObject>();
            var cache2 = new List<GameObject>();

            // Starts from the registered projectiles; prefabs that a RangeWeapon fires but that
            // are not registered are added below, so the effect scan covers those too.
            foreach (var obj in GetGameObjList("Projectiles"))
            {
                if (!cache1.Contains(obj))
                {
                    cache1.Add(obj);
                }
            }

            foreach (var wep in db.WeaponList)
            {
                // Without includeInactive, GetComponentsInChildren leaves out components on
                // inactive children.
                var so_comps = wep.GetComponentsInChildren<SpawnObject>();
                foreach (var so in so_comps)
                {
                    if ((so.objectToSpawn != null) && !cache2.Contains(so.objectToSpawn))
                    {
                        cache2.Add(so.objectToSpawn);
                    }
                }
                var mws_comps = wep.GetComponentsInChildren<MeleeWeaponSpawn>();
                foreach (var so in mws_comps)
                {
                    if ((so.objectToSpawn != null) && !cache2.Contains(so.objectToSpawn))
                    {
                        cache2.Add(so.objectToSpawn);
                    }
                }
                var rw_comps = wep.GetComponentsInChildren<RangeWeapon>();
                foreach (var rw in rw_comps)
                {
                    // A RangeWeapon's ObjectToSpawn is treated as a projectile: it goes to cache1
                    // so that what it spawns is scanned below, rather than straight into the
                    // effects.
                    if ((rw.ObjectToSpawn != null) && !cache1.Contains(rw.ObjectToSpawn))
                    {
                        cache1.Add(rw.ObjectToSpawn);
                    }
                }
            }
            // Get a list of all the child gameobjects that need to get spawned
            foreach (var prj in cache1)
            {
                var so_comps = prj.GetComponentsInChildren<SpawnObject>();
                foreach (var so in so_comps)
                {
                    if ((so.objectToSpawn != null) && !cache2.Contains(so.objectToSpawn))
                    {
                        cache2.Add(so.objectToSpawn);
                    }
                }
                // ProjectileHit holds an array of spawn entries; a null array is skipped and each
                // entry's objectToSpawn is checked for null.
                var ph_comps = prj.GetComponentsInChildren<ProjectileHit>();
                foreach (var ph in ph_comps)
                {
                    if (ph.objectsToSpawn != null)
                    {
                        foreach (var obj in ph.objectsToSpawn)
                        {
                            if ((obj.objectToSpawn != null) && !cache2.Contains(obj.objectToSpawn))
                            {
                                cache2.Add(obj.objectToSpawn);
                            }
                        }
                    }
                }
            }
            // Only one level is followed: objects in cache2 are not scanned for what they spawn,
            // so an effect spawned only by another effect gets no entry.
            foreach (var obj in cache2)
            {
                if (!FX.Values.Contains(obj))
                {
                    // New DatabaseIDs
                    DatabaseID new_guid = DatabaseID.NewID();
                    new_guid.m_modID = -1;
                    MC_Compat.AddUnique(FX, new_guid, obj);
                }
            }
			// FindObjectsOfTypeAll returns loaded assets as well as scene objects. Sorting by name
			// sets insertion order; with no removals a Dictionary usually enumerates in insertion
			// order, which is the order GetItemByIndex sees, though .NET does not promise it.
			Sprite[] meshes2 = Resources.FindObjectsOfTypeAll<Sprite>();
			Array.Sort(meshes2, (x, y) => string.Compare(x.name, y.name));
            foreach (var obj in meshes2)
            {
                // New DatabaseIDs
                DatabaseID new_guid = DatabaseID.NewID();
                new_guid.m_modID = -1;
                var data = obj;
                MC_Compat.AddUnique(Sprites, new_guid, data);
            }

            // Materials of the unit bodies, weapons and props
            foreach (var item in db.UnitBaseList)
            {
                // Materials are gathered from unit bases, then weapons, then props; a material
                // already present keeps the ID it got first.
                GetMatsAndAddIfNotAlreadyAdded(item);
            }
            foreach (var item in db.WeaponList)
            {
                GetMatsAndAddIfNotAlreadyAdded(item);
            }
            foreach (var item in db.CharacterPropList)
            {
                GetMatsAndAddIfNotAlreadyAdded(item);
            }
            
            // Each sound is stored as its category name, a slash and its soundRef, so category "A"
            // with soundRef "B" gives "A/B"; name lookups and GetItemGUID must use that full
            // string.
            SoundBankCategory[] categories = ServiceLocator.GetService<SoundPlayer>().soundBank.Categories;
            for (int i = 0; i < categories.Length; i++)
            {
                string category_name = categories[i].categoryName;
                for (int j = 0; j < categories[i].soundEffects.Length; j++)
                {
                    DatabaseID new_guid = DatabaseID.NewID();
                    new_guid.m_modID = -1;
                    string item = categories[i].soundEffects[j].soundRef;
                    MC_Compat.AddUnique(Sounds, new_guid, category_name + "/" + item);
                }
            }
            // The same three names are added on every rebuild, each under a new ID.
            MC_Compat.AddUnique(MovementComponents, DatabaseID.NewID(), "KeepPreferredDistance");
            MC_Compat.AddUnique(MovementComponents, DatabaseID.NewID(), "KeepRangedDistance");
            MC_Compat.AddUnique(MovementComponents, DatabaseID.NewID(), "NeverStopRunning");
        }

        /// <summary>
        /// Only UNIT and UNITBASE produce entries; any other type logs the header and footer with
        /// nothing between. Each line shows the GUID followed by two names, the asset name and the
        /// entity's name.
        /// </summary>
        public void PrintList(AssetType type)
        {
            string debug_text = "--- " + type.ToString() + " LIST ---" + Environment.NewLine;
            if (type == AssetType.UNIT)
            {
                foreach (var item in db.UnitList)
                {
                    UnitBlueprint unit = item as UnitBlueprint;
                    debug_text += "    " + unit.Entity.GUID.ToString() + " " + unit.name + " / " + unit.Name + Environment.NewLine;
                }
            }
            if (type == AssetType.UNITBASE)
            {
                foreach (var item in db.UnitBaseList)
                {
                    debug_text += "    " + item.GetComponentInChildren<Unit>().Entity.GUID.ToString() + " " + item.name + " / " + item.GetComponentInChildren<Unit>().Entity.Name + Environment.NewLine;
                }
            }
            debug_text += "-------------------------------";
            Debug.Log(debug_text);
        }
        
        // UnitCreator++ : everything a unit swatch may point at - its renderer
        // materials and the team-colour materials out of its TeamColor
        // components - added under a fresh ID.
        public void GetMatsAndAddIfNotAlreadyAdded(GameObject obj)
        {
            // Unity's overloaded == makes a destroyed object count as null here as well.
            if (obj == null)
                return;

            // true includes inactive children, unlike the weapon scans in CreateDatabase.
            var renderers = obj.GetComponentsInChildren<Renderer>(true);
            foreach (var item in renderers)
            {
                // sharedMaterials reads the materials in use without making per-renderer copies,
                // as the materials property would.
                foreach (var mat in item.sharedMaterials)
                {
                    // A material used by many renderers gets one entry, keyed with mod ID -1 and
                    // the m_ID of a freshly made NewID.
                    if (!Materials.ContainsValue(mat))
                        MC_Compat.AddUnique(Materials, new DatabaseID(-1, DatabaseID.NewID().m_ID), mat);
                }

                // Only the blueMaterial of each TeamColor on the renderer's own GameObject is
                // collected.
                var teamColors = item.GetComponents<TeamColor>();
                foreach (var tc in teamColors)
                {
                    if (!Materials.ContainsValue(tc.blueMaterial))
                        MC_Compat.AddUnique(Materials, new DatabaseID(-1, DatabaseID.NewID().m_ID), tc.blueMaterial);
                }
            }
        }

        /// <summary>
        /// Meant for types whose clone is a GameObject: for UNIT and FACTION InstantiateItem
        /// returns a UnitBlueprint or Faction and this cast throws InvalidCastException. A null
        /// item gives null.
        /// </summary>
        public GameObject CloneItemGameObject(object originalObject, AssetType assetType)
        {
            if (MCCreatorController._instance.DebugMode)
            {
                Debug.Log("MC_DatabaseMaster.CloneItemGameObject(OBJ) - " + originalObject?.ToString() + " " + assetType.ToString());
            }
            return (GameObject)InstantiateItem(originalObject, assetType);
        }

        /// <summary>
        /// Resolves the ID through GetItemByGUID first; an ID that resolves to nothing gives null.
        /// </summary>
        public GameObject CloneItemGameObject(DatabaseID originalID, AssetType assetType)
        {
            if (MCCreatorController._instance.DebugMode)
            {
                Debug.Log("MC_DatabaseMaster.CloneItemGameObject(ID) - " + originalID.ToString() + " " + assetType.ToString());
            }
            var originalObject = GetItemByGUID(originalID, assetType);
            return (GameObject)InstantiateItem(originalObject, assetType);
        }

        /// <summary>
        /// Records the item as this plugin's own, then files it by type. Units and factions go to
        /// MC_Compat as user content; weapons, props, unit bases and projectiles are registered
        /// under the GUID read from the item, so that GUID must be set first and guid does not
        /// decide their key; combat moves, effects, eyes and icons are stored under guid, replacing
        /// whatever held that key. MATERIAL and SOUND are not filed here.
        /// </summary>
        public void AddItemToDatabase<T>(ref T item, AssetType type, DatabaseID guid)
        {
            // Strings are kept out because the HashSet compares strings by value, so one stored
            // name would make every equal string count as own.
            if (item != null && !(item is string)) { ownItems.Add(item); }
            if (type == AssetType.UNIT)
            {
                MC_Compat.AddUserUnit(item as UnitBlueprint);
            }
            if (type == AssetType.FACTION)
            {
                MC_Compat.AddUserFaction(item as Faction);
            }
            if (type == AssetType.WEAPON)
            {
                AddToGameObjList("Weapons", item as GameObject);
            }
            if (type == AssetType.PROP)
            {
                AddToGameObjList("CharacterProps", item as GameObject);
            }
            if (type == AssetType.UNITBASE)
            {
                AddToGameObjList("UnitBases", item as GameObject);
            }
            if (type == AssetType.COMBATMOVE)
            {
                CombatMoves[guid] = item as GameObject;
            }
            if (type == AssetType.PROJECTILE)
            {
                AddToProjectileList(item as GameObject);
            }
            if (type == AssetType.FX)
            {
                FX[guid] = item as GameObject;
            }
			if (type == AssetType.GOOGLYEYES)
			{
				GooglyEyeDict[guid] = item as GameObject;
			}
            if (type == AssetType.ICON)
            {
                Sprites[guid] = item as Sprite;
            }
        }

        /// <summary>
        /// Undoes AddItemToDatabase by GUID. Dictionary types use Remove, which does nothing for a
        /// missing key; MATERIAL and SOUND entries are not removed here, and the object itself is
        /// left alive (see DestroyItem).
        /// </summary>
        public void RemoveItemFromDatabase(DatabaseID guid, AssetType type)
        {
            if (MCCreatorController._instance.DebugMode)
            {
                Debug.Log("RemoveItemFromDatabase " + type.ToString() + " " + guid.ToString());
            }
            if (type == AssetType.UNIT)
            {
                UnitBlueprint unit = GetItemByGUID(guid, type) as UnitBlueprint;
                RemoveUnitFromUnitsList(guid);
                MC_Compat.RemoveUserUnit(guid);
            }
            if (type == AssetType.FACTION)
            {
                Faction faction = GetItemByGUID(guid, type) as Faction;
                RemoveFactionFromFactionsList(guid);
                MC_Compat.RemoveUserFaction(guid);
            }
            if (type == AssetType.WEAPON)
            {
                RemoveFromGameObjList("Weapons", guid, type);
            }
            if (type == AssetType.PROP)
            {
                RemoveFromGameObjList("CharacterProps", guid, type);
            }
            if (type == AssetType.UNITBASE)
            {
                RemoveFromGameObjList("UnitBases", guid, type);
            }
            if (type == AssetType.COMBATMOVE)
            {
                CombatMoves.Remove(guid);
            }
            if (type == AssetType.PROJECTILE)
            {
                RemoveFromProjectilesList(guid);
            }
            if (type == AssetType.FX)
            {
                FX.Remove(guid);
            }
			if (type == AssetType.GOOGLYEYES)
			{
				GooglyEyeDict.Remove(guid);
			}
			if (type == AssetType.ICON)
			{
				Sprites.Remove(guid);
			}
		}

        /// <summary>
        /// Strips lower levels of detail from an object: every renderer GameObject in LOD 1 and
        /// above is destroyed, LOD 0 is kept, and then the LODGroup and any LodGroupMerger go,
        /// leaving only the most detailed meshes. Only the first LODGroup found in the hierarchy is
        /// handled.
        /// </summary>
        public void DestroyLODS(ref GameObject obj, AssetType type)
        {
            LODGroup obj_LODgroup = obj.GetComponentInChildren<LODGroup>();
            if (!obj_LODgroup)
            {
                return;
            }
            LOD[] objlod = null;
            // The LODs are read out before the group is destroyed, since the array comes from the
            // group.
            objlod = obj_LODgroup.GetLODs();
            for (int j = 1; j < objlod.Length; j++)
            {
                foreach (Renderer renderer in objlod[j].renderers)
                {
                    // A renderer listed twice, or whose GameObject went with an earlier destroyed
                    // parent, reads as null through Unity's == and is skipped.
                    if (renderer != null)
                    {
                        // DestroyImmediate takes effect at once, unlike Destroy, which waits for
                        // the end of the frame, so the searches that follow no longer see what was
                        // removed.
                        UnityEngine.Object.DestroyImmediate(renderer.gameObject);
                    }
                }
            }
            UnityEngine.Object.DestroyImmediate(obj_LODgroup);
            var mer_comp = obj.GetComponentInChildren<LodGroupMerger>();
            if (mer_comp != null)
            {
                UnityEngine.Object.DestroyImmediate(mer_comp);
            }
        }

        /// <summary>
        /// Clones an item by type and returns the clone, or null for a null item. Units are copied
        /// as ScriptableObjects, given fields from the original through
        /// MC_BlueprintCopy.CopyUnserialized, and passed through the unit sub-asset cloner;
        /// factions are only copied and renamed; every other type is instantiated as a GameObject
        /// under the item pool and passed through MC_AssetHandler. Unity appends "(Clone)" to
        /// copied names, and Replace strips it so the clone carries the original's name.
        /// </summary>
        public object InstantiateItem(object item, AssetType type)
        {
            if (MCCreatorController._instance.DebugMode) { Debug.Log("MC_DatabaseMaster.InstantiateItem = " + type.ToString() + " " + item?.ToString()); }
            if (item == null) { return null; }
            object clone = null;
            if (type == AssetType.UNIT)
            {
                clone = UnityEngine.Object.Instantiate(item as UnitBlueprint);
                ((UnitBlueprint)clone).name = ((UnitBlueprint)clone).name.Replace("(Clone)", "");

                // UnitCreator++ : gameplay fields onto the live blueprint
                MC_BlueprintCopy.CopyUnserialized(item as UnitBlueprint, (UnitBlueprint)clone);

                // CloneAllSubAssets may return a different object, so clone is replaced with its
                // result.
                clone = MC_AssetHandler_Unit._instance.CloneAllSubAssets((UnitBlueprint)clone);
            }
            else if (type == AssetType.FACTION)
            {
                clone = UnityEngine.Object.Instantiate(item as Faction);
                ((Faction)clone).name = ((Faction)clone).name.Replace("(Clone)", "");
            }
            else
            {
                // Parented under the pool's ObjectPool transform rather than at the scene root.
                clone = UnityEngine.Object.Instantiate(item as GameObject, MC_ItemPool._instance.ObjectPool.transform);
                ((GameObject)clone).name = ((GameObject)clone).name.Replace("(Clone)", "");

                clone = MC_AssetHandler._instance.CloneAllSubAssets(ref clone, type);
                if (MCCreatorController._instance.DebugMode) { Debug.Log("MC_DatabaseMaster.InstantiateItem Getting MatList.."); }

                // If the original carried an MC_Matlist, Instantiate copied it onto the clone, so
                // this branch tells a first clone from a copy of an object that already had one.
                var item_matlist = ((GameObject)clone).GetComponent<MC_Matlist>();
                if (item_matlist == null)
                {
                    if (MCCreatorController._instance.DebugMode) { Debug.Log("MC_DatabaseMaster.InstantiateItem NO MATLIST - Adding MATLIST to " + clone); }
                    item_matlist = ((GameObject)clone).AddComponent<MC_Matlist>();
                    // A new MC_Matlist is initialised for the type; for a unit base the eye prefab
                    // is cloned as well, so the new base does not share its eye object with the
                    // original.
                    item_matlist.Init(type);
                    if (type == AssetType.UNITBASE)
                    {
                        if (MCCreatorController._instance.DebugMode) { Debug.Log("MC_DatabaseMaster.InstantiateItem Getting EyeSpawner.."); }
                        EyeSpawner commandEyeSpawner = ((GameObject)clone).GetComponentInChildren<EyeSpawner>();
                        if (commandEyeSpawner != null)
                        {
                            if (MCCreatorController._instance.DebugMode) { Debug.Log("MC_DatabaseMaster.InstantiateItem Cloning EyeSpawner.eyeObject.."); }
                            // Recurses through InstantiateItem with GOOGLYEYES, so the eye clone
                            // gets its own MC_Matlist and sub-asset pass.
                            commandEyeSpawner.eyeObject = CloneItemGameObject(commandEyeSpawner.eyeObject, AssetType.GOOGLYEYES);
                        }else if (MCCreatorController._instance.DebugMode) { Debug.Log("MC_DatabaseMaster.InstantiateItem No EyeSpawner Found.."); }
                    }
                }else
                {
                    if (MCCreatorController._instance.DebugMode) { Debug.Log("MC_DatabaseMaster.InstantiateItem MATLIST already Exists - Transferring Values.."); }
                    // A copy of an object that already had an MC_Matlist takes its list values
                    // from the original's component.
                    item_matlist.TransferValues(((GameObject)item).GetComponent<MC_Matlist>());
                }
            }
            return clone;
        }

        public void DestroyItem(object item, AssetType type)
        {
            try
            {
                // Destroy is deferred to the end of the frame. Items that are not GameObjects
                // become null through the as cast, and any exception is swallowed, so the call
                // gives no sign of failure.
                UnityEngine.Object.Destroy(item as GameObject);
            }
            catch
            {

            }
        }

        // UnitCreator++ : never returns null. A missing or destroyed item is an
        // empty string, and a name that cannot be read falls back to the bare
        // asset name.
        public string GetDisplayNameFromItem(object item, AssetType type)
        {
            // The second check uses Unity's overloaded ==, so an object that has been destroyed
            // but is still referenced counts as missing and gives an empty string.
            if (item == null || (item is UnityEngine.Object && (UnityEngine.Object)item == null))
            {
                return "";
            }
            try
            {
                // Raw can return null when an entity's name is null, which becomes an empty string
                // here.
                return GetDisplayNameFromItemRaw(item, type) ?? "";
            }
            catch (Exception)
            {
                // Reached when the item does not fit the type's cast or the expected component is
                // missing.
                return (item is UnityEngine.Object) ? ((UnityEngine.Object)item).name : "";
            }
        }

        /// <summary>
        /// Reads the name by casting item to the type's class; a mismatched pair throws, and
        /// GetDisplayNameFromItem catches it. Units and factions prefer Entity.Name and fall back
        /// to the asset name when it is null or empty; component-backed GameObjects read
        /// Entity.Name from a component on the root only; sprites, effects, materials and eyes use
        /// the asset name; a sound's name is its own string. Types with no branch give an empty
        /// string.
        /// </summary>
        private string GetDisplayNameFromItemRaw(object item, AssetType type)
        {
            if (item == null)
                return "";

            if (type == AssetType.UNIT)
            {
                if (((UnitBlueprint)item).Entity.Name != null && ((UnitBlueprint)item).Entity.Name != "")
                    return ((UnitBlueprint)item).Entity.Name;
                return ((UnitBlueprint)item).name;
            }
            if (type == AssetType.FACTION)
            {
                if (((Faction)item).Entity.Name != null && ((Faction)item).Entity.Name != "")
                    return ((Faction)item).Entity.Name;
                return ((Faction)item).name;
            }
            if (type == AssetType.UNITBASE)
            {
                return ((GameObject)item).GetComponent<Unit>().Entity.Name;
            }
            if (type == AssetType.WEAPON)
            {
                return ((GameObject)item).GetComponent<CharacterItem>().Entity.Name;
            }
			if (type == AssetType.PROP)
			{
				return ((GameObject)item).GetComponent<PropItem>().Entity.Name;
			}
            if (type == AssetType.COMBATMOVE)
            {
                return ((GameObject)item).GetComponent<SpecialAbility>().Entity.Name;
            }
            if (type == AssetType.PROJECTILE)
            {
                return ((GameObject)item).GetComponent<ProjectileEntity>().Entity.Name;
            }
            if (type == AssetType.ICON)
            {
                return ((Sprite)item).name;
            }
			if (type == AssetType.FX)
			{
				return ((GameObject)item).name;
			}
            if (type == AssetType.SOUND)
            {
                return (string)item;
            }
			if (type == AssetType.MATERIAL)
			{
				return ((Material)item).name;
			}
            if (type == AssetType.GOOGLYEYES)
            {
                return ((GameObject)item).name;
            }
            return "";
        }

        public string GetDisplayNameFromGUID(DatabaseID id, AssetType type)
        {
            // A GUID that resolves to nothing gives an empty string through the null check in
            // GetDisplayNameFromItem.
            var buff_item = GetItemByGUID(id, type);
            return GetDisplayNameFromItem(buff_item, type);
        }
        

        public void SetItemName(object item, string newName, AssetType type)
        {
            // Sets both the asset name and Entity.Name wherever the item has an entity, so lookups
            // through either agree; effects and eyes only have the asset name, and icons,
            // materials and sounds are left as they are. A null item is ignored, while a missing
            // component throws.
            if (item != null)
            {
                if (type == AssetType.UNIT)
                {
					(item as UnitBlueprint).name = newName;
				}
                if (type == AssetType.UNIT)
                {
                    (item as UnitBlueprint).Entity.Name = newName;
                }
                if (type == AssetType.FACTION)
                {
                    (item as Faction).name = newName;
                }
                if (type == AssetType.FACTION)
                {
                    (item as Faction).Entity.Name = newName;
                }
                if (type == AssetType.WEAPON)
                {
                    (item as GameObject).name = newName;
                }
                if (type == AssetType.WEAPON)
                {
                    (item as GameObject).GetComponent<WeaponItem>().Entity.Name = newName;
                }
                if (type == AssetType.PROP)
                {
                    (item as GameObject).name = newName;
                }
                if (type == AssetType.PROP)
                {
                    (item as GameObject).GetComponent<CharacterItem>().Entity.Name = newName;
                }
                if (type == AssetType.UNITBASE)
                {
                    (item as GameObject).name = newName;
                }
                if (type == AssetType.UNITBASE)
                {
                    (item as GameObject).GetComponent<Unit>().Entity.Name = newName;
                }
                if (type == AssetType.COMBATMOVE)
                {
                    (item as GameObject).name = newName;
                }
                if (type == AssetType.COMBATMOVE)
                {
                    (item as GameObject).GetComponent<SpecialAbility>().Entity.Name = newName;
                }
                if (type == AssetType.PROJECTILE)
                {
                    (item as GameObject).name = newName;
                }
                if (type == AssetType.PROJECTILE)
                {
                    (item as GameObject).GetComponent<ProjectileEntity>().Entity.Name = newName;
                }
				if (type == AssetType.GOOGLYEYES)
				{
                    (item as GameObject).name = newName;
				}
                if (type == AssetType.FX)
                {
                    (item as GameObject).name = newName;
                }
            }                       
        }

        public void SetItemGUID<T>(ref T item, AssetType type, DatabaseID guid)
        {
            // Writes guid into the entity of units, factions and component-backed GameObjects, and
            // files dictionary types under guid with the indexer, replacing any entry at that key.
            // Nothing here calls MC_Compat or touches ownItems.
            if (item != null)
            {
                if (type == AssetType.UNIT)
                {
                    (item as UnitBlueprint).Entity.GUID = guid;
                }
                if (type == AssetType.UNITBASE)
                {
                    (item as GameObject).GetComponent<Unit>().Entity.GUID = guid;
                }
                if (type == AssetType.FACTION)
                {
                    (item as Faction).Entity.GUID = guid;
                }
                if (type == AssetType.WEAPON)
                {
                    (item as GameObject).GetComponent<WeaponItem>().Entity.GUID = guid;
                }
                if (type == AssetType.PROP)
                {
                    (item as GameObject).GetComponent<CharacterItem>().Entity.GUID = guid;
                }
                if (type == AssetType.COMBATMOVE)
                {
                    (item as GameObject).GetComponent<SpecialAbility>().Entity.GUID = guid;
                }
                // Combat moves get both: the entity's GUID and a CombatMoves entry under it.
                if (type == AssetType.COMBATMOVE)
                {
                    CombatMoves[guid] = item as GameObject;
                }
                if (type == AssetType.PROJECTILE)
                {
                    (item as GameObject).GetComponent<ProjectileEntity>().Entity.GUID = guid;
                }
                if (type == AssetType.FX)
                {
                    FX[guid] = item as GameObject;
                }
                if (type == AssetType.ICON)
                {
                    Sprites[guid] = item as Sprite;
                }
                if (type == AssetType.MATERIAL)
                {
                    Materials[guid] = item as Material;
                }
				if (type == AssetType.GOOGLYEYES)
				{
					GooglyEyeDict[guid] = item as GameObject;
				}
				if (type == AssetType.SOUND)
				{
					// as string gives null when T is not a string, and that null is what gets
					// stored.
					Sounds[guid] = item as string;
				}
			}
        }

        /// <summary>
        /// UnitCreator++ : the weapon/prop/unit-base families can be answered
        /// straight from their own keyed dictionary: a dictionary entry is
        /// accepted only once its object really carries that GUID, otherwise
        /// null is returned and the caller falls through to the scan.
        /// </summary>
        private static GameObject FastItem(AssetType assetType, DatabaseID guid)
        {
            try
            {
                string fieldName;
                // Only these three families have a keyed dictionary here; projectiles and every
                // other type get null and go their own way in the caller.
                switch (assetType)
                {
                    case AssetType.WEAPON: fieldName = "Weapons"; break;
                    case AssetType.PROP: fieldName = "CharacterProps"; break;
                    case AssetType.UNITBASE: fieldName = "UnitBases"; break;
                    default: return null;
                }

                GameObject candidate;
                // A miss or a destroyed candidate (null through Unity's ==) sends the caller on to
                // its list scan.
                if (!MC_Compat.GetLandfallDict(fieldName).TryGetValue(guid, out candidate) || candidate == null)
                {
                    return null;
                }

                // The candidate's own GUID is read back because Entity.GUID can be rewritten after
                // registration, as SetItemGUID does without registering again, which leaves the
                // dictionary key out of step with the object.
                DatabaseID stored;
                switch (assetType)
                {
                    case AssetType.WEAPON: stored = candidate.GetComponentInChildren<WeaponItem>().Entity.GUID; break;
                    case AssetType.PROP: stored = candidate.GetComponentInChildren<CharacterItem>().Entity.GUID; break;
                    default: stored = candidate.GetComponentInChildren<Unit>().Entity.GUID; break;
                }
                return stored == guid ? candidate : null;
            }
            catch (Exception)
            {
                return null;
            }
        }

        public object GetItemByGUID(DatabaseID guid, AssetType assetType)
        {
            // Resolves an ID per type: units through the database, its list, a content restore and
            // a retry; unit bases, weapons and props through FastItem and then a list scan;
            // factions and projectiles through their databases; the rest through this class's
            // dictionaries. The default ID and any unmatched ID give null.
            if (guid == default(DatabaseID))
            {
                return null;
            }
            if (assetType == AssetType.UNIT)
            {
                var item = db.GetUnitByGUID(guid);
                if (item != null)
                {
                    return item;
                }

                // UnitCreator++ : the keyed lookup missed, so the unit list is
                // searched as well.
                foreach (var candidate in db.UnitList)
                {
                    var unit = candidate as UnitBlueprint;
                    if (unit != null && unit.Entity != null && unit.Entity.GUID == guid)
                    {
                        return unit;
                    }
                }

                // UnitCreator++ : nothing matched. The user's content is put back
                // first and the lookup is tried again before anyone hears about it.
                if (MC_Compat.RestoreUserContent() > 0)
                {
                    // The recursion ends once the unit is found or RestoreUserContent returns 0 or
                    // less, so it relies on that count reaching zero when nothing more can be
                    // restored.
                    return GetItemByGUID(guid, assetType);
                }

                // Warn once per missing ID; for a custom unit ID the custom units
                // in the database are listed once next to the warning.
                if (missingUnitWarned.Add(guid.m_modID.ToString() + "|" + guid.m_ID.ToString()))
                {
                    Debug.LogWarning("UC++ : no unit with ID " + guid.m_modID.ToString() + "|" + guid.m_ID.ToString());
                    // The -3000 bound covers the -4000 and lower IDs that GetNewID gives out. The
                    // "dumped" key cannot clash with an ID key, which holds a bar, and it makes
                    // the list print once per session.
                    if (guid.m_modID <= -3000 && !missingUnitWarned.Contains("dumped") && missingUnitWarned.Add("dumped"))
                    {
                        var db_units = new System.Text.StringBuilder("UC++ : custom units in the database:");
                        foreach (var candidate in db.UnitList)
                        {
                            var unit = candidate as UnitBlueprint;
                            if (unit != null && unit.Entity != null && unit.Entity.GUID.m_modID <= -3000)
                            {
                                db_units.Append(" " + unit.Entity.GUID.m_modID + "|" + unit.Entity.GUID.m_ID + "=" + unit.name);
                            }
                        }
                        Debug.LogWarning(db_units.ToString());
                    }
                }

                return null;
            }
            if (assetType == AssetType.UNITBASE)
            {
                var fast = FastItem(assetType, guid);
                if (fast != null)
                {
                    return fast;
                }
                // The list scan catches bases missing from the keyed dictionary or filed there
                // under another key; when nothing matches, execution falls through the remaining
                // type checks to the final null.
                foreach (var item in db.UnitBaseList)
                {
                    if (item.GetComponentInChildren<Unit>().Entity.GUID == guid)
                    {
                        return item;
                    }
                }
            }
            if (assetType == AssetType.FACTION)
            {
                {
                    return db.GetFactionByGUID(guid);
                }
                
            }
            if (assetType == AssetType.WEAPON)
            {
                var fast = FastItem(assetType, guid);
                if (fast != null)
                {
                    return fast;
                }
                foreach (var item in db.WeaponList)
                {
                    if (item.GetComponentInChildren<WeaponItem>().Entity.GUID == guid)
                    {
                        return item;
                    }
                }
            }
			if (assetType == AssetType.PROP)
			{
                var fast = FastItem(assetType, guid);
                if (fast != null)
                {
                    return fast;
                }
                foreach (var item in db.CharacterPropList)
				{
					if (item.GetComponentInChildren<CharacterItem>().Entity.GUID == guid)
					{
						return item;
					}
				}
			}
            if (assetType == AssetType.COMBATMOVE)
            {
                // CombatMoves holds only what CreateDatabase, AddItemToDatabase and SetItemGUID
                // put there.
                if (!CombatMoves.ContainsKey(guid))
                {
                    return null;
                }
                return CombatMoves[guid];
            }
            if (assetType == AssetType.PROJECTILE)
            {
                // An entry without a ProjectileEntity component counts as missing.
                var item = DM.ContentDatabase.Instance().GetProjectile(guid)?.GetComponent<ProjectileEntity>();
                return (item != null) ? item.gameObject : null;
            }
            if (assetType == AssetType.FX)
			{
                if (!FX.ContainsKey(guid)) { return null; }
                return FX[guid];
			}
            if (assetType == AssetType.ICON)
            {
                if (!Sprites.ContainsKey(guid)) { return null; }
                return Sprites[guid];
            }
			if (assetType == AssetType.MATERIAL)
			{
                if (!Materials.ContainsKey(guid)) { return null; }
                return Materials[guid];
            }
			if (assetType == AssetType.SOUND)
			{
                if (!Sounds.ContainsKey(guid)) { return null; }
                return Sounds[guid];
            }
			if (assetType == AssetType.GOOGLYEYES)
			{
                if (!GooglyEyeDict.ContainsKey(guid)) { return null; }
                return GooglyEyeDict[guid];
            }
            return null;
        }

        /// <summary>
        /// True while the item is one this plugin made.
        /// </summary>
        public bool IsOwn(object item)
        {
            // Nothing in this class removes entries from ownItems, so an item keeps counting as
            // own after RemoveItemFromDatabase.
            return item != null && ownItems.Contains(item);
        }

        /// <summary>
        /// True while the item at this ID is one this plugin made. A GUID that
        /// no longer resolves to anything is not ours.
        /// </summary>
        public bool IsOwn(DatabaseID id, AssetType type)
        {
            // An ID that resolves to nothing becomes null, and null is not own.
            return IsOwn(GetItemByGUID(id, type));
        }

        /// <summary>
        /// True while the item carries one of the game's own IDs (a mod ID
        /// from -2 to 0).
        /// </summary>
        public bool IsGameItem(object item, AssetType type)
        {
            try
            {
                // Mod ID -1, used by the tables CreateDatabase builds, counts as the game's; -4000
                // from GetNewID does not.
                int modID = GetItemGUID(item, type).m_modID;
                return modID <= 0 && modID >= -2;
            }
            catch (Exception)
            {
                // A cast or component failure inside GetItemGUID counts as not the game's.
                return false;
            }
        }

        /// <summary>
        /// UnitCreator++ : the user's item with this name, for resolving where a
        /// selection in the list was matched by name.
        /// </summary>
        public object GetOwnItemByName(string name, AssetType type)
        {
            // List mode returns every match in database order, and the first own one wins; for a
            // material name containing "CUSTOM_" the result is a Material, the as cast gives null,
            // and null comes back.
            var matches = GetItemByNameRaw(name, type, false) as List<object>;
            if (matches == null)
            {
                return null;
            }
            foreach (var match in matches)
            {
                if (IsOwn(match))
                {
                    return match;
                }
            }
            return null;
        }

        // UnitCreator++ : of several items carrying the same name, the user's
        // item or the game's is taken, so nothing of another mod's is handed out
        // by accident.
        public object PreferOurs(List<object> matches, AssetType type, string name)
        {
            // Matches [X from another mod, Y own, Z the game's] give Y: the first own or game item
            // in list order wins, the foreign count is 1, and a warning is logged. With only
            // foreign matches the first match is returned, and a single match is returned
            // unchecked with no warning.
            if (matches == null || matches.Count == 0)
            {
                return null;
            }
            if (matches.Count == 1)
            {
                return matches[0];
            }

            object ours = null;
            int foreign = 0;
            foreach (var match in matches)
            {
                if (IsOwn(match) || IsGameItem(match, type))
                {
                    if (ours == null) { ours = match; }
                }
                else
                {
                    foreign++;
                }
            }
            // The warning fires only when a foreign item took part, and clashWarned holds one key
            // per type and name, so repeats stay silent for the session.
            if (foreign > 0 && clashWarned.Add(type.ToString() + ":" + name))
            {
                Debug.LogWarning("UC++ : " + matches.Count + " " + type.ToString().ToLowerInvariant()
                    + " items are named '" + name + "' (" + foreign + " from other mods); using "
                    + ((ours != null) ? "UC++'s / the game's" : "the first") + " one");
            }
            return ours ?? matches[0];
        }

        public object GetItemByName(string name, AssetType assetType, bool JustGetFirstInstance = true)
        {
            // For units, factions, weapons, unit bases and projectiles in first-instance mode all
            // matches are gathered and PreferOurs picks one; props, every other type and list mode
            // go straight to GetItemByNameRaw, so a prop name gives the first prop in list order.
            if (JustGetFirstInstance
                && (assetType == AssetType.UNIT || assetType == AssetType.FACTION
                    || assetType == AssetType.WEAPON || assetType == AssetType.UNITBASE || assetType == AssetType.PROJECTILE))
            {
                // UnitCreator++ : the user's/game's item wins over another mod's
                // of the same name
                var allMatches = GetItemByNameRaw(name, assetType, false) as List<object>;
                if (allMatches == null)
                {
                    return null;
                }
                return PreferOurs(allMatches, assetType, name);
            }
            return GetItemByNameRaw(name, assetType, JustGetFirstInstance);
        }

        private object GetItemByNameRaw(string name, AssetType assetType, bool JustGetFirstInstance)
        {
            // Walks the one collection for the type and compares display names, except combat
            // moves, which compare the GameObject name. First-instance mode returns the first
            // match or null; list mode returns this list, empty when nothing matches or the type
            // has no branch.
            List<object> list = new List<object>();
            if (assetType == AssetType.FACTION)
            {
                foreach (var fac in db.FactionList)
                {
                    Faction item = fac as Faction;
                    if (GetDisplayNameFromItem(item, AssetType.FACTION) == name)
                    {
                        if (JustGetFirstInstance)
                        {
                            return item;
                        } else
                        {
                            list.Add(item);
                        }
                    }
                }
            }
            if (assetType == AssetType.UNIT)
            {
                foreach (var unit in db.UnitList)
                {
                    UnitBlueprint item = unit as UnitBlueprint;
                    if (GetDisplayNameFromItem(item, AssetType.UNIT) == name)
                    {
                        if (JustGetFirstInstance)
                        {
                            return item;
                        }
                        else
                        {
                            list.Add(item);
                        }
                    }
                }
            }
            if (assetType == AssetType.UNITBASE)
            {
                foreach (var item in db.UnitBaseList)
                {
                    if (GetDisplayNameFromItem(item, assetType) == name)
                    {
                        if (JustGetFirstInstance)
                        {
                            return item;
                        }
                        else
                        {
                            list.Add(item);
                        }
                    }
                }
            }
            if (assetType == AssetType.WEAPON)
            {
                foreach (var item in db.WeaponList)
                {
                    if (GetDisplayNameFromItem(item, assetType) == name)
                    {
                        if (JustGetFirstInstance)
                        {
                            return item;
                        }
                        else
                        {
                            list.Add(item);
                        }
                    }
                }
            }
            if (assetType == AssetType.PROP)
            {
                foreach (var item in db.CharacterPropList)
                {
                    if (GetDisplayNameFromItem(item, assetType) == name)
                    {
                        if (JustGetFirstInstance)
                        {
                            return item;
                        }
                        else
                        {
                            list.Add(item);
                        }
                    }
                }
            }
            if (assetType == AssetType.COMBATMOVE)
            {
                foreach (var item in CombatMoves.Values)
                {
                    if (item.name == name)
                    {
                        if (JustGetFirstInstance)
                        {
                            return item;
                        } else
                        {
                            list.Add(item);
                        }
                    }
                }
            }
            if (assetType == AssetType.PROJECTILE)
            {
                foreach (var item in db.GetProjectiles())
                {
                    if (GetDisplayNameFromItem(item.gameObject, assetType) == name)
                    {
                        if (JustGetFirstInstance)
                        {
                            return item.gameObject;
                        } else
                        {
                            list.Add(item.gameObject);
                        }
                    }
                }
            }
            if (assetType == AssetType.FX)
            {
                foreach (var obj in FX.Values)
                {
                    if (GetDisplayNameFromItem(obj, assetType) == name)
                    {
                        if (JustGetFirstInstance)
                        {
                            return obj;
                        }
                        else
                        {
                            list.Add(obj);
                        }
                    }
                }
            }
            if (assetType == AssetType.MATERIAL)
            {
                // Any name containing "CUSTOM_" is handed to MCPickerColor._instance.NewMat and
                // its result returned at once, even in list mode, so the caller gets that object
                // rather than a List.
                if (name.Contains("CUSTOM_"))
                {
                    return MCPickerColor._instance.NewMat(name);
                }
                foreach (var item in Materials.Values)
                {
                    if (item != null)
                    {
                        // Logs the name of each material checked while this one name is being
                        // searched for.
                        if (name == "Eye_Halloween")
                        {
                            Debug.Log("m = " + item.name);
                        }
                        if (GetDisplayNameFromItem(item, assetType) == name)
                        {
                            
                            if (JustGetFirstInstance)
                            {
                                return item;
                            }
                            else
                            {
                                list.Add(item);
                            }
                        }
                    }
                }
            }
            if (assetType == AssetType.ICON)
            {
                foreach (var item in Sprites.Values)
                {
                    if (GetDisplayNameFromItem(item, assetType) == name)
                    {
                        if (JustGetFirstInstance)
                        {
                            return item;
                        }
                        else
                        {
                            list.Add(item);
                        }
                    }
                }
            }
            if (assetType == AssetType.SOUND)
            {
                // Sound values are "category/soundRef" strings, so name must be the full string.
                foreach (var item in Sounds.Values)
                {
                    if (GetDisplayNameFromItem(item, assetType) == name)
                    {
                        if (JustGetFirstInstance)
                        {
                            return item;
                        }
                        else
                        {
                            list.Add(item);
                        }
                    }
                }
            }
			if (assetType == AssetType.GOOGLYEYES)
			{
				foreach (var item in GooglyEyeDict.Values)
				{
					if (GetDisplayNameFromItem(item, assetType) == name)
					{
						if (JustGetFirstInstance)
						{
							return item;
						}
						else
						{
							list.Add(item);
						}
					}
				}
			}
			if (!JustGetFirstInstance)
            {
                return list;
            } else
            {
                return null;
            }
        }

        public int GetItemIndexByID(DatabaseID guid, AssetType assetType)
        {
            // Gives the ID's position in the type's list, or in key order for effects and eyes;
            // 9999 means not found and is also the answer for combat moves, icons, materials and
            // sounds, which have no branch. Only the first match counts.
            int i = 0;
            if (assetType == AssetType.UNIT)
            {
                foreach (var unit in db.UnitList)
                {
                    if (unit.Entity.GUID == guid)
                    {
                        return i;
                    }
                    i++;
                }
            }
            if (assetType == AssetType.FACTION)
            {
                foreach (var unit in db.FactionList)
                {
                    if (unit.Entity.GUID == guid)
                    {
                        return i;
                    }
                    i++;
                }
            }
            if (assetType == AssetType.UNITBASE)
            {
                foreach (var item in db.UnitBaseList)
                {
                    // Unit bases are matched on the root's Unit component here, while
                    // GetItemByGUID searches children as well.
                    if (item.GetComponent<Unit>().Entity.GUID == guid)
                    {
                        return i;
                    }
                    i++;
                }
            }
            if (assetType == AssetType.WEAPON)
            {
                foreach (var item in db.WeaponList)
                {
                    if (item.GetComponentInChildren<WeaponItem>().Entity.GUID == guid)
                    {
                        return i;
                    }
                    i++;
                }
            }
			if (assetType == AssetType.PROP)
			{
				foreach (var item in db.CharacterPropList)
				{
					if (item.GetComponentInChildren<CharacterItem>().Entity.GUID == guid)
					{
						return i;
					}
					i++;
				}
			}
            if (assetType == AssetType.PROJECTILE)
            {
                var obj_list = db.GetProjectiles();
                for (int j = 0; j < obj_list.Length; j++)
                {
                    if (obj_list[j].Entity.GUID == guid)
                    {
                        return j;
                    }
                }
            }
            if (assetType == AssetType.FX)
            {
                // A Dictionary's Keys and Values enumerate in the same order, so this index lines
                // up with GetItemByIndex's Values array while the dictionary is unchanged.
                var keys = FX.Keys.ToArray();
                for (int j = 0; j < keys.Length; j++)
                {
                    if (keys[j] == guid)
                    {
                        return j;
                    }
                }
            }
			if (assetType == AssetType.GOOGLYEYES)
			{
				var keys = GooglyEyeDict.Keys.ToArray();
				for (int j = 0; j < keys.Length; j++)
				{
					if (keys[j] == guid)
					{
						return j;
					}
				}
			}
			return 9999;
        }

        public object GetItemByIndex(int index, AssetType assetType)
        {
            // List types walk to the index and fall through when it is out of range; projectiles
            // and dictionary types index an array directly and throw IndexOutOfRangeException for
            // a bad index. The fallback is the boxed int 9999, not null, so an as cast on the
            // result gives null and a direct cast throws.
            int i = 0;
            if (assetType == AssetType.UNIT)
            {
                foreach (var unit in db.UnitList)
                {
					if (i == index)
					{
						// Units and factions are resolved again through their GUID rather than
						// returned from the list.
						return db.GetUnitByGUID(unit.Entity.GUID);
					}
					i++;
                }
            }
            if (assetType == AssetType.FACTION)
            {
                foreach (var unit in db.FactionList)
                {
                    if (i == index)
                    {
                        return db.GetFactionByGUID(unit.Entity.GUID);
                    }
                    i++;
                }
            }
            if (assetType == AssetType.UNITBASE)
            {
                foreach (var item in db.UnitBaseList)
                {
                    if (i == index)
                    {
                        return item;
                    }
                    i++;
                }
            }
            if (assetType == AssetType.COMBATMOVE)
            {
                // Combat moves come from db.CombatMoveList here, not from the CombatMoves
                // dictionary.
                foreach (var item in db.CombatMoveList)
                {
                    if (i == index)
                    {
                        return item;
                    }
                    i++;
                }
            }
            if (assetType == AssetType.WEAPON)
            {
                foreach (var item in db.WeaponList)
                {
                    if (i == index)
                    {
                        return item;
                    }
                    i++;
                }
            }
			if (assetType == AssetType.PROP)
			{
				foreach (var item in db.CharacterPropList)
				{
					if (i == index)
					{
						return item;
					}
					i++;
				}
			}
			if (assetType == AssetType.PROJECTILE)
            {
                // Indexes db.GetProjectiles(), the same array GetItemIndexByID counts in.
                return db.GetProjectiles()[index].gameObject;
            }
            if (assetType == AssetType.FX)
            {
                var keys = FX.Values.ToArray();
                return keys[index];
            }
            if (assetType == AssetType.MATERIAL)
            {
                var keys = Materials.Values.ToArray();
                return keys[index];
            }
            if (assetType == AssetType.ICON)
            {
                var keys = Sprites.Values.ToArray();
                return keys[index];
            }
            if (assetType == AssetType.SOUND)
            {
                var keys = Sounds.Values.ToArray();
                return keys[index];
            }
			if (assetType == AssetType.GOOGLYEYES)
			{
				var keys = GooglyEyeDict.Values.ToArray();
				return keys[index];
			}
			return 9999;
        }

        public DatabaseID GetItemGUID(object item, AssetType type)
        {
            // Entity-backed types read the GUID off the item; for dictionary types the item
            // carries none, so the first entry whose display name equals the item's is taken. Two
            // effects with the same name both resolve to the first one's key, and a fresh clone
            // from InstantiateItem, which carries the original's name, resolves to the original's
            // key until renamed. Materials are matched by object instead and added when absent.
            // Unmatched types and names give default.
            if (item == null) { return default; }

            string itemName = "";
            try
            {
                // itemName is read only by the name-matched types further down.
                itemName = GetDisplayNameFromItem(item, type);
            }
            catch
            {
                Debug.Log("COULDN'T GET ITEM NAME - " + type.ToString() + " " + item?.ToString());
            }

            if (type == AssetType.UNIT)
            {
                return (item as UnitBlueprint).Entity.GUID;
            }
            if (type == AssetType.FACTION)
            {
                return (item as Faction).Entity.GUID;
            }
            if (type == AssetType.WEAPON)
            {
                // GetComponent looks at the root only, so a WeaponItem on a child is not found and
                // the call throws.
                return (item as GameObject).GetComponent<WeaponItem>().Entity.GUID;
            }
			if (type == AssetType.PROP)
			{
				return (item as GameObject).GetComponent<CharacterItem>().Entity.GUID;
			}
			if (type == AssetType.UNITBASE)
            {
                return (item as GameObject).GetComponent<Unit>().Entity.GUID;
            }
			if (type == AssetType.COMBATMOVE)
			{
				foreach (var move in CombatMoves)
				{
					if (GetDisplayNameFromItem(move.Value, AssetType.COMBATMOVE) == itemName)
					{
						return move.Key;
					}
				}
			}
			if (type == AssetType.PROJECTILE)
            {
                return (item as GameObject).GetComponent<ProjectileEntity>().Entity.GUID;
            }
            if (type == AssetType.FX)
			{
				foreach (var effect in FX)
				{
					if (GetDisplayNameFromItem(effect.Value, AssetType.FX) == itemName)
					{
						return effect.Key;
					}
				}
			}
			if (type == AssetType.SOUND)
			{
				foreach (var sound in Sounds)
				{
					if (sound.Value == itemName)
					{
						return sound.Key;
					}
				}
			}
			if (type == AssetType.ICON)
			{
				foreach (var sprite in Sprites)
				{
					if (GetDisplayNameFromItem(sprite.Value, AssetType.ICON) == itemName)
					{
						return sprite.Key;
					}
				}
			}
			if (type == AssetType.GOOGLYEYES)
			{
				foreach (var obj in GooglyEyeDict)
				{
					if (GetDisplayNameFromItem(obj.Value, AssetType.GOOGLYEYES) == itemName)
					{
						return obj.Key;
					}
				}
			}
			if (type == AssetType.MATERIAL)
			{
                Material buff_mat = (Material)item;
                DatabaseID new_guid = default;

                // A material not yet known is added under a fresh ID with mod ID -1, so asking for
                // its GUID grows the table.
                if (!Materials.ContainsValue(buff_mat))
                {
                    //no custom material was found, so add it
                    new_guid = new DatabaseID(-1, DatabaseID.NewID().m_ID);
                    Materials.Add(new_guid, buff_mat);
                    return new_guid;
                }
                else
                {
                    // The loop does not stop at the first match, so a material held under several
                    // keys yields the last key enumerated.
                    foreach (var m in Materials)
                    {
                        if (m.Value == buff_mat)
                        {
                            new_guid = m.Key;
                        }
                    }
                    return new_guid;
                }
            }
            return default;
        }

        public string GetUniqueName(string name, AssetType type)
        {
            // Suffixes pile up rather than count: if "Bow" and "Bow_1" are taken the next try is
            // "Bow_1_2", not "Bow_2". A type with no branch in GetItemByNameRaw gives an empty
            // list, so the name comes back unchanged.
            int i = 1;
            List<object> list = (List<object>)GetItemByName(name, type, false);
            while (list.Count != 0)
            {
                name = name + "_" + i.ToString();
                i++;
                list = (List<object>)GetItemByName(name, type, false);
            }
            return name;
        }

        /// <summary>
        /// True for IDs whose mod ID is -2 or higher, the game's own content.
        /// </summary>
        public bool IsVanilla(DatabaseID id)
        {
            // Unlike IsGameItem, positive mod IDs count here too: 5 passes here but not there,
            // while -3 passes neither.
            return id.m_modID >= -2;
        }

        public DatabaseID GetNewID(DatabaseID curID, AssetType type)
        {
            // Keeps curID's m_ID and searches mod IDs downwards from -4000 for the first one
            // IDExists reports free: with -4000 and -4001 taken, -4002 comes back. The result is
            // below -1, so OnDestroy removes items carrying it, and at or below -3000, so the
            // missing-unit warning lists such units. For types IDExists has no arm for, -4000
            // comes back at once.
            curID.m_modID = -4000;
            bool loop = true;
            while (loop)
            {
                if (!IDExists(curID, type))
                {
                    return curID;
                }
                else
                {
                    curID.m_modID--;
                }
            }
            return curID;
        }

        public bool IDExists(DatabaseID guid, AssetType assetType)
        {
            // The default ID counts as existing, so it is never reported free. Units use
            // GetUnitByGUID alone, without the list scan and restore that GetItemByGUID adds; unit
            // bases, weapons and props try FastItem and then a list scan. Types without an arm
            // report false.
            if (guid == default(DatabaseID))
            {
                return true;
            }

            return assetType switch
            {
                AssetType.UNIT => db.GetUnitByGUID(guid) != null,
                AssetType.UNITBASE => FastItem(assetType, guid) != null || db.UnitBaseList.FirstOrDefault(i => i.GetComponentInChildren<Unit>().Entity.GUID == guid) != null,
                AssetType.FACTION => db.GetFactionByGUID(guid) != null,
                AssetType.WEAPON => FastItem(assetType, guid) != null || db.WeaponList.FirstOrDefault(i => i.GetComponentInChildren<WeaponItem>().Entity.GUID == guid) != null,
                AssetType.PROP => FastItem(assetType, guid) != null || db.CharacterPropList.FirstOrDefault(i => i.GetComponentInChildren<CharacterItem>().Entity.GUID == guid) != null,
                AssetType.COMBATMOVE => CombatMoves.ContainsKey(guid),
                AssetType.PROJECTILE => DM.ContentDatabase.Instance().GetProjectile(guid)?.GetComponent<ProjectileEntity>() != null,
                AssetType.FX => FX.ContainsKey(guid),
                AssetType.ICON => Sprites.ContainsKey(guid),
                AssetType.MATERIAL => Materials.ContainsKey(guid),
                AssetType.SOUND => Sounds.ContainsKey(guid),
                AssetType.GOOGLYEYES => GooglyEyeDict.ContainsKey(guid),
                _ => false,
            };
        }

        public System.Type TypeClassFromAssetType(AssetType type)
        {
            // SOUND has no branch and maps to object, though sound items are strings.
            if (type == AssetType.UNIT) { return typeof(UnitBlueprint); }
            if (type == AssetType.FACTION) { return typeof(Faction); }
            if (type == AssetType.UNITBASE) { return typeof(GameObject); }
            if (type == AssetType.WEAPON) { return typeof(GameObject); }
			if (type == AssetType.PROP) { return typeof(GameObject); }
			if (type == AssetType.COMBATMOVE) { return typeof(GameObject); }
			if (type == AssetType.MATERIAL) { return typeof(Material); }
			if (type == AssetType.ICON) { return typeof(Sprite); }
			if (type == AssetType.PROJECTILE) { return typeof(GameObject); }
			if (type == AssetType.FX) { return typeof(GameObject); }
			if (type == AssetType.GOOGLYEYES) { return typeof(GameObject); }
			return typeof(object);
        }
        
        // UnitCreator++ : projectiles are registered under their GUID.
        public void AddToProjectileList(GameObject projectile)
        {
            // The key is read from the projectile's ProjectileEntity at this moment, so its GUID
            // must be set before the call.
            MC_Compat.Register("Projectiles", GetItemGUID(projectile, AssetType.PROJECTILE), projectile);
        }

        public void RemoveFromProjectilesList(DatabaseID id)
        {
            // Unregisters by ID only; the GameObject itself is left alive.
            MC_Compat.Unregister("Projectiles", id);
        }

        // UnitCreator++ : units and factions are added and removed as user
        // content.
        public void InsertUnitToUnitListAtIndex(UnitBlueprint unit, int index)
        {
            // Added as user content through MC_Compat, the same call AddUnitToUnitsList makes.
            MC_Compat.AddUserUnit(unit);
        }

        public void AddUnitToUnitsList(UnitBlueprint unit, DatabaseID id)
        {
            MC_Compat.AddUserUnit(unit);
        }

        public void RemoveUnitFromUnitsList(DatabaseID id)
        {
            MC_Compat.RemoveUserUnit(id);
        }
            
        public void AddFactionToFactionsList(Faction fac, DatabaseID id)
        {
            MC_Compat.AddUserFaction(fac);
        }
                                    
        public void RemoveFactionFromFactionsList(DatabaseID id)
        {
            MC_Compat.RemoveUserFaction(id);
        }

        // UnitCreator++ : the unit-base, weapon, prop and projectile lists are
        // GUID-keyed dictionaries, so an item is one entry in one dictionary.
        private static AssetType AssetTypeForList(string fieldName)
        {
            // Any other field name maps to COMBATMOVE, so AddToGameObjList would look the object's
            // GUID up in CombatMoves by name.
            switch (fieldName)
            {
                case "Weapons": return AssetType.WEAPON;
                case "CharacterProps": return AssetType.PROP;
                case "UnitBases": return AssetType.UNITBASE;
                case "Projectiles": return AssetType.PROJECTILE;
                default: return AssetType.COMBATMOVE;
            }
        }

        public void AddToGameObjList(string fieldName, GameObject obj)
        {
            // The GUID comes from the object through GetItemGUID, so it has to be set before
            // registering.
            MC_Compat.Register(fieldName, GetItemGUID(obj, AssetTypeForList(fieldName)), obj);
        }

        public void RemoveFromGameObjList(string fieldName, DatabaseID guid, AssetType type)
        {
            // The entry is found by its GUID key alone, so this works after the object has been
            // destroyed.
            MC_Compat.Unregister(fieldName, guid);
        }

        public void RemoveFromGameObjList(string fieldName, int index)
        {
            var list = GetGameObjList(fieldName);
            // The index is checked against a fresh snapshot, so an out-of-range value such as
            // GetItemIndexByID's 9999 does nothing.
            if (index >= 0 && index < list.Count)
            {
                MC_Compat.Unregister(fieldName, GetItemGUID(list[index], AssetTypeForList(fieldName)));
            }
        }

        public List<GameObject> GetGameObjList(string fieldName)
        {
            // A copy of the registered values: changing it leaves the registry alone, and its
            // order follows the dictionary's enumeration.
            return new List<GameObject>(MC_Compat.GetLandfallDict(fieldName).Values);
        }

        /// <summary>
        /// UnitCreator++ : replaces the whole list. Unregister everything,
        /// register the new contents.
        /// </summary>
        public void SetGameObjList(string fieldName, List<GameObject> list)
        {
            // The keys are copied before unregistering because changing a Dictionary while
            // enumerating its Keys throws InvalidOperationException.
            var ids = new List<DatabaseID>(MC_Compat.GetLandfallDict(fieldName).Keys);
            foreach (var id in ids)
            {
                MC_Compat.Unregister(fieldName, id);
            }
            foreach (var obj in list)
            {
                // Each object is registered under the GUID read from it, not under its position in
                // list.
                AddToGameObjList(fieldName, obj);
            }
        }
    }
}
