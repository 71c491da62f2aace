/*
 * Draws a health bar and a text tag above the head of each registered unit as screen-space IMGUI.
 * Add registers a unit and, on first use, creates one hidden, scene-persistent host whose OnGUI
 * does all drawing, while Remove unregisters. The unit list and host reference are static, so
 * registration needs no existing instance. Each repaint projects the head through the model
 * viewer's camera or the main camera, scales the marks by distance and prunes destroyed units.
 */
using System.Collections.Generic;
using UnityEngine;

namespace GarneNo
{
    /// <summary>
    /// Viewport dressing that lives where your head looks: each marked unit gets its
    /// own always-on-top bar and tag, drawn from OnGUI. Component-based, so it leaks
    /// nothing if a unit is cleaned up underneath it; OnGUI sweeps the dead.
    /// </summary>
    public class MC_Ed2Bars : MonoBehaviour
    {
        private static MC_Ed2Bars instance;
        /// <summary>
        /// Contains in Add keeps a unit from being listed twice.
        /// </summary>
        private static readonly List<MC_Ed2Unit> units = new List<MC_Ed2Unit>();

        public static void Add(MC_Ed2Unit u)
        {
            if (!units.Contains(u)) units.Add(u);
            if (instance == null)
            {
                GameObject holder = new GameObject("MC_Ed2Bars");
                DontDestroyOnLoad(holder);
                // HideAndDontSave keeps the host out of the hierarchy and out of saved scenes.
                holder.hideFlags = HideFlags.HideAndDontSave;
                instance = holder.AddComponent<MC_Ed2Bars>();
            }
        }

        public static void Remove(MC_Ed2Unit u) { units.Remove(u); }

        // The model viewer's camera when it is up, else Camera.main.
        private static Camera ViewCamera()
        {
            // Any exception while reaching the viewer camera, such as a null viewer instance,
            // falls back to Camera.main.
            try
            {
                GameObject mc = MCModelViewer._instance.ModelCam;
                if (mc != null && mc.activeInHierarchy && MC_EditorTools.EditorVisible)
                {
                    Camera vc = mc.GetComponent<Camera>();
                    if (vc != null && vc.enabled) return vc;
                }
            }
            catch (System.Exception) { }
            return Camera.main;
        }

        private GUIStyle tagStyle, shadowStyle;

        private void OnGUI()
        {
            // OnGUI runs for several events per frame, and drawing only on Repaint draws each mark
            // once.
            if (Event.current.type != EventType.Repaint || units.Count == 0 || MC_CombatHooks.OverheadHidden) return;
            Camera cam = ViewCamera();
            if (cam == null) return;
            // Styles are built once and reused, with font size and colour overwritten per unit.
            if (tagStyle == null)
            {
                tagStyle = new GUIStyle
                {
                    alignment = TextAnchor.MiddleCenter,
                    fontStyle = FontStyle.Bold,
                    fontSize = 14
                };
                shadowStyle = new GUIStyle(tagStyle);
                shadowStyle.normal.textColor = new Color(0f, 0f, 0f, 0.85f);
            }
            // Walking backwards lets RemoveAt drop entries without skipping the next one.
            for (int i = units.Count - 1; i >= 0; i--)
            {
                MC_Ed2Unit mk = units[i];
                if (mk == null) { units.RemoveAt(i); continue; }
                DataHandler d = mk.data;
                if (d == null || d.Dead || d.head == null) continue;
                // The head offset scales with the unit, clamped so very small or very
                // large units keep their mark close to the head.
                float size = Mathf.Clamp(mk.transform.lossyScale.y, 0.5f, 6f);
                Vector3 head = d.head.position + Vector3.up * 0.45f * size;
                Vector3 sp = cam.WorldToScreenPoint(head);
                // Points behind or almost at the camera plane are skipped.
                if (sp.z <= 0.1f) continue;
                // Shrinks with distance, within limits.
                float s = Mathf.Clamp(9f / sp.z, 0.45f, 1.7f);
                float x = sp.x;
                // Screen y grows upward but GUI y grows downward.
                float y = Screen.height - sp.y;
                // A near-zero maxHealth counts as full health.
                float frac = d.maxHealth > 0.01f ? Mathf.Clamp01(d.health / d.maxHealth) : 1f;
                bool draw = mk.bar && (!mk.hurtOnly || frac < 0.999f);
                float bottom = y;
                if (draw)
                {
                    float w = 70f * mk.barWidth * s;
                    float h = 8f * mk.barHeight * s;
                    Rect barRect = new Rect(x - w * 0.5f, bottom - h, w, h);
                    GUI.DrawTexture(new Rect(barRect.x - 1f, barRect.y - 1f, barRect.width + 2f, barRect.height + 2f),
                        MC_EditorTools.Solid(new Color(0f, 0f, 0f, 0.8f)));
                    // Health at or below 0.15 shows barLow, at or above 0.75 shows barColour, and
                    // at 0.45 shows a halfway blend.
                    Color fill = Color.Lerp(mk.barLow, mk.barColour, Mathf.Clamp01((frac - 0.15f) / 0.6f));
                    GUI.DrawTexture(new Rect(barRect.x, barRect.y, barRect.width * frac, barRect.height), MC_EditorTools.Solid(fill));
                    // The tag sits above the bar.
                    bottom -= h + 3f;
                }
                if (mk.tag && !string.IsNullOrEmpty(mk.tagText))
                {
                    // tagSize 1 at scale 1 gives 14 points, kept within 8 to 48.
                    int size14 = Mathf.Clamp(Mathf.RoundToInt(14f * mk.tagSize * s), 8, 48);
                    tagStyle.fontSize = size14;
                    shadowStyle.fontSize = size14;
                    tagStyle.normal.textColor = mk.tagColour;
                    Rect lbl = new Rect(x - 150f, bottom - size14 - 4f, 300f, size14 + 4f);
                    // The shadow is drawn first and one pixel down-right so the coloured text sits
                    // on top.
                    GUI.Label(new Rect(lbl.x + 1f, lbl.y + 1f, lbl.width, lbl.height), mk.tagText, shadowStyle);
                    GUI.Label(lbl, mk.tagText, tagStyle);
                }
            }
        }
    }
}
