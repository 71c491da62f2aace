/*
 * Exposes a weapon GameObject to the creator's field editor. InitFields builds a tree of
 * MC_UIGroup entries for the weapon held under ModeType.EDIT_WEAPON, and DataFromAsset and
 * DataToAsset read and write the values behind those entries by matching each field's string name.
 * Names take the form "Component:member", or are bare names such as "Name", "Scale" and
 * "Materials", so the same string has to be used in InitFields and in both accessors. Projectile
 * and unit references cross this boundary as DatabaseID values, resolved through
 * MC_DatabaseMaster, which also clones projectiles whenever they are assigned or a weapon is
 * copied. The last three methods copy hold position, rotation and scale from one weapon onto
 * another.
 */
using UnityEngine;

using Landfall.TABS;
using TFBGames;
using GarneNo.Database;
using GarneNo.Fields;

namespace GarneNo.Assets
{
    public class MC_AssetHandler_Weapon
    {
        /// <summary>
        /// Created eagerly as the single shared instance. The class keeps no other state, so every
        /// call works only on the GameObject it is given or looked up.
        /// </summary>
        public static readonly MC_AssetHandler_Weapon _instance = new MC_AssetHandler_Weapon();

        #region Fields

        /// <summary>
        /// Builds a fresh tree on each call. "Weapon Main" is always added, and the melee, ranged
        /// and collision groups are added only when the matching component sits on the weapon. For
        /// example, a weapon with only a RangeWeapon yields ROOT with "Weapon Main" and "Weapon
        /// Ranged", the latter holding its sound, "Projectile" and "Position &amp; Rotation"
        /// subgroups.
        /// </summary>
        public MC_UIGroup InitFields()
        {
            // The direct cast throws an InvalidCastException if the edit-weapon holder's AssetItem
            // is not a GameObject.
            GameObject weapon = (GameObject)MC_FieldMaster._instance.FieldHolderList[ModeType.EDIT_WEAPON].AssetItem;

            // These lookups use GetComponent on the root object only, so a component that lives
            // only on a child adds no group here. The accessor methods, by contrast, mostly search
            // children with GetComponentInChildren.
            MeleeWeapon meleeWeapon = weapon.GetComponent<MeleeWeapon>();
            RangeWeapon rangeWeapon = weapon.GetComponent<RangeWeapon>();
            CollisionWeapon collisionWeapon = weapon.GetComponent<CollisionWeapon>();
            CollisionSound collisionSound = weapon.GetComponent<CollisionSound>();

            //-- ROOT --\\
            MC_UIGroup root = new MC_UIGroup("ROOT", "ROOT");

            //-- WEAPON --\\
            string printNameGeneral = "Weapon Main";
            // The group is added whatever components exist. The extra true argument is passed only
            // here.
            MC_UIGroup generalGroup = root.AddGroup(printNameGeneral, printNameGeneral, true);
            generalGroup.AddData(UI_FieldType.EDITTEXT, "Name", "Weapon Name", AssetType.UNIT);
            generalGroup.AddData(UI_FieldType.VECTOR3, "Scale", "Weapon Scale", AssetType.UNIT);
            // The list takes a single MATERIAL template entry. DataFromAsset answers "Materials"
            // with the material count and answers each "Material" entry per listIndex.
            generalGroup.AddList("Materials", "Materials", new MC_UIData(UI_FieldType.MATERIAL, "Material", "Material", false, AssetType.MATERIAL));
            //-- AbstractWeapon --
            generalGroup.AddData(UI_FieldType.FLOAT, "Weapon:internalCooldown", "Cooldown", AssetType.UNIT);
            generalGroup.AddData(UI_FieldType.BOOL, "Weapon:randomCooldown", "RandomCooldown", AssetType.UNIT);
            generalGroup.AddData(UI_FieldType.FLOAT, "Weapon:maxRange", "MaxRange", AssetType.UNIT);
            generalGroup.AddData(UI_FieldType.FLOAT, "Weapon:maxAngle", "MaxAngle", AssetType.UNIT);
            generalGroup.AddData(UI_FieldType.BOOL, "Weapon:useTargetingWhenPossessed", "UseTargetingWhenPossessed", AssetType.UNIT);

            //-- MeleeWeapon --\\
            if (meleeWeapon != null)
            {
                string printNameGeneralMelee = "Weapon Melee";
                MC_UIGroup generalGroupMelee = root.AddGroup(printNameGeneralMelee, printNameGeneralMelee);
                generalGroupMelee.AddData(UI_FieldType.FLOAT, "MeleeWeapon:curveForce", "SwingForce", AssetType.UNIT);
                generalGroupMelee.AddData(UI_FieldType.BOOL, "MeleeWeapon:canDealDamageOutSideOfSwing", "CanDealDamageOutSideOfSwing", AssetType.UNIT);

                string printNameSounds = "WeaponSounds";
                MC_UIGroup generalGroupSounds = generalGroupMelee.AddGroup(printNameSounds, printNameSounds);
                string printNameAttackSound = "AttackSound";
                MC_UIGroup generalGroupAttackSound = generalGroupSounds.AddGroup(printNameAttackSound, printNameAttackSound);
                generalGroupAttackSound.AddData(UI_FieldType.SOUND, "MeleeWeapon:soundRef", "AttackSound", AssetType.UNIT);
                generalGroupAttackSound.AddData(UI_FieldType.FLOAT, "MeleeWeapon:soundDelay", "AttackSoundDelay", AssetType.UNIT);

                // Relies on Unity's implicit bool conversion. The check is nested in the melee
                // branch, so the CollisionSound group shows only when a MeleeWeapon is also
                // present.
                if( collisionSound )
                {
                    string printNameCollisionSound = "CollisionSound";
                    MC_UIGroup generalGroupCollisionSound = generalGroupSounds.AddGroup(printNameCollisionSound, printNameCollisionSound);
                    generalGroupCollisionSound.AddData(UI_FieldType.SOUND, "CollisionSound:soundEffectRef", "CollisionSound", AssetType.UNIT);
                    generalGroupCollisionSound.AddData(UI_FieldType.BOOL, "CollisionSound:onlySoundOnRig", "OnlySoundOnRig", AssetType.UNIT);
                }
            }

            //-- RangeWeapon --\\
            if (rangeWeapon != null)
            {
                //GENERAL:
                string printNameGeneralRange = "Weapon Ranged";
                MC_UIGroup generalGroupRange = root.AddGroup(printNameGeneralRange, printNameGeneralRange);
                generalGroupRange.AddData(UI_FieldType.FLOAT, "RangeWeapon:shootRecoil", "ShootRecoil", AssetType.UNIT);
                generalGroupRange.AddData(UI_FieldType.FLOAT, "RangeWeapon:torsoRecoil", "TorsoRecoil", AssetType.UNIT);
                generalGroupRange.AddData(UI_FieldType.FLOAT, "RangeWeapon:charge", "Charge", AssetType.UNIT);
                string printNameSoundsRange = "WeaponSound";
                MC_UIGroup generalGroupSound = generalGroupRange.AddGroup(printNameSoundsRange, printNameSoundsRange);
                generalGroupSound.AddData(UI_FieldType.SOUND, "RangeWeapon:soundRef", "ShootSound", AssetType.UNIT);
                generalGroupSound.AddData(UI_FieldType.FLOAT, "RangeWeapon:soundDelay", "SoundDelay", AssetType.UNIT);

                //PROJECTILE
                string printNameGeneralRangeProjectile = "Projectile";
                MC_UIGroup generalGroupRangeProjectile = generalGroupRange.AddGroup(printNameGeneralRangeProjectile, printNameGeneralRangeProjectile);
                // LISTITEM values are exchanged as DatabaseID. DataFromAsset returns the GUID of
                // the current projectile or unit, and DataToAsset resolves a GUID back into an
                // object.
                generalGroupRangeProjectile.AddData(UI_FieldType.LISTITEM, "RangeWeapon:ObjectToSpawn", "ObjectToSpawn", AssetType.PROJECTILE);
                generalGroupRangeProjectile.AddData(UI_FieldType.LISTITEM, "RangeWeapon:unitToSpawn", "UnitToSpawn", AssetType.UNIT);
                generalGroupRangeProjectile.AddData(UI_FieldType.INT, "RangeWeapon:numberOfObjects", "NumberOfObjects", AssetType.UNIT);
                generalGroupRangeProjectile.AddData(UI_FieldType.INT, "RangeWeapon:maxProjectilesPerFrane", "MaxProjectilesPerFrame", AssetType.UNIT);
                generalGroupRangeProjectile.AddData(UI_FieldType.FLOAT, "RangeWeapon:spawnDelay", "SpawnDelay", AssetType.UNIT);
                generalGroupRangeProjectile.AddData(UI_FieldType.FLOAT, "RangeWeapon:delayPerSpawn", "DelayPerSpawn", AssetType.UNIT);
                generalGroupRangeProjectile.AddData(UI_FieldType.FLOAT, "RangeWeapon:spread", "Spread", AssetType.UNIT);
                generalGroupRangeProjectile.AddData(UI_FieldType.FLOAT, "RangeWeapon:projectileSpeedSpread", "SpeedSpread", AssetType.UNIT);
                generalGroupRangeProjectile.AddData(UI_FieldType.FLOAT, "RangeWeapon:extraSpreadInMelee", "ExtraSpreadInMelee", AssetType.UNIT);
                generalGroupRangeProjectile.AddData(UI_FieldType.FLOAT, "RangeWeapon:extraCDInMelee", "ExtraCDInMelee", AssetType.UNIT);

                string printNameGeneralPosRot = "Position & Rotation";
                MC_UIGroup generalGroupPosRot = generalGroupRange.AddGroup(printNameGeneralPosRot, printNameGeneralPosRot);
                generalGroupPosRot.AddData(UI_FieldType.FLOAT, "RangeWeapon:randomX", "RandomX", AssetType.UNIT);
                generalGroupPosRot.AddData(UI_FieldType.FLOAT, "RangeWeapon:randomY", "RandomY", AssetType.UNIT);
                generalGroupPosRot.AddData(UI_FieldType.FLOAT, "RangeWeapon:randomZ", "RandomZ", AssetType.UNIT);
                generalGroupPosRot.AddData(UI_FieldType.FLOAT, "RangeWeapon:randomPosition", "RandomPosition", AssetType.UNIT);
                generalGroupPosRot.AddData(UI_FieldType.VECTOR3, "RangeWeapon:positionOffset", "PositionOffset", AssetType.UNIT);
                // The label after the colon carries the dropdown options, separated by slashes.
                generalGroupPosRot.AddData(UI_FieldType.DROPDOWN, "RangeWeapon:spawnPosition", "SpawnPosition:ShootPosition/TargetPosition/GroundPosition/OwnTorso", AssetType.UNIT);
                generalGroupPosRot.AddData(UI_FieldType.DROPDOWN, "RangeWeapon:spawnRotation", "SpawnRotation:TowardsTarget/Up/Identity/TowardsTargetWithoutY/CharacterForward", AssetType.UNIT);
                generalGroupPosRot.AddData(UI_FieldType.FLOAT, "RangeWeapon:characterForwardOffset", "CharacterForwardOffset", AssetType.UNIT);
                generalGroupPosRot.AddData(UI_FieldType.FLOAT, "RangeWeapon:clampRange", "ClampRange", AssetType.UNIT);

            }

            //-- CollisionWeapon --\\
            if (collisionWeapon)
            {
                string printNameGeneralHit = "Collision";
                MC_UIGroup generalGroupHit = root.AddGroup(printNameGeneralHit, printNameGeneralHit);
                generalGroupHit.AddData(UI_FieldType.FLOAT, "CollisionWeapon:damage", "Damage", AssetType.UNIT);
                generalGroupHit.AddData(UI_FieldType.FLOAT, "CollisionWeapon:onImpactForce", "ImpactForce", AssetType.UNIT);
                generalGroupHit.AddData(UI_FieldType.FLOAT, "CollisionWeapon:screenShakeMultiplier", "ScreenShake", AssetType.UNIT);
                generalGroupHit.AddData(UI_FieldType.BOOL, "CollisionWeapon:ignoreTeamMates", "IgnoreTeamMates", AssetType.UNIT);
                generalGroupHit.AddData(UI_FieldType.BOOL, "CollisionWeapon:hitFasterAfterDealDamage", "HitFasterAfterDealDamage", AssetType.UNIT);
            }

            // Nothing is cached, so a changed component set shows up on the next call.
            return root;
        }

