using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace GarneNo
{
    // Diagnostics. It writes to a file, so that when a crash happens the file still holds what was happening
    // just before it (the console normally holds only the end of the story). It watches for moments the game
    // asks Unity about input: when the window switches, when the screen changes, when the keyboard layout
    // changes and when the IME switches (changing that in the middle of typing can end the session on some
    // machines and leave none of the usual crash log). It also writes the moments the game window is hooked.
    public class MC_InputTrace : MonoBehaviour
    {
        // the little messages the game window receives that involve the keyboard, the window or the
        // display. Seeing which of them were delivered, and seeing one arrive again from inside another,
        // is what shows a crash happening in the middle of the game handling the one before it.
        static readonly Dictionary<uint, string> Watched = new Dictionary<uint, string>()
        {
            { 0x0006, "WM_ACTIVATE" }, { 0x0007, "WM_SETFOCUS" }, { 0x0008, "WM_KILLFOCUS" }, { 0x001C, "WM_ACTIVATEAPP" },
            { 0x001A, "WM_SETTINGCHANGE" }, { 0x031A, "WM_THEMECHANGED" }, { 0x007E, "WM_DISPLAYCHANGE" }, { 0x02E0, "WM_DPICHANGED" },
            { 0x0050, "WM_INPUTLANGCHANGEREQUEST" }, { 0x0051, "WM_INPUTLANGCHANGE" },
            { 0x010D, "WM_IME_STARTCOMPOSITION" }, { 0x010E, "WM_IME_ENDCOMPOSITION" }, { 0x010F, "WM_IME_COMPOSITION" },
            { 0x0281, "WM_IME_SETCONTEXT" }, { 0x0282, "WM_IME_NOTIFY" }, { 0x0283, "WM_IME_CONTROL" }, { 0x0285, "WM_IME_SELECT" }, { 0x0286, "WM_IME_CHAR" }, { 0x0288, "WM_IME_REQUEST" },
            { 0x0086, "WM_NCACTIVATE" }, { 0x0085, "WM_NCPAINT" }, { 0x0005, "WM_SIZE" }, { 0x0112, "WM_SYSCOMMAND" },
            { 0x0010, "WM_CLOSE" }, { 0x0016, "WM_ENDSESSION" }, { 0x0218, "WM_POWERBROADCAST" }, { 0x0219, "WM_DEVICECHANGE" },
        };

        private const int GWLP_WNDPROC = -4;

        static MC_InputTrace instance;
        static StreamWriter writer;
        static IntPtr window = IntPtr.Zero, oldProc = IntPtr.Zero;
        static WndProcFn hook;            // kept alive, so the garbage collector leaves it alone
        static int depth = 0, messageCount = 0;

        bool lastFocus;
        int lastWidth, lastHeight;
        FullScreenMode lastMode;
        IMECompositionMode lastIme;
        bool lastImeSelected;
        int lastCompositionLength;
        IntPtr lastLayout = IntPtr.Zero;
        bool lastForeground;
        CursorLockMode lastLock;
        float nextBeat, nextPoll;

        // the folder the reports are kept in
        public static string Folder { get { return MC_Files.Reports; } }
        public static string TracePath { get { return Path.Combine(Folder, "input_trace.log"); } }

        // If the last session stopped without saying so, that is a crash, and what it was doing is already
        // in the file. The file is then set aside so the new session does not overwrite it, with at most
        // five kept. This holds where it was set aside.
        public static string PreviousCrash;

        public static void Install()
        {
            // Nothing is installed twice. A missing setting counts as enabled; only an explicit
            // false turns the trace off.
            if (instance != null || (MC_CombatHooks.InputTrace != null && !MC_CombatHooks.InputTrace.Value)) return;

            try
            {
                Directory.CreateDirectory(Folder);
                Rotate();
                writer = new StreamWriter(new FileStream(TracePath, FileMode.Create, FileAccess.Write, FileShare.ReadWrite, 4096, FileOptions.None), Encoding.UTF8);
                // Each line goes to the file as it is written, so a sudden end loses at most the
                // line in progress. ReadWrite sharing lets the file be read while the game runs.
                writer.AutoFlush = true;
                Line("UC++ input trace started " + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + ", Unity " + Application.unityVersion + ", " + SystemInfo.operatingSystem);

                GameObject host = new GameObject("UC++ InputTrace");
                UnityEngine.Object.DontDestroyOnLoad(host);
                // Kept across scene loads and hidden from the hierarchy, so the host object lives
                // for the whole session.
                host.hideFlags = HideFlags.HideAndDontSave;
                instance = host.AddComponent<MC_InputTrace>();
                Application.quitting += Quit;
                SceneManager.sceneLoaded += (s, m) => Line("scene loaded " + s.name);
            }
            catch (Exception e)
            {
                Debug.LogWarning("UC++ : input trace unavailable: " + e.Message);
            }
        }

        // The old file is copied away first. If it lacks the mark that the session ended, it is also kept
        // with a time in its name, for up to five sessions, so a crash can still be looked at later.
        private static void Rotate()
        {
            if (!File.Exists(TracePath)) return;
            string previous = "";
            try { previous = File.ReadAllText(TracePath); } catch (Exception) { }
            // The previous log has to be copied here, before Install opens the trace with
            // FileMode.Create and truncates it.
            File.Copy(TracePath, Path.Combine(Folder, "input_trace_prev.log"), true);
            // If the old file could not be read, or was empty, it is not counted as a crash.
            // Otherwise any file without the exact text Quit writes is kept.
            if (previous.Length > 0 && !previous.Contains("clean exit"))
            {
                // The stamp is the old file's last write time, which is close to when that session
                // stopped. Two sessions stopping in the same second share one name, and the later
                // copy overwrites the earlier.
                string kept = Path.Combine(Folder, "input_trace_crash_" + File.GetLastWriteTime(TracePath).ToString("yyyyMMdd_HHmmss") + ".log");
                File.Copy(TracePath, kept, true);
                PreviousCrash = kept;
                Debug.LogWarning("UC++ : the last session did not exit cleanly. Its input trace is in " + kept);
                string[] older = Directory.GetFiles(Folder, "input_trace_crash_*.log");
                // The yyyyMMdd_HHmmss stamps sort oldest first under ordinal order. With seven
                // files, indices 0 and 1 are deleted, and the copy just made is among the five
                // kept.
                Array.Sort(older, StringComparer.Ordinal);
                for (int i = 0; i < older.Length - 5; i++) File.Delete(older[i]);
            }
        }

        private static void Line(string text)
        {
            // a line that could not be written must not be the thing that stops the log
            try { if (writer != null) writer.WriteLine(DateTime.Now.ToString("HH:mm:ss.fff") + " f" + Time.frameCount + "  " + text); } catch (Exception) { }
        }

        private void Start()
        {
            HookWindow();
            Poll(true);
        }

        // ------------------------------------------------------------------
        // WINDOW MESSAGES
        //
        // The watched messages are written as they arrive, with the depth at which one arrived from
        // inside the handling of another.

        delegate bool EnumWindowsProc(IntPtr hWnd, IntPtr lParam);
        // The hook is held in a static field: a delegate handed over as a function pointer does not keep
        // itself alive.
        delegate IntPtr WndProcFn(IntPtr hWnd, uint msg, IntPtr wParam, IntPtr lParam);

        [DllImport("user32.dll")] static extern IntPtr GetKeyboardLayout(uint thread);
        [DllImport("user32.dll")] static extern IntPtr GetForegroundWindow();
        [DllImport("user32.dll")] static extern IntPtr GetFocus();
        [DllImport("kernel32.dll")] static extern uint GetCurrentThreadId();
        [DllImport("user32.dll")] static extern bool EnumThreadWindows(uint thread, EnumWindowsProc fn, IntPtr lParam);
        [DllImport("user32.dll", CharSet = CharSet.Unicode)] static extern int GetClassName(IntPtr hWnd, StringBuilder name, int max);
        [DllImport("user32.dll", EntryPoint = "SetWindowLongPtrW")] static extern IntPtr SetWindowLongPtr(IntPtr hWnd, int index, IntPtr value);
        [DllImport("user32.dll", EntryPoint = "CallWindowProcW")] static extern IntPtr CallWindowProc(IntPtr prev, IntPtr hWnd, uint msg, IntPtr wParam, IntPtr lParam);

        // The game window is the one of class UnityWndClass among the windows of the current thread;
        // its window procedure is replaced by Proc, which passes every message on.
        void HookWindow()
        {
            try
            {
                uint thread = GetCurrentThreadId();
                EnumThreadWindows(thread, delegate (IntPtr h, IntPtr l)
                {
                    StringBuilder name = new StringBuilder(64);
                    GetClassName(h, name, 64);
                    // Returning false stops the enumeration at the first window of that class.
                    if (name.ToString() == "UnityWndClass") { window = h; return false; }
                    return true;
                }, IntPtr.Zero);
                // Without the window, polling still runs, but "game window in front" then always
                // reads false.
                if (window == IntPtr.Zero) { Line("game window not found on this thread; window messages are not traced"); return; }
                hook = Proc;
                // The procedure returned here is the one Proc forwards to and the one Quit puts
                // back.
                oldProc = SetWindowLongPtr(window, GWLP_WNDPROC, Marshal.GetFunctionPointerForDelegate(hook));
                Line("window messages traced (window " + window.ToInt64().ToString("X") + ")");
            }
            catch (Exception e) { Line("window hook failed: " + e.Message); }
        }

        static IntPtr Proc(IntPtr hWnd, uint msg, IntPtr wParam, IntPtr lParam)
        {
            try
            {
                // Every message is counted, not only the watched ones. The heartbeat reports this
                // total.
                messageCount++;
                string name;
                // The marker is one '>' per nesting level, capped at eight. A top-level message
                // gets ">", and one arriving at depth 3 gets ">>>>" with "(re-entered, depth 3)".
                if (Watched.TryGetValue(msg, out name))
                    Line(new string('>', Math.Min(depth + 1, 8)) + " " + name + " w=" + wParam.ToInt64().ToString("X") + " l=" + lParam.ToInt64().ToString("X") + (depth > 0 ? " (re-entered, depth " + depth + ")" : ""));
            }
            catch (Exception) { }
            // Depth is raised only around the call into the previous procedure, so a watched
            // message handled from inside another one sees depth above zero. The finally block
            // restores it even if that call throws.
            depth++;
            try { return CallWindowProc(oldProc, hWnd, msg, wParam, lParam); }
            finally { depth--; }
        }

        static void Quit()
        {
            // This text is the mark Rotate looks for, so it must be written before the writer is
            // disposed.
            Line("clean exit");
            // The previous window procedure is put back before the writer goes.
            try { if (window != IntPtr.Zero && oldProc != IntPtr.Zero) SetWindowLongPtr(window, GWLP_WNDPROC, oldProc); writer?.Dispose(); writer = null; } catch (Exception) { }
        }

        private void OnApplicationFocus(bool focus) { Line("OnApplicationFocus " + focus); }
        private void OnApplicationPause(bool pause) { Line("OnApplicationPause " + pause); }

        // changes are polled every tenth of a second, with a heartbeat every five seconds
        private void Update()
        {
            // Unscaled time keeps polling and heartbeats going while the game is paused or time
            // scale is zero.
            if (Time.unscaledTime >= nextPoll) { nextPoll = Time.unscaledTime + 0.1f; Poll(false); }
            if (Time.unscaledTime >= nextBeat)
            {
                nextBeat = Time.unscaledTime + 5f;
                // Fps comes from a single frame's delta, floored to avoid dividing by zero.
                // Shifting by 20 turns bytes into MB, so 52,428,800 becomes 50.
                Line("beat: " + SceneManager.GetActiveScene().name + ", fps " + (1f / Mathf.Max(0.0001f, Time.unscaledDeltaTime)).ToString("0") + ", time x" + Time.timeScale.ToString("0.##") + ", mono " + (GC.GetTotalMemory(false) >> 20) + " MB, messages " + messageCount + (MC_EditorTools.EditorVisible ? ", UC++ editor open" : ""));
            }
        }

        private void Poll(bool force)
        {
            bool focus = Application.isFocused;
            // The forced first poll writes every state once, so later changes have a baseline in
            // the log.
            if (force || focus != lastFocus) { Line("focused " + focus); lastFocus = focus; }

            int w = Screen.width, h = Screen.height;
            if (force || w != lastWidth || h != lastHeight || Screen.fullScreenMode != lastMode)
            {
                Line("screen " + w + "x" + h + " " + Screen.fullScreenMode);
                lastWidth = w; lastHeight = h; lastMode = Screen.fullScreenMode;
            }

            IMECompositionMode ime = Input.imeCompositionMode;
            if (force || ime != lastIme || Input.imeIsSelected != lastImeSelected)
            {
                Line("IME mode " + ime + ", IME selected " + Input.imeIsSelected);
                lastIme = ime; lastImeSelected = Input.imeIsSelected;
            }
            int composing = (Input.compositionString ?? "").Length;
            // Composition length is not forced. It starts at 0, so an empty composition at start
            // writes nothing.
            if (composing != lastCompositionLength)
            {
                Line("IME composition length " + composing);
                lastCompositionLength = composing;
            }

            // Thread 0 asks for the layout of the calling thread. Where the window calls are
            // missing, the first poll says so in the trace and the other states are still traced.
            try
            {
                IntPtr layout = GetKeyboardLayout(0);
                if (force || layout != lastLayout) { Line("keyboard layout " + layout.ToInt64().ToString("X")); lastLayout = layout; }

                bool game = window != IntPtr.Zero && GetForegroundWindow() == window;
                if (force || game != lastForeground) { Line("game window in front " + game + ", focus handle " + GetFocus().ToInt64().ToString("X")); lastForeground = game; }
            }
            catch (Exception e) { if (force) Line("window calls failed: " + e.Message); }

            if (force || Cursor.lockState != lastLock) { Line("cursor " + Cursor.lockState + ", visible " + Cursor.visible); lastLock = Cursor.lockState; }
        }

        // a single event the game surfaced, stamped like the rest so it lines up with what came before it
        public static void Note(string text) { Line("note: " + text); }
    }
}
