/*
 * Describes a projectile asset to the creator's editor and moves values between that description
 * and a projectile GameObject. InitFields builds a tree of UI groups whose string keys name fields
 * on the projectile's components. DataFromAsset and DataToAsset then resolve those same keys, with
 * listIndex selecting a material slot and parentListIndex selecting an entry of
 * ProjectileHit.objectsToSpawn. Adding, replacing or removing an objectsToSpawn entry goes through
 * UpdateList, and CloneAllSubAssets swaps each referenced spawned object for a database clone. The
 * class keeps no data of its own; it works on the GameObject it is given and on other singletons.
 */
using Landfall.TABS;
using Landfall.TABS.GameMode;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using GarneNo.Fields;
using GarneNo.Database;
using GarneNo.Assets;

namespace GarneNo.Assets
{
    /// <summary>
    /// Handler reached through _instance; InitFields reads the projectile from MC_FieldMaster,
    /// while the other methods act on the GameObject passed to them.
    /// </summary>
    public class MC_AssetHandler_Projectile
    {
        /// <summary>
        /// Created once when the type is first used; the class has no other fields, so sharing this
        /// instance between callers shares no data.
        /// </summary>
        public static readonly MC_AssetHandler_Projectile _instance = new MC_AssetHandler_Projectile();

        /// <summary>
        /// Initializes the fields related to the Projectile asset type
        /// </summary>
        public MC_UIGroup InitFields()
        {
            // The current EDIT_PROJECTILES holder must already carry a GameObject, or the cast
            // fails. Its components decide which optional groups appear below. Only the root
            // object is searched here, while DataFromAsset and DataToAsset look through children
            // too, so a component sitting only on a child gets no group.
            GameObject projectileGO = (GameObject)MC_FieldMaster._instance.FieldHolderList[ModeType.EDIT_PROJECTILES].AssetItem;
            ProjectileHit projHit = projectileGO.GetComponent<ProjectileHit>();
            MoveTransform moveTrans = projectileGO.GetComponent<MoveTransform>();
            SpawnObject spawnObj = projectileGO.GetComponent<SpawnObject>();

            // Keys given to AddData are what DataFromAsset and DataToAsset switch on, so for keys
            // those methods handle, such as "Name" and "Scale", a rename here must be matched
            // there.
            var R = new MC_UIGroup("ROOT", "ROOT", false);
            var R_p = R.AddGroup("Projectile", "Projectile");
            R_p.AddData(UI_FieldType.EDITTEXT, "Name", "Projectile Name", AssetType.UNIT);
            R_p.AddData(UI_FieldType.VECTOR3, "Scale", "Scale", AssetType.UNIT);

            // The projectile's own material slots: the list key "Materials" yields the count and
            // each element key "Material" is read or written at listIndex, both through the final
            // substring checks of DataFromAsset and DataToAsset.
            R_p.AddList("Materials", "Materials", new MC_UIData(UI_FieldType.MATERIAL, "Material", "Material", false, AssetType.MATERIAL), false, true, true);

            // Hit settings are offered only when a ProjectileHit exists. The fields from damage
            // through moveToHitPoint have no branch in DataFromAsset or DataToAsset, so those
            // methods answer "ParamNotFound" and false for them.
            if (projHit != null)
            {
                var R_p_pH = R_p.AddGroup("Projectile Hit", "Projectile Hit");
                R_p_pH.AddData(UI_FieldType.FLOAT, "ProjectileHit:damage", "Damage", AssetType.UNIT);
                R_p_pH.AddData(UI_FieldType.FLOAT, "ProjectileHit:force", "Force", AssetType.UNIT);
                R_p_pH.AddData(UI_FieldType.FLOAT, "ProjectileHit:shakeAmount", "ShakeAmount", AssetType.UNIT);
                R_p_pH.AddData(UI_FieldType.BOOL, "ProjectileHit:ignoreTeamMates", "IgnoreTeamMates", AssetType.UNIT);
                R_p_pH.AddData(UI_FieldType.BOOL, "ProjectileHit:alwaysHitTeamMates", "AlwaysHitTeamMates", AssetType.UNIT);
                R_p_pH.AddData(UI_FieldType.FLOAT, "ProjectileHit:setSpeedOnHit", "SetSpeedOnHit", AssetType.UNIT);
                R_p_pH.AddData(UI_FieldType.FLOAT, "ProjectileHit:lowMassCap", "LowMassCap", AssetType.UNIT);
                R_p_pH.AddData(UI_FieldType.FLOAT, "ProjectileHit:hitStop", "HitStop", AssetType.UNIT);
                R_p_pH.AddData(UI_FieldType.FLOAT, "ProjectileHit:blockPoweredNeeded", "BlockPoweredNeeded", AssetType.UNIT);
                R_p_pH.AddData(UI_FieldType.INT, "ProjectileHit:allowedHits", "AllowedHits", AssetType.UNIT);
                R_p_pH.AddData(UI_FieldType.BOOL, "ProjectileHit:allowRepeat", "AllowRepeat", AssetType.UNIT);
                R_p_pH.AddData(UI_FieldType.BOOL, "ProjectileHit:destroyOnHit", "DestroyOnHit", AssetType.UNIT);
                R_p_pH.AddData(UI_FieldType.BOOL, "ProjectileHit:moveToHitPoint", "MoveToHitPoint", AssetType.UNIT);
                // The sound picker sits in its own subgroup; keys beginning with "MCSnd:" are
                // passed to MC_SoundExtras together with parentListIndex.
                var R_p_pH_snd = R_p_pH.AddGroup("Projectile Sound", "Projectile Sound", false);
                R_p_pH_snd.AddData(UI_FieldType.SOUND, "ProjectileHit:soundRef", "Projectile Sound", AssetType.UNIT);
                MC_SoundExtras.AddUI(R_p_pH_snd, "hit");

                // Template for one objectsToSpawn entry, built on its own rather than through
                // AddGroup and handed to AddList below. Its key equals the key of its first field,
                // which DataToAsset routes to UpdateList to add, replace or remove entries. Every
                // field inside is resolved against objectsToSpawn[parentListIndex].
                var R_p_pH_obj = new MC_UIGroup("ProjectileHit:ObjectToSpawn:objectToSpawn", "Add SpawnObject", false, false);
                R_p_pH_obj.AddData(UI_FieldType.LISTITEM, "ProjectileHit:ObjectToSpawn:objectToSpawn", "SpawnObject", AssetType.FX, true);
                R_p_pH_obj.AddData(UI_FieldType.VECTOR3, "ProjectileHit:ObjectToSpawn:scale", "Scale");
                R_p_pH_obj.AddData(UI_FieldType.FLOAT, "ProjectileHit:ObjectToSpawn:delay", "Delay");
                R_p_pH_obj.AddData(UI_FieldType.BOOL, "ProjectileHit:ObjectToSpawn:destroy", "Destroy");
                R_p_pH_obj.AddData(UI_FieldType.BOOL, "ProjectileHit:ObjectToSpawn:removeObjectsToSpawn", "RemoveObjectsToSpawn");
                R_p_pH_obj.AddData(UI_FieldType.BOOL, "ProjectileHit:ObjectToSpawn:childOfThis", "ChildOfThis");
                // DataToAsset casts the stored value straight to ObjectToSpawn.SpawnRotation, so
                // the selected dropdown index is taken as the enum value.
                R_p_pH_obj.AddData(UI_FieldType.DROPDOWN, "ProjectileHit:ObjectToSpawn:spawnRotation", "SpawnRotation:Normal/Forward/Identity/Random/TowardsRandomTarget");
                // The shown value is particleID + 1 and a written value is reduced by 1, so an id
                // of -1 (no particle) is index 0; for example, id 3 appears as 4, and picking 0
                // stores -1.
                R_p_pH_obj.AddData(UI_FieldType.DROPDOWN, "ProjectileHit:ObjectToSpawn:particleID", MC_Compat.ParticleDropdownLabel("Built-in Particle"));
                R_p_pH_obj.AddData(UI_FieldType.BOOL, "ProjectileHit:ObjectToSpawn:spawnOnce", "SpawnOnce");
                // These three fields act on whatever ExplosionOf finds on the entry's spawned
                // object; without one they read as 0 and writes are dropped.
                R_p_pH_obj.AddData(UI_FieldType.FLOAT, "ProjectileHit:ObjectToSpawn:MCExplosion:damage", "ExplosionDamage");
                R_p_pH_obj.AddData(UI_FieldType.FLOAT, "ProjectileHit:ObjectToSpawn:MCExplosion:radius", "ExplosionRadius");
                R_p_pH_obj.AddData(UI_FieldType.FLOAT, "ProjectileHit:ObjectToSpawn:MCExplosion:force", "ExplosionForce");
                R_p_pH_obj.AddList("ProjectileHit:ObjectToSpawn:Materials", "Materials", new MC_UIData(UI_FieldType.MATERIAL, "ProjectileHit:ObjectToSpawn:Material", "Material", false, AssetType.MATERIAL), false, true, false);
                // The count of this list is the length of ProjectileHit.objectsToSpawn, or 0 when
                // that array is null.
                R_p_pH.AddList("ProjectileHit:objectsToSpawn", "ObjectsToSpawn", R_p_pH_obj, true, false, true);
            }

            // Settings for the single SpawnObject. Its scale and materials act on the spawned
            // object itself, not on the SpawnObject component.
            if (spawnObj != null)
            {
                var R_p_sO = R_p.AddGroup("Spawn Object", "Spawn Object");
                R_p_sO.AddData(UI_FieldType.LISTITEM, "SpawnObject:ObjectToSpawn", "ObjectToSpawn", AssetType.FX);
                R_p_sO.AddData(UI_FieldType.VECTOR3, "SpawnObject:scale", "Scale");
                R_p_sO.AddData(UI_FieldType.INT, "SpawnObject:NumberToSpawn", "NumberToSpawn");
                R_p_sO.AddList("SpawnObject:Materials", "Materials", new MC_UIData(UI_FieldType.MATERIAL, "SpawnObject:Material", "Material", false, AssetType.MATERIAL), false, true, false);
            }

            // Move Transform fields have no branch in DataFromAsset or DataToAsset, so they reach
            // the "ParamNotFound" and false results there.
            if (moveTrans != null)
            {
                var R_p_mT = R_p.AddGroup("MoveTransform:Move Transform", "Move Transform");
                R_p_mT.AddData(UI_FieldType.VECTOR3, "MoveTransform:worldImpulse", "WorldImpulse");
                R_p_mT.AddData(UI_FieldType.VECTOR3, "MoveTransform:selfImpulse", "SelfImpulse");
                R_p_mT.AddData(UI_FieldType.VECTOR3, "MoveTransform:velocity", "Velocity");
                R_p_mT.AddData(UI_FieldType.FLOAT, "MoveTransform:gravity", "Gravity");
                R_p_mT.AddData(UI_FieldType.FLOAT, "MoveTransform:drag", "Drag");
                R_p_mT.AddData(UI_FieldType.FLOAT, "MoveTransform:randomVelocitySpread", "RandomVelocitySpread");
            }

            // Behaviour groups are added last, after the component groups; keys beginning with
            // "MCB:" are answered by MC_ProjectileBehaviours in DataFromAsset and DataToAsset.
            MC_ProjectileBehaviours.AddGroups(R_p);

            return R;
        }

