using System;
using UnityEngine;

namespace GarneNo
{
    /// <summary>
    /// Effect textures drawn in code rather than read from disk. A texture of the same name in
    /// the MC_FxMat library takes precedence over the drawn one.
    /// </summary>
    public static class MC_ProcTex
    {
        public static bool On
        {
            // Settings are initialised first. A missing setting means drawn textures are off.
            get { MC_FxStyle.Init(); return MC_FxStyle.ProcTexCfg != null && MC_FxStyle.ProcTexCfg.Value; }
        }

        /// <summary>A 4x4 atlas of smoke bodies that spread and thin out tile by tile.</summary>
        public static Texture2D Smoke  { get { return Pick("proc_smoke",  ref smoke,  MakeSmoke);  } }
        /// <summary>The blade's own seam - a bright taper that is gone at both ends.</summary>
        public static Texture2D Spark  { get { return Pick("proc_spark",  ref spark,  MakeSpark);  } }
        /// <summary>A torn ring for a strike landing - its strength varies round the angle.</summary>
        public static Texture2D Ring   { get { return Pick("proc_ring",   ref ring,   MakeRing);   } }
        /// <summary>A spreading split with a sharp bright core.</summary>
        public static Texture2D Crack  { get { return Pick("proc_crack",  ref crack,  MakeCrack);  } }
        /// <summary>A soft round cloud of noise.</summary>
        public static Texture2D Cloud  { get { return Pick("proc_cloud",  ref cloud,  MakeCloud);  } }

        static Texture2D smoke, spark, ring, crack, cloud;

        /// <summary>True when a hand-made texture of this name is switched on and present.</summary>
        public static bool HandMadeCovers(string name)
        {
            return MC_HandTex.On && MC_HandTex.IsAiMade(name) && MC_FxMat.Has(name);
        }

        /// <summary>
        /// Turn a particle system into a 4x4 flipbook and give its renderer a material for the texture.
        /// </summary>
        public static void Sheet(ParticleSystem ps, Texture2D tex, bool additive)
        {
            var tsa = ps.textureSheetAnimation;
            // Four by four tiles to match the smoke atlas. The frame runs linearly from first to
            // last over each particle's lifetime.
            tsa.enabled = true; tsa.numTilesX = 4; tsa.numTilesY = 4;
            tsa.animation = ParticleSystemAnimationType.WholeSheet;
            tsa.frameOverTime = new ParticleSystem.MinMaxCurve(1f, AnimationCurve.Linear(0f, 0f, 1f, 1f));
            var sr = ps.GetComponent<ParticleSystemRenderer>();
            // Without a particle renderer only the flipbook settings are applied.
            if (sr != null) sr.sharedMaterial = MC_FxPlus.Mat(tex, additive);
        }

        /// <summary>Use one texture to hold back another's alpha, down to the given floor.</summary>
        public static Texture2D Masked(Texture2D src, Texture2D mask, float floor)
        {
            try
            {
                int w = src.width, h = src.height;
                var px = src.GetPixels();
                for (int y = 0; y < h; y++)
                    for (int x = 0; x < w; x++)
                    {
                        // The mask is sampled at pixel centres in 0..1 space, so it may differ in
                        // size from the source.
                        float keep = mask.GetPixelBilinear((x + 0.5f) / w, (y + 0.5f) / h).a;
                        // The floor keeps some alpha where the mask is empty: floor 0.3 with mask
                        // alpha 0 leaves 30%.
                        px[y * w + x].a *= floor + (1f - floor) * keep;
                    }
                var t = new Texture2D(w, h, TextureFormat.RGBA32, true);
                t.name = src.name + "_masked";
                t.hideFlags = HideFlags.HideAndDontSave;
                t.wrapMode = src.wrapMode;
                t.SetPixels(px); t.Apply(true);
                return t;
            }
            catch (Exception e) { MC_Debug.Caught("procedural texture mask", e); return src; }
        }

