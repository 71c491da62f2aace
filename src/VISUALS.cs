using System;
using System.Collections.Generic;
using HarmonyLib;
using Landfall.TABS;
using UnityEngine;
using UnityEngine.UI;

namespace GarneNo
{
    // Ability callouts: the action's name, big and brief mid screen, styled by the
    // series the action belongs to.
    public class MC_Banner : MonoBehaviour
    {
        /// <summary>
        /// One shared instance, so a new Show replaces whatever callout is on screen.
        /// </summary>
        internal static MC_Banner instance;
        internal string text;
        internal Color colour;
        internal float start;
        internal GUIStyle style, shadow;
        // which series' treatment this callout gets, or null for the plain banner.
        // Looked up from the action list by the callout's text, or from CurrentAbility.
        internal string series;

        // The category of the action with this name.  Case-insensitive and only exact
        // matches, so an unrelated title never borrows a series.
        internal static string SeriesOf(string name)
        {
            if (string.IsNullOrEmpty(name)) return null;
            // The first action with a matching name wins if names repeat.
            foreach (AbAction a in MC_AbilityCatalog.Actions)
                if (string.Equals(a.Name, name, StringComparison.OrdinalIgnoreCase))
                    return a.Category;
            return null;
        }

        // A serif face and a Japanese face, asked for from the OS once; if those faces
        // aren't there the treatments still work, just with the plain HUD font.
        internal static Font serif, japanese;
        /// <summary>
        /// Set before the attempt, because Fonts is called every OnGUI. A failed lookup then isn't
        /// retried each frame, and the fonts stay null.
        /// </summary>
        internal static bool fontsTried;
        internal static void Fonts()
        {
            if (fontsTried) return;
            fontsTried = true;
            try
            {
                // Each list is in preference order, and the first installed face is used. 64
                // matches the banner's base font size.
                var installed = new System.Collections.Generic.HashSet<string>(Font.GetOSInstalledFontNames(), StringComparer.OrdinalIgnoreCase);
                foreach (string face in new[] { "Yu Mincho", "MS Mincho", "Georgia", "Times New Roman" })
                    if (installed.Contains(face)) { serif = Font.CreateDynamicFontFromOSFont(face, 64); break; }
                foreach (string face in new[] { "Yu Gothic UI", "Yu Gothic", "Meiryo", "MS Gothic" })
                    if (installed.Contains(face)) { japanese = Font.CreateDynamicFontFromOSFont(face, 64); break; }
            }
            catch (Exception) { }
        }

        public static void Show(string text, Color colour)
        {
            MC_Debug.Crumb("banner", text);
            // Callouts are dropped only when the banner option is off and a battle is running.
            // Outside battle they always show.
            if (!MC_CombatHooks.On(MC_CombatHooks.Banners, true) && MC_Battle.InBattleNow()) return;
            if (instance == null)
            {
                // Survives scene loads, so the single instance is never rebuilt mid-session.
                var go = new GameObject("MC_Banner"); DontDestroyOnLoad(go);
                instance = go.AddComponent<MC_Banner>();
            }
            // text must not be null, since ToUpperInvariant would throw.
            instance.text = text.ToUpperInvariant();
            instance.colour = colour;
            // Unscaled time keeps the callout's 2 s life and fades independent of Time.timeScale.
            instance.start = Time.unscaledTime;
            // styled only for moves whose NAME is the callout (or the current ability),
            // so an unrelated title never borrows a series
            instance.series = MC_CombatHooks.StyledCallouts == null || MC_CombatHooks.StyledCallouts.Value
                ? SeriesOf(text) ?? SeriesOf(MC_CombatHooks.CurrentAbility) : null;
        }

