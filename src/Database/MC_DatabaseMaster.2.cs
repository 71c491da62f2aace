/*
 * Keeps a single catalog over the game's unit database that gives editable assets a DatabaseID, so
 * the editor can look them up, clone, rename, add and remove them. Init binds the live
 * LandfallUnitDatabase, and CreateDatabase then builds dictionaries for assets the database does
 * not key itself: FX, combat moves, sprites, materials, sounds, googly eyes and movement
 * components. Units, factions, unit bases, weapons, props and projectiles stay in the database's
 * own lists, which this class reads and rewrites through reflection on their fields. Entries
 * registered here get m_modID -1, GetNewID hands copies -4000 or lower, and OnDestroy removes
 * everything below -1.
 */
using UnityEngine;
using TMPro;
using System.Collections.Generic;
using System;
using System.Linq;
using Landfall.TABS;
using Landfall.TABS.UnitEditor;

namespace GarneNo.Database
{

    /// <summary>
    /// All state lives in db and the dictionaries at the end of the class. The dictionaries are
    /// null until CreateDatabase runs, so Init must be called before any lookup on a
    /// dictionary-backed type.
    /// </summary>
    public class MC_DatabaseMaster
    {
        /// <summary>
        /// The one shared instance. The private constructor below stops other code from making a
        /// second one, so callers reach everything through this field.
        /// </summary>
        public static readonly MC_DatabaseMaster _instance = new MC_DatabaseMaster();

        private MC_DatabaseMaster()
        {
        }

        public void OnDestroy()
        {
            //----------------------------------------------
            // Since modded items are left in the database, in lists and dictionaries
            // it is important to remove them so that the user can't return to the main menu and click
            // to reload the game and therefore, have modded objects still persist in memories.
            // This happens when the benefit of having modded items persist is outweighted by the bugs
            // of having objects / component referenced which lead to other objects
            //-----------------------------------------------

            if (MCCreatorController._instance.DebugMode) Debug.Log("ON DESTROY..");

            // IDs are collected first and removed afterwards, which keeps the removal calls out of
            // the loop that walks the collection being shrunk. The list is cleared after each
            // category so IDs of one type are never used against another.
            List<DatabaseID> modGUIDs = new List<DatabaseID>();

            // REMOVE FACTIONS
            foreach (Faction fac in this.db.FactionList)
            {
                // An m_modID below -1 marks a mod item. Entries registered by CreateDatabase use
                // -1, while GetNewID gives copies -4000 or lower, so a -1 faction stays and a
                // -4000 one goes.
                if (fac.Entity.GUID.m_modID < -1) modGUIDs.Add(fac.Entity.GUID);
            }
            foreach (DatabaseID id in modGUIDs) this.db.RemoveFactionWithGUID(id);
            modGUIDs.Clear();

            // REMOVE BLUEPRINTS
            foreach (UnitBlueprint unitb in this.db.UnitList)
            {
                if (unitb.Entity.GUID.m_modID < -1) modGUIDs.Add(unitb.Entity.GUID);
            }
            foreach (DatabaseID id in modGUIDs) this.db.RemoveUnitWithGUID(id);
            modGUIDs.Clear();

            // REMOVE UNITBASES
            foreach (GameObject unitb in this.db.UnitBaseList)
            {
                // For GameObject categories the ID comes from GetItemGUID, which reads the GUID
                // from the type's entity component, here the Unit.
                DatabaseID id = GetItemGUID(unitb, AssetType.UNITBASE);
                if (id.m_modID < -1) modGUIDs.Add(id);
            }
            // The index is looked up again at each removal, after earlier removals have shifted
            // the list, so each RemoveAt uses the current position of that ID.
            foreach (DatabaseID id in modGUIDs) RemoveFromGameObjList("UnitBases", GetItemIndexByID(id, AssetType.UNITBASE));
            modGUIDs.Clear();

            // REMOVE WEAPONS
            foreach (GameObject weapon in this.db.WeaponList)
            {
                DatabaseID id = GetItemGUID(weapon, AssetType.WEAPON);
                if (id.m_modID < -1) modGUIDs.Add(id);
            }
            foreach (DatabaseID id in modGUIDs) RemoveFromGameObjList("Weapons", GetItemIndexByID(id, AssetType.WEAPON));
            modGUIDs.Clear();

            // REMOVE PROPS
            foreach (GameObject prop in this.db.CharacterPropList)
            {
                DatabaseID id = GetItemGUID(prop, AssetType.PROP);
                if (id.m_modID < -1) modGUIDs.Add(id);
            }
            foreach (DatabaseID id in modGUIDs) RemoveFromGameObjList("CharacterProps", GetItemIndexByID(id, AssetType.PROP));
            modGUIDs.Clear();


            // REMOVE PROJECTILES
            foreach (ProjectileEntity projectile in this.db.GetProjectiles())
            {
                // GetProjectiles yields ProjectileEntity components, so their GameObject is what
                // GetItemGUID receives.
                DatabaseID id = GetItemGUID(projectile.gameObject, AssetType.PROJECTILE);
                if (id.m_modID < -1) modGUIDs.Add(id);
            }
            foreach (DatabaseID id in modGUIDs) RemoveFromGameObjList("Projectiles", GetItemIndexByID(id, AssetType.PROJECTILE));
            modGUIDs.Clear();
        }


        /// <summary>
        /// Binds db to the game's database and rebuilds every dictionary. Calling it again discards
        /// anything added to the dictionaries since the last run.
        /// </summary>
        public void Init()
        {
            this.db = LandfallUnitDatabase.GetDatabase();
            CreateDatabase();
        }

