/*
 * Saved form of a custom unit, stored by MC_SaveLoad in MC_UNIT_ files. Body tuning is a set of
 * multipliers whose initializers give a new instance starting values: 1 for most, and 0.8 to 1.2
 * for random size. Linked items such as the unit base, weapons, mount, faction, props and combat
 * move are kept as DatabaseIDs, several alongside a name string.
 */
using Landfall.TABS;
using Sirenix.Serialization;
using System;
using TABS_ENUMS;
using UnityEngine;

namespace GarneNo {
    [Serializable]
    public class MC_SerializedUnitBlueprint {
        public string m_name;
        public string m_icon;
        public DatabaseID m_id;

        public float m_sizeMultiplier = 1f;
        public float m_minSizeRandom = 0.8f;
        public float m_maxSizeRandom = 1.2f;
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
        public float m_weaponSeparation = 0.5f;
        public float m_attackSpeedMultiplier = 1f;

        public DatabaseID m_unitBase;
        public string[] m_unitBase_matList;

        public bool m_unitBase_HASEYES;
        public string[] m_unitBase_eyesMatList;
        public Vector3 m_unitBase_eyeSize;
        public Vector3 m_unitBase_eyeOffset;

        /// <summary>
        /// One scale vector per body part, from head to forearm.
        /// </summary>
        public Vector3 m_chubby_head;
        public Vector3 m_chubby_chest;
        public Vector3 m_chubby_hips;
        public Vector3 m_chubby_upperLeg;
        public Vector3 m_chubby_lowerLeg;
        public Vector3 m_chubby_upperArm;
        public Vector3 m_chubby_foreArm;

        public float m_health;

        public string vocalRef;
        public string footRef;
        public string deathRef;

        /// <summary>
        /// Movement types, and the targeting type below, are kept as strings rather than enum
        /// values.
        /// </summary>
        public string[] m_movementTypes;

        public bool m_holdingWithTwoHands;

        public float m_damageMultiplier;
        public string m_targetingType;

        // ------------------------------------------------------------------------------------------------------------------------------------------
        // WEAPONS
        public DatabaseID m_rightWeapon_id;
        /// <summary>
        /// Each hand's weapon is kept as an ID and a name, with its position, scale, Euler angles
        /// and material names.
        /// </summary>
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
        /// Item data for each hand, separate from the placement fields above.
        /// </summary>
        public PropItemData m_leftWeaponData;
        public PropItemData m_rightWeaponData;

        // ------------------------------------------------------------------------------------------------------------------------------------------
        // RIDERS

        public MC_RiderMountData[] m_riders;
        /// <summary>
        /// m_riders holds one MC_RiderMountData per rider, while m_mount is a single mount ID.
        /// </summary>
        public DatabaseID m_mount;

        public DatabaseID m_faction;
        public DatabaseID[] m_props;

        /// <summary>
        /// The arrays after m_props carry per-prop names, material lists with one string array
        /// each, rotations and item data.
        /// </summary>
        public string[] m_propNames;
        public string[][] m_props_matLists;
        public Vector3[] m_propRots;
        public PropItemData[] m_propData;

        public DatabaseID m_combatMove;


    }
}
