using System;
using System.Collections.Generic;
using UnityEngine;

namespace GarneNo
{
    // Drop per-combat bookkeeping whose keys are dead Unity objects. Registered maps and sets are pruned
    // at most every five seconds, which keeps the per-frame cost low.
    public static class MC_BattleReset
    {
        static readonly List<Func<int>> pruners = new List<Func<int>>();
        static float next;

        // Track(map) = the same map back, registered so Prune() drops keys whose Unity object
        // has died.
        public static Dictionary<K, V> Track<K, V>(Dictionary<K, V> map) where K : UnityEngine.Object
        {
            // One scratch list is kept per map and reused on every prune. Keys are collected first
            // because a Dictionary cannot be changed while its keys are enumerated.
            var dead = new List<K>();   // captured per tracked map
            Add(() =>
            {
                // Unity's overloaded == makes destroyed objects compare equal to null.
                foreach (var k in map.Keys) if (k == null) dead.Add(k);
                foreach (var k in dead) map.Remove(k);
                int n = dead.Count;
                dead.Clear();
                return n;
            });
            return map;
        }

        public static HashSet<T> Track<T>(HashSet<T> set) where T : UnityEngine.Object
        {
            Add(() => set.RemoveWhere(x => x == null));
            return set;
        }

        public static List<T> Track<T>(List<T> list) where T : UnityEngine.Object
        {
            Add(() => list.RemoveAll(x => x == null));
            return list;
        }

        static void Add(Func<int> pruner)
        {
            // The lock keeps registration from different threads, or during static initialisers,
            // from racing with Prune's enumeration.
            lock (pruners) pruners.Add(pruner);
        }

        public static void Tick()
        {
            if (Time.unscaledTime < next) return;
            // Unscaled time keeps slow-mo or a pause from stretching the 5 s interval.
            next = Time.unscaledTime + 5.0f;
            Prune();
        }

        // returns the total number of entries removed
        public static int Prune()
        {
            int n = 0;
            lock (pruners)
                foreach (var p in pruners)
                {
                    // A pruner that throws is logged, and the remaining pruners still run.
                    try { n += p(); }
                    catch (Exception e) { Debug.LogWarning("[UC++] battle reset: " + e.Message); }
                }
            return n;
        }
    }
}
