using System;
using System.Collections.Generic;
using UnityEngine;
using Landfall.TABS;
using GarneNo;

namespace GarneNo

{
    // --- 1. MC_HoldGlow ---
    // Charges while any MC_FlyBase on the projectile reports IsHeld. Damage and size scale with the
    // charge, and it glows and sparks more the longer it charges.
    public class MC_HoldGlow : MC_FlyBase
    {
        public float fullAfter = 1.0f;          // seconds of holding to reach full charge
        public float maxSize = 2.0f;            // scale multiplier at full charge (1 = none)
        public float damageBonus = 100f;        // % extra damage at full charge
        public Vector3 colour = new Vector3(1f, 0.85f, 0.4f);

        float charged;
        Vector3 baseScale;
        /// <summary>
        /// -1 marks no snapshot yet. The base damage and scale are taken on the first enable only,
        /// so a re-enable restores them instead of snapshotting a charged value.
        /// </summary>
        float baseDamage = -1f;
        Light glow;
        float nextSpark;

        protected override void OnEnable()
        {
            base.OnEnable();
            charged = 0f;
            ProjectileHit ph = GetComponent<ProjectileHit>();
            if (baseDamage < 0f)
            {
                baseDamage = ph != null ? ph.damage : 0f;
                baseScale = transform.localScale;
            }
            if (ph != null) ph.damage = baseDamage;
            transform.localScale = baseScale;
            if (glow != null) glow.intensity = 0f;
        }

        protected override void Fly(float dt)
        {
            bool holding = false;
            // This checks every MC_FlyBase on the object, this one included.
            foreach (MC_FlyBase p in GetComponents<MC_FlyBase>()) if (p.IsHeld) holding = true;
            if (!holding) return; // not held: keep the charge reached so far

            // Charge is capped at the full-charge time. A fullAfter of 0 or less counts as 0.05 s,
            // so it charges fully within a few frames and never divides by zero.
            charged = Mathf.Min(Mathf.Max(0.05f, fullAfter), charged + dt);
            float frac = charged / Mathf.Max(0.05f, fullAfter);

            transform.localScale = baseScale * Mathf.Lerp(1f, Mathf.Max(0.1f, maxSize), frac);
            // This scales from baseDamage, not the current damage, so it never compounds. Example:
            // frac 0.5 with damageBonus 100 gives 1.5 times the base.
            if (projectileHit != null) projectileHit.damage = baseDamage * (1f + frac * Mathf.Max(0f, damageBonus) / 100f);

            Color c = MC_PFx.ToColor(colour, 1f);
            if (glow == null)
            {
                glow = new GameObject("MC_HoldGlow").AddComponent<Light>();
                glow.transform.SetParent(transform, false);
                glow.shadows = LightShadows.None;
            }
            glow.color = c;
            glow.range = 2f + frac * 4f;
            glow.intensity = 1f + frac * 5f;

            // Sparks come at most every 0.08 s, about 12 a second at any frame rate.
            if (Time.time >= nextSpark)
            {
                nextSpark = Time.time + 0.08f;
                MC_Vfx.Burst(transform.position, c, 3 + (int)(frac * 6f), -2f - frac * 2f, 0.1f + frac * 0.15f, 0.3f, 0f, 0.6f + frac * 1f);
            }
        }
    }

    // --- 2. MC_StickyBomb ---
    // On hit, attaches a small bomb to whatever was hit (its rigidbody, so it moves with it) and
    // blinks — it explodes on a fuse, heavy area damage around the now-moving target.
    public class MC_StickyBomb : MC_HitBase
    {
        public float damage = 120f;
        public float radius = 3f;
        public float fuse = 2f;

        protected override bool OnHit(HitData hit, Unit target)
        {
            if (!IsFoe(target) || target.data == null || target.data.mainRig == null) return false;
            bool has;
            Team team;
            has = MyTeam(out team);
            Unit by = Shooter;
            // The bomb prefers the exact rigidbody that was hit, so it rides that part rather than
            // the main rig.
            Transform host = hit.rigidbody != null ? hit.rigidbody.transform : target.data.mainRig.transform;
            GameObject bomb = MC_PQ2.Prim(PrimitiveType.Sphere, new Color(0.15f, 0.15f, 0.15f), false);
            bomb.transform.SetParent(host, true);
            bomb.transform.position = hit.point;
            // Example: a host with lossy scale 2 gets local scale 0.125, or 0.25 in the world. The
            // 0.01 floor avoids dividing by zero.
            bomb.transform.localScale = Vector3.one * (0.25f / Mathf.Max(0.01f, host.lossyScale.x)); // same size whatever the host's scale
            // The coroutine runs on the shared runner rather than the projectile, so the fuse
            // continues whatever happens to the projectile. Team and shooter are captured now, at
            // hit time.
            MC_KitRunner.Instance.StartCoroutine(Tick(bomb, Mathf.Max(0.1f, fuse), damage, radius, has, team, by));
            MC_FloatText.Show(target.data.mainRig.transform, "STUCK!", new Color(1f, 0.3f, 0.2f));
            MC_PFx.Note("sticky bomb");
            return false;
        }

