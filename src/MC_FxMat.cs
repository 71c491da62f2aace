using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

namespace GarneNo
{
    /// <summary>A bank of unlit effect materials, tinted on use, and the place a content
    /// maker can swap a texture in without touching code.
    ///
    /// UC++'s own shaders come from the mod's effect bundle (ucpp_fx). When a shader for a
    /// kind is missing, the material is rebuilt from the game's particle shaders found with
    /// <c>Shader.Find</c>, ending at Sprites/Default rather than at magenta.
    ///
    /// Drop-in textures: any PNG whose name matches a built-in adopts it. Lookup is
    /// CustomFX, then the bundled UC++ set, then the game's FX folder, then a soft dot.
    /// <see cref="ReloadTextures"/> reloads content in play.</summary>
    public static class MC_FxMat
    {
        static readonly Dictionary<string, Texture2D> textures =
            new Dictionary<string, Texture2D>(StringComparer.OrdinalIgnoreCase);
        static readonly Dictionary<string, Material> materials = new Dictionary<string, Material>();
        static readonly Dictionary<string, Shader> shaderCache = new Dictionary<string, Shader>();

        /// <summary>An unlit effect family. The bundled "UCPP/" shader of the same name is
        /// used when present; otherwise each degrades to a built-in particle shader.</summary>
        public enum Kind
        {
            Glow,         // additive bloom
            Smoke,        // soft volume that takes tint
            FadeAdd,      // Particles/Standard Unlit, additive
            FadeAlpha,    // Particles/Standard Unlit, alpha blended
            Dissolve,     // hard edged cutout, for assemblies
            Distortion,   // refraction, for shields, shockwaves, blasts
            Beam,         // for lightning and beams
            Sprite,       // alpha blended sheet: puffs that drift rather than glow
            Decal,        // alpha blended ground mark
            Spark,        // additive streaks
            Flame,        // alpha blended fire sheet
        }

        public static string Folder =>
            System.IO.Path.Combine(MCInit._instance.Path_ContentRoot, "FX");

        /// <summary>Custom texture folder: art added leaves the mod folder alone.</summary>
        public static string CustomFolder =>
            System.IO.Path.Combine(MCInit._instance.Path_ContentRoot, "CustomFX");

        // ---- textures ----

        public static Texture2D Tex(string name)
        {
            // A null or empty name gets the soft dot without a cache entry.
            if (string.IsNullOrEmpty(name)) return MC_Vfx.SoftDot;
            bool hand = MC_HandTex.Swaps(name);
            string cache = hand ? "hand:" + name : name;      // cache them apart
            // Unity objects compare equal to null once destroyed, so a destroyed cached texture is
            // rebuilt rather than returned.
            if (textures.TryGetValue(cache, out Texture2D t) && t != null) return t;

            Texture2D got = hand
                ? (Load(System.IO.Path.Combine(CustomFolder, name + ".png")) ?? MC_HandTex.Get(name))
                : (Load(System.IO.Path.Combine(CustomFolder, name + ".png")) ??
                   FromBundle(name) ??
                   Load(System.IO.Path.Combine(Folder, name + ".png")));
            // A miss is cached as the soft dot, so an absent name never hits the disk again until
            // ReloadTextures clears the cache.
            t = got ?? MC_Vfx.SoftDot;
            textures[cache] = t;
            return t;
        }

        /// <summary>This mod's own effect textures ship inside the ucpp_fx bundle, named
        /// "ucpp_" plus the texture name. Null when the bundle has no such texture.</summary>
        private static Texture2D FromBundle(string name)
        {
            BundleShader("UCPP/Glow"); // opens the mod's effect bundle on first use
            var bundled = MC_Bundles.Find<Texture2D>("ucpp_" + name);
            // streaks and noise sample on their own axis, so they wrap on both;
            // soft masks sample both axes edge to edge, so they clamp or bloom back in
            if (bundled != null)
                bundled.wrapMode = (name.Contains("noise") || name.Contains("beam") ||
                                    name.Contains("lightning"))
                    ? TextureWrapMode.Repeat : TextureWrapMode.Clamp;
            return bundled;
        }