        /// <summary>
        /// Makes sure all subassets have cloned their materials.
        /// Should properly handle subassets being both arrays and single values,
        /// as long as arrays are appropriately handled both in DataFromAsset and DataToAsset
        /// </summary>
        public GameObject CloneAllSubAssets(GameObject projectile)
        {
            // Replaces the spawned object of each ProjectileHit entry, and of SpawnObject, with
            // the result of CloneItemGameObject. Afterwards the scale and material edits made
            // through DataToAsset land on those returned objects rather than on the ones
            // referenced before. The projectile is changed in place and returned. Only components
            // on the root object are examined.
            if (MCCreatorController._instance.DebugMode) Debug.Log("MC_AssetHandler_Projectile.CloneAllSubAssets " + projectile);
            if (MCCreatorController._instance.DebugMode) Debug.Log("MC_AssetHandler_Projectile.CloneAllSubAssets PROJHIT = " + projectile.GetComponent<ProjectileHit>());

            ProjectileHit projectileHit = projectile.GetComponent<ProjectileHit>();
            // A missing component or null array skips this block.
            if (projectileHit != null && projectileHit.objectsToSpawn != null)
            {
                ObjectToSpawn[] objsToSpawn = projectileHit.objectsToSpawn;
                for (int i = 0; i < objsToSpawn.Length; i++)
                {
                    ObjectToSpawn objToSpawn = objsToSpawn[i];
                    if (MCCreatorController._instance.DebugMode) Debug.Log("MC_AssetHandler_Projectile.CloneAllSubAssets cloning ProjectileHit[" + i + "]..");
                    // Null entries and entries without a spawned object, such as ones using only a
                    // built-in particle, are left as they are.
                    if (objToSpawn == null) continue;
                    if (objToSpawn.objectToSpawn == null) continue;
                    objToSpawn.objectToSpawn = MC_DatabaseMaster._instance.CloneItemGameObject(objsToSpawn[i].objectToSpawn, AssetType.FX);
                    objsToSpawn[i] = objToSpawn;
                }
                projectileHit.objectsToSpawn = objsToSpawn;
            }

            // SpawnObject holds one spawned object rather than an array, so it is cloned once if
            // set.
            var spawnObj = projectile.GetComponent<SpawnObject>();
            if (spawnObj != null && spawnObj.objectToSpawn != null)
            {
                if (MCCreatorController._instance.DebugMode) Debug.Log("MC_AssetHandler_Projectile.CloneAllSubAssets cloning SpawnObject.objectToSpawn..");
                spawnObj.objectToSpawn = MC_DatabaseMaster._instance.CloneItemGameObject(spawnObj.objectToSpawn, AssetType.FX);
            }

            return projectile;
        }


