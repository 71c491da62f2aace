/*
 * Drives impact effects for units thrown at speed. OnImpulse and UltLaunch attach an MC_FlyWatch
 * through Watch; each physics step the watch checks for high speed and sudden stops and calls back
 * into Bowl, Break and Hit. Those methods spray dust through Puff, place marks, and damage or
 * shove what was struck. Break and TakeProp free fixed map objects and record each one in moved
 * and movedSet, so Restore can reset parent, pose, kinematic state and mesh convexity and remove
 * any body added. Both share the MaxMoved cap of 40. The live set tracks active watches, capped at
 * 48 in Watch, and Restore destroys them all.
 */
using System;
using System.Collections.Generic;
using Landfall.TABS;
using UnityEngine;

namespace GarneNo
{
    // Impact puffs and bowling. Whoever takes a hard impulse while moving fast
    // puffs dust and scatters whoever is standing in the way.
    public static class MC_Impact
    {
        /// <summary>
        /// Filled and emptied by MC_FlyWatch's OnEnable and OnDisable, so it counts the watches
        /// currently enabled.
        /// </summary>
        internal static readonly HashSet<MC_FlyWatch> live = new HashSet<MC_FlyWatch>();

        /// <summary>
        /// A trailing watch leaves dust above this speed; bowling, wall breaks and impacts use
        /// their own thresholds.
        /// </summary>
        internal const float FlySpeed = 9f;

        /// <summary>
        /// One shared particle system, built on the first Puff and reused for all dust.
        /// </summary>
        static ParticleSystem dust;

        /// <summary>
        /// Gates OnImpulse only; UltLaunch tests its own flag, and each effect checks its flag
        /// again where it runs.
        /// </summary>
        internal static bool AnyOn
        {
            get
            {
                return MC_FrameCfg.ImpactDustOn || MC_FrameCfg.ImpactMarksOn
                    || MC_FrameCfg.ImpactHitUnitsOn || MC_FrameCfg.ImpactPropsOn
                    || MC_FrameCfg.UltLaunchOn;
            }
        }

        // Called after the take applied. Only a real impulse counts, and only
        // with an effect on.
        public static void OnImpulse(DataHandler d, Vector3 velocityChange)
        {
            // Comparing the squared magnitude against 49 avoids a square root: a velocity change
            // of 6 is ignored, while 8 starts a 2.5 second watch without a trail.
            if (d == null || velocityChange.sqrMagnitude < 7f * 7f || !AnyOn) return;
            Watch(d, 2.5f, false);
        }

        // Starts or extends the watch on a unit; with a trail it leaves dust
        // while it stays fast.
        public static MC_FlyWatch Watch(DataHandler d, float seconds, bool trail)
        {
            if (d == null || d.mainRig == null) return null;
            // A unit keeps at most one watch, and repeat calls reuse it.
            var w = d.GetComponent<MC_FlyWatch>();
            if (w == null)
            {
                // The cap of 48 only blocks new watches; existing ones can still be extended
                // below.
                if (live.Count >= 48) return null;
                w = d.gameObject.AddComponent<MC_FlyWatch>();
                w.d = d;
            }
            // Max keeps the later end, so a shorter call never cuts a watch short: until 10 with
            // Time.time 6 and seconds 2.5 stays 10.
            w.until = Mathf.Max(w.until, Time.time + seconds);
            // Once a trail is on, later calls without one leave it on.
            w.trail |= trail;
            return w;
        }

        // An UltLaunch throws the unit up and out and dust follows it from
        // takeoff.
        public static void UltLaunch(DataHandler victim, Vector3 dir, float damage)
        {
            if (!MC_FrameCfg.UltLaunchOn || victim == null || victim.mainRig == null ||
                victim.allRigs == null || victim.allRigs.AllRigs == null) return;
            dir = MC_UnitOps.Flat(dir);
            // Damage 0 gives k 0 and a push of dir times 26 plus 9 up; 150 gives k 0.5, 33 and
            // 11.5; 300 or more caps at 40 and 14.
            float k = Mathf.Clamp01(damage / 300f);
            var push = dir * Mathf.Lerp(26f, 40f, k) + Vector3.up * Mathf.Lerp(9f, 14f, k);
            if (MC_Hooks.ImpulseHeld != null && MC_Hooks.ImpulseHeld(victim, push))
            {
                // A hook took the push, but the watch still starts.
                Watch(victim, 5f, true);
                return;
            }
            // Half the main rig's current velocity is taken off the change, and every rig gets the
            // same change: a unit moving at (10,0,0) gets push minus (5,0,0).
            var v0 = victim.mainRig.velocity;
            foreach (var r in victim.allRigs.AllRigs)
                if (r != null) r.AddForce(push - v0 * 0.5f, ForceMode.VelocityChange);
            Watch(victim, 5f, true);
        }

