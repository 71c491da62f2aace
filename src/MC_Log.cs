using UnityEngine;

namespace GarneNo
{
    /// Debug.Log for the mod's chatter, dropped when the detailed-logging switch is off.
    public static class MC_Log
    {
        public static void Info(object message)
        {
            // The switch is checked on every call, and nothing is cached here.
            if (MC_CombatHooks.On(MC_CombatHooks.DetailedLog, true))
                Debug.Log(message);
        }
    }
}
