/*
 * Converts game assets (factions, unit blueprints, weapons and projectiles) into flat serialized
 * records, and rebuilds those records as new database clones. Serialize and DeSerialize switch on
 * AssetType and cast their argument to the matching type. Saving reads values off the live asset
 * and its child components. Loading clones a base asset found through GetAsset, then writes the
 * stored values back, adding components where a stored flag says one existed. References to other
 * assets are kept as a DatabaseID plus display name and resolved by GetAsset; unit references that
 * stay unresolved are handed to MC_UnitRefs instead of failing the load.
 */
using Landfall.TABS;
using Landfall.TABS.AI.Components.Modifiers;
using Landfall.TABS.AI.Components.Tags;
using GarneNo.Assets;
using GarneNo.Database;
using GarneNo.Helpers;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using UnityEngine;

namespace GarneNo
{
    /// <summary>
    /// Holds no state apart from the shared _instance. Every method reads or writes assets through
    /// the database and asset-handler singletons, so those must be set up before any call here.
    /// </summary>
    public class MC_ItemSerializer
    {
        /// <summary>
        /// Single shared instance. The class has no other fields, so the same instance serves any
        /// number of save and load calls.
        /// </summary>
        public static readonly MC_ItemSerializer _instance = new MC_ItemSerializer();

        /// <summary>
        /// The cast in each branch throws InvalidCastException if item is not the type that branch
        /// expects. Asset types outside the four handled ones return null rather than throwing.
        /// </summary>
        public object Serialize(object item, AssetType assetType)
        {
            switch (assetType)
            {
                case AssetType.FACTION:
                    return SerializeFaction((Faction)item);
                case AssetType.UNIT:
                    return SerializeBlueprint((UnitBlueprint)item);
                case AssetType.WEAPON:
                    return SerializeWeapon((GameObject)item);
                case AssetType.PROJECTILE:
                    return SerializeProjectile((GameObject)item);
                default:
                    return null;
            }
        }

        /// <summary>
        /// The serialized object must be the record type that Serialize produced for the same
        /// AssetType, or the cast throws. Each branch builds a fresh clone in the database and
        /// returns that clone's ID. An unhandled type returns default(DatabaseID), the same value
        /// GetAsset treats as no reference.
        /// </summary>
        public DatabaseID DeSerialize(object serializedObject, AssetType assetType)
        {
            switch (assetType)
            {
                case AssetType.FACTION:
                    return DeSerializeFaction((MC_SerializedFaction)serializedObject);
                case AssetType.UNIT:
                    return DeSerializeBlueprint((MC_SerializedUnitBlueprint)serializedObject);
                case AssetType.WEAPON:
                    return DeSerializeWeapon((MC_SerializedWeapon)serializedObject);
                case AssetType.PROJECTILE:
                    return DeSerializeProjectile((MC_SerializedProjectile)serializedObject);
                default:
                    return default(DatabaseID);
            }
        }

        /// <summary>
        /// Captures a faction's name, GUID, icon sprite name, index, auto-sort flag, RGBA color and
        /// unit list. Units are stored twice. m_units keys each unit by display name, and load
        /// resolves those entries by name. m_unitOrder is an ordered GUID list, which load uses to
        /// restore the order and to recover vanilla units left out of m_units.
        /// </summary>
        private MC_SerializedFaction SerializeFaction(Faction source)
        {
            MC_SerializedFaction sFaction = new MC_SerializedFaction();
            

            // The display name comes from the database rather than the faction object, and it is
            // the name DeSerializeFaction passes to GetAssetClone.
            sFaction.m_name = MC_DatabaseMaster._instance.GetDisplayNameFromItem(source, AssetType.FACTION);
            sFaction.m_id = source.Entity.GUID;
            // A faction without an icon stores an empty sprite name. DeSerializeFaction passes
            // that name straight to GetItemByName for the icon.
            sFaction.m_icon = source.Entity.SpriteIcon != null ? source.Entity.SpriteIcon.name : "";
            sFaction.m_index = source.index;
            sFaction.m_autoSortByCost = MC_AssetHandler_Faction.GetAutoSort(source);
            Color factionColor = MC_AssetHandler_Faction.GetFactionColor(source);
            // The color is flattened to a four-element array in r, g, b, a order.
            // DeSerializeFaction rebuilds it only when at least four values are present.
            sFaction.m_color = new float[] { factionColor.r, factionColor.g, factionColor.b, factionColor.a };

            // Auto-sort applies before capture so the order gets saved.
            if (sFaction.m_autoSortByCost) MC_AssetHandler_Faction._instance.SortByCost(source, false);

            // A null Units array leaves m_units and m_unitOrder null. DeSerializeFaction then
            // keeps the clone's own units and does not set the auto-sort flag.
            if (source.Units != null) {
                Dictionary<string, DatabaseID> unitsDict = new Dictionary<string, DatabaseID>();
                List<DatabaseID> unitOrder = new List<DatabaseID>();
                for (int i = 0; i < source.Units.Length; i++) {
                    DatabaseID id = source.Units[i].Entity.GUID;
                    // m_units is keyed by display name. If two units share a name, the entry goes
                    // to a non-vanilla unit, which load can only find by name. A vanilla unit left
                    // out is found on load by its GUID in m_unitOrder.
                    string unitName = MC_DatabaseMaster._instance.GetDisplayNameFromGUID(id, AssetType.UNIT);
                    // Example: a vanilla 'Knight' followed by a non-vanilla 'Knight'. The first
                    // adds the key and the second replaces it. In the reverse order, the
                    // non-vanilla one is added and the vanilla one is skipped, because the key
                    // exists and the unit is vanilla. Either way, m_units ends up holding the
                    // non-vanilla ID, while both IDs are in unitOrder.
                    if (!unitsDict.ContainsKey(unitName) || !MC_DatabaseMaster._instance.IsVanilla(id)) unitsDict[unitName] = id;
                    // Every unit goes into the order list, including the ones that unitsDict
                    // dropped.
                    unitOrder.Add(id);
                }
                sFaction.m_units = unitsDict;
                sFaction.m_unitOrder = unitOrder;
            }

            return sFaction;
        }

