using System.Linq;
using Landfall.TABS;
using UnityEngine;
using Xunit;

namespace GarneNo.Tests
{
    public class BattleComponentTests
    {
        static int ids = 9000;

        // A copy of a built-in blueprint under its own name, so settings stored on it stay with the test.
        static UnitBlueprint Copy(string of, string name)
        {
            var bp = Object.Instantiate(GameSeed.Unit(of));
            bp.name = name;
            bp.Entity = new DatabaseEntity(new DatabaseID(0, ids++), name);
            return bp;
        }

        static System.Collections.Generic.List<Unit> Battle(UnitBlueprint red, UnitBlueprint blue, float gap = 10f)
        {
            TestGame.Menu();
            var units = GameStandIn.StartBattle(new[] { red }, new[] { blue }, gap);
            StandIn.Frame();
            return units;
        }

        [Fact]
        public void Probe()
        {
            TestGame.Menu();
            var units = Battle(GameSeed.Unit("Squire"), GameSeed.Unit("Farmer"));
            var d = units[1].data;
            MC_StatusRunner.Apply(d, MC_StatusRunner.Kind.Freeze, 0.5f, 0f, Vector3.zero, Color.cyan);
            StandIn.Frame();
            Assert.NotNull(units[1].GetComponent<MC_StatusRunner>());
            StandIn.Frames(40);
            Assert.Null(units[1].GetComponent<MC_StatusRunner>());
        }

        [Fact]
        public void ProbeBuff()
        {
            TestGame.Menu();
            var units = Battle(GameSeed.Unit("Squire"), GameSeed.Unit("Farmer"));
            var u = units[1];
            var mh = u.GetComponent<MovementHandler>();
            MC_TimedBuff.For(u.data).Set("test_haste", 1.5f, 0.25f, 0f, 0.3f);
            StandIn.Frame();
            System.Console.WriteLine("BUFF " + mh.multiplier + " " + u.attackSpeedMultiplier);
            StandIn.Frames(30);
            System.Console.WriteLine("BUFF after " + mh.multiplier + " " + u.attackSpeedMultiplier);
        }

        [Fact]
        public void ProbeTier()
        {
            TestGame.Menu();
            var goku = Copy("Squire", "Goku");
            var plain = GameSeed.Unit("Farmer");
            System.Console.WriteLine("COST before " + goku.GetUnitCost());
            bool was = MC_FrameCfg.Tiers.Value;
            MC_FrameCfg.Tiers.Value = true;
            try
            {
                System.Console.WriteLine("COST after " + goku.GetUnitCost() + " plain " + plain.GetUnitCost());
                var units = Battle(goku, plain);
                float h = units[1].data.health;
                units[1].data.healthHandler.TakeDamage(10f, Vector3.forward, units[0]);
                System.Console.WriteLine("TIER dmg " + (h - units[1].data.health));
            }
            finally { MC_FrameCfg.Tiers.Value = was; }
        }

        [Fact]
        public void ProbeScan()
        {
            TestGame.Menu();
            var bp = Copy("Squire", "Looker");
            MC_UnitPowerStore.Set(bp, "looks.enabled", true);
            MC_UnitPowerStore.Set(bp, "looks.deathLook", 5);
            MC_UnitPowerStore.Set(bp, "mvspeed.enabled", true);
            MC_UnitPowerStore.Set(bp, "body.enabled", true);
            var units = Battle(bp, GameSeed.Unit("Farmer"));
            StandIn.Frames(20);
            typeof(MC_UnitPowerStore).GetField("nextScan", System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.NonPublic).SetValue(null, 0f); MC_UnitPowerStore.Tick();
            var u = units[0];
            System.Console.WriteLine("SCAN mv " + (u.GetComponent<MC_UnitMovement>() != null) + " looks " + (u.GetComponent<MC_UnitLooks>() != null));
            System.Console.WriteLine("BODY " + (MC_BodyDamage.For(u) != null) + " ls " + MC_UnitPowerStore.B(bp, "body.lastStand") + " bp " + (u.unitBlueprint == bp) + " h " + u.data.health + " dead " + u.data.Dead);
            u.data.healthHandler.TakeDamage(10000f, Vector3.forward, units[1]);
            System.Console.WriteLine("LASTSTAND dead " + u.data.Dead + " health " + u.data.health);
            StandIn.Frames(400);
            u.data.healthHandler.TakeDamage(10000f, Vector3.forward, units[1]);
            StandIn.Frames(3);
            foreach (var r in u.GetComponentsInChildren<Renderer>()) if (r.enabled) System.Console.WriteLine("ON " + r.name + " " + r.GetType());
            System.Console.WriteLine("DEATH dead " + u.data.Dead + " renderers on " + u.GetComponentsInChildren<Renderer>().Count(r => r.enabled));
        }

        [Fact]
        public void ProbeWindup()
        {
            TestGame.Menu();
            var units = Battle(GameSeed.Unit("Halberdier"), GameSeed.Unit("Farmer"), 1f);
            var u = units[0];
            StandIn.Frames(5);
            System.Console.WriteLine("WIND dist " + u.data.distanceToTarget + " target " + (u.data.targetData != null) + " hasControl " + u.data.input.hasControl + " muscle " + u.data.muscleControl);
            float h = units[1].data.health;
            StandIn.Frames(120);
            System.Console.WriteLine("WIND dmg " + (h - units[1].data.health));
        }

        [Fact]
        public void ProbeBattleEnd()
        {
            TestGame.Menu();
            var units = Battle(GameSeed.Unit("Squire"), GameSeed.Unit("Farmer"));
            int ended = 0;
            System.Action a = () => ended++;
            MC_Hooks.BattleEnded += a;
            try
            {
                StandIn.Frames(3);
                units[1].data.healthHandler.TakeDamage(10000f, Vector3.forward, units[0]);
                StandIn.Frames(3);
                System.Console.WriteLine("END after kill " + ended);
                TABSSceneManager.LoadMainMenu();
                StandIn.Frames(3);
                System.Console.WriteLine("END after menu " + ended);
            }
            finally { MC_Hooks.BattleEnded -= a; }
        }
    }
}