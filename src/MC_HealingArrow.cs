/*
 * Heals a friendly unit the arrow strikes by heal, shows a green pulse on it and ends the arrow
 * through MC_PFx.Kill; hits on any other unit are ignored.
 */
using Landfall.TABS;
using UnityEngine;

namespace GarneNo
{
    public class MC_HealingArrow : MC_HitBase
    {
        public float heal = 40f;

        private void Awake()
        {
            LetAlliesBeHit();  // this one heals, so it may hit its own team
        }

        protected override bool OnHit(HitData hit, Unit target)
        {
            if (!IsFriend(target)) return false;
            MC_PFx.Heal(target.data, heal);
            MC_PFx.Pulse(target.data.mainRig.position, 1f, 0.1f, new Color(0.4f, 1f, 0.5f), 0.06f, 0.4f);
            MC_PFx.Kill(gameObject);
            MC_PFx.Note("healing arrow");
            return true;
        }
    }
}