        /// <summary>
        /// Mutates the given weapon in place and returns that same instance. If a RangeWeapon has a
        /// projectile, the reference is swapped for a database clone, so the copied weapon no
        /// longer shares the projectile object it started with.
        /// </summary>
        public GameObject CloneAllSubAssets(GameObject weapon)
        {
            if (MCCreatorController._instance.DebugMode) Debug.Log("MC_AssetHandler_Weapon.CloneAllSubAssets " + weapon);

            RangeWeapon rangeWeapon = weapon.GetComponent<RangeWeapon>();
            if (rangeWeapon != null && rangeWeapon.ObjectToSpawn != null)
            {
                if (MCCreatorController._instance.DebugMode) Debug.Log("MC_AssetHandler_Weapon.CloneAllSubAssets Cloning rangeWeapon.ObjectToSpawn..");
                // The clone replaces the reference. The previous projectile is left untouched.
                rangeWeapon.ObjectToSpawn = MC_DatabaseMaster._instance.CloneItemGameObject(rangeWeapon.ObjectToSpawn, AssetType.PROJECTILE);
            }

            return weapon;
        }

        /// <summary>
        /// Resolves a field name to the weapon's current value. Exact-match names are tried first
        /// and substring matches last. Any name not handled returns the string "ParamNotFound"
        /// rather than null, so callers get an object of a different type back.
        /// </summary>
        public object DataFromAsset(string paramName, GameObject weapon, int listIndex = -1, int parentListIndex = -1)
        {
            if (paramName == "Name") return MC_DatabaseMaster._instance.GetDisplayNameFromItem(weapon, AssetType.WEAPON);

