/*
 * Covers projectile effects that act on the ground and on nearby units: an ally speed boost, a
 * light trail, slow-zone trails, damage that grows with flight time and a gravity flip. The slow
 * trails call MC_SlowZone.Create, which builds a separate object. That object outlives the
 * projectile, reapplies a short slow every 0.25 s to units inside its radius, fades its disc over
 * its last second and then destroys itself.
 */
using System.Collections.Generic;
using UnityEngine;

namespace GarneNo
{
    /// <summary>Boosts the speed of each ally it passes close to, once per ally.</summary>
    public class MC_BoostAllies : MC_FlyBase
    {
        public float     radius       = 2f;
        /// <summary>Percent (on top of 100).</summary>
        public float speedPercent = 40f;
        public float duration     = 3f;

        /// <summary>
        /// Holds the units already boosted. It is cleared on each enable, so every ally is boosted
        /// at most once per flight.
        /// </summary>
        private readonly HashSet<DataHandler> done = new HashSet<DataHandler>();

        protected override void OnEnable()
        {
            base.OnEnable();
            done.Clear();
        }

        protected override void Fly(float dt)
        {
            // Without a team there is no way to tell allies apart, so nothing is boosted.
            if (!MyTeam(out var team)) return;
            foreach (var unit in MC_PQ.Within(transform.position, radius, true, team, true))
                if (done.Add(unit))
                {
                    // With speedPercent 40 the values passed are 1.4 and 0.2, for duration
                    // seconds.
                    MC_TimedBuff.For(unit)?.Set("mc_pboost",
                        1f + speedPercent / 100f, speedPercent / 200f, 0f, duration);
                    MC_StatusRunner.Mark(unit, duration, new Color(0.4f, 1f, 0.6f, 0.8f));
                }
        }
    }

    /// <summary>Leaves a light trail behind it.</summary>
    public class MC_LightTrail : MC_FlyBase
    {
        public float   interval = 0.12f;
        public float   lasts    = 4f;
        public Vector3 colour   = new Vector3(0.5f, 0.9f, 1f);

        private float   next;
        private Vector3 last;

        protected override void OnEnable()
        {
            base.OnEnable();
            next = 0f;
            last = Vector3.zero;
        }

        protected override void Fly(float dt)
        {
            if (age < next) return;
            next = age + interval;
            var g = MC_PFx.Ground(transform.position);
            // A zero last means there is no earlier ground point yet, so the first call only
            // records one. No segment is drawn while the shot is 6 or more units above the ground.
            if (last != Vector3.zero && transform.position.y - g.y < 6f)
                MC_PFx.Bolt(last, g, MC_PFx.ToColor(colour, 0.9f), 0.18f, lasts);
            // last moves on even when no segment was drawn, so the next segment starts from the
            // latest ground point.
            last = g;
        }
    }

    /// <summary>A disc on the ground that slows for a while.</summary>
    public class MC_SlowZone : MonoBehaviour
    {
        float radius, until, slow;
        bool hasTeam;
        Landfall.TABS.Team team;
        Color colour;
        MeshRenderer disc;

        public static void Create(Vector3 ground, float radius, float seconds,
            float slowPercent, bool hasTeam, Landfall.TABS.Team team, Color colour)
        {
            var go = new GameObject("MC_SlowZone");
            go.transform.position = ground;
            var z = go.AddComponent<MC_SlowZone>();
            z.radius   = radius;
            z.until    = Time.time + seconds;
            // slowPercent 40 becomes 0.4; the value is clamped to 0..1.
            z.slow     = Mathf.Clamp01(slowPercent / 100f);
            z.hasTeam  = hasTeam;
            z.team     = team;
            z.colour   = colour;
            z.disc     = MC_PFx.NewDisc("MC_SlowZoneDisc", colour);
            // Parenting the disc to the zone object means destroying the zone also removes the
            // disc.
            z.disc.transform.SetParent(go.transform, true);
            MC_PFx.SetDisc(z.disc, ground, radius, colour);
            // Tick runs right away, then every 0.25 s until the zone destroys itself.
            z.InvokeRepeating(nameof(Tick), 0f, 0.25f);
        }

