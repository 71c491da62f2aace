/*
 * A serializable record of one rider placed on a mount: the rider's ID and name, its position and
 * rotation offsets, joint and grip settings, and the forces used when dropping or dismounting. It
 * holds data only; unit blueprints store an array of these.
 */
using System;

using UnityEngine;
using Landfall.TABS;

using StatusEffect = TABS_ENUMS.StatusEffect;
using Movement = MovementAnimation.MovementType;
using TargetingType = TABS_ENUMS.TargetingType;
using Stats = TABS_ENUMS.Stats;
using ItemType = TABS_ENUMS.ItemType;
using Localization = TABS_Localization.Localization;

using GarneNo.Database;
using GarneNo.Helpers;
using Sirenix.Serialization;
using TABS_ENUMS;

namespace GarneNo {
    [Serializable]
    public class MC_RiderMountData {
        public DatabaseID RiderID;
        public string RiderName;
        public Vector3 PositionOffset;
        public Vector3 Rotation;
        public bool neverLetGo;
        public float letGoAngle;
        public float jointStrength;
        public float angularJointStrength;
        public float angles;
        public float breakForce;
        public float dropMountWithinRange;
        public float upwardsDropForce;
        public float forwardDropForce;
        public float upwardDismountForce;
        public float forwardDismountForce;
    }
}
