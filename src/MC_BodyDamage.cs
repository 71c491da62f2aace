/*
 * Changes a unit's incoming damage in two steps. Filter runs before a hit applies: it halves
 * damage during a last stand, scales it by the share of armour still worn, and can cut a killing
 * blow to leave 1 health. TookHit runs afterwards with the amount actually lost, breaking armour
 * pieces at set damage steps and adding to per-limb totals that cripple arms or legs. Pieces
 * builds the armour list lazily and prunes it on each call. Every feature is gated by a "body."
 * blueprint flag.
 */
using System.Collections;
using System.Collections.Generic;
using Landfall.TABS;
using UnityEngine;

namespace GarneNo
{
    // Damage on a unit's own model: armour pieces break off and fly away, a crippled arm drops its
    // weapon, a crippled leg makes the unit limp, and a last stand can hold off a killing blow.
    public class MC_BodyDamage : MonoBehaviour
    {
        internal Unit unit;
        internal UnitBlueprint bp;

        /// <summary>
        /// lastStandUsed limits the last stand to one per unit, and lastStandUntil ends the window
        /// of halved damage.
        /// </summary>
        internal bool lastStandUsed;
        internal float lastStandUntil;

        internal float armorTaken;
        internal List<GameObject> armor;
        internal int armorTotal; // captured once, when the armour list is first built

        /// <summary>
        /// These are running damage totals per limb, compared against the limbHealth cap; nothing
        /// here lowers them.
        /// </summary>
        internal float leftArm, rightArm, leftLeg, rightLeg;
        /// <summary>
        /// Each flag fires its cripple effect once, and both legs share one flag.
        /// </summary>
        internal bool leftArmGone, rightArmGone, legsGone;

        /// <summary>
        /// Unlike adaptation, an existing component is returned whatever the flag says now.
        /// </summary>
        public static MC_BodyDamage For(Unit u)
        {
            if (u == null || u.unitBlueprint == null) return null;
            var c = u.GetComponent<MC_BodyDamage>();
            if (c != null) return c;
            if (!MC_UnitPowerStore.B(u.unitBlueprint, "body.enabled")) return null;
            c = u.gameObject.AddComponent<MC_BodyDamage>();
            c.unit = u;
            c.bp = u.unitBlueprint;
            return c;
        }

        internal bool B(string k) { return MC_UnitPowerStore.B(bp, "body." + k); }
        internal float F(string k) { return MC_UnitPowerStore.F(bp, "body." + k); }

        // What remains of the armour as a damage multiplier, plus the last stand trigger.
        public float Filter(float damage, DataHandler d)
        {
            // The last-stand halving is applied before the armour scaling and before the lethal
            // check.
            if (Time.time < lastStandUntil) damage *= 0.5f;

            if (B("armorBreak"))
            {
                var pieces = Pieces();
                // With armorReduction 40 and 3 of 6 pieces left, damage is multiplied by 0.8.
                // Calling Pieces also fixes armorTotal on first use.
                if (armorTotal > 0 && pieces.Count > 0)
                    damage *= 1f - Mathf.Clamp01(F("armorReduction") / 100f) * (pieces.Count / (float)armorTotal);
            }

            // The lethal test uses the already reduced damage, and the capped hit leaves 1 health,
            // or 0 when health is 1 or less.
            if (B("lastStand") && !lastStandUsed && damage >= d.health)
            {
                lastStandUsed = true;
                damage = Mathf.Max(0f, d.health - 1f);
                StartCoroutine(LastStand(d));
            }
            return damage;
        }

        // What actually came off, charged to the armour and the limbs once the hit has landed.
        public void TookHit(float lost, Unit damager, DataHandler d)
        {
            if (B("armorBreak"))
            {
                armorTaken += lost;
                // With armorEvery 10 and 500 max health, one piece breaks per 50 lost, so a 120
                // hit breaks two and carries 20 over. When no pieces remain, the remainder stays
                // in armorTaken.
                float step = Mathf.Max(1f, F("armorEvery")) / 100f * Mathf.Max(1f, d.maxHealth);
                while (armorTaken >= step && Pieces().Count > 0)
                {
                    armorTaken -= step;
                    BreakPiece(d, damager);
                }
            }
            if (B("limbs")) HitLimb(lost, damager, d);
        }

