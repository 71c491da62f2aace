// Stand-in for the game's code: projectiles (movement, hit detection, hit effects, spawned objects, explosions).
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Unity.Collections;
using Unity.Jobs;
using UnityEngine;
using Landfall.TABS;
using TFBGames;

/// <summary>Moves a projectile: impulses at spawn, then gravity, drag and velocity each frame.</summary>
public class MoveTransform : MonoBehaviour
{
    public Vector3 worldImpulse;
    public Vector3 selfImpulse = new Vector3(0f, 0f, 40f);
    public Vector3 velocity;
    public float gravity = 9.81f;
    public float drag;
    public float randomVelocitySpread;
    private bool initialized;

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void Start() { if (!initialized) InitializeOnSpawn(); }

    /// <summary>Turns the impulses into the starting velocity (also run by the spawner for a fresh shot).</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void InitializeOnSpawn()
    {
        initialized = true;
        velocity += transform.rotation * selfImpulse + worldImpulse;
        if (randomVelocitySpread > 0f) velocity += UnityEngine.Random.insideUnitSphere * randomVelocitySpread;
    }

    private void Update()
    {
        float dt = Time.deltaTime;
        velocity += Vector3.down * gravity * dt;
        if (drag > 0f) velocity *= Mathf.Clamp01(1f - drag * dt);
        transform.position += velocity * dt;
        if (velocity.sqrMagnitude > 0.0001f) transform.rotation = Quaternion.LookRotation(velocity);
    }
}

/// <summary>Casts a ray along the projectile's path each frame and reports the first thing crossed to ProjectileHit.</summary>
public class RaycastTrail : MonoBehaviour
{
    public float radius;
    public int mask = -1;
    public int ignoredFrames;
    private JobHandle jobHandle;
    private NativeArray<RaycastHit> raycastHits;
    private bool nativeArraysDisposed = true;
    private Vector3 lastPosition;
    private ProjectileHit hit;

    private Transform lastRoot;

    private void Start() { Reset(); hit = GetComponent<ProjectileHit>(); }

    /// <summary>Starts the trail afresh from where the projectile is now.</summary>
    public void Reset() { lastPosition = transform.position; lastRoot = null; }

    private void LateUpdate()
    {
        Vector3 now = transform.position;
        Vector3 step = now - lastPosition;
        if (ignoredFrames > 0) { ignoredFrames--; lastPosition = now; return; }
        if (hit != null && !hit.done && step.sqrMagnitude > 0f)
        {
            RaycastHit[] hits = Physics.RaycastAll(lastPosition, step.normalized, step.magnitude, mask);
            Array.Sort(hits, (a, b) => a.distance.CompareTo(b.distance));
            // The first thing crossed, leaving out the projectile itself and what it just passed through.
            foreach (RaycastHit rh in hits)
            {
                if (rh.transform == null || rh.transform.root == transform.root || rh.transform.root == lastRoot) continue;
                lastRoot = rh.transform.root;
                hit.Hit(rh);
                break;
            }
        }
        lastPosition = transform.position;
    }
}

/// <summary>What a projectile does when it hits: effects, damage through HealthHandler, spawned objects.</summary>
public class ProjectileHit : MonoBehaviour
{
    [SerializeField] private string soundRef;
    private AudioPathData soundPathData;
    public float damage = 50f;
    public float force = 100f;
    public float setSpeedOnHit;
    public float lowMassCap;
    public float shakeAmount;
    public float hitStop;
    public float blockPoweredNeeded;
    public bool ignoreTeamMates = true;
    public bool alwaysHitTeamMates;
    public bool callEffectsBeforeDamage;
    public bool callEffectsOnArmor;
    public bool stopAditionalHitsOnArmor;
    public ObjectToSpawn[] objectsToSpawn = new ObjectToSpawn[0];
    public int allowedHits = 1;
    public bool allowRepeat;
    public bool destroyOnHit = true;
    public bool moveToHitPoint = true;
    public bool done;
    public Action ReleaseSelf;
    public event Action<ProjectileHit, Unit> HitUnit;
    private List<Unit> unitsHit = new List<Unit>();
    private int hits;

