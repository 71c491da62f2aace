using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Text;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.Rendering.PostProcessing;
using UnityEngine.SceneManagement;
using Landfall.TABS;

// ===========================================================================================
// Feature DebugTools
//
// What it does:
// - has an on screen window (F11) with the recent errors, recent events, what is going on
//   inside the game right now, the cameras and the combat state, and shortcuts to save or
//   copy a report, open the report folder, reset the view and clear battle effects
// - Ctrl+F11 saves a report straight away
// - a watchdog that checks once a second for a missing camera, frame rate drops, long low
//   frame rates, error bursts and broken unit positions
// - a black screen check that, when allowed, resets the view
// ===========================================================================================
namespace GarneNo
{
    public class MC_DebugTools : MonoBehaviour
    {
        static MC_DebugTools instance;

        // things the watchdog has seen recently, so it can tell us what a slow spot looked like
        static readonly List<string> history = new List<string>();
        static readonly Dictionary<string, float> lastReport = new Dictionary<string, float>();

        // ---------------------------------------------------------------------------- setup
        public static void Ensure(GameObject host)
        {
            MC_Debug.Install();
            if (instance == null && host != null)
                instance = host.GetComponent<MC_DebugTools>() ?? host.AddComponent<MC_DebugTools>();
        }

        // called by MC_Debug when a new error arrives, so the watchdog can spot error bursts
        static readonly List<float> errorTimes = new List<float>();

        public static void NoteError(bool uc)
        {
            // The lock matches the one in Watch, which prunes this same list.
            lock (errorTimes) errorTimes.Add(Time.realtimeSinceStartup);
        }

        // a short message to be shown on screen at once (used when a report is saved)
        public static void Toast(string text)
        {
            // Unscaled time is used so the toast still expires while game time is stopped or
            // slowed.
            if (instance != null) { instance.toast = text; instance.toastUntil = Time.unscaledTime + 6f; }
        }

        // A problem we caught ourselves (a watchdog rather than an exception). Reported at most
        // once a minute for each kind.
        public static void Trouble(string kind, string detail)
        {
            MC_Debug.Crumb("TROUBLE", kind + ": " + detail);
            float last;
            // The crumb above is written every time, and only the warning, report and toast are
            // limited. The limit is kept per kind, so different kinds never hold each other back.
            if (lastReport.TryGetValue(kind, out last) && Time.unscaledTime - last < 60f) return;   // once a minute at most
            lastReport[kind] = Time.unscaledTime;

            Debug.LogWarning("UC++ : debug watchdog caught: " + kind + " - " + detail);
            // A config entry that is not bound (null) counts as switched on.
            string path = MC_Debug.AutoReports == null || MC_Debug.AutoReports.Value ? MC_Debug.Save(kind + " - " + detail) : null;
            Toast("UC++ caught: " + kind + (path != null ? "  (report saved, F11 for details)" : "  (F11 for details)"));
        }

        // Adds to a report whether the game had the focus, and the name of the file where
        // MC_FreezeWatch put its samples of the slow frames, if it made one.
        static string SlowFramesNote(string kind)
        {
            string focus = Application.isFocused ? "" : ", game NOT focused";
            string chart = MC_FreezeWatch.SampleSlowFrames(kind);
            // When no sample file was made, only the focus note is added. That note is an empty
            // string when the game has the focus.
            return chart == null ? focus : focus + "; where the frames go: " + Path.GetFileName(chart);
        }

        // ---------------------------------------------------------------------------- public bits
        public static List<string> History() { return new List<string>(history); }

        float nextTick;
        /// <summary>
        /// These count consecutive seconds or checks, and reset to 0 as soon as the condition
        /// clears.
        /// </summary>
        int lowFpsSeconds, dropSeconds, noCameraSeconds, blackChecks;
        float nextBlackCheck;
        /// <summary>
        /// Starting at 60 keeps the first seconds from reading as a low frame rate before real
        /// frames arrive.
        /// </summary>
        float fpsSmooth = 60f;
        readonly List<float> fpsHistory = new List<float>();

