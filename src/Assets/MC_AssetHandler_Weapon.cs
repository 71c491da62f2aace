/*
 * Builds the field tree for the weapon editor and moves values between those fields and a weapon
 * GameObject, keyed by strings such as "RangeWeapon:spread". InitFields decides which groups
 * appear from the components on the edited asset. DataFromAsset and DataToAsset take the same
 * keys: prefixed keys go to helper classes or to local handlers, exact names go to a switch, and
 * anything left over falls to material handling or a "not found" result. A key added in InitFields
 * therefore needs a matching branch here or in a helper, or it reads back as "ParamNotFound".
 * CloneAllSubAssets and the transform setters work directly on the weapon object passed in.
 */
using StructEditor_Pro;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Landfall.TABS;
using UnityEngine.Events;
using GarneNo.Fields;
using Landfall.TABS.UI;
using Landfall.TABS.Workshop;
using GarneNo.Database;
using static RangeWeapon;
using static Landfall.TABS.MeleeWeaponCurveAnimator;
using Assets.Scripts.Utils;

namespace GarneNo.Assets {
	public class MC_AssetHandler_Weapon
    {
		/// <summary>
		/// Created eagerly when the class loads. The class has no instance fields, so any state it
		/// uses lives in the other singletons it calls and in MC_SettingStash.
		/// </summary>
		public static readonly MC_AssetHandler_Weapon _instance = new MC_AssetHandler_Weapon();

