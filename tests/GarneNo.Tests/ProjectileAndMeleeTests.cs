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

        /// <summary>Every projectile still in flight hits the unit: the game's ProjectileHit gets a ray that crosses its head.</summary>
        static void HitAll(Unit target)
        {
            var head = target.data.head.position;
            foreach (var ph in Object.FindObjectsOfType<ProjectileHit>())
                if (!ph.done && Physics.Raycast(head + Vector3.up * 2f, Vector3.down, out RaycastHit rh, 3f)) ph.Hit(rh);
        }

        [Fact]
        public void EveryProjectileBehaviourFliesAndHitsWithoutAnException()
        {
            TestGame.Menu();
            var keys = MC_ProjectileBehaviours.Collect(new GameObject("probe")).Select(l => l.Split('\t')[1]).ToList();
            var failed = new List<string>();
            foreach (var key in keys)
            {
                int errors = TestGame.Errors.Count, log = TestGame.Log.Count;
                var units = Shootout("Knight", "on\t" + key + "\t1");
                StandIn.Frames(20);
                var live = Object.FindObjectsOfType<ProjectileHit>();
                System.Console.WriteLine("[" + key + "] live=" + live.Length + " notdone=" + live.Count(p => !p.done) + " hp=" + units[1].data.health + " archerhp=" + units[0].data.health);
                HitAll(units[1]);
                StandIn.Frames(60);
                foreach (var l in TestGame.Log.Skip(log)) System.Console.WriteLine("[" + key + "] " + l);
                failed.AddRange(TestGame.Errors.Skip(errors).Select(e => key + ": " + e));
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
        public void EveryMeleeKitEntrySwingsAndHitsWithoutAnException()
        {
            TestGame.Menu();
            var keys = ((IEnumerable<MC_MeleeKit.BDef>)typeof(MC_MeleeKit).GetField("Defs", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).GetValue(null)).Select(d => d.Key).ToList();
            Assert.Equal(69, keys.Count);
            var failed = new List<string>();
            foreach (var key in keys)
            {
                int errors = TestGame.Errors.Count, log = TestGame.Log.Count;
                var units = Duel("Knight", "on\t" + key);
                var rt = units[0].data.weaponHandler.rightWeapon.GetComponentInChildren<MC_MeleeRuntime>();
                StandIn.Frames(120);
                rt = units[0].data.weaponHandler.rightWeapon != null ? units[0].data.weaponHandler.rightWeapon.GetComponentInChildren<MC_MeleeRuntime>() : null;
                System.Console.WriteLine("[" + key + "] rt=" + (rt != null) + " swings=" + rt?.swings + " hits=" + rt?.hits + " hp=" + units[1].data.health + " own=" + units[0].data.health);
                foreach (var l in TestGame.Log.Skip(log)) System.Console.WriteLine("[" + key + "] " + l);
                failed.AddRange(TestGame.Errors.Skip(errors).Select(e => key + ": " + e));
            }
            Assert.Empty(failed);
        }
    }
}