        // ---------------------------------------------------------------------------- per frame
        void Update()
        {
            // While debugging is off there are no keys, no watchdog, no black screen check and no
            // quality ticks.
            if (!MC_Debug.On) return;

            // F11 opens the window, Ctrl+F11 straight away saves a report
            bool ctrl = Input.GetKey(KeyCode.LeftControl) || Input.GetKey(KeyCode.RightControl);
            if (Input.GetKeyDown(KeyCode.F11))
            {
                if (ctrl)
                {
                    string path = MC_Debug.Save("saved by hand (Ctrl+F11)");
                    Toast(path != null ? "Report saved: " + Path.GetFileName(path) : "Couldn't save the report (see the log)");
                }
                else show = !show;
            }

            float dt = Time.unscaledDeltaTime;
            // Frames with zero delta are skipped to avoid dividing by zero. Each frame moves the
            // value 5% toward the current rate: from 60, a 30 fps frame gives 60 + 0.05 * (30 -
            // 60) = 58.5.
            if (dt > 0f) fpsSmooth = Mathf.Lerp(fpsSmooth, 1f / dt, 0.05f);

            // the smoothed frame rate also goes to the automatic quality adjustment
            MC_AutoQuality.Tick(fpsSmooth, dt);

            if (Time.unscaledTime >= nextTick)
            {
                // nextTick starts at 0, so the first Update runs Watch at once.
                nextTick = Time.unscaledTime + 1f;
                Watch();
            }

            if (Time.unscaledTime >= nextBlackCheck)
            {
                // right after a load the screen is checked every second, otherwise every 5
                nextBlackCheck = Time.unscaledTime + (MC_ViewGuard.JustLoaded ? 1f : 5f);
                StartCoroutine(BlackCheck());
            }
        }

        // a camera that is in front of the player: on, and drawing to the screen
        static bool ScreenCamera(Camera c)
        {
            // A null targetTexture means the camera draws to the screen rather than into a
            // texture.
            return c != null && c.enabled && c.gameObject.activeInHierarchy && c.targetTexture == null;
        }