        /// <summary>True when a texture resolves to actual art rather than the drawn fallback.</summary>
        public static bool Has(string name)
        {
            try
            {
                // Swapped names resolve only from the hand source or CustomFX, the same as in Tex.
                if (MC_HandTex.Swaps(name))
                    return MC_HandTex.Has(name) || File.Exists(Path.Combine(CustomFolder, name + ".png"));
                // FromBundle opens the effect bundle as a side effect. Any exception counts as no
                // art.
                return FromBundle(name) != null ||
                       File.Exists(Path.Combine(CustomFolder, name + ".png")) ||
                       File.Exists(Path.Combine(Folder, name + ".png"));
            }
            catch (Exception) { return false; }
        }

        private static Texture2D Load(string path)
        {
            try
            {
                if (!File.Exists(path)) return null;
                var name = Path.GetFileNameWithoutExtension(path);
                bool distortion = name.EndsWith("_dudv"); // linear data: keep the values raw
                // The 2x2 size is replaced by LoadImage. The last argument marks the data linear.
                var tex = new Texture2D(2, 2, TextureFormat.RGBA32, true, distortion);
                // Undecodable bytes return null, so the caller moves on to the next source.
                if (!ImageConversion.LoadImage(tex, File.ReadAllBytes(path))) return null;
                tex.name = "UCPP_" + Path.GetFileNameWithoutExtension(path);
                tex.hideFlags = HideFlags.HideAndDontSave;
                // streaks (beams, noise, lightning) sample along their ends, so they
                // repeat; soft masks must *clamp* - repeating one lets its faint edge
                // wrap and bloom back in around the whole perimeter
                bool streak = tex.name.EndsWith("noise") || tex.name.EndsWith("noise_a") ||
                              tex.name.Contains("beam") || tex.name.Contains("lightning");
                tex.wrapMode = streak ? TextureWrapMode.Repeat : TextureWrapMode.Clamp;
                tex.filterMode = FilterMode.Bilinear;
                tex.anisoLevel = 2;
                return tex;
            }
            catch (Exception e)
            {
                Debug.LogWarning("UC++ : could not load " + path + ": " + e.Message);
                return null;
            }
        }

        /// <summary>Textures currently in the custom folder, named as the swap accepts them.</summary>
        public static string[] CustomNames()
        {
            var list = new List<string>();
            try
            {
                if (Directory.Exists(CustomFolder))
                    foreach (var f in Directory.GetFiles(CustomFolder, "*.png"))
                        list.Add(Path.GetFileNameWithoutExtension(f));
            }
            catch (Exception) { }
            // Sorted with the same case-insensitive rule the texture cache uses. On a missing
            // folder or an IO error, the list is empty.
            list.Sort(StringComparer.OrdinalIgnoreCase);
            return list.ToArray();
        }

        /// <summary>Drops cached textures and materials so swapped art is picked up in play.</summary>
        public static void ReloadTextures()
        {
            // Both caches must be cleared together, because cached materials hold the texture they
            // were built with. Copies already made by Instance keep their old art.
            textures.Clear();
            materials.Clear();
        }

        // ---- materials ----

        /// <summary>A shader out of this mod's own asset bundle. Null when the bundle is
        /// absent or the shader is gone, and callers fall back.</summary>
        public static Shader Bundled(string name) { return BundleShader(name); }

        private static Shader BundleShader(string name)
        {
            if (!bundleTried)
            {
                // Set before the attempt, so a bundle that fails to open is tried only once per
                // session.
                bundleTried = true;
                try {
                    double t0 = MC_LoadTiming.Now;
                    bundle = MC_Bundles.Load("ucpp_fx",
                        Path.Combine(MCInit._instance.Path_AssetBundlesDir, "ucpp_fx"));
                    MC_LoadTiming.Log("effect bundle ucpp_fx opened in " + MC_LoadTiming.Ms(t0) + " (first effect)");
                }
                catch (Exception e) { Debug.LogWarning("UC++ : effect shader bundle: " + e.Message); }
            }
            // Misses are stored as null too, so an absent shader is never searched for again.
            if (!shaderCache.TryGetValue(name, out Shader s))
            {
                double t1 = MC_LoadTiming.Now;
                s = MC_Bundles.FindShader(name); shaderCache[name] = s;
                // Only lookups slower than 20 on MC_LoadTiming's clock are logged.
                if (MC_LoadTiming.Now - t1 > 20) MC_LoadTiming.Log("shader " + name + " found in " + MC_LoadTiming.Ms(t1));
            }
            return s;
        }
        private static AssetBundle bundle; private static bool bundleTried;

