// Picker tab assignment. A unit is cross-referenced through its factions'
// own unit lists; saved designs, premades and mod content get their own tabs,
// and props also land on a tab for their gear slot.
using System;
using System.Collections.Generic;
using System.Linq;
using Landfall.TABS;
using GarneNo.Database;
using UnityEngine;

namespace GarneNo
{
    /// <summary>
    /// Assigns each item of a supported asset type to one or more picker tabs and counts the items
    /// on each tab. For first maps each object a faction carries to the names of the factions
    /// carrying it, through Collect and Own. It then walks items 0 to count-1 and merges those
    /// faction names with the saved-design, registered-tab, mod and gear-slot rules into one set
    /// per item. Tabs registered through AddToTab are static state kept across calls, and they
    /// decide both an item's tab and where that tab sits in the returned list. Failures while
    /// reading factions, items or save files are swallowed, so the result is built from whatever
    /// succeeded.
    /// </summary>
    public static class MC_PickerCategories
    {
        public const string All = "All";
        public const string Custom = "Custom";
        public const string Mods = "Modded";
        public const string Other = "Other";

        // mode:name -> tab, filled through AddToTab.
        public static readonly Dictionary<string, string> Tabs = new Dictionary<string, string>();
        /// <summary>
        /// Tab names in first-registration order; entries are never removed, so a tab keeps its
        /// place even after every name under it moves elsewhere.
        /// </summary>
        private static readonly List<string> tabOrder = new List<string>();

        // Adds (or re-homes) a unit name under a tab; order is kept intact.
        public static void AddToTab(AssetType mode, string name, string tab)
        {
            // The key is the enum name, a colon and the name, such as UNIT:Knight; a second call
            // for the same pair overwrites, so AddToTab(UNIT, "Knight", "A") then AddToTab(UNIT,
            // "Knight", "B") maps Knight to B while tabOrder holds both A and B.
            Tabs[mode + ":" + name] = tab;
            if (!tabOrder.Contains(tab)) tabOrder.Add(tab);
        }

        // The order the gear tabs are listed in.
        private static readonly UnitRig.GearType[] gearOrder = new UnitRig.GearType[]
        {
            UnitRig.GearType.Head, UnitRig.GearType.Necklace, UnitRig.GearType.Shoulders,
            UnitRig.GearType.Torso, UnitRig.GearType.Arms, UnitRig.GearType.Wrist,
            UnitRig.GearType.Hands, UnitRig.GearType.Waist, UnitRig.GearType.Legs,
            UnitRig.GearType.Feet, UnitRig.GearType.Handheld, UnitRig.GearType.Other
        };

        // Tab label for each gear slot.
        public static string GearName(UnitRig.GearType g)
        {
            switch (g)
            {
                case UnitRig.GearType.Head: return "Head";
                case UnitRig.GearType.Necklace: return "Neck";
                case UnitRig.GearType.Shoulders: return "Shoulders";
                case UnitRig.GearType.Torso: return "Torso";
                case UnitRig.GearType.Arms: return "Arms";
                case UnitRig.GearType.Wrist: return "Wrists";
                case UnitRig.GearType.Hands: return "Hands";
                case UnitRig.GearType.Waist: return "Waist";
                case UnitRig.GearType.Legs: return "Legs";
                case UnitRig.GearType.Feet: return "Feet";
                case UnitRig.GearType.Handheld: return "Held items";
                // GearType.Other and any slot not listed above share this label.
                default: return "Other gear";
            }
        }

        // Which asset types the picker sorts into tabs.
        public static bool Supports(AssetType mode)
        {
            switch (mode)
            {
                case AssetType.UNIT:
                case AssetType.WEAPON:
                case AssetType.PROJECTILE:
                case AssetType.PROP:
                case AssetType.COMBATMOVE:
                case AssetType.UNITBASE:
                    return true;
                default:
                    return false;
            }
        }

