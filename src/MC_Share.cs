/*
 * Packs a saved custom unit and everything it depends on into one compressed text code, and
 * unpacks such codes back into save files. Export saves the unit, has Collect list its saved
 * weapons, projectiles, mounts, riders and power items dependencies-first, and has PackUnit
 * rewrite the unit's power ids as names and add mount and icon lines. Import reads the clipboard
 * or the Inbox, has Parse turn each code into a Bundle, and marks entries already present or
 * clashing by name. After the player confirms, Finish runs Apply per bundle. Apply renames
 * clashing items if asked, repoints references, writes and loads each file, and files the unit
 * under a faction.
 */
using Landfall.TABS;
using GarneNo.Assets;
using GarneNo.Database;
using GarneNo.Fields;
using Sirenix.Serialization;
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Text;
using UnityEngine;

namespace GarneNo
{
    /// <summary>
    /// Shares a custom unit as one text code (also written to a .ucpp file in
    /// the Shared folder). The receiving player copies the code, or puts the file
    /// into Shared\Inbox, and presses IMPORT; the unit, its weapons and
    /// projectiles, and its icon are written to their own save folder.
    ///
    /// Wire format:
    ///   UCPP1:&lt;base64 of gzip(utf8 text)&gt;, where each line is
    ///   KIND TAB file-name TAB base64 of the saved .mc file, KIND being UNIT,
    ///   WEAPON or PROJECTILE; or ICON TAB image file name TAB base64 of the image;
    ///   or MOUNT TAB unit file name TAB the name of the unit's saved mount.
    ///   Power slots pointing at a saved creation are turned into UCPPREF rows
    ///   naming it, as the id means nothing on the other machine.
    /// </summary>
    public static class MC_Share
    {
        /// <summary>
        /// Marks a share code; both Import and Parse refuse text that does not start with it.
        /// </summary>
        public const string CodePrefix = "UCPP1:";
        /// <summary>
        /// Written after the tab of a power row in place of an id, followed by the asset type and
        /// name, and read back in Apply.
        /// </summary>
        const string RefPrefix = "UCPPREF|";

        /// <summary>The faction an imported unit is filed under.</summary>
        public const string FactionName = "UC++ Imported";

        /// <summary>
        /// Export writes .ucpp files here; the Inbox below it is read by Import.
        /// </summary>
        public static string Folder
        {
            get { return Path.Combine(MCInit._instance.Path_ContentRoot, "Shared"); }
        }
        public static string Inbox
        {
            get { return Path.Combine(Folder, "Inbox"); }
        }

        static string SaveDir { get { return MCInit._instance.Path_SaveFiles; } }
        static MC_DatabaseMaster Db { get { return MC_DatabaseMaster._instance; } }

        /// <summary>
        /// For example, a weapon named "Sword" is stored as "MC_WEAPON_Sword.mc"; Parse relies on
        /// this exact shape to get the name back.
        /// </summary>
        static string FileName(AssetType type, string name)
        {
            return "MC_" + type + "_" + name + ".mc";
        }
        /// <summary>
        /// A null or empty name counts as not saved, which lets Collect and PackUnit pass names
        /// from unset fields straight in.
        /// </summary>
        static bool Saved(AssetType type, string name)
        {
            return !string.IsNullOrEmpty(name) && File.Exists(Path.Combine(SaveDir, FileName(type, name)));
        }
        static T Read<T>(byte[] bytes) { return SerializationUtility.DeserializeValue<T>(bytes, DataFormat.JSON); }
        // serialized as the editor saves them (MC_SaveLoad.Save), so an imported file equals its code
        static byte[] Write<T>(T value) { return SerializationUtility.SerializeValue<object>(value, DataFormat.JSON); }

        // ---- exporting ---------------------------------------------------