        /// <summary>The first name that resolves, else Sprites/Default.</summary>
        private static Shader Find(params string[] names)
        {
            foreach (var n in names)
            {
                var s = Shader.Find(n);
                if (s != null) return s;
            }
            // The last resort keeps materials from being built with no shader at all.
            return Shader.Find("Sprites/Default");
        }

        /// <summary>Public access to the cached effect material for a tinted look.
        /// Pass kind Glow or Smoke and a texture name like "noise".</summary>
        public static Material Get(Kind kind, string tex)
        {
            // Example key: Get(Kind.Glow, "noise") gives "Glow/noise". The "/hand" suffix follows
            // the split in Tex, because the two resolve to different art.
            string key = kind + "/" + tex + (MC_HandTex.Swaps(tex) ? "/hand" : "");
            if (materials.TryGetValue(key, out Material m) && m != null) return m;
            m = Make(kind, tex);
            m.hideFlags = HideFlags.HideAndDontSave;
            materials[key] = m;
            return m;
        }

        /// <summary>A mutable instance you can tint per effect without affecting others.</summary>
        public static Material Instance(Kind kind, string tex)
        {
            // This is a copy, so tinting it leaves the shared cached material alone. The caller
            // owns it and must destroy it, since HideAndDontSave keeps it alive across scene
            // loads.
            var m = new Material(Get(kind, tex));
            m.hideFlags = HideFlags.HideAndDontSave;
            return m;
        }

        /// <summary>
        /// Only Distortion depends on its bundled shader. Every other kind has a built-in fallback.
        /// </summary>
        public static bool Available(Kind kind) => kind != Kind.Distortion
            || BundleShader("UCPP/Distortion") != null;  // refraction needs its bundled shader

        /// <summary>Whether UC++'s own effect shaders loaded.</summary>
        public static bool HasBundle => BundleShader("UCPP/Glow") != null;

        public static Shader GlowShader => BundleShader("UCPP/Glow");
        public static Shader SmokeShader => BundleShader("UCPP/Smoke");

        private static Material Make(Kind kind, string tex)
        {
            // UC++'s own shader from the effect bundle
            var custom = BundleShader("UCPP/" + kind);
            if (custom != null)
            {
                var cm = new Material(custom) { mainTexture = Tex(tex) };
                if (cm.HasProperty("_NoiseTex")) cm.SetTexture("_NoiseTex", Tex("noise"));
                // a neutral mid-grey tint, so the source colours are not pushed
                // super-saturated after the multiply
                if (cm.HasProperty("_TintColor")) cm.SetColor("_TintColor", new Color(0.5f, 0.5f, 0.5f, 0.5f));
                EnsureSoftParticles();  // soft particles need _CameraDepthTexture
                return cm;
            }
            switch (kind)
            {
                case Kind.Smoke:
                case Kind.Sprite:
                case Kind.Decal:
                case Kind.Flame:
                    return Legacy(Find("Legacy Shaders/Particles/Alpha Blended", "Particles/Alpha Blended"), Tex(tex));
                case Kind.FadeAdd:
                case Kind.FadeAlpha:
                case Kind.Dissolve:
                    // Standard kinds take the "_a" variant: "smoke" becomes "smoke_a", and
                    // "smoke_a" stays as it is.
                    return Standard(kind, Tex(tex.EndsWith("_a") ? tex : tex + "_a"));
                case Kind.Distortion:
                    var d = Legacy(Find("Legacy Shaders/Particles/Additive"), Tex(tex));
                    // A clear tint makes the additive fallback add nothing, so the effect draws
                    // nothing rather than a bright glow.
                    d.SetColor("_TintColor", Color.clear);
                    return d;
                default:
                    return Legacy(Find(
                        "Legacy Shaders/Particles/Additive (Soft)",
                        "Legacy Shaders/Particles/Additive",
                        "Particles/Additive"), Tex(tex));
            }
        }