        internal static void Puff(Vector3 at, Vector3 vel, float size, int count)
        {
            // A count of 0 or a refused budget emits nothing and, on a first call, leaves the
            // system unbuilt.
            if (count <= 0 || !MC_FxBudget.Allow()) return;
            if (dust == null)
            {
                // Emission and shape are off, so particles come only from Emit below; size grows
                // from 0.6 to 1.6 times the start size, and alpha fades in by 12 percent of the
                // lifetime, then back out.
                var go = new GameObject("MC_ImpactDust");
                dust = go.AddComponent<ParticleSystem>();
                dust.Stop(true, ParticleSystemStopBehavior.StopEmittingAndClear);
                var m = dust.main;
                m.playOnAwake = false;
                m.loop = false;
                m.simulationSpace = ParticleSystemSimulationSpace.World;
                m.maxParticles = 600;
                m.gravityModifier = -0.02f;
                var em = dust.emission;
                em.enabled = false;
                var sh = dust.shape;
                sh.enabled = false;
                var sz = dust.sizeOverLifetime;
                sz.enabled = true;
                sz.size = new ParticleSystem.MinMaxCurve(1f, AnimationCurve.Linear(0f, 0.6f, 1f, 1.6f));
                var co = dust.colorOverLifetime;
                co.enabled = true;
                var grad = new Gradient();
                grad.SetKeys(
                    new GradientColorKey[] { new GradientColorKey(Color.white, 0f) },
                    new GradientAlphaKey[] { new GradientAlphaKey(0f, 0f), new GradientAlphaKey(1f, 0.12f), new GradientAlphaKey(0f, 1f) });
                co.color = grad;
                // Particle speed above 0.6 is damped over time, so bursts slow to a drift.
                var lv = dust.limitVelocityOverLifetime;
                lv.enabled = true;
                lv.limit = 0.6f;
                lv.dampen = 0.12f;
                var r = go.GetComponent<ParticleSystemRenderer>();
                r.material = MC_FxPlus.Mat(MC_FxMat.Tex("smoke"), false);
                r.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
                r.receiveShadows = false;
                r.sortingFudge = 2f;
                dust.Play();
            }
            var ep = new ParticleSystem.EmitParams();
            for (int i = 0; i < count; i++)
            {
                // Each particle is jittered within 0.4 times size around at, with velocity jitter
                // that grows with size.
                ep.position = at + UnityEngine.Random.insideUnitSphere * size * 0.4f;
                ep.velocity = vel + UnityEngine.Random.insideUnitSphere * (1f + size);
                ep.startSize = size * UnityEngine.Random.Range(0.7f, 1.3f);
                ep.startLifetime = UnityEngine.Random.Range(0.8f, 1.6f);
                ep.rotation = UnityEngine.Random.value * 360f;
                // The colour is a random blend between two semi-transparent tans.
                ep.startColor = (Color32)Color.Lerp(
                    new Color(0.55f, 0.5f, 0.43f, 0.55f),
                    new Color(0.72f, 0.67f, 0.6f, 0.45f),
                    UnityEngine.Random.value);
                dust.Emit(ep, 1);
            }
        }

