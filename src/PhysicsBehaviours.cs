/*
 * Adds on-hit effects to projectiles. Each MC_HitBase subclass overrides OnHit and returns false
 * on every path. Giant slayer, cleave and corpse bomb act at once on the struck foe or on the foes
 * around it. Shockwave, earth spikes and time bubble each set a per-enable done flag, skip the hit
 * when MC_PB.Full is set, and hand their tuned fields to a runner GameObject registered through
 * MC_PB.Own. That runner then works over the next frames with the team and shooter captured at the
 * hit, and destroys itself when finished.
 */
using System;
using System.Collections.Generic;
using Landfall.TABS;
using UnityEngine;
using UnityEngine.Rendering;

namespace GarneNo
{
    public class MC_GiantSlayer : MC_HitBase
    {
        /// <summary>
        /// Extra damage percent for each whole step of mass ratio above 1, capped by
        /// maxBonusPercent.
        /// </summary>
        public float bonusPercent = 50f;
        public float maxBonusPercent = 300f;
        protected override bool OnHit(HitData hit, Unit target)
        {
            Unit me = Shooter;
            if (!IsFoe(target) || me == null || me.data == null) return false;
            float myMass = MC_PB.Mass(me.data), theirMass = MC_PB.Mass(target.data);
            // Needs a positive own mass so the division below is defined; equal or lighter targets
            // give no bonus.
            if (myMass <= 0f || theirMass <= myMass) return false;
            // Example: own mass 50, target 150 gives a ratio of 3 and (3 - 1) * 50 = 100 percent,
            // under the 300 cap, so a BaseDamage of 40 adds 40 more.
            float bonus = Mathf.Min(Mathf.Max(0f, maxBonusPercent), (theirMass / myMass - 1f) * bonusPercent);
            if (bonus > 0f)
            {
                MC_PFx.Damage(target.data, BaseDamage * bonus / 100f, transform.forward, me);
                MC_PFx.Note("giant slayer");
            }
            return false;
        }
    }

    public class MC_Cleave : MC_HitBase
    {
        public float range = 4f;
        /// <summary>
        /// Full cone width in degrees, centred on the flattened forward direction.
        /// </summary>
        public float angle = 60f;
        public float damagePercent = 50f;
        protected override bool OnHit(HitData hit, Unit target)
        {
            if (!IsFoe(target)) return false;
            Team team; bool hasTeam = MyTeam(out team);
            Unit by = Shooter;
            Vector3 p = target.data.mainRig.position, fwd = MC_PQ2.Flat(transform.forward);
            // Cosine of half the clamped angle: 60 degrees gives cos 30 ≈ 0.866; 180 gives cos 90
            // = 0, a half plane.
            float cos = Mathf.Cos(Mathf.Clamp(angle, 1f, 180f) * 0.5f * Mathf.Deg2Rad);
            float dmg = BaseDamage * Mathf.Max(0f, damagePercent) / 100f;
            Color col = new Color(1f, 0.9f, 0.7f, 0.9f);
            foreach (DataHandler c in MC_PFx.Units())
            {
                // The struck unit is excluded, so only the others around it take the cleave share.
                if (c == target.data || !MC_PQ.IsFoe(c, hasTeam, team)) continue;
                Vector3 d = c.mainRig.position - p; d.y = 0f;
                float m = d.magnitude;
                // The 0.05 floor skips units standing on the target and keeps d / m away from a
                // near-zero divisor.
                if (m > range || m < 0.05f || Vector3.Dot(fwd, d / m) < cos) continue;
                MC_PFx.Damage(c, dmg, fwd, by);
                MC_PFx.Bolt(p, c.mainRig.position, col, 0.04f, 0.2f);
            }
            return false;
        }
    }

