using System.Collections.Generic;
using UnityEngine;

namespace GarneNo
{
    /// <summary>
    /// Craters the map keeps for the rest of the battle: a dark scorch under each big impact,
    /// far longer lived than the impact's own marks, until Restore clears them.
    /// </summary>
    public static class MC_MapScar
    {
        struct Scar { public MC_Decal d; public float born; public Vector3 at; public float radius; }

        static readonly List<Scar> scars = new List<Scar>();

        public static void Crater(Vector3 ground, float radius)
        {
            // A crater inside one already kept adds nothing.
            foreach (Scar s in scars)
                if (Alive(s) && (s.at - ground).sqrMagnitude < s.radius * s.radius * 0.25f && radius <= s.radius) return;
            MC_Decal d = MC_Decals.Place(ground, "scorch", new Color(0.08f, 0.07f, 0.06f, 0.7f), radius * 2.2f, 600f, false);
            if (d == null) return;
            scars.RemoveAll(s => !Alive(s));
            scars.Add(new Scar { d = d, born = d.born, at = ground, radius = radius });
        }

        /// <summary>Fades every kept crater away.</summary>
        public static void Restore()
        {
            foreach (Scar s in scars)
                if (Alive(s)) s.d.FadeNow();
            scars.Clear();
        }

        // A pooled decal taken for another mark since is no longer this scar.
        static bool Alive(Scar s) { return s.d != null && s.d.isActiveAndEnabled && s.d.born == s.born; }
    }
}