        /// <summary>
        /// Copies a unit blueprint into a flat record: body part scales, stats, movement and
        /// targeting type names, both weapons with their hold transforms, rider and mount links,
        /// props with rotations and materials, ability names, and whatever MC_UnitPowerStore and
        /// MC_UnitEditorExtras collect. Other assets are referenced by DatabaseID and display name,
        /// so that DeSerializeBlueprint can resolve them through GetAsset.
        /// </summary>
        private MC_SerializedUnitBlueprint SerializeBlueprint(UnitBlueprint source)
        {
            MC_SerializedUnitBlueprint sUnit = new MC_SerializedUnitBlueprint();

            if (MCCreatorController._instance.DebugMode) MC_Log.Info("SERIALIZE UNIT BLUEPRINT " + source.name);
            

            sUnit.m_name = MC_DatabaseMaster._instance.GetDisplayNameFromItem(source, AssetType.UNIT);
            sUnit.m_id = source.Entity.GUID;
            sUnit.m_icon = source.Entity.SpriteIcon != null ? source.Entity.SpriteIcon.name : "";
            
            if (MCCreatorController._instance.DebugMode) 
                MC_Log.Info("SERIALIZE name:" + sUnit.m_name + " id:" + sUnit.m_id + " icon:" + sUnit.m_icon);


            // UNIT BASE
            if (MCCreatorController._instance.DebugMode) MC_Log.Info("SERIALIZING UNIT UNITBASE..");
            // Without a UnitBase, m_unitBase stays at its default and no eye or material data is
            // written.
            if (source.UnitBase != null)
            {
                // The unit base is identified by the GUID of its Unit component. Its material
                // names are kept so that load can reapply them to a fresh clone.
                sUnit.m_unitBase = source.UnitBase.GetComponent<Unit>().Entity.GUID;
                sUnit.m_unitBase_matList = MC_AssetHandler._instance.GetMaterialNamesList(source.UnitBase, AssetType.UNITBASE);
                EyeSpawner eyeSpawnLook = source.UnitBase.GetComponentInChildren<EyeSpawner>();
                // Eyes count as present only if the EyeSpawner, its eyeObject and the first eye
                // set's object all exist. Size and offset are read from the first child of
                // eyeObject only, and DeSerializeBlueprint writes those two values to every child
                // of eyeObject.
                if (eyeSpawnLook != null && eyeSpawnLook.eyeObject != null && eyeSpawnLook.eyeSets != null && eyeSpawnLook.eyeSets.Length > 0 && eyeSpawnLook.eyeSets[0].obj != null) {
                    sUnit.m_unitBase_HASEYES = true;
                    sUnit.m_unitBase_eyesMatList = MC_AssetHandler._instance.GetMaterialNamesList(source.UnitBase.GetComponentInChildren<EyeSpawner>().eyeObject, AssetType.GOOGLYEYES);
                    sUnit.m_unitBase_eyeSize = source.UnitBase.GetComponentInChildren<EyeSpawner>().eyeObject.transform.GetChild(0).localScale;
                    sUnit.m_unitBase_eyeOffset = source.UnitBase.GetComponentInChildren<EyeSpawner>().eyeObject.transform.GetChild(0).localPosition;
                } else {
                    sUnit.m_unitBase_HASEYES = false;
                }
            }


            // -------------- UNIT PARAMS

            DataHandler unitParams;
            if (MCCreatorController._instance.DebugMode) MC_Log.Info("SERIALIZING UNIT PARAMS..");
            // Only the left-side limbs are read, plus head, torso and hip. DeSerializeBlueprint
            // applies each left value to the matching right part as well, so both sides load with
            // the same scale.
            unitParams = source.UnitBase != null ? source.UnitBase.GetComponentInChildren<DataHandler>() : null;
            if(unitParams != null)
            {
                // A missing body part transform is stored as Vector3.zero rather than being left
                // out.
                sUnit.m_chubby_head = unitParams.head == null ? Vector3.zero : unitParams.head.localScale;
                sUnit.m_chubby_chest = unitParams.torso == null ? Vector3.zero : unitParams.torso.localScale;
                sUnit.m_chubby_hips = unitParams.hip == null ? Vector3.zero : unitParams.hip.transform.localScale;
                sUnit.m_chubby_upperLeg = unitParams.legLeft == null ? Vector3.zero : unitParams.legLeft.localScale;
                // footLeft fills m_chubby_lowerLeg and, two lines down, leftHand fills
                // m_chubby_foreArm. DeSerializeBlueprint writes these fields back to
                // footLeft/footRight and leftHand/rightHand, so the pairing must match on both
                // sides.
                sUnit.m_chubby_lowerLeg = unitParams.footLeft == null ? Vector3.zero : unitParams.footLeft.localScale;
                sUnit.m_chubby_upperArm = unitParams.leftArm == null ? Vector3.zero : unitParams.leftArm.localScale;
                sUnit.m_chubby_foreArm = unitParams.leftHand == null ? Vector3.zero : unitParams.leftHand.localScale;
            }
            else
            {
                // Logged as a warning only; every remaining field below is still saved.
                Debug.LogWarning("UC++ : " + sUnit.m_name + " has no unit base; saving it without body sizes.");
            }

            sUnit.m_sizeMultiplier = source.sizeMultiplier;
            sUnit.m_minSizeRandom = source.minSizeRandom;
            sUnit.m_maxSizeRandom = source.maxSizeRandom;
            sUnit.m_massMultiplier = source.massMultiplier;
            sUnit.m_health = source.health;
            sUnit.vocalRef = source.VocalRef;
            sUnit.deathRef = source.DeathRef;

            // Movement components are stored as short type names. On load, only the four names in
            // DeSerializeBlueprint's switch are rebuilt, and any other name is dropped without a
            // message.
            if(source.MovementComponents != null)
            {
                List<string> mvTypesList = new List<string>();
                for(int i= 0; i < source.MovementComponents.Count; i++)
                {
                    mvTypesList.Add(GetChoppedString(source.MovementComponents[i].ToString()));
                }
                sUnit.m_movementTypes = mvTypesList.ToArray();
            }

            sUnit.m_movementSpeedMuiltiplier = source.movementSpeedMuiltiplier;
            sUnit.m_animationMultiplier = source.animationMultiplier;
            sUnit.m_stepMultiplier = source.stepMultiplier;
            sUnit.m_balanceMultiplier = source.balanceMultiplier;
            sUnit.m_balanceForceMultiplier = source.balanceForceMultiplier;
            sUnit.m_armLimitMultiplier = source.ArmLimitMultiplier;
            sUnit.m_neckLimitMultiplier = source.neckLimitMultiplier;
            sUnit.m_dragMultiplier = source.dragMultiplier;
            sUnit.m_turnSpeed = source.turnSpeed;
            sUnit.m_holdingWithTwoHands = source.holdinigWithTwoHands;
            sUnit.m_weaponSeparation = source.weaponSeparation;
            // The attack speed and damage multipliers are read by reflection from private instance
            // fields, looked up by exact name. These strings must match the field names declared
            // in UnitBlueprint, and DeSerializeBlueprint sets the same two names.
            sUnit.m_attackSpeedMultiplier = (float)source.GetType().GetField("_attackSpeedMultiplier", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(source);
            sUnit.m_damageMultiplier = (float)source.GetType().GetField("_damageMultiplaier", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(source);
            // Stored as the short type name, e.g. 'FriendlyLeastHealthTargeting'.
            // DeSerializeBlueprint recognises four such names; for any other name it keeps the
            // clone's existing targeting component.
            sUnit.m_targetingType = GetChoppedString(source.TargetingComponent.ToString());


            // WEAPONS

            if (MCCreatorController._instance.DebugMode) MC_Log.Info("SERIALIZING UNIT WEAPONS..");
            // Both the GUID and the display name are stored, because GetAsset finds vanilla
            // weapons by GUID but non-vanilla ones by name, filtered by the GUID's m_ID.
            if (source.RightWeapon != null)
            {
                sUnit.m_rightWeapon_id = MC_DatabaseMaster._instance.GetItemGUID(source.RightWeapon, AssetType.WEAPON);
                sUnit.m_rightWeapon_name = MC_DatabaseMaster._instance.GetDisplayNameFromItem(source.RightWeapon, AssetType.WEAPON);
                // The Holdable check uses Unity's implicit bool conversion. Without a Holdable,
                // the relative position stays at its default value.
                if(source.RightWeapon.GetComponentInChildren<Holdable>())
                {
                    sUnit.m_rightWeapon_relPos = source.RightWeapon.GetComponentInChildren<Holdable>().holdableData.relativePosition;
                }
                sUnit.m_rightWeapon_localScale = source.RightWeapon.transform.localScale;
                sUnit.m_rightWeapon_localEuler = source.RightWeapon.transform.localEulerAngles;
            }
            else
            {
                // An empty hand is stored as default(DatabaseID), which DeSerializeBlueprint reads
                // as an instruction to clear that hand.
                sUnit.m_rightWeapon_id = default(DatabaseID);
            }
            if (source.LeftWeapon != null)
            {
                sUnit.m_leftWeapon_id = MC_DatabaseMaster._instance.GetItemGUID(source.LeftWeapon, AssetType.WEAPON);
                sUnit.m_leftWeapon_name = MC_DatabaseMaster._instance.GetDisplayNameFromItem(source.LeftWeapon, AssetType.WEAPON);
                if (source.LeftWeapon.GetComponentInChildren<Holdable>())
                {
                    sUnit.m_leftWeapon_relPos = source.LeftWeapon.GetComponentInChildren<Holdable>().holdableData.relativePosition;
                }
                sUnit.m_leftWeapon_localEuler = source.LeftWeapon.transform.localEulerAngles;
                sUnit.m_leftWeapon_localScale = source.LeftWeapon.transform.localScale;
            }
            else
            {
                sUnit.m_leftWeapon_id = default(DatabaseID);
            }
            // The weapon data objects are assigned to the record as they are, not rebuilt field by
            // field.
            sUnit.m_rightWeaponData = source.RightWeaponData;
            sUnit.m_leftWeaponData = source.LeftWeaponData;


            // RIDER DATA

            if (MCCreatorController._instance.DebugMode) MC_Log.Info("SERIALIZING UNIT RIDERS AND MOUNT..");

            // Rider i is paired with the i-th MountPos found under the unit base, and that
            // MountPos's joint and drop settings are saved alongside the rider.
            if (MC_AssetHandler_Unit._instance.GetRiderCount(source) > 0)
            {
                List<MC_RiderMountData> ridersData = new List<MC_RiderMountData>();
                MountPos[] mounts = source.UnitBase != null ? source.UnitBase.GetComponentsInChildren<MountPos>() : new MountPos[0];
                for (int i = 0; i < MC_AssetHandler_Unit._instance.GetRiderCount(source); i++)
                {
                    UnitBlueprint rider = MC_AssetHandler_Unit._instance.GetRider(source, i);
                    MC_RiderMountData riderData = new MC_RiderMountData();
                    // When the rider slot is empty, MC_UnitRefs.SavedRider is asked for an ID and
                    // name kept for slot i; DeSerializeBlueprint hands riders it cannot resolve to
                    // WaitRider. If such a pair exists, it is saved in place of the empty rider.
                    if (rider == null && MC_UnitRefs.SavedRider(source, i, out DatabaseID savedId, out string savedName))
                    {
                        riderData.RiderID = savedId;
                        riderData.RiderName = savedName;
                    }
                    else
                    {
                        riderData.RiderID = MC_DatabaseMaster._instance.GetItemGUID(rider, AssetType.UNIT);
                        riderData.RiderName = MC_DatabaseMaster._instance.GetDisplayNameFromItem(rider, AssetType.UNIT);
                    }
                    // Riders beyond the number of MountPos components are saved with only their ID
                    // and name, leaving position and joint fields at their defaults.
                    // DeSerializeBlueprint creates extra mount points for them on load.
                    if (i >= mounts.Length) { ridersData.Add(riderData); continue; }
                    riderData.PositionOffset = mounts[i].transform.localPosition;
                    Quaternion rot = mounts[i].transform.localRotation;
                    // Rotation is saved as Euler angles and turned back into a quaternion on load.
                    riderData.Rotation = rot.eulerAngles;
                    riderData.neverLetGo = mounts[i].neverLetGo;
                    riderData.letGoAngle = mounts[i].letGoAngle;
                    riderData.jointStrength = mounts[i].jointStrength;
                    riderData.angularJointStrength = mounts[i].angularJointStrength;
                    riderData.angles = mounts[i].angles;
                    riderData.breakForce = mounts[i].breakForce;
                    riderData.dropMountWithinRange = mounts[i].dropMountWithinRange;
                    riderData.upwardsDropForce = mounts[i].upwardsDropForce;
                    riderData.forwardDropForce = mounts[i].forwardDropForce;
                    riderData.upwardDismountForce = mounts[i].upwardDismountForce;
                    riderData.forwardDismountForce = mounts[i].forwardDismountForce;
                    ridersData.Add(riderData);
                }

                sUnit.m_riders = ridersData.ToArray();
            }
            
            // A null Mount falls back to a mount ID that MC_UnitRefs holds for this blueprint;
            // DeSerializeBlueprint registers unresolved mounts with WaitMount. If neither exists,
            // m_mount stays default.
            if(source.Mount != null) {
                sUnit.m_mount = source.Mount.Entity.GUID;
            } else if (MC_UnitRefs.SavedMount(source, out DatabaseID savedMountId)) {
                sUnit.m_mount = savedMountId;
            }


            if (MCCreatorController._instance.DebugMode) MC_Log.Info("SERIALIZING UNIT PROPS..");
            // Props are pruned before reading, so every entry in m_props can be read below. The
            // four arrays built from it are parallel by index, and DeSerializeBlueprint relies on
            // that when pairing IDs with rotations and material lists.
            MC_AssetHandler_Unit.PruneMissingProps(source);
            if(source.m_props != null)
            {
                int propCount = source.m_props.Length;
                sUnit.m_props = new DatabaseID[propCount];
                sUnit.m_propNames = new string[propCount];
                sUnit.m_propRots = new Vector3[propCount];
                sUnit.m_props_matLists = new string[propCount][];

                for (int i = 0; i < propCount; i++)
                {
                    sUnit.m_propNames[i] = source.m_props[i].name;
                    PropItem propItm = source.m_props[i].GetComponent<PropItem>();
                    // A prop without a PropItem is stored with a default ID next to its GameObject
                    // name. GetAsset returns null for a default ID, so on load such a prop is
                    // logged and left out.
                    sUnit.m_props[i] = propItm != null ? propItm.Entity.GUID : default(DatabaseID);
                    MC_SetRot setRot = source.m_props[i].GetComponent<MC_SetRot>();
                    sUnit.m_propRots[i] = setRot != null ? setRot.Rotation : Vector3.zero;
                    sUnit.m_props_matLists[i] = MC_AssetHandler._instance.GetMaterialNamesList(source.m_props[i], AssetType.PROP);
                }
            }

            // m_propData is stored whole and indexed like m_props. Load slices it down if any prop
            // cannot be found.
            sUnit.m_propData = source.m_propData;


            //unit abilities

            if(source.objectsToSpawnAsChildren != null)
            {
                // Abilities are stored by GameObject name only, skipping null entries. On load
                // they are looked up again by name through MC_Abilities.FindAbility.
                List<string> abilityNames = new List<string>();
                foreach(GameObject go in source.objectsToSpawnAsChildren)
                {
                    if (go != null) abilityNames.Add(go.name);
                }
                sUnit.m_abilityNames = abilityNames.ToArray();
                // Overrides are collected only when the unit has an ability array. This matches
                // load, which applies them only when m_abilityNames is present.
                sUnit.m_abilityOverrides = MC_Abilities.CollectOverrides(source);

            }
            // Powers and editor extras are gathered last. DeSerializeBlueprint also applies them
            // last, after riders, props and abilities are in place.
            sUnit.m_powers = MC_UnitPowerStore.Collect(source);

            MC_UnitEditorExtras.Save(source, sUnit);

            if (MCCreatorController._instance.DebugMode) MC_Log.Info("SERIALIZING UNIT COMPLETE.");

            return sUnit;
        }

        /// <summary>
        /// Stores a weapon's scale and materials, and the settings of its Weapon, MeleeWeapon,
        /// RangeWeapon and CollisionWeapon components. It also stores trail, muzzle and hit-effect
        /// data, plus the MC_MeleeKit and MC_SoundExtras collections. Each optional part gets an
        /// EXISTS or ENABLED flag, which DeSerializeWeapon checks before adding or changing that
        /// part on the clone.
        /// </summary>
        private MC_SerializedWeapon SerializeWeapon(GameObject source)
        {
            MC_SerializedWeapon sSource = new MC_SerializedWeapon();
            sSource.m_name = MC_DatabaseMaster._instance.GetDisplayNameFromItem(source, AssetType.WEAPON);
            sSource.m_id = MC_DatabaseMaster._instance.GetItemGUID(source, AssetType.WEAPON);
            sSource.m_scale = source.transform.localScale;
            sSource.m_matList = MC_AssetHandler._instance.GetMaterialNamesList(source, AssetType.WEAPON);

            // Components are found with GetComponentInChildren throughout, so the first match in
            // hierarchy order is the one that gets saved.
            Weapon weaponLook = source.GetComponentInChildren<Weapon>();
            sSource.WEAPON_internalCooldown = weaponLook.internalCooldown;
            sSource.WEAPON_randomCooldown = weaponLook.randomCooldown;
            sSource.WEAPON_maxRange = weaponLook.maxRange;
            sSource.WEAPON_maxAngle = weaponLook.maxAngle;
            sSource.WEAPON_useTargetingWhenPossessed = weaponLook.useTargetingWhenPossessed;

            MeleeWeapon meleeLook = source.GetComponentInChildren<MeleeWeapon>();

            if (meleeLook != null)
            {
                sSource.MELEE_ENABLED = true;
                sSource.MELEE_soundDelay = meleeLook.soundDelay;
                sSource.MELEE_canDealDamageOutSideOfSwing = meleeLook.canDealDamageOutSideOfSwing;
                sSource.MELEE_soundRef = meleeLook.SoundRef;
                sSource.MELEE_curveForce = meleeLook.curveForce;
                // The collision sound is searched under the MeleeWeapon's object and recorded only
                // for melee weapons. DeSerializeWeapon likewise restores it only inside its melee
                // branch.
                CollisionSound meleeSoundLook = meleeLook.GetComponentInChildren<CollisionSound>();
                if (meleeSoundLook != null) {
                    sSource.COLSOUND_soundEffectRef = meleeSoundLook.SoundEffectRef;
                    sSource.COLSOUND_onlySoundOnRig = meleeSoundLook.onlySoundOnRig;
                }
            }

            TrailRenderer trail = MC_WeaponFx.GetTrail(source);
            if (trail != null)
            {
                sSource.TRAIL_EXISTS = true;
                sSource.TRAIL_width = trail.widthMultiplier;
                sSource.TRAIL_time = trail.time;
                sSource.TRAIL_color = MC_WeaponFx.TrailColor(trail);
                sSource.TRAIL_alpha = trail.startColor.a;
                // The trail's local position is saved as its tip. The color from TrailColor and
                // the start alpha are stored separately, so load can pass both to
                // MC_WeaponFx.SetTrailColor.
                sSource.TRAIL_tip = trail.transform.localPosition;
            }

            MC_MuzzleFx muzzle = MC_WeaponFx.GetMuzzle(source);
            if (muzzle != null)
            {
                sSource.MUZZLE_EXISTS = true;
                sSource.MUZZLE_fx = muzzle.fx != null ? muzzle.fx.name : "";
                // Stored shifted up by one: a particleID of -1 becomes slot 0 and a particleID of
                // 2 becomes slot 3. DeSerializeWeapon subtracts one again.
                sSource.MUZZLE_particleSlot = muzzle.particleID + 1;   // 0 means none
                sSource.MUZZLE_scale = muzzle.scale;
            }

            // The true argument includes inactive children, so a hit effect on a disabled object
            // is still saved. The effect is recorded only when it has an objectToSpawn.
            MeleeWeaponSpawn hitFxLook = source.GetComponentInChildren<MeleeWeaponSpawn>(true);
            if (hitFxLook != null && hitFxLook.objectToSpawn != null) {
                sSource.HITFX_EXISTS = true;
                sSource.HITFX_objectToSpawn = hitFxLook.objectToSpawn.name;
                sSource.HITFX_scale = hitFxLook.objectToSpawn.transform.localScale;
                sSource.HITFX_matList = MC_AssetHandler._instance.GetMaterialNamesList(hitFxLook.objectToSpawn, AssetType.FX);
                sSource.HITFX_cd = hitFxLook.cd;
                // The pos and rot enums are stored as ints and cast back to MeleeWeaponSpawn.Pos
                // and Rot on load, so the member order of those enums must stay fixed.
                sSource.HITFX_pos = (int)hitFxLook.pos;
                sSource.HITFX_rot = (int)hitFxLook.rot;
                sSource.HITFX_STYLE = MC_HitFxStyle.Collect(source);
            }

            sSource.MELEEKIT = MC_MeleeKit.Collect(source);
            sSource.SOUNDEXTRA = MC_SoundExtras.Collect(source);

            RangeWeapon rangeLook = source.GetComponentInChildren<RangeWeapon>();

            // Range settings are written only when a RangeWeapon exists. RANGE_ENABLED then makes
            // DeSerializeWeapon add a ShootPosition and a RangeWeapon if the clone lacks them.
            if (rangeLook != null)
            {
                sSource.RANGE_ENABLED = true;
                sSource.RANGE_charge = rangeLook.charge;
                sSource.RANGE_shootRecoil = rangeLook.shootRecoil;
                sSource.RANGE_torsoRecoil = rangeLook.torsoRecoil;
                sSource.RANGE_soundDelay = rangeLook.soundDelay;
                sSource.RANGE_soundRef = rangeLook.SoundRef;
                if (rangeLook.ObjectToSpawn != null)
                {
                    // The projectile is referenced by GUID and name rather than embedded, so it
                    // must exist in the database as its own asset when the weapon loads.
                    sSource.RANGE_ObjectToSpawn_id = MC_DatabaseMaster._instance.GetItemGUID(rangeLook.ObjectToSpawn, AssetType.PROJECTILE);
                    sSource.RANGE_ObjectToSpawn_name = MC_DatabaseMaster._instance.GetDisplayNameFromItem(rangeLook.ObjectToSpawn, AssetType.PROJECTILE);
                }
                // A unit to spawn is saved by GUID and display name. When none is set, a reference
                // held by MC_UnitRefs for this RangeWeapon is saved instead; DeSerializeWeapon
                // registers unresolved spawn units with WaitSpawn.
                if (rangeLook.unitToSpawn != null)
                {
                    sSource.RANGE_unitToSpawn_id = MC_DatabaseMaster._instance.GetItemGUID(rangeLook.unitToSpawn, AssetType.UNIT);
                    sSource.RANGE_unitToSpawn_name = MC_DatabaseMaster._instance.GetDisplayNameFromItem(rangeLook.unitToSpawn, AssetType.UNIT);
                }
                else if (MC_UnitRefs.SavedSpawn(rangeLook, out DatabaseID savedSpawnId, out string savedSpawnName))
                {
                    sSource.RANGE_unitToSpawn_id = savedSpawnId;
                    sSource.RANGE_unitToSpawn_name = savedSpawnName;
                }
                sSource.RANGE_numberOfObjects = rangeLook.numberOfObjects;
                sSource.RANGE_maxProjectilesPerFrane = rangeLook.maxProjectilesPerFrane;
                sSource.RANGE_spawnDelay = rangeLook.spawnDelay;
                sSource.RANGE_delayPerSpawn = rangeLook.delayPerSpawn;
                sSource.RANGE_spread = rangeLook.spread;
                sSource.RANGE_projectileSpeedSpread = rangeLook.projectileSpeedSpread;
                sSource.RANGE_extraSpreadInMelee = rangeLook.extraSpreadInMelee;
                sSource.RANGE_extraCDInMelee = rangeLook.extraCDInMelee;
                sSource.RANGE_randomX = rangeLook.randomX;
                sSource.RANGE_randomY = rangeLook.randomY;
                sSource.RANGE_randomZ = rangeLook.randomZ;
                sSource.RANGE_randomPosition = rangeLook.randomPosition;
                sSource.RANGE_positionOffset = rangeLook.positionOffset;
                sSource.RANGE_characterForwardOffset = rangeLook.characterForwardOffset;
                sSource.RANGE_clampRange = rangeLook.clampRange;

                // Magazine / reload
                sSource.RANGE_HASMAG = true;
                // RANGE_HASMAG is always set true here, so every ranged weapon saved by this
                // method carries magazine values that DeSerializeWeapon applies.
                sSource.RANGE_magSize = rangeLook.magSize;
                sSource.RANGE_reloadTime = rangeLook.reloadTime;
                sSource.RANGE_useSpawnDelayForEveryShot = rangeLook.useSpawnDelayForEveryShot;
            }

            // Damage and impact values come from CollisionWeapon. A weapon without one leaves
            // these fields at their defaults, and load writes them only onto a CollisionWeapon the
            // clone already has.
            CollisionWeapon collisionLook = source.GetComponentInChildren<CollisionWeapon>();
            if (collisionLook != null)
            {
                sSource.damage = collisionLook.damage;
                sSource.screenShakeMultiplier = collisionLook.screenShakeMultiplier;
                sSource.onImpactForce = collisionLook.onImpactForce;
                sSource.ignoreTeamMates = collisionLook.ignoreTeamMates;
                sSource.hitFasterAfterDealDamage = collisionLook.hitFasterAfterDealDamage;
            }

            return sSource;
        }

        /// <summary>
        /// Stores a projectile's name, the display name of its m_modID -1 counterpart, scale and
        /// materials. It also stores the settings of ProjectileHit (including each object it
        /// spawns), MoveTransform and SpawnObject, plus the MC_ProjectileBehaviours and
        /// MC_SoundExtras collections. A null source yields null, which Serialize passes on
        /// unchanged.
        /// </summary>
        private MC_SerializedProjectile SerializeProjectile(GameObject source)
        {
            if (source == null) return null;
            if (MCCreatorController._instance.DebugMode) MC_Log.Info("SERIALIZE PROJECTILE " + source);

            MC_SerializedProjectile sSource = new MC_SerializedProjectile();
            sSource.m_name = MC_DatabaseMaster._instance.GetDisplayNameFromItem(source, AssetType.PROJECTILE);

            DatabaseID projId = MC_DatabaseMaster._instance.GetItemGUID(source, AssetType.PROJECTILE);
            // The GUID's m_modID is set to -1 so the display name can be looked up under that mod
            // ID. The result is kept as m_vanilla_name.
            projId.m_modID = -1;
            sSource.m_vanilla_name = MC_DatabaseMaster._instance.GetDisplayNameFromGUID(projId, AssetType.PROJECTILE);

            // m_id is fetched again from the database instead of reusing projId, whose m_modID was
            // changed above.
            sSource.m_id = MC_DatabaseMaster._instance.GetItemGUID(source, AssetType.PROJECTILE);
            sSource.m_scale = source.transform.localScale;
            if (MCCreatorController._instance.DebugMode) MC_Log.Info("SERIALIZE PROJECTILE Getting mat list..");
            sSource.m_matList = MC_AssetHandler._instance.GetMaterialNamesList(source, AssetType.PROJECTILE);
            if (MCCreatorController._instance.DebugMode) MC_Log.Info("SERIALIZE PROJECTILE Got mat list - " + sSource.m_matList.Length.ToString());



            ProjectileHit projectileHitLook = source.GetComponentInChildren<ProjectileHit>();
            if(projectileHitLook != null)
            {
                sSource.PROJHIT_EXISTS = true;
                sSource.PROJHIT_soundRef = projectileHitLook.SoundRef;
                sSource.PROJHIT_setSpeedOnHit = projectileHitLook.setSpeedOnHit;
                sSource.PROJHIT_damage = projectileHitLook.damage;
                sSource.PROJHIT_force = projectileHitLook.force;
                sSource.PROJHIT_lowMassCap = projectileHitLook.lowMassCap;
                sSource.PROJHIT_shakeAmount = projectileHitLook.shakeAmount;
                sSource.PROJHIT_hitStop = projectileHitLook.hitStop;
                sSource.PROJHIT_blockPoweredNeeded = projectileHitLook.blockPoweredNeeded;
                sSource.PROJHIT_ignoreTeamMates = projectileHitLook.ignoreTeamMates;
                sSource.PROJHIT_alwaysHitTeamMates = projectileHitLook.alwaysHitTeamMates;

                // Each spawn entry is flattened into a ProjectileObjectToSpawnData. It holds the
                // spawned object's name and scale, its explosion's damage, radius and force if
                // MC_ProjectileBehaviours.ExplosionOf finds one, and the timing, destroy and
                // parenting flags.
                if (projectileHitLook.objectsToSpawn != null)
                {
                    List<ProjectileObjectToSpawnData> otsDatas = new List<ProjectileObjectToSpawnData>();

                    for (int i = 0; i < projectileHitLook.objectsToSpawn.Length; i++)
                    {
                        ProjectileObjectToSpawnData ots = new ProjectileObjectToSpawnData();

                        GameObject objToSpawn = projectileHitLook.objectsToSpawn[i].objectToSpawn;
                        // An entry with no object stores an empty name and a scale of one. On load
                        // no effect is looked up for it, and the entry survives only if it has a
                        // particle.
                        ots.objectsToSpawn = objToSpawn != null ? objToSpawn.name : "";
                        ots.scale = objToSpawn != null ? objToSpawn.transform.localScale : Vector3.one;
                        // Uses the same +1 shift as the muzzle, so a particleID of -1 is saved as
                        // slot 0.
                        ots.particleSlot = projectileHitLook.objectsToSpawn[i].particleID + 1;   // 0 means none
                        ots.spawnOnce = projectileHitLook.objectsToSpawn[i].spawnOnce;
                        Explosion oex = MC_ProjectileBehaviours.ExplosionOf(objToSpawn);
                        if (oex != null) {
                            ots.hasExplosion = true;
                            ots.explosionDamage = oex.damage;
                            ots.explosionRadius = oex.radius;
                            ots.explosionForce = oex.force;
                        }

                        ots.delay = projectileHitLook.objectsToSpawn[i].delay;
                        ots.destroy = projectileHitLook.objectsToSpawn[i].destroy;
                        ots.removeObjectsToSpawn = projectileHitLook.objectsToSpawn[i].removeObjectsToSpawn;
                        ots.childOfThis = projectileHitLook.objectsToSpawn[i].childOfThis;
                        ots.spawnRotation = projectileHitLook.objectsToSpawn[i].spawnRotation;
                        if (MCCreatorController._instance.DebugMode) MC_Log.Info("SERIALIZE PROJECTILE - Getting ProjectileHit ObjectToSpawn[" + i.ToString() + "] MATLIST..");
                        // matList stays null for an entry without an object; DeSerializeProjectile
                        // checks for null before applying materials.
                        ots.matList = objToSpawn != null ? MC_AssetHandler._instance.GetMaterialNamesList(objToSpawn, AssetType.FX) : null;
                        if (MCCreatorController._instance.DebugMode) MC_Log.Info("SERIALIZE PROJECTILE - Got ProjectileHit ObjectToSpawn[" + i.ToString() + "] MATLIST - " + ots.matList?.ToString());

                        otsDatas.Add(ots);
                    }

                    sSource.PROJHIT_objectsToSpawnData = otsDatas.ToArray();
                }

                sSource.PROJHIT_allowedHits = projectileHitLook.allowedHits;
                sSource.PROJHIT_allowRepeat = projectileHitLook.allowRepeat;
                sSource.PROJHIT_destroyOnHit = projectileHitLook.destroyOnHit;
                sSource.PROJHIT_moveToHitPoint = projectileHitLook.moveToHitPoint;
            }

            // Movement values are saved only when a MoveTransform exists. MOVETRANS_EXISTS lets
            // load add one to a clone that lacks it.
            MoveTransform moveTransformLook = source.GetComponentInChildren<MoveTransform>();
            if(moveTransformLook != null)
            {
                sSource.MOVETRANS_EXISTS = true;
                sSource.MOVETRANS_worldImpulse = moveTransformLook.worldImpulse;
                sSource.MOVETRANS_selfImpulse = moveTransformLook.selfImpulse;
                sSource.MOVETRANS_velocity = moveTransformLook.velocity;
                sSource.MOVETRANS_gravity = moveTransformLook.gravity;
                sSource.MOVETRANS_drag = moveTransformLook.drag;
                sSource.MOVETRANS_randomVelocitySpread = moveTransformLook.randomVelocitySpread;
            }

            // SpawnObject is read from the root object only, not from children, and
            // DeSerializeProjectile also looks for it on the root. It counts as present only when
            // it has an objectToSpawn.
            SpawnObject spawnObjectLook = source.GetComponent<SpawnObject>();

            if (spawnObjectLook != null && spawnObjectLook.objectToSpawn != null)
            {
                sSource.SPAWNOBJ_EXISTS = true;
                sSource.SPAWNOBJ_ObjectToSpawn = spawnObjectLook.objectToSpawn.name;
                sSource.SPAWNOBJ_matList = MC_AssetHandler._instance.GetMaterialNamesList(spawnObjectLook.objectToSpawn, AssetType.FX);
                sSource.SPAWNOBJ_numberToSpawn = spawnObjectLook.numberToSpawn;
                sSource.SPAWNOBJ_scale = spawnObjectLook.objectToSpawn.transform.localScale;
            }

            sSource.m_behaviours = MC_ProjectileBehaviours.Collect(source);
            sSource.SOUNDEXTRA = MC_SoundExtras.Collect(source);

            if (MCCreatorController._instance.DebugMode) MC_Log.Info("SERIALIZE PROJECTILE COMPLETE");
            return sSource;
        }


        /// <summary>
        /// Rebuilds a faction as a clone of the stored one, then sets its icon, index, units,
        /// auto-sort flag and color. Units come from m_units by name, vanilla units missing from
        /// m_units are added from m_unitOrder, and the list is sorted by that order. Returns the
        /// GUID of the new clone.
        /// </summary>
        private DatabaseID DeSerializeFaction(MC_SerializedFaction sBP)
        {
            if (MCCreatorController._instance.DebugMode) MC_Log.Info("DESERIALIZING FACTION " + sBP.m_name);

            Faction faction = (Faction)GetAssetClone(sBP.m_id, sBP.m_name, AssetType.FACTION);

            // The icon is found by sprite name. With the last argument true, the lookup returns a
            // single item, which is cast to Sprite.
            faction.Entity.SpriteIcon = (Sprite)MC_DatabaseMaster._instance.GetItemByName(sBP.m_icon, AssetType.ICON, true);
            faction.index = sBP.m_index;

            // Stored order wins; units not in it follow in whatever
            // relative order Units has (so an older file loads as-is).
            if (sBP.m_units != null) {
                List<UnitBlueprint> loadedUnits = new List<UnitBlueprint>();

                foreach (KeyValuePair<string, DatabaseID> kvp in sBP.m_units) {
                    // Units are resolved with the base-unit fallback enabled, so a custom unit
                    // that cannot be found can resolve to a vanilla unit. Units that still resolve
                    // to null are left out of the faction.
                    UnitBlueprint bp = (UnitBlueprint)GetAsset(kvp.Value, kvp.Key, AssetType.UNIT);
                    if (bp != null) loadedUnits.Add(bp);
                }

                if (sBP.m_unitOrder != null) {
                    List<DatabaseID> order = sBP.m_unitOrder;
                    // Vanilla units that share a name with another unit have no m_units entry.
                    foreach (DatabaseID id in order) {
                        // Non-vanilla IDs were already handled through m_units, and units already
                        // loaded are skipped to avoid duplicates. The remaining IDs are fetched by
                        // GUID with no name and no base fallback.
                        if (!MC_DatabaseMaster._instance.IsVanilla(id) || loadedUnits.Exists(u => u.Entity.GUID == id)) continue;
                        UnitBlueprint bp = (UnitBlueprint)GetAsset(id, "", AssetType.UNIT, false);
                        if (bp != null) loadedUnits.Add(bp);
                    }
                    // LINQ OrderBy is stable, so units missing from the order list all get
                    // int.MaxValue and stay at the end in their loaded order. Example: order [C,
                    // A] with loaded [A, B, C] gives [C, A, B].
                    loadedUnits = loadedUnits
                        .OrderBy(u => { int i = order.IndexOf(u.Entity.GUID); return i >= 0 ? i : int.MaxValue; })
                        .ToList();
                }

                faction.Units = loadedUnits.ToArray();
            }

            // Files that didn't carry the settings are left alone.
            if (sBP.m_unitOrder != null)
                MC_AssetHandler_Faction.SetAutoSortFlag(faction, sBP.m_autoSortByCost);

            // Values beyond the first four are ignored. A shorter or missing array keeps the
            // clone's color.
            if (sBP.m_color != null && sBP.m_color.Length >= 4)
                MC_AssetHandler_Faction.SetFactionColor(faction,
                    new Color(sBP.m_color[0], sBP.m_color[1], sBP.m_color[2], sBP.m_color[3]));

            return MC_DatabaseMaster._instance.GetItemGUID(faction, AssetType.FACTION);
        }

        /// <summary>
        /// Rebuilds a unit from its record. It clones the stored blueprint and replaces its unit
        /// base with a fresh clone. Then, in order, it restores eyes, sounds, body scales, stats,
        /// movement, targeting, weapons, riders, mount, props, abilities, powers and editor extras.
        /// Unit references that FindUnitRef cannot resolve are registered with MC_UnitRefs instead
        /// of failing. Returns the GUID of the new clone.
        /// </summary>
        private DatabaseID DeSerializeBlueprint(MC_SerializedUnitBlueprint sBP)
        {
            if (MCCreatorController._instance.DebugMode) MC_Log.Info("DeSerializeBlueprint DESERIALIZING UNIT " + sBP.m_name);

            // firstUnitID is one more than the m_ID of the unit at database index 0, and a stored
            // m_ID equal to it is lowered by one before the lookup. Example: if index 0 has m_ID
            // 500, a stored 501 becomes 500, while 502 is left as it is.
            int firstUnitID = MC_DatabaseMaster._instance.GetItemGUID(MC_DatabaseMaster._instance.GetItemByIndex(0, AssetType.UNIT), AssetType.UNIT).m_ID + 1;
            if (sBP.m_id.m_ID == firstUnitID) sBP.m_id.m_ID--;

            if (MCCreatorController._instance.DebugMode) MC_Log.Info("DeSerializeBlueprint GETTING UNIT CLONE..");
            UnitBlueprint source = (UnitBlueprint)GetAssetClone(sBP.m_id, sBP.m_name, AssetType.UNIT);

            if (MCCreatorController._instance.DebugMode) MC_Log.Info("DeSerializeBlueprint GETTING UNIT ICON..");
            source.Entity.SpriteIcon = (Sprite)MC_DatabaseMaster._instance.GetItemByName(sBP.m_icon, AssetType.ICON, true);

            if (MCCreatorController._instance.DebugMode) MC_Log.Info("DeSerializeBlueprint GETTING AND CLONING UNIT BASE..");
            string toBeNamedUnitBase = "";

            // The clone's current unit base is destroyed first. The stored base is then cloned
            // under a blank name, which GetAssetClone replaces with the found object's name. That
            // clone is cloned once more to give the blueprint its own UnitBase.
            MC_DatabaseMaster._instance.DestroyItem(source.UnitBase, AssetType.UNITBASE);
            GameObject unitBase = (GameObject)GetAssetClone(sBP.m_unitBase, toBeNamedUnitBase, AssetType.UNITBASE);
            DatabaseID unitBaseID = MC_DatabaseMaster._instance.GetItemGUID(unitBase, AssetType.UNITBASE);

            if (MCCreatorController._instance.DebugMode) MC_Log.Info("DeSerializeBlueprint GETTING CLONE OF CLONED UNIT BASE..");
            source.UnitBase = MC_DatabaseMaster._instance.CloneItemGameObject(unitBaseID, AssetType.UNITBASE);
            // Materials are reapplied by name, from the list that SerializeBlueprint stored.
            MC_AssetHandler._instance.SetMaterialsByName(source.UnitBase, sBP.m_unitBase_matList, AssetType.UNITBASE);
            if (MCCreatorController._instance.DebugMode) MC_Log.Info("DeSerializeBlueprint GOT UNIT BASE - " + source.UnitBase);

            if (MCCreatorController._instance.DebugMode) MC_Log.Info("DeSerializeBlueprint GETTING UNIT EYES..");
            
            // Eyes are restored only when the new base has an EyeSpawner and the record says the
            // saved unit had eyes. Every child of eyeObject gets the single size and offset that
            // were saved from its first child.
            if (source.UnitBase.GetComponentInChildren<EyeSpawner>() != null && sBP.m_unitBase_HASEYES)
            {
                GameObject unitBaseEyes = source.UnitBase.GetComponentInChildren<EyeSpawner>().eyeObject;
                foreach (Transform eye in unitBaseEyes.transform) {
                    eye.localScale = sBP.m_unitBase_eyeSize;
                    eye.localPosition = sBP.m_unitBase_eyeOffset;
                }
                MC_AssetHandler._instance.SetMaterialsByName(unitBaseEyes, sBP.m_unitBase_eyesMatList, AssetType.GOOGLYEYES);
                source.UnitBase.GetComponentInChildren<EyeSpawner>().eyeObject = unitBaseEyes;
            }

            // Body scales are written both to the DataHandler parts and to the matching UnitRig
            // transforms, and only when both components exist.
            DataHandler unitParams = source.UnitBase.GetComponentInChildren<DataHandler>();      
            UnitRig rig = source.UnitBase.GetComponentInChildren<UnitRig>();

            if (MCCreatorController._instance.DebugMode) MC_Log.Info("DeSerializeBlueprint GETTING UNIT VOCALS..");
            // Sound references are set by member name through MC_AssetHandler.SetValue, and only
            // when non-empty, so an empty string keeps the clone's own sounds.
            if (sBP.vocalRef != null && sBP.vocalRef != "") {
                object unitObj = source;
                object vocalObj = sBP.vocalRef;
                MC_AssetHandler._instance.SetValue(ref unitObj, "vocalRef", ref vocalObj, AssetType.UNIT);
            }
            if (sBP.deathRef != null && sBP.deathRef != "") {
                object unitObj = source;
                object deathObj = sBP.deathRef;
                MC_AssetHandler._instance.SetValue(ref unitObj, "deathRef", ref deathObj, AssetType.UNIT);
            }

            if (MCCreatorController._instance.DebugMode) MC_Log.Info("GETTING UNIT PARAMS..");
            if(unitParams != null && rig != null)
            {
                if (unitParams.head != null) unitParams.head.localScale = sBP.m_chubby_head;
                // For the head, the parent of the rig's m_head is scaled, not m_head itself.
                if (rig.m_head != null) rig.m_head.parent.localScale = sBP.m_chubby_head;

                if (unitParams.torso != null) unitParams.torso.localScale = sBP.m_chubby_chest;
                if (rig.m_torso != null) rig.m_torso.localScale = sBP.m_chubby_chest;

                if (unitParams.hip != null) unitParams.hip.transform.localScale = sBP.m_chubby_hips;
                if (rig.m_waist != null) rig.m_waist.transform.localScale = sBP.m_chubby_hips;

                if (unitParams.legLeft != null) unitParams.legLeft.localScale = sBP.m_chubby_upperLeg;
                if (rig.m_legLeft != null) rig.m_legLeft.localScale = sBP.m_chubby_upperLeg;
                // Each stored left-side value is applied to both sides. Example: an
                // m_chubby_upperLeg of (1.2, 1, 1) scales legLeft, legRight and the rig's
                // m_legLeft and m_legRight alike.
                if (unitParams.legRight != null) unitParams.legRight.localScale = sBP.m_chubby_upperLeg;
                if (rig.m_legRight != null) rig.m_legRight.localScale = sBP.m_chubby_upperLeg;


                if (unitParams.footLeft != null) unitParams.footLeft.localScale = sBP.m_chubby_lowerLeg;
                if (rig.m_footLeft != null) rig.m_footLeft.localScale = sBP.m_chubby_lowerLeg;
                if (unitParams.footRight != null) unitParams.footRight.localScale = sBP.m_chubby_lowerLeg;
                if (rig.m_footRight != null) rig.m_footRight.localScale = sBP.m_chubby_lowerLeg;

                if (unitParams.leftArm != null) unitParams.leftArm.localScale = sBP.m_chubby_upperArm;
                if (rig.m_armLeft != null) rig.m_armLeft.localScale = sBP.m_chubby_upperArm;
                if (unitParams.rightArm != null) unitParams.rightArm.localScale = sBP.m_chubby_upperArm;
                if (rig.m_armRight != null) rig.m_armRight.localScale = sBP.m_chubby_upperArm;

                if (unitParams.leftHand != null) unitParams.leftHand.localScale = sBP.m_chubby_foreArm;
                if (rig.m_wristLeft != null) rig.m_wristLeft.localScale = sBP.m_chubby_foreArm;
                if (unitParams.rightHand != null) unitParams.rightHand.localScale = sBP.m_chubby_foreArm;
                if (rig.m_wristRight != null) rig.m_wristRight.localScale = sBP.m_chubby_foreArm;
            }

            source.sizeMultiplier = sBP.m_sizeMultiplier;
            source.minSizeRandom = sBP.m_minSizeRandom;
            source.maxSizeRandom = sBP.m_maxSizeRandom;
            source.massMultiplier = sBP.m_massMultiplier;
            source.health = sBP.m_health;

            // A non-null type list replaces MovementComponents entirely, and names outside the
            // four cases are skipped. A null list keeps the clone's components.
            if (sBP.m_movementTypes != null)
            {
                source.MovementComponents = new List<IMovementComponent>();
                for (int i = 0; i < sBP.m_movementTypes.Length; i++)
                {
                    switch (sBP.m_movementTypes[i])
                    {
                        case "FleeDistance":
                            source.MovementComponents.Add(default(FleeDistance));
                            break;

                        case "KeepPreferredDistance":
                            source.MovementComponents.Add(default(KeepPreferredDistance));
                            break;

                        case "KeepRangedDistance":
                            source.MovementComponents.Add(default(KeepRangedDistance));
                            break;

                        case "NeverStopRunning":
                            source.MovementComponents.Add(default(NeverStopRunning));
                            break;
                    }
                }
            }

            source.movementSpeedMuiltiplier = sBP.m_movementSpeedMuiltiplier;
            source.animationMultiplier = sBP.m_animationMultiplier;
            source.stepMultiplier = sBP.m_stepMultiplier;
            source.balanceMultiplier = sBP.m_balanceMultiplier;
            source.balanceForceMultiplier = sBP.m_balanceForceMultiplier;
            source.ArmLimitMultiplier = sBP.m_armLimitMultiplier;
            source.neckLimitMultiplier = sBP.m_neckLimitMultiplier;
            source.dragMultiplier = sBP.m_dragMultiplier;
            source.turnSpeed = sBP.m_turnSpeed;
            source.holdinigWithTwoHands = sBP.m_holdingWithTwoHands;
            source.weaponSeparation = sBP.m_weaponSeparation;

            // The two private fields are set by reflection, and the public attackSpeedMultiplier
            // is set as well. These are the two fields SerializeBlueprint read.
            source.GetType().GetField("_attackSpeedMultiplier", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(source, sBP.m_attackSpeedMultiplier);
            source.GetType().GetField("_damageMultiplaier", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(source, sBP.m_damageMultiplier);
            source.attackSpeedMultiplier = sBP.m_attackSpeedMultiplier;

            // A name that matches no case, null included, leaves the clone's targeting component
            // unchanged.
            switch (sBP.m_targetingType)
            {
                case "EnemyLeastWeightTargeting":
                    source.TargetingComponent = default(EnemyLeastWeightTargeting);
                    break;
                case "FindNearestFriendTargeting":
                    source.TargetingComponent = default(FindNearestFriendTargeting);
                    break;
                case "FriendlyHighestPriceTargeting":
                    source.TargetingComponent = default(FriendlyHighestPriceTargeting);
                    break;
                case "FriendlyLeastHealthTargeting":
                    source.TargetingComponent = default(FriendlyLeastHealthTargeting);
                    break;
            }

            if (MCCreatorController._instance.DebugMode) MC_Log.Info("DeSerializeBlueprint Getting WeaponL..");
            // A non-default ID replaces the clone's weapon only if the stored weapon is found;
            // otherwise the clone keeps the weapon it already had. A default ID clears the hand
            // without destroying the old object.
            if (sBP.m_leftWeapon_id != default(DatabaseID))
            {
                object weapon = GetAsset(sBP.m_leftWeapon_id, sBP.m_leftWeapon_name, AssetType.WEAPON, true);
                if (weapon != null) {
                    // The old weapon is destroyed before the new clone is assigned. Relative
                    // position, rotation and scale are then applied to the clone in that order.
                    if (source.LeftWeapon != null) MC_DatabaseMaster._instance.DestroyItem(source.LeftWeapon, AssetType.WEAPON);
                    source.LeftWeapon = MC_DatabaseMaster._instance.CloneItemGameObject(weapon, AssetType.WEAPON);
                    MC_AssetHandler_Weapon._instance.SetWeaponRelPos(source.LeftWeapon, sBP.m_leftWeapon_relPos);
                    MC_AssetHandler_Weapon._instance.SetWeaponRotation(source.LeftWeapon, sBP.m_leftWeapon_localEuler);
                    MC_AssetHandler_Weapon._instance.SetWeaponScale(source.LeftWeapon, sBP.m_leftWeapon_localScale);
                }
            }
            else if (source.LeftWeapon != null)
            {
                source.LeftWeapon = null;
            }

            if (MCCreatorController._instance.DebugMode) MC_Log.Info("DeSerializeBlueprint Getting WeaponR..");
            if (sBP.m_rightWeapon_id != default(DatabaseID))
            {
                object weapon = GetAsset(sBP.m_rightWeapon_id, sBP.m_rightWeapon_name, AssetType.WEAPON, true);
                if (weapon != null) {
                    if (source.RightWeapon != null) MC_DatabaseMaster._instance.DestroyItem(source.RightWeapon, AssetType.WEAPON);
                    source.RightWeapon = MC_DatabaseMaster._instance.CloneItemGameObject(weapon, AssetType.WEAPON);
                    MC_AssetHandler_Weapon._instance.SetWeaponRelPos(source.RightWeapon, sBP.m_rightWeapon_relPos);
                    MC_AssetHandler_Weapon._instance.SetWeaponRotation(source.RightWeapon, sBP.m_rightWeapon_localEuler);
                    MC_AssetHandler_Weapon._instance.SetWeaponScale(source.RightWeapon, sBP.m_rightWeapon_localScale);
                }
            }
            else if (source.RightWeapon != null)
            {
                source.RightWeapon = null;
            }

            if (MCCreatorController._instance.DebugMode) MC_Log.Info("DeSerializeBlueprint Getting WeaponDataL..");
            // Weapon data is overwritten only when a value was stored; a null value keeps the
            // clone's data.
            if (sBP.m_leftWeaponData != null)
            {
                source.LeftWeaponData = sBP.m_leftWeaponData;
            }
            if (MCCreatorController._instance.DebugMode) MC_Log.Info("Getting WeaponDataR..");
            if (sBP.m_rightWeaponData != null)
            {
                source.RightWeaponData = sBP.m_rightWeaponData;
            }

            if (MCCreatorController._instance.DebugMode) MC_Log.Info("DeSerializeBlueprint Getting Riders..");
            if(sBP.m_riders != null)
            {
                List<UnitBlueprint> ridersList = new List<UnitBlueprint>();
                // Existing MountPos components are reused by index. Copies of the first one are
                // made under the same parent when there are more riders than mount points.
                List<MountPos> mountsList = new List<MountPos>(source.UnitBase.GetComponentsInChildren<MountPos>());

                for (int i = 0; i < sBP.m_riders.Length; i++)
                {
                    MC_RiderMountData riderMD = sBP.m_riders[i];
                    // A rider that FindUnitRef cannot resolve is registered with
                    // MC_UnitRefs.WaitRider, and a null placeholder is still added so that rider
                    // indices keep lining up with mount indices.
                    UnitBlueprint riderBP = FindUnitRef(riderMD.RiderID, riderMD.RiderName);
                    if (riderBP == null) MC_UnitRefs.WaitRider(source, i, riderMD.RiderID, riderMD.RiderName);
                    ridersList.Add(riderBP);

                    if(i >= (mountsList.Count))
                    {
                        mountsList.Add(UnityEngine.Object.Instantiate(mountsList[0].gameObject, mountsList[0].transform.parent).GetComponent<MountPos>());
                    }

                    mountsList[i].transform.localPosition = riderMD.PositionOffset;
                    Quaternion rot = mountsList[i].transform.localRotation;
                    // The rotation is rebuilt from the stored Euler angles by setting eulerAngles
                    // on a copy of the current rotation.
                    rot.eulerAngles = riderMD.Rotation;
                    mountsList[i].transform.localRotation = rot;
                    mountsList[i].neverLetGo = riderMD.neverLetGo;
                    mountsList[i].letGoAngle = riderMD.letGoAngle;
                    mountsList[i].jointStrength = riderMD.jointStrength;
                    mountsList[i].angularJointStrength = riderMD.angularJointStrength;
                    mountsList[i].angles = riderMD.angles;
                    mountsList[i].breakForce = riderMD.breakForce;
                    mountsList[i].dropMountWithinRange = riderMD.dropMountWithinRange;
                    mountsList[i].upwardsDropForce = riderMD.upwardsDropForce;
                    mountsList[i].forwardDropForce = riderMD.forwardDropForce;
                    mountsList[i].upwardDismountForce = riderMD.upwardDismountForce;
                    mountsList[i].forwardDismountForce = riderMD.forwardDismountForce;
                }

                // The full rider array, including any null placeholders, is passed to SetRiders.
                MC_AssetHandler_Unit._instance.SetRiders(source, ridersList.ToArray());
            }


            if (MCCreatorController._instance.DebugMode) MC_Log.Info("DeSerializeBlueprint Getting Mount..");
            // The mount is looked up directly by GUID, without GetAsset's name search or
            // fallbacks. A miss is registered with MC_UnitRefs.WaitMount.
            source.Mount = (UnitBlueprint)MC_DatabaseMaster._instance.GetItemByGUID(sBP.m_mount, AssetType.UNIT);
            if (source.Mount == null) MC_UnitRefs.WaitMount(source, sBP.m_mount);

            if (MCCreatorController._instance.DebugMode) MC_Log.Info("DeSerializeBlueprint Getting Props..");
            if (sBP.m_props != null)
            {
                if (MCCreatorController._instance.DebugMode) MC_Log.Info("Getting Unit PROPS..");

                // Clear the unit's current props before loading the stored set.
                foreach (GameObject old in source.m_props ?? (new GameObject[0])) {
                    MC_DatabaseMaster._instance.DestroyItem(old, AssetType.PROP);
                }
                List<GameObject> loadedProps = new List<GameObject>();
                List<int> loadedPropSourceIndices = new List<int>();   // loadedProps[j] came from sBP.m_propData[loadedPropSourceIndices[j]]
                for (int i = 0; i < sBP.m_props.Length; i++)
                {
                    if (MCCreatorController._instance.DebugMode) MC_Log.Info("Getting prop - " + sBP.m_props[i]);
                    object rawProp = GetAsset(sBP.m_props[i], "", AssetType.PROP, true);
                    // Unity overloads == so that a destroyed object compares equal to null. The
                    // cast to UnityEngine.Object catches that case as well as a plain null before
                    // cloning.
                    GameObject prop = (rawProp == null || (rawProp is UnityEngine.Object && (UnityEngine.Object)rawProp == null)) ? null : MC_DatabaseMaster._instance.CloneItemGameObject(rawProp, AssetType.PROP);
                    if (prop == null) {
                        Debug.LogWarning("UC++ : a clothing / prop item of unit '" + sBP.m_name + "' could not be found (" + sBP.m_props[i] + "); it loads without it.");
                        continue;
                    }
                    loadedPropSourceIndices.Add(i);
                    MC_SetRot setRot = prop.GetComponent<MC_SetRot>();
                    if (setRot == null) setRot = prop.AddComponent<MC_SetRot>();
                    // Rotation and material lists are read at the stored index i and skipped when
                    // those arrays are missing or shorter, so a record with shorter arrays still
                    // loads.
                    if (sBP.m_propRots != null && i < sBP.m_propRots.Length) setRot.Rotation = sBP.m_propRots[i];
                    if (sBP.m_props_matLists != null && i < sBP.m_props_matLists.Length) MC_AssetHandler._instance.SetMaterialsByName(prop, sBP.m_props_matLists[i], AssetType.PROP);
                    loadedProps.Add(prop);
                }
                source.m_props = loadedProps.ToArray();

                // m_propData is parallel to the full sBP.m_props - if a
                // missing prop got dropped above, slice it to match.
                if (loadedPropSourceIndices.Count < sBP.m_props.Length && sBP.m_propData != null) {
                    // Example: three stored props where index 1 is missing give
                    // loadedPropSourceIndices [0, 2], so m_propData becomes [data0, data2].
                    List<PropItemData> keptData = new List<PropItemData>();
                    foreach (int srcIdx in loadedPropSourceIndices)
                        if (srcIdx < sBP.m_propData.Length) keptData.Add(sBP.m_propData[srcIdx]);
                    source.m_propData = keptData.ToArray();
                } else {
                    source.m_propData = sBP.m_propData;
                }
            }
            else
            {
                // Without stored props, the clone keeps its current props and only m_propData is
                // replaced.
                source.m_propData = sBP.m_propData;
            }
                
            if(MCCreatorController._instance.DebugMode) MC_Log.Info("DeSerializeBlueprint Getting Abilities..");
            // Abilities are resolved by name, and ones that are not found are logged and left out,
            // so the array can be shorter than m_abilityNames. Overrides are applied only after
            // objectsToSpawnAsChildren is set.
            if (sBP.m_abilityNames != null)
            {
                List<GameObject> loadedAbilities = new List<GameObject>();
                foreach (string abilityName in sBP.m_abilityNames)
                {
                    GameObject found = MC_Abilities.FindAbility(abilityName);
                    if (found != null) loadedAbilities.Add(found);
                    else Debug.LogWarning("UC++ : ability '" + abilityName + "' not found (is the mod that adds it installed?)");
                }
                source.objectsToSpawnAsChildren = loadedAbilities.ToArray();
                MC_Abilities.ApplyOverrides(source, sBP.m_abilityOverrides);
            }

            // Powers and editor extras are applied last, on the otherwise finished clone.
            MC_UnitPowerStore.Apply(source, sBP.m_powers);

            MC_UnitEditorExtras.Load(source, sBP);

            // The returned ID belongs to the clone made by GetAssetClone, not to the stored m_id.
            return MC_DatabaseMaster._instance.GetItemGUID(source, AssetType.UNIT);
        }

        /// <summary>
        /// Rebuilds a weapon as a clone of the stored one and sets its scale and materials. It then
        /// restores each optional part whose flag is set, adding components the clone lacks.
        /// Returns the GUID of the new clone.
        /// </summary>
        private DatabaseID DeSerializeWeapon(MC_SerializedWeapon source, bool subAsset = false)
        {
            if (MCCreatorController._instance.DebugMode) MC_Log.Info("DeSerializeBlueprint DESERIALIZING WEAPON " + source.m_name);
            GameObject weapon = (GameObject)GetAssetClone(source.m_id, source.m_name, AssetType.WEAPON);

            Vector3 scale = source.m_scale;
            weapon.transform.localScale = scale;
            MC_AssetHandler._instance.SetMaterialsByName(weapon, source.m_matList, AssetType.WEAPON);

            // Base Weapon settings are applied only if the clone has a Weapon component.
            Weapon weaponLook = weapon.GetComponentInChildren<Weapon>();
            if (weaponLook != null)
            {
                weaponLook.internalCooldown = source.WEAPON_internalCooldown;
                weaponLook.randomCooldown = source.WEAPON_randomCooldown;
                weaponLook.maxRange = source.WEAPON_maxRange;
                weaponLook.maxAngle = source.WEAPON_maxAngle;
                weaponLook.useTargetingWhenPossessed = source.WEAPON_useTargetingWhenPossessed;
            }

            if (source.TRAIL_EXISTS)
            {
                TrailRenderer trail = MC_WeaponFx.AddTrail(weapon);
                trail.transform.localPosition = source.TRAIL_tip;
                trail.widthMultiplier = source.TRAIL_width;
                // Trail time is clamped to at least 0.01, so a stored 0 loads as 0.01.
                trail.time = Mathf.Max(0.01f, source.TRAIL_time);
                MC_WeaponFx.SetTrailColor(trail, source.TRAIL_color, source.TRAIL_alpha);
            }

            if (source.MUZZLE_EXISTS)
            {
                MC_MuzzleFx muzzle = MC_WeaponFx.AddMuzzle(weapon);
                muzzle.fx = string.IsNullOrEmpty(source.MUZZLE_fx) ? null : MC_DatabaseMaster._instance.GetItemByName(source.MUZZLE_fx, AssetType.FX, true) as GameObject;
                // particleID is the stored slot minus one, so slot 0 gives -1, and a stored scale
                // of 0 is read as 1. RemoveMuzzleIfEmpty runs only after these fields are set.
                muzzle.particleID = source.MUZZLE_particleSlot - 1;
                muzzle.scale = source.MUZZLE_scale == 0 ? 1 : source.MUZZLE_scale;
                MC_WeaponFx.RemoveMuzzleIfEmpty(weapon);
            }

            if (source.HITFX_EXISTS && !string.IsNullOrEmpty(source.HITFX_objectToSpawn))
            {
                object hitFx = MC_DatabaseMaster._instance.GetItemByName(source.HITFX_objectToSpawn, AssetType.FX, true);
                if (hitFx != null) {
                    // An existing MeleeWeaponSpawn, active or not, is reused. Otherwise one is
                    // added on the CollisionWeapon's object, or on the weapon root if there is no
                    // CollisionWeapon.
                    MeleeWeaponSpawn spawn = weapon.GetComponentInChildren<MeleeWeaponSpawn>(true);
                    if (spawn == null) {
                        CollisionWeapon spawnHost = weapon.GetComponentInChildren<CollisionWeapon>(true);
                        spawn = (spawnHost != null ? spawnHost.gameObject : weapon).AddComponent<MeleeWeaponSpawn>();
                    }
                    MC_DatabaseMaster._instance.GetMatsAndAddIfNotAlreadyAdded((GameObject)hitFx);
                    // The effect is cloned, and scale and materials are set on the copy, which
                    // becomes objectToSpawn.
                    GameObject clone = MC_DatabaseMaster._instance.CloneItemGameObject(hitFx, AssetType.FX);
                    clone.transform.localScale = source.HITFX_scale;
                    if (source.HITFX_matList != null) MC_AssetHandler._instance.SetMaterialsByName(clone, source.HITFX_matList, AssetType.FX);
                    spawn.objectToSpawn = clone;
                    spawn.cd = source.HITFX_cd;
                    spawn.pos = (MeleeWeaponSpawn.Pos)source.HITFX_pos;
                    spawn.rot = (MeleeWeaponSpawn.Rot)source.HITFX_rot;
                    MC_HitFxStyle.Apply(weapon, source.HITFX_STYLE);
                } else {
                    Debug.LogWarning("UC++ : hit effect '" + source.HITFX_objectToSpawn + "' not found (is the mod that adds it installed?)");
                }
            }

            // MeleeKit is applied only for a non-empty array, while MC_SoundExtras.Apply is always
            // called, whatever SOUNDEXTRA holds.
            if (source.MELEEKIT != null && source.MELEEKIT.Length > 0) MC_MeleeKit.Apply(weapon, source.MELEEKIT);

            MC_SoundExtras.Apply(weapon, source.SOUNDEXTRA);

            if (source.MELEE_ENABLED)
            {
                // The search covers children first; a MeleeWeapon is added to the root only when
                // none exists anywhere in the weapon.
                MeleeWeapon meleeLook = weapon.GetComponentInChildren<MeleeWeapon>();
                if (meleeLook == null) {
                    meleeLook = weapon.AddComponent<MeleeWeapon>();
                }
                meleeLook.soundDelay = source.MELEE_soundDelay;
                meleeLook.canDealDamageOutSideOfSwing = source.MELEE_canDealDamageOutSideOfSwing;
                meleeLook.SoundRef = source.MELEE_soundRef;
                meleeLook.curveForce = source.MELEE_curveForce;

                // Impact sound - only attached when one was actually stored.
                if (!string.IsNullOrEmpty(source.COLSOUND_soundEffectRef)) {
                    CollisionSound colSound = weapon.GetComponentInChildren<CollisionSound>();
                    // A missing CollisionSound is added to the weapon root only if a
                    // CollisionWeapon exists somewhere below it, inactive objects included.
                    // Otherwise the stored sound is not applied.
                    if (colSound == null && weapon.GetComponentInChildren<CollisionWeapon>(true) != null) {
                        colSound = weapon.AddComponent<CollisionSound>();
                    }
                    if (colSound != null) {
                        colSound.SoundEffectRef = source.COLSOUND_soundEffectRef;
                        colSound.onlySoundOnRig = source.COLSOUND_onlySoundOnRig;
                    }
                }
            }

            if (source.RANGE_ENABLED)
            {
                // A ranged weapon gets a ShootPosition if it has none. The new one is a child at
                // the weapon's origin with identity rotation and unit scale.
                if (weapon.GetComponentInChildren<ShootPosition>() == null) {
                    GameObject shootPos = new GameObject("shootPos");
                    shootPos.transform.SetParent(weapon.transform);
                    shootPos.transform.localPosition = Vector3.zero;
                    shootPos.transform.localScale = Vector3.one;
                    shootPos.transform.localRotation = Quaternion.identity;
                    shootPos.AddComponent<ShootPosition>();
                }

                RangeWeapon rangeLook = weapon.GetComponentInChildren<RangeWeapon>();

                if (rangeLook == null) {
                    rangeLook = weapon.AddComponent<RangeWeapon>();
                }
                rangeLook.charge = source.RANGE_charge;
                rangeLook.shootRecoil = source.RANGE_shootRecoil;
                rangeLook.torsoRecoil = source.RANGE_torsoRecoil;
                rangeLook.soundDelay = source.RANGE_soundDelay;
                rangeLook.SoundRef = source.RANGE_soundRef;
                // The projectile is resolved through GetAsset by GUID and name. If it is not
                // found, ObjectToSpawn stays null and no clone or Projectile component is made.
                rangeLook.ObjectToSpawn = (GameObject)GetAsset(source.RANGE_ObjectToSpawn_id, source.RANGE_ObjectToSpawn_name, AssetType.PROJECTILE, true);
                if (rangeLook.ObjectToSpawn != null) {
                    // Work on a clone so the stored projectile itself stays untouched.
                    rangeLook.ObjectToSpawn = MC_DatabaseMaster._instance.CloneItemGameObject(rangeLook.ObjectToSpawn, AssetType.PROJECTILE);
                    rangeLook.ObjectToSpawn.AddComponent<TFBGames.Projectile>();
                }
                // The unit to spawn goes through FindUnitRef, without base fallback. A null result
                // is registered with MC_UnitRefs.WaitSpawn, including when the stored ID is
                // default.
                rangeLook.unitToSpawn = FindUnitRef(source.RANGE_unitToSpawn_id, source.RANGE_unitToSpawn_name);
                if (rangeLook.unitToSpawn == null)
                    MC_UnitRefs.WaitSpawn(rangeLook, source.RANGE_unitToSpawn_id, source.RANGE_unitToSpawn_name);
                rangeLook.numberOfObjects = source.RANGE_numberOfObjects;
                rangeLook.maxProjectilesPerFrane = source.RANGE_maxProjectilesPerFrane;
                rangeLook.spawnDelay = source.RANGE_spawnDelay;
                rangeLook.delayPerSpawn = source.RANGE_delayPerSpawn;
                rangeLook.spread = source.RANGE_spread;
                rangeLook.projectileSpeedSpread = source.RANGE_projectileSpeedSpread;
                rangeLook.extraSpreadInMelee = source.RANGE_extraSpreadInMelee;
                rangeLook.extraCDInMelee = source.RANGE_extraCDInMelee;
                rangeLook.randomX = source.RANGE_randomX;
                rangeLook.randomY = source.RANGE_randomY;
                rangeLook.randomZ = source.RANGE_randomZ;
                rangeLook.randomPosition = source.RANGE_randomPosition;
                rangeLook.positionOffset = source.RANGE_positionOffset;
                rangeLook.characterForwardOffset = source.RANGE_characterForwardOffset;
                rangeLook.clampRange = source.RANGE_clampRange;

                // Optional - only applied when the dataset actually records it.
                if (source.RANGE_HASMAG)
                {
                    rangeLook.magSize = source.RANGE_magSize;
                    rangeLook.reloadTime = source.RANGE_reloadTime;
                    rangeLook.useSpawnDelayForEveryShot = source.RANGE_useSpawnDelayForEveryShot;
                }
            }

            // Collision values are written only onto a CollisionWeapon the clone already has; none
            // is added here.
            CollisionWeapon collisionWeaponLook = weapon.GetComponentInChildren<CollisionWeapon>();
            if(collisionWeaponLook != null)
            {
                collisionWeaponLook.damage = source.damage;
                collisionWeaponLook.screenShakeMultiplier = source.screenShakeMultiplier;
                collisionWeaponLook.onImpactForce = source.onImpactForce;
                collisionWeaponLook.ignoreTeamMates = source.ignoreTeamMates;
                collisionWeaponLook.hitFasterAfterDealDamage = source.hitFasterAfterDealDamage;
            }

            return MC_DatabaseMaster._instance.GetItemGUID(weapon, AssetType.WEAPON);
        }

        /// <summary>
        /// Rebuilds a projectile as a clone of the stored one and sets its scale and materials. It
        /// restores ProjectileHit, MoveTransform and SpawnObject when their flags are set, adding
        /// each if missing, and finally applies behaviours and sound extras. Returns the GUID of
        /// the new clone.
        /// </summary>
        private DatabaseID DeSerializeProjectile(MC_SerializedProjectile source, bool subAsset = false)
        {
            if (MCCreatorController._instance.DebugMode) MC_Log.Info("DESERIALIZING PROJECTILE " + source.m_name);

            GameObject proj = (GameObject)GetAssetClone(source.m_id, source.m_name, AssetType.PROJECTILE);
            proj.transform.localScale = source.m_scale;
            // GetMatsAndAddIfNotAlreadyAdded is called before SetMaterialsByName here, the same
            // order used for each effect object below.
            MC_DatabaseMaster._instance.GetMatsAndAddIfNotAlreadyAdded(proj);

            if (source.m_matList != null) {
                MC_AssetHandler._instance.SetMaterialsByName(proj, source.m_matList, AssetType.PROJECTILE);
            }

            if (source.PROJHIT_EXISTS)
            {
                ProjectileHit projectileHitLook = proj.GetComponentInChildren<ProjectileHit>();
                if (projectileHitLook == null) {
                    projectileHitLook = proj.AddComponent<ProjectileHit>();
                }

                projectileHitLook.SoundRef = source.PROJHIT_soundRef;
                projectileHitLook.setSpeedOnHit = source.PROJHIT_setSpeedOnHit;
                projectileHitLook.damage = source.PROJHIT_damage;
                projectileHitLook.force = source.PROJHIT_force;
                projectileHitLook.lowMassCap = source.PROJHIT_lowMassCap;
                projectileHitLook.shakeAmount = source.PROJHIT_shakeAmount;
                projectileHitLook.hitStop = source.PROJHIT_hitStop;
                projectileHitLook.blockPoweredNeeded = source.PROJHIT_blockPoweredNeeded;
                projectileHitLook.ignoreTeamMates = source.PROJHIT_ignoreTeamMates;
                projectileHitLook.alwaysHitTeamMates = source.PROJHIT_alwaysHitTeamMates;

                if (source.PROJHIT_objectsToSpawnData != null)
                {
                    List<ObjectToSpawn> otsDatas = new List<ObjectToSpawn>();

                    for (int i = 0; i < source.PROJHIT_objectsToSpawnData.Length; i++)
                    {
                        GameObject objToSpawn = null;
                        // Each entry's effect is looked up by name and cloned, so its scale,
                        // explosion values and materials are set on the copy. A name that is not
                        // found is logged, and that entry's object stays null.
                        object eff = string.IsNullOrEmpty(source.PROJHIT_objectsToSpawnData[i].objectsToSpawn) ? null : MC_DatabaseMaster._instance.GetItemByName(source.PROJHIT_objectsToSpawnData[i].objectsToSpawn, AssetType.FX, true);
                        if (eff != null) {
                            MC_DatabaseMaster._instance.GetMatsAndAddIfNotAlreadyAdded((GameObject)eff);
                            objToSpawn = MC_DatabaseMaster._instance.CloneItemGameObject(eff, AssetType.FX);
                            objToSpawn.transform.localScale = source.PROJHIT_objectsToSpawnData[i].scale;
                            Explosion oex = MC_ProjectileBehaviours.ExplosionOf(objToSpawn);
                            // Explosion values are written only when the save recorded an
                            // explosion and the cloned effect also has one.
                            if (source.PROJHIT_objectsToSpawnData[i].hasExplosion && oex != null) {
                                oex.damage = source.PROJHIT_objectsToSpawnData[i].explosionDamage;
                                oex.radius = source.PROJHIT_objectsToSpawnData[i].explosionRadius;
                                oex.force = source.PROJHIT_objectsToSpawnData[i].explosionForce;
                            }
                            if (source.PROJHIT_objectsToSpawnData[i].matList != null) MC_AssetHandler._instance.SetMaterialsByName(objToSpawn, source.PROJHIT_objectsToSpawnData[i].matList, AssetType.FX);
                        } else if (!string.IsNullOrEmpty(source.PROJHIT_objectsToSpawnData[i].objectsToSpawn)) {
                            Debug.LogWarning("UC++ : effect '" + source.PROJHIT_objectsToSpawnData[i].objectsToSpawn + "' not found (is the mod that adds it installed?)");
                        }

                        ObjectToSpawn ots = new ObjectToSpawn();
                        ots.objectToSpawn = objToSpawn;
                        ots.delay = source.PROJHIT_objectsToSpawnData[i].delay;
                        ots.destroy = source.PROJHIT_objectsToSpawnData[i].destroy;
                        ots.removeObjectsToSpawn = source.PROJHIT_objectsToSpawnData[i].removeObjectsToSpawn;
                        ots.childOfThis = source.PROJHIT_objectsToSpawnData[i].childOfThis;
                        ots.spawnRotation = source.PROJHIT_objectsToSpawnData[i].spawnRotation;
                        ots.particleID = source.PROJHIT_objectsToSpawnData[i].particleSlot - 1;   // 0 means none
                        ots.spawnOnce = source.PROJHIT_objectsToSpawnData[i].spawnOnce;

                        // An entry is kept only if it has an object or a particle. Example: an
                        // unfound effect with slot 0 gives no object and a particleID of -1, so it
                        // is dropped; with slot 3 it is kept with particleID 2.
                        if (ots.objectToSpawn != null || ots.particleID != -1) {
                            otsDatas.Add(ots);
                        }
                    }

                    // The rebuilt array replaces the clone's objectsToSpawn, so any spawns the
                    // clone had before are removed.
                    projectileHitLook.objectsToSpawn = otsDatas.ToArray();
                }

                projectileHitLook.allowedHits = source.PROJHIT_allowedHits;
                projectileHitLook.allowRepeat = source.PROJHIT_allowRepeat;
                projectileHitLook.destroyOnHit = source.PROJHIT_destroyOnHit;
                projectileHitLook.moveToHitPoint = source.PROJHIT_moveToHitPoint;
            }

            if (source.MOVETRANS_EXISTS)
            {
                MoveTransform moveTransformLook = proj.GetComponentInChildren<MoveTransform>();
                if (moveTransformLook == null) {
                    moveTransformLook = proj.AddComponent<MoveTransform>();
                }

                moveTransformLook.worldImpulse = source.MOVETRANS_worldImpulse;
                moveTransformLook.selfImpulse = source.MOVETRANS_selfImpulse;
                moveTransformLook.velocity = source.MOVETRANS_velocity;
                moveTransformLook.gravity = source.MOVETRANS_gravity;
                moveTransformLook.drag = source.MOVETRANS_drag;
                moveTransformLook.randomVelocitySpread = source.MOVETRANS_randomVelocitySpread;
            }

            if (source.SPAWNOBJ_EXISTS)
            {
                // Looked up on the root only, as in SerializeProjectile.
                SpawnObject spawnObjectLook = proj.GetComponent<SpawnObject>();

                if (spawnObjectLook == null) {
                    spawnObjectLook = proj.AddComponent<SpawnObject>();
                }

                // If the effect name is empty or not found, the SpawnObject is still added but its
                // objectToSpawn and numberToSpawn are left as they were.
                if (!string.IsNullOrEmpty(source.SPAWNOBJ_ObjectToSpawn) && MC_DatabaseMaster._instance.GetItemByName(source.SPAWNOBJ_ObjectToSpawn, AssetType.FX, true) != null)
                {
                    MC_DatabaseMaster._instance.GetMatsAndAddIfNotAlreadyAdded((GameObject)MC_DatabaseMaster._instance.GetItemByName(source.SPAWNOBJ_ObjectToSpawn, AssetType.FX, true));
                    GameObject toSpawn = MC_DatabaseMaster._instance.CloneItemGameObject(MC_DatabaseMaster._instance.GetItemByName(source.SPAWNOBJ_ObjectToSpawn, AssetType.FX, true), AssetType.FX);
                    toSpawn.transform.localScale = source.SPAWNOBJ_scale;
                    if (source.SPAWNOBJ_matList != null) {
                        MC_AssetHandler._instance.SetMaterialsByName(toSpawn, source.SPAWNOBJ_matList, AssetType.FX);
                    }
                    spawnObjectLook.objectToSpawn = toSpawn;
                    spawnObjectLook.numberToSpawn = source.SPAWNOBJ_numberToSpawn;
                }

                
            }

            MC_ProjectileBehaviours.Apply(proj, source.m_behaviours);
            MC_SoundExtras.Apply(proj, source.SOUNDEXTRA);

            return MC_DatabaseMaster._instance.GetItemGUID(proj, AssetType.PROJECTILE);
        }

        /// <summary>
        /// Finds the stored asset through GetAsset with base fallback, clones it and names the
        /// clone. The stored name wins. A blank name takes the found asset's own name, read through
        /// UnitBlueprint for units and GameObject for every other type.
        /// </summary>
        private object GetAssetClone(DatabaseID id, string name, AssetType type)
        {
            if (MCCreatorController._instance.DebugMode) MC_Log.Info("MC_ItemSerializer.GetAssetClone GET CLONE of "+ id + " with NAME: " + name);
            object assetCloneReturn = null;
            object asset = GetAsset(id, name, type, true);
            // Cloning uses the GUID of the asset actually found, which can differ from id when
            // GetAsset matched by name or through a fallback.
            DatabaseID assetCloneID = MC_DatabaseMaster._instance.GetItemGUID(asset, type);
            assetCloneReturn = MC_AssetHandler._instance.CloneAsset(assetCloneID, type);
            if (name == "") name = (type == AssetType.UNIT) ? ((UnitBlueprint)asset).name : ((GameObject)asset).name;
            MC_DatabaseMaster._instance.SetItemName(assetCloneReturn, name, type);
            if(MCCreatorController._instance.DebugMode) MC_Log.Info("MC_ItemSerializer.GetAssetClone GOT CLONE - " + MC_DatabaseMaster._instance.GetDisplayNameFromItem(assetCloneReturn, type));

            return assetCloneReturn;

        }

        // Last resort for an unresolvable unit reference: a vanilla unit
        // with the same ID number, else one whose name matches once a
        // trailing number suffix is stripped off.
        private object FindBaseUnitFallback(DatabaseID id, string name) {
            // nameMatch keeps only the first unit whose name matches; it is returned only after
            // the loop finds no ID match.
            UnitBlueprint nameMatch = null;
            // The pattern strips trailing digits along with any spaces or underscores before them.
            // 'Knight 2' and 'Knight_12' both become 'Knight', and a name with no trailing number
            // is unchanged.
            string baseName = Regex.Replace(name ?? "", "[ _]*[0-9]+$", "").Trim();
            foreach (IDatabaseEntity entity in MC_DatabaseMaster._instance.db.UnitList) {
                UnitBlueprint bp = (UnitBlueprint)entity;
                // Only vanilla units that have a unit base are candidates.
                if (bp == null || !MC_DatabaseMaster._instance.IsVanilla(bp.Entity.GUID) || bp.UnitBase == null) continue;
                // An m_ID match returns at once, even if a name match was seen earlier. Names are
                // compared case-insensitively against the display name, its MC_Names.Pretty form
                // and Entity.Name.
                if (bp.Entity.GUID.m_ID == id.m_ID) {
                    Debug.LogWarning("UC++ : '" + name + "' matched its original unit by ID number");
                    return bp;
                }
                if (nameMatch == null && baseName.Length > 0
                    && (string.Equals(MC_DatabaseMaster._instance.GetDisplayNameFromItem(bp, AssetType.UNIT), baseName, StringComparison.OrdinalIgnoreCase)
                        || string.Equals(MC_Names.Pretty(MC_DatabaseMaster._instance.GetDisplayNameFromItem(bp, AssetType.UNIT)), baseName, StringComparison.OrdinalIgnoreCase)
                        || string.Equals(bp.Entity.Name, baseName, StringComparison.OrdinalIgnoreCase)))
                    nameMatch = bp;
            }
            if (nameMatch != null) Debug.LogWarning("UC++ : '" + name + "' matched its original unit by name ('" + baseName + "')");
            return nameMatch;
        }

        // Resolves a unit reference without the base-unit fallback;
        // anything that doesn't fit the stored reference counts as missing.
        internal UnitBlueprint FindUnitRef(DatabaseID id, string name) {
            // A default ID means no reference, and null is returned without any lookup. GetAsset
            // then runs with base fallback off, and callers treat a null result by registering the
            // reference with MC_UnitRefs.
            if (id == default(DatabaseID)) return null;
            object found = GetAsset(id, name ?? "", AssetType.UNIT, false);
            if (!MC_UnitRefs.Fits(found, id, name)) return null;
            return (UnitBlueprint)found;
        }

        /// <summary>
        /// Resolves a stored reference to a live asset. A default ID gives null, and vanilla IDs
        /// are fetched by GUID. Other IDs are searched by name, filtered to the same m_ID and
        /// ranked; failing that, the GUID is retried with m_modID -1 and then -2. Units may finally
        /// fall back to FindBaseUnitFallback. A miss prints the whole list of that type.
        /// </summary>
        private object GetAsset(DatabaseID id, string name, AssetType type, bool baseFallback = true)
        {
            DatabaseID checkID = id;
            if (checkID == default(DatabaseID)) return null;

            object assetReturn = null;


            bool isVanilla = MC_DatabaseMaster._instance.IsVanilla(checkID);
            if (MCCreatorController._instance.DebugMode) MC_Log.Info("MC_ItemSerializer.GetAsset GET ASSET - " + type.ToString() + " " + name + " " + checkID + " Is Vanilla:" + isVanilla);
            if (isVanilla)
            {
                assetReturn = MC_DatabaseMaster._instance.GetItemByGUID(checkID, type);
            }
            else
            {
                // A non-vanilla reference with no name skips the name search and goes straight to
                // the m_modID retries below. Props are always looked up with an empty name.
                if (name == "")
                {
                    if (MCCreatorController._instance.DebugMode) MC_Log.Info("MC_ItemSerializer.GetAsset Name is Blank.");
                }
                else
                {
                    if (MCCreatorController._instance.DebugMode) MC_Log.Info("MC_ItemSerializer.GetAsset Not Vanilla.. Searching..");
                    // With false as the last argument, the result is used as a list of every item
                    // with that name.
                    List<object> items = (List<object>)MC_DatabaseMaster._instance.GetItemByName(name, type, false);
                    if (MCCreatorController._instance.DebugMode) MC_Log.Info("MC_ItemSerializer.GetAsset Got Items With Name:" + items.Count);
                    if (MCCreatorController._instance.DebugMode) foreach (object itm in items) MC_Log.Info("    - " + itm?.ToString());
                    // Keep only entries whose vanilla m_ID matches the one we asked for.
                    for (int i = items.Count - 1; i >= 0; i--)
                    {
                        // Example: asking for m_ID 42 when three items share the name, with m_IDs
                        // 42, 42 and 17, leaves the two with 42.
                        if (MC_DatabaseMaster._instance.GetItemGUID(items[i], type).m_ID != checkID.m_ID)
                        {
                            items.RemoveAt(i);
                        }
                    }
                    if (MCCreatorController._instance.DebugMode) MC_Log.Info("MC_ItemSerializer.GetAsset Items With Name (with different vanilla m_ID's removed) :" + items.Count);
                    if (MCCreatorController._instance.DebugMode) foreach (object itm in items) MC_Log.Info("    - " + itm?.ToString());

                    // Prefer a non-vanilla match with the same modID, then one of our own, then the first non-vanilla one.
                    object sameMod = null;
                    object ownAsset = null;
                    foreach (object item in items) {
                        DatabaseID itemID = MC_DatabaseMaster._instance.GetItemGUID(item, type);
                        if (MC_DatabaseMaster._instance.IsVanilla(itemID)) continue;
                        // Only non-vanilla items are ranked. Example: item X (own asset, other
                        // mod) followed by Y (same m_modID) gives Y. Without Y, X wins as an own
                        // asset; without either, the first non-vanilla item wins.
                        if (sameMod == null && itemID.m_modID == checkID.m_modID) sameMod = item;
                        if (ownAsset == null && MC_DatabaseMaster._instance.IsOwn(item)) ownAsset = item;
                        if (assetReturn == null) assetReturn = item;
                    }
                    assetReturn = sameMod ?? ownAsset ?? assetReturn;
                }

                if (assetReturn == null)
                {
                    // m_modID is set to -1 and the GUID is looked up directly; if that also fails,
                    // the next block retries with -2.
                    checkID.m_modID = -1;
                    if (MCCreatorController._instance.DebugMode) MC_Log.Info("MC_ItemSerializer.GetAsset  Found nothing so far, getting " + type.ToString() + " with vanilla mod_ID " + checkID);
                    assetReturn = MC_DatabaseMaster._instance.GetItemByGUID(checkID, type);
                }

                if (assetReturn == null)
                {
                    checkID.m_modID = -2;
                    if (MCCreatorController._instance.DebugMode) MC_Log.Info("MC_ItemSerializer.GetAsset  Found nothing so far, getting " + type.ToString() + " with modded mod_ID " + checkID);
                    assetReturn = MC_DatabaseMaster._instance.GetItemByGUID(checkID, type);
                }
            }

            // The base-unit fallback runs only for units, and only when the caller allows it. It
            // also applies to vanilla IDs whose GUID lookup failed.
            if (assetReturn == null && type == AssetType.UNIT && baseFallback) {
                assetReturn = FindBaseUnitFallback(id, name);
            }

            if (assetReturn == null)
            {
                if (MCCreatorController._instance.DebugMode) MC_Log.Info("MC_ItemSerializer.GetAsset  GOT NOTHING - Here's a list of all of them..");
                MC_DatabaseMaster._instance.PrintList(type);
            }

            if (MCCreatorController._instance.DebugMode) MC_Log.Info("MC_ItemSerializer.GetAsset  GOT " + type.ToString() + " " + MC_DatabaseMaster._instance.GetDisplayNameFromItem(assetReturn, type));

            return assetReturn;
        }

        /// <summary>
        /// Keeps the text after the last dot. LastIndexOf returns -1 when there is no dot, so the
        /// whole string comes back. Example: 'Some.Namespace.FleeDistance' gives 'FleeDistance'.
        /// </summary>
        private string GetChoppedString(string s)
        {
            return s.Substring(s.LastIndexOf(".") + 1);
        }
    }
}