    public class MC_CorpseBomb : MC_HitBase
    {
        public float damage = 60f, radius = 4f, knockback = 6f;
        public Vector3 colour = new Vector3(0.6f, 0.9f, 0.3f);
        /// <summary>
        /// Sets the projectile's callEffectsBeforeDamage flag, which is why the blast below is
        /// deferred until after damage.
        /// </summary>
        void Awake() { ProjectileHit ph = GetComponent<ProjectileHit>(); if (ph != null) ph.callEffectsBeforeDamage = true; }
        protected override bool OnHit(HitData hit, Unit target)
        {
            if (!IsFoe(target)) return false;
            Team team; bool hasTeam = MyTeam(out team);
            // The fields are copied to locals so the deferred delegate uses the values held at hit
            // time.
            Unit by = Shooter; Unit u = target; float dmg = damage, r = radius, kb = knockback; Color c = MC_PB.Colour(colour);
            AfterDamage(delegate {
                // The blast goes off only if the struck unit is dead once the damage has landed.
                if (u == null || u.data == null || !u.data.Dead || u.data.mainRig == null) return;
                // Centred on the corpse, so the dead unit's own allies are caught as foes of the
                // shooter's team.
                MC_PB.Blast(u.data.mainRig.position, r, dmg, 1, kb, kb * 0.5f, false, hasTeam, team, by, c, 1f, null, 0.15f);
                MC_PFx.Note("corpse bomb");
            });
            return false;
        }
    }

    public class MC_GroundShockwave : MC_HitBase
    {
        public float maxRadius = 8f, speed = 12f, damage = 20f, lift = 4f, push = 5f;
        public Vector3 colour = new Vector3(0.85f, 0.75f, 0.55f);
        bool done;
        /// <summary>
        /// Re-enabling the component rearms the one-shot effect.
        /// </summary>
        void OnEnable() { done = false; }
        protected override bool OnHit(HitData hit, Unit target)
        {
            if (done || MC_PB.Full) return false;
            done = true; Team team; bool hasTeam = MyTeam(out team);
            GameObject go = new GameObject("MC_PB_Shockwave");
            go.transform.position = MC_PFx.Ground(hit.point);
            go.AddComponent<MC_ShockwaveRunner>().Init(this, hasTeam, team, Shooter);
            MC_PB.Own(go);
            return false;
        }
    }

    public class MC_ShockwaveRunner : MonoBehaviour
    {
        float maxRadius, speed, damage, lift, push, radius;
        bool hasTeam;
        Team team;
        Unit by;
        /// <summary>
        /// Units already hit by this ring; each is damaged and knocked once per wave.
        /// </summary>
        readonly HashSet<DataHandler> done = new HashSet<DataHandler>();
        public void Init(MC_GroundShockwave s, bool hasTeam, Team team, Unit by)
        {
            maxRadius = Mathf.Clamp(s.maxRadius, 1f, 40f); speed = Mathf.Max(1f, s.speed);
            damage = s.damage; lift = s.lift; push = s.push;
            this.hasTeam = hasTeam; this.team = team; this.by = by;
            // The visual pulse lasts maxRadius / speed, the ring's growth time: 8 / 12 ≈ 0.67 s
            // with the defaults.
            MC_PFx.Pulse(transform.position, 0.2f, maxRadius, MC_PFx.ToColor(s.colour, 0.9f), 0.15f, maxRadius / speed);
        }
        void Update()
        {
            radius += speed * Time.deltaTime;
            Vector3 p = transform.position;
            foreach (DataHandler c in MC_PFx.Units())
            {
                if (!MC_PQ.IsFoe(c, hasTeam, team) || done.Contains(c)) continue;
                Vector3 d = c.mainRig.position - p;
                // Units more than 2.5 above or below the ring's centre are ignored, and the
                // distance is then measured flat.
                if (Mathf.Abs(d.y) > 2.5f) continue;
                d.y = 0f; if (d.magnitude > radius) continue;
                done.Add(c);
                MC_PFx.Damage(c, damage, d.normalized, by);
                // Pushes away from the centre and lifts upward at the same time.
                MC_PB.Knock(c, d.normalized * push + Vector3.up * lift);
            }
            // The last frame can overshoot maxRadius by one step, and units up to the overshot
            // radius are still hit.
            if (radius >= maxRadius) Destroy(gameObject);
        }
    }

