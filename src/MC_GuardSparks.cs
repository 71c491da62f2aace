/*
 * Plays the visible and audible feedback of a guard: a hit effect at the contact point, a PARRY or
 * BLOCK label over the holder, an optional sound and an optional hit-stop.
 */
using UnityEngine;

namespace GarneNo
{
    public class MC_GuardSparks : MC_GuardBase
    {
        public int style = 0;
        public Vector3 colour = new Vector3(1f, 0.85f, 0.5f);
        public float size = 1.2f;
        public string sound = "";
        public float hitStop = 0.05f;

        protected override void React(MC_MeleeRuntime rt, DataHandler attacker, Vector3 point, bool parry)
        {
            // Points the effect from the contact point toward the attacker, or straight up when
            // there is no attacker.
            Vector3 direction = ((!(attacker != null)) ? Vector3.up : (attacker.mainRig.position - point));
            MC_MeleeFx.Play(style, point, direction, MC_MeleeBase.C(colour, 1f), size);
            MC_FloatText.Show(rt.Holder.mainRig.transform, parry ? "PARRY" : "BLOCK", MC_MeleeBase.C(colour, 1f));
            if (!string.IsNullOrEmpty(sound))
            {
                MC_Sound.Play(sound, point, 1f, 1f);
            }
            if (hitStop > 0f)
            {
                MC_Vfx.HitStop(hitStop);
            }
        }
    }
}
