using System;
using System.Collections.Generic;
using System.Reflection;
using Landfall.TABS;
using GarneNo.Database;
using UnityEngine;

namespace GarneNo
{
    // A rider, mount or summon can be saved before the mod that adds it has loaded. The game leaves
    // the ones it cannot find empty, so the saved id and name are kept so they can be looked up
    // again as soon as that mod has loaded.
    public static class MC_UnitRefs
    {
        private static MC_DatabaseMaster Db { get { return MC_DatabaseMaster._instance; } }

        private static readonly List<Pending> pending = new List<Pending>();
        private static readonly HashSet<string> sameIdLogged = new HashSet<string>();

        // Two units can share a name but have different ids, so a lookup by name may return the
        // wrong one. Accept a blueprint that carries exactly the saved id, or one named like the
        // saved reference.
        public static bool Fits(object found, DatabaseID id, string name)
        {
            UnitBlueprint asset = found as UnitBlueprint;
            // The cast tests for a true null reference; the second test also catches a destroyed
            // Unity object, which compares equal to null.
            if ((object)asset == null || asset == null) return false;
            try
            {
                // the exact blueprint, whatever it is named now: the id is the real identity
                if (Db.GetItemGUID(asset, AssetType.UNIT) == id)
                {
                    // HashSet.Add is false for a name already seen, so each renamed reference is
                    // logged only once.
                    if (!String.IsNullOrEmpty(name) && !String.Equals(Db.GetDisplayNameFromItem(asset, AssetType.UNIT), name, StringComparison.OrdinalIgnoreCase)
                        && sameIdLogged.Add(name))
                        MC_Log.Info("UC++ : a saved reference to \"" + name + "\" (" + MC_Compat.EncodeID(id) + ") loads as \"" + Db.GetDisplayNameFromItem(asset, AssetType.UNIT) + "\", which has the same ID.");
                    return true;
                }

                // With no saved name there is nothing to compare against, so any blueprint
                // returned is accepted.
                if (String.IsNullOrEmpty(name)) return true;
                // another registration (mod load order), the Database still knows the name
                return String.Equals(Db.GetDisplayNameFromItem(asset, AssetType.UNIT), name, StringComparison.OrdinalIgnoreCase)
                    || String.Equals(asset.name, name, StringComparison.OrdinalIgnoreCase)
                    || (asset.Entity != null && String.Equals(asset.Entity.Name, name, StringComparison.OrdinalIgnoreCase));
            }
            catch (Exception) { return false; }
        }

        private class Pending
        {
            public UnitBlueprint owner;     // the unit
            /// <summary>
            /// -1 marks an entry that is not a rider slot.
            /// </summary>
            public int rider = -1;          // .Riders index (or -1)
            public bool mount;              // .Mount
            public RangeWeapon spawner;     // a weapon's unitToSpawn
            public DatabaseID id;
            public string name;

            public string Where()
            {
                if (spawner != null) return "the unit weapon " + spawner.name + " spawns";
                // The index is shown counting from one: index 0 prints "rider 1".
                return (mount ? "mount of " : "rider " + (rider + 1) + " of ") + (owner != null ? owner.name : "?");
            }
        }

        public static void WaitRider(UnitBlueprint owner, int index, DatabaseID id, string name) { Add(new Pending { owner = owner, rider = index, id = id, name = name }); }
        /// <summary>
        /// No name is kept for a mount, so it can only be looked up by id.
        /// </summary>
        public static void WaitMount(UnitBlueprint owner, DatabaseID id) { Add(new Pending { owner = owner, mount = true, id = id }); }
        public static void WaitSpawn(RangeWeapon spawner, DatabaseID id, string name) { Add(new Pending { spawner = spawner, id = id, name = name }); }

        private static void Add(Pending p)
        {
            // A default id has nothing to look up, so it is never queued.
            if (p.id == default(DatabaseID)) return;
            // One entry per slot: a new wait for the same owner, spawner, mount flag and rider
            // index replaces the old one.
            pending.RemoveAll(delegate(Pending o) { return o.owner == p.owner && o.spawner == p.spawner && o.mount == p.mount && o.rider == p.rider; });
            pending.Add(p);
        }

        // the saved id of a rider or mount whose reference was not there or empty at load (-1, no import)
        public static bool SavedRider(UnitBlueprint owner, int index, out DatabaseID id, out string name)
        {
            Pending p = pending.Find(delegate(Pending o) { return o.owner == owner && o.rider == index; });
            id = p == null ? default(DatabaseID) : p.id;
            name = p != null ? p.name : "";
            return p != null;
        }

        public static bool SavedMount(UnitBlueprint owner, out DatabaseID id)
        {
            Pending p = pending.Find(delegate(Pending o) { return o.owner == owner && o.mount; });
            id = p == null ? default(DatabaseID) : p.id;
            return p != null;
        }

