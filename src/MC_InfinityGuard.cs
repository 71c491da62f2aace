/*
 * Keeps a spherical shield, a Field, around each unit for which Guard keeps being called, and uses
 * it to stop enemy projectiles, loose props, beams, blasts and tesla bolts at the shell. Each
 * Guard call refreshes one field's centre, radius and timestamp, then sweeps nearby moving bodies
 * and BulletRain movers into MC_InfinityField.Hold. A field stops counting once Guard has not run
 * for it within Lapse seconds. Install resolves private RaycastTrail fields and attaches Harmony
 * prefixes and a postfix that read the shared fields list to cancel a hit or move the incoming
 * object out to the shell. HoldsShot, BeamEnd, Hang and Repels let ability code test its own paths
 * against the same fields, and Spare records which casters were just stopped.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using HarmonyLib;
using Landfall.TABS;
using Unity.Collections;
using Unity.Jobs;
using UnityEngine;

namespace GarneNo
{
    public static class MC_InfinityGuard
    {
        /// <summary>
        /// Number of Caught effects drawn during fxFrame; Budget resets it when the frame changes.
        /// </summary>
        private static int fxCount;
        /// <summary>
        /// Accessors to private RaycastTrail fields, set by Install. If any lookup fails, all three
        /// are nulled together, and ClearTrail uses them only when all three are set.
        /// </summary>
        private static AccessTools.FieldRef<RaycastTrail, JobHandle> trailJob;
        private static AccessTools.FieldRef<RaycastTrail, NativeArray<RaycastHit>> trailHits;
        private static AccessTools.FieldRef<RaycastTrail, bool> trailDisposed;
        /// <summary>
        /// Seconds a field stays in force after its last Guard call; Any, Live and FieldOf all
        /// compare against it.
        /// </summary>
        private const float Lapse = 0.25f;
        /// <summary>
        /// Time before which PreExplode will not write another debug line, giving one log per 2
        /// seconds at most.
        /// </summary>
        private static float nextBlastLog;
        /// <summary>
        /// How long Hang pins a stopped object in place.
        /// </summary>
        public const float HangTime = 0.8f;
        /// <summary>
        /// Keeps Defend from being added to MC_Hooks.Defences more than once if Install runs again.
        /// </summary>
        private static bool defenceAdded;
        /// <summary>
        /// Unscaled time of the next BulletRain rescan, so the 0.1 s pacing does not follow the
        /// game's time scale.
        /// </summary>
        private static float nextRain;

        /// <summary>
        /// One entry per guarding unit; Guard adds entries and prunes stale ones.
        /// </summary>
        private static readonly List<Field> fields = new List<Field>();
        /// <summary>
        /// Starts at -10 so Any is false before the first Guard call: Time.time + 10 is never under
        /// 0.25.
        /// </summary>
        private static float lastGuard = -10f;
        /// <summary>
        /// Shared overlap buffer for Sweep, so one sweep handles at most 128 colliders.
        /// </summary>
        private static readonly Collider[] buf = new Collider[128];

        /// <summary>
        /// One unit's shield: centre and radius from the last Guard call, the unit's root and team,
        /// and throttling state for effects.
        /// </summary>
        private sealed class Field
        {
            public DataHandler data;
            public Transform root;
            public Vector3 centre;
            public float r;
            public Team team;
            /// <summary>
            /// Time.time of the last Guard call for this unit, used for both the Lapse and the 2 s
            /// pruning checks.
            /// </summary>
            public float seen;
            /// <summary>
            /// Earliest time for the next StandIn, HoldsShot or BeamEnd effect on this field.
            /// </summary>
            public float nextFx;
            /// <summary>
            /// Caster instance ID mapped to the Time.time until which that caster counts as spared;
            /// Repels reads it.
            /// </summary>
            public readonly Dictionary<int, float> spare = new Dictionary<int, float>();
        }

        // Which body a collider drives and what it is never changes, so both are
        // worked out once rather than every frame.
        private sealed class Loose
        {
            public Rigidbody rb;
            public Holdable holdable;
            /// <summary>
            /// Set for colliders without a body and for unit or MoveTransform parts, which Sweep
            /// then ignores.
            /// </summary>
            public bool skip;
            /// <summary>
            /// Only filled for bodies without a Holdable; a Holdable's team comes from its current
            /// holder, read at sweep time.
            /// </summary>
            public bool hasTeam;
            public Team team;
            /// <summary>
            /// Created lazily by Sweep the first time the body qualifies, then reused.
            /// </summary>
            public MC_Shot shot;
            /// <summary>
            /// Frame in which Hold last succeeded, so a body with several colliders is handled once
            /// per frame.
            /// </summary>
            public int frame;
        }

        /// <summary>
        /// Per-collider lookup. Entries are reclassified when the attached body changes, and both
        /// maps are cleared once byCollider passes 3000 entries.
        /// </summary>
        private static readonly Dictionary<Collider, Loose> byCollider =
            MC_BattleReset.Track(new Dictionary<Collider, Loose>());
        /// <summary>
        /// Per-body lookup, so all colliders of one body share a single Loose and its frame mark.
        /// </summary>
        private static readonly Dictionary<Rigidbody, Loose> byBody =
            MC_BattleReset.Track(new Dictionary<Rigidbody, Loose>());
        /// <summary>
        /// Projectile instance ID mapped to the frame it was put back, cleared once it passes 256
        /// entries.
        /// </summary>
        private static readonly Dictionary<int, int> caughtFrame = new Dictionary<int, int>();
        /// <summary>
        /// Frame to which fxCount belongs.
        /// </summary>
        private static int fxFrame = -1;
        /// <summary>
        /// Cached BulletRain movers, refreshed at most every 0.1 s of unscaled time.
        /// </summary>
        private static MoveTransform[] rain = new MoveTransform[0];
        /// <summary>
        /// One MC_Shot per BulletRain mover, reused across frames and dropped wholesale above 400
        /// entries.
        /// </summary>
        private static readonly Dictionary<MoveTransform, MC_Shot> rainShots =
            MC_BattleReset.Track(new Dictionary<MoveTransform, MC_Shot>());

        /// <summary>
        /// True while some Guard call happened in the last 0.25 s and at least one field exists;
        /// every hook exits early on false.
        /// </summary>
        private static bool Any
        {
            get { return Time.time - lastGuard < Lapse && fields.Count > 0; }
        }

        /// <summary>
        /// Decides whether ability paths are stopped: BeamEnd, Repels and HoldsShot with ability
        /// set; the flag comes from MC_CombatHooks.On.
        /// </summary>
        internal static bool BlocksAbilities
        {
            get { return MC_CombatHooks.On(MC_CombatHooks.InfinityBlocksAbilities, true); }
        }

        public static bool Active { get { return Any; } }

        /// <summary>
        /// Must be called every frame or so for each shielded unit. The reverse loop lets RemoveAt
        /// drop stale entries, those with no data or unseen for over 2 s, without skipping any. The
        /// owner's own entry is matched first and so is never pruned. Both sweeps sit in one try,
        /// so a failure is only logged and the field stays updated.
        /// </summary>
        public static void Guard(DataHandler owner, Vector3 centre, float r)
        {
            if (owner == null || owner.unit == null) return;
            Field f = null;
            for (int i = fields.Count - 1; i >= 0; i--)
            {
                Field x = fields[i];
                if (x.data == owner) f = x;
                else if (x.data == null || Time.time - x.seen > 2f) fields.RemoveAt(i);
            }
            if (f == null)
            {
                f = new Field { data = owner };
                fields.Add(f);
            }
            f.root = owner.transform.root;
            f.centre = centre;
            // A radius under 1.2 is raised, e.g. Guard(owner, c, 0.5f) stores r = 1.2.
            f.r = Mathf.Max(1.2f, r);
            f.team = owner.team;
            f.seen = Time.time;
            // Refreshing lastGuard here is what keeps Any true for the next 0.25 s.
            lastGuard = Time.time;
            try
            {
                RainSweep(f);
                Sweep(f);
            }
            catch (Exception e)
            {
                MC_Log.Info("UC++ : Infinity prop sweep failed: " + e.Message);
            }
        }

        /// <summary>
        /// Returns the first live field whose unit root matches, or null; expired fields are
        /// skipped even though they remain in the list.
        /// </summary>
        private static Field FieldOf(Transform root)
        {
            if (root == null) return null;
            for (int i = 0; i < fields.Count; i++)
            {
                Field f = fields[i];
                if (f.root == root && f.data != null && !f.data.Dead && Time.time - f.seen < Lapse)
                    return f;
            }
            return null;
        }

        /// <summary>
        /// Team is taken from a Holdable's holder first, then any TeamHolder above the object, then
        /// a Unit on the root. On false, team is left as Red and means nothing.
        /// </summary>
        internal static bool TeamOf(GameObject go, out Team team)
        {
            team = Team.Red;
            if (go == null) return false;
            Holdable h = go.GetComponentInParent<Holdable>();
            if (h != null && h.holderData != null) { team = h.holderData.team; return true; }
            TeamHolder th = go.GetComponentInParent<TeamHolder>();
            if (th != null) { team = th.team; return true; }
            Unit u = go.transform.root.GetComponent<Unit>();
            if (u != null) { team = u.Team; return true; }
            return false;
        }

        /// <summary>
        /// A Holdable counts as loose only while not held; anything else counts as loose only when
        /// its root has no Unit.
        /// </summary>
        private static bool IsLoose(GameObject go)
        {
            if (go == null) return false;
            Holdable h = go.GetComponentInParent<Holdable>();
            if (h != null) return !h.held;
            return go.transform.root.GetComponent<Unit>() == null;
        }

        /// <summary>
        /// Pulls enemy and teamless BulletRain movers into the field, since those move by
        /// MoveTransform rather than by physics.
        /// </summary>
        private static void RainSweep(Field f)
        {
            if (Time.unscaledTime >= nextRain)
            {
                nextRain = Time.unscaledTime + 0.1f;
                List<MoveTransform> found = new List<MoveTransform>();
                // FindObjectsOfType scans the whole scene, which is why the result is cached
                // between rescans.
                foreach (MoveTransform m in UnityEngine.Object.FindObjectsOfType<MoveTransform>())
                {
                    if (m != null && m.name.IndexOf("BulletRain", StringComparison.OrdinalIgnoreCase) >= 0)
                        found.Add(m);
                }
                rain = found.ToArray();
            }
            foreach (MoveTransform m in rain)
            {
                if (m == null || !m.isActiveAndEnabled) continue;
                Team t;
                // Movers on the field's own team pass, while teamless ones are held.
                if (TeamOf(m.gameObject, out t) && t == f.team) continue;
                MC_Shot s;
                if (!rainShots.TryGetValue(m, out s))
                {
                    s = new MC_Shot(m);
                    rainShots[m] = s;
                }
                if (s.Alive) MC_InfinityField.Hold(s, f.centre, f.r, 2.5f, true);
            }
            // The cache is wiped rather than trimmed; surviving movers get fresh MC_Shot objects
            // on the next call.
            if (rainShots.Count > 400) rainShots.Clear();
        }

        /// <summary>
        /// Catches physics bodies near the shell that are flying at the unit and hands them to
        /// MC_InfinityField.Hold.
        /// </summary>
        private static void Sweep(Field f)
        {
            int mask = MC_Shot.MapMask;
            // Inverts MapMask so map geometry is excluded, but keeps -1 (all layers) as it is,
            // since ~(-1) would be 0 and match nothing.
            mask = mask == -1 ? -1 : ~mask;
            // Searches 2.5 past the radius so bodies are caught before reaching the shell.
            int n = Physics.OverlapSphereNonAlloc(f.centre, f.r + 2.5f, buf, mask, QueryTriggerInteraction.Ignore);
            int frame = Time.frameCount;
            for (int i = 0; i < n; i++)
            {
                Collider col = buf[i];
                // The slot is cleared at once, so the static buffer keeps no references to
                // colliders after the sweep.
                buf[i] = null;
                if (col == null) continue;
                Loose l;
                // A collider moved to another body, or never seen, is classified again.
                if (!byCollider.TryGetValue(col, out l) || l.rb != col.attachedRigidbody)
                {
                    l = Classify(col);
                    byCollider[col] = l;
                }
                if (l.skip || l.frame == frame) continue;
                Rigidbody rb = l.rb;
                if (rb == null || rb.isKinematic || !rb.gameObject.activeInHierarchy) continue;
                if (l.holdable != null && l.holdable.held) continue;
                // Bodies already held this frame through another path are left alone.
                if (MC_InfinityField.BodyHeldThisFrame(rb)) continue;
                bool hasTeam = l.hasTeam;
                Team team = l.team;
                // A Holdable's team is read live because its holder can change after
                // classification.
                if (l.holdable != null && l.holdable.holderData != null)
                {
                    hasTeam = true;
                    team = l.holdable.holderData.team;
                }
                if (hasTeam && team == f.team) continue;
                if (l.shot == null) l.shot = new MC_Shot(rb.gameObject, new Rigidbody[] { rb });
                // A body already in the field is held until it settles. A new one must be moving
                // at 4 m/s or more toward the centre, e.g. velocity (3,0,0) gives 9 < 16 and is
                // ignored.
                if (MC_InfinityField.IsHeld(rb.gameObject))
                {
                    if (MC_InfinityField.Settled(l.shot)) continue;
                }
                else
                {
                    Vector3 v = rb.velocity;
                    if (v.sqrMagnitude < 16f || Vector3.Dot(v, f.centre - rb.position) <= 0f) continue;
                }
                // The frame mark is set only if Hold accepts the body, so a refused body is tried
                // again by its other colliders.
                if (MC_InfinityField.Hold(l.shot, f.centre, f.r, 2.5f, false)) l.frame = frame;
            }
            if (byCollider.Count > 3000)
            {
                byCollider.Clear();
                byBody.Clear();
            }
        }

        /// <summary>
        /// Builds or reuses the per-body classification. Unit parts and MoveTransform-driven
        /// objects without a Holdable are marked skip; a teamless body gets hasTeam false and is
        /// treated as an enemy.
        /// </summary>
        private static Loose Classify(Collider c)
        {
            Rigidbody rb = c.attachedRigidbody;
            if (rb == null) return new Loose { skip = true };
            Loose l;
            if (byBody.TryGetValue(rb, out l)) return l;
            l = new Loose { rb = rb };
            l.holdable = rb.GetComponentInParent<Holdable>();
            if (l.holdable == null
                && (rb.transform.root.GetComponent<Unit>() != null || rb.GetComponentInParent<MoveTransform>() != null))
                l.skip = true;
            else if (l.holdable == null)
                l.hasTeam = TeamOf(rb.gameObject, out l.team);
            byBody[rb] = l;
            return l;
        }

        /// <summary>
        /// Draws the flash where something was stopped, limited to four per frame by Budget.
        /// </summary>
        internal static void Caught(Vector3 at, Vector3 outward, float size)
        {
            if (!Budget()) return;
            try
            {
                // If the styled effect throws, control falls through to the plain glow and ring
                // below.
                if (MC_FxStyle.IsCel(MC_FxStyle.Family.Jujutsu))
                {
                    MC_FxStyle.Impact(at, MC_InfinityField.Tint, size * 0.6f, outward, MC_FxStyle.Family.Jujutsu);
                    return;
                }
            }
            catch (Exception) { }
            MC_FxPlus.Glow(at, MC_InfinityField.Tint, size, 0.35f, false);
            MC_FxRework.Ring(at, outward, new Color(0.75f, 0.9f, 1f, 0.45f), 0.08f, size * 1.6f, 0.3f);
        }

        /// <summary>
        /// Shows a stop effect on the shell toward `from`, at most once per 0.1 s per field.
        /// </summary>
        private static void StandIn(Field f, Vector3 from)
        {
            if (Time.time < f.nextFx) return;
            f.nextFx = Time.time + 0.1f;
            Vector3 o = from - f.centre;
            // A source at the centre itself has no direction, so the effect goes straight up.
            o = o.sqrMagnitude > 0.0001f ? o.normalized : Vector3.up;
            // Places the effect 35% of the way from the inner radius to r, i.e. Inner(r) + 0.35 *
            // (r - Inner(r)).
            Vector3 p = f.centre + o * Mathf.Lerp(MC_InfinityField.Inner(f.r), f.r, 0.35f);
            Color spark = new Color(1f, 0.95f, 0.8f, 0.9f);
            try
            {
                if (MC_FxStyle.IsCel(MC_FxStyle.Family.Jujutsu))
                {
                    MC_FxStyle.Impact(p, spark, 0.3f, o, MC_FxStyle.Family.Jujutsu);
                    MC_FxPlus.Glow(p, spark, 0.14f, 1.2f, true);
                    return;
                }
            }
            catch (Exception) { }
            MC_FxPlus.Glow(p, spark, 0.18f, 1.2f, true);
            MC_FxPlus.Glow(p, MC_InfinityField.Tint, 0.45f, 0.5f, false);
            MC_FxRework.Ring(p, o, new Color(0.75f, 0.9f, 1f, 0.45f), 0.05f, 0.6f, 0.3f);
        }

        /// <summary>
        /// Counts calls within the current frame; the first four return true and the fifth returns
        /// false until the frame number changes.
        /// </summary>
        private static bool Budget()
        {
            if (fxFrame != Time.frameCount)
            {
                fxFrame = Time.frameCount;
                fxCount = 0;
            }
            return ++fxCount <= 4;
        }

        /// <summary>
        /// Resets a projectile's RaycastTrail. When the reflected fields are available, its first
        /// stored hit is blanked first.
        /// </summary>
        internal static void ClearTrail(GameObject go)
        {
            if (go == null) return;
            RaycastTrail t = go.GetComponent<RaycastTrail>();
            if (t == null) return;
            try
            {
                if (trailHits != null && trailJob != null && trailDisposed != null && !trailDisposed(t))
                {
                    // The pending raycast job is completed before the NativeArray is written,
                    // because Unity's job safety checks reject writes to an array a running job
                    // uses.
                    trailJob(t).Complete();
                    NativeArray<RaycastHit> hits = trailHits(t);
                    if (hits.IsCreated && hits.Length > 0) hits[0] = default(RaycastHit);
                }
            }
            catch (Exception) { }
            // Reset runs even if the native clearing was skipped or threw.
            t.Reset();
        }

        /// <summary>
        /// Moves a projectile back to the shell along its incoming path and slows it to 2 m/s at
        /// most. It returns false, doing nothing but a StandIn, for objects it cannot move: no
        /// MoveTransform and either no body, a kinematic body, a RayCaster or a Holdable.
        /// </summary>
        private static bool PutBack(ProjectileHit ph, Field f, Vector3 point)
        {
            MoveTransform mt = ph.GetComponent<MoveTransform>();
            Rigidbody rb = mt == null ? ph.GetComponent<Rigidbody>() : null;
            if (mt == null
                && (rb == null || rb.isKinematic || ph.GetComponent<RayCaster>() != null
                    || ph.GetComponentInParent<Holdable>() != null))
            {
                StandIn(f, ph.transform.position);
                return false;
            }
            Vector3 vel = mt != null ? mt.velocity : rb.velocity;
            // A near-still projectile has no usable direction, so it is treated as heading at the
            // centre.
            Vector3 dir = vel.sqrMagnitude > 0.01f ? vel.normalized : (f.centre - ph.transform.position).normalized;
            float rad = Mathf.Lerp(MC_InfinityField.Inner(f.r), f.r, 0.6f);
            // Solves |point - dir*s - centre| = rad and uses the larger root, the point where the
            // path entered the sphere. Example: centre at origin, rad 2, point (0,0,1), dir
            // (0,0,1) gives b = 1, disc = 4, s = 3, at = (0,0,-2). If the path misses, the
            // projectile is placed radially from the centre instead.
            Vector3 g = point - f.centre;
            float b = Vector3.Dot(dir, g);
            float disc = b * b - (g.sqrMagnitude - rad * rad);
            Vector3 at = disc >= 0f
                ? point - dir * (b + Mathf.Sqrt(disc))
                : f.centre + (g.sqrMagnitude > 0.0001f ? g.normalized : -dir) * rad;
            ph.transform.position = at;
            // Speed is capped at 2, and a MoveTransform keeps at least 0.05 so its velocity is
            // never exactly zero.
            float speed = Mathf.Min(vel.magnitude, 2f);
            if (mt != null)
            {
                mt.velocity = dir * Mathf.Max(0.05f, speed);
            }
            else
            {
                rb.position = at;
                rb.velocity = dir * speed;
            }
            ClearTrail(ph.gameObject);
            Caught(at, (at - f.centre).normalized, 0.35f);
            return true;
        }

        /// <summary>
        /// Stop radius halfway between the inner radius and r, but never under reach + 1, e.g.
        /// reach 0.6 gives at least 1.6.
        /// </summary>
        private static float StopRadius(Field f, float reach)
        {
            return Mathf.Max(Mathf.Lerp(MC_InfinityField.Inner(f.r), f.r, 0.5f), reach + 1f);
        }

        /// <summary>
        /// A field counts only while its unit lives and Guard ran within Lapse seconds.
        /// </summary>
        private static bool Live(Field f)
        {
            return f.data != null && !f.data.Dead && Time.time - f.seen < Lapse;
        }

        /// <summary>
        /// Friendly shots pass. An enemy caster passes while it has an entry in
        /// MC_CombatHooks.amplified whose Key, an end time, is still ahead; the Value is not read.
        /// </summary>
        private static bool Pierces(Field f, Team team, Unit caster)
        {
            if (team == f.team) return true;
            KeyValuePair<float, float> amp;
            return caster != null && MC_CombatHooks.amplified.TryGetValue(caster, out amp) && Time.time < amp.Key;
        }

        /// <summary>
        /// Marks the caster as spared for 0.5 s; the map is emptied once it exceeds 64 entries.
        /// </summary>
        private static void Spare(Field f, Unit caster)
        {
            if (caster == null) return;
            if (f.spare.Count > 64) f.spare.Clear();
            f.spare[caster.GetInstanceID()] = Time.time + 0.5f;
        }

        /// <summary>
        /// Finds where the step from `from` to `to` first meets the sphere of radius R. A step
        /// starting inside, with 0.02 slack, counts only when it stays inside and does not move
        /// outward, and then p is pushed to the surface in the direction of `to`.
        /// </summary>
        private static bool Entry(Vector3 from, Vector3 to, Vector3 centre, float R, out Vector3 p)
        {
            p = to;
            float d0 = (from - centre).magnitude;
            float d1 = (to - centre).magnitude;
            if (d0 <= R + 0.02f)
            {
                if (d1 >= R || d1 > d0 + 0.0001f) return false;
                p = centre + (d1 > 0.001f ? (to - centre) / d1 : Vector3.up) * R;
                return true;
            }
            Vector3 dir = to - from;
            float len = dir.magnitude;
            if (len < 0.0001f) return false;
            dir /= len;
            Vector3 h = centre - from;
            float b = Vector3.Dot(h, dir);
            float disc = b * b - (h.sqrMagnitude - R * R);
            if (disc < 0f) return false;
            // The nearer root along the segment is used, and only when it lies within the step.
            // Example: from (0,0,-5), to origin, R 2 gives b = 5, disc = 4, t = 3, p = (0,0,-2).
            float t = b - Mathf.Sqrt(disc);
            if (t < 0f || t > len) return false;
            p = from + dir * t;
            return true;
        }

        /// <summary>
        /// Tests one frame's move of a shot from prev to at against every live enemy field. The
        /// first field in list order that catches it clamps `at` to the entry point and returns
        /// true. Effects are limited to one per 0.15 s per field.
        /// </summary>
        public static bool HoldsShot(Vector3 prev, ref Vector3 at, Team team, Unit caster,
            float reach = 0.6f, bool ability = false)
        {
            if (!Any || (ability && !BlocksAbilities)) return false;
            for (int i = 0; i < fields.Count; i++)
            {
                Field f = fields[i];
                if (!Live(f) || Pierces(f, team, caster)) continue;
                float r = StopRadius(f, reach);
                Vector3 p;
                if (Entry(prev, at, f.centre, r, out p))
                {
                    at = p;
                    Spare(f, caster);
                    if (Time.time >= f.nextFx)
                    {
                        f.nextFx = Time.time + 0.15f;
                        Caught(p, (p - f.centre).normalized, Mathf.Clamp(reach, 0.35f, 2f));
                    }
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Shortens a beam to its nearest entry into any enemy field, or returns end unchanged.
        /// </summary>
        public static Vector3 BeamEnd(Vector3 from, Vector3 end, Team team, Unit caster, float halfWidth)
        {
            if (!Any || !BlocksAbilities) return end;
            float best = float.MaxValue;
            Vector3 hit = end;
            Field hitField = null;
            for (int i = 0; i < fields.Count; i++)
            {
                Field f = fields[i];
                if (!Live(f) || Pierces(f, team, caster)) continue;
                float r = StopRadius(f, halfWidth);
                Vector3 p;
                // A beam that starts inside a stop sphere is not cut by that field.
                if (!((from - f.centre).magnitude <= r + 0.02f) && Entry(from, end, f.centre, r, out p))
                {
                    float d = (p - from).sqrMagnitude;
                    if (d < best)
                    {
                        best = d;
                        hit = p;
                        hitField = f;
                    }
                }
            }
            if (hitField != null)
            {
                Spare(hitField, caster);
                if (Time.time >= hitField.nextFx)
                {
                    hitField.nextFx = Time.time + 0.1f;
                    Caught(hit, (hit - hitField.centre).normalized, Mathf.Clamp(halfWidth * 1.5f, 0.4f, 2f));
                }
            }
            return hit;
        }

        /// <summary>
        /// Coroutine that pins a stopped object near `at` for HangTime with a small sine wobble.
        /// Each frame it re-spares the caster for fields within the stop radius plus 0.3, so the
        /// 0.5 s spare never lapses during the hang.
        /// </summary>
        public static IEnumerator Hang(Transform t, Vector3 at, Team team, Unit caster, float reach = 0.6f)
        {
            float end = Time.time + HangTime;
            Vector3 drift = UnityEngine.Random.insideUnitSphere * 0.05f;
            while (t != null && Time.time < end)
            {
                t.position = at + drift * Mathf.Sin(Time.time * 9f);
                for (int i = 0; i < fields.Count; i++)
                {
                    Field f = fields[i];
                    if (!Live(f) || Pierces(f, team, caster)) continue;
                    if ((at - f.centre).magnitude <= StopRadius(f, reach) + 0.3f) Spare(f, caster);
                }
                yield return null;
            }
        }

        /// <summary>
        /// Gives the shell of the unit at root when the caster cannot pierce it.
        /// </summary>
        internal static bool ShellOf(Transform root, Unit caster,
            out Vector3 centre, out float r)
        {
            centre = Vector3.zero; r = 0f;
            if (!Any) return false;
            Field f = FieldOf(root);
            if (f == null) return false;
            // With no caster, the attacker is assumed to be on the side opposite the field, so
            // Pierces is false and the shell is reported.
            Team team = caster != null ? caster.Team
                : (f.team == Team.Red ? Team.Blue : Team.Red);
            if (Pierces(f, team, caster)) return false;
            centre = f.centre; r = f.r;
            return true;
        }

        internal static void ShowStop(Transform root, Vector3 from)
        {
            Field f = FieldOf(root);
            if (f != null) StandIn(f, from);
        }

        /// <summary>
        /// Nearest living unit whose main rig lies strictly within 2.5 m of p (6.25 is 2.5
        /// squared), or null.
        /// </summary>
        public static Unit UnitAt(Vector3 p)
        {
            Unit best = null; float d0 = 6.25f;
            foreach (DataHandler d in MC_PFx.Units())
            {
                if (d == null || d.Dead || d.mainRig == null || d.unit == null) continue;
                float z = (d.mainRig.position - p).sqrMagnitude;
                if (z < d0) { d0 = z; best = d.unit; }
            }
            return best;
        }

        /// <summary>
        /// Coroutine that follows a thrown unit for the given seconds and stops its whole body once
        /// a frame's movement enters an enemy field. Each step is tested like a non-ability shot
        /// with reach 1.2.
        /// </summary>
        public static System.Collections.IEnumerator WatchThrown(DataHandler d,
            float seconds, Team team, Unit caster)
        {
            float end = Time.time + seconds;
            Vector3 last = d != null && d.mainRig != null ? d.mainRig.position
                : Vector3.zero;
            while (Time.time < end && d != null && d.mainRig != null && !d.Dead)
            {
                Vector3 c = d.mainRig.position;
                // HoldsShot clamps only the local copy c; the body is not moved, just halted by
                // StopBody.
                if (HoldsShot(last, ref c, team, caster, 1.2f, false)) StopBody(d);
                last = d.mainRig.position;
                yield return null;
            }
        }

        /// <summary>
        /// Zeroes linear velocity and keeps 20% of angular velocity on every non-kinematic rig of
        /// the unit.
        /// </summary>
        public static void StopBody(DataHandler d)
        {
            if (d == null || d.allRigs == null || d.allRigs.AllRigs == null) return;
            foreach (Rigidbody rb in d.allRigs.AllRigs)
            {
                if (rb == null || rb.isKinematic) continue;
                rb.velocity = Vector3.zero;
                rb.angularVelocity = rb.angularVelocity * 0.2f;
            }
        }

        /// <summary>
        /// Decides whether a caster's effect on a shielded victim is blocked, showing a StandIn
        /// when it is.
        /// </summary>
        public static bool Repels(DataHandler victim, Unit caster)
        {
            if (!Any || !BlocksAbilities || victim == null || caster == null) return false;
            Field f = FieldOf(victim.transform.root);
            if (f == null || caster.data == null || Pierces(f, caster.Team, caster))
                return false;
            Vector3 src = caster.data.mainRig != null ? caster.data.mainRig.position
                : caster.transform.position;
            float w;
            // A caster within r + 1 of the centre is let through unless it was spared in the last
            // 0.5 s; a caster farther out is always repelled.
            if (!(f.spare.TryGetValue(caster.GetInstanceID(), out w) && Time.time < w)
                && (src - f.centre).magnitude <= f.r + 1f)
                return false;
            StandIn(f, src);
            return true;
        }

        /// <summary>
        /// Registered in MC_Hooks.Defences; it acts only on kinds 1 and 2 and leaves damage itself
        /// untouched.
        /// </summary>
        private static bool Defend(DataHandler victim, ref float damage, Unit damager, int kind)
        {
            if ((kind != 1 && kind != 2) || !Any) return false;
            try { return Repels(victim, damager); } catch (Exception) { return false; }
        }

        /// <summary>
        /// Resolves RaycastTrail's private fields by name and patches the five hooks, each guarded
        /// on its own.
        /// </summary>
        internal static void Install(Harmony h)
        {
            try
            {
                trailJob = AccessTools.FieldRefAccess<RaycastTrail, JobHandle>("jobHandle");
                trailHits = AccessTools.FieldRefAccess<RaycastTrail, NativeArray<RaycastHit>>("raycastHits");
                trailDisposed = AccessTools.FieldRefAccess<RaycastTrail, bool>("nativeArraysDisposed");
            }
            catch (Exception e)
            {
                trailJob = null; trailHits = null; trailDisposed = null;
                Debug.LogWarning("UC++ : Infinity cannot clear raycast trails: " + e.Message);
            }
            Patch(h, typeof(ProjectileHit), "Hit", "PreHit", null);
            Patch(h, typeof(CollisionWeapon), "OnCollisionEnter", "PreWeaponHit", null);
            Patch(h, typeof(CollisionDamage), "OnCollisionEnter", "PreImpact", null);
            Patch(h, typeof(Explosion), "Explode", "PreExplode", "PostExplode");
            Patch(h, typeof(TeslaCannon), "PlayEffect", "PreTesla", null);
            if (!defenceAdded)
            {
                defenceAdded = true;
                MC_Hooks.Defences.Add(Defend);
            }
        }

        /// <summary>
        /// Patches a method with prefix and postfix methods of this class given by name. A missing
        /// target or a Harmony error is logged, and the other patches still go ahead.
        /// </summary>
        private static void Patch(Harmony h, Type type, string method, string pre, string post)
        {
            try
            {
                MethodInfo m = AccessTools.Method(type, method);
                if (m == null) { Debug.LogWarning("UC++ : Infinity hook missing: " + type.Name + "." + method); return; }
                h.Patch(m,
                    pre != null ? new HarmonyMethod(typeof(MC_InfinityGuard), pre) : null,
                    post != null ? new HarmonyMethod(typeof(MC_InfinityGuard), post) : null);
            }
            catch (Exception e)
            {
                Debug.LogWarning("UC++ : Infinity hook " + type.Name + "." + method + " failed: " + e.Message);
            }
        }

        // An enemy projectile hitting a shielded unit is put back outside the shell
        // instead of becoming a hit.
        private static bool PreHit(ProjectileHit __instance, RaycastHit sentHit)
        {
            // Returning true lets the original Hit run, and returning false cancels it.
            if (!Any || __instance == null || sentHit.transform == null) return true;
            try
            {
                // Caught once per frame only.
                int pid = __instance.gameObject.GetInstanceID();
                int done;
                // A second Hit on the same projectile in the same frame is cancelled outright.
                if (caughtFrame.TryGetValue(pid, out done) && done == Time.frameCount)
                    return false;
                Transform root = sentHit.transform.root;
                // A projectile the field is already holding never hits a unit.
                if (root.GetComponent<Unit>() != null && MC_InfinityField.IsHeld(__instance.gameObject))
                { return false; }
                Field f = FieldOf(root);
                if (f == null) return true;
                Team pt;
                if (TeamOf(__instance.gameObject, out pt) && pt == f.team) return true;
                // The hit is cancelled even when PutBack fails, but only a real put-back is
                // recorded in caughtFrame.
                if (PutBack(__instance, f, sentHit.point))
                {
                    if (caughtFrame.Count > 256) caughtFrame.Clear();
                    caughtFrame[pid] = Time.frameCount;
                }
                return false;
            }
            catch (Exception e) { MC_PatchGuard.Fail("MC_InfinityGuard.PreHit", e); return true; }
        }

        // A loose enemy weapon touching a shielded unit does no damage and is pushed
        // gently away from the shell's centre.
        private static bool PreWeaponHit(CollisionWeapon __instance, Collision collision)
        {
            // Here the shielded unit is the one that was struck, found from the colliding
            // rigidbody's root.
            if (!Any || __instance == null || collision == null || collision.rigidbody == null) return true;
            try
            {
                Field f = FieldOf(collision.rigidbody.transform.root);
                if (f == null || !IsLoose(__instance.gameObject)) return true;
                Team t;
                if (TeamOf(__instance.gameObject, out t) && t == f.team) return true;
                Rigidbody bg = __instance.GetComponentInParent<Rigidbody>();
                if (bg != null && !bg.isKinematic)
                {
                    Vector3 o = bg.position - f.centre;
                    o = o.sqrMagnitude > 0.0001f ? o.normalized : Vector3.up;
                    // Sends the weapon away from the centre at 1.5 m/s and keeps 30% of its spin.
                    bg.velocity = o * 1.5f;
                    bg.angularVelocity *= 0.3f;
                }
                return false;
            }
            catch (Exception e) { MC_PatchGuard.Fail("MC_InfinityGuard.PreWeaponHit", e); return true; }
        }

        // Stops a loose enemy body damaging a unit inside the infinity field.
        private static bool PreImpact(CollisionDamage __instance, Collision collision)
        {
            if (!Any || __instance == null || collision == null || collision.rigidbody == null) return true;
            try
            {
                Transform roo = __instance.transform.root;
                Field f = FieldOf(roo);
                // The field belongs to the unit carrying this CollisionDamage; its own parts and
                // bodies that are not loose pass untouched.
                if (f == null || collision.rigidbody.transform.root == roo
                    || !IsLoose(collision.rigidbody.gameObject)) return true;
                // The original runs only for a body on the field's team, so teamless bodies are
                // blocked too.
                Team t; return TeamOf(collision.rigidbody.gameObject, out t) && t == f.team;
            }
            catch (Exception e) { MC_PatchGuard.Fail("MC_InfinityGuard.PreImpact", e); return true; }
        }

        /// <summary>
        /// Adds each threatened shielded unit's rigs to the blast's protectedRigs and counts them
        /// in __state, so PostExplode can remove them again.
        /// </summary>
        private static void PreExplode(Explosion __instance, ref int __state)
        {
            __state = 0;
            if (!Any || __instance == null) return;
            try
            {
                Vector3 at = __instance.transform.position;
                Team team;
                bool hasTeam = TeamOf(__instance.gameObject, out team);
                TeamHolder th = __instance.GetComponentInParent<TeamHolder>();
                GameObject spawner = th != null ? th.spawner : null;
                for (int i = 0; i < fields.Count; i++)
                {
                    Field f = fields[i];
                    if (!Live(f)) continue;
                    if (hasTeam && team == f.team) continue;
                    float dist = (at - f.centre).magnitude;
                    if (dist > __instance.radius + 3f) continue;
                    // A blast less than 0.9 m from the centre that comes from a unit body whose
                    // spawner is not far away is not blocked; fromFar needs the spawner more than
                    // r + 0.5 from the centre.
                    bool fromFar = spawner != null && (spawner.transform.position - f.centre).magnitude > f.r + 0.5f;
                    bool ownBody = __instance.transform.root.GetComponent<Unit>() != null;
                    if (dist < 0.9f && !fromFar && ownBody) continue;
                    if (MC_Debug.On && Time.time > nextBlastLog)
                    {
                        nextBlastLog = Time.time + 2f;
                        Debug.Log("UC++ : Infinity stopped a blast from " + __instance.transform.root.name
                            + " (" + __instance.name + ") at " + dist.ToString("0.0") + " m, from far: "
                            + fromFar.ToString() + ", own body: " + ownBody.ToString());
                    }
                    // A field whose unit has no rig list is skipped, and such a unit gets no
                    // StandIn.
                    Rigidbody[] rigs = f.data.allRigs != null ? f.data.allRigs.AllRigs : null;
                    if (rigs == null) continue;
                    foreach (Rigidbody rb in rigs)
                    {
                        if (rb == null) continue;
                        __instance.protectedRigs.Add(rb);
                        __state++;
                    }
                    StandIn(f, at);
                    // A BulletRain blast that is not part of a unit is shifted out to the shell
                    // when over 0.2 m from it (0.04 is 0.2 squared).
                    if (!ownBody && __instance.transform.root.name.IndexOf("BulletRain", StringComparison.OrdinalIgnoreCase) >= 0)
                    {
                        Vector3 o = at - f.centre;
                        o = o.sqrMagnitude > 0.01f ? o.normalized : Vector3.up;
                        Vector3 skin = f.centre + o * f.r;
                        if ((skin - at).sqrMagnitude > 0.04f)
                        {
                            __instance.transform.root.position += skin - at;
                            at = skin;
                        }
                        Caught(skin, o, 0.8f);
                    }
                }
            }
            catch (Exception e) { MC_PatchGuard.Fail("MC_InfinityGuard.PreExplode", e); }
        }

        /// <summary>
        /// Removes the rigs the prefix appended by taking __state entries off the end of
        /// protectedRigs. Min keeps the range inside the list if it has shrunk.
        /// </summary>
        private static void PostExplode(Explosion __instance, int __state)
        {
            if (__state <= 0 || __instance == null || __instance.protectedRigs == null) return;
            try
            {
                List<Rigidbody> rigs = __instance.protectedRigs;
                int n = Mathf.Min(__state, rigs.Count);
                rigs.RemoveRange(rigs.Count - n, n);
            }
            catch (Exception e) { MC_PatchGuard.Fail("MC_InfinityGuard.PostExplode", e); }
        }

        /// <summary>
        /// Redirects a tesla bolt aimed at a shielded enemy so it ends on the shell instead of at
        /// the target.
        /// </summary>
        private static void PreTesla(ref Transform TargetPos, Transform shootPos, GameObject spawner)
        {
            if (!Any || TargetPos == null) return;
            try
            {
                Field f = FieldOf(TargetPos.root);
                Team t;
                // A spawner on the field's team keeps its original target.
                if (f == null || (spawner != null && TeamOf(spawner, out t) && t == f.team)) return;
                Vector3 src = shootPos != null ? shootPos.position : f.centre + Vector3.up * 5f;
                Vector3 o = src - f.centre;
                o = o.sqrMagnitude > 0.0001f ? o.normalized : Vector3.up;
                // A temporary end point 60% of the way from the inner radius to r on the side
                // facing the source, destroyed after 4 s.
                GameObject stop = new GameObject("MC_InfinityBoltEnd");
                stop.transform.position = f.centre + o * Mathf.Lerp(MC_InfinityField.Inner(f.r), f.r, 0.6f);
                UnityEngine.Object.Destroy(stop, 4f);
                TargetPos = stop.transform;
                StandIn(f, src);
            }
            catch (Exception e) { MC_PatchGuard.Fail("MC_InfinityGuard.PreTesla", e); }
        }
    }
}
