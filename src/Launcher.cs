/*
 * BepInEx plugin entry point that starts the mod in two timed phases. The constructor adopts the
 * config file, tidies files and runs MCInit. Awake then installs the battle hooks and diagnostic
 * tools and runs the stable ID self-test. Each of these is in its own try/catch, so a failure logs
 * a warning and the rest still run. The timings from both phases are logged together at the end of
 * Awake.
 */
using BepInEx;
using BepInEx.Bootstrap;
using System;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace GarneNo
{
    [BepInPlugin("garneno.unitcreator", "MC_UnitCreator", "2.2.0")]

    public class Launcher : BaseUnityPlugin
    {
        /// <summary>
        /// Static so the constructor and Awake can add to the same timing text.
        /// </summary>
        static readonly System.Text.StringBuilder startTimes = new System.Text.StringBuilder();
        static double startedAt;

        public Launcher()
        {
            // Measured from the constructor, so the total logged in Awake also covers BepInEx's
            // work between the two phases.
            startedAt = MC_LoadTiming.Now; // Timing
            MC_LoadTiming.Step(startTimes, "settings file and tidy-up", () => { MC_Cfg.Adopt(Config); MC_Files.Tidy(); });
            MC_LoadTiming.Step(startTimes, "paths and bundle", () => new MCInit().Init());
        }
        void Awake()
        {
            double t = MC_LoadTiming.Now;
            try { MC_CombatHooks.Install(); } catch (Exception e) { UnityEngine.Debug.LogWarning("UC++ : battle hooks: " + e.Message); }
            MC_LoadTiming.Add(startTimes, "settings and hooks", t);

            t = MC_LoadTiming.Now;
            try { MC_InputTrace.Install(); } catch (Exception e) { UnityEngine.Debug.LogWarning("UC++ : input trace: " + e.Message); }
            try { MC_FreezeWatch.Install(); } catch (Exception e) { UnityEngine.Debug.LogWarning("UC++ : freeze watch: " + e.Message); }
            try { MC_PerfReport.Install(); } catch (Exception e) { UnityEngine.Debug.LogWarning("UC++ : performance report: " + e.Message); }

            // SelfTest returns the number of failed checks; 0 is logged as OK, any other count as
            // "n failed".
            try { int n = MC_StableIds.SelfTest(); UnityEngine.Debug.Log("UC++ : stable save IDs " + (n == 0 ? "OK" : n.ToString() + " failed")); } catch (Exception e) { UnityEngine.Debug.LogWarning("UC++ : stable save IDs: " + e.Message); }
            MC_LoadTiming.Add(startTimes, "traces and checks", t);
            MC_LoadTiming.Log("UC++ core start-up " + MC_LoadTiming.Ms(startedAt) + " (includes BepInEx loading between the two parts): " + startTimes.ToString());
            // Called only after the timing line has been logged.
            MC_LoadTiming.SettingsLoaded();
        }
    }
}
