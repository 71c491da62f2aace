using System.Collections.Generic;
using Landfall.TABS;
using UnityEngine;

namespace GarneNo
{
    /// <summary>Shoves aside and damages the units in its path.</summary>
    public class MC_Plow : MC_FlyBase
    {
        /// <summary>How far either side of its path it shoves things.</summary>
        public float radius = 1.5f;
        /// <summary>Horizontal shove.</summary>
        public float force = 15f;
        /// <summary>Damage per object.</summary>
        public float damage = 10f;

        /// <summary>
        /// Each unit is shoved and damaged at most once per flight. The set is cleared on enable,
        /// so a re-enabled projectile starts fresh.
        /// </summary>
        private readonly HashSet<DataHandler> pushed = new HashSet<DataHandler>();

        protected override void OnEnable()
        {
            base.OnEnable();
            pushed.Clear();
        }
        protected override void Fly(float dt)
        {
            bool teamOK = MyTeam(out var team);
            Vector3 dir = Dir;
            foreach (DataHandler d in MC_PQ.Within(transform.position, radius, teamOK, team))
            {
                if (!pushed.Add(d)) continue;
                Vector3 side = Vector3.ProjectOnPlane(d.mainRig.position - transform.position, dir);
                // A unit almost on the path, within about 0.1, gives no usable sideways direction,
                // so a fixed one at right angles to travel is used instead.
                if (side.sqrMagnitude < 0.01f) side = Vector3.Cross(dir, Vector3.up);
                // The shove mixes full force sideways, half forward and 0.3 upward: 15, 7.5 and
                // 4.5 with the defaults.
                MC_UnitOps.Impulse(d, side.normalized * force + dir * force * 0.5f + Vector3.up * force * 0.3f);
                MC_PFx.Damage(d, damage, dir, MC_PFx.Shooter(gameObject));
                MC_PFx.Note("plowed");
            }
        }
    }

    /// <summary>Leaves hazard zones where it has been.</summary>
    public class MC_HazardTrail : MC_FlyBase
    {
        /// <summary>How often to drop something.</summary>
        public float interval = 0.3f;
        /// <summary>Zone size.</summary>
        public float radius = 1.5f;
        /// <summary>Zone lifetime.</summary>
        public float duration = 3f;
        /// <summary>Damage each one does.</summary>
        public float damagePerSecond = 15f;
        /// <summary>What happens inside it.</summary>
        public UnitEffectBase effect;
        /// <summary>Its appearance.</summary>
        public GameObject fx;
        /// <summary>Colour.</summary>
        public Vector3 colour = new Vector3(1f, 0.45f, 0.1f);

        private float next;

        protected override void OnEnable()
        {
            base.OnEnable();
            // Zero lets the first zone drop on the first flying frame.
            next = 0f;
        }
        protected override void Fly(float dt)
        {
            if (age < next) return;
            // The interval is floored at 0.05 s, at most 20 zones a second, even if it is set to
            // zero or less.
            next = age + Mathf.Max(0.05f, interval);
            Vector3 g = MC_PFx.Ground(transform.position);
            // The timer has already advanced, so time spent in the air still counts and no drops
            // are saved up for landing.
            if (transform.position.y - g.y > 4f) return; // it has left the ground
            bool teamOK = MyTeam(out var team);
            MC_ZoneRunner.Create(g, radius, duration, damagePerSecond, 0f, effect, fx, team, teamOK, MC_PFx.Shooter(gameObject), MC_PFx.ToColor(colour, 1f));
            MC_PFx.Note("trail patch");
        }
    }

    /// <summary>Gives the projectile a light.</summary>
    public class MC_Glow : MonoBehaviour
    {
        /// <summary>Colour.</summary>
        public Vector3 colour = new Vector3(1f, 0.8f, 0.4f);
        /// <summary>Brightness.</summary>
        public float intensity = 2f;
        /// <summary>Reach.</summary>
        public float range = 4f;

        private Light glow;

        private void OnEnable()
        {
            // The light is made once as a child and reused. Its settings are applied again on
            // every enable, so changed fields take effect.
            if (glow == null)
            {
                GameObject go = new GameObject("MC_Glow");
                go.transform.SetParent(transform, false);
                glow = go.AddComponent<Light>();
                glow.type = LightType.Point;
                glow.shadows = LightShadows.None;
            }
            glow.color = MC_PFx.ToColor(colour, 1f);
            glow.intensity = intensity;
            glow.range = range;
            glow.enabled = true;
        }
        private void OnDisable()
        {
            if (glow != null) glow.enabled = false;
        }
    }

