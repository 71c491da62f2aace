/*
 * Copies your own units into an empty SavedFiles folder from another install, checking only once
 * per folder. Run counts the folder's non-premade unit files, and only when there are none does it
 * ask Find for candidate folders: every profile's plugin SavedFiles (when the install sits in a
 * folder named "profiles"), the game folder's plugin SavedFiles, and each unit backup subfolder.
 * The candidate whose newest own unit was written last goes to Import. Import copies its MC_*.mc
 * files and icons without replacing any, loads them kind by kind, retries unit references and
 * refreshes the mirror. A marker file written after the check stops later runs from repeating it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using BepInEx;
using BepInEx.Configuration;
using UnityEngine;

namespace GarneNo
{
    // When SavedFiles has none of your own units (a mod manager update can wipe it),
    // MC_ImportOld finds the newest other unit collection in another BepInEx install
    // and copies those units in once. Nothing is overwritten.
    internal static class MC_ImportOld
    {
        /// <summary>
        /// Its presence in SavedFiles means the check has already run there.
        /// </summary>
        private const string Marker = "UCPP_Import.dat";
        /// <summary>
        /// Bound on the first Run call and reused after that.
        /// </summary>
        private static ConfigEntry<bool> enabled;

        internal static void Run(string saved)
        {
            try
            {
                if (enabled == null)
                    enabled = MC_Cfg.File.Bind("Saves", "ImportUnitsFromOtherInstalls", true,
                        "When SavedFiles has none of your own units (after a mod manager update wiped it), " +
                        "copy them in once from the newest other UnitCreator / UC++ install found (other " +
                        "profiles, their unit backups, the game folder). Nothing is overwritten.");
                // These returns skip writing the marker, so a later run with the setting on and
                // the folder present still does the check.
                if (!enabled.Value || string.IsNullOrEmpty(saved) || !Directory.Exists(saved)) return;
                string marker = Path.Combine(saved, Marker);
                // The marker is written even when own units were found, so a folder that later
                // empties is not checked again until this file is deleted.
                if (File.Exists(marker)) return;                                    // checked, once per install
                if (OwnUnits(saved) == 0)
                {
                    Source best = null;
                    // The strict comparison keeps the first one found among equal times, and
                    // profiles are listed before the game folder and the backups.
                    foreach (Source s in Find(saved))
                        if (best == null || s.newest > best.newest) best = s;
                    if (best != null) Import(best, saved);
                    else MC_Log.Info("UC++ : no units of your own in SavedFiles, and no other UnitCreator "
                                   + "install with units was found to import from.");
                }
                File.WriteAllText(marker, "UC++ checked once for units in other installs to import " +
                    "(MC_ImportOld). Delete this file to check again.\n");
            }
            catch (Exception e) { Debug.LogWarning("UC++ : importing units from other installs: " + e.Message); }
        }

        /// <summary>
        /// newest is the UTC write time of the folder's latest non-premade unit file; icons is the
        /// sibling CustomIcons folder, or null.
        /// </summary>
        private class Source { public string saved, icons; public DateTime newest; public int units; }

        // The unit's save name: the file name without its MC_UNIT_ prefix.
        private static string UnitName(string file)
        {
            string n = Path.GetFileNameWithoutExtension(file);
            // 8 is the length of "MC_UNIT_", so "MC_UNIT_Tank.mc" gives "Tank".
            return n.StartsWith("MC_UNIT_") ? n.Substring(8) : n;
        }

        // Your own units in a SavedFiles folder, not the ones that ship with the mod.
        private static int OwnUnits(string dir)
        {
            int n = 0;
            foreach (string f in Directory.GetFiles(dir, "MC_UNIT_*.mc"))
                if (!MC_Hooks.Premade(UnitName(f))) n++;
            return n;
        }

        // Every other UnitCreator / UC++ collection on the machine that has units in it:
        // other profiles' BepInEx folders, their unit backups, and the game folder.
        private static IEnumerable<Source> Find(string current)
        {
            List<Source> found = new List<Source>();
            string cur = Full(current);
            List<string> candidates = new List<string>();
            try
            {
                // The install layout is read from the BepInEx root: its parent is the install, and
                // the install's parent is checked for the "profiles" name.
                DirectoryInfo pl = new DirectoryInfo(Paths.BepInExRootPath);   // <inst>/BepInEx
                DirectoryInfo inst = pl.Parent;                                // <inst>
                DirectoryInfo profs = inst != null ? inst.Parent : null;
                if (profs != null && profs.Exists && string.Equals(profs.Name, "profiles",
                        StringComparison.OrdinalIgnoreCase))
                    foreach (DirectoryInfo p in profs.GetDirectories())
                        Plugins(Path.Combine(Path.Combine(p.FullName, "BepInEx"), "plugins"), candidates);
                Plugins(Path.Combine(Path.Combine(Paths.GameRootPath, "BepInEx"), "plugins"), candidates);
                string backup = Path.Combine(UnityEngine.Application.persistentDataPath, "UCPP Unit Backup");
                // Each backup subfolder is itself a candidate, with no SavedFiles level below it.
                if (Directory.Exists(backup)) candidates.AddRange(Directory.GetDirectories(backup));
            }
            catch (Exception e) { Debug.LogWarning("UC++ : looking for other installs: " + e.Message); }
            // Paths are compared case-insensitively after Full, so the current folder and repeats
            // across the lists are scanned at most once.
            HashSet<string> done = new HashSet<string>(StringComparer.OrdinalIgnoreCase) { cur };
            string mirror = Full(MC_SaveGuard.MirrorDir() ?? "");   // the mirror mustn't be its own source
            if (mirror.Length > 0) done.Add(mirror);
            foreach (string sv in candidates)
            {
                try
                {
                    // Add returns false for a path already seen, which skips it.
                    if (!done.Add(Full(sv))) continue;
                    Source s = new Source { saved = sv };
                    foreach (string f in Directory.GetFiles(sv, "MC_UNIT_*.mc"))
                        if (!MC_Hooks.Premade(UnitName(f)))
                        {
                            s.units++;
                            DateTime t = File.GetLastWriteTimeUtc(f);
                            if (t > s.newest) s.newest = t;
                        }
                    // Folders with no own units are dropped; any exception skips just this
                    // candidate.
                    if (s.units == 0) continue;
                    // Icons are looked for beside the SavedFiles folder, in its parent.
                    string icons = Path.Combine(Path.GetDirectoryName(Full(sv)), "CustomIcons");
                    s.icons = Directory.Exists(icons) ? icons : null;
                    found.Add(s);
                }
                catch (Exception) { }
            }
            return found;
        }

        private static void Plugins(string plugins, List<string> into)
        {
            if (!Directory.Exists(plugins)) return;
            foreach (string plugin in Directory.GetDirectories(plugins))
            {
                string sv = Path.Combine(plugin, "SavedFiles");
                if (Directory.Exists(sv)) into.Add(sv);
            }
        }

        private static string Full(string p)
        {
            // A trailing slash is trimmed so "a/SavedFiles/" and "a/SavedFiles" match; a bad path
            // comes back as given, or "" for null.
            try { return Path.GetFullPath(p).TrimEnd('\\', '/'); }
            catch (Exception) { return p ?? ""; }
        }

        private static void Import(Source s, string saved)
        {
            List<string> copied = new List<string>();                              // whole files, for the reload
            int units = 0;
            // Every MC_*.mc file is taken, not only units, so the units' other files come along;
            // only premade units are skipped.
            foreach (string f in Directory.GetFiles(s.saved, "MC_*.mc"))
            {
                string name = Path.GetFileName(f);
                if (name.StartsWith("MC_UNIT_") && MC_Hooks.Premade(UnitName(f))) continue;
                string dest = Path.Combine(saved, name);
                // Existing files are left alone, and File.Copy with false refuses to overwrite as
                // a second guard.
                if (File.Exists(dest)) continue;
                try
                {
                    File.Copy(f, dest, false);
                    copied.Add(dest);
                    if (name.StartsWith("MC_UNIT_")) units++;
                }
                catch (Exception e) { Debug.LogWarning("UC++ : import " + name + ": " + e.Message); }
            }
            int icons = 0;
            string iconDir = MCInit._instance.Path_CustomIcons;
            // Icons are copied only when both the source and destination icon folders exist, and
            // each copied icon is loaded at once.
            if (s.icons != null && !String.IsNullOrEmpty(iconDir) && Directory.Exists(iconDir))
                foreach (string pattern in new[] { "MC_ICON_*.png", MC_UnitPhoto.Prefix + "*.png" })
                foreach (string f in Directory.GetFiles(s.icons, pattern))
                {
                    string dst = Path.Combine(iconDir, Path.GetFileName(f));
                    if (File.Exists(dst)) continue;
                    try
                    {
                        File.Copy(f, dst, false);
                        MC_SaveLoad._instance.LoadOne(AssetType.ICON, dst);
                        icons++;
                    }
                    catch (Exception e) { Debug.LogWarning("UC++ : import icon " + Path.GetFileName(f) + ": " + e.Message); }
                }
            // Load the copied files kind by kind, projectiles first, then retry the unit refs.
            AssetType[] kinds = { AssetType.PROJECTILE, AssetType.WEAPON, AssetType.UNIT, AssetType.FACTION };
            // prefixes[k] pairs with kinds[k]; because the loop runs over kinds first, every
            // copied projectile loads before any weapon, and so on. A copied file matching none of
            // these prefixes is not loaded here.
            string[] prefixes = { "MC_PROJECTILE_", "MC_WEAPON_", "MC_UNIT_", "MC_FACTION_" };
            for (int k = 0; k < kinds.Length; k++)
                foreach (string dst in copied)
                    if (Path.GetFileName(dst).StartsWith(prefixes[k]))
                        try { MC_SaveLoad._instance.LoadOne(kinds[k], dst); }
                        catch (Exception e) { Debug.LogError("UC++ : could not load imported " + Path.GetFileName(dst) + " - skipped. " + e); MC_SaveLoad.FailedLoads.Add(Path.GetFileName(dst) + "  (" + e.GetType().Name + ": " + e.Message + ")"); }
            // Runs once, after every copied file has had its load attempt.
            MC_UnitRefs.Retry("after importing", true);
            // Called after the copies, so the mirror includes the imported files.
            MC_SaveGuard.Mirror(saved);   // the imported files go to the mirror too
            // units counts only copied unit files, copied.Count counts all copied .mc files, and
            // icons are counted apart.
            Debug.LogWarning("UC++ : SavedFiles had none of your own units. Imported " + units
                + " unit(s) (" + copied.Count + " file(s) with their weapons and projectiles, " + icons
                + " icon(s)) from " + s.saved + ". Nothing was overwritten. Turn this off with "
                + "[Saves] ImportUnitsFromOtherInstalls.");
        }
    }
}
