/*
 * Builds the editor's field tree for a projectile and moves values between that tree and the
 * projectile's ProjectileHit, SpawnObject and MoveTransform components. InitFields inspects the
 * projectile currently held for EDIT_PROJECTILES mode and adds a group only for each of those
 * components it carries, tagging every field with a string key. DataFromAsset and DataToAsset
 * match the same keys to read or write values, using listIndex for a material slot and
 * parentListIndex for an entry of ProjectileHit.objectsToSpawn. CloneAllSubAssets swaps every
 * referenced spawn FX for a database clone, and UpdateList rebuilds the objectsToSpawn array when
 * an entry's FX is picked or cleared.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using UnityEngine;

using Landfall.TABS;
using Landfall.Modding;
using Landfall.TABS.AI.Components;
using TMPro;
using BepInEx;
using GarneNo.Fields;
using GarneNo.Database;


namespace GarneNo.Assets
{
    /// <summary>
    /// Stateless handler reached through the shared _instance below; each method works on the
    /// projectile GameObject it is given, or, for InitFields, on the one the field master holds.
    /// </summary>
    public class MC_AssetHandler_Projectile
    {
        public static readonly MC_AssetHandler_Projectile _instance = new MC_AssetHandler_Projectile();
        /// <summary>
        /// The key strings passed to AddData and AddList here are the same strings DataFromAsset
        /// and DataToAsset compare against, so renaming one side alone breaks the link between a
        /// field and its value. The returned tree depends on which components the projectile has,
        /// so it has to be rebuilt for each projectile.
        /// </summary>
        public MC_UIGroup InitFields()
        {
            // The held asset item is cast straight to GameObject, so the edit-projectiles slot
            // must hold a GameObject when this runs.
            var projectile = (GameObject)MC_FieldMaster._instance.FieldHolderList[ModeType.EDIT_PROJECTILES].AssetItem;
            var projectileHit = projectile.GetComponent<ProjectileHit>();
            var moveTransform = projectile.GetComponent<MoveTransform>();
            var spawnObject = projectile.GetComponent<SpawnObject>();

            var rootGroup = new MC_UIGroup("ROOT", "ROOT", false, true);
            var projectileGroup = rootGroup.AddGroup("Projectile", "Projectile");
            projectileGroup.AddData(UI_FieldType.EDITTEXT, "Name", "Projectile Name", AssetType.UNIT);
            projectileGroup.AddData(UI_FieldType.VECTOR3, "Scale", "Scale", AssetType.UNIT);
            // The element template uses the key "Material" while the list uses "Materials";
            // DataFromAsset answers the list key with a material count and the element key with
            // the material at listIndex.
            projectileGroup.AddList("Materials", "Materials", new MC_UIData(UI_FieldType.MATERIAL, "Material", "Material", false, AssetType.MATERIAL), false, true, true);

            // Hit settings, the hit sound and the list of spawned objects appear only when the
            // projectile has a ProjectileHit component.
            if (projectileHit != null)
            {
                var projectileHitGroup = projectileGroup.AddGroup("Projectile Hit", "Projectile Hit");
                projectileHitGroup.AddData(UI_FieldType.FLOAT, "ProjectileHit:damage", "Damage", AssetType.UNIT);
                projectileHitGroup.AddData(UI_FieldType.FLOAT, "ProjectileHit:force", "Force", AssetType.UNIT);
                projectileHitGroup.AddData(UI_FieldType.FLOAT, "ProjectileHit:shakeAmount", "ShakeAmount", AssetType.UNIT);
                projectileHitGroup.AddData(UI_FieldType.BOOL, "ProjectileHit:ignoreTeamMates", "IgnoreTeamMates", AssetType.UNIT);
                projectileHitGroup.AddData(UI_FieldType.BOOL, "ProjectileHit:alwaysHitTeamMates", "AlwaysHitTeamMates", AssetType.UNIT);
                projectileHitGroup.AddData(UI_FieldType.FLOAT, "ProjectileHit:setSpeedOnHit", "SetSpeedOnHit", AssetType.UNIT);
                projectileHitGroup.AddData(UI_FieldType.FLOAT, "ProjectileHit:lowMassCap", "LowMassCap", AssetType.UNIT);
                projectileHitGroup.AddData(UI_FieldType.FLOAT, "ProjectileHit:hitStop", "HitStop", AssetType.UNIT);
                projectileHitGroup.AddData(UI_FieldType.FLOAT, "ProjectileHit:blockPoweredNeeded", "BlockPoweredNeeded", AssetType.UNIT);
                projectileHitGroup.AddData(UI_FieldType.INT, "ProjectileHit:allowedHits", "AllowedHits", AssetType.UNIT);
                projectileHitGroup.AddData(UI_FieldType.BOOL, "ProjectileHit:allowRepeat", "AllowRepeat", AssetType.UNIT);
                projectileHitGroup.AddData(UI_FieldType.BOOL, "ProjectileHit:destroyOnHit", "DestroyOnHit", AssetType.UNIT);
                projectileHitGroup.AddData(UI_FieldType.BOOL, "ProjectileHit:moveToHitPoint", "MoveToHitPoint", AssetType.UNIT);
                var projHitSoundGroup = projectileHitGroup.AddGroup("Projectile Sound", "Projectile Sound", false, true);
                projHitSoundGroup.AddData(UI_FieldType.SOUND, "ProjectileHit:soundRef", "Projectile Sound", AssetType.UNIT);

                // This group is not attached with AddGroup; it is the template passed to AddList
                // below, repeated once per objectsToSpawn entry, and its keys are resolved against
                // objectsToSpawn[parentListIndex].
                var objspwnGroup = new MC_UIGroup("ProjectileHit:ObjectToSpawn:objectToSpawn", "Add SpawnObject", false, false);
                objspwnGroup.AddData(UI_FieldType.LISTITEM, "ProjectileHit:ObjectToSpawn:objectToSpawn", "SpawnObject", AssetType.FX, true, true);
                objspwnGroup.AddData(UI_FieldType.VECTOR3, "ProjectileHit:ObjectToSpawn:scale", "Scale", AssetType.UNIT);
                objspwnGroup.AddData(UI_FieldType.FLOAT, "ProjectileHit:ObjectToSpawn:delay", "Delay", AssetType.UNIT);
                objspwnGroup.AddData(UI_FieldType.BOOL, "ProjectileHit:ObjectToSpawn:destroy", "Destroy", AssetType.UNIT);
                objspwnGroup.AddData(UI_FieldType.BOOL, "ProjectileHit:ObjectToSpawn:removeObjectsToSpawn", "RemoveObjectsToSpawn", AssetType.UNIT);
                objspwnGroup.AddData(UI_FieldType.BOOL, "ProjectileHit:ObjectToSpawn:childOfThis", "ChildOfThis", AssetType.UNIT);
                // The label carries the dropdown's options after the colon; DataToAsset casts the
                // chosen value to ObjectToSpawn.SpawnRotation.
                objspwnGroup.AddData(UI_FieldType.DROPDOWN, "ProjectileHit:ObjectToSpawn:spawnRotation", "SpawnRotation:Normal/Forward/Identity/Random/TowardsRandomTarget", AssetType.UNIT);
                // The nested material keys begin with "ProjectileHit:ObjectToSpawn:", which is why
                // DataFromAsset and DataToAsset test them before the generic "Material" checks.
                objspwnGroup.AddList("ProjectileHit:ObjectToSpawn:Materials", "Materials", new MC_UIData(UI_FieldType.MATERIAL, "ProjectileHit:ObjectToSpawn:Material", "Material", false, AssetType.MATERIAL), false, true, false);

                projectileHitGroup.AddList("ProjectileHit:objectsToSpawn", "ObjectsToSpawn", objspwnGroup, true, false, true);
            }
            // Shown only when a SpawnObject component is present; its keys reach the component
            // through GetComponentInChildren.
            if (spawnObject != null)
            {
                var spawnObjectGroup = projectileGroup.AddGroup("Spawn Object", "Spawn Object");
                spawnObjectGroup.AddData(UI_FieldType.LISTITEM, "SpawnObject:ObjectToSpawn", "ObjectToSpawn", AssetType.FX);
                spawnObjectGroup.AddData(UI_FieldType.VECTOR3, "SpawnObject:scale", "Scale", AssetType.UNIT);
                spawnObjectGroup.AddData(UI_FieldType.INT, "SpawnObject:NumberToSpawn", "NumberToSpawn", AssetType.UNIT);
                spawnObjectGroup.AddList("SpawnObject:Materials", "Materials", new MC_UIData(UI_FieldType.MATERIAL, "SpawnObject:Material", "Material", false, AssetType.MATERIAL), false, true, false);
            }
            // Shown only when a MoveTransform component is present.
            if (moveTransform != null)
            {
                var moveTransformGroup = projectileGroup.AddGroup("MoveTransform:Move Transform", "Move Transform");
                moveTransformGroup.AddData(UI_FieldType.VECTOR3, "MoveTransform:worldImpulse", "WorldImpulse", AssetType.UNIT);
                moveTransformGroup.AddData(UI_FieldType.VECTOR3, "MoveTransform:selfImpulse", "SelfImpulse", AssetType.UNIT);
                moveTransformGroup.AddData(UI_FieldType.VECTOR3, "MoveTransform:velocity", "Velocity", AssetType.UNIT);
                moveTransformGroup.AddData(UI_FieldType.FLOAT, "MoveTransform:gravity", "Gravity", AssetType.UNIT);
                moveTransformGroup.AddData(UI_FieldType.FLOAT, "MoveTransform:drag", "Drag", AssetType.UNIT);
                moveTransformGroup.AddData(UI_FieldType.FLOAT, "MoveTransform:randomVelocitySpread", "RandomVelocitySpread", AssetType.UNIT);

            }
            return rootGroup;
        }
        /// <summary>
        /// Modifies the given projectile in place and returns that same object. Each FX reference
        /// in ProjectileHit.objectsToSpawn and SpawnObject.objectToSpawn is replaced by the result
        /// of CloneItemGameObject, so the scale and material writes that DataToAsset later makes
        /// through those references go to the returned objects, not to the ones referenced before.
        /// </summary>
        public GameObject CloneAllSubAssets(GameObject projectile)
        {
            if(MCCreatorController._instance.DebugMode) Debug.Log("MC_AssetHandler_Projectile.CloneAllSubAssets " + projectile);
            if(MCCreatorController._instance.DebugMode) Debug.Log("MC_AssetHandler_Projectile.CloneAllSubAssets PROJHIT = " + projectile.GetComponent<ProjectileHit>());
            var projectileHit = projectile.GetComponent<ProjectileHit>();
            if (projectileHit != null)
            {
                ObjectToSpawn[] objectsToSpawn = projectileHit.objectsToSpawn;

                for (int i = 0; i < objectsToSpawn.Length; i++)
                {
                    var objToSpawn = objectsToSpawn[i];
                    if (MCCreatorController._instance.DebugMode) Debug.Log("MC_AssetHandler_Projectile.CloneAllSubAssets cloning ProjectileHit[" + i + "]..");
                    // The old reference is passed as an object and typed as FX; the clone replaces
                    // it on the entry.
                    objToSpawn.objectToSpawn = MC_DatabaseMaster._instance.CloneItemGameObject((object)objectsToSpawn[i].objectToSpawn, AssetType.FX);
                    objectsToSpawn[i] = objToSpawn;
                }
                // The possibly updated array is assigned back onto the component.
                projectileHit.objectsToSpawn = objectsToSpawn;
            }
            var spawnObject = projectile.GetComponent<SpawnObject>();
            if (spawnObject != null)
            {
                if (MCCreatorController._instance.DebugMode) Debug.Log("MC_AssetHandler_Projectile.CloneAllSubAssets cloning SpawnObject.objectToSpawn..");
                spawnObject.objectToSpawn = MC_DatabaseMaster._instance.CloneItemGameObject((object)spawnObject.objectToSpawn, AssetType.FX);
            }
            return projectile;
        }
        /// <summary>
        /// Returns the current value for one field key, or the string "ParamNotFound" when no check
        /// matches. The order of the checks matters because several use Contains:
        /// "SpawnObject:Materials" also contains "SpawnObject:Material", and the generic "Material"
        /// check would catch both nested keys. Example: key "ProjectileHit:ObjectToSpawn:Material"
        /// with parentListIndex 1 and listIndex 0 skips the earlier checks and returns slot 0 of
        /// objectsToSpawn[1].objectToSpawn's materials.
        /// </summary>
        public object DataFromAsset(string paramName, GameObject projectile, int listIndex, int parentListIndex)
        {
            // The name is looked up as a PROJECTILE display name, not taken from the GameObject's
            // own name.
            if (paramName == "Name")
                return MC_DatabaseMaster._instance.GetDisplayNameFromItem(projectile, AssetType.PROJECTILE);
            if (paramName == "Scale")
                return projectile.transform.localScale;
            // Reports a count of ProjectileHitEffect components on the projectile and its children
            // rather than the effects themselves.
            if (paramName == "ProjectileHit:hitEffects")
                return (projectile.GetComponentsInChildren<ProjectileHitEffect>() == null ? 0 : projectile.GetComponentsInChildren<ProjectileHitEffect>().Length);
            // The SpawnObject FX is reported by its FX display name, and its scale and materials
            // are read from that FX object, not from the projectile.
            if (paramName == "SpawnObject:ObjectToSpawn")
                return MC_DatabaseMaster._instance.GetDisplayNameFromItem(projectile.GetComponentInChildren<SpawnObject>().objectToSpawn, AssetType.FX);
            if (paramName == "SpawnObject:scale")
                return projectile.GetComponentInChildren<SpawnObject>().objectToSpawn.transform.localScale;
            if (paramName == "SpawnObject:NumberToSpawn")
                return projectile.GetComponentInChildren<SpawnObject>().numberToSpawn;
            if (paramName.Contains("SpawnObject:Materials"))
                return MC_AssetHandler._instance.GetMaterialCount(projectile.GetComponentInChildren<SpawnObject>().objectToSpawn, AssetType.FX);
            if (paramName.Contains("SpawnObject:Material"))
                return MC_AssetHandler._instance.GetMaterial(projectile.GetComponentInChildren<SpawnObject>().objectToSpawn, AssetType.FX, listIndex);
            // Gives the list length the UI uses to lay out the repeated template, with 0 when the
            // array is null.
            if (paramName == "ProjectileHit:objectsToSpawn")
                return (projectile.GetComponentInChildren<ProjectileHit>().objectsToSpawn == null ? 0 : projectile.GetComponentInChildren<ProjectileHit>().objectsToSpawn.Length);
            if (paramName == "ProjectileHit:ObjectToSpawn:objectToSpawn")
                return MC_DatabaseMaster._instance.GetDisplayNameFromItem(projectile.GetComponentInChildren<ProjectileHit>().objectsToSpawn[parentListIndex].objectToSpawn, AssetType.FX);
            if (paramName == "ProjectileHit:ObjectToSpawn:scale")
                return projectile.GetComponentInChildren<ProjectileHit>().objectsToSpawn[parentListIndex].objectToSpawn.transform.localScale;
            if (paramName == "ProjectileHit:ObjectToSpawn:delay")
                return projectile.GetComponentInChildren<ProjectileHit>().objectsToSpawn[parentListIndex].delay;
            if (paramName == "ProjectileHit:ObjectToSpawn:destroy")
                return projectile.GetComponentInChildren<ProjectileHit>().objectsToSpawn[parentListIndex].destroy;
            if (paramName == "ProjectileHit:ObjectToSpawn:removeObjectsToSpawn")
                return projectile.GetComponentInChildren<ProjectileHit>().objectsToSpawn[parentListIndex].removeObjectsToSpawn;
            if (paramName == "ProjectileHit:ObjectToSpawn:childOfThis")
                return projectile.GetComponentInChildren<ProjectileHit>().objectsToSpawn[parentListIndex].childOfThis;
            if (paramName == "ProjectileHit:ObjectToSpawn:spawnRotation")
                return projectile.GetComponentInChildren<ProjectileHit>().objectsToSpawn[parentListIndex].spawnRotation;
            if (paramName.Contains("ProjectileHit:ObjectToSpawn:Materials"))
                return MC_AssetHandler._instance.GetMaterialCount(projectile.GetComponentInChildren<ProjectileHit>().objectsToSpawn[parentListIndex].objectToSpawn, AssetType.FX);
            if (paramName.Contains("ProjectileHit:ObjectToSpawn:Material"))
                return MC_AssetHandler._instance.GetMaterial(projectile.GetComponentInChildren<ProjectileHit>().objectsToSpawn[parentListIndex].objectToSpawn, AssetType.FX, listIndex);
            // Reached only by the projectile's own material keys, since every more specific
            // material key has returned by now.
            if (paramName.Contains("Materials"))
                return MC_AssetHandler._instance.GetMaterialCount(projectile, AssetType.PROJECTILE);
            if (paramName.Contains("Material"))
                return MC_AssetHandler._instance.GetMaterial(projectile, AssetType.PROJECTILE, listIndex);
            return "ParamNotFound";
        }
        /// <summary>
        /// Writes one value and returns true when the key matched, false otherwise. Values are cast
        /// directly, so a value of the wrong boxed type throws instead of returning false. Material
        /// values arrive as DatabaseID, while "SpawnObject:ObjectToSpawn" takes a GameObject.
        /// Setting the FX of an objectsToSpawn entry goes through UpdateList, because that key can
        /// also add or remove entries.
        /// </summary>
        public bool DataToAsset(string paramName, GameObject projectile, object value, int listIndex, int parentListIndex)
        {
            // Same ordering rule as in DataFromAsset: the nested material check comes before the
            // generic "Material" check, which would otherwise catch it.
            if (paramName == "Name")
                MC_DatabaseMaster._instance.SetItemName(projectile, (string)value, AssetType.PROJECTILE);
            else if (paramName == "Scale")
                projectile.transform.localScale = (Vector3)value;
            else if (paramName == "SpawnObject:ObjectToSpawn")
                projectile.GetComponentInChildren<SpawnObject>().objectToSpawn = (GameObject)value;
            else if (paramName == "SpawnObject:scale")
                projectile.GetComponentInChildren<SpawnObject>().objectToSpawn.transform.localScale = (Vector3)value;
            else if (paramName == "SpawnObject:NumberToSpawn")
                projectile.GetComponentInChildren<SpawnObject>().numberToSpawn = (int)value;
            else if (paramName.Contains("SpawnObject:Material"))
                MC_AssetHandler._instance.SetMaterial(projectile.GetComponentInChildren<SpawnObject>().objectToSpawn, AssetType.FX, listIndex, (DatabaseID)value);
            else if (paramName == "ProjectileHit:ObjectToSpawn:objectToSpawn")
                UpdateList(paramName, projectile, value, parentListIndex);
            else if (paramName == "ProjectileHit:ObjectToSpawn:scale")
                projectile.GetComponentInChildren<ProjectileHit>().objectsToSpawn[parentListIndex].objectToSpawn.transform.localScale = (Vector3)value;
            else if (paramName == "ProjectileHit:ObjectToSpawn:delay")
                projectile.GetComponentInChildren<ProjectileHit>().objectsToSpawn[parentListIndex].delay = (float)value;
            else if (paramName == "ProjectileHit:ObjectToSpawn:destroy")
                projectile.GetComponentInChildren<ProjectileHit>().objectsToSpawn[parentListIndex].destroy = (bool)value;
            else if (paramName == "ProjectileHit:ObjectToSpawn:removeObjectsToSpawn")
                projectile.GetComponentInChildren<ProjectileHit>().objectsToSpawn[parentListIndex].removeObjectsToSpawn = (bool)value;
            else if (paramName == "ProjectileHit:ObjectToSpawn:childOfThis")
                projectile.GetComponentInChildren<ProjectileHit>().objectsToSpawn[parentListIndex].childOfThis = (bool)value;
            else if (paramName == "ProjectileHit:ObjectToSpawn:spawnRotation")
                projectile.GetComponentInChildren<ProjectileHit>().objectsToSpawn[parentListIndex].spawnRotation = (ObjectToSpawn.SpawnRotation)value;
            else if (paramName.Contains("ProjectileHit:ObjectToSpawn:Material"))
                MC_AssetHandler._instance.SetMaterial(projectile.GetComponentInChildren<ProjectileHit>().objectsToSpawn[parentListIndex].objectToSpawn, AssetType.FX, listIndex, (DatabaseID)value);
            else if (paramName.Contains("Material"))
                MC_AssetHandler._instance.SetMaterial(projectile, AssetType.PROJECTILE, listIndex, (DatabaseID)value);
            else
                return false;
            // Only reached when one of the branches above performed a write.
            return true;
        }
        /// <summary>
        /// Changes the FX of one objectsToSpawn entry, where listIndex is the parentListIndex
        /// passed in by DataToAsset. The array is copied into a List so entries can be removed or
        /// appended, then written back as a new array. A null value clears that entry. Any other
        /// value is treated as a DatabaseID and cloned. The clone replaces the FX of an existing
        /// entry, or, when listIndex is at or past the end, becomes a new entry appended with
        /// default settings.
        /// </summary>
        private void UpdateList(string paramName, GameObject projectile, object value, int listIndex)
        {
            if (paramName == "ProjectileHit:ObjectToSpawn:objectToSpawn")
            {
                List<ObjectToSpawn> newList = new List<ObjectToSpawn>(projectile.GetComponentInChildren<ProjectileHit>().objectsToSpawn);
                // Example: with three entries and listIndex 1, the FX of entry 1 is destroyed and
                // the entry removed, so the old entry 2 becomes entry 1. listIndex must be an
                // existing index on this path.
                if (value == null) //list item is empty selection, remove item from list
                {
                    // The FX is destroyed before RemoveAt, while the entry still holds the
                    // reference.
                    MC_DatabaseMaster._instance.DestroyItem(newList[listIndex].objectToSpawn, AssetType.FX);
                    newList.RemoveAt(listIndex);
                }
                else
                {
                    // value is reused to hold the cloned GameObject, so the incoming value must be
                    // a DatabaseID.
                    value = MC_DatabaseMaster._instance.CloneItemGameObject((DatabaseID)value, AssetType.FX);
                    // Example: with two entries, listIndex 1 replaces the FX of the second entry,
                    // while listIndex 2 or higher appends a third entry.
                    if (listIndex < newList.Count)
                    {
                        var temp = newList[listIndex].objectToSpawn;
                        // An entry may have no FX yet, so destruction is skipped when the slot is
                        // null.
                        if (temp != null)
                            MC_DatabaseMaster._instance.DestroyItem(temp, AssetType.FX);
                        newList[listIndex].objectToSpawn = (GameObject)value;
                    }
                    else
                    {
                        ObjectToSpawn objToSpwn = new ObjectToSpawn();
                        objToSpwn.objectToSpawn = (GameObject)value;
                        newList.Add(objToSpwn);
                    }
                }
                // The rebuilt list replaces the component's array, which is how removals and
                // additions reach the projectile.
                projectile.GetComponentInChildren<ProjectileHit>().objectsToSpawn = newList.ToArray();

            }
        }
    }
}