        public static void Export(UnitBlueprint unit)
        {
            try
            {
                string name = Db.GetDisplayNameFromItem(unit, AssetType.UNIT);
                // The unit is saved first so the file read below holds its current state.
                MC_SaveLoad._instance.Save(Db.GetItemGUID(unit, AssetType.UNIT), AssetType.UNIT, name, name);

                var items = new List<KeyValuePair<AssetType, string>>();
                // The fresh set means each asset is listed once, even when several parts of the
                // unit refer to it.
                Collect(AssetType.UNIT, name, items, new HashSet<string>());

                var sb = new StringBuilder();
                int icons = 0;
                foreach (var it in items)
                {
                    string file = FileName(it.Key, it.Value);
                    byte[] bytes = File.ReadAllBytes(Path.Combine(SaveDir, file));
                    // Only unit files are rewritten; weapon and projectile files go out byte for
                    // byte as they are saved.
                    if (it.Key == AssetType.UNIT) bytes = PackUnit(bytes, file, sb, ref icons);
                    sb.Append(it.Key).Append('\t').Append(file).Append('\t')
                      .Append(Convert.ToBase64String(bytes)).Append('\n');
                }

                // The lines are UTF-8 encoded, gzipped, base64-encoded and prefixed, and Parse
                // undoes these steps in reverse order.
                string code = CodePrefix + Convert.ToBase64String(Gzip(Encoding.UTF8.GetBytes(sb.ToString())));
                Directory.CreateDirectory(Folder);
                // Characters not allowed in file names are replaced, and an earlier share of the
                // same unit is overwritten.
                string path = Path.Combine(Folder, Safe(name) + ".ucpp");
                File.WriteAllText(path, code);
                // The same code goes to the clipboard, so Import on another machine can take it
                // from there.
                GUIUtility.systemCopyBuffer = code;

                MC_Debug.Crumb("share", "exported " + name + " (" + items.Count + " items, " + icons + " icons, " +
                    code.Length + " characters)");
                MCCreator._instance.Message_OK("\"" + MC_Names.Pretty(name) + "\" is ready to share (" +
                    items.Count + " item" + (items.Count == 1 ? "" : "s") + (icons > 0 ? " and " + icons + " icon" : "") +
                    ": " + Describe(items) + ").\n\nThe share code is on your clipboard, and the file is saved as\n" +
                    path + "\n\nThe other player copies the code (or puts the file in Shared\\Inbox) and presses MORE > IMPORT in UC++.");
            }
            catch (Exception ex)
            {
                Debug.LogWarning("UC++ : share failed: " + ex);
                MCCreator._instance.Message_OK("The unit could not be exported: " + ex.Message);
            }
        }

