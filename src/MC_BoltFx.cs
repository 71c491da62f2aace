/*
 * Draws a lightning effect as LineRenderers driven by a coroutine. Strike builds a halo line, a
 * core line and a few fork lines over one midpoint-displaced trunk, plays it as one to four
 * strikes, then fades and destroys them. Jag displaces both the trunk and the forks. Grow lays
 * forks onto spare lines, and Put and Tint push points, colour and width into a line each frame.
 * The shared bolts and lights lists cap how many strikes and point lights exist at once: Wanted
 * reports whether another strike fits, and TakeLight hands a strike its optional flash.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace GarneNo
{
    // Jagged lightning between two points: a displaced trunk with a few short
    // forks, struck one or more times and then faded out.
    //
    // Each re-strike wanders a little off the base shape and picks its own
    // forks, so the shape of a strike is never the same twice.
    public static class MC_BoltFx
    {
        /// <summary>
        /// Cap on live strikes checked by Wanted; a thin or short strike (width under 0.05 or life
        /// under 0.2) gets the lower cap of 7 instead.
        /// </summary>
        private const int MaxBolts = 14;
        /// <summary>
        /// At most this many flash lights exist at once; TakeLight returns null beyond it.
        /// </summary>
        private const int MaxLights = 3;
        private const int MaxBranches = 5;

        /// <summary>
        /// Off whenever the LightningStrikes setting is missing, so a null entry reads as disabled
        /// rather than throwing.
        /// </summary>
        public static bool On
        {
            get
            {
                MC_FxStyle.Init();
                return MC_FxStyle.LightningStrikes != null && MC_FxStyle.LightningStrikes.Value;
            }
        }

        /// <summary>
        /// One halo object per strike in flight; a destroyed halo compares equal to null, which is
        /// how finished strikes leave the count.
        /// </summary>
        private static readonly List<GameObject> bolts = new List<GameObject>();
        private static readonly List<Light> lights = new List<Light>();

        /// <summary>
        /// Prunes finished strikes first, so the count only covers halos not yet destroyed.
        /// </summary>
        internal static bool Wanted(float width, float life)
        {
            if (!On) return false;
            bolts.RemoveAll(g => g == null);
            return bolts.Count < (width < 0.05f || life < 0.2f ? 7 : MaxBolts);
        }

        /// <summary>
        /// Creates the light at zero intensity; Strike raises it frame by frame, so it never pops
        /// in at full brightness.
        /// </summary>
        private static Light TakeLight(Vector3 at, Color colour, float range)
        {
            lights.RemoveAll(l => l == null);
            if (lights.Count >= MaxLights || !MC_FxBudget.Allow()) return null;

            var go = new GameObject("MC_BoltLight");
            go.transform.position = at;
            var l = go.AddComponent<Light>();
            l.type = LightType.Point;
            l.color = Color.Lerp(colour, Color.white, 0.5f);
            l.range = range;
            l.intensity = 0f;
            l.shadows = LightShadows.None;
            lights.Add(l);
            MC_FxBudget.Track(go);
            return l;
        }

        /// <summary>
        /// Runs frame by frame with timing taken from Time.time, so durations hold at any frame
        /// rate. Every object it creates is destroyed after the hold phase.
        /// </summary>
        internal static IEnumerator Strike(Vector3 from, Vector3 to, Color colour, float width, float life, int segments, float jitter)
        {
            bool bright = MC_FxPlus.Bright(colour);
            bool safe = MC_Photo.Safe;

            float distance = Vector3.Distance(from, to);
            // A long shot is over 1.5 units and at least 0.06 wide; it gets more strikes, more
            // forks and can retry the flash light on each strike.
            bool longShot = distance > 1.5f && width >= 0.06f;
            bool swing = width < 0.05f || life < 0.2f;
            // An unsafe photo setting or a thin or short strike gets one strike; a long shot gets
            // 3 or 4 (the int Range excludes its maximum); anything else gets 2.
            int bolts = !safe || swing ? 1
                : longShot ? Random.Range(3, 5) : 2;

            // Points for a power-of-two number of spans, picked by `segments`.
            int levels = segments >= 12 ? 5 : segments >= 6 ? 4 : 3;
            // For example, segments 8 gives levels 4 and 17 points, which Jag can halve cleanly
            // down to single spans.
            int count = (1 << levels) + 1;

            // Each of several strikes rises in 0.085 s; a single strike takes half its life, but
            // no less than 0.06 s.
            float upTime = bolts > 1 ? 0.085f : Mathf.Max(0.06f, life * 0.5f);
            float holdTime = Mathf.Max(0.1f, life * 0.35f);
            const float maxOffset = 0.28f;
            float jag = Mathf.Max(0.05f, jitter);

            var amber = new Color(colour.r, colour.g, colour.b, bright ? 0.4f : 0.6f);
            var gas = bright ? Color.white : Color.Lerp(colour, Color.black, 0.6f);
            var branchCol = bright ? MC_FxPlus.Hot(colour, 0.55f) : colour;

            var haloLr = MC_Vfx.Line("MC_BoltHalo", amber, width * 7f, count);
            var coreLr = MC_Vfx.Line("MC_BoltCore", gas, width * 0.55f, count);
            MC_BoltFx.bolts.Add(haloLr.gameObject);
            MC_FxBudget.Track(haloLr.gameObject);
            // Fork lines are made up front and hidden, then reused by every strike.
            int forked = swing ? 0 : longShot ? 5 : 2;
            var branch = new LineRenderer[forked];
            var branchUsed = new int[forked];
            var branchPts = new Vector3[forked][];
            for (int i = 0; i < forked; i++)
            {
                branch[i] = MC_Vfx.Line("MC_BoltBranch", branchCol, width, 9);
                branch[i].enabled = false;
                branchPts[i] = new Vector3[9];
            }

            var skeleton = new Vector3[count];
            var points = new Vector3[count];
            skeleton[0] = from;
            skeleton[count - 1] = to;
            // Displaces the trunk once. Each midpoint moves by at most 0.28 of its span's length
            // and at most jag, and every strike starts from this shape.
            Jag(skeleton, count, maxOffset, jag);

            Light flash = null;
            bool flashed = false;
            int striking;

            for (striking = 0; striking < bolts; striking++)
            {
                for (int i = 0; i < count; i++)
                {
                    // The re-strikes wander a little off the base shape.
                    points[i] = skeleton[i] + (striking > 0 && i > 0 && i < count - 1
                        ? Random.insideUnitSphere * jag * 0.18f : Vector3.zero);
                }

                Put(haloLr, points, count);
                Put(coreLr, points, count);

                // Which part of the bolt a fork springs from is random, so a
                // forked strike is not always the same shape either.
                int breaking = 0;
                // Between 1 and min(3, forked) fork attempts; each Grow may use one or two lines,
                // and the loop stops once all lines are taken.
                int forks = forked == 0 ? 0 : Random.Range(1, Mathf.Min(3, forked) + 1);
                // Breaking restarts at zero, so this strike's forks overwrite the previous ones
                // from the first line on.
                for (int i = 0; i < forked; i++) branch[i].enabled = false;
                for (int f = 0; f < forks && breaking < forked; f++)
                {
                    // Keeps forks off both ends of the trunk: with 17 points the start index is 2
                    // through 12.
                    int divot = Random.Range(count / 6, count - count / 4);
                    breaking = Grow(branch, branchPts, branchUsed, breaking, points[divot], (to - from).normalized,
                        distance * Random.Range(0.18f, 0.32f), 1, jag);
                }

                // Only a bright, non-thin strike gets a light. If TakeLight returns null, a long
                // shot tries again on its next strike.
                if (flash == null && (longShot || striking == 0) && !swing && bright)
                {
                    flash = TakeLight(Vector3.Lerp(from, to, 0.65f), colour, Mathf.Clamp(distance * 1.2f, 4f, 14f));
                }
                if (!flashed)
                {
                    flashed = true;
                    // Glow and sparks at the target, only for a bright strike of some width.
                    if (bright && width >= 0.05f)
                    {
                        MC_FxPlus.Glow(to, colour, Mathf.Clamp(width * 14f, 0.8f, 4f), Mathf.Min(0.3f, life), width >= 0.1f);
                        MC_FxPlus.Streaks(to, colour, 8, 6f, 0.25f, 0.07f, 0.6f);
                    }
                }

                // Later strikes are dimmer.
                float importance = striking == 0 ? 1f : Random.Range(0.7f, 0.95f);
                float rise = Time.time;

                while (true)
                {
                    // t runs from 0 to 1 over upTime; the loop ends on the first frame where it
                    // reaches 1.
                    float t = (Time.time - rise) / upTime;
                    if (t >= 1f) break;

                    // Earlier strikes drop out near their end; the last one fades into the hold.
                    float seen = striking != bolts - 1 && t > 0.75f ? 0.15f : Mathf.Lerp(1f, 0.6f, t);
                    float alpha = importance * seen;
                    // The lines reach full width by 40% of the rise; the halo grows into it while
                    // the core starts 30% wider and narrows.
                    float reach = EaseOut(t / 0.4f);

                    Tint(haloLr, amber, alpha, width * 7f * Mathf.Lerp(0.45f, 1f, reach));
                    Tint(coreLr, gas, Mathf.Min(1f, alpha * 1.2f), width * 0.55f * Mathf.Lerp(1.3f, 1f, reach));
                    for (int i = 0; i < breaking; i++)
                    {
                        float fork = width * (branchUsed[i] == 1 ? 1.4f : 0.8f);
                        Tint(branch[i], branchCol, alpha * (branchUsed[i] == 1 ? 0.85f : 0.6f), fork * Mathf.Lerp(0.5f, 1f, reach));
                    }

                    // Safe mode triples the flash, and it dims to half by the end of the rise.
                    if (flash != null) flash.intensity = (safe ? 3f : 1f) * alpha * (1f - t * 0.5f);
                    yield return null;
                }
            }

            float fall = Time.time;
            while (Time.time < fall + holdTime)
            {
                float t = (Time.time - fall) / holdTime;
                // Quadratic fade: at t 0.5 the core is at 0.25 alpha and the halo at 0.15.
                float fade = (1f - t) * (1f - t);

                Tint(haloLr, amber, 0.6f * fade, width * 7f * (1f - 0.4f * t));
                Tint(coreLr, gas, fade, width * 0.55f * (1f - 0.5f * t));
                // Only the last strike's forks are still enabled. Their alpha is the square of the
                // fade, so they vanish before the trunk.
                foreach (var f in branch)
                {
                    if (f != null && f.enabled)
                        Tint(f, branchCol, 0.5f * fade * fade, width * 0.8f * (1f - t));
                }
                if (flash != null) flash.intensity = (safe ? 1.5f : 0.5f) * fade;
                yield return null;
            }

            // Halo destruction is what frees this strike's slot in the bolts cap.
            Object.Destroy(haloLr.gameObject);
            Object.Destroy(coreLr.gameObject);
            foreach (var f in branch) if (f != null) Object.Destroy(f.gameObject);
            if (flash != null) Object.Destroy(flash.gameObject);
        }

        // Midpoint displacement at every level, each midpoint pushed sideways
        // to its span and by no more than maxOff.
        private static void Jag(Vector3[] pts, int count, float rough, float maxOff)
        {
            // With 17 points the steps run 16, 8, 4, 2. Each pass fills the midpoints of the spans
            // set by the previous one: 8, then 4 and 12, then the even points, then the odd ones.
            for (int step = count - 1; step > 1;)
            {
                int half = step / 2;
                for (int i = 0; i + step < count; i += step)
                {
                    var a = pts[i];
                    var b = pts[i + step];
                    var seg = b - a;
                    float len = seg.magnitude;

                    var off = Random.insideUnitSphere;
                    // Removes the random offset's component along the span, so each midpoint is
                    // pushed only sideways.
                    if (len > 0.0001f) off -= seg * (Vector3.Dot(off, seg) / (len * len));

                    // The offset is at most the smaller of maxOff and len times rough, since the
                    // random vector's length is under 1.
                    pts[i + half] = (a + b) * 0.5f + off * Mathf.Min(maxOff, len * rough);
                }
                step = half;
            }
        }

        // Sets the point count only when it changes.
        private static void Put(LineRenderer lr, Vector3[] pts, int count)
        {
            if (lr.positionCount != count) lr.positionCount = count;
            for (int i = 0; i < count; i++) lr.SetPosition(i, pts[i]);
        }

        private static void Tint(LineRenderer lr, Color c, float alpha, float width)
        {
            // Scales the colour's own alpha rather than replacing it, so the halo's 0.4 or 0.6
            // base stays a ceiling.
            c.a *= Mathf.Clamp01(alpha);
            lr.startColor = lr.endColor = c;
            lr.widthMultiplier = Mathf.Max(0f, width);
        }

        /// <summary>
        /// Cubic ease-out: 0.5 maps to 0.875, so most of the change happens early.
        /// </summary>
        private static float EaseOut(float t)
        {
            t = Mathf.Clamp01(t);
            float inv = 1f - t;
            return 1f - inv * inv * inv;
        }

        // Runs a fork out from an existing point, and has it branch once more
        // if it has room. Returns how many forks exist now, so the caller can
        // keep one line each.
        private static int Grow(LineRenderer[] branch, Vector3[][] branchPts, int[] branchLevel,
            int used, Vector3 start, Vector3 dir, float length, int level, float maxOff)
        {
            // Stops when no line is left or the fork would be shorter than 0.15 units, so a short
            // bolt may get no forks at all.
            if (used >= branch.Length || length < 0.15f) return used;

            int me = used++;
            // Bends the parent direction by a random unit vector scaled by 0.9, so forks lean
            // along the bolt but spread out.
            var end = (dir + Random.onUnitSphere * 0.9f).normalized;
            var pts = branchPts[me];
            pts[0] = start;
            pts[8] = start + end * length;
            // Nine points is eight spans, so Jag halves them in three passes.
            Jag(pts, 9, 0.3f, maxOff * 0.5f);
            Put(branch[me], pts, 9);
            branch[me].enabled = true;
            // Level 1 marks a fork off the trunk; Strike draws those wider and brighter than
            // level-2 sub-forks.
            branchLevel[me] = level;

            // A fork has a 60% chance of one sub-fork at half its length, rooted in its middle
            // points. Level 2 never branches again.
            if (level < 2 && Random.value < 0.6f)
            {
                used = Grow(branch, branchPts, branchLevel, used, pts[Random.Range(2, 6)], end, length * 0.5f, level + 1, maxOff);
            }
            return used;
        }
    }
}
