// Stand-in for the Unity engine (UnityEngine): uGUI (Canvas, RectTransform, UnityEngine.UI components). Components keep what is set, events fire as in Unity; nothing is drawn and layout groups move nothing.
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine
{
    public enum RenderMode { ScreenSpaceOverlay, ScreenSpaceCamera, WorldSpace }

    /// <summary>A Transform with a rect. anchoredPosition is read from and written to localPosition, measured from the anchor
    /// reference point in the parent's rect; the rect follows sizeDelta, the anchors and the parent's rect.</summary>
    public class RectTransform : Transform
    {
        Vector2 m_AnchorMin = new Vector2(0.5f, 0.5f), m_AnchorMax = new Vector2(0.5f, 0.5f), m_SizeDelta = new Vector2(100f, 100f), m_Pivot = new Vector2(0.5f, 0.5f);

        Rect ParentRect() => parent is RectTransform p ? p.rect : new Rect(0f, 0f, 0f, 0f);

        Vector2 AnchorReference()
        {
            Rect pr = ParentRect();
            return new Vector2(pr.xMin + Mathf.Lerp(m_AnchorMin.x, m_AnchorMax.x, m_Pivot.x) * pr.width,
                               pr.yMin + Mathf.Lerp(m_AnchorMin.y, m_AnchorMax.y, m_Pivot.y) * pr.height);
        }

        public Vector2 anchoredPosition
        {
            get { Vector3 lp = localPosition; return new Vector2(lp.x, lp.y) - AnchorReference(); }
            set { Vector2 r = AnchorReference() + value; localPosition = new Vector3(r.x, r.y, localPosition.z); }
        }

        /// <summary>Runs a change that Unity makes while keeping anchoredPosition.</summary>
        void Keep(Action change) { Vector2 a = anchoredPosition; change(); anchoredPosition = a; }

        public Vector2 anchorMin { get => m_AnchorMin; set => Keep(() => m_AnchorMin = value); }
        public Vector2 anchorMax { get => m_AnchorMax; set => Keep(() => m_AnchorMax = value); }
        public Vector2 pivot { get => m_Pivot; set => Keep(() => m_Pivot = value); }
        /// <summary>
        /// A new size here leaves the children's localPosition where it was, so their
        /// anchoredPosition shifts with the parent's rect. Unity instead moves each child so that
        /// its anchoredPosition stays the same.
        /// </summary>
        public Vector2 sizeDelta { get => m_SizeDelta; set => m_SizeDelta = value; }

        public Rect rect
        {
            get
            {
                Canvas canvas = parent is RectTransform ? null : GetComponent<Canvas>();
                if (canvas == null || canvas.renderMode == RenderMode.WorldSpace)
                {
                    Vector2 size = m_SizeDelta + Vector2.Scale(m_AnchorMax - m_AnchorMin, ParentRect().size);
                    return new Rect(-Vector2.Scale(m_Pivot, size), size);
                }
                // A root screen-space Canvas covers the screen; an overlay one is driven, as in Unity, so that its world space is screen pixels.
                float f = canvas.scaleFactor > 0f ? canvas.scaleFactor : 1f;
                var screen = new Vector2(Screen.width, Screen.height);
                // A ScreenSpaceCamera canvas is only sized here; its transform is left alone.
                // Unity also drives such a canvas to sit in front of worldCamera at its plane
                // distance, scaled to fill the view.
                if (canvas.renderMode == RenderMode.ScreenSpaceOverlay)
                {
                    Vector3 at = Vector2.Scale(m_Pivot, screen), scale = new Vector3(f, f, f);
                    if (localPosition != at) localPosition = at;
                    if (localScale != scale) localScale = scale;
                    if (localRotation != Quaternion.identity) localRotation = Quaternion.identity;
                }
                return new Rect(-Vector2.Scale(m_Pivot, screen / f), screen / f);
            }
        }

        public Vector2 offsetMin
        {
            get => anchoredPosition - Vector2.Scale(m_SizeDelta, m_Pivot);
            set
            {
                Vector2 d = value - offsetMin;
                m_SizeDelta -= d;
                anchoredPosition += Vector2.Scale(d, Vector2.one - m_Pivot);
            }
        }

        public Vector2 offsetMax
        {
            get => anchoredPosition + Vector2.Scale(m_SizeDelta, Vector2.one - m_Pivot);
            set
            {
                Vector2 d = value - offsetMax;
                m_SizeDelta += d;
                anchoredPosition += Vector2.Scale(d, m_Pivot);
            }
        }

        /// <summary>Bottom-left, top-left, top-right, bottom-right, in world space.</summary>
        public void GetWorldCorners(Vector3[] fourCornersArray)
        {
            Rect r = rect;
            fourCornersArray[0] = TransformPoint(new Vector3(r.xMin, r.yMin, 0f));
            fourCornersArray[1] = TransformPoint(new Vector3(r.xMin, r.yMax, 0f));
            fourCornersArray[2] = TransformPoint(new Vector3(r.xMax, r.yMax, 0f));
            fourCornersArray[3] = TransformPoint(new Vector3(r.xMax, r.yMin, 0f));
        }
    }

    public static class RectTransformUtility
    {
        public static Vector2 WorldToScreenPoint(Camera cam, Vector3 worldPoint)
        {
            if (cam == null) return new Vector2(worldPoint.x, worldPoint.y);
            Vector3 s = cam.WorldToScreenPoint(worldPoint);
            return new Vector2(s.x, s.y);
        }

        /// <summary>With no camera the screen is the canvas's world plane (overlay); with one, the camera's ray meets the rect's plane.</summary>
        public static bool RectangleContainsScreenPoint(RectTransform rect, Vector2 screenPoint, Camera cam)
        {
            Vector3 world;
            if (cam == null) world = new Vector3(screenPoint.x, screenPoint.y, rect.position.z);
            else
            {
                Ray ray = cam.ScreenPointToRay(screenPoint);
                Vector3 n = rect.rotation * Vector3.back;
                float den = Vector3.Dot(ray.direction, n);
                if (Mathf.Abs(den) < 1e-6f) return false;
                float t = Vector3.Dot(rect.position - ray.origin, n) / den;
                if (t < 0f) return false;
                world = ray.origin + ray.direction * t;
            }
            Vector3 l = rect.InverseTransformPoint(world);
            return rect.rect.Contains(new Vector2(l.x, l.y));
        }
    }

    [RequireComponent(typeof(RectTransform))]
    public sealed class Canvas : Behaviour
    {
        public RenderMode renderMode { get; set; }
        public Camera worldCamera { get; set; }
        public float scaleFactor { get; set; } = 1f;
        public Canvas rootCanvas
        {
            get
            {
                Canvas root = this;
                for (Transform t = transform.parent; t != null; t = t.parent)
                {
                    var c = t.GetComponent<Canvas>();
                    if (c != null) root = c;
                }
                return root;
            }
        }

        /// <summary>Nothing is drawn, so there is nothing to bring up to date.</summary>
        public static void ForceUpdateCanvases() { }
    }
}