		/// <summary>
		/// Uses GetComponent, so only components on the root asset object decide which melee,
		/// ranged and collision groups are added. The read and write methods search children
		/// instead.
		/// </summary>
		public MC_UIGroup InitFields(){
			GameObject rootItem = (GameObject) MC_FieldMaster._instance.FieldHolderList[ModeType.EDIT_WEAPON].AssetItem;
			MeleeWeapon melee = rootItem.GetComponent<MeleeWeapon>();
			RangeWeapon range = rootItem.GetComponent<RangeWeapon>();
			CollisionWeapon collisionWeapon = rootItem.GetComponent<CollisionWeapon>();
			// Used only inside the melee branch, so a collision sound group appears only when the
			// root has both MeleeWeapon and CollisionSound.
			CollisionSound collisionSound = rootItem.GetComponent<CollisionSound>();

			//ROOT
			MC_UIGroup rootGroup = new MC_UIGroup("ROOT","ROOT",false,true);

			//MAIN
			string mainGroupName = "Weapon Main";
			// Added for every weapon kind. Keys like "Weapon:maxRange" have no case in
			// DataFromAsset, so they get the ParamNotFound result there.
			MC_UIGroup mainGroup = rootGroup.AddGroup(mainGroupName,mainGroupName,true);

			//EDITTEXT
			mainGroup.AddData(UI_FieldType.EDITTEXT,"Name","Weapon Name",AssetType.UNIT);

			//VECTOR
			mainGroup.AddData(UI_FieldType.VECTOR3,"Scale","Weapon Scale",AssetType.UNIT);

			//MATERIAL
			mainGroup.AddList("Materials","Materials",new MC_UIData(UI_FieldType.MATERIAL,"Material","Material",false,AssetType.MATERIAL));

			//FLOAT
			mainGroup.AddData(UI_FieldType.FLOAT,"Weapon:internalCooldown","Cooldown",AssetType.UNIT);

			//BOOL
			mainGroup.AddData(UI_FieldType.BOOL,"Weapon:randomCooldown","RandomCooldown",AssetType.UNIT);

			//FLOAT
			mainGroup.AddData(UI_FieldType.FLOAT,"Weapon:maxRange","MaxRange",AssetType.UNIT);
			mainGroup.AddData(UI_FieldType.FLOAT,"Weapon:maxAngle","MaxAngle",AssetType.UNIT);
			mainGroup.AddData(UI_FieldType.BOOL,"Weapon:useTargetingWhenPossessed","UseTargetingWhenPossessed",AssetType.UNIT);

			//SWING TRAIL
			MC_UIGroup trailGroup = mainGroup.AddGroup("SwingTrail","Swing Trail",false);
			// These MCTrail keys are served by the trail branches of DataFromAsset and
			// DataToAsset, not by a component field.
			trailGroup.AddData(UI_FieldType.BOOL,"MCTrail:enabled","Enabled",AssetType.UNIT);
			trailGroup.AddData(UI_FieldType.FLOAT,"MCTrail:width","Width",AssetType.UNIT);
			trailGroup.AddData(UI_FieldType.FLOAT,"MCTrail:time","Length (seconds)",AssetType.UNIT);
			// Colour and opacity are edited separately and merged again by
			// MC_WeaponFx.SetTrailColor when written.
			trailGroup.AddData(UI_FieldType.VECTOR3,"MCTrail:color","Colour R,G,B (0-1)",AssetType.UNIT);
			trailGroup.AddData(UI_FieldType.FLOAT,"MCTrail:alpha","Opacity (0-1)",AssetType.UNIT);

			//MELEE
			if(melee != null){
				// Added only when the root object carries a MeleeWeapon.
				MC_UIGroup meleeGroup = rootGroup.AddGroup("Weapon Melee","Weapon Melee",false);
				
				//FLOAT
				meleeGroup.AddData(UI_FieldType.FLOAT,"MeleeWeapon:curveForce","SwingForce",AssetType.UNIT);

				//BOOL
				meleeGroup.AddData(UI_FieldType.BOOL,"MeleeWeapon:canDealDamageOutSideOfSwing","CanDealDamageOutSideOfSwing",AssetType.UNIT);

				//WEAPON SOUNDS 
				MC_UIGroup weaponSoundsGroup = meleeGroup.AddGroup("WeaponSounds","WeaponSounds",false);

				MC_UIGroup attackSoundGroup = weaponSoundsGroup.AddGroup("AttackSound","AttackSound",false);
				attackSoundGroup.AddData(UI_FieldType.SOUND,"MeleeWeapon:soundRef","AttackSound",AssetType.UNIT);
				attackSoundGroup.AddData(UI_FieldType.FLOAT,"MeleeWeapon:soundDelay","AttackSoundDelay",AssetType.UNIT);
				// The tag strings "atk", "col" and "shot" keep the three sound groups built by
				// MC_SoundExtras apart.
				MC_SoundExtras.AddUI(attackSoundGroup,"atk");

				//COLLSION SOUNDS 
				if(collisionSound){
					// Writes to these keys in DataToAsset also need a CollisionWeapon on the root,
					// or they change nothing.
					MC_UIGroup collSoundGroup = weaponSoundsGroup.AddGroup("CollisionSound","CollisionSound",false);
					collSoundGroup.AddData(UI_FieldType.SOUND,"CollisionSound:soundEffectRef","CollisionSound",AssetType.UNIT);
					collSoundGroup.AddData(UI_FieldType.BOOL,"CollisionSound:onlySoundOnRig","OnlySoundOnRig",AssetType.UNIT);
					MC_SoundExtras.AddUI(collSoundGroup,"col");
				}

			}

			//RANGED
			if(range != null){
				// Added only when the root object carries a RangeWeapon.
				MC_UIGroup rangedGroup = rootGroup.AddGroup("Weapon Ranged","Weapon Ranged",false);

				//FLOAT
				rangedGroup.AddData(UI_FieldType.FLOAT,"RangeWeapon:shootRecoil","ShootRecoil",AssetType.UNIT);
				rangedGroup.AddData(UI_FieldType.FLOAT,"RangeWeapon:torsoRecoil","TorsoRecoil",AssetType.UNIT);
				rangedGroup.AddData(UI_FieldType.FLOAT,"RangeWeapon:charge","Charge",AssetType.UNIT);

				// MUZZLE FLASH
				MC_UIGroup muzzleGroup = rangedGroup.AddGroup("MuzzleFlash","Muzzle Flash",false);
				muzzleGroup.AddData(UI_FieldType.LISTITEM,"MCMuzzle:fx","Effect",AssetType.FX);
				// The dropdown index is one more than the stored particleID; see the read and
				// write branches for the mapping.
				muzzleGroup.AddData(UI_FieldType.DROPDOWN,"MCMuzzle:particle",MC_Compat.ParticleDropdownLabel("Built-in Particle"),AssetType.UNIT);
				muzzleGroup.AddData(UI_FieldType.FLOAT,"MCMuzzle:scale","EffectScale",AssetType.UNIT);

				// MAGAZINE & RELOAD
				MC_UIGroup magGroup = rangedGroup.AddGroup("Magazine","Magazine & Reload",false);
				magGroup.AddData(UI_FieldType.INT,"RangeWeapon:magSize","MagazineSize",AssetType.UNIT);
				magGroup.AddData(UI_FieldType.FLOAT,"RangeWeapon:reloadTime","ReloadTime",AssetType.UNIT);
				magGroup.AddData(UI_FieldType.BOOL,"RangeWeapon:useSpawnDelayForEveryShot","SpawnDelayEveryShot",AssetType.UNIT);

				//RANGED SOUNDS 
				MC_UIGroup soundGroup = rangedGroup.AddGroup("WeaponSound","WeaponSound",false);
				soundGroup.AddData(UI_FieldType.SOUND,"RangeWeapon:soundRef","ShootSound",AssetType.UNIT);
				soundGroup.AddData(UI_FieldType.FLOAT,"RangeWeapon:soundDelay","SoundDelay",AssetType.UNIT);
				MC_SoundExtras.AddUI(soundGroup,"shot");

				//PROJECTILE
				MC_UIGroup projectileGroup = rangedGroup.AddGroup("Projectile","Projectile",false);
				projectileGroup.AddData(UI_FieldType.LISTITEM,"RangeWeapon:ObjectToSpawn","ObjectToSpawn",AssetType.PROJECTILE);
				projectileGroup.AddData(UI_FieldType.LISTITEM,"RangeWeapon:unitToSpawn","UnitToSpawn",AssetType.UNIT);
				projectileGroup.AddData(UI_FieldType.INT,"RangeWeapon:numberOfObjects","NumberOfObjects",AssetType.UNIT);
				projectileGroup.AddData(UI_FieldType.INT,"RangeWeapon:maxProjectilesPerFrane","MaxProjectilesPerFrame",AssetType.UNIT);
				projectileGroup.AddData(UI_FieldType.FLOAT,"RangeWeapon:spawnDelay","SpawnDelay",AssetType.UNIT);
				projectileGroup.AddData(UI_FieldType.FLOAT,"RangeWeapon:delayPerSpawn","DelayPerSpawn",AssetType.UNIT);
				projectileGroup.AddData(UI_FieldType.FLOAT,"RangeWeapon:spread","Spread",AssetType.UNIT);
				projectileGroup.AddData(UI_FieldType.FLOAT,"RangeWeapon:projectileSpeedSpread","SpeedSpread",AssetType.UNIT);
				projectileGroup.AddData(UI_FieldType.FLOAT,"RangeWeapon:extraSpreadInMelee","ExtraSpreadInMelee",AssetType.UNIT);
				projectileGroup.AddData(UI_FieldType.FLOAT,"RangeWeapon:extraCDInMelee","ExtraCDInMelee",AssetType.UNIT);

				//POSITION AND RANDOM
				MC_UIGroup posAndRandomGroup = rangedGroup.AddGroup("Position & Rotation","Position & Rotation",false);
				posAndRandomGroup.AddData(UI_FieldType.FLOAT,"RangeWeapon:randomX","RandomX",AssetType.UNIT);
				posAndRandomGroup.AddData(UI_FieldType.FLOAT,"RangeWeapon:randomY","RandomY",AssetType.UNIT);
				posAndRandomGroup.AddData(UI_FieldType.FLOAT,"RangeWeapon:randomZ","RandomZ",AssetType.UNIT);
				posAndRandomGroup.AddData(UI_FieldType.FLOAT,"RangeWeapon:randomPosition","RandomPosition",AssetType.UNIT);
				posAndRandomGroup.AddData(UI_FieldType.VECTOR3,"RangeWeapon:positionOffset","PositionOffset",AssetType.UNIT);
				// The label carries the option names after the colon, separated by slashes; the
				// selected index is what gets stored.
				posAndRandomGroup.AddData(UI_FieldType.DROPDOWN,"RangeWeapon:spawnPosition","SpawnPosition:ShootPosition/TargetPosition/GroundPosition/OwnTorso",AssetType.UNIT);
				posAndRandomGroup.AddData(UI_FieldType.DROPDOWN,"RangeWeapon:spawnRotation","SpawnRotation:TowardsTarget/Up/Identity/TowardsTargetWithoutY/CharacterForward",AssetType.UNIT);
                posAndRandomGroup.AddData(UI_FieldType.FLOAT,"RangeWeapon:characterForwardOffset","CharacterForwardOffset",AssetType.UNIT);
				posAndRandomGroup.AddData(UI_FieldType.FLOAT,"RangeWeapon:clampRange","ClampRange",AssetType.UNIT);
			}

			// COLLISION WEAPON
			if (collisionWeapon) {
				// The hit effect group is nested here, so hit effect fields appear only for
				// weapons with a CollisionWeapon on the root.
				MC_UIGroup collision = rootGroup.AddGroup("Collision", "Collision", false);
				collision.AddData(UI_FieldType.FLOAT, "CollisionWeapon:damage", "Damage", AssetType.UNIT);
				collision.AddData(UI_FieldType.FLOAT, "CollisionWeapon:onImpactForce", "ImpactForce", AssetType.UNIT);
				collision.AddData(UI_FieldType.FLOAT, "CollisionWeapon:screenShakeMultiplier", "ScreenShake", AssetType.UNIT);
				collision.AddData(UI_FieldType.BOOL, "CollisionWeapon:ignoreTeamMates", "IgnoreTeamMates", AssetType.UNIT);
				collision.AddData(UI_FieldType.BOOL, "CollisionWeapon:hitFasterAfterDealDamage", "HitFasterAfterDealDamage", AssetType.UNIT);

                // HIT EFFECT - effect spawned at the hit point
				MC_UIGroup hitEffect = collision.AddGroup("HitEffect", "Hit Effect (spawned on hit)", false);
				hitEffect.AddData(UI_FieldType.LISTITEM, "MeleeWeaponSpawn:objectToSpawn", "Effect", AssetType.FX);
                hitEffect.AddData(UI_FieldType.VECTOR3, "MeleeWeaponSpawn:scale", "EffectScale", AssetType.UNIT);
				hitEffect.AddData(UI_FieldType.FLOAT, "MeleeWeaponSpawn:cd", "Cooldown", AssetType.UNIT);
				hitEffect.AddData(UI_FieldType.DROPDOWN, "MeleeWeaponSpawn:pos", "SpawnAt:WeaponPosition/ContactPoint", AssetType.UNIT);
				hitEffect.AddData(UI_FieldType.DROPDOWN, "MeleeWeaponSpawn:rot", "Rotation:TowardsHit/Normal/InverseNormal", AssetType.UNIT);
				// Adds the style groups from MC_HitFxStyle under the hit effect group.
				MC_HitFxStyle.AddGroups(hitEffect);
            }

            // WEAPON KIT EXTRAS - melee and collision weapons
            if (melee != null || collisionWeapon != null) {
                // A weapon with both melee and ranged parts gets both kit group sets, this one and
                // the gun groups below.
                MC_MeleeKit.AddGroups(rootGroup);
            }

            // WEAPON KIT EXTRAS - ranged weapons
            if (range != null) {
                MC_MeleeKit.AddGunGroups(rootGroup);
            }

            return rootGroup;
        }