        static Texture2D Pick(string name, ref Texture2D field, Func<Texture2D> make)
        {
            // Each texture is resolved once and cached in its field for every later call.
            if (field != null) return field;
            try
            {
                field = MC_FxMat.Has(name) ? MC_FxMat.Tex(name) : null;
                // A library entry that resolves to the plain soft dot counts as missing, so the
                // drawn texture is used.
                if (field == null || field == MC_Vfx.SoftDot) { field = make(); field.name = "UCPP_" + name; }
            }
            catch (Exception e) { MC_Debug.Caught("procedural texture " + name, e); field = MC_Vfx.SoftDot; }
            return field;
        }

        // Value noise with a wrapping lattice, so the pictures tile seamlessly.
        static float Hash(int x, int y, int seed)
        {
            // Integer overflow wraps silently here, as C# arithmetic is unchecked by default, and
            // the scramble relies on it.
            int h = x * 374761393 + y * 668265263 + seed * 1442695041;
            h = (h ^ (int)((uint)h >> 13)) * 1274126177;
            // The low 24 bits are divided by their maximum, giving 0..1 inclusive.
            return (uint)((h ^ (int)((uint)h >> 16)) & 0xffffff) / 16777215f;
        }
        /// <summary>
        /// C# % keeps the sign of the dividend, so negatives are shifted up: Wrap(-1, 4) is 3.
        /// </summary>
        static int Wrap(int i, int period) { int m = i % period; return m < 0 ? m + period : m; }
        static float Value(float x, float y, int period, int seed)
        {
            int xi = Mathf.FloorToInt(x), yi = Mathf.FloorToInt(y);
            float xf = x - xi, yf = y - yi;
            // The smoothstep fade 3x² - 2x³ flattens the slope at lattice points, so cell seams do
            // not show.
            xf = xf * xf * (3f - 2f * xf); yf = yf * yf * (3f - 2f * yf);
            int x0 = Wrap(xi, period), x1 = Wrap(xi + 1, period);
            int y0 = Wrap(yi, period), y1 = Wrap(yi + 1, period);
            float a = Mathf.Lerp(Hash(x0, y0, seed), Hash(x1, y0, seed), xf);
            float b = Mathf.Lerp(Hash(x0, y1, seed), Hash(x1, y1, seed), xf);
            return Mathf.Lerp(a, b, yf);
        }
        internal static float Fbm(float u, float v, int period, int octaves, int seed)
        {
            float sum = 0f, amp = 0.5f, norm = 0f; int p = period;
            for (int o = 0; o < octaves; o++)
            {
                // Coordinates are scaled by the period the lattice wraps on, so u in 0..1 covers
                // whole periods. Each octave doubles the period and uses its own seed.
                sum += Value(u * p, v * p, p, seed + o * 31) * amp; norm += amp;
                amp *= 0.5f; p *= 2;
            }
            // Dividing by the summed amplitudes keeps the result in 0..1. Four octaves give a norm
            // of 0.9375.
            return sum / norm;
        }

        static Texture2D New(int w, int h, TextureWrapMode wrap)
        {
            // The texture is built with mipmaps, and Done regenerates them.
            var t = new Texture2D(w, h, TextureFormat.RGBA32, true);
            t.hideFlags = HideFlags.HideAndDontSave; t.wrapMode = wrap;
            t.filterMode = FilterMode.Bilinear; t.anisoLevel = 2;
            return t;
        }
        static Texture2D Done(Texture2D t, Color[] px) { t.SetPixels(px); t.Apply(true); return t; }