    public string SoundRef { get => soundRef; set { soundRef = value; soundPathData = string.IsNullOrEmpty(value) ? null : new AudioPathData { Effect = value }; } }
    public bool IsManagedByPool => ReleaseSelf != null;

    /// <summary>The ray of this frame struck something.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Hit(RaycastHit sentHit)
    {
        if (done || sentHit.transform == null) return;
        DoGameplayEffects(new HitData(sentHit));
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void DoGameplayEffects(HitData hit)
    {
        if (done || hit == null || hit.transform == null) return;
        Unit unit = hit.transform.root.GetComponentInChildren<Unit>();
        TeamHolder th = GetComponent<TeamHolder>();
        if (unit != null)
        {
            if (unitsHit.Contains(unit) && !allowRepeat) return;
            bool mate = th != null && unit.Team == th.team;
            if (mate && ignoreTeamMates && !alwaysHitTeamMates) return;
            BlockMove block = hit.transform.GetComponentInParent<BlockMove>();
            if (block != null && block.ProjectileBlock(gameObject, hit)) { Finish(); return; }
            unitsHit.Add(unit);
            HitUnit?.Invoke(this, unit);
        }
        if (moveToHitPoint) transform.position = hit.point;
        if (callEffectsBeforeDamage) DoEffects(hit);
        if (done) return; // an effect before the damage may have spent the projectile
        if (unit != null && unit.data != null && unit.data.healthHandler != null && !unit.data.Dead)
        {
            Unit by = th != null && th.spawner != null ? th.spawner.GetComponentInChildren<Unit>() : null;
            unit.data.healthHandler.TakeDamage(damage, transform.forward, by, DamageType.Normal);
            if (hit.rigidbody != null && force != 0f) hit.rigidbody.AddForce(transform.forward * force, ForceMode.Impulse);
        }
        if (!callEffectsBeforeDamage) DoEffects(hit);
        if (soundPathData != null) ServiceLocator.GetService<SoundPlayer>()?.PlaySoundEffectNonAlloc(soundPathData, 1f, hit.point, SoundEffectVariations.GetMaterialType(hit.transform.gameObject, hit.rigidbody));
        foreach (ObjectToSpawn o in objectsToSpawn) if (o != null) o.Spawn(transform, hit);
        if (++hits >= allowedHits) Finish();
    }

    private void DoEffects(HitData hit)
    {
        foreach (ProjectileHitEffect e in GetComponents<ProjectileHitEffect>())
            if (e.enabled) e.DoEffect(hit);
    }

    private void Finish()
    {
        done = true;
        if (!destroyOnHit) return;
        if (ReleaseSelf != null) ReleaseSelf(); else Destroy(gameObject);
    }
}

/// <summary>Something a projectile does on hit besides damage.</summary>
public class ProjectileHitEffect : MonoBehaviour
{
    public virtual bool DoEffect(HitData hit) => false;
}

/// <summary>Sticks the projectile into what it hit.</summary>
public class ProjectileStick : ProjectileHitEffect
{
    public float minWeight;
    public bool hardStick;
    public float drag = 1f;
    public float spring = 1f;
    public Transform centerOfMass;
    public Rigidbody targetRig;

    public override bool DoEffect(HitData hit)
    {
        if (hit.rigidbody != null && hit.rigidbody.mass < minWeight) return false;
        targetRig = hit.rigidbody;
        MoveTransform mt = GetComponent<MoveTransform>();
        if (mt != null) mt.enabled = false;
        ProjectileHit ph = GetComponent<ProjectileHit>();
        if (ph != null) ph.destroyOnHit = false;
        transform.SetParent(hit.transform, true);
        return true;
    }
}

/// <summary>Adds a unit effect (burn, slow...) to the unit hit.</summary>
public class ProjectileHitAddEffect : ProjectileHitEffect
{
    public UnitEffectBase EffectPrefab;
    public bool addToDead;

