using System;
using System.Collections.Generic;

namespace GarneNo
{
    // Counter rows are numbered from whatever actions happen to be registered, so the same
    // "7" can mean something else after a game update or next to a different set of mods.
    // Saved values therefore carry the row's name instead of its number.
    public static class MC_StableIds
    {
        public const string Mark = "@";   // stored as "@name" in place of the number

        // A slot is named "ab1".."ab32" by the editor and "p:ab1".."p:ab32" inside a project.
        static bool IsSlot(string section)
        {
            // "ab" and then only digits: any slot number passes ("ab0", "ab32", "ab100"), "ab" and "abx" do not.
            return section.Length > 2 && section.StartsWith("ab") && section.Substring(2).TrimStart('0', '1', '2', '3', '4', '5', '6', '7', '8', '9').Length == 0;
        }

        // The field is the table's own name, optionally behind one slot section.
        // null: a field that is not in the table or sits behind a section that is no slot.
        static Table TableFor(string key)
        {
            // The section is everything before the last dot. "p:ab2.action" gives "ab2" and
            // "action"; "x.ab0.action" gives "x.ab0", which is no slot.
            int sep = key.LastIndexOf('.');
            if (sep >= 0)
            {
                string section = key.Substring(0, sep);
                if (section.StartsWith("p:")) section = section.Substring(2);
                if (!IsSlot(section)) return null;
                key = key.Substring(sep + 1);
            }
            Table t;
            return Fields.TryGetValue(key, out t) ? t : null;
        }

        // The row an ID points at is keyed by the row's own name because that is what is written,
        // but an ID takes its place inside numbers that are still handled as numbers.
        class Table { public Func<string[]> Names; public int Offset; public string[] ids; public Dictionary<string, int> byId; }

        // action: the number is a list index
        static readonly Table ActionTable    = new Table { Names = () => { return MC_Hooks.ActionNames?.Invoke() ?? new string[0]; } };
        // action2/3 and the hit, miss, kill and form actions: the number is an action index plus one
        static readonly Table ComboTable     = new Table { Names = () => { return MC_Hooks.ActionNames?.Invoke() ?? new string[0]; }, Offset = 1 };
        static readonly Table TriggerTable   = new Table { Names = () => { return MC_Hooks.TriggerNames?.Invoke() ?? new string[0]; } };
        static readonly Table ConditionTable = new Table { Names = () => { return MC_Hooks.ConditionNames?.Invoke() ?? new string[0]; } };
        static readonly Table TargetTable    = new Table { Names = () => { return MC_Hooks.TargetNames?.Invoke() ?? new string[0]; } };
        static readonly Table StandTable     = new Table { Names = () => { return MC_Stands.Names; } };

        static readonly Dictionary<string, Table> Fields = new Dictionary<string, Table>
        {
            { "action", ActionTable }, { "action2", ComboTable }, { "action3", ComboTable }, { "onHit", ComboTable },
            { "onMiss", ComboTable }, { "onKill", ComboTable }, { "formAction", ComboTable }, { "trigger", TriggerTable },
            { "condition", ConditionTable }, { "condition2", ConditionTable }, { "condition3", ConditionTable }, { "condition4", ConditionTable },
            { "target", TargetTable }, { "stand", StandTable }
        };

        // Rebuilt whenever the number of registered names changes
        static void Build(Table t)
        {
            string[] names = t.Names();
            // The cache is kept as long as the count matches. The same number of names is not
            // re-read.
            if (t.ids != null && t.ids.Length == names.Length) return;
            t.ids = new string[names.Length];
            t.byId = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);
            // Case is ignored. A second "Dash" or "dash" becomes "Dash#2" or "dash#2" and a third
            // gets "#3", so every index has its own id and the round trip holds.
            var nth = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);   // for a name seen twice
            for (int i = 0; i < names.Length; i++)
            {
                string name = names[i];
                int occurrence;
                nth.TryGetValue(name, out occurrence);
                nth[name] = occurrence + 1;
                if (occurrence > 0) name = name + "#" + (occurrence + 1);
                t.ids[i] = name;
                t.byId[name] = i;
            }
        }

        // number -> "@name"; a value that is no number of a known field is returned unchanged
        public static string ToSaved(string key, string value)
        {
            Table t = TableFor(key);
            int n;
            // Already-saved values and non-numbers pass through, so converting twice changes
            // nothing.
            if (t == null || string.IsNullOrEmpty(value) || value.StartsWith(Mark) || !int.TryParse(value, out n)) return value;
            Build(t);
            // With Offset 1, "0" is the empty row and saves as "@", while "3" saves as the third
            // name (index 2).
            int i = n - t.Offset;
            if (i < 0    ) return Mark;   // empty row: there is no name
            // A number past the end of the table is kept as a number.
            if (i >= t.ids.Length) return value;
            return Mark + t.ids[i];
        }

        // "@name" -> number. A name that no longer exists falls back to "0" with a warning.
        // A value this handler cannot take is returned unchanged, like any other non-matching value.
        public static string FromSaved(string key, string value)
        {
            if (string.IsNullOrEmpty(value) || !value.StartsWith(Mark)) return value;
            Table t = TableFor(key);
            if (t == null) return value;
            string os = value.Substring(Mark.Length);
            // For Offset 1 tables this is the empty row; for the others it is index 0.
            if (os.Length == 0) return "0";   // empty row: the game's own empty id is 0
            Build(t);
            // Kept as "@name" so it can still resolve once names are registered.
            if (t.ids.Length == 0) return value;   // nothing registered: nothing to resolve against
            int i;
            string renamed;
            // A shipped name that has since been renamed is looked up under its current one.
            if (!t.byId.TryGetValue(os, out i) && Renamed.TryGetValue(os, out renamed))
            {
                t.byId.TryGetValue(renamed, out i);   // the name as it shipped, under its current one
                os = renamed;
            }
            if (!t.byId.ContainsKey(os))
            {
                // One warning per field and name while the game runs.
                if (warned.Add(key + os))
                    UnityEngine.Debug.LogWarning("UC++ : saved " + key + " \"" + os + "\" no longer exists; using the first entry.");
                // "0" is the first entry only where Offset is 0. With Offset 1 it is the empty
                // row.
                return "0";
            }
            // Example: "@Dash" at index 4 gives "4" for action and "5" for action2.
            return (i + t.Offset).ToString();
        }

        // Converts a whole section
        public static Dictionary<string, string> ToSaved(Dictionary<string, string> values)
        {
            var c = new Dictionary<string, string>();
            foreach (KeyValuePair<string, string> kv in values) c[kv.Key] = ToSaved(kv.Key, kv.Value);
            return c;
        }

        // The saved form of a field's index
        public static string IdOf(string field, int index) { return ToSaved(field, index.ToString()); }

        /// <summary>
        /// Round-trips every known index of every field and returns the number of mismatches. 0
        /// means all passed.
        /// </summary>
        public static int SelfTest()
        {
            int failures = 0;
            foreach (KeyValuePair<string, Table> f in Fields)
            {
                Build(f.Value);
                for (int i = 0; i < f.Value.ids.Length; i++)
                {
                    string n = (i + f.Value.Offset).ToString();
                    if (FromSaved(f.Key, ToSaved(f.Key, n)) != n)
                    {
                        failures++;
                        UnityEngine.Debug.LogWarning("UC++ : stable ID round trip failed for " + f.Key + " " + n);
                    }
                }
            }
            return failures;
        }

        static readonly Dictionary<string, string> Renamed = new Dictionary<string, string>();

        static readonly HashSet<string> warned = new HashSet<string>();
    }
}
