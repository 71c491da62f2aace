/*
 * Gives projectiles timed mid-flight tricks, each driven by age inside its Fly override. The
 * tricks are: periodic pauses, a vertical loop, splitting into homing copies, teleport hops,
 * side-to-side yaw and a mine that waits and then darts. Every OnEnable calls the base first and
 * resets its own per-flight state, so a re-enabled projectile starts the trick over. Stutter and
 * ProximityMine both pin the shot with Hold and call Release before they set a new velocity.
 */
using UnityEngine;

namespace GarneNo
{
    /// <summary>Pauses in the air every now and then before it goes on.</summary>
    public class MC_Stutter : MC_FlyBase
    {
        public float   moveTime  = 0.3f;
        public float   pauseTime = 0.12f;

        private Vector3 held;
        private Vector3 heldAt;
        private bool    paused;

        protected override void OnEnable()
        {
            base.OnEnable();
            paused = false;
        }

        protected override void Fly(float dt)
        {
            // One cycle lasts moveTime + pauseTime, 0.42 s by default. The shot rests when age mod
            // 0.42 is above 0.3: age 0.35 rests, while age 0.45 (remainder 0.03) moves.
            bool resting = (age % (moveTime + pauseTime)) > moveTime;
            // Velocity and position are captured only on the first resting frame, so later frames
            // don't overwrite them with held values.
            if (resting && !paused)
            {
                held     = move.velocity;
                heldAt   = transform.position;
                paused   = true;
            }
            if (resting)
            {
                Hold(heldAt, held);
            }
            else if (paused)
            {
                // Release comes before the stored velocity is restored, so the pin no longer
                // applies when the shot resumes.
                Release();
                move.velocity = held;
                paused        = false;
            }
        }
    }

    /// <summary>Does a loop in the air, then carries on.</summary>
    public class MC_LoopDeLoop : MC_FlyBase
    {
        public float loopAfter = 0.3f;
        public float loopTime  = 0.8f;

        protected override void Fly(float dt)
        {
            // The loop only runs from age 0.3 to 1.1 with the defaults; outside that window the
            // flight is left alone.
            if (age < loopAfter || age > loopAfter + loopTime) return;

            var sideways = Vector3.Cross(Vector3.up, Dir).normalized;
            float pull   = move.gravity * dt;

            // Counteract gravity, then turn around that sideways axis.
            var v = move.velocity;
            v.y += pull;
            // The turn rate is 360 / loopTime degrees per second: 450°/s for 0.8 s, which makes
            // one full turn across the window. The axis is horizontal and perpendicular to Dir, so
            // the turn happens in the vertical plane of travel.
            move.velocity = Quaternion.AngleAxis(-360f / loopTime * dt, sideways) * v;
        }
    }

    /// <summary>Partway through its flight splits into several small homing ones that fan out.</summary>
    public class MC_Swarm : MC_FlyBase
    {
        public float after    = 0.4f;
        public int   count    = 5;
        public float sizeScale = 0.5f;

        private bool done;

        protected override void OnEnable()
        {
            base.OnEnable();
            done = false;
        }

        protected override void Fly(float dt)
        {
            // Setting done before the loop means the split happens only once, even if Fly is
            // called again before Kill takes effect.
            if (done || age < after) return;
            done = true;

            // count is clamped to 1..20, so a count of 0 still fires one copy.
            for (int i = 0; i < Mathf.Clamp(count, 1, 20); i++)
            {
                // Each copy's velocity gets a random pitch within ±30° and yaw within ±40°.
                var dir  = Quaternion.Euler(Random.Range(-30f, 30f), Random.Range(-40f, 40f), 0f)
                           * move.velocity;
                var copy = MC_PQ.Fire(gameObject, gameObject, transform.position, dir);
                if (copy == null) continue;

                // Strip the swarm off the copies so they don't split again.
                foreach (var s in copy.GetComponentsInChildren<MC_Swarm>(true))
                    DestroyImmediate(s);

                copy.transform.localScale *= sizeScale;
                var ph = copy.GetComponent<ProjectileHit>();
                // Each copy gets 2/count of the damage: with count 5 each deals 0.4 of it, 2× the
                // original in total. With count 0 the single copy deals double.
                if (ph != null) ph.damage *= (1f / Mathf.Max(1, count)) * 2f;

                // Homing is added only when the copy lacks it, so an existing MC_Homing keeps its
                // own turnSpeed.
                if (copy.GetComponent<MC_Homing>() == null)
                    copy.AddComponent<MC_Homing>().turnSpeed = 300f;
            }
            MC_PFx.Note("swarm");
            // The original is removed once the copies are out.
            MC_PFx.Kill(gameObject);
        }
    }

