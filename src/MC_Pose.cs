using System;
using System.Collections.Generic;
using BepInEx;
using UnityEngine;

namespace GarneNo
{
    // The Unit Creator's pose player. A pose is a target for each of six limbs,
    // held long enough for an ability to read as a stance rather than as a single
    // impulse. It shapes what the globals already do; it gives no new effect.
    public static class MC_Pose
    {
        /// <summary>
        /// Must equal the number of Limb values; every per-limb array is this long.
        /// </summary>
        public const int Limbs = 6;
        public const float MaxAccel = 45f;
        public const float MaxReach = 0.6f;
        public const int MaxPlaying = 24;

        public static int Started;
        public static int Refused;
        public static int CutShort;
        static int logged;
        internal static int playing;
        static bool built;

        public enum Limb { Head = 0, Torso = 1, HandR = 2, HandL = 3, FootR = 4, FootL = 5 }

        public sealed class Key
        {
            public float t;
            public readonly Vector3[] target = new Vector3[Limbs];
            public readonly float[] weight = new float[Limbs];

            public Key At(Limb l, Vector3 v, float w = 1f)
            {
                target[(int)l] = v;
                // A weight of 0 means the key does not drive that limb.
                weight[(int)l] = Mathf.Clamp01(w);
                return this;
            }
        }

        public sealed class Def
        {
            public string Name;
            public Key[] Keys;
            public float BlendIn = 0.12f;
            public float BlendOut = 0.20f;
            public float Stiffness = 110f;
            public float Damping = 16f;
            public float MaxAccel = 45f;
        }

        public enum Style { Sword, Shield, Fists }

        internal static void Note(DataHandler d, string what, bool ok)
        {
            if (ok) Started++; else Refused++;
            // Strips the "(Clone)" suffix so the name reads as the unit type.
            string who = d != null && d.unit != null ? d.unit.name.Replace("(Clone)", "").Trim() : "?";
            if (ok) Last = what + " on " + who + " at " + Time.time.ToString("0.0") + " s";
            // Only the first six poses are logged; the counters keep running after that.
            if (logged < 6)
            {
                logged++;
                Debug.Log("UC++ : ability pose " + (ok ? "started: " : "refused: ") + what + " on " + who
                    + " (poses started " + Started + ", refused " + Refused + ", playing " + playing + ")");
            }
        }

        internal static void NoteCut(string why) { CutShort++; LastCut = why; }

        public static bool On { get { return MC_FrameCfg.PosesOn || MC_FrameCfg.AbilityPosesOn; } }
        // The pre-existing toggle keeps meaning what it always did: engine guard poses.
        public static bool GuardOn { get { return MC_FrameCfg.PosesOn; } }
        public static int Playing { get { return playing; } }

        public static bool AbilityAnimates(Landfall.TABS.UnitBlueprint bp, string slot, bool definesPose)
        {
            if (!MC_FrameCfg.AbilityPosesOn || !definesPose) return false;
            // Animates unless the slot's ".anim" setting is 2; with no blueprint or no slot name
            // it animates.
            return !(bp != null && !string.IsNullOrEmpty(slot) && MC_UnitPowerStore.I(bp, slot + ".anim") == 2);
        }

        static readonly Dictionary<string, Def> defs = new Dictionary<string, Def>(StringComparer.OrdinalIgnoreCase);
        static readonly Dictionary<DataHandler, MC_PoseDriver> drivers = MC_BattleReset.Track(new Dictionary<DataHandler, MC_PoseDriver>());
        public static string Last = "none yet";
        public static string LastCut = "";

        public static Def Find(string name) { Build(); Def d; return name != null && defs.TryGetValue(name, out d) ? d : null; }
        public static void Define(Def d)
        {
            Build();
            // Build() runs first so the built-in set cannot later overwrite a definition with the
            // same name. Definitions without a name or keys are dropped silently; names match
            // case-insensitively, so "guardsword" replaces GuardSword.
            if (d != null && !string.IsNullOrEmpty(d.Name) && d.Keys != null && d.Keys.Length > 0) defs[d.Name] = d;
        }

        public static bool Play(DataHandler d, string name, float seconds, float weight = 1f) { return Play(d, Find(name), seconds, weight); }
        public static bool Play(DataHandler d, Def def, float seconds, float weight = 1f)
        {
            if (!On || def == null || !MC_PFx.Alive(d) || d.unit == null || seconds <= 0f) return false;
            if (!drivers.TryGetValue(d, out var drv) || drv == null)
            {
                // The cap counts active drivers, not drivers that exist.
                if (playing >= MaxPlaying) return false;
                drv = d.unit.GetComponent<MC_PoseDriver>()
                   ?? d.unit.gameObject.AddComponent<MC_PoseDriver>();
                drv.Bind(d);
                drivers[d] = drv;
            }
            else if (!drv.Active && playing >= MaxPlaying) return false;
            // Length is kept between 0.05 and 10 s and weight between 0 and 1.
            return drv.Begin(def, Mathf.Clamp(seconds, 0.05f, 10f), Mathf.Clamp01(weight));
        }