        static System.Collections.IEnumerator Tick(GameObject bomb, float fuse, float damage, float radius, bool has, Team team, Unit by)
        {
            float end = Time.time + fuse;
            Light l = bomb.AddComponent<Light>();
            l.color = Color.red; l.range = 1.5f; l.shadows = LightShadows.None;
            // A destroyed bomb, for example one destroyed along with its host, compares equal to
            // null, so the fuse ends without an explosion.
            while (Time.time < end && bomb != null)
            {
                float rem = end - Time.time;
                // Blink rate is 2 + 10/remaining Hz: 7 Hz with 2 s left and 52 Hz at the 0.2 s
                // floor.
                l.intensity = Mathf.Repeat(Time.time * (2f + 10f / Mathf.Max(0.2f, rem)), 1f) < 0.5f ? 4f : 0f; // speeds up near the end
                yield return null;
            }
            if (bomb == null) yield break;
            // The position is read before the bomb is destroyed.
            Vector3 p = bomb.transform.position;
            UnityEngine.Object.Destroy(bomb);
            MC_ExplosionHelper.Explode(p, damage, radius, damage * 6f, null, Mathf.Max(0.4f, radius / 4f), null, has, team, by);
            MC_Vfx.Burst(p, new Color(1f, 0.55f, 0.15f), 60, radius * 3f, 0.4f, 0.5f, 0.3f, 0.3f);
            MC_Vfx.Flash(p, new Color(1f, 0.6f, 0.2f), radius * 3f, 5f, 0.25f);
            // Shake strength is clamped to 0.05 to 0.3; a radius of 3 gives 0.12.
            MC_CamShake.Shake(Mathf.Clamp(radius * 0.04f, 0.05f, 0.3f), 0.2f);
        }
    }

    // --- 3. MC_PortalShot ---
    // Flies, and once it's near a foe it pops through: leaves a glowing ring at the entry and
    // re-emerges a bit behind the target, flying back at it.
    public class MC_PortalShot : MC_FlyBase
    {
        public float triggerDistance = 8f;   // portal opens when the target is this close
        public float exitDistance = 3f;      // emerges this far past the target
        public float range = 60f;            // how far to look for the required target
        public Vector3 colour = new Vector3(1f, 0.55f, 0.15f);

        bool used;

        protected override void OnEnable() { base.OnEnable(); used = false; }

        protected override void Fly(float dt)
        {
            // The portal opens at most once per enable and never while the shot is held.
            if (used || IsHeld) return;
            Team team;
            MyTeam(out team);
            DataHandler t = MC_PQ.Nearest(transform.position, range, true, team);
            if (t == null || (t.mainRig.position - transform.position).magnitude > triggerDistance) return;
            used = true;
            Color c = MC_PFx.ToColor(colour, 1f);
            Vector3 tp = t.mainRig.position;
            Vector3 flat = MC_PQ2.Flat(tp - transform.position);
            // The exit lies at least 1 unit past the target and 0.4 up, so the shot emerges facing
            // back at it.
            Vector3 exit = tp + flat * Mathf.Max(1f, exitDistance) + Vector3.up * 0.4f;
            Ring(transform.position, Dir, c);
            Ring(exit, -flat, c);
            transform.position = exit;
            Vector3 nd = (tp - exit).normalized;
            // Re-emerges at a speed of at least 10.
            move.velocity = nd * Mathf.Max(10f, Speed);
            transform.rotation = Quaternion.LookRotation(nd);
            MC_PFx.Note("portal");
        }

