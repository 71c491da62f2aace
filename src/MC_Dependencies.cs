/*
 * Finds which custom assets refer to a given weapon, projectile or unit and re-saves them so edits
 * spread through the chain projectile → weapon → unit → faction. The three lookup methods scan the
 * database lists held by MC_DatabaseMaster._instance, skip entries that are not custom, and match
 * by DatabaseID. ResaveDependents walks the chain recursively, with one shared set so no asset is
 * saved twice. The same lookups also build the delete dialog's "used in" text, remove a deleted
 * unit from faction rosters and produce a faction log report.
 */
using System;
using System.Collections.Generic;
using Landfall.TABS;
using GarneNo.Database;
using UnityEngine;

namespace GarneNo
{
    /// <summary>
    /// Carry editor modifications through the whole dependency chain.
    /// Assets only hold GUIDs, so a change to one asset is only picked up by
    /// the assets that use it once they are saved again. This finds the
    /// custom dependents and re-saves them against the current object.
    /// </summary>
    public static class MC_Dependencies
    {
        /// <summary>
        /// Only IDs whose m_modID is below -1 count as custom, so every lookup here ignores entries
        /// that fail this test.
        /// </summary>
        private static bool IsCustom(DatabaseID id) => id.m_modID < -1;

        /// <summary>
        /// Returns the entity GUID of the weapon's WeaponItem, or default(DatabaseID) when the
        /// object is null or has no WeaponItem.
        /// </summary>
        private static DatabaseID WeaponID(GameObject weapon)
        {
            var item = weapon != null ? weapon.GetComponent<WeaponItem>() : null;
            return item != null ? item.Entity.GUID : default(DatabaseID);
        }

        /// <summary>
        /// Same pattern as WeaponID, but it reads the ProjectileEntity component.
        /// </summary>
        private static DatabaseID ProjectileID(GameObject projectile)
        {
            var entity = projectile != null ? projectile.GetComponent<ProjectileEntity>() : null;
            return entity != null ? entity.Entity.GUID : default(DatabaseID);
        }

        /// <summary>Weapons whose firearm fires this projectile.</summary>
        public static List<GameObject> WeaponsUsingProjectile(DatabaseID projectileID)
        {
            var result = new List<GameObject>();
            foreach (var weapon in MC_DatabaseMaster._instance.db.WeaponList)
            {
                if (weapon == null || !IsCustom(WeaponID(weapon))) continue;
                // The true argument lets inactive children be found too, so a firearm on a
                // disabled child object still counts.
                var firearm = weapon.GetComponentInChildren<RangeWeapon>(true);
                if (firearm != null && ProjectileID(firearm.ObjectToSpawn) == projectileID) result.Add(weapon);
            }
            return result;
        }

        /// <summary>Units that equip this weapon in either hand.</summary>
        public static List<UnitBlueprint> UnitsUsingWeapon(DatabaseID weaponID)
        {
            var result = new List<UnitBlueprint>();
            foreach (var entity in MC_DatabaseMaster._instance.db.UnitList)
            {
                var unit = entity as UnitBlueprint;
                if (unit == null || !IsCustom(unit.Entity.GUID)) continue;
                // Both hands are checked in one condition, so a unit holding the weapon in both
                // hands is still added only once.
                if (WeaponID(unit.RightWeapon) == weaponID || WeaponID(unit.LeftWeapon) == weaponID) result.Add(unit);
            }
            return result;
        }

        /// <summary>Factions whose roster contains this unit.</summary>
        public static List<Faction> FactionsUsingUnit(DatabaseID unitID)
        {
            var result = new List<Faction>();
            foreach (var entity in MC_DatabaseMaster._instance.db.FactionList)
            {
                var faction = entity as Faction;
                if (faction == null || !IsCustom(faction.Entity.GUID) || faction.Units == null) continue;
                // The break stops at the first match, so a faction that lists the unit twice still
                // shows up once.
                foreach (var unit in faction.Units) { if (unit != null && unit.Entity != null && unit.Entity.GUID == unitID) { result.Add(faction); break; } }
            }
            return result;
        }

        private static void Save(DatabaseID id, AssetType type)
        {
            // The display name is looked up from the GUID and passed as both name arguments of the
            // save call.
            var name = MC_DatabaseMaster._instance.GetDisplayNameFromGUID(id, type);
            MC_SaveLoad._instance.Save(id, type, name, name);
        }

        /// <summary>
        /// Re-save everything in the chain leading from a changed asset, so its
        /// editor modifications actually propagate.
        /// </summary>
        public static void ResaveDependents(DatabaseID id, AssetType type) => ResaveDependents(id, type, new HashSet<string>());