        // Hands the limbs back before the pose has run its length, so a stance ends
        // with its blend-out.
        public static void Release(DataHandler d, bool now = false)
        {
            if (d != null && drivers.TryGetValue(d, out var drv) && drv != null) drv.Release(now);
        }

        public static string CurrentName(DataHandler d)
        {
            return d != null && drivers.TryGetValue(d, out var drv) && drv != null && drv.Active ? drv.DefName : null;
        }

        public static bool IsPlaying(DataHandler d) { return d != null && drivers.TryGetValue(d, out var drv) && drv != null && drv.Active; }

        // Reads what the unit is holding. A sword post reads as wrong with a shield in it.
        static bool Named(Component g, string word)
        { return g != null && g.name.IndexOf(word, StringComparison.OrdinalIgnoreCase) >= 0; }

        public static Style StyleOf(DataHandler d)
        {
            var hh = d != null && d.unit != null ? d.unit.holdingHandler : null;
            var right = hh != null ? hh.rightObject : null;
            var left = hh != null ? hh.leftObject : null;
            if (Named(right, "shield") || Named(left, "shield")) return Style.Shield;
            // Nothing in either hand counts as fists. Shield is checked first, so a shield in
            // either hand wins.
            if ((right == null && left == null) || Named(right, "fist") || Named(right, "gauntlet") || Named(right, "glove")) return Style.Fists;
            return Style.Sword;
        }

        public static bool Guard(DataHandler d, float seconds)
        {
            if (!GuardOn || !MC_PFx.Alive(d)) return false;
            switch (StyleOf(d))
            {
                case Style.Shield: return Play(d, "GuardShield", seconds);
                case Style.Fists: return Play(d, "GuardFists", seconds);
                default: return Play(d, "GuardSword", seconds);
            }
        }

        // Never throws; always has an answer.
        public static void Describe(DataHandler d, System.Text.StringBuilder sb)
        {
            if (d != null && drivers.TryGetValue(d, out var drv) && drv != null && drv.Active)
                drv.Describe(sb);
            else sb.Append("none");
        }

        static Key K(float t)
        {
            return new Key { t = t };
        }

        static void Build()
        {
            if (built) return;
            built = true;
            defs["GuardSword"] = new Def
            {
                Name = "GuardSword",
                Keys = new[]
                {
                    K(0f).At(Limb.HandR, new Vector3(0.12f, 0.15f, 0.42f), 1f)
                         .At(Limb.HandL, new Vector3(-0.10f, 0.02f, 0.32f), 0.7f)
                         .At(Limb.Head, new Vector3(0f, -0.03f, 0.02f), 0.5f),
                }
            };
            defs["GuardShield"] = new Def
            {
                Name = "GuardShield",
                Keys = new[]
                {
                    K(0f).At(Limb.HandL, new Vector3(-0.05f, 0.10f, 0.48f), 1f)
                         .At(Limb.HandR, new Vector3(0.26f, -0.12f, 0.05f), 0.6f)
                         .At(Limb.Head, new Vector3(0f, -0.05f, -0.02f), 0.5f),
                }
            };
            defs["GuardFists"] = new Def
            {
                Name = "GuardFists",
                Keys = new[]
                {
                    K(0f).At(Limb.HandR, new Vector3(-0.06f, 0.32f, 0.30f), 1f)
                         .At(Limb.HandL, new Vector3(0.06f, 0.27f, 0.32f), 1f)
                         .At(Limb.Head, new Vector3(0f, -0.06f, 0.03f), 0.6f),
                }
            };
            defs["GrabReach"] = new Def
            {
                Name = "GrabReach", BlendIn = 0.10f,
                Keys = new[]
                {
                    K(0f).At(Limb.HandR, new Vector3(0.16f, 0.10f, 0.35f), 1f).At(Limb.HandL, new Vector3(-0.16f, 0.10f, 0.35f), 1f),
                    K(0.45f).At(Limb.HandR, new Vector3(0.12f, 0.05f, 0.75f), 1f).At(Limb.HandL, new Vector3(-0.12f, 0.05f, 0.75f), 1f)
                            .At(Limb.Torso, new Vector3(0f, -0.02f, 0.06f), 0.5f).At(Limb.Head, new Vector3(0f, 0f, 0.08f), 0.5f),
                }
            };
            defs["WindUpHeavy"] = new Def
            {
                Name = "WindUpHeavy", BlendIn = 0.20f,
                Keys = new[]
                {
                    K(0f).At(Limb.HandR, new Vector3(0.30f, 0.25f, -0.10f), 1f).At(Limb.HandL, new Vector3(-0.10f, 0.05f, 0.35f), 0.7f),
                    K(0.6f).At(Limb.HandR, new Vector3(0.35f, 0.38f, -0.28f), 1f).At(Limb.HandL, new Vector3(-0.08f, 0.05f, 0.40f), 0.7f)
                           .At(Limb.Torso, new Vector3(0f, -0.07f, -0.04f), 0.6f).At(Limb.Head, new Vector3(0f, -0.04f, -0.02f), 0.5f)
                           .At(Limb.FootR, new Vector3(0f, 0f, -0.12f), 0.35f),
                }
            };
        }
    }

