/*
 * Runs small battles of an archer or a squire against game units to check that every projectile
 * behaviour, melee kit entry and preset works, and that single effects give exact numbers.
 * Shootout and Duel build the battle and fit the weapon, Hit forces a projectile onto a unit, and
 * Caught picks the plug-in's caught exceptions out of TestGame.Log. The sweep tests feed each
 * entry through the save lines Collect writes before applying it, so the saved form is checked
 * too. They gather every failure into one list, so a run names all broken entries at once.
 */
using System.Collections.Generic;
using System.Linq;
using Landfall.TABS;
using UnityEngine;
using Xunit;

namespace GarneNo.Tests
{
    public class ProjectileAndMeleeTests
    {
        /// <summary>A battle of one archer against the given unit, the archer's bow firing a fresh copy of the Arrow with the given behaviour lines.</summary>
        static List<Unit> Shootout(string target, params string[] lines)
        {
            TestGame.Menu();
            var units = GameStandIn.StartBattle(new[] { GameSeed.Unit("Archer") }, new[] { GameSeed.Unit(target) }, 2.5f);
            var shot = CombatPrefabs.Projectile("Shot", 60f, 40f);
            MC_ProjectileBehaviours.Apply(shot, lines);
            ((RangeWeapon)units[0].data.weaponHandler.rightWeapon).ObjectToSpawn = shot;
            return units;
        }

        /// <summary>The projectile hits the unit: the game's ProjectileHit gets a ray that crosses its head.</summary>
        static void Hit(ProjectileHit ph, Unit target)
        {
            // Casts from two units above the head straight down for three units, so the ray
            // crosses the head from above. The assert fails if nothing is struck.
            Assert.True(Physics.Raycast(target.data.head.position + Vector3.up * 2f, Vector3.down, out RaycastHit rh, 3f));
            ph.Hit(rh);
        }

        /// <summary>An exception the plug-in caught and logged as a warning: in a behaviour, a kit or a saved line.</summary>
        static bool Caught(string line) => line.StartsWith("UC++ : MC_") || line.StartsWith("UC++ : melee") || line.StartsWith("UC++ : bad");

        [Fact]
        public void EveryProjectileBehaviourAndPresetFliesAndHitsWithoutAnException()
        {
            TestGame.Menu();
            // Each Collect line is tab-separated with the behaviour key in the second field, and
            // the probe object lists every behaviour.
            var entries = MC_ProjectileBehaviours.Collect(new GameObject("probe")).Select(l => l.Split('\t')[1]).ToList();
            // The count pins the behaviour list, so adding or removing a behaviour means changing
            // this number.
            Assert.Equal(189, entries.Count);
            // Presets join as "preset 0", "preset 1" and so on. Substring(7) below drops the
            // "preset " prefix to get the index back.
            entries.AddRange(Enumerable.Range(0, MC_ProjectilePresets.All.Count).Select(i => "preset " + i));
            var failed = new List<string>();
            foreach (var entry in entries)
            {
                // Taking the error and log counts here means only the messages that appear during
                // this entry are blamed on it.
                int errors = TestGame.Errors.Count, log = TestGame.Log.Count;
                // A behaviour goes in as the lines a save holds: every field, written by Collect.
                var saved = CombatPrefabs.Projectile("Saved");
                if (!entry.StartsWith("preset")) MC_ProjectileBehaviours.EnableWith(saved, entry, new string[0]);
                var units = Shootout("Knight", MC_ProjectileBehaviours.Collect(saved));
                var shot = ((RangeWeapon)units[0].data.weaponHandler.rightWeapon).ObjectToSpawn;
                // Presets are applied to the live shot rather than going through saved lines.
                if (entry.StartsWith("preset")) MC_ProjectileBehaviours.ApplyPreset(shot, int.Parse(entry.Substring(7)));
                if (MC_ProjectileBehaviours.EnabledLabels(shot).Count == 0) failed.Add(entry + ": not applied");
                StandIn.Frame();
                // Besides the shots the archer fires, one of the same bow surely hits the unit.
                var ph = ((RangeWeapon)units[0].data.weaponHandler.rightWeapon).SpawnProjectile(units[1].data.mainRig.position).GetComponent<ProjectileHit>();
                bool hitUnit = false;
                ph.HitUnit += (p, u) => hitUnit |= u == units[1];
                Hit(ph, units[1]);
                // Eighty frames let the behaviour's delayed effects run and raise any errors.
                StandIn.Frames(80);
                if (!hitUnit) failed.Add(entry + ": no unit hit");
                failed.AddRange(TestGame.Errors.Skip(errors).Concat(TestGame.Log.Skip(log).Where(Caught)).Select(e => entry + ": " + e));
            }
            Assert.Empty(failed);
        }