    /// <summary>Short teleport hops ahead, leaving a bolt for each.</summary>
    public class MC_LightningStep : MC_FlyBase
    {
        public float   interval     = 0.15f;
        public float   stepDistance = 4f;
        public Vector3 colour       = new Vector3(0.7f, 0.85f, 1f);

        private float next;

        protected override void OnEnable()
        {
            base.OnEnable();
            next = 0f;
        }

        protected override void Fly(float dt)
        {
            if (age < next) return;
            next = age + interval;

            var from = transform.position;
            // With the defaults (a 4-unit hop every 0.15 s), the hops add about 27 units/s on top
            // of normal motion.
            var to   = from + Dir * stepDistance;

            // A Map-layer hit shortens the hop to 0.3 short of the surface along Dir, so the shot
            // never lands inside the wall.
            if (Physics.Raycast(from, Dir, out var hit, stepDistance, LayerMask.GetMask("Map")))
                to = hit.point - Dir * 0.3f;

            transform.position = to;
            MC_PFx.Bolt(from, to, MC_PFx.ToColor(colour, 1f), 0.06f, 0.2f);
        }
    }

    /// <summary>Swings from side to side while it flies.</summary>
    public class MC_Pendulum : MC_FlyBase
    {
        public float swing  = 50f;
        public float period = 0.8f;
        float lastAngle;

        protected override void OnEnable()
        {
            base.OnEnable();
            // Resetting lastAngle keeps a re-enabled shot from applying a stale offset on its
            // first frame.
            lastAngle = 0f;
        }

        protected override void Fly(float dt)
        {
            // The target yaw is sin(2π·age/period)·swing, with period floored at 0.1. At age 0.2
            // and period 0.8 this gives sin(π/2)·50 = 50°.
            float wanted = Mathf.Sin(age / Mathf.Max(0.1f, period) * Mathf.PI * 2f) * swing;
            // Only the change since last frame is applied about world up, so the rotations add up
            // to exactly the target angle.
            move.velocity = Quaternion.AngleAxis(wanted - lastAngle, Vector3.up) * move.velocity;
            lastAngle = wanted;
        }
    }

    /// <summary>Arms itself, then shoots at the nearest enemy inside the trigger range.</summary>
    public class MC_ProximityMine : MC_FlyBase
    {
        public float armAfter     = 0.4f;
        public float triggerRange = 4f;
        public float dartSpeed    = 45f;
        public float maxWait      = 10f;

        int     state;          // 0 flying, 1 armed/held, 2 darting
        Vector3 heldAt;
        Vector3 heldDir;

        protected override void OnEnable()
        {
            base.OnEnable();
            state = 0;
        }

        protected override void Fly(float dt)
        {
            // Arming happens once: the position and direction at that moment are frozen for the
            // whole wait.
            if (state == 0 && age >= armAfter)
            {
                state   = 1;
                heldAt  = transform.position;
                heldDir = Dir;
            }
            // In flying and darting states the mine leaves motion to the base.
            if (state != 1) return;

            Hold(heldAt, heldDir);
            MyTeam(out var team);
            var target = MC_PQ.Nearest(transform.position, triggerRange, true, team, false, null);

            // Fires anyway once it has waited too long.
            if (target != null || age > armAfter + maxWait)
            {
                // Moving to state 2 means this branch never runs again, so the dart fires once.
                state = 2;
                Release();
                // On timeout with no target, the mine darts along its held direction. Timeout
                // comes at age 10.4 with the defaults.
                Vector3 dir = target != null
                    ? (target.mainRig.position - transform.position).normalized : heldDir;
                transform.rotation = Quaternion.LookRotation(dir);
                move.velocity      = dir * dartSpeed;
                return;
            }

            // Give the waiting mine a blink so you can see it is armed.
            if (Random.value < 0.05f)
                MC_PFx.Pulse(transform.position, 0.1f, 0.5f, new Color(1f, 0.2f, 0.2f, 0.8f), 0.04f, 0.2f);
        }
    }
}
