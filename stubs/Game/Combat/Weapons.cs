// Stand-in for the game's code: weapons (melee, ranged, collision damage, hit effects) and the unit's weapon handler.
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;
using UnityEngine.Events;
using Landfall.TABS;

/// <summary>A held weapon: cooldown, range and the unit it belongs to.</summary>
public class Weapon : MonoBehaviour
{
    public float internalCooldown = 1f;
    public bool randomCooldown;
    public float maxRange = 2f;
    public float maxAngle = 180f;
    public bool useTargetingWhenPossessed;
    public float internalCounter;
    public float levelMultiplier = 1f;
    public float attackSpeedM = 1f;
    public DataHandler connectedData;
    public Rigidbody rigidbody;

    protected virtual void Awake()
    {
        if (rigidbody == null) rigidbody = GetComponent<Rigidbody>();
    }

    protected virtual void Start()
    {
        if (connectedData == null) connectedData = transform.root.GetComponentInChildren<DataHandler>();
        internalCounter = internalCooldown;
    }

    protected virtual void Update()
    {
        internalCounter += Time.deltaTime * attackSpeedM;
    }

    public bool IsOnCooldown() => internalCounter < internalCooldown;

    /// <summary>Attacks now and restarts the cooldown (WeaponHandler only calls it off cooldown); true when the attack went off.</summary>
    public virtual bool Attack(Vector3 projectedTargetPosition, Rigidbody targetRig, Vector3 forceDirection, bool isAuto = false)
    {
        internalCounter = randomCooldown ? UnityEngine.Random.Range(-0.5f, 0f) * internalCooldown : 0f;
        return true;
    }
}

/// <summary>A swung weapon; its CollisionWeapon deals the damage on contact.</summary>
public class MeleeWeapon : Weapon
{
    [SerializeField] private string soundRef;
    public float soundDelay;
    public bool canDealDamageOutSideOfSwing;
    public float curveForce = 1f;
    public float swingTime = 0.5f;
    public bool isSwinging;
    public Action swingAction;
    private float swingEnd;

    public string SoundRef { get => soundRef; set => soundRef = value; }

    public override bool Attack(Vector3 projectedTargetPosition, Rigidbody targetRig, Vector3 forceDirection, bool isAuto = false)
    {
        if (!base.Attack(projectedTargetPosition, targetRig, forceDirection, isAuto)) return false;
        isSwinging = true;
        swingEnd = Time.time + swingTime;
        swingAction?.Invoke();
        // The target is told it is attacked (by this weapon and the attacker's torso): its parries answer here.
        DataHandler target = targetRig != null ? targetRig.GetComponentInParent<DataHandler>() : null;
        if (target != null && target.unit != null)
            target.unit.OnWasAttacked(rigidbody, connectedData != null && connectedData.torso != null ? connectedData.torso.GetComponent<Rigidbody>() : null);
        if (!string.IsNullOrEmpty(soundRef)) ServiceLocator.GetService<SoundPlayer>()?.PlaySoundEffect(soundRef, 1f, transform.position);
        // The swing reaches the target when it is in range: the weapon's collider touches it.
        if (targetRig != null && (targetRig.position - transform.position).magnitude <= maxRange + 1f)
            foreach (CollisionWeapon cw in GetComponentsInChildren<CollisionWeapon>())
                cw.Strike(targetRig, forceDirection);
        return true;
    }

    public void StopSwing() { isSwinging = false; }

    protected override void Update()
    {
        base.Update();
        if (isSwinging && Time.time >= swingEnd) StopSwing();
    }
}

/// <summary>Fires ObjectToSpawn (a projectile prefab) from its shoot position towards the target.</summary>
public class RangeWeapon : Weapon
{
    public enum SpawnPosition { ShootPosition, TargetPosition, GroundPosition, OwnTorso }
    public enum SpawnRotation { TowardsTarget, Up, Identity, TowardsTargetWithoutY, CharacterForward }
    public enum SoundTiming { Once, EveryShot, Burst }

