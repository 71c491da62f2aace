using System;
using UnityEngine;
using Random = UnityEngine.Random;

namespace GarneNo
{
    /// <summary>
    /// Impact for the moment that matters: damage, big hits, long dashes. Every effect is short and
    /// rate-limited: a budgeted hit stop, two impact frames (skipped in photosensitive mode), a chromatic
    /// split toward the hit point, damage-scaled camera shake, a radial focus-line burst on big hits and
    /// speed lines on dashes. The overlays are drawn on the main camera's near plane by DrawOverlays.
    /// </summary>
    public static class MC_CelHitFeel
    {
        // ============================================================ state ====

        private static float nextStop, stopBudget, budgetAt;
        private static float nextFrame;
        private static int framesLeft;
        private static float nextLines, linesUntil;
        /// <summary>
        /// All time fields are unscaled-time stamps. At zero every cooldown is open and every
        /// effect has expired.
        /// </summary>
        private static float nextChroma, chromaStart, chromaUntil, chromaAmount;
        private static Vector2 chromaCentre;
        private static float nextShake;
        private static float nextBig, bigStart, bigUntil;
        private static Vector2 bigCentre;
        private static float bigAngle;

        // Radial focus lines: a ring of rays pulsing outward over the BIG hit only. Distinct from, and never
        // the same draw as, the dash speed lines.
        private static Mesh disc;
        private static Material focusMat;
        private static bool focusTried;

        /// <summary>
        /// Builds the focus-line material and disc mesh, at most once; false if either is missing.
        /// </summary>
        private static bool Focus()
        {
            // The flag is set before the attempt, so a failed build is not retried on every
            // DrawOverlays call.
            if (!focusTried)
            {
                focusTried = true;
                try
                {
                    Material front = new Material(MC_FxMat.SmokeShader
                        ?? MC_FxPlus.FindShader("Legacy Shaders/Particles/Alpha Blended", "Particles/Alpha Blended"));
                    front.hideFlags = HideFlags.HideAndDontSave;
                    front.mainTexture = FocusTex();
                    focusMat = front;
                    if (focusMat.HasProperty("_InvFade")) focusMat.SetFloat("_InvFade", 3f);
                    disc = DiscMesh();
                }
                catch (Exception e) { MC_Debug.Caught("speed lines on big hits", e); focusMat = null; }
            }
            // If the mesh build threw, focusMat was cleared above, so both must be present.
            return focusMat != null && disc != null;
        }

        /// <summary>
        /// Procedural focus-line texture: 1024x64, deterministic. 140 jittered rays are max-blended into the
        /// texture, the brightest ray winning where they cross. Each ray starts at a random point along V,
        /// widens and brightens over the next 30% and holds to the end. Built once, nothing per frame.
        /// </summary>
        private static Texture2D FocusTex()
        {
            const int W = 1024, H = 64;
            // The fixed seed makes the texture identical on every run.
            System.Random rnd = new System.Random(17);
            float[] coverage = new float[W * H];   // max-blended (see header)
            int i, row, cols = 140;
            float t, fade, falloff, x0, half, fall, bright;

            for (i = 0; i < cols; i++)
            {
                x0 = (float)rnd.NextDouble() * W;
                half = 0.5f + (float)rnd.NextDouble() * 1.1f;
                fall = 0.12f + (float)rnd.NextDouble() * 0.22f;
                bright = 0.55f + (float)rnd.NextDouble() * 0.45f;
                for (row = 0; row < H; row++)
                {
                    t = (row + 0.5f) / H;
                    // V is the disc radius (UV.y of the mesh), so each ray is empty inside its
                    // start radius (0.12-0.34) and reaches full strength by 0.42-0.64. SmoothStep
                    // returns 0 below fall, so those rows are skipped.
                    fade = Mathf.SmoothStep(0f, 1f, (t - fall) / 0.3f);
                    if (fade <= 0f) continue;
                    falloff = half * fade;
                    // The extra pixel on each side takes in the partly covered edge pixels.
                    int start = Mathf.FloorToInt(x0 - falloff - 1f);
                    int end = Mathf.CeilToInt(x0 + falloff + 1f);
                    for (int px = start; px <= end; px++)
                    {
                        // This is an approximate anti-aliased edge. A pixel whose centre lies
                        // within falloff-0.5 of the ray gets full coverage, and one beyond
                        // falloff+0.5 gets none.
                        float contrib = Mathf.Clamp01(falloff + 0.5f - Mathf.Abs((px + 0.5f) - x0));
                        // C# % keeps the sign of the dividend, so the double modulo is needed to
                        // wrap pixels left of 0 or past W-1 onto the other edge, matching the
                        // Repeat wrap on U. For example, px = -2 lands on column 1022.
                        int idx = row * W + ((px % W) + W) % W;
                        coverage[idx] = Mathf.Max(coverage[idx], contrib * bright * fade);
                    }
                }
            }

            Color32[] px32 = new Color32[W * H];
            for (i = 0; i < px32.Length; i++) px32[i] = new Color32(255, 255, 255,
                (byte)Mathf.RoundToInt(Mathf.Clamp01(coverage[i]) * 255f));
            Texture2D tex = new Texture2D(W, H, TextureFormat.RGBA32, false);
            tex.name = "UCPP_FocusLines";
            tex.hideFlags = HideFlags.HideAndDontSave;
            tex.wrapModeU = TextureWrapMode.Repeat;   // seamless around the ring
            tex.wrapModeV = TextureWrapMode.Clamp;
            tex.filterMode = FilterMode.Bilinear;
            tex.SetPixels32(px32);
            tex.Apply(false);
            return tex;
        }

