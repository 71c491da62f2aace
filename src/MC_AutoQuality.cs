using BepInEx.Configuration;
using UnityEngine;

namespace GarneNo
{
    // Optional auto-quality: while a battle is running, if frames drop below the threshold this lowers the
    // quality scale step by step so the fight stays smooth, and raises it back once there's headroom.
    // Off-battle it relaxes back to full quality.
    public static class MC_AutoQuality
    {
        /// <summary>
        /// When the feature is off, this reports 1 whatever the stored scale is.
        /// </summary>
        public static float Scale => MC_CombatHooks.AutoQualityCfg != null && MC_CombatHooks.AutoQualityCfg.Value ? scale : 1f;

        public static void Tick(float fps, float dt)
        {
            if (MC_CombatHooks.AutoQualityCfg == null || !MC_CombatHooks.AutoQualityCfg.Value || !MC_Battle.InBattleNow())
            {   // off, or not in battle: full quality again (slowly, so it isn't a visible pop)
                // The scale recovers at 0.5 per second, so going from the 0.35 floor back to 1
                // takes about 1.3 s.
                scale = Mathf.Min(1f, scale + dt * 0.5f);
                lowFor = 0; highFor = 0;
                return;
            }
            // Between 50 and 85 fps both timers reset. This band keeps the scale from flipping
            // back and forth on every frame.
            const float low = 50f, high = 85f;   // fps thresholds
            if (fps < low)
            {
                highFor = 0;
                lowFor += dt;
                // A cut needs a full second of continuous low fps. Going from 1 to the floor takes
                // six cuts (0.88, 0.76, 0.64, 0.52, 0.40, 0.35), so about 6 s.
                if (lowFor >= 1f) { lowFor = 0; scale = Mathf.Max(0.35f, scale - 0.12f); }   // cut ~12% a second, floor 35%
            }
            else if (fps > high)
            {
                lowFor = 0;
                highFor += dt;
                // Climbing back from 0.35 takes 11 steps (0.35 + 11 × 0.06 is clamped to 1), so
                // about 55 s of headroom.
                if (highFor >= 5f) { highFor = 0; scale = Mathf.Min(1f, scale + 0.06f); }    // rebuild ~6% every 5 s of headroom
            }
            else { lowFor = 0; highFor = 0; }
        }
        static float scale = 1f, lowFor, highFor;
    }
}
