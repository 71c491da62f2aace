using System;
using System.IO;
using UnityEngine;
using BepInEx;

namespace GarneNo
{
	// Units live in SavedFiles, but that folder is replaced whenever the mod is updated or reinstalled.
	// This keeps a mirror in the user's persistent data folder, written after every save, and puts any
	// unit file that is missing back when the game starts against a fresh SavedFiles.
	internal static class MC_SaveGuard
	{
		// The mirror: one folder per install under the persistent data folder, named after the folder
		// that holds BepInEx, with characters that are not allowed in a file name replaced.
		internal static string MirrorDir()
		{
			// The path is cached after the first success. If building it threw, mirror stays null,
			// callers skip their work, and the next call tries again.
			if (mirror != null) {
				return mirror;
			}
			try {
				string text = "default";
				try {
					DirectoryInfo parent = new DirectoryInfo(Paths.BepInExRootPath);
					if (parent.Parent != null) {
						text = parent.Parent.Name;
					}
				} catch (Exception) {
				}
				char[] invalidFileNameChars = Path.GetInvalidFileNameChars();
				for (int i = 0; i < invalidFileNameChars.Length; i++) {
					text = text.Replace(invalidFileNameChars[i], '_');
				}
				mirror = Path.Combine(Path.Combine(Application.persistentDataPath, "UCPP Unit Backup"), text);
			} catch (Exception e) {
				Debug.LogWarning("UC++ : unit backup folder: " + e.Message);
			}
			return mirror;
		}

		// Called before any unit is loaded. Runs once per SavedFiles folder (a marker file records it):
		// every unit file the mirror has and SavedFiles lacks is put back, unless the editor deleted it,
		// and the mirror's subfolders fill in whatever is missing.
		internal static void RestoreIfWiped(string saved)
		{
			try {
				string mirrorDir = MirrorDir();
				if (string.IsNullOrEmpty(saved) || string.IsNullOrEmpty(mirrorDir)) {
					return;
				}
				Directory.CreateDirectory(saved);
				string text = Path.Combine(saved, Marker);
				// A replaced SavedFiles lacks the marker, so the restore runs. The marker is
				// written even when nothing was copied, so files deleted later are not brought
				// back.
				if (File.Exists(text)) {
					return;
				}
				int num = 0;
				int num2 = 0;
				if (Directory.Exists(mirrorDir)) {
					foreach (string text2 in Directory.GetFiles(mirrorDir, "MC_*.mc")) {
						string fileName = Path.GetFileName(text2);
						string text3 = Path.Combine(saved, fileName);
						if (!File.Exists(text3)) {
							if (DeletedInEditor(mirrorDir, text2)) {
								num2++;
							}
							else {
								try {
									// false: a unit already in SavedFiles is never overwritten.
									File.Copy(text2, text3, false);
									num++;
								} catch (Exception e) {
									Debug.LogWarning("UC++ : unit backup, " + fileName + ": " + e.Message);
								}
							}
						}
					}
					foreach (string text4 in Directory.GetDirectories(mirrorDir)) {
						// Subfolders are only filled in, without the deletion check. Their copies
						// count towards the logged total.
						num += Copy(text4, Path.Combine(saved, Path.GetFileName(text4)), true);
					}
				}
				File.WriteAllText(text, "UC++ uses this file to notice when a mod update replaced SavedFiles. Leave it here.\n");
				if (num > 0) {
					Debug.LogWarning("UC++ : SavedFiles was replaced (a mod update or reinstall). Put back " + num.ToString() + " file(s) from " + mirrorDir + ((num2 > 0) ? (" (" + num2.ToString() + " deleted in the editor stay deleted)") : ""));
				}
			} catch (Exception e2) {
				Debug.LogWarning("UC++ : could not restore units from the backup: " + e2.Message);
			}
		}

