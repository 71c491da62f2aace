using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Landfall.TABS;

namespace GarneNo
{
    /// <summary>
    /// Shared looks for combat traits: crit, lifesteal, counter, reflect and parry.
    /// </summary>
    public static class MC_Traits
    {
        public static readonly Color CritCol = new Color(1f, 0.9f, 0.2f);
        public static readonly Color CounterCol = new Color(1f, 0.65f, 0.3f);
        public static readonly Color ParryCol = new Color(1f, 0.95f, 0.5f);
        public static readonly Color BloodCol = new Color(0.9f, 0.05f, 0.1f);

        /// <summary>The crit look alone, fired when the blow lands.</summary>
        public static void CritLook(DataHandler victim, Vector3 point, Vector3 dir, Color colour)
        {
            if (victim == null || victim.mainRig == null) return;
            MC_FloatText.Show(victim.mainRig.transform, "CRIT!", colour);
            // A direction too short to normalise falls back to forward.
            MC_MeleeFx.Play(4, point, dir.sqrMagnitude > 0.001f ? dir.normalized : Vector3.forward, colour, 1.2f);
        }

        /// <summary>Heals the attacker by a share of the damage dealt, capped at maxShare of its
        /// max health when that is set. Returns the heal.</summary>
        public static float Lifesteal(DataHandler healer, DataHandler victim, float dealt, float percent, float maxShare)
        {
            if (!MC_PFx.Alive(healer)) return 0f;
            // Example: 40 dealt at 25 percent heals 10; maxShare 0.05 on 150 max health caps it at
            // 7.5.
            float heal = dealt * Mathf.Max(0f, percent) / 100f;
            if (maxShare > 0f) heal = Mathf.Min(heal, healer.maxHealth * maxShare);
            if (heal <= 0f) return 0f;
            MC_PFx.Heal(healer, heal);
            // A sword that swings ten times a second should read as a steady bleeding, not as ten
            // separate visitors per second crossing the room.
            float next;
            // A healer with no entry reads 0, so its first wisp shows at once; the heal itself is
            // never throttled.
            nextWisp.TryGetValue(healer, out next);
            // At most one wisp per healer every 0.12 s, and only for heals of 1 or more.
            if (heal >= 1f && Time.time >= next && victim != null && victim.mainRig != null && healer.mainRig != null)
            {
                nextWisp[healer] = Time.time + .12f;
                Wisp(victim.mainRig.position, healer.mainRig.transform, BloodCol);
            }
            return heal;
        }

        /// <summary>The flash of an armed reaction, shared by counters and parries.</summary>
        public static void ArmLook(Vector3 at)
        {
            MC_Vfx.Flash(at, CounterCol, 3f, 3f, .2f);
        }

        /// <summary>Floats the counter label over the victim.</summary>
        public static void CounterHit(DataHandler victim, string label)
        {
            if (victim != null && victim.mainRig != null) MC_FloatText.Show(victim.mainRig.transform, label, CounterCol);
        }

        public static void ReflectLook(Vector3 from, DataHandler attacker, Color colour)
        {
            if (!MC_PFx.Alive(attacker)) return;
            MC_PFx.Bolt(from, attacker.mainRig.position, colour, 0.05f, 0.3f);
            MC_Vfx.Burst(attacker.mainRig.position, colour, 8);
        }

        public static void ParryText(DataHandler d, Color colour)
        {
            if (d != null && d.mainRig != null) MC_FloatText.Show(d.mainRig.transform, "PARRY!", colour);
        }

        /// <summary>A cosmetic wisp that travels from the hit to the healer on its own object.</summary>
        public static void Wisp(Vector3 from, Transform to, Color colour)
        {
            if (to == null || !MC_FxBudget.Allow()) return;
            MC_KitRunner.Instance.StartCoroutine(WispRoutine(from, to, colour));
        }

        private static readonly Dictionary<DataHandler, float> nextWisp = MC_BattleReset.Track(new Dictionary<DataHandler, float>());

        private static IEnumerator WispRoutine(Vector3 from, Transform to, Color colour)
        {
            GameObject mover = new GameObject("MC_Wisp");
            mover.transform.position = from;
            MC_Vfx.Trail(mover.transform, colour, .25f, .3f, .5f);
            MC_FxPlus.GlowPiece(from, colour, .7f, .45f, false).follow = mover.transform;
            Vector3 side = Random.onUnitSphere;
            float t0 = Time.time;
            // Ends early when the target is destroyed.
            while (Time.time - t0 < .4f && to != null)
            {
                float t = (Time.time - t0) / .4f;
                Vector3 target = to.position + Vector3.up * .2f;
                // Eases out of the hit and arcs slightly, so it reads as travelling rather than sliding.
                mover.transform.position = Vector3.Lerp(from, target, t * t * (3f - 2f * t))
                    + side * (Mathf.Sin(t * Mathf.PI) * .8f);
                yield return null;
            }
            Object.Destroy(mover, .7f);
        }
    }
}
