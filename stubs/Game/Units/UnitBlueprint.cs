// Stand-in for the game's code: UnitBlueprint, the recipe a unit is spawned from.
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;
using Landfall.TABS.AI.Components.Modifiers;
using Landfall.TABS.AI.Components.Tags;
using Landfall.TABS.AI.Systems;
using TFBGames;

namespace Landfall.TABS
{
    /// <summary>A unit's recipe: body, weapons, props, stats; Spawn builds the unit.</summary>
    public class UnitBlueprint : ScriptableObject, IDatabaseEntity
    {
        /// <summary>
        /// In this stub, a blueprint holds a unit's stats and prefab references. Each prefab is
        /// kept both as the object that was set and as a database id, and the getters fall back to
        /// that id when no object is held. Spawn instantiates the base prefab, then adds or reuses
        /// the Unit, DataHandler and handler components, attaches weapons through SetWeapon, and
        /// adds props through the rig and extra child objects. It spawns the mount with spawnMount
        /// false, so a mount's own mount is never spawned, and registers the unit with TeamSystem
        /// unless it is a preview. The automatic cost is cached after it is first computed, and
        /// only the two weapon setters clear that cache.
        /// </summary>
        [SerializeField] private DatabaseEntity m_entity = new DatabaseEntity();
        public string UnitDescription = "";
        public float health = 100f;
        public float sizeMultiplier = 1f, minSizeRandom = 1f, maxSizeRandom = 1f, massMultiplier = 1f;
        public float movementSpeedMuiltiplier = 1f, animationMultiplier = 1f, stepMultiplier = 1f;
        public float balanceMultiplier = 1f, balanceForceMultiplier = 1f, ArmLimitMultiplier = 1f, neckLimitMultiplier = 1f;
        public float dragMultiplier = 1f, turnSpeed = 1f, weaponSeparation = 0.3f;
        public bool holdinigWithTwoHands;
        public bool useCustomCost;
        public int customCost { get; set; } = 100;
        public float attackSpeedMultiplier = 1f;
        public int forceCost;
        public bool excludeFromWinCondition;
        public bool HasMissingComponents;
        public VoiceBundle voiceBundle;
        public PropItemData RightWeaponData = new PropItemData(UnitRig.EquipType.RightHand);
        public PropItemData LeftWeaponData = new PropItemData(UnitRig.EquipType.LeftHand);
        public ProjectileEntity rightProjectile { get; set; }
        public ProjectileEntity leftProjectile { get; set; }
        public PropItemData[] m_propData = new PropItemData[0];
        public GameObject[] objectsToSpawnAsChildren = new GameObject[0];
        public UnitBlueprint Mount;
        public List<IMovementComponent> MovementComponents = new List<IMovementComponent>();
        public ITargetingComponent TargetingComponent = default(EnemyLeastWeightTargeting);

        private GameObject m_rightWeapon, m_leftWeapon, m_unitBase, m_fistRef;
        private GameObject[] m_propObjects = new GameObject[0];
        private DatabaseID m_rightWeaponDatabaseId, m_leftWeaponDatabaseId, m_unitBaseDatabaseId, m_fistRefDatabaseId;
        private DatabaseID[] m_propDatabaseIds = new DatabaseID[0];
        private UnitBlueprint[] Riders = new UnitBlueprint[0];
        private string vocalRef = "", deathRef = "";
        private AudioPathData vocalPathData, deathPathData;
        private float voicePitch = 1f;
        private bool m_hasCustomRider;
        private float _healthMultiplier = 1f, _rangeMultiplier = 1f;
        private float _attackSpeedMultiplier = 1f;
        private float _damageMultiplaier = 1f;
        private bool calculatedCost;
        private uint m_cost;

        public DatabaseEntity Entity { get { return m_entity; } set { m_entity = value; } }
        public string Name { get { return m_entity.Name; } set { m_entity.Name = value; } }
        public string VocalRef { get { return vocalRef; } set { vocalRef = value; } }
        public string DeathRef { get { return deathRef; } set { deathRef = value; } }
        public float VoicePitch { get { return voicePitch; } set { voicePitch = value; } }
        public float damageMultiplier { get { return _damageMultiplaier; } set { _damageMultiplaier = value; } }

        public GameObject RightWeapon
        {
            get { return Resolve(m_rightWeapon, m_rightWeaponDatabaseId); }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set { m_rightWeapon = value; IdOf(value, ref m_rightWeaponDatabaseId); calculatedCost = false; }
        }

        public GameObject LeftWeapon
        {
            get { return Resolve(m_leftWeapon, m_leftWeaponDatabaseId); }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set { m_leftWeapon = value; IdOf(value, ref m_leftWeaponDatabaseId); calculatedCost = false; }
        }

        public GameObject UnitBase
        {
            get { return Resolve(m_unitBase, m_unitBaseDatabaseId); }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set { m_unitBase = value; IdOf(value, ref m_unitBaseDatabaseId); }
        }