        // Turns a unit's power slots that point at a saved creation into references by
        // name, adds MOUNT and ICON lines where they apply, and returns the bytes to write.
        static byte[] PackUnit(byte[] bytes, string file, StringBuilder sb, ref int icons)
        {
            // Works on a deserialized copy, so the file on disk keeps its ids; only the bytes
            // returned are changed.
            MC_SerializedUnitBlueprint usave = Read<MC_SerializedUnitBlueprint>(bytes);
            if (usave.m_powers != null)
            {
                for (int i = 0; i < usave.m_powers.Length; i++)
                {
                    string row = usave.m_powers[i];
                    int tab = row.IndexOf('\t');
                    // A row with no tab, or with nothing before its tab, is left untouched.
                    if (tab <= 0) continue;
                    string payload = row.Substring(tab + 1);
                    // Only a payload with a '|' is decoded as an id; vanilla ids are left as they are.
                    DatabaseID t = payload.IndexOf('|') > 0 ? MC_Compat.DecodeID(payload) : default(DatabaseID);
                    // Skipped also when the payload has no '|' or does not decode, since the
                    // default id stands for both.
                    if (t == default(DatabaseID) || Db.IsVanilla(t)) continue;
                    // Only a saved one is turned into a reference; any other keeps its id.
                    foreach (AssetType at in new[] { AssetType.UNIT, AssetType.WEAPON, AssetType.PROJECTILE })
                    {
                        string nm = NameOf(t, at);
                        if (!Saved(at, nm)) continue;
                        // For example, a row "X\t<id>" whose id resolves to a saved weapon "Sword"
                        // becomes "X\tUCPPREF|WEAPON|Sword"; the part before the tab is kept.
                        usave.m_powers[i] = row.Substring(0, tab + 1) + RefPrefix + at + "|" + nm;
                        // The first of unit, weapon or projectile that names a saved file wins.
                        break;
                    }
                }
            }
            // A mount that is a saved creation is named, so the importer can find it again.
            if (usave.m_mount != default(DatabaseID) && !Db.IsVanilla(usave.m_mount))
            {
                string mount = NameOf(usave.m_mount, AssetType.UNIT);
                // A mount with no saved file gets no MOUNT line, so the importer leaves that
                // unit's mount id as it was.
                if (Saved(AssetType.UNIT, mount))
                    sb.Append("MOUNT\t").Append(file).Append('\t').Append(mount).Append('\n');
            }
            // An image the unit refers to by a name, along with the unit, so an icon that was
            // not in the other player's box no longer arrives as a broken one.
            string pool = IconFile(usave.m_icon);
            // At most one icon per unit, and only when a matching file exists in the local User
            // Icons folder.
            if (pool != null)
            {
                // The path is cut to its file name, so the receiving side writes it into its own
                // icon folder.
                sb.Append("ICON\t").Append(Path.GetFileName(pool)).Append('\t')
                    .Append(Convert.ToBase64String(File.ReadAllBytes(pool))).Append('\n');
                icons++;
            }
            return Write(usave);
        }

        /// <summary>The pool file an icon refers to, or null when it is not one this machine's User Icons folder holds.</summary>
        static string IconFile(string icon)
        {
            if (string.IsNullOrEmpty(icon)) return null;
            try
            {
                string folder = MCInit._instance.Path_CustomIcons;
                if (!Directory.Exists(folder)) return null;
                foreach (string p in Directory.GetFiles(folder, "*.png"))
                {
                    string f = Path.GetFileName(p);
                    int dot = f.IndexOf('.');
                    // Matches when the part before the first dot, minus its last character, equals
                    // the icon: icon "Star" matches "Star0.png", since the dot is at 5 and the
                    // first 4 characters are compared. The dot > 1 check leaves at least one
                    // character to compare.
                    if (dot > 1 && f.Substring(0, dot - 1) == icon) return p;
                }
            }
            catch (Exception) { }
            return null;
        }

        static string Describe(List<KeyValuePair<AssetType, string>> items)
        {
            var names = new List<string>();
            foreach (var it in items) names.Add(MC_Names.Pretty(it.Value) + " (" + it.Key.ToString().ToLowerInvariant() + ")");
            return string.Join(", ", names.ToArray());
        }
        static string Safe(string name)
        {
            foreach (char c in Path.GetInvalidFileNameChars()) name = name.Replace(c, '_');
            return name;
        }