    /// <summary>Makes the projectile stop after a distance or a time, and optionally burst.</summary>
    public class MC_Fizzle : MC_FlyBase
    {
        /// <summary>How long it keeps going.</summary>
        public float maxTime = 2f;
        /// <summary>Distance after which it stops (0 = off).</summary>
        public float maxDistance;
        /// <summary>Whether it bursts when it fizzles.</summary>
        public bool explode;
        /// <summary>Explosion damage.</summary>
        public float damage = 40f;
        /// <summary>Explosion radius.</summary>
        public float radius = 3f;

        private Vector3 start;
        private bool started;

        protected override void OnEnable()
        {
            base.OnEnable();
            started = false;
        }
        protected override void Fly(float dt)
        {
            // The starting point is taken on the first flying frame, not on enable.
            if (!started) { started = true; start = transform.position; }
            // A limit of 0 or less turns it off. With both limits off it never fizzles.
            bool timeUp = maxTime > 0f && age >= maxTime;
            bool far = maxDistance > 0f && (transform.position - start).magnitude >= maxDistance;
            if (!timeUp && !far) return;
            if (explode)
            {
                bool teamOK = MyTeam(out var team);
                MC_ExplosionHelper.Explode(transform.position, damage, radius, 400f, null,
                    Mathf.Max(0.4f, radius / 4f), null, teamOK, team, MC_PFx.Shooter(gameObject));
            }
            else
            {
                MC_PFx.Pulse(transform.position, 0.6f, 0.05f, new Color(1f, 1f, 1f, 0.7f), 0.04f, 0.25f);
            }
            MC_PFx.Note("fizzled");
            MC_PFx.Kill(gameObject);
        }
    }

    /// <summary>Disappears and reappears right by an enemy.</summary>
    public class MC_WarpToTarget : MC_FlyBase
    {
        /// <summary>Wait before warping.</summary>
        public float after = 0.3f;
        /// <summary>How far to look for what to appear by.</summary>
        public float range = 60f;
        /// <summary>How far from it to appear.</summary>
        public float appearDistance = 2.5f;

        private bool done;

        protected override void OnEnable()
        {
            base.OnEnable();
            done = false;
        }
        protected override void Fly(float dt)
        {
            if (done || age < after) return;
            // Set before the search, so it makes only one attempt. If no enemy is in range then,
            // it never warps.
            done = true;
            bool teamOK = MyTeam(out var team);
            DataHandler t = MC_PQ.Nearest(transform.position, range, teamOK, team);
            if (t == null) return;

            Vector3 from = transform.position;
            Vector3 toThem = (t.mainRig.position - from).normalized;
            // Lands appearDistance short of the target, on the side it came from, and 0.3 up. It
            // then heads at the target at no less than 20.
            transform.position = t.mainRig.position - toThem * appearDistance + Vector3.up * 0.3f;
            move.velocity = (t.mainRig.position - transform.position).normalized * Mathf.Max(20f, Speed);
            MC_PFx.Bolt(from, transform.position, new Color(0.7f, 0.5f, 1f, 0.8f), 0.04f, 0.3f);
            MC_PFx.Note("warped");
        }
    }

    // =====================================================================
    // Defensive.
    // =====================================================================
    /// <summary>Keeps going through armour and shields instead of being blocked.</summary>
    public class MC_PhaseShields : MonoBehaviour
    {
        private void OnEnable()
        {
            ProjectileHit ph = GetComponent<ProjectileHit>();
            if (ph != null)
            {
                ph.stopAditionalHitsOnArmor = false;
                ph.callEffectsOnArmor = true;
                // All three settings are applied only on enable and stay changed after the
                // component is disabled. Without a ProjectileHit nothing is changed.
                ph.blockPoweredNeeded = 1000000f;
            }
        }
    }

    /// <summary>Knocks away projectiles that come near it.</summary>
    public class MC_Deflect : MC_FlyBase
    {
        /// <summary>How close a projectile has to be.</summary>
        public float radius = 1.5f;

        protected override void Fly(float dt)
        {
            foreach (ProjectileHit z in MC_PQ2.EnemyShots(transform.position, radius, gameObject))
            {
                MoveTransform mt = z.GetComponent<MoveTransform>();
                // It is sent off in a random direction tilted upward, at a speed between 0 and 12.
                if (mt != null) mt.velocity = (Random.onUnitSphere + Vector3.up) * 6f;
                // Marked done, the same flag MC_InvisibleFlight reads as having hit something.
                z.done = true;
                MC_PFx.Pulse(z.transform.position, 0.1f, 0.6f, Color.white, 0.05f, 0.2f);
                MC_PFx.Note("deflected");
            }
        }
    }

    /// <summary>Flies out and destroys enemy projectiles on its own.</summary>
    public class MC_Intercept : MC_FlyBase
    {
        /// <summary>How far it looks for something to shoot down.</summary>
        public float range = 12f;
        /// <summary>How fast it turns to intercept.</summary>
        public float turnSpeed = 360f;

