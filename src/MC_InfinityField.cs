using System.Collections.Generic;
using UnityEngine;

namespace GarneNo
{
    // The containing field of a shield around its centre: a shot that reaches the sphere
    // (or is seen crossing into it this frame) is held at its surface, braked and floats
    // without gravity. After hangSeconds it is dropped with its gravity back; a dropped
    // shot that still hangs on long after that is killed, unless it was held as free.
    internal static class MC_InfinityField
    {
        // Colour of the field.
        public static readonly Color Tint = new Color(0.7f, 0.85f, 1f, 0.6f);

        // Held shots, keyed by the shot, so resting on the surface is a single catch.
        private static readonly Dictionary<MC_Shot, Held> held = new Dictionary<MC_Shot, Held>();
        private static readonly HashSet<int> heldIds = new HashSet<int>();      // shot GameObject ids, for IsHeld
        private static readonly Dictionary<int, int> bodyFrame = new Dictionary<int, int>();  // RB id -> last frame held
        private static float nextClean;

        // The inner radius a held shot is kept out of, for a field of radius r.
        internal static float Inner(float r) { return Mathf.Max(1.1f, Mathf.Max(1.2f, r) * 0.5f); }

        internal static bool IsHeld(GameObject go)      // whether a shot's GameObject is held in a field
        {
            return go != null && heldIds.Count > 0 && heldIds.Contains(go.GetInstanceID());
        }

        // A held shot that was dropped, was caught over 3.5 s ago and has all but stopped.
        internal static bool Settled(MC_Shot m)
        {
            Held h;
            return m != null && held.TryGetValue(m, out h) && h.dropped
                && Time.time - h.since > 3.5f && m.speed < 1f;
        }

        // Whether a rigidbody's shot was held in a field this frame.
        internal static bool BodyHeldThisFrame(Rigidbody rb)
        {
            int frame;
            return rb != null && bodyFrame.TryGetValue(rb.GetInstanceID(), out frame)
                && frame == Time.frameCount;
        }

        // Holds a shot in the sphere at its surface, slowing it down, and records the hold.
        // Returns true while the shot is in the field; false when it is outside and was not
        // caught crossing in.
        public static bool Hold(MC_Shot m, Vector3 centre, float r, float hangSeconds = 2.5f,
            bool mayKill = true)
        {
            if (m == null || !m.Alive) return false;
            Clean();
            // Together with Inner this keeps r - inner at 0.1 or more, so the blend below never
            // divides by zero.
            r = Mathf.Max(1.2f, r);                     // the smallest field
            float inner = Inner(r);
            if (m.IsPhysics)                            // a physics shot's inner region is sized to its body
            {
                // Size 1 and r 1.2: inner becomes max(1.1, 1.9) = 1.9 and r becomes 2.9.
                inner = Mathf.Max(inner, m.Size + 0.9f);
                r = Mathf.Max(r, inner + 1f);           // and the field reaches one metre beyond it
            }
            Vector3 past = m.position;
            Vector3 off = past - centre;
            float distance = off.magnitude;
            bool fresh;                                 // first catch, or first after half a second unseen
            Held prev;
            fresh = !held.TryGetValue(m, out prev) || Time.time - prev.seen > 0.5f;

            if (distance > r)
            {
                Vector3 entry;                          // where it crossed the surface this frame
                // Only a fresh catch is pulled back to the surface; a shot already held that is
                // found outside is let go.
                if (!fresh || !Crossing(m, centre, r, out entry)) return false;   // outside and not crossing in
                past = entry;
                m.position = past;
                off = past - centre;
                distance = off.magnitude;
                MC_InfinityGuard.ClearTrail(m.gameObject);   // the jump back is not a real trail
            }
            Vector3 outward = distance > 0.01f ? off / distance : Vector3.up;

            if (fresh)
            {
                // Forget restores the gravity saved before the float, so the new record reads the
                // shot's own gravity and not the 0 set while floating.
                if (prev != null) Forget(m);            // the old record goes before the new one is made
                prev = new Held { since = Time.time, speed = m.speed, gravity = m.Gravity, keep = !mayKill };
                held[m] = prev;                         // speed remembered to brake by, gravity to restore
                if (m.gameObject != null) heldIds.Add(m.gameObject.GetInstanceID());
                MC_InfinityGuard.Caught(past, outward,
                    m.IsPhysics ? 0.5f + m.Size * 0.5f : 0.35f);  // mark the catch at the surface
            }
            prev.seen = Time.time;
            if (m.body != null) bodyFrame[m.body.GetInstanceID()] = Time.frameCount;   // noted for BodyHeldThisFrame
            m.Hold(0.3f);
            MC_ShotClock.Hold(m.gameObject, prev.dropped ? 1f : 0f, 0.3f);

            if (prev.dropped)                           // it has had its float: let it settle
            {
                // A dropped shot may still slide along or move away from the surface, but not sink
                // below inner.
                if (distance < inner) m.position = centre + outward * inner;
                if (Vector3.Dot(m.velocity, outward) < 0f)                     // no motion inward
                    m.velocity -= outward * Vector3.Dot(m.velocity, outward);
                // With the default 2.5 s hang this is 6.5 s after the catch.
                if (Time.time - prev.since > hangSeconds + 4f && !prev.keep)   // hung far too long: end it unless kept
                    m.Kill();
                return true;
            }

            // Set again every frame, so anything else changing gravity during the float is undone.
            m.Gravity = 0f;                             // floats while held
            if (Time.time - prev.since > hangSeconds) // hung long enough: drop it
            {
                prev.dropped = true;
                // A shot that had gravity 0 falls at 9.81 once dropped.
                m.Gravity = Mathf.Max(9.81f, prev.gravity);    // its own gravity back, at least 9.81
                m.velocity = outward * 1.5f + Vector3.down * 0.5f;   // it tumbles off the bottom instead of settling neatly
                return true;                            // still held, now dropped
            }

            // blend is 0 at inner and 1 at the surface. For r 4, inner 2, distance 3: blend 0.5,
            // and a shot caught at 40 gets cap min(40 * 0.25, 1 * 6) = 6.
            float blend = Mathf.Clamp01((distance - inner) / Mathf.Max(0.1f, r - inner));
            float cap = Mathf.Min(prev.speed * blend * blend, Mathf.Max(0f, distance - inner) * 6f);

            // Brake the inward speed down to the cap and damp the tangential speed.
            Vector3 v = m.velocity;
            float inward = -Vector3.Dot(v, outward);
            // Only inward speed above the cap is taken away; outward motion is left alone.
            if (inward > 0f && inward > cap) v += outward * (inward - cap);
            Vector3 tangential = v - outward * Vector3.Dot(v, outward);
            // Frame-rate independent: at a 0.02 s frame about 7.7% of the tangential speed goes.
            v -= tangential * (1f - Mathf.Exp(-4f * Time.deltaTime));
            // 0.0025 is 0.05 squared, so this is speed under 0.05.
            if (!m.IsPhysics && v.sqrMagnitude < 0.0025f)
                v = -outward * 0.05f;                   // a non-physics shot keeps a slight inward drift
            m.velocity = v;
            if (m.body != null && !m.body.isKinematic)
                m.body.angularVelocity *= Mathf.Exp(-3f * Time.deltaTime);
            if (distance < inner) m.position = centre + outward * inner;   // settled: does not sink into the protected region
            return true;
        }