        /// <summary>
        /// A flat disc of two rings over three radii (0.06, 0.35, 1.0), 160 sides, white vertex colour.
        /// UV.x runs around the ring, UV.y is the radius.
        /// </summary>
        private static Mesh DiscMesh()
        {
            // Three rims, one axis (UV.x is the angular parameter).
            float[] rims = { 0.06f, 0.35f, 1.00f };
            // Each rim has 161 vertices, not 160: the last vertex repeats the first angle with
            // UV.x = 1, so the final segment samples 0.99..1 instead of interpolating back from 1
            // to 0 across the whole texture.
            Vector3[] verts = new Vector3[161 * rims.Length];
            Vector2[] uvs = new Vector2[verts.Length];
            Color[] cols = new Color[verts.Length];
            for (int r = 0; r < rims.Length; r++)
            {
                for (int s = 0; s <= 160; s++)
                {
                    float ang = (s / 160f) * (float)Math.PI * 2f;
                    int v = r * 161 + s;
                    verts[v] = new Vector3(Mathf.Cos(ang) * rims[r], Mathf.Sin(ang) * rims[r], 0f);
                    uvs[v] = new Vector2(s / 160f, rims[r]);
                    cols[v] = Color.white;
                }
            }
            int[] tris = new int[160 * (rims.Length - 1) * 6];
            int k = 0;
            for (int r = 0; r < rims.Length - 1; r++)
            {
                for (int s = 0; s < 160; s++)
                {
                    // b is the vertex at the same angle on the next rim out.
                    int a = r * 161 + s, b = a + 160 + 1;
                    tris[k++] = a; tris[k++] = b; tris[k++] = a + 1;
                    tris[k++] = a + 1; tris[k++] = b; tris[k++] = b + 1;
                }
            }
            Mesh m = new Mesh();
            m.name = "UCPP_FocusDisc";
            m.hideFlags = HideFlags.HideAndDontSave;
            m.vertices = verts; m.uv = uvs; m.colors = cols; m.triangles = tris;
            m.bounds = new Bounds(Vector3.zero, Vector3.one * 1000f);
            return m;
        }

        private static readonly int P_Color = Shader.PropertyToID("_Color");
        private static readonly int P_Amount = Shader.PropertyToID("_Amount");
        private static readonly int P_Centre = Shader.PropertyToID("_Centre");
        private static readonly int P_Aspect = Shader.PropertyToID("_Aspect");
        private static readonly int P_TintColor = Shader.PropertyToID("_TintColor");

        // ================================================================ hits ====