        internal void OnGUI()
        {
            if (string.IsNullOrEmpty(text)) return;
            float age = Time.unscaledTime - start;
            // After 2 s the text is cleared, so nothing draws until the next Show.
            if (age > 2f) { text = null; return; }
            // Built here rather than earlier because GUI.skin is only usable inside OnGUI.
            if (style == null)
            {
                style = new GUIStyle(GUI.skin.label) { fontSize = 64, fontStyle = FontStyle.BoldAndItalic, alignment = TextAnchor.MiddleCenter };
                shadow = new GUIStyle(style);
            }
            // font sizes are pixels, so the banner has to be built in a 1080p-high
            // coordinate space and then scaled — otherwise it's tiny at high
            // resolutions and huge at low ones
            float s = Screen.height / 1080f;
            var restore = GUI.matrix;
            GUI.matrix = Matrix4x4.TRS(Vector3.zero, Quaternion.identity, new Vector3(s, s, 1f));
            float W = Screen.width / s;
            // Fades in over 0.15 s and out over the last 0.5 s. For example, age 0.075 gives 0.5,
            // ages 0.15–1.5 give 1, and age 1.75 gives 0.5.
            float a = Mathf.Clamp01(age / 0.15f) * Mathf.Clamp01((2f - age) / 0.5f);
            // Slides in from 120 units right to 0 over 0.2 s, so age 0.1 gives 60.
            float slide = (1f - Mathf.Clamp01(age / 0.2f)) * 120f;
            Rect r = new Rect(slide, 300f, W, 120f);
            Fonts();
            var c = GUI.color;
            // The colour is taken halfway to white, so pure red (1,0,0) becomes (1,0.5,0.5).
            Color gold = new Color(Mathf.Lerp(colour.r, 1f, 0.5f), Mathf.Lerp(colour.g, 1f, 0.5f), Mathf.Lerp(colour.b, 1f, 0.5f), a);
            // Reset every frame because the cases below change font, style and size. Otherwise one
            // series' settings would carry into the next callout.
            style.font = null; style.fontStyle = FontStyle.BoldAndItalic; style.fontSize = 64;
            switch (series)
            {
                case "Jujutsu Kaisen":
                case "Demon Slayer":
                case "Bleach":
                    // a tilted dark bar with colour strokes, the name in a bold serif
                    GUIUtility.RotateAroundPivot(-3f, r.center);
                    GUI.color = new Color(0.02f, 0.01f, 0.02f, 0.82f * a);
                    GUI.DrawTexture(new Rect(-20f, r.y + 6f, W + 40f, r.height - 12f), Texture2D.whiteTexture);
                    GUI.color = new Color(colour.r, colour.g, colour.b, a);
                    GUI.DrawTexture(new Rect(-20f, r.y + 6f, W + 40f, 6f), Texture2D.whiteTexture);
                    GUI.DrawTexture(new Rect(W * 0.15f, r.yMax - 16f, W * 0.7f, 3f), Texture2D.whiteTexture);
                    GUI.matrix = Matrix4x4.TRS(Vector3.zero, Quaternion.identity, new Vector3(s, s, 1f));
                    style.font = serif; style.fontStyle = FontStyle.Bold;
                    // The shake is 6 units at age 0 and falls to 0 by 0.25 s.
                    float shake = (1f - Mathf.Clamp01(age / 0.25f)) * 6f;   // the hit shake, then it settles
                    r.x += UnityEngine.Random.Range(-shake, shake);
                    gold = new Color(1f, 1f, 1f, a);
                    break;
                case "JoJo":
                    // ゴ marks drifting up both sides over a dark bar, the name in gold
                    GUI.color = new Color(0f, 0f, 0f, 0.4f * a);
                    GUI.DrawTexture(new Rect(0f, r.y + 10f, W, r.height - 20f), Texture2D.whiteTexture);
                    // The cache key depends on whether the Japanese face was found, so the style
                    // with and the style without that font are cached apart.
                    GUIStyle gg = MC_GuiCache.Derived(japanese != null ? "banner.jojo" : "banner.jojo.nofont", style, st =>
                        { st.font = japanese; st.fontSize = 54; st.fontStyle = FontStyle.Bold; });
                    for (int g = 0; g < 8; g++)
                    {
                        // Marks 0–3 sit at 6% of the width and 4–7 at 80%. Odd marks are shifted
                        // 70 units, rows are 55 apart, and all drift up 40 units a second.
                        float gx = (g < 4 ? W * 0.06f : W * 0.8f);
                        float gy = r.y - 60f + (g % 4) * 55f - age * 40f;
                        float gs = Mathf.Sin(age * 30f + g) * 4f;
                        gg.normal.textColor = new Color(0.55f, 0.2f, 0.85f, a * 0.9f);
                        GUI.Label(new Rect(gx + (g % 2) * 70f + gs, gy, 200f, 80f), "ゴ", gg);
                    }
                    gold = new Color(1f, 0.85f, 0.35f, a);
                    break;
                case "Dragon Ball":
                case "One Punch Man":
                case "My Hero Academia":
                    // radial speed lines around the name, which pops in
                    Vector2 cen = r.center;
                    GUI.color = new Color(colour.r, colour.g, colour.b, 0.55f * a);
                    for (int star = 0; star < 28; star++)
                    {
                        // The rotation accumulates in GUI.matrix, so the matrix is reset after
                        // every line. Lines are 360/28 ≈ 12.9° apart and the fan turns 20° a
                        // second.
                        GUIUtility.RotateAroundPivot(star * 360f / 28 + age * 20f, cen);
                        GUI.DrawTexture(new Rect(cen.x + 160f + (star % 3) * 30f, cen.y - 1.5f, 260f + (star % 5) * 60f, 3f), Texture2D.whiteTexture);
                        GUI.matrix = Matrix4x4.TRS(Vector3.zero, Quaternion.identity, new Vector3(s, s, 1f));
                    }
                    // At age 0, pop is 1.42, giving a font size of 102. From 0.35 s on, the size
                    // stays 72.
                    float pop = 1f + Mathf.Max(0f, 0.35f - age) * 1.2f;   // stretches in on the beat
                    style.fontSize = Mathf.RoundToInt(72f * pop);
                    gold = new Color(1f, 0.92f, 0.45f, a);
                    break;
                case "Naruto":
                    // an orange caption bar on a dark bar, dark text with a warm glow
                    GUI.color = new Color(0.05f, 0.03f, 0.02f, 0.8f * a);
                    GUI.DrawTexture(new Rect(0f, r.y + 4f, W, r.height - 8f), Texture2D.whiteTexture);
                    GUI.color = new Color(0.95f, 0.5f, 0.1f, 0.85f * a);
                    GUI.DrawTexture(new Rect(0f, r.y + 14f, W, r.height - 28f), Texture2D.whiteTexture);
                    gold = new Color(0.08f, 0.04f, 0.02f, a);
                    // This case sets the shadow colour itself, and the check below leaves it
                    // alone.
                    shadow.normal.textColor = new Color(1f, 0.85f, 0.5f, 0.6f * a);
                    break;
                default:
                    // a dark bar with colour strokes, and the name over it
                    GUI.color = new Color(0f, 0f, 0f, 0.45f * a);
                    GUI.DrawTexture(new Rect(0f, r.y + 10f, W, r.height - 20f), Texture2D.whiteTexture);
                    GUI.color = new Color(colour.r, colour.g, colour.b, 0.9f * a);
                    GUI.DrawTexture(new Rect(0f, r.y + 10f, W, 4f), Texture2D.whiteTexture);
                    GUI.DrawTexture(new Rect(0f, r.yMax - 14f, W, 4f), Texture2D.whiteTexture);
                    break;
            }
            // GUI.color also tints labels, so it is restored before drawing the text.
            GUI.color = c;
            // outline: the same text behind it offset in black
            shadow.font = style.font; shadow.fontStyle = style.fontStyle; shadow.fontSize = style.fontSize;
            if (series != "Naruto")
                shadow.normal.textColor = new Color(0f, 0f, 0f, 0.8f * a);
            style.normal.textColor = gold;
            // Drawn first and 4 units down-right, so the name sits on top of its outline.
            GUI.Label(new Rect(r.x + 4f, r.y + 4f, r.width, r.height), text, shadow);
            GUI.Label(r, text, style);
            // Restored so later OnGUI drawing isn't scaled.
            GUI.matrix = restore;
        }
    }

