using UnityEngine;
using Landfall.TABS;
using System.Collections.Generic;

namespace GarneNo
{
    /// <summary>
    /// Timed status effects on a unit: move speed multipliers, attack speed offsets and incoming
    /// damage reduction, each kept under a key and lasting a stated time.
    /// </summary>
    public class MC_TimedBuff : MonoBehaviour
    {
        private Unit unit;
        private MovementHandler movement;
        /// <summary>
        /// What this component has already pushed onto the movement multiplier; Update swaps only
        /// this share in and out.
        /// </summary>
        private float appliedMove = 1f;
        /// <summary>
        /// Attack-speed offset already added to the unit, so Update adds only the difference.
        /// </summary>
        private float appliedAttack;
        private readonly Dictionary<string, Slot> slots = new Dictionary<string, Slot>();

        private class Slot
        {
            public float Move = 1f;      // multiplier on move speed, 1 = none
            public float Attack;         // signed attack-speed offset, 0 = none
            public float Reduction;      // incoming damage, 0 = none
            public float Until;
        }

        /// <summary>
        /// Returns the unit's one existing component or adds it; null when the handler or its unit
        /// is null.
        /// </summary>
        public static MC_TimedBuff For(DataHandler d)
        {
            if (d == null || d.unit == null) return null;
            GameObject go = d.unit.gameObject;
            MC_TimedBuff b = go.GetComponent<MC_TimedBuff>();
            return b != null ? b : go.AddComponent<MC_TimedBuff>();
        }

        /// <summary>True while this unit is under the named status.</summary>
        public bool Has(string key)
        {
            Slot s;
            // Expired slots stay in the dictionary until the next Update, so the time check is
            // still needed.
            return slots.TryGetValue(key, out s) && Time.time < s.Until;
        }

        /// <summary>Slows (move between 0.1 and 1) are skipped for this unit.</summary>
        public bool ignoreSlow;
        /// <summary>Roots (move below 0.1) are skipped for this unit, except the hold; attack locks
        /// keep only their speed-ups.</summary>
        public bool ignoreRoot;

        /// <summary>
        /// The same key overwrites its values and restarts the timer from now; effects under one
        /// key never stack.
        /// </summary>
        public void Set(string key, float move, float attack, float reduction, float seconds)
        {
            if (MC_CombatHooks.StatusLooks)
                MC_FxRework.OnBuff(unit, key, seconds);
            if (key == "mc_stun" && unit != null && MC_FrameCfg.CombatOn)
                MC_CombatState.Stunned(unit.data, seconds);
            Slot s;
            if (!slots.TryGetValue(key, out s))
            {
                s = new Slot();
                slots[key] = s;
            }
            s.Move = move;
            s.Attack = attack;
            s.Reduction = reduction;
            s.Until = Time.time + seconds;
        }

        void Awake()
        {
            unit = GetComponent<Unit>();
            movement = GetComponentInChildren<MovementHandler>();
        }

        void Update()
        {
            float moveMul = 1f, atk = 0f;
            List<string> dead = null;
            foreach (KeyValuePair<string, Slot> kv in slots)
            {
                // Expired keys are gathered and removed after the loop, because removing inside a
                // foreach throws.
                if (Time.time > kv.Value.Until) { if (dead == null) dead = new List<string>(); dead.Add(kv.Key); continue; }
                // A slow is a move value from 0.1 up to but not including 1.
                if (ignoreSlow && kv.Value.Move < 1f && kv.Value.Move >= 0.1f) continue;
                // Roots are skipped too, except the hold.
                if (ignoreRoot && kv.Value.Move < 0.1f && kv.Key != "mc_mv_hold") continue;
                // An attack lock (offset -0.9 or lower) on an ignoreRoot unit keeps only a move
                // speed-up; its attack offset is dropped.
                if (ignoreRoot && kv.Value.Attack <= -0.9f) { moveMul *= Mathf.Max(1f, kv.Value.Move); continue; }
                moveMul *= kv.Value.Move;
                atk += kv.Value.Attack;
            }
            if (dead != null) foreach (string k in dead) slots.Remove(k);
            // Two 0.1 slows multiply to 0.01 and are raised to 0.02, so appliedMove never reaches
            // zero and the division below stays defined.
            moveMul = Mathf.Clamp(moveMul, .02f, 10f);
            atk = Mathf.Max(atk, -.95f);
            // Example: multiplier 0.75 with 0.5 applied and a new value of 0.8 gives 0.75 / 0.5 *
            // 0.8 = 1.2.
            if (movement != null && !Mathf.Approximately(moveMul, appliedMove))
            {
                // Divide out what was applied before and multiply the new value in:
                // every other source of speed on this unit is left exactly as it was.
                movement.multiplier = movement.multiplier / appliedMove * moveMul;
                appliedMove = moveMul;
            }
            if (unit != null && !Mathf.Approximately(atk, appliedAttack))
            {
                // Example: -0.3 applied and -0.5 wanted adds -0.2.
                unit.AddAttackSpeed(atk - appliedAttack);
                appliedAttack = atk;
            }
        }