    [SerializeField] private string soundRef;
    public float soundDelay;
    public SoundTiming soundTiming;
    public GameObject ObjectToSpawn;
    public UnitBlueprint unitToSpawn;
    public int numberOfObjects = 1;
    public int maxProjectilesPerFrane = 100;
    public float spawnDelay;
    public float delayPerSpawn;
    public float spread;
    public float projectileSpeedSpread;
    public float extraSpreadInMelee;
    public float extraCDInMelee;
    public float randomX, randomY, randomZ;
    public float randomPosition;
    public Vector3 positionOffset;
    public SpawnPosition spawnPosition;
    public SpawnRotation spawnRotation;
    public float characterForwardOffset;
    public float clampRange;
    public int magSize = 1;
    public float reloadTime;
    public bool useSpawnDelayForEveryShot;
    public float charge;
    public float shootRecoil;
    public float torsoRecoil;
    public bool allowedToFire = true;
    private int shotsInMag;
    private Action shootAction;
    private Action attackCallRecievedAction;

    public string SoundRef { get => soundRef; set => soundRef = value; }

    public void AddShootAction(Action action) { shootAction += action; }
    public void AddAttackCallRecievedAction(Action action) { attackCallRecievedAction += action; }

    public override bool Attack(Vector3 projectedTargetPosition, Rigidbody targetRig, Vector3 forceDirection, bool isAuto = false)
    {
        attackCallRecievedAction?.Invoke();
        if (!allowedToFire || !base.Attack(projectedTargetPosition, targetRig, forceDirection, isAuto)) return false;
        if (!string.IsNullOrEmpty(soundRef)) ServiceLocator.GetService<SoundPlayer>()?.PlaySoundEffect(soundRef, 1f, transform.position);
        Vector3 target = targetRig != null ? targetRig.position : projectedTargetPosition;
        for (int i = 0; i < Mathf.Max(1, numberOfObjects); i++) SpawnProjectile(target);
        if (magSize > 0 && ++shotsInMag >= magSize) { shotsInMag = 0; internalCounter -= reloadTime; }
        return true;
    }

    /// <summary>Instantiates one projectile aimed at the target, gives it the shooter's team and starts it moving.</summary>
    public GameObject SpawnProjectile(Vector3 target)
    {
        Unit unit = connectedData != null ? connectedData.unit : null;
        if (ObjectToSpawn == null && unitToSpawn != null)
        {
            Unit spawned = null;
            GameObject[] made = unitToSpawn.Spawn(transform.position + positionOffset, transform.rotation, unit != null ? unit.Team : Team.Red, ref spawned, 1f, false, true, 0, null);
            shootAction?.Invoke();
            return made != null && made.Length > 0 ? made[0] : null;
        }
        if (ObjectToSpawn == null) return null;
        ShootPosition sp = GetComponentInChildren<ShootPosition>();
        Vector3 pos = (sp != null ? sp.transform.position : transform.position) + positionOffset;
        Vector3 dir = target - pos;
        Quaternion rot;
        switch (spawnRotation)
        {
            case SpawnRotation.Up: rot = Quaternion.LookRotation(Vector3.up); break;
            case SpawnRotation.Identity: rot = Quaternion.identity; break;
            case SpawnRotation.TowardsTargetWithoutY: dir.y = 0f; rot = dir.sqrMagnitude > 0f ? Quaternion.LookRotation(dir) : transform.rotation; break;
            case SpawnRotation.CharacterForward: rot = transform.root.rotation; break;
            default: rot = dir.sqrMagnitude > 0f ? Quaternion.LookRotation(dir) : transform.rotation; break;
        }
        if (spread > 0f) rot = Quaternion.Euler(UnityEngine.Random.Range(-spread, spread), UnityEngine.Random.Range(-spread, spread), 0f) * rot;
        GameObject go = Instantiate(ObjectToSpawn, pos, rot);
        if (!go.activeSelf) go.SetActive(true);
        TeamHolder th = go.GetComponent<TeamHolder>() ?? go.AddComponent<TeamHolder>();
        if (unit != null) { th.team = unit.Team; th.spawner = unit.gameObject; }
        MoveTransform mt = go.GetComponentInChildren<MoveTransform>();
        if (mt != null)
        {
            mt.InitializeOnSpawn();
            if (projectileSpeedSpread > 0f) mt.velocity *= 1f + UnityEngine.Random.Range(-projectileSpeedSpread, projectileSpeedSpread);
        }
        shootAction?.Invoke();
        return go;
    }
}