        void Tick()
        {
            if (Time.time > until) { Destroy(gameObject); return; }
            // Alpha fades over the last second: with 0.5 s left the disc shows at half its alpha.
            float k = Mathf.Clamp01((until - Time.time) / 1f);
            MC_PFx.SetDisc(disc, transform.position, radius,
                new Color(colour.r, colour.g, colour.b, colour.a * k));
            foreach (var unit in MC_PQ.Within(transform.position, radius, hasTeam, team, false))
                MC_TimedBuff.For(unit)?.Set("mc_slowzone",
                    1f - slow, -slow * 0.3f, 0f, 0.4f);
        }
    }

    /// <summary>Leaves slow zones on the ground behind it.</summary>
    public class MC_SlowTrail : MC_FlyBase
    {
        public float   interval    = 0.3f;
        public float   radius      = 1.5f;
        public float   lasts       = 4f;
        public float   slowPercent = 40f;
        /// <summary>Default is grey; Ice overrides it.</summary>
        public Vector3 colour      = new Vector3(0.6f, 0.6f, 0.6f);

        private float next;

        protected override void OnEnable()
        {
            base.OnEnable();
            next = 0f;
        }

        protected override void Fly(float dt)
        {
            if (age < next) return;
            // The interval is floored at 0.05 s so the trail can't spawn a zone on every frame.
            next = age + Mathf.Max(0.05f, interval);
            var g = MC_PFx.Ground(transform.position);
            // Zones are spawned only while the shot is within 5 units of the ground below it.
            if (transform.position.y - g.y < 5f)
            {
                bool has = MyTeam(out var team);
                MC_SlowZone.Create(g, radius, lasts, slowPercent, has, team,
                    MC_PFx.ToColor(colour, 0.45f));
            }
        }
    }

    /// <summary>Smoke zones (grey).</summary>
    public class MC_SmokeTrail : MC_SlowTrail { }

    /// <summary>Ice zones (light blue, stronger slow).</summary>
    public class MC_IceTrail : MC_SlowTrail
    {
        /// <summary>
        /// Replaces the grey 40% defaults with light blue and a 60% slow.
        /// </summary>
        public MC_IceTrail()
        {
            colour      = new Vector3(0.7f, 0.9f, 1f);
            slowPercent = 60f;
        }
    }

    /// <summary>Spins while it flies and bites harder the longer it has flown.</summary>
    public class MC_SpinUp : MC_FlyBase
    {
        public float spinPerSecond = 720f;
        public float damagePerSecond = 50f;
        public float maxBonus = 200f;

        /// <summary>
        /// -1 marks damage not yet captured. The first enable stores the original, and later
        /// enables reset to it, so bonuses never compound.
        /// </summary>
        private float baseDamage = -1f;
        private float spin;

        protected override void OnEnable()
        {
            base.OnEnable();
            var ph = GetComponent<ProjectileHit>();
            if (ph != null)
            {
                if (baseDamage < 0f) baseDamage = ph.damage;
                ph.damage = baseDamage;
            }
            spin = 0f;
        }

        protected override void Fly(float dt)
        {
            if (projectileHit != null && baseDamage >= 0f)
                projectileHit.damage = baseDamage *
                                       (1f + Mathf.Min(maxBonus, age * damagePerSecond) / 100f);
        }

        // Spins faster the longer it has flown.
        void LateUpdate()
        {
            if (move == null || !move.enabled) return;
            // The spin rate grows with age: at age 1 it is 1440°/s.
            spin += spinPerSecond * (1f + age) * Time.deltaTime;
            // The shot faces its velocity with a roll added. The step is skipped when nearly
            // stopped, since a near-zero vector gives LookRotation no direction.
            if (move.velocity.sqrMagnitude > 0.01f)
                transform.rotation = Quaternion.LookRotation(move.velocity) *
                                     Quaternion.Euler(0f, 0f, spin);
        }
    }

    /// <summary>Flips its gravity for a moment partway through the flight.</summary>
    public class MC_GravityFlip : MC_FlyBase
    {
        public float flipAfter = 0.4f;
        public float flipTime  = 0.6f;

        protected override void Fly(float dt)
        {
            // Active from age 0.4 to just under 1.0 with the defaults.
            if (age < flipAfter || age >= flipAfter + flipTime) return;
            var v = move.velocity;
            // This adds twice gravity·dt each frame, double what MC_LoopDeLoop adds to cancel
            // gravity, so within the window the vertical pull is reversed.
            v.y += move.gravity * 2f * dt;
            move.velocity = v;
        }
    }
}