    public class MC_EarthSpikes : MC_HitBase
    {
        public int spikes = 6;
        public float spacing = 1.5f, interval = 0.08f, spikeRadius = 1.2f, damage = 25f, launch = 7f;
        public Vector3 colour = new Vector3(0.6f, 0.45f, 0.3f);
        bool done;
        void OnEnable() { done = false; }
        protected override bool OnHit(HitData hit, Unit target)
        {
            if (done || MC_PB.Full) return false;
            done = true; Team team; bool hasTeam = MyTeam(out team);
            GameObject go = new GameObject("MC_PB_EarthSpikes");
            go.transform.position = MC_PFx.Ground(hit.point);
            go.transform.rotation = Quaternion.LookRotation(MC_PQ2.Flat(transform.forward));
            go.AddComponent<MC_SpikeRunner>().Init(this, hasTeam, team, Shooter);
            MC_PB.Own(go);
            return false;
        }
    }

    public class MC_SpikeRunner : MonoBehaviour
    {
        int count, made;
        float spacing, interval, radius, damage, launch, timer;
        Color colour;
        bool hasTeam;
        Team team;
        Unit by;
        public void Init(MC_EarthSpikes s, bool hasTeam, Team team, Unit by)
        {
            count = Mathf.Clamp(s.spikes, 1, 20); spacing = Mathf.Max(0.3f, s.spacing); interval = Mathf.Max(0.02f, s.interval);
            radius = Mathf.Max(0.3f, s.spikeRadius); damage = s.damage; launch = s.launch; colour = MC_PFx.ToColor(s.colour, 1f);
            this.hasTeam = hasTeam; this.team = team; this.by = by;
        }
        void Update()
        {
            // The timer starts at 0, so the first spike rises on the first Update, and made is
            // raised before the spike is placed, so the spikes sit at spacing * 1 through spacing
            // * count ahead. With the defaults that is 6 spikes from 1.5 to 9 m, about 0.08 s
            // apart.
            timer -= Time.deltaTime; if (timer > 0f) return; timer = interval; made++;
            Vector3 p = MC_PFx.Ground(transform.position + transform.forward * (spacing * made));
            foreach (DataHandler c in MC_PFx.Units())
            {
                if (!MC_PQ.IsFoe(c, hasTeam, team)) continue;
                Vector3 d = c.mainRig.position - p; if (Mathf.Abs(d.y) > 2.5f) continue; d.y = 0f;
                if (d.magnitude > radius) continue;
                MC_PFx.Damage(c, damage, Vector3.up, by);
                // No record of hit units is kept, so a unit within reach of two spike positions is
                // hit by both.
                MC_PB.Knock(c, Vector3.up * launch + transform.forward * launch * 0.2f);
            }
            // The bolt's height and width grow with the spike radius.
            MC_PFx.Bolt(p, p + Vector3.up * (1.2f + radius), colour, 0.18f * radius, 0.35f);
            MC_Vfx.Burst(p, colour, 8, 4f, 0.25f, 0.5f, 1.2f, radius * 0.5f);
            if (made >= count) Destroy(gameObject);
        }
    }

    public class MC_TimeBubble : MC_HitBase
    {
        public float radius = 4f, duration = 3f, slowPercent = 70f;
        public Vector3 colour = new Vector3(0.6f, 0.5f, 1f);
        bool done;
        void OnEnable() { done = false; }
        protected override bool OnHit(HitData hit, Unit target)
        {
            if (done || MC_PB.Full) return false;
            done = true; Team team; bool hasTeam = MyTeam(out team);
            GameObject go = new GameObject("MC_PB_TimeBubble");
            go.transform.position = hit.point;
            go.AddComponent<MC_BubbleRunner>().Init(this, hasTeam, team, gameObject);
            MC_PB.Own(go);
            return false;
        }
    }

