using System;
using System.Collections.Generic;
using UnityEngine;

namespace GarneNo
{
    /// <summary>
    /// Controller support for the IMGUI panels, done entirely in the GUI rect layer.
    ///
    /// Each Repaint records the rects of the controls drawn through the
    /// wrappers below. Rects are recorded in ABSOLUTE window coordinates
    /// (local + scope offset), so the focus can move between controls in
    /// screen space. A press on the focused control is replayed on the
    /// next frame that draws it.
    ///
    /// Only enabled controls are recorded. BeginScroll/EndScroll and
    /// BeginGroup/EndGroup keep a stack of offsets and clips, so controls
    /// inside nested scroll views and groups record their true position.
    /// </summary>
    internal static class MC_Pad
    {
        /// <summary>
        /// A recorded control. Across frames it is matched by layer, area, label and local centre,
        /// within 3 px (see Same), never by list index.
        /// </summary>
        internal struct Ctl
        {
            public Rect Rect;    // absolute window coordinates
            public Rect Local;   // as given to the widget
            public string Label;
            /// <summary>
            /// Stamped from Layer(n). A control at layer 2 or above makes the screen modal.
            /// </summary>
            public int Layer;
            /// <summary>
            /// 1-based index into the same frame's area list, or 0 outside any recorded scroll
            /// view.
            /// </summary>
            public int Area;
            public bool Visible; // inside the clip of its Begin/End stack at the time
            public byte Kind;    // 0 button, 1 toggle, 2 slider, 3 text field
            /// <summary>
            /// Set by NextPrefer. When no focus is held, the first visible control with this flag
            /// takes it.
            /// </summary>
            public bool Prefer;
        }
        /// <summary>
        /// A scroll view recorded on Repaint. View is the absolute rect clipped by the enclosing
        /// scopes, and Content is the content rect as given.
        /// </summary>
        internal struct Area
        {
            public Rect View;
            public Rect Content;
            public int Layer;
            public Vector2 Off; // added to content coordinates to get absolute ones
        }
        /// <summary>
        /// When Act is set it runs directly and Ctl is -1. Otherwise Ctl indexes the control list
        /// built in the same frame.
        /// </summary>
        private struct BackEntry
        {
            public int Layer;
            public Action Act;
            public int Ctl;
        }
        /// <summary>
        /// Off is added to local rects to get absolute ones. Clip is absolute, and Area is the
        /// enclosing recorded scroll view.
        /// </summary>
        private struct Scope
        {
            public Vector2 Off;
            public Rect Clip;
            public int Area;
        }

        // One set of lists is built during the frame while the other holds
        // the previous frame's controls.
        private static List<Ctl> building = new List<Ctl>(256), done = new List<Ctl>(256);
        private static List<Area> areasB = new List<Area>(8), areasD = new List<Area>(8);
        private static List<BackEntry> backsB = new List<BackEntry>(8), backsD = new List<BackEntry>(8);
        private static readonly List<Ctl> NoCtls = new List<Ctl>();
        private static readonly List<Area> NoAreas = new List<Area>();
        private static readonly List<BackEntry> NoBacks = new List<BackEntry>();
        /// <summary>
        /// Starting at -100 makes the first frames stale, so the getters return the empty lists
        /// until something is recorded.
        /// </summary>
        private static int buildFrame = -100;
        /// <summary>
        /// More than 3 frames without a recording, e.g. the panel is closed. Navigation then sees
        /// no controls, areas or back entries.
        /// </summary>
        private static bool Stale { get { return Time.frameCount - buildFrame > 3; } }
        /// <summary>
        /// Before the first Touch of a frame, building still holds the last complete frame. After
        /// Touch it has been swapped into done. Example: frame 10 records into building. On frame
        /// 11 before any draw, Ctls returns building; after the first draw it returns done, which
        /// is the same frame-10 list.
        /// </summary>
        private static List<Ctl> Ctls { get { return Stale ? NoCtls : (buildFrame == Time.frameCount ? done : building); } }
        private static List<Area> Areas { get { return Stale ? NoAreas : (buildFrame == Time.frameCount ? areasD : areasB); } }
        private static List<BackEntry> Backs { get { return Stale ? NoBacks : (buildFrame == Time.frameCount ? backsD : backsB); } }

