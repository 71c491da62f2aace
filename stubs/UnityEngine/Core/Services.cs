// Stand-in for the Unity engine (UnityEngine): Debug, Application, Input, Screen, Cursor, PlayerPrefs, SystemInfo, QualitySettings and the engine's attributes.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    public enum LogType { Error = 0, Assert = 1, Warning = 2, Log = 3, Exception = 4 }

    /// <summary>Every Debug.Log* call goes through <see cref="unityLogger"/> (a <see cref="Logger"/>), as in Unity, so a patch on Logger sees them all.</summary>
    public static class Debug
    {
        public static ILogger unityLogger { get; } = new Logger(new DebugLogHandler());

        public static void Log(object message) => unityLogger.Log(LogType.Log, message);
        public static void Log(object message, Object context) => unityLogger.Log(LogType.Log, message, context);
        public static void LogFormat(string format, params object[] args) => unityLogger.LogFormat(LogType.Log, format, args);
        public static void LogFormat(Object context, string format, params object[] args) => unityLogger.LogFormat(LogType.Log, context, format, args);
        public static void LogWarning(object message) => unityLogger.Log(LogType.Warning, message);
        public static void LogError(object message) => unityLogger.Log(LogType.Error, message);
        public static void LogException(Exception exception) => unityLogger.LogException(exception, null);
        public static void LogException(Exception exception, Object context) => unityLogger.LogException(exception, context);
    }

    public interface ILogHandler
    {
        void LogFormat(LogType logType, Object context, string format, params object[] args);
        void LogException(Exception exception, Object context);
    }
    public interface ILogger : ILogHandler
    {
        ILogHandler logHandler { get; set; }
        bool logEnabled { get; set; }
        LogType filterLogType { get; set; }
        bool IsLogTypeAllowed(LogType logType);
        void Log(LogType logType, object message);
        void Log(LogType logType, object message, Object context);
        void LogFormat(LogType logType, string format, params object[] args);
        void LogException(Exception exception);
    }

    public class Logger : ILogger
    {
        public Logger(ILogHandler logHandler) { this.logHandler = logHandler; logEnabled = true; filterLogType = LogType.Log; }
        public ILogHandler logHandler { get; set; }
        public bool logEnabled { get; set; }
        public LogType filterLogType { get; set; }
        public bool IsLogTypeAllowed(LogType logType) => logEnabled && (logType == LogType.Exception || filterLogType == LogType.Exception || logType <= filterLogType);
        static string Str(object message) => message == null ? "Null" : message.ToString();
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Log(LogType logType, object message) { if (IsLogTypeAllowed(logType)) logHandler.LogFormat(logType, null, "{0}", Str(message)); }
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Log(LogType logType, object message, Object context) { if (IsLogTypeAllowed(logType)) logHandler.LogFormat(logType, context, "{0}", Str(message)); }
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void LogFormat(LogType logType, string format, params object[] args) => LogFormat(logType, null, format, args);
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void LogFormat(LogType logType, Object context, string format, params object[] args) { if (IsLogTypeAllowed(logType)) logHandler.LogFormat(logType, context, format, args); }
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void LogException(Exception exception) => LogException(exception, null);
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void LogException(Exception exception, Object context) { if (logEnabled && exception != null) logHandler.LogException(exception, context); }
    }

    /// <summary>Unity's own handler: writes the line to Console.Out and raises Application.logMessageReceived(Threaded).</summary>
    internal sealed class DebugLogHandler : ILogHandler
    {
        static readonly object s_Lock = new object();
        static void Write(LogType type, string condition, string stackTrace)
        {
            lock (s_Lock)
            {
                Console.Out.WriteLine(type == LogType.Log ? condition : type + ": " + condition);
                if (type == LogType.Exception && !string.IsNullOrEmpty(stackTrace)) Console.Out.WriteLine(stackTrace);
            }
            Application.Raise(condition, stackTrace, type);
        }
        static bool Ours(string line) => line.Contains("at UnityEngine.Debug") || line.Contains("at UnityEngine.Logger.") || line.Contains("System.Reflection.")
            || line.Contains("InvokeStub_") || line.Contains("UnityEngine.StandIn.") || line.Contains("DMD<");
        static string Clean(string trace) => string.Join("\n", trace.Split('\n').Select(l => l.TrimEnd('\r')).Where(l => l.Length > 0 && !Ours(l)));
        public void LogFormat(LogType logType, Object context, string format, params object[] args)
        {
            string text;
            try { text = args == null || args.Length == 0 ? format : string.Format(format, args); } catch (FormatException) { text = format; }
            Write(logType, text ?? "", Clean(new StackTrace(1, false).ToString()));
        }
        public void LogException(Exception exception, Object context) =>
            Write(LogType.Exception, exception.GetType().Name + ": " + exception.Message, Clean(exception.StackTrace ?? ""));
    }

    public enum RuntimePlatform
    {
        OSXEditor = 0, OSXPlayer = 1, WindowsPlayer = 2, WindowsEditor = 7, IPhonePlayer = 8, Android = 11, LinuxPlayer = 13, LinuxEditor = 16,
        WebGLPlayer = 17, WSAPlayerX86 = 18, WSAPlayerX64 = 19, WSAPlayerARM = 20, PS4 = 25, XboxOne = 27, tvOS = 31, Switch = 32, Stadia = 34, PS5 = 44
    }

    public static class Application
    {
        public delegate void LogCallback(string condition, string stackTrace, LogType type);
        public static event LogCallback logMessageReceived;
        public static event LogCallback logMessageReceivedThreaded;
        public static event Action quitting;
        [ThreadStatic] static bool s_Raising;
        /// <summary>Raises logMessageReceivedThreaded then logMessageReceived, on the logging thread (a log from a handler is not raised again).</summary>
        internal static void Raise(string condition, string stackTrace, LogType type)
        {
            if (s_Raising) return;
            s_Raising = true;
            try
            {
                Invoke(logMessageReceivedThreaded, condition, stackTrace, type);
                Invoke(logMessageReceived, condition, stackTrace, type);
            }
            finally { s_Raising = false; }
        }
        static void Invoke(LogCallback h, string condition, string stackTrace, LogType type)
        {
            if (h == null) return;
            foreach (LogCallback d in h.GetInvocationList())
                try { d(condition, stackTrace, type); } catch (Exception e) { Console.Out.WriteLine("Exception in log callback: " + e); }
        }

        static string s_Persistent = Path.Combine(Path.GetTempPath(), "UnityStandIn", "persistent");
        /// <summary>The host may set it; the folder is made when read.</summary>
        public static string persistentDataPath { get { Directory.CreateDirectory(s_Persistent); return s_Persistent; } set => s_Persistent = value; }
        /// <summary>
        /// Always true here, whereas Unity gives false in the Editor outside Play mode.
        /// </summary>
        public static bool isPlaying => true;
        public static bool isFocused { get; internal set; } = true;
        /// <summary>
        /// These three are fixed values here. Unity reports the project's version, the running
        /// engine's version and the platform the program actually runs on.
        /// </summary>
        public static string version => "1.0";
        public static string unityVersion => "2019.4.40f1";
        public static RuntimePlatform platform => RuntimePlatform.WindowsPlayer;
        public static void OpenURL(string url) => StandIn.OpenedUrls.Add(url);
        /// <summary>Calls OnApplicationQuit on the behaviours and raises quitting; StandIn.QuitRequested tells the host.</summary>
        public static void Quit() => Quit(0);
        public static void Quit(int exitCode)
        {
            foreach (var b in Object.FindObjectsOfType<MonoBehaviour>(true)) StandIn.Call(b, "OnApplicationQuit");
            StandIn.QuitRequested = true;
            if (quitting != null) foreach (Action a in quitting.GetInvocationList()) try { a(); } catch (Exception e) { Debug.LogException(e); }
        }
    }

    public enum IMECompositionMode { Auto, On, Off }

    public enum KeyCode
    {
        None = 0, Backspace = 8, Delete = 127, Tab = 9, Clear = 12, Return = 13, Pause = 19, Escape = 27, Space = 32, Keypad0 = 256, Keypad1 = 257,
        Keypad2 = 258, Keypad3 = 259, Keypad4 = 260, Keypad5 = 261, Keypad6 = 262, Keypad7 = 263, Keypad8 = 264, Keypad9 = 265, KeypadPeriod = 266,
        KeypadDivide = 267, KeypadMultiply = 268, KeypadMinus = 269, KeypadPlus = 270, KeypadEnter = 271, KeypadEquals = 272, UpArrow = 273,
        DownArrow = 274, RightArrow = 275, LeftArrow = 276, Insert = 277, Home = 278, End = 279, PageUp = 280, PageDown = 281, F1 = 282, F2 = 283,
        F3 = 284, F4 = 285, F5 = 286, F6 = 287, F7 = 288, F8 = 289, F9 = 290, F10 = 291, F11 = 292, F12 = 293, F13 = 294, F14 = 295, F15 = 296,
        Alpha0 = 48, Alpha1 = 49, Alpha2 = 50, Alpha3 = 51, Alpha4 = 52, Alpha5 = 53, Alpha6 = 54, Alpha7 = 55, Alpha8 = 56, Alpha9 = 57, Exclaim = 33,
        DoubleQuote = 34, Hash = 35, Dollar = 36, Percent = 37, Ampersand = 38, Quote = 39, LeftParen = 40, RightParen = 41, Asterisk = 42, Plus = 43,
        Comma = 44, Minus = 45, Period = 46, Slash = 47, Colon = 58, Semicolon = 59, Less = 60, Equals = 61, Greater = 62, Question = 63, At = 64,
        LeftBracket = 91, Backslash = 92, RightBracket = 93, Caret = 94, Underscore = 95, BackQuote = 96, A = 97, B = 98, C = 99, D = 100, E = 101,
        F = 102, G = 103, H = 104, I = 105, J = 106, K = 107, L = 108, M = 109, N = 110, O = 111, P = 112, Q = 113, R = 114, S = 115, T = 116, U = 117,
        V = 118, W = 119, X = 120, Y = 121, Z = 122, LeftCurlyBracket = 123, Pipe = 124, RightCurlyBracket = 125, Tilde = 126, Numlock = 300,
        CapsLock = 301, ScrollLock = 302, RightShift = 303, LeftShift = 304, RightControl = 305, LeftControl = 306, RightAlt = 307, LeftAlt = 308,
        RightMeta = 309, RightCommand = 309, RightApple = 309, LeftMeta = 310, LeftCommand = 310, LeftApple = 310, LeftWindows = 311,
        RightWindows = 312, AltGr = 313, Help = 315, Print = 316, SysReq = 317, Break = 318, Menu = 319, Mouse0 = 323, Mouse1 = 324, Mouse2 = 325,
        Mouse3 = 326, Mouse4 = 327, Mouse5 = 328, Mouse6 = 329, JoystickButton0 = 330, JoystickButton1 = 331, JoystickButton2 = 332,
        JoystickButton3 = 333, JoystickButton4 = 334, JoystickButton5 = 335, JoystickButton6 = 336, JoystickButton7 = 337, JoystickButton8 = 338,
        JoystickButton9 = 339, JoystickButton10 = 340, JoystickButton11 = 341, JoystickButton12 = 342, JoystickButton13 = 343, JoystickButton14 = 344,
        JoystickButton15 = 345, JoystickButton16 = 346, JoystickButton17 = 347, JoystickButton18 = 348, JoystickButton19 = 349, Joystick1Button0 = 350,
        Joystick1Button1 = 351, Joystick1Button2 = 352, Joystick1Button3 = 353, Joystick1Button4 = 354, Joystick1Button5 = 355, Joystick1Button6 = 356,
        Joystick1Button7 = 357, Joystick1Button8 = 358, Joystick1Button9 = 359, Joystick1Button10 = 360, Joystick1Button11 = 361,
        Joystick1Button12 = 362, Joystick1Button13 = 363, Joystick1Button14 = 364, Joystick1Button15 = 365, Joystick1Button16 = 366,
        Joystick1Button17 = 367, Joystick1Button18 = 368, Joystick1Button19 = 369, Joystick2Button0 = 370, Joystick2Button1 = 371,
        Joystick2Button2 = 372, Joystick2Button3 = 373, Joystick2Button4 = 374, Joystick2Button5 = 375, Joystick2Button6 = 376, Joystick2Button7 = 377,
        Joystick2Button8 = 378, Joystick2Button9 = 379, Joystick2Button10 = 380, Joystick2Button11 = 381, Joystick2Button12 = 382,
        Joystick2Button13 = 383, Joystick2Button14 = 384, Joystick2Button15 = 385, Joystick2Button16 = 386, Joystick2Button17 = 387,
        Joystick2Button18 = 388, Joystick2Button19 = 389, Joystick3Button0 = 390, Joystick3Button1 = 391, Joystick3Button2 = 392,
        Joystick3Button3 = 393, Joystick3Button4 = 394, Joystick3Button5 = 395, Joystick3Button6 = 396, Joystick3Button7 = 397, Joystick3Button8 = 398,
        Joystick3Button9 = 399, Joystick3Button10 = 400, Joystick3Button11 = 401, Joystick3Button12 = 402, Joystick3Button13 = 403,
        Joystick3Button14 = 404, Joystick3Button15 = 405, Joystick3Button16 = 406, Joystick3Button17 = 407, Joystick3Button18 = 408,
        Joystick3Button19 = 409, Joystick4Button0 = 410, Joystick4Button1 = 411, Joystick4Button2 = 412, Joystick4Button3 = 413,
        Joystick4Button4 = 414, Joystick4Button5 = 415, Joystick4Button6 = 416, Joystick4Button7 = 417, Joystick4Button8 = 418, Joystick4Button9 = 419,
        Joystick4Button10 = 420, Joystick4Button11 = 421, Joystick4Button12 = 422, Joystick4Button13 = 423, Joystick4Button14 = 424,
        Joystick4Button15 = 425, Joystick4Button16 = 426, Joystick4Button17 = 427, Joystick4Button18 = 428, Joystick4Button19 = 429,
        Joystick5Button0 = 430, Joystick5Button1 = 431, Joystick5Button2 = 432, Joystick5Button3 = 433, Joystick5Button4 = 434, Joystick5Button5 = 435,
        Joystick5Button6 = 436, Joystick5Button7 = 437, Joystick5Button8 = 438, Joystick5Button9 = 439, Joystick5Button10 = 440,
        Joystick5Button11 = 441, Joystick5Button12 = 442, Joystick5Button13 = 443, Joystick5Button14 = 444, Joystick5Button15 = 445,
        Joystick5Button16 = 446, Joystick5Button17 = 447, Joystick5Button18 = 448, Joystick5Button19 = 449, Joystick6Button0 = 450,
        Joystick6Button1 = 451, Joystick6Button2 = 452, Joystick6Button3 = 453, Joystick6Button4 = 454, Joystick6Button5 = 455, Joystick6Button6 = 456,
        Joystick6Button7 = 457, Joystick6Button8 = 458, Joystick6Button9 = 459, Joystick6Button10 = 460, Joystick6Button11 = 461,
        Joystick6Button12 = 462, Joystick6Button13 = 463, Joystick6Button14 = 464, Joystick6Button15 = 465, Joystick6Button16 = 466,
        Joystick6Button17 = 467, Joystick6Button18 = 468, Joystick6Button19 = 469, Joystick7Button0 = 470, Joystick7Button1 = 471,
        Joystick7Button2 = 472, Joystick7Button3 = 473, Joystick7Button4 = 474, Joystick7Button5 = 475, Joystick7Button6 = 476, Joystick7Button7 = 477,
        Joystick7Button8 = 478, Joystick7Button9 = 479, Joystick7Button10 = 480, Joystick7Button11 = 481, Joystick7Button12 = 482,
        Joystick7Button13 = 483, Joystick7Button14 = 484, Joystick7Button15 = 485, Joystick7Button16 = 486, Joystick7Button17 = 487,
        Joystick7Button18 = 488, Joystick7Button19 = 489, Joystick8Button0 = 490, Joystick8Button1 = 491, Joystick8Button2 = 492,
        Joystick8Button3 = 493, Joystick8Button4 = 494, Joystick8Button5 = 495, Joystick8Button6 = 496, Joystick8Button7 = 497, Joystick8Button8 = 498,
        Joystick8Button9 = 499, Joystick8Button10 = 500, Joystick8Button11 = 501, Joystick8Button12 = 502, Joystick8Button13 = 503,
        Joystick8Button14 = 504, Joystick8Button15 = 505, Joystick8Button16 = 506, Joystick8Button17 = 507, Joystick8Button18 = 508,
        Joystick8Button19 = 509
    }

    public static class Input
    {
        static readonly HashSet<KeyCode> s_Held = new HashSet<KeyCode>(), s_PendingDown = new HashSet<KeyCode>(), s_PendingUp = new HashSet<KeyCode>(),
            s_Down = new HashSet<KeyCode>(), s_Up = new HashSet<KeyCode>();
        internal static Vector3 s_MousePosition, s_LastMouse;
        internal static Vector2 s_PendingScroll, s_Scroll;
        static Vector3 s_MouseDelta;

        internal static void Press(KeyCode k, bool edge) { s_Held.Add(k); if (edge) s_PendingDown.Add(k); s_PendingUp.Remove(k); }
        internal static void Release(KeyCode k) { if (s_Held.Remove(k)) s_PendingUp.Add(k); }
        internal static void BeginFrame()
        {
            s_Down.Clear(); s_Down.UnionWith(s_PendingDown); s_PendingDown.Clear();
            s_Up.Clear(); s_Up.UnionWith(s_PendingUp); s_PendingUp.Clear();
            s_Scroll = s_PendingScroll; s_PendingScroll = Vector2.zero;
            s_MouseDelta = s_MousePosition - s_LastMouse; s_LastMouse = s_MousePosition;
        }
        internal static void EndFrame() { s_Down.Clear(); s_Up.Clear(); s_Scroll = Vector2.zero; s_MouseDelta = Vector3.zero; }
        internal static void Reset()
        {
            s_Held.Clear(); s_PendingDown.Clear(); s_PendingUp.Clear(); EndFrame();
            s_MousePosition = s_LastMouse = Vector3.zero; s_PendingScroll = Vector2.zero;
            imeCompositionMode = IMECompositionMode.Auto; compositionString = "";
        }

        public static bool GetKey(KeyCode key) => s_Held.Contains(key) || s_Down.Contains(key);
        public static bool GetKeyDown(KeyCode key) => s_Down.Contains(key);
        public static bool GetKeyUp(KeyCode key) => s_Up.Contains(key);
        public static bool GetMouseButton(int button) => GetKey(KeyCode.Mouse0 + button);
        public static bool GetMouseButtonDown(int button) => GetKeyDown(KeyCode.Mouse0 + button);
        public static bool GetMouseButtonUp(int button) => GetKeyUp(KeyCode.Mouse0 + button);
        public static bool anyKeyDown => s_Down.Count > 0;
        public static Vector3 mousePosition => s_MousePosition;
        public static IMECompositionMode imeCompositionMode { get; set; }
        /// <summary>
        /// Always false here, while Unity gives true when the user has an IME keyboard active.
        /// </summary>
        public static bool imeIsSelected => false;
        public static string compositionString { get; set; } = "";
        public static Vector2 compositionCursorPos { get; set; }

        /// <summary>
        /// Axes here come from a fixed list rather than the project's Input Manager settings.
        /// Keyboard axes jump straight to -1, 0 or 1 instead of easing with Unity's gravity and
        /// sensitivity, so GetAxis and GetAxisRaw always give the same value in this stub.
        /// </summary>
        public static float GetAxis(string axisName)
        {
            switch (axisName)
            {
                case "Horizontal": return (GetKey(KeyCode.RightArrow) || GetKey(KeyCode.D) ? 1f : 0f) - (GetKey(KeyCode.LeftArrow) || GetKey(KeyCode.A) ? 1f : 0f);
                case "Vertical": return (GetKey(KeyCode.UpArrow) || GetKey(KeyCode.W) ? 1f : 0f) - (GetKey(KeyCode.DownArrow) || GetKey(KeyCode.S) ? 1f : 0f);
                case "Mouse X": return s_MouseDelta.x * 0.1f;
                case "Mouse Y": return s_MouseDelta.y * 0.1f;
                case "Mouse ScrollWheel": return s_Scroll.y * 0.1f;
                case "Fire1": return GetKey(KeyCode.Mouse0) || GetKey(KeyCode.LeftControl) ? 1f : 0f;
                case "Fire2": return GetKey(KeyCode.Mouse1) || GetKey(KeyCode.LeftAlt) ? 1f : 0f;
                case "Fire3": return GetKey(KeyCode.Mouse2) || GetKey(KeyCode.LeftShift) ? 1f : 0f;
                case "Jump": case "Submit": return GetKey(KeyCode.Space) || (axisName == "Submit" && GetKey(KeyCode.Return)) ? 1f : 0f;
                case "Cancel": return GetKey(KeyCode.Escape) ? 1f : 0f;
            }
            throw new ArgumentException("Input Axis " + axisName + " is not setup.\n To change the input settings use: Edit -> Settings -> Input");
        }
        public static float GetAxisRaw(string axisName) => GetAxis(axisName);
        public static bool GetButtonDown(string buttonName) => ButtonKeys(buttonName).Any(GetKeyDown);
        static KeyCode[] ButtonKeys(string b)
        {
            switch (b)
            {
                case "Fire1": return new[] { KeyCode.Mouse0, KeyCode.LeftControl };
                case "Fire2": return new[] { KeyCode.Mouse1, KeyCode.LeftAlt };
                case "Fire3": return new[] { KeyCode.Mouse2, KeyCode.LeftShift };
                case "Jump": return new[] { KeyCode.Space };
                case "Submit": return new[] { KeyCode.Return, KeyCode.Space };
                case "Cancel": return new[] { KeyCode.Escape };
            }
            GetAxis(b);
            return new KeyCode[0];
        }
    }

    public enum CursorLockMode { None, Locked, Confined }
    public static class Cursor
    {
        public static bool visible { get; set; } = true;
        public static CursorLockMode lockState { get; set; }
    }

    public enum FullScreenMode { ExclusiveFullScreen = 0, FullScreenWindow = 1, MaximizedWindow = 2, Windowed = 3 }

    public struct Resolution
    {
        public int width { get; set; }
        public int height { get; set; }
        public int refreshRate { get; set; }
        public override string ToString() => width + " x " + height + " @ " + refreshRate + "Hz";
    }

    public static class Screen
    {
        /// <summary>
        /// Width and height can be set here and start at fixed defaults. In Unity they are
        /// read-only and give the window's current size.
        /// </summary>
        public static int width { get; set; } = 1920;
        public static int height { get; set; } = 1080;
        public static FullScreenMode fullScreenMode { get; set; } = FullScreenMode.FullScreenWindow;
        /// <summary>
        /// A fixed list of three modes; Unity lists the modes the monitor actually supports.
        /// </summary>
        public static Resolution[] resolutions => new[] { new Resolution { width = 1280, height = 720, refreshRate = 60 }, new Resolution { width = 1920, height = 1080, refreshRate = 60 }, new Resolution { width = 2560, height = 1440, refreshRate = 60 } };
    }

    /// <summary>Keeps its values in memory.</summary>
    public static class PlayerPrefs
    {
        static readonly Dictionary<string, object> s_Values = new Dictionary<string, object>();
        public static void SetInt(string key, int value) { lock (s_Values) s_Values[key] = value; }
        public static void SetFloat(string key, float value) { lock (s_Values) s_Values[key] = value; }
        public static void SetString(string key, string value) { lock (s_Values) s_Values[key] = value; }
        public static int GetInt(string key, int defaultValue) { lock (s_Values) return s_Values.TryGetValue(key, out var v) && v is int i ? i : defaultValue; }
        public static float GetFloat(string key, float defaultValue) { lock (s_Values) return s_Values.TryGetValue(key, out var v) && v is float f ? f : defaultValue; }
        public static string GetString(string key) => GetString(key, "");
        public static string GetString(string key, string defaultValue) { lock (s_Values) return s_Values.TryGetValue(key, out var v) && v is string s ? s : defaultValue; }
        public static bool HasKey(string key) { lock (s_Values) return s_Values.ContainsKey(key); }
        /// <summary>
        /// Does nothing here, while Unity writes the values to disk, so in this stub nothing
        /// survives the process.
        /// </summary>
        public static void Save() { }
    }

    public static class SystemInfo
    {
        public static string operatingSystem => Environment.OSVersion.ToString();
        public static string processorType => Environment.GetEnvironmentVariable("PROCESSOR_IDENTIFIER") ?? System.Runtime.InteropServices.RuntimeInformation.ProcessArchitecture.ToString();
        /// <summary>
        /// Unity reports the machine's physical memory in megabytes. Here the figure comes from the
        /// garbage collector's available-memory value, which a process or container memory limit
        /// can lower.
        /// </summary>
        public static int systemMemorySize => (int)(GC.GetGCMemoryInfo().TotalAvailableMemoryBytes / (1024 * 1024));
        /// <summary>
        /// Always this text here, while Unity gives the graphics card's name.
        /// </summary>
        public static string graphicsDeviceName => "Null Device";
    }

    public static class QualitySettings
    {
        /// <summary>
        /// Settable here, while in Unity activeColorSpace is read-only and follows the project's
        /// Player settings.
        /// </summary>
        public static ColorSpace activeColorSpace { get; set; } = ColorSpace.Linear;
        public static bool softParticles { get; set; } = true;
    }

    // ---- attributes ----
    [AttributeUsage(AttributeTargets.Field)] public sealed class SerializeField : Attribute { }
    [AttributeUsage(AttributeTargets.Field)] public sealed class HideInInspector : Attribute { }
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true, Inherited = true)]
    public sealed class RequireComponent : Attribute
    {
        public Type m_Type0, m_Type1, m_Type2;
        public RequireComponent(Type requiredComponent) { m_Type0 = requiredComponent; }
        public RequireComponent(Type requiredComponent, Type requiredComponent2) { m_Type0 = requiredComponent; m_Type1 = requiredComponent2; }
        public RequireComponent(Type requiredComponent, Type requiredComponent2, Type requiredComponent3) { m_Type0 = requiredComponent; m_Type1 = requiredComponent2; m_Type2 = requiredComponent3; }
    }
    [AttributeUsage(AttributeTargets.Class, Inherited = false)] public sealed class DisallowMultipleComponent : Attribute { }
    [AttributeUsage(AttributeTargets.Class)] public class DefaultExecutionOrder : Attribute { public DefaultExecutionOrder(int order) { this.order = order; } public int order { get; } }
}

namespace UnityEngine.Serialization
{
    [AttributeUsage(AttributeTargets.Field, AllowMultiple = true)]
    public class FormerlySerializedAsAttribute : Attribute { public FormerlySerializedAsAttribute(string oldName) { this.oldName = oldName; } public string oldName { get; } }
}

namespace UnityEngine.Profiling
{
    public static class Profiler
    {
        /// <summary>
        /// Unity counts the engine's native allocations, but here only the managed heap size
        /// reported by the garbage collector is given.
        /// </summary>
        public static long GetTotalAllocatedMemoryLong() => GC.GetTotalMemory(false);
        /// <summary>
        /// Unity gives the memory the engine itself reserved, but here it is the whole process's
        /// working set.
        /// </summary>
        public static long GetTotalReservedMemoryLong() => Process.GetCurrentProcess().WorkingSet64;
    }
}

namespace UnityEngine.SocialPlatforms
{
    public interface ISocialPlatform { }
}