    // Drives one unit. Holds the limbs at the pose by AddForce on each limb's own
    // rigidbody: no animation over the ragdoll, no localPosition writes.
    public class MC_PoseDriver : MonoBehaviour
    {
        DataHandler data;
        MC_Pose.Def def;
        float clock;
        float length;
        float master;
        float releaseAt;
        float blendOut;
        float crossFade;
        bool active;
        bool measure;

        // What the limb was doing before the current pose, so changing pose does not
        // snap. Blended with crossFade.
        readonly Vector3[] fromTarget = new Vector3[MC_Pose.Limbs];
        readonly float[] fromWeight = new float[MC_Pose.Limbs];
        readonly Vector3[] lastTarget = new Vector3[MC_Pose.Limbs];
        readonly float[] lastWeight = new float[MC_Pose.Limbs];
        readonly Rigidbody[] rigs = new Rigidbody[MC_Pose.Limbs];
        // Per limb: where it sits relative to its anchor, at rest, in body space.
        // Taken when a pose starts from rest, facing forward, so a target means the
        // same in every direction the unit happens to be looking.
        readonly Vector3[] rest = new Vector3[MC_Pose.Limbs];
        float scale = 1f;

        public bool Active { get { return active; } }
        public string DefName { get { return def == null ? null : def.Name; } }

        internal void Bind(DataHandler d)
        {
            data = d;
            rigs[(int)MC_Pose.Limb.Head] = Body(d.head);
            rigs[(int)MC_Pose.Limb.Torso] = Body(d.torso);
            rigs[(int)MC_Pose.Limb.HandR] = Body(d.rightHand);
            rigs[(int)MC_Pose.Limb.HandL] = Body(d.leftHand);
            rigs[(int)MC_Pose.Limb.FootR] = Body(d.footRight);
            rigs[(int)MC_Pose.Limb.FootL] = Body(d.footLeft);
        }

        static Rigidbody Body(Transform t)
        { return t != null ? t.GetComponent<Rigidbody>() : null; }

        internal bool Begin(MC_Pose.Def d, float seconds, float weight)
        {
            if (data == null || data.mainRig == null) return false;
            if (active)
            {
                // Picking up where the limb already is, rather than from the rest spring.
                for (int i = 0; i < MC_Pose.Limbs; i++)
                {
                    fromTarget[i] = lastTarget[i];
                    // Captured before def and clock are replaced below, so Envelope() still reads
                    // the outgoing pose; the new pose starts from the old one's effective weight
                    // at this moment.
                    fromWeight[i] = lastWeight[i] * Envelope();
                }
                // At least 0.05 s, so a zero BlendIn still eases between poses.
                crossFade = Mathf.Max(0.05f, d.BlendIn);
            }
            else
            {
                for (int i = 0; i < MC_Pose.Limbs; i++) fromWeight[i] = 0f;
                // Zero crossFade makes mix 1 at once; the envelope alone fades the pose in from
                // nothing.
                crossFade = 0f;
                active = true;
                // Counted only on the idle-to-active change; Stop() is the one place that uncounts
                // it.
                MC_Pose.playing++;
                // Rest is measured only when a pose starts from idle; a pose started over a
                // running one keeps the earlier rest offsets.
                measure = true;
            }
            def = d;
            clock = 0f;
            length = seconds;
            master = weight;
            releaseAt = seconds;
            blendOut = Mathf.Max(0.05f, d.BlendOut);
            // Must be set before Frame() and the rest measurement, which both read scale.
            scale = Mathf.Clamp(data.mainRig.transform.lossyScale.y, 0.3f, 5f);
            if (measure)
            {
                measure = false;
                Vector3 hip, chest; Quaternion rot;
                Frame(out hip, out chest, out rot);
                Quaternion inv = Quaternion.Inverse(rot);
                for (int i = 0; i < MC_Pose.Limbs; i++)
                {
                    var b = rigs[i];
                    // Stored divided by scale so that multiplying by scale again at drive time
                    // maps it back to the same point at any unit size. A missing rigidbody leaves
                    // a zero offset.
                    rest[i] = b != null ? inv * (b.position - Anchor(i, hip, chest)) / scale : Vector3.zero;
                }
            }
            return true;
        }