        static void Ring(Vector3 at, Vector3 normal, Color c)
        {
            LineRenderer lr = MC_Vfx.Line("MC_PortalRing", c, 0.12f, 33);
            Vector3 u = Vector3.Cross(normal, Vector3.up);
            // Falls back when the normal is nearly vertical and the cross product with up
            // vanishes.
            if (u.sqrMagnitude < 0.01f) u = Vector3.right;
            u.Normalize();
            Vector3 v = Vector3.Cross(normal.normalized, u);
            // 33 points, with the last one equal to the first to close the circle.
            for (int i = 0; i <= 32; i++)
            {
                float a = i / 32f * Mathf.PI * 2f;
                lr.SetPosition(i, at + (u * Mathf.Cos(a) + v * Mathf.Sin(a)) * 1f /*radius*/);
            }
            MC_Vfx.Burst(at, c, 25, 3f, 0.12f, 0.4f, 0.3f, 0.8f);
            UnityEngine.Object.Destroy(lr.gameObject, 0.6f);
        }
    }

    // --- 4. MC_MidAirWell ---
    // Holds the projectile still mid-flight, then a swirling gravity vortex at that point — pulling
    // foes in and damaging them — for a few seconds, and (by default) fires again in its original
    // direction afterwards.
    public class MC_MidAirWell : MC_FlyBase
    {
        public float after = 0.4f;             // seconds in flight before it stops dead
        public float duration = 2.5f;          // vortex length
        public float radius = 6f;
        public float strength = 25f;           // pull speed toward the centre
        public float damagePerSecond = 15f;
        public bool thenContinue = true;       // resume flying in the original direction after

        int state;                              // 0 flying, 1 vortex, 2 released
        Vector3 heldAt;
        Vector3 heldDir;
        float heldSpeed;
        LineRenderer ring;
        float tick;

        protected override void OnEnable() { base.OnEnable(); state = 0; }

        protected override void Fly(float dt)
        {
            if (state == 0 && age >= after)
            {
                state = 1;
                // Position, direction and speed are snapshotted once, to pin the shot and then
                // relaunch it.
                heldAt = transform.position;
                heldDir = Dir;
                heldSpeed = Speed;
                ring = MC_PFx.NewLine("MC_AirWell", new Color(0.55f, 0.3f, 1f, 0.8f), 0.08f, 48, loop: true);
            }
            if (state != 1) return;

            Hold(heldAt, heldDir);

            Team team;
            MyTeam(out team);
            Unit by = MC_PFx.Shooter(gameObject);
            // frac falls from 1 to 0 over the vortex. The ring shrinks with it down to 10 percent
            // of radius; halfway with radius 6 it is 3.
            float frac = 1f - (age - after) / Mathf.Max(0.1f, duration);
            MC_PFx.SetRing(ring, heldAt, radius * Mathf.Max(0.1f, frac), age * 200f); // spins + shrinks toward collapse

            // Units are pushed every frame but damaged only every 0.25 s: 15 dps gives 3.75 per
            // tick.
            tick += dt;
            foreach (DataHandler d in MC_PQ.Within(heldAt, radius, true, team))
            {
                Vector3 toCenter = heldAt - d.mainRig.position;
                MC_PFx.Push(d, toCenter.normalized * strength + Vector3.up * 2f);
                if (tick >= 0.25f) MC_PFx.Damage(d, damagePerSecond * 0.25f, toCenter.normalized, by);
            }
            // The tick resets only after the loop, so every unit in range takes that tick's
            // damage.
            if (tick >= 0.25f)
            {
                tick = 0f;
                MC_Vfx.Burst(heldAt + UnityEngine.Random.onUnitSphere * radius * 0.8f, new Color(0.4f, 0.2f, 0.8f), 4, -radius, 0.15f, 0.5f, 0f, 0.1f);
            }

            if (age >= after + duration)
            {
                state = 2;
                if (ring != null) UnityEngine.Object.Destroy(ring.gameObject);
                Release();
                if (thenContinue)
                {
                    // The relaunch speed is at least 5.
                    move.velocity = heldDir * Mathf.Max(5f, heldSpeed);
                }
                else
                {
                    MC_Vfx.Burst(heldAt, new Color(0.6f, 0.3f, 1f), 50, 6f, 0.3f, 0.4f, 0.3f, 0.2f);
                    MC_PFx.Kill(gameObject);
                }
            }
        }

        /// <summary>
        /// This removes the ring if the shot is disabled mid-vortex.
        /// </summary>
        void OnDisable()
        {
            if (ring != null) UnityEngine.Object.Destroy(ring.gameObject);
        }
    }

    // --- 5. MC_ShieldBreaker ---
    // Bonus damage and a burst against shielded foes; optionally makes the shot carry on past
    // armor and practically unblockable.
    public class MC_ShieldBreaker : MC_HitBase
    {
        public float bonus = 150f;
        public bool ignoreShieldBlock = true;