        // Whatever the watched unit hit at flight speed: ground, wall or roof.
        internal static void Hit(MC_FlyWatch w, Vector3 point, Vector3 n, Vector3 dir, float speed)
        {
            // A speed of 14 gives k 1, while 7 is clamped to 0.5 and 40 to 2.2; k scales dust
            // size, puff and rock counts and mark size.
            float k = Mathf.Clamp(speed / 14f, 0.5f, 2.2f);
            // A normal with |y| under 0.55 counts as a wall; anything steeper upward or downward
            // is ground or roof.
            bool wall = Mathf.Abs(n.y) < 0.55f;
            if (MC_FrameCfg.ImpactDustOn)
            {
                // At k 1 this emits 12 puffs of size 0.8 drifting out along the normal.
                Puff(point + n * 0.3f, n * 2.5f, 0.8f * k, Mathf.RoundToInt(6f + 6f * k));
                // Any vector perpendicular to n can start the ring; forward replaces up when n is
                // nearly vertical, so the cross product is not near zero.
                var ring = Vector3.Cross(n, Mathf.Abs(n.y) > 0.9f ? Vector3.forward : Vector3.up).normalized;
                for (int i = 0; i < 6; i++)
                {
                    // Six directions 60 degrees apart around n make a flat ring of single puffs.
                    var d = Quaternion.AngleAxis(i * 60f, n) * ring;
                    Puff(point + n * 0.15f, d * (2f + speed * 0.15f), 0.6f * k, 1);
                }
                MC_Rocks.Burst(point + n * 0.2f, Mathf.RoundToInt(3f * k), 3f + speed * 0.2f, 0.12f);
                // The stop drains momentum along the travel axis.
                if (w.d.allRigs != null && w.d.allRigs.AllRigs != null &&
                    Vector3.Dot(dir, n) < -0.2f)
                {
                    // This runs only with dust on, and only when travel points into the surface
                    // (dot below -0.2). Head on at speed 20, the change is 20 × 0.28 × 1 = 5.6 out
                    // of the surface; a glancing dot of -0.3 gives 1.68.
                    var slow = n * (speed * 0.28f * -Vector3.Dot(dir, n));
                    foreach (var r in w.d.allRigs.AllRigs)
                        if (r != null) r.AddForce(slow, ForceMode.VelocityChange);
                }
            }
            // Marks need speed 12 and props 11, while dust has no floor beyond the watch's own
            // stop threshold.
            if (MC_FrameCfg.ImpactMarksOn && speed >= 12f)
            {
                // walls get a flat mark, ground and roofs a crater
                if (wall) WallMark(point, n, k); else MC_Vfx.Crater(point, 0.5f * k);
            }
            // Break runs first, and its count decides the brake: with nothing broken, no brake is
            // applied.
            if (MC_FrameCfg.ImpactPropsOn && speed >= 11f &&
                Break(point, dir, speed, w.d) > 0 &&
                w.d.allRigs != null && w.d.allRigs.AllRigs != null && w.d.mainRig != null)
            {
                // Brake off what this unit brought.
                var brake = (dir * speed * 0.6f - w.d.mainRig.velocity);
                // The change aims the main rig at 60 percent of impact speed along dir and is
                // capped at that size: at speed 20 with the rig at rest, this gives 12 forward,
                // the same for every rig.
                brake = Vector3.ClampMagnitude(brake, speed * 0.6f);
                foreach (var r in w.d.allRigs.AllRigs)
                    if (r != null) r.AddForce(brake, ForceMode.VelocityChange);
            }
        }

        // A wall gets a scorch and a crack, turned flat against the face.
        static void WallMark(Vector3 point, Vector3 n, float size)
        {
            // With decals off, neither mark is placed.
            if (!MC_Decals.On) return;
            Place(MC_Decals.Place(point, "scorch", new Color(0.12f, 0.1f, 0.08f, 0.55f),
                1.6f * size, 10f, false, -1f), point, n);
            Place(MC_Decals.Place(point, "crack", new Color(0.14f, 0.12f, 0.1f, 0.85f),
                2.2f * size, 10f, false, -1f), point, n);
        }

        static void Place(MC_Decal d, Vector3 point, Vector3 n)
        {
            if (d == null) return;
            // Lifted 0.04 off the face; LookRotation(-n) points the decal into the surface, and a
            // random roll about that axis varies each mark.
            d.transform.position = point + n * 0.04f;
            d.transform.rotation = Quaternion.LookRotation(-n)
                * Quaternion.Euler(0f, 0f, UnityEngine.Random.value * 360f);
        }

