// Stand-in for the game's code: units, their data, rig, body parts and team holders.
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;
using Unity.Entities;
using Landfall.TABS;
using Landfall.TABS.AI.Components.Tags;

/// <summary>Per-unit state the game's systems share: body parts, team, health, target.</summary>
public class DataHandler : MonoBehaviour
{
    /// <summary>
    /// In this stub, these components hold a unit's shared state and give it a simple battle loop.
    /// During BattleState each Unit picks the nearest living enemy from TeamSystem and turns toward
    /// it. It moves its transform straight toward the target at a base speed of 3, scaled by the
    /// blueprint's and the MovementHandler's multipliers, until it is within weapon range plus the
    /// target's thickness. It then calls the WeaponHandler's Attack. DataHandler counts its timers
    /// down every frame and mirrors Dead onto the AI entity's IsDead tag. InitializeUnit,
    /// TeamHolder and TeamColor pass the team on to child objects and materials.
    /// </summary>
    public Unit unit;
    public Team team;
    public Rigidbody mainRig;
    public RigidbodyHolder allRigs;
    public Rigidbody hip;
    public Transform torso, head, leftArm, rightArm, leftHand, rightHand, legLeft, legRight, footLeft, footRight;
    public Transform characterForwardObject;
    public HealthHandler healthHandler;
    public WeaponHandler weaponHandler;
    public DataHandler targetData;
    public Rigidbody targetMainRig;
    public UnitInput input = new UnitInput();
    public float health = 100f, maxHealth = 100f;
    public float muscleControl = 1f, ragdollControl = 1f;
    public float fallTime, cantFallForSeconds, extraGroundedTime, sinceGrounded;
    public float distanceToTarget = float.PositiveInfinity;
    public bool canFall = true, takeFallDamage = true, isGrounded = true, inRange, hasBeenRevived;
    public Vector3 groundNormal = Vector3.up;
    public Vector3 lastPos;
    private bool dead;
    private float dontMoveFor;

    /// <summary>Dead units also get the AI's IsDead tag.</summary>
    public bool Dead
    {
        get { return dead; }
        set
        {
            dead = value;
            GameObjectEntity ge = GetComponent<GameObjectEntity>();
            if (ge == null || ge.EntityManager == null || !ge.EntityManager.Exists(ge.Entity)) return;
            bool has = ge.EntityManager.HasComponent<Landfall.TABS.AI.Components.IsDead>(ge.Entity);
            if (value && !has) ge.EntityManager.AddComponentData(ge.Entity, new Landfall.TABS.AI.Components.IsDead());
            else if (!value && has) ge.EntityManager.RemoveComponent<Landfall.TABS.AI.Components.IsDead>(ge.Entity);
        }
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void Awake()
    {
        if (unit == null) unit = GetComponent<Unit>();
        if (allRigs == null) allRigs = GetComponent<RigidbodyHolder>();
        if (healthHandler == null) healthHandler = GetComponent<HealthHandler>();
        if (weaponHandler == null) weaponHandler = GetComponent<WeaponHandler>();
        if (characterForwardObject == null) characterForwardObject = transform;
    }

    private void Update()
    {
        if (dontMoveFor > 0f) dontMoveFor -= Time.deltaTime;
        if (cantFallForSeconds > 0f) cantFallForSeconds -= Time.deltaTime;
        if (fallTime > 0f) fallTime = Mathf.Max(0f, fallTime - Time.deltaTime);
        sinceGrounded = isGrounded ? 0f : sinceGrounded + Time.deltaTime;
        if (mainRig != null) lastPos = mainRig.position;
        if (targetData != null) targetMainRig = targetData.mainRig;
        if (targetData != null && mainRig != null && targetData.mainRig != null)
            distanceToTarget = Vector3.Distance(mainRig.position, targetData.mainRig.position);
    }
}

/// <summary>What steers a unit: a player or the AI's input direction.</summary>
public class UnitInput
{
    public bool hasControl;
    public Vector3 inputDirection;
}

/// <summary>Marks an object (projectile, effect, weapon) with the team and unit that made it.</summary>
public class TeamHolder : MonoBehaviour
{
    public Team team;
    public GameObject spawner;