        internal IEnumerator LastStand(DataHandler d)
        {
            // The stand lasts at least 0.5 s, and a lastStandPower of 50 becomes 0.5.
            float time = Mathf.Max(0.5f, F("lastStandTime"));
            float power = Mathf.Max(0f, F("lastStandPower")) / 100f;
            var red = new Color(1f, 0.15f, 0.1f);

            lastStandUntil = Time.time + time;
            MC_Banner.Show("LAST STAND", red);
            MC_Vfx.Flash(d.mainRig.position, red, 10f, 6f, 0.4f);
            MC_Vfx.Burst(d.mainRig.position, red, 80, 8f, 0.4f, 0.7f, 0.3f, 0.2f);
            MC_Vfx.AuraStyle(d.mainRig.transform, red, time, 1);
            MC_Vfx.GlowEyes(unit, red, time);

            var tb = MC_TimedBuff.For(d);
            // With power 0.5 the buff is set with 1.3 and 0.5 for the length of the stand.
            if (tb != null) tb.Set("mc_laststand", 1f + power * 0.6f, power, 0.5f, time);

            MC_CamShake.Shake(0.2f, 0.3f);
            MC_CombatHud.Flash(red, 0.3f, 0.5f);

            yield return new WaitForSeconds(time);

            // When lastStandDies is set the unit is killed once the stand ends, unless it has
            // already died.
            if (B("lastStandDies") && d != null && !d.Dead)
                MC_PFx.Damage(d, d.health + 99999f, Vector3.up, null);
        }

        internal List<GameObject> Pieces()
        {
            if (armor == null)
            {
                armor = MC_ScaleSync.Attached(unit);
                // armorTotal is fixed from the first list, so every later loss lowers the
                // remaining ratio.
                armorTotal = armor.Count;
            }
            // Pieces destroyed or deactivated elsewhere also count as lost.
            armor.RemoveAll(g => g == null || !g.activeInHierarchy);
            return armor;
        }

        internal void BreakPiece(DataHandler d, Unit damager)
        {
            var pieces = Pieces();
            if (pieces.Count == 0) return;
            var piece = pieces[Random.Range(0, pieces.Count)];
            // The piece is removed from the list before it is hidden, so it can't be chosen twice.
            pieces.Remove(piece);

            Vector3 at = piece.transform.position;
            // The piece is flung horizontally away from the attacker, or in a random direction
            // when the attacker has no rig.
            Vector3 away = damager != null && damager.data != null && damager.data.mainRig != null
                ? MC_PQ2.Flat(at - damager.data.mainRig.position) : Random.onUnitSphere;

            // A failing fly effect is only logged; the piece is still hidden and the effects still
            // play.
            try
            {
                MC_FrozenPiece.Fly("MC_ArmorPiece", piece.GetComponentsInChildren<Renderer>(), null, at,
                    away * 4f + Vector3.up * 4f, 0.5f, 8f, unit, null);
            }
            catch (System.Exception e) { Debug.LogWarning("UC++ : armor piece: " + e.Message); }
            piece.SetActive(false);

            var gold = new Color(1f, 0.85f, 0.5f);
            MC_Vfx.Burst(at, gold, 25, 6f, 0.15f, 0.4f, 1f, 0.2f);
            MC_FloatText.Show(d.mainRig.transform, "ARMOR BROKEN", gold);
        }