        public static void OnHit(Vector3 at, float damage, bool ult)
        {
            // NaN fails every comparison, so the first test alone would let a NaN damage through
            // to every effect below.
            if (damage <= 0f || float.IsNaN(damage)) return;
            MC_FxStyle.Init();
            MC_CelKit.Runner.Ensure();
            // Unscaled time keeps cooldowns and fades at real speed whatever the time scale is,
            // including during a hit stop.
            float now = Time.unscaledTime;
            Camera cam = Camera.main;
            // Feeling the hit you are looking at is the point of every effect here, so distance only mutes them.
            float prox = 1f;
            // The effect is at full strength up to 12 units away, 0.3 at 40 and zero from 52. For
            // example, a hit 20 units away gives 0.8.
            if (cam != null) prox = Mathf.Clamp01(1.3f - Vector3.Distance(cam.transform.position, at) / 40f);

            if (MC_FxStyle.HitFeelOn(MC_FxStyle.HeavyHitStop) && damage >= 150f && now >= nextStop)
            {
                // The budget drains at 0.15 s per second, so a stream of heavy hits can't keep the game frozen.
                stopBudget = Mathf.Max(0f, stopBudget - (now - budgetAt) * 0.15f);
                budgetAt = now;
                // 150-600 damage maps to 50-100 ms.
                float dur = Mathf.Lerp(0.05f, 0.1f, Mathf.Clamp01((damage - 150f) / 450f));
                // The total stop is capped at 0.3 s, and nothing is added while time is already
                // slowed below half speed.
                if (stopBudget + dur <= 0.3f && Time.timeScale > 0.5f)
                {
                    stopBudget += dur; nextStop = now + 0.35f;
                    MC_Vfx.SlowMoAlways(0.03f, dur);
                }
            }
            if (MC_FxStyle.HitFeelOn(MC_FxStyle.ImpactFrames) && !MC_CombatHooks.On(MC_CombatHooks.Photosensitive, false)
                && (damage >= 400f || (ult && damage >= 150f)) && now >= nextFrame && prox > 0.3f)
            {
                // The two frames are used up one per DrawOverlays call, then impact frames stay
                // off for 1.5 s.
                nextFrame = now + 1.5f; framesLeft = 2;
            }
            // Hard knocks split the image: a short per-channel split centred on the hit point, fading out
            // over 0.12 s.
            if (MC_FxStyle.HitFeelOn(MC_FxStyle.ChromaSplit) && damage >= 120f && now >= nextChroma
                && cam != null)
            {
                // Gated on the hit being in front of the camera; the centre is clamped into the viewport.
                Vector3 vp = cam.WorldToViewportPoint(at);
                if (vp.z > 0f)
                {
                    nextChroma = now + 0.4f; chromaStart = now; chromaUntil = now + 0.12f;
                    // For example, 300 damage gives 0.002 + 0.005 = 0.007. The 0.01 cap is reached
                    // at 480 damage, and the result is then scaled by proximity.
                    chromaAmount = Mathf.Clamp(0.002f + damage / 60000f, 0.002f, 0.01f) * prox;
                    chromaCentre = new Vector2(Mathf.Clamp01(vp.x), Mathf.Clamp01(vp.y));
                }
            }
            // Even the common 20-50 damage hits get a small shake; big hits become a deep log-curve jolt.
            if (MC_FxStyle.HitFeelOn(MC_FxStyle.DamageShake) && damage >= 20f && now >= nextShake)
            {
                nextShake = now + 0.08f; // repeated hits roll, they don't stack into vibration
                // For example, 50 damage gives 0.02 + log10(2)·0.12 ≈ 0.056 for about 0.14 s, and
                // 500 damage gives about 0.145. The 0.4 cap needs roughly 73,000 damage at full
                // proximity.
                float amp = Mathf.Clamp((0.02f + Mathf.Log10(1f + damage / 50f) * 0.12f) * prox, 0f, 0.4f);
                // Far hits scaled down to a negligible amplitude are dropped.
                if (amp > 0.01f) MC_CamShake.Shake(amp, 0.12f + amp * 0.4f);
            }
            // Big hits also fire the radial focus-line burst.
            if (damage >= 400f || (ult && damage >= 150f))
            {
                if (prox > 0.3f) BigHit(at, true);
            }
        }

        /// <summary>
        /// The radial focus-line burst alone, with an optional field-of-view punch. OnHit calls it for big hits.
        /// </summary>
        public static void BigHit(Vector3 at, bool zoom = true)
        {
            MC_FxStyle.Init();
            if (!MC_FxStyle.HitFeelOn(MC_FxStyle.HitSpeedLines)) return;
            float now = Time.unscaledTime;
            Camera cam = Camera.main;
            if (cam == null || now < nextBig) return;
            Vector3 vp = cam.WorldToViewportPoint(at);
            // Gated on being in front and within 45 units, not on being on screen.
            if (vp.z <= 0f || vp.z > 45f) return;
            MC_CelKit.Runner.Ensure();
            nextBig = now + 0.6f; bigStart = now; bigUntil = now + 0.35f;
            // Centre clamped to the middle half of the screen. Fresh screen-space angle per hit.
            bigCentre = new Vector2(Mathf.Clamp(vp.x, 0.25f, 0.75f), Mathf.Clamp(vp.y, 0.25f, 0.75f));
            bigAngle = Random.value * 360f;
            if (zoom) MC_CamShake.FovPunch(4f, 0.3f);
        }

