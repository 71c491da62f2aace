using System;
using UnityEngine;

namespace GarneNo
{
    // Collapse battle-only visual state as soon as a battle ends, instead of letting it expire on its own
    // clock: post effects are ended, domain lines destroyed, the screen tint cleared, and the plugin's
    // battle devices restored.
    public static class MC_BattleEnd
    {
        /// <summary>
        /// Edge detector: Cleanup runs once on each live-to-not-live transition, not every frame
        /// after a battle.
        /// </summary>
        static bool wasInBattle;

        // the game's own answer OR a producing battle the game hasn't entered (MC_Feel.TryActive)
        public static bool Live { get { return MC_Battle.InBattleNow() || MC_Feel.TryActive; } }

        public static void Tick()
        {
            // Live is read once so the start check and the end check see the same answer.
            bool live = Live;
            if (live && !wasInBattle)
                MC_Debug.Crumb("battle", "battle started (" + MC_SceneCache.Units().Length + " units)");
            if (wasInBattle && !live)
            {
                MC_Debug.Crumb("battle", "battle ended");
                Cleanup();
            }
            wasInBattle = live;
            // Per-combat maps drop their dead units' entries, at most every five seconds.
            MC_BattleReset.Tick();
        }

        // everything battle-only, cleared at once
        public static void Cleanup()
        {
            // If one step throws, the remaining steps and the BattleEnded hook are skipped for
            // this transition; the exception is only logged.
            try
            {
                foreach (var p in UnityEngine.Object.FindObjectsOfType<MC_PostFx>())
                    if (p != null) p.End(0.30f);
                // world-space domain lines are battle-only geometry
                foreach (var lr in UnityEngine.Object.FindObjectsOfType<LineRenderer>())
                    if (lr != null && lr.gameObject.name.StartsWith("MC_Domain"))
                        UnityEngine.Object.Destroy(lr.gameObject);
                MC_CombatHud.Tint(Color.clear, 0);
                MC_PB.Cleanup();
                MC_Impact.Restore();        // battle's slow-mo/EMP/critical devices -- plugin-owned
                // The hook runs last, after the plugin's own battle state has been reset.
                if (MC_Hooks.BattleEnded != null)
                    MC_Hooks.BattleEnded();
            }
            catch (Exception e) { Debug.LogWarning("UC++ : battle-end cleanup: " + e.Message); }
        }
    }
}