        // the dependencies have to come before the unit, so the importer can resolve as it goes
        static void Collect(AssetType type, string name, List<KeyValuePair<AssetType, string>> items, HashSet<string> seen)
        {
            // Unsaved names such as vanilla items or empty fields end the walk here, and the seen
            // set stops repeats and loops, such as a unit that is its own rider's mount.
            if (!Saved(type, name) || !seen.Add(type + "/" + name)) return;
            byte[] bytes = File.ReadAllBytes(Path.Combine(SaveDir, FileName(type, name)));
            if (type == AssetType.UNIT)
            {
                var u = Read<MC_SerializedUnitBlueprint>(bytes);
                Collect(AssetType.WEAPON, u.m_rightWeapon_name, items, seen);
                Collect(AssetType.WEAPON, u.m_leftWeapon_name, items, seen);
                // The mount's id is turned into a name first; an id that does not resolve yields
                // null and is skipped by the check above.
                Collect(AssetType.UNIT, NameOf(u.m_mount, AssetType.UNIT), items, seen);
                if (u.m_riders != null)
                {
                    foreach (MC_RiderMountData od in u.m_riders)
                        if (od != null) Collect(AssetType.UNIT, od.RiderName, items, seen);
                }
                if (u.m_powers != null)
                    foreach (string row in u.m_powers)
                    {
                        int tab = row.IndexOf('\t');
                        // Rows without a tab get an empty payload, which the next check skips.
                        string payload = tab > 0 ? row.Substring(tab + 1) : "";
                        if (payload.IndexOf('|') <= 0) continue;
                        DatabaseID t = MC_Compat.DecodeID(payload);
                        if (t == default(DatabaseID)) continue;
                        // A power slot's item may be a unit, a weapon or a projectile, so every
                        // saved asset of the right name is offered.
                        foreach (AssetType cat in new[] { AssetType.UNIT, AssetType.WEAPON, AssetType.PROJECTILE })
                            Collect(cat, NameOf(t, cat), items, seen);
                    }
            }
            else if (type == AssetType.WEAPON)
            {
                var w = Read<MC_SerializedWeapon>(bytes);
                Collect(AssetType.PROJECTILE, w.RANGE_ObjectToSpawn_name, items, seen);
                Collect(AssetType.UNIT, w.RANGE_unitToSpawn_name, items, seen);
            }
            // Added only after its dependencies have been collected, so the starting unit always
            // ends the list; Parse and Apply rely on that order.
            items.Add(new KeyValuePair<AssetType, string>(type, name));
        }

        // the name an item is known by here, for checking what is saved above; null for an
        // id that cannot be resolved
        static string NameOf(DatabaseID id, AssetType type)
        {
            if (id == default(DatabaseID)) return null;
            // A lookup that throws is treated like one that finds nothing.
            try { return Db.GetItemByGUID(id, type) != null ? Db.GetDisplayNameFromGUID(id, type) : null; }
            catch (Exception) { return null; }
        }

        // ---- importing ---------------------------------------------------

        /// <summary>
        /// Reads a pasted share code, or, when the clipboard does not hold one, every share file in
        /// the shared folder's Inbox.
        /// </summary>
        public static void Import()
        {
            try
            {
                var codes = new List<string>();
                var files = new List<string>();
                // Whitespace is trimmed, so a code copied with a trailing newline still matches
                // the prefix.
                string clip = (GUIUtility.systemCopyBuffer ?? "").Trim();
                // When the clipboard holds a code, the Inbox is not read at all, and files stays
                // empty, so Finish moves no files.
                if (clip.StartsWith(CodePrefix)) codes.Add(clip);
                else
                {
                    Directory.CreateDirectory(Inbox);
                    files.AddRange(Directory.GetFiles(Inbox, "*.ucpp"));
                    // Every .ucpp file becomes one code; a file that is not a share code is caught
                    // later by Parse.
                    foreach (string f in files) codes.Add(File.ReadAllText(f).Trim());
                }
                if (codes.Count == 0)
                {
                    MCCreator._instance.Message_OK("Nothing to import.\n\nCopy a UC++ share code (it starts with " + CodePrefix +
                        ") and press IMPORT again, or put .ucpp files in\n" + Inbox);
                    return;
                }
                var bundles = new List<Bundle>();
                var problems = new List<string>();
                foreach (string code in codes)
                {
                    try
                    {
                        // One unreadable code is reported and skipped without stopping the others.
                        Bundle b = Parse(code, problems);
                        if (b != null) bundles.Add(b);
                    }
                    catch (Exception ex) { problems.Add("Skipped a share code that could not be read: " + ex.Message); }
                }
                if (bundles.Count == 0)
                {
                    MCCreator._instance.Message_OK("Nothing could be read.\n" + string.Join("\n", problems.ToArray()));
                    return;
                }

                var summary = new List<string>();
                var clashes = new List<string>();
                foreach (Bundle b in bundles)
                {
                    // A bundle with no UNIT line shows "?" in place of a name.
                    summary.Add(MC_Names.Pretty(b.unit ?? "?") + ": " + b.items.Count + " item" +
                        (b.items.Count == 1 ? "" : "s") + (b.icons.Count > 0 ? " + icon" : ""));
                    foreach (Entry e in b.items)
                        if (e.clash) clashes.Add(MC_Names.Pretty(e.name) + " (" + e.type.ToString().ToLowerInvariant() + ")");
                }

                string question = "Import " + string.Join(", ", summary.ToArray()) + "?";
                // Nothing is written until the player agrees; saying no to the first question
                // imports nothing.
                MCCreator._instance.Confirm(question, delegate
                {
                    // With no clashes the rename flag has no effect, since only clashing entries
                    // are ever renamed.
                    if (clashes.Count == 0) { Finish(bundles, files, false); return; }
                    MCCreator._instance.Confirm(
                        "You already have items with these names: " + string.Join(", ", clashes.ToArray()) +
                        ".\n\nYES: bring the shared ones in under new names (\"... (shared)\").\nNO: use your own items instead.",
                        delegate { Finish(bundles, files, true); },
                        delegate { Finish(bundles, files, false); });
                }, null);
            }
            catch (Exception ex)
            {
                Debug.LogWarning("UC++ : import failed: " + ex);
                MCCreator._instance.Message_OK("The import failed: " + ex.Message);
            }
        }

