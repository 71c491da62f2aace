using System;
using System.Collections.Generic;
using UnityEngine;

namespace GarneNo
{
    public static partial class MC_PoseLib
    {
        public enum Arch
        {
            None, Punch, Rush, Overhead, Beam, Throw, Cast, Point, Stomp, Uppercut, Lunge, Slash, Draw,
            Guard, Sign, Domain, Flex, Grab, Spin, Leap, Dive, TwoHand, Thrust, Seals, Sprint,
            // Other names for the shapes above, as the melee moves call them.
            Slam = Overhead, Swing = Slash, Throw_ = Throw,
        }

        // A shape authored as steps over p: 0..1 is the lead, 1..2 the release, 2 and beyond the end.
        private sealed class Template
        {
            public float Release;   // seconds the release part of the shape takes
            public float Lead;      // default wind-up when the caller does not supply one
            public readonly List<Step> Steps = new List<Step>();
            public Template(float release, float lead) { Release = release; Lead = lead; }
            public MC_Pose.Key At(float p)
            {
                var k = new MC_Pose.Key();
                Steps.Add(new Step { p = p, key = k });
                return k;
            }
        }

        private sealed class Step { public float p; public MC_Pose.Key key; }

        private static Dictionary<Arch, Template> templates;

        /// <summary>
        /// None never counts as a shape, even if a template were stored under it.
        /// </summary>
        public static bool Has(Arch a) { Build(); return a != Arch.None && templates.ContainsKey(a); }

        /// How long the release of a shape takes; 0 when there is no such shape.
        public static float Release(Arch a)
        {
            Build(); Template t;
            return templates.TryGetValue(a, out t) ? t.Release : 0f;
        }

        /// <summary>
        /// Play the rig through the shape. <paramref name="windUp"/> is how long it gets there -
        /// the ability's own lead time - and <paramref name="hold"/> keeps the shape through that
        /// window so the telegraph is on the body rather than only in the effects. When the ability
        /// names its shape (<paramref name="move"/>) that takes precedence over the Arch.
        /// </summary>
        public static bool Play(DataHandler data, Arch a, float windUp, float weight = 1f,
            float hold = 0f, string move = null)
        {
            if (!MC_FrameCfg.AbilityPosesOn) return false;
            Build();
            var sig = SignatureOf(move);
            Template t = sig;
            if (t == null && (a == Arch.None || !templates.TryGetValue(a, out t))) return false;

            // A wind-up of 0.02 s or less counts as none and the template's own lead is used.
            // Longer ones are clamped to 0.08..3 s, so 5 s plays as 3 s.
            float lead = windUp > 0.02f ? Mathf.Clamp(windUp, 0.08f, 3f) : t.Lead;
            float release = t.Release;
            // Hold is capped at 8 s. Below 0.05 s it adds no held or repeated steps, but it still
            // lengthens the span.
            hold = Mathf.Clamp(hold, 0f, 8f);

            // Lay the pose out on the span lead + release + hold. Steps up to 1 travel over the
            // lead, steps between 1 and 2 over the release, and steps at 2 sit at the very end.
            // When the pose is held, the last step between 1 and 2 is copied once more at the
            // end of the hold so the shape stays put while the ability resolves.
            var keys = new List<MC_Pose.Key>();
            // The rush and the spin instead walk their sustain steps again through the hold.
            // A named signature never does.
            bool settle = hold > 0.05f && sig == null
                && (a == Arch.Rush || a == Arch.Spin);
            Step lastSustain = null;
            // Steps keep authoring order from At, so this finds the last sustain step in the list,
            // not the one with the largest p.
            foreach (var s in t.Steps)
                if (s.p > 1f && s.p < 2f) lastSustain = s;
            float holdStart = lead + release;

            foreach (var s in t.Steps)
            {
                // With lead 0.5, release 0.3 and hold 1: p 0.5 lands at 0.25 s, p 1.5 at 0.65 s,
                // and p 2 at 1.8 s.
                float at = s.p <= 1f ? s.p * lead : (s.p < 2f ? lead + (s.p - 1f) * release : lead + release + hold);
                keys.Add(Copy(s.key, at));
                if (s == lastSustain)
                {
                    holdStart = at;
                    if (hold > 0.05f && !settle) keys.Add(Copy(s.key, at + hold));
                }
            }
            if (settle)
            {
                // The span of the sustain steps is repeated slice by slice across the hold, so
                // the pose keeps moving rather than locking onto one shape. Copies that would
                // land past the end of the hold are dropped.
                var hand = t.Steps.FindAll(s => s.p > 1.05f && s.p < 2f);
                if (hand.Count > 0)
                {
                    // A slice is never shorter than 0.12 s. Sustain steps spanning 0.4 in p with a
                    // 0.3 s release give 0.17 s.
                    float slice = Mathf.Max(0.12f, (hand[hand.Count - 1].p - hand[0].p) * release + 0.05f);
                    for (float o = 0.05f; o < hold - 0.02f; o += slice)
                        foreach (var s in hand)
                        {
                            float at = holdStart + o + (s.p - hand[0].p) * release;
                            if (at < holdStart + hold) keys.Add(Copy(s.key, at));
                        }
                }
            }
            // Hold and settle copies are appended out of time order, and the p-2 steps sit past
            // them, so keys must be sorted before normalising.
            keys.Sort((x, y) => x.t.CompareTo(y.t));
            // normalise back to 0..1 over the whole span so MC_Pose does not clamp the hold away
            float span = lead + release + hold;
            var arr = keys.ToArray();
            for (int i = 0; i < arr.Length; i++) arr[i].t = Mathf.Clamp01(arr[i].t / span);

            MC_FrameCfg.Init();
            // The strength setting is a percentage, 100 when unset, mapped to 0.25..2.5. Stiffness
            // and acceleration scale with it, damping only with its square root.
            float m = Mathf.Clamp((MC_FrameCfg.AbilityPoseStrength != null ? MC_FrameCfg.AbilityPoseStrength.Value : 100f) / 100f, 0.25f, 2.5f);
            // BlendIn is 60% of the lead held to 0.06..0.15 s, so a 0.5 s lead blends in over 0.15
            // s.
            var pose = new MC_Pose.Def
            { Name = sig != null ? "Sig " + move : "Ab" + a,
                Keys = arr,
                BlendIn = Mathf.Clamp(lead * 0.6f, 0.06f, 0.15f),
                BlendOut = 0.3f,
                Stiffness = 280f * m,
                Damping = 24f * Mathf.Sqrt(m),
                MaxAccel = 220f * m };

            bool played = MC_Pose.Play(data, pose, span, weight);
            MC_Pose.Note(data, pose.Name + " (" + span.ToString("0.00") + " s)", played);
            return played;
        }

        private static MC_Pose.Key Copy(MC_Pose.Key src, float at)
        {
            var k = new MC_Pose.Key { t = at };
            // Only the six channels are copied into a fresh key, so rewriting its time never
            // touches the template's key.
            for (int n = 0; n < 6; n++) { k.target[n] = src.target[n]; k.weight[n] = src.weight[n]; }
            return k;
        }
    }
}
