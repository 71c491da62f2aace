using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using BepInEx;
using BepInEx.Bootstrap;
using BepInEx.Configuration;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace GarneNo
{
	// ------------------------------------------------------------------
	// FIND THE PROBLEM WHEN SOMETHING GOES WRONG
	//
	// Keeps the errors Unity logs and a list of recent events, and writes
	// them to a report file together with the game's state, the loaded mods,
	// the settings and the end of the BepInEx log.
	// ------------------------------------------------------------------
	public static class MC_Debug
	{
		/// <summary>
		/// Entry is a struct, so a copy taken from a list must be stored back after it is changed.
		/// </summary>
		public struct Entry
		{
			public float time;
			public int frame;
			public string kind;    // error, warning, info, event
			public string text;
			public string stack;
			public string context; // what UC++ was doing at the time
			public int repeats;
		}

		private static readonly List<Entry> errors = new List<Entry>();
		private static readonly List<Entry> crumbs = new List<Entry>();
		private static readonly object gate = new object();

		// which scene is loaded, which an error report should say
		private static string scene = "";

		public static ConfigEntry<bool> Enabled;
		public static ConfigEntry<bool> AutoReports;
		public static ConfigEntry<bool> BlackScreenFix;
		public static ConfigEntry<bool> CatchAllErrors;

		// what Unity has said since this started, for the overlay to count
		public static int ErrorCount = 0;
		public static int UcErrorCount = 0;
		public static int WarningCount = 0;

		// a patch that runs a lot can save what it is doing before calling the
		// code it wraps, so an error that comes from deep inside the game still
		// says which plot or slot it happened on
		[ThreadStatic]
		public static string Doing;

		private static bool installed = false;

		// ------------------------------------------------------------------
		public static void Install()
		{
			// The handlers must be subscribed once, or every message would be recorded twice.
			if (installed) return;
			installed = true;

			try
			{
				ConfigFile cfg = MC_Cfg.File;
				using (MC_Cfg.Quiet())
				{
					Enabled = cfg.Bind("Debug", "DebugTools", true, "Catch errors, keep a list of recent events and watch for trouble (F11 shows them).");
					AutoReports = cfg.Bind("Debug", "AutoReports", true, "Write a report file to the UCpp_Reports folder (next to the BepInEx folder) when something goes wrong.");
					BlackScreenFix = cfg.Bind("Debug", "BlackScreenAutoFix", true, "When the screen goes black (and no domain is open), save a report and reset the view.");
					CatchAllErrors = cfg.Bind("Debug", "CatchErrorsFromOtherMods", true, "Also keep errors that don't come from UC++ (other mods, the game).");
				}
			}
			catch (Exception ex) { Debug.LogWarning("UC++ : debug settings unavailable: " + ex.Message); }

			Application.logMessageReceived += OnLog;

			// what a scene change got caught on
			SceneManager.sceneLoaded += (s, m) => { scene = s.name; Crumb("scene", "loaded " + s.name + " (" + m.ToString() + ")"); };
			SceneManager.sceneUnloaded += s => Crumb("scene", "unloaded " + s.name);

			Crumb("start", "UC++ debug tools on");
		}

		/// <summary>
		/// If binding failed, Enabled is null and the tools stay on.
		/// </summary>
		public static bool On { get { return Enabled == null || Enabled.Value; } }

		// where the game is right now, for the log
		private static string Now()
		{
			return scene + (MC_Battle.InBattleNow() ? ", in battle" : "") + (Time.timeScale != 1f ? ", time x" + Time.timeScale.ToString("0.##") : "");
		}

		// ------------------------------------------------------------------
		// keeping track
		// ------------------------------------------------------------------

		// An event worth keeping for a report. Repeats of the last one just add
		// to a count, so a polling loop doesn't push useful history out.
		public static void Crumb(string kind, string text)
		{
			// the input log is separate from the error list: a live feed of what the player is doing,
			// always on
			MC_InputTrace.Note(kind + ": " + text);

			if (!On) return;
			lock (gate)
			{
				if (crumbs.Count > 0)
				{
					Entry last = crumbs[crumbs.Count - 1];
					// Only an exact repeat of the newest event folds. The same event after a
					// different one is added again.
					if (last.kind == kind && last.text == text)
					{
						last.repeats++;
						crumbs[crumbs.Count - 1] = last;
						return;
					}
				}
				crumbs.Add(new Entry { time = Time.realtimeSinceStartup, frame = Time.frameCount, kind = kind, text = text });
				// Dropping 50 at once means trimming happens only once every 50 new events, and
				// the list stays between 200 and 250.
				if (crumbs.Count > 250) crumbs.RemoveRange(0, 50);
			}
		}

		private static void OnLog(string message, string stack, LogType type)
		{
			if (!On || message == null) return;

			// ours or not: the message or the stack is how to tell
			bool ucPlusPlus = message.StartsWith("UC++") || (stack != null && stack.Contains("GarneNo"));

			if (type == LogType.Warning)
			{
				// only UC++'s own warnings are kept
				if (!ucPlusPlus || message.StartsWith("UC++ log limiter")) return;
				WarningCount++;
			}
			else if (type == LogType.Log)
			{
				// the mod announcing what it's doing is not a problem to find
				return;
			}
			else
			{
				// Counted before the filter and the fold, so every occurrence counts, including
				// other mods' errors that are not kept.
				ErrorCount++;
				if (ucPlusPlus) UcErrorCount++;
				// A null CatchAllErrors keeps errors from everything.
				if (!ucPlusPlus && CatchAllErrors != null && !CatchAllErrors.Value) return;
			}

			string doing = Doing;
			lock (gate)
			{
				// the same message logged again shortly after: fold the repeats
				for (int i = errors.Count - 1; i >= 0 && i >= errors.Count - 30; i--)
				{
					if (errors[i].text == message)
					{
						Entry e = errors[i];
						e.repeats++;
						// The time moves to the latest repeat, but the frame stays that of the
						// first.
						e.time = Time.realtimeSinceStartup;
						errors[i] = e;
						return;
					}
				}
				errors.Add(new Entry
				{
					time = Time.realtimeSinceStartup,
					frame = Time.frameCount,
					kind = type == LogType.Warning ? "warning" : (ucPlusPlus ? "UC++ error" : "error"),
					text = message,
					stack = stack,
					context = doing + " [" + scene + "]"
				});
				// After trimming, 240 entries are left.
				if (errors.Count > 300) errors.RemoveRange(0, 60);
			}

			// new errors, not warnings, are passed on to the debug tools
			if (type != LogType.Warning)
				MC_DebugTools.NoteError(ucPlusPlus);
		}

		// for code that catches its own exceptions and would otherwise say nothing
		public static void Caught(string where, Exception ex)
		{
			if (ex == null) return;
			// logged as an error so it ends up in the error list with its stack
			UnityEngine.Debug.LogError("UC++ : " + where + " failed: " + ex.GetType().Name + ": " + ex.Message + "\n" + ex.StackTrace);
		}

		/// <summary>
		/// Copies are returned so a report can walk them while new messages arrive.
		/// </summary>
		public static List<Entry> Errors() { lock (gate) return new List<Entry>(errors); }
		public static List<Entry> Crumbs() { lock (gate) return new List<Entry>(crumbs); }
		/// <summary>
		/// Recent events are not cleared.
		/// </summary>
		public static void Clear() { lock (gate) { errors.Clear(); ErrorCount = UcErrorCount = WarningCount = 0; } }

		public static string Folder { get { return MC_Files.Reports; } }

		// ------------------------------------------------------------------
		// the report a player can send
		// ------------------------------------------------------------------
		public static string Report(string reason)
		{
			StringBuilder sb = new StringBuilder();
			sb.AppendLine("UC++ debug report");
			sb.AppendLine("Reason: " + reason);
			sb.AppendLine("Written: " + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + "  (game running " + Time.realtimeSinceStartup.ToString("0") + " s, frame " + Time.frameCount + ")");
			sb.AppendLine("Game: " + Application.version + ", Unity " + Application.unityVersion + ", UC++ 2.0.5");
			sb.AppendLine("Scene: " + Now());
			sb.AppendLine("Errors: " + ErrorCount + " (" + UcErrorCount + " from UC++), UC++ warnings: " + WarningCount + ", log lines hidden by the limiter: " + MC_LogLimiter.HiddenTotal);
			sb.AppendLine();

			sb.AppendLine("==== STATE NOW");
			sb.AppendLine(MC_DebugTools.StateText());
			sb.AppendLine();

			sb.AppendLine("==== CAMERAS AND POST-PROCESSING");
			sb.AppendLine(MC_DebugTools.CameraText());
			sb.AppendLine();

			sb.AppendLine("==== LAST 60 SECONDS");
			foreach (string line in MC_DebugTools.History()) sb.AppendLine(line);
			sb.AppendLine();

			sb.AppendLine("==== ERRORS (newest last)");
			foreach (Entry e in Errors())
			{
				// repeats counts the extra occurrences, so 2 repeats prints "x3".
				sb.AppendLine(Stamp(e) + " " + e.kind.ToUpperInvariant() + (e.repeats > 0 ? " (x" + (e.repeats + 1) + ")" : "") + ": " + e.text);
				if (!string.IsNullOrEmpty(e.context)) sb.AppendLine("    while: " + e.context);
				if (!string.IsNullOrEmpty(e.stack))
				{
					foreach (string s in e.stack.Split('\n'))
						if (s.Trim().Length > 0) sb.AppendLine("      " + s.TrimEnd());
				}
			}
			sb.AppendLine();

			sb.AppendLine("==== RECENT EVENTS (newest last)");
			foreach (Entry e in Crumbs())
				sb.AppendLine(Stamp(e) + " [" + e.kind + "] " + e.text + (e.repeats > 0 ? " (x" + (e.repeats + 1) + ")" : ""));
			sb.AppendLine();

			sb.AppendLine("==== MODS LOADED");
			try
			{
				foreach (KeyValuePair<string, PluginInfo> p in Chainloader.PluginInfos)
					sb.AppendLine(p.Value.Metadata.Name + " " + p.Value.Metadata.Version + "  (" + p.Key + ")");
			}
			catch (Exception ex) { sb.AppendLine("(unavailable: " + ex.Message + ")"); }
			sb.AppendLine();

			sb.AppendLine("==== UC++ SETTINGS");
			try
			{
				string p = MC_Cfg.FilePath;
				if (File.Exists(p))
					foreach (string line in File.ReadAllLines(p))
						if (line.Length > 0 && !line.StartsWith("#")) sb.AppendLine(line);
			}
			catch (Exception) { }
			sb.AppendLine();

			// the tail of the BepInEx log, which also has everything that isn't UC++
			sb.AppendLine("==== END OF THE BEPINEX LOG");
			sb.AppendLine(LogTail(250));
			return sb.ToString();
		}

		private static string Stamp(Entry e)
		{
			return "[" + e.time.ToString("0.0") + "s f" + e.frame + "]";
		}

		private static string LogTail(int lines)
		{
			try
			{
				string path = Path.Combine(Paths.BepInExRootPath, "LogOutput.log");
				if (!File.Exists(path)) return "(no LogOutput.log)";
				// the file is held open while the game runs, so read it shared
				using (FileStream fs = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete))
				{
					// Only the last 160000 bytes are read, so a 500000-byte log is read from byte
					// 340000 on. The first line read can begin partway through a line.
					long back = Math.Max(0L, fs.Length - 160000L);
					fs.Seek(back, SeekOrigin.Begin);
					using (StreamReader sr = new StreamReader(fs))
					{
						string[] all = sr.ReadToEnd().Split('\n');
						// A log with fewer lines than asked for is returned whole.
						int from = Math.Max(0, all.Length - lines);
						return string.Join("\n", all, from, all.Length - from);
					}
				}
			}
			catch (Exception ex) { return "(couldn't read the log: " + ex.Message + ")"; }
		}

		// Writes the report and returns its path, or null. Old reports are
		// trimmed so a bad run can't fill the disk.
		public static string Save(string reason)
		{
			try
			{
				Directory.CreateDirectory(Folder);
				string[] old = Directory.GetFiles(Folder, "report_*.log");
				if (old.Length > 40)
				{
					// The timestamp in the name sorts in time order, so the oldest come first.
					// With 45 files, the 5 oldest go. The new report makes it 41.
					Array.Sort(old);
					for (int i = 0; i < old.Length - 40; i++) File.Delete(old[i]);
				}
				// Only letters, digits and spaces are kept, and spaces become underscores: "black
				// screen!" gives "black_screen". A null reason throws here and ends in the catch
				// below.
				string word = new string(Array.FindAll(reason.ToCharArray(), ch => char.IsLetterOrDigit(ch) || ch == ' ')).Trim().Replace(' ', '_');
				if (word.Length > 40) word = word.Substring(0, 40);
				// Two saves with the same reason in the same second share a name, and the second
				// overwrites the first.
				string path = Path.Combine(Folder, "report_" + DateTime.Now.ToString("yyyyMMdd_HHmmss") + "_" + word + ".log");
				File.WriteAllText(path, Report(reason));
				// A plain Log is ignored by OnLog, so this never lands in the error list.
				Debug.Log("UC++ : debug report saved to " + path);
				Crumb("report", "saved: " + reason);
				return path;
			}
			catch (Exception ex)
			{
				Debug.LogWarning("UC++ : couldn't save a debug report: " + ex.Message);
				return null;
			}
		}
	}
}