        static Bundle Parse(string code, List<string> problems)
        {
            // Reached only for Inbox files, as clipboard text was already checked for the prefix.
            if (!code.StartsWith(CodePrefix)) { problems.Add("Skipped something that is not a UC++ share code."); return null; }
            var b = new Bundle();
            string text = Encoding.UTF8.GetString(Gunzip(Convert.FromBase64String(code.Substring(CodePrefix.Length))));
            foreach (string line in text.Split('\n'))
            {
                string[] cols = line.Split('\t');
                // Blank lines, including the one after the final newline, have fewer than three
                // columns and are dropped.
                if (cols.Length < 3) continue;
                // Icon and mount lines are kept by bare file name, so a path in the code cannot
                // point outside the target folders.
                if (cols[0] == "ICON") { b.icons.Add(new KeyValuePair<string, byte[]>(Path.GetFileName(cols[1]), Convert.FromBase64String(cols[2]))); continue; }
                if (cols[0] == "MOUNT") { b.mounts[Path.GetFileName(cols[1])] = cols[2]; continue; }
                AssetType type;
                // A first column that is not an asset type name is ignored without a report.
                if (!Enum.TryParse(cols[0], out type)) continue;
                string file = Path.GetFileName(cols[1]);
                // the file name carries the item's name
                string prefix = "MC_" + type + "_";
                if (!file.StartsWith(prefix) || !file.EndsWith(".mc")) { problems.Add("Skipped " + file + " (unexpected name)."); continue; }
                // The name is what lies between the prefix and ".mc": "MC_UNIT_Knight.mc" has
                // prefix length 8 and total 17, leaving 17 - 8 - 3 = 6 characters, "Knight".
                var entry = new Entry { type = type, name = file.Substring(prefix.Length, file.Length - prefix.Length - 3),
                    bytes = Convert.FromBase64String(cols[2]) };
                string have = Path.Combine(SaveDir, file);
                if (File.Exists(have))
                {
                    // Identical bytes mean the item is already here; different bytes under the
                    // same file name make a clash.
                    entry.same = Convert.ToBase64String(File.ReadAllBytes(have)) == cols[2];
                    entry.clash = !entry.same;
                }
                b.items.Add(entry);
                // Each UNIT line overwrites this, and since the shared unit is always the last one
                // exported, it ends up named here.
                if (type == AssetType.UNIT) b.unit = entry.name;
            }
            return b;
        }