        void OnEnable()
        {
            if (ignoreShieldBlock)
            {
                ProjectileHit ph = GetComponent<ProjectileHit>();
                if (ph != null)
                {
                    ph.stopAditionalHitsOnArmor = false; // keeps going past armor
                    ph.callEffectsOnArmor = true;        // and still plays the impact so it reads as a landed hit
                    // Example: bonus 150 with BaseDamage 40 adds 60 on each hit against a shielded
                    // foe.
                    ph.blockPoweredNeeded = 1000000f;    // blocks practically never stop it
                }
            }
        }

        // Best visible signal it has one: a shield-named weapon, then a damage-reducing buff,
        // then a blueprint with body block and armor break enabled.
        public static bool Shielded(Unit u)
        {
            if (u == null || u.data == null) return false;
            WeaponHandler wh = u.GetComponentInChildren<WeaponHandler>();
            if (wh != null)
            {
                Weapon[] ws = { wh.leftWeapon, wh.rightWeapon };
                for (int i = 0; i < ws.Length; i++)
                    if (ws[i] != null && ws[i].gameObject.name.ToLowerInvariant().Contains("shield")) return true;
            }
            MC_TimedBuff b = u.GetComponent<MC_TimedBuff>();
            // A reduction of 5 percent or less does not count as a shield.
            if (b != null && b.Reduction() > 0.05f) return true;
            return u.unitBlueprint != null
                && MC_UnitPowerStore.B(u.unitBlueprint, "body.enabled")
                && MC_UnitPowerStore.B(u.unitBlueprint, "body.armorBreak");
        }

        protected override bool OnHit(HitData hit, Unit target)
        {
            if (!IsFoe(target) || !Shielded(target)) return false;
            MC_PFx.Damage(target.data, BaseDamage * bonus / 100f, transform.forward, Shooter);
            MC_FloatText.Show(target.data.mainRig.transform, "SHIELD BREAK", new Color(0.7f, 0.85f, 1f));
            MC_Vfx.Burst(hit.point, new Color(0.7f, 0.85f, 1f), 25, 6f, 0.15f, 0.3f, 1f, 0.2f);
            MC_PFx.Note("shield break");
            return false;
        }
    }

    // --- 7. MC_PhaseWalls ---
    // Lets the shot pass through map geometry for a while: drops the "Map" layer from the raycast
    // trail's mask, restored after the window or when disabled.
    public class MC_PhaseWalls : MC_FlyBase
    {
        public float startDelay = 0f;    // walls off from this long after firing, until +duration
        public float duration = 0f;
        int savedMask;
        bool hasSaved;
        RaycastTrail trail;

        protected override void OnEnable()
        {
            base.OnEnable();
            // This restores using the trail cached from the shot's previous life.
            Restore(); // fresh shot: back to solid, timer starts on the first Fly tick
        }

        void OnDisable() { Restore(); }

        void Restore()
        {
            if (trail != null && hasSaved) trail.mask = savedMask;
            hasSaved = false;
        }

        protected override void Fly(float dt)
        {
            if (trail == null)
            {
                trail = GetComponent<RaycastTrail>();
                if (trail == null) return;
            }
            // A duration of 0 or less means walls stay off from startDelay to the end of flight.
            // With the defaults, that is the whole flight.
            bool inWindow = age >= startDelay && (duration <= 0f || age < startDelay + duration);
            if (inWindow)
            {
                // The mask is saved and stripped only once, so Restore puts back the original.
                if (!hasSaved)
                {
                    hasSaved = true;
                    savedMask = trail.mask;
                    trail.mask = trail.mask & ~LayerMask.GetMask("Map");
                }
            }
            else if (hasSaved)
            {
                Restore();
            }
        }
    }

    // --- 8. MC_MultiLock ---
    public class MC_MultiLock : MC_FlyBase
    {
        public float delay = 0.3f;
        public int pieces = 4;
        public float range = 40f;
        public float turnSpeed = 240f;       // how fast each piece tracks its target, deg/s
        public float pieceDamagePercent = 60f; // % of the rifle's damage each piece deals

        bool done;
        /// <summary>
        /// Cleared at the start of each use; its contents only mean something during this call.
        /// </summary>
        static readonly List<DataHandler> picked = new List<DataHandler>(12); // reused, not allocated per shot

        protected override void OnEnable() { base.OnEnable(); done = false; }

