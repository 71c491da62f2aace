/*
 * Gives projectiles extra flight behaviours. Most classes override Fly(dt) to reshape
 * move.velocity or the transform, or to spawn effects and further projectiles, and they read the
 * base's age, Dir, Speed and team helpers. Most timed behaviours keep a small piece of state, such
 * as a state number, a done flag or a next-time mark. OnEnable resets that state, so a re-enabled
 * projectile replays its sequence. Targets come from MC_PQ.Nearest or MC_PQ.Within, filtered by
 * the shooter's team. MC_SeekAllies is the exception: it derives from the hit base, steers in its
 * own Update and heals on a friendly hit.
 */
using System;
using UnityEngine;
using Landfall.TABS;

namespace GarneNo
{
    // ============================================================ speed / path
    public class MC_SpeedChange : MC_FlyBase
    {
        /// <summary>
        /// perSecond multiplies speed once per second of flight: 1 keeps speed, 2 doubles it each
        /// second, and values below 1 slow it. It is floored at 0.01, so the factor never reaches
        /// zero or turns negative.
        /// </summary>
        public float perSecond = 2f; public float minSpeed = 5f; public float maxSpeed = 200f;
        protected override void Fly(float dt)
        {
            // Raising the factor to the power dt makes the change independent of frame rate. With
            // perSecond 2 at 60 fps, each frame multiplies by about 1.0116, which compounds to
            // exactly 2 over one second.
            var v = move.velocity * Mathf.Pow(Mathf.Max(0.01f, perSecond), dt);
            float s = v.magnitude;
            // A near-zero velocity has no direction to normalise, so it is left alone instead of
            // being divided by almost zero.
            if (s < 0.001f) return;
            // The direction is kept and only the magnitude is clamped. If maxSpeed is below
            // minSpeed, the upper bound becomes minSpeed, so speed is pinned there instead of
            // Clamp getting an inverted range.
            move.velocity = v / s * Mathf.Clamp(s, minSpeed, Mathf.Max(minSpeed, maxSpeed));
        }
    }

    public class MC_Zigzag : MC_FlyBase
    {
        /// <summary>
        /// angle is the full swing between the two sides of the zigzag, in degrees.
        /// </summary>
        public float interval = 0.2f; public float angle = 40f;
        float next; int side;
        protected override void OnEnable() { base.OnEnable(); next = 0f; side = 0; }
        protected override void Fly(float dt)
        {
            // next == 0 marks "not yet scheduled". The first turn comes at half an interval, and
            // later turns follow every interval (0.1, 0.3, 0.5 for interval 0.2). The interval is
            // floored at 0.03.
            if (next == 0f) next = Mathf.Max(0.03f, interval) * 0.5f;
            if (age < next) return;
            next += Mathf.Max(0.03f, interval);
            // The first turn is only half the angle, and later turns alternate by the full angle.
            // With angle 40, the headings go +20, -20, +20 and so on, so the path stays centred on
            // the launch heading.
            float a = side == 0 ? angle * 0.5f : angle * side;
            side = side == 0 ? -1 : -side;
            // The rotation is about world up, so only the horizontal heading swings and any climb
            // or fall is kept.
            move.velocity = Quaternion.AngleAxis(a, Vector3.up) * move.velocity;
        }
    }