/// <summary>Deals damage to the unit its collider touches.</summary>
public class CollisionWeapon : MonoBehaviour
{
    public float damage = 50f;
    public float onImpactForce;
    public float screenShakeMultiplier = 1f;
    public bool ignoreTeamMates = true;
    public bool hitFasterAfterDealDamage;
    public float cooldown = 0.2f;
    private float lastHit = -10f;
    private Action<Collision, float> collisionAction;
    private Action<Collision, float, Vector3> dealDamageAction;

    public void AddCollisionAction(Action<Collision, float> action) { collisionAction += action; }
    public void AddDealDamageAction(Action<Collision, float, Vector3> action) { dealDamageAction += action; }

    /// <summary>The weapon touches the target's body: the engine's OnCollisionEnter message goes to this object.</summary>
    public void Strike(Rigidbody target, Vector3 direction)
    {
        Collider other = target != null ? target.GetComponentInChildren<Collider>() : null;
        if (other == null) return;
        Vector3 point = other.ClosestPoint(transform.position);
        Vector3 away = transform.position - point;
        Vector3 normal = away.sqrMagnitude > 0f ? away.normalized : Vector3.up;
        Vector3 relative = (-normal) * 10f;
        Collision c = StandIn.Collision(other, relative, relative * target.mass, StandIn.Contact(point, normal, GetComponentInChildren<Collider>(), other));
        gameObject.SendMessage("OnCollisionEnter", c, SendMessageOptions.DontRequireReceiver);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void OnCollisionEnter(Collision collision)
    {
        if (collision == null) return;
        float impact = collision.relativeVelocity.magnitude;
        collisionAction?.Invoke(collision, impact);
        foreach (CollisionWeaponEffect e in GetComponents<CollisionWeaponEffect>())
            if (e.enabled) e.DoEffect(collision.transform, collision);
        if (collision.rigidbody == null || Time.time - lastHit < cooldown) return;
        MeleeWeapon mw = GetComponent<MeleeWeapon>();
        if (mw != null && !mw.isSwinging && !mw.canDealDamageOutSideOfSwing) return;
        DataHandler target = collision.rigidbody.GetComponentInParent<DataHandler>() ?? collision.rigidbody.transform.root.GetComponentInChildren<DataHandler>();
        if (target == null || target.Dead || target.healthHandler == null) return;
        Weapon w = GetComponent<Weapon>() ?? GetComponentInParent<Weapon>();
        DataHandler own = w != null ? w.connectedData : transform.root.GetComponentInChildren<DataHandler>();
        if (own == target) return;
        if (ignoreTeamMates && own != null && own.unit != null && target.unit != null && own.unit.Team == target.unit.Team) return;
        lastHit = Time.time;
        Vector3 dir = collision.relativeVelocity.sqrMagnitude > 0f ? -collision.relativeVelocity.normalized : transform.forward;
        float dealt = damage * (w != null ? w.levelMultiplier : 1f);
        dealDamageAction?.Invoke(collision, dealt, dir);
        target.healthHandler.TakeDamage(dealt, dir, own != null ? own.unit : null, DamageType.Normal);
        if (onImpactForce != 0f) collision.rigidbody.AddForce(dir * onImpactForce, ForceMode.Impulse);
    }
}

/// <summary>Something a CollisionWeapon does on contact besides damage.</summary>
public class CollisionWeaponEffect : MonoBehaviour
{
    public virtual void DoEffect(Transform hitTransform, Collision collision) { }
}

/// <summary>Spawns a hit effect where a melee weapon strikes, at most once per cd seconds.</summary>
public class MeleeWeaponSpawn : CollisionWeaponEffect
{
    public enum Pos { WEAPON, CONTACT, HIT = CONTACT }
    public enum Rot { HITTOWEAPON, HITNORMAL, HITNORMALREV, HITNORMAL_UP, HITNORMAL_DOWN }

    public GameObject objectToSpawn;
    public float cd = 0.1f;
    public Pos pos = Pos.CONTACT;
    public Rot rot;
    public UnityEvent SpawnEvent = new UnityEvent();
    private float counter = 10f;
    private Unit unit;
    private TeamHolder rootTeamHolder;

    private void Start()
    {
        unit = transform.root.GetComponentInChildren<Unit>();
        rootTeamHolder = transform.root.GetComponentInChildren<TeamHolder>();
    }