        // A close melee hit credits the limb nearest the attacker's weapon; anything else has a
        // chance to strike a random limb.
        internal void HitLimb(float lost, Unit damager, DataHandler d)
        {
            // Indexes 0 to 3 are left arm, right arm, left leg and right leg, each arm falling
            // back to its hand; the switch below relies on this order.
            var parts = new[] { d.leftArm ?? d.leftHand, d.rightArm ?? d.rightHand, d.legLeft, d.legRight };
            int part = -1;

            // Only a non-ranged attacker within 5 units gets nearest-limb matching.
            if (damager != null && damager.data != null && damager.data.mainRig != null && !MC_CombatHooks.IsRanged(damager)
                && (damager.data.mainRig.position - d.mainRig.position).magnitude < 5f)
            {
                Vector3 from = damager.data.mainRig.position;
                var holder = damager.GetComponentInChildren<WeaponHandler>();
                // Distance is measured from the attacker's right-hand weapon when it has one,
                // otherwise from its rig.
                if (holder != null && holder.rightWeapon != null) from = holder.rightWeapon.transform.position;

                float best = float.MaxValue;
                for (int i = 0; i < parts.Length; i++)
                {
                    // Missing parts are skipped, and if every part is missing part stays -1 and no
                    // limb is charged.
                    if (parts[i] == null) continue;
                    float dist = (parts[i].position - from).sqrMagnitude;
                    if (dist < best) { best = dist; part = i; }
                }
                // The chest/head guard: a sword swung at the body should count against health, not
                // against whichever limb it happened to pass nearest.
                if ((d.torso != null && (d.torso.position - from).sqrMagnitude < best * 0.6f)
                 || (d.head != null && (d.head.position - from).sqrMagnitude < best * 0.6f))
                    part = -1;
            }
            else if (Random.value < 0.4f) part = Random.Range(0, 4); // a wound has no aim to be nearest

            if (part < 0) return;

            // With limbHealth 25 and 400 max health, a limb is crippled after 100 damage.
            float cap = Mathf.Max(1f, F("limbHealth")) / 100f * Mathf.Max(1f, d.maxHealth);
            switch (part)
            {
                case 0: leftArm += lost; if (!leftArmGone && leftArm >= cap) { leftArmGone = true; Cripple(d, true); } break;
                case 1: rightArm += lost; if (!rightArmGone && rightArm >= cap) { rightArmGone = true; Cripple(d, false); } break;
                default:
                    if (part == 2) leftLeg += lost; else rightLeg += lost;
                    // Both legs share one flag, so the first leg to reach the cap causes the limp
                    // and later leg damage adds nothing more.
                    if (!legsGone && Mathf.Max(leftLeg, rightLeg) >= cap)
                    {
                        legsGone = true;
                        // The 99999-second duration makes the limp last for the rest of the fight.
                        MC_TimedBuff.For(d)?.Set("mc_limp", 0.5f, 0f, 0f, 99999f);
                        MC_FloatText.Show(d.mainRig.transform, "LEG CRIPPLED", new Color(1f, 0.5f, 0.3f));
                        MC_Vfx.Burst((part == 2 ? d.legLeft : d.legRight).position, new Color(0.6f, 0f, 0f), 30, 4f, 0.2f, 0.5f, 1f, 0.2f);
                        StartCoroutine(Limp(d));
                    }
                    break;
            }
        }

        internal void Cripple(DataHandler d, bool left)
        {
            // Only a wielded weapon is dropped.
            var holder = unit.GetComponentInChildren<WeaponHandler>();
            // The weapon taken is the one in the crippled arm's hand.
            Weapon weapon = holder != null ? (left ? holder.leftWeapon : holder.rightWeapon) : null;
            if (weapon != null && unit.holdingHandler != null)
            {
                // A failed release is ignored so the cripple buff and effects still apply.
                try { unit.holdingHandler.LetGoOfWeapon(weapon.gameObject); } catch (System.Exception) { }
            }
            // A 99999-second buff on the crippled side, using -0.25 as its second value.
            MC_TimedBuff.For(d)?.Set(left ? "mc_armL" : "mc_armR", 1f, -0.25f, 0f, 99999f);

            var limb = left ? (d.leftArm ?? d.leftHand) : (d.rightArm ?? d.rightHand);
            MC_FloatText.Show(d.mainRig.transform, (weapon != null ? "DISARMED - " : "") + (left ? "LEFT" : "RIGHT") + " ARM CRIPPLED", new Color(1f, 0.5f, 0.3f));
            if (limb != null) MC_Vfx.Burst(limb.position, new Color(0.6f, 0f, 0f), 30, 4f, 0.2f, 0.5f, 1f, 0.2f);
        }

        internal IEnumerator Limp(DataHandler d)
        {
            // Every 1.2 to 2.5 s the rig gets a downward velocity kick with some random jitter.
            // The state is checked again after each wait because the unit may die meanwhile.
            while (d != null && !d.Dead && d.mainRig != null)
            {
                yield return new WaitForSeconds(Random.Range(1.2f, 2.5f));
                if (d == null || d.Dead || d.mainRig == null) yield break;
                d.mainRig.AddForce(Vector3.down * 6f + Random.insideUnitSphere * 2f, ForceMode.VelocityChange);
            }
        }
    }
}
