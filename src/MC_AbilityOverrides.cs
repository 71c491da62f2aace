/*
 * Lets the editor change the public fields of an ability prefab's behaviours for a single unit.
 * GetFields lists the editable fields, and each one is found again by its child path plus a key
 * made of type name and index. Before anything is written, EnsureOwnedCopy clones the prefab into
 * the item pool, tags it with MC_AbilityOverrides and puts the copy in the unit's slot array, so
 * later writes touch only that copy. Each write is recorded as a tab-separated entry that replaces
 * earlier entries for the same field. CollectOverrides prefixes the slot index to each entry for
 * saving, and ApplyOverrides parses those lines back, recreating the owned copy and setting the
 * values.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using Landfall.TABS;
using Landfall.TABS.UnitEditor;
using GarneNo.Database;
using UnityEngine;

namespace GarneNo
{
    /// <summary>
    /// Marks a unit's own copy of an ability prefab and records the fields changed on it.
    /// </summary>
    public class MC_AbilityOverrides : MonoBehaviour
    {
        public UnitBlueprint owner;
        public List<string> entries = new List<string>();     // each: path TAB componentKey TAB field TAB value
    }

    public class MC_AbilityField
    {
        public string Path;                     // child holding the component
        public string ComponentKey;             // type name + index among that type on the child
        public string ComponentLabel;
        public FieldInfo Field;
        /// <summary>
        /// Joins path, component key and field name with tabs, the same layout ApplyOverrides
        /// rebuilds from a saved line.
        /// </summary>
        public string Key { get { return Path + "\t" + ComponentKey + "\t" + Field.Name; } }
    }

    public static class MC_Abilities
    {
        // Ability behaviours in this game are authored inside the game assembly.
        private static readonly Assembly GameAssembly = typeof(SpecialAbility).Assembly;

        public static bool IsEditableType(Type t)
        {
            // Fields of any other type are left out of the editable list.
            return t == typeof(float) || t == typeof(int) || t == typeof(bool) || t == typeof(string)
                || t == typeof(Vector3) || t.IsEnum || t == typeof(GameObject);
        }

        private static string PathOf(Transform root, Transform t)
        {
            // The root maps to "", which FindPath turns back into the root. Deeper objects give
            // names joined from just below the root downward, such as "Arm/Hand".
            if (t == root) return "";
            List<string> parts = new List<string>();
            for (; t != null && t != root; t = t.parent) parts.Insert(0, t.name);
            return string.Join("/", parts.ToArray());
        }

        private static Transform FindPath(Transform root, string path)
        {
            // A path that no longer exists makes Transform.Find return null, and callers then skip
            // the field.
            return string.IsNullOrEmpty(path) ? root : root.Find(path);
        }

        private static string ComponentKeyOf(Component c)
        {
            // For example, "Explosion#1" names the second Explosion component on that object.
            Component[] all = c.GetComponents(c.GetType());
            return c.GetType().Name + "#" + Array.IndexOf(all, c);
        }

        private static Component FindComponent(Transform t, string key)
        {
            // Splits at the last '#' and parses the index with the invariant culture. A key with
            // no '#' throws, and ApplyOverrides catches that for each line.
            int hash = key.LastIndexOf('#');
            string type = key.Substring(0, hash);
            int index = int.Parse(key.Substring(hash + 1), System.Globalization.CultureInfo.InvariantCulture);
            int n = 0;
            // Counts only components whose type name matches exactly and skips null entries,
            // returning the index-th match.
            foreach (Component c in t.GetComponents<Component>())
                if (c != null && c.GetType().Name == type && n++ == index) return c;
            return null;
        }

        // Game scripts and other modules' scripts; Unity, TextMeshPro, Sirenix and
        // this assembly's own components are left out.
        private static bool Listable(Type t)
        {
            // Game types are checked first, so they are listed regardless of the name filters
            // below.
            if (t.Assembly == GameAssembly) return true;
            if (t.Assembly == typeof(MC_Abilities).Assembly) return false;

            // A type with no namespace is treated as having an empty one.
            string ns = t.Namespace ?? "";
            string an = t.Assembly.GetName().Name ?? "";
            return !ns.StartsWith("UnityEngine") && !ns.StartsWith("TMPro")
                && !an.StartsWith("Unity") && !an.StartsWith("Sirenix")
                && !an.StartsWith("Assembly-CSharp-firstpass");
        }

        /// <summary>Every editable public field of the behaviours on an ability and its children.</summary>
        public static List<MC_AbilityField> GetFields(GameObject ability)
        {
            var list = new List<MC_AbilityField>();
            if (ability == null) return list;
            // Passing true includes behaviours on inactive children.
            foreach (var mb in ability.GetComponentsInChildren<MonoBehaviour>(true))
            {
                // The override marker itself and filtered-out types are never offered for editing.
                if (mb == null || mb is MC_AbilityOverrides || !Listable(mb.GetType())) continue;
                string path = PathOf(ability.transform, mb.transform);
                string key = ComponentKeyOf(mb);
                // For example, "Explosion (Arm/Hand)"; a component on the root shows only its type
                // name.
                string label = mb.GetType().Name + (path == "" ? "" : " (" + path + ")");
                foreach (var f in mb.GetType().GetFields(BindingFlags.Public | BindingFlags.Instance))
                    if (!f.IsInitOnly && !f.IsDefined(typeof(NonSerializedAttribute), true)
                        && !f.IsDefined(typeof(HideInInspector), true) && IsEditableType(f.FieldType))
                        list.Add(new MC_AbilityField { Path = path, ComponentKey = key, ComponentLabel = label, Field = f });
            }
            return list;
        }

        public static object GetValue(GameObject ability, MC_AbilityField f)
        {
            // Reads from whatever object is passed, owned copy or shared prefab, and returns null
            // if the path or component is gone.
            Transform t = FindPath(ability.transform, f.Path);
            Component c = t != null ? FindComponent(t, f.ComponentKey) : null;
            return c != null ? f.Field.GetValue(c) : null;
        }

        /// <summary>
        /// Gives the unit its own copy of the ability in the given slot before anything
        /// is written, so no other unit shares the edited prefab.
        /// </summary>
        public static GameObject EnsureOwnedCopy(UnitBlueprint unit, int index)
        {
            // The index is not checked here; ApplyOverrides checks it before calling.
            GameObject original = unit.objectsToSpawnAsChildren[index];
            MC_AbilityOverrides tag = original.GetComponent<MC_AbilityOverrides>();
            // A copy already owned by this unit is reused, so repeated edits land on the same
            // object.
            if (tag != null && tag.owner == unit) return original;

            GameObject copy = UnityEngine.Object.Instantiate(original, MC_ItemPool._instance.ObjectPool.transform);
            copy.name = original.name.Replace("(Clone)", "").Trim();
            // Copies the recorded entries when the source already carried a marker, so the record
            // stays in step with the cloned field values.
            MC_AbilityOverrides ov = copy.GetComponent<MC_AbilityOverrides>() ?? copy.AddComponent<MC_AbilityOverrides>();
            ov.owner = unit;
            ov.entries = tag != null ? new List<string>(tag.entries) : new List<string>();

            // The unit gets a new array holding the copy at index, and the old array object is
            // left as it was.
            GameObject[] list = (GameObject[])unit.objectsToSpawnAsChildren.Clone();
            list[index] = copy;
            unit.objectsToSpawnAsChildren = list;
            return copy;
        }

        public static void SetValue(UnitBlueprint unit, int index, MC_AbilityField f, object value)
        {
            GameObject owned = EnsureOwnedCopy(unit, index);
            Transform t = FindPath(owned.transform, f.Path);
            Component c = t != null ? FindComponent(t, f.ComponentKey) : null;
            // If the path or component is missing, the value is dropped and not recorded, though
            // the owned copy already exists.
            if (c == null) return;
            f.Field.SetValue(c, value);
            MC_AbilityOverrides ov = owned.GetComponent<MC_AbilityOverrides>();
            string prefix = f.Key + "\t";
            // Ending the prefix with a tab keeps a field named "speed" from also removing
            // "speedMax" entries. Only the latest value for a field is kept.
            ov.entries.RemoveAll(delegate (string e) { return e.StartsWith(prefix); });
            ov.entries.Add(prefix + Format(value));
        }

        public static string Format(object value) { return MC_ValueText.Format(value); }

        public static bool TryParse(Type type, string text, out object value) { return MC_ValueText.TryParse(type, text, out value); }

        // ------------------------------------------------------------------ save / load

        /// <summary>Every diverging ability entry, keyed by slot so save and load agree on order.</summary>
        public static string[] CollectOverrides(UnitBlueprint unit)
        {
            List<string> list = new List<string>();
            // A unit with no ability array saves no entries.
            if (unit.objectsToSpawnAsChildren == null) return list.ToArray();
            for (int i = 0; i < unit.objectsToSpawnAsChildren.Length; i++)
            {
                GameObject go = unit.objectsToSpawnAsChildren[i];
                MC_AbilityOverrides o = go != null ? go.GetComponent<MC_AbilityOverrides>() : null;
                if (o == null) continue;
                foreach (string e in o.entries)
                    list.Add(i.ToString(System.Globalization.CultureInfo.InvariantCulture) + "\t" + e);
            }
            return list.ToArray();
        }

        /// <summary>
        /// Re-applies saved ability edits, each onto the ability in the slot it names.
        /// </summary>
        public static void ApplyOverrides(UnitBlueprint unit, string[] overrides)
        {
            if (overrides == null || unit.objectsToSpawnAsChildren == null) return;
            foreach (string raw in overrides)
            {
                try
                {
                    string[] p = raw.Split('\t');
                    // Lines with fewer than five parts are skipped without a warning.
                    if (p.Length < 5) continue;
                    int index = int.Parse(p[0], System.Globalization.CultureInfo.InvariantCulture);
                    // Slots that are out of range or empty are skipped, which keeps
                    // EnsureOwnedCopy from indexing past the array.
                    if (index < 0 || index >= unit.objectsToSpawnAsChildren.Length
                        || unit.objectsToSpawnAsChildren[index] == null) continue;

                    GameObject owned = EnsureOwnedCopy(unit, index);
                    Transform t = FindPath(owned.transform, p[1]);
                    Component c = t != null ? FindComponent(t, p[2]) : null;
                    FieldInfo fi = c != null ? c.GetType().GetField(p[3], BindingFlags.Public | BindingFlags.Instance) : null;
                    object value;
                    // An unknown field or text that cannot be parsed for the field's type logs a
                    // warning and moves on to the next line.
                    if (fi == null || !TryParse(fi.FieldType, p[4], out value))
                    {
                        UnityEngine.Debug.LogWarning("UC++ : could not apply ability setting " + p[2] + "." + p[3] + " on " + owned.name);
                        continue;
                    }
                    fi.SetValue(c, value);
                    MC_AbilityOverrides ov = owned.GetComponent<MC_AbilityOverrides>();
                    // Rebuilt in the same layout as MC_AbilityField.Key plus a tab, so a reloaded
                    // entry replaces an existing one rather than duplicating it. The saved text is
                    // kept as it was, not formatted again.
                    string prefix = p[1] + "\t" + p[2] + "\t" + p[3] + "\t";
                    ov.entries.RemoveAll(delegate (string e) { return e.StartsWith(prefix); });
                    ov.entries.Add(prefix + p[4]);
                }
                catch (Exception ex) { UnityEngine.Debug.LogWarning("UC++ : bad ability setting '" + raw + "': " + ex.Message); }
            }
        }

        public static GameObject FindAbility(string name)
        {
            // Asks the database by name first, then scans every combat move, comparing names with
            // "(Clone)" removed and trimmed.
            GameObject go = MC_DatabaseMaster._instance.GetItemByName(name, AssetType.COMBATMOVE, true) as GameObject;
            if (go != null) return go;
            foreach (GameObject go2 in MC_DatabaseMaster._instance.CombatMoves.Values)
                if (go2 != null && go2.name.Replace("(Clone)", "").Trim() == name) return go2;
            return null;
        }

        public static string DisplayName(GameObject ability)
        {
            SpecialAbility sa = ability != null ? ability.GetComponent<SpecialAbility>() : null;
            // Prefers the entity's prettified name, then the object name. A null ability gives
            // "(none)".
            if (sa != null && sa.Entity != null && !string.IsNullOrEmpty(sa.Entity.Name)) return MC_Names.Pretty(sa.Entity.Name);
            return ability != null ? ability.name : "(none)";
        }
    }
}