    private void Update() { counter += Time.deltaTime; }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public override void DoEffect(Transform hitTransform, Collision collision)
    {
        if (objectToSpawn == null || counter < cd) return;
        counter = 0f;
        bool contact = collision != null && collision.contactCount > 0;
        Vector3 p = pos == Pos.WEAPON || !contact ? transform.position : collision.GetContact(0).point;
        Quaternion r = Quaternion.identity;
        if (contact && rot == Rot.HITNORMAL) r = Quaternion.LookRotation(collision.GetContact(0).normal);
        else if (contact && rot == Rot.HITNORMALREV) r = Quaternion.LookRotation(-collision.GetContact(0).normal);
        else if (rot == Rot.HITTOWEAPON && hitTransform != null && hitTransform.position != transform.position) r = Quaternion.LookRotation(hitTransform.position - transform.position);
        else if (rot == Rot.HITNORMAL_UP) r = Quaternion.LookRotation(Vector3.up);
        else if (rot == Rot.HITNORMAL_DOWN) r = Quaternion.LookRotation(Vector3.down);
        GameObject fx = Instantiate(objectToSpawn, p, r);
        TeamHolder.AddTeamHolder(fx, unit, rootTeamHolder);
        SpawnEvent.Invoke();
    }
}

namespace Landfall.TABS
{
    /// <summary>A unit's two hands: Attack hands the call to the held weapons.</summary>
    public class WeaponHandler : MonoBehaviour
    {
        public enum ForceWeapon { None, Right, Left }

        public Weapon rightWeapon;
        public Weapon leftWeapon;
        private DataHandler data;
        private float stopAttacksUntil;

        private void Awake() { data = GetComponent<DataHandler>() ?? GetComponentInParent<DataHandler>(); }

        public void SetWeapons(Weapon right, Weapon left)
        {
            rightWeapon = right; leftWeapon = left;
            if (data == null) data = GetComponent<DataHandler>() ?? GetComponentInParent<DataHandler>();
            if (right != null) right.connectedData = data;
            if (left != null) left.connectedData = data;
        }

        public float attackSpeedMultiplier => data != null && data.unit != null ? data.unit.attackSpeedMultiplier : 1f;

        public void StopAttacksFor(float seconds) { stopAttacksUntil = Mathf.Max(stopAttacksUntil, Time.time + seconds); }

        public void UseHands() { }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Attack(Vector3 position, Rigidbody targetRig, Vector3 forceDirection, ForceWeapon forceWeapon = ForceWeapon.None)
        {
            if (Time.time < stopAttacksUntil) return;
            if (rightWeapon != null && rightWeapon.enabled && !rightWeapon.IsOnCooldown() && forceWeapon != ForceWeapon.Left)
                rightWeapon.Attack(position, targetRig, forceDirection);
            if (leftWeapon != null && leftWeapon.enabled && !leftWeapon.IsOnCooldown() && forceWeapon != ForceWeapon.Right)
                leftWeapon.Attack(position, targetRig, forceDirection);
        }
    }

    /// <summary>Where a held weapon sits in the hand.</summary>
    [Serializable]
    public class HoldableData
    {
        public Vector3 relativePosition;
        public Vector3 relativeRotation;
    }

    /// <summary>A holdable item (weapon, prop) and who holds it.</summary>
    public class Holdable : MonoBehaviour
    {
        public HoldableData holdableData = new HoldableData();
        public bool held;
        public DataHandler holderData;
        public Rigidbody rig;
        public Vector3 baseScale = Vector3.one;

        private void Awake() { rig = GetComponent<Rigidbody>(); baseScale = transform.localScale; }

        private void Start()
        {
            if (held || transform.parent == null) return;
            holderData = transform.root.GetComponentInChildren<DataHandler>();
            held = holderData != null;
        }

        /// <summary>Drops the item: the holder lets go of it and stops attacking with it.</summary>
        public void LetGoOfall()
        {
            DataHandler d = holderData;
            held = false; holderData = null;
            if (d != null && d.weaponHandler != null)
            {
                if (d.weaponHandler.rightWeapon != null && d.weaponHandler.rightWeapon.gameObject == gameObject) d.weaponHandler.rightWeapon = null;
                if (d.weaponHandler.leftWeapon != null && d.weaponHandler.leftWeapon.gameObject == gameObject) d.weaponHandler.leftWeapon = null;
            }
            if (d != null && d.unit != null && d.unit.holdingHandler != null) d.unit.holdingHandler.LetGoOfWeapon(gameObject);
            else transform.SetParent(null, true);
        }
    }