        /// <summary>
        /// A free name for a renamed copy: "name (shared)", then "name (shared 2)" and so on.
        /// </summary>
        static string Unique(AssetType type, string name)
        {
            // For example, when "Knight (shared)" and "Knight (shared 2)" are taken, the loop
            // stops at "Knight (shared 3)".
            string candidate = name + " (shared)";
            int n = 2;
            // A name is taken when a save file exists or the database already holds an item by
            // that name.
            while (Saved(type, candidate) || Db.GetItemByName(candidate, type, true) != null)
            { candidate = name + " (shared " + n + ")"; n++; }
            return candidate;
        }

        static void Finish(List<Bundle> bundles, List<string> files, bool rename)
        {
            var report = new List<string>();
            int added = 0;
            foreach (Bundle b in bundles)
            {
                // A failure in one bundle is reported and the rest are still applied.
                try { added += Apply(b, rename, report); }
                catch (Exception ex) { report.Add("A unit could not be imported: " + ex.Message); Debug.LogWarning("UC++ : import: " + ex); }
            }
            // a file dropped in the Inbox is moved aside once it has been dealt with, whatever
            // the outcome, so a press of IMPORT cannot bring the same unit back a second time
            if (files.Count > 0)
            {
                string tried = Path.Combine(Inbox, "Imported");
                Directory.CreateDirectory(tried);
                foreach (string f in files)
                    try { File.Copy(f, Path.Combine(tried, Path.GetFileName(f)), true); File.Delete(f); }
                    catch (Exception) { }
            }
            MC_EditorTools.RequestPanelRedraw();
            MC_Debug.Crumb("share", "imported " + added + " unit(s)");
            MCCreator._instance.Message_OK((added > 0 ? "Imported " + added + " unit" + (added == 1 ? "" : "s") + "." : "No new units were imported.") +
                "\n\n" + string.Join("\n", report.ToArray()));
        }

