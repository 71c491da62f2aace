using System.Collections.Generic;
using HarmonyLib;
using UnityEngine;
using UnityEngine.UI;

namespace GarneNo
{
    // records every Time.timeScale change we make, with the unscaled clock, so
    // a watcher can tell whether time is stuck on one of ours.
    public static class MC_TimeGuard
    {
        public static float Scale = 1f;
        /// <summary>
        /// This only matters once Scale drops below 0.99. Until Note runs, Scale is 1, so
        /// StuckOnOurs stays false.
        /// </summary>
        public static float SetAt = -100f;
        static readonly List<float> recent = new List<float>();
        static readonly List<float> recentAt = new List<float>();

        public static void Note(float scale)
        {
            Scale = scale;
            SetAt = Time.unscaledTime;
            // Note never prunes. The lists are trimmed only when Restored runs.
            recent.Add(scale);
            recentAt.Add(SetAt);
        }

        // someone (not us) changed the clock. If the new scale is one we set
        // within the last 20 seconds, keep tracking it; otherwise call it a
        // recovery to normal time.
        public static void Restored(float scale)
        {
            // The loop walks backwards so RemoveAt does not skip the entry that slides into the
            // freed slot.
            for (int i = recent.Count - 1; i >= 0; i--) if (Time.unscaledTime - recentAt[i] > 20f) { recent.RemoveAt(i); recentAt.RemoveAt(i); }
            bool recognised = false;
            // Scales within 0.01 of a recent one count as ours.
            foreach (var r in recent) if (Mathf.Abs(r - scale) < 1e-2f) { recognised = true; break; }
            if (recognised && scale < 0.99f) Scale = scale; else Scale = 1f;
        }

        public static bool StuckOnOurs(float after)
        {
            // Example: Note(0.3) at t=10 and after=5 gives true from t>15, as long as timeScale is
            // still within 0.02 of 0.3.
            return Scale < 0.99f && Mathf.Abs(Time.timeScale - Scale) < 0.02f && Time.unscaledTime - SetAt > after;
        }
    }

    // gives font-less UI texts the built-in Arial font and refreshes them.
    public static class MC_TextRescue
    {
        static Font arial;
        public static void Fix(GameObject root)
        {
            if (root == null) return;
            try
            {
                // A failed lookup leaves this null, and it is tried again on the next call.
                if (arial == null) arial = Resources.GetBuiltinResource<Font>("Arial.ttf");
                foreach (var t in root.GetComponentsInChildren<Text>(true))
                {
                    if (t.font == null && arial != null) t.font = arial;
                    if (!string.IsNullOrEmpty(t.text)) t.SetAllDirty();
                }
            }
            catch (System.Exception) { }
        }
    }
}