        /// <summary>Smoke: a 4x4 atlas of bodies with their form decided by noise.</summary>
        static Texture2D MakeSmoke()
        {
            var t = New(256, 256, TextureWrapMode.Clamp);
            var px = new Color[256 * 256];
            for (int c = 0; c < 16; c++)
            {
                // grow runs 0..1 across the 16 tiles: tile 0 is 0 and tile 15 is 1.
                float grow = (float)c / 15f;
                // Rows are flipped so tile 0 sits in the top row, where the sheet animation
                // starts.
                int tx = c % 4, ty = 3 - (c / 4);
                float core = 0.55f + 0.40f * grow;        // the body spreads as the tiles advance
                float thr  = 0.22f + 0.50f * grow;        // the noise erodes it progressively
                for (int y = 0; y < 64; y++)
                    for (int x = 0; x < 64; x++)
                    {
                        float u = (x + 0.5f) / 64f, v = (y + 0.5f) / 64f;
                        float r = new Vector2(u - 0.5f, v - 0.5f).magnitude * 2f;
                        float mass = 1f - Mathf.SmoothStep(core * 0.45f, core, r);
                        float n = Fbm(u * 0.5f + grow * 0.18f, v * 0.5f - grow * 0.12f, 4, 4, 11);
                        float shape = mass * (0.5f + n);
                        // Alpha also fades with age, down to 55% on the last tile.
                        float a = Mathf.SmoothStep(thr, thr + 0.35f, shape) * (1f - grow * 0.45f);
                        // A little luminance variation gives the atlas contrast.
                        float light = Mathf.Lerp(0.74f, 1f, Mathf.Clamp01(0.5f + (v - 0.5f) * 0.9f + (n - 0.5f) * 0.6f));
                        // Tile 5 has tx 1 and ty 2, so its pixel (x, y) lands at (128 + y) * 256 +
                        // 64 + x.
                        px[(ty * 64 + y) * 256 + tx * 64 + x] = new Color(light, light, light, Mathf.Clamp01(a));
                    }
            }
            return Done(t, px);
        }

        /// <summary>The blade's own mark: a hot taper across, a short vertical seam, empty at the ends.</summary>
        static Texture2D MakeSpark()
        {
            var t = New(64, 32, TextureWrapMode.Clamp);
            var px = new Color[64 * 32];
            for (int y = 0; y < 32; y++)
                for (int x = 0; x < 64; x++)
                {
                    // u and v run -1..1, and env falls to 0 at both ends of u.
                    float u = (x + 0.5f) / 64f * 2f - 1f, v = (y + 0.5f) / 32f * 2f - 1f;
                    float env = Mathf.Clamp01(1f - u * u);
                    float taper = 0.08f + 0.30f * env;                 // the seam widens with the cut
                    float across = Mathf.Exp(-(v * v) / (taper * taper)) * Mathf.SmoothStep(0f, 0.4f, env);
                    // The core's width is about 0.06 in v, since the square root of 0.004 is about
                    // 0.063, and it fades in later along u than the outer glow.
                    float core = Mathf.Exp(-(v * v) / 0.004f) * Mathf.SmoothStep(0.1f, 0.7f, env);
                    px[y * 64 + x] = new Color(1f, 1f, 1f, Mathf.Clamp01(across * 0.6f + core));
                }
            return Done(t, px);
        }

        /// <summary>A torn ring: its strength is varied round its angle by noise.</summary>
        static Texture2D MakeRing()
        {
            var t = New(128, 128, TextureWrapMode.Clamp);
            var px = new Color[128 * 128];
            for (int y = 0; y < 128; y++)
                for (int x = 0; x < 128; x++)
                {
                    float u = (x + 0.5f) / 128f - 0.5f, v = (y + 0.5f) / 128f - 0.5f;
                    float r = new Vector2(u, v).magnitude * 2f;
                    // The angle maps to 0..1, and the noise period of 8 wraps there, so the tear
                    // has no seam where the angle wraps.
                    float ang = Mathf.Atan2(v, u) / (Mathf.PI * 2f) + 0.5f;
                    // Past r 0.98 the ring is fully clear, so nothing reaches the texture edge.
                    float keep = 1f - Mathf.SmoothStep(0.90f, 0.98f, r);
                    // ridge is 0 inside r 0.30 and reaches 1 at r 0.92.
                    float ridge = Mathf.Pow(Mathf.Clamp01((r - 0.30f) / 0.62f), 2.6f);   // thin, and open in the middle
                    float tear = 0.7f + 0.3f * Fbm(ang, r * 0.5f, 8, 3, 5);
                    px[y * 128 + x] = new Color(1f, 1f, 1f, Mathf.Clamp01(keep * ridge * tear));
                }
            return Done(t, px);
        }

