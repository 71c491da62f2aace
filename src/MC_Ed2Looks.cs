/*
 * Saves and restores a unit's visible look as named presets kept in one text file. The presets are
 * read lazily into a static list the first time they are needed. Save reads the current size, the
 * body part scales, the base, the eyes, the props and the library's power entries into a string
 * dictionary. It then replaces any preset with the same name and rewrites the whole file. Apply
 * finds the preset and restores each part in its own guarded step, so one failure is counted as a
 * skipped part and the rest still run. After the steps it refreshes the model viewer and the
 * panel.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using Landfall.TABS;
using GarneNo.Assets;
using GarneNo.Database;
using GarneNo.Helpers;
using UnityEngine;

namespace GarneNo
{
    /// <summary>
    /// Standard edition: look presets. A preset holds a unit's visible
    /// look - base, body scaling, eyes, and prop stack with rotations -
    /// plus the library powers, so saving and loading restores the whole
    /// picture. Stored one tab-separated line per preset in
    /// Content/MC_LookPresets.dat; values in the game's asset notation.
    /// </summary>
    public static class MC_Ed2Looks
    {
        /// <summary>
        /// Joins material name lists inside a single value. It differs from the tab that separates
        /// columns, so a joined list stays in one column.
        /// </summary>
        private const char Sep = '\u0001';

        /// <summary>
        /// Save and Apply both walk this list. Each part is read and written as "BodySize:" + part
        /// and stored under the key "body." + part.
        /// </summary>
        private static readonly string[] BodyParts = { "Head", "Chest", "Hips", "UpperLeg",
            "LowerLeg", "UpperArm", "ForeArm" };

        /// <summary>Power names belonging to the library (not item ability1-3).</summary>
        private static readonly string[] PowerPrefixes = { "looks.", "ed2", "edeye.", "edprop." };

        /// <summary>
        /// Null means not loaded yet, or the last load failed; the Entries getter loads again in
        /// either case.
        /// </summary>
        private static List<KeyValuePair<string, Dictionary<string, string>>> entries;
        private static string FilePath
        {
            get { return Path.Combine(MCInit._instance.Path_ContentRoot, "MC_LookPresets.dat"); }
        }

        /// <summary>
        /// If Load fails, the getter returns a new empty list that is not stored. Changes made to
        /// that list are not kept, and SaveFile does nothing while entries is null.
        /// </summary>
        private static List<KeyValuePair<string, Dictionary<string, string>>> Entries
        {
            get
            {
                if (entries == null)
                    Load();
                return entries ?? new List<KeyValuePair<string, Dictionary<string, string>>>();
            }
        }

        /// <summary>
        /// Names come back in file order. Load does not merge duplicate names, so a repeated name
        /// appears more than once.
        /// </summary>
        public static List<string> Names()
        {
            List<string> names = new List<string>();
            foreach (KeyValuePair<string, Dictionary<string, string>> e in Entries)
                names.Add(e.Key);
            return names;
        }

        /// <summary>
        /// Each line holds a preset name followed by tab-separated key=value columns. For example,
        /// "Knight\tsize=1.2\tprops=0" becomes the entry Knight with size "1.2" and props "0".
        /// </summary>
        private static void Load()
        {
            entries = new List<KeyValuePair<string, Dictionary<string, string>>>();
            try
            {
                // A missing file leaves an empty list rather than null, so the file is not looked
                // for again on each access.
                if (!File.Exists(FilePath))
                    return;
                foreach (string line in File.ReadAllLines(FilePath, Encoding.UTF8))
                {
                    string[] cols = line.Split('\t');
                    // Lines with no tab, or with an empty name, are skipped.
                    if (cols.Length < 2 || cols[0].Length == 0)
                        continue;
                    Dictionary<string, string> data = new Dictionary<string, string>();
                    for (int c = 1; c < cols.Length; c++)
                    {
                        // Only the first '=' splits a column, so a value may itself contain '='. A
                        // column with no '=', or one that starts with '=', is ignored, and a
                        // repeated key keeps its last value.
                        int eq = cols[c].IndexOf('=');
                        if (eq > 0)
                            data[cols[c].Substring(0, eq)] = cols[c].Substring(eq + 1);
                    }
                    entries.Add(new KeyValuePair<string, Dictionary<string, string>>(cols[0], data));
                }
            }
            catch (Exception ex)
            {
                // If reading fails, entries is reset to null so the file is read again on next use.
                entries = null;
                MC_Debug.Caught("look presets load", ex);
            }
        }

        /// <summary>
        /// Rewrites the whole file from the in-memory list. While entries is null, which happens
        /// after a failed load, it returns early so the file on disk is not replaced by an empty
        /// one.
        /// </summary>
        private static void SaveFile()
        {
            if (entries == null)
                return;
            try
            {
                StringBuilder sb = new StringBuilder();
                foreach (KeyValuePair<string, Dictionary<string, string>> e in Entries)
                {
                    // Tabs and newlines in names, and also carriage returns in values, become
                    // spaces, so each preset stays on one line that Load can split again.
                    sb.Append(e.Key.Replace('\t', ' ').Replace('\n', ' '));
                    foreach (KeyValuePair<string, string> p in e.Value)
                        sb.Append('\t').Append(p.Key).Append('=')
                            .Append((p.Value ?? "").Replace('\t', ' ').Replace('\n', ' ')
                                .Replace('\r', ' '));
                    sb.Append('\n');
                }
                File.WriteAllText(FilePath, sb.ToString(), Encoding.UTF8);
            }
            catch (Exception ex)
            {
                MC_Debug.Caught("look presets save", ex);
            }
        }

        /// <summary>
        /// Removes every preset with this name, then writes the file at once.
        /// </summary>
        public static void Delete(string name)
        {
            Entries.RemoveAll(delegate (KeyValuePair<string, Dictionary<string, string>> e)
            { return e.Key == name; });
            SaveFile();
        }

        private static string Fmt(object v)
        {
            return MC_Abilities.Format(v);
        }

        /// <summary>
        /// Gives the fallback when the text is null or MC_Abilities cannot parse it as a Vector3.
        /// Num works the same way for floats.
        /// </summary>
        private static Vector3 Vec(string text, Vector3 fallback)
        {
            object v;
            return text != null && MC_Abilities.TryParse(typeof(Vector3), text, out v)
                ? (Vector3)v : fallback;
        }

        private static float Num(string text, float fallback)
        {
            object v;
            return text != null && MC_Abilities.TryParse(typeof(float), text, out v)
                ? (float)v : fallback;
        }

        /// <summary>Store the unit's current look under a name.</summary>
        public static void Save(UnitBlueprint u, string name)
        {
            try
            {
                Dictionary<string, string> data = new Dictionary<string, string>();
                MC_AssetHandler assets = MC_AssetHandler._instance;
                data["size"] = Fmt(u.sizeMultiplier);
                foreach (string part in BodyParts)
                {
                    // A part is stored only when its size reads as a Vector3. A part with no key
                    // is left unchanged by Apply.
                    object b = assets.DataFromAsset("BodySize:" + part, -1, -1);
                    if (b is Vector3)
                        data["body." + part] = Fmt(b);
                }

                if (u.UnitBase != null)
                {
                    // The base is stored as an encoded database ID, and its material names are
                    // joined with Sep.
                    data["base"] = MC_Compat.EncodeID(MC_DatabaseMaster._instance.GetItemGUID(u.UnitBase,
                        AssetType.UNITBASE));
                    data["baseMats"] = string.Join(Sep.ToString(),
                        assets.GetMaterialNamesList(u.UnitBase, AssetType.UNITBASE));
                    object es = assets.DataFromAsset("EyeSize", -1, -1);
                    object eo = assets.DataFromAsset("EyeOffset", -1, -1);
                    // The eye size and offset are stored together or not at all. Apply checks only
                    // for eyeSize and then reads eyeOffset as well.
                    if (es is Vector3 && eo is Vector3)
                    {
                        data["eyeSize"] = Fmt(es);
                        data["eyeOffset"] = Fmt(eo);
                        EyeSpawner eye = u.UnitBase.GetComponentInChildren<EyeSpawner>();
                        if (eye != null && eye.eyeObject != null)
                            data["eyeMats"] = string.Join(Sep.ToString(),
                                assets.GetMaterialNamesList(eye.eyeObject, AssetType.GOOGLYEYES));
                    }
                }

                // The prop count is stored first. Each prop then uses keys "p<index>.<field>", for
                // example p0.id, p0.mats and p0.rot.
                int count = u.m_props != null ? u.m_props.Length : 0;
                data["props"] = count.ToString();
                for (int k = 0; k < count; k++)
                {
                    GameObject go = u.m_props[k];
                    // A prop with no matching data entry is saved with the defaults of a new
                    // PropItemData.
                    PropItemData pd = u.m_propData != null && k < u.m_propData.Length
                        && u.m_propData[k] != null ? u.m_propData[k] : new PropItemData();
                    MC_SetRot rot = go.GetComponent<MC_SetRot>();
                    data["p" + k + ".id"] = MC_Compat.EncodeID(MC_DatabaseMaster._instance.GetItemGUID(go,
                        AssetType.PROP));
                    data["p" + k + ".mats"] = string.Join(Sep.ToString(),
                        assets.GetMaterialNamesList(go, AssetType.PROP));
                    // Read the live rotation.
                    data["p" + k + ".rot"] = Fmt(rot != null ? rot.Rotation : Vector3.zero);
                    data["p" + k + ".pos"] = Fmt(pd.m_positionOffset);
                    data["p" + k + ".scale"] = Fmt(pd.m_scale);
                    // The equip type is stored as its integer value; ApplyProps clamps it back to
                    // 0 through 2.
                    data["p" + k + ".equip"] = ((int)pd.m_equip).ToString();
                    // Colors are stored as comma-separated integers and team flags as 1 or 0, for
                    // example "3,0" and "1,0".
                    data["p" + k + ".colors"] = string.Join(",",
                        Array.ConvertAll(pd.m_colors ?? new int[0], c => c.ToString()));
                    data["p" + k + ".team"] = string.Join(",",
                        Array.ConvertAll(pd.m_isTeamColor ?? new bool[0], b => b ? "1" : "0"));
                }

                // Only power names that match PowerPrefixes are stored. They get the "pw:" prefix
                // so they cannot clash with the look keys above.
                Dictionary<string, string> powers = MC_UnitPowerStore.Get(u, false);
                if (powers != null)
                    foreach (KeyValuePair<string, string> p in powers)
                        if (IsLookKey(p.Key))
                            data["pw:" + p.Key] = p.Value;

                // Any older preset with this name is dropped, and the new one is added at the end
                // of the list.
                Entries.RemoveAll(delegate (KeyValuePair<string, Dictionary<string, string>> e)
                { return e.Key == name; });
                Entries.Add(new KeyValuePair<string, Dictionary<string, string>>(name, data));
                SaveFile();
                MC_Banner.Show("Look saved: " + name, new Color(0.70f, 0.85f, 1.00f));
            }
            catch (Exception ex)
            {
                MC_Debug.Caught("save look", ex);
                // If an exception is thrown before the list is updated, the stored presets stay as
                // they were.
                MCCreator._instance.Message_OK("The look could not be saved: " + ex.Message);
            }
        }

        /// <summary>
        /// Tests the name against each prefix in turn. For example, "edeye.x" matches "edeye.",
        /// while a name with none of the prefixes returns false.
        /// </summary>
        private static bool IsLookKey(string key)
        {
            foreach (string p in PowerPrefixes)
                if (key.StartsWith(p))
                    return true;
            return false;
        }

        /// <summary>
        /// A missing or empty value gives an empty array rather than an array holding one empty
        /// name.
        /// </summary>
        private static string[] Split(string joined)
        {
            return string.IsNullOrEmpty(joined) ? new string[0] : joined.Split(Sep);
        }

        /// <summary>Apply a stored look.</summary>
        public static void Apply(UnitBlueprint u, string name)
        {
            // If several presets share the name, the last one wins. An unknown name returns
            // without changing anything or showing a banner.
            Dictionary<string, string> data = null;
            foreach (KeyValuePair<string, Dictionary<string, string>> e in Entries)
                if (e.Key == name)
                    data = e.Value;
            if (data == null)
                return;
            // Counts the steps that threw an exception. The final banner reports this count.
            int skipped = 0;

            MC_AssetHandler assets = MC_AssetHandler._instance;
            // The flag is set for all the steps and cleared in the finally block, even if
            // something outside Step throws.
            MC_Ed2Rows.HoldDisplay = true;
            try
            {
                // The base changes only when the stored ID differs from the current one. The later
                // steps read u.UnitBase again, so they act on whatever base is in place after this
                // step.
                skipped += Step(delegate
                {
                    string baseId;
                    if (data.TryGetValue("base", out baseId))
                    {
                        DatabaseID want = MC_Compat.DecodeID(baseId);
                        DatabaseID have = u.UnitBase != null
                            ? MC_DatabaseMaster._instance.GetItemGUID(u.UnitBase, AssetType.UNITBASE)
                            : new DatabaseID();
                        if (want != have)
                            assets.DataToAsset("UnitBase", want, -1, -1);
                    }
                });
                skipped += Step(delegate
                {
                    string mats;
                    if (u.UnitBase != null && data.TryGetValue("baseMats", out mats))
                        assets.SetMaterialsByName(u.UnitBase, Split(mats), AssetType.UNITBASE);
                });
                // Eyes are restored only when the current base has eye size data. If eyeSize is
                // stored without eyeOffset, the indexer throws, and Step counts the step as
                // skipped.
                skipped += Step(delegate
                {
                    if (data.ContainsKey("eyeSize")
                        && assets.DataFromAsset("EyeSize", -1, -1) is Vector3)
                    {
                        assets.DataToAsset("EyeSize", Vec(data["eyeSize"], Vector3.one), -1, -1);
                        assets.DataToAsset("EyeOffset", Vec(data["eyeOffset"], Vector3.zero), -1, -1);
                        EyeSpawner eye = u.UnitBase != null ? u.UnitBase.GetComponentInChildren<EyeSpawner>() : null;
                        string mats;
                        if (eye != null && eye.eyeObject != null && data.TryGetValue("eyeMats", out mats))
                            assets.SetMaterialsByName(eye.eyeObject, Split(mats), AssetType.GOOGLYEYES);
                    }
                });
                // Parts with no stored key keep their current scale. Text that cannot be parsed
                // falls back to Vector3.one, or to 1 for the overall size.
                skipped += Step(delegate
                {
                    foreach (string part in BodyParts)
                    {
                        string b;
                        if (data.TryGetValue("body." + part, out b))
                            assets.DataToAsset("BodySize:" + part, Vec(b, Vector3.one), -1, -1);
                    }
                    string s;
                    if (data.TryGetValue("size", out s))
                        assets.DataToAsset("sizeMultiplier", Num(s, 1f), -1, -1);
                });
                skipped += Step(delegate
                {
                    ApplyProps(u, data);
                });
                // Only names that IsLookKey accepts are removed; other powers stay. Stored keys
                // lose their three-character prefix, so "pw:edeye.x" becomes "edeye.x".
                skipped += Step(delegate
                {
                    // Library powers: reset the stored set, then re-apply.
                    Dictionary<string, string> current = MC_UnitPowerStore.Get(u, true);
                    List<string> drop = new List<string>();
                    foreach (string key in current.Keys)
                        if (IsLookKey(key))
                            drop.Add(key);
                    foreach (string key in drop)
                        current.Remove(key);
                    foreach (KeyValuePair<string, string> p in data)
                        if (p.Key.StartsWith("pw:"))
                            current[p.Key.Substring(3)] = p.Value;
                    MC_UnitPowerStore.ApplyBlueprint(u);
                });
            }
            finally
            {
                MC_Ed2Rows.HoldDisplay = false;
            }
            try
            {
                // A failed viewer refresh is ignored, so the panel redraw and the banner still
                // happen.
                MCModelViewer._instance.RefreshDisplay();
            }
            catch (Exception)
            {
            }
            MC_EditorTools.RequestPanelRedraw();
            // For example, one failed step shows "(1 part skipped)" and two show "(2 parts
            // skipped)".
            MC_Banner.Show("Look applied: " + name + (skipped > 0
                ? " (" + skipped + " part" + (skipped == 1 ? "" : "s") + " skipped)" : ""),
                new Color(0.70f, 0.85f, 1.00f));
        }

        /// <summary>
        /// Logs any exception and returns 1, or returns 0 on success. Adding up the results gives
        /// the number of failed steps.
        /// </summary>
        private static int Step(Action work)
        {
            try
            {
                work();
                return 0;
            }
            catch (Exception ex)
            {
                MC_Debug.Caught("apply look", ex);
                return 1;
            }
        }

        /// <summary>
        /// If the props count is missing or not a number, it returns without touching the current
        /// props. Entries with no id, or with an ID the database cannot find, are dropped, so the
        /// new arrays can be shorter than the stored count and their indices are packed together.
        /// </summary>
        private static void ApplyProps(UnitBlueprint u, Dictionary<string, string> data)
        {
            string c;
            int count;
            if (!data.TryGetValue("props", out c) || !int.TryParse(c, out count))
                return;
            MC_AssetHandler assets = MC_AssetHandler._instance;
            List<GameObject> newProps = new List<GameObject>();
            List<PropItemData> newData = new List<PropItemData>();
            for (int k = 0; k < count; k++)
            {
                string id;
                if (!data.TryGetValue("p" + k + ".id", out id))
                    continue;
                object clone = MC_DatabaseMaster._instance.GetItemByGUID(MC_Compat.DecodeID(id),
                    AssetType.PROP);
                if (clone == null)
                    continue;
                GameObject go = MC_DatabaseMaster._instance.CloneItemGameObject(clone, AssetType.PROP);
                // Adds an MC_SetRot component when the clone has none, so the stored rotation
                // always has somewhere to go.
                MC_SetRot rot = go.GetComponent<MC_SetRot>();
                if (rot == null)
                    rot = go.AddComponent<MC_SetRot>();
                string v;
                data.TryGetValue("p" + k + ".rot", out v);
                rot.Rotation = Vec(v, Vector3.zero);
                string mats;
                if (data.TryGetValue("p" + k + ".mats", out mats))
                    assets.SetMaterialsByName(go, Split(mats), AssetType.PROP);
                PropItemData pd = new PropItemData();
                data.TryGetValue("p" + k + ".pos", out v);
                pd.m_positionOffset = Vec(v, Vector3.zero);
                data.TryGetValue("p" + k + ".scale", out v);
                pd.m_scale = Vec(v, Vector3.one);
                int eq;
                // A stored 5 becomes 2, and a missing or non-numeric value becomes 0.
                pd.m_equip = (UnitRig.EquipType)(data.TryGetValue("p" + k + ".equip", out v)
                    && int.TryParse(v, out eq) ? Mathf.Clamp(eq, 0, 2) : 0);
                pd.m_colors = ParseInts(data.TryGetValue("p" + k + ".colors", out v) ? v : "");
                // Any flag other than "1" reads as false.
                string[] team = (data.TryGetValue("p" + k + ".team", out v) ? v : "")
                    .Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
                pd.m_isTeamColor = new bool[team.Length];
                for (int i = 0; i < team.Length; i++)
                    pd.m_isTeamColor[i] = team[i] == "1";
                newProps.Add(go);
                newData.Add(pd);
            }
            // The old props are destroyed only after all the new ones have been built, and then
            // both arrays are replaced together.
            if (u.m_props != null)
                foreach (GameObject old in u.m_props)
                    if (old != null)
                        MC_DatabaseMaster._instance.DestroyItem(old, AssetType.PROP);
            u.m_props = newProps.ToArray();
            u.m_propData = newData.ToArray();
        }

        /// <summary>
        /// Empty parts are removed, and a part that cannot be parsed leaves 0. For example, "3,x,5"
        /// gives [3, 0, 5].
        /// </summary>
        private static int[] ParseInts(string text)
        {
            string[] parts = text.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
            int[] result = new int[parts.Length];
            for (int i = 0; i < parts.Length; i++)
                int.TryParse(parts[i], out result[i]);
            return result;
        }
    }
}
