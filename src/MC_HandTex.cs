using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

namespace GarneNo
{
    // Hand-drawn alternatives for the AI-made effect textures, loaded from pngs embedded in the mod.
    // A name ending in "_a" gets a black twin of its base texture: same alpha, rgb zeroed.
    // Textures are flagged HideAndDontSave and decoded the first time they are asked for.
    public static class MC_HandTex
    {
        public static readonly string[] Names = { "Original (AI-made)", "Hand-made" };

        // AI-made effect textures. dom_* and prop_* textures count as AI-made too; the "_a" suffix
        // is stripped before the test.
        static readonly string[] AiMade = { "flame", "smoke", "aura", "beam", "orb_ring", "orb_swirl" };
        public static bool IsAiMade(string name)
        {
            if (string.IsNullOrEmpty(name)) return false;
            string b = Base(name);
            // The prefix tests ignore case, and the list test compares lowercased names.
            if (b.StartsWith("dom_", StringComparison.OrdinalIgnoreCase) || b.StartsWith("prop_", StringComparison.OrdinalIgnoreCase)) return true;
            return Array.IndexOf(AiMade, b.ToLowerInvariant()) >= 0;
        }

        /// <summary>
        /// A missing config counts as on. Value 0 is "Original (AI-made)", index 0 of Names.
        /// </summary>
        public static bool On { get { MC_FxStyle.Init(); return MC_FxStyle.TexturesCfg == null || MC_FxStyle.TexturesCfg.Value != 0; } }
        public static bool Swaps(string name) { return IsAiMade(name) && On; }
        static string Base(string name)
        {
            // Example: "flame_a" becomes "flame".
            return name.EndsWith("_a", StringComparison.OrdinalIgnoreCase) ? name.Substring(0, name.Length - 2) : name;
        }
        public static bool Has(string name) { return MC_Bundles.Embedded(Resource(name)); }
        /// <summary>
        /// Example: "Smoke_a" becomes "handfx_smoke.png", so a twin shares its base's resource.
        /// </summary>
        static string Resource(string name) { return "handfx_" + Base(name).ToLowerInvariant() + ".png"; }

        static readonly Dictionary<string, Texture2D> cache = new Dictionary<string, Texture2D>(StringComparer.OrdinalIgnoreCase);

        public static Texture2D Get(string name)
        {
            Texture2D t;
            // A null entry, from a failed load or a destroyed texture, is not reused, so the load
            // is retried.
            if (cache.TryGetValue(name, out t) && t != null) return t;
            t = null;
            try
            {
                bool twin = !Base(name).Equals(name, StringComparison.OrdinalIgnoreCase); // a "_a" name wants the black twin
                // The twin goes through Get for its base, which caches the base texture as well.
                Texture2D src = twin ? Get(Base(name)) : Load(Resource(name));
                t = src != null && twin ? BlackTwin(src, name) : src;
            }
            catch (Exception ex) { Debug.LogWarning("UC++ : hand-made texture " + name + ": " + ex.Message); }
            cache[name] = t;
            return t;
        }

        static Texture2D Load(string resource)
        {
            using (var s = typeof(MC_HandTex).Assembly.GetManifestResourceStream("UCPP.Bundles." + resource))
            {
                if (s == null) return null;
                // Read may return fewer bytes than asked, so it loops until full or the stream
                // ends.
                byte[] b = new byte[s.Length];
                for (int i = 0; i < b.Length;)
                {
                    int r = s.Read(b, i, b.Length - i);
                    if (r <= 0) break;
                    i += r;
                }

                // The 2x2 size is a placeholder; LoadImage resizes the texture.
                Texture2D t = new Texture2D(2, 2, TextureFormat.RGBA32, true); // LoadImage supplies the real size
                if (!ImageConversion.LoadImage(t, b)) return null;
                // Example: "handfx_flame.png" gives "UCPP_hand_flame".
                Finish(t, "UCPP_hand_" + Path.GetFileNameWithoutExtension(resource).Substring("handfx_".Length));
                return t;
            }
        }

        // Same pixels, rgb zeroed.
        static Texture2D BlackTwin(Texture2D src, string name)
        {
            Color32[] p = src.GetPixels32();
            for (int i = 0; i < p.Length; i++) { p[i].r = 0; p[i].g = 0; p[i].b = 0; }
            Texture2D t = new Texture2D(src.width, src.height, TextureFormat.RGBA32, true);
            t.SetPixels32(p);
            // This rebuilds mipmaps from the zeroed pixels and leaves the texture readable.
            t.Apply(true, false);
            Finish(t, "UCPP_hand_" + name);
            return t;
        }

        static void Finish(Texture2D t, string texName)
        {
            t.name = texName;
            t.hideFlags = HideFlags.HideAndDontSave;
            // Any name containing "beam" repeats so it can tile along the beam's length; the rest
            // clamp.
            t.wrapMode = texName.Contains("beam") ? TextureWrapMode.Repeat : TextureWrapMode.Clamp;
            t.filterMode = FilterMode.Bilinear;
            t.anisoLevel = 2;
        }
    }
}