    // ====== screen grading ==========================================================
    //
    // A quick post-processing volume (colour grading, vignette, chromatic aberration)
    // on the camera's first volume layer, faded in and out by weight.
    public class MC_PostFx : MonoBehaviour
    {
        /// <summary>
        /// Holds every volume made here, including ones whose owner is gone, so DropOrphans can
        /// find them.
        /// </summary>
        internal static readonly List<UnityEngine.Rendering.PostProcessing.PostProcessVolume> made = new List<UnityEngine.Rendering.PostProcessing.PostProcessVolume>();
        internal UnityEngine.Rendering.PostProcessing.PostProcessVolume vol;
        internal bool ending;

        // destroys the volumes made here whose MC_PostFx owner is gone, and forgets
        // the destroyed ones.
        public static void DropOrphans()
        {
            // Iterates over a copy. FindObjectsOfType returns only active MC_PostFx, so a volume
            // whose owner is inactive also counts as orphaned.
            foreach (var v in made.ToArray())
            {
                if (v == null) continue;
                bool owned = false;
                foreach (var pfx in UnityEngine.Object.FindObjectsOfType<MC_PostFx>())
                    if (pfx != null && pfx.vol == v) owned = true;
                if (!owned) UnityEngine.Rendering.PostProcessing.RuntimeUtilities.DestroyVolume(v, true, true);
            }
            made.RemoveAll(v => v == null);
        }