            else if (paramName == "Scale") return weapon.transform.localScale;

            else if (paramName == "Weapon:ENABLEMELEE")
            {
                // Yields false both when no MeleeWeapon exists in the hierarchy and when one
                // exists but is disabled.
                return (weapon.GetComponentInChildren<MeleeWeapon>() != null && weapon.GetComponentInChildren<MeleeWeapon>().enabled) ? true : false;
            }
            else if (paramName == "Weapon:ENABLERANGED")
            {
                return (weapon.GetComponentInChildren<RangeWeapon>() != null && weapon.GetComponentInChildren<RangeWeapon>().enabled) ? true : false;
            }

            else if ( paramName == "RangeWeapon:ObjectToSpawn" && weapon.GetComponentInChildren<RangeWeapon>() != null )
            {
                if (weapon.GetComponent<RangeWeapon>().ObjectToSpawn != null)
                {
                    GameObject obj = weapon.GetComponent<RangeWeapon>().ObjectToSpawn;
                    ProjectileEntity projEntity = obj.GetComponent<ProjectileEntity>();
                    
                    if (MCCreatorController._instance.DebugMode) Debug.Log(weapon + " GETTING OBJTOSPAWN - " + obj);
                    if (MCCreatorController._instance.DebugMode) Debug.Log(weapon + " GETTING PROJ - " + projEntity);

                    // Reading has a side effect here. A projectile without a ProjectileEntity gets
                    // one, with a new DatabaseID whose m_modID is set to -1, and it is then
                    // registered with the database as a PROJECTILE, so later reads return the same
                    // GUID.
                    if (projEntity == null)
                    {
                        projEntity = obj.AddComponent<ProjectileEntity>();
                        DatabaseID id = DatabaseID.NewID();
                        id.m_modID = -1;
                        projEntity.Entity = new DatabaseEntity();
                        projEntity.Entity.Name = obj.name;
                        projEntity.Entity.GUID = id;
                        // Passed by ref, so AddItemToDatabase can replace obj. The GUID returned
                        // below still comes from projEntity, which was attached to the original
                        // object.
                        MC_DatabaseMaster._instance.AddItemToDatabase( ref obj, AssetType.PROJECTILE, id);
                    }

                    return projEntity.Entity.GUID;
                }
                // With no projectile set, a default-constructed DatabaseID is returned in place of
                // null.
                return new DatabaseID();
            }
            else if (paramName == "RangeWeapon:unitToSpawn" && weapon.GetComponentInChildren<RangeWeapon>() != null)
            {
                if (weapon.GetComponent<RangeWeapon>().unitToSpawn != null)
                {
                    return MC_DatabaseMaster._instance.GetItemGUID(weapon.GetComponent<RangeWeapon>().unitToSpawn, AssetType.UNIT);

                }
                return new DatabaseID();
            }

