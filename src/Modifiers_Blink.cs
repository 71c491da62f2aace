using System.Collections.Generic;
using UnityEngine;

namespace GarneNo
{
    /// <summary>Blows it sideways.</summary>
    public class MC_Crosswind : MC_FlyBase
    {
        public Vector3 wind = new Vector3(8f, 0f, 0f);

        /// <summary>
        /// A constant acceleration. With the default wind the shot gains 8 units per second
        /// sideways each second.
        /// </summary>
        protected override void Fly(float dt) => move.velocity += wind * dt;
    }

    /// <summary>Bounces off walls, and optionally off the ground and the units it hits.</summary>
    public class MC_WallBounce : MC_FlyBase
    {
        public int    bounces        = 3;
        /// <summary>How much speed it keeps each time.</summary>
        public float  keep           = 0.9f;
        /// <summary>Bounce off wall-ish surfaces (steep normals).</summary>
        public bool offWalls = true;
        /// <summary>Bounce off flat ground / slopes too.</summary>
        public bool offGround = false;
        /// <summary>Bounce off the units it hits.</summary>
        public bool offUnits = false;
        /// <summary>Find the closest enemy after each bounce. Off = straight out
        /// along the new angle (the default).</summary>
        public bool   retarget       = false;
        public float retargetRange = 25f;

        int             done;
        /// <summary>
        /// Holds the unit just struck, so a retarget never aims straight back at it. Wall bounces
        /// clear it.
        /// </summary>
        readonly List<DataHandler> skip = new List<DataHandler>(1);
        ProjectileHit   hooked;

        /// <summary>
        /// -1 means the mask has not been looked up yet. The value is shared by all instances.
        /// </summary>
        private static int mapMask = -1;

        protected override void OnEnable()
        {
            base.OnEnable();
            done   = 0;
            hooked = GetComponent<ProjectileHit>();
            // Subscribes in OnEnable and unsubscribes in OnDisable, so a re-enabled shot never has
            // the handler twice.
            if (hooked != null)
                hooked.HitUnit += OnHitUnit;
        }

        private void OnDisable()
        {
            if (hooked != null)
            {
                hooked.HitUnit -= OnHitUnit;
                hooked         =  null;
            }
        }

        protected override void Fly(float dt)
        {
            if (done >= bounces) return;

            if (!offWalls && !offGround) return;

            if (mapMask == -1) mapMask = LayerMask.GetMask("Map");

            // Look a little ahead.
            float step = Speed * dt * 1.5f + 0.2f;
            // Ray length covers 1.5 frames of travel plus 0.2. At speed 20 and dt 0.02 that is
            // 0.8.
            if (!Physics.Raycast(transform.position, Dir, out var hit, step, mapMask)) return;

            // Steep normals count as walls; flat ones as ground.
            bool wall = Vector3.Angle(hit.normal, Vector3.up) > 35f;
            // Skips surfaces whose kind is switched off, leaving the shot to hit them as usual.
            if (wall ? !offWalls : !offGround) return;

            // Bounce off at its own angle.
            var v = Vector3.Reflect(move.velocity, hit.normal) * Mathf.Clamp01(keep);
            skip.Clear();
                move.velocity  = Aim(hit.point, v);
                // Moves 0.2 off the surface, so the next frame's ray does not hit the same point
                // again.
                transform.position = hit.point + hit.normal * 0.2f;
                done++;
            MC_PFx.Pulse(hit.point, 0.1f, 0.7f, Color.white, 0.05f, 0.2f);
        }

        private void OnHitUnit(ProjectileHit p, Landfall.TABS.Unit unit)
        {
            if (!offUnits) return;
            // Guards on enabled because the event can still arrive while this component is off.
            if (done >= bounces || move == null || unit == null || unit.data == null
                || !enabled) return;
            // Don't ricochet off our own side.
            if (MyTeam(out var myTeam) && unit.Team == myTeam) return;

            // Let the shot hit units again, at least twice, so it keeps going after the bounce.
            p.allowRepeat  = true;
            p.allowedHits  = Mathf.Max(p.allowedHits, 2);

            Vector3 center = unit.data.mainRig != null
                ? unit.data.mainRig.position
                : unit.transform.position;

            // There's no surface normal at a struck body, so the bounce goes
            // away from the body's centre through the impact point.
            Vector3 normal = transform.position - center;
            // If the shot sits at the body's centre, it bounces straight back along its heading.
            normal = normal.sqrMagnitude > 0.0001f ? normal.normalized : -Dir;

            Vector3 v = Vector3.Reflect(move.velocity, normal) * Mathf.Clamp01(keep);
            skip.Clear();
            skip.Add(unit.data);            // excluded from the retarget scan below
            v = Aim(transform.position, v);

            move.velocity = v;
            // LookRotation needs a non-zero direction.
            if (v.sqrMagnitude > 0.0001f)
                transform.rotation = Quaternion.LookRotation(v);

            done++;
            MC_PFx.Pulse(transform.position, 0.1f, 0.7f, Color.white, 0.05f, 0.2f);
            MC_PFx.Note("bounced off a unit");
        }