        // filter = the grade tint colour; the whole image is multiplied by it.
        // lightColour, if given, also tints the scene's directional lights towards it
        // as the effect fades in.
        public static MC_PostFx Make(string name, float saturation, Color filter, float contrast, float vignette, Color vignetteColour, float chroma, float fadeIn, Color? lightColour = null)
        {
            var go = new GameObject("MC_Post_" + name);
            var self = go.AddComponent<MC_PostFx>();
            // The floor keeps the per-frame step finite, since Update divides by fade.
            self.fade = Mathf.Max(0.05f, fadeIn);
            try
            {
                Camera cam = MC_CombatHud.Cam() ?? Camera.main;
                var layer = cam != null ? cam.GetComponent<UnityEngine.Rendering.PostProcessing.PostProcessLayer>() : null;
                int volumeLayer = 0;
                if (layer != null)
                {
                    int mask = layer.volumeLayer.value;
                    // Uses the lowest set bit of the camera's volume mask. Mask 0b10100 gives
                    // layer 2. With no PostProcessLayer or an empty mask, layer 0 is used.
                    for (int i = 0; i < 32; i++) if ((mask & (1 << i)) != 0) { volumeLayer = i; break; }
                }
                var grade = ScriptableObject.CreateInstance<UnityEngine.Rendering.PostProcessing.ColorGrading>();
                grade.enabled.Override(true);
                grade.saturation.Override(saturation);
                grade.colorFilter.Override(filter);
                grade.contrast.Override(contrast);
                var vig = ScriptableObject.CreateInstance<UnityEngine.Rendering.PostProcessing.Vignette>();
                vig.enabled.Override(vignette > 0f);
                vig.intensity.Override(vignette);
                vig.color.Override(vignetteColour);
                var ca = ScriptableObject.CreateInstance<UnityEngine.Rendering.PostProcessing.ChromaticAberration>();
                ca.enabled.Override(chroma > 0f);
                ca.intensity.Override(chroma);
                self.vol = UnityEngine.Rendering.PostProcessing.PostProcessManager.instance.QuickVolume(
                    volumeLayer, 200f, grade, vig, ca);
                self.vol.weight = 0f;   // fades in with the rest
                made.Add(self.vol);
            }
            catch (Exception e) { Debug.LogWarning("UC++ : screen grading unavailable: " + e.Message); }
            if (lightColour.HasValue)
            {
                // only the scene's directional lights
                foreach (var l in UnityEngine.Object.FindObjectsOfType<Light>())
                    if (l != null && l.type == LightType.Directional)
                        self.lights.Add(new KeyValuePair<Light, Color>(l, l.color));
                self.lightColour = lightColour.Value;
            }
            return self;
        }