        /// <summary>
        /// Builds the lookup dictionaries from scratch and repairs duplicate unit base GUIDs. Each
        /// discovered asset gets a new ID from DatabaseID.NewID with m_modID set to -1, except
        /// movement components, whose IDs keep whatever NewID gives.
        /// </summary>
        public void CreateDatabase()
        {
            // Clear out asset dictionaries
            this.CombatMoves = new Dictionary<DatabaseID, GameObject>();
            // All eight dictionaries are replaced with new objects rather than cleared, so code
            // still holding an old dictionary keeps seeing its old contents.
            this.FX = new Dictionary<DatabaseID, GameObject>();
            this.WeaponAnims = new Dictionary<DatabaseID, AttackEffect>();
            this.Sprites = new Dictionary<DatabaseID, Sprite>();
            this.Materials = new Dictionary<DatabaseID, Material>();
            this.Sounds = new Dictionary<DatabaseID, string>();
            this.GooglyEyeDict = new Dictionary<DatabaseID, GameObject>();
            this.MovementComponents = new Dictionary<DatabaseID, string>();

            // existingIDs holds each first-seen unit base GUID. existingNames and existingGUIDS
            // are parallel lists: the same index in both gives the object name and GUID of a later
            // object whose GUID was already taken.
            List<DatabaseID> existingIDs = new List<DatabaseID>();
            List<string> existingNames = new List<string>();
            List<DatabaseID> existingGUIDS = new List<DatabaseID>();

            // Check for duplicate GUIDS for Unitbases - Since Order Matters in the list
            foreach (GameObject u in this.db.UnitBaseList)
            {
                Unit unit = u.GetComponentInChildren<Unit>();
                // A unit with an empty Entity.Name takes its GameObject name here, so name lookups
                // on unit bases have something to match.
                if (unit.Entity.Name == "") unit.Entity.Name = u.name;

                DatabaseID id = unit.Entity.GUID;
                
                // Example: bases A and B both carry (-1, 5). A's ID goes into existingIDs on the
                // first visit, and B is recorded as a duplicate when it is reached.
                if (existingIDs.Contains<DatabaseID>(id))
                {
                    existingNames.Add(u.name);
                    existingGUIDS.Add(id);
                }
                else existingIDs.Add(id);
            }

            // For each recorded duplicate, this pass finds the first unit base with that object
            // name and bumps its GUID's m_ID until it is not in existingIDs. With existingIDs
            // holding (-1,5) and (-1,6), a duplicate (-1,5) steps to (-1,6) and then to (-1,7),
            // which is assigned.
            for (int i = 0; i < existingNames.Count; i++)
            {
                string uname = existingNames[i];
                DatabaseID guid = existingGUIDS[i];
                foreach (GameObject u in this.db.UnitBaseList)
                {
                    if (u.name == uname)
                    {
                        Unit unit = u.GetComponentInChildren<Unit>();
                        DatabaseID guid2 = unit.Entity.GUID;
                        while (existingIDs.Contains(guid2)) guid2.m_ID++;
                        // Writing the adjusted ID back onto the unit's entity is what makes the
                        // renumbering take effect.
                        unit.Entity.GUID = guid2;
                        // Stops at the first object with the recorded name, so one object is
                        // renumbered per recorded duplicate.
                        break;
                    }
                }
            }

            // => GOOGLEY EYES
            foreach (GameObject u in this.db.UnitBaseList)
            {
                // Registers each unit base's eye prefab. The ContainsValue check below gives a
                // prefab shared by several unit bases a single ID.
                EyeSpawner eyeSpawner = u.GetComponentInChildren<EyeSpawner>();
                if (eyeSpawner != null)
                {

                    if (!this.GooglyEyeDict.ContainsValue(eyeSpawner.eyeObject))
                    {
                        DatabaseID newID = DatabaseID.NewID();
                        newID.m_modID = -1;
                        GooglyEyeDict.Add(newID, eyeSpawner.eyeObject);
                    }
                }
            }




            // => COMBAT MOVES
            foreach (GameObject move in this.db.CombatMoveList)
            {
                // Each combat move prefab from the database gets a new ID with m_modID -1, with no
                // check for repeats.
                DatabaseID id = DatabaseID.NewID();
                id.m_modID = -1;
                CombatMoves.Add(id, move);
            }

            // => PROJECTILES + PROJECTILE FX
            List<GameObject> projectileObjs = new List<GameObject>();
            List<GameObject> fxObjs = new List<GameObject>();
            // The database keeps projectiles in a non-public instance field named "Projectiles",
            // read here through reflection as a List<GameObject>. AddToProjectileList and
            // RemoveFromProjectilesList write the same field.
            List<GameObject> projectileList = (List<GameObject>)typeof(Landfall.TABS.LandfallUnitDatabase).GetField("Projectiles", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(this.db);
            foreach (GameObject proj in projectileList)
            {
                if (!projectileObjs.Contains(proj)) projectileObjs.Add(proj);
            }

            // Get weapon and projectile fx and projectiles
            foreach (GameObject weapon in this.db.WeaponList)
            {
                // weapon fx
                SpawnObject[] weaponFX = weapon.GetComponentsInChildren<SpawnObject>();
                // The objectToSpawn of every SpawnObject under the weapon counts as FX, skipping
                // nulls and prefabs already gathered.
                foreach (SpawnObject fx in weaponFX)
                {
                    if (fx.objectToSpawn != null && !fxObjs.Contains(fx.objectToSpawn)) fxObjs.Add(fx.objectToSpawn);
                }

                // melee weapon fx
                MeleeWeaponSpawn[] meleeWeaponSpawn = weapon.GetComponentsInChildren<MeleeWeaponSpawn>();
                // MeleeWeaponSpawn components contribute their spawned prefabs to FX in the same
                // way.
                foreach (MeleeWeaponSpawn fx in meleeWeaponSpawn)
                {
                    if (fx.objectToSpawn != null && !fxObjs.Contains(fx.objectToSpawn)) fxObjs.Add(fx.objectToSpawn);

                }

                // weapon projectiles
                RangeWeapon[] weaps = weapon.GetComponentsInChildren<RangeWeapon>();
                // Range weapons contribute their ObjectToSpawn to the projectile set rather than
                // FX. This places projectile prefabs referenced by weapons alongside those from
                // the database field.
                foreach (RangeWeapon w in weaps)
                {
                    if (w.ObjectToSpawn == null) continue;
                    if (!projectileObjs.Contains(w.ObjectToSpawn)) projectileObjs.Add(w.ObjectToSpawn);
                }

            }

            // Runs only after the weapon loop has filled projectileObjs, so projectiles reached
            // only through weapons are also scanned for their SpawnObject and ProjectileHit FX.
            foreach (GameObject projectile in projectileObjs)
            {
                // projectile fx
                SpawnObject[] fx = projectile.GetComponentsInChildren<SpawnObject>();
                foreach (SpawnObject f in fx)
                {
                    if (f.objectToSpawn == null) continue;
                    if (!fxObjs.Contains(f.objectToSpawn)) fxObjs.Add(f.objectToSpawn);
                }

                ProjectileHit[] hitFX = projectile.GetComponentsInChildren<ProjectileHit>();
                foreach (ProjectileHit h in hitFX)
                {
                    // A ProjectileHit may have no objectsToSpawn array, and each entry may have a
                    // null objectToSpawn; both cases are skipped.
                    if (h.objectsToSpawn == null) continue;
                    foreach (ObjectToSpawn ob in h.objectsToSpawn)
                    {
                        if (ob.objectToSpawn == null) continue;
                        if (!fxObjs.Contains(ob.objectToSpawn)) fxObjs.Add(ob.objectToSpawn);
                    }
                }
            }

            // Each unique FX prefab gathered above gets one new ID with m_modID -1.
            foreach (GameObject fx in fxObjs)
            {
                if (this.FX.Values.Contains(fx)) continue;
                DatabaseID newID = DatabaseID.NewID();
                newID.m_modID = -1;
                FX.Add(newID, fx);
            }

            // UI Sprites

            // Get all sprites including the accessory icons
            Sprite[] sprites = UnityEngine.Resources.FindObjectsOfTypeAll<Sprite>();

            // FindObjectsOfTypeAll returns every loaded Sprite, including ones used only as
            // accessory icons. Sorting by name with String.Compare, which compares by culture,
            // fixes the order in which sprites receive IDs and enter Sprites.
            Array.Sort(sprites, (Sprite x, Sprite y) => { return String.Compare(x.name, y.name); });

            // Same-named sprites are not merged: both get entries. Name-based lookups such as
            // GetItemByName and GetItemGUID then return whichever entry the dictionary yields
            // first.
            foreach (Sprite sprite in sprites)
            {
                DatabaseID newID = DatabaseID.NewID();
                newID.m_modID = -1;
                Sprites.Add(newID, sprite);
            }

            // => Get All Materials From Units, Weapons, and Props
            foreach (GameObject obj in db.UnitBaseList) GetMatsAndAddIfNotAlreadyAdded(obj);
            // Materials are gathered from every unit base, weapon and prop.
            // GetMatsAndAddIfNotAlreadyAdded skips any material already registered.
            foreach (GameObject obj in db.WeaponList) GetMatsAndAddIfNotAlreadyAdded(obj);
            foreach (GameObject obj in db.CharacterPropList) GetMatsAndAddIfNotAlreadyAdded(obj);

            // => SOUND - Get the SOUNDBANK
            SoundBankCategory[] Categories = ServiceLocator.GetService<SoundPlayer>().soundBank.Categories;

            // Each sound is stored as its category name and soundRef joined by "/". For example,
            // category "Weapons" with soundRef "Swing" gives "Weapons/Swing", and SOUND lookups
            // compare against that string. ServiceLocator must already hold a SoundPlayer.
            for (int i = 0; i < Categories.Length; i++)
            {
                string catName = Categories[i].categoryName;
                for (int j = 0; j < Categories[i].soundEffects.Length; j++)
                {
                    DatabaseID newID = DatabaseID.NewID();
                    newID.m_modID = -1;
                    string soundName = Categories[i].soundEffects[j].soundRef;
                    Sounds.Add(newID, catName + "/" + soundName);
                }
            }

            // Movement Components
            MovementComponents.Add(DatabaseID.NewID(), "KeepPreferredDistance");
            // The three movement component names are fixed here.
            MovementComponents.Add(DatabaseID.NewID(), "KeepRangedDistance");
            MovementComponents.Add(DatabaseID.NewID(), "NeverStopRunning");
        }


        /// <summary>
        /// For UNIT or UNITBASE this logs one line per entry with its GUID, asset name and entity
        /// name. Any other type logs only the header and footer lines.
        /// </summary>
        public void PrintList(AssetType type)
        {
            string msg = "--- " + type.ToString() + " LIST ---" + Environment.NewLine;
            if (type == AssetType.UNIT)
            {
                foreach (UnitBlueprint ub in this.db.UnitList)
                {
                    msg += "    " + ub.Entity.GUID.ToString() + " " + ub.name + " / " + ub.Name + Environment.NewLine;
                }

            }

            if (type == AssetType.UNITBASE)
            {
                foreach (GameObject ub in this.db.UnitBaseList)
                {
                    msg += "    " + ub.GetComponentInChildren<Unit>().Entity.GUID.ToString() + " " + ub.name + " / " + ub.GetComponentInChildren<Unit>().Entity.Name + Environment.NewLine;
                }
            }

            msg += "-------------------------------";
            Debug.Log(msg);
        }



        /// <summary>
        /// Registers each shared material on obj's renderers, inactive ones included because of the
        /// true argument, plus the blueMaterial of each TeamColor on those renderers. A new
        /// material gets DatabaseID(-1, fresh m_ID). A material already present as a value is
        /// skipped, so one shared across many objects keeps one ID. A null obj does nothing.
        /// </summary>
        public void GetMatsAndAddIfNotAlreadyAdded(GameObject obj)
        {
            if (obj == null) return;
            Renderer[] rends = obj.GetComponentsInChildren<Renderer>(true);
            foreach (Renderer rend in rends)
            {
                Material[] mats = rend.sharedMaterials;
                foreach (Material mat in mats)
                {
                    if (!Materials.ContainsValue(mat)) Materials.Add(new DatabaseID(-1, DatabaseID.NewID().m_ID), mat);
                }


                // TeamColor components are looked up on the renderer's own GameObject. Their
                // blueMaterial is registered separately from sharedMaterials, and the same
                // ContainsValue check prevents a second entry when it appears in both.
                Component[] comps = rend.GetComponents(typeof(TeamColor));
                foreach (TeamColor comp in comps)
                {
                    if (!Materials.ContainsValue(comp.blueMaterial)) Materials.Add(new DatabaseID(-1, DatabaseID.NewID().m_ID), comp.blueMaterial);
                }
            }
        }

        /// <summary>
        /// Both overloads cast whatever InstantiateItem returns to GameObject, which suits the
        /// prefab-based asset types. A null original gives null.
        /// </summary>
        public GameObject CloneItemGameObject(object originalObject, AssetType assetType)
        {
            if (MCCreatorController._instance.DebugMode) Debug.Log("CloneItemGameObject - " + originalObject + " " + assetType);
            return (GameObject)this.InstantiateItem(originalObject, assetType);
        }

        /// <summary>
        /// Resolves the original with GetItemByGUID first. An unknown or default ID yields null,
        /// which InstantiateItem returns unchanged.
        /// </summary>
        public GameObject CloneItemGameObject(DatabaseID originalID, AssetType assetType)
        {
            object originalObject = GetItemByGUID(originalID, assetType);
            return (GameObject)this.InstantiateItem(originalObject, assetType);
        }

        /// <summary>
        /// Registers an item under its asset type. Units and factions go into the database's
        /// private lists, replacing an entry with the same GUID, and then into AddUnitWithID or
        /// AddFactionWithID; both steps use the entity's own GUID, not the guid argument. Weapons,
        /// props and unit bases are appended to their lists without a duplicate check. Projectiles
        /// replace by GUID or append. Dictionary-backed types are stored under guid, overwriting
        /// any entry with that key. MATERIAL and SOUND have no branch here.
        /// </summary>
        public void AddItemToDatabase<T>(ref T item, AssetType type, DatabaseID guid)
        {
            // Unit
            if (type == AssetType.UNIT)
            {
                UnitBlueprint item2 = (item as UnitBlueprint);
                AddUnitToUnitsList(item2, item2.Entity.GUID);
                this.db.AddUnitWithID(item2);
            }

            // Faction
            if (type == AssetType.FACTION)
            {
                Faction item2 = (item as Faction);
                AddFactionToFactionsList(item2, item2.Entity.GUID);
                this.db.AddFactionWithID(item2);
            }

            // Weapon
            if (type == AssetType.WEAPON) AddToGameObjList("Weapons", (item as GameObject));

            // Prop
            if (type == AssetType.PROP) AddToGameObjList("CharacterProps", (item as GameObject));

            // UnitBase
            if (type == AssetType.UNITBASE) AddToGameObjList("UnitBases", (item as GameObject));


            // Combat Move
            if (type == AssetType.COMBATMOVE) this.CombatMoves[guid] = (item as GameObject);

            // Projectile
            if (type == AssetType.PROJECTILE) AddToProjectileList((item as GameObject));

            //FX
            if (type == AssetType.FX) this.FX[guid] = (item as GameObject);

            //GooglyEyes
            if (type == AssetType.GOOGLYEYES) this.GooglyEyeDict[guid] = (item as GameObject);

            //Icons
            if (type == AssetType.ICON) this.Sprites[guid] = (item as Sprite);
        }

        /// <summary>
        /// Mirrors AddItemToDatabase, keyed by guid. Entries in the GameObject lists are removed at
        /// the index GetItemIndexByID finds. Dictionary types just drop the key, which does nothing
        /// when it is absent. MATERIAL and SOUND have no branch here.
        /// </summary>
        public void RemoveItemFromDatabase(DatabaseID guid, AssetType type)
        {
            if (MCCreatorController._instance.DebugMode) Debug.Log("RemoveItemFromDatabase " + type.ToString() + " " + guid.ToString());
            // Unit
            if (type == AssetType.UNIT)
            {
                object item = GetItemByGUID(guid, type);
                RemoveUnitFromUnitsList(guid);
                this.db.RemoveUnitWithGUID(guid);
            }

            // Faction
            if (type == AssetType.FACTION)
            {
                object item = GetItemByGUID(guid, type);
                RemoveFactionFromFactionsList(guid);
                this.db.RemoveFactionWithGUID(guid);
            }

            if (type == AssetType.WEAPON) RemoveFromGameObjList("Weapons", guid, type);
            if (type == AssetType.PROP) RemoveFromGameObjList("CharacterProps", guid, type);
            if (type == AssetType.UNITBASE) RemoveFromGameObjList("UnitBases", guid, type);
            if (type == AssetType.COMBATMOVE) this.CombatMoves.Remove(guid);
            if (type == AssetType.PROJECTILE) RemoveFromProjectilesList(guid);
            if (type == AssetType.FX) this.FX.Remove(guid);
            if (type == AssetType.GOOGLYEYES) this.GooglyEyeDict.Remove(guid);
            if (type == AssetType.ICON) this.Sprites.Remove(guid);

        }

        /// <summary>
        /// Keeps only LOD level 0. It destroys the GameObject of every renderer in levels 1 and up,
        /// then the LODGroup and any LodGroupMerger, so the object shows just its first level.
        /// DestroyImmediate removes them at once instead of at the end of the frame, so later code
        /// in the same call already sees them gone. obj must not be null.
        /// </summary>
        public void DestroyLODS(ref GameObject obj, AssetType type)
        {
            // Destroy/Turn-off LOD
            LODGroup lod = obj.GetComponentInChildren<LODGroup>();
            if (lod)
            {
                LOD[] lods = lod.GetLODs();
                // Starting at 1 leaves the renderers of level 0 in place.
                for (int i = 1; i < lods.Length; i++)
                {
                    Renderer[] rends = lods[i].renderers;
                    foreach (Renderer r in rends)
                    {
                        // Empty renderer slots are skipped. Unity's == also treats a renderer
                        // whose object was already destroyed through an earlier level as null.
                        if (r != null)
                        {
                            UnityEngine.Object.DestroyImmediate(r.gameObject);
                        }
                    }
                }
                UnityEngine.Object.DestroyImmediate(lod);
                LodGroupMerger lgm = obj.GetComponentInChildren<LodGroupMerger>();
                if (lgm != null) UnityEngine.Object.DestroyImmediate(lgm);
            }
        }




        /// <summary>
        /// Clones an asset for editing. Units and factions are copied with Object.Instantiate, and
        /// units then have their sub-assets cloned by MC_AssetHandler_Unit. Every other type is
        /// treated as a GameObject: it is instantiated under the item pool, passed through
        /// MC_AssetHandler.CloneAllSubAssets and given an MC_Matlist. "(Clone)" is stripped from
        /// names so display names match the source. Null in gives null out.
        /// </summary>
        public object InstantiateItem(object item, AssetType type)
        {
            if (MCCreatorController._instance.DebugMode) Debug.Log("InstantiateItem = " + type + " " + item);
            if (item == null) return null;
            object newItem = null;
            if (type == AssetType.UNIT)
            {


                newItem = UnityEngine.Object.Instantiate<UnitBlueprint>(item as UnitBlueprint);
                ((UnitBlueprint)newItem).name = ((UnitBlueprint)newItem).name.Replace("(Clone)", "");
                // newItem takes whatever CloneAllSubAssets returns, so that result, not the bare
                // Instantiate copy, is what the caller receives.
                newItem = GarneNo.Assets.MC_AssetHandler_Unit._instance.CloneAllSubAssets((UnitBlueprint)newItem);
            }
            else if (type == AssetType.FACTION)
            {
                newItem = UnityEngine.Object.Instantiate<Faction>(item as Faction);
                ((Faction)newItem).name = ((Faction)newItem).name.Replace("(Clone)", "");
            }
            else
            {
                // The clone is parented under MC_ItemPool's ObjectPool from the start, so
                // MC_ItemPool._instance must already exist.
                GameObject temp = UnityEngine.Object.Instantiate<GameObject>(item as GameObject, MC_ItemPool._instance.ObjectPool.transform);
                temp.name = temp.name.Replace("(Clone)", "");
                // CloneAllSubAssets takes an object by ref, hence the temp2 wrapper. Its result is
                // cast back to GameObject and replaces temp.
                object temp2 = temp;
                temp = (GameObject)GarneNo.Assets.MC_AssetHandler._instance.CloneAllSubAssets(ref temp2, type);

                // Add a MC_Matlist to cloned items that don't have one yet
                MC_Matlist mlg = temp.GetComponent<MC_Matlist>();
                // A source without MC_Matlist produces a clone without one. The clone then gets a
                // new list initialised for its type, and its googly eyes, weapon sub-assets or
                // projectile sub-assets are cloned. A source that has one passes its values to the
                // clone through TransferValues, and those extra clones are skipped.
                if (mlg == null)
                {
                    if (MCCreatorController._instance.DebugMode) Debug.Log("InstantiateItem Setting MATLIST on " + temp);
                    mlg = temp.AddComponent<MC_Matlist>();
                    mlg.Init(type);
                    if (type == AssetType.UNITBASE)
                    {
                        EyeSpawner eye = temp.GetComponentInChildren<EyeSpawner>();
                        // The eye prefab is cloned as GOOGLYEYES through this same method, so the
                        // new unit base points at its own eye copy rather than the shared prefab.
                        if (eye != null) eye.eyeObject = CloneItemGameObject(eye.eyeObject, AssetType.GOOGLYEYES);
                    }

                    if (type == AssetType.WEAPON) GarneNo.Assets.MC_AssetHandler_Weapon._instance.CloneAllSubAssets(temp);
                    if (type == AssetType.PROJECTILE) GarneNo.Assets.MC_AssetHandler_Projectile._instance.CloneAllSubAssets(temp);

                }
                else mlg.TransferValues(((GameObject)item).GetComponent<MC_Matlist>());
                newItem = (object)temp;
            }
            return newItem;
        }

        /// <summary>
        /// Destroys a GameObject item with Object.Destroy, which Unity carries out at the end of
        /// the frame. Any exception is caught and ignored, including the cast failing for a
        /// non-GameObject such as a UnitBlueprint, and in that case nothing is destroyed.
        /// </summary>
        public void DestroyItem(object item, AssetType type)
        {
            try
            {
                UnityEngine.Object.Destroy((UnityEngine.Object)((GameObject)item));
            }
            catch
            {
            }
        }

        /// <summary>
        /// Units and factions show Entity.Name and fall back to the asset name when it is null or
        /// empty. Prefab types read Entity.Name from their component; icons, FX, materials and
        /// googly eyes use the object name; a sound is its own path string. A null item or an
        /// unlisted type gives "".
        /// </summary>
        public string GetDisplayNameFromItem(object item, AssetType type)
        {
            if (item == null) return "";
            if (type == AssetType.UNIT)
            {
                if (((UnitBlueprint)item).Entity.Name != null && ((UnitBlueprint)item).Entity.Name != "") return ((UnitBlueprint)item).Entity.Name;
                return ((UnitBlueprint)item).name;
            }

            if (type == AssetType.FACTION)
            {
                if (((Faction)item).Entity.Name != null && ((Faction)item).Entity.Name != "") return ((Faction)item).Entity.Name;
                return ((Faction)item).name;
            }
            // These calls use GetComponent, so the component must sit on the root object. A
            // missing one throws, which GetItemGUID catches around its call.
            if (type == AssetType.UNITBASE) return ((item as GameObject).GetComponent<Unit>()).Entity.Name;
            if (type == AssetType.WEAPON) return (item as GameObject).GetComponent<CharacterItem>().Entity.Name;
            if (type == AssetType.PROP) return (item as GameObject).GetComponent<PropItem>().Entity.Name;
            if (type == AssetType.COMBATMOVE) return (item as GameObject).GetComponent<SpecialAbility>().Entity.Name;
            if (type == AssetType.PROJECTILE) return (item as GameObject).GetComponent<ProjectileEntity>().Entity.Name;
            if (type == AssetType.ICON) return (item as Sprite).name;
            if (type == AssetType.FX) return (item as GameObject).name;
            if (type == AssetType.SOUND) return (item as string);
            if (type == AssetType.MATERIAL) return (item as Material).name;
            if (type == AssetType.GOOGLYEYES) return (item as GameObject).name;

            return "";
        }

        /// <summary>
        /// Chains GetItemByGUID and GetDisplayNameFromItem, so an unknown or default ID gives "".
        /// </summary>
        public string GetDisplayNameFromGUID(DatabaseID id, AssetType type)
        {
            object newItem = GetItemByGUID(id, type);
            return GetDisplayNameFromItem(newItem, type);
        }

        /// <summary>
        /// Renames both the object name and, where the type has one, the Entity.Name on its
        /// component, so both name paths in GetDisplayNameFromItem see the change. Googly eyes and
        /// FX have only the object name. Icons, materials and sounds are not renamed here.
        /// </summary>
        public void SetItemName(object item, string newName, AssetType type)
        {
            if (item == null) return;
            if (type == AssetType.UNIT) (item as UnitBlueprint).name = newName;
            if (type == AssetType.UNIT) (item as UnitBlueprint).Entity.Name = newName;

            if (type == AssetType.FACTION) (item as Faction).name = newName;
            if (type == AssetType.FACTION) (item as Faction).Entity.Name = newName;

            if (type == AssetType.WEAPON) (item as GameObject).name = newName;
            if (type == AssetType.WEAPON) (item as GameObject).GetComponent<WeaponItem>().Entity.Name = newName;

            if (type == AssetType.PROP) (item as GameObject).name = newName;
            if (type == AssetType.PROP) (item as GameObject).GetComponent<CharacterItem>().Entity.Name = newName;

            if (type == AssetType.UNITBASE) (item as GameObject).name = newName;
            if (type == AssetType.UNITBASE) (item as GameObject).GetComponent<Unit>().Entity.Name = newName;

            if (type == AssetType.COMBATMOVE) (item as GameObject).name = newName;
            if (type == AssetType.COMBATMOVE) (item as GameObject).GetComponent<SpecialAbility>().Entity.Name = newName;

            if (type == AssetType.PROJECTILE) (item as GameObject).name = newName;
            if (type == AssetType.PROJECTILE) (item as GameObject).GetComponent<ProjectileEntity>().Entity.Name = newName;

            if (type == AssetType.GOOGLYEYES) (item as GameObject).name = newName;
            if (type == AssetType.FX) (item as GameObject).name = newName;
        }

        /// <summary>
        /// For types whose ID lives on an entity (units, unit bases, factions, weapons, props,
        /// projectiles), the GUID is written onto that entity and the lists holding it are left as
        /// they are. For dictionary types the item is stored under guid, and any entry under an
        /// older key stays. Combat moves get both treatments.
        /// </summary>
        public void SetItemGUID<T>(ref T item, AssetType type, DatabaseID guid)
        {
            if (item == null) return;
            if (type == AssetType.UNIT) ((object)item as UnitBlueprint).Entity.GUID = guid;
            if (type == AssetType.UNITBASE) ((object)item as GameObject).GetComponent<Unit>().Entity.GUID = guid;

            if (type == AssetType.FACTION) ((object)item as Faction).Entity.GUID = guid;

            if (type == AssetType.WEAPON) ((object)item as GameObject).GetComponent<WeaponItem>().Entity.GUID = guid;
            if (type == AssetType.PROP) ((object)item as GameObject).GetComponent<CharacterItem>().Entity.GUID = guid;
            if (type == AssetType.COMBATMOVE) ((GameObject)(object)item).GetComponent<SpecialAbility>().Entity.GUID = guid;
            if (type == AssetType.COMBATMOVE) this.CombatMoves[guid] = (GameObject)(object)item;
            if (type == AssetType.PROJECTILE) ((GameObject)(object)item).GetComponent<ProjectileEntity>().Entity.GUID = guid;
            if (type == AssetType.FX) this.FX[guid] = (GameObject)(object)item;
            if (type == AssetType.ICON) this.Sprites[guid] = (Sprite)(object)item;
            if (type == AssetType.MATERIAL) this.Materials[guid] = (Material)(object)item;
            if (type == AssetType.GOOGLYEYES) this.GooglyEyeDict[guid] = (GameObject)(object)item;
            if (type == AssetType.SOUND) this.Sounds[guid] = (string)(object)item;
        }

        #region Search Methods

        public object GetItemByGUID(DatabaseID guid, AssetType assetType)
        {
            // The default ID always resolves to null, whatever the type.
            if (guid == default(DatabaseID)) return null;

            // Units, factions and projectiles use the database's own lookups. Unit bases, weapons
            // and props are found by a linear scan comparing each object's entity GUID, read from
            // its children. The remaining types are dictionary lookups. An ID that matches nothing
            // gives null.
            if (assetType == AssetType.UNIT) return this.db.GetUnitByGUID(guid);

            if (assetType == AssetType.UNITBASE)
            {
                foreach (GameObject baseObj in this.db.UnitBaseList)
                {
                    if (baseObj.GetComponentInChildren<Unit>().Entity.GUID == guid) return baseObj;
                }
            }

            if (assetType == AssetType.FACTION) return this.db.GetFactionByGUID(guid);

            if (assetType == AssetType.WEAPON)
            {
                foreach (GameObject weapon in this.db.WeaponList)
                {
                    if (weapon.GetComponentInChildren<WeaponItem>().Entity.GUID == guid) return weapon;
                }
            }

            if (assetType == AssetType.PROP)
            {
                foreach (GameObject prop in this.db.CharacterPropList)
                {
                    if (prop.GetComponentInChildren<CharacterItem>().Entity.GUID == guid) return prop;
                }
            }

            if (assetType == AssetType.COMBATMOVE)
            {
                // The ContainsKey checks turn a missing key into null instead of the exception the
                // dictionary indexer would throw.
                if (!this.CombatMoves.ContainsKey(guid)) return null;
                return this.CombatMoves[guid];
            }

            if (assetType == AssetType.PROJECTILE)
            {
                // The database returns the ProjectileEntity, and its GameObject is handed back so
                // projectiles look like the other prefab types.
                ProjectileEntity newent = this.db.GetProjectile(guid);
                if (newent != null) return newent.gameObject;
                return null;
            }

            if (assetType == AssetType.FX)
            {
                if (!this.FX.ContainsKey(guid)) return null;
                return this.FX[guid];
            }

            if (assetType == AssetType.ICON)
            {
                if (!this.Sprites.ContainsKey(guid)) return null;
                return this.Sprites[guid];
            }

            if (assetType == AssetType.MATERIAL)
            {
                if (!this.Materials.ContainsKey(guid)) return null;
                return this.Materials[guid];
            }

            if (assetType == AssetType.SOUND)
            {
                if (!this.Sounds.ContainsKey(guid)) return null;
                return this.Sounds[guid];
            }

            if (assetType == AssetType.GOOGLYEYES)
            {
                if (!this.GooglyEyeDict.ContainsKey(guid)) return null;
                return this.GooglyEyeDict[guid];
            }

            return null;
        }

        /// <summary>
        /// Matches display names with an exact, case-sensitive ==. With JustGetFirstInstance true,
        /// it returns the first match or null. With false, it returns a List&lt;object&gt; of all
        /// matches, which is empty when none match. Only the branch for assetType runs.
        /// </summary>
        public object GetItemByName(string name, AssetType assetType, bool JustGetFirstInstance = true)
        {
            List<object> instances = new List<object>(); // if not just getting first instance of name

            if (assetType == AssetType.FACTION)
            {
                foreach (Faction item in this.db.FactionList)
                {
                    if (GetDisplayNameFromItem(item, AssetType.FACTION) == name)
                    {
                        if (JustGetFirstInstance) return item;
                        instances.Add(item);
                    }
                }

            }

            if (assetType == AssetType.UNIT)
            {
                foreach (UnitBlueprint item in this.db.UnitList)
                {
                    if (GetDisplayNameFromItem(item, AssetType.UNIT) == name)
                    {
                        if (JustGetFirstInstance) return item;
                        instances.Add(item);
                    }
                }

            }

            if (assetType == AssetType.UNITBASE)
            {
                foreach (GameObject item in this.db.UnitBaseList)
                {
                    if (GetDisplayNameFromItem(item, assetType) == name)
                    {
                        if (JustGetFirstInstance) return item;
                        instances.Add(item);
                    }
                }
            }

            if (assetType == AssetType.WEAPON)
            {
                foreach (GameObject item in this.db.WeaponList)
                {
                    if (GetDisplayNameFromItem(item, assetType) == name)
                    {
                        if (JustGetFirstInstance) return item;
                        instances.Add(item);
                    }
                }
            }

            if (assetType == AssetType.PROP)
            {
                foreach (GameObject item in this.db.CharacterPropList)
                {
                    if (GetDisplayNameFromItem(item, assetType) == name)
                    {
                        if (JustGetFirstInstance) return item;
                        instances.Add(item);
                    }
                }
            }

            if (assetType == AssetType.COMBATMOVE)
            {
                foreach (GameObject item in this.CombatMoves.Values)
                {
                    if (GetDisplayNameFromItem(item, assetType) == name)
                    {
                        if (JustGetFirstInstance) return item;
                        instances.Add(item);
                    }
                }
            }

            if (assetType == AssetType.PROJECTILE)
            {
                foreach (ProjectileEntity item in this.db.GetProjectiles())
                {
                    if (GetDisplayNameFromItem(item.gameObject, assetType) == name)
                    {
                        if (JustGetFirstInstance) return item.gameObject;
                        instances.Add(item.gameObject);
                    }
                }
            }

            if (assetType == AssetType.FX)
            {
                foreach (GameObject item in this.FX.Values)
                {
                    if (GetDisplayNameFromItem(item, assetType) == name)
                    {
                        if (JustGetFirstInstance) return item;
                        instances.Add(item);
                    }
                }
            }

            if (assetType == AssetType.MATERIAL)
            {
                foreach (Material item in this.Materials.Values)
                {
                    // Unity's == also treats a destroyed material as null, so such entries are
                    // skipped before their name is read.
                    if (item == null) continue;
                    if (GetDisplayNameFromItem(item, assetType) == name)
                    {
                        if (JustGetFirstInstance) return item;
                        instances.Add(item);
                    }
                }
            }

            if (assetType == AssetType.ICON)
            {
                foreach (Sprite item in this.Sprites.Values)
                {
                    if (GetDisplayNameFromItem(item, assetType) == name)
                    {
                        if (JustGetFirstInstance) return item;
                        instances.Add(item);
                    }
                }
            }

            if (assetType == AssetType.SOUND)
            {
                foreach (string item in this.Sounds.Values)
                {
                    if (GetDisplayNameFromItem(item, assetType) == name)
                    {
                        if (JustGetFirstInstance) return item;
                        instances.Add(item);
                    }
                }
            }

            if (assetType == AssetType.GOOGLYEYES)
            {
                foreach (GameObject item in this.GooglyEyeDict.Values)
                {
                    if (GetDisplayNameFromItem(item, assetType) == name)
                    {
                        if (JustGetFirstInstance) return item;
                        instances.Add(item);
                    }
                }
            }

            // The list comes back typed as object, so callers such as GetUniqueName cast it to
            // List<object>.
            if (!JustGetFirstInstance) return instances;
            return null;
        }

        /// <summary>
        /// Returns an ID's position within its collection. Units, factions, unit bases, weapons and
        /// props are counted in enumeration order; projectiles by position in GetProjectiles; FX
        /// and googly eyes by key order. A missing ID, or any other type, gives 9999. Unit bases
        /// here read Unit from the root with GetComponent, while the other lookups search children.
        /// </summary>
        public int GetItemIndexByID(DatabaseID guid, AssetType assetType)
        {
            int index = 0;

            if (assetType == AssetType.UNIT)
            {
                foreach (UnitBlueprint item in this.db.UnitList)
                {
                    if (item.Entity.GUID == guid) return index;
                    index++;
                }
            }
            else if (assetType == AssetType.FACTION)
            {
                foreach (Faction item in this.db.FactionList)
                {
                    if (item.Entity.GUID == guid) return index;
                    index++;
                }
            }
            else if (assetType == AssetType.UNITBASE)
            {
                foreach (GameObject item in this.db.UnitBaseList)
                {
                    if (item.GetComponent<Unit>().Entity.GUID == guid) return index;
                    index++;
                }
            }
            else if (assetType == AssetType.WEAPON)
            {
                foreach (GameObject item in this.db.WeaponList)
                {
                    if (item.GetComponentInChildren<WeaponItem>().Entity.GUID == guid) return index;
                    index++;
                }
            }
            else if (assetType == AssetType.PROP)
            {
                foreach (GameObject item in this.db.CharacterPropList)
                {
                    if (item.GetComponentInChildren<CharacterItem>().Entity.GUID == guid) return index;
                    index++;
                }
            }
            else if (assetType == AssetType.PROJECTILE)
            {
                ProjectileEntity[] ents = this.db.GetProjectiles();
                for (int i = 0; i < ents.Length; i++) if (ents[i].Entity.GUID == guid) return i;
            }
            else if (assetType == AssetType.FX)
            {
                // Keys and Values of one dictionary enumerate in matching order. An index found
                // here therefore lines up with the Values array GetItemByIndex reads, as long as
                // the dictionary is unchanged in between.
                DatabaseID[] ids = FX.Keys.ToArray<DatabaseID>();
                for (int i = 0; i < ids.Length; i++) if (ids[i] == guid) return i;
            }
            else if (assetType == AssetType.GOOGLYEYES)
            {
                DatabaseID[] ids = GooglyEyeDict.Keys.ToArray<DatabaseID>();
                for (int i = 0; i < ids.Length; i++) if (ids[i] == guid) return i;
            }
            return 9999;
        }

        /// <summary>
        /// Walks the lists for units, factions, unit bases, combat moves, weapons and props.
        /// Projectiles and dictionary types index an array directly, so an out-of-range index
        /// throws there. When nothing matches, the result is the boxed int 9999 rather than null.
        /// </summary>
        public object GetItemByIndex(int index, AssetType assetType)
        {
            int i = 0;
            if (assetType == AssetType.UNIT)
            {
                foreach (UnitBlueprint item in this.db.UnitList)
                {
                    // Units and factions are fetched again by GUID through the database, so the
                    // returned object is what the database lookup gives for that ID.
                    if (i == index) return this.db.GetUnitByGUID(item.Entity.GUID);
                    i++;
                }
            }
            else if (assetType == AssetType.FACTION)
            {
                foreach (Faction item in this.db.FactionList)
                {
                    if (i == index) return this.db.GetFactionByGUID(item.Entity.GUID);
                    i++;
                }
            }
            else if (assetType == AssetType.UNITBASE)
            {
                foreach (GameObject item in this.db.UnitBaseList)
                {
                    if (i == index) return item;
                    i++;
                }
            }
            else if (assetType == AssetType.COMBATMOVE)
            {
                // COMBATMOVE indexes the database's CombatMoveList, not the CombatMoves
                // dictionary, so positions follow that list.
                foreach (GameObject item in this.db.CombatMoveList)
                {
                    if (i == index) return item;
                    i++;
                }
            }
            else if (assetType == AssetType.WEAPON)
            {
                foreach (GameObject item in this.db.WeaponList)
                {
                    if (i == index) return item;
                    i++;
                }
            }
            else if (assetType == AssetType.PROP)
            {
                foreach (GameObject item in this.db.CharacterPropList)
                {
                    if (i == index) return item;
                    i++;
                }
            }
            else if (assetType == AssetType.PROJECTILE) return this.db.GetProjectiles()[index].gameObject;
            else if (assetType == AssetType.FX) return this.FX.Values.ToArray<GameObject>()[index];
            else if (assetType == AssetType.MATERIAL) return this.Materials.Values.ToArray<Material>()[index];
            else if (assetType == AssetType.ICON) return this.Sprites.Values.ToArray<Sprite>()[index];
            else if (assetType == AssetType.SOUND) return this.Sounds.Values.ToArray<string>()[index];
            else if (assetType == AssetType.GOOGLYEYES) return this.GooglyEyeDict.Values.ToArray<GameObject>()[index];

            return 9999;
        }

        /// <summary>
        /// Entity-based types read the GUID from their component. Combat moves, FX, icons and
        /// googly eyes carry no ID, so the dictionary is searched for the first entry whose display
        /// name equals this item's; two assets with the same name therefore resolve to the same ID.
        /// Sounds match the string itself. Materials match by reference and are registered with a
        /// new (-1, m_ID) ID when absent. A null item or an unhandled type gives the default ID.
        /// </summary>
        public DatabaseID GetItemGUID(object item, AssetType type)
        {
            if (item == null) return default(DatabaseID);

            string name = "";
            // If reading the name fails, it is logged and name stays "". The name-matched types
            // below then look for an entry with an empty name.
            try
            {
                name = GetDisplayNameFromItem(item, type);
            }
            catch
            {
                Debug.Log("COULDN'T GET ITEM NAME - " + type.ToString() + " " + item);
            }

            // The name read above is used only by the dictionary branches further down; these
            // entity types return straight from their component.
            if (type == AssetType.UNIT) return (item as UnitBlueprint).Entity.GUID;
            if (type == AssetType.FACTION) return (item as Faction).Entity.GUID;
            if (type == AssetType.WEAPON) return (item as GameObject).GetComponent<WeaponItem>().Entity.GUID;
            if (type == AssetType.PROP) return (item as GameObject).GetComponent<CharacterItem>().Entity.GUID;
            if (type == AssetType.UNITBASE) return (item as GameObject).GetComponent<Unit>().Entity.GUID;

            if (type == AssetType.COMBATMOVE)
            {
                foreach (KeyValuePair<DatabaseID, GameObject> kvp in CombatMoves)
                {
                    if (GetDisplayNameFromItem(kvp.Value, AssetType.COMBATMOVE) == name) return kvp.Key;
                }
            }
            if (type == AssetType.PROJECTILE) return (item as GameObject).GetComponent<ProjectileEntity>().Entity.GUID;

            if (type == AssetType.FX)
            {
                foreach (KeyValuePair<DatabaseID, GameObject> kvp in FX)
                {
                    if (GetDisplayNameFromItem(kvp.Value, AssetType.FX) == name) return kvp.Key;
                }
            }

            if (type == AssetType.SOUND)
            {
                foreach (KeyValuePair<DatabaseID, string> kvp in Sounds)
                {
                    if (kvp.Value == name) return kvp.Key;
                }
            }

            if (type == AssetType.ICON)
            {
                foreach (KeyValuePair<DatabaseID, Sprite> kvp in Sprites)
                {
                    if (GetDisplayNameFromItem(kvp.Value, AssetType.ICON) == name) return kvp.Key;
                }
            }

            if (type == AssetType.GOOGLYEYES)
            {
                foreach (KeyValuePair<DatabaseID, GameObject> kvp in GooglyEyeDict)
                {
                    if (GetDisplayNameFromItem(kvp.Value, AssetType.GOOGLYEYES) == name) return kvp.Key;
                }
            }

            if (type == AssetType.MATERIAL)
            {
                Material item2 = (Material)item;
                DatabaseID newID = default(DatabaseID);
                if (!this.Materials.ContainsValue(item2))
                {
                    newID = new DatabaseID(-1, DatabaseID.NewID().m_ID);
                    this.Materials.Add(newID, item2);
                    return newID;
                }

                // If one material sits under several keys, the loop keeps the last key it sees.
                foreach (KeyValuePair<DatabaseID, Material> kvp in this.Materials)
                {
                    if (kvp.Value == item2) newID = kvp.Key;
                }
                return newID;
            }

            return default(DatabaseID);
        }

        /// <summary>
        /// Appends "_" and a counter until no item of this type has the name. The suffix goes onto
        /// the already-suffixed name: if "Knight" is taken the next try is "Knight_1", and if that
        /// is taken too the next is "Knight_1_2", not "Knight_2". Types with no branch in
        /// GetItemByName always give an empty list, so the name comes back unchanged.
        /// </summary>
        public string GetUniqueName(string name, AssetType type)
        {
            int i = 1;
            // The cast holds because GetItemByName returns a List<object> whenever
            // JustGetFirstInstance is false.
            List<object> listOfObjects = (List<object>)GetItemByName(name, type, false);
            while (listOfObjects.Count > 0)
            {
                name = name + "_" + (i).ToString();
                i++;
                listOfObjects = (List<object>)GetItemByName(name, type, false);
            }

            return name;
        }

        /// <summary>
        /// Treats an ID as vanilla when the decimal text of m_modID starts with "-1". -1 passes and
        /// -4000 does not, and because only two characters are compared, -10 or -1234 also pass.
        /// </summary>
        public bool IsVanilla(DatabaseID id)
        {
            if (id.m_modID.ToString().Substring(0, 2) == "-1") return true;
            return false;
        }

        /// <summary>
        /// Finds a free ID for a copy. It keeps curID's m_ID, sets m_modID to -4000 and steps down
        /// by one until IDExists reports the ID unused for this type. For example, if (-4000, 7) is
        /// taken and (-4001, 7) is not, the result is (-4001, 7).
        /// </summary>
        public DatabaseID GetNewID(DatabaseID curID, AssetType type)
        {
            curID.m_modID = -4000;
            bool isNotUnique = true;
            while (isNotUnique)
            {
                if (!IDExists(curID, type)) return curID;
                curID.m_modID -= 1;
            }
            return curID;
        }

        public bool IDExists(DatabaseID guid, AssetType assetType)
        {
            // The default ID counts as taken, which keeps GetNewID from ever returning it.
            if (guid == default(DatabaseID)) return true;

            if (assetType == AssetType.UNIT)
            {
                UnitBlueprint ent = this.db.GetUnitByGUID(guid);
                if (ent != null) return true;
            }

            else if (assetType == AssetType.UNITBASE)
            {
                // FirstOrDefault yields null when no unit base's Unit, read from its children,
                // carries the GUID.
                GameObject obj = this.db.UnitBaseList.FirstOrDefault(i => i.GetComponentInChildren<Unit>().Entity.GUID == guid);
                if (obj != null) return true;
            }

            else if (assetType == AssetType.FACTION)
            {
                Faction ent = this.db.GetFactionByGUID(guid);
                if (ent != null) return true;
            }

            else if (assetType == AssetType.WEAPON)
            {
                GameObject ent = this.db.WeaponList.FirstOrDefault(i => i.GetComponentInChildren<WeaponItem>().Entity.GUID == guid);
                if (ent != null) return true;
            }

            else if (assetType == AssetType.PROP)
            {
                GameObject ent = this.db.CharacterPropList.FirstOrDefault(i => i.GetComponentInChildren<CharacterItem>().Entity.GUID == guid);
                if (ent != null) return true;
            }

            else if (assetType == AssetType.COMBATMOVE)
            {
                return (this.CombatMoves.ContainsKey(guid));
            }

            else if (assetType == AssetType.PROJECTILE)
            {
                ProjectileEntity ent = this.db.GetProjectile(guid);
                if (ent != null) return true;
            }

            else if (assetType == AssetType.FX)
            {
                return this.FX.ContainsKey(guid);
            }

            else if (assetType == AssetType.ICON)
            {
                return this.Sprites.ContainsKey(guid);
            }

            else if (assetType == AssetType.MATERIAL)
            {
                return this.Materials.ContainsKey(guid);
            }

            else if (assetType == AssetType.SOUND)
            {
                return this.Sounds.ContainsKey(guid);
            }

            else if (assetType == AssetType.GOOGLYEYES)
            {
                return this.GooglyEyeDict.ContainsKey(guid);
            }

            // Types without a branch, and entity types whose lookup found nothing, report the ID
            // as free.
            return false;
        }

        #endregion

        #region Type Methods

        /// <summary>
        /// Gives the runtime type of items of each asset type in this class. SOUND falls through to
        /// object although its items are strings.
        /// </summary>
        public System.Type TypeClassFromAssetType(AssetType type)
        {
            if (type == AssetType.UNIT) return typeof(UnitBlueprint);
            if (type == AssetType.FACTION) return typeof(Faction);
            if (type == AssetType.UNITBASE) return typeof(GameObject);
            if (type == AssetType.WEAPON) return typeof(GameObject);
            if (type == AssetType.PROP) return typeof(GameObject);
            if (type == AssetType.COMBATMOVE) return typeof(GameObject);
            if (type == AssetType.MATERIAL) return typeof(Material);
            if (type == AssetType.ICON) return typeof(Sprite);
            if (type == AssetType.PROJECTILE) return typeof(GameObject);
            if (type == AssetType.FX) return typeof(GameObject);
            if (type == AssetType.GOOGLYEYES) return typeof(GameObject);
            return typeof(object);
        }

        #endregion


        #region Database Call Work

        // Projectiles have a weird call so this is how to get it done..
        public void AddToProjectileList(GameObject projectile)
        {
            // The database exposes projectiles only as ProjectileEntity through GetProjectiles,
            // but stores GameObjects in a private field. The list is therefore copied, edited as
            // entities, converted back and written through reflection. A projectile with the same
            // GUID is replaced in place, keeping its position; otherwise the new one is appended.
            DatabaseID guid = GetItemGUID(projectile, AssetType.PROJECTILE);
            List<ProjectileEntity> projectiles = new List<ProjectileEntity>(this.db.GetProjectiles());
            bool duplicateFound = false;
            for (int i = 0; i < projectiles.Count; i++)
            {
                if (projectiles[i].Entity.GUID == guid)
                {
                    projectiles[i] = projectile.GetComponent<ProjectileEntity>();
                    duplicateFound = true;
                    break;
                }
            }
            if (!duplicateFound)projectiles.Add(projectile.GetComponent<ProjectileEntity>());

            List<GameObject> projectileGameObjList = new List<GameObject>();
            foreach(ProjectileEntity projectileE in projectiles) projectileGameObjList.Add(projectileE.gameObject);
            // SetValue puts a newly built list into the field, replacing the previous list object.
            typeof(Landfall.TABS.LandfallUnitDatabase).GetField("Projectiles", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).SetValue(this.db, projectileGameObjList);
        }

        public void RemoveFromProjectilesList(DatabaseID id)
        {
            // Removes the first projectile with the ID and writes the rebuilt list back. When none
            // matches, the field is left untouched.
            List<ProjectileEntity> projectiles = new List<ProjectileEntity>(this.db.GetProjectiles());
            bool duplicateFound = false;
            for (int i = 0; i < projectiles.Count; i++)
            {
                if (projectiles[i].Entity.GUID == id)
                {
                    projectiles.RemoveAt(i);
                    duplicateFound = true;
                    break;
                }
            }
            if (duplicateFound)
            {
                List<GameObject> projectileGameObjList = new List<GameObject>();
                foreach (ProjectileEntity projectileE in projectiles) projectileGameObjList.Add(projectileE.gameObject);
                typeof(Landfall.TABS.LandfallUnitDatabase).GetField("Projectiles", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).SetValue(this.db, projectileGameObjList);
            }
        }

        public void InsertUnitToUnitListAtIndex(UnitBlueprint unit, int index)
        {
            // GetValue returns the field's own List reference, so Insert already changes the
            // database's list; SetValue writes the same object back. An index beyond Count makes
            // Insert throw.
            List<UnitBlueprint> units = (List<UnitBlueprint>)typeof(Landfall.TABS.LandfallUnitDatabase).GetField("Units", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(this.db);
            units.Insert(index, unit);
            typeof(Landfall.TABS.LandfallUnitDatabase).GetField("Units", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).SetValue(this.db, units);
        }

        public void AddUnitToUnitsList(UnitBlueprint unit, DatabaseID id)
        {
            // A unit with the same GUID is replaced in place, keeping its list position; otherwise
            // the unit is appended. This only edits the list and does not call AddUnitWithID.
            List<UnitBlueprint> units = (List<UnitBlueprint>)typeof(Landfall.TABS.LandfallUnitDatabase).GetField("Units", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(this.db);
            for (int i = 0; i < units.Count; i++)
            {
                if (units[i].Entity.GUID == id)
                {
                    units[i] = unit; // replace duplicate
                    typeof(Landfall.TABS.LandfallUnitDatabase).GetField("Units", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).SetValue(this.db, units);
                    return;
                }
            }
            units.Add(unit);
            typeof(Landfall.TABS.LandfallUnitDatabase).GetField("Units", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).SetValue(this.db, units);
        }

        public void RemoveUnitFromUnitsList(DatabaseID id)
        {
            // Each matching unit is removed from the private "Units" list, and the list is written
            // back after each removal.
            List<UnitBlueprint> units = (List<UnitBlueprint>)typeof(Landfall.TABS.LandfallUnitDatabase).GetField("Units", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(this.db);
            for (int i = 0; i < units.Count; i++)
            {
                if (units[i].Entity.GUID == id)
                {
                    if (MCCreatorController._instance.DebugMode) Debug.Log("REMOVING..");
                    units.RemoveAt(i);
                    typeof(Landfall.TABS.LandfallUnitDatabase).GetField("Units", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).SetValue(this.db, units);
                }
            }
        }

        public void AddFactionToFactionsList(Faction fac, DatabaseID id)
        {
            // Uses the same replace-or-append rule as AddUnitToUnitsList, on the private
            // "Factions" list.
            List<Faction> factions = (List<Faction>)typeof(Landfall.TABS.LandfallUnitDatabase).GetField("Factions", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(this.db);
            for (int i = 0; i < factions.Count; i++)
            {
                if (factions[i].Entity.GUID == id)
                {
                    factions[i] = fac; // replace duplicate
                    typeof(Landfall.TABS.LandfallUnitDatabase).GetField("Factions", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).SetValue(this.db, factions);
                    return;
                }
            }
            factions.Add(fac);
            typeof(Landfall.TABS.LandfallUnitDatabase).GetField("Factions", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).SetValue(this.db, factions);
        }

        public void RemoveFactionFromFactionsList(DatabaseID id)
        {
            // Each matching faction is removed, and the list is written back after each removal.
            List<Faction> factions = (List<Faction>)typeof(Landfall.TABS.LandfallUnitDatabase).GetField("Factions", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(this.db);
            for (int i = 0; i < factions.Count; i++)
            {
                if (factions[i].Entity.GUID == id)
                {
                    factions.RemoveAt(i);

                    typeof(Landfall.TABS.LandfallUnitDatabase).GetField("Factions", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).SetValue(this.db, factions);
                }
            }
        }
        public void AddToGameObjList(string fieldName, GameObject obj)
        {
            // Appends without checking whether obj is already in the list.
            List<GameObject> gobjs = GetGameObjList(fieldName);
            gobjs.Add(obj);
            SetGameObjList(fieldName, gobjs);
        }
        public void RemoveFromGameObjList(string fieldName, DatabaseID guid, AssetType type)
        {
            // fieldName and type must name the same list, because the index found for type is
            // applied to the list named by fieldName.
            List<GameObject> gobjs = GetGameObjList(fieldName);
            gobjs.RemoveAt(GetItemIndexByID(guid, type));
            SetGameObjList(fieldName, gobjs);
        }

        public void RemoveFromGameObjList(string fieldName, int index)
        {
            List<GameObject> gobjs = GetGameObjList(fieldName);
            // Removes by position directly. OnDestroy uses this form after looking up each index.
            gobjs.RemoveAt(index);
            SetGameObjList(fieldName, gobjs);
        }

        public List<GameObject> GetGameObjList(string fieldName)
        {
            // The field is found by name on LandfallUnitDatabase, public or not. This class uses
            // "UnitBases", "Weapons", "CharacterProps" and "Projectiles"; a name that matches no
            // field makes GetField return null and the call throw.
            List<GameObject> gobjs = (List<GameObject>)typeof(Landfall.TABS.LandfallUnitDatabase).GetField(fieldName, System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public).GetValue(this.db);
            return gobjs;
        }

        public void SetGameObjList(string fieldName, List<GameObject> list)
        {
            typeof(Landfall.TABS.LandfallUnitDatabase).GetField(fieldName, System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public).SetValue(this.db, list);
        }

        #endregion

        //----------------------- LIST Definitions -----------------
        public LandfallUnitDatabase db; // WHERE THE VANILLA STUFF RESIDES
        /// <summary>
        /// Every loaded Sprite, added in name order by CreateDatabase with m_modID -1. Icons stored
        /// through AddItemToDatabase or SetItemGUID land here too.
        /// </summary>
        public Dictionary<DatabaseID, Sprite> Sprites;
        /// <summary>
        /// Shared materials and TeamColor blue materials from unit bases, weapons and props.
        /// GetItemGUID also adds a material it has not seen.
        /// </summary>
        public Dictionary<DatabaseID, Material> Materials;
        /// <summary>
        /// Sound path strings of the form category/soundRef, taken from the SoundPlayer's sound
        /// bank.
        /// </summary>
        public Dictionary<DatabaseID, string> Sounds;
        /// <summary>
        /// Combat move prefabs from the database's CombatMoveList, each with its own new ID.
        /// </summary>
        public Dictionary<DatabaseID, GameObject> CombatMoves;
        /// <summary>
        /// Reset to an empty dictionary by CreateDatabase; nothing in this class adds to it.
        /// </summary>
        public Dictionary<DatabaseID, AttackEffect> WeaponAnims;
        /// <summary>
        /// Holds one ID per unique spawned prefab found on weapons and projectiles.
        /// </summary>
        public Dictionary<DatabaseID, GameObject> FX; // weapon/projectile/ and projectile FX
        /// <summary>
        /// Names of the three movement components registered by CreateDatabase.
        /// </summary>
        public Dictionary<DatabaseID, string> MovementComponents;
        /// <summary>
        /// Eye prefabs taken from unit bases' EyeSpawner components, plus clones stored by
        /// AddItemToDatabase or SetItemGUID.
        /// </summary>
        public Dictionary<DatabaseID, GameObject> GooglyEyeDict;
    }
}
