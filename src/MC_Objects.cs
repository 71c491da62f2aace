/*
 * Plain serializable records that hold the saved description of a custom unit, a projectile, a
 * weapon, a faction, and one object that a projectile spawns; they carry fields only and no
 * behaviour. References to other game content are stored as a DatabaseID, often with a name string
 * and a string array of material names beside it. Flag fields ending in EXISTS or ENABLED head a
 * group of fields that share one prefix. Fields with initializers start from those values when a
 * record is built with its constructor, while the rest start at zero, false or null.
 */
using System;
using System.Collections.Generic;
using Landfall.TABS;
using TFBGames;
using UnityEngine;
using HarmonyLib;
using Sirenix.Serialization;

namespace GarneNo
{
    /// <summary>
    /// One unit: its base body and materials, body proportions, movement and physics factors,
    /// weapons, props, abilities, sounds, mount, riders, faction and cost.
    /// </summary>
    [Serializable]
    public class MC_SerializedUnitBlueprint
    {
        public string m_name;
        public string m_icon;
        public DatabaseID m_id;

        public DatabaseID m_unitBase;
        public string[] m_unitBase_matList;
        /// <summary>
        /// The eye material list, size and offset below belong with this flag.
        /// </summary>
        public bool m_unitBase_HASEYES;
        public string[] m_unitBase_eyesMatList;
        public Vector3 m_unitBase_eyeSize;
        public Vector3 m_unitBase_eyeOffset;

        /// <summary>
        /// The size factor starts at 1, and the random bounds 0.8 and 1.2 sit 20 percent either
        /// side of it.
        /// </summary>
        public float m_sizeMultiplier = 1f; 
        public float m_minSizeRandom = 0.8f; public float m_maxSizeRandom = 1.2f;
        /// <summary>
        /// One Vector3 per body segment, from head down to leg and from upper arm to forearm.
        /// </summary>
        public Vector3 m_chubby_head;
        public Vector3 m_chubby_chest;
        public Vector3 m_chubby_hips;
        public Vector3 m_chubby_upperLeg;
        public Vector3 m_chubby_lowerLeg;
        public Vector3 m_chubby_upperArm;
        public Vector3 m_chubby_foreArm;
        /// <summary>
        /// Each multiplier from here to m_dragMultiplier starts at 1, the neutral factor.
        /// </summary>
        public float m_massMultiplier = 1f;
        public float m_movementSpeedMuiltiplier = 1f;
        public float m_animationMultiplier = 1f;
        public float m_stepMultiplier = 1f;
        public float m_balanceMultiplier = 1f;
        public float m_balanceForceMultiplier = 1f;
        public float m_armLimitMultiplier = 1f;
        public float m_neckLimitMultiplier = 1f;
        public float m_dragMultiplier = 1f;

        public float m_turnSpeed = 18f;
        /// <summary>
        /// No initializer, so a newly constructed record holds 0 health.
        /// </summary>
        public float m_health;

        public float m_weaponSeparation = 0.5f;

        public string vocalRef;
        public string footRef;
        public string deathRef;

        public string[] m_movementTypes;
        public bool m_holdingWithTwoHands;
        public float m_attackSpeedMultiplier = 1f;
        /// <summary>
        /// Unlike m_attackSpeedMultiplier this has no initializer, so a newly constructed record
        /// holds 0 here.
        /// </summary>
        public float m_damageMultiplier;
        public string m_targetingType;

        /// <summary>
        /// Each hand's weapon is kept as both a DatabaseID and a name string, with position, scale,
        /// Euler rotation and materials; the left block mirrors this right block field for field.
        /// </summary>
        public DatabaseID m_rightWeapon_id;
        public string m_rightWeapon_name;
        public Vector3 m_rightWeapon_relPos;
        public Vector3 m_rightWeapon_localScale;
        public Vector3 m_rightWeapon_localEuler;
        public string[] m_rightWeapon_matList;
        public DatabaseID m_leftWeapon_id;
        public string m_leftWeapon_name;
        public Vector3 m_leftWeapon_relPos;
        public Vector3 m_leftWeapon_localScale;
        public Vector3 m_leftWeapon_localEuler;
        public string[] m_leftWeapon_matList;
        /// <summary>
        /// One PropItemData per hand, kept apart from the id and transform fields above.
        /// </summary>
        public PropItemData m_leftWeaponData;
        public PropItemData m_rightWeaponData;
        public DatabaseID m_combatMove;
        public MC_RiderMountData[] m_riders;

