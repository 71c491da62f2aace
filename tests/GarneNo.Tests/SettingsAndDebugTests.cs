using System.IO;
using System.Linq;
using BepInEx;
using UnityEngine;
using Xunit;

namespace GarneNo.Tests
{
    public class SettingsAndDebugTests
    {
        static string Read(string path)
        {
            using (var s = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete))
            using (var r = new StreamReader(s)) return r.ReadToEnd();
        }

        static string Settings() => Read(Path.Combine(Paths.ConfigPath, MC_Cfg.FileName));

        static MenuSettingsButton Row(string name) =>
            Object.FindObjectsOfType<MenuSettingsButton>().FirstOrDefault(b => b.settingsInstance.settingName == name);

        /// <summary>Opens the UC++ tab of the main menu's settings, and the group of rows named.</summary>
        static void OpenTab(string group)
        {
            TestGame.Menu();
            GameObject.Find("UCPP_Tab").GetComponent<UnityEngine.UI.Toggle>().isOn = true;
            StandIn.Frame();
            Row(group)?.SetValue(1);
            StandIn.Frame();
        }

        [Fact]
        public void SettingsTabRowsWriteTheSettingsFile()
        {
            OpenTab("Visuals and sound");
            bool was = MC_CombatHooks.DamageNumbers.Value;
            Row("Damage numbers").SetValue(was ? 0 : 1);
            Assert.Equal(!was, MC_CombatHooks.DamageNumbers.Value);
            Assert.Contains("DamageNumbers = " + (!was).ToString().ToLowerInvariant(), Settings());
            Row("Damage numbers").SetValue(was ? 1 : 0);
        }
    }
}