        // once a second: which ways can this go wrong
        void Watch()
        {
            // One try covers every check, so an exception skips the remaining checks for that
            // second only.
            try
            {
                string line = DateTime.Now.ToString("HH:mm:ss") + "  " + Mathf.RoundToInt(fpsSmooth) + " fps, time x" + Time.timeScale.ToString("0.##")
                    + ", memory " + (UnityEngine.Profiling.Profiler.GetTotalAllocatedMemoryLong() / (1024 * 1024)) + " MB (mono " + (GC.GetTotalMemory(false) / (1024 * 1024)) + " MB), effects "
                    + MC_FxBudget.Live + ", afterimages " + MC_FxPlus.GhostPieces + ", units " + MC_SceneCache.Units().Length
                    + ", time stops " + (MC_Hooks.Stopped ? 1 : 0) + ", " + (MC_Battle.InBattleNow() ? "battle" : "no battle")
                    + ", cameras " + CameraShort();
                history.Add(line);
                // At one line a second, the history holds about the last minute.
                if (history.Count > 60) history.RemoveAt(0);

                // 1. Is there a camera anyone can see through?
                bool anyCamera = false;
                foreach (Camera c in Camera.allCameras) if (ScreenCamera(c)) { anyCamera = true; break; }
                noCameraSeconds = anyCamera ? 0 : noCameraSeconds + 1;
                // The == test fires once per streak at the 4th second, not on every second after
                // it.
                if (noCameraSeconds == 4)
                    Trouble("NO CAMERA", "no camera has drawn to the screen for 4 seconds");

                // 2. Did the frame rate suddenly fall apart (and with it, usually, the effects)
                float baseline = 0f;
                if (fpsHistory.Count >= 10)
                {
                    // This is the median of a sorted copy, so the history keeps its time order.
                    // With 10 samples it takes index 5.
                    List<float> copy = new List<float>(fpsHistory); copy.Sort(); baseline = copy[copy.Count / 2];
                }
                // A drop needs both an absolute and a relative fall. With a baseline of 60 it
                // means under 30 fps, and with a baseline of 40 it means under 20. Until 10
                // samples exist the baseline stays 0 and nothing counts as a drop.
                bool dropping = baseline > 0f && fpsSmooth < 30f && fpsSmooth < baseline * 0.5f;
                dropSeconds = dropping ? dropSeconds + 1 : 0;
                // Only samples taken while not dropping feed the baseline, so a long slump cannot
                // pull the median down to its own level and hide itself. At one sample a second,
                // the 30 kept samples cover about the last half minute.
                if (!dropping) { fpsHistory.Add(fpsSmooth); if (fpsHistory.Count > 30) fpsHistory.RemoveAt(0); }
                // As with the camera check, this fires once when the drop reaches 4 seconds in a
                // row.
                if (dropSeconds == 4)
                    Trouble("FPS DROP", Mathf.RoundToInt(fpsSmooth) + " fps (usually " + Mathf.RoundToInt(baseline) + ") with "
                        + MC_FxBudget.Live + " effects (" + MC_RockBit.Live + " rock bits), " + MC_FxPlus.GhostPieces + " afterimage pieces and " + MC_SceneCache.Units().Length + " units"
                        + SlowFramesNote("FPS DROP"));

                // 3. A long period of very low frame rates
                lowFpsSeconds = fpsSmooth < 12f ? lowFpsSeconds + 1 : 0;
                if (lowFpsSeconds == 6)
                    Trouble("LOW FPS", Mathf.RoundToInt(fpsSmooth) + " fps for 6 seconds with " + MC_FxBudget.Live
                        + " effects alive and " + MC_SceneCache.Units().Length + " units" + SlowFramesNote("LOW FPS"));

                // 4. Error bursts - 25 or more errors in 10 seconds
                int burst;
                // The same realtimeSinceStartup clock as in NoteError is used, and anything older
                // than 10 seconds is removed before counting.
                lock (errorTimes) { errorTimes.RemoveAll(t => Time.realtimeSinceStartup - t > 10f); burst = errorTimes.Count; }
                // This is true every second while the burst lasts. Trouble's per-kind limit keeps
                // it to one report a minute.
                if (burst >= 25)
                    Trouble("ERROR BURST", burst + " errors in 10 seconds");

                // 5. A unit position that is not a position
                foreach (Unit u in MC_SceneCache.Units())
                {
                    if (u == null || u.data == null || u.data.mainRig == null) continue;
                    Vector3 p = u.data.mainRig.position;
                    // Only x is tested for infinity. An infinite y or z still makes sqrMagnitude
                    // infinite, which is above 1e10 (a distance of 1e5 units).
                    if (float.IsNaN(p.x) || float.IsNaN(p.y) || float.IsNaN(p.z) || float.IsInfinity(p.x) || p.sqrMagnitude > 1e10f)
                    { Trouble("BROKEN UNIT", u.name + " has a broken position " + p); break; }
                }
            }
            catch (Exception e) { MC_Debug.Crumb("debug", "watchdog: " + e.Message); }
        }

        // ---------------------------------------------------------------------------- black screen
        // After a full frame has been drawn, read 9 pixels back and see whether they are all
        // black. Two such checks in a row mean the player is staring at a black window.
        static Texture2D probe;

