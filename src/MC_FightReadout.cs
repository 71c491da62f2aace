using System.Collections.Generic;
using Landfall.TABS;

namespace GarneNo
{
    /// <summary>
    /// Per-slot fire and hit tallies for the watched blueprint.
    ///
    /// Fired/Hit may be called for any unit, so entries are gated on the watched
    /// blueprint and on the unit's team. One fight shows; Begin clears and re-arms.
    /// </summary>
    public static class MC_FightReadout
    {
        /// <summary>
        /// times holds seconds since Begin and stops growing at 200 entries, while fires keeps
        /// counting.
        /// </summary>
        public class Stat
        {
            public string name;
            public int fires;
            public int hits;
            public float damage;
            public readonly List<float> times = new List<float>();
        }

        /// <summary>
        /// Keyed by ability slot. A row appears on the first fire or hit for that slot.
        /// </summary>
        internal static readonly Dictionary<int, Stat> stats = new Dictionary<int, Stat>();
        internal static UnitBlueprint watched;
        internal static float start;

        /// <summary>The blueprint being watched, set by Begin.</summary>
        public static UnitBlueprint Last { get { return watched; } }

        public static void Begin(UnitBlueprint bp)
        {
            watched = bp;
            start = UnityEngine.Time.time;
            stats.Clear();
        }

        internal static Stat Get(int slot)
        {
            Stat s;
            if (!stats.TryGetValue(slot, out s))
            {
                // The name is read once, from the watched blueprint's "ab" + slot action, when the
                // slot is first seen.
                s = new Stat { name = MC_AbilityEd.MainAction(watched, "ab" + slot).Name };
                stats[slot] = s;
            }
            return s;
        }

        // Only units on Team.Red are counted, so the other side's copy of the
        // blueprint stays off the board.
        public static void Fired(UnitBlueprint bp, Unit u, int slot)
        {
            // A null unit passes the team check and is counted.
            if (watched == null || bp == null || bp != watched || u != null && u.Team != Team.Red) return;
            Stat st = Get(slot);
            st.fires++;
            if (st.times.Count < 200) st.times.Add(UnityEngine.Time.time - start);
        }

        public static void Hit(UnitBlueprint bp, Unit damager, int slot, float damage)
        {
            // A hit on a slot that never fired still makes a row, with zero fires.
            if (watched == null || bp != watched || damager != null && damager.Team != Team.Red) return;
            Stat st = Get(slot);
            st.hits++;
            st.damage += damage;
        }

        public static List<KeyValuePair<int, Stat>> Rows()
        {
            // The list is a copy, but the Stat objects in it are the live ones.
            List<KeyValuePair<int, Stat>> rows = new List<KeyValuePair<int, Stat>>(stats);
            rows.Sort((a, b) => a.Key.CompareTo(b.Key));
            return rows;
        }

        /// <summary>
        /// Recorded fire times of one slot. Gated to the watched target so it cannot
        /// hand back another blueprint's times.
        /// </summary>
        public static List<float> TimesOf(UnitBlueprint bp, int slot)
        {
            Stat st;
            // This returns the live list, not a copy. It gives null for another blueprint or an
            // unseen slot.
            return bp != watched || !stats.TryGetValue(slot, out st) ? null : st.times;
        }
    }
}
