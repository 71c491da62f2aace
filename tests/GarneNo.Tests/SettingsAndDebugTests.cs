/*
 * Checks the UC++ settings tab, the settings file and its migration, and the debug tools: the F11
 * window and saved reports, the black-screen probe, the performance report, the conflicts log, the
 * freeze watch, the input trace and language files. Read, Reports, Row, OpenTab and Keys are
 * helpers the tests share. Keys holds every key but the last, presses the last for one frame and
 * then releases all, so any modifiers are already down when the final key arrives. Tests that
 * change a setting put it back before ending, because the settings are static and the file is
 * shared.
 */
using System;
using System.Collections;
using System.IO;
using System.Linq;
using BepInEx;
using HarmonyLib;
using Landfall.TABS;
using UnityEngine;
using Xunit;

namespace GarneNo.Tests
{
    public class SettingsAndDebugTests
    {
        static string Read(string path)
        {
            // Sharing ReadWrite and Delete lets the test read a file the plug-in may still hold
            // open for writing.
            using (var s = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete))
            using (var r = new StreamReader(s)) return r.ReadToEnd();
        }

        static string Settings() => Read(MC_Cfg.FilePath);

        /// <summary>The reports whose names match, after deleting the ones there before when asked.</summary>
        static string[] Reports(string pattern, bool clear = false)
        {
            Directory.CreateDirectory(MC_Files.Reports);
            string[] found = Directory.GetFiles(MC_Files.Reports, pattern);
            // Clearing first means a later single-match check sees only the report this test
            // writes.
            if (clear) { foreach (string f in found) File.Delete(f); found = new string[0]; }
            return found;
        }

        static MenuSettingsButton Row(string name) =>
            UnityEngine.Object.FindObjectsOfType<MenuSettingsButton>().LastOrDefault(b => b.settingsInstance.settingName == name);

        /// <summary>Opens the UC++ tab of the main menu's settings, and the group of rows named.</summary>
        static void OpenTab(string group)
        {
            TestGame.Menu();
            GameObject.Find("UCPP_Tab").GetComponent<UnityEngine.UI.Toggle>().isOn = true;
            StandIn.Frame();
            // Setting a group row to 1 opens that group, so its rows exist for Row to find.
            Row(group).SetValue(1);
            StandIn.Frame();
        }

        static void Keys(params KeyCode[] held)
        {
            foreach (KeyCode k in held.Take(held.Length - 1)) StandIn.HoldKey(k);
            StandIn.PressKey(held.Last());
            StandIn.Frame();
            foreach (KeyCode k in held) StandIn.ReleaseKey(k);
        }

        [Fact]
        public void SettingsTabRowWritesTheSettingsFile()
        {
            OpenTab("Visuals and sound");
            bool was = MC_CombatHooks.DamageNumbers.Value;
            // Flipping the row must change the config entry and write it to the settings file in
            // lower case, e.g. "DamageNumbers = true".
            Row("Damage numbers").SetValue(was ? 0 : 1);
            Assert.Equal(!was, MC_CombatHooks.DamageNumbers.Value);
            Assert.Contains("DamageNumbers = " + (!was).ToString().ToLowerInvariant(), Settings());
            Row("Damage numbers").SetValue(was ? 1 : 0);
        }

        [Fact]
        public void BeamStrugglesRowKeepsBothBeamSwitchesInStep()
        {
            OpenTab("Beams and domains");
            int was = MC_SettingsMerge.BeamMode.Value;
            // Setting 2 turns both beam switches on and 0 turns both off. After that the file must
            // hold the all-beams switch as false.
            Row("Beam struggles").SetValue(2);
            Assert.True(MC_CombatHooks.BeamClashes.Value && MC_Mech2Cfg.AllBeamClashes.Value);
            Row("Beam struggles").SetValue(0);
            Assert.False(MC_CombatHooks.BeamClashes.Value || MC_Mech2Cfg.AllBeamClashes.Value);
            Assert.Contains("BeamClashesAllBeams = false", Settings());
            Row("Beam struggles").SetValue(was);
        }

        [Fact]
        public void OldSettingsFilesMoveIntoTheOneFileAndTheOneFileWins()
        {
            TestGame.Start();
            float limit = MC_CombatHooks.DecalLimit.Value;
            string fx = Path.Combine(Paths.ConfigPath, "garneno.unitcreator.fxstyle.cfg"), battle = Path.Combine(Paths.ConfigPath, "garneno.unitcreator.battle.cfg");
            // Two older per-module files are written: one carries a style value, the other a
            // DecalLimit of 5 that the single file must not take over.
            File.WriteAllText(fx, "## old\n[Style]\nOldLook = 3\n");
            File.WriteAllText(battle, "[Effects]\nDecalLimit = 5\n");
            // the migration the start runs when it opens the settings file
            AccessTools.Method(typeof(MC_Cfg), "Migrate").Invoke(null, new object[] { MC_Cfg.File });
            Assert.False(File.Exists(fx) || File.Exists(battle));
            // Setting the limit away and back forces a write without changing the value.
            MC_CombatHooks.DecalLimit.Value = limit + 1f;
            MC_CombatHooks.DecalLimit.Value = limit;
            // OldLook must now sit under [Effects Style], with no other section header in between.
            Assert.Matches(@"\[Effects Style\][^\[]*OldLook = 3", Settings());
            Assert.Contains("DecalLimit = " + limit, Settings());
        }