        static int Apply(Bundle b, bool rename, List<string> report)
        {
            // every asset in this share that is renamed is renamed at every point it is
            // written out, under the one name it came in under, so a unit's weapon and the
            // weapon's own projectile change together
            var renamed = new Dictionary<string, string>();
            foreach (Entry e in b.items)
                if (e.clash && rename) renamed[e.type + "/" + e.name] = Unique(e.type, e.name);
            Func<AssetType, string, string> remap = delegate (AssetType t, string n)
            {
                string to;
                // Names are looked up with their type, so a weapon and a unit of the same name are
                // renamed apart.
                return n != null && renamed.TryGetValue(t + "/" + n, out to) ? to : n;
            };

            foreach (KeyValuePair<string, byte[]> ic in b.icons)
                try
                {
                    string dest = Path.Combine(MCInit._instance.Path_CustomIcons, ic.Key);
                    // An icon already present under that file name is kept as it is and not
                    // reported.
                    if (!File.Exists(dest))
                    {
                        Directory.CreateDirectory(MCInit._instance.Path_CustomIcons);
                        File.WriteAllBytes(dest, ic.Value);
                        MC_SaveLoad._instance.LoadOne(AssetType.ICON, dest);
                        report.Add("Added the icon " + ic.Key + ".");
                    }
                }
                catch (Exception ex) { report.Add("The icon " + ic.Key + " could not be added: " + ex.Message); }

            int added = 0;
            string unit = null;
            foreach (Entry e in b.items)
            {
                string pretty = MC_Names.Pretty(e.name);
                // The unit name is still noted so the existing unit is filed in the faction below.
                if (e.same) { report.Add("Already have " + pretty + "."); if (e.type == AssetType.UNIT) unit = e.name; continue; }
                if (e.clash && !rename) { report.Add("Using your own " + e.type.ToString().ToLowerInvariant() + " " + pretty + "."); if (e.type == AssetType.UNIT) unit = e.name; continue; }

                // Applies the renamed name when there is one; otherwise the name is unchanged.
                string dest = remap(e.type, e.name);
                byte[] bytes;
                switch (e.type)
                {
                    case AssetType.WEAPON:
                        var w = Read<MC_SerializedWeapon>(e.bytes);
                        w.m_name = dest;
                        // The weapon's own projectile and spawned unit follow any rename made in
                        // this bundle.
                        w.RANGE_ObjectToSpawn_name = remap(AssetType.PROJECTILE, w.RANGE_ObjectToSpawn_name);
                        w.RANGE_unitToSpawn_name = remap(AssetType.UNIT, w.RANGE_unitToSpawn_name);
                        bytes = Write(w);
                        break;
                    case AssetType.UNIT:
                        var u = Read<MC_SerializedUnitBlueprint>(e.bytes);
                        u.m_name = dest;
                        u.m_rightWeapon_name = remap(AssetType.WEAPON, u.m_rightWeapon_name);
                        u.m_leftWeapon_name = remap(AssetType.WEAPON, u.m_leftWeapon_name);
                        if (u.m_riders != null)
                        {
                            foreach (MC_RiderMountData od in u.m_riders)
                                if (od != null) od.RiderName = remap(AssetType.UNIT, od.RiderName);
                        }
                        if (u.m_powers != null)
                            for (int i = 0; i < u.m_powers.Length; i++)
                            {
                                string row = u.m_powers[i];
                                int tab = row.IndexOf('\t');
                                // Only rows PackUnit turned into references are rewritten; rows
                                // still holding an id are left alone.
                                if (tab <= 0 || !row.Substring(tab + 1).StartsWith(RefPrefix)) continue;
                                // For example, "UCPPREF|WEAPON|Sword" after the prefix splits into
                                // "WEAPON" and "Sword"; the limit of 2 keeps any further '|' in
                                // the name.
                                string[] parts = row.Substring(tab + 1 + RefPrefix.Length).Split(new[] { '|' }, 2);
                                AssetType rt;
                                if (parts.Length != 2 || !Enum.TryParse(parts[0], out rt)) continue;
                                // Earlier entries were loaded before this unit, since dependencies
                                // come first, so the referenced item can already be found by name.
                                object asset = Db.GetItemByName(remap(rt, parts[1]), rt, true);
                                u.m_powers[i] = row.Substring(0, tab + 1) +
                                    (asset != null ? MC_Compat.EncodeID(Db.GetItemGUID(asset, rt)) : "");
                            }
                        // the unit's mount is found again by its name, renamed or not
                        string rider;
                        // MOUNT lines are keyed by the exporter's file name, so the original name
                        // is used here, not the renamed one.
                        if (b.mounts.TryGetValue(FileName(AssetType.UNIT, e.name), out rider))
                        {
                            object m = Db.GetItemByName(remap(AssetType.UNIT, rider), AssetType.UNIT, true);
                            if (m != null) u.m_mount = Db.GetItemGUID(m, AssetType.UNIT);
                        }
                        bytes = Write(u);
                        break;
                    case AssetType.PROJECTILE:
                        var p = Read<MC_SerializedProjectile>(e.bytes);
                        p.m_name = dest;
                        bytes = Write(p);
                        break;
                    default:
                        bytes = e.bytes;
                        break;
                }
                string path = Path.Combine(SaveDir, FileName(e.type, dest));
                // Writes over any file of the same name, which only happens for a clash when
                // renaming is off or for a differing item under its own name.
                File.WriteAllBytes(path, bytes);
                try
                {
                    MC_SaveLoad._instance.LoadOne(e.type, path);
                    report.Add("Added " + MC_Names.Pretty(dest) + " (" + e.type.ToString().ToLowerInvariant() + ")" +
                        (dest != e.name ? ", renamed" : "") + ".");
                    // Only units count toward the total, and the last one loaded becomes the unit
                    // to file.
                    if (e.type == AssetType.UNIT) { added++; unit = dest; }
                }
                catch (Exception ex) { report.Add("Could not load " + pretty + ": " + ex.Message); Debug.LogWarning("UC++ : import of " + path + ": " + ex); }
            }
            // Runs once after every item of the bundle is loaded.
            MC_UnitRefs.Retry("after the import", true);
            if (unit != null)
            {
                AddToFaction(unit, report);
                UnitBlueprint lab = Db.GetOwnItemByName(unit, AssetType.UNIT) as UnitBlueprint;
                // The unit is added to the unit list field only when it resolves to a blueprint.
                if (lab != null) MC_FieldMaster._instance.GetListFieldHolder(AssetType.UNIT)?.AddItemToFieldList(unit, Db.GetItemGUID(lab, AssetType.UNIT));
            }
            return added;
        }

