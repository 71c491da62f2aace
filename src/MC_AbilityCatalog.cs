/*
 * Holds the ability catalog and its supporting types. The flag enum records which values an action
 * takes, the plain classes carry one action, trigger or preset, and the interface is the surface a
 * unit's ability runtime exposes. The static catalog keeps arrays of actions, triggers, presets
 * and name lists, which all start empty, along with builders that make their entries. ActionNames
 * is cached: after Actions is replaced, call Changed so the next read rebuilds it. Action and
 * Trigger clamp any index into range.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using UnityEngine;
using GarneNo.Database;
using Landfall.TABS;
using Landfall.TABS.UnitEditor;

namespace GarneNo
{
    /// <summary>What an action uses, as flags: the values it takes and the things it names.</summary>
    [Flags]
    public enum AbUse
    {
        /// <summary>
        /// Each flag is its own power of two so they can be combined; for example, Amount | Radius
        /// is 3.
        /// </summary>
        Amount = 1,
        Radius = 2,
        Duration = 4,
        Count = 8,
        Unit = 16,
        Projectile = 32
    }

    /// <summary>How an action aims.</summary>
    public enum AbAim
    {
    }

    /// <summary>Trigger indices into MC_AbilityCatalog.Triggers.</summary>
    public enum AbTrig
    {
        /// <summary>
        /// As the first member, BY_KEY is 0 and so points at Triggers[0].
        /// </summary>
        BY_KEY
    }

    /// <summary>
    /// The ability runtime on a unit, from the add-on that runs abilities: the editor's try and
    /// arena read it, and hits and revives reach it.
    /// </summary>
    public interface IAbilityUnit
    {
        /// <summary>The one slot allowed to act (0: every slot).</summary>
        int TryOnly { get; set; }
        UnitBlueprint Blueprint { get; }
        void TryFire(int slot);
        /// <summary>How many hits the slot has landed.</summary>
        int SlotHits(int slot);
        void ReduceCooldowns(float seconds);
        void Revived();
    }

    public class AbAction
    {
        public string Name;
        public string Category;
        public string Desc;
        public AbUse Uses;
        public AbAim Aim;
        /// <summary>
        /// Returns true if any bit of u is set in Uses, so a combined mask passes when even one of
        /// its flags is present.
        /// </summary>
        public bool Uses_(AbUse u) { return (Uses & u) != 0; }
        public string AmountLabel, RadiusLabel, DurationLabel, CountLabel;
        public float Amount, Radius, Duration; public int Count;      // defaults
    }

    public class AbTrigger
    {
        public string Name;
        public string Desc;
        public string ValueLabel;        // null when the trigger takes no value
        public string Short;             // text written to the asset
        public bool HasValue;
        public bool HasCooldown;
        public float Value;
        public float Cooldown;

        // Optional second value.
        public string Value2Label;       // null for a lone value
        public float Value2;
    }

    public class AbPreset
    {
        public string Name;
        public string Desc;
        public string[] Pairs;           // settings name, value
    }

    /// <summary>
    /// The lists of ability actions, triggers and presets, with helpers to build their entries.
    /// </summary>
    public static class MC_AbilityCatalog
    {
        /// <summary>
        /// The slot count shown always lies between DefaultSlots and Slots.
        /// </summary>
        public const int Slots = 32;
        public const int DefaultSlots = 6;

        // The slot count: the stored count, raised to the highest enabled slot.
        public static int ShownSlots(UnitBlueprint bp)
        {
            // A missing blueprint falls back to the default count and reads no stored values.
            if (bp == null) return DefaultSlots;
            // For example, a stored count of 4 becomes 6. If slot 9 is enabled and no higher slot
            // is, the loop below counts down from 32, stops at 9 and gives 9. A stored count of 40
            // skips the loop and is clamped to 32.
            int n = Mathf.Max(DefaultSlots, MC_UnitPowerStore.I(bp, "powerset.slotCount"));

            // Count any slot the unit actually holds.
            for (int a = Slots; a > n; a--)
                if (MC_UnitPowerStore.B(bp, "ab" + a + ".enabled")) { n = a; break; }
            return Mathf.Clamp(n, DefaultSlots, Slots);
        }

        public static string SlotChoices(string label, string first)
        {
            // Gives "label:first/Ability 1/…/Ability 32", with the extra first option ahead of the
            // numbered slots.
            System.Text.StringBuilder s = new System.Text.StringBuilder(label + ":" + first);
            for (int n = 1; n <= Slots; n++) s.Append("/Ability ").Append(n);
            return s.ToString();
        }

        public static T[] Join<T>(T[] a, T[] b)
        {
            // Neither array may be null; the result holds a's items followed by b's.
            T[] r = new T[a.Length + b.Length];
            a.CopyTo(r, 0); b.CopyTo(r, a.Length);
            return r;
        }

        public static AbAction[] Actions = new AbAction[0];
        public static AbTrigger[] Triggers = new AbTrigger[0];
        public static string[] Categories = new string[0];
        public static string[] Targets = new string[0];
        public static string[] TargetDescs = new string[0];

        public static string[] Tools = new string[0];        // must match the "tool" dropdown

        public static string[] ThemeNames = new string[0];
        public static Vector3[] ThemeColours = new Vector3[0];

        public static AbAction Make(string name, string cat, AbAim aim, string desc, AbUse uses,
            string amountLabel = null, float amount = 0f, string radiusLabel = null, float radius = 0f,
            string durationLabel = null, float duration = 0f, string countLabel = null, int count = 0)
        {
            // Forwards to A unchanged, so both builders produce the same action.
            return A(name, cat, aim, desc, uses, amountLabel, amount, radiusLabel, radius, durationLabel, duration, countLabel, count);
        }

        public static AbAction A(string name, string cat, AbAim aim, string desc, AbUse uses,
            string amountLabel = null, float amount = 0f, string radiusLabel = null, float radius = 0f,
            string durationLabel = null, float duration = 0f, string countLabel = null, int count = 0)
        {
            // Passing a label switches on its flag even if uses left it out. With every label
            // null, uses stays as passed.
            if (amountLabel != null) uses |= AbUse.Amount;
            if (radiusLabel != null) uses |= AbUse.Radius;
            if (durationLabel != null) uses |= AbUse.Duration;
            if (countLabel != null) uses |= AbUse.Count;
            return new AbAction
            {
                Name = name, Category = cat, Aim = aim, Desc = desc, Uses = uses,
                AmountLabel = amountLabel, Amount = amount, RadiusLabel = radiusLabel, Radius = radius,
                DurationLabel = durationLabel, Duration = duration, CountLabel = countLabel, Count = count
            };
        }

        public static AbTrigger T(string name, string desc, string valueLabel, float value, string shortForm,
            bool cooldown = false, float cd = 5f, string value2Label = null, float value2 = 0f)
        {
            // HasValue comes from whether a value label is given. Cooldown defaults to 5 even when
            // HasCooldown is false.
            return new AbTrigger
            {
                Name = name, Desc = desc, ValueLabel = valueLabel, HasValue = valueLabel != null,
                Value = value, Short = shortForm, HasCooldown = cooldown, Cooldown = cd,
                Value2Label = value2Label, Value2 = value2
            };
        }

        public static AbPreset[] Presets = new AbPreset[0];

        public static AbPreset P(string name, string desc, params string[] pairs)
        {
            return new AbPreset { Name = name, Desc = desc, Pairs = pairs };
        }

        /// <summary>
        /// Clears the cached action names so the next ActionNames read rebuilds them from the
        /// current Actions.
        /// </summary>
        public static void Changed() { actionNames = null; }

        public static string[] AuraStyles = new string[0];

        public static string[] Conditions = new string[0];

        public static string[] ComboNames
        {
            get
            {
                // "None" sits at index 0, so action n appears at index n + 1.
                List<string> names = new List<string>{ "None" };
                names.AddRange(ActionNames);
                return names.ToArray();
            }
        }

        public static string[] TriggerNames
        {
            get
            {
                string[] names = new string[Triggers.Length];
                for (int n = 0; n < Triggers.Length; n++) names[n] = Triggers[n].Name;
                return names;
            }
        }

        public static string[] PresetNames
        {
            get
            {
                // The placeholder takes index 0 and presets follow from 1. Any failure while
                // reading library names is swallowed, so the presets still appear.
                List<string> names = new List<string>{ "(choose to fill this slot)" };
                foreach (AbPreset p in Presets) names.Add(p.Name);
                // Saved library entries follow the presets.
                try { names.AddRange(MC_AbilityEd.LibraryNames); }
                catch (Exception) { }
                return names.ToArray();
            }
        }

        private static string[] actionNames;
        public static string[] ActionNames
        {
            get
            {
                // Built once, then the same array is returned on every read until Changed clears
                // it.
                if (actionNames == null)
                {
                    actionNames = new string[Actions.Length];
                    for (int n = 0; n < Actions.Length; n++) actionNames[n] = Actions[n].Name;
                }
                return actionNames;
            }
        }

        public static AbAction Action(int index)
        {
            // With an index of -1 this gives entry 0, and a too-large index gives the last entry.
            // Actions needs at least one entry, since the clamp lands on 0.
            return Actions[Math.Max(0, Math.Min(Actions.Length - 1, index))];
        }

        public static AbTrigger Trigger(int index)
        {
            // Clamped the same way as Action, so Triggers also needs at least one entry.
            return Triggers[Math.Max(0, Math.Min(Triggers.Length - 1, index))];
        }
    }
}