        [Fact]
        public void F11WindowCopiesSavesResetsTheViewAndClearsTheCapturedMessages()
        {
            TestGame.Menu();
            // Earlier reports of this kind are deleted so that exactly one new one can be
            // asserted.
            Reports("report_*saved_from_the_debug_window.log", true);
            Debug.LogWarning("UC++ : a warning for the debug window");
            Assert.Contains(MC_Debug.Errors(), e => e.text == "UC++ : a warning for the debug window");
            GUIUtility.systemCopyBuffer = "";
            // The main camera starts disabled so the check below can see that Reset view turns it
            // back on.
            var main = new GameObject("Main Camera") { tag = "MainCamera" }.AddComponent<Camera>();
            main.enabled = false;
            Keys(KeyCode.F11);
            // Each button is pressed on its own frame. Copy report fills the clipboard, Save
            // report writes a file and Clear errors empties MC_Debug.Errors.
            foreach (string b in new[] { "Recent events", "State", "Cameras", "Combat", "Copy report", "Save report", "Reset view", "Clear errors" })
            {
                StandIn.PressGuiButton(b);
                StandIn.Frame();
            }
            Keys(KeyCode.F11);
            Assert.StartsWith("UC++ debug report", GUIUtility.systemCopyBuffer);
            Assert.Contains("a warning for the debug window", GUIUtility.systemCopyBuffer);
            // No section of the report may say it was unavailable.
            Assert.DoesNotMatch(@"\((state |cameras |census )?unavailable: ", GUIUtility.systemCopyBuffer);
            Assert.Contains("==== CAMERAS AND POST-PROCESSING", Read(Assert.Single(Reports("report_*saved_from_the_debug_window.log"))));
            Assert.Empty(MC_Debug.Errors());
            Assert.True(main.enabled);
            UnityEngine.Object.Destroy(main.gameObject);
        }

        [Fact]
        public void CtrlF11SavesAReport()
        {
            TestGame.Menu();
            Reports("report_*saved_by_hand_CtrlF11.log", true);
            Keys(KeyCode.LeftControl, KeyCode.F11);
            Assert.StartsWith("UC++ debug report", Read(Assert.Single(Reports("report_*saved_by_hand_CtrlF11.log"))));
        }

        [Fact]
        public void BlackScreenProbeSavesOneReportAndResetsTheCameras()
        {
            int errors = TestGame.Errors.Count;
            Reports("report_*BLACK_SCREEN*.log", true);
            // a minimised window for a minute: the black streak starts again, the watchdog's once a minute is over
            Screen.width = 32;
            StandIn.Frame(61f);
            Screen.width = 1920;
            TestGame.Menu();
            var main = new GameObject("Main Camera") { tag = "MainCamera" }.AddComponent<Camera>();
            var overlay = new GameObject("Overlay").AddComponent<Camera>();
            main.enabled = false;
            main.rect = new Rect(0f, 0f, 0.5f, 0.5f);
            overlay.depth = 5f;
            // 270 frames of 1/30 second give the probe 9 seconds. In that time it must re-enable
            // the main camera, give it the full 0 to 1 rect, disable the overlay and write one
            // report, with no new errors.
            StandIn.Frames(270, 1f / 30f);
            Assert.True(main.enabled);
            Assert.Equal(new Rect(0f, 0f, 1f, 1f), main.rect);
            Assert.False(overlay.enabled);
            Assert.Contains("Reason: BLACK SCREEN", Read(Assert.Single(Reports("report_*BLACK_SCREEN*.log"))));
            Assert.Equal(errors, TestGame.Errors.Count);
            UnityEngine.Object.Destroy(main.gameObject);
            UnityEngine.Object.Destroy(overlay.gameObject);
        }