namespace UnityEngine.UI
{
    [RequireComponent(typeof(RectTransform))]
    public abstract class Graphic : UIBehaviour
    {
        [SerializeField] Color m_Color = Color.white;
        public virtual Color color { get => m_Color; set => m_Color = value; }
        public bool raycastTarget { get; set; } = true;
        public RectTransform rectTransform => transform as RectTransform;
        public Canvas canvas => GetComponentInParent<Canvas>();
        public virtual void SetAllDirty() { }
    }

    public abstract class MaskableGraphic : Graphic { }

    /// <summary>Preferred sizes are plain estimates from the font size: half an em a character, 1.15 em a line.</summary>
    public class Text : MaskableGraphic
    {
        [SerializeField] string m_Text = "";
        public virtual string text { get => m_Text; set => m_Text = value ?? ""; }
        public Font font { get; set; }
        public int fontSize { get; set; } = 14;
        public FontStyle fontStyle { get; set; }
        public TextAnchor alignment { get; set; }
        public bool supportRichText { get; set; } = true;
        public bool resizeTextForBestFit { get; set; }
        public int resizeTextMinSize { get; set; } = 10;
        public int resizeTextMaxSize { get; set; } = 40;
        public HorizontalWrapMode horizontalOverflow { get; set; }
        public VerticalWrapMode verticalOverflow { get; set; }

        string Plain => supportRichText ? System.Text.RegularExpressions.Regex.Replace(m_Text, "<[^>]+>", "") : m_Text;
        public virtual float preferredWidth
        {
            get
            {
                float w = 0f;
                foreach (string line in Plain.Split('\n')) w = Mathf.Max(w, line.Length * fontSize * 0.5f);
                return w;
            }
        }
        public virtual float preferredHeight => Plain.Split('\n').Length * fontSize * 1.15f;

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void OnEnable() => base.OnEnable();
    }

    public class Image : MaskableGraphic
    {
        public enum Type { Simple, Sliced, Tiled, Filled }

        public Sprite sprite { get; set; }
        public Type type { get; set; }
        public bool preserveAspect { get; set; }
        public bool fillCenter { get; set; } = true;
        public float fillAmount { get; set; } = 1f;
    }