        IEnumerator BlackCheck()
        {
            // Waiting for the end of the frame means ReadPixels sees the finished image and not a
            // frame still being drawn.
            yield return new WaitForEndOfFrame();
            string scene = SceneManager.GetActiveScene().name ?? "";
            bool quiet = Screen.width < 64 || Screen.height < 64                       // minimized or not created yet
                || (MC_Hooks.DomainOpen != null && MC_Hooks.DomainOpen()) || scene.IndexOf("Boot", StringComparison.OrdinalIgnoreCase) >= 0 || scene.IndexOf("Loading", StringComparison.OrdinalIgnoreCase) >= 0;
            // A quiet frame also clears the streak, so black loading screens never add up toward a
            // reset.
            if (quiet) { blackChecks = 0; yield break; }                               // loading screens are meant to be dark

            // A single 1x1 texture is made once and reused by every check.
            if (probe == null) probe = new Texture2D(1, 1, TextureFormat.RGB24, false);
            int dark = 0, tried = 0;
            // 9 places on the screen, so one black strip at the bottom or edge is not enough
            float[] xs = { 0.5f, 0.68f, 0.85f }, ys = { 0.3f, 0.5f, 0.75f };
            try
            {
                foreach (float x in xs)
                    foreach (float y in ys)
                    {
                        // ReadPixels copies one screen pixel into the 1x1 texture's CPU data.
                        // GetPixel reads that data directly, so no Apply is needed.
                        probe.ReadPixels(new Rect(Screen.width * x, Screen.height * y, 1f, 1f), 0, 0, false);
                        Color c = probe.GetPixel(0, 0);
                        tried++;
                        // The sum of the channels must stay under 0.03, so about 0.01 per channel
                        // at most.
                        if (c.r + c.g + c.b < 0.03f) dark++;
                    }
            }
            catch (Exception) { yield break; }                                         // reading the screen is not possible here

            // Every one of the 9 pixels must be dark. A single lit pixel restarts the streak.
            blackChecks = dark == tried ? blackChecks + 1 : 0;
            // As with AutoReports, a missing config entry means the fix is allowed.
            bool fix = MC_Debug.BlackScreenFix == null || MC_Debug.BlackScreenFix.Value;
            // The two steps fire only on exactly the 2nd and 4th all-black checks in a row, so
            // each happens once per streak. At the 5 second spacing that is about 10 and 20
            // seconds, or 2 and 4 seconds just after a load.
            if (blackChecks == 2)
            {
                Trouble("BLACK SCREEN", "the screen has been black for a few seconds");
                if (fix) { MC_Debug.Crumb("fix", "black screen: resetting the view"); MC_ViewGuard.Reset(); }
            }
            else if (blackChecks == 4 && fix)
            {
                // still black: switch off any left over cameras
                MC_Debug.Crumb("fix", "black screen: still black, switching off leftover cameras");
                MC_ViewGuard.Reset(true);
            }
        }

        // ---------------------------------------------------------------------------- on screen window
        bool show;
        int tab;
        Vector2 scroll;
        Rect window = new Rect(40, 40, 760, 560);
        string toast; float toastUntil;
        GUIStyle mono;

        /// <summary>
        /// Lists the cameras that draw to the screen. "*" marks the MainCamera tag, and "NONE" is
        /// returned when there are none.
        /// </summary>
        static string CameraShort()
        {
            StringBuilder sb = new StringBuilder();
            foreach (Camera c in Camera.allCameras)
                if (c != null && c.targetTexture == null)
                    sb.Append(c.name).Append(c.CompareTag("MainCamera") ? "*" : "").Append(" fov ").Append(c.fieldOfView.ToString("0")).Append("; ");
            return sb.Length > 0 ? sb.ToString() : "NONE";
        }

