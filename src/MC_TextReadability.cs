using System.Collections.Generic;
using HarmonyLib;
using UnityEngine;
using UnityEngine.UI;

namespace GarneNo
{
    /// <summary>
    /// Every label on the creator canvas gets a dark drop shadow. Labels are caught as they
    /// are enabled, through a hook on Text.OnEnable, and the canvas is swept when it comes
    /// into view; without the hook it is swept once a second.
    /// </summary>
    public class MC_TextReadability : MonoBehaviour
    {
        private static readonly Color ShadowColor = new Color(0f, 0f, 0f, 0.85f);
        private static bool hooked;
        private static bool tried;
        private static Transform canvas;
        private static readonly List<Text> later = new List<Text>();
        private static readonly List<Text> checking = new List<Text>();
        private float nextScan;
        private bool wasShown;

        private void Update()
        {
            // The patch is tried only once per run, even if it fails. On failure the once-a-second
            // sweep takes over.
            if (!tried)
            {
                tried = true;
                try
                {
                    var h = new Harmony("garneno.unitcreator.textshadow");
                    h.Patch(AccessTools.Method(typeof(Text), "OnEnable"),
                        postfix: new HarmonyMethod(typeof(MC_TextReadability), nameof(Enabled)));
                    hooked = true;
                }
                catch (System.Exception e)
                {
                    Debug.LogWarning("UC++ : text shadow hook failed, sweeping instead: " + e.Message);
                }
            }

            MCCreator m = MCCreator._instance;
            if (m == null || m.CreatorCanvas == null)
            {
                // Cleared so Enabled ignores labels while there is no creator canvas.
                canvas = null;
                wasShown = false;
                return;
            }
            canvas = m.CreatorCanvas.transform;

            // Labels enabled before they were put under the canvas are looked at again here.
            if (later.Count > 0)
            {
                // Worked from a copy so that later can be refilled while these are handled.
                checking.AddRange(later);
                later.Clear();
                foreach (Text t in checking)
                {
                    // A label that still is not under the canvas is dropped, not retried.
                    if (t != null && t.transform.IsChildOf(canvas)) Add(t);
                }
                checking.Clear();
            }
            if (hooked)
            {
                // With the hook, the whole canvas is swept only when it comes into view.
                bool shown = m.CreatorCanvas.activeInHierarchy;
                // Swept only on the frame the canvas goes from hidden to shown.
                if (shown && !wasShown) Sweep(m.CreatorCanvas);
                wasShown = shown;
                return;
            }
            // Unscaled time keeps the fallback sweep running while the game is paused.
            if (Time.unscaledTime < nextScan) return;
            nextScan = Time.unscaledTime + 1f;
            Sweep(m.CreatorCanvas);
        }

        /// <summary>Gives every label under the root a shadow.</summary>
        private static void Sweep(GameObject root)
        {
            foreach (Text t in root.GetComponentsInChildren<Text>(true)) Add(t);
        }

        /// <summary>
        /// Runs for every label the game enables; those under the creator canvas get a shadow.
        /// </summary>
        private static void Enabled(Text __instance)
        {
            try
            {
                if (canvas == null || __instance == null) return;
                if (__instance.transform.IsChildOf(canvas)) Add(__instance);
                // Not under the canvas yet, but it may be put there: looked at again the next
                // frame while the canvas shows.
                else if (canvas.gameObject.activeInHierarchy && later.Count < 4000) later.Add(__instance);
            }
            catch (System.Exception) { }
        }

        private static void Add(Text text)
        {
            // Only one shadow per label. Any existing Shadow, including an Outline (which derives
            // from Shadow), means the label is skipped.
            if (text.GetComponent<Shadow>() != null) return;
            Shadow s = text.gameObject.AddComponent<Shadow>();
            s.effectColor = ShadowColor;
            // Offsets the shadow 1.5 units right and 1.5 units down.
            s.effectDistance = new Vector2(1.5f, -1.5f);
        }
    }
}