        // Frees the nearest mid-sized fixed map object so it can be thrown;
        // Restore puts it back.
        public static Rigidbody TakeProp(Vector3 near, float range, out Bounds bounds)
        {
            // bounds stays default whenever null is returned.
            bounds = default(Bounds);
            // MaxMoved is shared with Break, so 40 freed objects in total stop both.
            if (moved.Count >= MaxMoved) return null;
            int mask = MC_UnitOps.MapMask | LayerMask.GetMask("Default");
            Collider best = null;
            float bd = float.MaxValue;
            foreach (var c in Physics.OverlapSphere(near, range, mask, QueryTriggerInteraction.Ignore))
            {
                if (c == null || c is TerrainCollider) continue;
                // map chrome only: never a unit
                if (c.GetComponentInParent<Landfall.TABS.Unit>() != null) continue;
                // free bodies are already loose
                if (c.attachedRigidbody != null && !c.attachedRigidbody.isKinematic) continue;
                // The largest side must be 0.5 to 6 and the height at least 0.4, so a 1 × 0.3 × 1
                // slab is too flat.
                var b = c.bounds;
                float s = Mathf.Max(b.size.x, Mathf.Max(b.size.y, b.size.z));
                if (s < 0.5f || s > 6f) continue;            // too small or too big
                if (b.size.y < 0.4f) continue;               // too flat
                if (movedSet.Contains(c.transform)) continue;
                var rr = c.GetComponentInChildren<Renderer>();
                // Statically batched renderers are skipped, as is anything with no renderer.
                if (rr == null || rr.isPartOfStaticBatch) continue;
                // The nearest bounds centre wins, and squared distance is enough to compare.
                float d = (b.center - near).sqrMagnitude;
                if (d < bd) { bd = d; best = c; }
            }
            if (best == null) return null;
            var body = best.attachedRigidbody;
            var t = body != null ? body.transform : best.transform;
            // The pose is recorded on the body's transform if there is a body, else on the
            // collider's own, before anything changes, so Restore can put back parent, position
            // and rotation.
            var rec = new Moved { t = t, parent = t.parent, pos = t.position, rot = t.rotation };
            var mc = best as MeshCollider;
            // Non-convex mesh colliders are made convex so a moving body can use them, and the old
            // flag goes into the record.
            if (mc != null && !mc.convex) { rec.mesh = mc; rec.meshConvex = false; mc.convex = true; }
            if (body != null)
            {
                // Any body reaching here is kinematic, since loose ones were skipped above, so
                // ownKinematic is true.
                rec.own = body; rec.ownKinematic = true; body.isKinematic = false;
            }
            else
            {
                var b = best.bounds;
                body = t.gameObject.AddComponent<Rigidbody>();
                // Mass is 40 per unit volume, clamped to 20–600: 1 × 1 × 1 gives 40, while 3 × 2 ×
                // 3 gives 720 and is cut to 600.
                body.mass = Mathf.Clamp(b.size.x * b.size.y * b.size.z * 40f, 20f, 600f);
                rec.added = body;
            }
            moved.Add(rec);
            movedSet.Add(t);
            bounds = best.bounds;
            return body;
        }

        // Loose bodies near the point get a shove; fixed scenery up to a size
        // is freed and thrown. Returns how many were hit.
        internal static int Break(Vector3 point, Vector3 dir, float speed, DataHandler self)
        {
            // n counts shoves and freed objects together, and the loop stops at 3.
            int n = 0;
            int mask = MC_UnitOps.MapMask | LayerMask.GetMask("Default");
            // The search radius is 1.3 plus 0.04 per unit of speed, centred 0.4 ahead, so speed 20
            // searches 2.1.
            foreach (var c in Physics.OverlapSphere(point + dir * 0.4f,
                1.3f + speed * 0.04f, mask, QueryTriggerInteraction.Ignore))
            {
                if (n >= 3) break;
                if (c == null || c is TerrainCollider) continue;
                // map chrome only
                if (c.GetComponentInParent<Landfall.TABS.Unit>() != null) continue;
                // At speed 20 the force is 10 along dir plus 2 up.
                var force = dir * speed * 0.5f + Vector3.up * 2f;
                var body = c.attachedRigidbody;
                if (body != null && !body.isKinematic)
                {
                    // The impulse uses mass clamped to 1–30, so a 10 kg body's velocity change
                    // equals force, while a 100 kg one gets 30 percent of it.
                    body.AddForceAtPosition(force * Mathf.Clamp(body.mass, 1f, 30f), point, ForceMode.Impulse);
                    n++;
                    continue;
                }
                // At the cap, fixed objects are skipped, but loose ones can still be shoved above.
                if (moved.Count >= MaxMoved) continue;
                var t = body != null ? body.transform : c.transform;
                if (movedSet.Contains(t)) continue;
                var b = c.bounds;
                // Nothing too large: whole buildings stay put.
                if (b.size.x > 14f || b.size.y > 14f || b.size.z > 14f) continue;
                // A 10 × 13 footprint (130) is too wide even though each side is under 14.
                if (b.size.x * b.size.z > 120f) continue;
                if (b.size.y < 0.6f && b.max.y <= point.y + 0.3f) continue;   // flat floors, ramps
                var rr = t.GetComponentInChildren<Renderer>();
                if (rr != null && rr.isPartOfStaticBatch) continue;           // batched scenery
                // As in TakeProp, pose, convex flag and kinematic state are saved before the
                // object is freed.
                var rec = new Moved { t = t, parent = t.parent, pos = t.position, rot = t.rotation };
                var mc = c as MeshCollider;
                if (mc != null && !mc.convex) { rec.mesh = mc; rec.meshConvex = false; mc.convex = true; }
                if (body != null) { rec.own = body; rec.ownKinematic = true; body.isKinematic = false; }
                else
                {
                    body = t.gameObject.AddComponent<Rigidbody>();
                    body.mass = Mathf.Clamp(b.size.x * b.size.y * b.size.z * 40f, 20f, 600f);
                    rec.added = body;
                }
                moved.Add(rec);
                movedSet.Add(t);
                // scaled by the chunk's mass and the hit speed
                body.AddForceAtPosition(force * body.mass * 0.7f,
                    point + Vector3.up * b.extents.y * 0.5f, ForceMode.Impulse);
                // After the freed chunk's impulse (its full mass times 0.7, applied above the hit
                // point so it also tips), rocks burst at the collider's nearest point to the hit.
                MC_Rocks.Burst(c.ClosestPoint(point), 5, 4f + speed * 0.15f, 0.14f);
                if (MC_FrameCfg.ImpactDustOn) Puff(b.center, dir * 2f, 0.9f, 6);
                n++;
            }
            return n;
        }

