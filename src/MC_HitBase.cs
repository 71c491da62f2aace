using System;
using UnityEngine;
using Landfall.TABS;

namespace GarneNo
{
    /// <summary>
    /// Base for every gimmick effect that runs on a projectile's hit.
    /// A throwing effect is logged and reports no effect.
    /// </summary>
    public abstract class MC_HitBase : ProjectileHitEffect
    {
        protected abstract bool OnHit(HitData hit, Unit target);

        /// <summary>Finds the struck unit, checks the gates and runs OnHit, logging any exception.</summary>
        public override bool DoEffect(HitData hit)
        {
            try
            {
                var target = MC_PQ.UnitOf(hit);
                // When the gates refuse, OnHit never runs and no effect is reported.
                if (!MC_Gates.Pass(gameObject, target)) return false;

                return OnHit(hit, target);
            }
            catch (Exception e) { Debug.LogWarning("UC++ : " + GetType().Name + ": " + e.Message); return false; }
        }

        protected bool MyTeam(out Team team) { return MC_PFx.TryTeam(gameObject, out team); }

        protected bool IsFoe(Unit u)
        {
            Team t; bool ok = MyTeam(out t);
            // The team lookup's success flag is passed on even when the lookup fails, and
            // MC_PQ.IsFoe decides with it.
            return u != null && u.data != null && MC_PQ.IsFoe(u.data, ok, t);
        }
        protected bool IsFriend(Unit u)
        {
            Team t;
            // A friend needs a known team, the same team and to be alive.
            return u != null && u.data != null && MyTeam(out t) && u.Team == t && MC_PFx.Alive(u.data);
        }

        protected Unit Shooter { get { return MC_PFx.Shooter(gameObject); } }
        protected float BaseDamage { get { var ph = GetComponent<ProjectileHit>(); return ph != null ? ph.damage : 0f; } }

        /// <summary>
        /// Let the projectile hit teammates too, with its effects run before the damage.
        /// </summary>
        protected void LetAlliesBeHit()
        {
            var ph = GetComponent<ProjectileHit>();
            // Hitting teammates also turns off ignoring them, and runs the effects before the
            // damage.
            if (ph != null) { ph.alwaysHitTeamMates = true; ph.ignoreTeamMates = false; ph.callEffectsBeforeDamage = true; }
        }

        /// <summary>
        /// Defer an action past this hit through MC_PQ.Later.
        /// </summary>
        protected void AfterDamage(Action action) { MC_PQ.Later(0f, action); }

        /// <summary>
        /// Run the projectile's hit effects before its damage is dealt.
        /// </summary>
        protected void EffectsBeforeDamage()
        {
            var ph = GetComponent<ProjectileHit>();
            if (ph != null) ph.callEffectsBeforeDamage = true;
        }
    }
}