        /// <summary>A battle of a squire against the given unit, the squire's sword wearing the melee kit lines.</summary>
        static List<Unit> Duel(string target, params string[] lines)
        {
            TestGame.Menu();
            var units = GameStandIn.StartBattle(new[] { GameSeed.Unit("Squire") }, new[] { GameSeed.Unit(target) }, 1.5f);
            MC_MeleeKit.Apply(units[0].data.weaponHandler.rightWeapon.gameObject, lines);
            return units;
        }

        [Fact]
        public void EveryMeleeKitEntryAndPresetSwingsAndHitsWithoutAnException()
        {
            TestGame.Menu();
            // Defs is private and static, so it is read by reflection. Its count of 69 pins the
            // kit list the same way 189 does for projectiles.
            var defs = (List<MC_MeleeKit.BDef>)typeof(MC_MeleeKit).GetField("Defs", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).GetValue(null);
            var entries = defs.Select(d => d.Key).ToList();
            Assert.Equal(69, entries.Count);
            entries.AddRange(Enumerable.Range(0, MC_MeleePresets.All.Count).Select(i => "preset " + i));
            var failed = new List<string>();
            foreach (var entry in entries)
            {
                int errors = TestGame.Errors.Count, log = TestGame.Log.Count;
                // A kit entry goes in as the MELEEKIT lines a save holds: every field, written by Collect.
                var saved = CombatPrefabs.MeleeWeapon("Saved");
                if (!entry.StartsWith("preset")) MC_MeleeKit.Apply(saved, new[] { "on\t" + entry });
                var units = Duel("Knight", MC_MeleeKit.Collect(saved));
                var sword = units[0].data.weaponHandler.rightWeapon;
                if (entry.StartsWith("preset")) MC_MeleeKit.ApplyPreset(sword.gameObject, int.Parse(entry.Substring(7)));
                if (MC_MeleeKit.EnabledLabels(sword.gameObject).Count == 0) failed.Add(entry + ": not applied");
                StandIn.Frames(120);
                var rt = sword.GetComponent<MC_MeleeRuntime>();
                // The entry fails if it has no MC_MeleeRuntime, or if the runtime counted no swing
                // or no hit in 120 frames.
                if (rt == null || rt.swings == 0 || rt.hits == 0) failed.Add(entry + ": no swing and hit");
                failed.AddRange(TestGame.Errors.Skip(errors).Concat(TestGame.Log.Skip(log).Where(Caught)).Select(e => entry + ": " + e));
            }
            Assert.Empty(failed);
        }

        [Fact]
        public void BurnArrowKeepsHurtingTheTargetAfterTheHit()
        {
            var units = Shootout("Knight", "on\tburn\t1", "set\tburn\tdamagePerSecond\t20", "set\tburn\tduration\t3");
            StandIn.Frames(20);
            float afterHit = units[1].data.health;
            Assert.True(afterHit < units[1].data.maxHealth);
            // Turning the bow off stops new arrows, so from here on only the running burn lowers
            // health.
            units[0].data.weaponHandler.rightWeapon.enabled = false;
            StandIn.Frames(60);
            // The 15 to 25 window brackets 20, one second of the burn's damagePerSecond, over
            // these 60 frames.
            Assert.InRange(afterHit - units[1].data.health, 15f, 25f);
        }

