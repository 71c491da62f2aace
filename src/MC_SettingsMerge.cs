/*
 * Apply creates the BeamStruggles entry once, derives the merged values from the switches
 * currently stored, and writes them back out. It then hooks change events, so later edits to the
 * strength or the beam mode re-sync the switches. The carry steps read the old switches first, so
 * on load the stored switches decide the merged value, and after that the merged value drives
 * them. Entries that are still null are skipped throughout.
 */
using BepInEx.Configuration;
using System;
using UnityEngine;

namespace GarneNo
{
    /// <summary>
    /// Keeps merged settings in agreement. The hit-stop strength drives both
    /// hit-stop switches, paired switches are kept matching, and a single
    /// Beam Struggles setting drives BeamClashes and BeamClashesAllBeams
    /// (0 off, 1 UC++ main beam, 2 every beam).
    /// </summary>
    public static class MC_SettingsMerge
    {
        public static ConfigEntry<int> BeamMode;
        static bool hooked;

        public static void Apply()
        {
            try
            {
                ConfigFile f = MC_Cfg.File;
                using (MC_Cfg.Quiet())
                {
                    if (BeamMode == null)
                        BeamMode = f.Bind("Battle", "BeamStruggles", 1,
                            "Beam struggles: 0 = off, " +
                            "1 = UC++ beams (the main beam: Kamehameha and the like), " +
                            "2 = every beam (also eye beams, Special Beam Cannon, Cero, Hollow Purple...). " +
                            "Sets BeamClashes and BeamClashesAllBeams.");
                    HitStopCarry();
                    BeamCarry();
                    Pair(MC_FrameCfg.AbilityPoses, MC_CombatHooks.AutoPosesCfg);
                    Pair(MC_FrameCfg.GuardAnims, MC_FrameCfg.Poses);
                }
                // The flag keeps a repeated Apply from adding a second handler. HitStopScale gets
                // its handler only if it exists on the first run.
                if (!hooked)
                {
                    hooked = true;
                    if (MC_CombatHooks.HitStopScale != null)
                        MC_CombatHooks.HitStopScale.SettingChanged += delegate { HitStopSync(); };
                    BeamMode.SettingChanged += delegate { BeamSync(); };
                }
            }
            catch (Exception e) { Debug.LogWarning("UC++ : merged settings: " + e.Message); }
        }

        // with both hit-stop switches off, the strength is turned off too
        static void HitStopCarry()
        {
            ConfigEntry<float> scale = MC_CombatHooks.HitStopScale;
            if (scale == null) return;
            // Example: a strength of 1.0 with both switches off drops to 0 and both stay off; with
            // either switch on, the strength stays 1.0 and HitStopSync turns both on.
            if (!(MC_CombatHooks.On(MC_CombatHooks.HitStop, true)
                || MC_CombatHooks.On(MC_FxStyle.HeavyHitStop, true)) && scale.Value > 0.5f) scale.Value = 0f;
            HitStopSync();
        }

        static void HitStopSync()
        {
            // The threshold is 0.5, and a missing strength entry counts as on.
            bool on = MC_CombatHooks.HitStopScale == null || MC_CombatHooks.HitStopScale.Value > 0.5f;
            Set(MC_CombatHooks.HitStop, on);
            Set(MC_FxStyle.HeavyHitStop, on);
        }

        static void BeamCarry()
        {
            bool eyes = MC_CombatHooks.On(MC_CombatHooks.BeamClashes, true);
            bool all = MC_Mech2Cfg.AllBeamClashes != null && MC_Mech2Cfg.AllBeamClashes.Value;
            // BeamClashes and AllBeamClashes both on gives 2, and BeamClashes alone gives 1. With
            // BeamClashes off the mode is 0 whatever AllBeamClashes holds, so BeamSync then turns
            // AllBeamClashes off.
            int mode = eyes ? (all ? 2 : 1) : 0;
            if (BeamMode.Value != mode) BeamMode.Value = mode;
            BeamSync();
        }

        static void BeamSync()
        {
            // Only the local copy is clamped: a stored 5 acts as 2 but stays 5 in the entry.
            int m = Mathf.Clamp(BeamMode.Value, 0, 2);
            Set(MC_CombatHooks.BeamClashes, m >= 1);
            Set(MC_Mech2Cfg.AllBeamClashes, m == 2);
        }

        // two switches that must answer together are both turned on when they disagree
        static void Pair(ConfigEntry<bool> a, ConfigEntry<bool> b)
        {
            if (a != null && b != null && a.Value != b.Value) { a.Value = true; b.Value = true; }
        }

        static void Set(ConfigEntry<bool> e, bool v)
        {
            // Null entries are skipped, and an entry already holding the value is not written.
            if (e != null && e.Value != v) e.Value = v;
        }

        /// <summary>
        /// Indexed by the clamped mode, 0 to 2.
        /// </summary>
        public static readonly string[] BeamNames = { "Off", "UC++ beams", "Every beam" };
    }
}