    public override bool DoEffect(HitData hit)
    {
        Unit u = hit.transform != null ? hit.transform.root.GetComponentInChildren<Unit>() : null;
        if (EffectPrefab == null || u == null || (u.data != null && u.data.Dead && !addToDead)) return false;
        GameObject root = u.transform.root.gameObject;
        UnitEffectBase existing = UnitEffectBase.AddEffectToTarget(root, EffectPrefab);
        if (existing != null) { existing.Ping(); return true; }
        Instantiate(EffectPrefab, root.transform).DoEffect();
        return true;
    }
}

/// <summary>Bounces off what it hits instead of stopping.</summary>
public class ProjectileBounce : ProjectileHitEffect
{
    public float minBounce = 0.3f;
    public float maxBounce = 0.6f;
    public float minVel = 5f;

    public override bool DoEffect(HitData hit)
    {
        MoveTransform mt = GetComponent<MoveTransform>();
        if (mt == null || mt.velocity.magnitude < minVel) return false;
        mt.velocity = Vector3.Reflect(mt.velocity, hit.normal) * UnityEngine.Random.Range(minBounce, maxBounce);
        return true;
    }
}

/// <summary>Spins the projectile.</summary>
public class ProjectileRotate : MonoBehaviour
{
    public Vector3 rotation;
    public bool self = true;

    private void Update() { transform.Rotate(rotation * Time.deltaTime, self ? Space.Self : Space.World); }
}

/// <summary>One object a projectile spawns where it hits.</summary>
[Serializable]
public class ObjectToSpawn
{
    public enum SpawnRotation { NORMAL, FORWARD, IDENTITY, RANDOM, TOWARDS_RANDOM_TARGET }

    public GameObject objectToSpawn;
    public float delay;
    public bool destroy;
    public bool removeObjectsToSpawn;
    public bool childOfThis;
    public SpawnRotation spawnRotation;
    public int particleID = -1;
    public bool spawnOnce;
    private bool spawned;

    public GameObject Spawn(Transform from, HitData hit)
    {
        if (spawnOnce && spawned) return null;
        spawned = true;
        if (particleID >= 0) ServiceLocator.GetService<ParticlePlayer>()?.PlayEffect(particleID, hit.point, hit.normal);
        if (objectToSpawn == null) return null;
        Quaternion rot;
        switch (spawnRotation)
        {
            case SpawnRotation.NORMAL: rot = hit.normal.sqrMagnitude > 0f ? Quaternion.LookRotation(hit.normal) : Quaternion.identity; break;
            case SpawnRotation.FORWARD: rot = from.rotation; break;
            case SpawnRotation.RANDOM: rot = UnityEngine.Random.rotation; break;
            default: rot = Quaternion.identity; break;
        }
        GameObject go = UnityEngine.Object.Instantiate(objectToSpawn, hit.point, rot, childOfThis ? from : null);
        TeamHolder th = from.GetComponent<TeamHolder>();
        if (th != null) TeamHolder.AddTeamHolder(go, th.spawner != null ? th.spawner.GetComponentInChildren<Unit>() : null, th);
        return go;
    }
}

/// <summary>Spawns objects when it starts.</summary>
public class SpawnObject : MonoBehaviour
{
    public GameObject objectToSpawn;
    public int numberToSpawn = 1;

    private void Start()
    {
        if (objectToSpawn == null) return;
        for (int i = 0; i < numberToSpawn; i++) Instantiate(objectToSpawn, transform.position, transform.rotation);
    }
}

/// <summary>Blows up when it starts: damage and force to units within the radius.</summary>
public class Explosion : MonoBehaviour
{
    public float radius = 3f;
    public float damage = 100f;
    public float force = 500f;
    public bool ignoreTeamMates;
    public bool automatic = true;
    public List<Rigidbody> protectedRigs = new List<Rigidbody>();

