using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace GarneNo
{
    // Lays the item icons out in square cells whose column count fits the
    // panel's width, and sizes its own height to the rows it needs.
    //
    // While this is on, the node's own LayoutGroups and ContentSizeFitters are
    // switched off so they don't fight over the layout, and the node is pinned
    // to the top of its parent. Turning it off restores both.
    public class MC_IconGrid : MonoBehaviour
    {
        public float MinCell = 76f;   // smallest an icon cell goes before columns drop
        public float Gap = 8f;
        public float Pad = 8f;

        /// <summary>
        /// These are taken in OnEnable and put back in OnDisable.
        /// </summary>
        private Vector2 savedMin, savedMax, savedPivot, savedSize, savedPos;
        private readonly List<Behaviour> paused = new List<Behaviour>();

        private void OnEnable()
        {
            var rt = (RectTransform)transform;
            savedMin = rt.anchorMin; savedMax = rt.anchorMax; savedPivot = rt.pivot;
            savedSize = rt.sizeDelta; savedPos = rt.anchoredPosition;

            paused.Clear();
            // Only groups and fitters that were enabled are paused, so ones already off stay off
            // on restore.
            foreach (var fitter in GetComponents<LayoutGroup>())
                if (fitter.enabled) { fitter.enabled = false; paused.Add(fitter); }
            foreach (var fitter in GetComponents<ContentSizeFitter>())
                if (fitter.enabled) { fitter.enabled = false; paused.Add(fitter); }

            // Stretched across the top, so width follows the parent and height comes from
            // sizeDelta.y.
            rt.anchorMin = new Vector2(0f, 1f);
            rt.anchorMax = new Vector2(1f, 1f);
            rt.pivot = new Vector2(0.5f, 1f);
            rt.anchoredPosition = Vector2.zero;
        }
        private void OnDisable()
        {
            // Components destroyed in the meantime are skipped.
            foreach (var c in paused) if (c != null) c.enabled = true;
            paused.Clear();
            var rt = transform as RectTransform;
            if (rt != null)
            {
                rt.anchorMin = savedMin; rt.anchorMax = savedMax; rt.pivot = savedPivot;
                rt.sizeDelta = savedSize; rt.anchoredPosition = savedPos;
                LayoutRebuilder.MarkLayoutForRebuild(rt);
            }
        }

        private void LateUpdate()
        {
            var rt = (RectTransform)transform;
            float width = rt.rect.width;
            if (width <= 0f) return;

            float inner = width - Pad * 2f;
            // At width 400, inner is 384 and (384 + 8) / 84 = 4.67, giving 4 columns of (384 - 24)
            // / 4 = 90.
            int columns = Mathf.Max(1, Mathf.FloorToInt((inner + Gap) / (MinCell + Gap)));
            float cell = (inner - Gap * (columns - 1)) / columns;

            int placed = 0;
            for (int i = 0; i < transform.childCount; i++)
            {
                var child = transform.GetChild(i) as RectTransform;
                // Inactive children take no cell.
                if (child == null || !child.gameObject.activeSelf) continue;

                int col = placed % columns;
                int row = placed / columns;

                child.anchorMin = child.anchorMax = child.pivot = new Vector2(0f, 1f);
                child.sizeDelta = new Vector2(cell, cell);
                // Y is negative because rows run down from the top edge.
                child.anchoredPosition = new Vector2(Pad + col * (cell + Gap), -(Pad + row * (cell + Gap)));
                placed++;
            }

            // This rounds up: 9 icons in 4 columns need 3 rows, so the height is 16 + 270 + 16 =
            // 302.
            int rows = (placed + columns - 1) / columns;
            // With no visible children the height is 0, padding included.
            float wantedHeight = rows == 0 ? 0f : Pad * 2f + rows * cell + (rows - 1) * Gap;

            // Width follows the stretched anchors; only the height is ours.
            if (!Mathf.Approximately(rt.sizeDelta.y, wantedHeight) || rt.sizeDelta.x != 0f)
                rt.sizeDelta = new Vector2(0f, wantedHeight);
        }
    }
}
