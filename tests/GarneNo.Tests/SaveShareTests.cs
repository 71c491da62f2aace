using System.IO;
using GarneNo.Assets;
using GarneNo.Database;
using Landfall.TABS;
using UnityEngine;
using Xunit;

namespace GarneNo.Tests
{
    public class SaveShareTests
    {
        static MC_DatabaseMaster Db => MC_DatabaseMaster._instance;
        static string Saved(AssetType t, string name) => Path.Combine(MCInit._instance.Path_SaveFiles, "MC_" + t + "_" + name + ".mc");

        // A copy of a game item under a new name, as the creator's CloneItem makes it.
        static T Clone<T>(string from, string name, AssetType t) where T : class
        {
            object item = MC_AssetHandler._instance.CloneAsset(Db.GetItemGUID(Db.GetItemByName(from, t), t), t);
            Db.SetItemName(item, name, t);
            return (T)item;
        }

        static void Save(object item, AssetType t)
        {
            string name = Db.GetDisplayNameFromItem(item, t);
            MC_SaveLoad._instance.Save(Db.GetItemGUID(item, t), t, name, name);
        }

        // An archer with a custom bow that shoots a custom arrow, each saved; the names carry a tag.
        static UnitBlueprint MakeArcher(string tag)
        {
            var arrow = Clone<GameObject>("Arrow", "Arrow " + tag, AssetType.PROJECTILE);
            arrow.GetComponentInChildren<ProjectileHit>().damage = 77f;
            var bow = Clone<GameObject>("Bow", "Bow " + tag, AssetType.WEAPON);
            bow.GetComponentInChildren<RangeWeapon>().ObjectToSpawn = arrow;
            bow.GetComponentInChildren<RangeWeapon>().spread = 3.5f;
            var unit = Clone<UnitBlueprint>("Archer", "Archer " + tag, AssetType.UNIT);
            unit.RightWeapon = bow;
            unit.health = 321f;
            Save(arrow, AssetType.PROJECTILE);
            Save(bow, AssetType.WEAPON);
            Save(unit, AssetType.UNIT);
            return unit;
        }

        [Fact]
        public void AUnitSavedWithItsWeaponAndProjectileLoadsBackWithTheSameValuesAndLinks()
        {
            TestGame.Menu();
            string tag = "RT " + System.Guid.NewGuid().ToString("N").Substring(0, 6);
            UnitBlueprint made = MakeArcher(tag);
            foreach (var (t, n) in new[] { (AssetType.UNIT, "Archer "), (AssetType.WEAPON, "Bow "), (AssetType.PROJECTILE, "Arrow ") })
            {
                Assert.True(File.Exists(Saved(t, n + tag)));
                MC_AssetHandler._instance.DestroyAsset(Db.GetItemGUID(Db.GetOwnItemByName(n + tag, t), t), t);
            }
            Assert.Null(Db.GetOwnItemByName("Archer " + tag, AssetType.UNIT));

            foreach (var (t, n) in new[] { (AssetType.PROJECTILE, "Arrow "), (AssetType.WEAPON, "Bow "), (AssetType.UNIT, "Archer ") })
                MC_SaveLoad._instance.LoadOne(t, Saved(t, n + tag));

            var unit = (UnitBlueprint)Db.GetOwnItemByName("Archer " + tag, AssetType.UNIT);
            Assert.Equal(321f, unit.health);
            Assert.Equal("Bow " + tag, Db.GetDisplayNameFromItem(unit.RightWeapon, AssetType.WEAPON));
            var range = unit.RightWeapon.GetComponentInChildren<RangeWeapon>();
            Assert.Equal(3.5f, range.spread);
            Assert.Equal("Arrow " + tag, Db.GetDisplayNameFromItem(range.ObjectToSpawn, AssetType.PROJECTILE));
            Assert.Equal(77f, range.ObjectToSpawn.GetComponentInChildren<ProjectileHit>().damage);
        }
    }
}