    public static TeamHolder AddTeamHolder(GameObject target, Unit unit, TeamHolder from = null)
    {
        if (target == null) return null;
        TeamHolder th = target.GetComponent<TeamHolder>();
        if (th == null) th = target.AddComponent<TeamHolder>();
        if (unit != null) { th.team = unit.Team; th.spawner = unit.gameObject; }
        else if (from != null) { th.team = from.team; th.spawner = from.spawner; }
        return th;
    }
}

/// <summary>Keeps the scene's googly eyes.</summary>
public class GooglyEyes : MonoBehaviour
{
    public static GooglyEyes instance;
    private Transform mainCamTransform;
    private readonly List<GooglyEye> eyes = new List<GooglyEye>();

    private void Awake() { instance = this; }
    private void Start() { if (Camera.main != null) mainCamTransform = Camera.main.transform; }

    public void AddEye(GooglyEye eye) { if (eye != null && !eyes.Contains(eye)) eyes.Add(eye); }
}

namespace Landfall.TABS
{
    public enum Team { Red, Blue }

    /// <summary>The unit's root component.</summary>
    public class Unit : MonoBehaviour, IDatabaseEntity
    {
        [SerializeField] private DatabaseEntity m_entity = new DatabaseEntity();
        public DataHandler data;
        public UnitBlueprint unitBlueprint;
        public HoldingHandler holdingHandler;
        public UnitAPI api;
        public float damageDealt;
        public float thickness = 0.5f;
        private Team m_team;
        private Action<Vector3, Rigidbody, Vector3> attackActions;
        private Action<Rigidbody, Rigidbody> wasAttackedActions, wasDamagedActions;

        public DatabaseEntity Entity { get { return m_entity; } set { m_entity = value; } }
        public Team Team { get { return m_team; } set { m_team = value; } }

        private void Awake()
        {
            api = new UnitAPI(this);
            if (data == null) data = GetComponent<DataHandler>();
            if (holdingHandler == null) holdingHandler = GetComponent<HoldingHandler>();
        }

        /// <summary>The unit's plain brain during a battle: targets the nearest living enemy, walks up to weapon range, attacks.</summary>
        private void Update()
        {
            if (data == null || data.Dead || data.mainRig == null) return;
            if (ServiceLocator.GetService<Landfall.TABS.GameState.GameStateManager>().GameState != Landfall.TABS.GameState.GameState.BattleState) return;
            DataHandler target = null;
            float best = float.PositiveInfinity;
            foreach (Unit u in Landfall.TABS.AI.Systems.TeamSystem.Current.GetTeamUnits(m_team == Team.Red ? Team.Blue : Team.Red))
            {
                if (u.data == null || u.data.Dead || u.data.mainRig == null) continue;
                float d = (u.data.mainRig.position - data.mainRig.position).sqrMagnitude;
                if (d < best) { best = d; target = u.data; }
            }
            data.targetData = target;
            if (target == null) { data.input.inputDirection = Vector3.zero; return; }
            Vector3 to = target.mainRig.position - data.mainRig.position;
            to.y = 0f;
            float dist = to.magnitude;
            Vector3 dir = dist > 0.001f ? to / dist : transform.forward;
            WeaponHandler wh = data.weaponHandler;
            float range = 1.5f;
            if (wh != null && wh.rightWeapon != null) range = Mathf.Max(range, wh.rightWeapon.maxRange);
            if (wh != null && wh.leftWeapon != null) range = Mathf.Max(range, wh.leftWeapon.maxRange);
            data.distanceToTarget = dist;
            data.inRange = dist <= range + target.unit.thickness;
            transform.rotation = Quaternion.LookRotation(dir);
            if (!data.inRange)
            {
                MovementHandler move = GetComponent<MovementHandler>();
                float speed = 3f * (unitBlueprint != null ? unitBlueprint.movementSpeedMuiltiplier : 1f) * (move != null ? move.multiplier : 1f);
                data.input.inputDirection = dir;
                transform.position += dir * speed * Time.deltaTime;
            }
            else
            {
                data.input.inputDirection = Vector3.zero;
                if (wh != null) wh.Attack(target.mainRig.position, target.mainRig, dir);
            }
        }

        /// <summary>Sets the team on the unit, its data and every TeamHolder and TeamColor under it.</summary>
        public void InitializeUnit(Team team)
        {
            m_team = team;
            if (data == null) data = GetComponent<DataHandler>();
            if (data != null) { data.team = team; data.unit = this; }
            foreach (TeamHolder th in GetComponentsInChildren<TeamHolder>(true)) { th.team = team; th.spawner = gameObject; }
            foreach (TeamColor tc in GetComponentsInChildren<TeamColor>(true)) tc.SetTeamColor(team);
        }