        // For the picker: every item's tabs, plus per-tab counts. Item -> owning
        // faction names is read off each faction's own unit lists. Saved designs
        // of a mod go to Custom (or stay with their premade faction), names
        // registered through AddToTab go to their tab, and mod content nothing
        // else claimed goes to Modded.
        public static List<KeyValuePair<string, int>> For(AssetType mode, int count, out Dictionary<int, HashSet<string>> of)
        {
            // The out map is created before the early return, so callers get an empty map, not
            // null, even when the returned list is null.
            of = new Dictionary<int, HashSet<string>>();
            if (!Supports(mode) || count <= 0) return null;

            var owners = new Dictionary<UnityEngine.Object, HashSet<string>>();
            var factions = new List<string>();   // faction order, for the leftovers
            try
            {
                // Factions are walked by index so the leftover faction tabs later follow that
                // order; an exception partway keeps whatever owners were gathered before it.
                foreach (var f in MCCreator._instance.db.FactionList.OfType<Faction>().OrderBy(x => x.index))
                {
                    if (f == null || f.Units == null) continue;
                    var faction = FactionName(f);
                    if (string.IsNullOrEmpty(faction)) continue;
                    if (!factions.Contains(faction)) factions.Add(faction);
                    foreach (var u in f.Units)
                        if (u != null) Collect(mode, u, faction, owners);
                }
            }
            catch (Exception e)
            {
                UnityEngine.Debug.LogWarning("UC++ : picker categories (factions) failed: " + e.Message);
            }

            var savedNames = SavedNames(mode);
            var counts = new Dictionary<string, int>();
            var gearCounts = new Dictionary<string, int>();
            // Projectiles are read from the database's projectile array rather than through
            // GetItemByIndex; an index past its end or a null entry gives a null item, which ends
            // up under Other.
            var projectiles = mode == AssetType.PROJECTILE ? MC_DatabaseMaster._instance.db.GetProjectiles() : null;
            for (int i = 0; i < count; i++)
            {
                var tabs = new HashSet<string>();
                try
                {
                    object item = projectiles == null
                        ? MC_DatabaseMaster._instance.GetItemByIndex(i, mode)
                        : (i < projectiles.Length && projectiles[i] != null ? (object)projectiles[i].gameObject : null);

                    // Match the item's GameObject against what the factions carry.
                    if (item is Component c0) item = c0.gameObject;
                    UnityEngine.Object src = item as UnityEngine.Object;
                    HashSet<string> owned;
                    // owners is keyed by the objects Collect stored, so only the same object
                    // instance picks up its factions here.
                    if (src != null && owners.TryGetValue(src, out owned)) tabs.UnionWith(owned);

                    // Int items have no name or mod id, so they skip the rules below and land only
                    // on faction tabs or Other.
                    if (item != null && !(item is int))
                    {
                        int modId = MC_DatabaseMaster._instance.GetItemGUID(item, mode).m_modID;
                        // Mod ids from -2 through 0 count as not modded; any id outside that range
                        // is treated as mod content.
                        bool mod = modId < -2 || modId > 0;
                        string name = MC_DatabaseMaster._instance.GetDisplayNameFromItem(item, mode);
                        bool own = MC_DatabaseMaster._instance.IsOwn(item);
                        // A name in Tabs only counts for items IsOwn accepts; other items fall
                        // through to the faction and Modded rules.
                        bool known = own && name != null && Tabs.ContainsKey(mode + ":" + name);

                        // An unregistered saved design goes to Custom, unless it is a unit
                        // PremadeUnit accepts, in which case it keeps only the faction tabs
                        // already gathered.
                        if (mod && own && savedNames.Contains(name) && !known)
                        {
                            if (!(mode == AssetType.UNIT && own && PremadeUnit(item, name, tabs)))
                                tabs.Add(Custom);
                        }

                        string t;
                        // A registered tab is added alongside any faction tabs; Modded is used
                        // only when nothing, neither a faction nor Custom, has claimed a mod item.
                        if (known && Tabs.TryGetValue(mode + ":" + name, out t))
                            tabs.Add(t);
                        else if (tabs.Count == 0 && mod)
                            tabs.Add(Mods);
                    }
                }
                catch { }
                // An item whose lookup threw keeps whatever tabs it had before the exception, and
                // falls to Other only if it had none.
                if (tabs.Count == 0) tabs.Add(Other);

                // Props also fall on a gear tab by their gear slot, and only gear.
                if (mode == AssetType.PROP)
                {
                    try
                    {
                        // The prop is fetched again by index; a prop without a CharacterItem gets
                        // no gear tab.
                        var go = MC_DatabaseMaster._instance.GetItemByIndex(i, mode) as GameObject;
                        var prop = go != null ? go.GetComponent<CharacterItem>() : null;
                        if (prop != null)
                        {
                            string g = GearName(prop.GearT);
                            tabs.Add(g);
                            int gc;
                            gearCounts.TryGetValue(g, out gc);
                            // gearCounts duplicates the gear entries in counts and is only used to
                            // list gear tabs in slot order.
                            gearCounts[g] = gc + 1;
                        }
                    }
                    catch { }
                }

                of[i] = tabs;
                foreach (var t in tabs)
                {
                    int c;
                    counts.TryGetValue(t, out c);
                    // Counts are per tab, not per item: an item on a faction tab and on Custom
                    // adds one to each, so tab counts can sum to more than count.
                    counts[t] = c + 1;
                }
            }

            // The result runs All, gear tabs in gearOrder, registered tabs, Custom, remaining
            // factions, Modded, then Other.
            var list = new List<KeyValuePair<string, int>>();
            // All reports count itself rather than a sum of the tab counts.
            list.Add(new KeyValuePair<string, int>(All, count));   // first, always the set size
            foreach (var g in gearOrder)
            {
                string gear = GearName(g);
                int gc;
                if (gearCounts.TryGetValue(gear, out gc) && gc > 0)
                    list.Add(new KeyValuePair<string, int>(gear, gc));
            }
            // Registered tabs that got no items in this call are left out.
            foreach (var t in tabOrder)
                if (counts.ContainsKey(t)) list.Add(new KeyValuePair<string, int>(t, counts[t]));
            if (counts.ContainsKey(Custom)) list.Add(new KeyValuePair<string, int>(Custom, counts[Custom]));
            // A faction already listed as a registered tab, or named Custom, is not listed again
            // here.
            foreach (var t in factions)
                if (t != Custom && !tabOrder.Contains(t) && counts.ContainsKey(t))
                    list.Add(new KeyValuePair<string, int>(t, counts[t]));
            if (counts.ContainsKey(Mods)) list.Add(new KeyValuePair<string, int>(Mods, counts[Mods]));
            if (counts.ContainsKey(Other)) list.Add(new KeyValuePair<string, int>(Other, counts[Other]));
            return list;
        }