    public class MC_Corkscrew : MC_FlyBase
    {
        public float radius = 0.5f; public float turnsPerSecond = 3f;
        Vector3 lastOffset;
        protected override void OnEnable() { base.OnEnable(); lastOffset = Vector3.zero; }
        // adds a helical wobble on top of whatever line it is flying.
        protected override void Fly(float dt)
        {
            var dir = Dir;
            // right is perpendicular to both the heading and world up. When flying almost straight
            // up or down this cross product nearly vanishes, so a fixed world right is used
            // instead.
            var right = Vector3.Cross(dir, Vector3.up);
            if (right.sqrMagnitude < 0.01f) right = Vector3.right;
            right.Normalize();
            var up = Vector3.Cross(right, dir);
            // This is the angle in radians. At 3 turns per second and age 0.25, it is 1.5π, three
            // quarters of a turn.
            float ang = age * turnsPerSecond * 2f * Mathf.PI;
            // Clamp01(age * 4) ramps the radius from zero to full over the first 0.25 s, so the
            // spiral grows out of the launch line instead of jumping sideways.
            var off = (right * Mathf.Cos(ang) + up * Mathf.Sin(ang)) * radius * Mathf.Clamp01(age * 4f);
            // Only the change since last frame is applied. Position therefore stays the underlying
            // path plus the current offset, and offsets never pile up. Velocity is untouched.
            transform.position += off - lastOffset;
            lastOffset = off;
        }
    }

    public class MC_HoverStrike : MC_FlyBase
    {
        public float hoverAfter = 0.3f; public float hoverTime = 0.7f; public float strikeSpeed = 70f; public float range = 80f;
        /// <summary>
        /// state is 0 while flying normally, 1 while held in place, and 2 after the strike, when
        /// Fly no longer acts.
        /// </summary>
        int state;
        Vector3 heldDir, heldAt;
        protected override void OnEnable() { base.OnEnable(); state = 0; }
        protected override void Fly(float dt)
        {
            if (state == 0 && age >= hoverAfter)
            {
                // Position and heading are captured once at the moment of stopping, then passed to
                // Hold on every frame of the hover.
                state = 1; heldDir = Dir; heldAt = transform.position;
                MC_PFx.Pulse(transform.position, 0.1f, 1.2f, new Color(1f, 1f, 1f, 0.8f), 0.05f, 0.3f);
            }
            if (state == 1)
            {
                Hold(heldAt, heldDir);
                if (age >= hoverAfter + hoverTime)
                {
                    state = 2; Release();
                    Team myTeam; bool hasTeam = MyTeam(out myTeam);
                    var t = MC_PQ.Nearest(transform.position, range, hasTeam, myTeam, false);
                    // With no target in range, it strikes along the heading it had when it
                    // stopped.
                    var d = t != null ? (t.mainRig.position - transform.position).normalized : heldDir;
                    move.velocity = d * strikeSpeed;
                    MC_PFx.Note("hover strike");
                }
            }
        }
    }

    public class MC_SkyDrop : MC_FlyBase
    {
        public float climbTime = 0.6f; public float climbSpeed = 25f; public float dropSpeed = 55f; public float range = 100f;
        int state;
        Vector3 flat;
        protected override void OnEnable() { base.OnEnable(); state = 0; }
        protected override void Fly(float dt)
        {
            // Half of the horizontal velocity is kept as a forward drift during the climb, and the
            // vertical part is discarded.
            if (state == 0) { flat = Vector3.ProjectOnPlane(move.velocity, Vector3.up) * 0.5f; state = 1; }
            if (state == 1)
            {
                // Velocity is rewritten every climbing frame, replacing any change made to
                // move.velocity since the last one.
                move.velocity = flat + Vector3.up * climbSpeed;
                if (age >= climbTime)
                {
                    state = 2;
                    Team myTeam; bool hasTeam = MyTeam(out myTeam);
                    var t = MC_PQ.Nearest(transform.position, range, hasTeam, myTeam, false);
                    // The aim point is 0.3 above the target's main rig. Without a target, it dives
                    // 10 ahead along the drift and 10 down, a 45° drop. With no drift, normalized
                    // gives zero and the drop is straight down.
                    Vector3 at = t != null ? t.mainRig.position + Vector3.up * 0.3f : transform.position + flat.normalized * 10f + Vector3.down * 10f;
                    move.velocity = (at - transform.position).normalized * dropSpeed;
                    MC_PFx.Note("sky drop");
                }
            }
        }
    }