            else if( paramName.Contains("Materials"))     return MC_AssetHandler._instance.GetMaterialCount( weapon, AssetType.WEAPON );
            else if( paramName.Contains("Material") )     return MC_AssetHandler._instance.GetMaterial( weapon, AssetType.WEAPON, listIndex );

            return "ParamNotFound";
        }

        /// <summary>
        /// Writes value into the weapon for the named field. The value is cast directly to the type
        /// the branch expects (string, Vector3, bool or DatabaseID), so a wrong type throws.
        /// Returns false only when no branch matches. A recognised name returns true even when
        /// nothing changes, as when a CollisionSound field is set on a weapon without a
        /// CollisionWeapon.
        /// </summary>
        public bool DataToAsset(string paramName, GameObject weapon, object value, int listIndex = -1, int parentListIndex = -1)
        {
            if (paramName == "Name") MC_DatabaseMaster._instance.SetItemName(weapon, (string)value, AssetType.WEAPON);
            else if (paramName == "Scale") weapon.transform.localScale = (Vector3)value;
            else if (paramName == "Weapon:ENABLEMELEE")
            {
                if (MCCreatorController._instance.DebugMode) Debug.Log("ENABLE MELEE - " + (bool)value);
                if ((bool)value)
                {
                    MeleeWeapon comp = weapon.GetComponentInChildren<MeleeWeapon>();
                    // A missing MeleeWeapon is added to the root object with its default values.
                    // Disabling only turns off an existing component and never removes it.
                    if (comp == null) weapon.AddComponent<MeleeWeapon>();
                    else comp.enabled = true;
                }
                else
                {
                    MeleeWeapon comp = weapon.GetComponentInChildren<MeleeWeapon>();
                    if (comp != null) comp.enabled = false;
                }
            }
            else if (paramName == "Weapon:ENABLERANGED")
            {
                if ((bool)value)
                {
                    RangeWeapon comp = weapon.GetComponentInChildren<RangeWeapon>();
                    if (comp == null)
                    {
                        //ADD SHOOTPOSITION && RANGEWEAPON:
                        if (weapon.GetComponentInChildren<ShootPosition>() == null)
                        {
                            // When no ShootPosition exists anywhere under the weapon, a "shootPos"
                            // child is created first at the weapon's own origin, with identity
                            // rotation and unit scale.
                            GameObject shootPos = new GameObject("shootPos");
                            shootPos.transform.SetParent(weapon.transform);
                            shootPos.transform.localPosition = Vector3.zero;
                            shootPos.transform.localScale = Vector3.one;
                            shootPos.transform.localRotation = Quaternion.identity;
                            shootPos.AddComponent<ShootPosition>();
                        }

                        comp = weapon.AddComponent<RangeWeapon>();
                        // A new RangeWeapon starts with a clone of the first projectile in the
                        // database. This expects the projectile collection to hold at least one
                        // entry.
                        comp.ObjectToSpawn = MC_DatabaseMaster._instance.CloneItemGameObject(MC_DatabaseMaster._instance.db.GetProjectiles()[0].gameObject, AssetType.PROJECTILE);
                    }
                    else
                    {
                        comp.enabled = true;
                    }
                }
                else
                {
                    RangeWeapon comp = weapon.GetComponentInChildren<RangeWeapon>();
                    if (comp != null) comp.enabled = false;
                }
            }
            else if (paramName == "RangeWeapon:ObjectToSpawn" && weapon.GetComponentInChildren<RangeWeapon>() != null)
            {
                if (value != null )
                {
					GameObject cur = weapon.GetComponentInChildren<RangeWeapon>().ObjectToSpawn;
					// The current projectile is handed to DestroyItem before the replacement is
					// looked up, because each weapon holds its own clone.
					if (cur != null) MC_DatabaseMaster._instance.DestroyItem(cur, AssetType.PROJECTILE);
					GameObject val = (GameObject)MC_DatabaseMaster._instance.GetItemByGUID((DatabaseID)value, AssetType.PROJECTILE);
					// The chosen database projectile is cloned rather than referenced, so later
					// edits to this weapon's projectile stay on the clone.
					val = MC_DatabaseMaster._instance.CloneItemGameObject(val, AssetType.PROJECTILE);
					// Adds a Projectile component if the clone has none.
					if (val.GetComponent<Projectile>() == null) val.AddComponent<Projectile>();

					weapon.GetComponentInChildren<RangeWeapon>().ObjectToSpawn = val;
				}
				else
				{
					// A null value only clears the reference and does not pass the old projectile
					// to DestroyItem.
					weapon.GetComponentInChildren<RangeWeapon>().ObjectToSpawn = null;
				}
			}
			else if (paramName == "RangeWeapon:unitToSpawn" && weapon.GetComponentInChildren<RangeWeapon>() != null)
			{
				if (value != null)
				{
					// Casting the looked-up item to UnitBlueprint throws if the GUID resolves to
					// some other type.
					weapon.GetComponentInChildren<RangeWeapon>().unitToSpawn = (UnitBlueprint)MC_DatabaseMaster._instance.GetItemByGUID((DatabaseID)value, AssetType.UNIT);
				}
				else
				{
					weapon.GetComponentInChildren<RangeWeapon>().unitToSpawn = null;
				}
			}

			else if( paramName.Contains("Material") )
			{
				// Any other name containing "Material" lands here. listIndex picks the material
				// slot and value must be a DatabaseID.
				MC_AssetHandler._instance.SetMaterial(  weapon, 
                                                        AssetType.WEAPON, 
                                                        listIndex, 
                                                        (DatabaseID)value  );
			}

            else if( paramName.Contains("CollisionSound:"))
            {
                // CollisionSound fields are applied only when a CollisionWeapon exists on the root
                // object.
                if( weapon.GetComponent<CollisionWeapon>() != null )
                {
                    CollisionSound collSound = weapon.GetComponent< CollisionSound >();

                    if( paramName == "CollisionSound:soundEffectRef")
                    {
                        // Only setting the sound creates a missing CollisionSound. onlySoundOnRig
                        // is ignored until that has happened, so the sound must be set first.
                        if( collSound == null ) collSound = weapon.AddComponent< CollisionSound >();
                        collSound.soundEffectRef = (string)MC_DatabaseMaster._instance.GetItemByGUID( (DatabaseID)value, AssetType.SOUND );
                    }

                    else if( paramName == "CollisionSound:onlySoundOnRig" )
                    {
                        if( collSound != null ) collSound.onlySoundOnRig = (bool)value;

                    }
                }
            }

            else return false;
            // Reached by every matched branch, including those that skipped their work.
            return true;
        }

        