        /// <summary>
        /// Returns the value for the given parameter name from the given projectile instance
        /// </summary>
        public object DataFromAsset(string paramName, GameObject projectile, int listIndex, int parentListIndex)
        {
            // Keys are tried in a fixed order. The "MCB:", "MCSnd:" and explosion prefixes come
            // first, then exact keys of the projectile and its SpawnObject, then exact keys of one
            // objectsToSpawn entry, and last the substring checks for materials. A null from
            // MC_ProjectileBehaviours becomes the same "ParamNotFound" sentinel returned at the
            // end.
            if (paramName.StartsWith("MCB:")) return MC_ProjectileBehaviours.DataFromAsset(paramName, projectile) ?? "ParamNotFound";
            if (paramName.StartsWith("MCSnd:")) return MC_SoundExtras.DataFromAsset(paramName, projectile, parentListIndex);
            // The entry is found through GetComponentInChildren and picked by parentListIndex, so
            // that index must lie inside objectsToSpawn.
            if (paramName.StartsWith("ProjectileHit:ObjectToSpawn:MCExplosion:"))
            {
                var go = projectile.GetComponentInChildren<ProjectileHit>().objectsToSpawn[parentListIndex].objectToSpawn;
                var mex = MC_ProjectileBehaviours.ExplosionOf(go);
                if (mex == null) return 0f;
                // The field name is the text after the last colon:
                // "ProjectileHit:ObjectToSpawn:MCExplosion:radius" gives "radius". Any name other
                // than damage or radius reads force.
                string exf = paramName.Substring(paramName.LastIndexOf(':') + 1);
                if (exf == "damage") return mex.damage;
                if (exf == "radius") return mex.radius;
                return mex.force;
            }
            switch (paramName)
            {
                case "Name": return MC_DatabaseMaster._instance.GetDisplayNameFromItem(projectile, AssetType.PROJECTILE);
                case "Scale": return projectile.transform.localScale;

                // Counts ProjectileHitEffect components on the projectile and its children; Unity
                // returns an empty array when there are none, giving 0.
                case "ProjectileHit:hitEffects":
                    ProjectileHitEffect[] hes = projectile.GetComponentsInChildren<ProjectileHitEffect>();
                    return hes == null ? 0 : hes.Length;

                // An unset SpawnObject target reads as an empty name, and its scale reads as
                // Vector3.one.
                case "SpawnObject:ObjectToSpawn": return projectile.GetComponentInChildren<SpawnObject>().objectToSpawn == null ? "" : MC_DatabaseMaster._instance.GetDisplayNameFromItem(projectile.GetComponentInChildren<SpawnObject>().objectToSpawn, AssetType.FX);
                case "SpawnObject:scale": return projectile.GetComponentInChildren<SpawnObject>().objectToSpawn == null ? Vector3.one : projectile.GetComponentInChildren<SpawnObject>().objectToSpawn.transform.localScale;
                case "SpawnObject:NumberToSpawn": return projectile.GetComponentInChildren<SpawnObject>().numberToSpawn;
                default:
                    // The count key "SpawnObject:Materials" and the element key
                    // "SpawnObject:Material" both contain this text, so the plural is tested
                    // first. With no spawned object, the count is 0 and an element is null. Entry
                    // keys such as "ProjectileHit:ObjectToSpawn:Materials" do not contain it and
                    // go on to the next switch.
                    if (paramName.Contains("SpawnObject:Material"))
                    {
                        if (projectile.GetComponentInChildren<SpawnObject>().objectToSpawn == null)
                        {
                            if (paramName.Contains("Materials")) return 0;
                            return null;
                        }
                        else if (paramName.Contains("SpawnObject:Materials")) return MC_AssetHandler._instance.GetMaterialCount(projectile.GetComponentInChildren<SpawnObject>().objectToSpawn, AssetType.FX);
                        else if (paramName.Contains("SpawnObject:Material")) return MC_AssetHandler._instance.GetMaterial(projectile.GetComponentInChildren<SpawnObject>().objectToSpawn, AssetType.FX, listIndex);
                    }
                    break;
            }
            // Keys of one objectsToSpawn entry; every one except the list count indexes
            // objectsToSpawn by parentListIndex.
            switch (paramName)
            {
                case "ProjectileHit:objectsToSpawn": return projectile.GetComponentInChildren<ProjectileHit>().objectsToSpawn == null ? 0 : projectile.GetComponentInChildren<ProjectileHit>().objectsToSpawn.Length;
                case "ProjectileHit:ObjectToSpawn:objectToSpawn":
                    var x = projectile.GetComponentInChildren<ProjectileHit>().objectsToSpawn[parentListIndex];
                    // An entry without a spawned object may still use a built-in particle:
                    // particleID -1 reads "(None)", and for example 2 reads "(Built-in particle
                    // 2)".
                    if (x.objectToSpawn == null)
                    {
                        if (x.particleID == -1) return "(None)";
                        return $"(Built-in particle {x.particleID})";
                    }
                    return MC_DatabaseMaster._instance.GetDisplayNameFromItem(x.objectToSpawn, AssetType.FX);
                case "ProjectileHit:ObjectToSpawn:scale":
                    GameObject go = projectile.GetComponentInChildren<ProjectileHit>().objectsToSpawn[parentListIndex].objectToSpawn;
                    return go == null ? Vector3.one : go.transform.localScale;
                case "ProjectileHit:ObjectToSpawn:particleID":
                    int pid = projectile.GetComponentInChildren<ProjectileHit>().objectsToSpawn[parentListIndex].particleID;
                    return pid + 1; // Offset by one - Projectile hitFX[0] is "Select" btw
                case "ProjectileHit:ObjectToSpawn:spawnOnce": return projectile.GetComponentInChildren<ProjectileHit>().objectsToSpawn[parentListIndex].spawnOnce;
                case "ProjectileHit:ObjectToSpawn:delay": return projectile.GetComponentInChildren<ProjectileHit>().objectsToSpawn[parentListIndex].delay;
                case "ProjectileHit:ObjectToSpawn:destroy": return projectile.GetComponentInChildren<ProjectileHit>().objectsToSpawn[parentListIndex].destroy;
                case "ProjectileHit:ObjectToSpawn:removeObjectsToSpawn": return projectile.GetComponentInChildren<ProjectileHit>().objectsToSpawn[parentListIndex].removeObjectsToSpawn;
                case "ProjectileHit:ObjectToSpawn:childOfThis": return projectile.GetComponentInChildren<ProjectileHit>().objectsToSpawn[parentListIndex].childOfThis;
                case "ProjectileHit:ObjectToSpawn:spawnRotation": return projectile.GetComponentInChildren<ProjectileHit>().objectsToSpawn[parentListIndex].spawnRotation;
                default:
                    // Entry materials follow the same plural-first rule and the same 0 or null
                    // answers when the entry has no spawned object. Any other key containing
                    // "Materials" or "Material" is taken as the projectile's own material list,
                    // read at listIndex, which is why those checks stay last.
                    if (paramName.Contains("ProjectileHit:ObjectToSpawn:Material"))
                    {
                        if (projectile.GetComponentInChildren<ProjectileHit>().objectsToSpawn[parentListIndex].objectToSpawn == null)
                        {
                            if (paramName.Contains("Materials")) return 0;
                            return null;
                        }
                        else if (paramName.Contains("ProjectileHit:ObjectToSpawn:Materials")) return MC_AssetHandler._instance.GetMaterialCount(projectile.GetComponentInChildren<ProjectileHit>().objectsToSpawn[parentListIndex].objectToSpawn, AssetType.FX);
                        else if (paramName.Contains("ProjectileHit:ObjectToSpawn:Material")) return MC_AssetHandler._instance.GetMaterial(projectile.GetComponentInChildren<ProjectileHit>().objectsToSpawn[parentListIndex].objectToSpawn, AssetType.FX, listIndex);
                    }
                    else if (paramName.Contains("Materials")) return MC_AssetHandler._instance.GetMaterialCount(projectile, AssetType.PROJECTILE);
                    else if (paramName.Contains("Material")) return MC_AssetHandler._instance.GetMaterial(projectile, AssetType.PROJECTILE, listIndex);
                    break;
            }

