/*
 * Hands out a single BepInEx ConfigFile, either opened lazily or adopted from elsewhere, and
 * either path runs Migrate on it at most once. Migrate parses the target and any legacy files into
 * ordered Entries and merges them without overwriting. It writes the result through a temporary
 * file and reads it back to check. Only then does it reload the ConfigFile and remove the legacy
 * files. Quiet hands out Hold objects that share a static depth counter; save-on-set stays off
 * while any of them is undisposed.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using BepInEx;
using BepInEx.Configuration;
using UnityEngine;

namespace GarneNo
{
    /// <summary>
    /// The one configuration file. Settings that older versions kept in six
    /// separate files are moved into it the first time it is opened.
    /// </summary>
    public static class MC_Cfg
    {
        public const string FileName = "garneno.unitcreator.cfg";

        /// <summary>
        /// Read in this order; Parse keeps the first value seen for a key, so an earlier file beats
        /// a later one that repeats the same section and key.
        /// </summary>
        private static readonly string[] OldFiles =
        {
            "garneno.unitcreator.battle.cfg",
            "garneno.unitcreator.debug.cfg",
            "garneno.unitcreator.fxstyle.cfg",
            "garneno.unitcreator.mechanics.cfg",
            "garneno.unitcreator.mechanics3.cfg",
            "garneno.unitcreator.addons.cfg"
        };
        /// <summary>
        /// Keys are the file name, a bar, then the old section name. For example, [Style] in the
        /// fxstyle file lands in Effects Style, while a Style section from any other file keeps its
        /// name.
        /// </summary>
        private static readonly Dictionary<string, string> SectionMap =
            new Dictionary<string, string>
            {
                { "garneno.unitcreator.fxstyle.cfg|Style", "Effects Style" },
                { "garneno.unitcreator.fxstyle.cfg|HitFeel", "Hit Feel" }
            };

        private static ConfigFile file;
        private static int quietDepth;
        public static string FilePath => Path.Combine(Paths.ConfigPath, FileName);

        public static ConfigFile File
        {
            get
            {
                // The second argument false stops the file being saved on open. Once file is set,
                // Adopt has no effect and Migrate is not run again.
                if (file == null)
                {
                    file = new ConfigFile(FilePath, false);
                    Migrate(file);
                }
                return file;
            }
        }

        /// <summary>
        /// Uses a configuration file opened elsewhere, if none is open yet, and
        /// moves the old files' entries into it.
        /// </summary>
        public static void Adopt(ConfigFile config)
        {
            if (file != null || config == null)
                return;
            file = config;
            Migrate(file);
        }

        /// <summary>
        /// Holds back saving on every set until the returned handle is disposed;
        /// when the last nested hold ends the file is saved once.
        /// </summary>
        public static IDisposable Quiet()
        {
            // File is read first so the lazy open and migration finish before saving is turned
            // off.
            ConfigFile current = File;
            quietDepth++;
            current.SaveOnConfigSet = false;
            return new Hold();
        }

        private sealed class Hold : IDisposable
        {
            private bool done;

            public void Dispose()
            {
                // done makes a repeated Dispose harmless, and the Max keeps the depth from going
                // below zero.
                if (done)
                    return;
                done = true;
                quietDepth = Math.Max(0, quietDepth - 1);
                // Only the outermost hold saves. With two nested holds, the first Dispose takes
                // the depth from 2 to 1 and does nothing; the second takes it to 0 and saves once.
                if (quietDepth == 0 && file != null)
                {
                    file.SaveOnConfigSet = true;
                    file.Save();
                }
            }
        }

        /// <summary>
        /// An ordered reading of a cfg, sections in first-seen order and entries in
        /// file order, because the remap has to be able to write one out again
        /// without disturbing what is not being moved.
        /// </summary>
        private sealed class Entries
        {
            public readonly List<string> Sections = new List<string>();
            public readonly Dictionary<string, List<KeyValuePair<string, string>>> BySection =
                new Dictionary<string, List<KeyValuePair<string, string>>>();

            public bool Has(string section, string key)
            {
                List<KeyValuePair<string, string>> rows;
                return BySection.TryGetValue(section, out rows)
                    && rows.FindIndex(kv => kv.Key == key) >= 0;
            }

            /// <summary>
            /// A new section is appended to Sections so the output keeps first-seen order. An
            /// existing key is replaced where it stands, so it keeps its position.
            /// </summary>
            public void Set(string section, string key, string value)
            {
                List<KeyValuePair<string, string>> rows;
                if (!BySection.TryGetValue(section, out rows))
                {
                    rows = new List<KeyValuePair<string, string>>();
                    BySection[section] = rows;
                    Sections.Add(section);
                }
                // Keys are matched by exact string equality, scanning the section's list in order.
                int i = rows.FindIndex(kv => kv.Key == key);
                if (i >= 0)
                    rows[i] = new KeyValuePair<string, string>(key, value);
                else
                    rows.Add(new KeyValuePair<string, string>(key, value));
            }

            public int Count
            {
                get { int n = 0; foreach (var v in BySection.Values) n += v.Count; return n; }
            }
        }

        private static void Parse(string[] lines, string sectionPrefix,
            Dictionary<string, string> sectionMap, Entries into)
        {
            // Lines before the first header have an empty section and are dropped by the check
            // below.
            string section = "";
            foreach (string raw in lines)
            {
                string line = raw.Trim();
                if (line.Length == 0 || line[0] == '#')
                    continue;
                if (line[0] == '[' && line[line.Length - 1] == ']')
                {
                    section = line.Substring(1, line.Length - 2);
                    if (sectionMap != null && sectionMap.ContainsKey(sectionPrefix + section))
                        section = sectionMap[sectionPrefix + section];
                    continue;
                }
                int eq = line.IndexOf('=');
                // eq <= 0 also drops lines that start with '=' and so have an empty key.
                if (eq <= 0 || section.Length == 0)
                    continue;
                string key = line.Substring(0, eq).Trim();
                // The value is everything after the first '=', so it may itself contain '='. A key
                // repeated within a section keeps its first value.
                if (key.Length > 0 && !into.Has(section, key))
                    into.Set(section, key, line.Substring(eq + 1).Trim());
            }
        }

        private static string[] ReadLines(string path) => System.IO.File.ReadAllLines(path, Encoding.UTF8);

        // Entries already in the target win; the old files are only removed once
        // every merged entry has been read back from the written file.
        private static void Migrate(ConfigFile target)
        {
            try
            {
                var found = new List<string>();
                foreach (string name in OldFiles)
                {
                    if (System.IO.File.Exists(Path.Combine(Paths.ConfigPath, name)))
                        found.Add(name);
                }
                if (found.Count == 0)
                    return;

                string path = target.ConfigFilePath;
                var merged = new Entries();
                // The target's own entries go in first, so they win over the old files in the
                // merge. already counts them for the final log.
                if (System.IO.File.Exists(path))
                    Parse(ReadLines(path), "", null, merged);
                int already = merged.Count;

                var old = new Entries();
                foreach (string name in found)
                {
                    try
                    {
                        Parse(ReadLines(Path.Combine(Paths.ConfigPath, name)), name + "|",
                            new Dictionary<string, string>(SectionMap), old);
                    }
                    catch (Exception e)
                    {
                        Debug.LogWarning($"UC++ : could not read old settings file {name}: {e.Message}");
                        // A single unreadable old file aborts the whole migration before anything
                        // is written, so every file stays in place.
                        return;
                    }
                }

                foreach (string section in old.Sections)
                {
                    foreach (var kv in old.BySection[section])
                    {
                        if (!merged.Has(section, kv.Key))
                            merged.Set(section, kv.Key, kv.Value);
                    }
                }

                var text = new StringBuilder();
                foreach (string section in merged.Sections)
                {
                    // Only sections, keys and values are written back, with CRLF line ends;
                    // comments and blank lines from the existing target are not carried over.
                    text.Append('[').Append(section).Append("]\r\n\r\n");
                    foreach (var kv in merged.BySection[section])
                        text.Append(kv.Key).Append(" = ").Append(kv.Value).Append("\r\n");
                    text.Append("\r\n");
                }
                Directory.CreateDirectory(Path.GetDirectoryName(path));
                // The text is written to a .tmp file first, so a failed write leaves the existing
                // target untouched. The target is replaced only after that write succeeds, and the
                // text is UTF-8 without a byte order mark.
                string tmp = path + ".tmp";
                System.IO.File.WriteAllText(tmp, text.ToString(), new UTF8Encoding(false));
                if (System.IO.File.Exists(path))
                    System.IO.File.Delete(path);
                System.IO.File.Move(tmp, path);

                var written = new Entries();
                // Read-back check: if any merged key is missing from the written file, the method
                // stops before the old files are removed, so those files still hold the value.
                Parse(ReadLines(path), "", null, written);
                foreach (string section in merged.Sections)
                {
                    foreach (var kv in merged.BySection[section])
                    {
                        if (!written.Has(section, kv.Key))
                        {
                            Debug.LogWarning($"UC++ : settings migration: {section}/{kv.Key} did not reach {FileName}; the old files are kept");
                            return;
                        }
                    }
                }

                // Reload makes the ConfigFile pick up the values written to disk around it.
                target.Reload();
                foreach (string name in found)
                    Remove(Path.Combine(Paths.ConfigPath, name));
                // With 10 entries already present and 14 after merging, the log reports 4 values
                // moved.
                Debug.Log($"UC++ : settings moved into {FileName} ({merged.Count - already} values from {found.Count} old file(s); {already} were already there)");
            }
            catch (Exception e)
            {
                // Any other failure, such as an IO error while writing, is only logged, and the
                // old files are left where they are.
                Debug.LogWarning($"UC++ : settings migration: {e.Message}");
            }
        }

        // Deletes the file, or renames it to .old when it cannot be deleted.
        private static void Remove(string path)
        {
            try
            {
                System.IO.File.Delete(path);
            }
            catch (Exception)
            {
                try
                {
                    // Any existing .old file is removed first so the move does not collide with
                    // it. If the rename also fails, the file stays as it is.
                    string old = path + ".old";
                    if (System.IO.File.Exists(old))
                        System.IO.File.Delete(old);
                    System.IO.File.Move(path, old);
                }
                catch (Exception) { }
            }
        }
    }
}