        // A fast unit flying into another hurts and shoves it.
        internal static void Bowl(MC_FlyWatch w, DataHandler other, Vector3 dir, float speed)
        {
            // The damage source is the flying unit's Unit found up the hierarchy, which is null if
            // there is none.
            var me = w.d.GetComponentInParent<Landfall.TABS.Unit>();
            // Damage is 2.5 per unit of speed, so speed 12 deals 30.
            if (other.healthHandler != null)
                other.healthHandler.TakeDamage(speed * 2.5f, dir, me, DamageType.Normal);
            // At speed 12 the push is 5.4 along dir plus 3.5 up.
            MC_UnitOps.Impulse(other, dir * speed * 0.45f + Vector3.up * 3.5f);
            if (MC_FrameCfg.ImpactDustOn && other.mainRig != null)
                Puff(other.mainRig.position, dir * 1.5f, 0.7f, 5);
        }

        // Puts back every map object that was freed and drops all watches.
        public static void Restore()
        {
            // Map scars reset first, then each record in the order it was added.
            MC_MapScar.Restore();
            foreach (var r in moved)
            {
                if (r == null || r.t == null) continue;
                // An added body is removed; a body the object already had stays, but is stopped
                // and set back to its saved kinematic state.
                if (r.added != null) UnityEngine.Object.Destroy(r.added);
                if (r.own != null)
                {
                    r.own.velocity = Vector3.zero;
                    r.own.angularVelocity = Vector3.zero;
                    r.own.isKinematic = r.ownKinematic;
                }
                // SetParent keeps the world pose, then the saved world position and rotation are
                // applied, so both parent and pose match the record.
                r.t.SetParent(r.parent, true);
                r.t.SetPositionAndRotation(r.pos, r.rot);
                if (r.mesh != null) r.mesh.convex = r.meshConvex;
            }
            moved.Clear();
            movedSet.Clear();
            // A copy is enumerated because destroying watches touches live through OnDisable, and
            // live is cleared outright because Destroy takes effect later in the frame.
            foreach (var w in new List<MC_FlyWatch>(live)) if (w != null) UnityEngine.Object.Destroy(w);
            live.Clear();
        }

        /// <summary>
        /// One freed object: its transform, former parent and pose, either a body added here or a
        /// pre-existing one with its kinematic flag, and a mesh collider with its convex flag.
        /// </summary>
        class Moved { public Transform t, parent; public Vector3 pos; public Quaternion rot;
            public Rigidbody added; public Rigidbody own; public bool ownKinematic;
            public MeshCollider mesh; public bool meshConvex; }
        static readonly List<Moved> moved = new List<Moved>();
        /// <summary>
        /// Mirrors moved for quick lookups, so no transform is freed twice.
        /// </summary>
        static readonly HashSet<Transform> movedSet = new HashSet<Transform>();
        internal const int MaxMoved = 40;
    }