        public DatabaseID m_mount;
        public DatabaseID m_faction;

		/// <summary>
		/// Props are spread over five arrays: ids, names, one material list per prop in the jagged
		/// array, rotations, and PropItemData.
		/// </summary>
		public DatabaseID[] m_props;
		public string[] m_propNames;
		public string[][] m_props_matLists;
		public Vector3[] m_propRots;
		public PropItemData[] m_propData;

		/// <summary>
		/// Two string arrays, one of ability names and one of overrides.
		/// </summary>
		public string[] m_abilityNames;
        public string[] m_abilityOverrides;

        public string[] m_powers;

        public bool m_extrasSaved;
        public string m_description;
        public bool m_useCustomCost;
        public int m_customCost;

        public DatabaseID m_voiceBundle;
        public string m_voiceBundleName;

        /// <summary>
        /// Pitch starts at 1.
        /// </summary>
        public float m_voicePitch = 1f;

        /// <summary>
        /// Each hand's projectile is stored as an id plus a name, like the weapons.
        /// </summary>
        public DatabaseID m_leftProjectile_id;
        public string m_leftProjectile_name;

        public DatabaseID m_rightProjectile_id;
        public string m_rightProjectile_name;

	}

    /// <summary>
    /// One projectile: its name pair, id, scale and materials, then three optional component
    /// groups, each headed by its own EXISTS flag.
    /// </summary>
    [Serializable]
    public class MC_SerializedProjectile
    {
        public string m_name; public string m_vanilla_name;
        public DatabaseID m_id;
        public Vector3 m_scale;
        public string[] m_matList;

        // ProjectileHit
        public bool PROJHIT_EXISTS;
        public string PROJHIT_soundRef;
        public float PROJHIT_setSpeedOnHit;
        public float PROJHIT_damage;
        public float PROJHIT_force;
        public float PROJHIT_lowMassCap;
        public float PROJHIT_shakeAmount;
        public float PROJHIT_hitStop;
        public float PROJHIT_blockPoweredNeeded;
        public bool PROJHIT_ignoreTeamMates;
        public bool PROJHIT_alwaysHitTeamMates;
        /// <summary>
        /// One entry per object spawned on hit, in the shape of ProjectileObjectToSpawnData below.
        /// </summary>
        public ProjectileObjectToSpawnData[] PROJHIT_objectsToSpawnData;
        public int PROJHIT_allowedHits;
        public bool PROJHIT_allowRepeat;
        public bool PROJHIT_destroyOnHit;
        public bool PROJHIT_moveToHitPoint;

        // MoveTransform
        public bool MOVETRANS_EXISTS;
        /// <summary>
        /// Two impulses and a starting velocity are kept as separate vectors, followed by scalar
        /// gravity, drag and spread.
        /// </summary>
        public Vector3 MOVETRANS_worldImpulse;
        public Vector3 MOVETRANS_selfImpulse;
        public Vector3 MOVETRANS_velocity;
        public float MOVETRANS_gravity;
        public float MOVETRANS_drag;
        public float MOVETRANS_randomVelocitySpread;

        // SpawnObjectOverTime
        public bool SPAWNOBJ_EXISTS;
        public string SPAWNOBJ_ObjectToSpawn;
        public Vector3 SPAWNOBJ_scale;
        public int SPAWNOBJ_numberToSpawn;
        public string[] SPAWNOBJ_matList;

        public string[] m_behaviours;
        public string[] SOUNDEXTRA;
    }

    /// <summary>
    /// One weapon: shared cooldown and range values, then melee, ranged, hit-effect, trail and
    /// muzzle groups, each under its own prefix.
    /// </summary>
    [Serializable]
    public class MC_SerializedWeapon
    {
        public string m_name;
        public Vector3 m_scale;
        public DatabaseID m_id;
        public string[] m_matList;
        public float WEAPON_internalCooldown;
        public bool WEAPON_randomCooldown;
        public float WEAPON_maxRange;
        public float WEAPON_maxAngle;
        public bool WEAPON_useTargetingWhenPossessed;

        // Melee
        public bool MELEE_ENABLED;
        public float MELEE_soundDelay;
        public bool MELEE_canDealDamageOutSideOfSwing;
        public string MELEE_soundRef;
        public float MELEE_curveForce;
        // ColSound
        public string COLSOUND_soundEffectRef;
        public bool COLSOUND_onlySoundOnRig;

