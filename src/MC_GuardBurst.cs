/*
 * Answers a guard with a shockwave around the holder: a ground ring and a flash play, then each
 * foe in the radius takes a share of weapon damage and is shoved outward.
 */
using UnityEngine;

namespace GarneNo
{
    public class MC_GuardBurst : MC_GuardBase
    {
        public float radius = 3.5f;
        public float damagePercent = 50f;
        public float force = 8f;
        public Vector3 colour = new Vector3(1f, 0.9f, 0.5f);

        protected override void React(MC_MeleeRuntime rt, DataHandler attacker, Vector3 point, bool parry)
        {
            Vector3 center = rt.HolderPos;
            MC_PFx.Pulse(MC_PFx.Ground(center), 0.3f, radius, MC_MeleeBase.C(colour, 1f), 0.12f, 0.35f);
            MC_Vfx.Flash(center + Vector3.up, MC_MeleeBase.C(colour, 1f), 5f, 5f, 0.2f);
            foreach (DataHandler foe in rt.Foes(center, radius))
            {
                // The direction is flattened to the horizontal, so the push is purely outward,
                // with a fixed upward lift added below.
                Vector3 dir = MC_PQ2.Flat(foe.mainRig.position - center).normalized;
                // With the default 50 percent, a 20-damage weapon deals 10.
                rt.Hurt(foe, rt.WeaponDamage * damagePercent / 100f, dir, "Guard Burst");
                MC_UnitOps.Impulse(foe, dir * force + Vector3.up * 2f);
            }
        }
    }
}
