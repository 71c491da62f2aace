/*
 * Drives the plug-in through a started game and the main menu, and checks what it adds: Harmony
 * hooks on HealthHandler, one menu button, logging of hits and kills in battle, and battle
 * hotkeys. Each test begins with TestGame.Start or TestGame.Menu and then reads shared static
 * state such as MC_BattleLog and MC_CombatHooks, so anything a test changes is put back in a
 * finally block.
 */
using System.Linq;
using HarmonyLib;
using Landfall.TABS;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

namespace GarneNo.Tests
{
    public class MenuAndBattleTests
    {
        [Fact]
        public void StartInstallsTheDamageHooks()
        {
            TestGame.Start();
            var takeDamage = AccessTools.Method(typeof(HealthHandler), "TakeDamage");
            var patches = Harmony.GetPatchInfo(takeDamage);
            // The battle Harmony id must own both a prefix and a postfix on TakeDamage, while Die
            // only has to be patched.
            Assert.Contains(patches.Prefixes, p => p.owner == "garneno.unitcreator.battle");
            Assert.Contains(patches.Postfixes, p => p.owner == "garneno.unitcreator.battle");
            Assert.NotNull(Harmony.GetPatchInfo(AccessTools.Method(typeof(HealthHandler), "Die")));
        }

        [Fact]
        public void MenuLoadReadsTheSavesOnceAndAddsOneButtonBesideQuitThatOpensTheCreator()
        {
            TestGame.Menu();
            var db = LandfallUnitDatabase.GetDatabase();
            int units = db.UnitList.Count();
            Assert.Contains(db.UnitList.Cast<UnitBlueprint>(), u => u.Entity.Name == TestGame.SavedUnit);

            // A second menu load must leave the unit count unchanged, which shows the saves are
            // read only on the first load.
            TestGame.Menu();
            Assert.Equal(units, db.UnitList.Count());
            var quit = GameObject.Find("Quit");
            var buttons = Enumerable.Range(0, quit.transform.parent.childCount).Select(i => quit.transform.parent.GetChild(i).gameObject).ToList();
            var mod = Assert.Single(buttons, b => b.name == "MCUCButton");
            // The mod button must sit directly before Quit among its siblings: Quit at index 4
            // puts it at index 3.
            Assert.Equal(buttons.IndexOf(quit) - 1, buttons.IndexOf(mod));
            Assert.Equal(Color.red, mod.GetComponentInChildren<TMPro.TextMeshProUGUI>().color);

            string requested = null;
            // The "MCUC" builder records the scene request instead of building the scene. The
            // finally removes it and turns detailed logging back off, so later tests see the usual
            // state.
            StandIn.SceneBuilders["MCUC"] = () => requested = "MCUC";
            // Detailed logging is needed for the load-timing line checked below.
            MC_CombatHooks.DetailedLog.Value = true;
            try { mod.GetComponent<Button>().onClick.Invoke(); }
            finally { StandIn.SceneBuilders.Remove("MCUC"); MC_CombatHooks.DetailedLog.Value = false; }
            Assert.Equal("MCUC", requested);
            // The load timing hears the button press and the editor scene's start.
            Assert.Contains(TestGame.Log, l => l.Contains("UC++ scene loaded") && l.Contains("after the UC++ button"));
        }

        [Fact]
        public void DamageThroughTheGameIsLoggedAndADeathCountsAsAKill()
        {
            TestGame.Menu();
            var units = GameStandIn.StartBattle(new[] { GameSeed.Unit("Squire") }, new[] { GameSeed.Unit("Farmer") }, 50f);
            StandIn.Frame();
            Unit attacker = units[0], target = units[1];
            // Reset clears earlier rows, so after the hit exactly one row exists, for this
            // attacker.
            MC_BattleLog.Reset();

            target.data.healthHandler.TakeDamage(10f, Vector3.forward, attacker);
            var row = Assert.Single(MC_BattleLog.Rows.Values);
            Assert.Equal(1, row.hits);
            Assert.True(row.damage > 0f);
            Assert.True(target.data.health < target.data.maxHealth);

            // Ten times max health always kills. The row fetched above is checked again, so the
            // kill must be counted on that same record.
            target.data.healthHandler.TakeDamage(target.data.maxHealth * 10f, Vector3.forward, attacker);
            Assert.True(target.data.Dead);
            Assert.Equal(1, row.kills);
        }

        [Fact]
        public void BattleHotkeysToggleTheLogNumbersAndTeamBars()
        {
            TestGame.Menu();
            GameStandIn.StartBattle(new[] { GameSeed.Unit("Farmer") }, new[] { GameSeed.Unit("Farmer") });
            StandIn.Frame();
            bool log = MC_BattleLog.Visible, numbers = MC_CombatHooks.DamageNumbers.Value, bars = MC_CombatHooks.TeamHud.Value;
            // F8, F9 and F10 each flip one switch: the log, damage numbers and team bars. Each key
            // is pressed for one frame and released before the next.
            foreach (var key in new[] { KeyCode.F8, KeyCode.F9, KeyCode.F10 })
            {
                StandIn.PressKey(key);
                StandIn.Frame();
                StandIn.ReleaseKey(key);
            }
            Assert.Equal(!log, MC_BattleLog.Visible);
            Assert.Equal(!numbers, MC_CombatHooks.DamageNumbers.Value);
            Assert.Equal(!bars, MC_CombatHooks.TeamHud.Value);
        }
    }
}