		/// <summary>
		/// Points the weapon's projectile and hit effect templates at fresh database clones, so
		/// this weapon stops sharing them with the object it was copied from. The weapon is changed
		/// in place, and the same reference is returned.
		/// </summary>
		public GameObject CloneAllSubAssets(GameObject weapon){
			if(MCCreatorController._instance.DebugMode){Debug.Log("MC_AssetHandler_Weapon.CloneAllSubAssets "+weapon);}

			//CLONE OBJECT TO SPAWN
			var rangeWeapon = weapon.GetComponentInChildren<RangeWeapon>();
			if(rangeWeapon != null){
				if(rangeWeapon.ObjectToSpawn != null){
					if(MCCreatorController._instance.DebugMode){Debug.Log("MC_AssetHandler_Weapon.CloneAllSubAssets Cloning rangeWeapon.ObjectToSpawn..");}
					// The returned clone replaces the reference; the old projectile object is left
					// as it was.
					rangeWeapon.ObjectToSpawn = MC_DatabaseMaster._instance.CloneItemGameObject(rangeWeapon.ObjectToSpawn,AssetType.PROJECTILE);
				}
			}

			// CLONE THE HIT EFFECT TEMPLATE TOO - otherwise every weapon spawned from a parent
			// would share the same hit effect child object as its parent
			var hitEffect = weapon.GetComponentInChildren<MeleeWeaponSpawn>(true);
			// The true argument includes inactive children, matching the lookups in DataFromAsset
			// and SetMeleeHitEffect.
			if(hitEffect != null && hitEffect.objectToSpawn != null){
				hitEffect.objectToSpawn = MC_DatabaseMaster._instance.CloneItemGameObject(hitEffect.objectToSpawn,AssetType.FX);
			}

			return weapon;

		}

