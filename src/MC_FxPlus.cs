/*
 * Builds and spawns short-lived visual effects. Textures and meshes are generated on first access
 * and cached in static fields, and materials are shared per texture and blend mode. The spawners
 * build quads, tubes, lines, particle systems and coroutine-driven shields, tints and afterimages
 * from those shared pieces. Shockwave, Glow, Pillar, Streaks and Beam first scale their sizes by
 * MC_KitRunner.FxScale and offer the call to MC_CelRoute; when that returns true they build
 * nothing and return null or nothing. Timed pieces carry an MC_FxAnim or MC_BeamAnim that receives
 * life and fade fractions, and looping particle systems are ended by StopLater coroutines run on
 * MC_KitRunner.Instance.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Landfall.TABS;
using UnityEngine;
using UnityEngine.Rendering;
using Rnd = UnityEngine.Random;

namespace GarneNo
{
    public static class MC_FxPlus
    {
        #region Procedural textures

        /// <summary>
        /// Caches behind the lazy texture properties below; each stays null until its property is
        /// first read, and after that the same texture object is returned on every read.
        /// </summary>
        internal static Texture2D softLine;
        internal static Texture2D ringTex, starTex, glowTex, hexTex, streakTex;

        /// <summary>
        /// Samples the alpha function at each texel centre in 0..1 UV space and clamps the result
        /// to 0..1. For example, texel x=0 of an 8-wide texture is sampled at u=0.0625. RGB is
        /// always white, so the visible colour comes from the material tint or vertex colour. The
        /// texture is created with mip maps, and Apply(true) rebuilds them from the new pixels.
        /// </summary>
        internal static Texture2D Make(int w, int h, Func<float, float, float> alpha, TextureWrapMode wrap)
        {
            var tex = new Texture2D(w, h, TextureFormat.RGBA32, true)
                { hideFlags = HideFlags.HideAndDontSave, wrapMode = wrap };
            // Row-major with row 0 at the bottom, which is the order SetPixels reads.
            var px = new Color[w * h];
            for (int y = 0; y < h; y++)
            for (int x = 0; x < w; x++)
                px[y * w + x] = new Color(1f, 1f, 1f, Mathf.Clamp01(alpha((x + 0.5f) / w, (y + 0.5f) / h)));
            tex.SetPixels(px);
            tex.Apply(true);
            return tex;
        }

        // Tiny vertical gradient: dim at the edges, brighter line through
        // the middle. Line width runs along v, so beams read as round tubes
        // rather than flat strips.
        public static Texture2D SoftLine => softLine ?? (softLine = Make(8, 64, (u, v) =>
        {
            // across is 0 on the centre line and 1 at both edges; u is ignored, so every column is
            // identical.
            float across = Mathf.Abs(v * 2f - 1f);
            // A broad falloff plus a narrow bright core. At the centre this gives 0.75+0.5=1.25,
            // which Make clamps to 1; at across=0.5 the core term is already 0 and the result is
            // about 0.16.
            return Mathf.Pow(1f - across, 2.2f) * 0.75f + Mathf.Clamp01(1f - across * 3f) * 0.5f;
        }, TextureWrapMode.Clamp));

        // Ring: gaussian band near the rim with a faint inner fill,
        // faded out at the very edge.
        public static Texture2D RingTex => ringTex ?? (ringTex = Make(128, 128, (u, v) =>
        {
            // r is 0 at the centre and 1 at the middle of each edge, so corners lie beyond r=1.
            float r = new Vector2(u - 0.5f, v - 0.5f).magnitude * 2f;
            // Gaussian band peaking at r=0.86 with width 0.07; at r=0.93 it has dropped to
            // exp(-1), about 0.37.
            float edge = Mathf.Exp(-Mathf.Pow((r - 0.86f) / 0.07f, 2f));
            // Inner fill grows as r cubed up to 0.22 and is forced to zero from r=1 outward.
            float core = Mathf.Pow(Mathf.Clamp01(r), 3f) * 0.22f * (r < 1f ? 1f : 0f);
            // The last factor is 1 up to r=0.94 and falls to 0 at r=1, so the rim and corners end
            // fully transparent.
            return (edge + core) * Mathf.Clamp01((1f - r) / 0.06f);
        }, TextureWrapMode.Clamp));

        // Godray star: bright core, soft halo, radial beams with per-ray
        // length and offset so it does not read as perfectly mechanical.
        public static Texture2D StarTex
        {
            get
            {
                if (starTex != null) return starTex;
                // The fixed seed 7 gives the same ray lengths and offsets on every run.
                const int rays = 11;
                var rnd = new System.Random(7);
                float[] len = new float[rays], off = new float[rays];
                // Each ray's length falls in 0.45..1.0 and its angular offset in 0..0.25.
                for (int i = 0; i < rays; i++) { len[i] = 0.45f + (float)rnd.NextDouble() * 0.55f; off[i] = (float)rnd.NextDouble() * 0.25f; }
                return starTex = Make(128, 128, (u, v) =>
                {
                    Vector2 p = new Vector2(u - 0.5f, v - 0.5f) * 2f;
                    float dist = p.magnitude;
                    // Atan2 gives -π..π. Dividing by 2π gives -0.5..0.5, and adding 1 then taking
                    // %1 wraps that to 0..1 before scaling to 0..rays.
                    float t = (Mathf.Atan2(p.y, p.x) / (Mathf.PI * 2f) + 1f) % 1f * rays;
                    // The extra %rays keeps the index in range if t lands exactly on rays.
                    int i = Mathf.FloorToInt(t) % rays;
                    float frac = t - Mathf.Floor(t);
                    // ray is 1 at the sector's shifted centre and falls to 0 half a sector away;
                    // it can go negative and is clamped in the next step. The offset moves the
                    // centre by at most 0.05 of a sector.
                    float ray = 1f - Mathf.Abs(frac - 0.5f - off[i] * 0.2f) * 2f;
                    // The beam's edge radius is 0.28 + len·0.7·ray^2.5. With len 1 at the ray
                    // centre it reaches 0.98, and the edge is softened over 0.06.
                    float beam = Mathf.Clamp01((0.28f + len[i] * 0.7f * Mathf.Pow(Mathf.Clamp01(ray), 2.5f) - dist) / 0.06f);
                    float core = Mathf.Exp(-dist * dist / 0.05f);
                    float halo = Mathf.Exp(-dist * dist / 0.25f) * 0.35f;
                    // The beam and core are combined by Max, the halo is added on top, and all of
                    // it fades across the outermost 0.08 of radius.
                    return (Mathf.Max(beam, core) + halo) * Mathf.Clamp01((1f - dist) / 0.08f);
                }, TextureWrapMode.Clamp);
            }
        }

        // Radial glow: bright core with a soft halo.
        public static Texture2D GlowTex => glowTex ?? (glowTex = Make(64, 64, (u, v) =>
        {
            float r = new Vector2(u - 0.5f, v - 0.5f).magnitude * 2f;
            // At the centre the two gaussians sum to 1.25, which Make clamps to 1. The final
            // factor fades the glow from r=0.75 down to 0 at r=1.
            return (Mathf.Exp(-r * r * 4f) * 0.85f + Mathf.Exp(-r * r * 30f) * 0.4f) * Mathf.Clamp01((1f - r) / 0.25f);
        }, TextureWrapMode.Clamp));

        // Honeycomb (distance to nearest hex centre, repeats): thin
        // outlines plus a faint fill.
        public static Texture2D HexTex
        {
            get
            {
                if (hexTex != null) return hexTex;
                // tileH is √3/3, about 0.577. The hex centres sit 0.5 apart across and tileH apart
                // down, with odd columns shifted half a row, so the texture repeats after two
                // columns across and one row down and tiles without a seam.
                float sq3 = Mathf.Sqrt(3f), tileH = sq3 * (1f / 3f);
                return hexTex = Make(128, 128, (u, v) =>
                {
                    // v is rescaled so one texture height covers exactly one hex row.
                    Vector2 p = new Vector2(u, v * tileH);
                    float best = float.MaxValue;
                    // Columns -1..3 and rows -1..2 include neighbours outside the tile, so texels
                    // near an edge still find their nearest centre.
                    for (int col = -1; col <= 3; col++)
                    for (int row = -1; row <= 2; row++)
                    {
                        Vector2 c = new Vector2(col * 1.5f * (1f / 3f), row * tileH + ((col & 1) != 0 ? tileH * 0.5f : 0f));
                        Vector2 d = p - c;
                        float q = 0f;
                        // Hex distance is the largest projection onto the three edge normals at
                        // 30°, 90° and 150°. It equals the apothem exactly on a cell outline.
                        for (int k = 0; k < 3; k++)
                        { float a = (30f + k * 60f) * Mathf.Deg2Rad; q = Mathf.Max(q, Mathf.Abs(d.x * Mathf.Cos(a) + d.y * Mathf.Sin(a))); }
                        best = Mathf.Min(best, q);
                    }
                    // The apothem here is √3/2·(1/3), about 0.289. A gaussian of width 0.012
                    // centred on it draws the thin outline, and the constant 0.12 is the faint
                    // fill; a sum above 1 is clamped by Make.
                    return Mathf.Exp(-Mathf.Pow((sq3 * 0.5f * (1f / 3f) - best) / 0.012f, 2f)) * 0.95f + 0.12f;
                }, TextureWrapMode.Repeat);
            }
        }

        // Vertical streaks: random brightness per column with a sine
        // ripple along v.
        public static Texture2D StreakTex
        {
            get
            {
                if (streakTex != null) return streakTex;
                // The fixed seed 3 makes the column brightness pattern, 0.35..1.0 per column,
                // repeat across runs.
                var rnd = new System.Random(3);
                float[] col = new float[64];
                for (int i = 0; i < 64; i++) col[i] = 0.35f + (float)rnd.NextDouble() * 0.65f;
                return streakTex = Make(64, 64, (u, v) =>
                {
                    // u picks one of 64 columns, clamped so that u values at the very edge still
                    // map to 0..63.
                    int i = Mathf.Clamp((int)(u * 64f), 0, 63);
                    // The sine completes one full cycle over v, so the vertical wrap is seamless.
                    // The u·20 term shifts the phase per column, and the result ranges from 0.2 to
                    // 1.0 times the column value.
                    return col[i] * (0.6f + 0.4f * Mathf.Sin(v * Mathf.PI * 2f + u * 20f));
                }, TextureWrapMode.Repeat);
            }
        }

        #endregion

        #region Materials and sharing

        // Shared materials, keyed by texture + blend.
        internal static readonly Dictionary<string, Material> mats = new Dictionary<string, Material>();

        /// <summary>
        /// Returns the first shader found by name. When none is found, or no names are given, it
        /// falls back to Sprites/Default.
        /// </summary>
        internal static Shader FindShader(params string[] names)
        {
            foreach (string name in names)
            {
                Shader s = Shader.Find(name);
                if (s != null) return s;
            }
            return Shader.Find("Sprites/Default");
        }

        public static Material Mat(Texture tex, bool additive)
        {
            // The key is the texture's instance id plus "+" for additive or "a" for alpha-blended,
            // so one texture can own two shared materials.
            string key = tex.GetInstanceID() + (additive ? "+" : "a");
            Material mat;
            // An entry whose material has been destroyed compares equal to null under Unity's
            // rules, so it is rebuilt here and overwritten below.
            if (mats.TryGetValue(key, out mat) && mat != null) return mat;
            Shader sh;
            // Shaders supplied by MC_FxMat are preferred when non-null; otherwise legacy particle
            // shaders are looked up by name, and FindShader's fallback applies last.
            if (!additive)
                sh = MC_FxMat.SmokeShader
                     ?? FindShader("Legacy Shaders/Particles/Alpha Blended", "Particles/Alpha Blended");
            else
                sh = MC_FxMat.GlowShader
                     ?? FindShader("Legacy Shaders/Particles/Additive (Soft)", "Legacy Shaders/Particles/Additive", "Particles/Additive");
            // Called before every new material is created.
            MC_FxMat.EnsureSoftParticles();
            mat = new Material(sh) { mainTexture = tex, hideFlags = HideFlags.HideAndDontSave };
            // Legacy particle shaders multiply by twice _TintColor, so mid-grey at half alpha
            // leaves the texture and vertex colour unchanged.
            if (mat.HasProperty("_TintColor")) mat.SetColor("_TintColor", new Color(0.5f, 0.5f, 0.5f, 0.5f));
            // _InvFade controls the soft-particle fade distance on shaders that expose it; the
            // property is set only when it exists.
            if (mat.HasProperty("_InvFade")) mat.SetFloat("_InvFade", 1.5f);
            mats[key] = mat;
            return mat;
        }

        // Bright colours (by luminance) are drawn additively; dark ones use
        // an alpha-blended material, since adding them would barely show.
        public static bool Bright(Color c) => c.r * 0.3f + c.g * 0.59f + c.b * 0.11f > 0.2f;

        // The effect colour pushed towards white for hot cores and flashes;
        // the original alpha is kept.
        public static Color Hot(Color c, float amount = 0.6f)
        {
            // Lerp also moves alpha towards 1, so the next line restores the input alpha.
            var h = Color.Lerp(c, Color.white, amount);
            h.a = c.a;
            return h;
        }

        #endregion

        #region Effect pieces: sprites, shockwaves, glows, pillars

        /// <summary>
        /// Meshes built once on first access by the properties below and then shared by every
        /// piece.
        /// </summary>
        internal static Mesh quad, dome, tube;
        private static Mesh skyDome;
        /// <summary>
        /// GhostUnit adds one for each afterimage piece it spawns and attaches an MC_GhostCount to
        /// that piece. It spawns no new pieces while the count is above 700.
        /// </summary>
        public static int GhostPieces;

        public static Mesh Quad
        {
            get
            {
                if (quad != null) return quad;
                // A unit quad centred on the origin in the XY plane, with its front face towards
                // -Z. The Euler(90,0,0) rotation used for ground pieces turns that face upward.
                quad = new Mesh
                {
                    name = "MC_FxQuad",
                    vertices = new[] { new Vector3(-0.5f, -0.5f, 0f), new Vector3(0.5f, -0.5f, 0f), new Vector3(0.5f, 0.5f, 0f), new Vector3(-0.5f, 0.5f, 0f) },
                    uv = new[] { new Vector2(0, 0), new Vector2(1, 0), new Vector2(1, 1), new Vector2(0, 1) },
                    colors = new[] { Color.white, Color.white, Color.white, Color.white },
                    triangles = new[] { 0, 2, 1, 0, 3, 2 }
                };
                quad.RecalculateBounds();
                quad.hideFlags = HideFlags.HideAndDontSave;
                return quad;
            }
        }

        // Unit hemisphere with plain UVs and white vertex colours.
        public static Mesh SkyDome
        {
            get
            {
                if (skyDome != null) return skyDome;
                var v = new List<Vector3>();
                var uv = new List<Vector2>();
                var c = new List<Color>();
                var t = new List<int>();
                // The grid has (rings+1)·(slices+1) vertices, 17×65 here. The seam column is
                // duplicated so u runs from 0 to 1 without wrapping.
                const int slices = 64, rings = 16;
                for (int r = 0; r <= rings; r++)
                {
                    // Elevation runs from 0 at the horizon ring, where y=0, to π/2 at the top,
                    // where y=1.
                    float a = r / (float)rings * Mathf.PI * 0.5f;
                    for (int s = 0; s <= slices; s++)
                    {
                        float b = s / (float)slices * Mathf.PI * 2f;
                        v.Add(new Vector3(Mathf.Cos(a) * Mathf.Cos(b), Mathf.Sin(a), Mathf.Cos(a) * Mathf.Sin(b)));
                        uv.Add(new Vector2(s / (float)slices, r / (float)rings));
                        c.Add(Color.white);
                    }
                }
                for (int r = 0; r < rings; r++)
                    for (int s = 0; s < slices; s++)
                    {
                        // i is the vertex at ring r and slice s, and j is the vertex directly
                        // above it on the next ring; each cell becomes two triangles.
                        int i = r * (slices + 1) + s, j = i + slices + 1;
                        t.AddRange(new[] { i, j, i + 1, i + 1, j, j + 1 });
                    }
                skyDome = new Mesh { name = "MC_FxSkyDome" };
                skyDome.SetVertices(v); skyDome.SetUVs(0, uv); skyDome.SetColors(c); skyDome.SetTriangles(t, 0);
                skyDome.RecalculateBounds(); skyDome.hideFlags = HideFlags.HideAndDontSave;
                return skyDome;
            }
        }

        // Hemisphere with tiled UVs; vertex alpha fades towards the top.
        public static Mesh Dome
        {
            get
            {
                if (dome != null) return dome;
                var v = new List<Vector3>(); var uv = new List<Vector2>(); var c = new List<Color>(); var t = new List<int>();
                // This grid is 13×41 vertices, built the same way as SkyDome.
                const int slices = 40, rings = 12;
                for (int r = 0; r <= rings; r++)
                {
                    float a = r / (float)rings * Mathf.PI * 0.5f;
                    for (int s = 0; s <= slices; s++)
                    {
                        float b = s / (float)slices * Mathf.PI * 2f;
                        v.Add(new Vector3(Mathf.Cos(a) * Mathf.Cos(b), Mathf.Sin(a), Mathf.Cos(a) * Mathf.Sin(b)));
                        // The hex texture tiles 8 times around the dome and 2.5 times up it.
                        uv.Add(new Vector2(s / (float)slices * 8f, r / (float)rings * 2.5f));
                        // Vertex alpha runs from 1 at the rim to 0.45 at the top.
                        c.Add(new Color(1, 1, 1, Mathf.Lerp(1f, 0.45f, r / (float)rings)));
                    }
                }
                for (int r = 0; r < rings; r++)
                    for (int s = 0; s < slices; s++)
                    {
                        int i = r * (slices + 1) + s, j = i + slices + 1;
                        t.AddRange(new[] { i, j, i + 1, i + 1, j, j + 1 });
                    }
                dome = new Mesh { name = "MC_FxDome" };
                dome.SetVertices(v); dome.SetUVs(0, uv); dome.SetColors(c); dome.SetTriangles(t, 0);
                dome.RecalculateBounds(); dome.hideFlags = HideFlags.HideAndDontSave;
                return dome;
            }
        }

        // Open cylinder: u = around the ring, v = up; alpha fades upwards.
        public static Mesh Tube
        {
            get
            {
                if (tube != null) return tube;
                var v = new List<Vector3>(); var uv = new List<Vector2>(); var c = new List<Color>(); var t = new List<int>();
                // The tube has unit radius and spans heights 0..1, so a local scale of (radius,
                // height, radius) sizes it directly.
                const int slices = 28, rings = 6;
                for (int r = 0; r <= rings; r++)
                {
                    float h = r / (float)rings;
                    for (int s = 0; s <= slices; s++)
                    {
                        float a = s / (float)slices * Mathf.PI * 2f;
                        v.Add(new Vector3(Mathf.Cos(a), h, Mathf.Sin(a)));
                        uv.Add(new Vector2(s / (float)slices * 2f, h));
                        // Alpha is (1-h)^1.4: 1 at the base, about 0.38 halfway up, and 0 at the
                        // top.
                        c.Add(new Color(1, 1, 1, Mathf.Pow(1f - h, 1.4f)));
                    }
                }
                for (int r = 0; r < rings; r++)
                    for (int s = 0; s < slices; s++)
                    {
                        int i = r * (slices + 1) + s, j = i + slices + 1;
                        t.AddRange(new[] { i, j, i + 1, i + 1, j, j + 1 });
                    }
                tube = new Mesh { name = "MC_FxTube" };
                tube.SetVertices(v); tube.SetUVs(0, uv); tube.SetColors(c); tube.SetTriangles(t, 0);
                tube.RecalculateBounds(); tube.hideFlags = HideFlags.HideAndDontSave;
                return tube;
            }
        }

        /// <summary>
        /// Core builder used by most mesh effects. It picks the additive material for bright
        /// colours and the alpha-blended one for dark colours, then hands life and colour to
        /// MC_FxAnim.
        /// </summary>
        public static MC_FxAnim Piece(string name, Mesh mesh, Texture tex, Color colour, Vector3 pos,
                                      Quaternion rot, float life)
        {
            GameObject go = new GameObject(name);
            go.transform.SetPositionAndRotation(pos, rot);
            go.AddComponent<MeshFilter>().sharedMesh = mesh;
            MeshRenderer mr = go.AddComponent<MeshRenderer>();
            mr.sharedMaterial = Mat(tex, Bright(colour));
            mr.shadowCastingMode = ShadowCastingMode.Off;
            mr.receiveShadows = false;
            MC_FxAnim anim = go.AddComponent<MC_FxAnim>();
            // Life is floored at 0.02 s.
            anim.life = Mathf.Max(0.02f, life);
            anim.colour = colour;
            // Only pieces that live under 3 s are passed to MC_FxBudget.Track.
            if (life < 3f) MC_FxBudget.Track(go);
            return anim;
        }

        // Expanding ground ring, scaled by the kit's effect scale; the
        // cel-shaded route may take it over instead.
        public static MC_FxAnim Shockwave(Vector3 ground, float fromRadius, float toRadius, Color colour, float life)
        {
            // Both radii are always multiplied by FxScale. When MC_CelRoute.Shockwave returns true
            // the method returns null, so callers must allow for a null result.
            fromRadius *= MC_KitRunner.FxScale;
            toRadius *= MC_KitRunner.FxScale;
            return MC_CelRoute.Shockwave(ground, fromRadius, toRadius, colour, life)
                ? null : ShockwavePiece(ground, fromRadius, toRadius, colour, life);
        }

        public static MC_FxAnim ShockwavePiece(Vector3 ground, float fromRadius, float toRadius, Color colour, float life)
        {
            bool dark = !Bright(colour);
            // Dark rings have their alpha capped at 0.35.
            if (dark) colour.a = Mathf.Min(colour.a, 0.35f);
            // Dark rings use MC_FxMat's "ring" texture. Bright rings use MC_ProcTex.Ring when
            // MC_ProcTex.On is set, and the procedural RingTex otherwise.
            Texture tex = dark ? MC_FxMat.Tex("ring") :
                MC_ProcTex.On ? MC_ProcTex.Ring : RingTex;
            MC_FxAnim anim = Piece("MC_Shockwave", Quad, tex, colour,
                ground + Vector3.up * 0.06f, Quaternion.Euler(90f, 0f, 0f), life);
            // The scale is radius·2.2, floored at a radius of 0.05. RingTex peaks at 0.86 of its
            // half-width, so with radius 5 the quad is 11 wide and the bright band sits about 4.73
            // from the centre.
            anim.from = Vector3.one * Mathf.Max(0.05f, fromRadius) * 2.2f;
            anim.to = Vector3.one * Mathf.Max(0.05f, toRadius) * 2.2f;
            anim.inFrac = 0.05f;
            anim.outFrac = 0.8f;
            anim.spin = 40f;
            return anim;
        }

        public static MC_FxAnim Glow(Vector3 pos, Color colour, float size, float life, bool star = false)
        {
            // Scale and tint are applied only when FxScale differs from 1 or FxColour2 is set.
            if (MC_KitRunner.FxScale != 1f || MC_KitRunner.FxColour2 != null)
            { size *= MC_KitRunner.FxScale; colour = MC_KitRunner.Tint(colour); }
            // Returns null when the cel route took the call.
            return MC_CelRoute.Glow(pos, colour, size, life, star)
                ? null : GlowPiece(pos, colour, size, life, star);
        }

        public static MC_FxAnim GlowPiece(Vector3 pos, Color colour, float size, float life, bool star = false)
        {
            MC_FxAnim anim = Piece(star ? "MC_Star" : "MC_Glow",
                Quad, star ? StarTex : GlowTex, colour, pos, Quaternion.identity, life);
            anim.billboard = true;
            // A random roll keeps repeated glows from lining up.
            anim.angle = Rnd.value * 360f;
            // A star grows from 35% of size and a glow from 60%, and both end at full size.
            anim.from = Vector3.one * size * (star ? 0.35f : 0.6f);
            anim.to = Vector3.one * size;
            anim.inFrac = 0.06f;
            anim.outFrac = 0.85f;
            anim.easePow = 4f;
            // Stars spin at a random rate between -60 and 60; plain glows do not spin.
            anim.spin = star ? Rnd.Range(-60f, 60f) : 0f;
            return anim;
        }

        // Flat glow disc that follows a moving unit, so ability/ult/buff
        // auras keep pace instead of being left behind where cast.
        public static MC_FxAnim GroundGlow(Transform follow, Vector3 at, Color colour, float size, float life)
        {
            // Unlike Glow, this ignores FxScale and the cel route, and it keeps a constant size
            // while following the transform.
            MC_FxAnim anim = Piece("MC_GroundGlow", Quad, GlowTex, colour, at + Vector3.up * 0.05f,
                Quaternion.Euler(90f, 0f, 0f), life);
            anim.from = anim.to = Vector3.one * size;
            anim.follow = follow;
            anim.groundFollow = true;
            anim.inFrac = 0.1f;
            anim.outFrac = 0.2f;
            return anim;
        }

        // Vertical light pillar: a wide soft shaft, plus a brighter inner
        // core for bright colours, both scrolling. The column grows upwards.
        public static void Pillar(Vector3 ground, Color colour, float radius, float height, float life)
        {
            // Both dimensions are scaled by FxScale before the cel route is offered the call; when
            // it returns true, no tubes are built.
            radius *= MC_KitRunner.FxScale;
            height *= MC_KitRunner.FxScale;
            if (MC_CelRoute.Pillar(ground, colour, radius, height, life)) return;
            MC_FxAnim shaft = Piece("MC_Pillar", Tube, StreakTex, colour, ground, Quaternion.identity, life);
            // The shaft starts at 40% of the radius and 15% of the height and eases out to full
            // size.
            shaft.from = new Vector3(radius * 0.4f, height * 0.15f, radius * 0.4f);
            shaft.to = new Vector3(radius, height, radius);
            shaft.inFrac = 0.04f;
            shaft.outFrac = 0.7f;
            shaft.spin = 120f;
            // A negative v scroll runs the streak texture along the tube.
            shaft.uvScroll = new Vector2(0f, -2f);
            shaft.easePow = 5f;
            // The brighter core is added only for bright colours. It lives 80% as long, reaches
            // 110% of the height at 40% of the radius, and spins the opposite way.
            if (Bright(colour))
            {
                MC_FxAnim core = Piece("MC_PillarCore", Tube, StreakTex, Hot(colour, 0.85f), ground,
                    Quaternion.identity, life * 0.8f);
                core.from = new Vector3(radius * 0.15f, height * 0.2f, radius * 0.15f);
                core.to = new Vector3(radius * 0.4f, height * 1.1f, radius * 0.4f);
                core.inFrac = 0.04f;
                core.outFrac = 0.6f;
                core.spin = -200f;
                core.uvScroll = new Vector2(0f, -3f);
                core.easePow = 5f;
            }
        }

        #endregion

        #region Particles: streaks, flames, smoke, rings of orbs

        // A burst of stretched sparkles that fly outward and fade: proper
        // comet-like streaks rather than a spray of identical dots.
        public static void Streaks(Vector3 pos, Color colour, int count, float speed = 10f, float life = 0.35f,
                                   float size = 0.12f, float gravity = 0.5f)
        {
            // Scaling and tint happen first, then the budget gate, then the cel route. The cel
            // route therefore sees the raw count, before quality scaling.
            speed *= MC_KitRunner.FxScale;
            size *= MC_KitRunner.FxScale;
            colour = MC_KitRunner.Tint(colour);
            if (!MC_FxBudget.Allow()) return;
            if (MC_CelRoute.Sparks(pos, colour, count, speed, life, size, 0f)) return;
            // The count is scaled by MC_CombatHooks.Particles, passed through
            // MC_FxBudget.Particles and clamped to 1..300. For example, 50 at a factor of 0.5
            // gives 25 before the budget call.
            count = Mathf.Clamp(MC_FxBudget.Particles(Mathf.RoundToInt(count * MC_CombatHooks.Particles), pos), 1, 300);
            GameObject rootGo = new GameObject("MC_Streaks");
            MC_FxBudget.Track(rootGo);
            MC_Hooks.TagFx?.Invoke(rootGo);
            rootGo.transform.position = pos;
            ParticleSystem ps = rootGo.AddComponent<ParticleSystem>();
            // Duration can only be changed while the system is stopped, so it is stopped and
            // cleared before the main module is configured.
            ps.Stop(true, ParticleSystemStopBehavior.StopEmittingAndClear);
            var main = ps.main;
            main.loop = false;
            main.duration = 0.2f;
            main.playOnAwake = false;
            // Each particle lives between half and all of life and starts between 40% and 100% of
            // speed.
            main.startLifetime = new ParticleSystem.MinMaxCurve(life * 0.5f, life);
            main.startSpeed = new ParticleSystem.MinMaxCurve(speed * 0.4f, speed);
            main.startSize = new ParticleSystem.MinMaxCurve(size * 0.6f, size);
            // Each particle's start colour is picked at random between the hot variant and the
            // base colour.
            main.startColor = new ParticleSystem.MinMaxGradient(Hot(colour, 0.7f), colour);
            main.gravityModifier = gravity;
            main.simulationSpace = ParticleSystemSimulationSpace.World;
            var em = ps.emission;
            em.rateOverTime = 0f;
            // One burst at time 0 emits every particle at once; the clamp above keeps the count
            // within short range.
            em.SetBursts(new[] { new ParticleSystem.Burst(0f, (short)count) });
            var shape = ps.shape;
            shape.shapeType = ParticleSystemShapeType.Sphere;
            shape.radius = 0.1f;
            var col = ps.colorOverLifetime;
            col.enabled = true;
            col.color = new ParticleSystem.MinMaxGradient(FadeGradient());
            ParticleSystemRenderer pr = rootGo.GetComponent<ParticleSystemRenderer>();
            // Stretch mode draws each particle as a streak along its velocity.
            pr.renderMode = ParticleSystemRenderMode.Stretch;
            pr.velocityScale = 0.06f;
            pr.lengthScale = 1.5f;
            // Uses MC_ProcTex.Spark when procedural textures are on. Otherwise bright colours use
            // MC_Vfx.Additive and dark ones an alpha-blended SoftDot.
            pr.material = MC_ProcTex.On ? Mat(MC_ProcTex.Spark, Bright(colour))
                        : (Bright(colour) ? MC_Vfx.Additive : Mat(MC_Vfx.SoftDot, false));
            pr.shadowCastingMode = ShadowCastingMode.Off;
            ps.Play();
            // Destroyed after life+0.5 s, which covers the longest particle lifetime plus the 0.2
            // s burst duration.
            UnityEngine.Object.Destroy(rootGo, life + 0.5f);
        }

        internal static Gradient FadeGradient()
        {
            Gradient g = new Gradient();
            // Colour stays white so the start colour shows through; alpha goes from 1 to 0.9 at
            // 40% of life and to 0 at the end.
            g.SetKeys(new[] { new GradientColorKey(Color.white, 0f), new GradientColorKey(Color.white, 1f) },
                      new[] { new GradientAlphaKey(1f, 0f), new GradientAlphaKey(0.9f, 0.4f), new GradientAlphaKey(0f, 1f) });
            return g;
        }

        // Soft line through the given points that fades out over its life.
        public static MC_BeamAnim Beam(Vector3[] points, Color colour, float width, float life, float outFrac = 0.7f)
        {
            // Width is scaled by FxScale, and the method returns null when the cel route draws the
            // beam.
            width *= MC_KitRunner.FxScale;
            return MC_CelRoute.Beam(points, colour, width, life)
                ? null : BeamPiece(points, colour, width, life, outFrac);
        }

        public static MC_BeamAnim BeamPiece(Vector3[] points, Color colour, float width, float life, float outFrac = 0.7f)
        {
            GameObject go = new GameObject("MC_Beam");
            LineRenderer lr = go.AddComponent<LineRenderer>();
            // In Stretch mode u runs along the line and v across its width, so SoftLine's vertical
            // profile shapes the line's cross-section.
            lr.sharedMaterial = Mat(SoftLine, Bright(colour));
            lr.textureMode = LineTextureMode.Stretch;
            lr.useWorldSpace = true;
            // The position count follows the array, so an empty array gives a line with no points.
            lr.positionCount = points.Length;
            lr.SetPositions(points);
            lr.widthMultiplier = width;
            lr.numCapVertices = 3;
            lr.numCornerVertices = 2;
            lr.startColor = lr.endColor = colour;
            lr.shadowCastingMode = ShadowCastingMode.Off;
            lr.receiveShadows = false;
            MC_BeamAnim anim = go.AddComponent<MC_BeamAnim>();
            anim.life = Mathf.Max(0.02f, life);
            anim.colour = colour;
            anim.width = width;
            anim.outFrac = outFrac;
            return anim;
        }

        // Hex-patterned dome with a rim and two drifting bands. It pops in
        // with a slight overshoot, follows a unit if given one, and swells
        // out as it fades once the time is up or stop() says so.
        public static IEnumerator Shield(Vector3 ground, float radius, float seconds, Color colour,
                                         Func<bool> stop = null, Transform follow = null)
        {
            bool bright = Bright(colour);
            GameObject go = new GameObject("MC_Shield");
            go.transform.position = ground;
            go.AddComponent<MeshFilter>().sharedMesh = Dome;
            MeshRenderer mr = go.AddComponent<MeshRenderer>();
            mr.sharedMaterial = Mat(HexTex, bright);
            mr.shadowCastingMode = ShadowCastingMode.Off;
            // A per-shield property block animates tint and UV offset without changing the shared
            // hex material.
            var mpb = new MaterialPropertyBlock();
            LineRenderer rim = MakeLoop("MC_ShieldRim", colour, 0.35f, 64);
            LineRenderer band1 = MakeLoop("MC_ShieldBand", colour, 0.12f, 48);
            LineRenderer band2 = MakeLoop("MC_ShieldBand", colour, 0.12f, 48);
            // The opening shockwave and glow go through the public spawners, so they are scaled
            // and may be taken by the cel route.
            Shockwave(ground, 0.2f, radius * 1.15f, colour, 0.6f);
            Glow(ground + Vector3.up * radius * 0.4f, colour, radius * 1.6f, 0.5f, false);
            float t0 = Time.time;
            // outAt stays at -1 until the shield starts fading.
            float outAt = -1f;
            while (true)
            {
                float t = Time.time - t0;
                // stop is polled every frame, so the shield can end early.
                bool ending = t >= seconds || (stop != null && stop());
                // The start of the fade is recorded only once.
                if (ending && outAt < 0f) outAt = Time.time;
                // fade falls linearly from 1 to 0 over 0.35 s after outAt.
                float fade = outAt < 0f ? 1f : 1f - (Time.time - outAt) / 0.35f;
                if (fade <= 0f) break;
                // Following keeps re-grounding the dome under the transform; a destroyed transform
                // reads as null and the last ground position is kept.
                if (follow != null) ground = MC_PFx.Ground(follow.position);
                float x = Mathf.Clamp01(t / 0.35f);
                // An overshooting ease-out: 0 at x=0, about 1.08 at x=0.7, and exactly 1 from x=1
                // on, which is 0.35 s.
                float pop = 1f + 2.7f * Mathf.Pow(x - 1f, 3f) + 1.7f * Mathf.Pow(x - 1f, 2f);
                // During the fade the dome swells by up to 15%.
                float r = radius * pop * (outAt < 0f ? 1f : 1f + (1f - fade) * 0.15f);
                go.transform.position = ground;
                // The dome's height is squashed to 0.75, matching the 0.75 that SetLoop uses.
                go.transform.localScale = new Vector3(r, r * 0.75f, r);
                float flicker = 0.85f + Mathf.Sin(t * 9f) * 0.08f + Rnd.Range(-0.04f, 0.04f);
                // The flicker wobbles around 0.85; alpha ramps in over the first 0.15 s and out
                // with the fade.
                float alpha = 0.55f * flicker * fade * Mathf.Clamp01(t / 0.15f);
                // RGB is halved, the neutral level for _TintColor.
                mpb.SetColor("_TintColor", new Color(colour.r * 0.5f, colour.g * 0.5f, colour.b * 0.5f, alpha));
                // Animating the offset in _MainTex_ST drifts the hex pattern sideways and
                // downward.
                mpb.SetVector("_MainTex_ST", new Vector4(1f, 1f, t * 0.05f, -t * 0.15f));
                mr.SetPropertyBlock(mpb);
                SetLoop(rim, ground + Vector3.up * 0.08f, r, 0f, t * 0.6f);
                // The two bands sit at 35% and 70% latitude and rotate at different speeds in
                // opposite directions.
                SetLoop(band1, ground, r, 0.35f, t * 1.3f);
                SetLoop(band2, ground, r, 0.7f, -t * 1.7f);
                Color rimColour = colour;
                rimColour.a = fade * (0.85f + Mathf.Sin(t * 6f) * 0.15f);
                rim.startColor = rim.endColor = rimColour;
                Color bandColour = colour;
                bandColour.a = fade * 0.45f;
                band1.startColor = band1.endColor = bandColour;
                band2.startColor = band2.endColor = bandColour;
                yield return null;
            }
            UnityEngine.Object.Destroy(go);
            UnityEngine.Object.Destroy(rim.gameObject);
            UnityEngine.Object.Destroy(band1.gameObject);
            UnityEngine.Object.Destroy(band2.gameObject);
        }

        // Closed soft line with a fixed number of points, placed by SetLoop.
        public static LineRenderer MakeLoop(string name, Color colour, float width, int points)
        {
            GameObject go = new GameObject(name);
            LineRenderer lr = go.AddComponent<LineRenderer>();
            lr.sharedMaterial = Mat(SoftLine, Bright(colour));
            lr.textureMode = LineTextureMode.Stretch;
            lr.useWorldSpace = true;
            // loop closes the line from the last point back to the first.
            lr.loop = true;
            lr.positionCount = points;
            lr.widthMultiplier = width;
            lr.startColor = lr.endColor = colour;
            lr.shadowCastingMode = ShadowCastingMode.Off;
            lr.receiveShadows = false;
            return lr;
        }

        // Lays a loop around the dome of radius r at a height fraction
        // (0 = rim, 1 = top), rotated by spin.
        public static void SetLoop(LineRenderer lr, Vector3 ground, float r, float heightFrac, float spin)
        {
            // lat runs from 0 at the rim to π/2 at the top. With r=2 and heightFrac 0.35, the ring
            // radius is about 1.71 and y is about 0.78, plus a 0.05 lift.
            float lat = heightFrac * Mathf.PI * 0.5f;
            float ringRadius = Mathf.Cos(lat) * r;
            float y = Mathf.Sin(lat) * r * 0.75f;
            int n = lr.positionCount;
            for (int i = 0; i < n; i++)
            {
                // The points are spread evenly around the circle, using the count fixed by
                // MakeLoop.
                float a = spin + i / (float)n * Mathf.PI * 2f;
                lr.SetPosition(i, ground + new Vector3(Mathf.Cos(a) * ringRadius, y + 0.05f, Mathf.Sin(a) * ringRadius));
            }
        }

        // Rising flames of a colour around a body.
        public static ParticleSystem Flames(Transform body, Color colour, float seconds, float rate = 70f,
                                            float height = 2.2f, float width = 0.45f, float size = 0.5f)
        {
            bool bright = Bright(colour);
            GameObject go = new GameObject("MC_Flames");
            // Parented to the body; the local offset is in the body's space, so it scales with the
            // body.
            go.transform.SetParent(body, false);
            go.transform.localPosition = Vector3.down * 0.4f;
            // A world rotation of -90° about X points the cone's +Z emission straight up.
            go.transform.rotation = Quaternion.Euler(-90f, 0f, 0f);
            ParticleSystem ps = go.AddComponent<ParticleSystem>();
            ps.Stop(true, ParticleSystemStopBehavior.StopEmittingAndClear);
            // s is the body's world Y scale floored at 0.4. It scales speed, size, cone radius and
            // noise together.
            float s = Mathf.Max(0.4f, body.lossyScale.y);
            var main = ps.main;
            main.loop = true;
            main.playOnAwake = false;
            main.startLifetime = new ParticleSystem.MinMaxCurve(0.35f, 0.65f);
            main.startSpeed = new ParticleSystem.MinMaxCurve(height * 1.2f * s, height * 2.2f * s);
            main.startSize = new ParticleSystem.MinMaxCurve(size * 0.6f * s, size * s);
            main.startColor = new ParticleSystem.MinMaxGradient(bright ? Hot(colour, 0.5f) : colour, colour);
            // Negative gravity accelerates particles upward.
            main.gravityModifier = -0.2f;
            // World simulation leaves emitted flames behind as the body moves.
            main.simulationSpace = ParticleSystemSimulationSpace.World;
            main.maxParticles = 400;
            var em = ps.emission;
            em.rateOverTime = rate * MC_CombatHooks.Particles;
            var shape = ps.shape;
            shape.shapeType = ParticleSystemShapeType.Cone;
            shape.angle = 6f;
            shape.radius = width * s;
            var col = ps.colorOverLifetime;
            col.enabled = true;
            Gradient yg = new Gradient();
            yg.SetKeys(new[] { new GradientColorKey(Color.white, 0f), new GradientColorKey(Color.white, 0.5f), new GradientColorKey(Color.white, 1f) },
                       new[] { new GradientAlphaKey(0f, 0f), new GradientAlphaKey(bright ? 0.9f : 0.8f, 0.15f), new GradientAlphaKey(0f, 1f) });
            col.color = new ParticleSystem.MinMaxGradient(yg);
            var sol = ps.sizeOverLifetime;
            sol.enabled = true;
            sol.size = new ParticleSystem.MinMaxCurve(1f,
                new AnimationCurve(new Keyframe(0f, 0.6f), new Keyframe(0.3f, 1f), new Keyframe(1f, 0.15f)));
            var noise = ps.noise;
            noise.enabled = true;
            noise.strength = 0.6f * s;
            noise.frequency = 1.2f;
            noise.scrollSpeed = 1.5f;
            ParticleSystemRenderer pr = go.GetComponent<ParticleSystemRenderer>();
            // When MC_FxMat has a flame sheet, particles become larger, slower billboards, and the
            // startSize set above is overwritten. The module structs are handles to the system, so
            // m2 writes to the same settings as main.
            if (MC_FxMat.Has("flame"))
            {
                // Flipbook fire sheet as billboards with a slight random rotation.
                pr.renderMode = ParticleSystemRenderMode.Billboard;
                MC_FxMat.Flipbook(ps, bright ? MC_FxMat.Kind.Spark : MC_FxMat.Kind.Flame, "flame");
                main.startSize = new ParticleSystem.MinMaxCurve(size * 1.1f * s, size * 1.9f * s);
                // Start rotation is in radians, so this is about ±14°.
                main.startRotation = new ParticleSystem.MinMaxCurve(-0.25f, 0.25f);
                var m2 = ps.main;
                m2.startSpeed = new ParticleSystem.MinMaxCurve(height * 0.8f * s, height * 1.5f * s);
            }
            else
            {
                pr.renderMode = ParticleSystemRenderMode.Stretch;
                pr.velocityScale = 0.12f;
                pr.lengthScale = 1.2f;
                pr.material = MC_ProcTex.On ? Mat(MC_ProcTex.Spark, bright)
                    : (bright ? MC_Vfx.Additive : Mat(MC_Vfx.SoftDot, false));
            }
            pr.shadowCastingMode = ShadowCastingMode.Off;
            // With cel style active, the system is skinned with the DarkFlame ramp when
            // MC_FxStyle.RampFor gives DarkFlame for this colour, and the Fire ramp otherwise.
            if (MC_FxStyle.CelHere)
                MC_CelKit.Particles.Skin(ps, 1,
                    MC_FxStyle.RampFor(colour) == MC_FxStyle.Ramp.DarkFlame
                        ? MC_FxStyle.Ramp.DarkFlame : MC_FxStyle.Ramp.Fire);
            ps.Play();
            // The stop is scheduled on MC_KitRunner.Instance, so the flames end after seconds even
            // if the caller keeps no reference.
            MC_KitRunner.Instance.StartCoroutine(StopLater(ps, seconds));
            return ps;
        }

        // Soft grey smoke puffs that drift up and fade.
        public static ParticleSystem Puffs(Transform body, Color colour, float seconds, float rate = 20f,
                                           float size = 0.9f, float rise = 1.2f)
        {
            GameObject go = new GameObject("MC_Puffs");
            go.transform.SetParent(body, false);
            ParticleSystem ps = go.AddComponent<ParticleSystem>();
            ps.Stop(true, ParticleSystemStopBehavior.StopEmittingAndClear);
            float s = Mathf.Max(0.4f, body.lossyScale.y);
            var main = ps.main;
            main.loop = true;
            main.playOnAwake = false;
            main.startLifetime = new ParticleSystem.MinMaxCurve(0.8f, 1.4f);
            main.startSpeed = new ParticleSystem.MinMaxCurve(0.2f, 0.8f);
            main.startSize = new ParticleSystem.MinMaxCurve(size * 0.5f * s, size * s);
            // A random full-circle start rotation, in radians.
            main.startRotation = new ParticleSystem.MinMaxCurve(0f, Mathf.PI * 2f);
            main.startColor = colour;
            // Rise becomes a small negative gravity; for example, 1.2 gives -0.12.
            main.gravityModifier = -rise * 0.1f;
            main.simulationSpace = ParticleSystemSimulationSpace.World;
            var em = ps.emission;
            em.rateOverTime = rate * MC_CombatHooks.Particles;
            var shape = ps.shape;
            shape.shapeType = ParticleSystemShapeType.Sphere;
            shape.radius = 0.5f * s;
            var col = ps.colorOverLifetime;
            col.enabled = true;
            Gradient g = new Gradient();
            g.SetKeys(new[] { new GradientColorKey(Color.white, 0f), new GradientColorKey(Color.white, 1f) },
                      new[] { new GradientAlphaKey(0f, 0f), new GradientAlphaKey(0.55f, 0.2f), new GradientAlphaKey(0f, 1f) });
            col.color = new ParticleSystem.MinMaxGradient(g);
            var sol = ps.sizeOverLifetime;
            sol.enabled = true;
            // Each puff grows from half its start size to 1.6 times it over its life.
            sol.size = new ParticleSystem.MinMaxCurve(1f, AnimationCurve.Linear(0f, 0.5f, 1f, 1.6f));
            ParticleSystemRenderer pr = go.GetComponent<ParticleSystemRenderer>();
            // An alpha-blended SoftDot material is set first. When procedural textures are on and
            // cel style is off, the system is then passed to a hand-made flipbook or a procedural
            // sheet.
            pr.material = Mat(MC_Vfx.SoftDot, false);
            if (MC_ProcTex.On && !MC_FxStyle.CelHere)
            {
                // Prefer a hand-made smoke sheet when one covers it.
                if (MC_ProcTex.HandMadeCovers("smoke"))
                    MC_FxMat.Flipbook(ps, MC_FxMat.Kind.Smoke, "smoke");
                else
                    MC_ProcTex.Sheet(ps, MC_ProcTex.Smoke, false);
            }
            pr.shadowCastingMode = ShadowCastingMode.Off;
            if (MC_FxStyle.CelHere)
                MC_CelKit.Particles.Skin(ps, 0, MC_FxStyle.Ramp.Smoke);
            ps.Play();
            MC_KitRunner.Instance.StartCoroutine(StopLater(ps, seconds));
            return ps;
        }

        internal static IEnumerator StopLater(ParticleSystem ps, float seconds)
        {
            // Waits in scaled game time.
            yield return new WaitForSeconds(seconds);
            // The system may already be gone with its body, and Unity's null check covers that
            // case.
            if (ps != null)
            {
                // Emission stops but live particles keep playing. Unparenting with
                // worldPositionStays keeps them in place if the body moves or is destroyed. The
                // 1.6 s delay exceeds the longest start lifetime used here, 1.4 s for Puffs.
                ps.Stop(true, ParticleSystemStopBehavior.StopEmitting);
                ps.transform.SetParent(null, true);
                UnityEngine.Object.Destroy(ps.gameObject, 1.6f);
            }
        }

        // A ring of glowing orbs orbiting a body.
        public static MC_FxOrbit Orbit(Transform body, Color colour, float seconds, int count,
                                       float radius, float speed, bool rings)
        {
            GameObject go = new GameObject("MC_FxOrbit");
            MC_FxOrbit orbit = go.AddComponent<MC_FxOrbit>();
            // All setup and timing are handled by MC_FxOrbit.Init.
            orbit.Init(body, colour, seconds, count, radius, speed, rings);
            return orbit;
        }

        // Fizz of little lightning arcs around a body for a while.
        public static IEnumerator Crackle(Transform body, Color colour, float seconds, float every = 0.08f, float reach = 0.9f)
        {
            float end = Time.time + seconds;
            // Stops at the end time, or as soon as the body is destroyed.
            while (Time.time < end && body != null)
            {
                // Each arc starts anywhere within reach of the body and ends about 0.9·reach away
                // in a random direction, nudged 0.3 upward.
                Vector3 from = body.position + Rnd.insideUnitSphere * reach;
                MC_Vfx.Lightning(from, from + Rnd.onUnitSphere * reach * 0.9f + Vector3.up * 0.3f,
                                 colour, 0.035f, 0.12f, 5, 0.22f);
                yield return new WaitForSeconds(every);
            }
        }

        #endregion

        // Latest tint end time per unit.
        public static readonly Dictionary<Unit, float> Tinting = MC_BattleReset.Track(new Dictionary<Unit, float>());

        // Tints a unit's renderers towards a colour for a while, optionally
        // pulsing, then clears the property blocks again.
        public static IEnumerator TintBody(Unit u, Color c, float seconds, float strength = 0.4f, float pulse = 0f, float glow = 0.4f)
        {
            // Coroutine; a null unit ends it at once.
            if (u == null) yield break;
            // The table is emptied outright once it holds more than 300 units.
            if (Tinting.Count > 300) Tinting.Clear();
            float until;
            // Keeps the later of any stored end time and this one plus 0.05 s, so a shorter tint
            // never shortens the recorded time.
            Tinting[u] = Mathf.Max(Tinting.TryGetValue(u, out until) ? until : 0f, Time.time + seconds + 0.05f);
            var rs = new List<Renderer>();
            foreach (Renderer r in u.GetComponentsInChildren<Renderer>())
            {
                // Effect renderers and anything under a GooglyEye are skipped.
                if (r == null || r is ParticleSystemRenderer || r is LineRenderer || r is TrailRenderer || r.GetComponentInParent<GooglyEye>() != null) continue;
                rs.Add(r);
            }
            var block = new MaterialPropertyBlock();
            float end = Time.time + seconds;
            while (Time.time < end && u != null)
            {
                // With pulse 0, k stays at strength. With pulse 1, k swings between 0 and strength
                // at 10 rad/s.
                float k = strength * (1f - pulse * 0.5f * (1f + Mathf.Sin(Time.time * 10f)));
                // The colour is blended from white towards c by k, then brightened by k·glow·0.25;
                // strength 0.4 and glow 0.4 give ×1.04.
                Color tint = Color.Lerp(Color.white, c, k) * (1f + k * glow * 0.25f);
                tint.a = 1f;
                foreach (Renderer r in rs)
                {
                    if (r == null) continue;
                    // Reading the block first keeps any other values already set on the renderer.
                    r.GetPropertyBlock(block);
                    block.SetColor("_Color", tint);
                    r.SetPropertyBlock(block);
                }
                yield return null;
            }
            // Passing null clears the whole property block, not only _Color.
            foreach (Renderer r in rs)
                if (r != null) r.SetPropertyBlock(null);
        }

        // Translucent afterimage that fades out where the body was (keeps
        // appearing for as long as this is called every frame). Quality and
        // the slow flag stretch the cadence; the slow flag also lowers the
        // number of parts per tick.
        internal class GhostSource { public float next, listed; public List<Renderer> parts = new List<Renderer>(); }
        /// <summary>
        /// Per-unit spawn timer and cached renderer list. The whole table is cleared when a new
        /// unit arrives and it already holds more than 200.
        /// </summary>
        internal static readonly Dictionary<Unit, GhostSource> ghostSources = MC_BattleReset.Track(new Dictionary<Unit, GhostSource>());
        public static void GhostUnit(Unit u, Vector3 offset, Color colour, float life)
        {
            if (u == null) return;
            // A new source has next=0 and listed=0, so its first call spawns at once and builds
            // the list.
            if (!ghostSources.TryGetValue(u, out var src)) { if (ghostSources.Count > 200) { ghostSources.Clear(); } src = new GhostSource(); ghostSources[u] = src; }
            // The base interval is 0.08 s divided by quality clamped to 0.25..1, doubled when
            // MC_FxBudget.Slow is set. For example, quality 0.5 gives 0.16 s, or 0.32 s when slow.
            float cadence = 0.08f / Mathf.Clamp(MC_CombatHooks.Quality, 0.25f, 1f) * (MC_FxBudget.Slow ? 2f : 1f);
            // Unscaled time keeps the cadence steady under time-scale changes. The global cap of
            // 700 pieces also blocks spawning.
            if (Time.unscaledTime < src.next || GhostPieces > 700) return;
            src.next = Time.unscaledTime + cadence;
            // The renderer list is cached per unit for two seconds; skinned
            // renderers still bake a fresh mesh each tick.
            if (Time.unscaledTime >= src.listed)
            {
                src.listed = Time.unscaledTime + 2f;
                src.parts.Clear();
                foreach (Renderer r in u.GetComponentsInChildren<Renderer>())
                {
                    // Renderers named with the MC_ prefix are skipped, so this module's own
                    // effects are not ghosted.
                    if (r == null || r is ParticleSystemRenderer || r is LineRenderer || r is TrailRenderer || r.name.StartsWith("MC_")) continue;
                    src.parts.Add(r);
                }
                // Largest bounds first, so the cap below keeps the biggest parts.
                src.parts.Sort((a, b) => b.bounds.size.sqrMagnitude.CompareTo(a.bounds.size.sqrMagnitude));
                // Cap the cached list at 64 renderers.
                if (src.parts.Count > 64) src.parts.RemoveRange(64, src.parts.Count - 64);
            }
            int done = 0;
            foreach (Renderer r in src.parts)
            {
                // At most 24 pieces per tick when slow and 64 otherwise; renderers skipped below
                // do not count.
                if (done >= (MC_FxBudget.Slow ? 24 : 64)) break;
                if (r == null || !r.enabled || !r.gameObject.activeInHierarchy) continue;
                Mesh mesh = null;
                bool owned = false;
                // A skinned renderer is baked into a fresh mesh at its current pose, and the piece
                // owns that mesh.
                if (r is SkinnedMeshRenderer smr)
                { mesh = new Mesh(); smr.BakeMesh(mesh); owned = true; }
                else if (r is MeshRenderer) { MeshFilter mf = r.GetComponent<MeshFilter>(); mesh = mf != null ? mf.sharedMesh : null; }
                if (mesh == null) continue;
                done++;
                // The white texture lets the colour alone shape the ghost, and Piece picks the
                // additive or alpha material from that colour.
                MC_FxAnim g = Piece("MC_GhostUnit", mesh, Texture2D.whiteTexture, colour,
                    r.transform.position + offset, r.transform.rotation, life);
                // Baked meshes get unit scale, while shared meshes copy the renderer's world
                // scale.
                g.from = g.to = owned ? Vector3.one : r.transform.lossyScale;
                g.inFrac = 0.05f;
                g.outFrac = 0.9f;
                // Baked meshes are owned by the piece so they are destroyed with it.
                if (owned) g.gameObject.AddComponent<MC_OwnedMesh>().mesh = mesh;
                GhostPieces++;
                g.gameObject.AddComponent<MC_GhostCount>();
            }
        }

        // Shared choreography for eruption-style moments: pillar,
        // shockwaves, glows, streaks, optional debris, a flash and a
        // camera shake.
        public static void Eruption(Vector3 ground, Color colour, float scale = 1f, bool debris = true)
        {
            // Fires every part in the same frame. scale multiplies sizes and speeds but not lives,
            // and each spawner also applies FxScale on its own.
            Pillar(ground, colour, 1.3f * scale, 16f * scale, 0.9f);
            Shockwave(ground, 0.3f, 5f * scale, colour, 0.55f);
            Shockwave(ground, 0.2f, 8f * scale, Hot(colour, 0.4f), 0.9f);
            Glow(ground + Vector3.up * 1.1f * scale, colour, 5f * scale, 0.45f, true);
            Glow(ground + Vector3.up * 1.1f * scale, Hot(colour, 0.7f), 3f * scale, 0.3f, false);
            // The streaks' height offset stays at 0.8 whatever the scale.
            Streaks(ground + Vector3.up * 0.8f, colour, 50, 14f * scale, 0.45f, 0.14f, 0.6f);
            if (debris)
                MC_Vfx.Burst(ground + Vector3.up * 0.2f, new Color(0.42f, 0.36f, 0.3f, 0.95f), 26, 7f * scale, 0.22f, 1.1f, 1.6f, 0.8f * scale);
            MC_Vfx.Flash(ground + Vector3.up * 1.5f, colour, 14f * scale, 6f, 0.5f);
            MC_CamShake.Shake(0.22f * scale, 0.4f);
        }
    }
}