        internal void Release(bool now)
        {
            if (!active) return;
            if (now) { Stop(); return; }
            // Release can only bring the blend-out forward, never push it later.
            if (clock < releaseAt) releaseAt = clock;
        }

        void Stop()
        {
            if (active)
            {
                active = false;
                // Kept from going negative if Stop() runs more than once.
                MC_Pose.playing = Mathf.Max(0, MC_Pose.playing - 1);
            }
            def = null;
        }

        void OnDestroy() { Stop(); }

        /// <summary>
        /// A disabled unit stops counting toward MaxPlaying.
        /// </summary>
        void OnDisable() { Stop(); }

        // Reference frame: up the body's own, forward flattened so a tilting body does
        // not carry its poses with it.
        void Frame(out Vector3 hip, out Vector3 chest, out Quaternion rot)
        {
            hip = data.mainRig.position;
            var tc = rigs[(int)MC_Pose.Limb.Torso];
            // With no torso rigidbody, the chest is taken to be 0.4 units above the hips, scaled.
            chest = tc != null ? tc.position : hip + Vector3.up * 0.4f * scale;
            // Rotation is built from the flattened forward and world up only.
            rot = Quaternion.LookRotation(MC_UnitOps.Flat(data.mainRig.transform.forward), Vector3.up);
        }

        // The point a limb hangs from. Torso and feet relative to the hips; head and
        // hands relative to the chest.
        static Vector3 Anchor(int limb, Vector3 hip, Vector3 chest)
        {
            switch (limb)
            {
                case (int)MC_Pose.Limb.Torso:
                case (int)MC_Pose.Limb.FootR:
                case (int)MC_Pose.Limb.FootL: return hip;
                default: return chest;
            }
        }

        // Hands move to where their targets actually are. Everything else is a
        // deviation from rest and rides on the facing.
        static bool Absolute(int limb)
        {
            return limb == (int)MC_Pose.Limb.HandR || limb == (int)MC_Pose.Limb.HandL;
        }

        // Blend in over BlendIn, hold, then release over BlendOut. Returns 0..1.
        float Envelope()
        {
            if (def == null) return 0f;
            // The floor on the divisor keeps a zero BlendIn from dividing by zero; the blend-in is
            // then instant.
            float up = Smooth(clock / Mathf.Max(0.01f, def.BlendIn));
            // Example: releaseAt 1.0, blendOut 0.2, clock 1.1 gives x 0.5 and down 0.5.
            float down = clock <= releaseAt ? 1f : 1f - Smooth((clock - releaseAt) / blendOut);
            return Mathf.Min(up, down);
        }

        static float Smooth(float x)
        {
            x = Mathf.Clamp01(x);
            // Smoothstep: 0.25 maps to 0.156, 0.5 to 0.5, with zero slope at both ends.
            return x * x * (3f - 2f * x);
        }

        // Target for a limb at the current play point, blending keys smoothly.
        void Sample(int limb, out Vector3 target, out float weight)
        {
            var keys = def.Keys;
            // Key t is a fraction of the pose length, not seconds: GrabReach played for 2 s
            // reaches its 0.45 key at 0.9 s.
            float p = Mathf.Clamp01(clock / Mathf.Max(0.01f, length));
            int i = 0;
            while (i < keys.Length - 1 && keys[i + 1].t <= p) i++;
            var a = keys[i];
            if (i >= keys.Length - 1)
            {
                target = a.target[limb]; weight = a.weight[limb];
                return;
            }
            var b = keys[i + 1];
            float f = Smooth((p - a.t) / Mathf.Max(0.001f, b.t - a.t));
            // A limb with zero weight in one key borrows the other key's target, so its target
            // does not slide toward the origin while its weight fades in or out.
            Vector3 ta = a.weight[limb] > 0f ? a.target[limb] : b.target[limb];
            Vector3 tb = b.weight[limb] > 0f ? b.target[limb] : a.target[limb];
            target = Vector3.Lerp(ta, tb, f);
            weight = Mathf.Lerp(a.weight[limb], b.weight[limb], f);
        }