    [Serializable]
    public struct ColorBlock
    {
        public Color normalColor { get; set; }
        public Color highlightedColor { get; set; }
        public Color pressedColor { get; set; }
    }

    public class Selectable : UIBehaviour
    {
        public bool interactable { get; set; } = true;
        /// <summary>Unity's default tints (nothing is tinted here: nothing is drawn).</summary>
        public ColorBlock colors { get; set; } = new ColorBlock
        {
            normalColor = new Color32(255, 255, 255, 255), highlightedColor = new Color32(245, 245, 245, 255),
            pressedColor = new Color32(200, 200, 200, 255)
        };
        public Graphic targetGraphic { get; set; }

        /// <summary>
        /// This stub also requires the component to be active and enabled, and it ignores
        /// CanvasGroups. Unity's IsInteractable checks interactable together with the enclosing
        /// CanvasGroups only.
        /// </summary>
        public virtual bool IsInteractable() => interactable && isActiveAndEnabled;

        public virtual void Select()
        {
            if (EventSystem.current != null) EventSystem.current.SetSelectedGameObject(gameObject);
        }
    }

    /// <summary>A click invokes onClick.</summary>
    public class Button : Selectable, IPointerClickHandler
    {
        [Serializable] public class ButtonClickedEvent : UnityEvent { }

        [SerializeField] ButtonClickedEvent m_OnClick = new ButtonClickedEvent();
        public ButtonClickedEvent onClick { get => m_OnClick; set => m_OnClick = value; }

        void Press() { if (IsActive() && IsInteractable()) m_OnClick.Invoke(); }
        /// <summary>
        /// Only a left click presses the button here. Unity's Button also presses on a submit event
        /// (ISubmitHandler), which this stub does not implement.
        /// </summary>
        public virtual void OnPointerClick(PointerEventData eventData) { if (eventData.button == PointerEventData.InputButton.Left) Press(); }
    }

    /// <summary>A click flips isOn; a change notifies onValueChanged.</summary>
    public class Toggle : Selectable, IPointerClickHandler
    {
        [Serializable] public class ToggleEvent : UnityEvent<bool> { }

        [SerializeField] bool m_IsOn;
        public ToggleEvent onValueChanged { get; set; } = new ToggleEvent();
        public bool isOn { get => m_IsOn; set => Set(value, true); }
        public void SetIsOnWithoutNotify(bool value) => Set(value, false);

        void Set(bool value, bool notify)
        {
            if (m_IsOn == value) return;
            m_IsOn = value;
            if (notify) onValueChanged.Invoke(value);
        }

        public virtual void OnPointerClick(PointerEventData eventData) { if (eventData.button == PointerEventData.InputButton.Left && IsActive() && IsInteractable()) isOn = !isOn; }
    }

    public class Dropdown : Selectable
    {
        [Serializable]
        public class OptionData
        {
            public string text { get; set; }
            public OptionData(string text) { this.text = text; }
        }
        [Serializable] public class DropdownEvent : UnityEvent<int> { }

        int m_Value;
        List<OptionData> m_Options = new List<OptionData>();
        public Text captionText { get; set; }
        public DropdownEvent onValueChanged { get; set; } = new DropdownEvent();
        public List<OptionData> options { get => m_Options; set { m_Options = value ?? new List<OptionData>(); RefreshShownValue(); } }

        /// <summary>Clamped to the options; a change shows the option in the caption and notifies onValueChanged.</summary>
        public int value { get => m_Value; set => Set(value, true); }
        public void SetValueWithoutNotify(int input) => Set(input, false);

        void Set(int input, bool notify)
        {
            int v = Mathf.Clamp(input, 0, Math.Max(0, m_Options.Count - 1));
            if (v == m_Value) return;
            m_Value = v;
            RefreshShownValue();
            if (notify) onValueChanged.Invoke(v);
        }

        public void RefreshShownValue()
        {
            if (captionText != null) captionText.text = m_Value < m_Options.Count ? m_Options[m_Value].text ?? "" : "";
        }
    }

    /// <summary>Typing is not simulated: text is set by code; onEndEdit fires when the field is deactivated after being activated.</summary>
    public class InputField : Selectable, IDeselectHandler
    {
        public enum LineType { SingleLine, MultiLineSubmit, MultiLineNewline }
        [Serializable] public class SubmitEvent : UnityEvent<string> { }
        [Serializable] public class OnChangeEvent : UnityEvent<string> { }