        [Fact]
        public void CtrlShiftF7WritesAPerformanceReport()
        {
            TestGame.Menu();
            string[] before = Reports("perf_*.log");
            Keys(KeyCode.LeftControl, KeyCode.LeftShift, KeyCode.F7);
            // Waits up to 400 frames for the report file to appear, then runs five more frames
            // before turning the report off.
            for (int i = 0; i < 400 && Reports("perf_*.log").Length == before.Length; i++) StandIn.Frame();
            StandIn.Frames(5);
            Keys(KeyCode.LeftControl, KeyCode.LeftShift, KeyCode.F7);
            string log = Read(Assert.Single(Reports("perf_*.log").Except(before)));
            Assert.Contains("UC++ performance report, turned on with Ctrl+Shift+F7", log);
            Assert.Contains("(turned off with Ctrl+Shift+F7)", log);
            Assert.Matches(@"Timers: [1-9]\d* methods timed", log);
            // Turning the report off must remove every Harmony patch its timers added.
            Assert.DoesNotContain(Harmony.GetAllPatchedMethods(), m => Harmony.GetPatchInfo(m).Owners.Contains("garneno.unitcreator.perfreport"));
        }

        static void OtherModsPostfix() { }

        [Fact]
        public void ConflictsLogListsAGameMethodAnotherPluginPatchesToo()
        {
            var other = new Harmony("other.mod.tests");
            // Another Harmony id adds a postfix to HealthHandler.Die(Unit), which the plug-in also
            // patches. The finally unpatches it, so other tests see only the plug-in's patches.
            other.Patch(AccessTools.Method(typeof(HealthHandler), "Die", new[] { typeof(Unit) }), postfix: new HarmonyMethod(typeof(SettingsAndDebugTests), nameof(OtherModsPostfix)));
            try
            {
                // the report is written once a session; another test may have had it written already
                AccessTools.Field(typeof(MC_PatchGuard), "reported").SetValue(null, false);
                TestGame.Menu();
                StandIn.Frames(31);
                string log = Read(Path.Combine(MC_Files.Reports, "conflicts.log"));
                // The log must list the method, then the UC++ patch lines, then the other postfix
                // with its owner id and assembly.
                Assert.Matches(@"HealthHandler\.Die\r?\n(  UC\+\+  .*\r?\n)+  other postfix SettingsAndDebugTests\.OtherModsPostfix \[other\.mod\.tests, GarneNo\.Tests\.dll\]", log);
            }
            finally { other.UnpatchAll("other.mod.tests"); }
        }

        /// <summary>
        /// Runs the action on the coroutine's first step and then ends, so StartCoroutine runs it
        /// before returning.
        /// </summary>
        static IEnumerator Step(Action a) { a(); yield break; }

        [Fact]
        public void FreezeWatchWarnsWithoutTheWindowsCallsAndItsWatcherLearnsWhatRuns()
        {
            TestGame.Start();
            // Without the window calls, the freeze watch logs that it is unavailable and samples
            // nothing.
            Assert.Contains(TestGame.Log, l => l.StartsWith("UC++ : freeze watch unavailable"));
            Assert.Null(MC_FreezeWatch.SampleSlowFrames("test"));
            string seen = null;
            MC_KitRunner.Instance.StartCoroutine(Step(() => seen = MC_FreezeWatch.Doing));
            // While a coroutine step runs, Doing names it. Once the step is over, Doing no longer
            // holds that text.
            Assert.Equal("running Step for nobody", seen);
            Assert.NotEqual(seen, MC_FreezeWatch.Doing);
        }

        [Fact]
        public void InputTraceKeepsTracingWithoutTheWindowCalls()
        {
            TestGame.Menu();
            // Losing and then regaining focus for ten frames each must still be traced, even
            // though the window hook and the window calls fail.
            StandIn.SetFocus(false);
            StandIn.Frames(10);
            StandIn.SetFocus(true);
            StandIn.Frames(10);
            string trace = Read(MC_InputTrace.TracePath);
            foreach (string line in new[] { "UC++ input trace started", "window hook failed", "window calls failed", "OnApplicationFocus False", "focused False", "focused True", "note: scene: loaded MainMenu" })
                Assert.Contains(line, trace);
        }

        [Fact]
        public void EnglishLangListsShownTextsAndALanguageFileTranslatesThem()
        {
            TestGame.Menu();
            // After a 21 second frame, English.lang must list each shown text mapped to itself.
            StandIn.Frame(21f);
            Assert.Contains("\nVisuals and sound=Visuals and sound\n", Read(Path.Combine(MC_Lang.Folder, "English.lang")));
            string german = Path.Combine(MC_Lang.Folder, "German.lang"), was = MC_CombatHooks.LanguageCfg.Value;
            File.WriteAllText(german, "Visuals and sound=Bild und Ton\n");
            // Choosing German and reloading the menu must put the translated group name, in upper
            // case, into phrase UCPP_GRP_0. The finally restores the language and deletes the
            // file.
            MC_CombatHooks.LanguageCfg.Value = "German";
            try
            {
                TestGame.Menu();
                Assert.Contains("]  BILD UND TON  (", Localizer.GetSinglePhrase("UCPP_GRP_0"));
            }
            finally { MC_CombatHooks.LanguageCfg.Value = was; File.Delete(german); }
        }
    }
}
