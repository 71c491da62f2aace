using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Reflection;
using System.Text;
using UnityEngine;

namespace GarneNo
{
    /// Translates the texts the mod shows itself. The player can read and edit the files, which live in the Lang folder
    /// beside the mod's assembly.
    /// English.lang lists every text the mod has shown, as 'the text=the text'. A language's own file gives the right side
    /// something else. A missing line, or one whose right side is empty, keeps the English.
    /// The files are read again when the language changes. A text the mod has not met before is added to English.lang.
    public static class MC_Lang
    {
        static readonly Dictionary<string, string> table = new Dictionary<string, string>();
        /// <summary>
        /// Every line of English.lang as read, text=text lines included. Flush compares against it
        /// and writes it back.
        /// </summary>
        static readonly Dictionary<string, string> englishFile = new Dictionary<string, string>();
        /// <summary>
        /// Every text passed to T this run. It is never cleared.
        /// </summary>
        static readonly HashSet<string> seen = new HashSet<string>();
        static string? loadedFor;
        static int checkedFrame = -1;
        static bool dirty;
        static string? folder;
        static MC_LangHost? host;

        /// Lang folder beside this assembly, or a relative "Lang" when that cannot be found.
        public static string Folder
        {
            get
            {
                if (folder == null)
                {
                    try
                    {
                        folder = Path.Combine(
                            Path.GetDirectoryName(Path.GetFullPath(Assembly.GetExecutingAssembly().Location))!, "Lang");
                    }
                    catch (Exception) { folder = "Lang"; }
                }
                return folder;
            }
        }

        /// Creates a world object of its own. It writes new texts to the file now and then, and again when the game closes.
        public static void Init()
        {
            if (host != null) return;
            try
            {
                GameObject go = new GameObject("MC_LangHost");
                UnityEngine.Object.DontDestroyOnLoad(go);
                host = go.AddComponent<MC_LangHost>();
            }
            catch (Exception e) { Debug.LogWarning("UC++ : language host: " + e.Message); }
        }

        static readonly FieldInfo? LocaleField = typeof(Localizer).GetField("m_locale", BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic);

        /// The language to use for every text from here on. This is the configured language when it is set and not Auto,
        /// and the game's own language otherwise.
        public static string Language
        {
            get
            {
                string? forced = MC_CombatHooks.LanguageCfg?.Value;
                if (!string.IsNullOrWhiteSpace(forced) && !forced!.Trim().Equals("Auto", StringComparison.OrdinalIgnoreCase))
                    return forced.Trim();
                return GameLanguage();
            }
        }

        static string GameLanguage()
        {
            try
            {
                string? game = LocaleField != null ? LocaleField.GetValue(null)?.ToString() : null;
                switch (game)
                {
                    case "LANG_FR": return "French";
                    case "LANG_IT": return "Italian";
                    case "LANG_DE": return "German";
                    case "LANG_ES": return "Spanish";
                    case "LANG_PT_BR": return "Portuguese";
                    case "LANG_RU": return "Russian";
                    case "LANG_CH": return "Chinese";
                    case "LANG_JA": return "Japanese";
                }
            }
            catch (Exception) { /* not running in the game: English */ }
            return "English";
        }

        static string Code(string language) => language switch
        {
            "French" => "fr", "Italian" => "it", "German" => "de", "Spanish" => "es", "Portuguese" => "pt",
            "Russian" => "ru", "Chinese" => "zh", "Japanese" => "ja", _ => "en",
        };

        /// The shown form of a text the mod wrote in English. Returns the mod's own text if it has not been translated.
        /// New texts are remembered and written to English.lang, so English.lang ends up listing what the mod can show.
        public static string T(string text)
        {
            if (string.IsNullOrEmpty(text)) return text;
            Refresh();
            // seen.Add comes first, so each text can mark the file dirty at most once per run.
            // Texts that are not eligible are remembered but never written.
            if (seen.Add(text) && Eligible(text)) dirty = true;
            return table.Count > 0 && table.TryGetValue(text, out string shown) ? shown : text;
        }

        /// string.Format through the same table, for a text with values to fill in ({0}, {1}…). The translated form should
        /// keep the same {0}/{1} positions. If it does not, the English format is used.
        public static string TF(string format, params object[] args)
        {
            string shown = T(format);
            // A translation whose placeholders don't fit the arguments falls back to English. A
            // FormatException from the English format itself is not caught.
            try { return string.Format(shown, args); }
            catch (FormatException) { return string.Format(format, args); }
        }

        /// A text worth writing to English.lang: at most 160 characters, with letters and no digits.
        static bool Eligible(string text)
        {
            // "Fire ball" qualifies, but "Level 3" and "---" do not. A TF format such as "Hits
            // {0}" holds a digit, so it is never written.
            if (text.Length > 160) return false;
            bool letters = false;
            foreach (char c in text)
            {
                if (c >= '0' && c <= '9') return false;
                if (char.IsLetter(c)) letters = true;
            }
            return letters;
        }

        static void Refresh()
        {
            int frame;
            // If this keeps failing, frame stays 0 and the language is checked only once.
            try { frame = Time.frameCount; }
            catch (Exception) { frame = 0; }
            // A null loadedFor forces the first load. After that, the language is checked at most
            // once per frame.
            if (frame == checkedFrame && loadedFor != null) return;
            checkedFrame = frame;
            string want = Language;
            if (want != loadedFor) Load(want);
        }

