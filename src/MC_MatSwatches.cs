using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using UnityEngine;

namespace GarneNo
{
    /// <summary>
    /// Named looks saved to a small file next to the content packs, so a hand-tuned material can
    /// be reused on any unit instead of being rebuilt channel by channel.
    /// </summary>
    public static class MC_MatSwatches
    {
        public const int Max = 48;
        public class Swatch { public string name; public MC_MatSpec spec; }

        public static readonly List<Swatch> All = new List<Swatch>();

        private static bool loaded;

        private static string FilePath()
        {
            return Path.Combine(MCInit._instance != null && !string.IsNullOrEmpty(MCInit._instance.Path_ContentRoot)
                ? MCInit._instance.Path_ContentRoot : Application.persistentDataPath, "UCPP_Swatches.dat");
        }

        public static void Load()
        {
            if (loaded) return;
            // Set before reading, so a failed or partial read is never retried in this session.
            loaded = true;
            try
            {
                string file = FilePath();
                if (!File.Exists(file)) return;
                foreach (string line in File.ReadAllLines(file, Encoding.UTF8))
                {
                    int tab = line.IndexOf('\t');
                    // malformed lines and lines past Max are skipped
                    if (tab <= 0 || All.Count >= Max) continue;
                    string n = line.Substring(tab + 1);
                    // Parse never throws, so a damaged spec loads as defaults.
                    if (n.Contains(MC_MatSpec.Prefix)) All.Add(new Swatch { name = line.Substring(0, tab), spec = MC_MatSpec.Parse(n) });
                }
            }
            catch (Exception e)
            {
                UnityEngine.Debug.LogWarning("UC++ : swatches not read: " + e.Message);
            }
        }

        public static void Save()
        {
            try
            {
                StringBuilder sb = new StringBuilder();
                foreach (Swatch s in All) sb.Append(s.name).Append('\t').Append(s.spec.Name()).Append('\n');
                // Overwrites the whole file. Name keeps at most three decimals, so values can
                // shift slightly after a reload.
                File.WriteAllText(FilePath(), sb.ToString(), Encoding.UTF8);
            }
            catch (Exception e)
            {
                UnityEngine.Debug.LogWarning("UC++ : swatches not saved: " + e.Message);
            }
        }

        public static void Add(string name, MC_MatSpec spec)
        {
            Load();
            // Tab and newlines are the file's field and line separators.
            name = (name ?? "").Replace('\t', ' ').Replace('\n', ' ').Replace('\r', ' ').Trim();
            if (name.Length == 0) name = "Swatch " + (All.Count + 1).ToString();
            if (name.Length > 24) name = name.Substring(0, 24);
            // stored independent of any slot flow: a slot name would be meaningless elsewhere
            MC_MatSpec s = spec.Clone(); s.slotName = null;
            // same name as an earlier swatch: refresh that one instead of filling the table with duplicates
            foreach (Swatch ex in All)
                if (string.Equals(ex.name, name, StringComparison.OrdinalIgnoreCase)) { ex.spec = s; Save(); return; }
            // The oldest swatch is dropped.
            if (All.Count >= Max) All.RemoveAt(0); // newest supersedes; the table never stops accepting
            All.Add(new Swatch { name = name, spec = s });
            Save();
        }

        public static void Remove(int index)
        {
            if (index < 0 || index >= All.Count) return;
            All.RemoveAt(index);
            Save();
        }
    }
}