        internal float target = 1f;
        internal float fade = 0.3f;
        internal readonly List<KeyValuePair<Light, Color>> lights = new List<KeyValuePair<Light, Color>>();
        internal Color lightColour;
        internal float weight;
        public void End(float fadeOut) { ending = true; fade = Mathf.Max(0.05f, fadeOut); }
        internal void Update()
        {
            // The step is dt/fade, so a full 0↔1 sweep takes fade seconds. For example, fade 0.5
            // moves 2 per second, on unscaled time.
            weight = Mathf.MoveTowards(weight, ending ? 0f : target, Time.unscaledDeltaTime / fade);
            if (vol != null) vol.weight = weight;
            foreach (var l in lights)
                if (l.Key != null) l.Key.color = Color.Lerp(l.Value, lightColour, weight);
            if (ending && weight <= 0f) Destroy(gameObject);
        }
        internal void OnDestroy()
        {
            // Lights get their original colours back even when destroyed mid-fade.
            foreach (var l in lights)
                if (l.Key != null) l.Key.color = l.Value;
            if (vol != null) UnityEngine.Rendering.PostProcessing.RuntimeUtilities.DestroyVolume(vol, true, true);
        }
    }

    // ====== inverting sphere ========================================================
    //
    // A sphere that inverts everything seen through it: it grows to maxRadius, holds,
    // and shrinks away.
    public class MC_InvertSphere : MonoBehaviour
    {
        internal static Material mat;
        /// <summary>
        /// Make overwrites all of these except hold.
        /// </summary>
        public float maxRadius = 30f, grow = 0.45f, hold = 0.05f, shrink = 0.4f;
        internal float age;
        public static MC_InvertSphere Make(Vector3 at, float radius, float grow, float shrink)
        {
            // the Hidden/Internal-Colored blend with one-minus-destination-colour as
            // source and zero as destination inverts whatever is behind it
            if (mat == null)
            {
                mat = new Material(Shader.Find("Hidden/Internal-Colored"));
                mat.SetInt("_SrcBlend", (int)UnityEngine.Rendering.BlendMode.OneMinusDstColor);
                mat.SetInt("_DstBlend", (int)UnityEngine.Rendering.BlendMode.Zero);
                mat.SetInt("_Cull", 1);                 // front faces: we look at the inside
                mat.SetInt("_ZWrite", 0);
                // Always passes the depth test, so the sphere inverts even what stands in front of
                // it.
                mat.SetInt("_ZTest", (int)UnityEngine.Rendering.CompareFunction.Always);
                mat.SetColor("_Color", Color.white);    // white gives the full inverse
                mat.renderQueue = (int)UnityEngine.Rendering.RenderQueue.Overlay;
                // HideAndDontSave keeps the shared material across scene loads and out of
                // unused-asset unloading.
                mat.hideFlags = HideFlags.HideAndDontSave;
            }
            var go = new GameObject("MC_TS_InvertSphere"); go.transform.position = at;
            go.AddComponent<MeshFilter>().sharedMesh = MC_Stands.Sphere;
            var mr = go.AddComponent<MeshRenderer>(); mr.sharedMaterial = mat;
            mr.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
            var self = go.AddComponent<MC_InvertSphere>();
            self.maxRadius = radius; self.grow = grow; self.shrink = shrink;
            go.transform.localScale = Vector3.one * 0.01f;
            // A backstop 0.6 s past the planned end. This timer runs on scaled time, while Update
            // runs on unscaled time.
            Destroy(go, grow + self.hold + shrink + 0.6f);
            return self;
        }
        internal void Update()
        {
            age += Time.unscaledDeltaTime;
            float r;
            // Ease-out cubic: at t = 0.5 the radius is already 0.875 × maxRadius.
            if (age < grow) { float t = age / grow; r = maxRadius * (1f - Mathf.Pow(1f - t, 3f)); }
            else if (age < grow + hold) r = maxRadius;
            else
            {
                // The 0.01 floor keeps a zero shrink from dividing by zero.
                float t = (age - grow - hold) / Mathf.Max(0.01f, shrink);
                if (t >= 1f) { Destroy(gameObject); return; }
                // Ease-in: at t = 0.5 the radius is 0.75 × maxRadius.
                r = maxRadius * (1f - t * t);
            }
            // The 0.01 floor keeps the scale from reaching zero.
            transform.localScale = Vector3.one * Mathf.Max(0.01f, r * 2f);
        }
    }

