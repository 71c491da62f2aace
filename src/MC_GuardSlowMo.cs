/*
 * Answers a guard with a brief global slow-motion.
 */
using UnityEngine;

namespace GarneNo
{
    public class MC_GuardSlowMo : MC_GuardBase
    {
        public float timeScale = 0.3f;
        public float seconds = 0.6f;

        protected override void React(MC_MeleeRuntime rt, DataHandler attacker, Vector3 point, bool parry)
        {
            // The scale passed on is clamped to the range 0.05 to 1.
            MC_Vfx.SlowMo(Mathf.Clamp(timeScale, 0.05f, 1f), seconds);
        }
    }
}