        protected override void Fly(float dt)
        {
            if (done || age < delay) return;
            done = true;
            Team team;
            bool has = MyTeam(out team);
            // Clamped to 1 to 12, the capacity of the shared list.
            int n = Mathf.Clamp(pieces, 1, 12);

            picked.Clear();
            for (int i = 0; i < n; i++)
            {
                // Excluding picked foes makes each pass find the next nearest distinct foe.
                DataHandler t = MC_PQ.Nearest(transform.position, range, has, team, false, picked);
                if (t == null) break;
                picked.Add(t); // with fewer foes than pieces, the pieces share the targets found
            }
            if (picked.Count == 0) return; // nothing to lock onto: the rifle just flies on

            GameObject tpl = MC_PB.TemplateOf(gameObject);
            float aim = Mathf.Max(15f, Speed);
            Vector3 perp = Vector3.Cross(Dir, Vector3.up);
            if (perp.sqrMagnitude < 0.01f) perp = Vector3.right;
            for (int i = 0; i < n; i++)
            {
                // Pieces spread evenly around Dir, each tilted 25 degrees off it. For 4 pieces
                // that is 0, 90, 180 and 270 degrees.
                float ang = i / (float)n * 360f;
                Vector3 d = Quaternion.AngleAxis(25f, Quaternion.AngleAxis(ang, Dir) * perp.normalized) * Dir; // diverge a little
                GameObject go = MC_PQ.Fire(tpl, gameObject, transform.position, d * aim);
                if (go == null) continue;
                // The copies would otherwise split again after their own delay. DestroyImmediate
                // removes the component before the copy can run it.
                foreach (MC_MultiLock extra in go.GetComponentsInChildren<MC_MultiLock>(true))
                    UnityEngine.Object.DestroyImmediate(extra);
                ProjectileHit ph = go.GetComponent<ProjectileHit>();
                // Example: 60 percent of 100 damage is 60 per piece.
                if (ph != null) ph.damage *= Mathf.Max(0f, pieceDamagePercent) / 100f;
                MC_LockedSeeker seek = go.AddComponent<MC_LockedSeeker>();
                // Targets are dealt out round-robin: 4 pieces and 2 targets give A, B, A, B.
                seek.target = picked[i % picked.Count];
                seek.turnSpeed = turnSpeed;
            }
            MC_PFx.Pulse(transform.position, 0.1f, 1.2f, new Color(1f, 0.4f, 0.3f, 0.9f), 0.06f, 0.25f);
            MC_PFx.Note("multi-lock x" + n);
            MC_PFx.Kill(gameObject);
        }
    }

    // Steers a piece toward its locked target; picks the nearest foe if that one is gone.
    public class MC_LockedSeeker : MC_FlyBase
    {
        public DataHandler target;
        public float turnSpeed = 240f;

        protected override void Fly(float dt)
        {
            if (!MC_PFx.Alive(target))
            {
                Team team;
                bool has = MyTeam(out team);
                target = MC_PQ.Nearest(transform.position, 40f, has, team);
                if (target == null) return;
            }
            Vector3 v = move.velocity;
            // A near-zero velocity has no direction to steer.
            if (v.sqrMagnitude < 0.0001f) return;
            Vector3 want = (target.mainRig.position - transform.position).normalized * v.magnitude;
            // With a max magnitude change of 0 the speed is kept. At 240 deg/s and dt 0.02 it
            // turns 4.8 degrees a frame.
            move.velocity = Vector3.RotateTowards(v, want, turnSpeed * Mathf.Deg2Rad * dt, 0f);
            transform.rotation = Quaternion.LookRotation(move.velocity);
        }
    }

    // --- 9. MC_FrostWake ---
    public class MC_FrostWake : MC_FlyBase
    {
        public float radius = 2.5f;
        public float slowPercent = 40f;
        public float duration = 2f;
        public Vector3 colour = new Vector3(0.55f, 0.85f, 1f);

        float tick;

        protected override void Fly(float dt)
        {
            tick += dt;
            if (tick < 0.2f) return; // 5x/s is plenty for a refreshed debuff
            tick = 0f;
            Team team;
            bool has = MyTeam(out team);
            Vector3 c = transform.position;
            float r2 = radius * radius;
            bool any = false;
            foreach (DataHandler d in MC_PFx.Units())
            {
                if (!MC_PQ.IsFoe(d, has, team)) continue;
                // Comparing squared distances avoids a square root.
                if ((d.mainRig.position - c).sqrMagnitude > r2) continue;
                MC_TimedBuff b = MC_TimedBuff.For(d);
                // slowPercent 40 gives a 0.6 multiplier, and anything over 100 gives 0. Duration
                // is at least 0.3 s, longer than the 0.2 s tick, so a unit staying in the wake is
                // covered between ticks.
                b?.Set("mc_frostwake", Mathf.Clamp01(1f - slowPercent / 100f), 0f, 0f, Mathf.Max(0.3f, duration));
                any = true;
            }
            if (any)
            {
                MC_PFx.Pulse(c, radius * 0.4f, radius, MC_PFx.ToColor(colour, 0.6f), 0.04f, 0.25f);
                MC_PFx.Note("frost wake");
            }
        }
    }