    // ====== cracked lens ============================================================
    //
    // A generated crack texture on a quad parented to the camera just past its near
    // plane, tinted and flickering until it shatters.
    public class MC_CrackOverlay : MonoBehaviour
    {
        internal Transform quad;
        internal Color colour;
        internal float until, shatterT;
        internal bool shattering;
        internal static Texture2D crackTex;
        internal MaterialPropertyBlock mpb;
        internal MeshRenderer mr;
        internal static Texture2D CrackTex
        {
            get
            {
                if (crackTex == null)
                {
                    // the lens: jagged cracks running out from one point, with broken
                    // rings around it
                    crackTex = new Texture2D(256, 256, TextureFormat.RGBA32, true);
                    crackTex.hideFlags = HideFlags.HideAndDontSave;
                    // Pixels start as transparent black. Strokes write white with alpha.
                    var px = new Color[256 * 256];
                    // The fixed seed draws the same pattern every time.
                    var rng = new System.Random(11);
                    Vector2 centre = new Vector2(140.8f, 122.88f);  // ~55% right, ~48% up
                    Action<Vector2, Vector2, float> stroke = (a, b, w) =>
                    {
                        // Two samples per pixel of length leave no gaps. A 20-pixel segment gives
                        // 41 points.
                        int steps = (int)(Vector2.Distance(a, b) * 2f);
                        for (int s = 0; s <= steps; s++)
                        {
                            Vector2 p = Vector2.Lerp(a, b, s / (float)Mathf.Max(1, steps));
                            for (int dy = -2; dy <= 2; dy++) for (int dx = -2; dx <= 2; dx++)
                            {
                                int x = (int)p.x + dx, y = (int)p.y + dy;
                                if (x < 0 || y < 0 || x >= 256 || y >= 256) continue;
                                // Alpha starts at w and drops 0.5 per pixel of distance, so w 1.6
                                // at distance 2 gives 0.6. Max means overlapping strokes never dim
                                // each other.
                                float fall = Mathf.Clamp01(w - new Vector2(dx, dy).magnitude * 0.5f);
                                int idx = y * 256 + x;
                                px[idx] = new Color(1f, 1f, 1f, Mathf.Max(px[idx].a, fall));
                            }
                        }
                    };
                    for (int i = 0; i < 14; i++)   // radial cracks from the centre
                    {
                        // The 14 cracks are evenly spaced, each with up to 0.3 rad of extra angle.
                        float ang = (float)(i / 14.0 * Math.PI * 2 + rng.NextDouble() * 0.3);
                        Vector2 p = centre;
                        for (int s = 0; s < 6; s++)
                        {
                            // Each segment turns up to ±0.3 rad and is 14–36 px long. Width thins
                            // from 1.6 to 0.85 on the sixth segment.
                            ang += (float)(rng.NextDouble() - 0.5) * 0.6f;
                            Vector2 nxt = p + new Vector2(Mathf.Cos(ang), Mathf.Sin(ang)) * (float)(14 + rng.NextDouble() * 22);
                            stroke(p, nxt, 1.6f - s * 0.15f);
                            p = nxt;
                        }
                    }
                    for (int ring = 1; ring <= 3; ring++)   // broken rings around it
                    {
                        // Ring radii are 34, 68 and 102 px, each point jittered ±10%. About 70% of
                        // the edges are drawn, leaving the gaps.
                        float rad = ring * 34f;
                        Vector2 prev = centre + new Vector2(rad, 0);
                        for (int s = 1; s <= 18; s++)
                        {
                            float ang = s / 18f * (float)Math.PI * 2;
                            Vector2 nxt = centre + new Vector2(Mathf.Cos(ang), Mathf.Sin(ang)) * rad * (float)(0.9 + rng.NextDouble() * 0.2);
                            if (rng.NextDouble() < 0.7) stroke(prev, nxt, 1f);
                            prev = nxt;
                        }
                    }
                    crackTex.SetPixels(px); crackTex.Apply(true);
                }
                return crackTex;
            }
        }

