/*
 * Builds the visual effects for units and abilities. Public methods put together effects from the
 * helper classes MC_FxPlus, MC_Vfx, MC_Fx3, MC_FxSwirl and MC_Feel, placed at a point, along a
 * path or on a unit. The IEnumerator methods animate effects over time. Timed effects run through
 * Go, which starts the routine on the lazily found kit runner, wrapped in Safe, so an exception
 * stops only that one effect. Ring and Smoke first offer their work to MC_CelRoute and build their
 * own pieces only when it declines. The only shared state is the cached runner and the lazily
 * built petal texture.
 */
using Landfall.TABS;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace GarneNo
{
    public static class MC_FxRework
    {
        /// <summary>
        /// Cached runner behind R. It is re-read from MC_KitRunner.Instance whenever it compares
        /// equal to null, so a lookup that found nothing is tried again on the next access.
        /// </summary>
        internal static MC_KitRunner runner;
        internal static Texture2D petalTex;

        public static MC_KitRunner R
        {
            get
            {
                // If Instance is still null, R returns null and the next access looks again; Go
                // checks for that before starting anything.
                if (runner == null) runner = MC_KitRunner.Instance;
                return runner;
            }
        }

        /// <summary>Runs an effect coroutine on the kit runner; an effect that
        /// cannot be started is ignored.</summary>
        public static void Go(IEnumerator routine)
        {
            // Wrapping in Safe means an exception inside the effect ends only that coroutine with
            // a warning. This catch covers failures while starting it, so callers never see an
            // exception from Go.
            try { if (R != null) R.StartCoroutine(Safe(routine)); }
            catch (Exception) { }
        }

        internal static Vector3 Flat(Vector3 v)
        {
            v.y = 0f;
            // Only the horizontal part of the direction is kept. Anything shorter than 0.01 falls
            // back to world forward: (3, 1, 4) gives (0.6, 0, 0.8), while (0, 5, 0) gives forward.
            return v.sqrMagnitude < 1e-4f ? Vector3.forward : v.normalized;
        }

        internal static Vector3 Head(DataHandler d)
        {
            if (d == null) return Vector3.zero;
            // A null handler gives the world origin. Without a head bone, a point 0.8 units above
            // the main rig is used instead, so mainRig must exist in that case.
            return d.head != null ? d.head.position : d.mainRig.position + Vector3.up * 0.8f;
        }

        // ================================================================ hands

        internal static Transform Hand(DataHandler d, bool right)
        {
            // The handler itself is not checked, so callers pass a non-null one. A missing hand
            // bone falls back to the main rig, so the result is never null while the rig exists.
            var h = right ? d.rightHand : d.leftHand;
            return h != null ? h : d.mainRig.transform;
        }

        // ============================================================ sizes

        /// <summary>How big the unit actually is, from its lossy scale:
        /// effects and numbers are authored for a full-size unit.</summary>
        internal static float Scale(DataHandler d)
        {
            // A null handler or unit gives 1. Otherwise the lossy Y scale is clamped to 0.3 to 6:
            // a unit scaled 0.1 counts as 0.3, one scaled 2 counts as 2.
            return d == null || d.unit == null ? 1f : Mathf.Clamp(d.unit.transform.lossyScale.y, 0.3f, 6f);
        }

        // ============================================================ aerials

        /// <summary>The routed ring: a cel ring when the route takes it, a textured
        /// ring piece otherwise.</summary>
        public static MC_FxAnim Ring(Vector3 pos, Vector3 normal, Color colour,
            float from, float to, float life)
        {
            // Radii are scaled by the global FxScale and the colour is passed through Tint before
            // routing, so the cel route and the textured piece receive the same values. The result
            // is null when the cel route draws the ring, so callers must check it before touching
            // its fields.
            from *= MC_KitRunner.FxScale; to *= MC_KitRunner.FxScale;
            colour = MC_KitRunner.Tint(colour);
            return MC_CelRoute.Ring(pos, normal, colour, from, to, life)
                ? null : RingPiece(pos, normal, colour, from, to, life);
        }

        public static MC_FxAnim RingPiece(Vector3 pos, Vector3 normal, Color colour,
            float from, float to, float life)
        {
            // A zero-length normal cannot feed LookRotation, so any normal with squared length up
            // to 0.001 falls back to facing up.
            MC_FxAnim a = MC_FxPlus.Piece("MC_FxRing", MC_FxPlus.Quad, MC_FxPlus.RingTex,
                colour, pos, Quaternion.LookRotation(normal.sqrMagnitude > 0.001f ? normal : Vector3.up), life);
            // Quad scale is radius times 2.2, with a floor of 0.05 on the radius: from 0.3 gives a
            // 0.66 quad, and from 0 gives 0.11.
            a.from = Vector3.one * Mathf.Max(0.05f, from) * 2.2f;
            a.to = Vector3.one * Mathf.Max(0.05f, to) * 2.2f;
            // Unlike Ring, RingPiece applies neither FxScale nor Tint, so FieldEdge, which calls
            // it directly, draws at the raw radius and colour. FieldEdge also overrides these two
            // fractions.
            a.inFrac = 0.05f;
            a.outFrac = 0.8f;
            return a;
        }

        public static MC_BeamAnim Ribbon(Vector3[] pts, Color colour, float width, float life)
        {
            // Passes the call to BeamPiece with a fixed last argument of 0.85. The fire and water
            // dash ribbons both draw through it.
            return MC_FxPlus.BeamPiece(pts, colour, width, life, 0.85f);
        }

        internal static Vector3[] Arc(Vector3 centre, Vector3 a, Vector3 b, float radius,
            float fromDeg, float toDeg, int n)
        {
            // Places points on a circle of the given radius in the plane spanned by a and b,
            // evenly spaced in angle with both ends included. With n of 5 from 0 to 90, the points
            // fall at 0, 22.5, 45, 67.5 and 90 degrees. The step divides by n minus 1, so n must
            // be at least 2. The curve is a true circle only when a and b are perpendicular unit
            // vectors.
            Vector3[] pts = new Vector3[n];
            for (int i = 0; i < n; i++)
            {
                float ang = Mathf.Lerp(fromDeg, toDeg, i / (float)(n - 1)) * Mathf.Deg2Rad;
                pts[i] = centre + (a * Mathf.Cos(ang) + b * Mathf.Sin(ang)) * radius;
            }
            return pts;
        }

        // ============================================================== clouds

        /// <summary>A puff of smoke at a point.</summary>
        public static void Smoke(Vector3 at, Color colour, float seconds, float size, float rate = 40f)
        {
            // When the cel route takes the puff, nothing else is created, and rate is not used.
            if (MC_CelRoute.Smoke(at, colour, seconds, size)) return;
            GameObject host = new GameObject("MC_SmokeAt");
            host.transform.position = at;
            ParticleSystem ps = MC_FxPlus.Puffs(host.transform, colour, seconds, rate, size, 1.5f);
            // The host lives two seconds past the emission window. Stop only ends emission without
            // clearing, so puffs already in the air can finish before the host goes.
            UnityEngine.Object.Destroy(host, seconds + 2f);
            // The check matters because the host may already be gone; for a destroyed Unity object
            // the null comparison is true.
            MC_PQ.Later(seconds, () => { if (ps != null) ps.Stop(); });
        }

        public static void Poof(Vector3 at, float size = 1f)
        {
            // A short, dense white puff (0.25 s at 160 per second), a burst and a ground
            // shockwave. The size argument scales all three together.
            Smoke(at, new Color(0.95f, 0.95f, 0.95f, 0.85f), 0.25f, 1.4f * size, 160f);
            MC_Vfx.Burst(at, new Color(1f, 1f, 1f, 0.8f), 20, 3f * size, 0.6f * size, 0.6f, -0.2f, 0.5f * size);
            MC_FxPlus.Shockwave(MC_PFx.Ground(at), 0.2f, 1.6f * size, new Color(1f, 1f, 1f, 0.6f), 0.35f);
        }

        // ====================================================== swords & dashes

        public static MC_BeamDress BeamDress(string name, Color colour, float width, DataHandler data)
        {
            return new MC_BeamDress(name, colour, width, data);
        }

        public static MC_WaveDress WaveDress(string name, Color colour, float width)
        {
            return new MC_WaveDress(name, colour, width);
        }

        /// <summary>Small effects along a straight line between two points.</summary>
        public static void DashDress(string name, Vector3 from, Vector3 to, Color colour)
        {
            // Called before the guard, so the hit-feel dash fires even for dashes too short to
            // draw.
            MC_CelHitFeel.Dash(from, to);
            try
        {
            Vector3 d = to - from;
            float len = d.magnitude;
            // Dashes under 0.3 units draw nothing further. This also keeps the division by len
            // below away from near-zero lengths.
            if (len < 0.3f) return;
            d /= len;
            // The horizontal perpendicular to the dash, which the ribbons use to coil sideways. A
            // purely vertical dash yields a zero vector here.
            Vector3 side = Vector3.Cross(Vector3.up, d).normalized;
            switch (name)
            {
                case "Chidori":
                {
                    // Places one glow roughly every 1.2 units, ends included, with at least 2 and
                    // at most 20. A 6-unit dash gives 5 glows at 0, 1.5, 3, 4.5 and 6 units, with
                    // streaks on the first, third and fifth.
                    int n = Mathf.Clamp(Mathf.RoundToInt(len / 1.2f), 2, 20);
                    for (int i = 0; i < n; i++)
                    {
                        Vector3 p = MC_PFx.Ground(Vector3.Lerp(from, to, i / (float)(n - 1)));
                        MC_FxPlus.GroundGlow(null, p, colour, 1.2f, 0.9f);
                        if (i % 2 == 0) MC_FxPlus.Streaks(p + Vector3.up * 0.2f, colour, 6, 5f, 0.3f, 0.06f, 1f);
                    }
                    // The lightning scar is left only at the landing point, not along the path.
                    MC_Feel.Scar(MC_PFx.Ground(to), 0.8f, MC_Element.Lightning);
                    break;
                }
                case "Flame Breathing - Rengoku":
                case "Sun Breathing - Thirteenth Form":
                case "Hinokami Kagura":
                case "Fire Jet Dash":
                    FireRibbon(from, to, side, colour);
                    break;
                case "Constant Flux":
                case "Water Wheel":
                    WaterRibbon(from, to, side, colour);
                    break;
                // Draws a white glow and an expanding white ring at the departure point and a
                // coloured glow at the arrival. Names matching no case draw nothing beyond the
                // hit-feel dash.
                case "Flash Step":
                case "Instant Transmission":
                {
                    MC_FxPlus.Glow(from, new Color(1f, 1f, 1f, 0.6f), 1.6f, 0.25f, false);
                    MC_FxPlus.Glow(to, colour, 1.8f, 0.3f, true);
                    Ring(from, Vector3.up, new Color(1f, 1f, 1f, 0.6f), 0.3f, 1.2f, 0.25f);
                    break;
                }
            }
            }
            catch (Exception) { }
        }

        internal static void FireRibbon(Vector3 from, Vector3 to, Vector3 side, Color colour)
        {
            // Draws two interleaved coils. The second pass shifts the phase by pi, so its sideways
            // and vertical offsets mirror the first and the two ribbons braid around the straight
            // line.
            const int n = 24;
            for (int pass = 0; pass < 2; pass++)
            {
                Vector3[] pts = new Vector3[n];
                float phase = pass * Mathf.PI;
                for (int i = 0; i < n; i++)
                {
                    float u = i / (float)(n - 1);
                    // The envelope sin(pi u) is zero at both ends, so each coil starts and ends on
                    // the dash line. It swings widest in the middle, up to 0.7 units sideways,
                    // across one and a half sideways waves.
                    float coil = Mathf.Sin(u * Mathf.PI * 3f + phase) * 0.7f * Mathf.Sin(u * Mathf.PI);
                    // Height swings between -0.1 and 0.7 above the line. At the far end, cos(3 pi)
                    // puts the first pass at -0.1, while the second pass, shifted by pi, sits at
                    // 0.7.
                    pts[i] = Vector3.Lerp(from, to, u) + side * coil
                        + Vector3.up * (0.3f + Mathf.Cos(u * Mathf.PI * 3f + phase) * 0.4f);
                }
                // The outer pass uses the caller's colour at width 0.7. The inner pass is a fixed
                // golden core at half that width. Both live 0.6 s.
                Ribbon(pts, pass == 0 ? colour : new Color(1f, 0.85f, 0.3f), pass == 0 ? 0.7f : 0.35f, 0.6f);
            }
            // Six glows at fifths of the path, both ends included, each 0.3 units above it.
            for (int i = 0; i < 6; i++)
                MC_FxPlus.Glow(Vector3.Lerp(from, to, i / 5f) + Vector3.up * 0.3f, colour, 1.6f, 0.4f, false);
            // The ember radius is half the dash length, so embers spread from the midpoint over
            // the whole path.
            MC_Feel.Embers(Vector3.Lerp(from, to, 0.5f), (to - from).magnitude * 0.5f, 1.2f);
        }

        internal static void WaterRibbon(Vector3 from, Vector3 to, Vector3 side, Color colour)
        {
            // A single coil of 2.5 half-waves with no taper. It starts on the line at height 1.0.
            // At the far end sin(2.5 pi) is 1, so the ribbon finishes 0.9 units to the side of the
            // target and 0.4 up.
            const int n = 28;
            Vector3[] pts = new Vector3[n], wave = new Vector3[n];
            for (int i = 0; i < n; i++)
            {
                float u = i / (float)(n - 1);
                float coil = Mathf.Sin(u * Mathf.PI * 2.5f);
                pts[i] = Vector3.Lerp(from, to, u) + side * coil * 0.9f
                    + Vector3.up * (0.4f + Mathf.Cos(u * Mathf.PI * 2.5f) * 0.6f);
                // The pale foam crest follows the same curve 0.18 units higher, as a thinner,
                // shorter-lived ribbon.
                wave[i] = pts[i] + Vector3.up * 0.18f;
            }
            Ribbon(pts, colour, 0.9f, 0.7f);
            Ribbon(wave, new Color(0.9f, 0.97f, 1f, 0.9f), 0.25f, 0.55f);
            // Five spray bursts at quarters of the path, both ends included, each half a unit up.
            for (int i = 0; i < 5; i++)
                MC_Vfx.Burst(Vector3.Lerp(from, to, i / 4f) + Vector3.up * 0.5f,
                    new Color(0.8f, 0.92f, 1f), 10, 3f, 0.18f, 0.6f, 1.2f, 0.3f);
        }

        public static void SpiralHit(Vector3 at, Vector3 dir, Color colour)
        {
            // Both rings use dir as their normal, so they face along the hit direction instead of
            // lying flat. Because they go through Ring, either may be drawn by the cel route.
            MC_FxSwirl.Make(null, colour, 0.6f, 2.2f, 0.45f, 6, 1400f, at);
            Ring(at, dir, colour, 0.3f, 2.4f, 0.35f);
            Ring(at, dir, Color.white, 0.2f, 1.4f, 0.25f);
            MC_FxPlus.Glow(at, Color.Lerp(colour, Color.white, 0.5f), 3f, 0.35f, true);
            MC_FxPlus.Streaks(at, colour, 40, 14f, 0.35f, 0.08f, 0f);
            MC_Feel.Scar(MC_PFx.Ground(at), 1.2f, MC_Element.Wind);
        }

        // ======================================================== projectiles

        /// <summary>A shuriken: a glowing core edged with a real whirring blade.</summary>
        public static GameObject Shuriken(Color colour, float size)
        {
            // Blade and rim are placed at the orb and then parented with their world pose kept, so
            // they travel with it. They spin in opposite directions (1600 and -700) and are given
            // a 30-second life.
            GameObject bolt = MC_Vfx.Orb(colour, size, true);
            MC_FxAnim blade = MC_FxPlus.Piece("MC_ShurikenBlades", MC_FxPlus.Quad, MC_FxPlus.StarTex,
                new Color(0.9f, 0.97f, 1f), bolt.transform.position, Quaternion.Euler(90f, 0f, 0f), 30f);
            blade.transform.SetParent(bolt.transform, true);
            // Setting from equal to to means the piece neither grows nor shrinks. The blade is
            // scale 6 against the rim's 3.4, so its star points reach past the rim.
            blade.from = blade.to = Vector3.one * 6f;
            blade.spin = 1600f;
            blade.inFrac = blade.outFrac = 0.01f;
            MC_FxAnim rim = MC_FxPlus.Piece("MC_ShurikenRim", MC_FxPlus.Quad, MC_FxPlus.RingTex,
                colour, bolt.transform.position, Quaternion.Euler(90f, 0f, 0f), 30f);
            rim.transform.SetParent(bolt.transform, true);
            rim.from = rim.to = Vector3.one * 3.4f;
            rim.spin = -700f;
            rim.inFrac = rim.outFrac = 0.01f;
            MC_FxSwirl.Make(bolt.transform, colour, 0.5f, 0.5f, 30f, 4, 1200f);
            return bolt;
        }

        // ===================================================== sphere effects

        public static void WindSphere(Vector3 at, float radius, float seconds, Color colour)
        {
            // Only Needles runs on as a coroutine. The swirl, glow and shockwave are created once
            // with their own lifetimes.
            MC_FxSwirl.Make(null, new Color(0.95f, 0.98f, 1f, 0.8f), radius * 0.5f, radius, seconds, 9, 900f, at);
            MC_FxPlus.Glow(at, new Color(0.85f, 0.95f, 1f), radius * 2.2f, seconds, false);
            Go(Needles(at, radius, seconds, colour));
            MC_FxPlus.Shockwave(MC_PFx.Ground(at), 0.5f, radius * 1.4f, colour, 0.6f);
        }

        internal static IEnumerator Needles(Vector3 at, float radius, float seconds, Color colour)
        {
            // Every 0.04 s, four white needles appear. Each starts at a random point inside the
            // sphere and reaches half a radius in a random direction. A 1-second sphere gives
            // about 25 rounds, roughly 100 needles, and fewer if frames are slower than the wait.
            float end = Time.time + seconds;
            while (Time.time < end)
            {
                for (int i = 0; i < 4; i++)
                {
                    Vector3 a = at + UnityEngine.Random.insideUnitSphere * radius;
                    Vector3 b = a + UnityEngine.Random.onUnitSphere * radius * 0.5f;
                    MC_FxPlus.Beam(new[] { a, b }, Color.white, 0.05f, 0.12f, 0.7f);
                }
                yield return new WaitForSeconds(0.04f);
            }
        }

        public static void Vortex(Vector3 at, Color colour, float radius, float seconds, bool inward)
        {
            // Inward, the swirl runs from the full radius down to 15 percent at 1100, with a glow
            // darkened to 30 percent of the colour. Outward, it runs from 30 percent out to the
            // full radius at 600, with the plain colour.
            MC_FxSwirl spiral = MC_FxSwirl.Make(null, colour, inward ? radius : radius * 0.3f,
                inward ? radius * 0.15f : radius, seconds, 7, inward ? 1100f : 600f, at);
            spiral.spiral = true;
            MC_FxPlus.Glow(at, inward ? new Color(colour.r * 0.3f, colour.g * 0.3f, colour.b * 0.3f, 0.9f) : colour,
                radius * 0.8f, seconds, false);
            Go(Inflow(at, radius, seconds, colour, inward));
        }

        /// <summary>
        /// Emits one streak every 0.03 s. Inward streaks start on a sphere 1.4 radii out and bend
        /// through a jittered midpoint into the centre. Outward streaks shoot straight from the
        /// centre to that sphere.
        /// </summary>
        internal static IEnumerator Inflow(Vector3 at, float radius, float seconds, Color colour, bool inward)
        {
            float end = Time.time + seconds;
            while (Time.time < end)
            {
                Vector3 a = at + UnityEngine.Random.onUnitSphere * radius * 1.4f;
                if (inward)
                    MC_FxPlus.Beam(new[] { a, Vector3.Lerp(a, at, 0.5f) + UnityEngine.Random.insideUnitSphere * 0.4f, at },
                        colour, 0.06f, 0.18f, 0.7f);
                else
                    MC_FxPlus.Beam(new[] { at, a }, colour, 0.05f, 0.15f, 0.7f);
                yield return new WaitForSeconds(0.03f);
            }
        }

        // ============================================================ trails

        /// <summary>A line left behind a mover.</summary>
        public static void Trench(GameObject mover, Color colour, float width)
        {
            // Each call adds another MC_TrenchTrail component, so calling it twice on the same
            // mover gives two trails. A null mover is ignored.
            if (mover != null) mover.AddComponent<MC_TrenchTrail>().Init(colour, width);
        }

        // ============================================================== discs

        public static void SwirlOn(GameObject orb, Color colour, float size, int loops = 6)
        {
            // Start and end sizes are equal, so the swirl keeps one size around the orb for its
            // 30-second life. A null orb is ignored.
            if (orb != null) MC_FxSwirl.Make(orb.transform, colour, size, size, 30f, loops, 700f);
        }

        public static GameObject Disc(Color colour, float size)
        {
            // The root starts at the world origin, and the pieces are parented with their local
            // pose, so they sit at the root's centre and follow wherever the caller moves the
            // disc. It is built from three stacked flat quads: a glow face, a lighter rim spinning
            // at 2000 and star teeth spinning at 2600.
            GameObject d = new GameObject("MC_Disc");
            MC_FxAnim face = MC_FxPlus.Piece("MC_DiscFace", MC_FxPlus.Quad, MC_FxPlus.GlowTex, colour,
                Vector3.zero, Quaternion.Euler(90f, 0f, 0f), 30f);
            face.transform.SetParent(d.transform, false);
            face.from = face.to = Vector3.one * size * 2.4f;
            face.inFrac = face.outFrac = 0.01f;
            MC_FxAnim rim = MC_FxPlus.Piece("MC_DiscRim", MC_FxPlus.Quad, MC_FxPlus.RingTex,
                Color.Lerp(colour, Color.white, 0.6f), Vector3.zero, Quaternion.Euler(90f, 0f, 0f), 30f);
            rim.transform.SetParent(d.transform, false);
            rim.from = rim.to = Vector3.one * size * 2.2f;
            rim.spin = 2000f;
            rim.inFrac = rim.outFrac = 0.01f;
            MC_FxAnim teeth = MC_FxPlus.Piece("MC_DiscTeeth", MC_FxPlus.Quad, MC_FxPlus.StarTex,
                colour, Vector3.zero, Quaternion.Euler(90f, 0f, 0f), 30f);
            teeth.transform.SetParent(d.transform, false);
            teeth.from = teeth.to = Vector3.one * size * 2.6f;
            teeth.spin = 2600f;
            teeth.inFrac = teeth.outFrac = 0.01f;
            // A point light of range 6 in the disc's colour, plus MC_DiscSparks coloured the same,
            // travel with the root.
            Light light = d.AddComponent<Light>();
            light.color = colour; light.range = 6f; light.intensity = 3f;
            d.AddComponent<MC_DiscSparks>().colour = colour;
            // The whole disc is destroyed after 20 seconds, and its children go with it even
            // though the pieces were given 30.
            UnityEngine.Object.Destroy(d, 20f);
            return d;
        }

        public static void BigBang(Vector3 at, float radius, Color colour)
        {
            // Everything scales with radius: a flash three radii wide, a pillar three radii tall,
            // and a coloured shockwave to 1.8 radii under a white one to 1.2.
            MC_FxPlus.Glow(at, Color.white, radius * 3f, 0.4f, true);
            MC_FxSwirl.Make(null, colour, radius * 0.3f, radius * 1.1f, 0.6f, 8, 300f, at);
            MC_FxPlus.Pillar(MC_PFx.Ground(at), colour, radius * 0.6f, radius * 3f, 0.9f);
            MC_FxPlus.Shockwave(MC_PFx.Ground(at), 0.5f, radius * 1.8f, colour, 0.7f);
            MC_FxPlus.Shockwave(MC_PFx.Ground(at), 0.5f, radius * 1.2f, Color.white, 0.4f);
        }

        // ========================================== stormy skies and dragons

        public static void Strike(Vector3 ground, Color colour, float scale)
        {
            // The bolt starts 26 units above the ground point with up to 2 units of random jitter,
            // so repeated strikes do not trace the same path.
            Vector3 sky = ground + Vector3.up * 26f + UnityEngine.Random.insideUnitSphere * 2f;
            // A thin white bolt and a wider coloured one share the same start and end. The scale
            // argument multiplies the size arguments of the bolts, pillar, shockwave, glow and
            // scar.
            MC_Vfx.Lightning(sky, ground, Color.white, 0.3f * scale, 0.35f, 16, 1.2f * scale);
            MC_Vfx.Lightning(sky, ground, colour, 0.7f * scale, 0.45f, 16, 1.6f * scale);
            MC_FxPlus.Pillar(ground, colour, 0.8f * scale, 14f * scale, 0.4f);
            MC_FxPlus.Shockwave(ground, 0.2f, 3f * scale, colour, 0.4f);
            MC_FxPlus.Glow(ground + Vector3.up * 0.5f, Color.white, 4f * scale, 0.3f, true);
            MC_Feel.Scar(ground, 1.2f * scale, MC_Element.Lightning);
            MC_Feel.Flicker(ground, colour, true, 0.35f, 30f);
        }

        internal static IEnumerator StormSky(Vector3 ground, float seconds)
        {
            // A dark smoke cloud 28 units up lasts the full duration. Each frame has a 20 percent
            // chance of a pale flicker within 8 units of it, so the flash rate follows the frame
            // rate: about 12 per second at 60 frames per second.
            Vector3 sky = ground + Vector3.up * 28f;
            Smoke(sky, new Color(0.12f, 0.12f, 0.16f, 0.9f), seconds, 6f, 60f);
            float end = Time.time + seconds;
            while (Time.time < end)
            {
                if (UnityEngine.Random.value < 0.2f)
                    MC_Feel.Flicker(sky + UnityEngine.Random.insideUnitSphere * 8f,
                        new Color(0.7f, 0.8f, 1f), true, 0.1f, 40f);
                yield return null;
            }
        }

        public static void Dragon(Vector3 sky, Vector3 ground, Color colour)
        {
            const int n = 30;
            Vector3[] pts = new Vector3[n];
            // When sky is straight above ground, the flattened direction is world forward either
            // way, so side becomes world right.
            Vector3 side = Vector3.Cross(Vector3.up, Flat(ground - sky + Vector3.forward * 0.01f)).normalized;
            for (int i = 0; i < n; i++)
            {
                float u = i / (float)(n - 1);
                // A sideways swing of 5 units and a forward swing of 3 both shrink with (1 - u).
                // The body therefore writhes widest at the sky end and lands exactly on the ground
                // point.
                pts[i] = Vector3.Lerp(sky, ground, u)
                    + side * Mathf.Sin(u * Mathf.PI * 3f) * 5f * (1f - u)
                    + Vector3.forward * Mathf.Cos(u * Mathf.PI * 2f) * 3f * (1f - u);
            }
            MC_FxPlus.Beam(pts, colour, 2.4f, 0.7f, 0.7f);
            MC_FxPlus.Beam(pts, Color.white, 0.8f, 0.55f, 0.7f);
            // pts[1] is the second point, near the top, which gives the head its glow.
            MC_FxPlus.Glow(pts[1], colour, 6f, 0.5f, true);
            // Branch bolts start from every third point, 0 through 27: ten branches of up to 3
            // units each.
            for (int i = 0; i < n - 1; i += 3)
                MC_Vfx.Lightning(pts[i], pts[i] + UnityEngine.Random.onUnitSphere * 3f, colour, 0.1f, 0.3f, 6, 0.6f);
            MC_FxPlus.Shockwave(ground, 0.5f, 10f, colour, 0.8f);
            MC_Feel.Scar(ground, 4f, MC_Element.Lightning);
            MC_Feel.Thunder(ground);
        }

        // ============================================================= fire

        public static void FireNova(Vector3 ground, float radius, Color colour)
        {
            MC_FxPlus.Shockwave(ground, 0.3f, radius, colour, 0.5f);
            MC_FxPlus.Shockwave(ground, 0.3f, radius * 0.8f, new Color(1f, 0.85f, 0.3f), 0.35f);
            // Ring glow count follows radius. Radius 3 gives 12 glows every 30 degrees at 2.7
            // units out and 0.5 up; radius 1 is raised to 8 and radius 12 is capped at 40.
            int n = Mathf.Clamp(Mathf.RoundToInt(radius * 4f), 8, 40);
            for (int i = 0; i < n; i++)
            {
                Vector3 p = ground + Quaternion.AngleAxis(i * 360f / n, Vector3.up)
                    * Vector3.forward * radius * 0.9f + Vector3.up * 0.5f;
                MC_FxPlus.Glow(p, colour, 1.4f, 0.5f, false);
            }
            MC_Fx3.FlameJet(ground + Vector3.up * 0.3f, Vector3.up, 2f, 60f, colour, 0.3f, 0.8f);
            MC_Feel.Scar(ground, radius * 0.6f, MC_Element.Fire);
            MC_Feel.Embers(ground, radius, 1.5f);
        }

        // ============================================================= poison

        public static void PoisonFx(Vector3 ground, float radius, float seconds, Color colour)
        {
            // The smoke is a muted version of the colour at 55 percent alpha, and its rate grows
            // with radius: radius 2 gives 37 puffs a second.
            Smoke(ground + Vector3.up * 0.4f, new Color(colour.r * 0.6f, colour.g * 0.8f, colour.b * 0.4f, 0.55f),
                seconds, radius * 0.9f, 25f + radius * 6f);
            MC_FxPlus.GroundGlow(null, ground, new Color(colour.r, colour.g, colour.b, 0.5f), radius * 2f, seconds);
            Go(Bubbles(ground, radius, seconds, colour));
        }

        internal static IEnumerator Bubbles(Vector3 ground, float radius, float seconds, Color colour)
        {
            float end = Time.time + seconds;
            while (Time.time < end)
            {
                // Flat of a random unit vector gives a horizontal direction, scaled by a uniform
                // random fraction of the radius. Bubbles therefore cluster toward the centre of
                // the disc rather than spreading evenly over its area.
                Vector3 p = ground + Flat(UnityEngine.Random.onUnitSphere) * UnityEngine.Random.value * radius
                    + Vector3.up * 0.2f;
                MC_Vfx.Burst(p, colour, 3, 0.8f, 0.25f, 1f, -0.4f, 0.1f);
                yield return new WaitForSeconds(0.08f);
            }
        }

        // ================================================================= ice

        public static void FrostWave(Vector3 ground, float radius)
        {
            Color blue = new Color(0.65f, 0.9f, 1f);
            MC_FxPlus.Shockwave(ground, 0.3f, radius, blue, 0.6f);
            MC_FxPlus.GroundGlow(null, ground, new Color(0.8f, 0.95f, 1f, 0.6f), radius * 2.2f, 1.5f);
            // Spike count follows radius: radius 4 gives 8, clamped to 5 to 20. Each spike lands
            // at a random angle between 30 and 100 percent of the radius, pointing up with a
            // random tilt, and its last argument rises by 0.02 per spike.
            int n = Mathf.Clamp(Mathf.RoundToInt(radius * 2f), 5, 20);
            for (int i = 0; i < n; i++)
            {
                Vector3 p = MC_PFx.Ground(ground + Quaternion.AngleAxis(UnityEngine.Random.value * 360f, Vector3.up)
                    * Vector3.forward * radius * UnityEngine.Random.Range(0.3f, 1f));
                MC_Fx3.Spike(p, (Vector3.up + UnityEngine.Random.insideUnitSphere * 0.4f).normalized,
                    UnityEngine.Random.Range(0.4f, 1.2f), 0.25f, 1.6f, i * 0.02f);
            }
            MC_Vfx.Burst(ground + Vector3.up * 0.5f, Color.white, 40, 4f, 0.2f, 0.8f, -0.1f, radius * 0.5f);
        }

        // ============================================================= earth

        public static void WallRise(Vector3 at, Vector3 dir, Color colour)
        {
            MC_Feel.RaiseDebris(at, 1f, 0.8f, 12);
            // Five rock spikes sit at steps of -2 to 2 times 0.9 along the horizontal
            // perpendicular to dir, spanning 3.6 units across the centre.
            Vector3 side = Vector3.Cross(Vector3.up, dir).normalized;
            for (int i = -2; i <= 2; i++)
                MC_Fx3.RockSpike(MC_PFx.Ground(at + side * i * 0.9f), 1.2f, 0.6f, 1.2f);
            MC_FxPlus.Shockwave(MC_PFx.Ground(at), 0.3f, 3f, new Color(0.7f, 0.62f, 0.5f, 0.8f), 0.45f);
        }

        internal static IEnumerator ChibakuFx(Vector3 ground, float radius, float seconds)
        {
            // The gathering point is 9 units above the ground, and its dark glow outlasts the pull
            // by 0.6 s.
            Vector3 sky = ground + Vector3.up * 9f;
            MC_FxPlus.Glow(sky, new Color(0f, 0f, 0f, 0.9f), 2.5f, seconds + 0.6f, false);
            MC_FxSwirl cloud = MC_FxSwirl.Make(null, new Color(0.45f, 0.38f, 0.3f, 0.9f), radius, 2f, seconds, 8, 200f, sky);
            cloud.spiral = true;
            MC_Feel.RaiseDebris(ground, 1.5f, seconds, 20);
            float end = Time.time + seconds;
            List<Transform> rocks = new List<Transform>();
            while (Time.time < end)
            {
                // One rock per 0.05 s tick until 30 exist, which is about 1.5 seconds of spawning.
                if (rocks.Count < 30)
                {
                    GameObject rock = GameObject.CreatePrimitive(PrimitiveType.Cube);
                    // The collider is removed, so the rocks are only visual and never push units
                    // or each other.
                    UnityEngine.Object.Destroy(rock.GetComponent<Collider>());
                    rock.GetComponent<MeshRenderer>().sharedMaterial = MC_Debris.RockMat;
                    rock.transform.localScale = Vector3.one * UnityEngine.Random.Range(0.3f, 0.9f);
                    rock.transform.rotation = UnityEngine.Random.rotation;
                    rock.transform.position = ground + Flat(UnityEngine.Random.onUnitSphere) * UnityEngine.Random.Range(1f, radius * 1.5f);
                    rocks.Add(rock.transform);
                    // Rocks are destroyed two seconds after the pull ends, so they hang where the
                    // loop left them for that time.
                    UnityEngine.Object.Destroy(rock.gameObject, seconds + 2f);
                }
                foreach (Transform r in rocks)
                {
                    if (r == null) continue;
                    Vector3 pull = sky - r.position;
                    Vector3 swirl = Vector3.Cross(Vector3.up, pull).normalized;
                    // Each tick moves a rock toward the centre at 6 units per second plus 4 around
                    // it, scaled by the last frame's deltaTime.
                    r.position += (pull.normalized * 6f + swirl * 4f) * Time.deltaTime;
                    // Rocks that come within 1.6 units are pushed back onto a 1.6-unit shell, so
                    // they pack into a ball around the centre instead of collapsing onto one
                    // point.
                    if (pull.magnitude < 1.6f) r.position = sky + (r.position - sky).normalized * 1.6f;
                    r.Rotate(90f * Time.deltaTime, 140f * Time.deltaTime, 0f);
                }
                yield return new WaitForSeconds(0.05f);
            }
        }

        // ===================================================== storm and light

        /// <summary>Falling petals: a layer of petal billboards drifting around the
        /// anchor, with living petal rivers winding through it.</summary>
        public static void Petals(Vector3 centre, float radius, float seconds, Color colour)
        {
            GameObject host = new GameObject("MC_Petals");
            host.transform.position = centre;
            ParticleSystem ps = host.AddComponent<ParticleSystem>();
            // A freshly added ParticleSystem may already be playing, and Unity does not allow
            // duration to change while it plays. It is stopped and cleared before setup for that
            // reason.
            ps.Stop(true, ParticleSystemStopBehavior.StopEmittingAndClear);
            var main = ps.main;
            main.loop = true;
            main.duration = seconds;
            main.startLifetime = new ParticleSystem.MinMaxCurve(1.2f, 2.2f);
            main.startSpeed = 0.5f;
            main.startSize = new ParticleSystem.MinMaxCurve(0.06f, 0.14f);
            main.startRotation = new ParticleSystem.MinMaxCurve(0f, Mathf.PI * 2f);
            main.startColor = new ParticleSystem.MinMaxGradient(colour,
                Color.Lerp(colour, Color.white, 0.6f));
            main.simulationSpace = ParticleSystemSimulationSpace.World;
            main.maxParticles = 2500;
            var em = ps.emission;
            // This rate is overwritten below before Play, so only 350 per second, times the
            // particle multiplier, takes effect.
            em.rateOverTime = 900f * MC_CombatHooks.Particles;
            var shape = ps.shape;
            shape.shapeType = ParticleSystemShapeType.Sphere;
            shape.radius = radius;
            var vel = ps.velocityOverLifetime;
            vel.enabled = true;
            // Orbital Y velocity carries petals around the vertical axis through the host, with a
            // small random radial and vertical drift in either direction.
            vel.orbitalY = new ParticleSystem.MinMaxCurve(2.5f, 4f);
            vel.radial = new ParticleSystem.MinMaxCurve(-0.4f, 0.2f);
            vel.y = new ParticleSystem.MinMaxCurve(-0.3f, 0.6f);
            var rol = ps.rotationOverLifetime;
            rol.enabled = true;
            rol.z = new ParticleSystem.MinMaxCurve(-6f, 6f);
            var rend = host.GetComponent<ParticleSystemRenderer>();
            rend.material = MC_FxPlus.Mat(PetalTex, false);
            rend.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
            em.rateOverTime = 350f * MC_CombatHooks.Particles;
            ps.Play();
            // Emission stops after seconds. The host is destroyed three seconds later, which is
            // enough for the longest 2.2-second petals to finish.
            MC_PQ.Later(seconds, () => { if (ps != null) ps.Stop(); });
            UnityEngine.Object.Destroy(host, seconds + 3f);
            Go(PetalRivers(centre, radius, seconds, colour));
        }

        /// <summary>The tiny white two-petal bud texture (16 wide, 32 tall) behind
        /// the petal layer and the living petal rivers.</summary>
        public static Texture2D PetalTex
        {
            get
            {
                // Built once and flagged HideAndDontSave, so it stays out of the hierarchy and is
                // not unloaded with scenes. The null check also rebuilds it if it was destroyed.
                if (petalTex == null)
                {
                    const int w = 16, h = 32;
                    petalTex = new Texture2D(w, h, TextureFormat.RGBA32, true);
                    petalTex.wrapMode = TextureWrapMode.Clamp;
                    petalTex.hideFlags = HideFlags.HideAndDontSave;
                    for (int y = 0; y < h; y++)
                    {
                        float v = y / (float)(h - 1);
                        // The half-width follows sin(pi v), which is zero at both ends, and tapers
                        // by up to 35 percent toward the top. At v 0.5 it is 0.41 of the width, so
                        // columns farther than that from the middle stay fully transparent.
                        float halfWidth = Mathf.Sin(v * Mathf.PI) * (1f - v * 0.35f) * 0.5f;
                        for (int x = 0; x < w; x++)
                        {
                            float u = x / (float)(w - 1);
                            float d = Mathf.Abs(u - 0.5f);
                            float a = 0f;
                            if (d < halfWidth)
                            {
                                float core = 1f - d / Mathf.Max(0.01f, halfWidth);
                                // Alpha is 1 at the outline and drops to 0.65 across the inner
                                // half, where core is 0.5 or more. This leaves a solid rim around
                                // a softer middle.
                                a = Mathf.Lerp(1f, 0.65f, Mathf.Clamp01(core * 2f));
                            }
                            petalTex.SetPixel(x, y, new Color(1f, 1f, 1f, a));
                        }
                    }
                    // Apply(true) uploads the pixels and regenerates the mip chain requested in
                    // the constructor.
                    petalTex.Apply(true);
                }
                return petalTex;
            }
        }

        /// <summary>A few petal streams that wind around the anchor, each leaving a
        /// soft trail, over a faint ring on the ground.</summary>
        internal static IEnumerator PetalRivers(Vector3 centre, float radius, float seconds, Color colour)
        {
            // Stream count follows radius: radius 5 gives 5 streams, clamped to 3 to 6.
            int count = Mathf.Clamp(Mathf.RoundToInt(2f + radius * 0.6f), 3, 6);
            List<Transform> heads = new List<Transform>();
            List<float> phase = new List<float>();
            Color pale = Color.Lerp(colour, Color.white, 0.45f);
            for (int i = 0; i < count; i++)
            {
                GameObject river = new GameObject("MC_PetalRiver");
                river.transform.position = centre;
                ParticleSystem ps = river.AddComponent<ParticleSystem>();
                // Stopped and cleared for the same reason as in Petals: duration cannot change
                // while the system plays.
                ps.Stop(true, ParticleSystemStopBehavior.StopEmittingAndClear);
                var main = ps.main;
                main.loop = true;
                main.duration = seconds;
                main.startLifetime = new ParticleSystem.MinMaxCurve(0.5f, 1.1f);
                main.startSpeed = new ParticleSystem.MinMaxCurve(0.2f, 1.2f);
                main.startSize = new ParticleSystem.MinMaxCurve(0.07f, 0.17f);
                main.startRotation = new ParticleSystem.MinMaxCurve(0f, Mathf.PI * 2f);
                main.startColor = new ParticleSystem.MinMaxGradient(colour, pale);
                main.simulationSpace = ParticleSystemSimulationSpace.World;
                main.maxParticles = 1500;
                var em = ps.emission;
                em.rateOverTime = 320f * MC_CombatHooks.Particles;
                var shape = ps.shape;
                shape.shapeType = ParticleSystemShapeType.Sphere;
                // The emitter sphere grows slightly with radius, to 0.55 at radius 5.
                shape.radius = 0.35f + radius * 0.04f;
                var rol = ps.rotationOverLifetime;
                rol.enabled = true;
                rol.z = new ParticleSystem.MinMaxCurve(-9f, 9f);
                var rend = river.GetComponent<ParticleSystemRenderer>();
                rend.material = MC_FxPlus.Mat(PetalTex, false);
                rend.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
                ps.Play();
                // The trail outlasts the motion loop by 0.2 s.
                MC_Vfx.Trail(river.transform, new Color(colour.r, colour.g, colour.b, 0.35f),
                    0.5f + radius * 0.04f, 0.35f, seconds + 0.2f);
                heads.Add(river.transform);
                // Phases are spread evenly around the circle, so four streams start a quarter turn
                // apart.
                phase.Add(i / (float)count * Mathf.PI * 2f);
                // Each stream object is destroyed 1.5 s after the loop ends, which lets petals up
                // to 1.1 s old finish.
                UnityEngine.Object.Destroy(river, seconds + 1.5f);
            }
            // A faint ring 0.9 units below the centre marks the area, widening from the radius to
            // 1.05 radii over the duration.
            Ring(centre - Vector3.up * 0.9f, Vector3.up, new Color(colour.r, colour.g, colour.b, 0.5f),
                radius, radius * 1.05f, seconds);
            float t0 = Time.time;
            while (Time.time < t0 + seconds)
            {
                float t = Time.time - t0;
                for (int k = 0; k < heads.Count; k++)
                {
                    if (heads[k] == null) continue;
                    float p = phase[k];
                    // Stream k circles at 2.2 plus 0.25 k radians per second, with even and odd
                    // streams turning in opposite directions.
                    float ang = p + t * (2.2f + k * 0.25f) * (k % 2 == 0 ? 1f : -1f);
                    // The orbit radius breathes between 0 and 0.9 radii.
                    float r = radius * (0.45f + 0.45f * Mathf.Sin(t * 1.1f + p * 1.7f));
                    // Lift swings between 0.3 and 1.4; after subtracting 0.6, the stream rides
                    // from 0.3 below to 0.8 above the centre.
                    float lift = 0.3f + 1.1f * (0.5f + 0.5f * Mathf.Sin(t * 1.7f + p));
                    heads[k].position = centre + new Vector3(Mathf.Cos(ang) * r, lift - 0.6f, Mathf.Sin(ang) * r);
                }
                yield return null;
            }
            // Only emission is stopped here; the objects were already scheduled for destruction.
            foreach (Transform head in heads)
            {
                if (head == null) continue;
                ParticleSystem ps = head.GetComponent<ParticleSystem>();
                if (ps != null) ps.Stop();
            }
        }

        // ============================================================= fields

        /// <summary>The glowing rim of a field, sparkling until it runs out or
        /// <paramref name="stop"/> says so.</summary>
        public static IEnumerator FieldEdge(Vector3 ground, float radius, float seconds, Color colour, Func<bool> stop)
        {
            // The edge is a thin band from 97 percent of the radius to the full radius, with its
            // fade fractions overridden to 0.1 and 0.9.
            MC_FxAnim edge = RingPiece(ground + Vector3.up * 0.05f, Vector3.up, colour, radius * 0.97f, radius, seconds);
            edge.inFrac = 0.1f;
            edge.outFrac = 0.9f;
            MC_FxPlus.GroundGlow(null, ground, new Color(colour.r, colour.g, colour.b, colour.a * 0.5f), radius * 2f, seconds);
            float end = Time.time + seconds;
            // The stop predicate is checked once per 0.15 s tick, before each round of sparks. A
            // null predicate means the edge runs for the full time.
            while (Time.time < end && (stop == null || !stop()))
            {
                // Sparks per tick grow with radius: radius 6 gives 9, clamped to 4 to 16, each at
                // a random angle on the rim.
                int n = Mathf.Clamp(Mathf.RoundToInt(radius * 1.5f), 4, 16);
                for (int i = 0; i < n; i++)
                    MC_Vfx.Burst(ground + Quaternion.AngleAxis(UnityEngine.Random.value * 360f, Vector3.up)
                        * Vector3.forward * radius + Vector3.up * 0.1f, colour, 2, 0.3f, 0.12f, 0.9f, -0.8f, 0.05f);
                yield return new WaitForSeconds(0.15f);
            }
            // The edge is removed as soon as the loop ends, so a stop cuts it short, while the
            // ground glow keeps its own full lifetime.
            if (edge != null) UnityEngine.Object.Destroy(edge.gameObject);
        }

        public static void Raikoho(Vector3 ground, float radius, Color colour)
        {
            // Six bolts drop from 18 units up onto random points inside the radius.
            MC_FxPlus.Glow(ground + Vector3.up * 1.5f, Color.white, radius * 3f, 0.35f, true);
            MC_FxPlus.Pillar(ground, colour, radius * 0.7f, 16f, 0.6f);
            Ring(ground + Vector3.up * 0.05f, Vector3.up, Color.Lerp(colour, Color.white, 0.4f),
                radius * 0.3f, radius * 1.2f, 0.5f);
            for (int i = 0; i < 6; i++)
            {
                Vector3 p = ground + Flat(UnityEngine.Random.onUnitSphere) * UnityEngine.Random.value * radius;
                MC_Vfx.Lightning(p + Vector3.up * 18f, p, Color.Lerp(colour, Color.white, 0.5f), 0.25f, 0.4f, 12, 1f);
            }
            MC_FxPlus.Shockwave(ground, 0.3f, radius * 1.5f, colour, 0.5f);
            MC_Feel.Scar(ground, radius * 0.6f, MC_Element.Lightning);
            MC_Feel.Thunder(ground);
        }

        // ============================================================= slashes

        public static void CleaveFx(DataHandler t, Vector3 toT, Color colour)
        {
            // Two diagonal cuts, each about 3.4 units long, cross at the target's main rig, so t
            // and its rig must be non-null. The white strokes last 0.35 s. Thin dark lines on the
            // same segments last 0.8 s, so a dark X lingers after the flash.
            Vector3 at = t.mainRig.position;
            Vector3 side = Vector3.Cross(Vector3.up, toT).normalized;
            Vector3 a1 = at + (side + Vector3.up) * 1.2f;
            Vector3 a2 = at - (side + Vector3.up) * 1.2f;
            Vector3 b1 = at + (-side + Vector3.up) * 1.2f;
            Vector3 b2 = at - (-side + Vector3.up) * 1.2f;
            MC_FxPlus.Beam(new[] { a1, a2 }, Color.white, 0.12f, 0.35f, 0.7f);
            MC_FxPlus.Beam(new[] { b1, b2 }, Color.white, 0.12f, 0.35f, 0.7f);
            MC_FxPlus.Beam(new[] { a1, a2 }, new Color(0.05f, 0f, 0f, 0.9f), 0.04f, 0.8f, 0.7f);
            MC_FxPlus.Beam(new[] { b1, b2 }, new Color(0.05f, 0f, 0f, 0.9f), 0.04f, 0.8f, 0.7f);
            MC_FxPlus.Glow(at, colour, 3f, 0.3f, true);
            MC_Vfx.Burst(at, new Color(0.6f, 0f, 0.02f), 40, 5f, 0.18f, 0.7f, 1.2f, 0.3f);
        }

        internal static IEnumerator DismantleFx(Vector3 pos, Vector3 dir, float radius, int count, Color colour)
        {
            // Draws count times two cuts, one every 0.025 s: count 5 gives 10 cuts over about a
            // quarter second. Each lands up to one radius ahead along dir, up to half a radius to
            // either side, and 0.2 to 1.8 units up.
            Vector3 side = Vector3.Cross(Vector3.up, dir).normalized;
            for (int i = 0; i < count * 2; i++)
            {
                Vector3 p = pos + dir * radius * UnityEngine.Random.Range(0.3f, 1f)
                    + side * UnityEngine.Random.Range(-radius * 0.5f, radius * 0.5f)
                    + Vector3.up * UnityEngine.Random.Range(0.2f, 1.8f);
                // The cut direction is side rotated by up to 70 degrees about dir, so slashes
                // range from flat to steep.
                Vector3 cut = Quaternion.AngleAxis(UnityEngine.Random.Range(-70f, 70f), dir) * side;
                MC_FxPlus.Beam(new[] { p - cut * 1.3f, p + cut * 1.3f }, Color.white, 0.06f, 0.18f, 0.7f);
                MC_FxPlus.Beam(new[] { p - cut * 1.1f, p + cut * 1.1f }, colour, 0.15f, 0.12f, 0.7f);
                // Every third cut (i of 0, 3, 6 and so on) also leaves a dark 2.5-second mark on
                // the ground beneath it.
                if (i % 3 == 0)
                {
                    Vector3 g = MC_PFx.Ground(p);
                    MC_FxPlus.Beam(new[] { g + cut * 1.2f + Vector3.up * 0.03f, g - cut * 1.2f + Vector3.up * 0.03f },
                        new Color(0.08f, 0.04f, 0.04f, 0.9f), 0.08f, 2.5f, 0.7f);
                }
                yield return new WaitForSeconds(0.025f);
            }
        }

        internal static IEnumerator WorldSlashFx(Vector3 pos, Vector3 dir, float length)
        {
            // The slash runs from 3 units behind pos to 1.5 lengths ahead of it, 0.4 units up.
            Vector3 a = pos + Vector3.up * 0.4f - dir * 3f;
            Vector3 b = pos + Vector3.up * 0.4f + dir * length * 1.5f;
            Vector3 side = Vector3.Cross(Vector3.up, dir).normalized;
            // A faint 120-unit line across the path appears first. After 0.22 s come the main
            // white slash and a black core that lasts 1.6 s.
            MC_FxPlus.Beam(new[] { (a + b) * 0.5f - side * 60f, (a + b) * 0.5f + side * 60f },
                new Color(1f, 1f, 1f, 0.6f), 0.03f, 0.3f, 0.7f);
            yield return new WaitForSeconds(0.22f);
            MC_FxPlus.Beam(new[] { a, b }, Color.white, 0.6f, 0.4f, 0.7f);
            MC_FxPlus.Beam(new[] { a, b }, new Color(0f, 0f, 0f, 1f), 0.08f, 1.6f, 0.7f);
            MC_FxPlus.Glow((a + b) * 0.5f, Color.white, length, 0.25f, false);
            MC_Feel.Flicker((a + b) * 0.5f, Color.white, false, 0.2f, 60f);
            // Streak count follows length, clamped to 6 to 40, with both ends included.
            int n = Mathf.Clamp(Mathf.RoundToInt(length), 6, 40);
            for (int i = 0; i < n; i++)
                MC_FxPlus.Streaks(MC_PFx.Ground(Vector3.Lerp(a, b, i / (float)(n - 1))) + Vector3.up * 0.3f,
                    Color.white, 4, 6f, 0.3f, 0.05f, 1f);
            yield return null;
        }

        // ============================================================= shapes

        /// <summary>The twelve edges of a cube drawn as thin beams.</summary>
        public static void Cube(Vector3 centre, float size, Color colour, float life)
        {
            float half = size * 0.5f;
            Vector3[] corners = new Vector3[8];
            // Corner index bits choose the sign per axis: bit 0 for x, bit 1 for y, bit 2 for z.
            // Corner 5 (binary 101) is therefore at +x, -y, +z.
            for (int i = 0; i < 8; i++)
                corners[i] = centre + new Vector3((i & 1) == 0 ? -half : half,
                    (i & 2) == 0 ? -half : half, (i & 4) == 0 ? -half : half);
            // Each edge joins two corners whose indices differ in exactly one bit. The first row
            // runs along x, the second along y and the third along z.
            int[,] edges =
            {
                { 0, 1 }, { 2, 3 }, { 4, 5 }, { 6, 7 },
                { 0, 2 }, { 1, 3 }, { 4, 6 }, { 5, 7 },
                { 0, 4 }, { 1, 5 }, { 2, 6 }, { 3, 7 }
            };
            for (int i = 0; i < 12; i++)
                MC_FxPlus.Beam(new[] { corners[edges[i, 0]], corners[edges[i, 1]] }, colour, 0.05f, life, 0.7f);
        }

        internal static IEnumerator Rising(Transform body, Color colour, float seconds, bool plus)
        {
            float end = Time.time + seconds;
            // Every 0.07 s a small burst rises from a random point 0.4 units out horizontally and
            // 0.4 below the body, and with plus set a 0.2-unit cross is drawn there too. The loop
            // stops early once the body is destroyed.
            while (Time.time < end && body != null)
            {
                Vector3 p = body.position + Flat(UnityEngine.Random.onUnitSphere) * 0.4f + Vector3.down * 0.4f;
                if (plus)
                {
                    MC_FxPlus.Beam(new[] { p + Vector3.left * 0.1f, p + Vector3.right * 0.1f }, colour, 0.05f, 0.5f, 0.7f);
                    MC_FxPlus.Beam(new[] { p + Vector3.down * 0.1f, p + Vector3.up * 0.1f }, colour, 0.05f, 0.5f, 0.7f);
                }
                MC_Vfx.Burst(p, colour, 2, 0.5f, 0.15f, 0.8f, -0.8f, 0.1f);
                yield return new WaitForSeconds(0.07f);
            }
        }

        // ============================================================= shadows

        public static void Arise(Vector3 at, Color colour)
        {
            Vector3 ground = MC_PFx.Ground(at);
            MC_FxAnim pool = MC_FxPlus.Piece("MC_ShadowPool", MC_FxPlus.Quad, MC_FxPlus.GlowTex,
                new Color(0.02f, 0f, 0.05f, 0.95f), ground + Vector3.up * 0.04f, Quaternion.Euler(90f, 0f, 0f), 2.5f);
            // The shadow pool grows from 0.3 to 3.2 over its 2.5-second life, lying flat just
            // above the ground.
            pool.from = Vector3.one * 0.3f;
            pool.to = Vector3.one * 3.2f;
            pool.inFrac = 0.1f;
            pool.outFrac = 0.4f;
            MC_FxPlus.Pillar(ground, colour, 0.6f, 5f, 1.2f);
            // A bare object that only carries the flames, removed after 4 seconds.
            GameObject flame = new GameObject("MC_AriseFlame");
            flame.transform.position = ground;
            MC_FxPlus.Flames(flame.transform, colour, 1.6f, 70f, 2.4f, 0.6f, 0.6f);
            UnityEngine.Object.Destroy(flame, 4f);
            MC_Vfx.Burst(at, new Color(0.1f, 0.05f, 0.2f), 40, 3f, 0.5f, 1f, -0.5f, 0.6f);
        }

        // ============================================================= blinks

        public static void BlinkOut(DataHandler d, Color colour)
        {
            // The handler and its main rig must be non-null. The ground ring shrinks from 1.2 to
            // 0.2 when leaving; BlinkIn runs a ring outward from 0.2 to 1.8 when arriving.
            Vector3 at = d.mainRig.position;
            MC_FxPlus.GhostUnit(d.unit, Vector3.zero, colour, 0.35f);
            MC_FxPlus.Glow(at, colour, 2.4f, 0.25f, true);
            Ring(MC_PFx.Ground(at) + Vector3.up * 0.05f, Vector3.up, colour, 1.2f, 0.2f, 0.3f);
            MC_FxPlus.Streaks(at, colour, 20, 8f, 0.25f, 0.06f, 0f);
        }

        public static void BlinkIn(DataHandler d, Color colour)
        {
            Vector3 at = d.mainRig.position;
            MC_FxPlus.Glow(at, Color.Lerp(colour, Color.white, 0.5f), 2.8f, 0.3f, true);
            Ring(MC_PFx.Ground(at) + Vector3.up * 0.05f, Vector3.up, colour, 0.2f, 1.8f, 0.35f);
            MC_FxPlus.Pillar(MC_PFx.Ground(at), colour, 0.5f, 3f, 0.3f);
        }

        internal static IEnumerator Afterimages(DataHandler d, Color colour, float seconds, float every)
        {
            float end = Time.time + seconds;
            // Liveness is checked before each ghost, so a unit that dies stops leaving ghosts on
            // the next tick.
            while (Time.time < end && MC_PFx.Alive(d))
            {
                MC_FxPlus.GhostUnit(d.unit, Vector3.zero, new Color(colour.r, colour.g, colour.b, 0.5f), 0.3f);
                yield return new WaitForSeconds(every);
            }
        }

        internal static IEnumerator Speedster(DataHandler d, float seconds, Color colour)
        {
            Transform body = d.mainRig.transform;
            // Two trails follow the main rig for the whole duration: a wider one in the given
            // colour and a narrower red one.
            MC_Vfx.Trail(body, colour, 0.4f, 0.4f, seconds);
            MC_Vfx.Trail(body, new Color(1f, 0.2f, 0.1f), 0.2f, 0.3f, seconds);
            float end = Time.time + seconds;
            Vector3 last = body.position;
            while (Time.time < end && MC_PFx.Alive(d))
            {
                // Whenever the body has moved more than 1.2 units from the last mark, a bolt joins
                // the two points, a ghost is left and the mark moves up. Smaller moves leave
                // nothing.
                if ((body.position - last).magnitude > 1.2f)
                {
                    MC_Vfx.Lightning(last, body.position, colour, 0.08f, 0.25f, 6, 0.4f);
                    MC_FxPlus.GhostUnit(d.unit, Vector3.zero, new Color(colour.r, colour.g, colour.b, 0.45f), 0.25f);
                    last = body.position;
                }
                // Separately, each 0.04 s tick has a 30 percent chance of a short spark off the
                // body.
                if (UnityEngine.Random.value < 0.3f)
                    MC_Vfx.Lightning(body.position, body.position + UnityEngine.Random.onUnitSphere * 0.9f,
                        colour, 0.04f, 0.1f, 4, 0.3f);
                yield return new WaitForSeconds(0.04f);
            }
        }

        internal static IEnumerator Crackle(DataHandler d, Transform at, Color colour, float seconds)
        {
            float end = Time.time + seconds;
            // Ends on timeout, when the anchor is destroyed, or when the unit is no longer alive,
            // whichever comes first.
            while (Time.time < end && at != null && MC_PFx.Alive(d))
            {
                Vector3 p = at.position;
                MC_Vfx.Lightning(p, p + UnityEngine.Random.onUnitSphere * 0.7f, colour, 0.05f, 0.08f, 5, 0.3f);
                if (UnityEngine.Random.value < 0.3f)
                    MC_FxPlus.Glow(p, colour, 0.9f, 0.1f, true);
                yield return new WaitForSeconds(0.035f);
            }
        }

        // ============================================================= status

        public static void ChokeFx(DataHandler t, float seconds)
        {
            // The swirl is anchored to the head when there is one, else to the main rig, and
            // shifted 0.25 units down through the offset set on the returned swirl.
            MC_FxSwirl.Make(t.head != null ? t.head : t.mainRig.transform, new Color(0.15f, 0.1f, 0.25f, 0.8f),
                0.35f, 0.18f, seconds, 3, 200f).offset = Vector3.down * 0.25f;
            MC_Vfx.Stream(t.mainRig.transform, new Color(0.3f, 0.2f, 0.4f), 20f, seconds, 0.2f, 0.6f, -0.2f, 0.4f);
        }

        public static void Steam(Vector3 ground, float size, float seconds)
        {
            // Two layers: a denser white one half a unit up and a larger, fainter warm one 2 units
            // up.
            Smoke(ground + Vector3.up * 0.5f, new Color(0.95f, 0.95f, 0.95f, 0.7f), seconds, size, 50f);
            Smoke(ground + Vector3.up * 2f, new Color(0.95f, 0.9f, 0.85f, 0.5f), seconds, size * 1.4f, 30f);
        }

        public static void Hardening(DataHandler d, float seconds)
        {
            Transform body = d.mainRig.transform;
            // Eight crystal spikes point outward in random directions from 0.3 units off the body,
            // each lasting at most 15 seconds. They are parented with their world pose kept, so
            // they move with the body, and any spike that comes back null is skipped.
            for (int i = 0; i < 8; i++)
            {
                Vector3 dir = UnityEngine.Random.onUnitSphere;
                MC_Crystal spike = MC_Fx3.Spike(body.position + dir * 0.3f, dir, UnityEngine.Random.Range(0.25f, 0.5f),
                    0.22f, Mathf.Min(seconds, 15f), i * 0.04f);
                if (spike != null) spike.transform.SetParent(body, true);
            }
            MC_FxPlus.Glow(body.position, new Color(0.7f, 0.9f, 1f), 2.5f, 0.5f, true);
        }

        public static void OnBuff(Unit unit, string key, float seconds)
        {
            // A null unit or a duration of 0.05 s or less is ignored. Only the two keys below show
            // anything; other keys do nothing.
            if (unit == null || seconds <= 0.05f) return;
            try
            {
                DataHandler d = unit.data;
                if (d == null || d.mainRig == null) return;
                switch (key)
                {
                    case "mc_stun":
                        MC_StatusFx.Show(d, "stun", seconds);
                        break;
                    case "mc_soaked":
                        MC_StatusFx.Show(d, "wet", seconds);
                        break;
                }
            }
            catch (Exception) { }
        }

        public static void OnBurn(DataHandler d, float seconds)
        {
            // Shown only while the unit is alive.
            if (MC_PFx.Alive(d)) MC_StatusFx.Show(d, "burn", seconds);
        }

        // ============================================================= safety

        /// <summary>Steps the inner routine, stopping it with a warning the first
        /// time it throws.</summary>
        internal static IEnumerator Safe(IEnumerator inner)
        {
            // MoveNext and Current are read inside the try and the yield sits outside it, because
            // C# does not allow yield return inside a try block that has a catch.
            while (true)
            {
                object current = null;
                bool more;
                try
                {
                    more = inner.MoveNext();
                    if (more) current = inner.Current;
                }
                catch (Exception e)
                {
                    // Only the exception message is logged, and the routine then ends as if it had
                    // finished.
                    Debug.LogWarning("UC++ : effect stopped: " + e.Message);
                    more = false;
                }
                if (!more) yield break;
                // Whatever the inner routine yields, such as a WaitForSeconds or null, is passed
                // through unchanged, so Unity applies the same waits.
                yield return current;
            }
        }
    }
}