        private static Material Legacy(Shader s, Texture tex)
        {
            var m = new Material(s) { mainTexture = tex };
            // The legacy particle shaders double _TintColor, so 0.5 grey leaves the texture colour
            // unchanged.
            if (m.HasProperty("_TintColor")) m.SetColor("_TintColor", new Color(0.5f, 0.5f, 0.5f, 0.5f));
            if (m.HasProperty("_InvFade")) m.SetFloat("_InvFade", 1.5f);
            return m;
        }

        private static Material Standard(Kind kind, Texture tex)
        {
            var urp = Shader.Find("Particles/Standard Unlit");
            // Without the Standard Unlit shader, FadeAlpha and Dissolve also come out additive.
            if (urp == null) return Legacy(Find(
                "Legacy Shaders/Particles/Additive (Soft)",
                "Legacy Shaders/Particles/Additive"), tex);

            var m = new Material(urp) { mainTexture = tex };
            m.SetColor("_Color", Color.white);             // tint is multiplied in
            m.SetFloat("_ColorMode", 1f);
            m.SetVector("_ColorAddSubDiff", new Vector4(1f, 0f, 0f, 0f));
            m.EnableKeyword("_COLORADDSUBDIFF_ON");
            m.SetFloat("_BlendOp", 0f);

            if (kind == Kind.Dissolve)
            {
                // a cutout: fade the colour alpha in across it and shaped art
                // reveals itself in order (_Cutoff)
                m.SetFloat("_Mode", 1f);
                // One/Zero blending writes the surviving pixels opaque. Alpha test alone decides
                // what shows.
                m.SetFloat("_SrcBlend", 1f);
                m.SetFloat("_DstBlend", 0f);
                m.SetFloat("_ZWrite", 1f);
                m.SetFloat("_Cutoff", 0.05f);
                m.EnableKeyword("_ALPHATEST_ON");
                // 2450 is Unity's AlphaTest queue, drawn after opaque geometry at 2000 and before
                // transparents at 3000.
                m.renderQueue = 2450;
                return m;
            }

            // Standard particle modes: 4 is Additive and 2 is Fade. Dissolve uses 1, Cutout.
            m.SetFloat("_Mode", kind == Kind.FadeAdd ? 4f : 2f);
            // Unity BlendMode values: 5 is SrcAlpha, 1 is One (additive), 10 is OneMinusSrcAlpha
            // (alpha blended).
            m.SetFloat("_SrcBlend", 5f);
            m.SetFloat("_DstBlend", kind == Kind.FadeAdd ? 1f : 10f);
            m.SetFloat("_ZWrite", 0f);
            m.EnableKeyword("_ALPHABLEND_ON");
            // soft fading against the depth buffer, so it stops pressing up against surfaces
            m.SetFloat("_SoftParticlesEnabled", 1f);
            m.SetFloat("_SoftParticlesNearFadeDistance", 0f);
            m.SetFloat("_SoftParticlesFarFadeDistance", 0.6f);
            // The second value is 1/(far - near) = 1/(0.6 - 0) ≈ 1.667, so the fade runs from full
            // transparency at contact to full opacity 0.6 units off the surface.
            m.SetVector("_SoftParticleFadeParams", new Vector4(0f, 1.6666666f, 0f, 0f));
            // fade out close to the camera
            m.SetFloat("_CameraFadingEnabled", 1f);
            m.SetFloat("_CameraNearFadeDistance", 0.8f);
            m.SetFloat("_CameraFarFadeDistance", 2.2f);
            // Same form as the soft-particle fade: near 0.8, then 1/(2.2 - 0.8) = 1/1.4 ≈ 0.714.
            m.SetVector("_CameraFadeParams", new Vector4(0.8f, 1f / 1.4f, 0f, 0f));
            m.EnableKeyword("_FADING_ON");
            m.renderQueue = 3000;
            return m;
        }

        /// <summary>Dissolve amount for the built-in Dissolve kind: 0 hidden, 1 resolved.</summary>
        public static void SetDissolve(Material m, float amount)
        {
            // Example: amount 0 gives cutoff 0.02, 0.5 gives 0.51, and 1 gives 1.0. Clamp01 keeps
            // any input inside that range.
            if (m != null && m.HasProperty("_Cutoff")) m.SetFloat("_Cutoff", Mathf.Lerp(0.02f, 1f, Mathf.Clamp01(amount)));
        }

