using System;
using System.Globalization;
using UnityEngine;
using UnityEngine.UI;

namespace GarneNo
{
    // One colour swatch per RGB row. Clicking it opens the picker seeded from the typed values,
    // and every picked colour is handed to the caller, rounded to three decimals.
    public class MC_RgbSwatch : MonoBehaviour
    {
        public InputField x, y, z;
        public Action<Vector3> push;
        Image image;

        static float P(InputField f)
        {
            float v;
            // A missing field, empty text or unparsable text reads as 0, so a half-typed row shows
            // a dark channel instead of throwing.
            return f != null && float.TryParse(f.text, NumberStyles.Float, CultureInfo.InvariantCulture, out v) ? v : 0f;
        }

        /// <summary>
        /// Each channel is clamped to 0..1 and alpha is always 1; typing 1.7 shows as a full
        /// channel.
        /// </summary>
        Color Value { get { return new Color(Mathf.Clamp01(P(x)), Mathf.Clamp01(P(y)), Mathf.Clamp01(P(z)), 1f); } }

        void Start()
        {
            image = GetComponent<Image>();
            var button = GetComponent<Button>();
            if (button != null)
                button.onClick.AddListener(() => MC_ColorExtras.OpenRgb(Value, c =>
                {
                    if (push != null) push(new Vector3(Round(c.r), Round(c.g), Round(c.b)));
                }));
        }

        /// <summary>
        /// Three decimals: 0.123456 becomes 0.123.
        /// </summary>
        static float Round(float v) { return Mathf.Round(v * 1000f) / 1000f; }

        void Update()
        {
            // Refreshed every frame, so the swatch follows typing without listening to each field.
            if (image != null) image.color = Value;
        }

        /// <summary>
        /// x must sit two levels below the container; a field without a parent and grandparent
        /// throws here.
        /// </summary>
        public static void AddTo(GameObject row, InputField x, InputField y, InputField z, Action<Vector3> push)
        {
            // Parent to the row's container, not the row itself.
            Transform container = x.transform.parent.parent;

            // A minimum-width layout element keeps the swatch from being shrunk away by the layout.
            var go = new GameObject("MC_ColourSwatch", typeof(RectTransform), typeof(Image), typeof(Button), typeof(LayoutElement));
            go.transform.SetParent(container, false);
            var le = go.GetComponent<LayoutElement>();
            le.minWidth = 36f;
            le.preferredWidth = 36f;
            // Zero flexible width keeps the swatch from taking leftover row space.
            le.flexibleWidth = 0f;
            go.GetComponent<RectTransform>().sizeDelta = new Vector2(36f, 30f);
            var swatch = go.AddComponent<MC_RgbSwatch>();
            swatch.x = x; swatch.y = y; swatch.z = z; swatch.push = push;
        }
    }
}
