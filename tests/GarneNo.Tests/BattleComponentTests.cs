/*
 * Exercises battle-time components in a running game. Each test returns to the menu with
 * TestGame.Menu, starts a one-on-one battle through Battle, advances frames with StandIn, and then
 * asserts on unit data such as the movement multiplier, health and attached components. Copy makes
 * separate blueprints with fresh IDs, so power settings stored on a test's blueprint do not reach
 * the built-in units other tests use. Arg supplies stock arguments so the effect libraries' public
 * static methods can be invoked by reflection.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Landfall.TABS;
using UnityEngine;
using Xunit;

namespace GarneNo.Tests
{
    public class BattleComponentTests
    {
        /// <summary>
        /// Supplies the second part of each copy's DatabaseID. It only grows and is shared by all
        /// tests, so copies made in one run never share an ID: the first gets 9000, the next 9001.
        /// </summary>
        static int ids = 9000;

        // A copy of a built-in blueprint under its own name, so what is stored on it stays with the test.
        static UnitBlueprint Copy(string of, string name)
        {
            // Instantiating a clone keeps anything stored on the copy, such as MC_UnitPowerStore
            // keys, away from the blueprint GameSeed hands to other tests.
            var bp = Object.Instantiate(GameSeed.Unit(of));
            bp.name = name;
            // A new entity, so the database does not take the copy for the blueprint it was cloned
            // from.
            bp.Entity = new DatabaseEntity(new DatabaseID(0, ids++), name);
            return bp;
        }

        /// <summary>
        /// The tests read units[0] as the red unit and units[1] as the blue one. They pass a gap of
        /// 30 when the units must not reach each other during the checked frames, and 1 when a
        /// melee hit has to land.
        /// </summary>
        static List<Unit> Battle(UnitBlueprint red, UnitBlueprint blue, float gap)
        {
            var units = GameStandIn.StartBattle(new[] { red }, new[] { blue }, gap);
            // One frame runs before the caller inspects anything, so the units' start-up has
            // happened.
            StandIn.Frame();
            return units;
        }

        [Fact]
        public void FreezeHoldsTheUnitThenEndsOnTimeOrOnDeath()
        {
            TestGame.Menu();
            var units = Battle(GameSeed.Unit("Squire"), GameSeed.Unit("Farmer"), 30f);
            // Both units are frozen for 0.4, so one freeze can be ended by death and the other by
            // time.
            foreach (var u in units) MC_StatusRunner.Apply(u.data, MC_StatusRunner.Kind.Freeze, 0.4f, 0f, Vector3.zero, Color.cyan);
            StandIn.Frame();
            var move = units[0].GetComponent<MovementHandler>();
            // The assertion expects a frozen unit to be held at a 0.02 movement multiplier,
            // compared to three decimals.
            Assert.Equal(0.02f, move.multiplier, 3);
            Assert.Contains(units[0].GetComponent<MC_TimedBuff>().ActiveList(), s => s.Key == "mc_freeze");
            // Killing the blue unit has to remove its runner at once, while the living red unit
            // keeps its own; this shows death ends the effect on its own.
            units[1].data.healthHandler.TakeDamage(1000f, Vector3.forward, units[0]);
            StandIn.Frame();
            Assert.Null(units[1].GetComponent<MC_StatusRunner>());
            Assert.NotNull(units[0].GetComponent<MC_StatusRunner>());
            // After 30 more frames the 0.4 freeze is expected to have run out, with the runner
            // gone and movement back at 1.
            StandIn.Frames(30);
            Assert.Null(units[0].GetComponent<MC_StatusRunner>());
            Assert.Equal(1f, move.multiplier, 3);
        }

        [Fact]
        public void TimedBuffSpeedsUpAndShieldsTheUnitUntilItExpires()
        {
            TestGame.Menu();
            var u = Battle(GameSeed.Unit("Squire"), GameSeed.Unit("Farmer"), 30f)[1];
            var move = u.GetComponent<MovementHandler>();
            // The assertions read these arguments as a 1.5 movement multiplier and attack speed
            // raised by 0.25 to 1.25. The two 0.5 values cover incoming damage being halved (20
            // taken becomes 10) and a lifetime that 40 frames outlast.
            MC_TimedBuff.For(u.data).Set("test_haste", 1.5f, 0.25f, 0.5f, 0.5f);
            StandIn.Frame();
            float h = u.data.health;
            u.data.healthHandler.TakeDamage(20f, Vector3.forward, null);
            StandIn.Frame();
            // One tuple compares all three buffed values, so a failure shows them together.
            Assert.Equal((1.5f, 1.25f, h - 10f), (move.multiplier, u.attackSpeedMultiplier, u.data.health));
            StandIn.Frames(40);
            Assert.Equal((1f, 1f), (move.multiplier, u.attackSpeedMultiplier));
        }

        [Fact]
        public void TierMultipliesCostAndTheDamageItDeals()
        {
            TestGame.Menu();
            var goku = Copy("Squire", "Goku");   // tier 4 in the name table: factor 3^2
            uint cost = goku.GetUnitCost();
            // Tiers is a global setting, so it is saved here and restored in finally; other tests
            // then see the value they started with.
            bool was = MC_FrameCfg.Tiers.Value;
            MC_FrameCfg.Tiers.Value = true;
            try
            {
                // The tier factor applies to cost: a base of 100 would read 900.
                Assert.Equal(cost * 9, goku.GetUnitCost());
                var units = Battle(goku, GameSeed.Unit("Farmer"), 30f);
                float h = units[1].data.health;
                units[1].data.healthHandler.TakeDamage(10f, Vector3.forward, units[0]);
                // A hit of 10 from the tiered unit is expected to take 30, so dealt damage is
                // scaled by 3 and not by the cost factor of 9.
                Assert.Equal(30f, h - units[1].data.health, 3);
            }
            finally { MC_FrameCfg.Tiers.Value = was; }
        }

        [Fact]
        public void ScanAttachesMovementAndLooksToTheUnitsWhoseBlueprintWantsThem()
        {
            TestGame.Menu();
            var bp = Copy("Squire", "Looker");
            // The keys are set only on the copy. The Farmer has none, which is why it must get no
            // MC_UnitLooks.
            MC_UnitPowerStore.Set(bp, "looks.enabled", true);
            MC_UnitPowerStore.Set(bp, "mvspeed.enabled", true);
            var units = Battle(bp, GameSeed.Unit("Farmer"), 30f);
            // The components are expected to come from a scan that runs after spawn, so 40 frames
            // pass before checking.
            StandIn.Frames(40);
            Assert.NotNull(units[0].GetComponent<MC_UnitMovement>());
            Assert.NotNull(units[0].GetComponent<MC_UnitLooks>());
            Assert.Null(units[1].GetComponent<MC_UnitLooks>());
        }

        [Fact]
        public void HeavyWeaponWindsUpBeforeItsAttackLands()
        {
            TestGame.Menu();
            var units = Battle(GameSeed.Unit("Halberdier"), GameSeed.Unit("Farmer"), 1f);
            var target = units[1].data;
            // The AI attacked in the first frame: the wind-up holds the swing back.
            Assert.Equal(target.maxHealth, target.health);
            // A weapon that is not yet on cooldown has not spent its attack, even though the AI
            // has already started it.
            Assert.False(units[0].data.weaponHandler.rightWeapon.IsOnCooldown());
            StandIn.Frames(40);
            Assert.True(target.health < target.maxHealth);
        }

        [Fact]
        public void TeacherParryAnswersTheSwingAndAbsorbsItsHit()
        {
            TestGame.Menu();
            var units = Battle(GameSeed.Unit("Squire"), GameSeed.Unit("Knight"), 1f);
            var d = units[1].data;
            Unit landed = null;
            // Opens a parry window of 2 on the blue Knight. The callback records whichever unit's
            // swing the parry answers, so the assertions can check it was the Squire and that no
            // health was lost.
            MC_TeacherParry.Open(d, 2f, a => landed = a);
            StandIn.Frames(30);
            Assert.Same(units[0], landed);
            Assert.Equal(d.maxHealth, d.health);
        }

        [Fact]
        public void LastStandHoldsOffOneKillingBlowAndTheDeathLookHidesTheBody()
        {
            TestGame.Menu();
            var bp = Copy("Squire", "Stander");
            MC_UnitPowerStore.Set(bp, "body.enabled", true);     // last stand is on by default
            MC_UnitPowerStore.Set(bp, "looks.enabled", true);
            MC_UnitPowerStore.Set(bp, "looks.deathLook", 5);     // vaporise
            var units = Battle(bp, GameSeed.Unit("Farmer"), 30f);
            var d = units[0].data;
            d.healthHandler.TakeDamage(10000f, Vector3.forward, units[1]);
            // The first overwhelming hit must leave the unit alive at exactly 1 health; the second
            // must kill it.
            Assert.Equal((false, 1f), (d.Dead, d.health));
            d.healthHandler.TakeDamage(10000f, Vector3.forward, units[1]);
            StandIn.Frame();
            Assert.True(d.Dead);
            // The chosen death look is expected to switch off the torso's renderer.
            Assert.False(d.torso.GetComponent<Renderer>().enabled);
        }

        [Fact]
        public void LeavingTheBattleCleansUpItsStateOnce()
        {
            TestGame.Menu();
            var units = Battle(GameSeed.Unit("Squire"), GameSeed.Unit("Farmer"), 30f);
            // The object is kept across scene loads with DontDestroyOnLoad, so it can only be gone
            // after the menu load if the battle cleanup destroyed it by name.
            var domain = new GameObject("MC_DomainEdge");
            domain.AddComponent<LineRenderer>();
            Object.DontDestroyOnLoad(domain);
            int ended = 0;
            // The handler is removed in finally so the subscription cannot count events in later
            // tests.
            System.Action count = () => ended++;
            MC_Hooks.BattleEnded += count;
            try
            {
                units[1].data.healthHandler.TakeDamage(1000f, Vector3.forward, units[0]);
                StandIn.Frames(3);
                // A unit dying, and with it the fight being decided, must not raise BattleEnded;
                // only leaving the battle scene does, and just once.
                Assert.Equal(0, ended);
                TABSSceneManager.LoadMainMenu();
                StandIn.Frames(3);
                Assert.Equal(1, ended);
                // Unity's overloaded == reports a destroyed object as null.
                Assert.True(domain == null);
            }
            finally { MC_Hooks.BattleEnded -= count; }
        }

        // A plain value for each parameter type the effect libraries take.
        static object Arg(System.Type t, Unit u)
        {
            if (t == typeof(Vector3)) return Vector3.up;
            if (t == typeof(Color)) return new Color(1f, 0.5f, 0.2f);
            if (t == typeof(float)) return 0.5f;
            if (t == typeof(int)) return 3;
            if (t == typeof(bool)) return true;
            if (t == typeof(string)) return "scorch";
            if (t == typeof(Vector3[])) return new[] { Vector3.zero, Vector3.up * 2f, Vector3.forward * 3f };
            if (t == typeof(string[])) return new[] { "hit" };
            if (t.IsEnum) return System.Enum.GetValues(t).GetValue(System.Enum.GetValues(t).Length > 1 ? 1 : 0);
            if (t == typeof(Transform)) return u.data.mainRig.transform;
            if (t == typeof(DataHandler)) return u.data;
            if (t == typeof(Unit)) return u;
            if (t == typeof(MeshRenderer)) return MC_PFx.NewDisc("fx disc", Color.white);
            if (t == typeof(Texture)) return new Texture2D(4, 4);
            if (t == typeof(Mesh)) return new Mesh();
            if (t == typeof(GameObject)) return new GameObject("fx target");
            if (t == typeof(System.Func<bool>)) return (System.Func<bool>)(() => false);
            // An empty enumerator for parameters that take a coroutine.
            if (t == typeof(System.Collections.IEnumerator)) return new object[0].GetEnumerator();
            // Only concrete component types can be added to a new object; abstract ones fall
            // through to null.
            if (typeof(Component).IsAssignableFrom(t) && !t.IsAbstract) return new GameObject("fx part").AddComponent(t);
            return t.IsValueType ? System.Activator.CreateInstance(t) : null;
        }

        [Fact]
        public void EffectLibrariesRunEveryEntryPointWithoutAnException()
        {
            TestGame.Menu();
            var u = Battle(GameSeed.Unit("Squire"), GameSeed.Unit("Farmer"), 30f)[1];
            // Errors logged before this point are ignored by the last-but-one assertion.
            int errors = TestGame.Errors.Count;
            var fails = new List<string>();
            int run = 0;
            foreach (var type in new[] { typeof(MC_Vfx), typeof(MC_PFx), typeof(MC_FxPlus), typeof(MC_Fx3), typeof(MC_FxRework),
                         typeof(MC_CelKit), typeof(MC_Feel), typeof(MC_Decals), typeof(MC_Sound), typeof(MC_SoundFiles) })
                foreach (var m in type.GetMethods(BindingFlags.Public | BindingFlags.Static | BindingFlags.DeclaredOnly))
                {
                    // Skips property accessors and operators (special names), and generic methods
                    // that Invoke cannot call without type arguments.
                    if (m.IsSpecialName || m.ContainsGenericParameters) continue;
                    run++;
                    try
                    {
                        // Reflection wraps a thrown exception in another, which is why the catch
                        // reports InnerException when there is one.
                        object r = m.Invoke(null, m.GetParameters().Select(p => Arg(p.ParameterType, u)).ToArray());
                        // Returned coroutines are started on MC_KitRunner, so their bodies run
                        // during the frames below and their errors are logged too.
                        if (r is System.Collections.IEnumerator e) MC_KitRunner.Instance.StartCoroutine(e);
                    }
                    catch (System.Exception ex) { fails.Add(type.Name + "." + m.Name + ": " + (ex.InnerException ?? ex).Message); }
                }
            // 300 frames give the started coroutines time to finish.
            StandIn.Frames(300);
            // Requiring more than 100 calls keeps the empty-failures check from passing when
            // reflection finds no methods.
            Assert.True(run > 100);
            Assert.Empty(fails);
            Assert.Empty(TestGame.Errors.Skip(errors));
            // Any effect that changes Time.timeScale has to have put it back to 1 by now.
            Assert.Equal(1f, Time.timeScale);
        }
    }
}