        protected override void Fly(float dt)
        {
            var shots = MC_PQ2.EnemyShots(transform.position, range, gameObject);
            ProjectileHit best = null;
            float bestD = float.MaxValue;
            foreach (ProjectileHit h in shots)
            {
                float d = (h.transform.position - transform.position).sqrMagnitude;
                if (d < bestD) { bestD = d; best = h; }
            }
            if (best == null) return;

            // bestD is a squared distance, so this triggers within about 1.1 units, and both shots
            // are removed.
            if (bestD < 1.2f)
            {
                MC_PFx.Pulse(best.transform.position, 0.1f, 1.2f, new Color(1f, 0.8f, 0.3f), 0.08f, 0.3f);
                MC_PFx.Kill(best.gameObject);
                MC_PFx.Kill(gameObject);
                MC_PFx.Note("intercepted");
                return;
            }
            Vector3 want = (best.transform.position - transform.position).normalized * Speed;
            move.velocity = Vector3.RotateTowards(move.velocity, want, turnSpeed * Mathf.Deg2Rad * dt, 0f);
        }
    }

    /// <summary>Draws the weapons held by nearby enemies towards it.</summary>
    public class MC_Magnetic : MC_FlyBase
    {
        /// <summary>How far it pulls.</summary>
        public float radius = 3f;
        /// <summary>Pull force.</summary>
        public float strength = 30f;

        protected override void Fly(float dt)
        {
            MyTeam(out var team);
            // The team filter is always on here, whether or not a team was found.
            foreach (DataHandler d in MC_PQ.Within(transform.position, radius, true, team))
            {
                HoldingHandler hh = d.unit != null ? d.unit.holdingHandler : null;
                if (hh == null) continue;
                foreach (Holdable ho in new Holdable[] { hh.rightObject, hh.leftObject })
                {
                    if (ho != null && ho.rig != null)
                        ho.rig.AddForce((transform.position - ho.rig.position).normalized * strength, ForceMode.Acceleration);
                }
            }
        }
    }

    // =====================================================================
    // Experimental.
    // =====================================================================
    /// <summary>Gets bigger and harder hitting for every projectile it absorbs.</summary>
    public class MC_Absorb : MC_FlyBase
    {
        /// <summary>How close a projectile has to be to count.</summary>
        public float radius = 1.5f;
        /// <summary>Growth per absorbed shot.</summary>
        public float growPerShot = 0.15f;
        /// <summary>Extra damage percentage per absorbed shot.</summary>
        public float damagePerShot = 25f;

        private Vector3 baseScale;
        private bool hasBase;
        private float baseDamage = -1f;

        protected override void OnEnable()
        {
            base.OnEnable();
            ProjectileHit ph = GetComponent<ProjectileHit>();
            // The base scale and damage are captured only on the first enable, so a re-enabled
            // projectile resets to its original size instead of its grown one.
            if (!hasBase) { hasBase = true; baseScale = transform.localScale; baseDamage = ph != null ? ph.damage : 0f; }
            transform.localScale = baseScale;
            if (ph != null) ph.damage = baseDamage;
        }
        protected override void Fly(float dt)
        {
            foreach (ProjectileHit z in MC_PQ2.EnemyShots(transform.position, radius, gameObject))
            {
                MC_PFx.Kill(z.gameObject);
                // Growth compounds: three absorbed shots at 0.15 give 1.15³ ≈ 1.52× scale, and at
                // 25% they give 1.25³ ≈ 1.95× damage.
                transform.localScale *= 1f + growPerShot;
                if (projectileHit != null) projectileHit.damage *= 1f + damagePerShot / 100f;
                MC_PFx.Pulse(transform.position, 0.8f, 0.1f, new Color(0.6f, 0.4f, 1f), 0.06f, 0.3f);
                MC_PFx.Note("absorbed");
            }
        }
    }

    /// <summary>Splits into copies after travelling a distance.</summary>
    public class MC_CloneOnDistance : MC_FlyBase
    {
        /// <summary>Travel distance between splits.</summary>
        public float everyMetres = 6f;
        /// <summary>Number of extra projectiles each time.</summary>
        public int maxClones = 3;
        /// <summary>Angle spread.</summary>
        public float spread = 12f;

        private float travelled;
        private int made;
        private Vector3 last;

