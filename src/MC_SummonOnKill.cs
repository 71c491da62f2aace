using HarmonyLib;
using Landfall.TABS;
using UnityEngine;

namespace GarneNo
{
    /// <summary>
    /// When a hit kills an enemy, the chosen unit (or a copy of the one that
    /// fell) is summoned for the attacker's team in its place.
    /// </summary>
    public class MC_SummonOnKill : MC_HitBase
    {
        public string unitId = "";
        public int count = 1;

        private void Awake() { EffectsBeforeDamage(); }

        protected override bool OnHit(HitData hit, Unit target)
        {
            Team team;
            // The team is captured now, at hit time, for the summons.
            if (!IsFoe(target) || !MyTeam(out team)) return false;

            Unit struck = target;
            // Death is checked only after the hit's damage lands, so only a killing hit summons.
            AfterDamage(delegate
            {
                if (struck == null || struck.data == null || !struck.data.Dead) return;
                UnitBlueprint bp = MC_UnitPowerStore.UnitById(unitId);
                // An unknown or empty unitId summons a copy of the fallen unit.
                if (bp == null) bp = struck.unitBlueprint;
                if (bp != null)
                {
                    // Between 1 and 10 units are summoned.
                    MC_UnitOps.SpawnUnits(bp, Mathf.Clamp(count, 1, 10), struck.data.mainRig.position, Vector3.forward, team, 100f, true);
                    MC_PFx.Note("summoned on kill");
                }
            });
            return false;
        }
    }
}
