/*
 * Serializable plain data for one rider: an ID and a name, a position offset and a rotation, and a
 * flag and floats named for joint strength, breaking, letting go, dropping and dismounting. It has
 * no behaviour of its own.
 */
using System;
using UnityEngine;
using Landfall.TABS;

namespace GarneNo
{
    /// <summary>Mount data for one rider pose.</summary>
    [Serializable]
    public class MC_RiderMountData
    {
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