        static void Load(string language)
        {
            // Set before reading, so a file that fails to read is not retried every frame. The
            // table keeps whatever was read before the failure.
            loadedFor = language;
            table.Clear();
            englishFile.Clear();
            try
            {
                // English.lang is read first, then the chosen language on top of it. A line that is missing, or left exactly
                // as English.lang writes it, shows the mod's own text.
                ReadFile(LangFile("English"), englishFile);
                foreach (var pair in englishFile)
                    if (pair.Key != pair.Value) table[pair.Key] = pair.Value;
                if (!language.Equals("English", StringComparison.OrdinalIgnoreCase))
                {
                    var spoken = new Dictionary<string, string>();
                    string file = LangFile(language);
                    // For "German" this tries German.lang, then German.txt, then de.lang or
                    // de.txt.
                    if (!File.Exists(file)) file = LangFile(Code(language)); // simplest file: <code>.lang
                    ReadFile(file, spoken);
                    foreach (var pair in spoken) table[pair.Key] = pair.Value;
                    MC_Log.Info("UC++ : language " + language + ": " + spoken.Count + " texts from " + Path.GetFileName(file));
                }
            }
            catch (Exception e) { Debug.LogWarning("UC++ : could not read the " + language + " language file: " + e.Message); }
        }

        /// name.lang in the folder, or name.txt when only that exists.
        static string LangFile(string name)
        {
            string lang = Path.Combine(Folder, name + ".lang");
            string txt = Path.Combine(Folder, name + ".txt");
            // .lang wins when both exist. When neither exists, the .lang path is returned and
            // ReadFile skips it.
            return File.Exists(lang) || !File.Exists(txt) ? lang : txt;
        }

        static void ReadFile(string path, Dictionary<string, string> into)
        {
            if (!File.Exists(path)) return;
            foreach (string raw in File.ReadAllLines(path, Encoding.UTF8))
            {
                string line = raw.TrimEnd('\r');
                if (line.Length == 0 || line[0] == '#' || line[0] == ';') continue;
                int cut = Separator(line);
                // Lines with no separator, or with an empty left side, are skipped.
                if (cut <= 0) continue;
                string shown = Unescape(line.Substring(cut + 1));
                // An empty right side is skipped, so the text keeps its English.
                if (shown.Length == 0) continue;
                // A later line for the same text replaces an earlier one.
                into[Unescape(line.Substring(0, cut))] = shown;
            }
        }

        /// First = that is not escaped (an escaped = is \=).
        static int Separator(string line)
        {
            for (int i = 0; i < line.Length; i++)
            {
                // The character after a backslash is skipped, so in "a\=b=c" the cut is at index
                // 4, giving key "a=b" and shown text "c".
                if (line[i] == '\\') { i++; continue; }
                if (line[i] == '=') return i;
            }
            return -1;
        }

        static string Unescape(string s)
        {
            if (s.IndexOf('\\') < 0) return s;
            var b = new StringBuilder();
            for (int i = 0; i < s.Length; i++)
            {
                char c = s[i];
                // \n and \r become line breaks, any other escaped character stands for itself, and
                // a trailing lone backslash is kept.
                if (c == '\\' && i + 1 < s.Length)
                {
                    i++;
                    c = s[i];
                    b.Append(c == 'n' ? '\n' : c == 'r' ? '\r' : c);
                }
                else b.Append(c);
            }
            return b.ToString();
        }

        /// <summary>
        /// Backslashes are doubled first so the escapes added after them are not doubled. The
        /// result reads back through Unescape.
        /// </summary>
        static string Escape(string s) => s.Replace("\\", "\\\\").Replace("\n", "\\n").Replace("\r", "\\r").Replace("=", "\\=");

        /// Rewrites English.lang when texts seen this run are not in it yet. Each new text is added as text=text, and the
        /// lines the file already has are kept.
        public static void Flush()
        {
            if (!dirty) return;
            // Cleared before writing, so a failed write is tried again only once another new text
            // arrives.
            dirty = false;
            try
            {
                // englishFile holds English.lang as read at the last load, and the file is rebuilt
                // from it below.
                Refresh();
                var fresh = new List<string>();
                foreach (string text in seen)
                    if (Eligible(text) && !englishFile.ContainsKey(text)) fresh.Add(text);
                if (fresh.Count == 0) return;
                foreach (string text in fresh) englishFile[text] = text; // a right side to edit
                var lines = new List<string>(englishFile.Keys);
                // A case-insensitive sort keeps the file's order stable between writes.
                lines.Sort(StringComparer.OrdinalIgnoreCase);
                var b = new StringBuilder();
                b.Append("# UC++ texts. One line each:  English text=text to show.\n");
                b.Append("# To translate: copy this file to French.lang, German.lang, Spanish.lang, Italian.lang, Portuguese.lang, Russian.lang,\n");
                b.Append("# Chinese.lang or Japanese.lang (the game's language is used) and change the right side of each line.\n");
                b.Append("# Leave a line out, or leave its right side empty, to keep the English. Write \\= for a literal =, \\n for a new line.\n");
                b.Append("# The mod adds new lines here when it shows a text it has not met before.\n");
                foreach (string text in lines)
                    b.Append(Escape(text)).Append('=').Append(Escape(englishFile[text])).Append('\n');
                Directory.CreateDirectory(Folder);
                File.WriteAllText(Path.Combine(Folder, "English.lang"), b.ToString(), new UTF8Encoding(false));
                MC_Log.Info("UC++ : Lang/English.lang now lists " + lines.Count + " texts (" + fresh.Count + " new)");
            }
            catch (Exception e) { Debug.LogWarning("UC++ : could not write Lang/English.lang: " + e.Message); }
        }
    }
}