        public static bool SavedSpawn(RangeWeapon spawner, out DatabaseID id, out string name)
        {
            // Rider and mount entries have no spawner, so a null spawner must not match them.
            Pending p = pending.Find(delegate(Pending o) { return o.spawner != null && o.spawner == spawner; });
            id = p == null ? default(DatabaseID) : p.id;
            name = p != null ? p.name : "";
            return p != null;
        }

        // fill in what the mods that define the units have added since
        public static void Retry(string when, bool report)
        {
            if (pending.Count == 0) return;
            int filled = 0;
            // Walk backwards so RemoveAt does not shift entries still to be visited.
            for (int i = pending.Count - 1; i >= 0; i--)
            {
                Pending p = pending[i];
                try
                {
                    // A destroyed owner or weapon compares equal to null, so its entry is dropped.
                    if (p.spawner == null && p.owner == null) { pending.RemoveAt(i); continue; }
                    // If the slot was filled in since, drop it.
                    if (Still(p)) { pending.RemoveAt(i); continue; }

                    // Mounts carry no saved name and are found by id only; riders and summons also
                    // pass the name.
                    UnitBlueprint found = p.mount
                        ? Db.GetItemByGUID(p.id, AssetType.UNIT) as UnitBlueprint
                        : MC_ItemSerializer._instance.FindUnitRef(p.id, p.name);
                    // Not found yet: the entry stays for the next Retry.
                    if (found == null) continue;

                    Put(p, found);
                    pending.RemoveAt(i);
                    filled++;
                }
                catch (Exception ex)
                {
                    Debug.LogWarning("UC++ : could not fill in " + p.Where() + ": " + ex.Message);
                    // A failing entry is dropped so it does not throw again on every retry.
                    pending.RemoveAt(i);
                }
            }
            if (filled > 0) MC_Log.Info("UC++ : filled in " + filled + " saved rider/mount/summon reference(s) " + when);
            if (report && pending.Count > 0)
                foreach (Pending p in pending)
                    MC_Log.Info("UC++ : " + p.Where() + " is \"" + p.name + "\" (" + MC_Compat.EncodeID(p.id) + "), not loaded yet (a mod that adds it may load later, or it is missing). It stays saved and is tried again on the next scene.");
        }

        private static bool Still(Pending p)
        {
            if (p.spawner != null) return p.spawner.unitToSpawn != null;
            if (p.mount) return p.owner.Mount != null;
            UnitBlueprint[] riders = ridersField.GetValue(p.owner) as UnitBlueprint[];
            // A missing array or an index past its end leaves nothing to fill, so the entry counts
            // as done.
            return riders == null || p.rider >= riders.Length || riders[p.rider] != null;
        }

        /// <summary>
        /// Riders is not public and is reached by reflection; if it is not found, Still throws and
        /// Retry drops the entry.
        /// </summary>
        private static readonly FieldInfo ridersField = typeof(UnitBlueprint).GetField("Riders", BindingFlags.NonPublic | BindingFlags.Instance);

        // A summon weapon may be carried by several units: the empty unitToSpawn of every copy of
        // the weapon is filled too, matched through its own weapon id, never by name.
        private static void FillCopies(RangeWeapon spawner, UnitBlueprint u)
        {
            DatabaseID target = WeaponId(spawner.gameObject);
            // Without a weapon id no copy can be matched.
            if (target == default(DatabaseID) || Db.db == null) return;
            int n = 0;
            foreach (IDatabaseEntity o in Db.db.UnitList)
            {
                UnitBlueprint unit = (UnitBlueprint)o;
                if (unit == null) continue;
                foreach (GameObject hand in new[] { unit.RightWeapon, unit.LeftWeapon })
                {
                    // The spawner's own weapon was already set by Put; other weapons must share
                    // its weapon id.
                    if (hand == null || hand == spawner.gameObject || WeaponId(hand) != target) continue;
                    foreach (RangeWeapon copy in hand.GetComponentsInChildren<RangeWeapon>(true))
                        if (copy.unitToSpawn == null) { copy.unitToSpawn = u; n++; }
                }
            }
            if (n > 0) MC_Log.Info("UC++ : " + n + " unit(s) carrying " + spawner.name + " now spawn " + u.name);
        }

        private static DatabaseID WeaponId(GameObject w)
        {
            try
            {
                // The WeaponItem is looked for above the weapon first, then anywhere under its
                // root.
                WeaponItem item = w.GetComponentInParent<WeaponItem>() ?? w.transform.root.GetComponentInChildren<WeaponItem>(true);
                return item != null && item.Entity != null ? item.Entity.GUID : default(DatabaseID);
            }
            catch (Exception) { return default(DatabaseID); }
        }

        private static void Put(Pending p, UnitBlueprint u)
        {
            if (p.spawner != null) { p.spawner.unitToSpawn = u; FillCopies(p.spawner, u); }
            else if (p.mount) p.owner.Mount = u;
            else ((UnitBlueprint[])ridersField.GetValue(p.owner))[p.rider] = u;
        }
    }
}