        // First touch this frame ends the previous frame's build and releases
        // it into the committed set. Swapping instead of clearing-and-copying
        // avoids steady-state allocation.
        private static void Touch()
        {
            int f = Time.frameCount;
            if (buildFrame == f)
            {
                return;
            }
            // After a gap, the list swapped into done comes from an old build and is emptied
            // below, so old controls are not revived.
            bool stale = f - buildFrame > 3;
            var c = done; done = building; building = c;
            var a = areasD; areasD = areasB; areasB = a;
            var b = backsD; backsD = backsB; backsB = b;
            // The list now in building is two frames old; clearing it keeps its capacity.
            building.Clear();
            areasB.Clear();
            backsB.Clear();
            if (stale)
            {
                done.Clear();
                areasD.Clear();
                backsD.Clear();
            }
            buildFrame = f;
        }
        private static readonly List<Scope> stack = new List<Scope>();
        private static Scope scope;
        private static int layer;
        /// <summary>
        /// One-shot flags consumed by the next recorded control. Begin resets them so they cannot
        /// carry into another OnGUI.
        /// </summary>
        private static bool nextBack, nextPrefer;
        /// <summary>
        /// Whether the most recently tracked control holds the focus. It is false outside Repaint.
        /// </summary>
        internal static bool LastFocused;
        /// <summary>
        /// -1, 0 or +1, set by Move and consumed by the focused slider's next draw.
        /// </summary>
        private static int sliderStep;
        internal static bool Nudging;
        /// <summary>
        /// ±1 for Left/Right and ±10 for Up/Down, consumed by the focused text field's next draw.
        /// </summary>
        private static int nudge; // +/- per step
        private static bool revPending;
        /// <summary>
        /// A reveal that has found no matching scroll view within 20 frames is dropped.
        /// </summary>
        private static int revFrame;
        private static Rect revView, revLocal;

        // ------------------------------------------------------------------
        // Frame orchestration. Called once per OnGUI by the panel.
        // ------------------------------------------------------------------

        /// <summary>Resets the scope state for this OnGUI. Call first.</summary>
        internal static void Begin()
        {
            stack.Clear();
            // A huge root clip, so every top-level control counts as visible.
            scope = new Scope { Off = Vector2.zero, Clip = new Rect(-100000f, -100000f, 200000f, 200000f), Area = 0 };
            layer = 0;
            nextBack = false;
            nextPrefer = false;
            LastFocused = false;
        }

        /// <summary>Layer stamped on the controls recorded from here on.</summary>
        internal static void Layer(int n)
        {
            layer = n;
        }

        /// <summary>
        /// The next recorded button is the screen's way out; Back presses it.
        /// </summary>
        internal static void NextIsBack()
        {
            nextBack = true;
        }

        internal static void NextPrefer()
        {
            nextPrefer = true;
        }

        /// <summary>
        /// An action the Back button invokes for the current layer, for
        /// screens without a back-like control.
        /// </summary>
        internal static void Back(Action act)
        {
            // Lists are built from Repaint only. Layout and input passes would otherwise add
            // duplicate entries in the same frame.
            if (Event.current == null || Event.current.type != EventType.Repaint)
            {
                return;
            }
            Touch();
            backsB.Add(new BackEntry { Layer = layer, Act = act, Ctl = -1 });
        }

        private static bool IsBackLabel(string label)
        {
            // Ordinal match. Buttons with these labels become back entries without NextIsBack.
            return label == "CLOSE" || label == "Close" || label == "CANCEL";
        }

        private static Rect Intersect(Rect a, Rect b)
        {
            float x0 = Mathf.Max(a.xMin, b.xMin);
            float y0 = Mathf.Max(a.yMin, b.yMin);
            float x1 = Mathf.Min(a.xMax, b.xMax);
            float y1 = Mathf.Min(a.yMax, b.yMax);
            // Disjoint rects give zero size, so nothing is contained in them and such controls
            // count as hidden.
            return new Rect(x0, y0, Mathf.Max(0f, x1 - x0), Mathf.Max(0f, y1 - y0));
        }