    // --- 10. MC_PulseEmitter ---
    public class MC_PulseEmitter : MC_FlyBase
    {
        public float interval = 0.6f;    // seconds between pulses
        public float radius = 3f;
        public float damage = 15f;
        public float push = 4f;
        public Vector3 colour = new Vector3(0.8f, 0.5f, 1f);

        float next;
        /// <summary>
        /// With next at 0, the first pulse fires on the first Fly tick.
        /// </summary>
        protected override void OnEnable() { base.OnEnable(); next = 0f; }

        protected override void Fly(float dt)
        {
            if (age < next) return;
            // The interval is at least 0.15 s.
            next = age + Mathf.Max(0.15f, interval);
            Team team;
            bool has = MyTeam(out team);
            Unit by = MC_PFx.Shooter(gameObject);
            Vector3 c = transform.position;
            float r = Mathf.Max(0.5f, radius);
            foreach (DataHandler d in MC_PFx.Units())
            {
                if (!MC_PQ.IsFoe(d, has, team)) continue;
                Vector3 away = d.mainRig.position - c;
                if (away.magnitude > r) continue;
                MC_PFx.Damage(d, damage, away.normalized, by);
                // Damage direction stays 3D, but the knock is flattened. A unit straight above
                // gets only the upward part, since normalizing a zero vector gives zero. Push 4
                // adds 1.2 upward.
                away.y = 0f;
                MC_PB.Knock(d, away.normalized * push + Vector3.up * push * 0.3f);
            }
            MC_PFx.Pulse(c, 0.2f, r, MC_PFx.ToColor(colour, 0.8f), 0.07f, 0.3f);
        }
    }

    // --- 11. MC_ShooterRecoil ---
    // Knocks the shooter back once, against the shot's direction.
    public class MC_ShooterRecoil : MC_FlyBase
    {
        public float force = 6f;
        public float lift = 1f;

        bool done;
        protected override void OnEnable() { base.OnEnable(); done = false; }

        protected override void Fly(float dt)
        {
            // Runs once per enable, on the first Fly tick.
            if (done) return;
            done = true;
            Unit shooter = MC_PFx.Shooter(gameObject);
            if (shooter == null || shooter.data == null) return;
            Vector3 back = -MC_PQ2.Flat(Dir);
            MC_PB.Knock(shooter.data, back * force + Vector3.up * lift);
        }
    }

    // --- 12. MC_Momentum ---
    // Hit damage follows the projectile's current speed relative to its launch speed (clamped by
    // min/max multiplier), so a shot that slows down deals less.
    // Reapplies by dividing out the previously applied factor so it tracks
    // the current speed exactly once (no compounding over repeated frames).
    public class MC_Momentum : MonoBehaviour
    {
        public float minMultiplier = 0.5f;
        public float maxMultiplier = 2.5f;

        ProjectileHit hit;
        MoveTransform move;
        float launchSpeed;
        float applied = 1f;

        void OnEnable()
        {
            hit = GetComponent<ProjectileHit>();
            move = GetComponent<MoveTransform>();
            launchSpeed = 0f;
            applied = 1f;
        }

        void OnDisable()
        {
            if (hit != null && applied > 0.0001f) hit.damage /= applied; // leave no stale factor behind
            applied = 1f;
        }

        void Update()
        {
            // Once the hit is done, damage stops following speed.
            if (hit == null || move == null || hit.done) return;
            float spd = move.velocity.magnitude;
            // The first frame faster than 0.5 sets the launch speed, and damage is left alone
            // until then.
            if (launchSpeed <= 0f) { if (spd > 0.5f) launchSpeed = spd; return; }
            // The lower bound is at least 0.05 and never above the max, even if min and max are
            // set the wrong way round.
            float lo = Mathf.Max(0.05f, Mathf.Min(minMultiplier, maxMultiplier));
            float target = Mathf.Clamp(spd / launchSpeed, lo, Mathf.Max(lo, maxMultiplier));
            // Example: launch speed 40 and now 20 gives target 0.5, so damage times 0.5/1; at 30
            // next frame it is times 0.75/0.5 = 1.5, leaving 0.75 of the base overall.
            hit.damage *= target / applied; // current base x new factor; next frame divides it back out
            applied = target;
        }
    }

