using System;
using System.IO;
using System.Linq;
using GarneNo.Assets;
using GarneNo.Database;
using GarneNo.Fields;
using Landfall.TABS;
using UnityEngine;
using Xunit;

namespace GarneNo.Tests
{
    /// <summary>The creator's jobs that need no scene, with the controller state the creator sets.</summary>
    public class CreatorTests
    {
        static MCCreatorController Ctl => MCCreatorController._instance;
        static MC_DatabaseMaster Db => MC_DatabaseMaster._instance;

        /// <summary>EDIT's start: the selection, the mode, and the working copy as StartEdit sets them.</summary>
        static T Edit<T>(ModeType mode, AssetType type, string name)
        {
            TestGame.Menu();
            MC_FieldMaster._instance.CurrentlySelectedAssetID = Db.GetItemGUID(Db.GetItemByName(name, type), type);
            Ctl.CurrentMode = mode;
            Ctl.ActiveAsset = MC_AssetHandler._instance.PrepareForEdit(MC_FieldMaster._instance.CurrentlySelectedAssetID, type);
            Ctl.ActiveAssetID = Db.GetItemGUID(Ctl.ActiveAsset, type);
            return (T)Ctl.ActiveAsset;
        }

        static void Write(string param, object value, int list = 0, int parent = 0) => MC_AssetHandler._instance.DataToAsset(param, value, list, parent);
        static object Read(string param, int list = 0, int parent = 0) => MC_AssetHandler._instance.DataFromAsset(param, list, parent);

        [Fact]
        public void UnitFieldsHealthAndWeaponSlot()
        {
            var unit = Edit<UnitBlueprint>(ModeType.EDIT_UNIT, AssetType.UNIT, "Knight");
            DatabaseID halberd = Db.GetItemGUID(Db.GetItemByName("Halberd", AssetType.WEAPON), AssetType.WEAPON);
            Write("health", 777f);
            Write("RightWeapon", halberd);
            Assert.Equal(777f, unit.health);
            Assert.Equal(777f, Read("health"));
            Assert.Equal(halberd, Read("RightWeapon"));
            Ctl.CancelEdit();
        }

        [Fact]
        public void FactionFieldsColourAndUnitList()
        {
            var faction = Edit<Faction>(ModeType.EDIT_FACTION, AssetType.FACTION, "Farmer");
            DatabaseID archer = GameSeed.Unit("Archer").Entity.GUID;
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
            Write("Weapon:internalCooldown", 3.5f);
            Write("MCM:combo:steps", 5);
            Assert.Equal(3.5f, weapon.GetComponentInChildren<Weapon>().internalCooldown);
            Assert.Equal(3.5f, Read("Weapon:internalCooldown"));
            Assert.Equal(5, Read("MCM:combo:steps"));
            Assert.Equal(5, weapon.GetComponentInChildren<MC_MeleeCombo>().steps);
            Ctl.CancelEdit();
        }

        [Fact]
        public void ProjectileFieldBehaviourRow()
        {
            var projectile = Edit<GameObject>(ModeType.EDIT_PROJECTILES, AssetType.PROJECTILE, "Arrow");
            Write("MCB:xbuild:radius", 7f);
            Assert.Equal(7f, projectile.GetComponent<MC_ExplosionBuilder>().radius);
            Assert.Equal(7f, Read("MCB:xbuild:radius"));
            Ctl.CancelEdit();
        }
    }
}