            // Reached by every key no branch claims, including the ProjectileHit, sound and
            // MoveTransform fields registered in InitFields.
            return "ParamNotFound";
        }

        /// <summary>
        /// Sets the given parameter on the given projectile instance to the given value
        /// Primarily for setting sub-asset values
        /// </summary>
        public bool DataToAsset(string paramName, GameObject projectile, System.Object value, int listIndex, int parentListIndex)
        {
            // Keys are routed in the same order as in DataFromAsset. Values are unboxed with
            // direct casts, so each must arrive as exactly the type the field holds; for example,
            // a boxed double sent for a float field throws InvalidCastException. Apart from what
            // the "MCB:" and "MCSnd:" handlers return, false comes back only for keys that no
            // branch handles.
            if (paramName.StartsWith("MCB:")) return MC_ProjectileBehaviours.DataToAsset(paramName, projectile, value);
            if (paramName.StartsWith("MCSnd:")) return MC_SoundExtras.DataToAsset(paramName, projectile, value, parentListIndex);
            if (paramName.StartsWith("ProjectileHit:ObjectToSpawn:MCExplosion:"))
            {
                var gox = projectile.GetComponentInChildren<ProjectileHit>().objectsToSpawn[parentListIndex].objectToSpawn;
                var mm = MC_ProjectileBehaviours.ExplosionOf(gox);
                if (mm != null)
                {
                    string exf = paramName.Substring(paramName.LastIndexOf(':') + 1);
                    if (exf == "damage") mm.damage = (float)value;
                    else if (exf == "radius") mm.radius = (float)value;
                    else mm.force = (float)value;
                    MC_Compat.ClearProjectilePools();
                }
                // True is returned even when the entry has no explosion and nothing was written or
                // cleared.
                return true;
            }
            switch (paramName)
            {
                case "Name": MC_DatabaseMaster._instance.SetItemName(projectile, (string)value, AssetType.PROJECTILE); return true;
                case "Scale": projectile.transform.localScale = (Vector3)value; return true;

                // Unlike objectsToSpawn entries, which receive a DatabaseID that UpdateList
                // clones, this field stores the GameObject value as given, without cloning it or
                // destroying the previous one.
                case "SpawnObject:ObjectToSpawn": projectile.GetComponentInChildren<SpawnObject>().objectToSpawn = (GameObject)value; return true;
                // The scale is dropped when no spawned object is set, yet true is still returned.
                case "SpawnObject:scale": if (projectile.GetComponentInChildren<SpawnObject>().objectToSpawn != null) projectile.GetComponentInChildren<SpawnObject>().objectToSpawn.transform.localScale = (Vector3)value; return true;
                case "SpawnObject:NumberToSpawn": projectile.GetComponentInChildren<SpawnObject>().numberToSpawn = (int)value; return true;
                default:
                    // Sets the material at listIndex on the SpawnObject's spawned object; the list
                    // key and the element key both match here.
                    if (paramName.Contains("SpawnObject:Material"))
                    {
                        MC_AssetHandler._instance.SetMaterial(projectile.GetComponentInChildren<SpawnObject>().objectToSpawn, AssetType.FX, listIndex, (Material)value);
                        return true;
                    }
                    break;
            }
            // Cases in this switch break rather than return, so every handled key ends at the
            // shared return true below.
            switch (paramName)
            {
                case "ProjectileHit:ObjectToSpawn:objectToSpawn":
                    // The entry's position, parentListIndex, becomes UpdateList's listIndex.
                    UpdateList(paramName, projectile, value, parentListIndex);
                    break;
                case "ProjectileHit:ObjectToSpawn:scale":
                    if(projectile.GetComponentInChildren<ProjectileHit>().objectsToSpawn[parentListIndex].objectToSpawn != null) projectile.GetComponentInChildren<ProjectileHit>().objectsToSpawn[parentListIndex].objectToSpawn.transform.localScale = (Vector3)value;
                    break;
                // Reverses the +1 applied by DataFromAsset: dropdown index 0 stores -1, and index
                // 4 stores 3.
                case "ProjectileHit:ObjectToSpawn:particleID": projectile.GetComponentInChildren<ProjectileHit>().objectsToSpawn[parentListIndex].particleID = ((int)value) - 1; break;
                case "ProjectileHit:ObjectToSpawn:spawnOnce": projectile.GetComponentInChildren<ProjectileHit>().objectsToSpawn[parentListIndex].spawnOnce = (bool)value; break;
                case "ProjectileHit:ObjectToSpawn:delay": projectile.GetComponentInChildren<ProjectileHit>().objectsToSpawn[parentListIndex].delay = (float)value; break;
                case "ProjectileHit:ObjectToSpawn:destroy": projectile.GetComponentInChildren<ProjectileHit>().objectsToSpawn[parentListIndex].destroy = (bool)value; break;
                case "ProjectileHit:ObjectToSpawn:removeObjectsToSpawn": projectile.GetComponentInChildren<ProjectileHit>().objectsToSpawn[parentListIndex].removeObjectsToSpawn = (bool)value; break;
                case "ProjectileHit:ObjectToSpawn:childOfThis": projectile.GetComponentInChildren<ProjectileHit>().objectsToSpawn[parentListIndex].childOfThis = (bool)value; break;
                case "ProjectileHit:ObjectToSpawn:spawnRotation": projectile.GetComponentInChildren<ProjectileHit>().objectsToSpawn[parentListIndex].spawnRotation = (ObjectToSpawn.SpawnRotation)value; break;
                default:
                    // Entry materials are set only when the entry has a spawned object; otherwise
                    // the value is ignored and true is still returned. Any other key containing
                    // "Material" goes to the projectile's own slots, and a key matching nothing
                    // returns false.
                    if (paramName.Contains("ProjectileHit:ObjectToSpawn:Material"))
                    {
                        if (projectile.GetComponentInChildren<ProjectileHit>().objectsToSpawn[parentListIndex].objectToSpawn != null)
                            MC_AssetHandler._instance.SetMaterial(projectile.GetComponentInChildren<ProjectileHit>().objectsToSpawn[parentListIndex].objectToSpawn, AssetType.FX, listIndex, (Material)value);
                    }
                    else if (paramName.Contains("Material"))
                        MC_AssetHandler._instance.SetMaterial(projectile, AssetType.PROJECTILE, listIndex, (Material)value);
                    else return false;
                    break;
            }

            return true;
        }

