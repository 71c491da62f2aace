using System;
using System.Collections.Generic;
using Landfall.TABS;
using UnityEngine;

namespace GarneNo
{
    // The editor's bridge to the abilities system. Slot params store an ACTION (+ TRIGGER) plus its parameters.
    // The hooks are installed by the optional addon, so without it everything here degrades to
    // "(UC++ Addons not installed)".
    public static class MC_AbilityEd
    {
        // describes what a slot does; when unset the main action's name is used
        public static Func<UnitBlueprint, string, string> DescribeHook;
        // display LABEL for a slot's param key
        public static Func<string, string> LabelHook;
        // Header(param) = floating band for an option group
        public static Func<string, string> HeaderHook;
        public delegate bool OptionInfoFn(string param, out string[] cats, out string[] descs);
        public delegate bool OptionMoreFn(string param, out string[] series, out string[] groups, out string[] details, out string[] order);
        // OptionInfo(param) -> (cats, descriptions)
        public static OptionInfoFn OptionInfoHook;
        // OptionMore(param) -> browser sections: Series = banner, Groups = names, Details = rows, Order = row keys
        public static OptionMoreFn OptionMoreHook;
        // WithAbilities(unit, fair): count adjusted by the abilities addon
        public static Func<UnitBlueprint, int, int> WithAbilitiesHook;
        public static Func<string[]> LibraryNamesHook;

        public static readonly string[] PassiveCats = { "Reactive", "Defense", "Offense", "On hit", "Aura",
            "Movement", "Elements", "Rage", "Cyberware", "Signature" };

        /// <summary>
        /// Reports installed only when the catalog holds at least one action; MainAction then
        /// returns a placeholder instead of looking up the stored index.
        /// </summary>
        public static bool Installed => MC_AbilityCatalog.Actions.Length > 0;

        public static AbAction MainAction(UnitBlueprint u, string slot)
        {
            if (!Installed) return new AbAction { Name = "(UC++ Addons not installed)", Category = "", Desc = "" };
            // Slot params are stored under "<slot>.<key>", so the action index lives at
            // "<slot>.action".
            return MC_AbilityCatalog.Action(MC_UnitPowerStore.I(u, slot + ".action"));
        }
        public static AbTrigger Trigger(UnitBlueprint u, string slot)
        {
            // Triggers are checked on their own rather than through Installed, so an empty trigger
            // list yields a blank trigger even when actions exist.
            if (MC_AbilityCatalog.Triggers.Length == 0) return new AbTrigger { Name = "", Short = "" };
            return MC_AbilityCatalog.Trigger(MC_UnitPowerStore.I(u, slot + ".trigger"));
        }
        // best-effort name describing what a slot currently does
        public static string Describe(UnitBlueprint u, string slot) => DescribeHook != null ? DescribeHook(u, slot) : MainAction(u, slot).Name;
        public static string Label(string param) => LabelHook == null ? null : LabelHook(param);
        public static string Header(string groupParam) => HeaderHook?.Invoke(groupParam);
        // a throw from the hook is caught here so the caller only ever sees a complete result or nothing
        public static bool OptionMore(string param, out string[] series, out string[] groups, out string[] details,
            out string[] order)
        {
            // Out params must be assigned before the hook runs; if the hook throws after filling
            // some of them, the catch below nulls them all again.
            series = groups = details = order = null;
            try { return OptionMoreHook != null && OptionMoreHook(param, out series, out groups, out details, out order); }
            catch (Exception e)
            {
                Debug.LogWarning("UC++ : option browser info failed: " + e.Message);
                series = groups = details = order = null;
                return false;
            }
        }
        public static bool OptionInfo(string param, out string[] cats, out string[] descs)
        {
            cats = descs = null;
            return OptionInfoHook != null && OptionInfoHook(param, out cats, out descs);
        }

        public static int WithAbilities(UnitBlueprint unit, int fair)
            => WithAbilitiesHook == null ? fair : WithAbilitiesHook(unit, fair);
        /// <summary>
        /// Without a hook, every read returns a new empty array rather than null.
        /// </summary>
        public static string[] LibraryNames => LibraryNamesHook?.Invoke() ?? new string[0];

        // snapshot/clear/swap one slot's params via the shared per-unit store
        public static Dictionary<string, string> SlotValues(UnitBlueprint unit, string slot)
        {
            // The prefix includes the dot, so slot "s1" never picks up "s10.x"; keys come back
            // stripped, e.g. "s1.action" becomes "action".
            var d = new Dictionary<string, string>();
            foreach (var kv in MC_UnitPowerStore.Get(unit, true))
                if (kv.Key.StartsWith(slot + "."))
                    d[kv.Key.Substring(slot.Length + 1)] = kv.Value;
            return d;
        }
        public static void ClearSlot(UnitBlueprint unit, string slot)
        {
            var d = MC_UnitPowerStore.Get(unit, true);
            // The keys are copied first because a Dictionary cannot be modified while it is being
            // enumerated.
            foreach (var k in new List<string>(d.Keys))
                if (k.StartsWith(slot + ".")) d.Remove(k);
        }
        public static void SwapSlots(UnitBlueprint unit, string a, string b)
        {
            // Both slots are snapshotted before either is cleared or written, so neither slot's
            // values can overwrite the other's. Clearing both also drops keys that only one slot
            // had. Swapping a slot with itself leaves it unchanged.
            var va = SlotValues(unit, a);
            var vb = SlotValues(unit, b);
            ClearSlot(unit, a);
            ClearSlot(unit, b);
            var d = MC_UnitPowerStore.Get(unit, true);
            foreach (var kv in va) d[b + "." + kv.Key] = kv.Value;
            foreach (var kv in vb) d[a + "." + kv.Key] = kv.Value;
        }
    }
}