    public class MC_GravityScale : MC_FlyBase
    {
        public float scale = 0.25f;
        protected override void Fly(float dt)
        {
            var v = move.velocity;
            // Example: with gravity 20, scale 0.25 adds 15 per second to y, scale 0 adds the full
            // 20, and scale 2 subtracts 20.
            v.y += move.gravity * (1f - scale) * dt;  // weakens (scale<1) or strengthens (scale>1) gravity
            move.velocity = v;
        }
    }

    // ============================================================ size / count

    // Resizes the projectile in flight, from its original scale to endScale
    // over growTime.
    public class MC_GrowInFlight : MC_FlyBase
    {
        public float endScale = 3f; public float growTime = 1f;
        /// <summary>
        /// hasBase makes the first enabled scale the lasting base. Re-enabling an already grown
        /// projectile therefore does not adopt the enlarged size as its new start.
        /// </summary>
        Vector3 baseScale; bool hasBase;
        protected override void OnEnable()
        {
            base.OnEnable();
            if (!hasBase) { baseScale = transform.localScale; hasBase = true; }
            transform.localScale = baseScale;
        }
        protected override void Fly(float dt)
        {
            // Example: with endScale 3 and growTime 1, age 0.5 gives a factor of 2 and age 1 or
            // later gives 3. endScale is floored at 0.05, and growTime is floored to avoid
            // dividing by zero.
            transform.localScale = baseScale * Mathf.Lerp(1f, Mathf.Max(0.05f, endScale), Mathf.Clamp01(age / Mathf.Max(0.01f, growTime)));
        }
    }

    // ============================================================ guidance

    // homes in on the most hurt nearby ally and heals it on hit.
    public class MC_SeekAllies : MC_HitBase
    {
        public float turnSpeed = 270f; public float range = 40f; public float heal = 40f;
        public float healBelow = 90f;   // only heal allies whose health percentage is below this
        MoveTransform move;
        void Awake() { LetAlliesBeHit(); }
        void Update()
        {
            // The MoveTransform is looked up lazily and cached. Steering stops whenever it is
            // missing or disabled.
            if (move == null) move = GetComponent<MoveTransform>();
            if (move == null || !move.enabled) return;
            Team myTeam; if (!MyTeam(out myTeam)) return;

            Unit spawner = Shooter;
            var at = transform.position;
            // Starting bestScore at healBelow/100 makes it a threshold. With 90, allies at 50% and
            // 80% qualify and the 50% one wins, while an ally at 95% is never chosen.
            DataHandler best = null; float bestScore = healBelow / 100f;
            foreach (var o in MC_PFx.Units())
            {
                if (!MC_PFx.Alive(o) || o.team != myTeam) continue;
                if (spawner != null && o.unit == spawner) continue;   // ignore the unit that fired it
                if ((o.mainRig.position - at).magnitude > range) continue;
                // maxHealth is floored at 1 so a zero maximum cannot divide by zero.
                float health = o.health / Mathf.Max(1f, o.maxHealth);
                if (health < bestScore) { bestScore = health; best = o; }
            }
            if (best == null || move.velocity.sqrMagnitude < 1e-4f) return;
            var desired = (best.mainRig.position - at).normalized * move.velocity.magnitude;
            // Speed is kept and the heading turns by at most turnSpeed degrees per second. At 270
            // and 60 fps, that is 4.5° a frame.
            move.velocity = Vector3.RotateTowards(move.velocity, desired, turnSpeed * Mathf.Deg2Rad * Time.deltaTime, 0f);
        }

        protected override bool OnHit(HitData hit, Unit target)
        {
            // A hit on a non-friend is left unhandled by returning false. A friend is healed,
            // marked with a green ground pulse, and the projectile is removed.
            if (!IsFriend(target)) return false;
            MC_PFx.Heal(target.data, heal);
            MC_PFx.Pulse(MC_PFx.Ground(target.data.mainRig.position), 1.2f, 0.1f, new Color(0.4f, 1f, 0.5f, 0.9f), 0.08f, 0.4f);
            MC_PFx.Note("seeker healed ally");
            MC_PFx.Kill(gameObject);
            return true;
        }
    }

    // ============================================================ emission

