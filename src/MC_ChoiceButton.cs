using System;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace GarneNo
{
    /// <summary>
    /// Click-to-open list for choice-of-N editor fields, using the shared option
    /// picker of MC_EditorTools.
    /// </summary>
    public class MC_ChoiceButton : MonoBehaviour, IPointerClickHandler
    {
        private string title;
        private string[] choices;
        private int current;
        private Action<int> picked;
        private bool on;
        private Text shown;

        /// <summary>
        /// Captured only while hidOwn is false, so calling On again does not save the
        /// already-transparent colour.
        /// </summary>
        private Color ownColour = Color.white;
        private bool hidOwn;

        /// <summary>
        /// Frame the picker was last opened on, so a click seen twice in one
        /// frame opens it only once.
        /// </summary>
        private int openedFrame = -1;

        /// <summary>
        /// Disables the input, hides its own text and shows the chosen option in
        /// a label laid over it.
        /// </summary>
        public void On(InputField input, string label, string[] options, int value, Action<int> onPick)
        {
            title = label;
            choices = options;
            current = value;
            picked = onPick;
            on = true;

            input.interactable = false;
            Text src = input.textComponent;
            if (src != null)
            {
                if (!hidOwn)
                {
                    ownColour = src.color;
                    hidOwn = true;
                }
                // Alpha 0 hides the text but keeps the field and its layout.
                src.color = new Color(ownColour.r, ownColour.g, ownColour.b, 0f);
            }
            if (input.placeholder != null)
                input.placeholder.color = new Color(
                    input.placeholder.color.r, input.placeholder.color.g,
                    input.placeholder.color.b, 0f);

            // The label is created once, as a sibling with the text's rect, and reused across On
            // and Off.
            if (shown == null && src != null)
            {
                GameObject go = new GameObject(
                    "MC_ChoiceLabel", typeof(RectTransform));
                go.transform.SetParent(src.transform.parent, false);
                RectTransform rt = src.rectTransform;
                RectTransform t = (RectTransform)go.transform;
                t.anchorMin = rt.anchorMin;
                t.anchorMax = rt.anchorMax;
                t.pivot = rt.pivot;
                t.anchoredPosition = rt.anchoredPosition;
                t.sizeDelta = rt.sizeDelta;
                shown = go.AddComponent<Text>();
                shown.font = src.font;
                shown.fontSize = src.fontSize;
                shown.fontStyle = src.fontStyle;
                shown.alignment = src.alignment;
                shown.resizeTextForBestFit = src.resizeTextForBestFit;
                shown.resizeTextMinSize = src.resizeTextMinSize;
                shown.resizeTextMaxSize = src.resizeTextMaxSize;
                shown.horizontalOverflow = HorizontalWrapMode.Overflow;
                // Clicks pass through the label to this field.
                shown.raycastTarget = false;
            }
            if (shown != null)
            {
                shown.gameObject.SetActive(true);
                shown.color = Color.white;
                // value must index options. An out-of-range value throws here.
                shown.text = options[value] + "  \u25BE";
            }
        }

        /// <summary>
        /// Whether the current press started on this field.
        /// </summary>
        private bool pressedInside;

        /// <summary>
        /// Both this and Update can open on the same release. openedFrame makes the second call a
        /// no-op.
        /// </summary>
        public void OnPointerClick(PointerEventData e)
        {
            Open();
        }

        /// <summary>
        /// Opens the picker when a press that started on this field is released
        /// on it.
        /// </summary>
        private void Update()
        {
            if (!on || choices == null)
            {
                pressedInside = false;
                return;
            }
            if (Input.GetMouseButtonDown(0))
                pressedInside = !PickerOpen() && Under(Input.mousePosition);
            if (Input.GetMouseButtonUp(0))
            {
                bool commit = pressedInside && Under(Input.mousePosition);
                pressedInside = false;
                if (commit)
                    Open();
            }
        }

        /// <summary>
        /// Whether the shared option picker is already open.
        /// </summary>
        private static bool PickerOpen()
        {
            MC_EditorTools t = MC_EditorTools.Instance;
            return t != null && t.optionTitle != null;
        }

        /// <summary>
        /// Whether the screen point lies over this field.
        /// </summary>
        private bool Under(Vector3 mouse)
        {
            RectTransform rt = transform as RectTransform;
            if (rt == null || !rt.gameObject.activeInHierarchy)
                return false;
            Canvas canvas = GetComponentInParent<Canvas>();
            // Overlay canvases need a null camera for the hit test.
            Camera cam = canvas == null || canvas.renderMode == RenderMode.ScreenSpaceOverlay
                ? null : canvas.worldCamera;
            return RectTransformUtility.RectangleContainsScreenPoint(rt, mouse, cam);
        }

        /// <summary>
        /// Opens the shared option picker at most once a frame and shows the
        /// option picked.
        /// </summary>
        private void Open()
        {
            if (!on || choices == null || openedFrame == Time.frameCount || PickerOpen())
                return;
            openedFrame = Time.frameCount;
            MC_EditorTools.OpenOptionPicker(title, choices, current, i =>
            {
                // current and the label use i clamped to the list, so -1 shows the first option.
                current = Mathf.Clamp(i, 0, choices.Length - 1);
                if (shown != null)
                    shown.text = choices[current] + "  \u25BE";
                picked?.Invoke(i);
            });
        }

        /// <summary>Hides the label and gives the input back its own text.</summary>
        public void Off(InputField input)
        {
            on = false;
            if (shown != null)
                shown.gameObject.SetActive(false);
            if (input != null)
            {
                input.interactable = true;
                if (input.textComponent != null && hidOwn)
                    input.textComponent.color = ownColour;
                if (input.placeholder != null)
                {
                    Color c = input.placeholder.color;
                    // The placeholder comes back at alpha 0.5, whatever it was before On.
                    input.placeholder.color = new Color(c.r, c.g, c.b, 0.5f);
                }
            }
        }
    }
}
