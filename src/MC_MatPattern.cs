using System.Collections.Generic;
using UnityEngine;

namespace GarneNo
{
    /// <summary>
    /// The pattern textures of custom materials (MC_MatSpec.PatternNames): one tile of stripes,
    /// camo, checker or noise in two colours, drawn once per pattern and colour pair.
    /// </summary>
    public static class MC_MatPattern
    {
        const int Size = 64;
        static readonly Dictionary<string, Texture2D> made = new Dictionary<string, Texture2D>();

        public static Texture2D Get(int pattern, Color a, Color b)
        {
            string key = pattern + "|" + a + "|" + b;
            Texture2D t;
            if (made.TryGetValue(key, out t) && t != null) return t;
            // Old tiles are dropped when many colour pairs have been tried.
            if (made.Count >= 64) made.Clear();
            Color[] px = new Color[Size * Size];
            for (int y = 0; y < Size; y++)
                for (int x = 0; x < Size; x++)
                {
                    float u = x / (float)Size, v = y / (float)Size, k;
                    switch (pattern)
                    {
                        case 1: k = y < Size / 2 ? 0f : 1f; break;                                   // stripes
                        case 2: { float n = MC_ProcTex.Fbm(u, v, 4, 3, 11); k = n < 0.45f ? 0f : n < 0.58f ? 0.5f : 1f; break; } // camo
                        case 3: k = (x < Size / 2) == (y < Size / 2) ? 0f : 1f; break;               // checker
                        case 4: k = MC_ProcTex.Fbm(u, v, 8, 4, 5); break;                            // noise
                        default: k = 0f; break;
                    }
                    px[y * Size + x] = Color.Lerp(a, b, k);
                }
            t = new Texture2D(Size, Size, TextureFormat.RGBA32, true);
            t.hideFlags = HideFlags.HideAndDontSave;
            t.wrapMode = TextureWrapMode.Repeat;
            t.filterMode = pattern == 1 || pattern == 3 ? FilterMode.Point : FilterMode.Bilinear;
            t.SetPixels(px);
            t.Apply(true);
            made[key] = t;
            return t;
        }
    }
}
