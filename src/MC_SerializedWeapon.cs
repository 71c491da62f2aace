/*
 * Saved form of a custom weapon, stored by MC_SaveLoad in MC_WEAPON_ files. Fields are grouped by
 * prefix: general WEAPON_ settings, MELEE_ and RANGE_ blocks each with an ENABLED flag, collision
 * sound, and unprefixed damage settings at the end.
 */
using Landfall.TABS;
using Sirenix.Serialization;
using System;
using TABS_ENUMS;
using UnityEngine;

namespace GarneNo {
    [Serializable]
    public class MC_SerializedWeapon {

        public string m_name;

        public Vector3 m_scale;
        public DatabaseID m_id;
        public string[] m_matList;

        public float WEAPON_internalCooldown;
        public bool WEAPON_randomCooldown;
        public float WEAPON_maxRange;
        public float WEAPON_maxAngle;
        public bool WEAPON_useTargetingWhenPossessed;


        public bool MELEE_ENABLED;
        public float MELEE_soundDelay;
        public bool MELEE_canDealDamageOutSideOfSwing;
        public string MELEE_soundRef;
        public float MELEE_curveForce;


        public string COLSOUND_soundEffectRef;
        public bool COLSOUND_onlySoundOnRig;


        public bool RANGE_ENABLED;
        public float RANGE_charge;
        public float RANGE_shootRecoil;
        public float RANGE_torsoRecoil;
        public float RANGE_soundDelay;
        public string RANGE_soundRef;

        /// <summary>
        /// The projectile and the unit to spawn are each stored by both ID and name.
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
        /// Spawn position and rotation are stored as ints, not enum values.
        /// </summary>
        public int RANGE_spawnPosition;
        public int RANGE_spawnRotation;

        public float RANGE_characterForwardOffset;
        public float RANGE_clampRange;

        public float damage;
        public float screenShakeMultiplier;
        public float onImpactForce;
        public bool ignoreTeamMates;
        public bool hitFasterAfterDealDamage;
        
    }
}
