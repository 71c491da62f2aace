/*
 * Rewards a guard with a timed speed buff on the holder and a matching trail.
 */
using UnityEngine;

namespace GarneNo
{
    public class MC_GuardHaste : MC_GuardBase
    {
        public float moveBonusPercent = 40f;
        public float attackBonusPercent = 40f;
        public float seconds = 3f;

        protected override void React(MC_MeleeRuntime rt, DataHandler attacker, Vector3 point, bool parry)
        {
            // Move is passed as a multiplier (40 gives 1.4), but attack is passed as a plain
            // fraction (0.4).
            MC_TimedBuff.For(rt.Holder)?.Set("mc_guardhaste", 1f + moveBonusPercent / 100f, attackBonusPercent / 100f, 0f, seconds);
            MC_Vfx.Trail(rt.Holder.mainRig.transform, new Color(1f, 0.9f, 0.4f, 0.6f), 0.3f, 0.3f, seconds);
        }
    }
}
