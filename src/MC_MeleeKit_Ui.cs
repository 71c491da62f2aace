/*
 * Connects the behaviour table to the unit editor and to saved data. AddGroups and AddGunGroups
 * build menu rows named Prefix + key + ':' + field. DataFromAsset and DataToAsset read and write
 * those rows against components on the weapon's host, through reflection on the field names. A
 * component is added when its switch or a changed value asks for one, and its settings are stashed
 * when it is turned off. Collect turns the components into tab-separated lines and Apply rebuilds
 * them; ApplyPreset clears the weapon and writes a preset, and PreviewHit plays the weapon's hit
 * effect.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using UnityEngine;
using Landfall.TABS;
using GarneNo.Database;

namespace GarneNo
{
    public static partial class MC_MeleeKit
    {
        private static GameObject defaultsHolder;

        /// <summary>
        /// Builds the preset dropdown, one heading per GroupNames entry, and one subgroup per def
        /// under its heading in table order. The shared on-hit menu comes last.
        /// </summary>
        public static void AddGroups(GarneNo.Fields.MC_UIGroup parent)
        {
            GarneNo.Fields.MC_UIGroup root = parent.AddGroup("MeleeKit", "Melee Kit", false, true);

            // DataFromAsset always reports 0 for this row. DataToAsset treats a choice n above 0
            // as preset n-1, so choice 0 does nothing.
            root.AddData(GarneNo.Fields.UI_FieldType.DROPDOWN, PresetParam,
                "Melee preset:" + string.Join("/", MC_MeleePresets.Names), AssetType.UNIT, false, true);
            GarneNo.Fields.MC_UIGroup[] groups = new GarneNo.Fields.MC_UIGroup[GroupNames.Length];
            for (int i = 0; i < GroupNames.Length; i++)
            {
                groups[i] = root.AddGroup("MCMG_" + i, GroupNames[i], false, true);
            }

            foreach (BDef def in Defs)
            {
                // Gun-group defs, and any with an index past the headings, get no row here;
                // GunGroup ones appear through AddGunGroups.
                if (def.Group >= GroupNames.Length)
                {
                    continue;
                }
                GarneNo.Fields.MC_UIGroup g = groups[def.Group].AddGroup("MCM_" + def.Key, def.Label, false, true);
                BDef captured = def;
                // Rows are not added here: the Fill callback adds them through AddRows, each
                // callback holding its own def.
                g.Fill = grp => AddRows(grp, captured);
            }

            // The same on-hit effect menu every projectile has, so a sword can
            // explode, knock back, freeze, curse or summon the way a bullet can.
            MC_ProjectileBehaviours.AddGroupsFiltered(root.AddGroup("MCMG_shared",
                "On-Hit Effects (same as projectiles)", false, true), SharedPrefix, SharedKeys);
        }

        /// <summary>
        /// The behaviours of the gun group, under a Gun Kit heading, each with
        /// its description when it has one.
        /// </summary>
        public static void AddGunGroups(GarneNo.Fields.MC_UIGroup parent)
        {
            // Stays null until the first gun-group def is met, so a table without any leaves no
            // empty Gun Kit heading.
            GarneNo.Fields.MC_UIGroup root = null;
            foreach (BDef def in Defs)
            {
                // Only the gun group's behaviours.
                if (def.Group != GunGroup)
                {
                    continue;
                }
                root = root ?? parent.AddGroup("GunKit", "Gun Kit", false, true);
                GarneNo.Fields.MC_UIGroup g = root.AddGroup("MCM_" + def.Key, def.Label, false, true);
                BDef captured = def;
                g.Fill = grp =>
                {
                    if (!string.IsNullOrEmpty(captured.Desc))
                    {
                        grp.AddData(GarneNo.Fields.UI_FieldType.NOTE, Prefix + captured.Key + ":_desc",
                            captured.Desc, AssetType.UNIT, false, true);
                    }
                    AddRows(grp, captured);
                };
            }
        }

        private static void AddRows(GarneNo.Fields.MC_UIGroup g, BDef def)
        {
            // Every behaviour gets an Enabled switch named MCM:key:enabled. DataToAsset takes it
            // as adding or removing the component, not as setting a field.
            g.AddData(GarneNo.Fields.UI_FieldType.BOOL, Prefix + def.Key + ":enabled",
                "Enabled", AssetType.UNIT, false, true);
            foreach (FDef f in def.Fields)
            {
                string name = Prefix + def.Key + ":" + f.Field;
                if (f.Ui == GarneNo.Fields.UI_FieldType.LISTITEM)
                {
                    g.AddData(GarneNo.Fields.UI_FieldType.LISTITEM, name, f.Label, f.Asset, false, true);
                }
                else
                {
                    g.AddData(f.Ui, name, f.Label, AssetType.UNIT, false, true);
                }
            }
        }

        /// <summary>
        /// A def's field names in table order. They are handed to MC_SettingStash.Save with a
        /// component that is being removed.
        /// </summary>
        private static List<string> FieldNames(BDef def)
        {
            List<string> names = new List<string>();
            foreach (FDef f in def.Fields)
            {
                names.Add(f.Field);
            }
            return names;
        }

        // The parameter name is the MCM: prefix, the behaviour key, a colon and the field.
        private static BDef Find(string paramName, out string field)
        {
            field = null;
            // Drops the prefix and splits on colons, so MCM:combo:steps gives combo and steps.
            // Anything other than exactly two parts returns null with field left null. With two
            // parts, field is set even when no key matches.
            string[] parts = paramName.Substring(Prefix.Length).Split(':');
            if (parts.Length != 2)
            {
                return null;
            }
            field = parts[1];
            foreach (BDef def in Defs)
            {
                if (def.Key == parts[0])
                {
                    return def;
                }
            }
            return null;
        }

        private static FieldInfo FieldOf(Type t, string name)
        {
            // Only instance fields, public or not, are matched; a table field backed by a property
            // or a static field is never found.
            return t.GetField(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
        }

        private static FDef FieldDefOf(BDef def, string name)
        {
            foreach (FDef f in def.Fields)
            {
                if (f.Field == name)
                {
                    return f;
                }
            }
            return null;
        }

        /// <summary>
        /// Returns a component of the type on the shared hidden holder, adding it the first time,
        /// so its fields keep the values the type starts with. It is only read: DataFromAsset shows
        /// it when the weapon has none, and SameAsShown compares against it.
        /// </summary>
        private static Component Defaults(Type type)
        {
            if (defaultsHolder == null)
            {
                // Inactive, so the components kept here for their defaults never run.
                defaultsHolder = new GameObject("MC_MeleeDefaults");
                defaultsHolder.SetActive(false);
                // Hidden, not saved, and kept across scene loads, so one holder serves every later
                // call; if it is destroyed anyway, the null check above builds a new one.
                defaultsHolder.hideFlags = HideFlags.HideAndDontSave;
                UnityEngine.Object.DontDestroyOnLoad(defaultsHolder);
            }
            Component existing = defaultsHolder.GetComponent(type);
            return existing != null ? existing : defaultsHolder.AddComponent(type);
        }

        /// <summary>
        /// The text an asset row shows: None for no asset, the database display name when the
        /// lookup works, and the object's own name when it throws.
        /// </summary>
        private static string NameOf(GameObject go, AssetType asset)
        {
            if (go == null)
            {
                return "None";
            }
            try
            {
                return MC_DatabaseMaster._instance.GetDisplayNameFromItem(go, asset);
            }
            catch (Exception)
            {
                return go.name;
            }
        }

        public static object DataFromAsset(string paramName, GameObject weapon)
        {
            if (paramName == PresetParam)
            {
                // Always 0, so the preset row never shows the last preset chosen.
                return 0;
            }
            GameObject host = Host(weapon);

            // The shared on-hit effects arrive with their own prefix, to keep
            // them apart from the melee-only behaviours.
            if (paramName.StartsWith(SharedPrefix))
            {
                return MC_ProjectileBehaviours.DataFromAsset("MCB:" + paramName.Substring(SharedPrefix.Length), host);
            }

            if (!paramName.StartsWith(Prefix))
            {
                return null;
            }
            string field;
            BDef def = Find(paramName, out field);
            if (def == null)
            {
                return null;
            }
            Component c = host.GetComponent(def.Type);
            // The switch is just whether a component of the type is on the host; no field stands
            // behind it.
            if (field == "enabled")
            {
                return c != null;
            }

            // With no behaviour on the weapon yet, the values a fresh one
            // would start with are shown.
            Component source = c != null ? c : Defaults(def.Type);
            FieldInfo fi = FieldOf(def.Type, field);
            if (fi == null)
            {
                return null;
            }
            object value = fi.GetValue(source);
            // Asset fields are shown by name, not as objects; a heavy attack with no fx set reads
            // None.
            if (fi.FieldType == typeof(GameObject))
            {
                FDef fdef = FieldDefOf(def, field);
                GameObject go = value as GameObject;
                // A projectile not resolved yet is looked up by its saved name.
                if (go == null && fdef != null && fdef.Asset == AssetType.PROJECTILE)
                {
                    // The type's Name-suffixed field (projectileName, say), when it has one, holds
                    // the saved name. The projectile is looked up by that name while the reference
                    // is still empty.
                    FieldInfo nameField = FieldOf(def.Type, field + "Name");
                    go = MC_ProjectileBehaviours.FindProjectileByName(nameField != null ? nameField.GetValue(source) as string : null);
                }
                return NameOf(go, fdef != null ? fdef.Asset : AssetType.FX);
            }
            return value;
        }

        public static bool DataToAsset(string paramName, GameObject weapon, object value)
        {
            GameObject host = Host(weapon);

            if (paramName == PresetParam)
            {
                int choice = 0;
                try { choice = Convert.ToInt32(value, CultureInfo.InvariantCulture); }
                catch (Exception) { }
                // Preset picks are ignored while PauseRefresh is set, so rows written back during
                // a rebuild cannot reapply a preset. Choice 2 applies MC_MeleePresets.All[1].
                if (choice > 0 && !MCCreatorController._instance.PauseRefresh)
                {
                    ApplyPreset(weapon, choice - 1);
                }
                return true;
            }

            if (paramName.StartsWith(SharedPrefix))
            {
                MC_ProjectileBehaviours.DataToAsset("MCB:" + paramName.Substring(SharedPrefix.Length), host, value);
                return true;
            }

            if (!paramName.StartsWith(Prefix))
            {
                return false;
            }
            string field;
            BDef def = Find(paramName, out field);
            if (def == null)
            {
                return true;
            }
            Component existing = host.GetComponent(def.Type);

            if (field == "enabled")
            {
                if ((bool)value)
                {
                    if (existing == null)
                    {
                        // Switching on a behaviour that is already there changes nothing. A new
                        // one is added, gets back whatever MC_SettingStash kept for the host, and
                        // the panel is redrawn to show it.
                        Component added = host.AddComponent(def.Type);
                        // Settings stashed when it was last turned off come back.
                        MC_SettingStash.Restore(host, added);
                        MC_EditorTools.RequestPanelRedraw();
                    }
                }
                else if (existing != null)
                {
                    // Stashed rather than thrown away, so it comes back if the
                    // mind changes.
                    MC_SettingStash.Save(host, existing, FieldNames(def));
                    // DestroyImmediate, not Destroy, so the component is gone at once. A deferred
                    // Destroy would leave it for GetComponent until the frame ends, so a read or
                    // write in the same frame would still find it.
                    UnityEngine.Object.DestroyImmediate(existing);
                }
                return true;
            }

            FieldInfo fi = FieldOf(def.Type, field);
            if (fi == null)
            {
                return true;
            }
            if (existing == null)
            {
                // Building the UI writes these back on load, with values that
                // are already the field's own defaults. Adding the component
                // for them would add the behaviour to every weapon.
                if (MCCreatorController._instance.PauseRefresh || SameAsShown(def, fi, value))
                {
                    return true;
                }
                // Any other real change to a field of an absent behaviour turns the behaviour on.
                // Moving the heavy attack's multiplier adds MC_MeleeHeavy and restores its stash,
                // then writes the new value below, so the new value wins over the stashed one.
                existing = host.AddComponent(def.Type);
                // Carry them forward, so poking one number does not throw the
                // rest away.
                MC_SettingStash.Restore(host, existing);
                MC_EditorTools.RequestPanelRedraw();
            }
            if (fi.FieldType == typeof(GameObject))
            {
                FDef fdef = FieldDefOf(def, field);
                AssetType asset = fdef != null ? fdef.Asset : AssetType.FX;
                GameObject go;
                // The picker can hand back a DatabaseID, an object or a name; each path turns it
                // into a GameObject for the field.
                string text = value as string;
                if (value is DatabaseID)
                {
                    go = MC_UnitOps.AsGameObject(MC_DatabaseMaster._instance.GetItemByGUID((DatabaseID)value, asset));
                }
                else if (text == null)
                {
                    go = MC_UnitOps.AsGameObject(value);
                }
                else if (text == "None" || text == "")
                {
                    go = null;
                }
                else
                {
                    go = MC_UnitOps.AsGameObject(MC_DatabaseMaster._instance.GetItemByName(text, asset, true));
                }
                fi.SetValue(existing, go);
                FieldInfo nameField = FieldOf(def.Type, field + "Name");
                if (nameField != null)
                {
                    // The companion name follows the pick and is empty when cleared, so Collect
                    // has a name to save.
                    nameField.SetValue(existing, go != null ? go.name : "");
                }
                return true;
            }
            try
            {
                // The slider comes back as a double, melee's floats as floats.
                if (fi.FieldType == typeof(int) && !(value is int))
                {
                    // Convert.ToInt32 rounds to the nearest whole number with halves to even: 3.6
                    // becomes 4 and 2.5 becomes 2.
                    value = Convert.ToInt32(value, CultureInfo.InvariantCulture);
                }
                else if (fi.FieldType == typeof(float) && !(value is float))
                {
                    value = Convert.ToSingle(value, CultureInfo.InvariantCulture);
                }
                else if (fi.FieldType == typeof(string) && value != null && !(value is string))
                {
                    // Text boxes come back in whatever they were last typed as.
                    value = value.ToString();
                }
                fi.SetValue(existing, value);
            }
            catch (Exception e)
            {
                // A failed conversion or set is logged with the parameter name and leaves the
                // field as it was; the call still reports it handled.
                Debug.LogWarning("UC++ : melee kit " + paramName + ": " + e.Message);
            }
            return true;
        }

        /// <summary>True when the widget is showing what the unit already has.</summary>
        private static bool SameAsShown(BDef def, FieldInfo fi, object value)
        {
            if (value == null)
            {
                return true;
            }
            if (fi.FieldType == typeof(GameObject))
            {
                // For asset fields only a DatabaseID counts as a change; a name or object never
                // adds the behaviour.
                return !(value is DatabaseID);
            }
            object fromType = fi.GetValue(Defaults(def.Type));
            if (value is float && fromType is float)
            {
                // Floats compare within Mathf.Approximately, so tiny differences from the default
                // do not add the behaviour.
                return Mathf.Approximately((float)value, (float)fromType);
            }
            string text = fromType as string;
            if (text != null && value is string)
            {
                return text == (string)value;
            }
            // Anything else must match in value and type, so an int 3 and a double 3.0 are not
            // equal.
            return object.Equals(value, fromType);
        }

        /// <summary>The behaviours on a weapon now, in the order the menu has them.</summary>
        public static List<string> EnabledLabels(GameObject weapon)
        {
            List<string> names = new List<string>();
            GameObject host = Host(weapon);
            if (host == null)
            {
                return names;
            }
            // Walks the table, not the components, so a weapon with crit and combo gives Combo
            // Chain then Critical Hits.
            foreach (BDef def in Defs)
            {
                if (host.GetComponent(def.Type) != null)
                {
                    names.Add(def.Label);
                }
            }
            return names;
        }

        /// <summary>
        /// Saves one tab-separated line per item. Each present behaviour gets on, key, followed by
        /// set, key, field, text for each of its fields (set, combo, steps, 3, say). The shared
        /// effects' lines come last with a P and tab in front. Each on line comes before its own
        /// set lines, which Apply relies on.
        /// </summary>
        public static string[] Collect(GameObject weapon)
        {
            List<string> lines = new List<string>();
            GameObject host = Host(weapon);
            if (host == null)
            {
                return lines.ToArray();
            }
            foreach (BDef def in Defs)
            {
                Component c = host.GetComponent(def.Type);
                if (c == null)
                {
                    continue;
                }
                lines.Add("on" + '\t' + def.Key);
                foreach (FDef f in def.Fields)
                {
                    FieldInfo fi = FieldOf(def.Type, f.Field);
                    if (fi == null)
                    {
                        continue;
                    }
                    object value = fi.GetValue(c);
                    string text;
                    if (fi.FieldType == typeof(GameObject))
                    {
                        // By name, so the asset can be found again after a reload.
                        GameObject go = value as GameObject;
                        FieldInfo nameField = FieldOf(def.Type, f.Field + "Name");
                        // A missing asset falls back to the stored name, so a pick that could not
                        // be resolved yet survives another save.
                        text = go != null ? go.name : (nameField != null ? (nameField.GetValue(c) as string ?? "") : "");
                    }
                    else
                    {
                        // SetText reads these back with MC_Abilities.TryParse.
                        text = MC_Abilities.Format(value);
                    }
                    lines.Add("set" + '\t' + def.Key + '\t' + f.Field + '\t' + text);
                }
            }
            foreach (string line in MC_ProjectileBehaviours.CollectKeys(host, SharedKeys))
            {
                lines.Add("P" + '\t' + line);
            }
            return lines.ToArray();
        }

        public static void Apply(GameObject weapon, string[] lines)
        {
            GameObject host = Host(weapon);
            if (host == null || lines == null)
            {
                return;
            }
            // Shared lines are gathered and handed over in one call after all melee lines.
            List<string> shared = new List<string>();
            foreach (string line in lines)
            {
                try
                {
                    if (line.StartsWith("P\t"))
                    {
                        shared.Add(line.Substring(2));
                        continue;
                    }
                    // A line with no tab has no f[1]; the exception is caught below, and the line
                    // is logged and skipped.
                    string[] f = line.Split('\t');
                    BDef def = null;
                    foreach (BDef d in Defs)
                    {
                        if (d.Key == f[1])
                        {
                            def = d;
                        }
                    }
                    if (def == null)
                    {
                        continue;
                    }
                    Component c = host.GetComponent(def.Type);
                    if (f[0] == "on")
                    {
                        if (c == null)
                        {
                            // Unlike the Enabled switch, this restores no stash; the set lines
                            // that follow supply the values.
                            host.AddComponent(def.Type);
                        }
                        continue;
                    }
                    // A set line for a behaviour with no earlier on line is skipped, as is any
                    // line with fewer than three parts. A missing fourth part sets empty text.
                    if (c == null || f.Length < 3)
                    {
                        continue;
                    }
                    SetText(def, c, f[2], f.Length > 3 ? f[3] : "");
                }
                catch (Exception e)
                {
                    Debug.LogWarning("UC++ : bad melee kit line '" + line + "': " + e.Message);
                }
            }
            if (shared.Count > 0)
            {
                MC_ProjectileBehaviours.Apply(host, shared.ToArray());
            }
        }

        private static void SetText(BDef def, Component c, string field, string text)
        {
            FieldInfo fi = FieldOf(def.Type, field);
            if (fi == null)
            {
                return;
            }
            if (fi.FieldType == typeof(GameObject))
            {
                FDef fdef = FieldDefOf(def, field);
                AssetType asset = fdef != null ? fdef.Asset : AssetType.FX;
                // By name; a projectile is looked up among the projectiles.
                GameObject go = null;
                // Empty text clears both the pick and the stored name.
                if (!string.IsNullOrEmpty(text))
                {
                    go = asset == AssetType.PROJECTILE
                        ? MC_ProjectileBehaviours.FindProjectileByName(text)
                        : MC_UnitOps.AsGameObject(MC_DatabaseMaster._instance.GetItemByName(text, asset, true));
                }
                fi.SetValue(c, go);
                // The name is kept too, for when the asset cannot be found yet.
                FieldInfo nameField = FieldOf(def.Type, field + "Name");
                if (nameField != null)
                {
                    nameField.SetValue(c, text ?? "");
                }
            }
            else
            {
                object value;
                // Text that does not parse for the field's type leaves the field unchanged.
                if (MC_Abilities.TryParse(fi.FieldType, text, out value))
                {
                    fi.SetValue(c, value);
                }
            }
        }

        /// <summary>
        /// Dresses a weapon in one of the melee presets, replacing the
        /// behaviours it had.
        /// </summary>
        /// <remarks>
        /// Underscored keys set the weapon's own stats, shared keys go through
        /// the projectile behaviours, and the rest are melee behaviours whose
        /// fields are written as name=value pairs.
        /// </remarks>
        public static void ApplyPreset(GameObject weapon, int index)
        {
            // index is 0-based into MC_MeleePresets.All; an index out of range or a null weapon
            // changes nothing.
            if (weapon == null || index < 0 || index >= MC_MeleePresets.All.Count)
            {
                return;
            }
            MC_MeleePresets.Preset preset = MC_MeleePresets.All[index];

            GameObject host = Host(weapon);

            // Everything off first, so the preset starts clean.
            foreach (BDef def in Defs)
            {
                Component c = host.GetComponent(def.Type);
                if (c != null)
                {
                    // DestroyImmediate, so the GetComponent below cannot find a removed component
                    // and reuse it with its old values. Nothing is stashed here.
                    UnityEngine.Object.DestroyImmediate(c);
                }
            }
            MC_ProjectileBehaviours.RemoveKeys(host, SharedKeys);

            // Stats come from the weapon root and its children, not the host, so they are found
            // even when Weapon sits above the CollisionWeapon.
            Weapon w = weapon.GetComponentInChildren<Weapon>(true);
            MeleeWeapon mw = weapon.GetComponentInChildren<MeleeWeapon>(true);
            CollisionWeapon cw = weapon.GetComponentInChildren<CollisionWeapon>(true);

            foreach (KeyValuePair<string, string[]> entry in preset.Behaviours)
            {
                // The weapon's own stats, which belong to no behaviour.
                if (entry.Key.StartsWith("_"))
                {
                    float value;
                    // Only the first value is read. A value that is not a plain number skips the
                    // key, and an underscored key not listed below is ignored; _damage 40 sets
                    // CollisionWeapon.damage to 40.
                    if (!float.TryParse(entry.Value[0], NumberStyles.Float, CultureInfo.InvariantCulture, out value))
                    {
                        continue;
                    }
                    switch (entry.Key)
                    {
                        case "_cooldown": if (w != null) { w.internalCooldown = value; } break;
                        case "_damage": if (cw != null) { cw.damage = value; } break;
                        case "_knock": if (cw != null) { cw.onImpactForce = value; } break;
                        case "_swing": if (mw != null) { mw.curveForce = value; } break;
                        case "_range": if (w != null) { w.maxRange = value; } break;
                    }
                    continue;
                }

                // Shared keys are tested before melee keys, so a key in both would go to the
                // projectile side.
                if (SharedKeys.Contains(entry.Key))
                {
                    // The on-hit effects are the projectile menu's own, so they
                    // go in through it.
                    MC_ProjectileBehaviours.EnableWith(host, entry.Key, entry.Value);
                    continue;
                }

                BDef def = null;
                foreach (BDef d in Defs)
                {
                    if (d.Key == entry.Key)
                    {
                        def = d;
                    }
                }
                if (def == null)
                {
                    Debug.LogWarning("UC++ : melee preset uses an unknown behaviour " + entry.Key);
                    continue;
                }

                Component c = host.GetComponent(def.Type) ?? host.AddComponent(def.Type);
                foreach (string pair in entry.Value)
                {
                    // Each pair splits at its first '=', so steps=4 sets steps to 4 and a value
                    // may itself contain '='. A pair with no '=', or nothing before it, is
                    // skipped.
                    int cut = pair.IndexOf('=');
                    if (cut > 0)
                    {
                        SetText(def, c, pair.Substring(0, cut), pair.Substring(cut + 1));
                    }
                }
            }

            // So the panel shows the new settings.
            MC_EditorTools.RequestPanelRedraw();

            // Low-impact feedback, so a player knows the click took.
            MC_Banner.Show(preset.Name, new Color(1f, 0.85f, 0.3f));
        }

        /// <summary>
        /// The weapon's own unique-effect pick, played at a point, so what is
        /// being edited can be judged without standing an army up.
        /// </summary>
        /// <remarks>
        /// scale multiplies the effect's size; with no pick on the weapon, a
        /// scale above 1 plays a default effect.
        /// </remarks>
        public static void PreviewHit(GameObject weapon, Vector3 at, Vector3 dir, float scale = 1f)
        {
            GameObject host = Host(weapon);
            MC_MeleeHitVisual v = host != null ? host.GetComponent<MC_MeleeHitVisual>() : null;
            if (v != null)
            {
                // Size is multiplied by scale, so a size of 1.5 previewed at scale 2 plays at 3.
                MC_MeleeFx.Play(v.style, at, dir, new Color(v.colour.x, v.colour.y, v.colour.z), v.size * scale);
            }
            else if (scale > 1f)
            {
                // With no hit visual on the weapon, a scale of 1 or less plays nothing; above 1
                // the fixed style and warm colour play at that scale.
                MC_MeleeFx.Play(4, at, dir, new Color(1f, 0.9f, 0.6f), scale);
            }
        }
    }
}
