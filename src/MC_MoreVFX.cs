/*
 * Adds projectile behaviours and hit effects: flying in a circle around the shooter, short jumps
 * forward, splitting into copies in mid-air, piercing, lightning that hops between enemies, a
 * pulling or pushing well, and a sticky timed bomb, plus a static gate check. Most components
 * fetch MoveTransform and ProjectileHit from their own GameObject and reset their flags in
 * OnEnable, so a re-enabled projectile starts fresh. Lasting area effects run on separate runner
 * GameObjects that destroy themselves when done. Explosions go through MC_ExplosionHelper, which
 * either configures Explosion components on a spawned FX or applies damage and push itself.
 */
using Landfall.TABS;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace GarneNo
{
    // UnitEffect: orbit around shooter returning to it
    public class MC_Orbit : MonoBehaviour
    {
        /// <summary>
        /// Horizontal orbit radius in world units; the radius actually used grows in over the first
        /// moments of flight.
        /// </summary>
        public float radius = 2.5f;
        /// <summary>
        /// The sign of speed sets the orbit direction and also flips the tangent that the
        /// projectile faces.
        /// </summary>
        public float speed = 300f;     // deg/sec
        public float height = 0.3f;
        /// <summary>
        /// Seconds of orbiting before the projectile is released on its tangent.
        /// </summary>
        public float duration = 6f;
        private MoveTransform move;
        private ProjectileHit hit;
        private Rigidbody centre;
        /// <summary>
        /// started marks the one-time setup on the first Update; released stops all orbit logic
        /// until OnEnable clears it.
        /// </summary>
        private bool started, released;
        private float angle;
        private float age;
        private float rehit;
        /// <summary>
        /// After every interval of this length the hit list is cleared, so units already struck can
        /// be hit again.
        /// </summary>
        public float rehitInterval = 0.5f;
        private void OnEnable() { started = false; released = false; age = 0f; }
        /// <summary>
        /// Setup runs on the first frame. With no shooter rig the projectile is marked released
        /// without calling Release, so its movement is never disabled and it flies on normally.
        /// </summary>
        private void Update()
        {
            if (released) return;
            if (!started)
            {
                started = true;
                move = GetComponent<MoveTransform>();
                hit = GetComponent<ProjectileHit>();
                var s = MC_PFx.Shooter(gameObject);
                centre = s != null && s.data != null ? s.data.mainRig : null;
                if (centre == null) { released = true; return; }
                // The start angle comes from the projectile's current offset in the XZ plane, so
                // the orbit begins where it already is; Atan2(z, x) matches the cos/sin pair used
                // for the position below.
                Vector3 off = transform.position - centre.position; angle = Mathf.Atan2(off.z, off.x) * Mathf.Rad2Deg;
                MC_PFx.Note("orbit");
                // MoveTransform is switched off so it doesn't fight the position written each
                // frame; Release switches it back on.
                if (move != null) move.enabled = false;
                // Repeat hits and at least 999 allowed hits let the projectile keep striking while
                // it circles.
                if (hit != null) { hit.allowRepeat = true; hit.allowedHits = Mathf.Max(hit.allowedHits, 999); hit.ignoreTeamMates = true; }
            }
            float dt = Time.deltaTime; age += dt;
            // The Unit is looked up every frame so the shooter's death can end the orbit.
            var un = centre != null ? centre.GetComponentInParent<Unit>() : null;
            var dh = un != null ? un.data : null;
            // Release when the rig is gone, the time is up, the shooter is dead or ProjectileHit
            // reports done.
            if (centre == null || age >= duration || (dh != null && dh.Dead) || (hit != null && hit.done)) { Release(); return; }
            rehit += dt; if (rehit >= rehitInterval) { rehit = 0f; MC_PFx.ClearUnitsHit(hit); }   // let it hit again on the next pass
            // The radius factor is clamp01(age / 0.5 + 0.2): 0.2 at launch (0.5 units with radius
            // 2.5), full radius from age 0.4 s on.
            float r = radius * Mathf.Clamp01(age / 0.5f + 0.2f);
            angle += speed * dt;
            float rad = angle * Mathf.Deg2Rad;
            Vector3 p = centre.position + new Vector3(Mathf.Cos(rad), 0f, Mathf.Sin(rad)) * r + Vector3.up * height;
            // This is the derivative of the circle point with respect to the angle, negated for
            // negative speed, so forward always points along the travel direction; Release
            // launches along it.
            Vector3 tangent = new Vector3(-Mathf.Sin(rad), 0f, Mathf.Cos(rad)) * Mathf.Sign(speed);
            transform.position = p;
            transform.rotation = Quaternion.LookRotation(tangent);
        }
        private void Release()
        {
            released = true;
            if (move != null)
            {
                move.enabled = true;
                // Launch speed is the orbit's linear speed, degrees/s converted to rad/s times the
                // radius, floored at 10; the defaults give 300 × 0.01745 × 2.5 ≈ 13.1.
                float tangentSpeed = Mathf.Max(10f, Mathf.Abs(speed) * Mathf.Deg2Rad * radius);  // then fly
                // transform.forward is the tangent last set in Update.
                move.velocity = transform.forward * tangentSpeed;                                // away on the tangent
            }
            if (hit != null && !hit.done) MC_PFx.ClearUnitsHit(hit);                       // last chance to hit what it's grazed
        }
    }

    // UnitEffect: teleports a short distance ahead a few times a second
    public class MC_Blink : MonoBehaviour
    {
        /// <summary>
        /// interval is seconds between jumps; distance is world units per jump.
        /// </summary>
        public float interval = 0.25f;
        public float distance = 4f;
        /// <summary>
        /// RGB as a Vector3, turned into a Color through MC_PFx.ToColor.
        /// </summary>
        public Vector3 colour = new Vector3(0.7f, 0.4f, 1f);
        public GameObject fx;
        private MoveTransform move;
        private RaycastTrail trail;
        private float timer;
        private void OnEnable() { timer = 0f; }
        private void Update()
        {
            // Components are fetched lazily and the fetch is retried every frame until a
            // MoveTransform exists.
            if (move == null) { move = GetComponent<MoveTransform>(); trail = GetComponent<RaycastTrail>(); if (move == null) return; }
            // No jumps while movement is disabled, e.g. while MC_Orbit is circling or
            // MC_DelayedDetonation has stuck the projectile.
            if (!move.enabled) return;
            // Near-zero velocity (speed below 0.1) returns before the timer is reset, so the jump
            // fires as soon as the projectile moves again.
            timer += Time.deltaTime; if (timer < interval || move.velocity.sqrMagnitude < 0.01f) return; timer = 0f;
            MC_PFx.Note("blink");
            Vector3 from = transform.position;
            Vector3 dir = move.velocity.normalized;
            // The jump follows the current flight direction.
            Vector3 to = from + dir * distance;
            transform.position = to;
            if (trail != null) trail.ignoredFrames = 1;    // discontinuity → don't raycast between the points
            var col = MC_PFx.ToColor(colour, 0.9f);
            // FX is spawned at both ends of the jump; the two pulses below use the same sizes in
            // reverse order at the start and at the end.
            if (fx != null) { MC_PFx.SpawnFx(fx, from, transform.rotation, null, 1f); MC_PFx.SpawnFx(fx, to, transform.rotation, null, 1f); }
            MC_PFx.Pulse(from, 0.7f, 0.05f, col, 0.08f, 0.25f);
            MC_PFx.Pulse(to, 0.05f, 0.8f, col, 0.08f, 0.25f);
            // A two-point streak between the old and new position, set up with MC_FadeLine.
            var lr = MC_PFx.NewLine("MC_BlinkStreak", new Color(col.r, col.g, col.b, 0.35f), 0.05f, 2, false);
            lr.SetPosition(0, from);
            lr.SetPosition(1, to);
            lr.gameObject.AddComponent<MC_FadeLine>().Init(0.2f, 0f, 0f, default);
        }
    }

    // Cluster midair: when delay elapses, spawns many copies around its flight direction
    public class MC_SplitMidAir : MonoBehaviour
    {
        public float delay = 0.3f;
        /// <summary>
        /// Clamped to 1–30 when the split happens.
        /// </summary>
        public int count = 5;
        public float spread = 20f;                // cone half-angle degrees
        public string projectileName = "";        // resolved once against the registry; if empty, spawns itself
        public bool removeOriginal = true;
        public float childDamagePercent = 100f;   // % of the original's damage each child deals (100 = unchanged)
        /// <summary>
        /// If this is null and projectileName is set, the name is looked up at split time and the
        /// result is kept here.
        /// </summary>
        public GameObject projectile;     // for instantiation
        private MoveTransform move;
        private float age;
        /// <summary>
        /// Set once the split has run or the projectile is found finished, so a split happens at
        /// most once per enable.
        /// </summary>
        private bool done;
        private void OnEnable() { age = 0f; done = false; }
        private void Update()
        {
            if (done) return;
            if (move == null) move = GetComponent<MoveTransform>();
            var ph0 = GetComponent<ProjectileHit>();
            // ProjectileHit is fetched every frame; a hit that ends the projectile before the
            // delay, such as MC_DelayedDetonation arming, cancels the split.
            if (ph0 != null && ph0.done) { done = true; return; }   // destroyed before the delay → nothing to split
            age += Time.deltaTime; if (age < delay) return;
            done = true;
            // If the lookup returns null, src falls back to cloning this GameObject.
            if (projectile == null && !string.IsNullOrEmpty(projectileName)) projectile = MC_ProjectileBehaviours.FindProjectileByName(projectileName);
            GameObject src = projectile != null ? projectile : gameObject;
            // With no MoveTransform, or speed under 0.1, the flight is taken as forward at 30
            // units/s.
            Vector3 v = move != null && move.velocity.sqrMagnitude > 0.01f ? move.velocity : transform.forward * 30f;
            float spd = v.magnitude; Vector3 baseDir = v.normalized;
            // perp is a horizontal axis across the flight direction. Within about 5.7° of vertical
            // the cross product is too short (sin θ < 0.1), so Vector3.right is used instead.
            Vector3 perp = Vector3.Cross(baseDir, Vector3.up); if (perp.sqrMagnitude < 0.01f) perp = Vector3.right;
            int n = Mathf.Clamp(count, 1, 30);
            for (int i = 0; i < n; i++)
            {
                // Children are spaced evenly around the flight axis: with n = 5 the angles are 0,
                // 72, 144, 216 and 288 degrees, each moved by up to ±10.
                float az = (float)i / n * 360f + UnityEngine.Random.Range(-10f, 10f);
                // Each child leans away from the axis by 60–100% of spread; the default 20 gives
                // 12–20 degrees.
                float tilt = spread * UnityEngine.Random.Range(0.6f, 1f);
                // perp is turned around the flight direction to the child's angle; tilting baseDir
                // about that axis bends the child outward on that side.
                Vector3 axis = Quaternion.AngleAxis(az, baseDir) * perp.normalized;
                Vector3 dir = Quaternion.AngleAxis(tilt, axis) * baseDir;
                GameObject child = UnityEngine.Object.Instantiate(src, transform.position, Quaternion.LookRotation(dir));
                child.transform.localScale = src.transform.localScale;
                // The clone's own MC_SplitMidAir, inactive children included, is removed at once
                // so it never runs Update and the children can't split again.
                foreach (var x in child.GetComponentsInChildren<MC_SplitMidAir>(true)) UnityEngine.Object.DestroyImmediate(x);
                var ph = child.GetComponent<ProjectileHit>(); MC_PFx.ClearUnitsHit(ph);
                // Damage is scaled per child: 50 gives ×0.5, negatives give 0, and exactly 100
                // leaves damage unchanged.
                if (ph != null && !Mathf.Approximately(childDamagePercent, 100f)) ph.damage *= Mathf.Max(0f, childDamagePercent) / 100f;
                // copy team/spawner from the original so children don't hit their own shooter's team
                var teamH = GetComponent<TeamHolder>();
                // Team data is copied only when the original has a TeamHolder; the child gets one
                // added if it lacks it.
                if (teamH != null)
                {
                    var ctn = child.GetComponent<TeamHolder>();
                    if (ctn == null) ctn = child.AddComponent<TeamHolder>();
                    ctn.team = teamH.team; ctn.spawner = teamH.spawner;
                }
                // The child's speed equals the parent's; MC_SetVelocityOnce writes it on the
                // child's first Update.
                var mv = child.AddComponent<MC_SetVelocityOnce>();
                mv.velocity = dir * spd;
                // Every child is destroyed after 12 seconds at most.
                UnityEngine.Object.Destroy(child, 12f);
            }
            MC_PFx.Pulse(transform.position, 0.1f, 1.2f, new Color(1f, 0.9f, 0.5f, 0.9f), 0.06f, 0.25f);
            MC_PFx.Note("split into " + n.ToString());
            // Only with removeOriginal set does the original go away after the split.
            if (removeOriginal) MC_PFx.Kill(gameObject);
        }
    }

    /// <summary>
    /// On its first Update it writes velocity into a MoveTransform on the same object, if there is
    /// one, and then removes itself.
    /// </summary>
    public class MC_SetVelocityOnce : MonoBehaviour
    {
        public Vector3 velocity;
        private void Update()
        {
            var m = GetComponent<MoveTransform>(); if (m != null) m.velocity = velocity;
            UnityEngine.Object.Destroy(this);
        }
    }

    // Gates — per-proc conditions on a projectile; missing conditions are treated as a pass.
    public static class MC_Gates
    {
        /// <summary>
        /// Returns false as soon as any attached gate fails. Gates are checked as target type,
        /// shooter health, every Nth, then chance, so the random roll only happens when the earlier
        /// gates pass.
        /// </summary>
        public static bool Pass(GameObject projectile, Unit target)
        {
            var tt = projectile.GetComponent<MC_GateTargetType>();
            // Skipped, and so passed, when the target or its data is null. With both flags set the
            // gate fails for every target that has data.
            if (tt != null && target != null && target.data != null)
            {
                bool ranged = IsRanged(target);
                if ((tt.onlyVsRanged && !ranged) || (tt.onlyVsMelee && ranged)) return false;
            }
            var hp = projectile.GetComponent<MC_GateShooterHurt>();
            if (hp != null)
            {
                var sh = MC_PFx.Shooter(projectile);
                // Fails when there is no shooter, or when its health value × 100 is above
                // belowPercent; e.g. 0.4 → 40 passes at the default 50.
                if (sh == null || sh.data == null || MC_PQ2.Health(sh.data) * 100f > hp.belowPercent) return false;
            }
            var nth = projectile.GetComponent<MC_GateEveryNth>();
            // special is set by the MC_GateEveryNth coroutine one frame after enable; until then
            // it reads false and the gate fails.
            if (nth != null && !nth.special) return false;
            var ch = projectile.GetComponent<MC_GateChance>();
            // percent 30 passes when value × 100 < 30; 0 or less never passes.
            if (ch != null && UnityEngine.Random.value * 100f >= ch.percent) return false;
            return true;
        }
        /// <summary>
        /// True when either hand of the first WeaponHandler found under the unit holds a
        /// RangeWeapon.
        /// </summary>
        public static bool IsRanged(Unit u)
        {
            var wh = u.GetComponentInChildren<WeaponHandler>();
            return wh != null && (wh.rightWeapon is RangeWeapon || wh.leftWeapon is RangeWeapon);
        }
    }

    // Gate markers evaluated by MC_Gates.Pass.
    public class MC_GateTargetType : MonoBehaviour { public bool onlyVsRanged, onlyVsMelee; }
    public class MC_GateShooterHurt : MonoBehaviour { public float belowPercent = 50f; }   // shooter %health
    public class MC_GateEveryNth : MonoBehaviour
    {
        public int n = 3;                               // every Nth shot of the spawner passes
        [NonSerialized] public bool special;            // set once per projectile for the Nth shot
        /// <summary>
        /// Shot counts shared by every instance, keyed by spawner, or by the projectile itself when
        /// there is no spawner.
        /// </summary>
        private static readonly Dictionary<GameObject, int> shots = MC_BattleReset.Track(new Dictionary<GameObject, int>());
        private void OnEnable() { special = false; StartCoroutine(Count()); }
        private IEnumerator Count()
        {
            yield return null;                          // wait until TeamHolder.spawner is stamped on this clone
            var th = GetComponent<TeamHolder>();
            // With no spawner the key is this projectile, so its count rises each time it is
            // enabled.
            var key = th != null && th.spawner != null ? th.spawner : gameObject;
            shots.TryGetValue(key, out int c);
            c++; shots[key] = c;
            // With n = 3 the counts 3, 6, 9 … are special; n of 0 or less is treated as 1, so
            // every shot passes.
            special = (c % Mathf.Max(1, n)) == 0;
        }
    }
    public class MC_GateChance : MonoBehaviour { public float percent = 30f; }

    // Pierces through units, losing damage/speed per target
    public class MC_Pierce : ProjectileHitEffect
    {
        /// <summary>
        /// Becomes ProjectileHit.allowedHits, at least 1.
        /// </summary>
        public int pierceCount = 3;
        public float damageFalloff = 0.25f;
        public float speedFalloff = 0.1f;
        public bool throughShields;
        private ProjectileHit hit;
        private MoveTransform move;
        /// <summary>
        /// -1 means no damage has been captured yet; once captured in Awake it is restored on each
        /// enable, so falloff from an earlier flight doesn't carry over.
        /// </summary>
        private float baseDamage = -1f;
        private void Awake()
        {
            hit = GetComponent<ProjectileHit>(); move = GetComponent<MoveTransform>();
            if (hit != null) { baseDamage = hit.damage; hit.allowedHits = Mathf.Max(1, pierceCount); }
        }
        private void OnEnable()
        {
            if (hit != null)
            {
                if (baseDamage >= 0f) hit.damage = baseDamage;
                hit.allowRepeat = true;
                // Lets hits go on through armor by clearing the stop flag and raising
                // blockPoweredNeeded to 1e6; these settings are not undone on disable.
                if (throughShields) { hit.stopAditionalHitsOnArmor = false; hit.callEffectsOnArmor = true; hit.blockPoweredNeeded = 1e6f; }
            }
        }
        public override bool DoEffect(HitData data)
        {
            // Only hits whose root holds a Unit count; other hits change nothing.
            if (hit == null || data.transform == null || data.transform.root.GetComponent<Unit>() == null) return false;
            // Falloff multiplies in: damage 100 at 0.25 becomes 75, 56.25, 42.19; a falloff of 1
            // or more drops damage to 0.
            hit.damage *= Mathf.Clamp01(1f - damageFalloff);   // falloff
            MC_PFx.Note("pierce");
            if (move != null) move.velocity *= Mathf.Clamp01(1f - speedFalloff);
            return false;   // never stick — keep going
        }
    }

    // ChainLightning: a bolt hops to the next nearest unit within `range`
    public class MC_ChainLightning : ProjectileHitEffect
    {
        /// <summary>
        /// jumps is the most hops; each needs an enemy strictly within range of the unit hit last.
        /// </summary>
        public int jumps = 4;
        public float range = 8f;
        /// <summary>
        /// Damage of the first hop. The unit the projectile hit gets no chain damage, only the hop
        /// targets do.
        /// </summary>
        public float damage = 40f;
        /// <summary>
        /// Multiplier applied to the damage after each hop.
        /// </summary>
        public float falloff = 0.75f;
        public Vector3 colour = new Vector3(0.55f, 0.8f, 1f);
        public float width = 0.12f;
        public GameObject fx;
        /// <summary>
        /// Only the first unit hit per enable starts a chain.
        /// </summary>
        private bool chained;
        private void OnEnable() { chained = false; }
        public override bool DoEffect(HitData hit)
        {
            var u = hit.transform != null ? hit.transform.root.GetComponent<Unit>() : null;
            if (chained || u == null || u.data == null) return false;
            chained = true;
            // The chain runs on its own GameObject so its coroutine goes on if the projectile is
            // destroyed.
            var go = new GameObject("MC_ChainLightning");
            var runner = go.AddComponent<MC_ChainRunner>();
            runner.Run(this, u, MC_PFx.Shooter(gameObject));
            return false;
        }
    }
    public class MC_ChainRunner : MonoBehaviour
    {
        public void Run(MC_ChainLightning settings, Unit first, Unit shooter)
        {
            // Settings are copied into coroutine arguments, so the coroutine doesn't read the
            // projectile again.
            StartCoroutine(Chain(settings.jumps, settings.range, settings.damage, settings.falloff, MC_PFx.ToColor(settings.colour, 1f), settings.width, settings.fx, first, shooter));
        }
        private IEnumerator Chain(int jumps, float range, float damage, float falloff, Color colour, float width, GameObject fx, Unit first, Unit shooter)
        {
            // Only units on the first target's team can be hopped to.
            var enemyTeam = first.Team;
            // done holds every unit already struck, the first target included, so no unit is hit
            // twice.
            var done = new HashSet<DataHandler> { first.data };
            DataHandler current = first.data;
            MC_PFx.Pulse(current.mainRig.position, 0.2f, 1.2f, colour, width * 0.6f, 0.25f);
            float dmg = damage;
            for (int j = 0; j < jumps; j++)
            {
                if (current == null || current.mainRig == null) break;
                var from = current.mainRig.position;
                DataHandler nextD = null;
                // best starts at range², so only units strictly within range qualify; the nearest
                // one to the current unit wins.
                float best = range * range;
                foreach (var c in MC_PFx.Units())
                {
                    if (!MC_PFx.Alive(c) || c.team != enemyTeam || done.Contains(c)) continue;
                    float d2 = (c.mainRig.position - from).sqrMagnitude;
                    if (d2 < best) { best = d2; nextD = c; }
                }
                if (nextD == null) break;
                var to = nextD.mainRig.position;
                // Three bolts are stacked, narrower each time, the last one white.
                MC_PFx.Bolt(from, to, colour, width, 0.5f);
                MC_PFx.Bolt(from, to, colour, width * 0.7f, 0.35f);
                MC_PFx.Bolt(from, to, new Color(1f, 1f, 1f, 0.9f), width * 0.35f, 0.25f);
                MC_PFx.Note("chain jump");
                if (fx != null) UnityEngine.Object.Destroy(MC_PFx.SpawnFx(fx, to, Quaternion.identity, null, 1f), 5f);
                MC_PFx.Damage(nextD, dmg, (to - from).normalized, shooter);
                MC_PFx.Push(nextD, (to - from).normalized * 15f + Vector3.up * 8f);
                done.Add(nextD);
                current = nextD;
                // With the defaults the hops deal 40, 30, 22.5, 16.875.
                dmg *= Mathf.Clamp01(falloff);
                yield return new WaitForSeconds(0.08f);
            }
            // Waits briefly before the runner destroys itself.
            yield return new WaitForSeconds(0.5f);
            UnityEngine.Object.Destroy(gameObject);
        }
    }

    // GravityWell: pulls (+) or pushes (-) everything within radius for `duration`, with VFX.
    public class MC_GravityWell : ProjectileHitEffect
    {
        public float radius = 7f;
        /// <summary>
        /// Positive strength pulls toward the centre; negative pushes out and adds lift.
        /// </summary>
        public float strength = 40f;
        public float duration = 1.5f;
        public Vector3 colour = new Vector3(0.6f, 0.3f, 1f);
        public bool affectAllies;
        public GameObject fx;
        /// <summary>
        /// One well per enable.
        /// </summary>
        private bool used;
        private void OnEnable() { used = false; }
        public override bool DoEffect(HitData hit)
        {
            if (used) return false; used = true;
            MC_PFx.TryTeam(gameObject, out var team);
            // hasTeam comes from whether a TeamHolder exists, not from what TryTeam returns.
            bool hasTeam = GetComponent<TeamHolder>() != null;   // missing → affect everyone
            // The FX is destroyed 3 seconds after the well's duration.
            if (fx != null) UnityEngine.Object.Destroy(MC_PFx.SpawnFx(fx, hit.point, Quaternion.identity, gameObject, 1f), duration + 3f);
            MC_PFx.Note("gravity well");
            var go = new GameObject("MC_GravityWell"); go.transform.position = hit.point;
            go.AddComponent<MC_WellRunner>().Init(this, team, hasTeam);
            return false;
        }
    }
    public class MC_WellRunner : MonoBehaviour
    {
        private readonly List<LineRenderer> rings = new List<LineRenderer>();
        private float radius, strength, duration;
        private bool affectAllies;
        private Team team;
        private bool hasTeam;
        private float age;
        private Color colour;
        private LineRenderer core;
        /// <summary>
        /// Must be called right after AddComponent. It copies the settings with floors (radius 0.5,
        /// duration 0.1) and creates four rings and a core.
        /// </summary>
        public void Init(MC_GravityWell s, Team team, bool hasTeam)
        {
            radius = Mathf.Max(0.5f, s.radius);
            strength = s.strength;
            duration = Mathf.Max(0.1f, s.duration);
            affectAllies = s.affectAllies;
            this.team = team;
            this.hasTeam = hasTeam;
            colour = MC_PFx.ToColor(s.colour, 1f);
            for (int i = 0; i < 4; i++) rings.Add(MC_PFx.NewLine("MC_WellRing", colour, 0.09f, 48, true));
            core = MC_PFx.NewLine("MC_WellCore", Color.Lerp(colour, Color.white, 0.5f), 0.25f, 24, true);
            // parent the lines to this runner so they go away with it
            foreach (var r in rings) r.transform.SetParent(transform, true);
            core.transform.SetParent(transform, true);
        }
        private void Update()
        {
            age += Time.deltaTime;
            float t = age / duration;
            if (t >= 1.25f) { UnityEngine.Object.Destroy(gameObject); return; }
            // fade stays at 1 until the duration ends, then falls to 0 at t = 1.25, when the
            // runner is destroyed; for 1.5 s, forces stop at 1.5 s and the object goes at 1.875 s.
            float fade = t < 1f ? 1f : 1f - (t - 1f) * 4f;
            var c = transform.position;
            bool pull = strength >= 0f;
            for (int i = 0; i < rings.Count; i++)
            {
                // Rings are offset by a quarter cycle each, and each ring repeats 1.6 times per
                // second.
                float p = Mathf.Repeat(age * 1.6f + (float)i / rings.Count, 1f);
                // Pull rings shrink toward the centre; push rings grow outward.
                float r = radius * (pull ? 1f - p : p);
                var col = colour;
                // sin(p·π) hides a ring at both ends of its travel and shows it most at halfway.
                col.a = fade * Mathf.Sin(p * Mathf.PI) * 0.9f;
                MC_PFx.SetColour(rings[i], col);
                MC_PFx.SetRing(rings[i], c, Mathf.Max(0.05f, r), age * 2f + i);
            }
            var cc = core.startColor; cc.a = fade;
            MC_PFx.SetColour(core, cc);
            MC_PFx.SetRing(core, c, 0.35f + 0.1f * Mathf.Sin(age * 20f), -age * 6f);
        }
        private void FixedUpdate()
        {
            // Forces last only for duration; the fade-out is visual only.
            if (age > duration) return;
            var c = transform.position;
            foreach (var h in MC_PFx.Units())
            {
                if (!MC_PFx.Alive(h)) continue;
                // Without a TeamHolder on the projectile, allies are affected as well.
                if (hasTeam && !affectAllies && h.team == team) continue;
                var d = c - h.mainRig.position;
                float dist = d.magnitude;
                // Units almost at the centre are skipped so d / dist doesn't divide by almost
                // zero.
                if (dist > radius || dist < 0.01f) continue;
                // 1 at the centre down to 0.4 at the edge: strength 40 at 3.5 of 7 gives 0.7, a
                // pull of 28.
                float falloff = 1f - (dist / radius) * 0.6f;
                Vector3 f = d / dist * strength * falloff;
                // Pushes add an upward part of 0.4 × |strength| × falloff.
                if (strength < 0f) f += Vector3.up * Mathf.Abs(strength) * 0.4f * falloff;
                MC_PFx.Push(h, f);
            }
        }
    }

    // DelayedDetonation: on hit, stick, arm, blink faster over `fuse`, then explode.
    public class MC_DelayedDetonation : ProjectileHitEffect
    {
        public float fuse = 2f;
        public float damage = 150f;
        public float radius = 5f;
        public float force = 800f;
        public float fxScale = 1f;
        public bool stickToTarget = true;
        public GameObject explosionFx;
        /// <summary>
        /// armed is true from the first hit until detonation.
        /// </summary>
        private bool armed;
        private float timer;
        private LineRenderer ring;
        private Vector3 baseScale;
        private void OnEnable() { armed = false; timer = 0f; }
        /// <summary>
        /// If disabled mid-fuse, the ring is removed and the scale restored.
        /// </summary>
        private void OnDisable() { if (ring != null) UnityEngine.Object.Destroy(ring.gameObject); if (armed) transform.localScale = baseScale; }
        public override bool DoEffect(HitData hit)
        {
            // Hits after arming report true and arm nothing new.
            if (armed) return true;   // stick; don't penetrate
            armed = true; timer = 0f;
            baseScale = transform.localScale;
            // Marking ProjectileHit done stops more hits; MC_Orbit releases on it and
            // MC_SplitMidAir cancels.
            var ph = GetComponent<ProjectileHit>(); if (ph != null) ph.done = true;   // stop further hits
            var mt = GetComponent<MoveTransform>(); if (mt != null) mt.enabled = false;
            // Sticks by parenting to the hit object only when there is no ProjectileStick.
            if (stickToTarget && GetComponent<ProjectileStick>() == null && hit.transform != null) transform.SetParent(hit.transform, true);
            MC_PFx.Note("fuse armed");
            ring = MC_PFx.NewLine("MC_FuseRing", new Color(1f, 0.2f, 0.1f, 0.9f), 0.06f, 32, true);
            return true;
        }
        private void Update()
        {
            if (!armed) return;
            timer += Time.deltaTime;
            float remain = Mathf.Max(0f, fuse - timer);
            // The pulse speeds up as the fuse runs out, from 2 beats a second at arming to 14 at
            // the end; |sin| repeats every 1/freq seconds.
            float freq = Mathf.Lerp(2f, 14f, 1f - remain / Mathf.Max(0.01f, fuse));
            float beat = Mathf.Abs(Mathf.Sin(timer * freq * Mathf.PI));
            // The scale swells by up to 25% on each beat.
            transform.localScale = baseScale * (1f + 0.25f * beat);   // pulse the scale while armed
            if (ring != null)
            {
                MC_PFx.SetColour(ring, new Color(1f, 0.15f + 0.6f * beat, 0.05f, 0.4f + 0.5f * beat));
                // The ring's radius goes from radius × 0.5 down to radius × 0.075 on each beat;
                // radius 5 gives 2.5 to 0.375.
                MC_PFx.SetRing(ring, transform.position, Mathf.Lerp(radius, radius * 0.15f, beat) * 0.5f, timer);
            }
            if (timer >= fuse) Detonate();
        }
        private void Detonate()
        {
            // Clearing armed first stops Update from running again and OnDisable from restoring
            // the scale a second time.
            armed = false;
            transform.localScale = baseScale;
            if (ring != null) UnityEngine.Object.Destroy(ring.gameObject);
            Vector3 pos = transform.position;
            transform.SetParent(null, true);   // don't take the explosion with a falling unit
            MC_ExplosionHelper.Explode(pos, damage, radius, force, explosionFx, fxScale, gameObject);
            MC_PFx.Note("detonated");
            MC_PFx.Kill(gameObject);
        }
    }

    // ------------------------------------------------------------------ explosions
    // Without a given FX the shortest-named "explosion" FX in the database is used; if no
    // Explosion component goes off, the AoE damage and push are applied directly.
    public static class MC_ExplosionHelper
    {
        /// <summary>
        /// Cached after a successful search; a null result isn't kept, so the search runs again
        /// next time.
        /// </summary>
        private static GameObject defaultFx;
        private static GameObject DefaultFx()
        {
            if (defaultFx != null) return defaultFx;
            GameObject best = null;
            // Candidates need an Explosion somewhere in them and "explosion" in the lowercased
            // name; the shortest name wins and ties keep the first found.
            foreach (var kv in Database.MC_DatabaseMaster._instance.FX)
            {
                var go = kv.Value; if (go == null) continue;
                if (go.GetComponentInChildren<Explosion>(true) == null) continue;
                string n = go.name.ToLowerInvariant();
                if (n.Contains("explosion") && (best == null || n.Length < best.name.Length)) best = go;
            }
            defaultFx = best;
            return best;
        }

        // fx=null falls back to the best "explosion" FX in the database.
        public static void Explode(Vector3 pos, float damage, float radius, float force, GameObject fx, float scale, GameObject source, bool hasTeam = false, Team team = default(Team), Unit by = null)
        {
            var f = fx != null ? fx : DefaultFx();
            bool fxExplodedAnything = false;
            if (f != null)
            {
                var go = MC_PFx.SpawnFx(f, pos, Quaternion.identity, source, scale);
                // A TeamHolder is added only when the spawned FX has none.
                if (hasTeam && go.GetComponent<TeamHolder>() == null) { var th = go.AddComponent<TeamHolder>(); th.team = team; th.spawner = by != null ? by.gameObject : null; }
                foreach (var e in go.GetComponentsInChildren<Explosion>(true))
                {
                    e.damage = damage; e.radius = radius; e.force = force;
                    // Automatic explosions are left to go off on their own, others are triggered;
                    // any Explosion found counts as handled and skips the fallback.
                    if (!e.automatic) e.Explode();
                    fxExplodedAnything = true;
                }
                Destroy(go, 10f);
            }
            // Explosion FX didn't have a damaging Explosion component — drive the AoE ourselves
            if (!fxExplodedAnything)
            {
                // Team and shooter are taken from source when the caller gave none.
                if (!hasTeam && source != null) { hasTeam = MC_PFx.TryTeam(source, out team); by = MC_PFx.Shooter(source); }
                foreach (var h in MC_PFx.Units())
                {
                    if (!MC_PFx.Alive(h)) continue;
                    if (hasTeam && h.team == team) continue;
                    var d = h.mainRig.position - pos;
                    if (d.magnitude > radius) continue;
                    // Damage falls from full at the centre to half at the edge: 150 with radius 5
                    // at 2.5 deals 112.5.
                    MC_PFx.Damage(h, damage * (1f - d.magnitude / radius * 0.5f), d.normalized, by);
                    // force 800 pushes 40 outward plus 24 upward.
                    MC_PFx.Push(h, d.normalized * force * 0.05f + Vector3.up * force * 0.03f);
                }
            }
            // The pulse shows on both paths.
            MC_PFx.Pulse(pos, 0.2f, radius, new Color(1f, 0.6f, 0.2f, 0.9f), 0.15f, 0.35f);
        }

        /// <summary>
        /// Skips a null FX object.
        /// </summary>
        private static void Destroy(GameObject go, float t)
        {
            if (go != null) UnityEngine.Object.Destroy(go, t);
        }
    }
}
