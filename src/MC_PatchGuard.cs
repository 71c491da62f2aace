/*
 * Tracks patch failures per name through Fail, and writes a conflict report once through Report.
 * Report gathers loaded plugin names and then walks every Harmony-patched method. It sorts each
 * patch as ours or another plugin's using Ours, and renders each one with Describe. It writes
 * conflicts.log with the failure counts so far and logs a one-line summary.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using BepInEx.Bootstrap;
using HarmonyLib;
using UnityEngine;

namespace GarneNo
{
	/// <summary>
	/// Patch hygiene. Two jobs. First, Fail counts the failures of a patch and reports the first one in
	/// full, then only at 100 and 1000 failures, so a patch that throws every frame does not spam the log.
	/// Second, a conflict report written once: which other plugins patch the same game methods too,
	/// and with what kind of patch. A transpiler is the risky half, it rewrites the method's own IL;
	/// a prefix returning false skips the rest of the stack.
	/// </summary>
	public static class MC_PatchGuard
	{
		/// <summary>
		/// Set before any work, so Report runs at most once per process even when it throws.
		/// </summary>
		private static bool reported;

		/// <summary>
		/// Assembly names that count as ours when a patch's Harmony owner id does not match.
		/// </summary>
		private static readonly HashSet<string> ourAssemblies = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
		{
			"IxvaBex",
			"UCPP_Addons"
		};

		/// <summary>
		/// Failure count per patch name; Report also lists these.
		/// </summary>
		private static readonly Dictionary<string, int> failures = new Dictionary<string, int>();

		public static void Fail(string patch, Exception ex)
		{
			try
			{
				// An unseen name leaves value at 0, so the first failure logs the full exception;
				// the 100th call sees 99 and logs the count.
				failures.TryGetValue(patch, out var value);
				failures[patch] = value + 1;
				if (value == 0)
				{
					Debug.LogWarning("UC++ : patch " + patch + " failed and was skipped this time (another mod's state?); later failures are only counted: " + ex);
				}
				else if (value + 1 == 100 || value + 1 == 1000)
				{
					Debug.LogWarning("UC++ : patch " + patch + " has failed " + (value + 1) + " times (last: " + ex.Message + ")");
				}
			}
			catch (Exception)
			{
			}
		}

		/// <summary>
		/// A patch is ours if its owner id starts with "garneno" or "ucpp" in any case, or if its
		/// method's declaring type sits in ourAssemblies; any reflection error makes it not ours.
		/// </summary>
		private static bool Ours(Patch p)
		{
			try
			{
				if (p.owner != null && (p.owner.StartsWith("garneno", StringComparison.OrdinalIgnoreCase) || p.owner.StartsWith("ucpp", StringComparison.OrdinalIgnoreCase)))
				{
					return true;
				}
				Type declaringType = p.PatchMethod?.DeclaringType;
				return declaringType != null && ourAssemblies.Contains(declaringType.Assembly.GetName().Name);
			}
			catch (Exception)
			{
				return false;
			}
		}

		/// <summary>
		/// Builds a line such as "prefix Type.Method [Name (owner), Asm.dll]"; parts that cannot be
		/// read stay "?", and priority appears only when it is not 400, Harmony's normal priority.
		/// </summary>
		private static string Describe(Patch p, string kind, Dictionary<string, string> plugins)
		{
			string text = "?";
			string text2 = "?";
			try
			{
				System.Reflection.MethodInfo patchMethod = p.PatchMethod;
				if (patchMethod != null)
				{
					text = ((patchMethod.DeclaringType != null) ? (patchMethod.DeclaringType.Name + ".") : "") + patchMethod.Name;
					text2 = ((patchMethod.DeclaringType != null) ? patchMethod.DeclaringType.Assembly.GetName().Name : "?");
				}
			}
			catch (Exception)
			{
			}
			string text3 = p.owner ?? "?";
			// When the owner id matches a loaded plugin key, the plugin's display name is shown
			// with the id in brackets.
			if (plugins.TryGetValue(text3, out var value))
			{
				text3 = value + " (" + text3 + ")";
			}
			return kind + " " + text + " [" + text3 + ", " + text2 + ".dll" + ((p.priority != 400) ? (", priority " + p.priority) : "") + "]";
		}

		public static void Report()
		{
			if (reported)
			{
				return;
			}
			reported = true;
			try
			{
				// Plugin key to display name, read by Describe.
				Dictionary<string, string> plugins = new Dictionary<string, string>();
				StringBuilder stringBuilder = new StringBuilder();
				try
				{
					foreach (System.Collections.Generic.KeyValuePair<string, BepInEx.PluginInfo> pluginInfo in Chainloader.PluginInfos)
					{
						plugins[pluginInfo.Key] = pluginInfo.Value.Metadata.Name;
						stringBuilder.AppendLine("  " + pluginInfo.Value.Metadata.Name + " " + pluginInfo.Value.Metadata.Version?.ToString() + " (" + pluginInfo.Key + ")");
					}
				}
				catch (Exception ex)
				{
					stringBuilder.AppendLine("  (plugin list unavailable: " + ex.Message + ")");
				}
				StringBuilder stringBuilder2 = new StringBuilder();
				// num counts methods with at least one patch of ours, num2 those also patched by
				// others, and num3 the other plugins' transpilers on those shared methods.
				int num = 0;
				int num2 = 0;
				int num3 = 0;
				HashSet<string> hashSet = new HashSet<string>();
				foreach (System.Reflection.MethodBase allPatchedMethod in Harmony.GetAllPatchedMethods())
				{
					Patches patchInfo = Harmony.GetPatchInfo(allPatchedMethod);
					if (patchInfo == null)
					{
						continue;
					}
					List<string> mine = new List<string>();
					List<string> theirs = new List<string>();
					List<string> owners = new List<string>();
					int transpilers = 0;
					// Local function filling the per-method lists; only other plugins' owners and
					// transpilers are recorded.
					void sort(IEnumerable<Patch> list, string kind)
					{
						if (list != null)
						{
							foreach (Patch item in list)
							{
								if (Ours(item))
								{
									mine.Add(Describe(item, kind, plugins));
									continue;
								}
								theirs.Add(Describe(item, kind, plugins));
								owners.Add(item.owner ?? "?");
								if (kind == "transpiler")
								{
									transpilers++;
								}
							}
						}
					}
					sort(patchInfo.Prefixes, "prefix");
					sort(patchInfo.Postfixes, "postfix");
					sort(patchInfo.Transpilers, "transpiler");
					sort(patchInfo.Finalizers, "finalizer");
					// Methods none of our patches touch are skipped, however many others patch
					// them.
					if (mine.Count == 0)
					{
						continue;
					}
					num++;
					// Only shared methods add to the detail text, the owner set and the transpiler
					// total.
					if (theirs.Count != 0)
					{
						num2++;
						hashSet.UnionWith(owners);
						num3 += transpilers;
						stringBuilder2.AppendLine(((allPatchedMethod.DeclaringType != null) ? (allPatchedMethod.DeclaringType.FullName + ".") : "") + allPatchedMethod.Name);
						foreach (string item2 in mine)
						{
							stringBuilder2.AppendLine("  UC++  " + item2);
						}
						foreach (string item3 in theirs)
						{
							stringBuilder2.AppendLine("  other " + item3);
						}
					}
				}
				StringBuilder stringBuilder3 = new StringBuilder();
				stringBuilder3.AppendLine("UC++ patch conflicts, " + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
				stringBuilder3.AppendLine("Game methods UC++ patches that other plugins patch too: " + num2 + " of " + num + ". A transpiler from another mod rewrites the method itself; prefixes that return false skip the rest.");
				stringBuilder3.AppendLine();
				stringBuilder3.AppendLine("Plugins loaded:");
				stringBuilder3.Append(stringBuilder);
				stringBuilder3.AppendLine();
				stringBuilder3.Append((num2 > 0) ? stringBuilder2.ToString() : "(none)\n");
				if (failures.Count > 0)
				{
					stringBuilder3.AppendLine();
					stringBuilder3.AppendLine("UC++ patches that failed so far (count):");
					foreach (System.Collections.Generic.KeyValuePair<string, int> failure in failures)
					{
						stringBuilder3.AppendLine("  " + failure.Key + " x" + failure.Value);
					}
				}
				// The folder is created first; the file is overwritten on each run.
				Directory.CreateDirectory(MC_Files.Reports);
				File.WriteAllText(Path.Combine(MC_Files.Reports, "conflicts.log"), stringBuilder3.ToString());
				// The owner set drops repeated ids, so two patches from one plugin count as one
				// Harmony ID.
				Debug.Log("UC++ : " + num2 + " of " + num + " game methods UC++ patches are patched by other plugins too (" + hashSet.Count + " other Harmony IDs" + ((num3 > 0) ? (", " + num3 + " transpilers") : "") + "); see UCpp_Reports/conflicts.log");
			}
			catch (Exception ex2)
			{
				// reported stays true, so a failed report is not retried.
				Debug.LogWarning("UC++ : patch conflict report failed: " + ex2.Message);
			}
		}
	}
}
