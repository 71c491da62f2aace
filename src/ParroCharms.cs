/*
 * Three projectile hit effects and the zone runner that one of them creates. MC_SpawnUnitOnHit
 * resolves a unit blueprint from an encoded id and spawns up to ten units on the ground at the
 * hit, on the projectile's team. MC_HazardZone creates a new object with MC_ZoneRunner. The runner
 * draws two animated rings and a disc, damages non-team units and heals team units in
 * quarter-second steps, then destroys itself. MC_Lifesteal heals a teammate it hits when set to;
 * otherwise it returns a share of the projectile's damage to the shooter.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BepInEx;
using HarmonyLib;
using Landfall.TABS;
using Landfall.TABS.Workshop;
using GarneNo.Database;
using Sirenix.Serialization;
using UnityEngine;
using UnityEngine.UI;

namespace GarneNo
{
    public class MC_SpawnUnitOnHit : ProjectileHitEffect
    {
        public string unitId = "";
        public int count = 1;
        public bool onlyOnce = true;

        private bool used;
        private UnitBlueprint cached;

        /// <summary>
        /// Clearing used on enable lets a re-enabled projectile spawn again.
        /// </summary>
        private void OnEnable()
        {
            used = false;
        }

        /// <summary>
        /// Forces the next Blueprint call to look unitId up again.
        /// </summary>
        public void ResetCache() { cached = null; }

        /// <summary>
        /// Resolves unitId lazily through MC_Compat.DecodeID and the database, then caches it. A
        /// thrown lookup or a non-unit item leaves null, and the lookup is retried on the next
        /// call.
        /// </summary>
        public UnitBlueprint Blueprint()
        {
            if (cached == null && !string.IsNullOrEmpty(unitId))
            {
                try { cached = MC_DatabaseMaster._instance.GetItemByGUID(MC_Compat.DecodeID(unitId), AssetType.UNIT) as UnitBlueprint; }
                catch (Exception) { cached = null; }
            }
            return cached;
        }

        public override bool DoEffect(HitData hit)
        {
            if (onlyOnce && used) return false;
            UnitBlueprint unit = Blueprint();
            // Without a blueprint or a team nothing spawns and used stays false, so a later hit
            // may still try.
            if (unit == null || !MC_PFx.TryTeam(gameObject, out Team team)) return false;
            used = true;
            Vector3 at = MC_PFx.Ground(hit.point);
            // Units face the projectile's horizontal heading; a near-vertical shot falls back to
            // world forward.
            Vector3 fwd = transform.forward;
            fwd.y = 0f;
            if (fwd.sqrMagnitude < 0.01f) fwd = Vector3.forward;
            // A single unit lands exactly at the ground point. Several are scattered within 1.2 of
            // it.
            int n = Mathf.Clamp(count, 1, 10);
            for (int i = 0; i < n; i++)
            {
                Vector2 jitter = n > 1 ? UnityEngine.Random.insideUnitCircle * 1.2f : Vector2.zero;
                Vector3 p = at + new Vector3(jitter.x, 0f, jitter.y);
                // The first failed spawn stops the rest.
                try { unit.Spawn(p, Quaternion.LookRotation(fwd), team, 1f, null); MC_PFx.Note("unit spawned"); }
                catch (Exception e) { Debug.LogWarning("UC++ : could not spawn unit on hit: " + e.Message); break; }
            }
            MC_PFx.Pulse(at, 0.2f, 2f, new Color(0.5f, 1f, 0.6f, 0.9f), 0.1f, 0.5f);
            return false;
        }
    }

    public class MC_HazardZone : ProjectileHitEffect
    {
        public float radius = 4f;
        public float duration = 5f;
        public float damagePerSecond = 15f;
        public float healAlliesPerSecond;
        public Vector3 colour = new Vector3(1f, 0.45f, 0.1f);

        public UnitEffectBase effect;
        public GameObject fx;

        private bool used;

        private void OnEnable() { used = false; }

        public override bool DoEffect(HitData hit)
        {
            // One zone per enable. Settings, team and shooter are snapshotted into a separate
            // object, so the zone outlives the projectile.
            if (used) return false;
            used = true;
            MC_PFx.Note("hazard zone");
            GameObject zone = new GameObject("MC_HazardZone");
            zone.transform.position = MC_PFx.Ground(hit.point);
            MC_ZoneRunner r = zone.AddComponent<MC_ZoneRunner>();
            bool hasTeam = MC_PFx.TryTeam(gameObject, out Team team);
            r.Init(this, team, hasTeam, MC_PFx.Shooter(gameObject));
            return false;
        }
    }

    public class MC_ZoneRunner : MonoBehaviour
    {
        private float radius, duration, dps, hps;
        private UnitEffectBase effect;
        private GameObject fx;
        private Team team;
        private bool hasTeam;
        private Unit by;
        private Color colour;
        private float age, tick, fxTimer;
        private LineRenderer outer, inner;
        private MeshRenderer fill;

        /// <summary>
        /// Public and left out of Init, so callers set it after creating the runner; the default 0
        /// applies no slow.
        /// </summary>
        public float slowPercent;

        /// <summary>
        /// Time of each unit's last effect application, limiting the effect to once per second per
        /// unit.
        /// </summary>
        private readonly Dictionary<DataHandler, float> lastEffect = new Dictionary<DataHandler, float>();

        public void Init(MC_HazardZone s, Team team, bool hasTeam, Unit by)
        {
            Init(s.radius, s.duration, s.damagePerSecond, s.healAlliesPerSecond, s.effect, s.fx,
                team, hasTeam, by, MC_PFx.ToColor(s.colour, 1f));
        }

        /// <summary>
        /// Entry point for callers that have no MC_HazardZone component.
        /// </summary>
        public static MC_ZoneRunner Create(Vector3 ground, float radius, float duration, float dps, float hps,
            UnitEffectBase effect, GameObject fx, Team team, bool hasTeam, Unit by, Color colour)
        {
            var go = new GameObject("MC_HazardZone");
            go.transform.position = ground;
            var r = go.AddComponent<MC_ZoneRunner>();
            r.Init(radius, duration, dps, hps, effect, fx, team, hasTeam, by, colour);
            return r;
        }

        /// <summary>
        /// Radius is floored at 0.5 and duration at 0.2. Rings and disc are parented to the zone,
        /// so destroying it removes them. Update relies on these renderers, so Init must be called
        /// right after AddComponent.
        /// </summary>
        public void Init(float radius, float duration, float dps, float hps, UnitEffectBase effect, GameObject fx,
            Team team, bool hasTeam, Unit by, Color colour)
        {
            this.radius = Mathf.Max(0.5f, radius);
            this.duration = Mathf.Max(0.2f, duration);
            this.dps = dps;
            this.hps = hps;
            this.effect = effect;
            this.fx = fx;
            this.team = team;
            this.hasTeam = hasTeam;
            this.by = by;
            this.colour = colour;
            outer = MC_PFx.NewLine("MC_ZoneOuter", colour, 0.12f, 64, true);
            inner = MC_PFx.NewLine("MC_ZoneInner", colour, 0.05f, 48, true);
            outer.transform.SetParent(transform, true);
            inner.transform.SetParent(transform, true);
            fill = MC_PFx.NewDisc("MC_ZoneFill", colour);
            fill.transform.SetParent(transform, true);
            MC_PFx.Pulse(transform.position, 0.1f, radius, colour, 0.15f, 0.4f);
        }

        private void Update()
        {
            age += Time.deltaTime;
            // Fades in over 0.25 s and out over the last 0.5 s. With duration 5, fade is 0.5 at
            // age 4.75.
            float fade = Mathf.Clamp01(age / 0.25f) * Mathf.Clamp01((duration - age) / 0.5f);
            if (age >= duration) { Destroy(gameObject); return; }
            Vector3 c = transform.position;
            Color col = colour;
            // The outer ring's alpha pulses between 0.4 and 1.0 times the fade.
            col.a = fade * (0.7f + 0.3f * Mathf.Sin(age * 6f));
            MC_PFx.SetColour(outer, col);
            MC_PFx.SetRing(outer, c, radius, age * 0.3f);
            Color inCol = colour;
            inCol.a = fade * 0.5f;
            MC_PFx.SetColour(inner, inCol);
            MC_PFx.SetRing(inner, c, radius * (0.55f + 0.25f * Mathf.Sin(age * 2.5f)), -age * 0.8f);
            Color fillCol = colour;
            fillCol.a = fade * 0.2f;
            MC_PFx.SetDisc(fill, c, radius, fillCol);

            fxTimer += Time.deltaTime;
            // One fx instance every 0.4 s at a random point within 85% of the radius, each removed
            // after 3 s.
            if (fx != null && fxTimer >= 0.4f)
            {
                fxTimer = 0f;
                Vector2 rc = UnityEngine.Random.insideUnitCircle * radius * 0.85f;
                UnityEngine.Object.Destroy(UnityEngine.Object.Instantiate(fx, c + new Vector3(rc.x, 0f, rc.y), Quaternion.identity), 3f);
            }

            tick += Time.deltaTime;
            if (tick < 0.25f) return;
            // Effects use the real accumulated time, so totals match dps and hps per second
            // regardless of frame rate. With dps 15, a 0.26 s step deals 3.9.
            float dt = tick;
            tick = 0f;
            foreach (DataHandler d in MC_PFx.Units())
            {
                if (!MC_PFx.Alive(d)) continue;
                Vector3 delta = d.mainRig.position - c;
                if (Mathf.Abs(delta.y) > 3f) continue;                  // generous vertical, so slopes count
                if (new Vector2(delta.x, delta.z).magnitude > radius) continue;
                // Without a team, every unit in range is damaged. Teammates are healed at hps,
                // which defaults to 0.
                if (hasTeam && d.team == team)
                {
                    MC_PFx.Heal(d, hps * dt);
                    continue;
                }
                MC_PFx.Damage(d, dps * dt, Vector3.up, by);
                if (slowPercent > 0f)
                    MC_TimedBuff.For(d)?.Set("mc_zoneslow", Mathf.Clamp01(1f - slowPercent / 100f), 0f, 0f, 0.6f);
                if (effect != null)
                {
                    if (!lastEffect.TryGetValue(d, out float last) || Time.time - last >= 1f)
                    {
                        lastEffect[d] = Time.time;
                        MC_PFx.ApplyEffect(effect, d, by);
                    }
                }
            }
        }
    }

    public class MC_Lifesteal : ProjectileHitEffect
    {
        public float lifestealPercent = 50f;
        public bool healAllies;
        public float allyHeal = 40f;

        private ProjectileHit hit;

        /// <summary>
        /// healAllies is read only here, so changing it after Awake does not change these hit
        /// flags.
        /// </summary>
        private void Awake()
        {
            hit = GetComponent<ProjectileHit>();
            if (hit != null && healAllies)
            {
                hit.alwaysHitTeamMates = true;
                hit.ignoreTeamMates = false;
                hit.callEffectsBeforeDamage = true;
            }
        }

        public override bool DoEffect(HitData data)
        {
            Unit other = data.transform != null ? data.transform.root.GetComponent<Unit>() : null;
            if (other == null || other.data == null) return false;
            Unit shooter = MC_PFx.Shooter(gameObject);
            Team myTeam;
            bool hasTeam = MC_PFx.TryTeam(gameObject, out myTeam);
            // The teammate branch returns true. The projectile is then killed unless it allows
            // repeat hits.
            if (healAllies && hasTeam && other.Team == myTeam)
            {
                MC_PFx.Heal(other.data, allyHeal);
                MC_PFx.Note("ally healed");
                if (other.data.mainRig != null)
                    MC_PFx.Pulse(other.data.mainRig.position, 1.2f, 0.1f, new Color(0.4f, 1f, 0.5f, 0.9f), 0.08f, 0.4f);
                if (hit != null && !hit.allowRepeat) MC_PFx.Kill(gameObject);
                return true;
            }
            // Lifesteal uses the projectile's damage value, not the damage actually dealt, and
            // needs a living shooter: 50% of 40 heals 20.
            if (shooter != null && shooter.data != null && lifestealPercent > 0f && hit != null && MC_PFx.Alive(shooter.data))
            {
                MC_PFx.Heal(shooter.data, hit.damage * lifestealPercent / 100f);
                MC_PFx.Note("lifesteal");
                if (other.data.mainRig != null)
                    MC_PFx.Bolt(other.data.mainRig.position, shooter.data.mainRig.position,
                        new Color(0.9f, 0.1f, 0.2f, 0.7f), 0.05f, 0.3f);
            }
            return false;
        }
    }
}