        /// <summary>Stops the body moving (kinematic rigs).</summary>
        public void FreezeBody()
        {
            foreach (Rigidbody r in GetComponentsInChildren<Rigidbody>(true)) { r.isKinematic = true; r.velocity = Vector3.zero; r.angularVelocity = Vector3.zero; }
        }

        public void AddAttackAction(Action<Vector3, Rigidbody, Vector3> a) { attackActions += a; }
        public void RemoveAttackAction(Action<Vector3, Rigidbody, Vector3> a) { attackActions -= a; }
        public void AddWasAttackedAction(Action<Rigidbody, Rigidbody> a) { wasAttackedActions += a; }
        public void RemoveWasAttackedAction(Action<Rigidbody, Rigidbody> a) { wasAttackedActions -= a; }
        public void AddWasDamagedAction(Action<Rigidbody, Rigidbody> a) { wasDamagedActions += a; }
        public void RemoveWasDamagedAction(Action<Rigidbody, Rigidbody> a) { wasDamagedActions -= a; }
        public void OnWasAttacked(Rigidbody weapon, Rigidbody torso) { wasAttackedActions?.Invoke(weapon, torso); }

        /// <summary>Extra attack speed from buffs (added to the weapons' base of 1).</summary>
        public float attackSpeedMultiplier = 1f;
        public void AddAttackSpeed(float amount) { attackSpeedMultiplier += amount; }
    }

    /// <summary>The unit's handle to its AI entity: which targeting component it uses.</summary>
    public class UnitAPI
    {
        private readonly Unit unit;
        public UnitAPI(Unit unit) { this.unit = unit; }

        /// <summary>Swaps the entity's targeting component (any ITargetingComponent, or the previous custom one) for this one.</summary>
        public void SetTargetingType<T>(T component) where T : struct, IComponentData
        {
            GameObjectEntity ge = unit != null ? unit.GetComponent<GameObjectEntity>() : null;
            if (ge == null || ge.EntityManager == null || !ge.EntityManager.Exists(ge.Entity)) return;
            EntityManager em = ge.EntityManager;
            if (TargetingType != null) em.RemoveComponent(ge.Entity, TargetingType);
            foreach (Type t in new[] { typeof(EnemyLeastWeightTargeting), typeof(FindNearestFriendTargeting), typeof(FriendlyHighestPriceTargeting), typeof(FriendlyLeastHealthTargeting) })
                em.RemoveComponent(ge.Entity, t);
            em.AddComponent(ge.Entity, typeof(T));
            em.SetComponentData(ge.Entity, component);
            TargetingType = typeof(T);
        }

        public Type TargetingType { get; private set; }
    }

    /// <summary>The unit's skeleton: bones, equip points and the props it wears.</summary>
    public class UnitRig : MonoBehaviour
    {
        public enum EquipType { None, LeftHand, RightHand, Left, Right, Both }
        public enum GearType { Head, Necklace, Neck, Shoulders, Torso, Arms, Wrist, Wrists, Hands, Waist, Legs, Feet, Handheld, Weapon, Custom, Other }
        public Transform m_head, m_torso, m_waist, m_armLeft, m_armRight, m_wristLeft, m_wristRight, m_legLeft, m_legRight, m_footLeft, m_footRight;
        private List<CharacterItem> m_items = new List<CharacterItem>();

        /// <summary>Held items go to a hand; clothes (None) to the bone of their gear type.</summary>
        public Transform GetEquipPoint(EquipType type, GearType gear)
        {
            switch (type)
            {
                case EquipType.LeftHand: case EquipType.Left: return m_wristLeft;
                case EquipType.RightHand: case EquipType.Right: case EquipType.Both: return m_wristRight;
            }
            switch (gear)
            {
                case GearType.Head: case GearType.Necklace: case GearType.Neck: return m_head;
                case GearType.Arms: return m_armRight;
                case GearType.Wrist: case GearType.Wrists: case GearType.Hands: return m_wristRight;
                case GearType.Waist: return m_waist;
                case GearType.Legs: return m_legLeft;
                case GearType.Feet: return m_footLeft;
                default: return m_torso;
            }
        }

