using System.Collections.Generic;
using System.Diagnostics;
using System.Text;
using UnityEngine;

namespace GarneNo
{
    /// Logs where UC++'s time goes when its screen opens, and when the editor draws slowly.
    public static class MC_LoadTiming
    {
        static readonly Stopwatch clock = Stopwatch.StartNew();
        static readonly List<string> early = new List<string>();
        static bool settingsKnown;
        static double clickedAt = -1d, sceneAt = -1d;
        /// <summary>
        /// Starts true, so no first-frame line is logged before a scene load.
        /// </summary>
        static bool firstFrameLogged = true;
        static int slowFrames;

        /// Ms since this class was first used.
        public static double Now => clock.Elapsed.TotalMilliseconds;

        /// <summary>
        /// A negative interval shows as 0 ms.
        /// </summary>
        public static string Ms(double since) => System.Math.Max(0d, Now - since).ToString("0") + " ms";

        /// Times a step and adds its name and time to the line being built.
        public static void Step(StringBuilder? into, string name, System.Action step)
        {
            double t = Now;
            // The time is added even when the step throws, and the exception still propagates.
            try { step(); }
            finally { Add(into, name, t); }
        }

        public static void Add(StringBuilder? into, string name, double since)
        {
            if (into == null) return;
            if (into.Length > 0) into.Append(", ");
            into.Append(name).Append(' ').Append(Ms(since));
        }

        /// A timing line. While neither the settings nor the logging switch exist yet, it is held. Held lines are logged
        /// through MC_Log once the settings are loaded.
        public static void Log(string what)
        {
            string line = "UC++ : timing " + what;
            // Also handed to the performance report, whatever the logging switch says.
            try { MC_PerfReport.NoteLoadLine(what); } catch (System.Exception) { }
            // Lines are held until SettingsLoaded runs or DetailedLog exists. early is locked
            // everywhere it is touched.
            if (!settingsKnown && MC_CombatHooks.DetailedLog == null)
            {
                lock (early) { early.Add(line); }
                return;
            }
            MC_Log.Info(line);
        }

        public static void SettingsLoaded()
        {
            settingsKnown = true;
            string[] held;
            lock (early) { held = early.ToArray(); early.Clear(); }
            // The held lines are logged after the lock is released.
            foreach (string line in held) MC_Log.Info(line);
        }

        /// Called when the editor button is pressed.
        public static void Clicked()
        {
            clickedAt = Now;
        }

        /// Called when the editor scene has started.
        public static void SceneLoaded()
        {
            sceneAt = Now;
            firstFrameLogged = false;
            slowFrames = 0;
            Log("UC++ scene loaded " + (clickedAt >= 0d ? Ms(clickedAt) + " after the UC++ button" : "(no button press seen)"));
            // Cleared so that a later load without a button press reports none seen.
            clickedAt = -1d;
        }

        /// Called each Update while the editor is the open screen, with the frame's unscaled delta.
        public static void EditorFrame(float unscaledDelta)
        {
            if (!firstFrameLogged)
            {
                firstFrameLogged = true;
                // The loading frame's delta includes the whole load, so this frame only logs and
                // skips the slow-frame check.
                if (sceneAt >= 0d) Log("first UC++ editor update " + Ms(sceneAt) + " after the scene loaded (the next \"slow UC++ frame\" line is the whole loading frame)");
                return;
            }
            // At most 20 frames of a quarter second or more per scene load.
            if (unscaledDelta >= 0.25f && slowFrames < 20)
            {
                slowFrames++;
                string mode = "?";
                try { mode = MCCreatorController._instance.CurrentMode.ToString(); } catch (System.Exception) { }
                Log("slow UC++ frame " + (unscaledDelta * 1000f).ToString("0") + " ms (mode " + mode + ")");
            }
        }
    }
}
