/*
 * Keeps field values of a component, or any set of values, in a static in-memory dictionary so
 * they can be read or written back later. Each entry is keyed by the host object's instance id
 * joined to a type name or caller label. Save copies values out of the component by reflection.
 * Restore writes back only those that still fit the field's type. SaveValues and Values store and
 * fetch a whole dictionary directly. Nothing is persisted, and a later save under the same key
 * replaces the earlier one.
 */
using Landfall.TABS;
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

namespace GarneNo
{
    /// <summary>
    /// Keeps copies of a component's field values, keyed by the host object and the component type,
    /// so they can be written back onto the component later.
    /// </summary>
    public static class MC_SettingStash
    {
        /// <summary>
        /// Outer key comes from Key; each inner dictionary maps a field name to the value it held
        /// when saved.
        /// </summary>
        private static readonly Dictionary<string, Dictionary<string, object>> stash =
            new Dictionary<string, Dictionary<string, object>>();

        private static string Key(GameObject host, string what)
        {
            // For example, instance id 1234 and "Foo.Bar" give "1234|Foo.Bar", so the same
            // component type on two hosts gets separate entries.
            return host.GetInstanceID() + "|" + what;
        }
        private static FieldInfo FieldOf(Type t, string name)
        {
            // Looks up public and private instance fields declared on the type; returns null when
            // no such field exists.
            return t.GetField(name, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);
        }

        /// <summary>Stores the named fields of the component, and a matching string field "...Name" where there is one.</summary>
        public static void Save(GameObject host, Component c, IEnumerable<string> fields)
        {
            if (host == null || c == null) return;
            var values = new Dictionary<string, object>();
            foreach (string f in fields)
            {
                FieldInfo fi = FieldOf(c.GetType(), f);
                // A name that is not a field of the component is skipped, so the stored set may be
                // smaller than the list passed in.
                if (fi != null) values[f] = fi.GetValue(c);
                FieldInfo ni = FieldOf(c.GetType(), f + "Name");
                if (ni != null && ni.FieldType == typeof(string)) values[f + "Name"] = ni.GetValue(c);
            }
            // The whole set replaces any earlier one for this host and component type, rather than
            // merging with it.
            stash[Key(host, c.GetType().FullName)] = values;
        }

        /// <summary>Writes the stored values back onto the component, skipping any whose type no longer fits.</summary>
        public static void Restore(GameObject host, Component c)
        {
            Dictionary<string, object> values;
            if (host == null || c == null ||
                !stash.TryGetValue(Key(host, c.GetType().FullName), out values)) return;
            foreach (var kv in values)
            {
                try
                {
                    FieldInfo fi = FieldOf(c.GetType(), kv.Key);
                    if (fi == null) continue;
                    // A stored null is skipped for a value-type field, and a non-null value is
                    // skipped unless the field's type accepts it, so an int stored for a field
                    // that is now a string is left out.
                    if (kv.Value == null ? fi.FieldType.IsValueType : !fi.FieldType.IsInstanceOfType(kv.Value))
                        continue;
                    fi.SetValue(c, kv.Value);
                }
                catch (Exception) { }
            }
        }

        /// <summary>Stores a whole set of values under a key of the caller's choosing.</summary>
        public static void SaveValues(GameObject host, string what, Dictionary<string, object> values)
        {
            // The caller's dictionary is stored as it is, so later changes to it show up through
            // Values.
            if (host != null) stash[Key(host, what)] = values;
        }
        public static Dictionary<string, object> Values(GameObject host, string what)
        {
            Dictionary<string, object> values;
            // Returns null both for a null host and when nothing was saved under this key.
            return host != null && stash.TryGetValue(Key(host, what), out values) ? values : null;
        }
    }
}
