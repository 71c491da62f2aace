/*
 * Keeps a set of DataHandler components, recorded by a Harmony prefix on DataHandler.Awake, so
 * active handlers and units can be listed without searching the scene each time. Install patches
 * Awake, adds the handlers that already exist, and only then sets Tracking. FillData and UnitArray
 * both drop destroyed handlers from the set before reading it. If Install fails, Tracking stays
 * false and the set stays empty or partial.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using HarmonyLib;
using Landfall.TABS;
using UnityEngine;

namespace GarneNo
{
    public static class MC_UnitRegistry
    {
        // which DataHandlers are loaded, recorded from their Awake, so the unit lists are built
        // from this list instead of walking the whole scene every time. Without the hook nothing
        // is tracked.
        private static readonly HashSet<DataHandler> known = new HashSet<DataHandler>();
        private static readonly HashSet<Unit> unitSeen = new HashSet<Unit>();
        private static readonly List<Unit> unitList = new List<Unit>();
        /// <summary>
        /// Unity's overloaded == makes destroyed handlers compare equal to null, so this also
        /// prunes them.
        /// </summary>
        private static readonly Predicate<DataHandler> gone = delegate(DataHandler d) { return d == null; };

        public static bool Tracking { get; private set; }

        internal static void Install(Harmony h)
        {
            // A second call does nothing once the patch is in place.
            if (Tracking) return;
            try
            {
                MethodInfo awake = AccessTools.Method(typeof(DataHandler), "Awake");
                if (awake == null) { Debug.LogWarning("UC++ : DataHandler.Awake missing, unit lists keep scanning the scene"); return; }
                h.Patch(awake, new HarmonyMethod(typeof(MC_UnitRegistry), "Seen"));
                // whatever registered before this ran
                foreach (DataHandler d in UnityEngine.Object.FindObjectsOfType<DataHandler>()) known.Add(d);
                Tracking = true;
            }
            catch (Exception ex) { Debug.LogWarning("UC++ : unit tracking failed, unit lists keep scanning the scene: " + ex.Message); }
        }

        private static void Seen(DataHandler __instance)
        {
            // The cast to object checks only for a real null reference, not for Unity's destroyed
            // state.
            if ((object)__instance != null) known.Add(__instance);
        }

        public static void FillData(List<DataHandler> into)
        {
            known.RemoveWhere(gone);
            // Appends to the caller's list without clearing it.
            foreach (DataHandler d in known) if (d.gameObject.activeInHierarchy) into.Add(d);
        }

        // every active Unit, once
        public static Unit[] UnitArray()
        {
            known.RemoveWhere(gone);
            unitSeen.Clear();
            unitList.Clear();
            foreach (DataHandler d in known)
            {
                Unit u = d.unit;
                // Falls back to the parent Unit when the handler's own reference is not set.
                if (u == null) u = d.GetComponentInParent<Unit>();
                // Several handlers can belong to one unit, so unitSeen keeps each Unit to a single
                // entry.
                if (u != null && u.gameObject.activeInHierarchy && unitSeen.Add(u)) unitList.Add(u);
            }
            // Returns a new array, so the shared buffers can be cleared on the next call.
            return unitList.ToArray();
        }
    }
}