        protected override void OnEnable()
        {
            base.OnEnable();
            travelled = 0f;
            made = 0;
            last = Vector3.zero;
        }
        protected override void Fly(float dt)
        {
            // A zero `last` marks that no position has been seen yet, so the first frame adds no
            // distance.
            if (last != Vector3.zero) travelled += (transform.position - last).magnitude;
            last = transform.position;
            // It splits each time it passes a multiple of everyMetres, at 6, 12 and 18 by default,
            // making one copy each time, maxClones in all.
            if (made >= maxClones || travelled < everyMetres * (made + 1)) return;
            made++;

            // Copies alternate sides: odd counts turn +spread, even counts turn −spread, about the
            // vertical axis.
            Vector3 d = Quaternion.AngleAxis((made % 2 == 0 ? -1f : 1f) * spread, Vector3.up) * move.velocity;
            GameObject clone = MC_PQ.Fire(gameObject, gameObject, transform.position, d);
            // The child would notice the same distance and split again — strip it.
            if (clone != null)
            {
                // DestroyImmediate removes the component at once, before the copy's first frame.
                // Inactive children are searched too.
                foreach (MC_CloneOnDistance c in clone.GetComponentsInChildren<MC_CloneOnDistance>(true))
                    Object.DestroyImmediate(c);
            }
            MC_PFx.Note("cloned");
        }
    }

    /// <summary>Seeks something chosen by a rule.</summary>
    public abstract class MC_SeekBy : MC_FlyBase
    {
        /// <summary>How fast it turns.</summary>
        public float turnSpeed = 240f;
        /// <summary>How far it looks for a target.</summary>
        public float range = 60f;

        private DataHandler target;

        /// <summary>The score of a candidate — the highest one wins.</summary>
        protected abstract float Score(DataHandler d);

        protected override void OnEnable()
        {
            base.OnEnable();
            target = null;
        }
        protected override void Fly(float dt)
        {
            // It retargets only when it has no target or the target is dead, so a better-scoring
            // unit appearing later does not pull it away.
            if (target == null || !MC_PFx.Alive(target))
            {
                MyTeam(out var team);
                // Starting from the lowest float lets negative scores still win, which
                // MC_SeekWeakest relies on. On a tie the first unit found is kept.
                float best = float.MinValue;
                target = null;
                foreach (DataHandler d in MC_PQ.Within(transform.position, range, true, team))
                {
                    float s = Score(d);
                    if (s > best) { best = s; target = d; }
                }
                if (target == null) return;
            }
            Vector3 want = (target.mainRig.position - transform.position).normalized * Speed;
            move.velocity = Vector3.RotateTowards(move.velocity, want, turnSpeed * Mathf.Deg2Rad * dt, 0f);
        }
    }

    /// <summary>Seeks the enemy with the most health.</summary>
    public class MC_SeekStrongest : MC_SeekBy { protected override float Score(DataHandler d) { return d.health; } }

    /// <summary>Seeks the enemy with the least health.</summary>
    public class MC_SeekWeakest : MC_SeekBy { protected override float Score(DataHandler d) { return -d.health; } }

    /// <summary>Seeks the biggest enemy.</summary>
    public class MC_SeekBiggest : MC_SeekBy
    {
        protected override float Score(DataHandler d)
        {
            // Health scaled by the unit's height scale: 100 max health at a y scale of 2 scores
            // 200.
            return d.maxHealth * (d.unit != null ? d.unit.transform.localScale.y : 1f);
        }
    }

    /// <summary>Curves gradually instead of flying straight.</summary>
    public class MC_Curveball : MC_FlyBase
    {
        /// <summary>The direction of the curve.</summary>
        public bool curveLeft;
        /// <summary>How tight the curve is, in degrees per second.</summary>
        public float curve = 60f;

        protected override void Fly(float dt)
        {
            // It turns about the vertical axis only, so the vertical part of the velocity is
            // untouched. At 60°/s it has turned 90° after 1.5 s.
            move.velocity = Quaternion.AngleAxis((curveLeft ? -curve : curve) * dt, Vector3.up) * move.velocity;
        }
    }

    /// <summary>Speeds up, stops in mid-air and drops.</summary>
    public class MC_StallDrop : MC_FlyBase
    {
        /// <summary>How long it speeds up for.</summary>
        public float boostTime = 0.4f;
        /// <summary>Acceleration during the boost.</summary>
        public float acceleration = 60f;
        /// <summary>How long it hovers for.</summary>
        public float stallTime = 0.5f;

        private int state;
        private bool holding;
        private Vector3 heldAt;
        private Vector3 heldDir;

        protected override void OnEnable()
        {
            base.OnEnable();
            state = 0;
            holding = false;
        }
        protected override void Fly(float dt)
        {
            if (state == 0)
            {
                move.velocity += Dir * acceleration * dt;
                if (age >= boostTime) state = 1;
            }
            else if (state == 1)
            {
                // The hover position and facing are captured on the first stalled frame and then
                // held.
                if (!holding) { holding = true; heldAt = transform.position; heldDir = Dir; }
                Hold(heldAt, heldDir);
                // After the hover it drops straight down at 2, and nothing steers it after that.
                if (age >= boostTime + stallTime) { state = 2; Release(); move.velocity = Vector3.down * 2f; }
            }
        }
    }

    /// <summary>Turns gradually wider the longer it flies, like a spiral.</summary>
    public class MC_SpiralOut : MC_FlyBase
    {
        /// <summary>Starting turn rate.</summary>
        public float turnSpeed = 240f;
        /// <summary>How much the turn rate falls off with time.</summary>
        public float widen = 1.5f;

