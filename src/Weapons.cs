/*
 * Runs the special behaviours of a battle game's projectiles. The static MC_PB helper deals area
 * blasts: each living unit inside the radius takes falloff-weighted damage, horizontal knockback
 * and lift, and a visual follows. MC_PB also caps the spawned objects it tracks. The
 * MonoBehaviours attached to a projectile either rewrite its MoveTransform velocity each frame
 * (homing, wave, boomerang, rocket) or react to hits (explosions, splitting, stuck damage). Most
 * of them reset their per-flight state in OnEnable so a re-enabled projectile starts fresh.
 * Explosions feed MC_PB.Blast, queue delayed bomblet blasts through MC_PQ.Later, and register
 * zones with MC_PB.Own so that Cleanup can destroy them.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace GarneNo
{
    public static class MC_PB
    {
        /// <summary>
        /// Upper bound on tracked objects; Own refuses new ones once this many remain after
        /// pruning.
        /// </summary>
        private const int LiveCap = 200;
        /// <summary>
        /// Holds objects handed to Own; Cleanup destroys any still existing and empties it.
        /// </summary>
        private static readonly List<GameObject> live = MC_BattleReset.Track(new List<GameObject>());
        public static bool Own(GameObject go)
        {
            if (go == null) return false;
            // When full, destroyed entries (which compare equal to null in Unity) are pruned
            // first. The new object is destroyed and rejected only if 200 remain afterwards. For
            // example, 200 entries with 5 destroyed prune to 195, and go becomes the 196th.
            if (live.Count >= LiveCap)
            {
                live.RemoveAll(delegate (GameObject x) { return x == null; });
                if (live.Count >= LiveCap) { UnityEngine.Object.Destroy(go); return false; }
            }
            live.Add(go);
            return true;
        }
        /// <summary>
        /// Counts entries without pruning, so destroyed objects still count here; Detonate checks
        /// it before creating a zone.
        /// </summary>
        public static bool Full { get { return live.Count >= LiveCap; } }
        public static void Cleanup()
        { foreach (GameObject go in live) if (go != null) UnityEngine.Object.Destroy(go); live.Clear(); MC_FocusFire.Clear(); }

        /// <summary>
        /// Gives the damage and knockback multiplier for t, the distance divided by the radius.
        /// Curve 1 is linear, 2 is an inverted smoothstep, 3 is quadratic, and any other value is a
        /// flat 1. At t = 0.25 they give 0.75, 0.84375 and 0.5625; at t = 0.5 they give 0.5, 0.5
        /// and 0.25.
        /// </summary>
        public static float Falloff(int curve, float t)
        {
            t = Mathf.Clamp01(t);
            switch (curve)
            {
                case 1: return 1f - t;
                case 2: return 1f - t * t * (3f - 2f * t);
                case 3: return (1f - t) * (1f - t);
                default: return 1f;
            }
        }

        /// <summary>
        /// Adds the same velocity change to every rigidbody of the unit, so the whole body moves
        /// together whatever each part's mass. Near-zero vectors are skipped.
        /// </summary>
        public static void Knock(DataHandler d, Vector3 velocityChange)
        {
            if (!MC_PFx.Alive(d) || d.allRigs == null || d.allRigs.AllRigs == null || velocityChange.sqrMagnitude < 0.0001f) return;
            foreach (Rigidbody r in d.allRigs.AllRigs) if (r != null) r.AddForce(velocityChange, ForceMode.VelocityChange);
        }
        /// <summary>
        /// Sums the mass of the unit's non-null rigidbodies; returns 0 for a null handler or
        /// missing rig list.
        /// </summary>
        public static float Mass(DataHandler d)
        {
            float m = 0f;
            if (d != null && d.allRigs != null && d.allRigs.AllRigs != null)
                foreach (Rigidbody r in d.allRigs.AllRigs) if (r != null) m += r.mass;
            return m;
        }

        /// <summary>
        /// Reflection handle to ProjectileHit's non-public unitsHit field; if the field is not
        /// found it stays null and MarkHit does nothing.
        /// </summary>
        private static readonly System.Reflection.FieldInfo UnitsHitField = typeof(ProjectileHit).GetField("unitsHit", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic);
        /// <summary>
        /// Adds the unit to the shot's unitsHit list at most once.
        /// </summary>
        public static void MarkHit(ProjectileHit hit, Landfall.TABS.Unit u)
        { if (hit != null && u != null && UnitsHitField != null) { List<Landfall.TABS.Unit> l = UnitsHitField.GetValue(hit) as List<Landfall.TABS.Unit>; if (l != null && !l.Contains(u)) l.Add(u); } }

        /// <summary>
        /// Looks up the registered projectile with the live shot's name and falls back to the live
        /// object itself when none is found.
        /// </summary>
        public static GameObject TemplateOf(GameObject liveShot)
        {
            GameObject t = MC_ProjectileBehaviours.FindProjectileByName(liveShot.name);
            return t != null ? t : liveShot;
        }
        public static Color Colour(Vector3 rgb) { return MC_PFx.ToColor(rgb, 1f); }

        public static void Blast(Vector3 pos, float radius, float damage, int curve, float knockback, float lift,
            bool hurtAllies, bool hasTeam, Landfall.TABS.Team team, Landfall.TABS.Unit by, Color colour, float size, GameObject fx, float shake)
        {
            // A 0.2 floor keeps the dist / radius division below away from zero or negative radii.
            radius = Mathf.Max(0.2f, radius);
            DataHandler bySelf = by != null ? by.data : null;
            foreach (DataHandler d in MC_PFx.Units())
            {
                if (!MC_PFx.Alive(d)) continue;
                // Teammates and the shooter's own unit are skipped unless hurtAllies is set; with
                // no team only the shooter is excluded.
                if ((hasTeam && d.team == team) || d == bySelf)
                    if (!hurtAllies) continue;
                Vector3 off = d.mainRig.position - pos;
                float dist = off.magnitude;
                if (dist > radius) continue;
                // Example: radius 4, a unit 1 away and curve 1 give mult 0.75, so 80 damage
                // becomes 60 and the knockback and lift are scaled the same way.
                float mult = Falloff(curve, dist / radius);
                // A unit almost exactly at the centre has no usable direction, so straight up is
                // used.
                Vector3 dir = dist > 0.05f ? off / dist : Vector3.up;
                MC_PFx.Damage(d, damage * mult, dir, by);
                // Knockback is flattened to the ground plane and lift is added separately. A unit
                // directly above the centre normalizes to zero, so it only gets lift.
                Vector3 away = dir; away.y = 0f;
                Knock(d, away.normalized * knockback * mult + Vector3.up * lift * mult);
            }
            // The visual and camera shake play even when no unit was in range.
            Visual(pos, radius, colour, size, fx);
            if (shake > 0f) MC_CamShake.Shake(shake, 0.3f);
        }

        /// <summary>
        /// With an fx prefab, the spawned copy has every Explosion component's damage and force
        /// zeroed, so only its look remains, and it is destroyed after 8 s. Otherwise a procedural
        /// burst, glow, ground pulse and flash are drawn. Particle count is 18 × size clamped to
        /// 6..80, so size 0.2 gives 6 and size 5 gives 80.
        /// </summary>
        public static void Visual(Vector3 pos, float radius, Color colour, float size, GameObject fx)
        {
            size = Mathf.Clamp(size, 0.1f, 10f);
            if (fx != null)
            {
                GameObject g = MC_PFx.SpawnFx(fx, pos, Quaternion.identity, null, size);
                if (g != null)
                {
                    foreach (Explosion e in g.GetComponentsInChildren<Explosion>(true)) { e.damage = 0f; e.force = 0f; }
                    UnityEngine.Object.Destroy(g, 8f);
                }
                return;
            }
            Color hot = MC_FxPlus.Hot(colour, 0.5f);
            MC_Vfx.Burst(pos, colour, Mathf.RoundToInt(Mathf.Clamp(18f * size, 6f, 80f)), 7f * size, 0.35f * size, 0.55f, 0.4f, 0.3f * size);
            MC_FxPlus.Glow(pos, hot, radius * 1.1f * size, 0.35f, false);
            MC_PFx.Pulse(MC_PFx.Ground(pos), 0.2f, radius * size, colour, 0.12f, 0.4f);
            MC_Vfx.Flash(pos, colour, radius * 2f, 3f, 0.25f);
        }
    }

    /// <summary>
    /// Explodes the projectile according to trigger: 0 on hitting a unit, 1 once the shot reports
    /// done, 2 after fuseTime, and any other value when a unit comes within proximityRange. Each
    /// detonation can also scatter bomblets and leave a zone.
    /// </summary>
    public class MC_ExplosionBuilder : MC_HitBase
    {
        public int trigger;
        public float fuseTime = 1.5f;
        public float proximityRange = 3f;
        public float radius = 4f;
        public float damage = 80f;
        public int falloff = 1;
        public float knockback = 6f;
        public float lift = 3f;
        public float size = 1f;
        public bool hurtAllies;
        public Vector3 colour = new Vector3(1f, 0.55f, 0.15f);
        public GameObject fx;
        public float shake = 0.3f;

        /// <summary>
        /// Number of delayed secondary blasts; Detonate clamps it to 0..BombletCap.
        /// </summary>
        public int bomblets;
        public float bombletDamagePercent = 30f;
        public float bombletSpread = 4f;
        private const int BombletCap = 12;

        /// <summary>
        /// Zone 1 and 2 deal damage with an orange or green tint; zone 3 deals no damage and slows
        /// by zoneSlowPercent; 0 creates no zone.
        /// </summary>
        public int zone;
        public float zoneDuration = 4f;
        public float zoneDamagePerSecond = 15f;
        public float zoneSlowPercent = 50f;

        /// <summary>
        /// Makes detonation one-shot across OnHit, Update and OnDisable.
        /// </summary>
        private bool exploded;
        private float age;
        private float nextCheck;
        private ProjectileHit shot;

        /// <summary>
        /// Clears per-flight state so a re-enabled projectile can explode again.
        /// </summary>
        private void OnEnable() { exploded = false; age = 0f; nextCheck = 0f; shot = GetComponent<ProjectileHit>(); }

        protected override bool OnHit(HitData hit, Landfall.TABS.Unit target)
        {
            // Only trigger 0 detonates on a unit hit; the other modes detonate from Update or
            // OnDisable.
            if (trigger == 0 && !exploded) Detonate(hit.point);
            return false;
        }

        private void Update()
        {
            if (exploded || trigger == 0) return;
            age += Time.deltaTime;
            if (trigger == 1) // on impact (no unit first)
            {
                // The shot must have lived more than 0.05 s, so it cannot detonate while spawning.
                if (shot != null && shot.done && age > 0.05f) Detonate(transform.position);
                return;
            }
            if (trigger == 2) // timed
            {
                // The fuse has a 0.05 s floor; the projectile is killed right after the blast.
                if (age >= Mathf.Max(0.05f, fuseTime)) { Detonate(transform.position); MC_PFx.Kill(gameObject); }
                return;
            }
            // Proximity is checked at most every 0.1 s and not during the first 0.1 s. The range
            // has a 0.3 floor and is searched with this shot's team.
            if (age < nextCheck || age < 0.1f) return;
            nextCheck = age + 0.1f;
            bool hasTeam = MyTeam(out Landfall.TABS.Team team);
            if (MC_PQ.Nearest(transform.position, Mathf.Max(0.3f, proximityRange), hasTeam, team, false, null) != null)
            {
                Detonate(transform.position);
                MC_PFx.Kill(gameObject);
            }
        }

        private void OnDisable()
        {
            // fires on normal despawn too, not only on impact
            if (trigger != 1 || exploded || age <= 0.05f) return;
            // No blast while the scene is unloading or when MC_BattleEnd.Live is false. An
            // exception during detonation is logged so it does not escape from OnDisable.
            if (!gameObject.scene.isLoaded || !MC_BattleEnd.Live) return;
            try { Detonate(transform.position); } catch (Exception e) { Debug.LogWarning("UC++ : explosion builder: " + e.Message); }
        }

        private void Detonate(Vector3 pos)
        {
            // Set before the blast, so any later trigger path finds it true and returns.
            exploded = true;
            bool hasTeam = MyTeam(out Landfall.TABS.Team team);
            Landfall.TABS.Unit by = Shooter;
            Color c = MC_PB.Colour(colour);
            MC_PB.Blast(pos, radius, damage, falloff, knockback, lift, hurtAllies, hasTeam, team, by, c, size, fx, shake);
            MC_PFx.Note("explosion builder");
            // Example: radius 4, damage 80 and 30% give bomblets a 1.8 radius and 24 damage, with
            // half the knockback, lift and size.
            int n = Mathf.Clamp(bomblets, 0, BombletCap);
            if (n > 0)
            {
                float small = Mathf.Max(0.5f, radius * 0.45f);
                float dmg = damage * Mathf.Max(0f, bombletDamagePercent) / 100f;
                // Copies go into locals so each queued lambda keeps the values from detonation
                // time; at is declared inside the loop, so every bomblet captures its own point.
                int curve = falloff;
                float kb = knockback * 0.5f;
                float up = lift * 0.5f;
                bool allies = hurtAllies;
                float spread = Mathf.Max(0.5f, bombletSpread);
                float sz = size * 0.5f;
                for (int i = 0; i < n; i++)
                {
                    // Picks a random point within spread of the centre on the horizontal plane,
                    // passed through MC_PFx.Ground, and draws a bolt out to it.
                    Vector2 o = UnityEngine.Random.insideUnitCircle * spread;
                    Vector3 at = MC_PFx.Ground(pos + new Vector3(o.x, 0f, o.y));
                    MC_PFx.Bolt(pos, at, c, 0.04f, 0.3f);
                    // Each bomblet fires after a random 0.15 to 0.55 s with no prefab effect and
                    // no shake.
                    MC_PQ.Later(UnityEngine.Random.Range(0.15f, 0.55f), () =>
                    MC_PB.Blast(at, small, dmg, curve, kb, up, allies, hasTeam, team, by, c, sz, null, 0f));
                }
            }
            // A zone covers 0.8 of the blast radius and lasts at most 30 s. It is skipped while
            // MC_PB is full and otherwise registered with Own so Cleanup removes it.
            if (zone > 0 && zoneDuration > 0f && !MC_PB.Full)
            {
                Color zc = zone == 1 ? new Color(1f, 0.45f, 0.1f) : zone == 2 ? new Color(0.45f, 0.95f, 0.25f) : new Color(0.45f, 0.7f, 1f);
                float dps = zone == 3 ? 0f : zoneDamagePerSecond;
                MC_ZoneRunner zr = MC_ZoneRunner.Create(MC_PFx.Ground(pos), radius * 0.8f, Mathf.Min(zoneDuration, 30f), dps, 0f, null, null, team, hasTeam, by, zc);
                if (zone == 3) zr.slowPercent = zoneSlowPercent;
                MC_PB.Own(zr.gameObject);
            }
        }
    }

    /// <summary>
    /// Steers the projectile toward an enemy unit by turning its velocity without changing its
    /// speed.
    /// </summary>
    public class MC_Homing : MonoBehaviour
    {
        public float turnSpeed = 180f;
        public float range = 60f;
        public float startDelay = 0.1f;
        public float maxAngle = 180f;
        /// <summary>
        /// 0 re-picks the nearest enemy each frame, 1 locks onto the first nearest pick, 2 prefers
        /// the lowest health, and 3 the highest.
        /// </summary>
        public int targetMode;
        /// <summary>
        /// Only applies in lock mode; 0 or less means the lock never breaks on distance.
        /// </summary>
        public float loseLockRange;
        private DataHandler locked;
        private bool lockLost;

        private MoveTransform move;
        private TeamHolder teamHolder;
        private float age;

        private void OnEnable() { age = 0f; locked = null; lockLost = false; }
        private void Start() { move = GetComponent<MoveTransform>(); teamHolder = GetComponent<TeamHolder>(); }

        private bool Usable(DataHandler unit)
        {
            // Enemies are any unit whose team differs from this projectile's TeamHolder; Update
            // makes sure teamHolder exists first.
            return unit != null && !unit.Dead && unit.team != teamHolder.team && unit.mainRig != null;
        }

        private void Update()
        {
            age += Time.deltaTime;
            if (move == null || age < startDelay) return;
            if (teamHolder == null) { teamHolder = GetComponent<TeamHolder>(); if (teamHolder == null) return; }
            // Once a lock is broken the projectile stops steering until it is enabled again.
            if (lockLost) return;
            Vector3 vel = move.velocity;
            // A stationary projectile has no heading to steer from.
            if (vel.sqrMagnitude < 0.0001f) return;
            Vector3 pos = transform.position;
            Rigidbody target = null;
            // If the locked unit dies or becomes unusable, this falls to the else branch, picks
            // anew, and locks onto the new choice.
            if (targetMode == 1 && Usable(locked))
            {
                if (loseLockRange > 0f && (locked.mainRig.position - pos).sqrMagnitude > loseLockRange * loseLockRange)
                {
                    lockLost = true;
                    return;
                }
                target = locked.mainRig;
            }
            else
            {
                DataHandler found = Pick(pos, vel);
                if (found == null) return;
                if (targetMode == 1) locked = found;
                target = found.mainRig;
            }
            // Desired velocity has the current speed, so only the direction turns, by at most
            // turnSpeed degrees per second; 180 at 60 fps is 3 degrees a frame.
            Vector3 desired = (target.position - pos).normalized * vel.magnitude;
            move.velocity = Vector3.RotateTowards(vel, desired, turnSpeed * Mathf.Deg2Rad * Time.deltaTime, 0f);
            transform.rotation = Quaternion.LookRotation(move.velocity);
        }

        private DataHandler Pick(Vector3 pos, Vector3 velocity)
        {
            // A maxAngle of 179.9 or more turns off the cone test. Otherwise a unit is skipped
            // when the cosine between the heading and its direction is below minDot; maxAngle 30
            // gives minDot 0.866.
            bool anyAngle = maxAngle >= 179.9f;
            float minDot = Mathf.Cos(Mathf.Clamp(maxAngle, 0f, 180f) * Mathf.Deg2Rad);
            Vector3 heading = velocity.normalized;
            float maxSq = range * range;
            DataHandler best = null;
            float bestScore = float.MaxValue;
            foreach (DataHandler d in MC_PFx.Units())
            {
                if (!Usable(d)) continue;
                Vector3 off = d.mainRig.position - pos;
                float dsq = off.sqrMagnitude;
                if (dsq > maxSq) continue;
                // Dividing the dot product by the distance turns it into that cosine; a unit
                // almost on top of the projectile skips the test.
                if (!anyAngle && dsq > 0.0001f && Vector3.Dot(heading, off) / Mathf.Sqrt(dsq) < minDot) continue;
                // The lowest score wins; health is negated in mode 3 so the healthiest unit wins
                // there.
                float score = targetMode == 2 ? d.health : (targetMode == 3 ? -d.health : dsq);
                if (score < bestScore) { bestScore = score; best = d; }
            }
            return best;
        }
    }

    /// <summary>
    /// Adds a sine sideways or vertical offset to the flight. Only the change since last frame is
    /// applied, so the path oscillates about its line instead of drifting; frequency 4 gives four
    /// cycles a second of ±amplitude.
    /// </summary>
    public class MC_WaveFlight : MonoBehaviour
    {
        public float amplitude = 0.5f;
        public float frequency = 4f;
        public bool vertical;

        private float age;
        private Vector3 lastOffset;

        private void OnEnable() { age = 0f; lastOffset = Vector3.zero; }

        private void Update()
        {
            age += Time.deltaTime;
            Vector3 axis = vertical ? transform.up : transform.right;
            Vector3 offset = axis * (Mathf.Sin(age * frequency * Mathf.PI * 2f) * amplitude);
            transform.position += offset - lastOffset;
            lastOffset = offset;
        }
    }

    /// <summary>
    /// Adds a trail whose fade time equals length in seconds, with a 0.01 floor, tinted with colour
    /// and opacity.
    /// </summary>
    public class MC_ProjectileTrail : MonoBehaviour
    {
        public float width = 0.2f;
        public float length = 0.3f;
        public Vector3 colour = new Vector3(1f, 1f, 1f);
        public float opacity = 0.8f;

        private void Start()
        {
            TrailRenderer t = MC_WeaponFx.AddTrail(gameObject);
            t.transform.localPosition = Vector3.zero;
            t.widthMultiplier = width;
            t.time = Mathf.Max(0.01f, length);
            MC_WeaponFx.SetTrailColor(t, colour, opacity);
        }
    }

    /// <summary>
    /// On hit, spawns count copies of a projectile fanned around the bounce direction. Copies can
    /// split again up to maxDepth generations.
    /// </summary>
    public class MC_HitSpawnProjectile : ProjectileHitEffect
    {
        public string projectileName = "";
        public GameObject projectile;
        public int count = 3;
        public float spread = 30f;
        public bool onlyOnce = true;

        public float childDamagePercent = 100f;
        public int maxDepth = 1;
        public bool copySelf;
        /// <summary>
        /// Split generation of this copy; the first shot is 0 and each level adds one.
        /// </summary>
        [HideInInspector] public int generation;

        private bool done;
        private void OnEnable() { done = false; }

        /// <summary>
        /// Limit on the projected number of shots in a family. A split deeper is allowed only if
        /// n^(generation + 2) stays within it: count 3 passes at generation 0 (9), while count 20
        /// gives 400, so its children never split.
        /// </summary>
        private const int FamilyCap = 300;

        // the template: the assigned prefab, else a projectile by name, else (copySelf) its own template or the live shot itself
        private GameObject Template(out bool live)
        {
            live = false;
            // A by-name lookup result is kept in projectile, so later hits reuse it.
            if (projectile == null && !string.IsNullOrEmpty(projectileName))
                projectile = MC_ProjectileBehaviours.FindProjectileByName(projectileName);
            // With nothing assigned and copySelf off this returns null and DoEffect does nothing.
            if (projectile != null || !copySelf) return projectile;
            GameObject found = MC_ProjectileBehaviours.FindProjectileByName(gameObject.name);
            if (found != null) return found;
            live = true;
            return gameObject;
        }

        public override bool DoEffect(HitData hit)
        {
            bool live;
            GameObject template = Template(out live);
            // done is set before spawning, so with onlyOnce a second hit is ignored.
            if (template == null || (onlyOnce && done)) return false;
            done = true;
            int n = Mathf.Clamp(count, 1, 30);
            int depth = Mathf.Clamp(maxDepth, 1, 4);
            // Example: maxDepth 2 at generation 0 gives 1 < 2, so children keep a working
            // splitter; at generation 1 they lose it.
            bool deeper = generation + 1 < depth && Mathf.Pow(n, generation + 2) <= FamilyCap;
            float pct = Mathf.Max(0f, childDamagePercent) / 100f;
            TeamHolder parent = GetComponent<TeamHolder>();
            // The fan is centred on the forward direction reflected about the surface normal,
            // falling back to straight backward if the reflection is nearly zero.
            Vector3 outward = -transform.forward;
            Vector3 bounce = Vector3.Reflect(transform.forward, hit.normal);
            if (bounce.sqrMagnitude < 0.01f) bounce = outward;
            for (int i = 0; i < n; i++)
            {
                // Each child gets random pitch and yaw up to ±spread degrees around the bounce,
                // starts 0.2 units out along the normal, and is destroyed after 12 s.
                Vector3 dir = Quaternion.Euler(UnityEngine.Random.Range(-spread, spread), UnityEngine.Random.Range(-spread, spread), 0f) * bounce;
                GameObject child = Instantiate(template, hit.point + hit.normal * 0.2f, Quaternion.LookRotation(dir));
                Destroy(child, 12f);
                ProjectileHit ch = child.GetComponent<ProjectileHit>();
                if (ch != null)
                {
                    // A clone of the live shot starts with its current hit state, so done is
                    // cleared, at least one hit is allowed, and its units-hit list is emptied.
                    if (live) { ch.done = false; ch.allowedHits = Mathf.Max(ch.allowedHits, 1); MC_PFx.ClearUnitsHit(ch); }
                    // For live copies the parent's damage is already scaled, so percentages
                    // compound: 50% gives 50%, then 25% a generation later.
                    if (!Mathf.Approximately(pct, 1f)) ch.damage *= pct;
                }
                if (live)
                {
                    MoveTransform mt = child.GetComponent<MoveTransform>();
                    // Live clones get their movement re-enabled and a one-time velocity along the
                    // fan direction, at a speed of at least 15.
                    if (mt != null) { mt.enabled = true; child.AddComponent<MC_SetVelocityOnce>().velocity = dir * Mathf.Max(15f, mt.selfImpulse.magnitude); }
                    RaycastTrail rt = child.GetComponent<RaycastTrail>();
                    if (rt != null) rt.enabled = true;
                }
                // Children take the parent's team and spawner; a TeamHolder is added when missing.
                if (parent != null)
                {
                    TeamHolder th = child.GetComponent<TeamHolder>();
                    if (th == null) th = child.AddComponent<TeamHolder>();
                    th.team = parent.team;
                    th.spawner = parent.spawner;
                }
                // Splitters on children either move to the next generation with done cleared or
                // are removed at once, ending the chain.
                foreach (MC_HitSpawnProjectile s in child.GetComponentsInChildren<MC_HitSpawnProjectile>())
                {
                    if (deeper) { s.generation = generation + 1; s.done = false; }
                    else UnityEngine.Object.DestroyImmediate(s);
                }
            }
            MC_PFx.Note("split on hit into " + n);
            return false;
        }
    }

    /// <summary>
    /// Damages the unit a ProjectileStick is attached to, each frame while stuck, until duration
    /// seconds of stuck time pass; 10 per second for 3 s is 30 in total.
    /// </summary>
    public class MC_StickDamage : MonoBehaviour
    {
        public float damagePerSecond = 10f;
        public float duration = 3f;

        private ProjectileStick stick;
        private float stuckTime;
        private void OnEnable() { stuckTime = 0f; }

        private void Update()
        {
            if (stick == null) { stick = GetComponent<ProjectileStick>(); if (stick == null) return; }
            // Only time spent stuck counts toward duration.
            if (stick.targetRig == null || stuckTime >= duration) return;
            stuckTime += Time.deltaTime;
            HealthHandler h = stick.targetRig.GetComponentInParent<HealthHandler>();
            if (h != null) h.TakeDamage(damagePerSecond * Time.deltaTime, Vector3.down, null, DamageType.Other);
        }
    }

    public class MC_FadeLine : MonoBehaviour
    {
        private LineRenderer lr;
        private float life;
        private float age;
        private float fromRadius;
        private float toRadius;
        private Vector3 centre;
        private bool ring;
        private Color colour;
        private float width;
        public bool flicker;

        /// <summary>
        /// Must be called with a LineRenderer on this object before Update runs. The current colour
        /// and width become the starting values, and the line is redrawn as a ring only when the
        /// two radii differ.
        /// </summary>
        public MC_FadeLine Init(float life, float fromRadius, float toRadius, Vector3 centre = default(Vector3))
        {
            lr = GetComponent<LineRenderer>();
            this.life = Mathf.Max(0.01f, life);
            this.fromRadius = fromRadius;
            this.toRadius = toRadius;
            this.centre = centre;
            this.ring = fromRadius != toRadius;
            colour = lr.startColor;
            width = lr.widthMultiplier;
            return this;
        }

        /// <summary>
        /// Captured from MC_KitRunner.Owner when the component is created; while MC_Hooks.FxFrozen
        /// returns true for it, ageing pauses.
        /// </summary>
        private DataHandler owner = MC_KitRunner.Owner;
        private void Update()
        {
            if (MC_Hooks.FxFrozen != null && MC_Hooks.FxFrozen(owner, transform.position, null)) return;
            age += Time.deltaTime;
            float t = age / life;
            if (t >= 1f) { Destroy(gameObject); return; }
            Color c = colour;
            // Alpha falls with the square of the remaining time, 0.25 at the halfway point, and
            // width shrinks to half by the end.
            float fade = 1f - t;
            c.a *= fade * fade * (flicker ? UnityEngine.Random.Range(0.45f, 1f) : 1f);
            MC_PFx.SetColour(lr, c);
            lr.widthMultiplier = width * (1f - t * 0.5f);
            // Eases the ring radius out; at t = 0.5 it is 75% of the way from fromRadius to
            // toRadius.
            if (ring) MC_PFx.SetRing(lr, centre, Mathf.Lerp(fromRadius, toRadius, 1f - (1f - t) * (1f - t)), 0f);
        }
    }

    /// <summary>
    /// Flies the projectile out on a curving arc and then homes it back to the thrower, or to the
    /// launch point without one.
    /// </summary>
    public class MC_Boomerang : MonoBehaviour
    {
        public float outDistance = 12f;
        public float curve = 45f;
        public float turnSpeed = 300f;
        public bool flyLevel = true;
        public float maxTime = 6f;

        private MoveTransform move;
        private ProjectileHit hit;
        private bool started, returning;
        private Vector3 startPos;
        private float age;
        private Rigidbody thrower;

        private void OnEnable() { started = false; returning = false; age = 0f; }

        private void Update()
        {
            if (move == null) { move = GetComponent<MoveTransform>(); hit = GetComponent<ProjectileHit>(); if (move == null) return; }
            if (!started)
            {
                started = true;
                startPos = transform.position;
                Landfall.TABS.Unit owner = MC_PFx.Shooter(gameObject);
                thrower = owner != null && owner.data != null ? owner.data.mainRig : null;
                // First frame only: records the launch point and the thrower's main rig, and lets
                // the shot hit repeatedly up to at least 20 times.
                if (hit != null) { hit.allowRepeat = true; hit.allowedHits = Mathf.Max(hit.allowedHits, 20); }
            }
            // Steering stops once the ProjectileHit reports done.
            if (hit != null && hit.done) return;
            float dt = Time.deltaTime;
            age += dt;
            Vector3 v = move.velocity;
            // With flyLevel, move.gravity × dt is added back to the vertical velocity each frame.
            if (flyLevel) v.y += move.gravity * dt;
            float sp = v.magnitude;
            if (sp < 0.01f) return;
            Vector3 back = thrower != null ? thrower.position : startPos;
            if (!returning)
            {
                // the flight arc bends; the return is a homing lock
                v = Quaternion.AngleAxis(curve * dt, Vector3.up) * v;
                // The outbound arc yaws curve degrees per second. Once the distance from launch
                // reaches outDistance the return begins, and the units-hit list is cleared so
                // units can be hit again on the way back.
                if ((transform.position - startPos).magnitude >= outDistance)
                {
                    returning = true;
                    MC_PFx.ClearUnitsHit(hit);
                    MC_PFx.Note("boomerang return");
                }
            }
            else
            {
                Vector3 toBack = back - transform.position;
                // The projectile is removed within 1.5 units of its return point.
                if (toBack.magnitude < 1.5f) { MC_PFx.Kill(gameObject); return; }
                v = Vector3.RotateTowards(v, toBack.normalized * sp, turnSpeed * Mathf.Deg2Rad * dt, 0f);
            }
            // Speed is kept; only direction changes. maxTime ends the flight either way.
            move.velocity = v.normalized * sp;
            if (age > maxTime) MC_PFx.Kill(gameObject);
        }
    }

    /// <summary>
    /// After delay seconds, accelerates the projectile along its flight direction up to maxSpeed
    /// and shows a flame.
    /// </summary>
    public class MC_RocketBoost : MonoBehaviour
    {
        public float delay = 0.25f;
        public float acceleration = 80f;
        public float maxSpeed = 150f;
        public bool ignoreGravity = true;
        public GameObject fx;
        public float fxScale = 1f;

        private MoveTransform move;
        private float age;
        private bool boosting;
        private GameObject fxInstance;
        private TrailRenderer flame;

        private void OnEnable() { age = 0f; boosting = false; }
        /// <summary>
        /// Destroys an attached effect and stops the trail flame from emitting when the rocket is
        /// disabled.
        /// </summary>
        private void OnDisable()
        {
            if (fxInstance != null) Destroy(fxInstance);
            if (flame != null) flame.emitting = false;
        }

        private void Update()
        {
            if (move == null) { move = GetComponent<MoveTransform>(); if (move == null) return; }
            float dt = Time.deltaTime;
            age += dt;
            // Thrust waits for the delay and pauses while MoveTransform is disabled.
            if (age < delay || !move.enabled) return;
            if (!boosting)
            {
                boosting = true;
                StartFlame();
                MC_PFx.Note("rocket boost");
            }
            Vector3 v = move.velocity;
            if (ignoreGravity) v.y += move.gravity * dt;
            Vector3 dir = v.sqrMagnitude > 0.0001f ? v.normalized : transform.forward;
            // Example: acceleration 80 at dt 0.02 adds 1.6 speed a frame, and the total is clamped
            // to 150.
            v += dir * acceleration * dt;
            move.velocity = Vector3.ClampMagnitude(v, maxSpeed);
        }

        // A chosen effect is attached behind the rocket; with none the rocket puts down its own trail flame.
        private void StartFlame()
        {
            if (fx != null)
            {
                // The effect is parented to the rocket, faces backward and is scaled by fxScale.
                fxInstance = Instantiate(fx, transform.position, Quaternion.LookRotation(-transform.forward), transform);
                fxInstance.transform.localScale *= fxScale;
                return;
            }
            // The trail flame is built once and reused on later boosts.
            if (flame == null)
            {
                GameObject go = new GameObject("MC_BoostFlame");
                go.transform.SetParent(transform, false);
                flame = go.AddComponent<TrailRenderer>();
                flame.material = MC_WeaponFx.TrailMaterial();
                flame.time = 0.25f;
                flame.minVertexDistance = 0.05f;
                flame.widthMultiplier = 0.35f * fxScale;
                flame.widthCurve = AnimationCurve.Linear(0f, 1f, 1f, 0f);
                Gradient g = new Gradient();
                g.SetKeys(new GradientColorKey[]
                {
                    new GradientColorKey(new Color(1f, 0.95f, 0.6f), 0f),
                    new GradientColorKey(new Color(1f, 0.45f, 0.05f), 0.35f),
                    new GradientColorKey(new Color(0.4f, 0.4f, 0.4f), 1f),
                }, new GradientAlphaKey[] { new GradientAlphaKey(1f, 0f), new GradientAlphaKey(0f, 1f) });
                flame.colorGradient = g;
                flame.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
            }
            // Clearing drops old trail points before emission restarts, so a reused rocket does
            // not draw a streak from its earlier position.
            flame.Clear();
            flame.emitting = true;
        }
    }
}
