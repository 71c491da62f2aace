/*
 * Four hit reactions on MC_HitBase, each overriding OnHit and returning false in every path:
 * reviving fallen teammates near the hit point, moving timed buffs from a foe onto the shooter,
 * trimming the shooter's ability cooldowns, and a short attack-speed buff on the shooter. They
 * rely on the base's Shooter, IsFoe and MyTeam.
 */
using Landfall.TABS;
using UnityEngine;

namespace GarneNo
{
    // Hit effects that reach beyond the hit: wide revives, theft and refunds.
    public class MC_ReviveOnImpact : MC_HitBase
    {
        public float radius = 4f;
        public float healthPercent = 50f;
        public int count = 1;

        protected override bool OnHit(HitData hit, Landfall.TABS.Unit target)
        {
            // Without a team there is no one to revive, so the hit does nothing.
            if (!base.MyTeam(out var team)) return false;
            int done = 0;
            foreach (var data in MC_PFx.Units())
            {
                // count caps successful revives, not units checked; a failed ReviveInPlace does
                // not use one up.
                if (done >= count) break;
                // Only dead units of the caster's team with both a main rig and a unit qualify.
                if (data == null || !data.Dead || data.team != team ||
                    data.mainRig == null || data.unit == null) continue;
                if ((data.mainRig.position - hit.point).magnitude > radius) continue;
                // healthPercent 50 gives 0.5; out-of-range values are clamped, so 0 becomes 0.01
                // and 250 becomes 1.
                if (MC_BodySnapshot.ReviveInPlace(data.unit, team,
                        Mathf.Clamp(healthPercent, 1f, 100f) / 100f))
                {
                    done++;
                    MC_PFx.Pulse(MC_PFx.Ground(data.mainRig.position), 1.5f, 0.1f,
                        new Color(0.6f, 1f, 0.6f), 0.1f, 0.5f);
                }
            }
            return false;
        }
    }

    // Takes one timed buff off the target and puts it on the caster.
    public class MC_StealBuff : MC_HitBase
    {
        public float duration = 6f;

        protected override bool OnHit(HitData hit, Landfall.TABS.Unit target)
        {
            var me = Shooter;
            if (!IsFoe(target) || me == null || !MC_PFx.Alive(me.data)) return false;
            var victim = target.GetComponent<MC_TimedBuff>();
            // The bolt and note appear only when StealInto reports more than zero buffs moved.
            if (victim != null && victim.StealInto(MC_TimedBuff.For(me.data), duration) > 0)
            {
                MC_PFx.Bolt(target.data.mainRig.position, me.data.mainRig.position,
                    new Color(1f, 0.85f, 0.3f), 0.05f, 0.4f);
                MC_PFx.Note("buff stolen");
            }
            return false;
        }
    }

    // Spent-ability cooldowns come off the caster for every hit.
    public class MC_CooldownRefund : MC_HitBase
    {
        public float secondsPerHit = 1f;

        protected override bool OnHit(HitData hit, Landfall.TABS.Unit target)
        {
            var me = Shooter;
            // A hit on a non-foe, or a shooter without IAbilityUnit, refunds nothing.
            var ab = me != null && IsFoe(target) ? me.GetComponent<IAbilityUnit>() : null;
            if (ab != null) ab.ReduceCooldowns(secondsPerHit);
            return false;
        }
    }

    // The caster's own attacks come faster for a short while each time this lands.
    public class MC_QuickReload : MC_HitBase
    {
        public float attackSpeed = 60f;
        public float duration = 2f;

        protected override bool OnHit(HitData hit, Landfall.TABS.Unit target)
        {
            var me = Shooter;
            // attackSpeed is given in percent, so 60 becomes 0.6, set under the fixed key
            // "mc_reload"; the ?. skips the buff when For returns null.
            if (IsFoe(target) && me != null && MC_PFx.Alive(me.data))
                MC_TimedBuff.For(me.data)?.Set("mc_reload", 1f,
                    attackSpeed / 100f, 0f, duration);
            return false;
        }
    }
}