        /// <summary>
        /// The hold position is copied only when the source has a Holdable in its hierarchy.
        /// Rotation and scale are copied from the source root's local transform in every case.
        /// </summary>
        public void TransferWeaponTransform(GameObject sourceWeapon, GameObject targetWeapon)
        {
            if (sourceWeapon.GetComponentInChildren<Holdable>() != null) SetWeaponRelPos(targetWeapon, sourceWeapon.GetComponentInChildren<Holdable>().holdableData.relativePosition);
            SetWeaponRotation(targetWeapon, sourceWeapon.transform.localEulerAngles);
            SetWeaponScale(targetWeapon, sourceWeapon.transform.localScale);
        }

        public void SetWeaponRelPos(GameObject weapon, Vector3 relPos)
        {
            // The null check covers only the weapon. A weapon with no Holdable in its hierarchy
            // throws a NullReferenceException here.
            if (weapon != null) weapon.GetComponentInChildren<Holdable>().holdableData.relativePosition = relPos;
        }
        public void SetWeaponRotation(GameObject weapon, Vector3 localEuler)
        {
            if (weapon != null) weapon.transform.localEulerAngles = localEuler;
        }
        public void SetWeaponScale(GameObject weapon, Vector3 localScale)
        {
            if (weapon != null) weapon.transform.localScale = localScale;
        }
        #endregion
    }
}
