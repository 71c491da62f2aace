/*
 * Works out the plugin folder and the profile folder above BepInEx, and offers Tidy to move files
 * left under older names or places. Every move goes through Rename, which never overwrites: if the
 * destination already exists, the source is deleted instead. Tidy runs its four steps through
 * Step, so a failing step only logs a warning and the rest still run.
 */
using System;
using System.IO;
using BepInEx;
using UnityEngine;

namespace GarneNo
{
    /// <summary>
    /// The plugin's folders, and a tidy-up of files left behind by older versions.
    /// </summary>
    public static class MC_Files
    {
        private static string plugin;

        public static string PluginDir
        {
            get
            {
                // Computed once and cached. If the assembly location cannot be resolved, it falls
                // back to ".", which resolves against the process working directory.
                if (plugin == null)
                {
                    try
                    {
                        plugin = Path.GetDirectoryName(Path.GetFullPath(
                            System.Reflection.Assembly.GetExecutingAssembly().Location));
                    }
                    catch (Exception) { plugin = "."; }
                }
                return plugin;
            }
        }

        /// <summary>
        /// The folder that holds the BepInEx folder.
        /// </summary>
        public static string ProfileDir
        {
            get
            {
                try
                {
                    // Trailing separators are trimmed so GetDirectoryName returns the parent
                    // rather than the folder itself; for /game/BepInEx/ it gives /game. At a root,
                    // GetDirectoryName returns null and the root itself is used.
                    string root = Path.GetFullPath(Paths.BepInExRootPath).TrimEnd('/', '\\');
                    return Path.GetDirectoryName(root) ?? root;
                }
                catch (Exception) { return Paths.BepInExRootPath; }
            }
        }

        /// <summary>
        /// Reports lives beside the BepInEx folder, while OldReports inside it is the source that
        /// MoveReports drains.
        /// </summary>
        public static string Reports => Path.Combine(ProfileDir, "UCpp_Reports");
        private static string OldReports => Path.Combine(Paths.BepInExRootPath, "UCpp_Reports");

        /// <summary>
        /// Bare names without extension. MoveData renames each one from .txt to .dat, the first
        /// list in the plugin folder and the second in its SavedFiles subfolder.
        /// </summary>
        private static readonly string[] DataInPlugin =
            { "MC_AbilityLibrary", "MC_LookPresets", "MC_ListFavourites",
              "MC_UnitTemplates", "UCPP_Swatches" };
        private static readonly string[] DataInSaved =
            { "guide_seen", "premade_guns_v1", "premade_weapons", "premade_weapons_v2", "premades_sigs" };

        // Each step is guarded on its own and never rethrows, so a failure in one
        // step does not stop the others.
        public static void Tidy()
        {
            Step("reports", MoveReports);
            Step("data files", MoveData);
            Step("language files", MoveLang);
            Step("CustomFX readme", MoveReadme);
        }

        private static void Step(string what, Action a)
        {
            try { a(); }
            catch (Exception e)
            {
                UnityEngine.Debug.LogWarning($"UC++ : tidy-up ({what}): {e.Message}");
            }
        }

        /// <summary>
        /// Moves oldPath to newPath. When newPath already exists, oldPath is
        /// deleted instead. Failures are logged.
        /// </summary>
        public static void Rename(string oldPath, string newPath)
        {
            try
            {
                if (!File.Exists(oldPath))
                    return;
                // The destination's existing content wins and the source copy is discarded.
                if (File.Exists(newPath))
                    File.Delete(oldPath);
                else
                {
                    // Creates the destination folder if it is missing, as the reports folder is on
                    // its first move.
                    Directory.CreateDirectory(Path.GetDirectoryName(newPath));
                    File.Move(oldPath, newPath);
                }
            }
            catch (Exception e)
            {
                UnityEngine.Debug.LogWarning($"UC++ : could not rename {oldPath}: {e.Message}");
            }
        }

        // Moves reports from the BepInEx folder to the profile folder, .txt
        // becoming .log; the old folder is removed only if it ends up empty.
        private static void MoveReports()
        {
            string oldDir = OldReports;
            if (!Directory.Exists(oldDir))
                return;
            string newDir = Reports;
            foreach (string path in Directory.GetFiles(oldDir))
            {
                string name = Path.GetFileName(path);
                // The match ignores case, so REPORT.TXT becomes REPORT.log.
                if (name.EndsWith(".txt", StringComparison.OrdinalIgnoreCase))
                    name = name.Substring(0, name.Length - 4) + ".log";
                Rename(path, Path.Combine(newDir, name));
            }
            // A non-recursive delete throws if anything is left, such as a file whose rename
            // failed or a subfolder that GetFiles skipped, so the folder then stays and the
            // exception is swallowed.
            try { Directory.Delete(oldDir); } catch (Exception) { }
        }

        private static void MoveData()
        {
            foreach (string name in DataInPlugin)
                Rename(Path.Combine(PluginDir, name + ".txt"), Path.Combine(PluginDir, name + ".dat"));
            string saved = Path.Combine(PluginDir, "SavedFiles");
            foreach (string name in DataInSaved)
                Rename(Path.Combine(saved, name + ".txt"), Path.Combine(saved, name + ".dat"));
        }

        private static void MoveLang()
        {
            string lang = Path.Combine(PluginDir, "Lang");
            if (!Directory.Exists(lang))
                return;
            // Only top-level .txt files are moved; ChangeExtension turns en.txt into en.lang.
            foreach (string path in Directory.GetFiles(lang, "*.txt"))
                Rename(path, Path.ChangeExtension(path, ".lang"));
        }

        private static void MoveReadme()
        {
            string dir = Path.Combine(PluginDir, "CustomFX");
            Rename(Path.Combine(dir, "README.txt"), Path.Combine(dir, "README.md"));
        }
    }
}
