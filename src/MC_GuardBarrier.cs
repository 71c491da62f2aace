/*
 * Grants a damage shield per guard: React refills a capped absorb pool and restarts its timer, and
 * OnHolderHurt spends the pool against incoming damage.
 */
using UnityEngine;

namespace GarneNo
{
    public class MC_GuardBarrier : MC_GuardBase
    {
        public float absorb = 40f;
        public float maxAbsorb = 120f;
        public float lasts = 4f;

        private float pool;
        private float until;

        protected override void React(MC_MeleeRuntime rt, DataHandler attacker, Vector3 point, bool parry)
        {
            // Repeated guards stack up to the cap, so 100 + 40 gives 120.
            pool = Mathf.Min(maxAbsorb, pool + absorb);
            until = Time.time + lasts;
            MC_PFx.Pulse(rt.HolderPos + Vector3.up, 1.2f, 0.6f, new Color(0.5f, 0.8f, 1f), 0.08f, 0.3f);
        }

        public override void OnHolderHurt(MC_MeleeRuntime rt, ref float damage, Landfall.TABS.Unit damager, int kind)
        {
            if (pool <= 0f || Time.time > until) { pool = 0f; return; }
            // For example, a pool of 30 against 50 damage lets 20 through and empties the pool.
            float absorbed = Mathf.Min(pool, damage); pool -= absorbed; damage -= absorbed;
        }
    }
}