		/// <summary>
		/// Checks run in a fixed order: helper prefixes, then trail, muzzle and hit effect
		/// prefixes, then exact names, then material substrings. A prefixed key with no inner case
		/// falls through and ends as "ParamNotFound". listIndex is used only for materials, and
		/// parentListIndex only for sound extras.
		/// </summary>
		public object DataFromAsset(string paramName, GameObject weapon, int listIndex, int parentListIndex){

			// Both prefixes go to the same MC_MeleeKit reader.
			if(paramName.StartsWith("MCM:") || paramName.StartsWith("MCMB:")){
				return MC_MeleeKit.DataFromAsset(paramName, weapon);
			}

			if(paramName.StartsWith("MCSnd:")){
				return MC_SoundExtras.DataFromAsset(paramName, weapon, parentListIndex);
			}

			if(paramName.StartsWith("MCHitFx:")){
				return MC_HitFxStyle.DataFromAsset(paramName, weapon);
			}

			if(paramName.StartsWith("MCTrail:")){
				// With no trail present, the UI still gets defaults: width 0.25, time 0.15, white,
				// alpha 0.8.
				TrailRenderer trail = MC_WeaponFx.GetTrail(weapon);
				switch(paramName){
					case "MCTrail:enabled":
						return trail != null;
					case "MCTrail:width":
						return trail != null ? trail.widthMultiplier : 0.25f;
					case "MCTrail:time":
						return trail != null ? trail.time : 0.15f;
					case "MCTrail:color":
						return trail != null ? MC_WeaponFx.TrailColor(trail) : Vector3.one;
					case "MCTrail:alpha":
						return trail != null ? trail.startColor.a : 0.8f;
				}
			}

			if(paramName.StartsWith("MCMuzzle:")){
				MC_MuzzleFx mz = MC_WeaponFx.GetMuzzle(weapon);
				switch(paramName){
					case "MCMuzzle:fx":
						if(mz != null && mz.fx != null){ return MC_DatabaseMaster._instance.GetDisplayNameFromItem(mz.fx,AssetType.FX); }
						return "None";
					case "MCMuzzle:particle":
						// Maps the stored id to the dropdown index. A particleID of 2 shows as
						// index 3, and no muzzle shows as index 0.
						return mz != null ? mz.particleID + 1 : 0;
					case "MCMuzzle:scale":
						return mz != null ? mz.scale : 1f;
				}
			}

