using UnityEngine;

namespace GarneNo
{
    // One combat hookup point: skills call these, and each one only runs when
    // Cel style is chosen, the knob is on, and the toon rack has room. Anything
    // else returns false so the caller's own classic FX plays unchanged.
    public static class MC_CelRoute
    {
        /// <summary>
        /// Cel style must be chosen and the toon kit must have room for this many pieces; each
        /// effect asks for the pieces it will spawn.
        /// </summary>
        static bool On(int pieces) { return MC_FxStyle.CelHere && MC_CelKit.Room(pieces); }
        static MC_FxStyle.Ramp RampOf(Color c) { return MC_FxStyle.RampFor(c); }
        /// <summary>
        /// Alpha under 0.05 counts as invisible, so such colours keep the classic FX.
        /// </summary>
        static bool Faint(Color c) { return c.a < 0.05f; }

        // Expanding ground ring. Growth under 15% counts as nothing to expand;
        // small rings use a flat air ring, big ones the ground shockwave.
        public static bool Shockwave(Vector3 ground, float fromRadius, float toRadius, Color col, float life)
        {
            // Example: from 2 needs to at least 2 * 1.15 + 0.05 = 2.35. Rings living over 4 s stay
            // classic.
            if (toRadius < fromRadius * 1.15f + 0.05f || life > 4f || Faint(col) || !On(2)) return false;
            // A ring under 2.5 uses the flat air ring, lifted 0.06 so it sits just above the
            // ground.
            if (toRadius < 2.5f)
                MC_CelKit.AirRing(ground + Vector3.up * 0.06f, Vector3.up, col, toRadius, life, RampOf(col));
            else
                MC_CelKit.Shockwave(ground, col, toRadius, life, RampOf(col));
            return true;
        }

        // Sudden bright flare at a point — an ability landing or proccing.
        public static bool Glow(Vector3 pos, Color col, float size, float life, bool star)
        {
            // Star flares may last up to 1 s and plain ones 0.6 s. The size is drawn at 60%.
            if (life > (star ? 1f : 0.6f) || Faint(col) || !On(2)) return false;
            MC_CelKit.Flash(pos, col, size * 0.6f, life, RampOf(col), star);
            return true;
        }

        // The spark fans every skill hand-rolls. The count is scaled by the particle
        // setting; dark, greyish sparks read as smoke and become a toon smoke puff.
        public static bool Sparks(Vector3 pos, Color col, int count, float speed, float life,
            float size, float radius = 0f)
        {
            // This checks only Ready, not room, so sparks go toon even when the rack is full.
            if (Faint(col) || !MC_FxStyle.CelHere || !MC_CelKit.Ready) return false;
            float h, s, v;
            Color.RGBToHSV(col, out h, out s, out v);
            // Example: count 20 at Particles 0.5 gives 10. A low setting can round n to 0.
            int n = Mathf.RoundToInt(count * MC_CombatHooks.Particles);
            // Integer division: n = 12 gives 3 puffs, clamped to 2..10. The puff size is clamped
            // to 0.3..3.
            if (v < 0.55f && s < 0.55f) { MC_CelKit.Smoke(pos, col, Mathf.Clamp(size * 2.5f + radius, 0.3f, 3f), Mathf.Clamp(n / 4, 2, 10)); return true; }
            MC_CelKit.Spray(pos, col, n, speed, size, life, radius);
            return true;
        }

        // Polyline beam through its waypoints, one toon line per segment. Dim,
        // faint, long-lived or many-segment beams stay on the classic look.
        public static bool Beam(Vector3[] points, Color col, float width, float life)
        {
            // 2..9 points means 1..8 segments. Alpha under 0.2 stays classic.
            if (points == null || points.Length < 2 || points.Length > 9 || life > 6f || col.a < 0.2f) return false;
            float h, s, v;
            Color.RGBToHSV(col, out h, out s, out v);
            // Two pieces per segment: 5 points asks for room for 8.
            if (v < 0.3f || !On((points.Length - 1) * 2)) return false;
            var ramp = RampOf(col);
            for (int i = 0; i + 1 < points.Length; i++) MC_CelKit.Line(points[i], points[i + 1], col, width, life, ramp);
            return true;
        }

        // Column of light.
        public static bool Pillar(Vector3 ground, Color col, float radius, float height, float life)
        {
            if (Faint(col) || !On(4)) return false;
            MC_CelKit.Pillar(ground, col, radius, height, life, RampOf(col));
            return true;
        }

        // Jagged lightning bolt.
        public static bool Lightning(Vector3 from, Vector3 to, Color col, float width)
        {
            if (Faint(col) || !On(2)) return false;
            MC_CelKit.Lightning(from, to, col, width, RampOf(col));
            return true;
        }

        // Expanding ring in an arbitrary plane; a zero normal falls back to up.
        public static bool Ring(Vector3 pos, Vector3 normal, Color col, float fromRadius, float toRadius, float life)
        {
            // Example: from 1 needs to at least 1 * 1.1 + 0.03 = 1.13.
            if (toRadius < fromRadius * 1.1f + 0.03f || life > 3f || Faint(col) || !On(1)) return false;
            MC_CelKit.AirRing(pos, normal.sqrMagnitude > 0.001f ? normal : Vector3.up, col,
                toRadius, life, RampOf(col));
            return true;
        }

        // Ground split panel under the target.
        public static bool Crack(Vector3 ground, float radius, Color col, float seconds)
        {
            if (!On(1)) return false;
            MC_CelKit.Crack(ground, radius, col, seconds, RampOf(col));
            return true;
        }

        // Radial burst — detonations, collapses, execute flares.
        public static bool Burst(Vector3 at, Color col, float size)
        {
            if (Faint(col) || !On(4)) return false;
            MC_CelKit.Burst(at, col, size, RampOf(col));
            return true;
        }

        // Sticky toon aura over whoever wears it.
        public static bool Aura(Transform body, Color col, float seconds)
        {
            if (body == null || Faint(col) || !On(4)) return false;
            MC_CelKit.Aura(body, col, seconds, RampOf(col));
            return true;
        }

        // Dissolving smoke mass, only under Cel style.
        public static bool Smoke(Vector3 at, Color col, float seconds, float size)
        {
            if (!MC_FxStyle.CelHere || !MC_CelKit.Ready) return false;
            // No room check here. The puff count is seconds * 10 clamped to 3..24, so 1.5 s gives
            // 15.
            MC_CelKit.Smoke(at, col, size, Mathf.Clamp(Mathf.RoundToInt(seconds * 10f), 3, 24));
            return true;
        }

        // Lingering swirl portal.
        public static bool Portal(Vector3 ground, Color col, float size)
        {
            if (!On(2)) return false;
            // The portal always lingers 1.6 s.
            MC_CelKit.Portal(ground, col, size, 1.6f, RampOf(col));
            return true;
        }
    }
}