        protected override void Fly(float dt)
        {
            // The turn rate falls as 1/(1 + age·widen): 240°/s at launch, 60°/s after 2 s with the
            // defaults.
            float rate = turnSpeed / (1f + age * widen);
            move.velocity = Quaternion.AngleAxis(rate * dt, Vector3.up) * move.velocity;
        }
    }

    /// <summary>Snakes sideways as it flies.</summary>
    public class MC_Snake : MC_FlyBase
    {
        /// <summary>How far it swings.</summary>
        public float amplitude = 1.5f;
        /// <summary>Swings per second.</summary>
        public float frequency = 1.5f;
        /// <summary>Turning towards something near as well, if there is one.</summary>
        public float homing = 60f;
        /// <summary>How far it looks for that.</summary>
        public float range = 40f;

        private Vector3 lastOffset;

        protected override void OnEnable()
        {
            base.OnEnable();
            lastOffset = Vector3.zero;
        }
        protected override void Fly(float dt)
        {
            MyTeam(out var team);
            DataHandler n = MC_PQ.Nearest(transform.position, range, true, team);
            if (n != null)
            {
                Vector3 want = (n.mainRig.position - transform.position).normalized * Speed;
                move.velocity = Vector3.RotateTowards(move.velocity, want, homing * Mathf.Deg2Rad * dt, 0f);
            }
            // If the projectile flies straight up or down this is zero and there is no swing.
            Vector3 side = Vector3.Cross(Vector3.up, Dir).normalized;
            Vector3 offset = side * Mathf.Sin(age * frequency * 2f * Mathf.PI) * amplitude;
            // Only the change in offset since last frame is applied, so the swing stays centred on
            // the path instead of drifting. With frequency 1.5 one full swing takes about 0.67 s.
            transform.position += offset - lastOffset;
            lastOffset = offset;
        }
    }

    /// <summary>Spirals around a target before hitting it.</summary>
    public class MC_OrbitTarget : MC_FlyBase
    {
        /// <summary>How far it looks for a target.</summary>
        public float range = 40f;
        /// <summary>Distance kept from it.</summary>
        public float orbitRadius = 2.5f;
        /// <summary>How many times it goes round.</summary>
        public float turns = 2f;
        /// <summary>Degrees per second while orbiting.</summary>
        public float orbitSpeed = 360f;

        private DataHandler target;
        private float angle;
        private float orbited;
        private int state;

        protected override void OnEnable()
        {
            base.OnEnable();
            target = null;
            state = 0;
            orbited = 0f;
        }
        protected override void Fly(float dt)
        {
            // If the target dies mid-orbit the nearest enemy replaces it without resetting the
            // state, so the orbit carries on round the new one.
            if (target == null || !MC_PFx.Alive(target))
            {
                MyTeam(out var team);
                target = MC_PQ.Nearest(transform.position, range, true, team);
                if (target == null) return;
            }
            Vector3 c = target.mainRig.position;

            if (state == 0)
            {
                // Approach.
                Vector3 want = (c - transform.position).normalized * Speed;
                // In the approach the turn rate is a fixed 4 radians per second, about 229°/s, and
                // does not depend on orbitSpeed.
                move.velocity = Vector3.RotateTowards(move.velocity, want, 4f * dt, 0f);
                if ((c - transform.position).magnitude <= orbitRadius * 1.3f)
                {
                    state = 1;
                    // The start angle comes from where it already is, so entering the orbit
                    // doesn't jump it round the target.
                    Vector3 off = MC_PQ2.Flat(transform.position - c);
                    angle = Mathf.Atan2(off.z, off.x) * Mathf.Rad2Deg;
                }
            }
            else if (state == 1)
            {
                // Orbit.
                angle += orbitSpeed * dt;
                orbited += orbitSpeed * dt;
                // The height is 0.3 × orbitRadius above the target's centre, 0.75 for a radius of
                // 2.5, because the whole vector is scaled.
                Vector3 p = c + new Vector3(Mathf.Cos(angle * Mathf.Deg2Rad), 0.3f, Mathf.Sin(angle * Mathf.Deg2Rad)) * orbitRadius;
                Vector3 tangent = new Vector3(-Mathf.Sin(angle * Mathf.Deg2Rad), 0f, Mathf.Cos(angle * Mathf.Deg2Rad));
                transform.position = p;
                // Position is set directly each frame. The tiny tangential velocity keeps the
                // direction along the circle without moving it off the set point.
                move.velocity = tangent * 0.05f;
                if (orbited >= turns * 360f)
                {
                    state = 2;
                    // Dash speed is twice the orbit's own circling speed, at least 30. 360°/s at
                    // radius 2.5 gives 6.28 × 2.5 × 2 ≈ 31.4.
                    move.velocity = (c - transform.position).normalized * Mathf.Max(30f, orbitSpeed * Mathf.Deg2Rad * orbitRadius * 2f);
                }
            }
        }
    }