        [Fact]
        public void FreezeArrowStopsTheTargetAndTheFreezeEnds()
        {
            var units = Shootout("Knight", "on\tfreeze\t1", "set\tfreeze\tduration\t1");
            var move = units[1].GetComponent<MovementHandler>();
            StandIn.Frames(20);
            // Below 0.1 the frozen unit barely moves. After the 1 second freeze the multiplier
            // must be back to 1 to three places and the status runner removed.
            Assert.True(move.multiplier < 0.1f);
            units[0].data.weaponHandler.rightWeapon.enabled = false;
            StandIn.Frames(90);
            Assert.Equal(1f, move.multiplier, 3);
            Assert.Null(units[1].GetComponent<MC_StatusRunner>());
        }

        [Fact]
        public void HealingArrowHealsAnAlly()
        {
            TestGame.Menu();
            var units = GameStandIn.StartBattle(new[] { GameSeed.Unit("Archer"), GameSeed.Unit("Squire") }, new[] { GameSeed.Unit("Knight") }, 20f);
            Unit archer = units[0], ally = units[1];
            var shot = CombatPrefabs.Projectile("Shot", 60f, 40f);
            MC_ProjectileBehaviours.EnableWith(shot, "healarrow", new[] { "heal=30" });
            var bow = (RangeWeapon)archer.data.weaponHandler.rightWeapon;
            bow.ObjectToSpawn = shot;
            StandIn.Frame();
            // The ally takes 50 damage first so the heal has room to work. The arrow's heal=30
            // must then land in full on top of the hurt value.
            ally.data.healthHandler.TakeDamage(50f, Vector3.forward, units[2]);
            float hurt = ally.data.health;
            Hit(bow.SpawnProjectile(ally.data.mainRig.position).GetComponent<ProjectileHit>(), ally);
            StandIn.Frame();
            Assert.Equal(hurt + 30f, ally.data.health, 2);
        }

        [Fact]
        public void RaiseArrowRevivesItsKillOnTheShootersTeam()
        {
            var units = Shootout("Farmer", "on\traise\t1", "set\traise\tdelay\t0.2");
            ((RangeWeapon)units[0].data.weaponHandler.rightWeapon).ObjectToSpawn.GetComponent<ProjectileHit>().damage = 500f;
            StandIn.Frames(15);
            Assert.True(units[1].data.Dead);
            StandIn.Frames(30);
            Assert.False(units[1].data.Dead);
            // The unit comes back on Team.Red, the side of the archer, who was given first to
            // StartBattle.
            Assert.Equal(Team.Red, units[1].Team);
        }

        [Fact]
        public void SplitArrowBecomesSeveralProjectiles()
        {
            var units = Shootout("Knight", "on\tsplit\t1", "set\tsplit\tdelay\t0.02", "set\tsplit\tcount\t4");
            StandIn.Frames(3);
            var live = Object.FindObjectsOfType<ProjectileHit>();
            // Four live ProjectileHits mean the first arrow split into its count of 4 pieces and
            // is itself gone.
            Assert.Equal(4, live.Length);
        }

        /// <summary>
        /// Returns the health the knight loses in 40 frames to the squire's sword wearing the given
        /// kit. The knight's own weapon is off, so it never trades blows.
        /// </summary>
        static float FirstHit(params string[] kit)
        {
            var units = Duel("Knight", kit);
            units[1].data.weaponHandler.rightWeapon.enabled = false;
            float before = units[1].data.health;
            StandIn.Frames(40);
            return before - units[1].data.health;
        }