        /// <summary>
        /// Speed lines for a long dash whose midpoint is near and roughly on screen.
        /// </summary>
        public static void Dash(Vector3 from, Vector3 to)
        {
            MC_FxStyle.Init();
            if (!MC_FxStyle.HitFeelOn(MC_FxStyle.SpeedLines)) return;
            float now = Time.unscaledTime;
            Camera cam = Camera.main;
            // Dashes shorter than 4 units (squared length under 16) are ignored.
            if (cam == null || now < nextLines || (to - from).sqrMagnitude < 16f) return;
            Vector3 mid = (from + to) * 0.5f;
            Vector3 vp = cam.WorldToViewportPoint(mid);
            // The midpoint must be within 25 units and no more than 10% outside the viewport on
            // either axis.
            if (vp.z <= 0f || vp.z > 25f || vp.x < -0.1f || vp.x > 1.1f || vp.y < -0.1f || vp.y > 1.1f) return;
            MC_CelKit.Runner.Ensure();
            // Same gap as the big hit (0.6s).
            nextLines = now + 0.6f;
            linesUntil = now + 0.25f;
        }

        // ============================================================ overlays ====

        // One quad, four materials; per-draw values go through a shared property block.
        private static Material invertMat, flatMat, linesMat, chromaMat;
        private static bool triedMats;
        private static MaterialPropertyBlock mpb;

        private static bool Mats()
        {
            if (!triedMats)
            {
                triedMats = true;
                Shader s = MC_FxMat.Bundled("UCPP/CelScreen"), c = MC_FxMat.Bundled("UCPP/CelChroma");
                if (s != null)
                {
                    // Mode 0 inverts: source blend one-minus-destination colour, destination zero.
                    Material inv = new Material(s);
                    inv.hideFlags = HideFlags.HideAndDontSave;
                    invertMat = inv;
                    invertMat.SetFloat("_Mode", 0f); invertMat.SetColor("_Color", Color.white);
                    invertMat.SetFloat("_SrcBlend", 4f); invertMat.SetFloat("_DstBlend", 0f);
                    Material flat = new Material(s);
                    flat.hideFlags = HideFlags.HideAndDontSave;
                    flatMat = flat;
                    flatMat.SetFloat("_Mode", 1f);
                    Material mat = new Material(s);
                    mat.hideFlags = HideFlags.HideAndDontSave;
                    linesMat = mat;
                    linesMat.SetFloat("_Mode", 2f);
                    Texture2D streak = MC_Bundles.Find<Texture2D>("celfx_streak");
                    if (streak != null) linesMat.SetTexture("_Noise", streak);
                }
                if (c != null)
                {
                    Material chr = new Material(c);
                    chr.hideFlags = HideFlags.HideAndDontSave;
                    chromaMat = chr;
                }

                // Explicit bounds: the vertices hug the near plane, so computed bounds would hug it too and
                // the draws could be culled. Big enough to enclose any plausible fov/aspect.
                quad = new Mesh();
                quad.name = "UCPP_CelScreenQuad"; quad.hideFlags = HideFlags.HideAndDontSave;
                quad.vertices = new[] { new Vector3(-.5f, -.5f, 0f), new Vector3(.5f, -.5f, 0f),
                    new Vector3(.5f, .5f, 0f), new Vector3(-.5f, .5f, 0f) };
                quad.uv = new[] { new Vector2(0, 0), new Vector2(1, 0), new Vector2(1, 1), new Vector2(0, 1) };
                quad.triangles = new[] { 0, 2, 1, 0, 3, 2 };
                quad.bounds = new Bounds(Vector3.zero, Vector3.one * 1000f);
            }
            // This is true even when a bundled shader is missing. Each draw checks its own
            // material for null.
            return quad != null;
        }
        private static Mesh quad;