        public static MC_CrackOverlay Make(Color colour, float seconds)
        {
            var cam = MC_CombatHud.Cam() ?? Camera.main;
            if (cam == null) return null;
            var go = new GameObject("MC_CrackOverlay");
            var self = go.AddComponent<MC_CrackOverlay>();
            self.colour = colour; self.until = Time.time + seconds;
            self.mpb = new MaterialPropertyBlock();
            var q = new GameObject("MC_CrackQuad"); q.transform.SetParent(cam.transform, false);
            // Just past the near plane, so the quad isn't clipped.
            float dist = cam.nearClipPlane + 0.05f;
            // This is the frustum height at that distance. For example, fov 60 at dist 0.35 gives
            // h ≈ 0.404, and the width is h × aspect.
            float h = 2f * dist * Mathf.Tan(cam.fieldOfView * 0.5f * Mathf.Deg2Rad);
            q.transform.localPosition = new Vector3(0f, 0f, dist);
            // fixed to the camera and filling its view, not placed in the world
            q.transform.localRotation = Quaternion.identity;
            q.transform.localScale = new Vector3(h * cam.aspect, h, 1f);
            q.AddComponent<MeshFilter>().sharedMesh = MC_FxPlus.Quad;
            self.mr = q.AddComponent<MeshRenderer>();
            // The material is shared, so the per-overlay tint goes through the property block
            // below and the material itself never changes.
            self.mr.sharedMaterial = MC_FxPlus.Mat(CrackTex, true);
            self.mr.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
            self.quad = q.transform;
            return self;
        }
        // the lens shatters (the quad expands while it fades) instead of just fading
        public void Shatter() { shattering = true; }
        internal void Update()
        {
            // the camera was replaced (a scene change) and the parented quad went with it
            if (quad == null) { Destroy(gameObject); return; }
            if (!shattering && Time.time >= until) shattering = true;
            float a;
            if (shattering)
            {
                // Shattering lasts 0.3 s, with alpha falling linearly to 0. The scale grows by 1.5
                // × dt each frame, compounding.
                shatterT += Time.unscaledDeltaTime / 0.3f;
                a = 1f - shatterT;
                quad.localScale *= 1f + Time.unscaledDeltaTime * 1.5f;
                if (shatterT >= 1f) { Destroy(quad.gameObject); Destroy(gameObject); return; }
            }
            else a = 0.7f + Mathf.Sin(Time.time * 12f) * 0.1f;   // a slight flicker
            mpb.SetColor("_TintColor", new Color(colour.r * 0.5f, colour.g * 0.5f, colour.b * 0.5f, a));
            mr.SetPropertyBlock(mpb);
        }
        internal void OnDestroy()
        {
            // The quad hangs under the camera, not under this object, so it has to be destroyed
            // separately.
            if (quad != null) Destroy(quad.gameObject);
        }
    }
}