    // --- 13. MC_BloodPrice ---
    public class MC_BloodPrice : MonoBehaviour
    {
        public float healthPercent = 3f;
        public float bonusPercent = 50f;

        ProjectileHit hit;
        bool paid;
        float applied = 1f;

        void OnEnable() { hit = GetComponent<ProjectileHit>(); paid = false; applied = 1f; }

        void OnDisable() { if (hit != null && applied > 0.0001f) hit.damage /= applied; applied = 1f; }

        void Update()
        {
            if (paid) return;
            paid = true;
            Unit me = MC_PFx.Shooter(gameObject);
            // A missing or dead shooter pays nothing and gives no bonus; paid is already set, so
            // this isn't retried.
            if (me == null || !MC_PFx.Alive(me.data)) return;
            DataHandler d = me.data;
            // Health never drops below 1, so the price can't kill. Example: 3 percent of 200 max
            // health costs 6.
            d.health = Mathf.Max(1f, d.health - d.maxHealth * Mathf.Max(0f, healthPercent) / 100f);
            if (hit != null)
            {
                // The factor is stored so OnDisable can divide it back out; 50 percent gives times
                // 1.5.
                applied = 1f + Mathf.Max(0f, bonusPercent) / 100f;
                hit.damage *= applied;
            }
            MC_Vfx.Burst(d.mainRig.position, new Color(0.8f, 0.05f, 0.1f), 8, 3f, 0.2f, 0.4f, 1f, 0.2f);
        }
    }

    // --- 14. MC_ForkOnHit ---
    // On the first enemy hit, the same projectile fans back out in N directions from the hit
    // point. The copies have this component removed, so the forks can't fork again.
    public class MC_ForkOnHit : MC_HitBase
    {
        public int forks = 2;
        public float angle = 25f;            // degrees between adjacent forks
        public float damagePercent = 60f;    // % of the rifle's damage each fork deals

        bool done;
        void OnEnable() { done = false; }

        protected override bool OnHit(HitData hit, Unit target)
        {
            if (done || !IsFoe(target)) return false;
            done = true;

            MoveTransform mt = GetComponent<MoveTransform>();
            // Below 1 unit/s, the fan uses the facing at speed 30.
            Vector3 v = mt != null && mt.velocity.sqrMagnitude > 1f ? mt.velocity : transform.forward * 30f;
            float speed = Mathf.Max(15f, v.magnitude);
            Vector3 d = v.normalized;
            Vector3 perp = Vector3.Cross(d, Vector3.up);
            perp = perp.sqrMagnitude < 0.01f ? Vector3.right : perp.normalized;
            // This axis is perpendicular to both d and perp, so the fan opens sideways within the
            // plane of d and perp.
            Vector3 axis = Vector3.Cross(perp, d);

            int n = Mathf.Clamp(forks, 1, 8);
            GameObject tpl = MC_PB.TemplateOf(gameObject);
            for (int i = 0; i < n; i++)
            {
                // Forks spread evenly from -angle to +angle. With 3 forks and angle 25 that is
                // -25, 0 and 25.
                float a = n == 1 ? 0f : Mathf.Lerp(-angle, angle, i / (float)(n - 1));
                Vector3 dd = Quaternion.AngleAxis(a, axis) * d;
                // Forks spawn 0.6 ahead of the hit point along their own direction.
                GameObject go = MC_PQ.Fire(tpl, gameObject, hit.point + dd * 0.6f, dd * speed);
                if (go == null) continue;
                foreach (MC_ForkOnHit pay in go.GetComponentsInChildren<MC_ForkOnHit>(true)) // and nothing that re-forks
                    UnityEngine.Object.DestroyImmediate(pay);
                ProjectileHit ph = go.GetComponent<ProjectileHit>();
                if (ph != null)
                {
                    // This is cleared so the fork can still hit even if it starts out marked done.
                    ph.done = false;
                    // Fork damage is set from BaseDamage, not from the damage current at the hit.
                    ph.damage = BaseDamage * Mathf.Max(0f, damagePercent) / 100f;
                    MC_PB.MarkHit(ph, target); // so they don't hit the unit they came off again
                }
            }
            MC_PFx.Note("forked x" + n);
            return false;
        }
    }

    // --- 15. MC_Snowball ---
    // Each hit grows the projectile a little (visually and in hit size) and bumps its damage, up
    // to a stack cap. Snapshots the base scale/damage on first use so it can't compound into a
    // black hole; resets when re-enabled via OnEnable.
    public class MC_Snowball : MC_HitBase
    {
        public float growPercent = 15f;
        public float damagePercent = 20f;
        public int maxStacks = 5;