        /// <summary>
        /// A unit change stops at factions, a weapon change goes on to units and a projectile
        /// change goes on to weapons. The set keys carry a type letter (F, U, W) so IDs of
        /// different asset types cannot collide. Each nested call has its own try, so a failure
        /// deeper down is logged there and the outer loop moves on to its next asset.
        /// </summary>
        private static void ResaveDependents(DatabaseID id, AssetType type, HashSet<string> done)
        {
            try
            {
                switch (type)
                {
                    case AssetType.UNIT:
                        foreach (var faction in FactionsUsingUnit(id))
                        {
                            // HashSet.Add returns false for a key that is already present, so a
                            // faction reached through several units is sanitized and saved only
                            // once.
                            if (!done.Add("F" + faction.Entity.GUID)) continue;
                            MC_Compat.SanitizeFaction(faction);
                            Save(faction.Entity.GUID, AssetType.FACTION);
                        }
                        break;
                    case AssetType.WEAPON:
                        foreach (var unit in UnitsUsingWeapon(id))
                        {
                            if (!done.Add("U" + unit.Entity.GUID)) continue;
                            // The unit is saved before recursing, so its factions are re-saved
                            // against the updated unit.
                            Save(unit.Entity.GUID, AssetType.UNIT);
                            ResaveDependents(unit.Entity.GUID, AssetType.UNIT, done);
                        }
                        break;
                    case AssetType.PROJECTILE:
                        foreach (var weapon in WeaponsUsingProjectile(id))
                        {
                            // The GUID is read again from the weapon object, because the recursion
                            // and the key need the weapon's own ID.
                            var wid = WeaponID(weapon);
                            if (!done.Add("W" + wid)) continue;
                            Save(wid, AssetType.WEAPON);
                            ResaveDependents(wid, AssetType.WEAPON, done);
                        }
                        break;
                }
            }
            catch (Exception e) { Debug.LogError("UC++ : updating items that use " + type + " " + id + " failed: " + e); }
        }

        /// <summary>
        /// "Used in" text for the Delete dialog, so the assets that depend on
        /// this one are visible before you confirm.
        /// </summary>
        public static string DescribeUsers(DatabaseID id, AssetType type)
        {
            var parts = new List<string>();
            switch (type)
            {
                case AssetType.WEAPON:
                    foreach (var unit in UnitsUsingWeapon(id)) parts.Add("unit " + MC_DatabaseMaster._instance.GetDisplayNameFromItem(unit, AssetType.UNIT));
                    break;
                case AssetType.UNIT:
                    foreach (var faction in FactionsUsingUnit(id)) parts.Add("faction " + MC_DatabaseMaster._instance.GetDisplayNameFromItem(faction, AssetType.FACTION));
                    break;
                case AssetType.PROJECTILE:
                    foreach (var weapon in WeaponsUsingProjectile(id)) parts.Add("weapon " + MC_DatabaseMaster._instance.GetDisplayNameFromItem(weapon, AssetType.WEAPON));
                    break;
            }
            // An empty string means nothing depends on the asset.
            if (parts.Count == 0) return "";
            // At most six entries are shown. For example, nine users give six names followed by
            // "+3 more".
            if (parts.Count > 6) { var extra = parts.Count - 6; parts.RemoveRange(6, extra); parts.Add("+" + extra + " more"); }
            return string.Join(", ", parts.ToArray());
        }

        /// <summary>Remove a unit from every custom faction's roster (UC++ delete).</summary>
        public static void RemoveUnitFromFactions(DatabaseID unitID)
        {
            // Each matching faction gets a new roster array and is saved once.
            foreach (var faction in FactionsUsingUnit(unitID))
            {
                var remaining = new List<UnitBlueprint>();
                foreach (var unit in faction.Units)
                {
                    // Null units and units with no Entity are also left out. For example, the
                    // roster [A, null, B, A] with A removed becomes [B].
                    if (unit != null && unit.Entity != null && unit.Entity.GUID != unitID) remaining.Add(unit);
                }
                faction.Units = remaining.ToArray();
                Save(faction.Entity.GUID, AssetType.FACTION);
            }
        }

        /// <summary>Log every UC++ faction and whether its roster loaded intact (no missing units).</summary>
        public static void LogFactionReport()
        {
            foreach (var entity in MC_DatabaseMaster._instance.db.FactionList)
            {
                var faction = entity as Faction;
                if (faction == null || !IsCustom(faction.Entity.GUID)) continue;
                // A null roster is reported as units=0 and its unit list is skipped.
                var n = faction.Units != null ? faction.Units.Length : 0;
                var report = "UC++ faction '" + faction.Entity.Name + "' units=" + n + " secret=" + faction.IsSecret + " lockSecrets=" + faction.LockSecrets + " :";
                if (faction.Units != null) foreach (var unit in faction.Units)
                {
                    // A null slot is logged as [missing]. A unit with an unlock key shows it after
                    // "locked:".
                    if (unit == null) report += " [missing]"; else report += " [" + unit.Entity.Name + (string.IsNullOrEmpty(unit.Entity.UnlockKey) ? "" : " locked:" + unit.Entity.UnlockKey) + "]";
                }
                MC_Log.Info(report);
            }
        }
    }
}