    public class MC_PerfectAim : MC_FlyBase
    {
        public float delay = 0.03f; public bool leadTarget = true; public float range = 200f;
        bool done;
        protected override void OnEnable() { base.OnEnable(); done = false; }
        protected override void Fly(float dt)
        {
            // Aiming happens once, after delay, and the done flag stops any later correction.
            if (done || age < delay) return;
            done = true;
            Team myTeam; bool hasTeam = MyTeam(out myTeam);
            var t = MC_PQ.Nearest(transform.position, range, hasTeam, myTeam, false);
            float speed = Speed;
            if (t == null || speed < 1f) return;

            var aim = t.mainRig.position;
            // aims at where the target will be when it arrives, assuming it keeps moving.
            float flightTime = (aim - transform.position).magnitude / speed;
            // Lead is refined by one pass only. For example, a target 40 away at speed 80 gives
            // 0.5 s; if it moves 6 per second sideways, the aim shifts 3 ahead and the time is
            // recomputed once.
            if (leadTarget) { aim += t.mainRig.velocity * flightTime; flightTime = (aim - transform.position).magnitude / speed; }
            // raises the aim point so gravity lands it on the target instead of below it.
            aim.y += 0.5f * Mathf.Max(0f, move.gravity) * flightTime * flightTime;
            // Only the direction changes; speed stays as it was. For example, gravity 20 and 0.5 s
            // of flight raise the aim by 2.5 units.
            move.velocity = (aim - transform.position).normalized * speed;
            MC_PFx.Note("perfect aim");
        }
    }

    // At a chosen point in flight, fires a ring of projectiles outward, tilted
    // by tilt degrees, and optionally removes itself.
    public class MC_RingBurst : MC_FlyBase
    {
        public float after = 0.5f; public int count = 8; public GameObject projectile; public string projectileName = ""; public bool removeOriginal = true;
        public float tilt;
        bool done;
        protected override void OnEnable() { base.OnEnable(); done = false; }
        protected override void Fly(float dt)
        {
            if (done || age < after) return;
            done = true;
            // With no template available, the burst fires copies of this projectile itself.
            var proj = MC_PQ.Template(projectile, projectileName) ?? gameObject;
            float speed = Mathf.Max(10f, Speed);
            // Speed is floored at 10 and count is clamped to 1..40, so even zero fires one shot.
            int n = Mathf.Clamp(count, 1, 40);
            for (int i = 0; i < n; i++)
            {
                // Shots are spaced evenly around world up; a count of 8 gives one every 45°.
                var dir = Quaternion.AngleAxis(360f * i / n, Vector3.up) * Vector3.forward;
                // Each shot is pitched about the horizontal axis perpendicular to it. Positive
                // tilt angles it downward and negative tilt upward.
                dir = Quaternion.AngleAxis(-tilt, Vector3.Cross(dir, Vector3.up)) * dir;
                MC_PQ.Fire(proj, gameObject, transform.position, dir * speed);
            }
            MC_PFx.Pulse(transform.position, 0.1f, 2f, new Color(1f, 0.9f, 0.5f, 0.9f), 0.08f, 0.3f);
            MC_PFx.Note("ring burst x" + n);
            // Removal comes last, so the shots spawn from the current position first.
            if (removeOriginal) MC_PFx.Kill(gameObject);
        }
    }

    // drops a projectile, or else a bomb, beneath it at intervals as it flies.
    public class MC_DropBombs : MC_FlyBase
    {
        public float interval = 0.25f; public float damage = 30f; public float radius = 2.5f;
        public GameObject projectile; public string projectileName = "";
        public Vector3 colour = new Vector3(1f, 0.6f, 0.2f);
        float next;
        protected override void OnEnable() { base.OnEnable(); next = 0f; }
        protected override void Fly(float dt)
        {
            if (age < next) return;
            // The next drop is scheduled from the current age, so a late frame shifts the schedule
            // instead of firing extra drops to catch up. next starts at 0, so the first drop is
            // immediate.
            next = age + Mathf.Max(0.05f, interval);
            var prefab = MC_PQ.Template(projectile, projectileName);
            if (prefab != null)
                MC_PQ.Fire(prefab, gameObject, transform.position, Vector3.down * 8f + move.velocity * 0.3f);
            else
            {
                Team myTeam; bool hasTeam = MyTeam(out myTeam);
                MC_PQ.DropBomb(transform.position, damage, radius, hasTeam, myTeam, MC_PFx.Shooter(gameObject), MC_PFx.ToColor(colour, 0.8f));
            }
            MC_PFx.Note("bomb dropped");
        }
    }

