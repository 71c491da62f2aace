using System.Collections.Generic;
using Landfall.TABS;
using UnityEngine;

namespace GarneNo
{
    // Combat feedback the plain pieces don't give: signature cues for the
    // runtime abilities, beam impacts and dust, and a stand summon.
    public static class MC_Polish
    {
        /// <summary>
        /// Holds the last accepted time per cue key, in scaled game time.
        /// </summary>
        private static readonly Dictionary<string, float> last = new Dictionary<string, float>();

        private static bool Ready(string key, float gap)
        {
            float t;
            // A refused call doesn't move the timestamp, so the gap runs from the last accepted
            // call.
            if (last.TryGetValue(key, out t) && Time.time - t < gap) return false;
            last[key] = Time.time;
            return true;
        }

        // The cues that fire on an ability landing. Black Flash gets the full
        // reward; Hollow Purple its own; Red a cleaner one.
        public static void OnAbilityHit(DataHandler d, float damage, string ability)
        {
            // With no rig or no ability name nothing shows, and names other than the three below
            // do nothing either.
            if (d == null || d.mainRig == null || string.IsNullOrEmpty(ability)) return;
            var p = d.mainRig.position;

            // Both names use the bf key, so they share one 0.25 s cooldown.
            if (ability == "Black Flash" || ability == "Black Flash Chain")
            {
                // While this is throttled, none of the cues play.
                if (!Ready("bf", 0.25f)) return;
                // Dark and crimson bolts around the hit, a ring, a crimson glow,
                // a screen flash, the name, a hit-stop and a shake.
                var dark = new Color(0.04f, 0.0f, 0.02f, 1f);
                var red = new Color(0.9f, 0.05f, 0.10f);
                // Even i is dark, giving 4 dark and 3 crimson bolts, each 1.2 to 2.8 long in a
                // random direction.
                for (int i = 0; i < 7; i++)
                    MC_Vfx.Lightning(p, p + UnityEngine.Random.onUnitSphere * UnityEngine.Random.Range(1.2f, 2.8f),
                        i % 2 == 0 ? dark : red, 0.12f, 0.25f, 7, 0.6f);
                MC_FxRework.Ring(p, UnityEngine.Random.onUnitSphere, dark, 0.3f, 3.2f, 0.3f);
                MC_FxPlus.Glow(p, red, 3.0f, 0.18f);
                MC_CombatHud.Flash(new Color(0.08f, 0f, 0.02f), 0.55f, 0.1f);
                MC_WorldText.Show(p + Vector3.up * 1.6f, "BLACK FLASH", red, 1.2f, 1f, true);
                MC_Vfx.HitStop(0.09f);
                MC_CamShake.Shake(0.25f, 0.2f);
            }
            else if (ability == "Red")
            {
                if (!Ready("red", 0.3f)) return;
                MC_FxRework.Ring(p, Vector3.up, Color.white, 0.3f, 4.0f, 0.3f);
                MC_Feel.RaiseDebris(MC_PFx.Ground(p), 0.8f, 0.9f, 10);
                MC_CamShake.FovPunch(6f, 0.3f);
            }
            else if (ability == "Hollow Purple")
            {
                if (!Ready("purple", 0.4f)) return;
                MC_FxPlus.Glow(p, Color.white, 6.0f, 0.2f);
                MC_FxPlus.Glow(p, new Color(0.6f, 0.2f, 1f), 9.0f, 0.45f);
                MC_FxPlus.Shockwave(MC_PFx.Ground(p), 0.4f, 6.0f, new Color(0.6f, 0.2f, 1f), 0.5f);
                MC_CombatHud.Flash(new Color(0.85f, 0.75f, 1f), 0.35f, 0.15f);
            }
        }

        // A Domain Expansion beam: rings at the source, a shockwave and debris
        // on the ground below it, and a camera punch.
        public static void BeamFires(Vector3 a, Vector3 dir, Color colour, float width)
        {
            // The ring and shockwave values scale with width; at width 1 the shockwave gets 3.5.
            MC_FxRework.Ring(a, dir, Color.white, width * 0.4f, width * 4.0f, 0.3f);
            MC_FxRework.Ring(a, dir, colour, width * 0.3f, width * 3.0f, 0.4f);
            MC_FxPlus.Shockwave(MC_PFx.Ground(a), 0.3f, 2.5f + width, new Color(colour.r, colour.g, colour.b, 0.7f), 0.4f);
            MC_Feel.RaiseDebris(MC_PFx.Ground(a), 0.6f, 0.8f, 8);
            MC_CamShake.FovPunch(5f, 0.3f);
        }

        // Ground break along a beam: a dust bloom and a rock splash, not an
        // explosion. Throttled by the caller.
        public static void BeamDust(Vector3 a, Vector3 b, float width)
        {
            // The point lies between 15% and 95% of the way from a to b, never right at the
            // source.
            var at = Vector3.Lerp(a, b, UnityEngine.Random.Range(0.15f, 0.95f));
            var g = MC_PFx.Ground(at);
            // No dust where the beam runs more than width + 1.5 above the ground, which is 2.5 for
            // width 1.
            if (at.y - g.y > width + 1.5f) return;
            MC_FxRework.Smoke(g, new Color(0.72f, 0.66f, 0.56f, 0.5f), 0.25f, 0.6f + width * 0.4f, 25f);
            // Debris comes on about 40% of calls.
            if (UnityEngine.Random.value < 0.4f) MC_Feel.RaiseDebris(g, 0.4f, 0.6f, 3);
        }

        // The stand manifests as four shrinking glows around the user, each with
        // a streak to it, and a summon sound.
        public static void StandArrives(Vector3 at, Color colour, float size)
        {
            for (int i = 0; i < 4; i++)
            {
                // The four points sit on the diagonals, at 45, 135, 225 and 315 degrees about the
                // up axis, 2.2 × size out.
                var from = at + Quaternion.AngleAxis(i * 90f + 45f, Vector3.up) * Vector3.forward * 2.2f * size;
                var orb = MC_FxPlus.GlowPiece(from, new Color(colour.r, colour.g, colour.b, 0.6f), 2.2f * size, 0.3f, false);
                // Each orb shrinks from 2.2 × size to a fixed 0.3, which does not scale with size.
                orb.from = Vector3.one * 2.2f * size; orb.to = Vector3.one * 0.3f;
                // Each streak runs from its orb to the user.
                MC_FxPlus.Beam(new[] { from, at }, new Color(colour.r, colour.g, colour.b, 0.5f), 0.05f, 0.25f, 0.7f);
            }
            MC_Feel.PlayWords("standcall", new[] { "whoosh", "chime", "energy" }, at, 0.7f, 0.9f);
        }
    }
}