			if(paramName.StartsWith("MeleeWeaponSpawn:")){
				// Includes inactive children, so a hit effect on a disabled collision object is
				// still found.
				MeleeWeaponSpawn hitFx = weapon.GetComponentInChildren<MeleeWeaponSpawn>(true);
				switch(paramName){
					case "MeleeWeaponSpawn:objectToSpawn":
						if(hitFx != null && hitFx.objectToSpawn != null){ return MC_DatabaseMaster._instance.GetDisplayNameFromItem(hitFx.objectToSpawn,AssetType.FX); }
						return "None";
					case "MeleeWeaponSpawn:scale":
						// The scale belongs to the effect template object itself, not to the
						// MeleeWeaponSpawn component.
						return hitFx != null && hitFx.objectToSpawn != null ? hitFx.objectToSpawn.transform.localScale : Vector3.one;
					case "MeleeWeaponSpawn:cd":
						return hitFx != null ? hitFx.cd : 0.1f;
					case "MeleeWeaponSpawn:pos":
						// With no component this returns 1. SetMeleeHitEffect sets Pos.CONTACT
						// when it creates one.
						return hitFx != null ? (int)hitFx.pos : 1;
					case "MeleeWeaponSpawn:rot":
						return hitFx != null ? (int)hitFx.rot : 0;
				}
			}
			
			switch(paramName){
				
				case "Name":
					return MC_DatabaseMaster._instance.GetDisplayNameFromItem(weapon,AssetType.WEAPON);
				case "Scale":
					return weapon.transform.localScale;
				case "Weapon:ENABLEMELEE":
					// Gives the enabled flag, not whether the component exists. A weapon with no
					// MeleeWeapon reads as false.
					if(weapon.GetComponentInChildren<MeleeWeapon>() != null){ return weapon.GetComponentInChildren<MeleeWeapon>().enabled; }
					return false;
				case "Weapon:ENABLERANGED":
					if(weapon.GetComponentInChildren<RangeWeapon>() != null){ return weapon.GetComponentInChildren<RangeWeapon>().enabled; }
					return false;
				// Returns the projectile's DatabaseID, an empty DatabaseID when no projectile is
				// set, or "ParamNotFound" without a RangeWeapon.
				case "RangeWeapon:ObjectToSpawn":
					if(weapon.GetComponentInChildren<RangeWeapon>() != null){
						if(weapon.GetComponentInChildren<RangeWeapon>().ObjectToSpawn != null){

							GameObject projItem = weapon.GetComponentInChildren<RangeWeapon>().ObjectToSpawn;
							ProjectileEntity projData = projItem.GetComponent<ProjectileEntity>();

							if(MCCreatorController._instance.DebugMode){ Debug.Log(weapon+" GETTING OBJTOSPAWN - "+projItem); }
							if(MCCreatorController._instance.DebugMode){ Debug.Log(weapon+" GETTING PROJ - "+projData); }

							//IF NO PROJ DATA, NEW ADD
							if(projData == null ){
								projData = projItem.AddComponent<ProjectileEntity>();
								DatabaseID newPID = DatabaseID.NewID();
								newPID.m_modID = -1;
								projData.Entity = new DatabaseEntity(WorkshopContentType.PROJECTILE);
								projData.Entity.Name = projItem.name;
								projData.Entity.GUID = newPID;
								MC_DatabaseMaster._instance.AddItemToDatabase<GameObject>(ref projItem, AssetType.PROJECTILE,newPID);
							}
							
							return projData.Entity.GUID;
						}
						return new DatabaseID();
					}
					return "ParamNotFound";
				case "RangeWeapon:unitToSpawn":
					if(weapon.GetComponentInChildren<RangeWeapon>() != null){
						if(weapon.GetComponentInChildren<RangeWeapon>().unitToSpawn != null){
							// The unit is resolved to its GUID through the database rather than
							// read from the blueprint.
							return MC_DatabaseMaster._instance.GetItemGUID(weapon.GetComponentInChildren<RangeWeapon>().unitToSpawn,AssetType.UNIT);
						}
						return new DatabaseID();
					}
					return "ParamNotFound";

			}			

			// "Materials" must be checked first, because every key containing "Materials" also
			// contains "Material". "Materials" returns the count, and "Material" returns the entry
			// at listIndex.
			if(paramName.Contains("Materials")){
				return MC_AssetHandler._instance.GetMaterialCount(weapon,AssetType.WEAPON);
			}
			if(paramName.Contains("Material")){
				return MC_AssetHandler._instance.GetMaterial(weapon,AssetType.WEAPON,listIndex);
			}
			
			return "ParamNotFound";
		}