        /// <summary>Every status still running, with the seconds left.</summary>
        public List<KeyValuePair<string, float>> ActiveList()
        {
            List<KeyValuePair<string, float>> list = new List<KeyValuePair<string, float>>();
            foreach (KeyValuePair<string, Slot> kv in slots)
                if (Time.time <= kv.Value.Until) list.Add(new KeyValuePair<string, float>(kv.Key, kv.Value.Until - Time.time));
            return list;
        }

        /// <summary>The strongest incoming-damage reduction this unit is wearing right now.</summary>
        public float Reduction()
        {
            // The strongest reduction wins; 0.3 and 0.5 give 0.5, not 0.8.
            float r = 0f;
            foreach (Slot s in slots.Values)
                if (Time.time <= s.Until) r = Mathf.Max(r, s.Reduction);
            return r;
        }

        /// <summary>Moves every active buff from this unit onto the other one, for the given time.</summary>
        public int StealInto(MC_TimedBuff other, float seconds)
        {
            // Returns how many slots were taken; null or itself takes none.
            if (other == null || other == this) return 0;
            List<string> taken = new List<string>();
            foreach (KeyValuePair<string, Slot> kv in slots)
            {
                if (Time.time > kv.Value.Until) continue;
                // Only slots with some benefit are taken; a slow that also carries a reduction is
                // taken whole.
                if (kv.Value.Move <= 1f && kv.Value.Attack <= 0f && kv.Value.Reduction <= 0f) continue;
                taken.Add(kv.Key);
                // Only the beneficial parts carry over: move 0.7 with reduction 0.2 arrives as
                // move 1 with reduction 0.2.
                other.Set("stolen_" + kv.Key, Mathf.Max(1f, kv.Value.Move), Mathf.Max(0f, kv.Value.Attack),
                    kv.Value.Reduction, seconds);
            }
            foreach (string k in taken) slots.Remove(k);
            return taken.Count;
        }

        /// <summary>
        /// Removes the same beneficial slots StealInto would take, handing them to no one; returns
        /// the count.
        /// </summary>
        public int Dispel()
        {
            List<string> taken = new List<string>();
            foreach (KeyValuePair<string, Slot> kv in slots)
            {
                if (Time.time > kv.Value.Until) continue;
                if (kv.Value.Move <= 1f && kv.Value.Attack <= 0f && kv.Value.Reduction <= 0f) continue;
                taken.Add(kv.Key);
            }
            foreach (string k in taken) slots.Remove(k);
            return taken.Count;
        }

        public void ClearDebuffs()
        {
            List<string> taken = new List<string>();
            foreach (KeyValuePair<string, Slot> kv in slots)
                if (kv.Value.Move < 1f || kv.Value.Attack < 0f) taken.Add(kv.Key);
            foreach (string k in taken) slots.Remove(k);
        }

        /// <summary>
        /// -1 means no reading yet; the first LateUpdate only records health.
        /// </summary>
        private float lastHealth = -1f;

        void LateUpdate()
        {
            // Incoming damage reduction: the share of the health lost since the last frame
            // that the strongest reduction covers is given back.
            if (unit == null || unit.data == null) return;
            DataHandler d = unit.data;
            float red = 0f;
            foreach (Slot s in slots.Values)
                if (Time.time <= s.Until) red = Mathf.Max(red, s.Reduction);
            // Example: 100 last frame, 80 now, reduction 0.25 gives back 5, to 85. Killing blows
            // and healing are left alone.
            if (lastHealth >= 0f && red > 0f && !d.Dead && d.health < lastHealth && d.health > 0f)
                d.health += (lastHealth - d.health) * Mathf.Clamp01(red);
            // Stored after the refund, so the next frame measures loss from the refunded value.
            lastHealth = d.health;
        }
    }
}
