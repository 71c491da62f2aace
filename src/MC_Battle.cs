using Landfall.TABS;
using Landfall.TABS.GameMode;
using Landfall.TABS.GameState;
using UnityEngine;

namespace GarneNo
{
    // Battle boundary = what the game says: the registered GameStateManager service's state, and the
    // current game mode's MatchOver flag.
    public static class MC_Battle
    {
        static GameStateManager gsm;
        static GameModeService modes;

        public static bool InBattleNow()
        {
            // The lookup is cached once it succeeds; while the service is missing, it is retried
            // on every call.
            if (gsm == null) gsm = ServiceLocator.GetService<GameStateManager>();
            return gsm != null && gsm.GameState == GameState.BattleState;
        }

        public static bool MatchOver()
        {
            if (modes == null) modes = ServiceLocator.GetService<GameModeService>();
            // A missing service or game mode counts as "not over".
            return modes != null && modes.CurrentGameMode != null && modes.CurrentGameMode.MatchOver;
        }
    }
}