		/// <summary>
		/// Returns true when the key was handled and false for unknown keys or a missing
		/// RangeWeapon. Values are unboxed with direct casts, so each must be boxed as the exact
		/// type the matching read returns. For example, a boxed double sent to a float key throws
		/// InvalidCastException.
		/// </summary>
		public bool DataToAsset(string paramName, GameObject weapon, object value, int listIndex, int parentListIndex){

			// WEAPON KIT EXTRAS
			if(paramName.StartsWith("MCM:") || paramName.StartsWith("MCMB:")){
				// The kit writer's outcome is not checked; these keys always report true.
				MC_MeleeKit.DataToAsset(paramName, weapon, value);
				return true;
			}

			if(paramName.StartsWith("MCSnd:")){
				return MC_SoundExtras.DataToAsset(paramName, weapon, value, parentListIndex);
			}

			if(paramName.StartsWith("MCHitFx:")){
				return MC_HitFxStyle.DataToAsset(paramName, weapon, value);
			}

			// SWING TRAIL - added lazily; params are stashed (MC_SettingStash) so toggling the
			// feature off/on keeps the width/time/colour you last used instead of snapping back to defaults
			if(paramName.StartsWith("MCTrail:")){
				if(paramName == "MCTrail:enabled"){
					if((bool) value){
						// Records whether the trail existed before AddTrail, so stashed values
						// restore only onto a newly created trail and never overwrite a live one.
						bool wasThere = MC_WeaponFx.GetTrail(weapon) != null;
						TrailRenderer trl = MC_WeaponFx.AddTrail(weapon);
						// A null result, whether from an existing trail or nothing stashed, keeps
						// whatever values AddTrail gave the trail.
						Dictionary<string, object> rem = wasThere ? null : MC_SettingStash.Values(weapon, "MCTrail");
						if(rem != null){
							// These casts rely on the types saved in the disable branch: float
							// width, float time, Vector3 colour and float alpha.
							trl.widthMultiplier = (float) rem["width"];
							trl.time = (float) rem["time"];
							MC_WeaponFx.SetTrailColor(trl,(Vector3) rem["color"],(float) rem["alpha"]);
						}
					} else {
						// Values are stashed before RemoveTrail runs; reversing the order would
						// leave nothing to read.
						TrailRenderer trl = MC_WeaponFx.GetTrail(weapon);
						if(trl != null){ MC_SettingStash.SaveValues(weapon,"MCTrail",new Dictionary<string, object>{
							{ "width", trl.widthMultiplier },
							{ "time", trl.time },
							{ "color", MC_WeaponFx.TrailColor(trl) },
							{ "alpha", trl.startColor.a },
						}); }
						MC_WeaponFx.RemoveTrail(weapon);
					}
					return true;
				}
				TrailRenderer t = MC_WeaponFx.GetTrail(weapon);
				// Editing any trail value creates the trail if it is missing, so setting a width
				// also turns the trail on.
				if(t == null){ t = MC_WeaponFx.AddTrail(weapon); }
				switch(paramName){
					case "MCTrail:width":
						// Clamped at 0, so -1 becomes 0.
						t.widthMultiplier = Mathf.Max(0f,(float) value);
						break;
					case "MCTrail:time":
						// Never below 0.01, so 0 becomes 0.01.
						t.time = Mathf.Max(0.01f,(float) value);
						break;
					case "MCTrail:color":
						// Passes the current alpha so a colour edit keeps the opacity; the alpha
						// case keeps the current colour the same way.
						MC_WeaponFx.SetTrailColor(t,(Vector3) value,t.startColor.a);
						break;
					case "MCTrail:alpha":
						// Clamped to 0 to 1, so 1.5 becomes 1.
						MC_WeaponFx.SetTrailColor(t,MC_WeaponFx.TrailColor(t),Mathf.Clamp01((float) value));
						break;
				}
				return true;
			}

			// MUZZLE FLASH
			if(paramName.StartsWith("MCMuzzle:")){
				// Every muzzle write first ensures the component exists, then RemoveMuzzleIfEmpty
				// decides afterwards whether it stays.
				MC_MuzzleFx mz = MC_WeaponFx.AddMuzzle(weapon);
				switch(paramName){
					case "MCMuzzle:fx":
						// Accepts a DatabaseID, looked up as an FX item, or a GameObject. Any
						// other value, or a lookup that is not a GameObject, leaves fx null.
						mz.fx = value is DatabaseID ? MC_DatabaseMaster._instance.GetItemByGUID((DatabaseID) value,AssetType.FX) as GameObject : value as GameObject;
						break;
					case "MCMuzzle:particle":
						// Inverse of the read mapping: dropdown index 0 stores -1, and index 3
						// stores 2.
						mz.particleID = (int) value - 1;
						break;
					case "MCMuzzle:scale":
						mz.scale = (float) value;
						break;
				}
				MC_WeaponFx.RemoveMuzzleIfEmpty(weapon);
				return true;
			}

			// HIT EFFECT - the MeleeWeaponSpawn component is added lazily on first config
			if(paramName.StartsWith("MeleeWeaponSpawn:")){
				// Always reports true, including when SetMeleeHitEffect ignores a key because no
				// component exists.
				SetMeleeHitEffect(paramName, weapon, value);
				return true;
			}

			switch(paramName){
				case "Name":
					MC_DatabaseMaster._instance.SetItemName(weapon,(string) value,AssetType.WEAPON);
					break;
				case "Scale":
					weapon.transform.localScale = (Vector3) value;
					break;
				case "Weapon:ENABLEMELEE":
					if(MCCreatorController._instance.DebugMode){ Debug.Log("ENABLE MELEE - "+(bool) value); }
					// Disabling never removes the component; it only clears enabled, and a later
					// enable turns it back on.
					if((bool) value){ 
						MeleeWeapon meleeWep = weapon.GetComponentInChildren<MeleeWeapon>();
						if(meleeWep == null){ weapon.AddComponent<MeleeWeapon>(); }
						else{ meleeWep.enabled = true; }
					}
					else{ 
						MeleeWeapon meleeWep = weapon.GetComponentInChildren<MeleeWeapon>();
						if(meleeWep != null){ meleeWep.enabled = false; }
					}
					break;
				case "Weapon:ENABLERANGED":
					if((bool) value){ 
						RangeWeapon rangeWep = weapon.GetComponentInChildren<RangeWeapon>();
						// A new RangeWeapon is added to the root only when none exists anywhere in
						// the hierarchy.
						if(rangeWep == null){ 
							
							// ADD SHOOT POSITION IF NULL
							if(weapon.GetComponentInChildren<ShootPosition>() == null){
								GameObject ShootPosition = new GameObject("shootPos");
								ShootPosition.transform.SetParent(weapon.transform);
								ShootPosition.transform.localPosition = Vector3.zero;
								ShootPosition.transform.localScale = Vector3.one;
								ShootPosition.transform.localRotation = Quaternion.identity;
								ShootPosition.AddComponent<ShootPosition>();
							}
							 
							rangeWep = weapon.AddComponent<RangeWeapon>(); 

							// SET DEFAULT PROJECTILE
							rangeWep.ObjectToSpawn = MC_DatabaseMaster._instance.CloneItemGameObject(MC_DatabaseMaster._instance.db.GetProjectiles()[0].gameObject,AssetType.PROJECTILE);

						}else{ rangeWep.enabled = true; }
					}
					else{ 
						RangeWeapon rangeWep = weapon.GetComponentInChildren<RangeWeapon>();
						if(rangeWep != null){ rangeWep.enabled = false; }
					}
					break;
				case "RangeWeapon:ObjectToSpawn":
					if(weapon.GetComponentInChildren<RangeWeapon>() != null){
						// A null value clears the reference without destroying the current
						// projectile; only a replacement destroys it.
						if(value != null){

							// DESTROY OLD OBJECT TO SPAWN
							GameObject currentObject = weapon.GetComponentInChildren<RangeWeapon>().ObjectToSpawn;
							if(currentObject != null){
								// The old projectile is destroyed through the database before the
								// new one is cloned.
								MC_DatabaseMaster._instance.DestroyItem(currentObject,AssetType.PROJECTILE);
							}

							GameObject newProjectile = (GameObject) MC_DatabaseMaster._instance.GetItemByGUID((DatabaseID) value,AssetType.PROJECTILE);
							// A clone is stored, so edits to this weapon's projectile never touch
							// the database original.
							newProjectile = MC_DatabaseMaster._instance.CloneItemGameObject(newProjectile,AssetType.PROJECTILE); // RETURN A CLONED OBJECT

							//ADD PROJ COMPONENT IF NULL
							if(newProjectile.GetComponent<TFBGames.Projectile>() == null){
								newProjectile.AddComponent<TFBGames.Projectile>();
							}

							weapon.GetComponentInChildren<RangeWeapon>().ObjectToSpawn = newProjectile;
						}else{
							weapon.GetComponentInChildren<RangeWeapon>().ObjectToSpawn = null;
						}
					}else{
						return false;
					}
					break;
				case "RangeWeapon:unitToSpawn":
					if(weapon.GetComponentInChildren<RangeWeapon>() != null){
						if(value != null){
							// The GUID lookup result is cast straight to UnitBlueprint.
							weapon.GetComponentInChildren<RangeWeapon>().unitToSpawn = (UnitBlueprint) MC_DatabaseMaster._instance.GetItemByGUID((DatabaseID) value,AssetType.UNIT);
						}else{
							weapon.GetComponentInChildren<RangeWeapon>().unitToSpawn = null;
						}
					}else{
						return false;
					}
					break;
				default:
					// MATERIAL - LIST ITEMS
					if(paramName.Contains("Material")){
						// The material at listIndex is replaced with the given Material.
						MC_AssetHandler._instance.SetMaterial(weapon,AssetType.WEAPON,listIndex,(Material) value);
						break;
					}
					// COLLISION SOUND
					if(paramName.Contains("CollisionSound:")){
						// Collision sound edits need a CollisionWeapon on the root object itself;
						// without one the key is still reported handled.
						if(weapon.GetComponent<CollisionWeapon>() != null){
							CollisionSound collisionSound = weapon.GetComponent<CollisionSound>();
							switch(paramName){
								case "CollisionSound:soundEffectRef":
									// Only setting a sound creates the CollisionSound component.
									// onlySoundOnRig is ignored until one exists.
									if(collisionSound == null){ collisionSound = weapon.AddComponent<CollisionSound>(); }
									collisionSound.SoundEffectRef = (string) MC_DatabaseMaster._instance.GetItemByGUID((DatabaseID) value,AssetType.SOUND);
									break;
								case "CollisionSound:onlySoundOnRig":
									if(collisionSound != null){ collisionSound.onlySoundOnRig = (bool) value; }
									break;
							}
						}
						break;
					}
					// Unknown keys return false, which is the only way a non-range key reports
					// failure.
					return false;
			}

			return true;
		}