        /// <summary>Everything that helps work out what the game is, as it stands right now.</summary>
        public static string StateText()
        {
            StringBuilder sb = new StringBuilder();
            try
            {
                sb.AppendLine("Screen " + Screen.width + "x" + Screen.height + ", fps " + (instance != null ? Mathf.RoundToInt(instance.fpsSmooth).ToString() : "?")
                    + ", time x" + Time.timeScale + ", fixed step " + Time.fixedDeltaTime);
                sb.AppendLine("Battle: " + MC_Battle.InBattleNow() + ", units " + MC_SceneCache.Units().Length + ", shots flying " + MC_SceneCache.AllShots().Length
                    + ", UC++ effects alive " + MC_FxBudget.Live + ", time stops " + (MC_Hooks.Stopped ? 1 : 0));
                if (MC_Hooks.DebugLines != null) MC_Hooks.DebugLines(sb);
                sb.AppendLine("Fog " + RenderSettings.fog + " (" + RenderSettings.fogMode + ", density " + RenderSettings.fogDensity + ", colour " + RenderSettings.fogColor
                    + "), ambient " + RenderSettings.ambientMode + " " + RenderSettings.ambientLight);
                sb.AppendLine("UC++ grading objects: " + FindObjectsOfType<MC_PostFx>().Length + ", afterimage pieces " + MC_FxPlus.GhostPieces);
                sb.AppendLine("Memory: " + (UnityEngine.Profiling.Profiler.GetTotalAllocatedMemoryLong() / (1024 * 1024)) + " MB allocated, " + (UnityEngine.Profiling.Profiler.GetTotalReservedMemoryLong() / (1024 * 1024)) + " MB reserved, mono heap "
                    + (GC.GetTotalMemory(false) / (1024 * 1024)) + " MB");
                sb.AppendLine("Live objects: " + Census());
            }
            catch (Exception e) { sb.AppendLine("(state unavailable: " + e.Message + ")"); }
            // TrimEnd drops the trailing newline left by the last AppendLine.
            return sb.ToString().TrimEnd();
        }

        /// <summary>Which kinds of root object are alive in the scene and how many of each, plus
        /// the number of meshes, materials, textures and render textures.</summary>
        public static string Census()
        {
            try
            {
                Dictionary<string, int> counts = new Dictionary<string, int>();
                int roots = 0;
                foreach (Transform t in FindObjectsOfType<Transform>())
                {
                    // The root count covers every root. The per-name counts cover the same roots.
                    if (t == null || t.parent != null) continue;     // only the roots, so children are not listed on their own
                    roots++;
                    // "(Clone)" is stripped so spawned copies are counted together with each
                    // other. Names are cut to 40 characters to keep the line short.
                    string n = t.name.Replace("(Clone)", "").Trim();
                    if (n.Length > 40) n = n.Substring(0, 40);
                    int c; counts.TryGetValue(n, out c);
                    counts[n] = c + 1;
                }
                List<KeyValuePair<string, int>> list = new List<KeyValuePair<string, int>>(counts);
                list.Sort((a, b) => b.Value.CompareTo(a.Value));
                StringBuilder sb = new StringBuilder();
                sb.Append(roots).Append(" root objects; ");
                // Only the 12 most common root names are listed, largest count first.
                for (int i = 0; i < Mathf.Min(12, list.Count); i++) sb.Append(list[i].Key).Append(" x").Append(list[i].Value).Append(", ");
                sb.Append("meshes ").Append(Resources.FindObjectsOfTypeAll<Mesh>().Length);
                sb.Append(", materials ").Append(Resources.FindObjectsOfTypeAll<Material>().Length);
                sb.Append(", textures ").Append(Resources.FindObjectsOfTypeAll<Texture2D>().Length);
                sb.Append(", render textures ").Append(Resources.FindObjectsOfTypeAll<RenderTexture>().Length);
                return sb.ToString();
            }
            catch (Exception e) { return "(census unavailable: " + e.Message + ")"; }
        }