    /// <summary>Comes back to whoever fired it.</summary>
    public class MC_ReturnToSender : MC_FlyBase
    {
        /// <summary>Distance it goes before coming back.</summary>
        public float maxDistance = 20f;
        /// <summary>How fast it returns.</summary>
        public float returnSpeed = 35f;

        private Vector3 start;
        private int state;

        protected override void OnEnable()
        {
            base.OnEnable();
            state = -1;
        }
        protected override void Fly(float dt)
        {
            // The start point is taken on the first flying frame.
            if (state == -1) { start = transform.position; state = 0; }
            Unit owner = MC_PFx.Shooter(gameObject);
            if (state == 0 && (transform.position - start).magnitude >= maxDistance)
            {
                state = 1;
                // On the turn back, allowRepeat lets it hit units again on the return.
                MC_PFx.ClearUnitsHit(projectileHit);
                if (projectileHit != null) projectileHit.allowRepeat = true;
            }
            if (state == 1)
            {
                // If the shooter is gone it returns to where it started, and it is removed within
                // 1.2 of the destination.
                Vector3 dest = owner != null && owner.data != null && owner.data.mainRig != null
                    ? owner.data.mainRig.position : start;
                move.velocity = (dest - transform.position).normalized * returnSpeed;
                if ((dest - transform.position).magnitude < 1.2f) MC_PFx.Kill(gameObject);
            }
        }
    }

    /// <summary>Bounces off the ground a number of times instead of exploding.</summary>
    public class MC_SkipGround : MC_FlyBase
    {
        /// <summary>How many skips.</summary>
        public int skips = 4;
        /// <summary>How much of the speed each skip keeps.</summary>
        public float keep = 0.7f;

        private int done;

        protected override void OnEnable()
        {
            base.OnEnable();
            done = 0;
        }
        protected override void Fly(float dt)
        {
            // It only skips while descending. Once all skips are used, this component no longer
            // stops it landing.
            if (done >= skips || move.velocity.y >= 0f) return;
            Vector3 g = MC_PFx.Ground(transform.position);
            if (transform.position.y - g.y < 0.35f)
            {
                Vector3 v = move.velocity;
                // Bounces back up at keep × its falling speed plus 2, and keeps keep × its
                // horizontal speed. Falling at 10 while moving at 20 with keep 0.7 gives 9 up and
                // 14 across.
                v.y = Mathf.Abs(v.y) * keep + 2f;
                v.x *= keep;
                v.z *= keep;
                move.velocity = v;
                // Raised to 0.4 above the ground, past the 0.35 trigger, so the next frame can't
                // count the same landing twice.
                transform.position = new Vector3(transform.position.x, g.y + 0.4f, transform.position.z);
                done++;
                MC_PFx.Pulse(g, 0.1f, 0.8f, new Color(0.8f, 0.8f, 0.8f, 0.7f), 0.05f, 0.3f);
            }
        }
    }

    /// <summary>Dives into the ground and comes out towards an enemy.</summary>
    public class MC_Burrow : MC_FlyBase
    {
        /// <summary>How long it stays on the surface first.</summary>
        public float after = 0.2f;
        /// <summary>How far it looks for where to come up.</summary>
        public float range = 40f;
        /// <summary>Speed while underground.</summary>
        public float digSpeed = 20f;
        /// <summary>Speed when coming back up.</summary>
        public float riseSpeed = 30f;

        private int state;

        protected override void OnEnable()
        {
            base.OnEnable();
            state = 0;
        }
        /// <summary>
        /// Restores visibility on disable, so a projectile switched off while underground doesn't
        /// come back hidden.
        /// </summary>
        private void OnDisable()
        {
            MC_PQ2.SetVisible(gameObject, true);
        }
        protected override void Fly(float dt)
        {
            MyTeam(out var team);
            // The nearest enemy is looked up every frame, so the exit point can move to another
            // unit while it digs.
            DataHandler t = MC_PQ.Nearest(transform.position, range, true, team);
            if (state == 0 && age >= after)
            {
                state = 1;
                MC_PQ2.SetVisible(gameObject, false);
                MC_PFx.Pulse(MC_PFx.Ground(transform.position), 0.1f, 1f, new Color(0.5f, 0.4f, 0.3f), 0.1f, 0.4f);
            }
            if (state == 1)
            {
                Vector3 g = MC_PFx.Ground(transform.position);
                // With no target it keeps heading along its flattened velocity, and it only comes
                // up when there is a target.
                Vector3 dest = t != null ? t.mainRig.position : transform.position + MC_PQ2.Flat(move.velocity) * 5f;
                Vector3 dir = MC_PQ2.Flat(dest - transform.position);

                transform.position = new Vector3(transform.position.x, g.y - 1f, transform.position.z);
                // Each frame it is pinned 1 below the ground. The upward term matches one frame of
                // move.gravity, so gravity doesn't carry it further down.
                move.velocity = dir * digSpeed + Vector3.up * (move.gravity * dt);
                if (Random.value < 0.3f)
                    MC_PFx.Pulse(g, 0.1f, 0.5f, new Color(0.5f, 0.4f, 0.3f, 0.8f), 0.05f, 0.3f);

                // Close enough to come up.
                Vector3 rel = Vector3.ProjectOnPlane(dest - transform.position, Vector3.up);
                if (t != null && rel.magnitude < 0.8f)
                {
                    state = 2;
                    MC_PQ2.SetVisible(gameObject, true);
                    move.velocity = Vector3.up * riseSpeed;
                    MC_PFx.Pulse(g, 0.2f, 2f, new Color(0.6f, 0.45f, 0.3f), 0.2f, 0.4f);
                }
            }
        }
    }