    // One watch per unit, alive while the unit moves fast.
    public class MC_FlyWatch : MonoBehaviour
    {
        /// <summary>
        /// Set by Watch right after AddComponent; FixedUpdate destroys the watch when it or its
        /// main rig is missing.
        /// </summary>
        public DataHandler d;
        public float until;
        public bool trail;
        /// <summary>
        /// Velocity from the previous physics step, compared against the current one to spot sudden
        /// stops.
        /// </summary>
        Vector3 lastVel;
        /// <summary>
        /// These are Time.time gates: 0.25 s between impacts or wall breaks, and 0.05 s between
        /// trail puffs.
        /// </summary>
        float nextHit;
        float nextBreak;
        float nextPuff;
        /// <summary>
        /// Units this watch has already bowled, each hit at most once per watch.
        /// </summary>
        readonly HashSet<DataHandler> bowled = new HashSet<DataHandler>();

        void OnEnable() { MC_Impact.live.Add(this); }
        void OnDisable() { MC_Impact.live.Remove(this); }

        void FixedUpdate()
        {
            // A lapsed deadline or lost rig ends the watch, and Destroy then fires OnDisable,
            // which removes it from live.
            if (d == null || d.mainRig == null || Time.time > until)
            {
                UnityEngine.Object.Destroy(this);
                return;
            }
            var v = d.mainRig.velocity;
            float s = v.magnitude;
            float ls = lastVel.magnitude;
            var pos = d.mainRig.position;

            // dust trail while flying
            if (trail && s > MC_Impact.FlySpeed && Time.time >= nextPuff && MC_FrameCfg.ImpactDustOn)
            {
                // At most 20 trail puffs a second, each placed slightly behind the rig and
                // drifting backward.
                nextPuff = Time.time + 0.05f;
                MC_Impact.Puff(pos - v * 0.03f, -v * 0.05f, 0.7f, 2);
            }
            // Above speed 10, units within 1.1 on any layer are bowled; the check Count > 8 lets
            // up to 9 units through.
            if (s > 10f && MC_FrameCfg.ImpactHitUnitsOn)
            {
                // other units in the way get bowled over
                foreach (var c in Physics.OverlapSphere(pos, 1.1f, ~0, QueryTriggerInteraction.Ignore))
                {
                    var u = c != null ? c.GetComponentInParent<Landfall.TABS.Unit>() : null;
                    var other = u != null ? u.data : null;
                    if (other == null || other == d || other.Dead || bowled.Contains(other) || bowled.Count > 8) continue;
                    bowled.Add(other);
                    MC_Impact.Bowl(this, other, v / s, s);
                }
            }
            // walls ahead at full speed: props in the path break
            if (trail && s > 14f && MC_FrameCfg.ImpactPropsOn && Time.time >= nextHit &&
                Time.time >= nextBreak &&
                Physics.SphereCast(pos, 0.5f, v / s, out var wh, s * Time.fixedDeltaTime * 2f + 0.5f,
                    MC_UnitOps.MapMask, QueryTriggerInteraction.Ignore) &&
                Mathf.Abs(wh.normal.y) < 0.55f)
            {
                nextBreak = Time.time + 0.25f;
                MC_Impact.Break(wh.point, v / s, s, d);
            }
            // a sudden stop against the map is an impact
            if (ls > 9f && s < ls * 0.55f && Time.time >= nextHit)
            {
                // n is the old travel direction; the cast starts 0.8 behind and reaches 2.2 along
                // it to find what stopped the unit.
                var n = lastVel / ls;
                Vector3 at, nn;
                // With nothing on the old path, a downward ray from 0.5 above looks for ground;
                // with neither found, lastVel is updated and no impact fires.
                if (Physics.SphereCast(pos - n * 0.8f, 0.35f, n, out var hit, 2.2f,
                    MC_UnitOps.MapMask, QueryTriggerInteraction.Ignore))
                { at = hit.point; nn = hit.normal; }
                else if (Physics.Raycast(pos + Vector3.up * 0.5f, Vector3.down, out hit, 2f,
                    MC_UnitOps.MapMask, QueryTriggerInteraction.Ignore))
                { at = hit.point; nn = hit.normal; }
                else { lastVel = v; return; }
                nextHit = Time.time + 0.25f;
                // Hit receives the pre-stop speed ls, so dust, marks and breaks scale with the
                // speed before the stop.
                MC_Impact.Hit(this, at, nn, n, ls);
            }
            // Saved last, so the next step compares against this one.
            lastVel = v;
        }
    }
}