		/// <summary>
		/// Copies the Holdable relative position (only when the source has a Holdable), the local
		/// rotation and the local scale to the target. The target is null-checked by each setter;
		/// the source is used directly.
		/// </summary>
		public void TransferWeaponTransform(GameObject sourceWeapon, GameObject targetWeapon){
			if(sourceWeapon.GetComponentInChildren<Holdable>() != null){
				SetWeaponRelPos(targetWeapon,sourceWeapon.GetComponentInChildren<Holdable>().holdableData.relativePosition);
			}
			SetWeaponRotation(targetWeapon,sourceWeapon.transform.localEulerAngles);
			SetWeaponScale(targetWeapon,sourceWeapon.transform.localScale);
		}

		/// <summary>
		/// Does nothing when the weapon is null or has no Holdable in its hierarchy.
		/// </summary>
		public void SetWeaponRelPos(GameObject weapon,Vector3 relPos){
			if(weapon != null){
				if(weapon.GetComponentInChildren<Holdable>() != null){
					weapon.GetComponentInChildren<Holdable>().holdableData.relativePosition = relPos;
				}
			}
		}

		public void SetWeaponRotation(GameObject weapon, Vector3 localEuler){
			if(weapon != null){
				weapon.transform.localEulerAngles = localEuler;
			}
		}