    /// <summary>Lobs an arc determined from the projectile's own gravity and an aim point.</summary>
    public class MC_Lob : MC_FlyBase
    {
        /// <summary>Height of the arc above the target.</summary>
        public float arcHeight = 8f;
        /// <summary>How far it looks for what to lob at.</summary>
        public float range = 60f;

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
            MyTeam(out var team);
            DataHandler t = MC_PQ.Nearest(transform.position, range, true, team);
            if (t == null) return;

            // Gravity is floored at 5 and written back, so the mover falls at the same g the arc
            // was worked out with; zero gravity would also divide by zero below.
            float g = Mathf.Max(5f, move.gravity);
            move.gravity = g;

            Vector3 diff = t.mainRig.position - transform.position;
            Vector3 flatDir = Vector3.ProjectOnPlane(diff, Vector3.up);
            // Apex height above the launch point, at least 1. A target above the shooter raises
            // the apex by its height, so the shot never has to climb to meet it.
            float up = Mathf.Max(1f, arcHeight + Mathf.Max(0f, diff.y));

            // Vertical speed needed so it reaches its highest point at the right time.
            float vy = Mathf.Sqrt(2f * g * up);
            // Arc maths: climb to `up` at speed vy = √(2g·up), then fall up − diff.y to the
            // target's height. With g 10, arcHeight 8 and a level target 20 away: vy ≈ 12.65, 1.26
            // s up, 1.26 s down, horizontal ≈ 7.9 per second.
            float timeUp = vy / g;
            // The fall is floored at 0.1 so that a target above the apex can't give the square
            // root a negative value.
            float timeDown = Mathf.Sqrt(2f * Mathf.Max(0.1f, up - diff.y) / g);
            Vector3 horiz = flatDir / (timeUp + timeDown);

