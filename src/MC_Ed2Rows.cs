using System;
using BepInEx;
using GarneNo.Fields;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace GarneNo
{
    /// <summary>
    /// The Ed.2 row polish. Every value row grows an inline bar when hovered:
    /// step buttons for the numeric types, a reset, and for scale and body size
    /// rows a uniform toggle. Row labels can also be dragged to scrub the value.
    /// </summary>
    public static class MC_Ed2Rows
    {
        const string UniformKey = "ucpp.ed2.uniformScale";
        const string UniformBodyKey = "ucpp.ed2.uniformBody";
        static int uniformScale = -1, uniformBody = -1;

        public static bool UniformScale
        {
            // -1 means PlayerPrefs has not been read yet. The scale lock defaults to on.
            get { if (uniformScale < 0) uniformScale = Read(UniformKey, 1); return uniformScale == 1; }
            set { uniformScale = value ? 1 : 0; Write(UniformKey, uniformScale); }
        }
        /// <summary>
        /// Body sizes and the eye size get their own lock, separate from scale.
        /// </summary>
        public static bool UniformBody
        {
            // The body lock defaults to off.
            get { if (uniformBody < 0) uniformBody = Read(UniformBodyKey, 0); return uniformBody == 1; }
            set { uniformBody = value ? 1 : 0; Write(UniformBodyKey, uniformBody); }
        }

        /// <summary>Renderer display refresh is deferred while a scrub is in progress.</summary>
        public static bool Scrubbing;
        /// <summary>Keeps the model's display refresh deferred while a scrub is running.</summary>
        public static bool HoldDisplay;
        static float lastRefresh;

        /// <summary>
        /// If PlayerPrefs is unavailable, the fallback is used. A failed write still leaves the
        /// in-memory value in effect for the session.
        /// </summary>
        static int Read(string key, int fallback) { try { return PlayerPrefs.GetInt(key, fallback); } catch (Exception) { return fallback; } }
        static void Write(string key, int value) { try { PlayerPrefs.SetInt(key, value); } catch (Exception) { } }

        // === Attaching ======================================================

        /// <summary>
        /// Called once per built row. The bar itself is built lazily on first hover,
        /// so the rows stay as cheap as the menu already built.
        /// </summary>
        public static void Attach(GameObject row, UI_FieldType type, MC_UIElement element)
        {
            try
            {
                if (row == null) return;
                var data = element as MC_UIData;
                // Pooled rows may be attached again, and this guard stops a second bar or scrub
                // being added.
                if (data == null || row.GetComponent<MC_Ed2Row>() != null) return;
                if (type != UI_FieldType.FLOAT && type != UI_FieldType.INT && type != UI_FieldType.VECTOR3) return;

                var r = row.AddComponent<MC_Ed2Row>();
                r.data = data; r.type = type;

                Text label = FirstLabel(row.transform);
                // The row component is already added at this point, so a row without a label still
                // gets the hover bar but no scrub.
                if (label == null) return;
                r.label = label;
                // Text does not take pointer events unless it is a raycast target, and without
                // this the drag handlers never fire.
                label.raycastTarget = true;
                if (type == UI_FieldType.VECTOR3) AttachAxisScrubs(row.transform, data);
                else { var sc = label.gameObject.AddComponent<MC_Ed2Scrub>(); sc.data = data; sc.axis = -1; }
            }
            catch (Exception e) { MC_Debug.Caught("row tools", e); }
        }

        static Text FirstLabel(Transform row)
        {
            if (row.childCount == 0 || row.GetChild(0).childCount == 0) return null;
            return row.GetChild(0).GetChild(0).GetComponent<Text>();
        }

        /// <summary>Vx/Vy/Vz each get a scrub; dragging horizontally changes their axis.</summary>
        static void AttachAxisScrubs(Transform row, MC_UIData data)
        {
            string[] axes = { "Vx", "Vy", "Vz" };
            for (int i = 0; i < 3; i++)
            {
                var holder = row.Find("FieldValue_Color/Text/" + axes[i]);
                if (holder == null) continue;
                var input = holder.Find("input");
                // The label, not the text box, so typing still works.
                foreach (var t in holder.GetComponentsInChildren<Text>(true))
                {
                    if (input != null && t.transform.IsChildOf(input)) continue;
                    t.raycastTarget = true;
                    var sc = t.gameObject.AddComponent<MC_Ed2Scrub>();
                    sc.data = data; sc.axis = i;
                    // Only the first qualifying Text under each axis gets a scrub.
                    break;
                }
            }
            // The field's own name scrubs all three axes at once.
            Text label = FirstLabel(row);
            if (label != null) { var sc = label.gameObject.AddComponent<MC_Ed2Scrub>(); sc.data = data; sc.axis = -1; }
        }

        // === The uniform toggle =============================================

        /// <summary>
        /// With the row's lock on, a change to a single axis scales the other two
        /// by the same ratio. Anything else passes through unchanged.
        /// </summary>
        public static object Filter(MC_UIElement element, object value)
        {
            if (!(value is Vector3)) return value;
            bool body;
            if (!IsLockRow(element, out body)) return value;
            if (body ? !UniformBody : !UniformScale) return value;
            try
            {
                object oldObj = element.DataFromAsset();
                if (!(oldObj is Vector3)) return value;
                Vector3 old = (Vector3)oldObj, want = (Vector3)value;
                int changedAxis = -1;
                for (int i = 0; i < 3; i++)
                    if (Mathf.Abs(want[i] - old[i]) > 0.00001f) { if (changedAxis >= 0) return value; changedAxis = i; }
                if (changedAxis < 0) return value;
                return ScaleAll(old, changedAxis, want[changedAxis]);
            }
            catch (Exception) { return value; }
        }

        public static Vector3 ScaleAll(Vector3 old, int axis, float newValue)
        {
            Vector3 o = old;
            if (Mathf.Abs(old[axis]) > 0.0001f)
            {
                // Example: old (2, 4, 1) with x changed to 3 gives a ratio of 1.5 and the result
                // (3, 6, 1.5).
                float ratio = newValue / old[axis];
                for (int i = 0; i < 3; i++) o[i] = Round(old[i] * ratio);
                // The edited axis keeps the exact new value, not a rounded product.
                o[axis] = newValue;
            }
            else { o = new Vector3(newValue, newValue, newValue); }
            return o;
        }

        /// <summary>Whether this row is sitting inside the set the lock handles.</summary>
        internal static bool LockOn(MC_UIElement e)
        {
            bool body;
            if (!IsLockRow(e, out body)) return false;
            return body ? UniformBody : UniformScale;
        }

        /// <summary>
        /// Which lock owns this row: scale rows use the scale lock, body sizes and
        /// the eye size the body lock.
        /// </summary>
        internal static bool IsLockRow(MC_UIElement e, out bool body)
        {
            body = false;
            if (e == null || e.ParamType != UI_FieldType.VECTOR3 || e.ParamName == null) return false;
            string n = e.ParamName;
            // Only VECTOR3 rows qualify. Any name starting with "Scale" uses the scale lock. A
            // "BodySize:" prefix or the exact name "EyeSize" uses the body lock.
            if (n.StartsWith("Scale")) return true;
            if (n.StartsWith("BodySize:") || n == "EyeSize") { body = true; return true; }
            return false;
        }

        /// <summary>
        /// Rounds to four decimals, so 0.123456 becomes 0.1235.
        /// </summary>
        public static float Round(float v) { return Mathf.Round(v * 10000f) / 10000f; }

        // === Steps ===========================================================

        internal static bool Number(MC_UIData data, out float value)
        {
            value = 0f;
            try
            {
                object o = data.DataFromAsset();
                if (o is float) { value = (float)o; return true; }
                if (o is int) { value = (int)o; return true; }
            }
            catch (Exception) { }
            return false;
        }

        /// <summary>
        /// A step that makes sense for the value. Ints are whole numbers and 1-count.
        /// Vectors move in fine steps, except angles, which swing.
        /// </summary>
        internal static float Step(MC_UIData data, float value, int axis)
        {
            // Ints step by 1 below a magnitude of 100 and by 10 from 100 upward.
            if (data.ParamType == UI_FieldType.INT)
                return Mathf.Abs(value) < 100 ? 1f : 10f;

            // Keywords match against both the display name and the parameter name. Branch order
            // matters: a "0-1" or opacity float gets 0.05 even when it also contains "%" or
            // "seconds".
            string n = (data.DisplayName + " " + data.ParamName).ToLowerInvariant();

            if (data.ParamType == UI_FieldType.VECTOR3)
            {
                if (n.Contains("rotation")) return 5f;
                if (n.Contains("colour") || n.Contains("color") || n.Contains("0-1")) return 0.05f;
                if (n.Contains("scale") || n.Contains("size")) return 0.05f;
                if (n.Contains("bodysize")) return 0.05f;
                return 0.05f;
            }

            // Floats.
            if (n.Contains("0-1") || n.Contains("(0-1") || n.Contains("opacity")) return 0.05f;
            if (n.Contains("%")) return Mathf.Abs(value) < 20 ? 1f : 5f;
            if (n.Contains("(s)") || n.Contains("seconds") || n.Contains("cooldown") || n.Contains("delay")) return 0.1f;
            // Examples: 250 steps by 10, 5 by 0.1, and 0.5 by 0.05.
            float a = Mathf.Abs(value);
            if (a >= 1000f) return 100f;
            if (a >= 100f) return 10f;
            if (a >= 10f) return 1f;
            if (a >= 1f) return 0.1f;
            return 0.05f;
        }

        internal static float Modifier()
        {
            // Shift is checked first, so it wins when both Shift and Ctrl are held.
            if (Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift)) return 10f;
            if (Input.GetKey(KeyCode.LeftControl) || Input.GetKey(KeyCode.RightControl)) return 0.1f;
            return 1f;
        }

        internal static void Write(MC_UIData data, float v)
        {
            v = Round(v);
            // Ints are rounded after the four-decimal rounding, so 2.5 becomes 2 (Unity rounds
            // halves to even).
            if (data.ParamType == UI_FieldType.INT) { data.FieldItem.PushToAsset(Mathf.RoundToInt(v)); return; }
            data.FieldItem.PushToAsset(v);
        }

        internal static void BeginScrub()
        {
            Scrubbing = true;
            HoldDisplay = true;
            lastRefresh = Time.unscaledTime;
        }

        internal static void ScrubTick()
        {
            // Limits refreshes to about six per second. Unscaled time keeps this working when the
            // game's time scale is zero.
            if (Time.unscaledTime - lastRefresh < 0.16f) return;
            lastRefresh = Time.unscaledTime;
            RefreshNow();
        }

        internal static void EndScrub()
        {
            // Both flags are cleared before the final refresh, so the last value is drawn and
            // later refreshes run normally.
            HoldDisplay = false;
            Scrubbing = false;
            RefreshNow();
        }

        static void RefreshNow()
        {
            try
            {
                // The hold is released around the refresh itself.
                bool held = HoldDisplay;
                // Restoring the saved flag afterwards keeps the display deferred between throttled
                // ticks.
                HoldDisplay = false;
                if (!MCCreatorController._instance.PauseRefresh) MCModelViewer._instance.RefreshDisplay();
                HoldDisplay = held;
            }
            catch (Exception e) { MC_Debug.Caught("scrub refresh", e); }
        }

        /// <summary>
        /// The value this row's ability ships with, where the ability gave one.
        /// Never guess for a number you do not know.
        /// </summary>
        internal static bool TryDefault(MC_UIData d, out object value)
        {
            value = null;
            string n = d.ParamName ?? "";

            // Tool fields (MCU:Namespace:Name): the Def knows its own default.
            if (n.StartsWith("MCU:"))
            {
                // This strips the "MCU:" prefix. Anything other than exactly two parts has no
                // default, and tool rows never fall through to the vector defaults below.
                var parts = n.Substring(4).Split(':');
                if (parts.Length == 2)
                {
                    var def = MC_UnitPowerStore.FindDef(parts[0], parts[1]);
                    // List items and sounds are never reset to a default.
                    if (def != null && def.Default != null && def.Type != UI_FieldType.LISTITEM && def.Type != UI_FieldType.SOUND)
                    {
                        value = def.Default;
                        return true;
                    }
                }
                return false;
            }

            if (d.ParamType != UI_FieldType.VECTOR3) return false;
            if (n.StartsWith("Scale") || n.StartsWith("BodySize:"))
            {
                value = Vector3.one;    // Every ability starts at neutral scale.
                return true;
            }
            // Equipment offsets and rotations default to zero.
            if (n.EndsWith(":Prop"))
            {
                // Only ":Prop" rows whose name starts with PositionOffset or Rotation default to
                // zero.
                if (n.StartsWith("PositionOffset") || n.StartsWith("Rotation")) { value = Vector3.zero; return true; }
            }
            return false;
        }

        /// <summary>
        /// The value this row had when the editor opened.
        /// </summary>
        internal static bool TryOpenValue(MC_UIData d, out object value)
        {
            return MC_Undo.OpenValue(d, out value);
        }

        internal static bool CanReset(MC_UIData d)
        {
            object dummy;
            return TryDefault(d, out dummy) || TryOpenValue(d, out dummy);
        }

        internal static void Reset(MC_UIData d)
        {
            try
            {
                object value;
                // The shipped default wins over the opening value when both exist.
                if (!TryDefault(d, out value) && !TryOpenValue(d, out value))
                {
                    MC_Banner.Show("Nothing to reset to yet", new Color(1f, 0.8f, 0.4f));
                    return;
                }
                // Match the row's storage kind, not the default's shape.
                if (value is int && d.ParamType == UI_FieldType.FLOAT) value = (float)(int)value;
                // Example: 2.6 resets an int row to 3.
                if (value is float && d.ParamType == UI_FieldType.INT) value = Mathf.RoundToInt((float)value);
                d.UpdateFromField(value);
            }
            catch (Exception e) { MC_Debug.Caught("row reset", e); }
        }
    }

    /// <summary>A value row that sprouts its bar on hover.</summary>
    public class MC_Ed2Row : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
    {
        public MC_UIData data;
        public UI_FieldType type;
        public Text label;

        GameObject bar;
        Image lockImage;
        Text lockText;
        bool hover;
        int barButtons;
        bool labelMoved;
        TextAnchor labelAlign;
        int labelSize;

        public void OnPointerEnter(PointerEventData eventData)
        {
            hover = true;
            try
            {
                if (bar == null) Build();
                if (bar == null) return;
                Place();
                bar.SetActive(true);
                // The lock state is shared by every row of its kind, so it is re-read on each
                // hover in case another row toggled it.
                RefreshLock();
            }
            catch (Exception e) { MC_Debug.Caught("row bar", e); }
        }

        public void OnPointerExit(PointerEventData eventData)
        {
            hover = false;
            if (bar != null) bar.SetActive(false);
            RestoreLabel();
        }

        // Rows are pooled: when the menu replaces its contents a hovered row goes
        // inactive with the pointer still over it, so no exit fires and the fit
        // would leak onto whatever the row becomes.
        void OnDisable()
        {
            if (bar != null) bar.SetActive(false);
            RestoreLabel();
        }

        void RestoreLabel()
        {
            // Runs only after a fit, so the saved alignment and size are always from this row's
            // label.
            if (!labelMoved || label == null) return;
            label.alignment = labelAlign;
            label.fontSize = labelSize;
            labelMoved = false;
        }

        // === The bar ==========================================================

        Button MakeButton(string text, float width, UnityEngine.Events.UnityAction click, out Image image, out Text textOut)
        {
            var go = new GameObject("MC_Ed2Btn_" + text, typeof(RectTransform), typeof(Image), typeof(Button));
            go.transform.SetParent(bar.transform, false);
            var rt = go.GetComponent<RectTransform>();
            rt.sizeDelta = new Vector2(width, 26f);
            image = go.GetComponent<Image>();
            image.color = new Color(0.12f, 0.12f, 0.12f, 0.92f);
            var button = go.GetComponent<Button>();
            button.targetGraphic = image;
            button.onClick.AddListener(click);

            var tgo = new GameObject("Text", typeof(RectTransform), typeof(Text));
            tgo.transform.SetParent(go.transform, false);
            var trt = tgo.GetComponent<RectTransform>();
            trt.anchorMin = Vector2.zero; trt.anchorMax = Vector2.one;
            trt.offsetMin = Vector2.zero; trt.offsetMax = Vector2.zero;
            textOut = tgo.GetComponent<Text>();
            textOut.text = text;
            textOut.alignment = TextAnchor.MiddleCenter;
            textOut.color = Color.white;
            textOut.raycastTarget = false;
            // With no row label to copy, the OS Arial font is used.
            textOut.font = label != null ? label.font : Font.CreateDynamicFontFromOSFont("Arial", 16);
            textOut.fontSize = 18;
            return button;
        }

        void Build()
        {
            bar = new GameObject("MC_Ed2Bar", typeof(RectTransform), typeof(UnityEngine.UI.LayoutElement));
            bar.transform.SetParent(this.transform, false);
            // Layout groups position their children. Pin the bar out of their reach,
            // or it lands wherever layout last measured it.
            bar.GetComponent<UnityEngine.UI.LayoutElement>().ignoreLayout = true;
            var rt = bar.GetComponent<RectTransform>();
            // With the anchor at the row's left-middle and a right pivot, anchoredPosition.x is
            // the bar's right edge measured from the row's left edge.
            rt.anchorMin = new Vector2(0f, 0.5f); rt.anchorMax = new Vector2(0f, 0.5f);
            rt.pivot = new Vector2(1f, 0.5f);

            // Controls stack leftward from the bar's right edge, 28px each:
            // step buttons for a number, a lock where the row has one, and a reset.
            float at = 0f;
            Image img; Text txt;

            if (type != UI_FieldType.VECTOR3)
            {
                var down = MakeButton("-", 26f, () => StepBy(-1), out img, out txt);
                // Each button is 26 px wide and centred 13 px left of the running edge, leaving a
                // 2 px gap. The "-" button sits rightmost.
                down.GetComponent<RectTransform>().anchoredPosition = new Vector2(at - 13f, 0f);
                at -= 28f;
                var up = MakeButton("+", 26f, () => StepBy(+1), out img, out txt);
                up.GetComponent<RectTransform>().anchoredPosition = new Vector2(at - 13f, 0f);
                at -= 28f;
            }
            bool body;
            if (MC_Ed2Rows.IsLockRow(data, out body))
            {
                var ub = MakeButton("U", 26f, ToggleLock, out lockImage, out lockText);
                ub.GetComponent<RectTransform>().anchoredPosition = new Vector2(at - 13f, 0f);
                at -= 28f;
            }
            var rb = MakeButton("R", 26f, () => MC_Ed2Rows.Reset(data), out img, out txt);
            rb.GetComponent<RectTransform>().anchoredPosition = new Vector2(at - 13f, 0f);
            at -= 28f;
            // A number row has -, + and R, so at = -84 and there are 3 buttons. A scale row has U
            // and R, giving 2.
            barButtons = Mathf.RoundToInt((-at) / 28f);
            // The bar stays hidden until Place has positioned it.
            bar.SetActive(false);
        }

        void Place()
        {
            var rt = GetComponent<RectTransform>();
            var brt = bar.GetComponent<RectTransform>();

            // Measure the label at its own size, not a previous fit.
            RestoreLabel();

            // The trailing 2 px gap is excluded, so 3 buttons take 82 px.
            float width = barButtons * 28f - 2f;

            // The row's controls end either side of the bar, and the strip between
            // them is where it belongs. Corners, measured in the row's own space,
            // say where each control is.
            var c = new Vector3[4];
            float fieldsLeft = float.MaxValue, fieldsRight = float.MinValue;
            foreach (var f in GetComponentsInChildren<InputField>(true))
            {
                f.GetComponent<RectTransform>().GetWorldCorners(c);
                fieldsLeft = Mathf.Min(fieldsLeft, rt.InverseTransformPoint(c[0]).x);
                fieldsRight = Mathf.Max(fieldsRight, rt.InverseTransformPoint(c[2]).x);
            }
            // A row with no input fields puts the bar at half the row width, but never closer than
            // 80 px to the left edge.
            if (fieldsLeft == float.MaxValue)
            {
                brt.pivot = new Vector2(1f, 0.5f);
                brt.anchoredPosition = new Vector2(Mathf.Max(rt.rect.width * 0.5f, 80f), 0f);
                bar.transform.SetAsLastSibling();
                return;
            }

            // Measured from the row's own drawn corners rather than the rect.
            float rightLimit = rt.rect.xMax;
            // Only active graphics count, since inactive ones draw nothing that the bar could
            // cover.
            foreach (var g in GetComponentsInChildren<Graphic>(false))
            {
                if (g.transform.IsChildOf(bar.transform)) continue;
                if (g.GetComponentInParent<InputField>() != null) continue;
                if (!g.enabled || g.color.a <= 0.01f) continue;
                g.rectTransform.GetWorldCorners(c);
                float gl = rt.InverseTransformPoint(c[0]).x;
                if (gl < fieldsRight - 1f) continue;    // The label column and swatch beside it.
                rightLimit = Mathf.Min(rightLimit, gl);
            }

            // The bar needs its own width plus 8 px of margin between the fields and the next
            // drawn control. It then starts 6 px right of the fields.
            if (rightLimit - fieldsRight - 8f >= width)
            {
                brt.pivot = new Vector2(1f, 0.5f);
                brt.anchoredPosition = new Vector2((fieldsRight - rt.rect.xMin) + 6f + width, 0f);
                bar.transform.SetAsLastSibling();
                return;
            }

            // No gap: the bar ends just before the leftmost control, over the
            // parameter's own label, and the label shrinks out of its way.
            float placeX = fieldsLeft - rt.rect.xMin - 6f;
            brt.pivot = new Vector2(1f, 0.5f);
            brt.anchoredPosition = new Vector2(Mathf.Max(placeX, 80f), 0f);
            bar.transform.SetAsLastSibling();
            if (label == null) return;
            label.rectTransform.GetWorldCorners(c);
            float labelLeft = rt.InverseTransformPoint(c[0]).x;
            // This is the width left for the label between its own left edge and the bar, with 4
            // px of margin. The font then shrinks one point at a time, never below 10.
            float free = Mathf.Max(placeX, 80f) - width - 4f + (rt.rect.xMin - labelLeft);
            // These are saved only after RestoreLabel has run, so they hold the label's own
            // settings and not an earlier fit.
            labelAlign = label.alignment; labelSize = label.fontSize; labelMoved = true;
            label.alignment = TextAnchor.MiddleLeft;
            while (label.fontSize > 10 && label.preferredWidth > free) label.fontSize--;
        }

        void StepBy(int dir)
        {
            float v;
            if (!MC_Ed2Rows.Number(data, out v)) return;
            // The step comes from the current value, so stepping across a threshold such as 100
            // changes the step size.
            float step = MC_Ed2Rows.Step(data, v, -1) * MC_Ed2Rows.Modifier();
            MC_Ed2Rows.Write(data, v + dir * step);
        }

        void ToggleLock()
        {
            // Body sizes and the eye size share one lock; scale rows have their own.
            bool body;
            // The return value is ignored, since the lock button is only built on lock rows.
            MC_Ed2Rows.IsLockRow(data, out body);
            if (body) MC_Ed2Rows.UniformBody = !MC_Ed2Rows.UniformBody;
            else MC_Ed2Rows.UniformScale = !MC_Ed2Rows.UniformScale;
            RefreshLock();
        }

        void RefreshLock()
        {
            if (lockImage == null) return;
            bool body;
            MC_Ed2Rows.IsLockRow(data, out body);
            bool on = body ? MC_Ed2Rows.UniformBody : MC_Ed2Rows.UniformScale;
            lockImage.color = on ? new Color(0.83f, 0.82f, 0.28f, 0.95f) : new Color(0.12f, 0.12f, 0.12f, 0.92f);
            lockText.color = on ? new Color(0.15f, 0.15f, 0.15f) : Color.white;
        }
    }

    // === Scrubbing ==========================================================

    /// <summary>
    /// Hold and drag a value's label to change it, scrub-bar style. Left and
    /// right change it. Shift speeds it up, Ctrl makes it fine.
    /// </summary>
    public class MC_Ed2Scrub : MonoBehaviour, IBeginDragHandler, IDragHandler, IEndDragHandler
    {
        public MC_UIData data;
        public int axis = -1;       // -1: the whole value

        float start;
        Vector3 startVec;
        float travelled;
        bool active;

        public void OnBeginDrag(PointerEventData eventData)
        {
            // Cleared first, so a failed begin ignores the drag and never ends a scrub it did not
            // start.
            active = false;
            try
            {
                travelled = 0f;
                if (data.ParamType == UI_FieldType.VECTOR3)
                {
                    object o = data.DataFromAsset();
                    if (!(o is Vector3)) return;
                    startVec = (Vector3)o;
                }
                else if (!MC_Ed2Rows.Number(data, out start)) return;
                active = true;
                MC_Ed2Rows.BeginScrub();
            }
            catch (Exception e) { MC_Debug.Caught("scrub begin", e); }
        }

        public void OnDrag(PointerEventData eventData)
        {
            if (!active) return;
            try
            {
                travelled += eventData.delta.x;
                float mod = MC_Ed2Rows.Modifier();

                if (data.ParamType == UI_FieldType.VECTOR3)
                {
                    // Each Vx/Vy/Vz has its own scrub carrying its axis; the row's
                    // label carries -1 and moves all three.
                    float current = startVec[Mathf.Max(0, axis)];
                    float step = MC_Ed2Rows.Step(data, current, axis) * mod;
                    // Every 8 px of horizontal travel is one step, measured from the value at drag
                    // start. A step of 0.05 and 40 px of travel give +0.25. Because each frame
                    // recomputes from the start value, rounding never builds up.
                    float delta = travelled / 8f * step;
                    Vector3 v = startVec;
                    if (axis < 0)
                    {
                        // All axes shift together; a locked scale grows in proportion.
                        bool locked = MC_Ed2Rows.LockOn(data);
                        // Every axis shifts by the same amount. Only scale rows with the lock on
                        // replace this with a proportional change.
                        for (int i = 0; i < 3; i++) v[i] = MC_Ed2Rows.Round(startVec[i] + delta);
                        if (locked && data.ParamName.StartsWith("Scale"))
                        {
                            // Worked example: startVec (1, 2, 3) has a mean of 2, so a delta of
                            // 0.5 gives a factor of 1.25 and (1.25, 2.5, 3.75). The 0.05 floor on
                            // the mean keeps a near-zero scale from producing a huge factor.
                            float factor = 1f + delta / Mathf.Max(0.05f, Mathf.Abs((startVec.x + startVec.y + startVec.z) / 3f));
                            // The floor of 0.01 stops a long drag to the left from collapsing the
                            // scale to zero or flipping its sign.
                            factor = Mathf.Max(0.01f, factor);
                            v = startVec * factor;
                            v = new Vector3(MC_Ed2Rows.Round(v.x), MC_Ed2Rows.Round(v.y), MC_Ed2Rows.Round(v.z));
                        }
                    }
                    else if (MC_Ed2Rows.LockOn(data))
                        v = MC_Ed2Rows.ScaleAll(startVec, axis, MC_Ed2Rows.Round(startVec[axis] + delta));
                    else
                        v[axis] = MC_Ed2Rows.Round(startVec[axis] + delta);
                    data.UpdateFromField(v);
                }
                else
                {
                    float step = MC_Ed2Rows.Step(data, start, -1) * mod;
                    // Example: start 2.0, step 0.1 and 24 px of travel give 2.3.
                    float v = start + travelled / 8f * step;
                    // Int rows snap to whole numbers while dragging.
                    if (data.ParamType == UI_FieldType.INT) v = Mathf.Round(v);
                    MC_Ed2Rows.Write(data, v);
                }
                MC_Ed2Rows.ScrubTick();
            }
            catch (Exception e)
            {
                MC_Debug.Caught("scrub", e);
                // Ending here releases the display hold, so a failing drag does not leave
                // refreshes deferred.
                active = false;
                MC_Ed2Rows.EndScrub();
            }
        }

        public void OnEndDrag(PointerEventData eventData)
        {
            // EndScrub runs only if BeginScrub ran, which keeps the flags paired.
            if (active) { active = false; MC_Ed2Rows.EndScrub(); }
        }
    }
}
