using UnityEngine;
using UnityEngine.UI;

namespace GarneNo.Fields
{
    /// <summary>
    /// Turns an existing field row into a plain, unlabelled note. The row is just
    /// a GameObject holding text, so this reuses the row (and its background) that
    /// every other field already has, instead of needing a new prefab.
    ///
    /// Whatever ContentSizeFitter / LayoutGroup the row ships with is switched off
    /// so it keeps the height given here instead of collapsing to the placeholder.
    /// </summary>
    public class MC_FieldNote : MonoBehaviour
    {
        private Text text;
        private LayoutElement layout;
        private RectTransform rect;

        public static void Setup(GameObject row, string line)
        {
            // Font and size are read before the row's children are destroyed below. Without any
            // Text, the built-in Arial at 14 is used.
            var source = row.GetComponentInChildren<Text>(true);
            Font font = source != null ? source.font : Resources.GetBuiltinResource<Font>("Arial.ttf");
            int size = source != null ? source.fontSize : 14;

            // Runs backwards because each DestroyImmediate removes the child at once and shifts
            // the later indices.
            for (int i = row.transform.childCount - 1; i >= 0; i--)
                Object.DestroyImmediate(row.transform.GetChild(i).gameObject);

            var layoutGroup = row.GetComponent<LayoutGroup>();
            if (layoutGroup != null) layoutGroup.enabled = false;
            var fitter = row.GetComponent<ContentSizeFitter>();
            if (fitter != null) fitter.enabled = false;

            var textObj = new GameObject("NoteText", typeof(RectTransform));
            textObj.transform.SetParent(row.transform, false);
            var rt = (RectTransform)textObj.transform;
            rt.anchorMin = Vector2.zero;
            rt.anchorMax = Vector2.one;
            // Fills the row, inset 10 on the left, 8 on the right and 2 top and bottom.
            rt.offsetMin = new Vector2(10f, 2f);
            rt.offsetMax = new Vector2(-8f, -2f);

            var t = textObj.AddComponent<Text>();
            t.font = font;
            // Two below the row's size and never under 10: 14 gives 12, and 11 gives 10.
            t.fontSize = Mathf.Max(10, size - 2);
            t.fontStyle = FontStyle.Italic;
            t.color = new Color(0.72f, 0.72f, 0.72f, 1f);
            t.alignment = TextAnchor.MiddleLeft;
            // Best Fit would shrink a long note down to fit the fixed row height.
            t.horizontalOverflow = HorizontalWrapMode.Wrap;
            t.verticalOverflow = VerticalWrapMode.Overflow;
            t.supportRichText = true;
            // The note takes no pointer events.
            t.raycastTarget = false;
            t.text = line ?? "";

            // The ScrollRect content is driven by a LayoutGroup, so the height has
            // to come from a LayoutElement. Reuse the row's own if it has one,
            // otherwise add it.
            var layout = row.GetComponent<LayoutElement>();
            if (layout == null) layout = row.AddComponent<LayoutElement>();

            // AddComponent on an active row runs OnEnable before the fields below are set. The
            // null check in Fit makes that call do nothing, so Fit is called again here.
            var note = row.AddComponent<MC_FieldNote>();
            note.text = t;
            note.layout = layout;
            note.rect = (RectTransform)row.transform;
            note.Fit();
        }

        // Built while inactive. Without this, the first Fit ran against a text width
        // that was never measured, the width check below said nothing had changed
        // when the width finally did, and the note kept the height of the row it
        // took over.
        private void OnEnable()
        {
            lastWidth = -1f;
            Fit();
        }

        // The width is only known once the layout has been computed, and a note can
        // also be built before it is laid out.
        private void OnRectTransformDimensionsChange()
        {
            Fit();
        }

        /// <summary>
        /// Below any real width, so the first measured width always passes the check in Fit.
        /// </summary>
        private float lastWidth = -1f;

        private void Fit()
        {
            if (text == null || layout == null || rect == null) return;
            float width = text.rectTransform.rect.width;
            // Changing the row height below raises OnRectTransformDimensionsChange again. With the
            // width unchanged, this returns and ends the loop.
            if (Mathf.Abs(width - lastWidth) < 0.5f) return;
            lastWidth = width;
            // Width zero means Fit ran before the layout; preferredHeight then
            // assumes there is no width at all and reports a single line. Estimate
            // for a typical row width instead.
            float wanted = width > 20f ? text.preferredHeight : (text.fontSize * 2.6f);
            // Adds 8 of padding with a floor of 22. A preferred height of 16 gives 24, 10 gives
            // 22, and 12 pt before layout gives 31.2 + 8 = 39.2.
            wanted = Mathf.Max(22f, wanted + 8f);
            layout.minHeight = wanted;
            layout.preferredHeight = wanted;
            layout.flexibleHeight = 0f;
            // Sets the row's own height as well, keeping its width.
            rect.sizeDelta = new Vector2(rect.sizeDelta.x, wanted);
        }
    }
}
