/*
 * Builds the editor panel rows for toggleable projectile behaviour components and moves values
 * between those rows and the components on a projectile GameObject. AddGroups and
 * AddGroupsFiltered create one group per behaviour definition, whose rows are added later through
 * its Fill callback; each row name joins a prefix, the definition key and a field name, and Find
 * splits such names back apart. DataFromAsset reads a row from the live component, or from a
 * hidden defaults instance when the component is absent. DataToAsset writes a row back, adding the
 * component on demand and stashing or restoring its settings when it is toggled. ApplyPreset
 * replaces the current behaviours with the ones a preset lists.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using Landfall.TABS;
using GarneNo.Fields;
using GarneNo.Database;
using UnityEngine;

namespace GarneNo
{
    /// <summary>
    /// Toggleable behaviour components for custom projectiles, edited through
    /// "MCB:&lt;key&gt;:&lt;field&gt;" params.
    /// </summary>
    public static partial class MC_ProjectileBehaviours
    {
        /// <summary>
        /// The preset dropdown goes first, then each behaviour lands under the flight or impact
        /// parent according to def.Impact. Rows are not built here; each group gets a Fill callback
        /// that builds them.
        /// </summary>
        public static void AddGroups(MC_UIGroup parent)
        {
            parent.AddData(UI_FieldType.DROPDOWN, PresetParam,
                "Behaviour preset:" + String.Join("/", MC_ProjectilePresets.Names),
                AssetType.UNIT, false, true);
            var flight = parent.AddGroup("MCFlight", "Flight Behaviours", false, true);
            var impact = parent.AddGroup("MCImpact", "Impact Behaviours", false, true);
            // Installs TipFor as the shared describer, so hovering an enabled toggle shows that
            // behaviour's description.
            MC_FieldText.Describe = TipFor;
            foreach (var def in Defs)
            {
                var group = (def.Impact ? impact : flight).AddGroup("MCB_" + def.Key, def.Label, false, true);
                // A local copy is captured so each group's closure keeps its own definition.
                var captured = def;
                group.Fill = g => AddRows(g, Prefix, captured);
            }
        }

        /// <summary>
        /// Rows come in a fixed order: an optional description note, the enabled toggle, then one
        /// row per FieldDef. For example, a prefix of "MCB:", a key of "bounce" and a field of
        /// "count" give the row name "MCB:bounce:count".
        /// </summary>
        private static void AddRows(MC_UIGroup group, string prefix, BehaviourDef def)
        {
            string desc = Describe(def);
            if (desc != null)
            {
                group.AddData(UI_FieldType.NOTE, prefix + def.Key + ":_desc", desc, AssetType.UNIT, false, true);
            }
            group.AddData(UI_FieldType.BOOL, prefix + def.Key + ":enabled", "Enabled", AssetType.UNIT, false, true);
            foreach (var field in def.Fields)
            {
                string param = prefix + def.Key + ":" + field.Field;
                // An explicit Options string wins. Otherwise a DROPDOWN field gets the effect list
                // label, a LISTITEM row carries the field's own asset type, and anything else is
                // added with its UiType as is.
                if (field.Options != null)
                    group.AddData(UI_FieldType.DROPDOWN, param, field.Label + ":" + field.Options, AssetType.UNIT, false, true);
                else if (field.UiType == UI_FieldType.DROPDOWN)
                    group.AddData(UI_FieldType.DROPDOWN, param, EffectDropdownLabel(field.Label), AssetType.UNIT, false, true);
                else if (field.UiType == UI_FieldType.LISTITEM)
                    group.AddData(UI_FieldType.LISTITEM, param, field.Label, field.Asset, false, true);
                else
                    group.AddData(field.UiType, param, field.Label, AssetType.UNIT, false, true);
            }
        }

        /// <summary>The behaviour's own description, else the per-key text, else null.</summary>
        private static string Describe(BehaviourDef def)
        {
            if (!string.IsNullOrEmpty(def.Desc))
                return def.Desc;
            string text;
            if (!Descs.TryGetValue(def.Key, out text))
                return null;
            return text;
        }

        /// <summary>
        /// Gives a tip only for enabled toggles. The key is the text between the first colon and
        /// ":enabled". For example, "MCMB:bounce:enabled" has its colon at 4, so Substring(5,
        /// 19-4-1-8) yields "bounce".
        /// </summary>
        private static string TipFor(string paramName)
        {
            if (!paramName.EndsWith(":enabled"))
                return null;
            int colon = paramName.IndexOf(':');
            // && binds tighter than ||, so this reads colon < 0 || (matches neither prefix).
            if (colon < 0 || !paramName.StartsWith(Prefix) && !paramName.StartsWith("MCMB:"))
                return null;
            string key = paramName.Substring(colon + 1, paramName.Length - colon - 1 - ":enabled".Length);
            foreach (var def in Defs)
            {
                if (def.Key == key)
                    return Describe(def);
            }
            return null;
        }

        /// <summary>
        /// Works like AddGroups but adds no preset dropdown, no flight or impact split, and only
        /// the listed keys, using the caller's prefix. The group id drops the prefix's colons, so
        /// "MCMB:" and "bounce" give "MCMB_bounce".
        /// </summary>
        public static void AddGroupsFiltered(MC_UIGroup parent, string prefix, ICollection<string> keys)
        {
            MC_FieldText.Describe = TipFor;
            foreach (var def in Defs)
            {
                if (!keys.Contains(def.Key))
                    continue;
                var group = parent.AddGroup(prefix.Replace(":", "") + "_" + def.Key, def.Label, false, true);
                var captured = def;
                group.Fill = g => AddRows(g, prefix, captured);
            }
        }

        /// <summary>
        /// Keeps tab-separated lines whose second column is a wanted key. "on" lines whose third
        /// column is "0" are dropped, so disabled toggles are left out. For example,
        /// "on\tbounce\t0" is dropped, while "set\tbounce\tcount\t3" is kept. Lines with fewer than
        /// three columns never pass.
        /// </summary>
        public static string[] CollectKeys(GameObject go, ICollection<string> keys)
        {
            var lines = new List<string>();
            foreach (string line in Collect(go))
            {
                string[] parts = line.Split('\t');
                if (parts.Length > 2 && keys.Contains(parts[1]) && (parts[0] != "on" || parts[2] != "0"))
                    lines.Add(line);
            }
            return lines.ToArray();
        }

        /// <summary>
        /// Only each listed behaviour's own component is destroyed; any Requires component that
        /// Enable added stays.
        /// </summary>
        public static void RemoveKeys(GameObject go, ICollection<string> keys)
        {
            foreach (var def in Defs)
            {
                var component = keys.Contains(def.Key) ? go.GetComponent(def.Type) : null;
                if (component != null)
                    UnityEngine.Object.DestroyImmediate(component);
            }
        }

        /// <summary>
        /// Produces the same line format that Apply takes: one "on" line, then one "set" line per
        /// "name=value" entry. Each entry splits at its first '=', so ["count=3"] becomes
        /// "set\tkey\tcount\t3". Entries with no '=' or a leading '=' are skipped.
        /// </summary>
        public static void EnableWith(GameObject go, string key, string[] values)
        {
            var lines = new List<string> { "on\t" + key + "\t1" };
            foreach (string value in values)
            {
                int eq = value.IndexOf('=');
                if (eq > 0)
                    lines.Add("set\t" + key + "\t" + value.Substring(0, eq) + "\t" + value.Substring(eq + 1));
            }
            Apply(go, lines.ToArray());
        }

        private static List<string> FieldNames(BehaviourDef def)
        {
            var names = new List<string>();
            foreach (var field in def.Fields)
                names.Add(field.Field);
            return names;
        }

        /// <summary>
        /// After the prefix there must be exactly "key:field". Any other shape returns null with
        /// field null. An unknown key returns null but leaves field set.
        /// </summary>
        private static BehaviourDef Find(string paramName, out string field)
        {
            field = null;
            if (!paramName.StartsWith(Prefix))
                return null;
            string[] parts = paramName.Substring(Prefix.Length).Split(':');
            if (parts.Length != 2)
                return null;
            field = parts[1];
            foreach (var def in Defs)
            {
                if (def.Key == parts[0])
                    return def;
            }
            return null;
        }

        /// <summary>An inactive, never-saved instance of the component, read for its default values.</summary>
        private static Component Defaults(Type type)
        {
            if (defaultsHolder == null)
            {
                // The holder is inactive, so components added to it do not get Awake or OnEnable;
                // they only supply field initial values.
                defaultsHolder = new GameObject("MC_BehaviourDefaults");
                defaultsHolder.SetActive(false);
                // Hidden and never saved, so the holder stays out of the hierarchy and out of
                // scenes. DontDestroyOnLoad keeps the cache across scene loads.
                defaultsHolder.hideFlags = HideFlags.HideAndDontSave;
                UnityEngine.Object.DontDestroyOnLoad(defaultsHolder);
            }
            var component = defaultsHolder.GetComponent(type);
            if (component == null)
                return defaultsHolder.AddComponent(type);
            return component;
        }

        private static FieldDef FieldDefOf(BehaviourDef def, string name)
        {
            foreach (var field in def.Fields)
            {
                if (field.Field == name)
                    return field;
            }
            return null;
        }

        /// <summary>
        /// Reads a "projectileName" field by reflection. The result is null when the type has no
        /// such field or its value is not a string.
        /// </summary>
        private static string SavedName(Component c)
        {
            var field = c != null ? FieldOf(c.GetType(), "projectileName") : null;
            if (field == null)
                return null;
            return field.GetValue(c) as string;
        }

        private static void SetSavedName(Component c, string name)
        {
            // Does nothing on types without the field; a null name is stored as "".
            var field = c != null ? FieldOf(c.GetType(), "projectileName") : null;
            if (field != null)
                field.SetValue(c, name ?? "");
        }

        /// <summary>
        /// Decodes a stored unit ID and looks up its display name. An empty ID, a missing item or
        /// any exception all give "None".
        /// </summary>
        private static string UnitDisplayName(string id)
        {
            if (string.IsNullOrEmpty(id))
                return "None";
            try
            {
                object item = MC_DatabaseMaster._instance.GetItemByGUID(MC_Compat.DecodeID(id), AssetType.UNIT);
                return item != null ? MC_DatabaseMaster._instance.GetDisplayNameFromItem(item, AssetType.UNIT) : "None";
            }
            catch (Exception)
            {
                return "None";
            }
        }

        private static FieldInfo FieldOf(Type type, string name)
        {
            // Finds public and non-public instance fields. Private fields declared on base types
            // are not found this way.
            return type.GetField(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
        }

        /// <summary>
        /// Each return type fits the row kind: 0 for the preset dropdown (so it shows no choice), a
        /// bool for enabled, a 1-based index for effects, a display name for objects and unit
        /// items, and the raw field value otherwise. Names it does not recognise give null.
        /// </summary>
        public static object DataFromAsset(string paramName, GameObject projectile)
        {
            if (paramName == PresetParam)
                return 0;
            string fieldName;
            var def = Find(paramName, out fieldName);
            if (def == null)
                return null;
            if (fieldName == DescField)
                return "";
            var component = projectile.GetComponent(def.Type);
            if (fieldName == "enabled")
                return component != null;
            // With no component, the panel shows the values that enabling the behaviour would
            // start with.
            var source = component != null ? component : Defaults(def.Type);
            var field = FieldOf(def.Type, fieldName);
            object value = field != null ? field.GetValue(source) : null;
            if (field != null && typeof(UnitEffectBase).IsAssignableFrom(field.FieldType))
            {
                var effect = value as UnitEffectBase;
                // IndexOf returns -1 for an effect missing from the list, so that case also reads
                // 0, the same as none.
                return effect == null ? 0 : StatusEffectNames().IndexOf(effect.gameObject.name) + 1;
            }
            var fieldDef = FieldDefOf(def, fieldName);
            if (field != null && field.FieldType == typeof(GameObject))
            {
                AssetType assetType = fieldDef != null ? fieldDef.Asset : AssetType.PROJECTILE;
                var target = value as GameObject;
                // If the reference is gone but a saved name remains, projectile fields look the
                // target up by name.
                if (target == null && assetType == AssetType.PROJECTILE)
                    target = FindProjectileByName(SavedName(source));
                if (target == null)
                    return "None";
                try
                {
                    return MC_DatabaseMaster._instance.GetDisplayNameFromItem(target, assetType);
                }
                catch (Exception)
                {
                    // If the database cannot name the object, its GameObject name is shown
                    // instead.
                    return target.name;
                }
            }
            if (fieldDef != null && fieldDef.UiType == UI_FieldType.LISTITEM && fieldDef.Asset == AssetType.UNIT)
                return UnitDisplayName(value as string);
            return value;
        }

        /// <summary>
        /// Returns false only for names that are neither the preset nor a behaviour parameter; any
        /// recognised name reports true, even when nothing changes.
        /// </summary>
        public static bool DataToAsset(string paramName, GameObject projectile, object value)
        {
            if (paramName == PresetParam)
            {
                int index = 0;
                try
                {
                    // An unparsable value leaves index at 0, which means no preset. The list is
                    // 1-based, so a value of 2 applies preset 1, and PauseRefresh blocks the
                    // apply.
                    index = Convert.ToInt32(value, CultureInfo.InvariantCulture);
                }
                catch (Exception)
                {
                }
                if (index > 0 && !MCCreatorController._instance.PauseRefresh)
                    ApplyPreset(projectile, index - 1);
                return true;
            }
            string fieldName;
            var def = Find(paramName, out fieldName);
            if (def == null)
                return false;
            if (fieldName == DescField)
                return true;
            var component = projectile.GetComponent(def.Type);
            if (fieldName == "enabled")
            {
                // Disabling stashes the definition's fields before destroying the component.
                // Enabling restores them only when a component was actually added, so turning a
                // behaviour off and on brings its old values back.
                if ((bool)value)
                {
                    var added = Enable(projectile, def);
                    if (component == null)
                        MC_SettingStash.Restore(projectile, added);
                }
                else if (component != null)
                {
                    MC_SettingStash.Save(projectile, component, FieldNames(def));
                    UnityEngine.Object.DestroyImmediate(component);
                }
                MC_Compat.ClearProjectilePools();
                return true;
            }
            var field = FieldOf(def.Type, fieldName);
            // A field the type does not have is treated as handled and changes nothing.
            if (field == null)
                return true;
            if (component == null)
            {
                // Editing a field of an absent behaviour enables it. This is skipped while refresh
                // is paused, or when the value only matches what the panel already shows for the
                // missing component.
                if (MCCreatorController._instance.PauseRefresh || SameAsShown(def, fieldName, value))
                    return true;
                component = Enable(projectile, def);
                MC_SettingStash.Restore(projectile, component);
            }
            if (typeof(UnitEffectBase).IsAssignableFrom(field.FieldType))
            {
                // The effect index is 1-based. 0 or an out-of-range value clears the field; 3
                // selects effects[2].
                int index = (int)value - 1;
                var effects = StatusEffects();
                field.SetValue(component, index >= 0 && index < effects.Count ? effects[index] : null);
            }
            else if (field.FieldType == typeof(GameObject))
            {
                var fieldDef = FieldDefOf(def, fieldName);
                AssetType assetType = fieldDef != null ? fieldDef.Asset : AssetType.PROJECTILE;
                // A DatabaseID is resolved against the field's asset type; any other value goes to
                // AsGameObject as is.
                object item = value is DatabaseID
                    ? MC_DatabaseMaster._instance.GetItemByGUID((DatabaseID)value, assetType)
                    : value;
                var target = MC_UnitOps.AsGameObject(item);
                if (target == projectile)
                {
                    Debug.LogWarning("UC++ : a projectile can't spawn itself");
                    target = null;
                }
                field.SetValue(component, target);
                // The saved name tracks the target's name, so DataFromAsset can find it again by
                // name if the reference is lost.
                SetSavedName(component, target != null ? target.name : "");
            }
            else if (field.FieldType == typeof(string) && (value == null || value is DatabaseID))
            {
                // An ID is stored in encoded form, and null clears the field to "". The cast to
                // object makes the spawner test a plain reference check.
                field.SetValue(component, value is DatabaseID ? MC_Compat.EncodeID((DatabaseID)value) : "");
                var spawner = component as MC_SpawnUnitOnHit;
                if ((object)spawner != null)
                    spawner.ResetCache();
            }
            else
            {
                // Any other value is assigned as is; FieldInfo.SetValue throws if its type does
                // not fit the field.
                field.SetValue(component, value);
            }
            MC_Compat.ClearProjectilePools();
            return true;
        }

        /// <summary>True when the value is what the panel already shows for a missing component.</summary>
        private static bool SameAsShown(BehaviourDef def, string fieldName, object value)
        {
            // A null value counts as unchanged.
            if (value == null)
                return true;
            var field = FieldOf(def.Type, fieldName);
            object shown = field.GetValue(Defaults(def.Type));
            if (typeof(UnitEffectBase).IsAssignableFrom(field.FieldType))
                return value is int && (int)value == 0 && shown == null;
            // For object and string fields, only picking a real ID counts as an edit.
            if (field.FieldType == typeof(GameObject) || field.FieldType == typeof(string))
                return !(value is DatabaseID);
            if (value is float && shown is float)
                return Mathf.Approximately((float)value, (float)shown);
            return object.Equals(value, shown);
        }

        public static void ApplyPreset(GameObject projectile, int index)
        {
            // An out-of-range index or a null projectile does nothing.
            if (projectile == null || index < 0 || index >= MC_ProjectilePresets.All.Count)
                return;
            var preset = MC_ProjectilePresets.All[index];
            foreach (var def in Defs)
            {
                var existing = projectile.GetComponent(def.Type);
                // ProjectileStick is the one behaviour left in place when a preset is applied.
                if (existing != null && def.Type != typeof(ProjectileStick))
                    UnityEngine.Object.DestroyImmediate(existing);
            }
            var move = projectile.GetComponentInChildren<MoveTransform>(true);
            foreach (KeyValuePair<string, string[]> entry in preset.Behaviours)
            {
                // "_speed" and "_gravity" are not behaviours; they set MoveTransform directly,
                // using only the first value. Speed rescales selfImpulse and keeps its direction:
                // (0,0,10) with 25 becomes (0,0,25). A near-zero impulse has no direction to keep,
                // so it is left alone.
                if (entry.Key == "_speed" || entry.Key == "_gravity")
                {
                    float number;
                    if (move != null && float.TryParse(entry.Value[0], NumberStyles.Float, CultureInfo.InvariantCulture, out number))
                    {
                        if (entry.Key == "_gravity")
                            move.gravity = number;
                        else if (move.selfImpulse.sqrMagnitude > 0.0001f)
                            move.selfImpulse = move.selfImpulse.normalized * number;
                    }
                    continue;
                }
                BehaviourDef behaviour = null;
                // When keys repeat, the last matching definition wins.
                foreach (var candidate in Defs)
                {
                    if (candidate.Key == entry.Key)
                        behaviour = candidate;
                }
                if (behaviour == null)
                {
                    Debug.LogWarning("UC++ : preset uses an unknown behaviour " + entry.Key);
                    continue;
                }
                var component = Enable(projectile, behaviour);
                foreach (string assignment in entry.Value)
                {
                    int eq = assignment.IndexOf('=');
                    if (eq <= 0)
                        continue;
                    var field = FieldOf(behaviour.Type, assignment.Substring(0, eq));
                    if (field == null)
                        continue;
                    string text = assignment.Substring(eq + 1);
                    try
                    {
                        // Only float, int, bool and Vector3 fields are parsed; assignments to
                        // other field types are skipped without a message. For a bool, only the
                        // exact text "true" counts as true.
                        if (field.FieldType == typeof(float))
                        {
                            field.SetValue(component, float.Parse(text, CultureInfo.InvariantCulture));
                        }
                        else if (field.FieldType == typeof(int))
                        {
                            field.SetValue(component, int.Parse(text, CultureInfo.InvariantCulture));
                        }
                        else if (field.FieldType == typeof(bool))
                        {
                            field.SetValue(component, text == "true");
                        }
                        else if (field.FieldType == typeof(Vector3))
                        {
                            // A Vector3 needs three comma-separated numbers. Fewer parts throw,
                            // and the catch logs a warning and moves to the next assignment.
                            string[] parts = text.Split(',');
                            field.SetValue(component, new Vector3(
                                float.Parse(parts[0], CultureInfo.InvariantCulture),
                                float.Parse(parts[1], CultureInfo.InvariantCulture),
                                float.Parse(parts[2], CultureInfo.InvariantCulture)));
                        }
                    }
                    catch (Exception e)
                    {
                        Debug.LogWarning("UC++ : preset value " + entry.Key + "." + assignment + ": " + e.Message);
                    }
                }
            }
            // The panel redraw and the banner run after every entry has been applied.
            MC_Compat.ClearProjectilePools();
            MC_EditorTools.RequestPanelRedraw();
            MC_Banner.Show(preset.Name, new Color(1f, 0.85f, 0.3f));
        }

        /// <summary>
        /// Adds the Requires component first, then the behaviour if it is missing, and runs
        /// FixStick on every call. A newly added bounce sets ProjectileHit to survive hits and
        /// allow at least 4 of them: 1 becomes 4, while 6 stays 6.
        /// </summary>
        private static Component Enable(GameObject projectile, BehaviourDef def)
        {
            if (def.Requires != null && projectile.GetComponent(def.Requires) == null)
                projectile.AddComponent(def.Requires);
            var component = projectile.GetComponent(def.Type);
            bool added = component == null;
            if (added)
            {
                component = projectile.AddComponent(def.Type);
                MC_EditorTools.RequestPanelRedraw();
            }
            FixStick(projectile);
            if (added && component is ProjectileBounce)
            {
                var hit = projectile.GetComponent<ProjectileHit>();
                if (hit != null)
                {
                    hit.destroyOnHit = false;
                    hit.allowedHits = Mathf.Max(hit.allowedHits, 4);
                }
            }
            return component;
        }

        /// <summary>Gives a stick component without a center of mass one just behind the projectile.</summary>
        private static void FixStick(GameObject projectile)
        {
            var stick = projectile.GetComponent<ProjectileStick>();
            if (stick == null || stick.centerOfMass != null)
                return;
            // An existing MC_CenterOfMass child is reused, so repeated calls do not stack
            // duplicates.
            var center = projectile.transform.Find("MC_CenterOfMass");
            if (center == null)
            {
                center = new GameObject("MC_CenterOfMass").transform;
                center.SetParent(projectile.transform, false);
                center.localPosition = new Vector3(0f, 0f, -0.5f);
            }
            stick.centerOfMass = center;
        }
    }
}