        // Every bounce funnels back through here, wall or unit alike.
        Vector3 Aim(Vector3 from, Vector3 v)
        {
            if (!retarget) return v;

            bool  hasTeam = MyTeam(out Landfall.TABS.Team team);
            // Search range is at least 1.
            var   target  = MC_PQ.Nearest(from, Mathf.Max(1f, retargetRange),
                                hasTeam, team, false, skip);
            if (target == null) return v;

            float speed   = v.magnitude;
            // Keeps the bounced speed but never less than 10, so a slowed shot still reaches its
            // new target.
            return (target.mainRig.position - from).normalized * Mathf.Max(speed, 10f);
        }
    }

    /// <summary>Shoots the way it is going, then flies back where it came from.</summary>
    public class MC_YoYo : MC_FlyBase
    {
        public float distance = 8f;
        public int   throws   = 3;
        public float speed    = 30f;

        Vector3 start;
        int     state;    // -1 not started, 0 out, 1 back
        int     count;

        protected override void OnEnable()
        {
            base.OnEnable();
            state = -1;
            count = 0;
        }

        protected override void Fly(float dt)
        {
            if (state == -1)
            {
                // Start is taken on the first flight frame, not in OnEnable, so it is where the
                // shot actually is once it flies.
                start = transform.position;
                state = 0;
            }

            MC_PQ2.Flat(move.velocity);

            // Turns back once it is distance units straight-line from the start.
            if (state == 0 && (transform.position - start).magnitude >= distance)
            {
                state = 1;
                MC_PFx.ClearUnitsHit(projectileHit); // clear anything it hit on the way out
                if (projectileHit != null) projectileHit.allowRepeat = true;
            }

            if (state == 1)
            {
                var back = start - transform.position;
                move.velocity = back.normalized * speed;

                // Within 0.8 of the start counts as home. count decides whether it throws again.
                if (back.magnitude < 0.8f)
                {
                    count++;
                    MC_PFx.ClearUnitsHit(projectileHit); // let the return hops hit again
                    if (count >= throws) { MC_PFx.Kill(gameObject); return; }
                    state         = 0;
                    // Heads out again along the line it came back on.
                    move.velocity = -back.normalized * speed;
                }
            }
        }
    }

    /// <summary>Steals health from enemies near its trail.</summary>
    public class MC_LeechTrail : MC_FlyBase
    {
        public float radius        = 2f;
        public float drainPerSecond = 20f;

        float tick;

        protected override void Fly(float dt)
        {
            tick += dt;
            // Damage is applied at most every 0.2 s.
            if (tick < 0.2f) return;
            float span = tick;
            tick = 0f;

            MyTeam(out var team);
            var shooter = MC_PFx.Shooter(gameObject);
            foreach (var unit in MC_PQ.Within(transform.position, radius, true, team, false))
            {
                // Uses the real time gathered since the last drain, so the rate holds. At 20 per
                // second a 0.22 s gap drains 4.4.
                float amount = drainPerSecond * span;
                MC_PFx.Damage(unit, amount, Vector3.up, shooter);
                // The shooter is healed the same amount once per drained unit, so two units heal
                // twice.
                if (shooter != null && MC_PFx.Alive(shooter.data)) MC_PFx.Heal(shooter.data, amount);

                MC_PFx.Bolt(unit.mainRig.position, transform.position,
                    new Color(0.8f, 0.1f, 0.2f, 0.6f), 0.03f, 0.15f);
            }
        }
    }

    /// <summary>Splits into two angled shots right after launch.</summary>
    public class MC_Crossfire : MC_FlyBase
    {
        public float angle = 25f;

        private bool done;

        protected override void OnEnable()
        {
            base.OnEnable();
            done = false;
        }

        protected override void Fly(float dt)
        {
            if (done) return;
            done = true;

            var sideways = Vector3.Cross(Vector3.up, Dir).normalized;
            // s is -1 and then 1, giving one shot on each side.
            for (int s = -1; s <= 1; s += 2)
            {
                var dir  = Quaternion.AngleAxis(-s * angle, Vector3.up) * move.velocity;
                var copy = MC_PQ.Fire(gameObject, gameObject,
                    transform.position + sideways * s * 1.5f, dir);
                if (copy != null)
                    foreach (var m in copy.GetComponentsInChildren<MC_Crossfire>(true))
                        DestroyImmediate(m);
            }
            // The original is removed, so only the two angled shots remain.
            MC_PFx.Kill(gameObject);
        }
    }
}
