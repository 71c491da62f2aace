/*
 * Drives the model viewer's preview stage while the editor is shown. One class replaces scene
 * lighting with a preset rig, and the other swaps the skybox and hides or tints the floor and back
 * wall meshes. Both keep a public mode index stepped by the UI and a Tick called each frame that
 * compares the wanted mode with the applied one. The wanted mode is zero whenever the editor is
 * hidden. Apply always calls Restore first to undo every earlier change, so mode zero leaves the
 * scene as it was.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace GarneNo
{
    public static class MC_Ed2Stage
    {
        /// <summary>
        /// The index into this array is the mode; DEFAULT (0) leaves scene lights alone, and 1 to 4
        /// select cases in Apply, with SUNSET reaching the default branch.
        /// </summary>
        public static readonly string[] LightNames = { "DEFAULT", "DAY", "NIGHT", "STUDIO", "SUNSET" };
        public static int LightMode;
        /// <summary>
        /// When set, Tick slowly orbits the viewer camera while the editor is visible.
        /// </summary>
        public static bool Turntable;

        /// <summary>
        /// One entry per scene directional light that Apply zeroed, holding its original intensity
        /// for Restore; entries whose light has since been destroyed are skipped.
        /// </summary>
        private struct Saved { public Light light; public float intensity; }
        private static readonly List<Saved> dimmed = new List<Saved>();
        /// <summary>
        /// Mode currently in effect; it starts at 0, which matches the untouched scene.
        /// </summary>
        private static int applied;
        private static GameObject rig;

        /// <summary>
        /// Ambient settings are written back only when Apply captured them first, so Restore is
        /// harmless before any Apply.
        /// </summary>
        private static bool ambientSaved;
        private static UnityEngine.Rendering.AmbientMode savedMode;
        private static Color savedAmbient;
        private static float savedAmbientIntensity;

        /// <summary>
        /// Wraps around: with five names, mode 4 steps to (4 + 1) % 5 = 0.
        /// </summary>
        public static void NextLight() { LightMode = (LightMode + 1) % LightNames.Length; }

        public static void Tick(bool editorVisible)
        {
            try
            {
                // A hidden editor asks for mode 0, so Apply runs once and puts the original
                // lighting back.
                int want = editorVisible ? LightMode : 0;
                if (want != applied) Apply(want);
                // The turntable pauses while any mouse button is held or a gizmo is being dragged,
                // so it never moves the view under the user's hand.
                if (Turntable && editorVisible && !Input.GetMouseButton(0)
                    && !Input.GetMouseButton(1) && !Input.GetMouseButton(2) && !MC_Ed2Gizmo.Dragging)
                {
                    // Scaling by unscaled delta time keeps the rate independent of frame rate and
                    // time scale; at 60 fps each frame passes 0.4.
                    MCModelViewer._instance.OrbitView(24f * Time.unscaledDeltaTime, 0f);
                }
            }
            catch (Exception ex) { MC_Debug.Caught("preview stage", ex); LightMode = 0; applied = 0; }
        }

        /// <summary>
        /// Undoes Apply in full: it restores dimmed intensities and ambient settings, then destroys
        /// the rig along with every light parented to it.
        /// </summary>
        private static void Restore()
        {
            foreach (Saved s in dimmed)
            {
                if (s.light != null) s.light.intensity = s.intensity;
            }
            dimmed.Clear();
            if (ambientSaved)
            {
                RenderSettings.ambientMode = savedMode;
                RenderSettings.ambientLight = savedAmbient;
                RenderSettings.ambientIntensity = savedAmbientIntensity;
                ambientSaved = false;
            }
            if (rig != null) { UnityEngine.Object.Destroy(rig); rig = null; }
        }

        /// <summary>
        /// Requires rig to exist; parenting each light under it lets Restore remove them all with a
        /// single Destroy.
        /// </summary>
        private static Light NewLight(string name, Color colour, float intensity, Vector3 euler)
        {
            GameObject go = new GameObject(name);
            go.transform.SetParent(rig.transform, false);
            go.transform.rotation = Quaternion.Euler(euler);
            Light l = go.AddComponent<Light>();
            l.type = LightType.Directional;
            l.color = colour;
            l.intensity = intensity;
            l.shadows = LightShadows.None;
            return l;
        }

        /// <summary>
        /// Clears the previous preset before anything else, so switching between two presets never
        /// stacks their rigs or saves already-dimmed intensities.
        /// </summary>
        private static void Apply(int mode)
        {
            Restore();
            applied = mode;
            if (mode == 0) return;

            foreach (Light l in UnityEngine.Object.FindObjectsOfType<Light>())
            {
                if (l == null || l.type != LightType.Directional || !l.enabled) continue;
                // Directional lights belonging to a unit are left lit; only scene lights are
                // dimmed.
                if (l.GetComponentInParent<Landfall.TABS.Unit>() != null) continue;
                dimmed.Add(new Saved { light = l, intensity = l.intensity });
                l.intensity = 0f;
            }

            // Captures ambient state before it is overridden below, so Restore can write it back.
            ambientSaved = true;
            savedMode = RenderSettings.ambientMode;
            savedAmbient = RenderSettings.ambientLight;
            savedAmbientIntensity = RenderSettings.ambientIntensity;

            rig = new GameObject("MC_Ed2StageLights");
            // Flat ambient makes the single ambientLight colour set in each case light the model
            // evenly.
            RenderSettings.ambientMode = UnityEngine.Rendering.AmbientMode.Flat;
            RenderSettings.ambientIntensity = 1f;
            switch (mode)
            {
                case 1:
                    RenderSettings.ambientLight = new Color(0.52f, 0.56f, 0.62f);
                    NewLight("Sun", new Color(1f, 0.96f, 0.88f), 1.1f, new Vector3(50f, -30f, 0f));
                    break;
                case 2:
                    RenderSettings.ambientLight = new Color(0.06f, 0.08f, 0.17f);
                    NewLight("Moon", new Color(0.45f, 0.55f, 1f), 0.45f, new Vector3(40f, 150f, 0f));
                    break;
                case 3:
                    RenderSettings.ambientLight = new Color(0.30f, 0.30f, 0.33f);
                    NewLight("Key", Color.white, 1.0f, new Vector3(35f, -35f, 0f));
                    NewLight("Fill", new Color(0.7f, 0.8f, 1f), 0.5f, new Vector3(15f, 140f, 0f));
                    NewLight("Rim", new Color(1f, 0.95f, 0.85f), 0.8f, new Vector3(-20f, 200f, 0f));
                    break;
                default:
                    RenderSettings.ambientLight = new Color(0.34f, 0.20f, 0.20f);
                    NewLight("Sunset", new Color(1f, 0.55f, 0.3f), 1.2f, new Vector3(12f, -65f, 0f));
                    break;
            }
        }
    }

    // Swaps the viewer's backdrop: map creator sky materials, or a gradient
    // pushed through the game's own skybox shader, plus plain studio ones.
    public static class MC_Ed2Backdrop
    {
        /// <summary>
        /// Mode indexes this array and every parallel array below, each with eleven entries.
        /// </summary>
        public static readonly string[] Names =
        {
            "DEFAULT", "FOREST CLIFFS", "RENAISSANCE", "VIKING", "DUSK",
            "STARRY NIGHT", "BLUE SKY", "SUNSET", "WHITE STUDIO", "DARK STUDIO",
            "GREEN SCREEN",
        };

        // Map creator presets whose sky material is used as is.
        private static readonly string[] Presets =
        {
            null, "LevelPreset_Medieval", "LevelPreset_Renaissance", "LevelPreset_Viking",
            "LevelPreset_Medieval", "LevelPreset_Medieval", null, null, null, null, null,
        };
        /// <summary>
        /// Written to the sky material's blend properties for preset skies; DUSK (4), for example,
        /// uses the medieval sky with day 1 and night 0.5.
        /// </summary>
        private static readonly float[] BlendDay =
        {
            0f, 0f, 1f, 0f, 1f, 1f, 0f, 0f, 0f, 0f, 0f,
        };
        private static readonly float[] BlendNight =
        {
            0f, 0f, 0f, 0f, 0.5f, 1f, 0f, 0f, 0f, 0f, 0f,
        };

        /// <summary>
        /// Preset whose TopColor tints the floor; BLUE SKY uses the medieval floor colour under a
        /// painted gradient sky.
        /// </summary>
        private static readonly string[] Ground =
        {
            null, "LevelPreset_Medieval", "LevelPreset_Renaissance", "LevelPreset_Viking",
            null, null, "LevelPreset_Medieval", null, null, null, null,
        };

        /// <summary>
        /// Read only for modes whose Presets entry is null; GREEN SCREEN has equal top and bottom,
        /// so its sky is one flat colour.
        /// </summary>
        private static readonly Color[] Tops =
        {
            default(Color), default(Color), default(Color), default(Color), default(Color),
            default(Color), new Color(0.30f, 0.55f, 0.90f), new Color(0.22f, 0.18f, 0.42f),
            new Color(0.98f, 0.98f, 0.99f), new Color(0.17f, 0.18f, 0.21f), new Color(0.00f, 0.694f, 0.251f),
        };
        private static readonly Color[] Bottoms =
        {
            default(Color), default(Color), default(Color), default(Color), default(Color),
            default(Color), new Color(0.86f, 0.93f, 0.99f), new Color(1.00f, 0.56f, 0.30f),
            new Color(0.80f, 0.81f, 0.84f), new Color(0.03f, 0.03f, 0.04f), new Color(0.00f, 0.694f, 0.251f),
        };

        /// <summary>
        /// These indices match WHITE STUDIO, DARK STUDIO and GREEN SCREEN in Names.
        /// </summary>
        private const int White = 8;
        private const int Dark = 9;
        private const int Green = 10;
        private const string Key = "MCUC_EditorBackground";

        /// <summary>
        /// A stored value outside the range is clamped, so 20 becomes 10 and -3 becomes 0.
        /// </summary>
        public static int Mode = Mathf.Clamp(PlayerPrefs.GetInt(Key, 0), 0, Names.Length - 1);

        private static int applied;
        private static Material current;
        /// <summary>
        /// -1 means no scene sky is held for restoring.
        /// </summary>
        private static int savedScene = -1;
        private static Material savedSky;
        private static UnityEngine.Rendering.AmbientMode ambientMode;
        /// <summary>
        /// Sky materials built per mode and reused across switches.
        /// </summary>
        private static readonly Dictionary<int, Material> made = new Dictionary<int, Material>();
        /// <summary>
        /// Modes already warned about, so each missing background is logged only once.
        /// </summary>
        private static readonly HashSet<int> missing = new HashSet<int>();

        /// <summary>
        /// Snapshot of a floor or back wall renderer: its original enabled flag and material, plus
        /// any tinted clone put in its place.
        /// </summary>
        private struct Part
        {
            public Renderer r;
            public bool enabled;
            public Material shared;
            public Material tinted;
        }
        private static readonly List<Part> parts = new List<Part>();

        public static void Next(bool back)
        {
            // Going back adds Length - 1, a modular decrement: from 0 it reaches 10.
            Mode = (Mode + (back ? Names.Length - 1 : 1)) % Names.Length;
            PlayerPrefs.SetInt(Key, Mode);
        }

        public static void Tick(bool editorVisible)
        {
            try
            {
                int want = editorVisible ? Mode : 0;
                // Also reapplies when something else has replaced the skybox, such as a scene
                // load.
                if (want != applied || (want != 0 && RenderSettings.skybox != current)) Apply(want);
            }
            catch (Exception ex) { MC_Debug.Caught("preview background", ex); Mode = 0; Restore(); applied = 0; }
        }

        private static void Restore()
        {
            // Scene handles are compared so the saved sky is only put back into the scene it came
            // from.
            bool sceneStill = SceneManager.GetActiveScene().handle == savedScene;
            foreach (Part p in parts)
            {
                if (p.r != null)
                {
                    p.r.enabled = p.enabled;
                    if (p.tinted != null) p.r.sharedMaterial = p.shared;
                }
                // The tinted clone is destroyed even when its renderer is gone.
                if (p.tinted != null) UnityEngine.Object.Destroy(p.tinted);
            }
            parts.Clear();
            // The sky is only put back while ours is still on screen, so a skybox set by other
            // code is left alone.
            if (savedScene != -1 && sceneStill && savedSky != null && RenderSettings.skybox == current)
                RenderSettings.skybox = savedSky;
            savedScene = -1; current = null;
        }

        private static void Apply(int mode)
        {
            Restore();
            applied = mode;
            if (mode == 0) return;

            savedScene = SceneManager.GetActiveScene().handle;
            savedSky = RenderSettings.skybox;

            Material sky = Sky(mode);
            if (sky == null)
            {
                if (missing.Add(mode)) Debug.LogWarning("UC++ : editor background " + Names[mode] + " is not available.");
                // Treating the existing sky as current keeps Tick's mismatch check from retrying
                // every frame.
                current = RenderSettings.skybox;
                return;
            }
            RenderSettings.skybox = sky;
            current = sky;

            // box is the floor tint, if any; hide hides the floor as well, for a bare green
            // screen.
            Color? box = null;
            bool hide = false;
            switch (mode)
            {
                case White: box = new Color(0.88f, 0.88f, 0.90f); break;
                case Dark: box = new Color(0.13f, 0.13f, 0.15f); break;
                case Green: hide = true; break;
                default:
                    LevelCreator.LevelPresetData pd = Preset(Ground[mode]);
                    if (pd != null) box = pd.TopColor;
                    break;
            }

            foreach (UnityEngine.GameObject g in SceneManager.GetActiveScene().GetRootGameObjects())
            {
                // Passing true includes inactive children, so disabled floors are recorded and
                // restored too.
                foreach (MeshRenderer r in g.GetComponentsInChildren<MeshRenderer>(true))
                {
                    string n = r.gameObject.name;
                    bool floor = n == "Floor";
                    if (!floor && n != "Backwall") continue;

                    Part p = new Part { r = r, enabled = r.enabled, shared = r.sharedMaterial };
                    // The back wall is always hidden; the floor is hidden on green screen and
                    // otherwise tinted when a colour and a _Color property exist.
                    if (!floor || hide)
                    {
                        r.enabled = false;
                    }
                    else if (box.HasValue && r.sharedMaterial != null && r.sharedMaterial.HasProperty("_Color"))
                    {
                        // The tint goes on a clone so the shared material asset stays unchanged;
                        // Restore swaps the original back and destroys the clone.
                        p.tinted = new Material(r.sharedMaterial);
                        p.tinted.hideFlags = HideFlags.HideAndDontSave;
                        p.tinted.SetColor("_Color", box.Value);
                        r.sharedMaterial = p.tinted;
                    }
                    parts.Add(p);
                }
            }
        }

        /// <summary>
        /// Loads every preset once, on first use; a failed load leaves an empty array, so it is not
        /// retried and lookups return null.
        /// </summary>
        private static LevelCreator.LevelPresetData Preset(string name)
        {
            if (name == null) return null;
            if (presets == null)
            {
                try { presets = Resources.LoadAll<LevelCreator.LevelPresetData>("LevelMenuData"); }
                catch (Exception ex) { Debug.LogWarning("UC++ : map creator presets could not be loaded: " + ex.Message); }
                if (presets == null) presets = new LevelCreator.LevelPresetData[0];
            }
            foreach (LevelCreator.LevelPresetData p in presets)
                if (p != null && p.name == name) return p;
            return null;
        }

        // ---- materials -------------------------------------------------

        private static LevelCreator.LevelPresetData[] presets;

        private static Material Sky(int mode)
        {
            Material m;
            // The null test also catches a cached material that Unity has since destroyed, which
            // is then rebuilt.
            if (made.TryGetValue(mode, out m) && m != null) return m;
            m = null;

            if (Presets[mode] != null)
            {
                // The map creator's own sky material, rebalanced between its
                // day and night blends.
                LevelCreator.LevelPresetData p = Preset(Presets[mode]);
                if (p == null || p.Skybox == null) return null;
                m = new Material(p.Skybox);
                if (m.HasProperty("_Blend1_2")) m.SetFloat("_Blend1_2", BlendDay[mode]);
                if (m.HasProperty("_Blend1_3")) m.SetFloat("_Blend1_3", BlendNight[mode]);
            }
            else
            {
                // A clone of the sky on screen (or a preset's) with gradients
                // painted into its face textures.
                Material src = savedSky;
                // Painting needs a skybox with face texture slots; otherwise the medieval preset's
                // sky is cloned instead.
                if (src == null || !src.HasProperty("_FrontTex"))
                {
                    LevelCreator.LevelPresetData fallback = Preset("LevelPreset_Medieval");
                    src = fallback != null ? fallback.Skybox : null;
                }
                if (src == null) return null;

                Color top = Tops[mode], bottom = Bottoms[mode];
                m = new Material(src);
                // Side faces get a vertical bottom-to-top gradient, the up face a flat top colour
                // and the down face a flat bottom colour.
                Texture2D day = Gradient(bottom, top);
                Texture2D flat = Gradient(top, top);
                Texture2D darkBottom = Gradient(bottom, bottom);
                foreach (string layer in new[] { "", "2", "3" })
                {
                    foreach (string face in new[] { "_FrontTex", "_BackTex", "_LeftTex", "_RightTex" })
                        if (m.HasProperty(face + layer)) m.SetTexture(face + layer, day);
                    if (m.HasProperty("_UpTex" + layer)) m.SetTexture("_UpTex" + layer, flat);
                    if (m.HasProperty("_DownTex" + layer)) m.SetTexture("_DownTex" + layer, darkBottom);
                }

                // Zero blends show only the first texture layer, though all three layers were
                // painted above.
                if (m.HasProperty("_Blend1_2")) m.SetFloat("_Blend1_2", 0f);
                if (m.HasProperty("_Blend1_3")) m.SetFloat("_Blend1_3", 0f);
                if (m.HasProperty("_Tint")) m.SetColor("_Tint", new Color(0.5f, 0.5f, 0.5f, 0.5f));
                if (m.HasProperty("_Rotation")) m.SetFloat("_Rotation", 0);
                if (m.HasProperty("_Exposure")) m.SetFloat("_Exposure", 1f);
            }

            // Hidden and not saved, so the cached material outlives scene changes and never enters
            // scene data.
            m.hideFlags = HideFlags.HideAndDontSave;
            made[mode] = m;
            return m;
        }

        private static Texture2D Gradient(Color bottom, Color top)
        {
            // Row y uses smoothstep of y / 63: row 0 is the bottom colour and row 63 the top; row
            // 21 gives t = 1/3 and smoothstep ≈ 0.26.
            Texture2D t = new Texture2D(4, 64, TextureFormat.RGBA32, false);
            // Clamping stops bilinear filtering from blending the top row into the bottom at the
            // edges.
            t.wrapMode = TextureWrapMode.Clamp;
            t.filterMode = FilterMode.Bilinear;
            t.hideFlags = HideFlags.HideAndDontSave;
            Color[] px = new Color[4 * 64];
            for (int y = 0; y < 64; y++)
            {
                Color row = Color.Lerp(bottom, top, Mathf.SmoothStep(0f, 1f, y / 63f));
                for (int x = 0; x < 4; x++) px[y * 4 + x] = row;
            }
            t.SetPixels(px);
            t.Apply();
            return t;
        }
    }
}
