/*
 * Saved form of a projectile, which MC_SaveLoad reads and writes as MC_PROJECTILE_ files. It holds
 * identity, scale and material names, then one block of fields per projectile component, each
 * block with an _EXISTS flag stored beside it.
 */
using Landfall.TABS;
using Sirenix.Serialization;
using System;
using TABS_ENUMS;
using UnityEngine;

namespace GarneNo {
    [Serializable]
    public class MC_SerializedProjectile {
        public string m_name;
        public string m_vanilla_name;
        public DatabaseID m_id;
        public Vector3 m_scale;
        public string[] m_matList;

        public bool PROJHIT_EXISTS;
        public string PROJHIT_soundRef;
        public float PROJHIT_setSpeedOnHit;
        public float PROJHIT_damage;
        public float PROJHIT_force;
        public float PROJHIT_lowMassCap;
        public float PROJHIT_shakeAmount;
        public float PROJHIT_hitStop;
        public float PROJHIT_blockPoweredNeeded;
        public ProjectileObjectToSpawnData[] PROJHIT_objectsToSpawnData;
        public int PROJHIT_allowedHits;
        public bool PROJHIT_allowRepeat;
        public bool PROJHIT_ignoreTeamMates;
        public bool PROJHIT_alwaysHitTeamMates;
        public bool PROJHIT_destroyOnHit;
        public bool PROJHIT_moveToHitPoint;

        public bool MOVETRANS_EXISTS;
        public Vector3 MOVETRANS_worldImpulse;
        public Vector3 MOVETRANS_selfImpulse;
        public Vector3 MOVETRANS_velocity;
        public float MOVETRANS_gravity;
        public float MOVETRANS_drag;
        public float MOVETRANS_randomVelocitySpread;

        public bool SPAWNOBJ_EXISTS;
        public string SPAWNOBJ_ObjectToSpawn;
        public Vector3 SPAWNOBJ_scale;
        public int SPAWNOBJ_numberToSpawn;
        public string[] SPAWNOBJ_matList;


    }

    [Serializable]
    public class ProjectileObjectToSpawnData {
        public string objectsToSpawn;
        public Vector3 scale;
        public float delay;
        public bool destroy;
        public bool removeObjectsToSpawn;
        public bool childOfThis;
        public ObjectToSpawn.SpawnRotation spawnRotation;
        public string[] matList;
    }
}
