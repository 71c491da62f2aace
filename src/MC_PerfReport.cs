/*
 * Times the mod's own methods on demand by wrapping them with Harmony timing hooks, and appends a
 * summary to a log file every 30 seconds; a second class shortens the physics step during slow
 * motion. Install creates one hidden, persistent component. Its Update counts frames, closes each
 * frame's per-method tallies, checks the hotkey and calls Write when a window ends. Begin gathers
 * targets through Targets, patches them a batch per frame, writes the file header and only then
 * sets recording; Stop writes a last window, clears recording and unpatches. Before and After
 * share the stats dictionary, the touched list and the outer-call totals with Update and Write
 * under one lock.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using HarmonyLib;
using UnityEngine;
using UnityEngine.SceneManagement;
using Debug = UnityEngine.Debug;

namespace GarneNo
{
    /// <summary>
    /// Times UC++ code while the game is played and writes a report every 30 seconds to
    /// UCpp_Reports/perf_*.log.
    ///
    /// Turn it on with the "PerformanceReport" setting, which starts it at the first scene load,
    /// or by pressing Ctrl+Shift+F7 at any time.
    ///
    /// While it is off no method is wrapped. While it is on, the chosen UC++ methods get a timing
    /// prefix and postfix, which slows the game a little.
    /// </summary>
    public class MC_PerfReport : MonoBehaviour
    {
        /// <summary>
        /// The single host component; Install returns early once it is set, so repeated calls add
        /// no second object and no second scene handler.
        /// </summary>
        static MC_PerfReport instance;
        /// <summary>
        /// Bound in Install; it stays null if binding throws, and auto start is then off.
        /// </summary>
        static BepInEx.Configuration.ConfigEntry<bool> startOn;
        /// <summary>
        /// Created at the first Begin and reused afterwards; every timer is patched under
        /// HarmonyId, so Stop removes only these patches.
        /// </summary>
        static Harmony harmony;

        /// <summary>
        /// Owner id of the timing patches; Targets skips patches with this owner so the timers
        /// never time one another.
        /// </summary>
        const string HarmonyId = "garneno.unitcreator.perfreport";
        /// <summary>
        /// Seconds of unscaled time per report window; ResetWindow sets nextReport this far ahead.
        /// </summary>
        const float ReportEvery = 30f;
        /// <summary>
        /// A frame at or above this many milliseconds is noted as a spike, e.g. a 62 ms frame is
        /// listed and a 49 ms one is not.
        /// </summary>
        const float SpikeMs = 50f;

        // The editor types. After a colon come the name prefixes of the methods to time; with no
        // colon every method of the type is timed.
        static readonly string[] UiTypes = new string[]
        {
            "GarneNo.MCPicker",
            "GarneNo.MCCreator",
            "GarneNo.MCCreatorController",
            "GarneNo.MC_SettingsTab",
            "GarneNo.MC_PickerCategories:For,Collect",
            "GarneNo.MC_UnitEditorExtras",
            "GarneNo.MC_SettingsMerge",
            "GarneNo.MC_EditorTools:Open,Draw,Build,Show,Rebuild,Refresh,Populate",
            "GarneNo.MC_OptionBrowserModel:Build,Filter",
            "GarneNo.MC_ItemBrowser:TryOpen,Get,Build,Users",
        };

        // The methods that run inside the others, timed on their own so each can be told apart.
        static readonly string[] InnerTypes = new string[]
        {
            "GarneNo.MC_UnitPowers:AbilityTick,AuraTick,BossTick,CurveTick,FleeTick,TrackEvents,TrackExtraEvents,RoundFourTick,PreviewTick,DrawAura,SandeKeys,NaturalOn,TryFire,FireSlot,DoAction,SpawnUnits,Summon,PollKeys",
            "GarneNo.MC_PFx:Units",
            "GarneNo.MC_SceneCache:Units,Particles,Hits,AllShots",
            "GarneNo.MC_BodySnapshot:Scan,Capture",
            "GarneNo.MC_UnitPowerStore:Tick,ResolvePending",
            "GarneNo.MC_Compat:RestoreUserContent",
            "GarneNo.MC_Moves:Tick",
            "GarneNo.MC_DebugTools:Watch",
            "GarneNo.MC_AutoQuality:Tick",
            "GarneNo.MC_BattleEnd:Tick",
            "GarneNo.MC_PatchGuard:Report",
            "GarneNo.MC_ModCompat:Sweep,WarmCinematicOverhaul",
            "GarneNo.MC_BloomControl:Tick",
            "GarneNo.MC_PhysicsPacing:Tick",
            "GarneNo.MC_EditorTools:Watchdog,HideLogo,Ed2Tick,GuardPanelClicks",
            "GarneNo.MC_Ed2Unit:Ensure",
            "GarneNo.MC_Mech2:Scanned",
            "GarneNo.MC_Mech3:Scanned",
            "GarneNo.MC_TeacherParry:Scanned",
            "GarneNo.MC_UnitPowerSections:Attach",
            "GarneNo.MC_PossessKeys:Poll,Controllers",
            "GarneNo.MC_NaoyaAim:Tick",
        };

        /// <summary>
        /// These are left out of the prefix lists and are instead timed on every one of our
        /// MonoBehaviours, with the kind "frame".
        /// </summary>
        static readonly string[] FrameMethods = { "Update", "LateUpdate", "FixedUpdate", "OnGUI" };

        /// <summary>
        /// Running totals for one wrapped method over the current window; ResetWindow zeroes calls,
        /// ticks and max, while After resets frameTicks and lastFrame lazily when it sees a new
        /// frame number.
        /// </summary>
        class Stat
        {
            public string name;
            public string kind;
            public long calls, ticks, max;        // ticks = stopwatch ticks, 1/Stopwatch.Frequency s
            public long frameTicks;               // ticks taken in the current frame, main thread only
            /// <summary>
            /// Starts at -1 so the first timed call always sees a new frame and adds this Stat to
            /// touched.
            /// </summary>
            public int lastFrame = -1;
        }

        // The timing postfix may run on any thread, so the counters are kept under a lock.
        // "depth" is per thread, so a background thread cannot turn a nested call of UC++ into an
        // outermost one.
        static readonly Dictionary<MethodBase, Stat> stats = new Dictionary<MethodBase, Stat>();
        /// <summary>
        /// Stats that took main-thread time in the current frame, each at most once; NoteSpike
        /// sorts this list and Update clears it every frame.
        /// </summary>
        static readonly List<Stat> touched = new List<Stat>();
        static readonly object gate = new object();
        /// <summary>
        /// Milliseconds per stopwatch tick, e.g. with a frequency of 10,000,000 Hz one tick is
        /// 0.0001 ms.
        /// </summary>
        static readonly double tickMs = 1000.0 / Stopwatch.Frequency;
        /// <summary>
        /// frameOuterTicks sums only outermost main-thread calls in the current frame; Update folds
        /// it into windowOuterTicks, which Write divides by the frame count.
        /// </summary>
        static long frameOuterTicks, windowOuterTicks;
        /// <summary>
        /// Update sets the main thread's count back to 0 every frame, so a count left open does not
        /// carry into the next frame.
        /// </summary>
        [ThreadStatic] static int depth;
        /// <summary>
        /// Advanced by Update under the lock; After compares Stat.lastFrame against it.
        /// </summary>
        static int frame;
        /// <summary>
        /// Captured in Install; only calls on this thread feed the per-frame and outermost totals.
        /// </summary>
        static int mainThread;

        /// <summary>
        /// Read by the wrappers on any thread, hence volatile; Begin sets it only after all patches
        /// and the file header are in place.
        /// </summary>
        static volatile bool recording;
        /// <summary>
        /// True while Begin is still patching; it blocks the hotkey and a second Begin.
        /// </summary>
        static bool patching;
        /// <summary>
        /// Report path for this session, null until Begin creates it; Write skips the file while it
        /// is null.
        /// </summary>
        string file;
        float windowStart, nextReport;
        int frames;
        double frameMsSum;
        float worstFrameMs;
        /// <summary>
        /// GC generation-0 collection count and managed heap size at the start of the window,
        /// compared against current values in Write.
        /// </summary>
        int gcStart;
        long memStart;
        /// <summary>
        /// Spike lines for the current window; NoteSpike caps its own entries at 25, while OnScene
        /// adds scene markers without checking the cap.
        /// </summary>
        readonly List<string> spikes = new List<string>();
        int patched, failed, spikesDropped;
        bool autoStartPending;
        static readonly List<string> loadLines = new List<string>();   // startup lines noted; written into the report at the next write
        /// <summary>
        /// Index of the first load line not yet written; NoteLoadLine moves it down when old lines
        /// are dropped.
        /// </summary>
        static int loadLinesWritten;

        /// <summary>
        /// Binds the setting, remembers the main thread and creates the hidden host; the report
        /// itself starts later, through OnScene or the hotkey.
        /// </summary>
        public static void Install()
        {
            if (instance != null) return;
            try
            {
                startOn = MC_Cfg.File.Bind("Debug", "PerformanceReport", false,
                    "Times UC++ code from the first menu and writes UCpp_Reports/perf_*.log every 30 s (Ctrl+Shift+F7 turns it on or off at any time). Slows the game a little while on.");
            }
            catch (Exception e) { Debug.LogWarning("UC++ : performance report setting: " + e.Message); }
            // Install must run on Unity's main thread, because this id decides which calls count
            // toward per-frame totals.
            mainThread = Thread.CurrentThread.ManagedThreadId;
            var go = new GameObject("UC++ PerfReport");
            DontDestroyOnLoad(go);
            // Together with DontDestroyOnLoad, this keeps the host alive across scene loads and
            // out of the hierarchy and saved scenes.
            go.hideFlags = HideFlags.HideAndDontSave;
            instance = go.AddComponent<MC_PerfReport>();
            instance.autoStartPending = startOn != null && startOn.Value;
            // Subscribed only once, because the early return above stops a second Install from
            // reaching this line.
            SceneManager.sceneLoaded += (s, m) => instance?.OnScene(s);
        }

        // Notes a startup line, so the report shows it.
        public static void NoteLoadLine(string line)
        {
            lock (loadLines)
            {
                // Keeps at most 400 lines: at 400 the oldest 100 are dropped and the written index
                // drops by 100 so it still points at the same line; e.g. 250 becomes 150, and 60
                // becomes 0.
                if (loadLines.Count >= 400) { loadLines.RemoveRange(0, 100); loadLinesWritten = Math.Max(0, loadLinesWritten - 100); }
                loadLines.Add(DateTime.Now.ToString("HH:mm:ss") + " " + line);
            }
        }

        /// <summary>
        /// Handles the deferred auto start and marks scene loads in the spike list so nearby slow
        /// frames can be read against them.
        /// </summary>
        void OnScene(Scene s)
        {
            if (autoStartPending)
            {
                // The setting starts the report at the first scene load.
                autoStartPending = false;
                StartCoroutine(Begin("started by the PerformanceReport setting"));
            }
            // Only added while recording, so a load during patching leaves no marker.
            if (recording)
                spikes.Add("(scene " + s.name + " loaded at " + DateTime.Now.ToString("HH:mm:ss") + ")");
        }

        // ---------- per-frame bookkeeping ----------

        void Update()
        {
            // Unscaled, so slow motion or a stopped timescale still report real frame time.
            float dt = Time.unscaledDeltaTime * 1000f;
            if (recording)
            {
                frames++;
                frameMsSum += dt;
                if (dt > worstFrameMs) worstFrameMs = dt;

                lock (gate)
                {
                    // frames > 1 skips the first frame after each ResetWindow, whose time includes
                    // the report's own file write or last patching batch; NoteSpike must run
                    // before touched and frameOuterTicks are cleared below, because it reads them.
                    if (dt >= SpikeMs && frames > 1) NoteSpike(dt);
                    windowOuterTicks += frameOuterTicks;
                    frameOuterTicks = 0;
                    touched.Clear();
                    frame++;
                }
                // depth is thread-static, so this resets only the main thread's count.
                depth = 0;

                // Write ends by calling ResetWindow, which moves nextReport another 30 s ahead.
                if (Time.unscaledTime >= nextReport) Write("every " + ReportEvery + " s");
            }

            // Ctrl+Shift+F7 turns the report on or off.
            bool ctrl = Input.GetKey(KeyCode.LeftControl) || Input.GetKey(KeyCode.RightControl);
            bool shift = Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift);
            // !patching stops a press during patching from starting a second Begin or stopping a
            // report that is only half set up.
            if (ctrl && shift && Input.GetKeyDown(KeyCode.F7) && !patching)
            {
                if (recording) Stop("turned off with Ctrl+Shift+F7");
                else StartCoroutine(Begin("turned on with Ctrl+Shift+F7"));
            }
        }

        // Worst-frame detail: which of our methods ran and how long they took, without a write per frame.
        void NoteSpike(float dtMs)
        {
            // Past 25 spikes in a window, later ones are only counted for the "more not listed"
            // note.
            if (spikes.Count >= 25) { spikesDropped++; return; }
            // Sorted by time in this frame, largest first.
            touched.Sort((a, b) => b.frameTicks.CompareTo(a.frameTicks));
            var sb = new StringBuilder();
            sb.Append(DateTime.Now.ToString("HH:mm:ss")).Append("  frame ").Append(dtMs.ToString("0"))
              .Append(" ms, UC++ ").Append((frameOuterTicks * tickMs).ToString("0.0")).Append(" ms");
            int n = 0;
            foreach (var s in touched)
            {
                if (n >= 4) break;
                // Because the list is sorted, the first method under 0.5 ms ends the listing, and
                // at most four are named, e.g. "frame 84 ms, UC++ 12.3 ms: A.Tick 9.1 ms, B.Draw
                // 2.0 ms".
                if (s.frameTicks * tickMs < 0.5) break;
                sb.Append(n == 0 ? ": " : ", ").Append(s.name).Append(' ').Append((s.frameTicks * tickMs).ToString("0.0")).Append(" ms");
                n++;
            }
            spikes.Add(sb.ToString());
        }

        // ---------- the wrappers ----------
        // These wrap the method at its outside so the time it takes can be added up; what the
        // method itself does is not changed. The prefix runs first and the postfix last, so other
        // patches on the same method count in its time.

        static void Before(out long __state)
        {
            // The start timestamp reaches After through Harmony's __state, so no shared field is
            // needed per call.
            __state = Stopwatch.GetTimestamp();
            if (recording) depth++;
        }

        /// <summary>
        /// Adds the elapsed time to the method's Stat; on the main thread it also adds to this
        /// frame's tally and, for outermost calls, to frameOuterTicks.
        /// </summary>
        static void After(long __state, MethodBase __originalMethod)
        {
            // Nothing is tallied while off, which includes calls whose prefix ran before Stop
            // cleared the flag.
            if (!recording) return;
            long t = Stopwatch.GetTimestamp() - __state;
            bool main = Thread.CurrentThread.ManagedThreadId == mainThread;
            lock (gate)
            {
                // A method with no Stat, such as one removed after a failed patch or cleared by
                // Stop, is ignored.
                if (__originalMethod == null || !stats.TryGetValue(__originalMethod, out Stat s)) return;
                s.calls++;
                s.ticks += t;
                if (t > s.max) s.max = t;
                if (main)
                {
                    // The first call in a new frame resets frameTicks and adds the Stat to touched
                    // once, e.g. calls of 1, 2 and 3 ms in one frame give one entry of 6 ms.
                    if (s.lastFrame != frame) { s.lastFrame = frame; s.frameTicks = 0; touched.Add(s); }
                    s.frameTicks += t;
                }
            }
            if (main)
            {
                // Only the call that brings depth back to 0 is outermost, e.g. a 5 ms Tick that
                // calls a 2 ms Scan adds 5 ms to frameOuterTicks, not 7, because Scan's After
                // still sees depth 1.
                depth = Math.Max(0, depth - 1);
                if (depth == 0) lock (gate) frameOuterTicks += t;
            }
        }

        // ---------- what to time ----------

        [StructLayout(LayoutKind.Auto)]
        struct Found
        {
            /// <summary>
            /// The chosen methods in order, each paired with its kind label; seen keeps each method
            /// to one entry.
            /// </summary>
            public List<KeyValuePair<MethodInfo, string>> list;
            public HashSet<MethodInfo> seen;
        }

        /// <summary>
        /// Ordinal prefix match against the list for the method's type, e.g. with "For,Collect"
        /// both ForUnit and Format match.
        /// </summary>
        static bool UiMethod(Dictionary<string, string[]> ui, Type t, string name)
        {
            // A type not in the map gives false; a null prefix list means every method of the
            // type.
            if (!ui.TryGetValue(t.FullName, out string[] prefixes)) return false;
            if (prefixes == null) return true;
            foreach (var p in prefixes)
                if (name.StartsWith(p, StringComparison.Ordinal)) return true;
            return false;
        }

        /// <summary>
        /// Only the two assemblies named here count as ours, both for timing and for the scene
        /// census.
        /// </summary>
        static bool Ours(Assembly a)
        {
            string n = a.GetName().Name;
            return n == "IxvaBex" || n == "UCPP_Addons";
        }

        /// <summary>
        /// A method qualifies only if it is concrete, not generic, declared on a closed type and
        /// has an IL body that Harmony can wrap.
        /// </summary>
        static bool Timeable(MethodInfo m)
        {
            if (m == null || m.IsAbstract || m.IsGenericMethodDefinition || m.ContainsGenericParameters) return false;
            var t = m.DeclaringType;
            // This class is excluded so the wrappers never time themselves.
            if (t == null || t.ContainsGenericParameters || t == typeof(MC_PerfReport) || t == typeof(MC_FreezeWatch)) return false;
            if (t.Name.StartsWith("<")) return false;                  // compiler-made helpers inside a method
            // Names starting with "<" are compiler-generated; P/Invoke methods have no IL body.
            if (m.Name.StartsWith("<") || (m.Attributes & MethodAttributes.PinvokeImpl) != 0) return false;
            // If GetMethodBody throws, the method is counted as not timeable.
            try { return m.GetMethodBody() != null; }                 // needs a real IL body to wrap
            catch (Exception) { return false; }
        }

        // All the methods worth timing: ours, and our own Harmony patch methods.
        static List<KeyValuePair<MethodInfo, string>> Targets()
        {
            // Passed by ref to Add so one list and one seen set collect every source.
            var found = new Found { list = new List<KeyValuePair<MethodInfo, string>>(), seen = new HashSet<MethodInfo>() };
            var ui = new Dictionary<string, string[]>();
            foreach (var entry in UiTypes)
            {
                int colon = entry.IndexOf(':');
                // "GarneNo.MC_PFx:Units" gives the key "GarneNo.MC_PFx" with prefixes ["Units"].
                // An entry with no colon maps to null, which means every method.
                ui[colon < 0 ? entry : entry.Substring(0, colon)] = colon < 0 ? null : entry.Substring(colon + 1).Split(',');
            }
            // Same entry format as UiTypes, kept in a separate map so its methods get the kind
            // "inner".
            var inner = new Dictionary<string, string[]>();
            foreach (var entry in InnerTypes)
            {
                int colon = entry.IndexOf(':');
                inner[colon < 0 ? entry : entry.Substring(0, colon)] = colon < 0 ? null : entry.Substring(colon + 1).Split(',');
            }

            // All of a type's own methods when there is no list for it.
            const BindingFlags own = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static | BindingFlags.DeclaredOnly;
            foreach (var asm in AppDomain.CurrentDomain.GetAssemblies())
            {
                if (!Ours(asm)) continue;
                Type[] types;
                // When some types fail to load, the ones that did load are still used; the failed
                // slots are null and skipped below.
                try { types = asm.GetTypes(); } catch (ReflectionTypeLoadException e) { types = e.Types; }
                foreach (var t in types)
                {
                    if (t == null) continue;
                    // A method that matches both lists is kept once, with the kind from whichever
                    // Add ran first, which is "editor" here.
                    if (ui.ContainsKey(t.FullName))
                        foreach (var m in t.GetMethods(own))
                            if (!m.IsSpecialName && Array.IndexOf(FrameMethods, m.Name) < 0 && UiMethod(ui, t, m.Name))
                                Add(m, "editor", ref found);
                    if (inner.ContainsKey(t.FullName))
                        foreach (var m in t.GetMethods(own))
                            if (!m.IsSpecialName && Array.IndexOf(FrameMethods, m.Name) < 0 && UiMethod(inner, t, m.Name))
                                Add(m, "inner", ref found);
                    // Every Update / LateUpdate / FixedUpdate / OnGUI of our components.
                    if (typeof(MonoBehaviour).IsAssignableFrom(t))
                        foreach (var f in FrameMethods)
                            Add(t.GetMethod(f, own, null, Type.EmptyTypes, null), "frame", ref found);
                }
            }
            // Our own prefixes, postfixes and finalizers, wherever they were put; the report's own
            // wrappers are skipped.
            foreach (var m in Harmony.GetAllPatchedMethods())
            {
                var info = Harmony.GetPatchInfo(m);
                if (info == null) continue;
                foreach (var list in new[] { info.Prefixes, info.Postfixes, info.Finalizers })
                    foreach (var p in list)
                    {
                        // The report's own timers are skipped, as are entries with no method or no
                        // declaring type.
                        if (p.owner == HarmonyId || p.PatchMethod == null || p.PatchMethod.DeclaringType == null) continue;
                        if (Ours(p.PatchMethod.DeclaringType.Assembly))
                            Add(p.PatchMethod, "hook", ref found);
                    }
            }
            return found.list;
        }

        /// <summary>
        /// Builds a display name such as Outer.Inner.Tick; only one level of nesting is shown.
        /// </summary>
        static string Short(MethodBase m)
        {
            var t = m.DeclaringType;
            string name = t == null ? "?" : (t.DeclaringType != null ? t.DeclaringType.Name + "." + t.Name : t.Name);
            return name + "." + m.Name;
        }

        static void Add(MethodInfo m, string kind, ref Found a)
        {
            // Only a method that can be wrapped, and each one once.
            if (!Timeable(m) || !a.seen.Add(m)) return;
            a.list.Add(new KeyValuePair<MethodInfo, string>(m, kind));
        }

        /// <summary>
        /// Runs as a coroutine so patching can be spread over frames; recording begins only after
        /// all patches and the header are done.
        /// </summary>
        IEnumerator Begin(string why)
        {
            if (recording || patching) yield break;
            patching = true;
            MC_DebugTools.Toast("UC++ performance report: starting...");
            List<KeyValuePair<MethodInfo, string>> targets = null;
            try
            {
                // Reused across on/off cycles; Stop removes only the patches under this id.
                harmony = harmony ?? new Harmony(HarmonyId);
                targets = Targets();
            }
            catch (Exception e) { Debug.LogWarning("UC++ : performance report: could not list methods: " + e.Message); targets = new List<KeyValuePair<MethodInfo, string>>(); }
            patched = 0;
            failed = 0;
            var failures = new List<string>();
            // First prefix and last postfix, so the timed span encloses the other patches on the
            // same method.
            var before = new HarmonyMethod(typeof(MC_PerfReport), "Before") { priority = Priority.First };
            var after = new HarmonyMethod(typeof(MC_PerfReport), "After") { priority = Priority.Last };
            var sw = Stopwatch.StartNew();
            int i = 0;
            foreach (var target in targets)
            {
                try
                {
                    // The Stat is added before Patch so After finds it at once; on failure it is
                    // removed so no empty row remains.
                    lock (gate) stats[target.Key] = new Stat { name = Short(target.Key), kind = target.Value };
                    harmony.Patch(target.Key, before, after);
                    patched++;
                }
                catch (Exception e)
                {
                    failed++;
                    lock (gate) stats.Remove(target.Key);
                    // Only the first 20 failure messages are kept for the header, while failed
                    // counts all of them.
                    if (failures.Count < 20) failures.Add(Short(target.Key) + ": " + e.GetType().Name + " " + e.Message);
                }
                // Yields once per 40 targets, e.g. 200 targets give 5 yields.
                if (++i % 40 == 0) yield return null;          // spread it out so the game does not stall
            }
            // Cleared before the file work, so a failed write still leaves the hotkey usable.
            patching = false;

            try
            {
                Directory.CreateDirectory(MC_Files.Reports);
                // The start time in the name gives each on/off session its own file.
                file = Path.Combine(MC_Files.Reports, "perf_" + DateTime.Now.ToString("yyyyMMdd_HHmmss") + ".log");
                var sb = new StringBuilder();
                sb.AppendLine("UC++ performance report, " + why + ", " + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
                sb.AppendLine("Timers: " + patched + " methods timed, " + failed + " could not be (" + sw.ElapsedMilliseconds + " ms to set up). Unity " + Application.unityVersion + ", " + SystemInfo.processorType + ", " + SystemInfo.systemMemorySize + " MB RAM, " + SystemInfo.graphicsDeviceName);
                foreach (var f in failures) sb.AppendLine("  not timed: " + f);
                sb.AppendLine("Times are inclusive (a method's time includes timed methods it calls). \"UC++ per frame\" counts only the outermost calls.");
                sb.AppendLine();
                File.AppendAllText(file, sb.ToString());
            }
            catch (Exception e) { Debug.LogWarning("UC++ : performance report: could not write the file: " + e.Message); }

            // The window starts clean before recording is set, so the first report covers only the
            // time with timers on.
            ResetWindow();
            recording = true;
            string msg = "UC++ performance report ON (" + patched + " methods timed). Ctrl+Shift+F7 turns it off. File: UCpp_Reports/" + Path.GetFileName(file);
            Debug.Log("UC++ : " + msg);
            MC_DebugTools.Toast(msg);
        }

        /// <summary>
        /// Writes a last window while the stats still exist, then turns recording off, unpatches
        /// and clears the tallies.
        /// </summary>
        void Stop(string why)
        {
            Write(why);
            recording = false;
            // An unpatch error is only logged, and the tallies below are cleared either way.
            try { harmony?.UnpatchAll(HarmonyId); } catch (Exception e) { Debug.LogWarning("UC++ : performance report: removing timers: " + e.Message); }
            lock (gate) { stats.Clear(); touched.Clear(); }
            string msg = "UC++ performance report OFF. Written to UCpp_Reports/" + Path.GetFileName(file);
            Debug.Log("UC++ : " + msg);
            MC_DebugTools.Toast(msg);
        }

        /// <summary>
        /// Starts a new window; frameTicks and lastFrame are left alone because After resets them
        /// per frame.
        /// </summary>
        void ResetWindow()
        {
            windowStart = Time.unscaledTime;
            nextReport = Time.unscaledTime + ReportEvery;
            frames = 0;
            frameMsSum = 0;
            worstFrameMs = 0;
            gcStart = GC.CollectionCount(0);
            memStart = GC.GetTotalMemory(false);
            spikes.Clear();
            spikesDropped = 0;
            lock (gate)
            {
                windowOuterTicks = 0;
                frameOuterTicks = 0;
                foreach (var s in stats.Values) { s.calls = 0; s.ticks = 0; s.max = 0; }
            }
        }

        /// <summary>
        /// Appends one window's summary to the file and the log, then starts a new window even if
        /// writing failed.
        /// </summary>
        void Write(string why)
        {
            try
            {
                // The floor of 0.001 s keeps the fps division finite for a window of zero length.
                float span = Mathf.Max(0.001f, Time.unscaledTime - windowStart);
                var sb = new StringBuilder();
                sb.AppendLine("==== " + DateTime.Now.ToString("HH:mm:ss") + " (" + why + "), last " + span.ToString("0") + " s, scene " + SceneManager.GetActiveScene().name);
                double avgMs = frames > 0 ? frameMsSum / frames : 0;
                double mineMs;
                List<Stat> list;
                // A snapshot is taken under the lock so the wrappers can go on counting while the
                // text is built.
                lock (gate)
                {
                    mineMs = windowOuterTicks * tickMs;
                    list = new List<Stat>(stats.Values);
                }
                double mineAvg = frames > 0 ? mineMs / frames : 0;
                sb.AppendLine("Frames: " + frames + ", " + (frames / span).ToString("0.0") + " fps, average " + avgMs.ToString("0.0") + " ms, worst " + worstFrameMs.ToString("0") + " ms");
                // The share is per-frame UC++ time over the average frame, e.g. 0.80 ms of 16.0 ms
                // gives 5%.
                sb.AppendLine("UC++ per frame: " + mineAvg.ToString("0.00") + " ms = " + (avgMs > 0 ? (mineAvg / avgMs * 100) : 0).ToString("0") + "% of the frame (the rest is the game, Unity and other mods)");
                sb.AppendLine("Memory: " + (GC.CollectionCount(0) - gcStart) + " garbage collections, managed memory " + MB(memStart) + " -> " + MB(GC.GetTotalMemory(false)));
                Census(sb);
                // Methods not called in this window are dropped, so the average below never
                // divides by zero calls.
                list.RemoveAll(s => s.calls == 0);
                list.Sort((a, b) => b.ticks.CompareTo(a.ticks));
                sb.AppendLine("Slowest UC++ methods (total ms in this window, ms per frame, calls, average us, worst ms):");
                int shown = 0;
                foreach (var s in list)
                {
                    // At most 30 rows, slowest total first.
                    if (shown++ >= 30) break;
                    double ms = s.ticks * tickMs;
                    // The average in microseconds is ms × 1000 / calls, e.g. 12.0 ms over 4000
                    // calls gives 3 us.
                    sb.Append("  ").Append(ms.ToString("0.0").PadLeft(9)).Append(" ms  ").Append((frames > 0 ? ms / frames : 0).ToString("0.000").PadLeft(7))
                      .Append("/frame  ").Append(s.calls.ToString().PadLeft(8)).Append(" calls  ").Append((ms * 1000.0 / s.calls).ToString("0").PadLeft(7))
                      .Append(" us  ").Append((s.max * tickMs).ToString("0.0").PadLeft(7)).Append(" max  ").Append('[').Append(s.kind).Append("] ").AppendLine(s.name);
                }
                if (spikes.Count > 0)
                {
                    sb.AppendLine("Frames of " + SpikeMs + " ms or more" + (spikesDropped > 0 ? " (" + spikesDropped + " more not listed)" : "") + ":");
                    foreach (var l in spikes) sb.AppendLine("  " + l);
                }
                // Only lines noted since the last write are added, after which the index moves to
                // the end.
                lock (loadLines)
                    if (loadLinesWritten < loadLines.Count)
                    {
                        sb.AppendLine("Loading timings:");
                        for (int i = loadLinesWritten; i < loadLines.Count; i++) sb.AppendLine("  " + loadLines[i]);
                        loadLinesWritten = loadLines.Count;
                    }
                sb.AppendLine();
                if (file != null) File.AppendAllText(file, sb.ToString());
                Debug.Log("UC++ : performance: " + (frames / span).ToString("0.0") + " fps, UC++ " + mineAvg.ToString("0.00") + " ms of " + avgMs.ToString("0.0") + " ms per frame" + (list.Count > 0 ? ", slowest " + list[0].name : ""));
            }
            catch (Exception e) { Debug.LogWarning("UC++ : performance report: " + e.Message); }
            // Runs even after a failed write, so a failing window does not keep growing.
            ResetWindow();
        }

        // ---------- the scene ----------

        static void Census(StringBuilder sb)
        {
            // Any failure becomes a single "census failed" line instead of stopping the report.
            try
            {
                var counts = new Dictionary<string, int>();
                int total = 0;
                // Counts our components in the scene by type name; this scans every MonoBehaviour
                // in the scene.
                foreach (var b in UnityEngine.Object.FindObjectsOfType<MonoBehaviour>())
                {
                    if (b == null || !Ours(b.GetType().Assembly)) continue;
                    string k = b.GetType().Name;
                    counts.TryGetValue(k, out int n);
                    counts[k] = n + 1;
                    total++;
                }
                var rows = new List<KeyValuePair<string, int>>(counts);
                rows.Sort((a, b) => b.Value.CompareTo(a.Value));
                // Shows the scene's unit count next to the unit list's own count when tracking is
                // on.
                sb.Append("Scene: ").Append(UnityEngine.Object.FindObjectsOfType<Landfall.TABS.Unit>().Length).Append(" units")
                  .Append(MC_UnitRegistry.Tracking ? " (unit list " + MC_UnitRegistry.UnitArray().Length + ")" : " (unit list off)")
                  .Append(", ").Append(total).Append(" UC++ components (").Append(counts.Count).Append(" kinds). Most: ");
                // Lists at most the 15 most common component kinds.
                for (int i = 0; i < rows.Count && i < 15; i++) sb.Append(i == 0 ? "" : ", ").Append(rows[i].Key).Append(' ').Append(rows[i].Value);
                sb.AppendLine();
            }
            catch (Exception e) { sb.AppendLine("Scene: census failed: " + e.Message); }
        }

        /// <summary>
        /// Integer megabytes, e.g. 52,428,800 bytes gives "50 MB".
        /// </summary>
        static string MB(long bytes) { return (bytes / 1048576.0).ToString("0") + " MB"; }
    }


    /// <summary>
    /// Keeps the physics step in line with slow motion: while the game runs slowed down, the fixed
    /// step is shortened by the same factor, and the game's own step is put back at normal speed
    /// or when time is stopped.
    /// </summary>
    public static class MC_PhysicsPacing
    {
        /// <summary>
        /// -1 means nothing has been remembered yet; Tick fills it before use.
        /// </summary>
        static float normalStep = -1f;      // the game's physics step at real speed, remembered so it can be put back
        /// <summary>
        /// True while fixedDeltaTime holds a paced value instead of the game's own.
        /// </summary>
        static bool scaled;

        public static void Tick()
        {
            float scale = Time.timeScale;
            // Scales from 0.98 up count as normal speed, and 0.001 or below counts as stopped;
            // both restore the game's own value.
            if (scale >= 0.98f || scale <= 0.001f)
            {
                // At normal speed, and when the game has stopped time entirely, the game's own
                // value is put back.
                if (scaled && normalStep > 0f)
                {
                    Time.fixedDeltaTime = normalStep;
                    scaled = false;
                }
                // The step is remembered only while unscaled, so a paced value is never taken for
                // the game's own.
                if (!scaled) normalStep = Time.fixedDeltaTime;      // remember the game's value while it is still the real one
                return;
            }

            // Covers a first call made while already slowed down; the step at that moment is taken
            // as the game's own.
            if (normalStep <= 0f) normalStep = Time.fixedDeltaTime;
            // The step shrinks with the game's speed, but never below a quarter of the game's own.
            float paced = normalStep * Mathf.Max(scale, 0.25f);
            // The paced step is normalStep × max(scale, 0.25), e.g. 0.02 at scale 0.5 gives 0.01
            // and at scale 0.1 gives 0.005; it is assigned only when it differs.
            if (!Mathf.Approximately(Time.fixedDeltaTime, paced)) Time.fixedDeltaTime = paced;
            scaled = true;
        }
    }
}