        // Range
        public bool RANGE_ENABLED;
        public float RANGE_charge;
        public float RANGE_shootRecoil;
        public float RANGE_torsoRecoil;
        public float RANGE_soundDelay;
        public string RANGE_soundRef;
        /// <summary>
        /// What the ranged part fires can be an object or a unit, and each is stored as an id plus
        /// a name.
        /// </summary>
        public DatabaseID RANGE_ObjectToSpawn_id;
        public string RANGE_ObjectToSpawn_name;
        public DatabaseID RANGE_unitToSpawn_id;
        public string RANGE_unitToSpawn_name;
        public int RANGE_numberOfObjects;
        public int RANGE_maxProjectilesPerFrane;
        public float RANGE_spawnDelay;
        public float RANGE_delayPerSpawn;
        public float RANGE_spread;
        public float RANGE_projectileSpeedSpread;
        public float RANGE_extraSpreadInMelee;
        public float RANGE_extraCDInMelee;
        public float RANGE_randomX;
        public float RANGE_randomY;
        public float RANGE_randomZ;
        public float RANGE_randomPosition;
        public Vector3 RANGE_positionOffset;
        /// <summary>
        /// Spawn position and rotation are stored as plain ints rather than enum values, as are
        /// HITFX_pos and HITFX_rot.
        /// </summary>
        public int RANGE_spawnPosition;
        public int RANGE_spawnRotation;
        public float RANGE_characterForwardOffset;
        public float RANGE_clampRange;
        // Weapon / Muzzle
        public float damage;
        public float screenShakeMultiplier;
        public float onImpactForce;
        public bool ignoreTeamMates;
        public bool hitFasterAfterDealDamage;
        /// <summary>
        /// The magazine size and reload time that follow go with this flag.
        /// </summary>
        public bool RANGE_HASMAG;
        public int RANGE_magSize;
        public float RANGE_reloadTime;
        public bool RANGE_useSpawnDelayForEveryShot;
        // HitFX
        public bool HITFX_EXISTS;
        public string HITFX_objectToSpawn;
        public Vector3 HITFX_scale;
        public string[] HITFX_matList;
        public float HITFX_cd;
        public int HITFX_pos;
        public int HITFX_rot;
        public string[] HITFX_STYLE;

        // Whooshes
        public bool TRAIL_EXISTS;
        public float TRAIL_width;
        public float TRAIL_time;
        /// <summary>
        /// Colour is held as a Vector3, with alpha kept apart in TRAIL_alpha.
        /// </summary>
        public Vector3 TRAIL_color;
        public float TRAIL_alpha;
        public Vector3 TRAIL_tip;

        public bool MUZZLE_EXISTS;
        public string MUZZLE_fx;
        public int MUZZLE_particleSlot;
        public float MUZZLE_scale;
        public string[] MELEEKIT;
        public string[] SOUNDEXTRA;
    }

    /// <summary>
    /// One faction: m_units maps string keys to unit ids, m_unitOrder holds ids as an ordered list,
    /// and m_autoSortByCost is a flag kept beside that order.
    /// </summary>
    [Serializable]
    public class MC_SerializedFaction
    {
        public string m_name;
        public string m_icon;
        public DatabaseID m_id;
        public int m_index;
        public Dictionary<string, DatabaseID> m_units;
        public List<DatabaseID> m_unitOrder;
        public bool m_autoSortByCost;
        public float[] m_color;
    }

    /// <summary>
    /// One object a projectile spawns: delay, parenting, a rotation mode from the game's
    /// ObjectToSpawn.SpawnRotation enum, materials, and an optional explosion whose damage, radius
    /// and force go with hasExplosion.
    /// </summary>
    [Serializable]
    public class ProjectileObjectToSpawnData
    {
        public string objectsToSpawn;
        public Vector3 scale;
        public float delay;
        public bool destroy;
        public bool removeObjectsToSpawn;
        public bool childOfThis;
        public ObjectToSpawn.SpawnRotation spawnRotation;
        public string[] matList;
        public int particleSlot;
        public bool spawnOnce;
        public bool hasExplosion;
        public float explosionDamage;
        public float explosionRadius;
        public float explosionForce;
    }
}
