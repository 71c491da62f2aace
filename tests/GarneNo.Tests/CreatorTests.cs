/*
 * Drives the creator's jobs without loading the creator scene, by setting the controller state
 * itself and calling the same services its buttons call. The Edit helpers copy StartEdit's steps:
 * they set the selection, set the mode and make a working copy. Write and Read then reach that
 * copy's fields through the asset handler by parameter name, and CancelEdit takes the copy back
 * out. CloneAndSave and Delete repeat the NEW, CLONE and DELETE steps against real save files,
 * using names that can't collide. Overlay tests start the tools host and step frames, pressing
 * IMGUI buttons through StandIn. Each test restores any flag, undo stack or device it changes in a
 * finally block, since the singletons are shared by every test.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using GarneNo.Assets;
using GarneNo.Database;
using GarneNo.Fields;
using HarmonyLib;
using Landfall.TABS;
using Sirenix.Serialization;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

namespace GarneNo.Tests
{
    /// <summary>The creator's jobs that need no scene, with the controller state the creator sets.</summary>
    public class CreatorTests
    {
        /// <summary>
        /// Expression-bodied, so each access reads the current singleton, including one made again
        /// by TestGame.Menu.
        /// </summary>
        static MCCreatorController Ctl => MCCreatorController._instance;
        static MC_DatabaseMaster Db => MC_DatabaseMaster._instance;

        /// <summary>EDIT's start: the selection, the mode, and the working copy as StartEdit sets them.</summary>
        static T Edit<T>(ModeType mode, AssetType type, string name)
        {
            // Resets the game first, so every test that edits by name starts from the seeded
            // database.
            TestGame.Menu();
            // Resolves name to object, then object to GUID, because the other overload and
            // PrepareForEdit work by DatabaseID.
            return Edit<T>(mode, type, Db.GetItemGUID(Db.GetItemByName(name, type), type));
        }

        static T Edit<T>(ModeType mode, AssetType type, DatabaseID selected)
        {
            // The selection has to be set before PrepareForEdit, since the copy is made from the
            // value read back from the field master.
            MC_FieldMaster._instance.CurrentlySelectedAssetID = selected;
            Ctl.CurrentMode = mode;
            // PrepareForEdit returns a working copy, not the selected item:
            // EditMakesAWorkingCopy... checks that it is a different object under a new GUID.
            Ctl.ActiveAsset = MC_AssetHandler._instance.PrepareForEdit(MC_FieldMaster._instance.CurrentlySelectedAssetID, type);
            // ActiveAssetID is the copy's ID; CancelEdit later switches it back to the selection.
            Ctl.ActiveAssetID = Db.GetItemGUID(Ctl.ActiveAsset, type);
            // T has to match the asset kind, or the cast throws: UnitBlueprint for units, Faction
            // for factions, GameObject for weapons and projectiles.
            return (T)Ctl.ActiveAsset;
        }

        /// <summary>
        /// list is the row's index in a list field and parent the owning row's index; writing
        /// "Unit" at index count appends one faction unit.
        /// </summary>
        static void Write(string param, object value, int list = 0, int parent = 0) => MC_AssetHandler._instance.DataToAsset(param, value, list, parent);
        static object Read(string param, int list = 0, int parent = 0) => MC_AssetHandler._instance.DataFromAsset(param, list, parent);

        [Fact]
        public void UnitFieldsHealthAndWeaponSlot()
        {
            var unit = Edit<UnitBlueprint>(ModeType.EDIT_UNIT, AssetType.UNIT, "Knight");
            DatabaseID halberd = Db.GetItemGUID(Db.GetItemByName("Halberd", AssetType.WEAPON), AssetType.WEAPON);
            // Read returns object, so these Equal checks pass only if the boxed value keeps the
            // written type (float 777, not double).
            Write("health", 777f);
            Write("RightWeapon", halberd);
            Assert.Equal(777f, unit.health);
            Assert.Equal(777f, Read("health"));
            Assert.Equal(halberd, Read("RightWeapon"));

            // A unit with no prop arrays at all takes its first prop, then that prop's scale.
            unit.m_props = null;
            // Both prop arrays are null here, so the prop write has to create them.
            unit.m_propData = null;
            // The order matters: the prop write makes entry 0, which the Scale:Prop write then
            // fills.
            Write("Prop", Db.GetItemGUID(Db.GetItemByName("Helmet", AssetType.PROP), AssetType.PROP));
            Write("Scale:Prop", new Vector3(2f, 2f, 2f));
            Assert.Single(unit.m_props);
            Assert.Equal(new Vector3(2f, 2f, 2f), unit.m_propData[0].m_scale);
            // Drops the working copy so the seeded Knight never sees these writes.
            Ctl.CancelEdit();
        }

        [Fact]
        public void FactionFieldsColourAndUnitList()
        {
            var faction = Edit<Faction>(ModeType.EDIT_FACTION, AssetType.FACTION, "Farmer");
            DatabaseID archer = GameSeed.Unit("Archer").Entity.GUID;
            // Count taken before the write; the append at index count makes Read("Units") return
            // count + 1.
            int count = faction.Units.Length;
            Write("m_FactionColor", new Color(0.1f, 0.9f, 0.3f, 1f));
            Write("Unit", archer, count);
            Assert.Equal(new Color(0.1f, 0.9f, 0.3f, 1f), Read("m_FactionColor"));
            Assert.Equal(count + 1, Read("Units"));
            Assert.Equal(archer, Read("Unit", count));
            Ctl.CancelEdit();
        }

        [Fact]
        public void WeaponFieldsCooldownAndMeleeKitRow()
        {
            var weapon = Edit<GameObject>(ModeType.EDIT_WEAPON, AssetType.WEAPON, "Sword");
            // "Component:field" names write to that component on the weapon's children, as the
            // GetComponentInChildren checks show.
            Write("Weapon:internalCooldown", 3.5f);
            Write("MCM:combo:steps", 5);
            Assert.Equal(3.5f, weapon.GetComponentInChildren<Weapon>().internalCooldown);
            Assert.Equal(3.5f, Read("Weapon:internalCooldown"));
            Assert.Equal(5, Read("MCM:combo:steps"));
            Assert.Equal(5, weapon.GetComponentInChildren<MC_MeleeCombo>().steps);
            Ctl.CancelEdit();
        }

        [Fact]
        public void WeaponSpawnRowsTakeThePickedProjectileAndUnit()
        {
            var bow = Edit<GameObject>(ModeType.EDIT_WEAPON, AssetType.WEAPON, "Bow");
            object arrow = Db.GetItemByName("Arrow", AssetType.PROJECTILE);
            // The projectile row stores a copy of the picked arrow on this weapon (NotSame below),
            // while the unit row stores the seeded blueprint itself (Same).
            Write("RangeWeapon:ObjectToSpawn", Db.GetItemGUID(arrow, AssetType.PROJECTILE));
            Write("RangeWeapon:unitToSpawn", GameSeed.Unit("Farmer").Entity.GUID);
            var range = bow.GetComponentInChildren<RangeWeapon>();
            Assert.NotNull(range.ObjectToSpawn);
            Assert.NotSame(arrow, range.ObjectToSpawn);   // this weapon's own copy
            Assert.Same(GameSeed.Unit("Farmer"), range.unitToSpawn);
            Ctl.CancelEdit();
        }

        [Fact]
        public void UnitPowerRowsSetTheTierAndTheWindUp()
        {
            var unit = Edit<UnitBlueprint>(ModeType.EDIT_UNIT, AssetType.UNIT, "Squire");
            // Cost read before the tier write so the tripled value can be compared.
            uint cost = unit.GetUnitCost();
            Write("MCU:tier:level", 3);
            Write("MCU:move:windup", 4);   // Heavy
            Assert.Equal(3, Read("MCU:tier:level"));
            // The Tiers setting is shared, so its old value is kept and put back in finally; with
            // it on, level 3 triples the cost, e.g. 40 becomes 120.
            bool was = MC_FrameCfg.Tiers.Value;
            MC_FrameCfg.Tiers.Value = true;
            try { Assert.Equal(cost * 3, unit.GetUnitCost()); }
            finally { MC_FrameCfg.Tiers.Value = was; }

            // The edited unit fights a Farmer; units[1] is the unit the test checks for a hit.
            var units = GameStandIn.StartBattle(new[] { unit }, new[] { GameSeed.Unit("Farmer") }, 1f);
            var target = units[1].data;
            // Heavy holds the sword's swing back 0.45 s, where its own (Medium) would land by 0.25 s.
            StandIn.Frames(20);
            // No damage after the first 20 frames, because the Heavy wind-up still holds the
            // swing.
            Assert.Equal(target.maxHealth, target.health);
            StandIn.Frames(40);
            // After 60 frames in all the swing has landed.
            Assert.True(target.health < target.maxHealth);
            Ctl.CancelEdit();
        }

        [Fact]
        public void ProjectileFieldBehaviourRow()
        {
            var projectile = Edit<GameObject>(ModeType.EDIT_PROJECTILES, AssetType.PROJECTILE, "Arrow");
            // The MCB:xbuild:radius row goes to the MC_ExplosionBuilder component on the
            // projectile root.
            Write("MCB:xbuild:radius", 7f);
            Assert.Equal(7f, projectile.GetComponent<MC_ExplosionBuilder>().radius);
            Assert.Equal(7f, Read("MCB:xbuild:radius"));

            // A Spawn Object section with no effect picked yet takes a scale edit without failing.
            projectile.AddComponent<SpawnObject>();
            // With no effect picked, the write doesn't fail; the read below still gives
            // Vector3.one, so the scale isn't stored.
            Write("SpawnObject:scale", new Vector3(2f, 2f, 2f));
            Assert.Equal(Vector3.one, Read("SpawnObject:scale"));
            Ctl.CancelEdit();
        }

        /// <summary>
        /// Save files are named MC_UNIT_&lt;name&gt;.mc in the save folder; Delete moves them to
        /// the backup folder under the same name.
        /// </summary>
        static string SaveFile(string name) => Path.Combine(MCInit._instance.Path_SaveFiles, "MC_UNIT_" + name + ".mc");

        /// <summary>NEW's and CLONE's core: a copy of the source under a unique name, saved at once.</summary>
        static DatabaseID CloneAndSave(DatabaseID source, string name)
        {
            // The copy is registered in the database under its own new GUID, which the next line
            // reads.
            object copy = MC_AssetHandler._instance.CloneAsset(source, AssetType.UNIT);
            DatabaseID id = Db.GetItemGUID(copy, AssetType.UNIT);
            // A taken name gets a suffix: a second clone under the same name becomes name_1.
            name = Db.GetUniqueName(name, AssetType.UNIT);
            Db.SetItemName(copy, name, AssetType.UNIT);
            // Selection set to the new item, as NEW and CLONE leave it.
            MC_FieldMaster._instance.CurrentlySelectedAssetID = id;
            // Old and new names are the same because a new item has no earlier save to rename.
            MC_SaveLoad._instance.Save(id, AssetType.UNIT, name, name);
            return id;
        }

        /// <summary>DELETE's core, as DeleteAsset runs it.</summary>
        static void Delete(DatabaseID id)
        {
            // The save file is moved to backup, and then the item is destroyed in the database.
            MC_SaveLoad._instance.DeleteSave(id, AssetType.UNIT);
            MC_AssetHandler._instance.DestroyAsset(id, AssetType.UNIT);
        }

        /// <summary>
        /// Eight hex digits from a fresh GUID, so runs don't hit each other's names or leftover
        /// save files.
        /// </summary>
        static string NewName() => "UC Test " + Guid.NewGuid().ToString("N").Substring(0, 8);

        [Fact]
        public void EditMakesAWorkingCopyAndCancelTakesItOutOfTheDatabase()
        {
            var copy = Edit<UnitBlueprint>(ModeType.EDIT_UNIT, AssetType.UNIT, "Knight");
            var knight = GameSeed.Unit("Knight");
            DatabaseID copyID = Ctl.ActiveAssetID;
            Assert.NotSame(knight, copy);
            Assert.NotEqual(knight.Entity.GUID, copyID);
            Assert.Same(copy, Db.GetItemByGUID(copyID, AssetType.UNIT));

            Ctl.CancelEdit();
            // Cancel removes the copy's ID from the database and makes the seeded Knight active
            // again.
            Assert.False(Db.IDExists(copyID, AssetType.UNIT));
            Assert.Equal(knight.Entity.GUID, Ctl.ActiveAssetID);
            Assert.Same(knight, Ctl.ActiveAsset);
        }

        [Fact]
        public void NewAndCloneCopyTheItemUnderAUniqueNameAndSaveIt()
        {
            TestGame.Menu();
            string name = NewName();
            // Index 0 is any unit; the second clone, from the Knight, reuses the name to force the
            // _1 suffix.
            DatabaseID first = CloneAndSave(Db.GetItemGUID(Db.GetItemByIndex(0, AssetType.UNIT), AssetType.UNIT), name);
            DatabaseID second = CloneAndSave(GameSeed.Unit("Knight").Entity.GUID, name);
            Assert.Equal(name, Db.GetDisplayNameFromGUID(first, AssetType.UNIT));
            Assert.Equal(name + "_1", Db.GetDisplayNameFromGUID(second, AssetType.UNIT));
            Assert.True(File.Exists(SaveFile(name)));
            // Saves are JSON written by Sirenix serialization, so they read back into the
            // serialized blueprint type.
            var saved = SerializationUtility.DeserializeValue<MC_SerializedUnitBlueprint>(File.ReadAllBytes(SaveFile(name + "_1")), DataFormat.JSON);
            Assert.Equal(GameSeed.Unit("Knight").health, saved.m_health);
            Delete(first);
            Delete(second);
        }

        [Fact]
        public void DoneReplacesTheSelectedItemWithTheWorkingCopyAndSavesIt()
        {
            TestGame.Menu();
            string name = NewName();
            DatabaseID id = CloneAndSave(GameSeed.Unit("Knight").Entity.GUID, name);
            Edit<UnitBlueprint>(ModeType.EDIT_UNIT, AssetType.UNIT, id);
            Write("health", 432f);
            // FinishEdit: names from before and after, ReplaceAsset, the selection active again, the save.
            string oldName = Db.GetDisplayNameFromGUID(id, AssetType.UNIT), newName = Db.GetDisplayNameFromGUID(Ctl.ActiveAssetID, AssetType.UNIT);
            DatabaseID copyID = Ctl.ActiveAssetID;
            // ReplaceAsset puts the copy's data under the selected ID, so the edit shows under id
            // with health 432.
            MC_AssetHandler._instance.ReplaceAsset(copyID, id, AssetType.UNIT);
            // Saved under the original ID, with both names passed as DONE passes them.
            MC_SaveLoad._instance.Save(id, AssetType.UNIT, oldName, newName);

            Assert.False(Db.IDExists(copyID, AssetType.UNIT));
            Assert.Equal(432f, ((UnitBlueprint)Db.GetItemByGUID(id, AssetType.UNIT)).health);
            var saved = SerializationUtility.DeserializeValue<MC_SerializedUnitBlueprint>(File.ReadAllBytes(SaveFile(name)), DataFormat.JSON);
            Assert.Equal(432f, saved.m_health);
            Delete(id);
        }

        [Fact]
        public void DeleteMovesTheSaveToBackupAndTakesTheItemOutOfTheDatabase()
        {
            TestGame.Menu();
            string name = NewName();
            DatabaseID id = CloneAndSave(GameSeed.Unit("Knight").Entity.GUID, name);
            Delete(id);
            Assert.False(File.Exists(SaveFile(name)));
            Assert.True(File.Exists(Path.Combine(MCInit._instance.Path_BackupFiles, "MC_UNIT_" + name + ".mc")));
            Assert.False(Db.IDExists(id, AssetType.UNIT));
        }

        [Fact]
        public void BackLeavesTheCreatorForTheGamesMainMenu()
        {
            TestGame.Menu();
            GameStandIn.StartBattle(new[] { GameSeed.Unit("Farmer") }, new[] { GameSeed.Unit("Farmer") });
            Ctl.CurrentMode = ModeType.HOME_UNITS;
            // ButtonClickBack isn't public, so it is called by reflection with a null argument.
            AccessTools.Method(typeof(MCCreator), "ButtonClickBack").Invoke(MCCreator._instance, new object[] { null });
            Assert.Equal(GameStandIn.MainMenuScene, SceneManager.GetActiveScene().name);
            Assert.Equal(ModeType.MAIN_MENU, Ctl.CurrentMode);
        }

        [Fact]
        public void ColourPickerGivesTheColourOnReturnAndRemembersIt()
        {
            TestGame.Menu();
            Color got = Color.clear;
            // Alpha 0.3 goes in, but the colour handed back has alpha 1, as the check below shows.
            MC_ColorExtras.OpenRgb(new Color(0.25f, 0.5f, 0.75f, 0.3f), c => got = c);
            // Return is held for exactly one frame, which confirms the picker and closes it.
            StandIn.PressKey(KeyCode.Return);
            StandIn.Frame();
            StandIn.ReleaseKey(KeyCode.Return);
            Assert.False(MC_ColorExtras.IsOpen);
            Assert.True(((Vector4)(got - new Color(0.25f, 0.5f, 0.75f, 1f))).magnitude < 0.01f);
            // The remembered colours are ';'-separated entries of comma-separated floats in
            // invariant culture; the first entry is the one checked.
            var recent = PlayerPrefs.GetString("MCUC_RecentColours").Split(';')[0].Split(',').Select(f => float.Parse(f, CultureInfo.InvariantCulture));
            Assert.Equal(new[] { 0.25f, 0.5f, 0.75f, 1f, 0f }, recent, (a, b) => Mathf.Abs(a - b) < 0.01f);
        }

        [Fact]
        public void ShootingRangeSpawnsTargetsAndTracesAShot()
        {
            var arrow = Edit<GameObject>(ModeType.EDIT_PROJECTILES, AssetType.PROJECTILE, "Arrow");
            MC_EditorTools.EnsureHost();
            // The overlay ticks the range only while the creator canvas shows; here the test ticks it.
            MC_EditorTools.Instance.enabled = false;
            MC_ShootingRange.Toggle(Vector3.zero);
            try
            {
                // Ninety ticks, each followed by a frame, give the range time to spawn targets and
                // fire.
                for (int i = 0; i < 90; i++) { MC_ShootingRange.Tick(arrow); StandIn.Frame(); }
                Assert.NotEmpty(UnityEngine.Object.FindObjectsOfType<MC_RangeTarget>());
                var trace = GameObject.Find("MC_RangeTrace").GetComponent<LineRenderer>();
                // A traced shot has at least a start and an end point.
                Assert.True(trace.positionCount >= 2);
            }
            finally { MC_ShootingRange.Close(); MC_EditorTools.Instance.enabled = true; Ctl.CancelEdit(); }
        }

        [Fact]
        public void UndoAndRedoOfAFieldWrite()
        {
            var unit = Edit<UnitBlueprint>(ModeType.EDIT_UNIT, AssetType.UNIT, "Knight");
            float before = unit.health;
            var field = new MC_UIElement(UI_ElementType.DATA, "health", "Unit Health", UI_FieldType.FLOAT, false);
            // Starts from an empty stack so the undo below reverses only this write.
            MC_Undo.Clear();
            // The 3D preview needs the creator scene: held at the write, as the editor's own rows
            // hold it (undo's own refresh of the preview fails without the scene and is logged).
            MC_Ed2Rows.HoldDisplay = true;
            try
            {
                // Writing through the form element records the undo step, which a plain Write
                // would not.
                field.DataToAsset(before + 50f);
                MC_Undo.Undo();
                Assert.Equal(before, unit.health);
                MC_Undo.Redo();
                Assert.Equal(before + 50f, unit.health);
            }
            finally { MC_Ed2Rows.HoldDisplay = false; MC_Undo.Clear(); }
            Ctl.CancelEdit();
        }

        [Fact]
        public void EditStartsWithAnEmptyUndoStack()
        {
            var knight = Edit<UnitBlueprint>(ModeType.EDIT_UNIT, AssetType.UNIT, "Knight");
            MC_Ed2Rows.HoldDisplay = true;
            // Leaves one undo step on the Knight copy before cancelling, to show it doesn't carry
            // over.
            try { new MC_UIElement(UI_ElementType.DATA, "health", "Unit Health", UI_FieldType.FLOAT, false).DataToAsset(knight.health + 50f); }
            finally { MC_Ed2Rows.HoldDisplay = false; }
            Ctl.CancelEdit();
            MC_FieldMaster._instance.CurrentlySelectedAssetID = GameSeed.Unit("Archer").Entity.GUID;
            // StartEdit goes on to fill the form's rows, which are the creator scene's (not here).
            try { Ctl.StartEdit(ModeType.EDIT_UNIT); } catch (NullReferenceException) { }
            var archer = (UnitBlueprint)Ctl.ActiveAsset;
            Assert.Equal(0, MC_Undo.Count);
            // Undo on the empty stack changes nothing: the Archer keeps its seeded health.
            MC_Undo.Undo();
            Assert.Equal(GameSeed.Unit("Archer").health, archer.health);
            Ctl.CancelEdit();
        }

        // The overlay shows while the creator canvas is there.
        static void WithCanvas(Action body)
        {
            MC_EditorTools.EnsureHost();
            // A bare object stands as the canvas only while body runs; finally destroys it and
            // nulls the reference.
            MCCreator._instance.CreatorCanvas = new GameObject("CreatorCanvas");
            try { body(); }
            finally { UnityEngine.Object.Destroy(MCCreator._instance.CreatorCanvas); MCCreator._instance.CreatorCanvas = null; }
        }

        [Fact]
        public void TheGuideWalksItsSixPagesAndCloses()
        {
            TestGame.Menu();
            Ctl.CurrentMode = ModeType.HOME_UNITS;
            WithCanvas(() =>
            {
                var tools = Traverse.Create(MC_EditorTools.Instance);
                AccessTools.Method(typeof(MC_EditorTools), "OpenGuide").Invoke(MC_EditorTools.Instance, null);
                int errors = TestGame.Errors.Count;
                var pages = new System.Collections.Generic.List<int>();
                // NEXT, NEXT, BACK, then NEXT four times, moves through pages 1 to 5; DONE closes
                // the guide, which shows as -1.
                foreach (string button in new[] { "NEXT", "NEXT", "BACK", "NEXT", "NEXT", "NEXT", "NEXT", "DONE" })
                {
                    StandIn.PressGuiButton(button);
                    StandIn.Frame();
                    // guidePage is private, so it is read through Traverse after each frame.
                    pages.Add(tools.Field("guidePage").GetValue<int>());
                }
                Assert.Equal(new[] { 1, 2, 1, 2, 3, 4, 5, -1 }, pages);
                // No error may be logged on any page.
                Assert.Equal(errors, TestGame.Errors.Count);
            });
        }

        [Fact]
        public void TheLooksTabHidesTheOtherGroupsAndAllShowsThem()
        {
            Edit<UnitBlueprint>(ModeType.EDIT_UNIT, AssetType.UNIT, "Knight");
            MC_EditorTools.EnsureHost();
            var setTab = AccessTools.Method(typeof(MC_EditorTools), "SetTab");
            // The tab is put back to ALL in finally, because the visibility is shared by later
            // tests.
            setTab.Invoke(MC_EditorTools.Instance, new object[] { "LOOKS" });
            try
            {
                // Combat and passive groups are hidden under LOOKS, while the three look groups
                // below stay visible.
                Assert.Equal((false, false), (MC_Hooks.Visible("Combat Main"), MC_Hooks.Visible("MCX_cat_Passives")));
                Assert.Equal((true, true, true), (MC_Hooks.Visible("Chubbyness"), MC_Hooks.Visible("MCUnitPowers"), MC_Hooks.Visible("MCU_looks")));
            }
            finally { setTab.Invoke(MC_EditorTools.Instance, new object[] { "ALL" }); }
            Assert.True(MC_Hooks.Visible("Combat Main"));
            Ctl.CancelEdit();
        }

        [Fact]
        public void GamepadXUndoesTheLastChangeWhileEditing()
        {
            var unit = Edit<UnitBlueprint>(ModeType.EDIT_UNIT, AssetType.UNIT, "Knight");
            float before = unit.health;
            var pad = new InControl.InputDevice();
            bool was = MC_CombatHooks.ControllerSupport.Value;
            MC_CombatHooks.ControllerSupport.Value = true;
            InControl.InputManager.ActiveDevice = pad;
            // The controller hook runs only with the setting on and a device active, so both are
            // set first.
            MC_Controller.Ensure();
            MC_Undo.Clear();
            MC_Ed2Rows.HoldDisplay = true;
            try
            {
                WithCanvas(() =>
                {
                    new MC_UIElement(UI_ElementType.DATA, "health", "Unit Health", UI_FieldType.FLOAT, false).DataToAsset(before + 50f);
                    // Action3 is the pad's X button, which has to undo the health write during the
                    // same frame.
                    pad.Action3.WasPressed = true;
                    StandIn.Frame();
                });
                Assert.Equal(before, unit.health);
            }
            finally
            {
                MC_Ed2Rows.HoldDisplay = false; MC_Undo.Clear();
                // Puts back the null device so later frames read no pad input.
                InControl.InputManager.ActiveDevice = InControl.InputDevice.Null;
                MC_CombatHooks.ControllerSupport.Value = was;
            }
            Ctl.CancelEdit();
        }

        [Fact]
        public void FairCostSetsTheUnitsCustomCost()
        {
            var unit = Edit<UnitBlueprint>(ModeType.EDIT_UNIT, AssetType.UNIT, "Knight");
            MC_EditorTools.EnsureHost();
            // SetFairCost is private; it turns on the custom cost and sets a positive value.
            AccessTools.Method(typeof(MC_EditorTools), "SetFairCost").Invoke(MC_EditorTools.Instance, new object[] { unit });
            Assert.True(unit.useCustomCost);
            Assert.True(unit.customCost > 0);
            Ctl.CancelEdit();
        }

        [Fact]
        public void BulkEditAppliesTheChosenChange()
        {
            var unit = Edit<UnitBlueprint>(ModeType.EDIT_UNIT, AssetType.UNIT, "Knight");
            MC_EditorTools.EnsureHost();
            var tools = Traverse.Create(MC_EditorTools.Instance);
            int op = tools.Field("bulkOp").GetValue<int>();
            // Mode 2 is health +25%; the old mode is put back in finally.
            tools.Field("bulkOp").SetValue(2);  // health +25%
            float before = unit.health;
            try { Assert.True((bool)AccessTools.Method(typeof(MC_EditorTools), "BulkApply").Invoke(MC_EditorTools.Instance, new object[] { null, unit })); }
            finally { tools.Field("bulkOp").SetValue(op); }
            // Health is scaled by 1.25, e.g. 800 becomes 1000.
            Assert.Equal(before * 1.25f, unit.health);
            Ctl.CancelEdit();
        }

        [Fact]
        public void AbilityFieldsAreSetOnTheUnitsOwnCopyAndCollected()
        {
            var unit = Edit<UnitBlueprint>(ModeType.EDIT_UNIT, AssetType.UNIT, "Knight");
            // A made asset with one child holding an Explosion stands as the unit's ability.
            var ability = StandIn.MakeAsset(new GameObject("Test Blast"));
            new GameObject("Boom").transform.SetParent(ability.transform, false);
            ability.transform.GetChild(0).gameObject.AddComponent<Explosion>();
            unit.objectsToSpawnAsChildren = new[] { ability };

            var radius = MC_Abilities.GetFields(ability).Single(f => f.Field.Name == "radius");
            // Writes radius 9 on ability slot 0 of the unit.
            MC_Abilities.SetValue(unit, 0, radius, 9f);
            // The shared ability asset keeps 3 while the unit's entry becomes its own copy
            // carrying 9.
            Assert.Equal(3f, ability.GetComponentInChildren<Explosion>().radius);
            Assert.Equal(9f, unit.objectsToSpawnAsChildren[0].GetComponentInChildren<Explosion>(true).radius);
            // Each override is one tab-separated line: slot, child name, component with its index,
            // field and formatted value.
            Assert.Equal(new[] { "0\tBoom\tExplosion#0\tradius\t" + MC_Abilities.Format(9f) }, MC_Abilities.CollectOverrides(unit));
            UnityEngine.Object.Destroy(ability);
            Ctl.CancelEdit();
        }

        [Fact]
        public void OverlayHostRunsItsFramesWithoutTheCreatorCanvas()
        {
            TestGame.Menu();
            MC_EditorTools.EnsureHost();
            // No error may be logged in three frames, even with no creator canvas.
            int errors = TestGame.Errors.Count;
            StandIn.Frames(3);
            Assert.Same(GameObject.Find("MC_EditorToolsHost"), MC_EditorTools.Instance.gameObject);
            Assert.True(MC_EditorTools.Instance.isActiveAndEnabled);
            Assert.Equal(errors, TestGame.Errors.Count);
        }
    }
}