		public void SetWeaponScale(GameObject weapon, Vector3 localScale){
			if(weapon != null){
				weapon.transform.localScale = localScale;
			}
		}

		// HIT EFFECT - lazily builds the MeleeWeaponSpawn component on the collision weapon
		// object, else on the weapon itself
		void SetMeleeHitEffect(string paramName, GameObject weapon, object value){
			MeleeWeaponSpawn spawn = weapon.GetComponentInChildren<MeleeWeaponSpawn>(true);

			// Replacing the effect always destroys the old template first, so a template is never
			// left orphaned or shared.
			if(paramName == "MeleeWeaponSpawn:objectToSpawn"){
				if(spawn != null && spawn.objectToSpawn != null){
					// DESTROY OLD OBJECT TO SPAWN
					MC_DatabaseMaster._instance.DestroyItem(spawn.objectToSpawn,AssetType.FX);
					spawn.objectToSpawn = null;
				}
				if(value == null){
					// REMOVING THE EFFECT ALSO REMOVES THE COMPONENT
					if(spawn != null){ UnityEngine.Object.DestroyImmediate(spawn); }
					return;
				}

				if(spawn == null){
					CollisionWeapon collider = weapon.GetComponentInChildren<CollisionWeapon>(true);
					// The component goes on the first CollisionWeapon object found, including
					// inactive ones, or on the weapon root when there is none.
					spawn = (collider != null ? collider.gameObject : weapon).AddComponent<MeleeWeaponSpawn>();
					// DEFAULT ANCHOR: THE CONTACT POINT
					spawn.pos = MeleeWeaponSpawn.Pos.CONTACT;
				}

				GameObject fxObject;
				// A DatabaseID is cloned before use, but a GameObject value is stored as given
				// without cloning.
				if(value is DatabaseID){
					fxObject = MC_DatabaseMaster._instance.CloneItemGameObject((DatabaseID) value,AssetType.FX);
				}else{
					fxObject = value as GameObject;
				}
				spawn.objectToSpawn = fxObject;
				return;
			}

			// SCALE/CD/POS/ROT ONLY TWEAK AN EXISTING SPAWN COMPONENT
			if(spawn == null){ return; }

			switch(paramName){
				case "MeleeWeaponSpawn:scale":
					if(spawn.objectToSpawn != null){ spawn.objectToSpawn.transform.localScale = (Vector3) value; }
					break;
				case "MeleeWeaponSpawn:cd":
					spawn.cd = (float) value;
					break;
				case "MeleeWeaponSpawn:pos":
					// The dropdown index is cast straight to the enum with no range check.
					spawn.pos = (MeleeWeaponSpawn.Pos) (int) value;
					break;
				case "MeleeWeaponSpawn:rot":
					spawn.rot = (MeleeWeaponSpawn.Rot) (int) value;
					break;
			}
		}
    }
}