    // fires at the nearest enemy while still flying.
    public class MC_ShootWhileFlying : MC_FlyBase
    {
        public float interval = 0.4f; public float range = 15f; public float speed = 40f;
        public GameObject projectile; public string projectileName = "";
        float next;
        protected override void OnEnable() { base.OnEnable(); next = 0f; }
        protected override void Fly(float dt)
        {
            if (age < next) return;
            // The schedule advances even when no target is found, so the search runs at most once
            // per interval.
            next = age + Mathf.Max(0.05f, interval);
            Team myTeam; bool hasTeam = MyTeam(out myTeam);
            var t = MC_PQ.Nearest(transform.position, range, hasTeam, myTeam, false);
            if (t == null) return;
            var pref = MC_PQ.Template(projectile, projectileName) ?? gameObject;
            // It aims at the target's current position, with no lead.
            MC_PQ.Fire(pref, gameObject, transform.position, (t.mainRig.position - transform.position).normalized * speed);
            MC_PFx.Note("shot while flying");
        }
    }

    // burns enemies near it while it flies, continuously.
    public class MC_ScorchNearby : MC_FlyBase
    {
        public float radius = 2.5f; public float damagePerSecond = 40f; public Vector3 colour = new Vector3(1f, 0.5f, 0.1f);
        float tick;
        protected override void Fly(float dt)
        {
            tick += dt;                       // aggregates since the last real pass
            if (tick < 0.2f) return;          // the query+damage only runs 5x a second
            float elapsed = tick; tick = 0f;  // each pass deals damage for all the time since the last one
            Team myTeam; bool hasTeam = MyTeam(out myTeam);
            Unit shooter = MC_PFx.Shooter(gameObject);
            foreach (var t in MC_PQ.Within(transform.position, radius, hasTeam, myTeam, false))
            {
                // Example: at 40 per second, a pass after 0.2 s deals 8 to each unit in the
                // radius, and a pass after a 0.25 s gap deals 10.
                MC_PFx.Damage(t, damagePerSecond * elapsed, Dir, shooter);
                MC_PFx.Note("scorched");
            }
            MC_PFx.Pulse(transform.position, radius * 0.6f, radius, MC_PFx.ToColor(colour, 0.5f), 0.04f, 0.2f);
        }
    }

    // pulls nearby enemies toward it while it flies, and allies too when affectAllies is set.
    public class MC_SuckIn : MC_FlyBase
    {
        public float radius = 6f; public float strength = 40f;
        public bool affectAllies;
        protected override void Fly(float dt)
        {
            Team myTeam; bool hasTeam = MyTeam(out myTeam);
            var at = transform.position;
            foreach (var o in MC_PFx.Units())
            {
                if (!MC_PFx.Alive(o)) continue;
                // Allies are skipped only when a team is known. Without one, every living unit is
                // pulled.
                if (!affectAllies && hasTeam && o.team == myTeam) continue;
                var to = at - o.mainRig.position;
                float d = to.magnitude;
                // Units within 0.3 are skipped, which also avoids dividing by a near-zero
                // distance.
                if (d > radius || d < 0.3f) continue;
                // The pull falls from full strength at the centre to half at the edge. With radius
                // 6 and distance 3, it is 0.75 × 40 = 30.
                MC_PFx.Push(o, to / d * strength * (1f - d / radius * 0.5f));
            }
        }
    }
}