        /// <summary>A shield material with its own refraction and edge colour; falls back
        /// to an additive glow when no shield shader is found.</summary>
        public static Material Shield(Color colour, Color edge)
        {
            var landfall = BundleShader("UCPP/Shield") ?? Shader.Find("Landfall/Shield");
            // On this path the colour and edge arguments are not applied.
            if (landfall == null) return Instance(Kind.FadeAdd, "glow");

            var m = new Material(landfall) { hideFlags = HideFlags.HideAndDontSave };
            m.SetColor("_Color", colour);
            m.SetColor("_IntersectionColor", edge);
            // Example: edge (0.2, 0.5, 1) becomes (0.4, 1, 2).
            m.SetColor("_HitColor", Hdr(edge, 2f));
            m.SetTexture("_DistortionGuide", Tex("noise"));
            m.SetFloat("_DistortionAmount", 0.04f);
            m.SetFloat("_WobbleDistance", 0.6f);
            m.SetFloat("_WobbleStrength", 0.04f);
            m.SetFloat("_IntersectionThreshold", 0.6f);
            if (m.HasProperty("_CrackTex")) m.SetTexture("_CrackTex", Tex("crack"));
            return m;
        }

        /// <summary>HDR colour, so bloom reads where tinting would only mute.</summary>
        public static Color Hdr(Color c, float intensity)
            => new Color(c.r * intensity, c.g * intensity, c.b * intensity, c.a);

        /// <summary>A colour pulled toward white with the same alpha, for the bright core of bloom.</summary>
        public static Color WhiteHot(Color c, float amount = 0.75f)
        {
            var w = Color.Lerp(c, Color.white, amount);
            // Lerp also pulls alpha toward 1. Example: (1, 0, 0, 0.4) at 0.75 gives (1, 0.75,
            // 0.75, 0.4).
            w.a = c.a;
            return w;
        }

        /// <summary>Core of a flash or blast colour: bright at the middle, dropping and
        /// fading out at the rim.</summary>
        public static Gradient HotGradient(Color c)
        {
            var g = new Gradient();
            g.SetKeys(
                new[] { new GradientColorKey(WhiteHot(c, 0.75f), 0f),
                        new GradientColorKey(c, 0.25f),
                        new GradientColorKey(c * 0.6f, 1f) },
                new[] { new GradientAlphaKey(1f, 0f),
                        new GradientAlphaKey(0.85f, 0.4f),
                        new GradientAlphaKey(0f, 1f) });
            return g;
        }

        /// <summary>Animate the texture across a 4x4 sprite-sheet atlas, played once over
        /// each particle's lifetime, and give the system the matching material.</summary>
        public static void Flipbook(ParticleSystem ps, Kind kind, string tex)
        {
            var tsa = ps.textureSheetAnimation;
            tsa.enabled = true;
            tsa.numTilesX = 4;
            tsa.numTilesY = 4;
            tsa.animation = ParticleSystemAnimationType.WholeSheet;
            // The curve runs from 0 to 1 with multiplier 1, so all 16 frames play once over each
            // particle's lifetime.
            tsa.frameOverTime = new ParticleSystem.MinMaxCurve(1f, AnimationCurve.Linear(0f, 0f, 1f, 1f));

            var r = ps.GetComponent<ParticleSystemRenderer>();
            // This is the shared cached material, so changing it changes every system that uses
            // the same kind and texture.
            if (r != null) r.sharedMaterial = Get(kind, tex);
        }

        /// <summary>Soft particles read the depth texture, so turn them on and make the main
        /// camera render depth. Idempotent and cheap.</summary>
        public static void EnsureSoftParticles()
        {
            // Only an explicit false setting skips this. An unbound setting still enables soft
            // particles.
            if (MC_CombatHooks.SoftParticles != null && !MC_CombatHooks.SoftParticles.Value) return;
            try
            {
                QualitySettings.softParticles = true;
                var cam = Camera.main;
                // The flag is ORed in, so depth modes the camera already had are kept. With no
                // main camera, only the quality setting changes.
                if (cam != null && (cam.depthTextureMode & DepthTextureMode.Depth) == 0)
                    cam.depthTextureMode |= DepthTextureMode.Depth;
            }
            catch (Exception) { }
        }
    }
}