        public static string CameraText()
        {
            StringBuilder sb = new StringBuilder();
            try
            {
                // Unlike Camera.allCameras, this also finds disabled cameras and cameras on
                // inactive objects.
                Camera[] cams = Resources.FindObjectsOfTypeAll<Camera>();
                foreach (Camera c in cams)
                {
                    if (c == null) continue;
                    // FindObjectsOfTypeAll also returns prefabs and assets. Only objects in a
                    // loaded scene have a valid scene.
                    if (!c.gameObject.scene.IsValid()) continue;
                    Transform t = c.transform;
                    sb.AppendLine(c.name + (c.CompareTag("MainCamera") ? " [MainCamera]" : "") + ": " + (c.enabled ? "on" : "OFF")
                        + (c.gameObject.activeInHierarchy ? "" : " (object inactive)") + ", depth " + c.depth + ", fov " + c.fieldOfView
                        + ", clip " + c.nearClipPlane + "-" + c.farClipPlane + ", pos " + t.position + ", rot " + t.rotation.eulerAngles
                        + ", mask " + c.cullingMask + ", clear " + c.clearFlags + (c.targetTexture != null ? ", renders to a texture" : "")
                        + ", scene " + c.gameObject.scene.name);
                    PostProcessLayer layer = c.GetComponent<PostProcessLayer>();
                    if (layer != null)
                        sb.AppendLine("    post-processing layer: " + (layer.enabled ? "on" : "off") + ", volume mask " + layer.volumeLayer.value
                            + ", AA " + layer.antialiasingMode + ", stop NaN " + layer.stopNaNPropagation);
                    // and the other scripts on it
                    foreach (MonoBehaviour m in c.GetComponents<MonoBehaviour>())
                    {
                        if (m == null) continue;
                        if (m is PostProcessLayer) continue;
                        sb.AppendLine("    " + m.GetType().FullName + ((m.enabled) ? "" : " (off)"));
                    }
                }
                PostProcessVolume[] vols = Resources.FindObjectsOfTypeAll<PostProcessVolume>();
                foreach (PostProcessVolume v in vols)
                {
                    // Volumes that are disabled or have no weight add nothing to the image and are
                    // left out.
                    if (v == null || v.weight <= 0f || !v.enabled) continue;
                    StringBuilder names = new StringBuilder();
                    // Reading v.profile makes a per-volume copy of the profile. It is only read
                    // when such a copy already exists, and the shared profile comes first.
                    PostProcessProfile profile = v.sharedProfile ?? (v.HasInstantiatedProfile() ? v.profile : null);
                    if (profile != null)
                        foreach (PostProcessEffectSettings s in profile.settings)
                            if (s != null && s.enabled.value) names.Append(s.GetType().Name).Append(' ');
                    sb.AppendLine("volume '" + v.name + "': weight " + v.weight + ", global " + v.isGlobal + ", priority " + v.priority + ", layer " + v.gameObject.layer + ", effects " + names);
                    AutoExposure ae = profile != null && profile.TryGetSettings(out AutoExposure a) ? a : null;
                    if (ae != null && ae.enabled.value) sb.AppendLine("    auto exposure: min " + ae.minLuminance.value + ", max " + ae.maxLuminance.value + ", key " + ae.keyValue.value);
                    ColorGrading cgr = profile != null && profile.TryGetSettings(out ColorGrading g) ? g : null;
                    if (cgr != null && cgr.enabled.value) sb.AppendLine("    colour grading: post exposure " + cgr.postExposure.value + ", saturation " + cgr.saturation.value + ", contrast " + cgr.contrast.value + ", filter " + cgr.colorFilter.value);
                }
            }
            catch (Exception e) { sb.AppendLine("(cameras unavailable: " + e.Message + ")"); }
            return sb.ToString().TrimEnd();
        }

        void OnGUI()
        {
            if (!MC_Debug.On) return;
            // a toast is shown even when the window is closed, so a button press can say worked
            if (toast != null && Time.unscaledTime < toastUntil)
            {
                GUI.color = new Color(1f, 0.85f, 0.4f);
                GUI.Box(new Rect(Screen.width - 560f, 10f, 550f, 26f), toast);
                GUI.color = Color.white;
            }
            if (!show) return;
            // The style is built here because GUI.skin can only be read inside OnGUI.
            if (mono == null)
            {
                mono = new GUIStyle(GUI.skin.label) { wordWrap = true, fontSize = 12, richText = false };
            }
            window = GUI.Window(21827, window, DrawWindow, "UC++ debug  (F11 to close, Ctrl+F11 saves a report)");
        }