        public GameObject fistRef
        {
            get { return Resolve(m_fistRef, m_fistRefDatabaseId); }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set { m_fistRef = value; IdOf(value, ref m_fistRefDatabaseId); }
        }

        public GameObject[] m_props
        {
            get
            {
                if (m_propObjects != null && m_propObjects.Length == m_propDatabaseIds.Length) return m_propObjects;
                return DM.ContentDatabase.Instance().GetGameObjects(m_propDatabaseIds);
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                m_propObjects = value ?? new GameObject[0];
                if (value == null || value.Length == 0) return;
                m_propDatabaseIds = new DatabaseID[value.Length];
                for (int i = 0; i < value.Length; i++) IdOf(value[i], ref m_propDatabaseIds[i]);
            }
        }

        /// <summary>An object set here wins; an unset one is looked up by its stored id.</summary>
        private static GameObject Resolve(GameObject held, DatabaseID id)
        {
            if (held != null) return held;
            return id.m_ID != 0 ? DM.ContentDatabase.Instance().GetGameObject(id) : null;
        }

        private static void IdOf(GameObject go, ref DatabaseID id)
        {
            if (go == null) return;
            IDatabaseEntity e = go.GetComponent<CharacterItem>() as IDatabaseEntity ?? go.GetComponent<Unit>() as IDatabaseEntity ?? go.GetComponent<ProjectileEntity>() as IDatabaseEntity;
            if (e != null && e.Entity != null) id = e.Entity.GUID;
        }

        /// <summary>The unit's price: the custom cost or the automatic one.</summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public uint GetUnitCost(bool includeMount = true)
        {
            if (useCustomCost) return (uint)Mathf.Max(0, customCost);
            if (forceCost > 0) return (uint)forceCost;
            if (!calculatedCost) { m_cost = GetAutoCost(includeMount); calculatedCost = true; }
            return m_cost;
        }

        /// <summary>Cost from health, damage, speed and weapons.</summary>
        public uint GetAutoCost(bool includeMount = true)
        {
            float c = health * 0.5f * Mathf.Max(0.1f, _damageMultiplaier) * Mathf.Max(0.1f, _attackSpeedMultiplier) * Mathf.Max(0.1f, movementSpeedMuiltiplier);
            if (RightWeapon != null) c += 50f;
            if (LeftWeapon != null) c += 50f;
            if (includeMount && Mount != null && Mount != this) c += Mount.GetAutoCost(false);
            return (uint)Mathf.Max(10, Mathf.RoundToInt(c / 10f) * 10);
        }

        public GameObject[] Spawn(Vector3 position, Quaternion rotation, Team team, float scaleMultiplier = 1f, TFBGames.UnitPoolInfo? poolInfo = null)
        {
            Unit unit = null;
            return Spawn(position, rotation, team, ref unit, scaleMultiplier, false, true, 0, poolInfo);
        }

        /// <summary>Builds the unit (and its mount) from the blueprint and puts it in the battle's team lists.</summary>
        public GameObject[] Spawn(Vector3 position, Quaternion rotation, Team team, ref Unit unit, float scaleMultiplier, bool isPreview, bool spawnMount, int riderIndex, TFBGames.UnitPoolInfo? poolInfo)
        {
            var made = new List<GameObject>();
            GameObject basePrefab = UnitBase != null ? UnitBase : GameStandIn.DefaultUnitBase();
            GameObject go = UnityEngine.Object.Instantiate(basePrefab, position, rotation);
            go.name = string.IsNullOrEmpty(Name) ? name : Name;
            go.SetActive(true);
            float size = sizeMultiplier * scaleMultiplier * UnityEngine.Random.Range(Mathf.Min(minSizeRandom, maxSizeRandom), Mathf.Max(minSizeRandom, maxSizeRandom));
            go.transform.localScale = go.transform.localScale * (size > 0f ? size : 1f);
            made.Add(go);

            unit = go.GetComponent<Unit>() ?? go.AddComponent<Unit>();
            DataHandler data = go.GetComponent<DataHandler>() ?? go.AddComponent<DataHandler>();
            unit.data = data;
            data.unit = unit;
            unit.unitBlueprint = this;
            data.maxHealth = data.health = health;
            if (go.GetComponent<HealthHandler>() == null) go.AddComponent<HealthHandler>();
            data.healthHandler = go.GetComponent<HealthHandler>();
            if (go.GetComponent<WeaponHandler>() == null) go.AddComponent<WeaponHandler>();
            data.weaponHandler = go.GetComponent<WeaponHandler>();
            if (unit.holdingHandler == null) unit.holdingHandler = go.GetComponent<HoldingHandler>() ?? go.AddComponent<HoldingHandler>();
            MovementHandler move = go.GetComponentInChildren<MovementHandler>();
            if (move != null) move.multiplier = movementSpeedMuiltiplier;
            StepHandler step = go.GetComponentInChildren<StepHandler>();
            if (step != null) step.multiplier = stepMultiplier;
            unit.InitializeUnit(team);
            AddAIComponents(go, team);

            var weapons = new List<GameObject>();
            Weapon right = RightWeapon != null ? SetWeapon(unit, team, RightWeapon, RightWeaponData, HoldingHandler.HandType.RIGHT, rotation, weapons, isPreview) : null;
            Weapon left = LeftWeapon != null ? SetWeapon(unit, team, LeftWeapon, LeftWeaponData, HoldingHandler.HandType.LEFT, rotation, weapons, isPreview) : null;
            if (right is RangeWeapon rr && rightProjectile != null) rr.ObjectToSpawn = rightProjectile.gameObject;
            if (left is RangeWeapon lr && leftProjectile != null) lr.ObjectToSpawn = leftProjectile.gameObject;
            if (RightWeapon == null && LeftWeapon == null) data.weaponHandler.UseHands();
            made.AddRange(weapons);

            UnitRig rig = go.GetComponentInChildren<UnitRig>();
            GameObject[] props = m_props;
            for (int i = 0; props != null && i < props.Length; i++)
            {
                if (props[i] == null) continue;
                PropItemData pd = m_propData != null && i < m_propData.Length ? m_propData[i] : null;
                if (rig != null) rig.AddItem(props[i], pd, team);
            }
            foreach (GameObject child in objectsToSpawnAsChildren ?? new GameObject[0])
            {
                if (child == null) continue;
                GameObject c = UnityEngine.Object.Instantiate(child, go.transform);
                c.SetActive(true);
                TeamHolder.AddTeamHolder(c, unit);
            }

            if (spawnMount && Mount != null && Mount != this)
            {
                Unit mountUnit = null;
                made.AddRange(Mount.Spawn(position, rotation, team, ref mountUnit, scaleMultiplier, isPreview, false, 0, poolInfo));
                MountPos seat = mountUnit != null ? mountUnit.GetComponentInChildren<MountPos>() : null;
                if (seat != null) go.transform.position = seat.transform.position;
            }

            if (!isPreview) TeamSystem.Current.AddUnit(unit, team, excludeFromWinCondition);
            return made.ToArray();
        }