		// A file missing from SavedFiles counts as deleted in the editor when the mirror's BackupFiles
		// folder holds a file of the same name, optionally with a _N counter, that is at most two seconds
		// older. Every failure here answers false, so the file is restored.
		private static bool DeletedInEditor(string mirrorDir, string file)
		{
			try {
				string text = Path.Combine(mirrorDir, "BackupFiles");
				if (!Directory.Exists(text)) {
					return false;
				}
				string fileNameWithoutExtension = Path.GetFileNameWithoutExtension(file);
				DateTime lastWriteTimeUtc = File.GetLastWriteTimeUtc(file);
				foreach (string text2 in Directory.GetFiles(text, fileNameWithoutExtension + "*.mc")) {
					string fileNameWithoutExtension2 = Path.GetFileNameWithoutExtension(text2);
					int num;
					// A match is the exact name, or the name plus "_" plus an integer. For
					// MC_UNIT_Knight, MC_UNIT_Knight_3 counts and MC_UNIT_Knight2 does not,
					// although the glob matches both. The backup must also be no more than 2 s
					// older than the mirror copy.
					if ((fileNameWithoutExtension2 == fileNameWithoutExtension || (fileNameWithoutExtension2.Length > fileNameWithoutExtension.Length + 1 && fileNameWithoutExtension2.StartsWith(fileNameWithoutExtension + "_") && int.TryParse(fileNameWithoutExtension2.Substring(fileNameWithoutExtension.Length + 1), out num))) && File.GetLastWriteTimeUtc(text2) >= lastWriteTimeUtc.AddSeconds((double)(-2)))
					{
						return true;
					}
				}
			} catch (Exception) {
			}
			return false;
		}

		// The editor is deleting this unit: drop the mirror copy too.
		internal static void Forget(string fileName)
		{
			try {
				string mirrorDir = MirrorDir();
				if (string.IsNullOrEmpty(mirrorDir) || string.IsNullOrEmpty(fileName)) {
					return;
				}
				string path = Path.Combine(mirrorDir, Path.GetFileName(fileName));
				if (File.Exists(path)) {
					File.Delete(path);
				}
			} catch (Exception e) {
				Debug.LogWarning("UC++ : unit backup, forget " + fileName + ": " + e.Message);
			}
		}

		// After a save: keep the mirror current. Skipped while SavedFiles holds no unit file; a failed
		// copy is skipped, never fatal.
		internal static void Mirror(string saved)
		{
			try {
				string mirrorDir = MirrorDir();
				if (string.IsNullOrEmpty(saved) || string.IsNullOrEmpty(mirrorDir)) {
					return;
				}
				// Nothing is mirrored until SavedFiles holds at least one unit file.
				if (!Directory.Exists(saved) || Directory.GetFiles(saved, "MC_UNIT_*.mc").Length == 0) {
					return;
				}
				if (!Directory.Exists(mirrorDir)) {
					Directory.CreateDirectory(mirrorDir);
					// Mirror never deletes anything; only Forget removes a mirror file.
					File.WriteAllText(Path.Combine(mirrorDir, "README.md"), "UC++ keeps a copy of its SavedFiles here so units survive a mod update or reinstall (mod managers delete the mod folder).\nIf SavedFiles comes up empty, UC++ copies these back on start. Nothing here is ever deleted by UC++.\n");
				}
				Copy(saved, mirrorDir, false);
			} catch (Exception e) {
				Debug.LogWarning("UC++ : could not back up units: " + e.Message);
			}
		}

		// Copy a folder tree. onlyMissing copies just what the destination lacks. Otherwise a file is
		// skipped when it has the same size and is not newer, or when it is empty and the existing copy
		// is not. The mirror's README is never copied out.
		private static int Copy(string from, string to, bool onlyMissing)
		{
			int num = 0;
			Directory.CreateDirectory(to);
			foreach (string text in Directory.GetFiles(from)) {
				string fileName = Path.GetFileName(text);
				// The README is skipped only at the mirror root, so it is never restored into
				// SavedFiles.
				if (!(fileName == "README.md") || !(from == MC_SaveGuard.mirror)) {
					string text2 = Path.Combine(to, fileName);
					try {
						if (File.Exists(text2)) {
							if (onlyMissing) {
								continue;
							}
							FileInfo fileInfo = new FileInfo(text);
							FileInfo fileInfo2 = new FileInfo(text2);
							// A file of the same size that is not newer is taken as the same file.
							if (fileInfo.Length == fileInfo2.Length && fileInfo.LastWriteTimeUtc <= fileInfo2.LastWriteTimeUtc) {
								continue;
							}
							// An empty source never replaces a non-empty copy, so a truncated save
							// cannot blank its backup.
							if (fileInfo.Length == 0L && fileInfo2.Length > 0L) {
								continue;
							}
						}
						File.Copy(text, text2, true);
						num++;
					} catch (Exception ex) {
						Debug.LogWarning("UC++ : unit backup, " + fileName + ": " + ex.Message);
					}
				}
			}
			foreach (string text3 in Directory.GetDirectories(from)) {
				num += Copy(text3, Path.Combine(to, Path.GetFileName(text3)), onlyMissing);
			}
			return num;
		}

		private const string Marker = "UCPP_SaveGuard.dat";

		private static string mirror;
	}
}