    public class MC_BubbleRunner : MonoBehaviour
    {
        float radius, duration, keep, age, tick;
        bool hasTeam;
        Team team;
        Transform shell;
        Material shellMat;
        Color colour;
        /// <summary>
        /// Projectiles already slowed, so each one has its speed scaled only once.
        /// </summary>
        readonly HashSet<ProjectileHit> slowed = new HashSet<ProjectileHit>();
        public void Init(MC_TimeBubble s, bool hasTeam, Team team, GameObject source)
        {
            radius = Mathf.Clamp(s.radius, 0.5f, 20f); duration = Mathf.Clamp(s.duration, 0.2f, 30f);
            // Fraction of speed kept: slowPercent 70 gives 0.3, and values above 100 clamp to 0.
            keep = Mathf.Clamp01(1f - s.slowPercent / 100f); this.hasTeam = hasTeam; this.team = team;
            colour = MC_PFx.ToColor(s.colour, 0.35f);
            GameObject prim = MC_PQ2.Prim(PrimitiveType.Sphere, colour, false);
            prim.name = "MC_BubbleShell"; shell = prim.transform; shell.SetParent(transform, false);
            shell.localScale = Vector3.one * radius * 2f;
            MeshRenderer r = prim.GetComponent<MeshRenderer>();
            if (r != null)
            {
                shellMat = MC_FxMat.Shield(colour, MC_FxMat.Hdr(MC_PFx.ToColor(s.colour, 1f), 1.4f));
                r.sharedMaterial = shellMat; r.shadowCastingMode = ShadowCastingMode.Off;
            }
            MC_PFx.Pulse(MC_PFx.Ground(transform.position), 0.2f, radius, MC_PFx.ToColor(s.colour, 0.9f), 0.1f, 0.4f);
        }
        /// <summary>
        /// The shell material is destroyed together with the bubble.
        /// </summary>
        void OnDestroy() { if (shellMat != null) Destroy(shellMat); }
        void Update()
        {
            age += Time.deltaTime; if (age >= duration) { Destroy(gameObject); return; }
            // The shell grows over the first 0.15 s and shrinks over the last 0.3 s, never below 1
            // percent of full size.
            if (shell != null) shell.localScale = Vector3.one * radius * 2f * Mathf.Max(0.01f, Mathf.Clamp01(age / 0.15f) * Mathf.Clamp01((duration - age) / 0.3f));
            // Unit and projectile checks run about every 0.1 s; resetting to zero drops the
            // leftover time.
            tick += Time.deltaTime; if (tick < 0.1f) return; tick = 0f;
            Vector3 p = transform.position; float r2 = radius * radius;
            foreach (DataHandler c in MC_PFx.Units())
                if (MC_PQ.IsFoe(c, hasTeam, team) && (c.mainRig.position - p).sqrMagnitude <= r2)
                    MC_TimedBuff.For(c)?.Set("mc_timebubble", keep, 0f, 0f, 0.3f);
            foreach (ProjectileHit h in MC_PQ2.Projectiles())
            {
                if (h == null || h.done || slowed.Contains(h) || (h.transform.position - p).sqrMagnitude > r2) continue;
                // When the bubble's team is known, projectiles belonging to that team pass through
                // unslowed.
                Team owner; if (hasTeam && MC_PFx.TryTeam(h.gameObject, out owner) && owner == team) continue;
                MoveTransform move = h.GetComponent<MoveTransform>();
                // At most 200 projectiles are tracked per bubble; beyond that, new ones are left
                // at full speed.
                if (move != null && slowed.Count < 200) { move.velocity *= keep; slowed.Add(h); }
            }
        }
    }
}