        // Whether the shot's line from one step back meets the sphere within this frame's
        // reach; entry is then a hair inside that point.
        private static bool Crossing(MC_Shot m, Vector3 centre, float r, out Vector3 entry)
        {
            entry = Vector3.zero;
            Vector3 v = m.velocity;
            float speed = v.magnitude;
            if (speed < 0.5f) return false;

            // The clamp keeps the step back between 5 and 50 ms, so a hitch or a very short frame
            // doesn't stretch or shrink it.
            float dt = Mathf.Clamp(Time.deltaTime, 0.005f, 0.05f);
            Vector3 dir = v / speed;
            Vector3 prev = m.position - v * dt;           // its position one step back
            // Two and a half steps: at speed 100 and dt 0.02 that is 5 m.
            float reach = speed * dt * 2.5f;

            Vector3 oc = centre - prev;
            float b = Vector3.Dot(oc, dir);
            float d = b * b - (oc.sqrMagnitude - r * r);
            if (d < 0f) return false;                    // line misses the sphere
            // The nearer of the two hits. Negative means the step-back point is already past the
            // entry point, so it is not a crossing.
            float t = b - Mathf.Sqrt(d);
            if (t < 0f || t > reach) return false;       // behind it, or too far this frame

            // 0.02 past the surface, so the next distance check finds the shot at or inside r.
            entry = prev + dir * (t + 0.02f);            // a hair inside the surface
            return true;
        }

        private static void Clean()
        {
            // Runs at most every 2 s.
            if (Time.time < nextClean) return;
            nextClean = Time.time + 2f;
            List<MC_Shot> dead = null;
            foreach (KeyValuePair<MC_Shot, Held> kv in held)
                if (!kv.Key.Alive || !kv.Key.gameObject.activeInHierarchy) (dead = dead ?? new List<MC_Shot>()).Add(kv.Key);
            if (dead != null) foreach (MC_Shot m in dead) Forget(m);
            // The frame records are cleared wholesale, not one by one, once there are more than
            // 512.
            if (bodyFrame.Count > 512) bodyFrame.Clear();
        }

        private static void Forget(MC_Shot g)
        {
            Held p;                                     // a live shot not yet dropped gets its gravity back
            if (held.TryGetValue(g, out p) && !p.dropped && g.Alive) g.Gravity = p.gravity;
            held.Remove(g);
            if (g.gameObject != null) heldIds.Remove(g.gameObject.GetInstanceID());
            // With no holds left, any ids that stayed behind are dropped too.
            if (held.Count == 0) heldIds.Clear();       // no holds left: clear any drift in the ids
        }

        // Forgets shots that died or were not held for half a second, restoring their
        // gravity, so a next hold means a fresh catch.
        internal static void Release()
        {
            if (held.Count == 0) return;
            List<MC_Shot> dead = null;
            foreach (KeyValuePair<MC_Shot, Held> kv in held)
                if (!kv.Key.Alive || Time.time - kv.Value.seen > 0.5f) (dead = dead ?? new List<MC_Shot>()).Add(kv.Key);
            if (dead != null) foreach (MC_Shot m in dead) Forget(m);
        }

        /// <summary>
        /// since is the catch time, speed the speed at the catch, gravity the gravity before the
        /// float, and seen the last time it was held.
        /// </summary>
        private class Held { public float since, speed, gravity, seen; public bool dropped, keep; }     // keep: never killed after a long hang
    }
}
