/*
 * Counts melee hits in a rolling time window and turns every Nth one into a finisher. Modify runs
 * on each hit before damage lands: it advances the count and sets the finishing flag, which also
 * raises the damage multiplier and marks the hit heavy. OnHit runs after the hit resolves,
 * consumes that flag and plays the burst chosen by style.
 */
using UnityEngine;


namespace GarneNo
{
    // Every few hits within the window the next one is a finisher: more damage and a styled burst.
    public class MC_MeleeFinisher : MC_MeleeBase
    {
        public int hitsNeeded = 6;
        public float window = 2.5f;
        public float damageMultiplier = 2.5f;
        public int style;   // 0 rush, 1 sky slam, 2 fireball, otherwise slash
        public Vector3 colour = new Vector3(1f, 0.85f, 0.4f);
        int count;
        float last = -99f;
        bool finishing;

        public override void Modify(MC_MeleeHit h)
        {
            // A gap longer than window since the previous hit restarts the count; last starts at
            // -99, so the first hit always resets it.
            if (Time.time - last > window) count = 0;
            last = Time.time;
            count++;

            // The threshold is floored at 2, so a hitsNeeded of 0 or 1 still takes two hits; with
            // 6, the sixth chained hit fires and the count restarts at 0.
            finishing = count >= Mathf.Max(2, hitsNeeded);
            if (finishing)
            {
                count = 0;
                h.mult *= damageMultiplier;
                h.heavy = true;
            }
        }

        public override void OnHit(MC_MeleeHit h)
        {
            // If the target has died, the flag stays set until the next Modify overwrites it.
            if (!finishing || !MC_PFx.Alive(h.target)) return;
            finishing = false;

            var c = C(colour);
            var t = h.target;
            var dir = MC_UnitOps.Flat(h.dir);

            MC_FloatText.Show(t.mainRig.transform, "FINISHER!", c);
            MC_Vfx.HitStop(0.07f);

            switch (style)
            {
                // Ten pulses of 15% of the dealt damage each, about 150% in total if the target
                // survives them all.
                case 0: StartCoroutine(Rush(h.rt, t, h.Dealt * 0.15f, dir, c));
                    break;
                case 1:
                    MC_UnitOps.Impulse(t, Vector3.up * 18f + dir * 4f);
                    MC_MeleeFx.Play(5, h.point, Vector3.up, c, 1.6f);
                    break;
                case 2:
                    MC_Fx3.Fireball(h.point, 1.6f, c);
                    foreach (var d in MC_PQ.Within(h.point, 3f, true, h.rt.Team))
                        if (d != t) h.rt.Hurt(d, h.Dealt * 0.5f, MC_UnitOps.Flat(d.mainRig.position - h.point), "Finisher");
                    break;
                default:
                    MC_MeleeFx.Slash(h.point + dir * 2f, Vector3.Cross(Vector3.up, dir), dir, 4f, c, 0.3f, 0.4f, 0f);
                    // The area is centred 3 units ahead along the flattened hit direction.
                    foreach (var d in MC_PQ.Within(h.point + dir * 3f, 3f, true, h.rt.Team))
                        if (d != t) h.rt.Hurt(d, h.Dealt * 0.6f, dir, "Finisher");
                    break;
            }

            MC_CamShake.Shake(0.2f, 0.25f);
        }

        static System.Collections.IEnumerator Rush(MC_MeleeRuntime rt, DataHandler d, float dmg, Vector3 dir, Color c)
        {
            for (int i = 0; i < 10 && MC_PFx.Alive(d); i++)
            {
                MC_MeleeFx.Play(4, d.mainRig.position + UnityEngine.Random.insideUnitSphere * 0.4f, dir, c, 0.6f);
                rt.Hurt(d, dmg, dir, "Finisher");
                yield return new WaitForSeconds(0.04f);
            }
            if (MC_PFx.Alive(d)) MC_UnitOps.Impulse(d, dir * 16f + Vector3.up * 6f);
        }
    }
}