        /// <summary>Cracks: randomised cell boundaries give the web its meander; a noisy floor fills the cells between.</summary>
        static Texture2D MakeCrack()
        {
            var t = New(128, 128, TextureWrapMode.Repeat);
            var px = new Color[128 * 128];
            // Feature points repeat every 6 cells across the texture, which keeps the Repeat wrap
            // seamless.
            const int cells = 6;
            for (int y = 0; y < 128; y++)
                for (int x = 0; x < 128; x++)
                {
                    float u = (x + 0.5f) / 128f, v = (y + 0.5f) / 128f;
                    // domain warp - bend the lattice with its own noise so the seams ramble
                    float wu = u + (Fbm(u, v, 4, 2, 41) - 0.5f) * 0.06f;
                    float wv = v + (Fbm(u, v, 4, 2, 43) - 0.5f) * 0.06f;

                    // nearest and second-nearest feature points - the gap between them is the cell edge
                    float gu = wu * cells, gv = wv * cells;
                    int cu = Mathf.FloorToInt(gu), cv = Mathf.FloorToInt(gv);
                    // 9 exceeds any distance reachable in the 3x3 neighbourhood, so the first two
                    // points always replace it.
                    float d1 = 9f, d2 = 9f;
                    for (int oy = -1; oy <= 1; oy++)
                        for (int ox = -1; ox <= 1; ox++)
                        {
                            int nu = cu + ox, nv = cv + oy;
                            float fx = nu + Hash(Wrap(nu, cells), Wrap(nv, cells), 7);
                            float fy = nv + Hash(Wrap(nu, cells), Wrap(nv, cells), 8);
                            float d = new Vector2(gu - fx, gv - fy).magnitude;
                            if (d < d1) { d2 = d1; d1 = d; } else if (d < d2) d2 = d;
                        }
                    float edge = d2 - d1;
                    // Gaps under 0.02 are solid vein, and gaps over 0.12 show no vein at all.
                    float vein = 1f - Mathf.SmoothStep(0.02f, 0.12f, edge);

                    // A faint noisy floor, so the ground between the cracks reads as stressed too.
                    float pane = 0.18f + 0.22f * Fbm(u, v, 8, 3, 47);
                    px[y * 128 + x] = new Color(1f, 1f, 1f, Mathf.Clamp01(Mathf.Max(vein, pane)));
                }
            return Done(t, px);
        }

        /// <summary>Cloud: bodies with soft throats, held inside a circle that keeps the corners clear.</summary>
        static Texture2D MakeCloud()
        {
            var t = New(128, 128, TextureWrapMode.Clamp);
            var px = new Color[128 * 128];
            for (int y = 0; y < 128; y++)
                for (int x = 0; x < 128; x++)
                {
                    float u = (x + 0.5f) / 128f, v = (y + 0.5f) / 128f;
                    float r = new Vector2(u - 0.5f, v - 0.5f).magnitude * 2f;
                    // face is 0 for r of 1 and beyond, so the corners stay empty whatever the
                    // noise does.
                    float face = Mathf.Pow(Mathf.Clamp01(1f - r), 1.4f);     // the film itself
                    // Noise at 0.28 or below gives no body, and full body comes at about 0.81.
                    float body = Mathf.Clamp01((Fbm(u, v, 4, 5, 23) - 0.28f) * 1.9f);
                    px[y * 128 + x] = new Color(1f, 1f, 1f, Mathf.Clamp01(body * face * 0.95f));
                }
            return Done(t, px);
        }
    }
}