        private static bool Track(Rect local, string label, byte kind, out bool focused)
        {
            focused = false;
            LastFocused = false;
            // Only enabled controls are recorded, and only on Repaint: a
            // disabled control cannot be pressed and must not take the focus.
            var e = Event.current;
            // OnGUI runs several passes per frame. Recording only on Repaint gives each control
            // exactly one entry per frame.
            if (e == null || e.type != EventType.Repaint || !GUI.enabled)
            {
                nextBack = false;
                return false;
            }
            Touch();
            Rect abs = new Rect(local.position + scope.Off, local.size);
            var c = new Ctl
            {
                Rect = abs,
                Local = local,
                Label = label ?? "",
                Layer = layer,
                Area = scope.Area,
                Visible = scope.Clip.Contains(abs.center),
                Kind = kind,
                Prefer = nextPrefer
            };
            if (nextBack || IsBackLabel(label))
            {
                // building.Count is the index this control gets when it is added below.
                backsB.Add(new BackEntry { Layer = layer, Act = null, Ctl = building.Count });
            }
            nextBack = false;
            nextPrefer = false;
            building.Add(c);

            // Focus is matched by identity because list indices shift as controls appear or
            // vanish.
            focused = Showing && hasFocus && Same(c, fLayer, fLabel, fArea, fLocal);
            LastFocused = focused;
            if (focused)
            {
                DrawFrame(local, kind == 3 && Nudging);
            }

            // A pending press is replayed as a click on the Repaint of the matching control. If
            // that control is not drawn within 2 frames, the press is dropped.
            if (pPending)
            {
                if (Time.frameCount - pFrame > 2)
                {
                    pPending = false;
                }
                else if (Same(c, pLayer, pLabel, pArea, pLocal))
                {
                    pPending = false;
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// The local centre is compared, so scrolling, which moves only the absolute rect, keeps
        /// the match. Example: a control moved 2 px still matches, one moved 4 px does not.
        /// </summary>
        private static bool Same(Ctl c, int lay, string label, int area, Vector2 local)
        {
            return c.Layer == lay
                && c.Area == area
                && String.Equals(c.Label, label, StringComparison.Ordinal)
                && (c.Local.center - local).sqrMagnitude < 3f * 3f;
        }

        private static void DrawFrame(Rect r, bool edit)
        {
            var saved = GUI.color;
            // Alpha pulses between 0.64 and 1.0 at about 0.95 Hz (6 rad/s).
            float pulse = 0.82f + 0.18f * Mathf.Sin(Time.unscaledTime * 6f);
            var white = Texture2D.whiteTexture;
            // A translucent wash under the ring.
            GUI.color = new Color(1f, 1f, 1f, 0.14f);
            GUI.DrawTexture(r, white);

            // A black ring covering 5 to 3 px outside the control, then a coloured one covering 3
            // to 0 px, so they abut. The colour is cyan while a text field is being edited, yellow
            // otherwise.
            Ring(new Rect(r.x - 5f, r.y - 5f, r.width + 10f, r.height + 10f),
                2f, new Color(0f, 0f, 0f, 0.9f), white);
            Ring(new Rect(r.x - 3f, r.y - 3f, r.width + 6f, r.height + 6f),
                3f, edit ? new Color(0.4f, 0.9f, 1f, pulse) : new Color(1f, 0.93f, 0.4f, pulse), white);
            GUI.color = saved;
        }

        private static void Ring(Rect r, float t, Color c, Texture2D white)
        {
            GUI.color = c;
            GUI.DrawTexture(new Rect(r.x, r.y, r.width, t), white);
            GUI.DrawTexture(new Rect(r.x, r.yMax - t, r.width, t), white);
            // Side strips skip the top and bottom t, so translucent corners are not drawn twice.
            GUI.DrawTexture(new Rect(r.x, r.y + t, t, r.height - 2f * t), white);
            GUI.DrawTexture(new Rect(r.xMax - t, r.y + t, t, r.height - 2f * t), white);
        }

        // ------------------------------------------------------------------
        // Widget vocabulary. These wrap GUI.*, record the control and report
        // a pad press on it as if it had been clicked.
        // ------------------------------------------------------------------

        internal static bool Button(Rect r, string text, GUIStyle style)
        {
            // The widget is drawn first, so mouse input still works. A replayed pad press is
            // reported as a click.
            bool r2 = GUI.Button(r, text, style);
            bool f; return Track(r, text, 0, out f) | r2;
        }
        internal static bool Button(Rect r, string text)
        {
            bool r2 = GUI.Button(r, text);
            bool f; return Track(r, text, 0, out f) | r2;
        }
        internal static bool Button(Rect r, GUIContent content, GUIStyle style)
        {
            bool r2 = GUI.Button(r, content, style);
            bool f; return Track(r, content.text, 0, out f) | r2;
        }
        internal static bool Toggle(Rect r, bool value, string text, GUIStyle style)
        {
            bool r2 = GUI.Toggle(r, value, text, style);
            bool f;
            // A pad press on the toggle flips its value.
            return Track(r, text, 1, out f) ? !value : r2;
        }

        internal static float Slider(Rect r, float value, float min, float max)
        {
            float r2 = GUI.HorizontalSlider(r, value, min, max);
            bool focused; Track(r, "", 2, out focused);
            if (focused && sliderStep != 0)
            {
                // One step is 5% of the range, clamped, and overrides the widget's result for this
                // frame. Example: range 0..200, value 50, Right gives 60.
                r2 = Mathf.Clamp(value + sliderStep * (max - min) * 0.05f, min, max);
                sliderStep = 0;
            }
            return r2;
        }

        internal static string TextField(Rect r, string text, GUIStyle style)
        {
            string r2 = GUI.TextField(r, text, style);
            bool focused; Track(r, "", 3, out focused);
            // Only the focused field applies and clears the nudge, so other fields drawn in
            // between cannot consume it.
            if (focused && Nudging && nudge != 0)
            {
                string nd = Nudged(r2, nudge);
                if (nd != null)
                {
                    r2 = nd;
                }
            }
            if (focused)
            {
                nudge = 0;
            }
            return r2;
        }

        /// <summary>
        /// Steps a numeric field by a number of units of the digit below its
        /// leading one; a field with no decimal point stays an integer.
        /// Returns null when the text is not a number.
        /// </summary>
        private static string Nudged(string s, int steps)
        {
            float v;
            if (!float.TryParse(s, System.Globalization.NumberStyles.Float,
                                System.Globalization.CultureInfo.InvariantCulture, out v))
            {
                return null;
            }
            // Exponent notation is treated as a decimal value.
            bool whole = s.IndexOf('.') < 0 && s.IndexOf('e') < 0 && s.IndexOf('E') < 0;
            // The floor of 1 keeps whole fields stepping by at least 1. The floor of 0.001 lets a
            // decimal zero still step.
            float mag = Mathf.Floor(Mathf.Log10(Mathf.Max(Mathf.Abs(v), whole ? 1f : 0.001f)));
            float d = Mathf.Pow(10f, whole ? Mathf.Max(0f, mag - 1f) : mag - 1f);
            v += steps * d;
            return whole
                ? Mathf.Round(v).ToString("0", System.Globalization.CultureInfo.InvariantCulture)
                : ((float)Math.Round(v, 4)).ToString("0.####", System.Globalization.CultureInfo.InvariantCulture);
        }

        // ------------------------------------------------------------------
        // Clipping scopes. Each one pushes the enclosing offset and clip.
        // ------------------------------------------------------------------

        /// <summary>Wrap exactly like GUI.BeginScrollView.</summary>
        internal static Vector2 BeginScroll(Rect view, Vector2 scroll, Rect content)
        {
            // The absolute view rect is taken before the GUI call so Adjust can match it against
            // the view recorded last frame.
            Rect abs = new Rect(view.position + scope.Off, view.size);
            // A pending reveal or scroll takes effect this frame. The caller must keep the
            // returned scroll position or the change is lost.
            scroll = Adjust(abs, content, scroll);
            Vector2 r = GUI.BeginScrollView(view, scroll, content);
            // The enclosing scope is pushed here and restored by EndScroll, so every BeginScroll
            // needs a matching EndScroll.
            stack.Add(scope);
            int area = 0;
            var e = Event.current;
            if (e != null && e.type == EventType.Repaint)
            {
                Touch();
                areasB.Add(new Area
                {
                    View = Intersect(abs, scope.Clip),
                    Content = content,
                    Layer = layer,
                    Off = abs.position - r - content.position
                });
                // Outside Repaint the area stays 0. That is harmless because Track records nothing
                // there.
                area = areasB.Count; // 1-based so Ctl.Area 0 can mean "none"
            }
            Rect visible = Intersect(abs, scope.Clip);
            // Example: a view at absolute (100,50) scrolled to (0,30), with content at (0,0). A
            // child at local (10,40) records at (110,60).
            scope = new Scope
            {
                // Shifted by the scroll position the call returns, so local + Off
                // lands every child's absolute rect on its true window position.
                Off = abs.position - r - content.position,
                Clip = visible,
                Area = area
            };
            return r;
        }

        internal static void EndScroll()
        {
            GUI.EndScrollView();
            Pop();
        }

        internal static void BeginGroup(Rect view)
        {
            GUI.BeginGroup(view);
            Rect abs = new Rect(view.position + scope.Off, view.size);
            stack.Add(scope);
            // The group origin becomes the offset and the clip narrows. The area is inherited, so
            // grouped controls inside a scroll view stay in its area.
            scope = new Scope { Off = abs.position, Clip = Intersect(scope.Clip, abs), Area = scope.Area };
        }

        internal static void EndGroup()
        {
            GUI.EndGroup();
            Pop();
        }

        private static void Pop()
        {
            // An unmatched End leaves the current scope in place rather than failing.
            if (stack.Count > 0)
            {
                scope = stack[stack.Count - 1];
                stack.RemoveAt(stack.Count - 1);
            }
        }

        // ------------------------------------------------------------------
        // Scroll correction. A scroll view is identified by its visible rect
        // from the previous frame; a pending reveal brings the focused control
        // into view and a pending scroll delta moves the view.
        // ------------------------------------------------------------------

        private static Rect scrollView;
        private static float scrollDelta;

        /// <summary>
        /// A scroll view has no identity across frames. It is recognised by its clipped rect, with
        /// 2 px tolerance on each edge.
        /// </summary>
        private static bool Near(Rect a, Rect b)
        {
            return Mathf.Abs(a.x - b.x) < 2f && Mathf.Abs(a.y - b.y) < 2f
                && Mathf.Abs(a.width - b.width) < 2f && Mathf.Abs(a.height - b.height) < 2f;
        }

        private static Vector2 Adjust(Rect abs, Rect content, Vector2 scroll)
        {
            // Clipped exactly as BeginScroll records View, so Near compares like with like.
            Rect clip = Intersect(abs, scope.Clip);
            float maxY = Mathf.Max(0f, content.height - abs.height);
            float maxX = Mathf.Max(0f, content.width - abs.width);
            if (revPending)
            {
                if (Time.frameCount - revFrame > 20)
                {
                    revPending = false;
                }
                else if (Near(clip, revView))
                {
                    revPending = false;
                    // revLocal is in content coordinates. Example: view height 206 gives 200
                    // usable px. A control spanning 300..320 with scroll.y 0 ends past 196, so
                    // scroll.y becomes 320 - 200 + 4 = 124.
                    float top = revLocal.y - content.y;
                    float bot = top + revLocal.height;
                    float view = abs.height - 6f;
                    if (top < scroll.y + 4f)
                    {
                        scroll.y = top - 4f;
                    }
                    else if (bot > scroll.y + view - 4f)
                    {
                        scroll.y = bot - view + 4f;
                    }
                    float left = revLocal.x - content.x;
                    float right = left + revLocal.width;
                    float viewW = abs.width - 6f;
                    if (left < scroll.x + 4f)
                    {
                        scroll.x = left - 4f;
                    }
                    else if (right > scroll.x + viewW - 4f)
                    {
                        scroll.x = right - viewW + 4f;
                    }
                    // The result is kept within the content bounds.
                    scroll.x = Mathf.Clamp(scroll.x, 0f, maxX);
                    scroll.y = Mathf.Clamp(scroll.y, 0f, maxY);
                }
            }
            // The delta applies only vertically, and only to the view Scroll picked.
            if (scrollDelta != 0f && Near(clip, scrollView))
            {
                scroll.y = Mathf.Clamp(scroll.y + scrollDelta, 0f, maxY);
                scrollDelta = 0f;
            }
            return scroll;
        }

        private static void Reveal(Ctl c)
        {
            var a = Areas;
            // An area of 0, or an index beyond this frame's areas, means there is no scroll view
            // to reveal in.
            if (c.Area > 0 && c.Area <= a.Count)
            {
                revPending = true;
                revFrame = Time.frameCount;
                revView = a[c.Area - 1].View;
                revLocal = new Rect(c.Rect.position - a[c.Area - 1].Off, c.Rect.size);
            }
        }

        // ------------------------------------------------------------------
        // Focus.
        // ------------------------------------------------------------------

        internal static bool Overlay;
        /// <summary>
        /// True only while the pad is in use, the overlay is on and a focus is held. Only then does
        /// Track draw the focus frame.
        /// </summary>
        internal static bool Showing;

        /// <summary>
        /// True while a control is recorded at layer 2 or above. The focus is
        /// confined to that layer and restored when it closes.
        /// </summary>
        internal static bool Modal;
        private static int modalLayer;
        private static bool hasFocus;
        private static string fLabel = "";
        private static int fLayer;
        private static Vector2 fCentre;
        private static int fArea;
        private static Vector2 fLocal;
        /// <summary>
        /// Index into the list Focus was given. Move checks it against the current list.
        /// </summary>
        private static int fIndex = -1;

        internal static Vector2 FocusCentre { get { return fCentre; } }
        internal static bool HasControls { get { return Ctls.Count > 0; } }
        private static Ctl fCtl;
        /// <summary>
        /// The focus saved while a modal layer is up, restored when it closes.
        /// </summary>
        private static bool sOverlay, sHas;
        private static int sLayer, sArea;
        private static string sLabel = "";
        private static Vector2 sCentre, sLocal;
        /// <summary>
        /// A pending press, matched by Track through Same.
        /// </summary>
        private static bool pPending;
        private static int pFrame;
        private static int pLayer, pArea;
        private static string pLabel = "";
        private static Vector2 pCentre, pLocal;

        /// <summary>
        /// Hides the overlay and leaves modal and nudge state.
        /// </summary>
        internal static void Idle()
        {
            // Resetting wasModal makes a modal still up at the next Refresh save the focus again
            // rather than restore it.
            Showing = false;
            Overlay = false;
            Modal = false;
            wasModal = false;
            Nudging = false;
        }

        /// <summary>
        /// Idles and also drops the focus and any pending press, scroll or reveal.
        /// </summary>
        internal static void Clear()
        {
            Idle();
            hasFocus = false;
            pPending = false;
            scrollDelta = 0f;
            revPending = false;
        }

        /// <summary>
        /// Topmost recorded layer.
        /// </summary>
        private static int TopLayer(List<Ctl> list)
        {
            // An empty list gives 0, so it is never modal.
            int m = 0;
            for (int i = 0; i < list.Count; i++)
            {
                if (list[i].Layer > m)
                {
                    m = list[i].Layer;
                }
            }
            return m;
        }

        /// <summary>
        /// pad says whether the pad is the active input; without it the overlay turns off unless a
        /// modal is up. Slider, nudge and scroll steps not consumed by a draw since the previous
        /// call are dropped.
        /// </summary>
        internal static void Refresh(bool pad)
        {
            scrollDelta = 0f;
            nudge = 0;
            sliderStep = 0;

            var list = Ctls;
            int top = TopLayer(list);
            Modal = top >= 2;
            modalLayer = Modal ? top : 0;

            // Opening a modal layer saves the focus; closing it restores it.
            // While a modal layer is up the overlay stays on.
            if (Modal && !wasModal)
            {
                sOverlay = Overlay;
                sHas = hasFocus;
                sLayer = fLayer;
                sLabel = fLabel;
                sCentre = fCentre;
                sArea = fArea;
                sLocal = fLocal;
                // With the focus dropped, Resolve picks a preferred or first visible control on
                // the modal layer.
                hasFocus = false;
            }
            else if (!Modal && wasModal)
            {
                Overlay = sOverlay;
                hasFocus = sHas;
                fLayer = sLayer;
                fLabel = sLabel;
                fCentre = sCentre;
                fArea = sArea;
                fLocal = sLocal;
            }
            wasModal = Modal;
            if (Modal)
            {
                Overlay = true;
            }
            else if (!pad)
            {
                Overlay = false;
            }
            if (!Overlay)
            {
                Nudging = false;
            }
            else
            {
                Resolve(list);
            }
            Showing = pad && Overlay && hasFocus;
        }

        private static bool wasModal;

        /// <summary>
        /// Re-finds the focus in the current list. An exact Same match wins outright. Otherwise the
        /// nearest centre wins; a matching label counts as 10 times nearer, and a hidden control is
        /// penalised by the squared distance of 1000 px.
        /// </summary>
        private static void Resolve(List<Ctl> list)
        {
            int pick = -1;
            if (hasFocus)
            {
                float best = float.MaxValue;
                for (int i = 0; i < list.Count; i++)
                {
                    var c = list[i];
                    // modalLayer is 0 when not modal, so every control passes.
                    if (c.Layer < modalLayer) continue;
                    if (Same(c, fLayer, fLabel, fArea, fLocal)) { pick = i; break; }
                    float d = (c.Rect.center - fCentre).sqrMagnitude;
                    if (string.Equals(c.Label, fLabel, StringComparison.Ordinal))
                    {
                        d *= 0.1f;
                    }
                    if (!c.Visible)
                    {
                        d += 1000000f;
                    }
                    if (d < best) { best = d; pick = i; }
                }
            }
            else
            {
                // The first visible control takes the focus, preferring one
                // marked with NextPrefer.
                int fallback = -1;
                for (int i = 0; i < list.Count; i++)
                {
                    if (list[i].Layer < modalLayer || !list[i].Visible)
                    {
                        continue;
                    }
                    if (list[i].Prefer)
                    {
                        pick = i;
                        break;
                    }
                    if (fallback < 0)
                    {
                        fallback = i;
                    }
                }
                if (pick < 0)
                {
                    pick = fallback;
                }
                if (pick >= 0)
                {
                    Reveal(list[pick]);
                }
            }
            if (pick < 0)
            {
                hasFocus = false;
                // Under a modal the overlay stays on even with nothing focusable.
                if (!Modal)
                {
                    Overlay = false;
                }
                return;
            }
            // No reveal here: the focus was already held, or was revealed just above.
            Focus(list, pick, false);
        }

        private static void Focus(List<Ctl> list, int i, bool reveal)
        {
            fIndex = i;
            fCtl = list[i];
            fLayer = fCtl.Layer;
            fLabel = fCtl.Label;
            fCentre = fCtl.Rect.center;
            fArea = fCtl.Area;
            fLocal = fCtl.Local.center;
            hasFocus = true;
            if (reveal)
            {
                Reveal(fCtl);
            }
        }

        // ------------------------------------------------------------------
        // Navigation.
        // ------------------------------------------------------------------

        /// <summary>
        /// Turns the overlay on and focuses the visible control nearest to a
        /// point, weighting vertical distance most.
        /// </summary>
        internal static bool Enter(Vector2 from)
        {
            var list = Ctls;
            int pick = -1;
            float best = float.MaxValue;
            for (int i = 0; i < list.Count; i++)
            {
                var c = list[i];
                if (c.Layer < modalLayer || !c.Visible) continue;
                // Vertical distance weighs 8 times horizontal. Example: a control 10 px below and
                // 200 px across scores 70, one 40 px directly below scores 80.
                float d = Mathf.Abs(c.Rect.center.y - from.y) * 2f + Mathf.Abs(c.Rect.center.x - from.x) * 0.25f;
                if (d < best) { best = d; pick = i; }
            }
            if (pick < 0)
            {
                return false;
            }
            Overlay = true;
            Focus(list, pick, false);
            Showing = true;
            return true;
        }

        // Distance between two intervals, zero where they overlap.
        private static float Gap(float a0, float a1, float b0, float b1)
        {
            // Example: [0,10] and [15,20] give 5, while overlapping intervals give 0.
            return Mathf.Max(0f, Mathf.Max(b0 - a1, a0 - b1));
        }

        /// <summary>
        /// Nearest control in one direction (0 up, 1 down, 2 left, 3 right),
        /// scored by edge distance, centre distance, gap across the direction
        /// and offset across the direction.
        /// </summary>
        private static int Best(List<Ctl> list, int dir, bool sameArea)
        {
            Rect r = fCtl.Rect;
            Vector2 c = r.center;
            int best = -1;
            float bestScore = float.MaxValue;
            for (int i = 0; i < list.Count; i++)
            {
                if (i == fIndex) continue;
                var o = list[i];
                if (o.Layer < modalLayer) continue;
                // The same-area pass ignores visibility, so the focus can reach rows scrolled out
                // of view; Focus then reveals them. The fallback pass takes any area but only
                // visible controls.
                if (sameArea ? o.Area != fCtl.Area : !o.Visible) continue;
                Rect a = o.Rect;
                Vector2 oc = a.center;
                float travel, lateral, overlap, across;
                switch (dir)
                {
                    case 0:
                        // Candidates must lie more than 1 px beyond the current centre, so
                        // controls in the same row are ignored by Up/Down.
                        if (oc.y >= c.y - 1f) continue;
                        travel = Mathf.Max(0f, r.yMin - a.yMax);
                        lateral = c.y - oc.y;
                        overlap = Gap(r.xMin, r.xMax, a.xMin, a.xMax);
                        across = Mathf.Abs(oc.x - c.x);
                        break;
                    case 1:
                        if (oc.y <= c.y + 1f) continue;
                        travel = Mathf.Max(0f, a.yMin - r.yMax);
                        lateral = oc.y - c.y;
                        overlap = Gap(r.xMin, r.xMax, a.xMin, a.xMax);
                        across = Mathf.Abs(oc.x - c.x);
                        break;
                    case 2:
                        if (oc.x >= c.x - 1f) continue;
                        travel = Mathf.Max(0f, r.xMin - a.xMax);
                        lateral = c.x - oc.x;
                        overlap = Gap(r.yMin, r.yMax, a.yMin, a.yMax);
                        across = Mathf.Abs(oc.y - c.y);
                        break;
                    default:
                        if (oc.x <= c.x + 1f) continue;
                        travel = Mathf.Max(0f, a.xMin - r.xMax);
                        lateral = oc.x - c.x;
                        overlap = Gap(r.yMin, r.yMax, a.yMin, a.yMax);
                        across = Mathf.Abs(oc.y - c.y);
                        break;
                }
                // Edge distance dominates; centre distance breaks near-ties,
                // and a gap across the direction costs most.
                float score = travel + lateral * 0.1f + overlap * 3f + across * 0.25f;
                if (score < bestScore)
                {
                    bestScore = score;
                    best = i;
                }
            }
            return best;
        }

        /// <summary>
        /// One directional step (0 up, 1 down, 2 left, 3 right). Left/Right on
        /// a slider steps it, and any direction on a field being edited nudges
        /// its value. Returns 1 when handled, 0 when there is nowhere to go and
        /// -1 when Left leaves a non-modal page.
        /// </summary>
        internal static int Move(int dir)
        {
            var list = Ctls;
            if (!hasFocus || fIndex < 0 || fIndex >= list.Count)
            {
                return 0;
            }
            // Up and Down still move the focus off a slider.
            if (fCtl.Kind == 2 && dir >= 2)
            {
                sliderStep = dir == 3 ? 1 : -1;
                return 1;
            }
            if (Nudging && fCtl.Kind == 3)
            {
                nudge = dir == 3 ? 1 : dir == 2 ? -1 : dir == 0 ? 10 : -10;
                return 1;
            }
            // Any move off a field ends editing.
            Nudging = false;
            int next = -1;
            // Moving within the focused control's own scroll view is tried first.
            if (fCtl.Area > 0)
            {
                next = Best(list, dir, true);
            }
            if (next < 0)
            {
                next = Best(list, dir, false);
            }
            if (next < 0)
            {
                // -1 lets the caller leave a non-modal page with Left.
                return dir == 2 && !Modal ? -1 : 0;
            }
            Focus(list, next, true);
            return 1;
        }

        /// <summary>Up to six steps down (step > 0) or up.</summary>
        internal static void Page(int step)
        {
            for (int i = 0; i < 6; i++)
            {
                // Stops at the first step that does not move the focus.
                if (Move(step > 0 ? 1 : 0) <= 0)
                {
                    break;
                }
            }
        }

        /// <summary>
        /// Presses the focused control on the next frame that draws it. On a
        /// text field it toggles editing instead.
        /// </summary>
        internal static bool Press()
        {
            if (!hasFocus)
            {
                return false;
            }
            if (fCtl.Kind == 3 || Nudging)
            {
                // This turns editing on only from a text field that is not already being edited.
                // Any press while editing turns it off.
                Nudging = !Nudging && fCtl.Kind == 3;
                return true;
            }
            // The press is stored by identity and replayed by Track, because indices can change
            // before the next draw.
            pPending = true;
            pFrame = Time.frameCount;
            pLayer = fLayer;
            pLabel = fLabel;
            pCentre = fCentre;
            pArea = fArea;
            pLocal = fLocal;
            return true;
        }

        /// <summary>
        /// Leaves editing, or runs the topmost back entry at or above a layer:
        /// its action if it has one, otherwise a press on its control.
        /// </summary>
        internal static bool Back(int minLayer)
        {
            if (Nudging)
            {
                Nudging = false;
                return true;
            }
            var backs = Backs;
            int pick = -1;
            for (int i = 0; i < backs.Count; i++)
            {
                if (backs[i].Layer < minLayer)
                {
                    continue;
                }
                // The highest layer at or above minLayer wins, and on a tie the last recorded.
                if (pick < 0 || backs[i].Layer >= backs[pick].Layer)
                {
                    pick = i;
                }
            }
            if (pick < 0)
            {
                return false;
            }
            var entry = backs[pick];
            if (entry.Act != null)
            {
                entry.Act();
                return true;
            }
            var list = Ctls;
            // The index comes from the same frame as Ctls, but is still range-checked.
            if (entry.Ctl < 0 || entry.Ctl >= list.Count)
            {
                return false;
            }
            var c = list[entry.Ctl];
            pPending = true;
            pFrame = Time.frameCount;
            pLayer = c.Layer;
            pLabel = c.Label;
            pCentre = c.Rect.center;
            pArea = c.Area;
            pLocal = c.Local.center;
            return true;
        }

        // ------------------------------------------------------------------
        // Scrolling.
        // ------------------------------------------------------------------

        /// <summary>
        /// Scrolls the scroll view holding the focused control, or else the
        /// scrollable view nearest to the focus, by dy on its next draw.
        /// </summary>
        internal static bool Scroll(float dy)
        {
            var areas = Areas;
            int pick = -1;
            // The focused control's own scroll view is preferred when it can scroll.
            if (hasFocus && fCtl.Area > 0 && fCtl.Area <= areas.Count
                && Scrollable(areas[fCtl.Area - 1]))
            {
                pick = fCtl.Area - 1;
            }
            if (pick < 0)
            {
                // Scrollable view at the least distance from the focus centre.
                float best = float.MaxValue;
                for (int i = 0; i < areas.Count; i++)
                {
                    if (areas[i].Layer < modalLayer || !Scrollable(areas[i]))
                    {
                        continue;
                    }
                    var v = areas[i].View;
                    // Distance from the focus centre to the view rect, 0 inside it.
                    float dx = Mathf.Max(0f, v.xMin - fCentre.x, fCentre.x - v.xMax);
                    float ddy = Mathf.Max(0f, v.yMin - fCentre.y, fCentre.y - v.yMax);
                    float d = dx * dx + ddy * ddy;
                    if (d < best)
                    {
                        best = d;
                        pick = i;
                    }
                }
            }
            if (pick < 0)
            {
                return false;
            }
            scrollView = areas[pick].View;
            // Deltas accumulate until Adjust applies them on the view's next draw, or until
            // Refresh clears them.
            scrollDelta += dy;
            return true;
        }

        private static bool Scrollable(Area a)
        {
            // 2 px of slack, so near-equal content does not count as scrollable.
            return a.Content.height > a.View.height + 2f;
        }
    }
}