        [Fact]
        public void CritKitMultipliesTheSwordsHit()
        {
            // Without a kit the sword deals 100. With crit chance 100 every hit crits, so
            // multiplier 3 gives 100 × 3 = 300.
            Assert.Equal(100f, FirstHit(), 2);
            Assert.Equal(300f, FirstHit("on\tcrit", "set\tcrit\tchance\t100", "set\tcrit\tmultiplier\t3"), 2);
        }

        [Fact]
        public void ComboKitHitsHarderWithEachSwingOfTheChain()
        {
            // With 3 steps at 50 per step, the chain's hits are 100, 100 + 50 = 150 and 100 + 2 ×
            // 50 = 200.
            var units = Duel("Knight", "on\tcombo", "set\tcombo\tsteps\t3", "set\tcombo\tdamagePerStep\t50");
            units[1].data.weaponHandler.rightWeapon.enabled = false;
            // Raising health to 5000 keeps the knight alive for the whole chain.
            units[1].data.health = units[1].data.maxHealth = 5000f;
            var dealt = new List<float>();
            float last = 5000f;
            // Records each frame's health drop until three hits are seen, and gives up after 200
            // frames.
            for (int i = 0; i < 200 && dealt.Count < 3; i++)
            {
                StandIn.Frame();
                if (units[1].data.health < last) { dealt.Add(last - units[1].data.health); last = units[1].data.health; }
            }
            Assert.Equal(new[] { 100f, 150f, 200f }, dealt);
        }

        [Fact]
        public void ChainKitJumpsHurtTheNextUnitsUnderTheDefaultContactRule()
        {
            TestGame.Menu();
            // The chain damage below is measured under the default NeedContact rule.
            Assert.True(MC_MeleeRuntime.NeedContact);
            var knight = GameSeed.Unit("Knight");
            var units = GameStandIn.StartBattle(new[] { GameSeed.Unit("Squire") }, new[] { knight, knight, knight }, 1.5f);
            MC_MeleeKit.Apply(units[0].data.weaponHandler.rightWeapon.gameObject, new[] { "on\tchain", "set\tchain\tjumps\t2" });
            var knights = units.Skip(1).ToList();
            foreach (var k in knights) k.data.weaponHandler.rightWeapon.enabled = false;
            StandIn.Frames(40);
            // The first knight takes the full 100, and each of the two jumps lands 50 on another
            // knight. Sorting keeps the check from depending on which knight was struck first.
            Assert.Equal(new[] { 100f, 50f, 50f }, knights.Select(k => k.data.maxHealth - k.data.health).OrderByDescending(x => x));
        }

        [Fact]
        public void DeadUnitsLeaveTheBattlesMapsAFewSecondsAfterTheBattle()
        {
            var units = Duel("Knight", "on\tparry");
            StandIn.Frames(5);
            // byHolder is private and static. The parry kit adds the squire's DataHandler to it.
            var map = (Dictionary<DataHandler, MC_MeleeParry>)typeof(MC_MeleeParry).GetField("byHolder", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).GetValue(null);
            Assert.Contains(units[0].data, map.Keys);
            TABSSceneManager.LoadMainMenu();
            // 70 frames of 0.1 seconds run 7 seconds after leaving the battle.
            StandIn.Frames(70, 0.1f);
            // DataHandler is a Unity component, so a destroyed one compares equal to null, and no
            // such key may remain.
            Assert.DoesNotContain(map.Keys, k => k == null);
        }

        [Fact]
        public void BlockKitCutsTheEnemysHit()
        {
            // Block fires every time at chance 100 and cuts 80 percent. The squire's own sword is
            // off, so only the knight strikes.
            var units = Duel("Knight", "on\tblock", "set\tblock\tchance\t100", "set\tblock\treductionPercent\t80");
            units[0].data.weaponHandler.rightWeapon.enabled = false;
            StandIn.Frames(40);
            // Exactly 20 lost means the knight's one hit landed at a fifth of its strength.
            Assert.Equal(units[0].data.maxHealth - 20f, units[0].data.health, 2);
        }
    }
}