        /// <summary>Puts a copy of a prop on its equip point.</summary>
        public GameObject AddItem(GameObject prefab, PropItemData data, Team team)
        {
            if (prefab == null) return null;
            CharacterItem source = prefab.GetComponent<CharacterItem>();
            Transform at = GetEquipPoint(data != null ? data.m_equip : EquipType.None, source != null ? source.GearT : GearType.Other) ?? transform;
            GameObject go = UnityEngine.Object.Instantiate(prefab, at);
            go.SetActive(true);
            if (data != null) { go.transform.localPosition = data.m_positionOffset; go.transform.localScale = data.m_scale; }
            CharacterItem item = go.GetComponent<CharacterItem>();
            if (item != null) m_items.Add(item);
            foreach (TeamColor tc in go.GetComponentsInChildren<TeamColor>(true)) tc.SetTeamColor(team);
            return go;
        }
    }

    /// <summary>Every rigidbody of a unit.</summary>
    public class RigidbodyHolder : MonoBehaviour
    {
        public Rigidbody[] AllRigs = new Rigidbody[0];
        private void Awake() { if (AllRigs == null || AllRigs.Length == 0) AllRigs = GetComponentsInChildren<Rigidbody>(true); }
    }

    /// <summary>What a unit holds in each hand.</summary>
    public class HoldingHandler : MonoBehaviour
    {
        public enum HandType { RIGHT, LEFT }
        public Holdable rightObject, leftObject;

        public void StartHolding(Holdable holdable, HandType hand)
        {
            if (hand == HandType.RIGHT) rightObject = holdable; else leftObject = holdable;
        }

        public void LetGoOfAll()
        {
            if (rightObject != null) LetGoOfWeapon(rightObject.gameObject);
            if (leftObject != null) LetGoOfWeapon(leftObject.gameObject);
        }

        public void LetGoOfWeapon(GameObject weapon)
        {
            if (weapon == null) return;
            if (rightObject != null && rightObject.gameObject == weapon) rightObject = null;
            if (leftObject != null && leftObject.gameObject == weapon) leftObject = null;
            weapon.transform.SetParent(null, true);
        }
    }

    /// <summary>The force table that moves a unit's body parts.</summary>
    public class MovementHandler : MonoBehaviour
    {
        public MovementData movementData = new MovementData();
        public float multiplier = 1f;
        public float lerpSpeed = 5f;
    }

    public class MovementData
    {
        public MovementInstance[] moves = new MovementInstance[] { new MovementInstance() };
    }

    public class MovementInstance
    {
        public float force = 30f;
    }

    public class StepHandler : MonoBehaviour
    {
        public float multiplier = 1f;
    }

    public class Balance : MonoBehaviour
    {
        public float allowedLegAngle = 60f, allowedTorsoAngle = 60f, allowedFootDistance = 1f;
    }

    /// <summary>Tells the unit's data whether a foot touches the ground.</summary>
    public class GroundChecker : MonoBehaviour
    {
        public bool isActive = true;
        public bool reportToDataHandler = true;
        public bool ignoreRigidbodies = true;
    }

    /// <summary>Places the unit's eyes.</summary>
    public class EyeSpawner : MonoBehaviour
    {
        [Serializable]
        public class EyeSet { public GameObject obj; }
        public GameObject eyeObject;
        public EyeSet[] eyeSets = new EyeSet[0];
    }

    public class GooglyEye : MonoBehaviour
    {
        public enum EyeState { RELAX, CLAMPED }
        public EyeState currentEyeState;
        public GameObject dead, open;
    }

    /// <summary>Where a rider sits on a mount, and how the joint holds.</summary>
    public class MountPos : MonoBehaviour
    {
        public bool neverLetGo;
        public float letGoAngle = 90f, jointStrength = 1000f, angularJointStrength = 1000f, angles, breakForce = float.PositiveInfinity;
        public float dropMountWithinRange, upwardsDropForce, forwardDropForce, upwardDismountForce, forwardDismountForce;
    }

    /// <summary>Gives a renderer the red or blue material of its team.</summary>
    public class TeamColor : MonoBehaviour
    {
        public Material redMaterial, blueMaterial;
        public int materialID;

        public void SetTeamColor(Team team)
        {
            Renderer r = GetComponent<Renderer>();
            Material m = team == Team.Red ? redMaterial : blueMaterial;
            if (r == null || m == null) return;
            Material[] mats = r.sharedMaterials;
            if (materialID >= 0 && materialID < mats.Length) { mats[materialID] = m; r.sharedMaterials = mats; }
        }
    }

    /// <summary>A weapon's level: scales its damage.</summary>
    public class Level : MonoBehaviour
    {
        public float levelMultiplier = 1f;
    }
}