        // Names of my saved items of this type.
        private static HashSet<string> SavedNames(AssetType mode)
        {
            var set = new HashSet<string>();
            try
            {
                string prefix = "MC_" + mode + "_";
                // Files are matched by name only: MC_UNIT_Knight.mc under the prefix MC_UNIT_
                // yields Knight; a missing or unreadable folder leaves the set empty.
                foreach (var f in System.IO.Directory.GetFiles(MCInit._instance.Path_SaveFiles, prefix + "*.mc"))
                {
                    var fileName = System.IO.Path.GetFileNameWithoutExtension(f);
                    set.Add(fileName.Substring(prefix.Length));
                }
            }
            catch { }
            return set;
        }

        // A unit counts as premade when the hooks say so or when one of its
        // factions is UC++ Legends.
        private static bool PremadeUnit(object item, string display, HashSet<string> factions)
        {
            // An exception from the hook counts as not premade and falls through to the faction
            // check.
            try { if (MC_Hooks.Premade(display)) return true; } catch { }
            // The set passed in is the item's tabs so far, which at the call in For holds only
            // faction names from owners.
            foreach (var f in factions)
                if (f != null && f.Trim() == "UC++ Legends") return true;
            return false;
        }

        // Faction's display name, cleaned up where it can be; the raw name otherwise.
        private static string FactionName(Faction f)
        {
            try
            {
                string raw = MC_DatabaseMaster._instance.GetDisplayNameFromItem(f, AssetType.FACTION);
                string pretty = MC_Names.Pretty(raw);
                // Falls back to the raw display name when cleaning yields nothing, and to the
                // object's name if the lookup throws.
                return string.IsNullOrEmpty(pretty) ? raw : pretty;
            }
            catch { return f.name; }
        }

        // What a unit carries to which faction, matching how the pickers offer it.
        internal static void Collect(AssetType mode, UnitBlueprint u, string faction, Dictionary<UnityEngine.Object, HashSet<string>> owners)
        {
            // Each case stores objects in the form For later looks up; modes without a case add
            // nothing.
            switch (mode)
            {
                case AssetType.UNIT:
                    Own(owners, u, faction);
                    break;
                case AssetType.WEAPON:
                    Own(owners, u.RightWeapon, faction); Own(owners, u.LeftWeapon, faction);
                    break;
                case AssetType.PROJECTILE:
                    foreach (var w in new[] { u.RightWeapon, u.LeftWeapon })
                    {
                        if (w == null) continue;
                        // Inactive children are included, so disabled ranged parts still register
                        // the projectile they spawn.
                        foreach (var rw in w.GetComponentsInChildren<RangeWeapon>(true))
                            Own(owners, rw.ObjectToSpawn, faction);
                    }
                    break;
                case AssetType.PROP:
                    if (u.m_props != null) foreach (var p in u.m_props) Own(owners, p, faction);
                    break;
                case AssetType.COMBATMOVE:
                    if (u.objectsToSpawnAsChildren != null) foreach (var o in u.objectsToSpawnAsChildren) Own(owners, o, faction);
                    break;
                case AssetType.UNITBASE:
                    Own(owners, u.UnitBase, faction);
                    break;
            }
        }

        private static void Own(Dictionary<UnityEngine.Object, HashSet<string>> owners, UnityEngine.Object item, string faction)
        {
            if (item == null) return;
            HashSet<string> set;
            // The set is created on first sighting, and a faction carrying the same object on
            // several units is stored once.
            if (!owners.TryGetValue(item, out set)) { set = new HashSet<string>(); owners[item] = set; }
            set.Add(faction);
        }
    }
}