    private void Start() { if (automatic) Explode(); }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Explode()
    {
        Vector3 at = transform.position;
        TeamHolder th = GetComponentInParent<TeamHolder>();
        Unit by = th != null && th.spawner != null ? th.spawner.GetComponentInChildren<Unit>() : null;
        foreach (Unit u in FindObjectsOfType<Unit>())
        {
            DataHandler d = u.data;
            if (d == null || d.Dead || d.healthHandler == null) continue;
            if (ignoreTeamMates && th != null && u.Team == th.team) continue;
            Rigidbody rig = d.mainRig;
            if (rig != null && protectedRigs.Contains(rig)) continue;
            Vector3 pos = rig != null ? rig.position : u.transform.position;
            float dist = (pos - at).magnitude;
            if (dist > radius) continue;
            Vector3 dir = dist > 0f ? (pos - at) / dist : Vector3.up;
            d.healthHandler.TakeDamage(damage * (1f - dist / radius * 0.5f), dir, by, DamageType.Normal);
            if (rig != null && force != 0f) rig.AddForce(dir * force, ForceMode.Impulse);
        }
    }
}

/// <summary>Destroys its object after the given seconds.</summary>
public class RemoveAfterSeconds : MonoBehaviour
{
    public float seconds = 5f;
    public float extraRandom;
    public bool shrink;
    private float counter;

    private void Start() { if (extraRandom > 0f) seconds += UnityEngine.Random.Range(0f, extraRandom); }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void Update()
    {
        counter += Time.deltaTime;
        if (counter >= seconds) Destroy(gameObject);
    }
}

namespace Landfall.TABS
{
    /// <summary>A projectile's database entry.</summary>
    public class ProjectileEntity : MonoBehaviour, IDatabaseEntity
    {
        [SerializeField] private DatabaseEntity m_entity = new DatabaseEntity();
        public DatabaseEntity Entity { get => m_entity; set => m_entity = value; }
    }

    /// <summary>A projectile that goes back to a pool instead of being destroyed.</summary>
    public class PooledProjectile : MonoBehaviour
    {
        public Action ReleaseSelf;
        public bool IsManagedByPool => ReleaseSelf != null;
    }

    /// <summary>Lightning from a shoot position to a target.</summary>
    public class TeslaCannon : MonoBehaviour
    {
        public float damage = 100f;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void PlayEffect(Transform TargetPos, Transform shootPos, GameObject spawner)
        {
            if (TargetPos == null) return;
            DataHandler d = TargetPos.root.GetComponentInChildren<DataHandler>();
            if (d != null && d.healthHandler != null)
                d.healthHandler.TakeDamage(damage, TargetPos.position - (shootPos != null ? shootPos.position : transform.position),
                    spawner != null ? spawner.GetComponentInChildren<Unit>() : null, DamageType.Electricity);
        }
    }
}

namespace TFBGames
{
    /// <summary>Marks a physics projectile (cannonball, boulder).</summary>
    public class Projectile : MonoBehaviour { }

    /// <summary>Spawns physics projectiles.</summary>
    public static class ProjectilesSpawnManager
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static GameObject SpawnProjectile(GameObject prefab, Vector3 position, Quaternion rotation, Unit unit, byte teamByte,
            Vector3 velocity, Vector3 angularVelocity, Rigidbody targetRig, Vector3 targetPosition, out Projectile projectile,
            bool setTeam = true, byte? poolIndex = null)
        {
            projectile = null;
            if (prefab == null) return null;
            GameObject go = UnityEngine.Object.Instantiate(prefab, position, rotation);
            projectile = go.GetComponent<Projectile>();
            if (setTeam && unit != null)
            {
                TeamHolder th = go.GetComponent<TeamHolder>() ?? go.AddComponent<TeamHolder>();
                th.team = unit.Team; th.spawner = unit.gameObject;
            }
            Rigidbody rb = go.GetComponent<Rigidbody>();
            if (rb != null) { rb.velocity = velocity; rb.angularVelocity = angularVelocity; }
            return go;
        }
    }
}
