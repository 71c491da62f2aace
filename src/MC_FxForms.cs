using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.UI;

namespace GarneNo
{
    /// <summary>
    /// Bespoke visuals for the moments that have no asset in the bundle at all: a
    /// blink has no path to follow, a transformation has no circle to draw. These
    /// exist so that the signature moments of the four elements are never left to a
    /// generic effect or to nothing.
    /// </summary>
    public static class MC_FxForms
    {
        /// <summary>
        /// Last blink time per unit, handed to MC_BattleReset.Track.
        /// </summary>
        internal static readonly Dictionary<DataHandler, float> lastBlink = MC_BattleReset.Track(new Dictionary<DataHandler, float>());

        /// <summary>
        /// The arrival of a blink: a flash and a puff of smoke at the origin, a streak of
        /// light across the gap, and a hit and a ring on arrival.
        /// </summary>
        public static void Blink(DataHandler d, Vector3 from, Vector3 to, Color colour)
        {
            // 2.25 is 1.5 squared: hops shorter than 1.5 units get no effect.
            if (d == null || (to - from).sqrMagnitude < 2.25f || !MC_FxBudget.Allow()) return;

            // A charged unit blinking late in the charge re-entered Motion every tick: the
            // distance gate above cannot stop it, because a blink is a blink. One effect a
            // beat is the whole cast; this reads as one moment, and the streak merely thinned.
            if (lastBlink.TryGetValue(d, out float then) && Time.time - then < 0.12f) return;
            // Cleared wholesale past 300 units to bound growth; throttling restarts from empty.
            if (lastBlink.Count > 300) lastBlink.Clear();
            lastBlink[d] = Time.time;
            try
            {
                // Both of the pair that reads: the flash that gives the spot there is a
                // streak, and the smear between the two points. Either alone was a dot.
                Color core = MC_FxMat.WhiteHot(colour, 0.5f);
                MC_FxPlus.Glow(from, colour, 2.2f, 0.25f, true);
                MC_FxRework.Smoke(MC_PFx.Ground(from), new Color(colour.r, colour.g, colour.b, 0.45f),
                    0.6f, 0.7f, 14f);
                LineRenderer lr = MC_Vfx.Line("MC_BlinkSmear", core, 0.5f, 2);
                lr.sharedMaterial = MC_FxMat.Get(MC_FxMat.Kind.Glow, "spark");
                lr.textureMode = LineTextureMode.Stretch;
                lr.SetPosition(0, from);
                lr.SetPosition(1, to);
                // Thin at the origin, widest at 70% of the way, narrower at arrival.
                lr.widthCurve = new AnimationCurve(
                    new Keyframe(0f, 0.2f), new Keyframe(0.7f, 1f), new Keyframe(1f, 0.4f));
                MC_FxBudget.Track(lr.gameObject);
                MC_KitRunner.Instance.StartCoroutine(FadeLine(lr, core, 0.25f));

                MC_ImpactKit.Hit(null, to, (to - from).normalized, 0.35f,
                    MC_Element.Energy, colour);
                MC_Waves.Ring(to, 1.6f, 0.3f, 0.05f);
            }
            catch (System.Exception e) { MC_Debug.Caught("blink effect", e); }
        }

        internal static IEnumerator FadeLine(LineRenderer lr, Color c, float seconds)
        {
            float t0 = Time.time;
            while (lr != null && Time.time - t0 < seconds)
            {
                float k = (Time.time - t0) / seconds;
                Color cc = c; cc.a *= 1f - k;
                lr.startColor = lr.endColor = cc;
                lr.widthMultiplier = 0.5f * (1f - k * 0.6f);
                yield return null;
            }
            if (lr != null) Object.Destroy(lr.gameObject);
        }

        /// <summary>A circle painted around the summon for the chant that precedes every cast.</summary>
        public static void Circle(Vector3 ground, Color colour, float size, float seconds)
        {
            // Spin 0 gives a fixed start angle; it then turns at 45 degrees per second.
            MC_Decal d = MC_Decals.Place(ground, "circle", MC_FxMat.WhiteHot(colour, 0.25f), size, seconds, true, 0f);
            if (d != null) d.spinSpeed = 45f;
        }

        /// <summary>The moment a unit changes into its later form: a burst at the feet and
        /// another around the body, both in the unit's own colour. Without it the body was
        /// simply swapped over in one frame.</summary>
        public static void FormBurst(Vector3 feet, Transform body, Color colour, float scale)
        {
            try
            {
                // Without a body, one unit above the feet stands in for the chest.
                Vector3 chest = body != null ? body.position : feet + Vector3.up;
                MC_ImpactKit.Hit(null, chest, Vector3.up, 0.85f, MC_Element.Energy, colour);
                MC_Waves.Ring(chest, 5f * scale, 0.6f, 0.1f);
                Circle(feet, colour, 4.5f * scale, 2.5f);
                MC_FxPlus.Pillar(feet, colour, 0.9f * scale, 7f * scale, 0.6f);
            }
            catch (System.Exception e) { MC_Debug.Caught("transformation burst", e); }
        }
    }
}