        int stacks;
        float baseDamage = -1f;
        Vector3 baseScale;
        bool hasBase;

        void OnEnable()
        {
            // Base values are restored only if a snapshot was taken.
            if (hasBase)
            {
                transform.localScale = baseScale;
                ProjectileHit ph = GetComponent<ProjectileHit>();
                if (ph != null && baseDamage >= 0f) ph.damage = baseDamage;
            }
            stacks = 0;
        }

        protected override bool OnHit(HitData hit, Unit target)
        {
            if (!IsFoe(target) || stacks >= Mathf.Clamp(maxStacks, 1, 20)) return false;
            ProjectileHit ph = GetComponent<ProjectileHit>();
            // The snapshot is taken at the first stacking hit. -1 records that no ProjectileHit
            // was present.
            if (!hasBase)
            {
                hasBase = true;
                baseScale = transform.localScale;
                baseDamage = ph != null ? ph.damage : -1f;
            }
            stacks++;
            // Growth compounds per stack: 15 percent over 5 stacks is 1.15^5, about 2.01 times the
            // size.
            transform.localScale *= 1f + Mathf.Max(0f, growPercent) / 100f;
            // Damage compounds too: 20 percent over 5 stacks is about 2.49 times.
            if (ph != null) ph.damage *= 1f + Mathf.Max(0f, damagePercent) / 100f;
            MC_PFx.Note("snowball");
            return false;
        }
    }

    // --- 16. MC_FocusFire ---
    // Hits on the same target by the same shooter build a stack (1st hit 0%, each further hit
    // +bonus%, up to the cap) and the count resets if the target goes unanswered for `window`
    // seconds.
    public class MC_FocusFire : MC_HitBase
    {
        public static void Clear() { stacks.Clear(); }
        /// <summary>
        /// Static and keyed on the target, so stacks are shared by every projectile carrying this
        /// component.
        /// </summary>
        static readonly Dictionary<DataHandler, Stack> stacks = MC_BattleReset.Track(new Dictionary<DataHandler, Stack>());

        class Stack { public Unit By; public int Count; public float Until; }

        public float bonusPercent = 15f;
        public int maxStacks = 6;
        public float window = 3f;

        protected override bool OnHit(HitData hit, Unit target)
        {
            if (!IsFoe(target)) return false;
            Unit by = Shooter;
            Stack s;
            if (!stacks.TryGetValue(target.data, out s)) { s = new Stack(); stacks[target.data] = s; }
            // The same shooter within the window adds a stack, up to a cap clamped to 1 to 50. A
            // new shooter or an expired window restarts at 1.
            if (s.By == by && Time.time < s.Until) s.Count = Mathf.Min(s.Count + 1, Mathf.Clamp(maxStacks, 1, 50));
            else { s.By = by; s.Count = 1; }
            // Every hit refreshes the window, which is at least 0.2 s.
            s.Until = Time.time + Mathf.Max(0.2f, window);
            if (s.Count > 1)
            {
                // The bonus grows with stacks beyond the first. Example: 15 percent at 4 stacks
                // adds 0.45 times BaseDamage.
                MC_PFx.Damage(target.data, BaseDamage * bonusPercent / 100f * (s.Count - 1), transform.forward, by);
                MC_PFx.Note("focus fire");
            }
            return false;
        }
    }

    // --- 17. MC_SkyHunter ---
    // Bonus damage when the target is well above the ground beneath it.
    public class MC_SkyHunter : MC_HitBase
    {
        public float bonusPercent = 100f;
        public float minHeight = 1.5f;

        protected override bool OnHit(HitData hit, Unit target)
        {
            if (!IsFoe(target)) return false;
            Vector3 p = target.data.mainRig.position;
            Vector3 ground = MC_PFx.Ground(p);
            // 1 is subtracted from the rig's height above the ground, so with minHeight 1.5 the
            // rig must be 2.5 above the ground below it.
            if (p.y - ground.y - 1f < minHeight) return false; // roughly at their feet: no bonus
            MC_PFx.Damage(target.data, BaseDamage * bonusPercent / 100f, transform.forward, Shooter);
            MC_PFx.Bolt(p + Vector3.up * 1.5f, p, new Color(0.6f, 0.85f, 1f, 0.9f), 0.05f, 0.25f);
            MC_PFx.Note("sky hunter");
            return false;
        }
    }

}