        /// <summary>
        /// Draws every active overlay just in front of the main camera.
        /// </summary>
        internal static void DrawOverlays()
        {
            float now = Time.unscaledTime;
            // This returns before touching the camera or building materials when nothing is
            // active.
            bool any = framesLeft > 0 || now < linesUntil || now < chromaUntil || now < bigUntil;
            if (!any) return;
            Camera cam = Camera.main;
            // Pending impact frames are dropped so they don't flash later, out of context, once a
            // camera or material shows up.
            if (cam == null || !Mats()) { framesLeft = 0; return; }
            if (mpb == null) mpb = new MaterialPropertyBlock();
            // The quad sits 0.02 beyond the near plane so it is not clipped.
            float dist = cam.nearClipPlane + 0.02f;
            // This is the frustum height at that distance with 5% overscan. For example, fov 60
            // and near 0.3 give 2·0.32·0.577·1.05 ≈ 0.39.
            float h = 2f * dist * Mathf.Tan(cam.fieldOfView * 0.5f * Mathf.Deg2Rad) * 1.05f;
            float w = h * cam.aspect;
            Transform ct = cam.transform;
            // The unit quad, scaled to w by h and facing the camera, covers the whole view.
            Matrix4x4 m = Matrix4x4.TRS(ct.position + ct.forward * dist, ct.rotation, new Vector3(w, h, 1f));
            if (now < chromaUntil && chromaMat != null)
            {
                // The fade runs linearly from 1 to 0 over the split's lifetime. The Max guards
                // against a zero-length span.
                float fade = 1f - (now - chromaStart) / Mathf.Max(0.01f, chromaUntil - chromaStart);
                // The block is shared by every draw, so each one clears it first to keep earlier
                // values from leaking in.
                mpb.Clear();
                mpb.SetFloat(P_Amount, chromaAmount * fade);
                mpb.SetVector(P_Centre, new Vector4(chromaCentre.x, chromaCentre.y, 0f, 0f));
                Graphics.DrawMesh(quad, m, chromaMat, 0, cam, 0, mpb, UnityEngine.Rendering.ShadowCastingMode.Off, false);
            }
            if (now < linesUntil && linesMat != null)
            {
                mpb.Clear();
                mpb.SetColor(P_Color, new Color(1f, 1f, 1f, 0.75f));
                mpb.SetFloat(P_Aspect, cam.aspect);
                Graphics.DrawMesh(quad, m, linesMat, 0, cam, 0, mpb, UnityEngine.Rendering.ShadowCastingMode.Off, false);
            }
            if (now < bigUntil && Focus())
            {
                // u runs from 0 to 1 over the 0.35 s burst.
                float u = (now - bigStart) / Mathf.Max(0.01f, bigUntil - bigStart);
                // Expand early and hold before fading. The uneven duration reads as launch, settle, release.
                float scale = 1f - Mathf.Pow(1f - Mathf.Clamp01(u / 0.35f), 3f);
                // The ring fades in over the first 8% (about 28 ms), holds, then falls off
                // quadratically from u = 0.4 to 1.
                float fade = Mathf.Clamp01(u / 0.08f) * (1f - Mathf.Pow(Mathf.Clamp01((u - 0.40f) / 0.60f), 2f));
                // In photosensitive mode the ring steps through three small rotation offsets every 40 ms.
                float halfStep = MC_Photo.Safe ? (((int)((now - bigStart) / 0.04f)) % 3) * 2.5f : 0f;
                // Sized from the view diagonal so the ring covers the corners wherever its centre
                // is. It goes from 1.45 to 1.05 times the diagonal as the scale rises.
                float zoom = Mathf.Sqrt(w * w + h * h) * Mathf.Lerp(1.45f, 1.05f, scale);
                // The centre is placed on the same plane as the screen quad.
                Matrix4x4 r = Matrix4x4.TRS(cam.ViewportToWorldPoint(new Vector3(bigCentre.x, bigCentre.y, dist)),
                    ct.rotation * Quaternion.Euler(0f, 0f, bigAngle + halfStep),
                    new Vector3(zoom, zoom, 1f));
                mpb.Clear();
                mpb.SetColor(P_TintColor, new Color(.5f, .5f, .5f, .42f * fade));
                mpb.SetColor(P_Color, new Color(1f, 1f, 1f, .85f * fade));
                Graphics.DrawMesh(disc, r, focusMat, 0, cam, 0, mpb,
                    UnityEngine.Rendering.ShadowCastingMode.Off, false);
            }
            if (framesLeft > 0)
            {
                // Two frames: an inverted frame first, then a dark translucent one.
                if (framesLeft == 2 && invertMat != null)
                    Graphics.DrawMesh(quad, m, invertMat, 0, cam, 0, null, UnityEngine.Rendering.ShadowCastingMode.Off, false);
                else if (flatMat != null)
                {
                    mpb.Clear();
                    mpb.SetColor(P_Color, new Color(0.02f, 0.01f, 0.03f, 0.7f));
                    Graphics.DrawMesh(quad, m, flatMat, 0, cam, 0, mpb, UnityEngine.Rendering.ShadowCastingMode.Off, false);
                }
                // The pair spans two calls: the inverted frame on the first, the dark frame on the
                // second.
                framesLeft--;
            }
        }
    }
}