        void DrawWindow(int id)
        {
            GUILayout.BeginHorizontal();
            string[] tabs = { "Errors (" + MC_Debug.ErrorCount + ")", "Recent events", "State", "Cameras", "Combat" };
            tab = GUILayout.Toolbar(tab, tabs);
            GUILayout.EndHorizontal();

            GUILayout.BeginHorizontal();
            if (GUILayout.Button("Save report")) { string p = MC_Debug.Save("saved from the debug window"); Toast(p != null ? "Report saved: " + Path.GetFileName(p) : "Couldn't save the report"); }
            if (GUILayout.Button("Copy report")) { GUIUtility.systemCopyBuffer = MC_Debug.Report("copied from the debug window"); Toast("Report copied to the clipboard"); }
            if (GUILayout.Button("Open folder"))
            {
                // The folder is created first so there is something to open, and any failure is
                // ignored.
                try { Directory.CreateDirectory(MC_Debug.Folder); Application.OpenURL("file:///" + MC_Debug.Folder.Replace('\\', '/')); }
                catch (Exception) { }
            }
            if (GUILayout.Button("Reset view")) MC_ViewGuard.Reset();
            if (GUILayout.Button("Clear battle effects")) { MC_BattleEnd.Cleanup(); MC_Debug.Crumb("fix", "battle effects cleared by hand"); }
            if (GUILayout.Button("Clear errors")) MC_Debug.Clear();
            GUILayout.EndHorizontal();

            scroll = GUILayout.BeginScrollView(scroll);
            // Tab 3 (Cameras) has no case of its own and falls to default.
            switch (tab)
            {
                case 0:
                    List<MC_Debug.Entry> errors = MC_Debug.Errors();
                    if (errors.Count == 0) GUILayout.Label("No errors caught.", mono);
                    // Newest first, at most 60. With 100 errors this shows indices 99 down to 40.
                    for (int i = errors.Count - 1; i >= 0 && i >= errors.Count - 60; i--)
                    {
                        MC_Debug.Entry e = errors[i];
                        GUI.color = e.kind == "warning" ? new Color(1f, 0.9f, 0.5f) : (e.kind == "UC++ error" ? new Color(1f, 0.55f, 0.5f) : new Color(1f, 0.75f, 0.75f));
                        // repeats counts the extra occurrences, so the total shown is repeats + 1.
                        GUILayout.Label("[" + e.time.ToString("0.0") + "s] " + e.kind.ToUpperInvariant() + (e.repeats > 0 ? " x" + (e.repeats + 1) : "") + ": " + e.text, mono);
                        GUI.color = new Color(0.8f, 0.8f, 0.8f);
                        if (!string.IsNullOrEmpty(e.context)) GUILayout.Label("   while: " + e.context, mono);
                        if (!string.IsNullOrEmpty(e.stack))
                        {
                            string[] frames = e.stack.Split('\n');
                            // Only the first 4 stack lines are shown, to keep the list readable.
                            GUILayout.Label("   " + string.Join("\n   ", frames, 0, Mathf.Min(4, frames.Length)), mono);
                        }
                    }
                    GUI.color = Color.white;
                    break;
                case 1:
                    List<MC_Debug.Entry> cr = MC_Debug.Crumbs();
                    // Newest first, at most 120 events.
                    for (int i = cr.Count - 1; i >= 0 && i >= cr.Count - 120; i--)
                    {
                        MC_Debug.Entry e = cr[i];
                        GUI.color = e.kind == "TROUBLE" ? new Color(1f, 0.5f, 0.4f) : Color.white;
                        GUILayout.Label("[" + e.time.ToString("0.0") + "s] [" + e.kind + "] " + e.text + (e.repeats > 0 ? " x" + (e.repeats + 1) : ""), mono);
                    }
                    GUI.color = Color.white;
                    break;
                case 2:
                    GUILayout.Label(StateText(), mono);
                    GUILayout.Space(6);
                    // History() returns a copy, so Watch adding lines cannot change the list while
                    // it is drawn.
                    foreach (string h in History().ToArray()) GUILayout.Label(h, mono);
                    break;
                case 4:
                    GUILayout.Label(MC_CombatState.DebugText(), mono);
                    break;
                default:
                    GUILayout.Label(CameraText(), mono);
                    break;
            }
            GUILayout.EndScrollView();
            // Only the top 22 pixels drag the window. The 10000 width covers any window width.
            GUI.DragWindow(new Rect(0, 0, 10000, 22));
        }
    }
}
