/*
 * The tests build custom items through the creator's own clone, rename and save calls, then check
 * what lands on disk and what comes back once the items are destroyed and their files reloaded.
 * Most of them start from TestGame.Menu, which starts the plug-in once and loads the main menu.
 * MakeArcher chains a projectile, a weapon and a unit, so each link between them has to survive
 * saving. Dialog plants a message box in the creator's private fields by reflection, so that
 * share-code import can show text and Yes can press its first button. A random eight-character tag
 * in each name keeps runs that share one plug-in folder from colliding.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using GarneNo.Assets;
using GarneNo.Database;
using Landfall.TABS;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace GarneNo.Tests
{
    /// <summary>Saves, backups, share codes and unit photos, on the files under the plug-in's folder.</summary>
    public class SaveShareTests
    {
        static MC_DatabaseMaster Db => MC_DatabaseMaster._instance;
        /// <summary>
        /// Builds "MC_" + type + "_" + name + ".mc" in SavedFiles; UNIT with "Archer 1a2b3c4d"
        /// gives MC_UNIT_Archer 1a2b3c4d.mc. The tests assert this name after Save, so Save must
        /// name files this way.
        /// </summary>
        static string Saved(AssetType t, string name) => Path.Combine(MCInit._instance.Path_SaveFiles, "MC_" + t + "_" + name + ".mc");
        // MC_SaveGuard's copy of SavedFiles, one folder per install.
        static string Mirror => Path.Combine(Application.persistentDataPath, "UCPP Unit Backup", new DirectoryInfo(BepInEx.Paths.BepInExRootPath).Parent.Name);
        /// <summary>
        /// Each name ends in a space so that appending the tag gives "Arrow 1a2b3c4d". The order is
        /// projectile, weapon, unit: each item refers to the one before it, and the loops below
        /// load in this order.
        /// </summary>
        static readonly (AssetType type, string name)[] Kinds = { (AssetType.PROJECTILE, "Arrow "), (AssetType.WEAPON, "Bow "), (AssetType.UNIT, "Archer ") };

        // A copy of a game item under a new name, as the creator's CloneItem makes it.
        static T Clone<T>(string from, string name, AssetType t)
        {
            // Finds the stock item by display name, clones it by its GUID, and only then renames
            // the clone, so the stock item keeps its name.
            object item = MC_AssetHandler._instance.CloneAsset(Db.GetItemGUID(Db.GetItemByName(from, t), t), t);
            Db.SetItemName(item, name, t);
            return (T)item;
        }

        static void Save(object item, AssetType t)
        {
            string name = Db.GetDisplayNameFromItem(item, t);
            // The display name goes in as both name arguments; the file written then matches what
            // Saved builds.
            MC_SaveLoad._instance.Save(Db.GetItemGUID(item, t), t, name, name);
        }

        // An archer holding a custom bow that shoots a custom arrow, each saved; the names end in a new tag.
        static UnitBlueprint MakeArcher(out string tag)
        {
            // Menu comes first, so that the stock Arrow, Bow and Archer exist to be found by name.
            TestGame.Menu();
            // The tag is the first 8 hex digits of a GUID written without dashes.
            tag = Guid.NewGuid().ToString("N").Substring(0, 8);
            var arrow = Clone<GameObject>("Arrow", "Arrow " + tag, AssetType.PROJECTILE);
            // These unusual values (77 damage, one spawn entry with particleID 2) are what the
            // reload test checks, so any change here must be matched there.
            arrow.GetComponentInChildren<ProjectileHit>().damage = 77f;
            arrow.GetComponentInChildren<ProjectileHit>().objectsToSpawn = new[] { new ObjectToSpawn { particleID = 2, spawnOnce = true } };
            var bow = Clone<GameObject>("Bow", "Bow " + tag, AssetType.WEAPON);
            // This is the link from the bow to the custom arrow that the first test checks by name
            // after reloading.
            bow.GetComponentInChildren<RangeWeapon>().ObjectToSpawn = arrow;
            bow.GetComponentInChildren<RangeWeapon>().spread = 3.5f;
            bow.GetComponentInChildren<RangeWeapon>().clampRange = 12f;
            // AddTrail returns the trail, and its time of 0.5 is read back later through GetTrail.
            MC_WeaponFx.AddTrail(bow).time = 0.5f;
            var unit = Clone<UnitBlueprint>("Archer", "Archer " + tag, AssetType.UNIT);
            unit.RightWeapon = bow;
            unit.health = 321f;
            // Saved in the order arrow, bow, unit, so each item's file exists before the file of
            // the item that refers to it.
            Save(arrow, AssetType.PROJECTILE);
            Save(bow, AssetType.WEAPON);
            Save(unit, AssetType.UNIT);
            return unit;
        }

        // The creator's message box (a part of its scene in the bundle): the text it shows, and its buttons.
        static Text Dialog()
        {
            // Builds MessageBox > Message (Text) and MessageBox > Buttons > Button1/Button2, each
            // button holding a Text child.
            var box = new GameObject("MessageBox");
            var text = new GameObject("Message").AddComponent<Text>();
            text.transform.SetParent(box.transform);
            var buttons = new GameObject("Buttons").transform;
            buttons.SetParent(box.transform);
            foreach (string b in new[] { "Button1", "Button2" })
            {
                var button = new GameObject(b, typeof(Button));
                button.transform.SetParent(buttons);
                new GameObject("Text").AddComponent<Text>().transform.SetParent(button.transform);
                // b.Last() is '1' or '2', so this fills the private fields MessageBox_btn1 and
                // MessageBox_btn2 with the new buttons.
                typeof(MCCreator).GetField("MessageBox_btn" + b.Last(), BindingFlags.NonPublic | BindingFlags.Instance).SetValue(MCCreator._instance, button);
            }
            typeof(MCCreator).GetField("MessageBox", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(MCCreator._instance, box);
            return text;
        }

        [Fact]
        public void AUnitSavedWithItsWeaponAndProjectileLoadsBackWithTheSameValuesAndLinks()
        {
            UnitBlueprint unit = MakeArcher(out string tag);
            // Saving also writes a copy into the per-install mirror folder.
            Assert.True(File.Exists(Path.Combine(Mirror, "MC_UNIT_Archer " + tag + ".mc")));
            // As on the next start: the items are gone, then their files load, projectile first.
            foreach (var (t, n) in Kinds) MC_AssetHandler._instance.DestroyAsset(Db.GetItemGUID(Db.GetOwnItemByName(n + tag, t), t), t);
            foreach (var (t, n) in Kinds) MC_SaveLoad._instance.LoadOne(t, Saved(t, n + tag));

            var loaded = (UnitBlueprint)Db.GetOwnItemByName("Archer " + tag, AssetType.UNIT);
            Assert.Equal(321f, loaded.health);
            Assert.Equal("Bow " + tag, Db.GetDisplayNameFromItem(loaded.RightWeapon, AssetType.WEAPON));
            var range = loaded.RightWeapon.GetComponentInChildren<RangeWeapon>();
            // A tuple comparison checks all three values in one assertion.
            Assert.Equal((3.5f, 12f, 0.5f), (range.spread, range.clampRange, MC_WeaponFx.GetTrail(loaded.RightWeapon).time));
            Assert.Equal("Arrow " + tag, Db.GetDisplayNameFromItem(range.ObjectToSpawn, AssetType.PROJECTILE));
            var hit = range.ObjectToSpawn.GetComponentInChildren<ProjectileHit>();
            // Single throws unless exactly one spawn entry came back.
            Assert.Equal((77f, 2, true), (hit.damage, hit.objectsToSpawn.Single().particleID, hit.objectsToSpawn.Single().spawnOnce));
        }

        [Fact]
        public void TheFirstMenuLoadRanTheBackupRestoreAndTheImportCheck()
        {
            TestGame.Menu();
            // Both marker files are expected in SavedFiles once the menu has loaded.
            foreach (string marker in new[] { "UCPP_SaveGuard.dat", "UCPP_Import.dat" })
                Assert.True(File.Exists(Path.Combine(MCInit._instance.Path_SaveFiles, marker)));
        }

        [Fact]
        public void DeletingASaveMovesItToBackupFiles()
        {
            UnitBlueprint unit = MakeArcher(out string tag);
            string file = "MC_UNIT_Archer " + tag + ".mc";
            // Deleting by GUID moves the unit's file into BackupFiles and also removes its mirror
            // copy.
            MC_SaveLoad._instance.DeleteSave(Db.GetItemGUID(unit, AssetType.UNIT), AssetType.UNIT);
            Assert.False(File.Exists(Saved(AssetType.UNIT, "Archer " + tag)));
            Assert.True(File.Exists(Path.Combine(MCInit._instance.Path_BackupFiles, file)));
            Assert.False(File.Exists(Path.Combine(Mirror, file)));
        }

        [Fact]
        public void AnExportedUnitImportsWithItsWeaponAndProjectileIntoTheImportFaction()
        {
            UnitBlueprint unit = MakeArcher(out string tag);
            Text message = Dialog();
            // Export puts the code on the system clipboard and writes the same text to "<unit
            // name>.ucpp" in MC_Share.Folder.
            MC_Share.Export(unit);
            string code = GUIUtility.systemCopyBuffer;
            Assert.StartsWith(MC_Share.CodePrefix, code);
            Assert.Equal(code, File.ReadAllText(Path.Combine(MC_Share.Folder, "Archer " + tag + ".ucpp")));

            // The other player has none of them.
            foreach (var (t, n) in Kinds) File.Delete(Saved(t, n + tag));
            // With the files deleted, the import has to rebuild all three items from the clipboard
            // code alone.
            MC_Share.Import();
            Assert.StartsWith("Import Archer " + tag, message.text);
            Yes(message);

            // After Yes, the same message box shows the result.
            Assert.StartsWith("Imported 1 unit.", message.text);
            foreach (var (t, n) in Kinds) Assert.True(File.Exists(Saved(t, n + tag)));
            // Imported units are placed in the faction named MC_Share.FactionName.
            var faction = (Faction)Db.GetOwnItemByName(MC_Share.FactionName, AssetType.FACTION);
            Assert.Contains(faction.Units, u => u.Entity.Name == "Archer " + tag);

            // The same code again: every item is already here, so no clash is asked about.
            MC_Share.Import();
            Yes(message);
            Assert.StartsWith("No new units were imported.", message.text);
            // A clash would have produced " (shared)" copies; none may be written.
            foreach (var (t, n) in Kinds) Assert.False(File.Exists(Saved(t, n + tag + " (shared)")));
        }

        /// <summary>
        /// Walks from the text up to the box, into Buttons, and presses the last child named
        /// "Button1(Clone)". The planted Button1 never matches, so only a copy made by the dialog
        /// is pressed, and Last picks the newest one.
        /// </summary>
        static void Yes(Text message) =>
            message.transform.parent.Find("Buttons").Cast<Transform>().Last(b => b.name == "Button1(Clone)").GetComponent<Button>().onClick.Invoke();

        [Fact]
        public void AFactionWithItsIconSetToNoneIsSaved()
        {
            TestGame.Menu();
            string name = "Farmers " + Guid.NewGuid().ToString("N").Substring(0, 8);
            var faction = Clone<Faction>("Farmer", name, AssetType.FACTION);
            // With no icon, the only check is that the faction file is still written.
            faction.Entity.SpriteIcon = null;
            Save(faction, AssetType.FACTION);
            Assert.True(File.Exists(Saved(AssetType.FACTION, name)));
        }

        [Fact]
        public void AFactionKeepsTwoUnitsThatShareAName()
        {
            TestGame.Menu();
            string name = "Archers " + Guid.NewGuid().ToString("N").Substring(0, 8);
            var stock = (UnitBlueprint)Db.GetItemByName("Archer", AssetType.UNIT);
            // The clone keeps the name "Archer", so the faction holds two units with one display
            // name. The array check below compares items in order, so the reload must tell them
            // apart by more than their name.
            var renamed = Clone<UnitBlueprint>("Archer", "Archer", AssetType.UNIT);
            var faction = Clone<Faction>("Farmer", name, AssetType.FACTION);
            faction.Units = new[] { renamed, stock };
            Save(faction, AssetType.FACTION);
            // The faction is destroyed and then loaded from its own file.
            MC_AssetHandler._instance.DestroyAsset(Db.GetItemGUID(faction, AssetType.FACTION), AssetType.FACTION);
            MC_SaveLoad._instance.LoadOne(AssetType.FACTION, Saved(AssetType.FACTION, name));
            Assert.Equal(new[] { renamed, stock }, ((Faction)Db.GetOwnItemByName(name, AssetType.FACTION)).Units);
        }

        [Fact]
        public void AnOldInstallsUnitsArriveWithTheirPhotoIcons()
        {
            TestGame.Menu();
            string name = "Old " + Guid.NewGuid().ToString("N").Substring(0, 8);
            // Sets up an older install's plug-in folder under BepInEx/plugins, with its own
            // SavedFiles and CustomIcons.
            string old = Path.Combine(BepInEx.Paths.GameRootPath, "BepInEx", "plugins", name);
            Directory.CreateDirectory(Path.Combine(old, "SavedFiles"));
            Directory.CreateDirectory(Path.Combine(old, "CustomIcons"));
            // Reuses the unit record that Menu wrote before the first load, renamed so that this
            // run's copy is unique.
            var record = Sirenix.Serialization.SerializationUtility.DeserializeValue<MC_SerializedUnitBlueprint>(
                File.ReadAllBytes(Saved(AssetType.UNIT, TestGame.SavedUnit)), Sirenix.Serialization.DataFormat.JSON);
            record.m_name = name;
            File.WriteAllBytes(Path.Combine(old, "SavedFiles", "MC_UNIT_" + name + ".mc"),
                Sirenix.Serialization.SerializationUtility.SerializeValue<object>(record, Sirenix.Serialization.DataFormat.JSON));
            // The photo's file name is Prefix + unit name + "_.png"; a blank 4×4 PNG is enough
            // here.
            string photo = MC_UnitPhoto.Prefix + name + "_.png";
            File.WriteAllBytes(Path.Combine(old, "CustomIcons", photo), new Texture2D(4, 4).EncodeToPNG());

            // This install's SavedFiles after a wipe: none of its own units.
            string wiped = Path.Combine(TestGame.Root, "Wiped " + name);
            Directory.CreateDirectory(wiped);
            // MC_ImportOld.Run is a non-public static method, so it is called by reflection with
            // the wiped folder as its target.
            typeof(MCInit).Assembly.GetType("GarneNo.MC_ImportOld").GetMethod("Run", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, new object[] { wiped });
            Assert.True(File.Exists(Path.Combine(wiped, "MC_UNIT_" + name + ".mc")));
            Assert.True(File.Exists(Path.Combine(MCInit._instance.Path_CustomIcons, photo)));
            // The copied photo must also be registered as an ICON item, named without the "_.png"
            // ending.
            Assert.NotNull(Db.GetItemByName(MC_UnitPhoto.Prefix + name, AssetType.ICON, true));
        }

        [Fact]
        public void SomethingThatIsNotAShareCodeIsRefused()
        {
            TestGame.Menu();
            Text message = Dialog();
            // Both the clipboard text and the inbox file are plain text with no share-code prefix;
            // finally deletes the file even if Import throws.
            GUIUtility.systemCopyBuffer = "hello";
            Directory.CreateDirectory(MC_Share.Inbox);
            string bad = Path.Combine(MC_Share.Inbox, Guid.NewGuid().ToString("N") + ".ucpp");
            File.WriteAllText(bad, "not a code");
            try { MC_Share.Import(); }
            finally { File.Delete(bad); }
            // The expected text must match exactly, including the newline.
            Assert.Equal("Nothing could be read.\nSkipped something that is not a UC++ share code.", message.text);

            // A damaged share code is skipped with a note rather than ending the whole import.
            message = Dialog();
            // Here the prefix is present but the body can't be read, so the import must report it
            // and carry on.
            File.WriteAllText(bad, MC_Share.CodePrefix + "H4sIAAAAAAA");
            try { MC_Share.Import(); }
            finally { File.Delete(bad); }
            Assert.StartsWith("Nothing could be read.\nSkipped a share code that could not be read: ", message.text);
        }

        [Fact]
        public void APhotoIsWrittenAsAPngAndLoadedAsTheUnitsIcon()
        {
            UnitBlueprint unit = MakeArcher(out string tag);
            // The creator's preview shows the unit.
            var viewer = MCModelViewer._instance;
            // The viewer's state is kept so that finally can put it back for later tests.
            var (kind, shown) = (viewer.displayItemType, viewer.DisplayModel_SpawnedList);
            viewer.displayItemType = MCModelViewer.DisplayItemType.UNIT;
            // One cube is the only spawned model that Take can photograph.
            viewer.DisplayModel_SpawnedList = new System.Collections.Generic.List<GameObject> { GameObject.CreatePrimitive(PrimitiveType.Cube) };
            try { Assert.True(MC_UnitPhoto.Take(unit)); }
            finally { (viewer.displayItemType, viewer.DisplayModel_SpawnedList) = (kind, shown); }

            // The photo is saved as "Photo_" + unit name + "_.png" in CustomIcons, and its width
            // must equal MC_UnitPhoto.Size.
            string png = Path.Combine(MCInit._instance.Path_CustomIcons, "Photo_Archer " + tag + "_.png");
            Assert.Equal(MC_UnitPhoto.Size, BigGustave.Png.Open(File.ReadAllBytes(png)).Width);
            // The unit's icon becomes the loaded photo, named without the "_.png" ending.
            Assert.Equal("Photo_Archer " + tag, unit.Entity.SpriteIcon.name);
            Assert.Equal(MC_UnitPhoto.Size, unit.Entity.SpriteIcon.texture.height);
        }
    }
}