        /// <summary>
        /// Adds/removes items to Lists as appropriate based on given parameters
        /// </summary>
        private void UpdateList(string paramName, GameObject projectile, System.Object value, int listIndex)
        {
            // Only the objectsToSpawn entry key is handled; any other key does nothing. A null
            // value removes the entry at listIndex. A non-null value, which must be a DatabaseID,
            // is cloned and either replaces the spawned object of an existing entry or is
            // appended.
            switch(paramName)
            {
                case "ProjectileHit:ObjectToSpawn:objectToSpawn":
                    // Works on a list copy of the array, so the edits reach the component only
                    // through the write-back at the end; a null array starts as an empty list.
                    var SpawnObjectsList = new List<ObjectToSpawn>(projectile.GetComponentInChildren<ProjectileHit>().objectsToSpawn == null ? new ObjectToSpawn[] {} : projectile.GetComponentInChildren<ProjectileHit>().objectsToSpawn);
                    if (value == null) // Remove
                    {
                        // An index outside the list ends the call before the write-back, leaving
                        // the array unchanged.
                        if (listIndex < 0 || listIndex >= SpawnObjectsList.Count) return;
                        if (SpawnObjectsList[listIndex].objectToSpawn != null)
                            MC_DatabaseMaster._instance.DestroyItem(SpawnObjectsList[listIndex].objectToSpawn, AssetType.FX);
                        SpawnObjectsList.RemoveAt(listIndex);
                    }
                    else // Add
                    {
                        // The database id becomes a new FX GameObject before the slot is chosen;
                        // this uses the DatabaseID overload of CloneItemGameObject, unlike the
                        // GameObject overload in CloneAllSubAssets.
                        value = MC_DatabaseMaster._instance.CloneItemGameObject((DatabaseID)value, AssetType.FX);
                        // An index past the end appends rather than leaving a gap: with 2 entries,
                        // index 5 adds a third entry at position 2.
                        if (listIndex < SpawnObjectsList.Count) // Replace
                        {
                            // The replaced spawned object is destroyed through the database, while
                            // the entry keeps its other settings such as delay and spawnRotation.
                            var oldObjToSpawn = SpawnObjectsList[listIndex].objectToSpawn;
                            if (oldObjToSpawn != null)
                                MC_DatabaseMaster._instance.DestroyItem(oldObjToSpawn, AssetType.FX);
                            SpawnObjectsList[listIndex].objectToSpawn = (GameObject)value;
                            // Replacing the object drops any built-in particle choice, so the
                            // particle dropdown reads index 0 afterwards.
                            SpawnObjectsList[listIndex].particleID = -1;
                        }
                        else // Add new
                        {
                            // A new entry keeps the ObjectToSpawn defaults except for the cloned
                            // object.
                            ObjectToSpawn newSpawnObj = new ObjectToSpawn();
                            newSpawnObj.objectToSpawn = (GameObject)value;
                            SpawnObjectsList.Add(newSpawnObj);
                        }
                    }
                    // Assigns a new array built from the list; the untouched entries are the same
                    // ObjectToSpawn objects as before, since the list holds references.
                    projectile.GetComponentInChildren<ProjectileHit>().objectsToSpawn = SpawnObjectsList.ToArray();
                    break;
            }
        }
    }
}