        [SerializeField] string m_Text = "";
        bool m_Focused;
        public Text textComponent { get; set; }
        public Graphic placeholder { get; set; }
        public LineType lineType { get; set; }
        public bool isFocused => m_Focused;
        public SubmitEvent onEndEdit { get; set; } = new SubmitEvent();
        public OnChangeEvent onValueChanged { get; set; } = new OnChangeEvent();

        /// <summary>A change shows in textComponent (the placeholder only while empty) and notifies onValueChanged.</summary>
        public string text { get => m_Text; set => Set(value, true); }
        public void SetTextWithoutNotify(string input) => Set(input, false);

        void Set(string input, bool notify)
        {
            string v = input ?? "";
            if (lineType == LineType.SingleLine) v = v.Replace("\n", "").Replace("\r", "");
            if (v == m_Text) return;
            m_Text = v;
            if (textComponent != null) textComponent.text = v;
            if (placeholder != null) placeholder.enabled = v.Length == 0;
            if (notify) onValueChanged.Invoke(v);
        }

        public void DeactivateInputField()
        {
            // Nothing in this stub ever sets m_Focused to true, so this always returns at once and
            // onEndEdit never fires. In Unity, selecting or clicking the field focuses it, and
            // deactivating it then fires onEndEdit.
            if (!m_Focused) return;
            m_Focused = false;
            onEndEdit.Invoke(m_Text);
        }
        public virtual void OnDeselect(BaseEventData eventData) => DeactivateInputField();
        protected override void OnDisable() { m_Focused = false; base.OnDisable(); }
    }

    public class ScrollRect : UIBehaviour
    {
        public RectTransform content { get; set; }
        public RectTransform viewport { get; set; }

        /// <summary>0 is the content's bottom in view, 1 its top; setting it moves content, as Unity does.</summary>
        public float verticalNormalizedPosition
        {
            get
            {
                if (!Measure(out RectTransform view, out float min, out float hidden)) return 1f;
                if (hidden <= 0f) return view.rect.yMin > min ? 1f : 0f;
                return (view.rect.yMin - min) / hidden;
            }
            set
            {
                if (!Measure(out RectTransform view, out float min, out float hidden) || hidden <= 0f) return;
                content.localPosition += new Vector3(0f, view.rect.yMin - Mathf.Clamp01(value) * hidden - min, 0f);
            }
        }

        /// <summary>The content's bottom in the view's space and how much of its height the view hides.</summary>
        bool Measure(out RectTransform view, out float min, out float hidden)
        {
            view = viewport != null ? viewport : transform as RectTransform;
            min = hidden = 0f;
            if (content == null || view == null) return false;
            var c = new Vector3[4];
            content.GetWorldCorners(c);
            min = view.InverseTransformPoint(c[0]).y;
            hidden = view.InverseTransformPoint(c[1]).y - min - view.rect.height;
            return true;
        }
    }

    public class LayoutElement : UIBehaviour
    {
        public bool ignoreLayout { get; set; }
        public float minWidth { get; set; } = -1f;
        public float minHeight { get; set; } = -1f;
        public float preferredWidth { get; set; } = -1f;
        public float preferredHeight { get; set; } = -1f;
        public float flexibleWidth { get; set; } = -1f;
        public float flexibleHeight { get; set; } = -1f;
    }

    public abstract class LayoutGroup : UIBehaviour
    {
        public RectOffset padding { get; set; } = new RectOffset();
    }

    public abstract class HorizontalOrVerticalLayoutGroup : LayoutGroup
    {
    }

    public class VerticalLayoutGroup : HorizontalOrVerticalLayoutGroup { }

    public class GridLayoutGroup : LayoutGroup
    {
        public Vector2 cellSize { get; set; } = new Vector2(100f, 100f);
        public Vector2 spacing { get; set; }
    }

    /// <summary>
    /// This fitter resizes nothing in this stub and has no horizontalFit or verticalFit. Unity's
    /// ContentSizeFitter drives its RectTransform's size to the layout's preferred or minimum size.
    /// </summary>
    public class ContentSizeFitter : UIBehaviour { }

    /// <summary>Layout groups move nothing in the stand-in, so a rebuild has nothing to do.</summary>
    public static class LayoutRebuilder
    {
        public static void ForceRebuildLayoutImmediate(RectTransform layoutRoot) { }
        public static void MarkLayoutForRebuild(RectTransform rect) { }
    }

    public class Shadow : UIBehaviour
    {
        public Color effectColor { get; set; } = new Color(0f, 0f, 0f, 0.5f);
        public Vector2 effectDistance { get; set; } = new Vector2(1f, -1f);
    }

    public class Outline : Shadow { }
}