    /// <summary>Switches a unit between several weapon sets.</summary>
    public class MultipleWeaponHandler : MonoBehaviour { }

    /// <summary>Marks where a ranged weapon's projectiles leave.</summary>
    public class ShootPosition : MonoBehaviour { }

    /// <summary>Damages what its body collides with (e.g. a charging unit).</summary>
    public class CollisionDamage : MonoBehaviour
    {
        public float damage = 10f;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void OnCollisionEnter(Collision collision)
        {
            if (collision == null || collision.rigidbody == null) return;
            DataHandler target = collision.rigidbody.GetComponentInParent<DataHandler>();
            if (target == null || target.healthHandler == null || target.transform.root == transform.root) return;
            target.healthHandler.TakeDamage(damage, collision.relativeVelocity, transform.root.GetComponentInChildren<Unit>(), DamageType.Normal);
        }
    }

    /// <summary>Animates a melee swing along curves.</summary>
    public class MeleeWeaponCurveAnimator : MonoBehaviour
    {
        public enum AnimationType { Swing, Stab, Overhead }
        public AnimationType animationType;
    }
}

/// <summary>Builds the game's built-in weapon and projectile prefabs (for the database seed), as assets out of the scenes.</summary>
public static class CombatPrefabs
{
    /// <summary>An arrow-like projectile: flies along its forward axis, damages the first unit it crosses.</summary>
    public static GameObject Projectile(string name = "Arrow", float damage = 60f, float speed = 40f, float gravity = 9.81f)
    {
        GameObject go = new GameObject(name);
        go.AddComponent<ProjectileEntity>().Entity.Name = name;
        MoveTransform mt = go.AddComponent<MoveTransform>();
        mt.selfImpulse = new Vector3(0f, 0f, speed);
        mt.gravity = gravity;
        go.AddComponent<RaycastTrail>();
        go.AddComponent<ProjectileHit>().damage = damage;
        go.AddComponent<RemoveAfterSeconds>().seconds = 10f;
        return StandIn.MakeAsset(go);
    }

    /// <summary>A sword-like melee weapon: swings at targets within range and damages them through its CollisionWeapon.</summary>
    public static GameObject MeleeWeapon(string name = "Sword", float damage = 100f, float range = 2f, float cooldown = 1f)
    {
        GameObject go = new GameObject(name);
        go.AddComponent<WeaponItem>().Entity.Name = name;
        go.AddComponent<Rigidbody>();
        go.AddComponent<BoxCollider>().size = new Vector3(0.1f, 0.1f, range);
        go.AddComponent<Holdable>();
        MeleeWeapon mw = go.AddComponent<MeleeWeapon>();
        mw.maxRange = range; mw.internalCooldown = cooldown;
        go.AddComponent<CollisionWeapon>().damage = damage;
        return StandIn.MakeAsset(go);
    }

    /// <summary>A bow-like ranged weapon that fires the given projectile prefab (a new Arrow when none is given).</summary>
    public static GameObject RangeWeapon(string name = "Bow", GameObject projectile = null, float range = 30f, float cooldown = 2f)
    {
        GameObject go = new GameObject(name);
        go.AddComponent<WeaponItem>().Entity.Name = name;
        go.AddComponent<Rigidbody>();
        go.AddComponent<Holdable>();
        GameObject shoot = new GameObject("shootPos");
        shoot.transform.SetParent(go.transform, false);
        shoot.transform.localPosition = new Vector3(0f, 0f, 0.5f);
        shoot.AddComponent<ShootPosition>();
        RangeWeapon rw = go.AddComponent<RangeWeapon>();
        rw.maxRange = range; rw.internalCooldown = cooldown;
        rw.ObjectToSpawn = projectile != null ? projectile : Projectile();
        return StandIn.MakeAsset(go);
    }

    /// <summary>A status effect prefab (burn, poison...) that projectiles and abilities can put on units.</summary>
    public static DamageOverTimeEffect StatusEffect(string name = "Burn", float damagePerSecond = 10f, float duration = 4f, DamageType type = DamageType.Fire)
    {
        GameObject go = new GameObject(name);
        DamageOverTimeEffect e = go.AddComponent<DamageOverTimeEffect>();
        e.effectID = name; e.damagePerSecond = damagePerSecond; e.duration = duration; e.damageType = type;
        StandIn.MakeAsset(go);
        return e;
    }
}