            move.velocity = horiz + Vector3.up * vy;
            MC_PFx.Note("lob");
        }
    }

    /// <summary>Holds still for a while, then launches at the nearest enemy.</summary>
    public class MC_DelayedLaunch : MC_FlyBase
    {
        /// <summary>How long it is held for.</summary>
        public float wait = 1f;
        /// <summary>Launch speed — 0 keeps what it had.</summary>
        public float speed = 50f;
        /// <summary>How far it looks for a target.</summary>
        public float range = 60f;

        private bool launched;
        private bool held;
        private Vector3 holdPos;
        private Vector3 aimDir;
        private float startSpeed;

        protected override void OnEnable()
        {
            base.OnEnable();
            launched = false;
            held = false;
        }
        protected override void Fly(float dt)
        {
            if (launched) return;
            if (!held)
            {
                held = true;
                holdPos = transform.position;
                // A projectile that is barely moving has no usable velocity direction, so it aims
                // along its own forward axis.
                aimDir = move.velocity.sqrMagnitude > 0.0001f ? move.velocity.normalized : transform.forward;
                startSpeed = move.velocity.magnitude;
            }
            Hold(holdPos, aimDir);
            if (age < wait) return;

            launched = true;
            Release();
            // A speed of 0 or less reuses the speed it had when it was first held, floored at 1 so
            // the flight-time division above is never by zero.
            float v = speed > 0f ? speed : Mathf.Max(1f, startSpeed);
            MyTeam(out var team);
            // The target is picked at release, not when the hold begins, so whoever is nearest
            // after the wait is aimed at.
            DataHandler t = MC_PQ.Nearest(transform.position, range, true, team);
            Vector3 dir = aimDir;
            if (t != null)
            {
                Vector3 diff = t.mainRig.position - transform.position;
                float dist = diff.magnitude;
                float time = dist / v;
                // Aims above the target by ½·g·t², with flight time taken as straight-line
                // distance over speed. At 50 away, speed 50 and gravity 20 that is 1 s and 10
                // units higher.
                diff.y += 0.5f * Mathf.Max(0f, move.gravity) * time * time;
                dir = diff.normalized;
            }
            transform.rotation = Quaternion.LookRotation(dir);
            move.velocity = dir * v;
        }
    }

    // =====================================================================
    // Probes.
    // =====================================================================
    /// <summary>Steers towards whatever its shooter is targeting.</summary>
    public class MC_FollowAim : MC_FlyBase
    {
        /// <summary>How fast it follows the aim.</summary>
        public float turnSpeed = 120f;

        protected override void Fly(float dt)
        {
            Unit owner = MC_PFx.Shooter(gameObject);
            Rigidbody aim = owner != null && owner.data != null ? owner.data.targetMainRig : null;
            if (aim == null) return;
            // It follows the shooter's current target each frame, so it changes course whenever
            // the shooter retargets.
            Vector3 want = (aim.position - transform.position).normalized * Speed;
            move.velocity = Vector3.RotateTowards(move.velocity, want, turnSpeed * Mathf.Deg2Rad * dt, 0f);
        }
    }

    /// <summary>Spawns copies to either side when it starts flying.</summary>
    public class MC_Formation : MC_FlyBase
    {
        /// <summary>How many copies in total.</summary>
        public int copies = 2;
        /// <summary>Distance between them.</summary>
        public float spacing = 1.2f;
        /// <summary>Angling them back like an arrowhead.</summary>
        public bool vShape = true;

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
            Vector3 side = Vector3.Cross(Vector3.up, Dir).normalized;
            // Spawns between 1 and 10 copies besides itself, so a count of 0 still makes one. They
            // pair off by row: i = 1 and 2 sit in row 1 on opposite sides, i = 3 and 4 in row 2.
            for (int i = 1; i <= Mathf.Clamp(copies, 1, 10); i++)
            {
                int row = (i + 1) / 2;
                float sign = i % 2 == 0 ? -1f : 1f;
                Vector3 back = vShape ? Dir * row * spacing : Vector3.zero;
                // With spacing 1.2 the first pair sits 1.2 to either side and, in V shape, 1.2
                // behind.
                Vector3 place = transform.position + side * sign * row * spacing - back;
                GameObject c = MC_PQ.Fire(gameObject, gameObject, place, move.velocity);
                // Each copy loses this component so it can't spawn a formation of its own.
                if (c != null) foreach (MC_Formation f in c.GetComponentsInChildren<MC_Formation>(true)) Object.DestroyImmediate(f);
            }
        }
    }

    /// <summary>Flies next to the original as a decoy that does no damage.</summary>
    public class MC_MirrorImage : MC_FlyBase
    {
        /// <summary>How many images to spawn.</summary>
        public int images = 1;
        /// <summary>Distance between the original and each image.</summary>
        public float offset = 1.2f;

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
            Vector3 side = Vector3.Cross(Vector3.up, Dir).normalized;
            // Between 1 and 6 images, paired on alternate sides as in MC_Formation.
            for (int i = 1; i <= Mathf.Clamp(images, 1, 6); i++)
            {
                float sign = i % 2 == 0 ? -1f : 1f;
                GameObject c = MC_PQ.Fire(gameObject, gameObject,
                    transform.position + side * sign * ((i + 1) / 2) * offset, move.velocity);
                if (c == null) continue;
                foreach (MC_MirrorImage f in c.GetComponentsInChildren<MC_MirrorImage>(true)) Object.DestroyImmediate(f);
                // Decoys deal nothing and do not pass on anything.
                foreach (ProjectileHitEffect pe in c.GetComponentsInChildren<ProjectileHitEffect>(true))
                    Object.DestroyImmediate(pe);

                ProjectileHit ph = c.GetComponent<ProjectileHit>();
                // No damage, no force and nothing spawned on impact, so an image has no effect on
                // what it hits.
                if (ph != null) { ph.damage = 0f; ph.force = 0f; ph.objectsToSpawn = new ObjectToSpawn[0]; }
            }
        }
    }

    /// <summary>Hides the projectile while it is flying and shows it again when it hits something.</summary>
    public class MC_InvisibleFlight : MC_FlyBase
    {
        private bool hidden;

        protected override void OnEnable()
        {
            base.OnEnable();
            hidden = false;
        }
        private void OnDisable()
        {
            MC_PQ2.SetVisible(gameObject, true);
        }
        protected override void Update()
        {
            base.Update();
            // It becomes visible again once it has hit something.
            if (hidden && projectileHit != null && projectileHit.done)
            {
                hidden = false;
                MC_PQ2.SetVisible(gameObject, true);
            }
        }

        protected override void Fly(float dt)
        {
            if (!hidden)
            {
                hidden = true;
                MC_PQ2.SetVisible(gameObject, false);
            }
        }
    }
}