        // A unit that has gone over, or is being flung, is not holding a pose. Let go
        // rather than fight the engine's recovery.
        bool Unsafe()
        {
            if (!MC_PFx.Alive(data) || data.mainRig == null || data.mainRig.isKinematic) return true;
            // Any one of these ends the pose and is counted in CutShort.
            if (data.fallTime > 0f || data.ragdollControl < 0.6f || data.muscleControl < 0.3f)
            { MC_Pose.NoteCut("knocked down / no muscle control"); return true; }
            if (Vector3.Angle(data.mainRig.transform.up, Vector3.up) > 45f)
            { MC_Pose.NoteCut("tipped over"); return true; }
            // 30 m/s, compared squared.
            for (int i = 0; i < rigs.Length; i++)
                if (rigs[i] != null && rigs[i].velocity.sqrMagnitude > 30f * 30f)
                { MC_Pose.NoteCut("limb flung"); return true; }
            return false;
        }

        void FixedUpdate()
        {
            if (!active || def == null) return;
            // Checked before the clock moves, so an unsafe unit is let go on this very step.
            if (data == null || Unsafe()) { Stop(); return; }
            clock += Time.fixedDeltaTime;
            float env = Envelope() * master;
            // Ends once the blend-out is over, or when the envelope is already zero after
            // blend-in, as with a weight of 0.
            if (clock > releaseAt + blendOut || (env <= 0.001f && clock > def.BlendIn))
            { Stop(); return; }

            Vector3 hip, chest; Quaternion rot;
            Frame(out hip, out chest, out rot);

            // The spring reacts to relative velocity, so it holds the limb still against
            // the moving body rather than fighting the body's own motion.
            Vector3 bv = data.mainRig.velocity;
            Vector3 push = Vector3.zero;
            // Mixed in out of whatever the limb was doing last, so a change of pose or
            // style eases over crossFade seconds instead of snapping.
            float mix = crossFade > 0f ? Smooth(clock / crossFade) : 1f;

            for (int i = 0; i < MC_Pose.Limbs; i++)
            {
                var b = rigs[i];
                if (b == null) continue;
                Sample(i, out Vector3 raw, out float w);
                if (mix < 1f)
                {
                    raw = Vector3.Lerp(fromTarget[i], raw, mix);
                    w = Mathf.Lerp(fromWeight[i], w, mix);
                }
                // Stored before the envelope is applied, so a later crossfade gets the unscaled
                // weight and scales it once by Envelope() at the hand-over.
                lastTarget[i] = raw;
                lastWeight[i] = w;
                w *= env;
                if (w <= 0.001f) continue;

                Vector3 anchor = Anchor(i, hip, chest);
                // Hands take their target as an offset from the chest; other limbs add theirs to
                // the measured rest offset.
                Vector3 want = Absolute(i) ? raw : rest[i] + raw;
                Vector3 goal = anchor + rot * (want * scale);
                // Capping the distance bounds the spring term: with Stiffness 110 at scale 1, at
                // most 66 before damping, then clamped to MaxAccel.
                Vector3 reach = Vector3.ClampMagnitude(goal - b.position, MaxReachScaled());

                Vector3 f = reach * def.Stiffness - (b.velocity - bv) * def.Damping;
                // Weight is applied before the clamp, so a half-weight limb can still reach the
                // full MaxAccel when far off.
                f = Vector3.ClampMagnitude(f * w, def.MaxAccel);
                b.AddForce(f, ForceMode.Acceleration);
                // Acceleration times mass gives the force the limb received; the sum is pushed
                // back onto the main rig.
                push -= f * b.mass;
            }

            // The same reaction on the unit, so driving a limb does not move the unit.
            if (push.sqrMagnitude > 0.0001f)
            {
                // The reaction is capped at the def's MaxAccel for the main rig's mass.
                float cap = def.MaxAccel * data.mainRig.mass;
                data.mainRig.AddForce(Vector3.ClampMagnitude(push, cap), ForceMode.Force);
            }
        }

        float MaxReachScaled() { return MC_Pose.MaxReach * scale; }

        internal void Describe(System.Text.StringBuilder sb)
        {
            // Only called while active, when def is set.
            sb.Append(def.Name).Append(' ').Append(clock.ToString("0.00")).Append(" / ").Append(length.ToString("0.00"))
              .Append(" s, weight ").Append((Envelope() * master).ToString("0.00"));
        }
    }
}
