/*
 * Converts game assets (factions, unit blueprints, weapon prefabs and projectile prefabs) into
 * flat serialized records and rebuilds assets from those records. Serialize and DeSerialize
 * dispatch on AssetType to one private pair of methods per kind. The serialize side reads
 * components, transforms and material names off a live asset. The deserialize side makes a renamed
 * clone of a matching existing asset through GetAssetClone and writes the stored values back onto
 * it. References between assets are stored as a DatabaseID plus a display name and resolved by
 * GetAsset. Lookups, clones and material work all go through the MC_DatabaseMaster and
 * MC_AssetHandler singletons.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Linq;
using Landfall.TABS;
using GarneNo.Assets;
using GarneNo.Database;
using GarneNo.Helpers;
using UnityEngine;
using UnityEngine.Experimental.Rendering;

namespace GarneNo
{
    public class MC_ItemSerializer
    {
        /// <summary>
        /// Shared instance used by callers. The class has no other fields, so any state it reads or
        /// changes lives in the database and asset-handler singletons it calls.
        /// </summary>
        public static readonly MC_ItemSerializer _instance = new MC_ItemSerializer();

        /// <summary>
        /// Casts item to the type the asset type implies, so an item of the wrong runtime type
        /// throws InvalidCastException. For example, AssetType.WEAPON expects a GameObject and
        /// yields an MC_SerializedWeapon. Asset types without a branch return null.
        /// </summary>
        public object Serialize(object item, AssetType assetType)
        {
            if(assetType == AssetType.FACTION)
            return SerializeFaction((Faction)item);
            else if(assetType == AssetType.UNIT)
            return SerializeBlueprint((UnitBlueprint)item);
            else if(assetType == AssetType.WEAPON)
            return SerializeWeapon((GameObject)item);
            else if(assetType == AssetType.PROJECTILE)
            return SerializeProjectile((GameObject)item);
            else return null;
        }

        /// <summary>
        /// Rebuilds an asset from a record made by Serialize and returns the DatabaseID of the new
        /// clone. Unhandled asset types return a default DatabaseID, the same value GetAsset treats
        /// as "no asset" and unit records use for an empty weapon hand.
        /// </summary>
        public DatabaseID DeSerialize(object serializedObject, AssetType assetType)
        {
            if(assetType == AssetType.FACTION)
            return DeSerializeFaction((MC_SerializedFaction)serializedObject);
            else if(assetType == AssetType.UNIT)
            return DeSerializeBlueprint((MC_SerializedUnitBlueprint)serializedObject);
            else if(assetType == AssetType.WEAPON)
            return DeSerializeWeapon((MC_SerializedWeapon)serializedObject);
            else if(assetType == AssetType.PROJECTILE)
            return DeSerializeProjectile((MC_SerializedProjectile)serializedObject);

            return new DatabaseID();
        }

        /*********
         *SERIALIZE
         **********/
        private MC_SerializedFaction SerializeFaction(Faction source)
        {
            MC_SerializedFaction serializedFaction = new MC_SerializedFaction();
            // The display name stored here is later passed to GetAssetClone as the name of the
            // rebuilt faction's clone, and it is the key for any name search.
            serializedFaction.m_name = MC_DatabaseMaster._instance.GetDisplayNameFromItem(source, AssetType.FACTION);
            serializedFaction.m_id = source.Entity.GUID;
            if (source.Entity.SpriteIcon != null)
            serializedFaction.m_icon = source.Entity.SpriteIcon.name;
            serializedFaction.m_index = source.index;

            if (source.Units != null)
            {
                // Units are keyed by display name, so two units sharing a display name collapse
                // into one entry holding the later unit's GUID. The key is what GetAsset later
                // uses as the name in its non-vanilla search.
                System.Collections.Generic.Dictionary<string, DatabaseID> unitsDict = new System.Collections.Generic.Dictionary<string, DatabaseID>();
                for(int i = 0; i < source.Units.Length; i++)
                {
                    DatabaseID unitDBID = source.Units[i].Entity.GUID;
                    unitsDict[MC_DatabaseMaster._instance.GetDisplayNameFromGUID(unitDBID, AssetType.UNIT)] = unitDBID;
                }

                serializedFaction.m_units = unitsDict;
            }

            return serializedFaction;
        }

        private MC_SerializedUnitBlueprint SerializeBlueprint(UnitBlueprint source)
        {
            MC_SerializedUnitBlueprint serializedBlueprint = new MC_SerializedUnitBlueprint();

            // Every Debug.Log in this class is gated on MCCreatorController's DebugMode and has no
            // effect on the data produced.
            if (MCCreatorController._instance.DebugMode) Debug.Log("SERIALIZE UNIT BLUEPRINT " + source.name);

            serializedBlueprint.m_name = MC_DatabaseMaster._instance.GetDisplayNameFromItem(source, AssetType.UNIT);
            serializedBlueprint.m_id = source.Entity.GUID;
            // An empty string, not null, marks a blueprint without an icon.
            serializedBlueprint.m_icon = source.Entity.SpriteIcon == null ? "" : source.Entity.SpriteIcon.name;

            if (MCCreatorController._instance.DebugMode) Debug.Log("SERIALIZE name:" + serializedBlueprint.m_name + " id:" + serializedBlueprint.m_id + " icon:" + serializedBlueprint.m_icon);

            if (MCCreatorController._instance.DebugMode) Debug.Log("SERIALIZING UNIT UNITBASE..");

            if(source.UnitBase != null)
            {
                // The unit base is referenced through the GUID of the Unit component on its root,
                // so the UnitBase prefab must carry Unit on that root object.
                serializedBlueprint.m_unitBase = source.UnitBase.GetComponent<Unit>().Entity.GUID;
                // Materials are recorded as names only. The loader applies them again by name
                // through SetMaterialsByName after cloning the base.
                serializedBlueprint.m_unitBase_matList = MC_AssetHandler._instance.GetMaterialNamesList(source.UnitBase, AssetType.UNITBASE);

                EyeSpawner eyeSpawner = source.UnitBase.GetComponentInChildren<EyeSpawner>();

                // Eye data is recorded only when the spawner has an eye object and a non-empty
                // eyeSets array whose first entry has an object. Otherwise HASEYES is false and
                // the loader leaves the cloned base's eyes untouched.
                if (eyeSpawner != null && eyeSpawner.eyeObject != null && eyeSpawner.eyeSets != null && eyeSpawner.eyeSets.Length != 0 && eyeSpawner.eyeSets[0].obj != null)
                {
                    serializedBlueprint.m_unitBase_HASEYES = true;
                    serializedBlueprint.m_unitBase_eyesMatList = MC_AssetHandler._instance.GetMaterialNamesList(source.UnitBase.GetComponentInChildren<EyeSpawner>().eyeObject, AssetType.GOOGLYEYES);
                    // Size and offset come from the eye object's first child only. The loader
                    // writes these same two values onto every child of its eye clone.
                    serializedBlueprint.m_unitBase_eyeSize = source.UnitBase.GetComponentInChildren<EyeSpawner>().eyeObject.transform.GetChild(0).localScale;
                    serializedBlueprint.m_unitBase_eyeOffset = source.UnitBase.GetComponentInChildren<EyeSpawner>().eyeObject.transform.GetChild(0).localPosition;
                }
                else
                {
                    serializedBlueprint.m_unitBase_HASEYES = false;
                }
            }

            if (MCCreatorController._instance.DebugMode) Debug.Log("SERIALIZING UNIT PARAMS..");

            // Body scales are only read when the blueprint has a UnitBase.
            if (source.UnitBase != null)
            {
                // A DataHandler must exist in the base hierarchy. Each limb transform that is null
                // is stored as Vector3.zero.
                var dh = source.UnitBase.GetComponentInChildren<DataHandler>();

                serializedBlueprint.m_chubby_head = dh.head == null ? Vector3.zero : dh.head.localScale;
                serializedBlueprint.m_chubby_chest = dh.torso == null ? Vector3.zero : dh.torso.localScale;
                serializedBlueprint.m_chubby_hips = dh.hip == null ? Vector3.zero : dh.hip.transform.localScale;
                // Only left-side limbs are read here. DeSerializeBlueprint applies each of these
                // values to both the left and right side.
                serializedBlueprint.m_chubby_upperLeg = dh.legLeft == null ? Vector3.zero : dh.legLeft.localScale;
                serializedBlueprint.m_chubby_lowerLeg = dh.footLeft == null ? Vector3.zero : dh.footLeft.localScale;
                serializedBlueprint.m_chubby_upperArm = dh.leftArm == null ? Vector3.zero :  dh.leftArm.localScale;
                serializedBlueprint.m_chubby_foreArm = dh.leftHand == null ? Vector3.zero : dh.leftHand.localScale;
            }

            // Size, mass, health and the multipliers below are copied one to one.
            // DeSerializeBlueprint writes each back to the same blueprint member.
            serializedBlueprint.m_sizeMultiplier = source.sizeMultiplier;
            serializedBlueprint.m_minSizeRandom= source.minSizeRandom;
            serializedBlueprint.m_maxSizeRandom = source.maxSizeRandom;

            serializedBlueprint.m_massMultiplier =  source.massMultiplier;
            serializedBlueprint.m_health = source.health;
            // Sound reference strings. The loader applies them only when they are neither null nor
            // empty, so an empty value keeps the clone's own sound.
            serializedBlueprint.vocalRef = source.VocalRef;
            serializedBlueprint.deathRef = source.DeathRef;

            if (source.MovementComponents != null)
            {
                // GetChoppedString keeps only what follows the last dot in each component's string
                // form. A value such as "Landfall.TABS.AI.Components.Modifiers.FleeDistance"
                // becomes "FleeDistance", which is one of the four names the loader's switch
                // recognises.
                List<string> movementTypesList = new List<string>();
                for (int i = 0; i < source.MovementComponents.Count; i++)
                movementTypesList.Add(GetChoppedString(source.MovementComponents[i].ToString()));

                serializedBlueprint.m_movementTypes = movementTypesList.ToArray();
            }

            serializedBlueprint.m_movementSpeedMuiltiplier = source.movementSpeedMuiltiplier;
            serializedBlueprint.m_animationMultiplier = source.animationMultiplier;
            serializedBlueprint.m_stepMultiplier = source.stepMultiplier;
            serializedBlueprint.m_balanceMultiplier = source.balanceMultiplier;
            serializedBlueprint.m_balanceForceMultiplier = source.balanceForceMultiplier;
            serializedBlueprint.m_armLimitMultiplier = source.ArmLimitMultiplier;
            serializedBlueprint.m_neckLimitMultiplier = source.neckLimitMultiplier;
            serializedBlueprint.m_dragMultiplier = source.dragMultiplier;
            serializedBlueprint.m_turnSpeed = source.turnSpeed;
            serializedBlueprint.m_holdingWithTwoHands = source.holdinigWithTwoHands;
            serializedBlueprint.m_weaponSeparation = source.weaponSeparation;
            // These two multipliers are private fields read by reflection under the exact names
            // _attackSpeedMultiplier and _damageMultiplaier. The names must match UnitBlueprint's
            // fields and the values must unbox as float, or GetField returns null or the cast
            // throws. The loader writes them back by the same names.
            serializedBlueprint.m_attackSpeedMultiplier = (float)source.GetType().GetField("_attackSpeedMultiplier", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(source);
            serializedBlueprint.m_damageMultiplier = (float)source.GetType().GetField("_damageMultiplaier", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(source);
            // TargetingComponent must be set. It is stored in the same chopped form and, on load,
            // matched against four known type names.
            serializedBlueprint.m_targetingType = GetChoppedString(source.TargetingComponent.ToString());

            if (MCCreatorController._instance.DebugMode) Debug.Log("SERIALIZING UNIT WEAPONS..");

            //Weapons
            if(source.RightWeapon != null)
            {
                // GUID and display name are stored as a pair so GetAsset can find the weapon by
                // GUID when it is vanilla, or by name otherwise. The hold position comes from the
                // first Holdable in the weapon hierarchy, which must exist.
                serializedBlueprint.m_rightWeapon_id = MC_DatabaseMaster._instance.GetItemGUID(source.RightWeapon, AssetType.WEAPON);
                serializedBlueprint.m_rightWeapon_name = MC_DatabaseMaster._instance.GetDisplayNameFromItem(source.RightWeapon, AssetType.WEAPON);
                serializedBlueprint.m_rightWeapon_relPos = source.RightWeapon.GetComponentInChildren<Holdable>().holdableData.relativePosition;
                serializedBlueprint.m_rightWeapon_localScale = source.RightWeapon.transform.localScale;
                serializedBlueprint.m_rightWeapon_localEuler = source.RightWeapon.transform.localEulerAngles;
            }
            else
            {
                // A default DatabaseID marks an empty hand. DeSerializeBlueprint compares against
                // new DatabaseID() to decide whether to clear that hand.
                serializedBlueprint.m_rightWeapon_id = new DatabaseID();
            }

            if(source.LeftWeapon != null)
            {
                serializedBlueprint.m_leftWeapon_id = MC_DatabaseMaster._instance.GetItemGUID(source.LeftWeapon, AssetType.WEAPON);
                serializedBlueprint.m_leftWeapon_name = MC_DatabaseMaster._instance.GetDisplayNameFromItem(source.LeftWeapon, AssetType.WEAPON);
                serializedBlueprint.m_leftWeapon_relPos = source.LeftWeapon.GetComponentInChildren<Holdable>().holdableData.relativePosition;
                serializedBlueprint.m_leftWeapon_localEuler = source.LeftWeapon.transform.localEulerAngles;
                serializedBlueprint.m_leftWeapon_localScale = source.LeftWeapon.transform.localScale;
            }
            else
            {
                serializedBlueprint.m_leftWeapon_id = new DatabaseID();
            }

            serializedBlueprint.m_rightWeaponData = source.RightWeaponData;
            serializedBlueprint.m_leftWeaponData = source.LeftWeaponData;

            if (MCCreatorController._instance.DebugMode) Debug.Log("SERIALIZING UNIT RIDERS AND MOUNT..");

            //Riders
            if(MC_AssetHandler_Unit._instance.GetRiderCount(source) > 0)
            {
                List<MC_RiderMountData> riders = new List<MC_RiderMountData>();
                // Mount points are paired with riders by index. Rider i takes the transform and
                // joint settings of the i-th MountPos found under the unit base, so the base needs
                // at least as many MountPos components as GetRiderCount reports.
                MountPos[] sourceMountPoints = source.UnitBase.GetComponentsInChildren<MountPos>();

                for (int i = 0; i < MC_AssetHandler_Unit._instance.GetRiderCount(source); i++)
                {
                    UnitBlueprint rider = MC_AssetHandler_Unit._instance.GetRider(source, i);
                    MC_RiderMountData riderData = new MC_RiderMountData();
                    riderData.RiderID = MC_DatabaseMaster._instance.GetItemGUID(rider, AssetType.UNIT);
                    riderData.RiderName = MC_DatabaseMaster._instance.GetDisplayNameFromItem(rider, AssetType.UNIT);

                    riderData.PositionOffset = sourceMountPoints[i].transform.localPosition;
                    // Rotation is stored as Euler angles. The loader turns it back into a
                    // Quaternion through eulerAngles.
                    riderData.Rotation = sourceMountPoints[i].transform.localRotation.eulerAngles;
                    riderData.neverLetGo = sourceMountPoints[i].neverLetGo;
                    riderData.letGoAngle = sourceMountPoints[i].letGoAngle;
                    riderData.jointStrength = sourceMountPoints[i].jointStrength;
                    riderData.angularJointStrength = sourceMountPoints[i].angularJointStrength;
                    riderData.angles = sourceMountPoints[i].angles;
                    riderData.breakForce = sourceMountPoints[i].breakForce;
                    riderData.dropMountWithinRange = sourceMountPoints[i].dropMountWithinRange;
                    riderData.upwardsDropForce = sourceMountPoints[i].upwardsDropForce;
                    riderData.forwardDropForce = sourceMountPoints[i].forwardDropForce;
                    riderData.upwardDismountForce = sourceMountPoints[i].upwardDismountForce;
                    riderData.forwardDismountForce = sourceMountPoints[i].forwardDismountForce;

                    riders.Add(riderData);
                }

                serializedBlueprint.m_riders = riders.ToArray();
            }
            // Only the mount's GUID is kept, with no name. The loader fetches it by GUID alone.
            if(source.Mount != null) serializedBlueprint.m_mount = source.Mount.Entity.GUID;

            if (MCCreatorController._instance.DebugMode) Debug.Log("SERIALIZING UNIT PROPS..");

            //Props
            if (source.m_props != null)
            {
                // The four prop arrays are parallel: index i in each describes the same prop, and
                // the loader reads them together by that index. They must therefore stay equal in
                // length.
                int propCount = source.m_props.Length;

                serializedBlueprint.m_props = new DatabaseID[propCount];
                serializedBlueprint.m_propNames = new string[propCount];
                serializedBlueprint.m_propRots = new Vector3[propCount];
                serializedBlueprint.m_props_matLists = new string[propCount][];
                for (int i = 0; i < propCount; i++)
                {
                    GameObject sourceProp = source.m_props[i];
                    serializedBlueprint.m_propNames[i] = sourceProp.name;
                    // Each prop must carry a PropItem component; its entity GUID is the stored
                    // reference.
                    serializedBlueprint.m_props[i] = sourceProp.GetComponent<PropItem>().Entity.GUID;
                    MC_SetRot setRot = source.m_props[i].GetComponent<MC_SetRot>();
                    // Props without MC_SetRot store a zero rotation. On load, every cloned prop
                    // ends up with an MC_SetRot holding this value.
                    serializedBlueprint.m_propRots[i] = setRot != null ? setRot.Rotation : Vector3.zero;
                    serializedBlueprint.m_props_matLists[i] = MC_AssetHandler._instance.GetMaterialNamesList(source.m_props[i], AssetType.PROP);
                }
            }

            serializedBlueprint.m_propData = source.m_propData;

            if (MCCreatorController._instance.DebugMode) Debug.Log("SERIALIZING UNIT COMPLETE.");

            return serializedBlueprint;
        }

        private MC_SerializedWeapon SerializeWeapon(GameObject source)
        {
            // A Weapon component must exist in the hierarchy. The melee, ranged and collision
            // sections are filled only when their components exist, and the ENABLED flags tell the
            // loader which components to find or add.
            MC_SerializedWeapon serializedWeapon = new MC_SerializedWeapon();
            serializedWeapon.m_name = MC_DatabaseMaster._instance.GetDisplayNameFromItem(source, AssetType.WEAPON);
            serializedWeapon.m_id = MC_DatabaseMaster._instance.GetItemGUID(source, AssetType.WEAPON);
            serializedWeapon.m_scale = source.transform.localScale;
            serializedWeapon.m_matList = MC_AssetHandler._instance.GetMaterialNamesList(source, AssetType.WEAPON);

            Weapon weaponComponent = source.GetComponentInChildren<Weapon>();
            serializedWeapon.WEAPON_internalCooldown = weaponComponent.internalCooldown;
            serializedWeapon.WEAPON_randomCooldown = weaponComponent.randomCooldown;
            serializedWeapon.WEAPON_maxRange = weaponComponent.maxRange;
            serializedWeapon.WEAPON_maxAngle = weaponComponent.maxAngle;
            serializedWeapon.WEAPON_useTargetingWhenPossessed = weaponComponent.useTargetingWhenPossessed;

            MeleeWeapon meleeComponent = source.GetComponentInChildren<MeleeWeapon>();
            if(meleeComponent != null)
            {
                serializedWeapon.MELEE_ENABLED = true;
                serializedWeapon.MELEE_soundDelay = meleeComponent.soundDelay;
                serializedWeapon.MELEE_canDealDamageOutSideOfSwing = meleeComponent.canDealDamageOutSideOfSwing;
                serializedWeapon.MELEE_soundRef = meleeComponent.soundRef;
                serializedWeapon.MELEE_curveForce = meleeComponent.curveForce;

                // Collision-sound values are searched for only under the melee component's own
                // object and its children, not the whole weapon.
                CollisionSound soundComponent = meleeComponent.GetComponentInChildren<CollisionSound>();
                if (soundComponent != null)
                {
                    serializedWeapon.COLSOUND_soundEffectRef = soundComponent.soundEffectRef;
                    serializedWeapon.COLSOUND_onlySoundOnRig = soundComponent.onlySoundOnRig;
                }
            }

            // RANGE fields are recorded only when a RangeWeapon is present. The loader uses
            // RANGE_ENABLED to recreate the component, and a shoot position if needed.
            RangeWeapon rangeComponent = source.GetComponentInChildren<RangeWeapon>();
            if(rangeComponent != null)
            {
                serializedWeapon.RANGE_ENABLED = true;
                serializedWeapon.RANGE_charge = rangeComponent.charge;
                serializedWeapon.RANGE_shootRecoil = rangeComponent.shootRecoil;
                serializedWeapon.RANGE_torsoRecoil = rangeComponent.torsoRecoil;
                serializedWeapon.RANGE_soundDelay = rangeComponent.soundDelay;
                serializedWeapon.RANGE_soundRef = rangeComponent.soundRef;
                if(rangeComponent.ObjectToSpawn != null)
                {
                    // Projectile and spawned-unit references are each stored as a GUID plus
                    // display name. Either pair stays unset when its reference is null.
                    serializedWeapon.RANGE_ObjectToSpawn_id = MC_DatabaseMaster._instance.GetItemGUID(rangeComponent.ObjectToSpawn, AssetType.PROJECTILE);
                    serializedWeapon.RANGE_ObjectToSpawn_name = MC_DatabaseMaster._instance.GetDisplayNameFromItem(rangeComponent.ObjectToSpawn, AssetType.PROJECTILE);
                }
                if(rangeComponent.unitToSpawn != null)
                {
                    serializedWeapon.RANGE_unitToSpawn_id = MC_DatabaseMaster._instance.GetItemGUID(rangeComponent.unitToSpawn, AssetType.UNIT);
                    serializedWeapon.RANGE_unitToSpawn_name = MC_DatabaseMaster._instance.GetDisplayNameFromItem(rangeComponent.unitToSpawn, AssetType.UNIT);
                }
                serializedWeapon.RANGE_numberOfObjects = rangeComponent.numberOfObjects;
                serializedWeapon.RANGE_maxProjectilesPerFrane = rangeComponent.maxProjectilesPerFrane;
                serializedWeapon.RANGE_spawnDelay = rangeComponent.spawnDelay;
                serializedWeapon.RANGE_delayPerSpawn = rangeComponent.delayPerSpawn;
                serializedWeapon.RANGE_spread = rangeComponent.spread;
                serializedWeapon.RANGE_projectileSpeedSpread = rangeComponent.projectileSpeedSpread;
                serializedWeapon.RANGE_extraSpreadInMelee = rangeComponent.extraSpreadInMelee;
                serializedWeapon.RANGE_extraCDInMelee = rangeComponent.extraCDInMelee;
                serializedWeapon.RANGE_randomX = rangeComponent.randomX;
                serializedWeapon.RANGE_randomY = rangeComponent.randomY;
                serializedWeapon.RANGE_randomZ = rangeComponent.randomZ;
                serializedWeapon.RANGE_randomPosition = rangeComponent.randomPosition;
                serializedWeapon.RANGE_positionOffset = rangeComponent.positionOffset;
                serializedWeapon.RANGE_characterForwardOffset = rangeComponent.characterForwardOffset;
                serializedWeapon.RANGE_clampRange = rangeComponent.clampRange;
            }

            // CollisionWeapon values go into the record's unprefixed fields. The loader writes
            // them only if the rebuilt weapon already has a CollisionWeapon; it never adds one.
            CollisionWeapon collisionComponent = source.GetComponentInChildren<CollisionWeapon>();
            if(collisionComponent != null)
            {
                serializedWeapon.damage = collisionComponent.damage;
                serializedWeapon.screenShakeMultiplier = collisionComponent.screenShakeMultiplier;
                serializedWeapon.onImpactForce = collisionComponent.onImpactForce;
                serializedWeapon.ignoreTeamMates = collisionComponent.ignoreTeamMates;
                serializedWeapon.hitFasterAfterDealDamage = collisionComponent.hitFasterAfterDealDamage;
            }

            return serializedWeapon;
        }

        private MC_SerializedProjectile SerializeProjectile(GameObject source)
        {
            // A null prefab gives a null record rather than an exception.
            if (source == null) return null;
            if (MCCreatorController._instance.DebugMode) Debug.Log("SERIALIZE PROJECTILE " + source);

            MC_SerializedProjectile serializedProjectile = new MC_SerializedProjectile();
            serializedProjectile.m_name = MC_DatabaseMaster._instance.GetDisplayNameFromItem(source, AssetType.PROJECTILE);

            // Sets m_modID to -1 on this ID so the display name is looked up under that mod ID,
            // the same value GetAsset tries as its first fallback. m_id is fetched by a separate
            // GetItemGUID call instead of reusing this ID.
            DatabaseID vanillaID = MC_DatabaseMaster._instance.GetItemGUID(source, AssetType.PROJECTILE);
            vanillaID.m_modID = -1;
            serializedProjectile.m_vanilla_name = MC_DatabaseMaster._instance.GetDisplayNameFromGUID(vanillaID, AssetType.PROJECTILE);
            serializedProjectile.m_id = MC_DatabaseMaster._instance.GetItemGUID(source, AssetType.PROJECTILE);
            serializedProjectile.m_scale = source.transform.localScale;
            if (MCCreatorController._instance.DebugMode) Debug.Log("SERIALIZE PROJECTILE Getting mat list..");
            serializedProjectile.m_matList = MC_AssetHandler._instance.GetMaterialNamesList(source, AssetType.PROJECTILE);
            if (MCCreatorController._instance.DebugMode) Debug.Log("SERIALIZE PROJECTILE Got mat list - " + serializedProjectile.m_matList.Length);

            // The EXISTS flags below record which components were found. When a component is
            // absent, its flag stays false and its fields are ignored on load.
            ProjectileHit hitComponent = source.GetComponentInChildren<ProjectileHit>();
            if(hitComponent != null)
            {
                serializedProjectile.PROJHIT_EXISTS = true;
                serializedProjectile.PROJHIT_soundRef = hitComponent.soundRef;
                serializedProjectile.PROJHIT_setSpeedOnHit = hitComponent.setSpeedOnHit;
                serializedProjectile.PROJHIT_damage = hitComponent.damage;
                serializedProjectile.PROJHIT_force = hitComponent.force;
                serializedProjectile.PROJHIT_lowMassCap = hitComponent.lowMassCap;
                serializedProjectile.PROJHIT_shakeAmount = hitComponent.shakeAmount;
                serializedProjectile.PROJHIT_hitStop = hitComponent.hitStop;
                serializedProjectile.PROJHIT_blockPoweredNeeded = hitComponent.blockPoweredNeeded;
                serializedProjectile.PROJHIT_ignoreTeamMates = hitComponent.ignoreTeamMates;
                serializedProjectile.PROJHIT_alwaysHitTeamMates = hitComponent.alwaysHitTeamMates;

                if (hitComponent.objectsToSpawn != null)
                {
                    List<ProjectileObjectToSpawnData> objectsToSpawnDataList = new List<ProjectileObjectToSpawnData>();

                    for (int i = 0; i < hitComponent.objectsToSpawn.Length; i++)
                    {
                        ProjectileObjectToSpawnData objectsToSpawnData = new ProjectileObjectToSpawnData();
                        // Spawned objects are stored by GameObject name and scale, not by GUID.
                        // The loader looks each one up by that name under AssetType.FX, so it must
                        // be findable there under its object name.
                        objectsToSpawnData.objectsToSpawn = hitComponent.objectsToSpawn[i].objectToSpawn.name;
                        objectsToSpawnData.scale = hitComponent.objectsToSpawn[i].objectToSpawn.transform.localScale;
                        objectsToSpawnData.delay = hitComponent.objectsToSpawn[i].delay;
                        objectsToSpawnData.destroy = hitComponent.objectsToSpawn[i].destroy;
                        objectsToSpawnData.removeObjectsToSpawn = hitComponent.objectsToSpawn[i].removeObjectsToSpawn;
                        objectsToSpawnData.childOfThis = hitComponent.objectsToSpawn[i].childOfThis;
                        objectsToSpawnData.spawnRotation = hitComponent.objectsToSpawn[i].spawnRotation;
                        if (MCCreatorController._instance.DebugMode) Debug.Log("SERIALIZE PROJECTILE - Getting ProjectileHit ObjectToSpawn["+i+"] MATLIST..");
                        objectsToSpawnData.matList = MC_AssetHandler._instance.GetMaterialNamesList(hitComponent.objectsToSpawn[i].objectToSpawn, AssetType.FX);
                        if (MCCreatorController._instance.DebugMode) Debug.Log("SERIALIZE PROJECTILE - Got ProjectileHit ObjectToSpawn["+i+"] MATLIST - " + objectsToSpawnData.matList);

                        objectsToSpawnDataList.Add(objectsToSpawnData);
                    }
                    serializedProjectile.PROJHIT_objectsToSpawnData = objectsToSpawnDataList.ToArray();
                }
                serializedProjectile.PROJHIT_allowedHits = hitComponent.allowedHits;
                serializedProjectile.PROJHIT_allowRepeat = hitComponent.allowRepeat;
                serializedProjectile.PROJHIT_destroyOnHit = hitComponent.destroyOnHit;
                serializedProjectile.PROJHIT_moveToHitPoint = hitComponent.moveToHitPoint;
            }

            // MoveTransform is searched for across the whole hierarchy. The loader adds one to the
            // root when the flag is set and none exists.
            MoveTransform moveTranComponent = source.GetComponentInChildren<MoveTransform>();
            if(moveTranComponent != null)
            {
                serializedProjectile.MOVETRANS_EXISTS = true;
                serializedProjectile.MOVETRANS_worldImpulse = moveTranComponent.worldImpulse;
                serializedProjectile.MOVETRANS_selfImpulse = moveTranComponent.selfImpulse;
                serializedProjectile.MOVETRANS_velocity = moveTranComponent.velocity;
                serializedProjectile.MOVETRANS_gravity = moveTranComponent.gravity;
                serializedProjectile.MOVETRANS_drag = moveTranComponent.drag;
                serializedProjectile.MOVETRANS_randomVelocitySpread = moveTranComponent.randomVelocitySpread;
            }

            // Unlike the other components, SpawnObject is read from the root object only. The
            // loader also looks for it only on the root.
            SpawnObject spawnObjectComponent = source.GetComponent<SpawnObject>();
            // SPAWNOBJ_EXISTS is set here, and the loader gates the whole spawn-object block
            // on it.
            if(spawnObjectComponent != null && spawnObjectComponent.objectToSpawn != null)
            {
                serializedProjectile.SPAWNOBJ_EXISTS = true;
                serializedProjectile.SPAWNOBJ_ObjectToSpawn = spawnObjectComponent.objectToSpawn.name;
                serializedProjectile.SPAWNOBJ_matList = MC_AssetHandler._instance.GetMaterialNamesList(spawnObjectComponent.objectToSpawn, AssetType.FX);
                serializedProjectile.SPAWNOBJ_numberToSpawn = spawnObjectComponent.numberToSpawn; 
                serializedProjectile.SPAWNOBJ_scale = spawnObjectComponent.objectToSpawn.transform.localScale;
            }

            if (MCCreatorController._instance.DebugMode) Debug.Log("SERIALIZE PROJECTILE COMPLETE");

            return serializedProjectile;
        }

        /*******************
         *DESERIALIZE
         *********************/

        private DatabaseID DeSerializeFaction(MC_SerializedFaction sBP)
        {
            if (MCCreatorController._instance.DebugMode) Debug.Log("DESERIALIZING FACTION " + sBP.m_name);

            // The faction is rebuilt as a fresh clone of whatever the stored ID and name resolve
            // to, renamed to the stored name. Icon, index and units are then overwritten on that
            // clone.
            Faction faction = (Faction)GetAssetClone(sBP.m_id, sBP.m_name, AssetType.FACTION);
            faction.Entity.SpriteIcon = (Sprite)MC_DatabaseMaster._instance.GetItemByName(sBP.m_icon, AssetType.ICON);
            faction.index = sBP.m_index;

            // With no stored units, the clone keeps the unit list it was cloned with.
            if (sBP.m_units != null)
            {
                List<UnitBlueprint> units = new List<UnitBlueprint>();
                // Units are resolved without cloning, so the faction points at existing
                // blueprints. A unit that cannot be found is left out: three stored units with one
                // missing give a two-element Units array.
                foreach (KeyValuePair<string, DatabaseID> kvp in sBP.m_units)
                {
                    UnitBlueprint unit = (UnitBlueprint)GetAsset(kvp.Value, kvp.Key, AssetType.UNIT);
                    if (unit != null) units.Add(unit);
                }
                faction.Units = units.ToArray();
            }

            // Returns the clone's ID as the database reports it, which is how callers refer to the
            // rebuilt faction.
            return MC_DatabaseMaster._instance.GetItemGUID(faction, AssetType.FACTION);
        }
        private DatabaseID DeSerializeBlueprint(MC_SerializedUnitBlueprint sBP)
        {
            if (MCCreatorController._instance.DebugMode) Debug.Log("DESERIALIZING UNIT " + sBP.m_name);

            //Check if sBP id is occupied by another blueprint (i.e. the altarGod, who has +1 of the max ID, so -1)
            int altarGodGUID_int = MC_DatabaseMaster._instance.GetItemGUID(MC_DatabaseMaster._instance.GetItemByIndex(0, AssetType.UNIT), AssetType.UNIT).m_ID + 1;
            // Example: if the unit at index 0 has m_ID 40, a stored m_ID of 41 becomes 40 before
            // cloning. Any other ID passes through unchanged.
            if (sBP.m_id.m_ID == altarGodGUID_int) sBP.m_id.m_ID--;

            if (MCCreatorController._instance.DebugMode) Debug.Log("GETTING UNIT CLONE..");
            UnitBlueprint blueprint = (UnitBlueprint)GetAssetClone(sBP.m_id, sBP.m_name, AssetType.UNIT);

            if (MCCreatorController._instance.DebugMode) Debug.Log("GETTING UNIT ICON..");
            // The icon is resolved by sprite name. The serializer writes an empty string when
            // there was no icon, and that string is passed on as is.
            blueprint.Entity.SpriteIcon = (Sprite)MC_DatabaseMaster._instance.GetItemByName(sBP.m_icon, AssetType.ICON);

            if (MCCreatorController._instance.DebugMode) Debug.Log("GETTING UNIT BASE..");
            // The name of the clone's current unit base is read before that base is destroyed,
            // then reused as the new base's name. The stored base is cloned, its new ID fetched,
            // and it is cloned once more as a GameObject that becomes the blueprint's UnitBase.
            string unitBaseName = blueprint.UnitBase.name;
            MC_DatabaseMaster._instance.DestroyItem(blueprint.UnitBase, AssetType.UNITBASE);
            var unitBaseGO = (GameObject)GetAssetClone(sBP.m_unitBase, unitBaseName, AssetType.UNITBASE);
            var unitBaseDBID = MC_DatabaseMaster._instance.GetItemGUID(unitBaseGO, AssetType.UNITBASE);
            blueprint.UnitBase = MC_DatabaseMaster._instance.CloneItemGameObject(unitBaseDBID, AssetType.UNITBASE);
            // Materials go onto the final base object, after both clone steps.
            MC_AssetHandler._instance.SetMaterialsByName(blueprint.UnitBase, sBP.m_unitBase_matList, AssetType.UNITBASE);

            if (MCCreatorController._instance.DebugMode) Debug.Log("GOT UNIT BASE - " + blueprint.UnitBase);

            if (MCCreatorController._instance.DebugMode) Debug.Log("GETTING UNIT EYES..");

            // Eyes are rebuilt only when the new base has an EyeSpawner and the record says the
            // original had eyes. The spawner's eye object is replaced by a clone carrying the
            // stored size, offset and materials.
            if (blueprint.UnitBase.GetComponentInChildren<EyeSpawner>() != null && sBP.m_unitBase_HASEYES)
            {
                GameObject unitEyeClone = MC_DatabaseMaster._instance.CloneItemGameObject(blueprint.UnitBase.GetComponentInChildren<EyeSpawner>().eyeObject, AssetType.GOOGLYEYES);
                foreach (Transform t in unitEyeClone.transform)
                {
                    t.localScale = sBP.m_unitBase_eyeSize;
                    t.localPosition = sBP.m_unitBase_eyeOffset;
                }
                MC_AssetHandler._instance.SetMaterialsByName(unitEyeClone, sBP.m_unitBase_eyesMatList, AssetType.GOOGLYEYES);
                blueprint.UnitBase.GetComponentInChildren<EyeSpawner>().eyeObject = unitEyeClone;
            }
            // Body scaling below needs both a DataHandler and a UnitRig. If either is missing, all
            // stored limb scales are skipped.
            var dh = blueprint.UnitBase.GetComponentInChildren<DataHandler>();
            var ur = blueprint.UnitBase.GetComponentInChildren<Landfall.TABS.UnitRig>();

            if (MCCreatorController._instance.DebugMode) Debug.Log("GETTING UNIT VOCALS..");
            if(sBP.vocalRef != null && sBP.vocalRef != "")
            {
                object blueprintObject = blueprint;
                object vocalRef = sBP.vocalRef;
                // SetValue takes both the target and the value as ref object, so each is first
                // held in a local of type object.
                MC_AssetHandler._instance.SetValue(ref blueprintObject, "VocalRef", ref vocalRef, AssetType.UNIT);
            }
            if (sBP.deathRef != null && sBP.deathRef != "")
            {
                object blueprintObject = blueprint;
                object deathRef = sBP.deathRef;
                MC_AssetHandler._instance.SetValue(ref blueprintObject, "DeathRef", ref deathRef, AssetType.UNIT);
            }

            if (MCCreatorController._instance.DebugMode) Debug.Log("GETTING UNIT PARAMS..");
            
            if(dh != null && ur != null)
            {
                if (dh.head != null) dh.head.localScale = sBP.m_chubby_head;
                // The head scale goes onto the parent of the rig's head transform, while the other
                // rig parts are scaled directly.
                if (ur.m_head != null) ur.m_head.parent.localScale = sBP.m_chubby_head;

                if (dh.torso != null) dh.torso.localScale = sBP.m_chubby_chest;
                if (ur.m_torso != null) ur.m_torso.localScale = sBP.m_chubby_chest;

                if (dh.hip != null) dh.hip.transform.localScale = sBP.m_chubby_hips;
                if (ur.m_waist != null) ur.m_waist.transform.localScale = sBP.m_chubby_hips;

                // The single stored leg, foot, arm and hand scales, all read from the left side,
                // are applied to both sides. For example, a stored upper-leg scale of (1.2, 1, 1)
                // lands on both legs in both the DataHandler and the UnitRig.
                if (dh.legLeft != null) dh.legLeft.localScale = sBP.m_chubby_upperLeg;
                if (ur.m_legLeft != null) ur.m_legLeft.localScale = sBP.m_chubby_upperLeg;
                if (dh.legRight != null) dh.legRight.localScale = sBP.m_chubby_upperLeg;
                if (ur.m_legRight != null) ur.m_legRight.localScale = sBP.m_chubby_upperLeg;

                if (dh.footLeft != null) dh.footLeft.localScale = sBP.m_chubby_lowerLeg;
                if (ur.m_footLeft != null) ur.m_footLeft.localScale = sBP.m_chubby_lowerLeg;
                if (dh.footRight != null) dh.footRight.localScale = sBP.m_chubby_lowerLeg;
                if (ur.m_footRight != null) ur.m_footRight.localScale = sBP.m_chubby_lowerLeg;

                if (dh.leftArm != null) dh.leftArm.localScale = sBP.m_chubby_upperArm;
                if (ur.m_armLeft != null) ur.m_armLeft.localScale = sBP.m_chubby_upperArm;
                if (dh.rightArm != null) dh.rightArm.localScale = sBP.m_chubby_upperArm;
                if (ur.m_armRight != null) ur.m_armRight.localScale = sBP.m_chubby_upperArm;

                if (dh.leftHand != null) dh.leftHand.localScale = sBP.m_chubby_foreArm;
                if (ur.m_wristLeft != null) ur.m_wristLeft.localScale = sBP.m_chubby_foreArm;
                if (dh.rightHand != null) dh.rightHand.localScale = sBP.m_chubby_foreArm;
                if (ur.m_wristRight != null) ur.m_wristRight.localScale = sBP.m_chubby_foreArm;
            }

            blueprint.sizeMultiplier = sBP.m_sizeMultiplier;
            blueprint.minSizeRandom = sBP.m_minSizeRandom;
            blueprint.maxSizeRandom = sBP.m_maxSizeRandom;

            blueprint.massMultiplier = sBP.m_massMultiplier;
            blueprint.health = sBP.m_health;

            // The clone's movement list is replaced, with a new empty list, only when a list was
            // stored. Names outside the four handled cases are skipped, so an unknown name adds no
            // component and raises no error.
            if (sBP.m_movementTypes != null)
            {
                blueprint.MovementComponents = new List<Landfall.TABS.AI.Components.Modifiers.IMovementComponent>();
                for(int i = 0; i < sBP.m_movementTypes.Length; i++)
                {
                    switch(sBP.m_movementTypes[i])
                    {
                        case "FleeDistance":
                            blueprint.MovementComponents.Add(new Landfall.TABS.AI.Components.Modifiers.FleeDistance());
                            break;
                        case "KeepPreferredDistance":
                            blueprint.MovementComponents.Add(new Landfall.TABS.AI.Components.Modifiers.KeepPreferredDistance());
                            break;
                        case "KeepRangedDistance":
                            blueprint.MovementComponents.Add(new Landfall.TABS.AI.Components.Modifiers.KeepRangedDistance());
                            break;
                        case "NeverStopRunning":
                            blueprint.MovementComponents.Add(new Landfall.TABS.AI.Components.Modifiers.NeverStopRunning());
                            break;
                    }
                }
            }

            blueprint.movementSpeedMuiltiplier = sBP.m_movementSpeedMuiltiplier;
            blueprint.animationMultiplier = sBP.m_animationMultiplier;
            blueprint.stepMultiplier = sBP.m_stepMultiplier;

            blueprint.balanceMultiplier = sBP.m_balanceMultiplier;
            blueprint.balanceForceMultiplier = sBP.m_balanceForceMultiplier;
            blueprint.ArmLimitMultiplier = sBP.m_armLimitMultiplier;
            blueprint.neckLimitMultiplier = sBP.m_neckLimitMultiplier;
            blueprint.dragMultiplier = sBP.m_dragMultiplier;
            blueprint.turnSpeed = sBP.m_turnSpeed;

            blueprint.holdinigWithTwoHands = sBP.m_holdingWithTwoHands;
            blueprint.weaponSeparation = sBP.m_weaponSeparation;
            // Writes the two private multipliers back by reflection under the same field names the
            // serializer reads.
            typeof(UnitBlueprint).GetField("_attackSpeedMultiplier", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(blueprint, sBP.m_attackSpeedMultiplier);
            typeof(UnitBlueprint).GetField("_damageMultiplaier", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(blueprint, sBP.m_damageMultiplier);

            blueprint.attackSpeedMultiplier = sBP.m_attackSpeedMultiplier;

            // Any targeting name other than these four leaves the cloned blueprint's targeting
            // component unchanged.
            switch(sBP.m_targetingType)
            {
                case "EnemyLeastWeightTargeting":
                    blueprint.TargetingComponent = new Landfall.TABS.AI.Components.Tags.EnemyLeastWeightTargeting();
                    break;
                case "FindNearestFriendTargeting":
                    blueprint.TargetingComponent = new Landfall.TABS.AI.Components.Tags.FindNearestFriendTargeting();
                    break;
                case "FriendlyHighestPriceTargeting":
                    blueprint.TargetingComponent = new Landfall.TABS.AI.Components.Tags.FriendlyHighestPriceTargeting();
                    break;
                case "FriendlyLeastHealthTargeting":
                    blueprint.TargetingComponent = new Landfall.TABS.AI.Components.Tags.FriendlyLeastHealthTargeting();
                    break;
            }

            if (MCCreatorController._instance.DebugMode) Debug.Log("Getting WeaponL..");
            // A default ID means the saved unit had no left weapon, so the hand is cleared.
            // Otherwise the weapon is resolved, the clone's existing left weapon destroyed, and a
            // fresh GameObject clone given the stored hold position, rotation and scale. If
            // resolution fails, the current weapon stays.
            if (sBP.m_leftWeapon_id != new DatabaseID())
            {
                var leftWeapon = GetAsset(sBP.m_leftWeapon_id, sBP.m_leftWeapon_name, AssetType.WEAPON);
                if(leftWeapon != null)
                {
                    if (blueprint.LeftWeapon != null) MC_DatabaseMaster._instance.DestroyItem(blueprint.LeftWeapon, AssetType.WEAPON);
                    blueprint.LeftWeapon = MC_DatabaseMaster._instance.CloneItemGameObject(leftWeapon, AssetType.WEAPON);

                    MC_AssetHandler_Weapon._instance.SetWeaponRelPos(blueprint.LeftWeapon, sBP.m_leftWeapon_relPos);
                    MC_AssetHandler_Weapon._instance.SetWeaponRotation(blueprint.LeftWeapon, sBP.m_leftWeapon_localEuler);
                    MC_AssetHandler_Weapon._instance.SetWeaponScale(blueprint.LeftWeapon, sBP.m_leftWeapon_localScale);
                }
            }
            else
            {
                if(blueprint.LeftWeapon != null) blueprint.LeftWeapon = null;
            }

            if (MCCreatorController._instance.DebugMode) Debug.Log("Getting WeaponR..");
            // Same steps as the left hand, applied to the right.
            if (sBP.m_rightWeapon_id != new DatabaseID())
            {

                var rightWeapon = GetAsset(sBP.m_rightWeapon_id, sBP.m_rightWeapon_name, AssetType.WEAPON);

                if (rightWeapon != null)
                {
                    if (blueprint.RightWeapon != null) MC_DatabaseMaster._instance.DestroyItem(blueprint.RightWeapon, AssetType.WEAPON);
                    blueprint.RightWeapon = MC_DatabaseMaster._instance.CloneItemGameObject(rightWeapon, AssetType.WEAPON);

                    MC_AssetHandler_Weapon._instance.SetWeaponRelPos(blueprint.RightWeapon, sBP.m_rightWeapon_relPos);
                    MC_AssetHandler_Weapon._instance.SetWeaponRotation(blueprint.RightWeapon, sBP.m_rightWeapon_localEuler);
                    MC_AssetHandler_Weapon._instance.SetWeaponScale(blueprint.RightWeapon, sBP.m_rightWeapon_localScale);
                }
            }
            else
            {
                if(blueprint.RightWeapon != null) blueprint.RightWeapon = null;
            }
            

            if (MCCreatorController._instance.DebugMode) Debug.Log("Getting WeaponDataL..");
            // Null weapon data keeps whatever data the cloned blueprint already had.
            if (sBP.m_leftWeaponData != null)
            blueprint.LeftWeaponData = sBP.m_leftWeaponData;

            if (MCCreatorController._instance.DebugMode) Debug.Log("Getting WeaponDataR..");
            if (sBP.m_rightWeaponData != null)
            blueprint.RightWeaponData = sBP.m_rightWeaponData;

            if (MCCreatorController._instance.DebugMode) Debug.Log("Getting Riders..");
            if (sBP.m_riders != null)
            {
                List<UnitBlueprint> riders = new List<UnitBlueprint>();
                // Mount points come from the new unit base and are paired with riders by index, as
                // in the serializer. When riders outnumber points, the extra points are copies of
                // the first one under the same parent. For example, three riders on a base with
                // two points create one copy for the third rider.
                List<MountPos> mounts = new List<MountPos>(blueprint.UnitBase.GetComponentsInChildren<MountPos>());

                for(int i = 0; i < sBP.m_riders.Length; i++)
                {
                    riders.Add((UnitBlueprint)GetAsset(sBP.m_riders[i].RiderID, sBP.m_riders[i].RiderName, AssetType.UNIT));

                    // This copy needs mounts[0], so the base must have at least one MountPos
                    // whenever riders are stored.
                    if (i >= mounts.Count) mounts.Add(UnityEngine.Object.Instantiate<GameObject>(mounts[0].gameObject, mounts[0].transform.parent).GetComponent<MountPos>());

                    mounts[i].transform.localPosition = sBP.m_riders[i].PositionOffset;
                    // Quaternion is a struct, so the rotation is copied out, changed through
                    // eulerAngles and assigned back.
                    Quaternion rot = mounts[i].transform.localRotation;
                    rot.eulerAngles = sBP.m_riders[i].Rotation;
                    mounts[i].transform.localRotation = rot;
                    mounts[i].neverLetGo = sBP.m_riders[i].neverLetGo;
                    mounts[i].letGoAngle = sBP.m_riders[i].letGoAngle;
                    mounts[i].jointStrength = sBP.m_riders[i].jointStrength;
                    mounts[i].angularJointStrength = sBP.m_riders[i].angularJointStrength;
                    mounts[i].angles = sBP.m_riders[i].angles;
                    mounts[i].breakForce = sBP.m_riders[i].breakForce;
                    mounts[i].dropMountWithinRange = sBP.m_riders[i].dropMountWithinRange;
                    mounts[i].upwardsDropForce = sBP.m_riders[i].upwardsDropForce;
                    mounts[i].forwardDropForce = sBP.m_riders[i].forwardDropForce;
                    mounts[i].upwardDismountForce = sBP.m_riders[i].upwardDismountForce;
                    mounts[i].forwardDismountForce = sBP.m_riders[i].forwardDismountForce;
                }

                // Riders are installed in one call, after every mount point has been set.
                MC_AssetHandler_Unit._instance.SetRiders(blueprint, riders.ToArray());
            }

            if (MCCreatorController._instance.DebugMode) Debug.Log("Getting Mount..");
            // The mount is fetched by GUID directly, not through GetAsset, so no name search or
            // mod-ID fallback applies.
            if (sBP.m_mount != null)
                blueprint.Mount = (UnitBlueprint)MC_DatabaseMaster._instance.GetItemByGUID(sBP.m_mount, AssetType.UNIT);

            if (MCCreatorController._instance.DebugMode) Debug.Log("Getting Props..");
            if (sBP.m_props != null)
            {
                if(MCCreatorController._instance.DebugMode) Debug.Log("Getting Unit PROPS..");
                // Props already on the clone are destroyed before the stored ones are built.
                foreach (GameObject unitProp in blueprint.m_props) MC_DatabaseMaster._instance.DestroyItem(unitProp, AssetType.PROP);
                List<GameObject> propsList = new List<GameObject>();

                for (int i = 0; i < sBP.m_props.Length; i++)
                {
                    if (MCCreatorController._instance.DebugMode) Debug.Log("Getting prop - " + sBP.m_props[i]);

                    GameObject prop = (GameObject)GetAsset(sBP.m_props[i], "", AssetType.PROP);

                    // Each resolved prop is cloned, so the blueprint gets its own copy rather than
                    // the shared asset. The copy is then given an MC_SetRot with the stored
                    // rotation and its material names, taken at the same index i.
                    GameObject cloneProp = MC_DatabaseMaster._instance.CloneItemGameObject(prop, AssetType.PROP);
                    var setRot = cloneProp.GetComponent<MC_SetRot>();
                    if (setRot == null) setRot = cloneProp.AddComponent<MC_SetRot>();
                    setRot.Rotation = sBP.m_propRots[i];
                    MC_AssetHandler._instance.SetMaterialsByName(cloneProp, sBP.m_props_matLists[i], AssetType.PROP);

                    propsList.Add(cloneProp);
                }
                blueprint.m_props = propsList.ToArray();
            }

            blueprint.m_propData = sBP.m_propData;


            return MC_DatabaseMaster._instance.GetItemGUID(blueprint, AssetType.UNIT);
        }
        
        private DatabaseID DeSerializeWeapon(MC_SerializedWeapon source, bool subAsset = false)
        {
            if (MCCreatorController._instance.DebugMode) Debug.Log("DESERIALIZING WEAPON " + source.m_name);

            // The weapon is a renamed clone. Scale and material names are applied before any
            // component values.
            GameObject weapon = (GameObject)GetAssetClone(source.m_id, source.m_name, AssetType.WEAPON);

            weapon.transform.localScale = source.m_scale;
            MC_AssetHandler._instance.SetMaterialsByName(weapon, source.m_matList, AssetType.WEAPON);

            // Weapon values are written only when the clone has a Weapon component.
            Weapon weaponComp = weapon.GetComponentInChildren<Weapon>();
            if(weaponComp != null)
            {
                weaponComp.internalCooldown = source.WEAPON_internalCooldown;
                weaponComp.randomCooldown = source.WEAPON_randomCooldown;
                weaponComp.maxRange = source.WEAPON_maxRange;
                weaponComp.maxAngle = source.WEAPON_maxAngle;
                weaponComp.useTargetingWhenPossessed = source.WEAPON_useTargetingWhenPossessed;
            }

            // When the record says the source had a MeleeWeapon, any existing one in the hierarchy
            // is reused; otherwise one is added to the root.
            if(source.MELEE_ENABLED)
            {
                MeleeWeapon meleeComponent = weapon.GetComponentInChildren<MeleeWeapon>();
                if(meleeComponent == null)
                {
                    meleeComponent = weapon.AddComponent<MeleeWeapon>();
                }
                meleeComponent.soundDelay = source.MELEE_soundDelay;
                meleeComponent.canDealDamageOutSideOfSwing = source.MELEE_canDealDamageOutSideOfSwing;
                meleeComponent.soundRef = source.MELEE_soundRef;
                meleeComponent.curveForce = source.MELEE_curveForce;
            }

            if(source.RANGE_ENABLED)
            {
                // A ranged weapon needs a ShootPosition. When none exists, an empty "shootPos"
                // child is created at the weapon's origin with identity rotation and unit scale,
                // before the RangeWeapon is found or added.
                if(weapon.GetComponentInChildren<ShootPosition>() == null)
                {
                    var shootPosObj = new GameObject("shootPos");
                    shootPosObj.transform.SetParent(weapon.transform);
                    shootPosObj.transform.localPosition = Vector3.zero;
                    shootPosObj.transform.localScale = Vector3.one;
                    shootPosObj.transform.localRotation = Quaternion.identity;
                    shootPosObj.AddComponent<ShootPosition>();
                }
                RangeWeapon rangeComponent = weapon.GetComponentInChildren<RangeWeapon>();
                if(rangeComponent == null)
                {
                    rangeComponent = weapon.AddComponent<RangeWeapon>();
                }

                rangeComponent.charge = source.RANGE_charge;
                rangeComponent.shootRecoil = source.RANGE_shootRecoil;
                rangeComponent.torsoRecoil = source.RANGE_torsoRecoil;
                rangeComponent.soundDelay = source.RANGE_soundDelay;
                rangeComponent.soundRef = source.RANGE_soundRef;

                // The projectile is resolved, then replaced by its own GameObject clone with a
                // TFBGames.Projectile component added, so the weapon spawns that copy rather than
                // the shared asset. If the projectile cannot be resolved, the field stays null.
                rangeComponent.ObjectToSpawn = (GameObject)GetAsset(source.RANGE_ObjectToSpawn_id, source.RANGE_ObjectToSpawn_name, AssetType.PROJECTILE);
                if(rangeComponent.ObjectToSpawn != null)
                {
                    rangeComponent.ObjectToSpawn = MC_DatabaseMaster._instance.CloneItemGameObject(rangeComponent.ObjectToSpawn, AssetType.PROJECTILE);
                    rangeComponent.ObjectToSpawn.AddComponent<TFBGames.Projectile>();
                }
                // The spawned unit is resolved without cloning. If it cannot be resolved, the
                // field is null.
                rangeComponent.unitToSpawn = (UnitBlueprint)GetAsset(source.RANGE_unitToSpawn_id, source.RANGE_unitToSpawn_name, AssetType.UNIT);
                rangeComponent.numberOfObjects = source.RANGE_numberOfObjects;
                rangeComponent.maxProjectilesPerFrane = source.RANGE_maxProjectilesPerFrane;
                rangeComponent.spawnDelay = source.RANGE_spawnDelay;
                rangeComponent.delayPerSpawn = source.RANGE_delayPerSpawn;
                rangeComponent.spread = source.RANGE_spread;
                rangeComponent.projectileSpeedSpread = source.RANGE_projectileSpeedSpread;
                rangeComponent.extraSpreadInMelee = source.RANGE_extraSpreadInMelee;
                rangeComponent.extraCDInMelee = source.RANGE_extraCDInMelee;
                rangeComponent.randomX = source.RANGE_randomX;
                rangeComponent.randomY = source.RANGE_randomY;
                rangeComponent.randomZ = source.RANGE_randomZ;
                rangeComponent.randomPosition = source.RANGE_randomPosition;
                rangeComponent.positionOffset = source.RANGE_positionOffset;
                rangeComponent.characterForwardOffset = source.RANGE_characterForwardOffset;
                rangeComponent.clampRange = source.RANGE_clampRange;                
            }
            // Collision values are applied only if a CollisionWeapon already exists somewhere in
            // the clone's hierarchy.
            CollisionWeapon collisionComponent = weapon.GetComponentInChildren<CollisionWeapon>();
            if(collisionComponent != null)
            {
                collisionComponent.damage = source.damage;
                collisionComponent.screenShakeMultiplier = source.screenShakeMultiplier;
                collisionComponent.onImpactForce = source.onImpactForce;
                collisionComponent.ignoreTeamMates = source.ignoreTeamMates;
                collisionComponent.hitFasterAfterDealDamage = source.hitFasterAfterDealDamage;
            }

            return MC_DatabaseMaster._instance.GetItemGUID(weapon, AssetType.WEAPON);
        }

        private DatabaseID DeSerializeProjectile(MC_SerializedProjectile source, bool subAsset = false)
        {
            if (MCCreatorController._instance.DebugMode) Debug.Log("DESERIALIZING PROJECTILE " + source.m_name);

            // The projectile is a renamed clone, and everything below is written onto that clone.
            GameObject projectile = (GameObject)GetAssetClone(source.m_id, source.m_name, AssetType.PROJECTILE);

            projectile.transform.localScale = source.m_scale;

            // The clone's materials are registered with the database before the stored material
            // names are applied. A null name list keeps the clone's materials.
            MC_DatabaseMaster._instance.GetMatsAndAddIfNotAlreadyAdded(projectile);
            if (source.m_matList != null)
            MC_AssetHandler._instance.SetMaterialsByName(projectile, source.m_matList, AssetType.PROJECTILE);

            if (source.PROJHIT_EXISTS)
            {
                ProjectileHit hitComponent = projectile.GetComponentInChildren<ProjectileHit>();
                if(hitComponent == null)
                {
                    hitComponent = projectile.AddComponent<ProjectileHit>();
                }
                hitComponent.soundRef = source.PROJHIT_soundRef;
                hitComponent.setSpeedOnHit = source.PROJHIT_setSpeedOnHit;
                hitComponent.damage = source.PROJHIT_damage;
                hitComponent.force = source.PROJHIT_force;
                hitComponent.lowMassCap = source.PROJHIT_lowMassCap;
                hitComponent.shakeAmount = source.PROJHIT_shakeAmount;
                hitComponent.hitStop = source.PROJHIT_hitStop;
                hitComponent.blockPoweredNeeded = source.PROJHIT_blockPoweredNeeded;
                hitComponent.ignoreTeamMates = source.PROJHIT_ignoreTeamMates;
                hitComponent.alwaysHitTeamMates = source.PROJHIT_alwaysHitTeamMates;

                // Each on-hit spawn entry is rebuilt from an FX asset found by its stored name.
                // Its materials are registered, a GameObject clone is made, and the stored scale
                // and material names are applied. A stored list replaces the component's whole
                // objectsToSpawn array.
                if(source.PROJHIT_objectsToSpawnData != null)
                {
                    List<ObjectToSpawn> objectsToSpawnList = new List<ObjectToSpawn>();
                    for (int i = 0; i < source.PROJHIT_objectsToSpawnData.Length; i++)
                    {
                        MC_DatabaseMaster._instance.GetMatsAndAddIfNotAlreadyAdded((GameObject)MC_DatabaseMaster._instance.GetItemByName(source.PROJHIT_objectsToSpawnData[i].objectsToSpawn, AssetType.FX));
                        GameObject objectToSpawn = MC_DatabaseMaster._instance.CloneItemGameObject(MC_DatabaseMaster._instance.GetItemByName(source.PROJHIT_objectsToSpawnData[i].objectsToSpawn, AssetType.FX), AssetType.FX);
                        objectToSpawn.transform.localScale = source.PROJHIT_objectsToSpawnData[i].scale;
                        if (source.PROJHIT_objectsToSpawnData[i].matList != null)
                        MC_AssetHandler._instance.SetMaterialsByName(objectToSpawn, source.PROJHIT_objectsToSpawnData[i].matList, AssetType.FX);

                        ObjectToSpawn objectsToSpawn = new ObjectToSpawn();
                        objectsToSpawn.objectToSpawn = objectToSpawn;
                        objectsToSpawn.delay = source.PROJHIT_objectsToSpawnData[i].delay;
                        objectsToSpawn.destroy = source.PROJHIT_objectsToSpawnData[i].destroy;
                        objectsToSpawn.removeObjectsToSpawn = source.PROJHIT_objectsToSpawnData[i].removeObjectsToSpawn;
                        objectsToSpawn.childOfThis = source.PROJHIT_objectsToSpawnData[i].childOfThis;
                        objectsToSpawn.spawnRotation = source.PROJHIT_objectsToSpawnData[i].spawnRotation;

                        objectsToSpawnList.Add(objectsToSpawn);
                    }
                    hitComponent.objectsToSpawn = objectsToSpawnList.ToArray();
                }
                hitComponent.allowedHits = source.PROJHIT_allowedHits;
                hitComponent.allowRepeat = source.PROJHIT_allowRepeat;
                hitComponent.destroyOnHit = source.PROJHIT_destroyOnHit;
                hitComponent.moveToHitPoint = source.PROJHIT_moveToHitPoint;
            }

            if(source.MOVETRANS_EXISTS)
            {
                // MoveTransform is searched for across the hierarchy and added to the root only
                // when none is found.
                MoveTransform moveTransComponent = projectile.GetComponentInChildren<MoveTransform>();
                if(moveTransComponent == null)
                {
                    moveTransComponent = projectile.AddComponent<MoveTransform>();
                }
                moveTransComponent.worldImpulse = source.MOVETRANS_worldImpulse;
                moveTransComponent.selfImpulse = source.MOVETRANS_selfImpulse;
                moveTransComponent.velocity = source.MOVETRANS_velocity;
                moveTransComponent.gravity = source.MOVETRANS_gravity;
                moveTransComponent.drag = source.MOVETRANS_drag;
                moveTransComponent.randomVelocitySpread = source.MOVETRANS_randomVelocitySpread;
            }
            
            // The serializer sets SPAWNOBJ_EXISTS only when the root has a SpawnObject with an
            // object to spawn.
            if(source.SPAWNOBJ_EXISTS)
            {
                // Looks on the root only, matching where the serializer read the component.
                SpawnObject spawnObjComponent = projectile.GetComponent<SpawnObject>();
                if(spawnObjComponent == null)
                {
                    spawnObjComponent = projectile.AddComponent<SpawnObject>();
                }

                // Values are applied only when this SpawnObject already has an object to spawn.
                // That object is then replaced by a clone of the FX asset named in the record,
                // with the stored scale, materials and count.
                if(spawnObjComponent.objectToSpawn != null)
                {
                    MC_DatabaseMaster._instance.GetMatsAndAddIfNotAlreadyAdded((GameObject)MC_DatabaseMaster._instance.GetItemByName(source.SPAWNOBJ_ObjectToSpawn, AssetType.FX));
                    GameObject objToSpawn = MC_DatabaseMaster._instance.CloneItemGameObject(MC_DatabaseMaster._instance.GetItemByName(source.SPAWNOBJ_ObjectToSpawn, AssetType.FX), AssetType.FX);
                    objToSpawn.transform.localScale = source.SPAWNOBJ_scale;
                    if (source.SPAWNOBJ_matList != null)
                    MC_AssetHandler._instance.SetMaterialsByName(objToSpawn, source.SPAWNOBJ_matList, AssetType.FX);
                    spawnObjComponent.objectToSpawn = objToSpawn ;
                    spawnObjComponent.numberToSpawn = source.SPAWNOBJ_numberToSpawn;
                }
            }

            // The returned ID is the clone's own, as reported by the database after all changes.
            return MC_DatabaseMaster._instance.GetItemGUID(projectile, AssetType.PROJECTILE);
        }

        /// <summary>
        /// Resolves the source asset through GetAsset, clones it by the source's database ID
        /// through MC_AssetHandler, and renames the clone to the given name. The result is a new
        /// database item rather than the shared original.
        /// </summary>
        private object GetAssetClone(DatabaseID id, string name, AssetType type)
        {
            if (MCCreatorController._instance.DebugMode) Debug.Log("GET " + id +  " CLONE with NAME:" + name);
            object cloneAsset = null;
            object tempAsset = GetAsset(id, name, type);
            DatabaseID tempAssetID = MC_DatabaseMaster._instance.GetItemGUID(tempAsset, type);
            cloneAsset = MC_AssetHandler._instance.CloneAsset(tempAssetID, type);
            MC_DatabaseMaster._instance.SetItemName(cloneAsset, name, type);
            if (MCCreatorController._instance.DebugMode) Debug.Log("GOT CLONE - " + MC_DatabaseMaster._instance.GetDisplayNameFromItem(cloneAsset, type));
            return cloneAsset;
        }
        /// <summary>
        /// Resolves a stored reference to an existing asset without cloning it. A default ID
        /// returns null at once. Vanilla IDs are looked up by GUID; other IDs go through a name
        /// search filtered by m_ID, then fall back to GUID lookups with m_modID -1 and then -2.
        /// </summary>
        private object GetAsset(DatabaseID id, string name, AssetType type)
        {
            var oldModID = id;
            if (id == new DatabaseID()) return null;

            object gottenAsset = null;

            bool isVanilla = MC_DatabaseMaster._instance.IsVanilla(oldModID);

            if (MCCreatorController._instance.DebugMode) Debug.Log("GET " + type + " ASSET - " + name + " - " + oldModID + " Is Vanilla:" + isVanilla);

            if (isVanilla) gottenAsset = MC_DatabaseMaster._instance.GetItemByGUID(oldModID, type);
            else
            {
                if (MCCreatorController._instance.DebugMode) Debug.Log("Not Vanilla.. Searching..");
                // With false as the last argument, the result is used as a list of every item of
                // this type that has this name.
                List<object> itemsWithName = ((List<object>)MC_DatabaseMaster._instance.GetItemByName(name, type, false));

                if(MCCreatorController._instance.DebugMode) Debug.Log("Got Items With Name:" + itemsWithName.Count);
                if(MCCreatorController._instance.DebugMode) foreach (object ass in itemsWithName) Debug.Log("    - " + ass);

                //remove all other items with _modID != old modID (most blatant vanilla asset name case "player")
                for (int i = itemsWithName.Count - 1; i >= 0; i--)
                    if (MC_DatabaseMaster._instance.GetItemGUID(itemsWithName[i], type).m_ID != oldModID.m_ID) itemsWithName.RemoveAt(i);

                if(MCCreatorController._instance.DebugMode) Debug.Log("Items With Name (with different vanilla m_ID's removed) :" + itemsWithName.Count);
                if(MCCreatorController._instance.DebugMode) foreach (object ass in itemsWithName) Debug.Log("    - " + ass);

                //get first asset that's not vanilla
                foreach (object ass in itemsWithName)
                {
                    // Among items sharing the name and m_ID, the first non-vanilla one in list
                    // order wins.
                    DatabaseID guid = MC_DatabaseMaster._instance.GetItemGUID(ass, type);
                    if(!MC_DatabaseMaster._instance.IsVanilla(guid))
                    {
                        gottenAsset = ass;
                        break;
                    }
                }

                //nothing found so far, get vanilla
                if (gottenAsset == null)
                {
                    // Example: a stored m_ID of 12 whose name matches items with m_ID 12 and 30
                    // keeps only the m_ID 12 item. If that item is vanilla, no non-vanilla match
                    // exists, so m_ID 12 is tried with m_modID -1 and, failing that, with -2.
                    oldModID.m_modID = -1;
                    if (MCCreatorController._instance.DebugMode) Debug.Log("Found nothing so far, getting " + type + " with vanilla mod_ID " + oldModID);
                    gottenAsset = MC_DatabaseMaster._instance.GetItemByGUID(oldModID, type);
                }

                //nothing found so far, get modded
                if (gottenAsset == null)
                {
                    // Last fallback. If this lookup also fails, the method returns null.
                    oldModID.m_modID = -2;
                    if (MCCreatorController._instance.DebugMode) Debug.Log("Found nothing so far, getting " + type + " with modded mod_ID " + oldModID);
                    gottenAsset = MC_DatabaseMaster._instance.GetItemByGUID(oldModID, type);
                }
            }

            if (gottenAsset == null)
            {
                if (MCCreatorController._instance.DebugMode) Debug.Log("GOT NOTHING - Here's a list of all of them..");
                // PrintList runs on every failed lookup whatever DebugMode is; only the message
                // before it is gated.
                MC_DatabaseMaster._instance.PrintList(type);
            }
            if (MCCreatorController._instance.DebugMode) Debug.Log("GOT " + type + " " + MC_DatabaseMaster._instance.GetDisplayNameFromItem(gottenAsset, type));
            return gottenAsset;
        }
        private string GetChoppedString(string s)
        {
            // Returns the text after the last dot, so "A.B.FleeDistance" gives "FleeDistance".
            // With no dot, LastIndexOf gives -1, the start index becomes 0, and the whole string
            // is returned.
            return s.Substring(s.LastIndexOf(".") + 1);
        }
    }
}
