// Stand-in for the Unity engine (UnityEngine): IMGUI (GUI, GUILayout, GUIStyle, GUIContent, GUISkin, GUIUtility, Event). Calls lay out and draw nothing and return their input value; a button returns true once when the host pressed its label (StandIn.PressGuiButton).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum EventType
    {
        MouseDown = 0, MouseUp = 1, MouseMove = 2, MouseDrag = 3, KeyDown = 4, KeyUp = 5, ScrollWheel = 6, Repaint = 7, Layout = 8,
        DragUpdated = 9, DragPerform = 10, Ignore = 11, Used = 12, ValidateCommand = 13, ExecuteCommand = 14, DragExited = 15,
        ContextClick = 16, MouseEnterWindow = 20, MouseLeaveWindow = 21
    }

    [Flags]
    public enum EventModifiers { None = 0, Shift = 1, Control = 2, Alt = 4, Command = 8, Numeric = 16, CapsLock = 32, FunctionKey = 64 }

    public enum ScaleMode { StretchToFill, ScaleAndCrop, ScaleToFit }
    public enum FontStyle { Normal, Bold, Italic, BoldAndItalic }
    public enum TextAnchor { UpperLeft, UpperCenter, UpperRight, MiddleLeft, MiddleCenter, MiddleRight, LowerLeft, LowerCenter, LowerRight }
    public enum TextAlignment { Left, Center, Right }
    public enum TextClipping { Overflow, Clip }
    public enum HorizontalWrapMode { Wrap, Overflow }
    public enum VerticalWrapMode { Truncate, Overflow }

    /// <summary>An IMGUI event. Outside the OnGUI passes that the frame loop runs (StandIn.RunGuiPass), current is a new Repaint event, never null.</summary>
    public sealed class Event
    {
        static Event s_Current;
        public static Event current
        {
            // Each read outside a pass makes a fresh Event, so a Use() on it is gone at the next
            // read; Unity gives null here instead.
            get => s_Current ?? new Event { type = EventType.Repaint };
            set => s_Current = value;
        }

        public EventType type { get; set; }
        /// <summary>
        /// Follows type, so after Use() it reads Used; Unity's rawType keeps the original type and
        /// ignores Used and Ignore.
        /// </summary>
        public EventType rawType => type;
        public KeyCode keyCode { get; set; }
        public Vector2 mousePosition { get; set; }
        public int button { get; set; }
        public EventModifiers modifiers { get; set; }
        public bool shift { get => Has(EventModifiers.Shift); set => Set(EventModifiers.Shift, value); }

        bool Has(EventModifiers m) => (modifiers & m) != 0;
        void Set(EventModifiers m, bool on) => modifiers = on ? modifiers | m : modifiers & ~m;

        /// <summary>Marks the event used, as Unity does.</summary>
        public void Use() => type = EventType.Used;
    }

    [Serializable]
    public class GUIContent
    {
        public static GUIContent none => new GUIContent("");
        public string text { get; set; } = "";
        public Texture image { get; set; }
        public string tooltip { get; set; } = "";

        public GUIContent(string text) { this.text = text; }
        public GUIContent(string text, string tooltip) { this.text = text; this.tooltip = tooltip; }
    }

    [Serializable]
    public sealed class GUIStyleState
    {
        public Texture2D background { get; set; }
        public Color textColor { get; set; } = Color.black;
        internal GUIStyleState Copy() => new GUIStyleState { background = background, textColor = textColor };
    }

    /// <summary>Keeps what is set; CalcSize/CalcHeight are plain estimates from the font size (half an em a character).</summary>
    [Serializable]
    public sealed class GUIStyle
    {
        public static GUIStyle none => new GUIStyle();

        public GUIStyle() { }
        public GUIStyle(GUIStyle other)
        {
            if (other == null) return;
            name = other.name; font = other.font; fontSize = other.fontSize; fontStyle = other.fontStyle; alignment = other.alignment;
            wordWrap = other.wordWrap; richText = other.richText; clipping = other.clipping;
            fixedWidth = other.fixedWidth; fixedHeight = other.fixedHeight;
            normal = other.normal.Copy(); hover = other.hover.Copy(); active = other.active.Copy(); focused = other.focused.Copy();
            margin = Copy(other.margin); padding = Copy(other.padding);
        }
        static RectOffset Copy(RectOffset o) => new RectOffset(o.left, o.right, o.top, o.bottom);

        public string name { get; set; } = "";
        public Font font { get; set; }
        public int fontSize { get; set; }
        public FontStyle fontStyle { get; set; }
        public TextAnchor alignment { get; set; }
        public bool wordWrap { get; set; }
        public bool richText { get; set; } = true;
        public TextClipping clipping { get; set; }
        public float fixedWidth { get; set; }
        public float fixedHeight { get; set; }
        public GUIStyleState normal { get; set; } = new GUIStyleState();
        public GUIStyleState hover { get; set; } = new GUIStyleState();
        public GUIStyleState active { get; set; } = new GUIStyleState();
        public GUIStyleState focused { get; set; } = new GUIStyleState();
        public RectOffset margin { get; set; } = new RectOffset();
        public RectOffset padding { get; set; } = new RectOffset();
        public float lineHeight => Size * 1.15f;

        float Size => fontSize > 0 ? fontSize : font != null && font.fontSize > 0 ? font.fontSize : 13f;

        public Vector2 CalcSize(GUIContent content)
        {
            string t = content?.text ?? "";
            int lines = 1, longest = 0, run = 0;
            foreach (char c in t)
            {
                if (c == '\n') { lines++; run = 0; continue; }
                if (++run > longest) longest = run;
            }
            float w = fixedWidth > 0 ? fixedWidth : longest * Size * 0.5f + padding.horizontal;
            float h = fixedHeight > 0 ? fixedHeight : lines * lineHeight + padding.vertical;
            return new Vector2(w, h);
        }

        public float CalcHeight(GUIContent content, float width)
        {
            if (fixedHeight > 0) return fixedHeight;
            string t = content?.text ?? "";
            float perLine = Mathf.Max(1f, (width - padding.horizontal) / (Size * 0.5f));
            int lines = 0;
            foreach (string line in t.Split('\n'))
                lines += wordWrap ? Mathf.Max(1, Mathf.CeilToInt(line.Length / perLine)) : 1;
            return lines * lineHeight + padding.vertical;
        }

    }

    [Serializable]
    public sealed class GUISkin : ScriptableObject
    {
        public GUIStyle box { get; set; } = Named("box");
        public GUIStyle label { get; set; } = Named("label");
        public GUIStyle textField { get; set; } = Named("textfield");
        public GUIStyle button { get; set; } = Named("button");
        public GUIStyle toggle { get; set; } = Named("toggle");

        /// <summary>Unity's built-in skin in outline: light text, labels wrap, boxes and buttons centre.</summary>
        static GUIStyle Named(string n) => new GUIStyle
        {
            name = n, normal = { textColor = Color.white }, padding = new RectOffset(4, 4, 2, 2), wordWrap = n == "label",
            alignment = n == "box" || n == "button" ? TextAnchor.MiddleCenter : TextAnchor.UpperLeft
        };
    }

    /// <summary>Settles IMGUI options; GUILayout gives no layout, only the sizes asked for.</summary>
    public sealed class GUILayoutOption
    {
        internal readonly int kind; internal readonly float value;
        internal GUILayoutOption(int kind, float value) { this.kind = kind; this.value = value; }
    }

    public static class GUI
    {
        public delegate void WindowFunction(int id);

        static GUISkin s_Builtin, s_Skin;
        static string focused = "";
        public static Color color { get; set; } = Color.white;
        public static Color backgroundColor { get; set; } = Color.white;
        public static Color contentColor { get; set; } = Color.white;
        public static bool enabled { get; set; } = true;
        public static bool changed { get; set; }
        public static int depth { get; set; }
        public static Matrix4x4 matrix { get; set; } = Matrix4x4.identity;
        public static GUISkin skin
        {
            get => s_Skin ?? (s_Skin = Builtin);
            set => s_Skin = value ?? Builtin;
        }

        static GUISkin Builtin => s_Builtin != null ? s_Builtin : (s_Builtin = ScriptableObject.CreateInstance<GUISkin>());

        /// <summary>Unity's state at the start of an OnGUI event.</summary>
        internal static void ResetState()
        {
            color = backgroundColor = contentColor = Color.white;
            enabled = true; changed = false; matrix = Matrix4x4.identity; s_Skin = Builtin;
        }

        static bool Press(string label) => enabled && StandIn.TakeGuiPress(label);

        public static void Label(Rect position, string text, GUIStyle style) { }

        public static void Box(Rect position, string text) { }
        public static void Box(Rect position, string text, GUIStyle style) { }
        public static void Box(Rect position, GUIContent content, GUIStyle style) { }

        public static bool Button(Rect position, string text) => Press(text);
        public static bool Button(Rect position, string text, GUIStyle style) => Press(text);
        public static bool Button(Rect position, GUIContent content, GUIStyle style) => Press(content?.text);

        public static bool Toggle(Rect position, bool value, string text) => Press(text) ? !value : value;
        public static bool Toggle(Rect position, bool value, GUIContent content) => Press(content?.text) ? !value : value;
        public static bool Toggle(Rect position, bool value, string text, GUIStyle style) => Press(text) ? !value : value;

        /// <summary>
        /// Returns the index of the first label with a pending press, so if presses are queued for
        /// two of its labels in one pass, the lower index wins; with none, the old selection stays.
        /// </summary>
        internal static int Pick(int selected, string[] texts)
        {
            if (texts != null)
                for (int i = 0; i < texts.Length; i++)
                    if (Press(texts[i])) return i;
            return selected;
        }

        public static string TextField(Rect position, string text, GUIStyle style) => text;
        public static string TextField(Rect position, string text, int maxLength, GUIStyle style) => Clip(text, maxLength);
        internal static string Clip(string t, int max) => t != null && max > 0 && t.Length > max ? t.Substring(0, max) : t;

        public static float HorizontalSlider(Rect position, float value, float leftValue, float rightValue) => value;

        public static void DrawTexture(Rect position, Texture image) { }
        public static void DrawTexture(Rect position, Texture image, ScaleMode scaleMode) { }
        public static void DrawTextureWithTexCoords(Rect position, Texture image, Rect texCoords) { }

        public static void BeginGroup(Rect position) { }
        public static void EndGroup() { }

        public static Vector2 BeginScrollView(Rect position, Vector2 scrollPosition, Rect viewRect) => scrollPosition;
        public static void EndScrollView() { }

        /// <summary>Runs the window's function once with its id and returns the rect unchanged.</summary>
        public static Rect Window(int id, Rect clientRect, WindowFunction func, string text) { func?.Invoke(id); return clientRect; }
        public static void DragWindow(Rect position) { }

        /// <summary>
        /// The name is dropped, so focus is tied to no control. GetNameOfFocusedControl just
        /// returns the last name passed to FocusControl, while in Unity it follows which named
        /// control holds keyboard focus.
        /// </summary>
        public static void SetNextControlName(string name) { }
        /// <summary>Focus is kept by name only.</summary>
        public static void FocusControl(string name) => focused = name ?? "";
        public static string GetNameOfFocusedControl() => focused;
    }

    public static class GUILayout
    {
        public static GUILayoutOption Width(float width) => new GUILayoutOption(0, width);
        public static GUILayoutOption Height(float height) => new GUILayoutOption(1, height);
        public static GUILayoutOption ExpandWidth(bool expand) => new GUILayoutOption(2, expand ? 1 : 0);

        public static void Label(string text, GUIStyle style, params GUILayoutOption[] options) { }

        /// <summary>
        /// Style and options are ignored and the rect is empty, so only the text decides whether a
        /// press is taken, unlike Unity, where the button gets a laid-out rect.
        /// </summary>
        public static bool Button(string text, params GUILayoutOption[] options) => GUI.Button(default, text);
        public static bool Button(string text, GUIStyle style, params GUILayoutOption[] options) => GUI.Button(default, text);

        public static int Toolbar(int selected, string[] texts, params GUILayoutOption[] options) => GUI.Pick(selected, texts);

        public static string TextField(string text, int maxLength, GUIStyle style, params GUILayoutOption[] options) => GUI.Clip(text, maxLength);

        public static float HorizontalSlider(float value, float leftValue, float rightValue, GUIStyle slider, GUIStyle thumb, params GUILayoutOption[] options) => value;

        public static void Space(float pixels) { }

        public static void BeginHorizontal(params GUILayoutOption[] options) { }
        public static void EndHorizontal() { }
        public static void BeginArea(Rect screenRect) { }
        public static void EndArea() { }

        public static Vector2 BeginScrollView(Vector2 scrollPosition, params GUILayoutOption[] options) => scrollPosition;
        public static Vector2 BeginScrollView(Vector2 scrollPosition, bool alwaysShowHorizontal, bool alwaysShowVertical, params GUILayoutOption[] options) => scrollPosition;
        public static void EndScrollView() { }
    }

    public sealed class GUILayoutUtility
    {
        /// <summary>No layout: a rect at the origin, of the size asked for (Width/Height options win).</summary>
        static Rect Make(float w, float h, GUILayoutOption[] options)
        {
            if (options != null)
                foreach (GUILayoutOption o in options)
                {
                    if (o.kind == 0) w = o.value;
                    else if (o.kind == 1) h = o.value;
                }
            return new Rect(0f, 0f, w, h);
        }

        public static Rect GetRect(float width, float height, params GUILayoutOption[] options) => Make(width, height, options);
    }

    public class GUIUtility
    {
        /// <summary>
        /// A plain stored number linked to nothing: setting it moves no focus, unlike Unity, where
        /// it is the id of the control with keyboard focus.
        /// </summary>
        public static int keyboardControl { get; set; }
        /// <summary>The clipboard, kept in memory.</summary>
        public static string systemCopyBuffer { get; set; } = "";

        public static void RotateAroundPivot(float angle, Vector2 pivotPoint)
        {
            Vector3 p = new Vector3(pivotPoint.x, pivotPoint.y, 0f);
            // The pivot is used as given. Unity first maps it out of the current GUI group's
            // space, which makes no difference here because BeginGroup keeps no offset.
            GUI.matrix = Matrix4x4.TRS(p, Quaternion.Euler(0f, 0f, angle), Vector3.one) * Matrix4x4.TRS(-p, Quaternion.identity, Vector3.one) * GUI.matrix;
        }
    }

}