        /// <summary>Puts the AI's components on the unit's entity: team, unit tag, targeting and movement rules.</summary>
        private void AddAIComponents(GameObject go, Team team)
        {
            Unity.Entities.GameObjectEntity ge = go.GetComponent<Unity.Entities.GameObjectEntity>();
            if (ge == null || ge.EntityManager == null || !ge.EntityManager.Exists(ge.Entity)) return;
            Unity.Entities.EntityManager em = ge.EntityManager;
            Unity.Entities.Entity e = ge.Entity;
            em.AddSharedComponentData(e, new Landfall.TABS.AI.Components.Team { Value = (int)team });
            em.AddComponentData(e, new UnitTag());
            if (TargetingComponent != null) em.AddComponent(e, TargetingComponent.GetType());
            var added = new HashSet<Type>();
            foreach (IMovementComponent mc in MovementComponents ?? new List<IMovementComponent>())
            {
                if (mc == null || !added.Add(mc.GetType())) continue;
                em.AddComponent(e, mc.GetType());
                if (mc is FleeDistance flee) em.SetComponentData(e, flee);
            }
        }

        /// <summary>Gives the unit a copy of a weapon in one hand; returns the weapon.</summary>
        public Weapon SetWeapon(Unit unit, Team team, GameObject weaponPrefab, PropItemData data, HoldingHandler.HandType hand, Quaternion rotation, List<GameObject> spawned, bool isPreview)
        {
            if (unit == null || weaponPrefab == null) return null;
            DataHandler d = unit.data;
            Transform handT = d != null ? (hand == HoldingHandler.HandType.RIGHT ? d.rightHand : d.leftHand) : null;
            Vector3 at = handT != null ? handT.position : unit.transform.position;
            GameObject w = UnityEngine.Object.Instantiate(weaponPrefab, at, rotation);
            w.SetActive(true);
            w.transform.SetParent(unit.transform, true);
            if (data != null) w.transform.localScale = Vector3.Scale(w.transform.localScale, data.m_scale);
            spawned?.Add(w);
            TeamHolder.AddTeamHolder(w, unit);
            foreach (TeamColor tc in w.GetComponentsInChildren<TeamColor>(true)) tc.SetTeamColor(team);
            Holdable holdable = w.GetComponent<Holdable>();
            if (holdable != null) { holdable.held = true; holdable.holderData = d; }
            if (holdable != null && unit.holdingHandler != null) unit.holdingHandler.StartHolding(holdable, hand);
            Weapon weapon = w.GetComponent<Weapon>();
            WeaponHandler wh = d != null ? d.weaponHandler : unit.GetComponent<WeaponHandler>();
            if (weapon != null && wh != null)
            {
                if (hand == HoldingHandler.HandType.RIGHT) wh.SetWeapons(weapon, wh.leftWeapon); else wh.SetWeapons(wh.rightWeapon, weapon);
            }
            return weapon;
        }
    }
}