        /// <summary>Files a unit under the named faction, for the buttons that bring units in.</summary>
        public static void AddToFactionNamed(string unitName, string factionName)
        {
            AddToFaction(unitName, new List<string>(), factionName);
        }

        /// <summary>Files the unit under the faction, creating and saving the faction the first time.</summary>
        static void AddToFaction(string unitName, List<string> report,
            string factionName = FactionName)
        {
            try
            {
                UnitBlueprint unit = Db.GetOwnItemByName(unitName, AssetType.UNIT) as UnitBlueprint;
                // An unknown unit name does nothing and adds nothing to the report.
                if (unit == null) return;
                Faction fac = Db.GetOwnItemByName(factionName, AssetType.FACTION) as Faction;
                if (fac == null)
                {
                    // A new faction is cloned from the first faction in the database, then emptied
                    // and renamed.
                    object template = Db.GetItemByIndex(0, AssetType.FACTION);
                    fac = MC_AssetHandler._instance.CloneAsset(Db.GetItemGUID(template, AssetType.FACTION), AssetType.FACTION) as Faction;
                    if (fac == null) return;
                    fac.Units = new UnitBlueprint[0];
                    Db.SetItemName(fac, factionName, AssetType.FACTION);
                }
                var list = new List<UnitBlueprint>(fac.Units ?? new UnitBlueprint[0]);
                // A unit already in the faction is not added twice, though the faction is still
                // saved.
                if (!list.Contains(unit)) { list.Add(unit); fac.Units = list.ToArray(); }
                // Saved on every call, so a faction created above is kept on disk.
                MC_SaveLoad._instance.Save(Db.GetItemGUID(fac, AssetType.FACTION), AssetType.FACTION, factionName, factionName);
                report.Add("It is in the faction \"" + factionName + "\".");
            }
            catch (Exception ex) { Debug.LogWarning("UC++ : faction " + factionName + ": " + ex.Message); }
        }

        // ---- compression --------------------------------------------------
        static byte[] Gzip(byte[] data)
        {
            using (var ms = new MemoryStream())
            {
                // The gzip stream is disposed before reading the buffer, which writes its footer;
                // ToArray still works after the memory stream is closed.
                using (var gz = new GZipStream(ms, CompressionMode.Compress)) gz.Write(data, 0, data.Length);
                return ms.ToArray();
            }
        }
        static byte[] Gunzip(byte[] data)
        {
            using (var ms = new MemoryStream(data))
            using (var gz = new GZipStream(ms, CompressionMode.Decompress))
            using (var outms = new MemoryStream())
            {
                // Reads the stream to its end, so output of any size is collected.
                gz.CopyTo(outms);
                return outms.ToArray();
            }
        }

        /// <summary>
        /// same and clash are set only when a save file of that name exists, and never both.
        /// </summary>
        class Entry { public AssetType type; public string name; public byte[] bytes; public bool same, clash; }
        class Bundle
        {
            /// <summary>
            /// Name of the last UNIT line parsed; null when the code had none.
            /// </summary>
            public string unit;
            public readonly List<Entry> items = new List<Entry>();
            public readonly List<KeyValuePair<string, byte[]>> icons = new List<KeyValuePair<string, byte[]>>();
            // unit file name to the name of that unit's mount
            public readonly Dictionary<string, string> mounts = new Dictionary<string, string>();
        }
    }
}
