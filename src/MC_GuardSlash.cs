/*
 * Counters a guard by launching a slash wave object, configured here with the runtime, heading,
 * speed, range, width, damage and colour.
 */
using UnityEngine;

namespace GarneNo
{
    public class MC_GuardSlash : MC_GuardBase
    {
        public float speed = 30f;
        public float range = 12f;
        public float damagePercent = 70f;
        public float width = 2.2f;
        public Vector3 colour = new Vector3(1f, 0.85f, 0.5f);

        protected override void React(MC_MeleeRuntime rt, DataHandler attacker, Vector3 point, bool parry)
        {
            // Aims flat at the attacker, or along the runtime's target direction when there is no
            // attacker.
            Vector3 dir = ((!(attacker != null)) ? rt.ToTarget : MC_PQ2.Flat(attacker.mainRig.position - rt.HolderPos).normalized);
            GameObject go = new GameObject("MC_SlashWave");
            go.transform.position = rt.HolderPos + Vector3.up * 0.9f + dir * 0.6f;
            MC_SlashWave wave = go.AddComponent<MC_SlashWave>();
            wave.rt = rt;
            wave.dir = dir;
            wave.speed = speed;
            wave.range = range;
            wave.width = width;
            // For example, 70 percent of 20 weapon damage gives 14.
            wave.damage = rt.WeaponDamage * damagePercent / 100f;
            wave.colour = MC_MeleeBase.C(colour, 1f);
        }
    }
}
