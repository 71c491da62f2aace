using System;
using System.Collections.Generic;
using UnityEngine;
using Landfall.TABS;
using DM;
using Sirenix.Serialization;

namespace GarneNo
{
    /// <summary>
    /// Keeps our custom units and factions registered in TABS's content database, gives access to
    /// its asset tables, and repairs colour indices that point outside the colour palette.
    /// </summary>
    public static class MC_Compat
    {
        private const System.Reflection.BindingFlags Flags = System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Static
            | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic;

        private static readonly List<UnitBlueprint> ourUnits = new List<UnitBlueprint>();
        private static readonly List<Faction> ourFactions = new List<Faction>();

        /// <summary>Earliest unscaled time of the next restore check.</summary>
        private static float nextRestoreCheck;

        /// <summary>Rate limited restore called from unit manager Update paths.</summary>
        public static void RestoreUserContentSoon()
        {
            // Called from Update paths, so the real restore runs at most every 0.5 s of unscaled
            // time.
            if (Time.unscaledTime < nextRestoreCheck) return;
            nextRestoreCheck = Time.unscaledTime + 0.5f;
            RestoreUserContent();
        }

        /// <summary>Re adds every unit and faction we own that the game has dropped. Returns how many were put back.</summary>
        public static int RestoreUserContent()
        {
            int restored = 0;
            try
            {
                UserContentDatabase cont = ContentDatabase.Instance().UserContentDatabase;
                foreach (UnitBlueprint u in ourUnits)
                {
                    if (u == null) continue;
                    // Units flagged with missing components are revalidated even when still
                    // registered.
                    if (u.HasMissingComponents) Validated(u);
                    if (u.Entity == null) continue;
                    // Re-added only when the GUID lookup finds nothing, so present units are not
                    // duplicated.
                    if (cont.GetUnitBlueprint(u.Entity.GUID) == null) { ContentDatabase.Instance().AddUserUnitBlueprint(u); restored++; }
                }
                foreach (Faction f in ourFactions)
                {
                    if (f == null) continue;
                    if (f.Units != null)
                        foreach (UnitBlueprint u in f.Units)
                            if (u != null && u.HasMissingComponents) Validated(u);
                    if (f.Entity == null) continue;
                    if (cont.GetFaction(f.Entity.GUID) == null) { ContentDatabase.Instance().AddUserFaction(f); restored++; }
                }
            }
            catch (Exception e) { Debug.LogWarning("UC++ : could not restore custom content: " + e.Message); }
            if (restored > 0) MC_Log.Info("UC++ : the game refreshed its custom content and dropped " + restored + " UC++ item(s); put them back.");
            return restored;
        }

        /// <summary>
        /// A LandfallUnitDatabase to use for legacy loads: the game's own one found by reflection,
        /// or a new instance if it cannot be found.
        /// </summary>
        private static LandfallUnitDatabase legacyDb;
        public static LandfallUnitDatabase LegacyDb()
        {
            if (legacyDb == null)
            {
                // The static method is invoked with no target; if it is absent the call yields
                // null. Whatever is chosen is cached, so the lookup is never retried.
                legacyDb = (LandfallUnitDatabase)(typeof(LandfallUnitDatabase)
                    .GetMethod("GetDatabaseInternal", Flags)
                    ?.Invoke(null, null));
                if (legacyDb == null) legacyDb = ScriptableObject.CreateInstance<LandfallUnitDatabase>();
            }
            return legacyDb;
        }

        /// <summary>Current UnitEditorColorPalette used by spawned units.</summary>
        public static UnitEditorColorPalette ColorPalette
        {
            get { return ContentDatabase.Instance().GetUnitEditorColorPalette(); }
        }

        /// <summary>Maps old member names onto LandfallContentDatabase's field names.</summary>
        private static string MapListName(string legacyName)
        {
            switch (legacyName)
            {
                case "Weapons": return "m_weapons";
                case "CharacterProps": return "m_characterProps";
                case "UnitBases": return "m_unitBases";
                case "Projectiles": return "m_projectiles";
                case "CombatMoves": return "m_combatMoves";
                default: return legacyName;
            }
        }

        public static Dictionary<DatabaseID, GameObject> GetLandfallDict(string legacyName)
        {
            System.Reflection.FieldInfo fi = typeof(LandfallContentDatabase).GetField(
                MapListName(legacyName), Flags);
            return (Dictionary<DatabaseID, GameObject>)fi.GetValue(ContentDatabase.Instance().LandfallContentDatabase);
        }

        /// <summary>The asset loader's table of non streamable assets.</summary>
        private static Dictionary<DatabaseID, UnityEngine.Object> NonStreamableAssets()
        {
            System.Reflection.FieldInfo fi = typeof(AssetLoader).GetField(
                "m_nonStreamableAssets", Flags);
            return (Dictionary<DatabaseID, UnityEngine.Object>)fi.GetValue(ContentDatabase.Instance().AssetLoader);
        }

        /// <summary>Registers an asset the way TABS loads its own ones.</summary>
        public static void Register(string legacyName, DatabaseID id, GameObject obj)
        {
            if (obj == null) return;
            // Both tables get the object, replacing anything already under the id.
            GetLandfallDict(legacyName)[id] = obj;
            NonStreamableAssets()[id] = obj;
        }

        /// <summary>Removes an asset from both places TABS looks for it.</summary>
        public static void Unregister(string legacyName, DatabaseID id)
        {
            Dictionary<DatabaseID, GameObject> dict = GetLandfallDict(legacyName);
            GameObject existing;
            if (dict.TryGetValue(id, out existing))
            {
                dict.Remove(id);
                Dictionary<DatabaseID, UnityEngine.Object> nstream = NonStreamableAssets();
                UnityEngine.Object cached;
                // The streamable table entry is removed only if it still holds the same object, so
                // a different asset under that id is left alone.
                if (nstream.TryGetValue(id, out cached) && cached == (UnityEngine.Object)existing) nstream.Remove(id);
            }
        }

        /// <summary>Adds our unit to TABS and remembers it as ours for later revalidation.</summary>
        public static void AddUserUnit(UnitBlueprint unit)
        {
            if (unit == null) return;
            SanitizeUnit(unit);
            ContentDatabase.Instance().AddUserUnitBlueprint(unit);
            // Each blueprint is remembered once, though it is re-added to the database on every
            // call.
            if (!ourUnits.Contains(unit)) ourUnits.Add(unit);
        }

        /// <summary>
        /// Makes a unit safe before it enters TABS: clears its unlock key and validates it.
        /// </summary>
        public static void SanitizeUnit(UnitBlueprint unit)
        {
            if (unit != null && unit.Entity != null && !string.IsNullOrEmpty(unit.Entity.UnlockKey))
                unit.Entity.SetUnlockKey("");
            Validated(unit);
        }

        // ---------------------------------------------------- validation

        /// <summary>
        /// Marks a unit "validated" (drops the post-load missing-component flag) and clears any colour
        /// indices (in its props and weapons) that point outside the main colour palette so the game's
        /// recolour lookup falls back to the unit's own colours.
        /// </summary>
        public static void Validated(UnitBlueprint unit)
        {
            if (unit == null) return;
            try
            {
                // The flag is cleared even when no palette exists; colour indices are then left
                // unchanged.
                unit.HasMissingComponents = false;
                ColorPaletteData[] cols = ColorPalette?.Colors;
                if (cols == null || cols.Length == 0) return;
                if (unit.m_propData != null)
                    foreach (var item in unit.m_propData)
                        FixColours(item != null ? item.m_colors : null, cols.Length);
                FixColours(unit.RightWeaponData != null ? unit.RightWeaponData.m_colors : null, cols.Length);
                FixColours(unit.LeftWeaponData != null ? unit.LeftWeaponData.m_colors : null, cols.Length);
            }
            catch (Exception) { }
        }

        private static void FixColours(int[] c, int count)
        {
            if (c == null) return;
            for (int i = 0; i < c.Length; i++)
                if (c[i] < -1 || c[i] >= count) c[i] = -1;
        }

        /// <summary>
        /// Makes a custom faction visible: clears the secret flag, shows it on faction screens and
        /// stamps it as custom.
        /// </summary>
        public static void SanitizeFaction(Faction faction)
        {
            if (faction == null) return;
            // Set through reflection; skipped without error if the field is absent.
            typeof(Faction).GetField("m_isSecret", Flags)?.SetValue(faction, false);
            faction.m_displayFaction = true;
            faction.IsCustom = true;
            // Keep only the first unit per id, dropping null units and units without an entity.
            if (faction.Units != null)
            {
                var seen = new System.Collections.Generic.List<UnitBlueprint>();
                var ids = new System.Collections.Generic.HashSet<DatabaseID>();
                foreach (UnitBlueprint u in faction.Units)
                    if (u != null && u.Entity != null && ids.Add(u.Entity.GUID)) { SanitizeUnit(u); seen.Add(u); }
                faction.Units = seen.ToArray();
            }
        }

        /// <summary>Forgets a unit and removes it from TABS's user content.</summary>
        public static void RemoveUserUnit(DatabaseID id)
        {
            // Also prunes null and entity-less entries while removing the id.
            ourUnits.RemoveAll(u => u == null || u.Entity == null || u.Entity.GUID == id);
            UserContentDatabase cont = ContentDatabase.Instance().UserContentDatabase;
            if (cont.GetUnitBlueprint(id) != null) cont.RemoveUnitBlueprint(id);
        }

        /// <summary>Adds our faction to TABS and remembers it as ours for later revalidation.</summary>
        public static void AddUserFaction(Faction faction)
        {
            if (faction == null) return;
            SanitizeFaction(faction);
            ContentDatabase.Instance().AddUserFaction(faction);
            if (!ourFactions.Contains(faction)) ourFactions.Add(faction);
        }

        /// <summary>Forgets a faction and removes it from TABS's user content.</summary>
        public static void RemoveUserFaction(DatabaseID id)
        {
            ourFactions.RemoveAll(f => f == null || f.Entity == null || f.Entity.GUID == id);
            UserContentDatabase cont = ContentDatabase.Instance().UserContentDatabase;
            if (cont.GetFaction(id) != null) cont.RemoveFaction(id);
        }

        /// <summary>
        /// Adds an entry under a key that is not already in use, picking a new id within the same
        /// mod id while the key is taken.
        /// </summary>
        public static void AddUnique<T>(Dictionary<DatabaseID, T> dict, DatabaseID key, T value)
        {
            // Keeps the original mod id and takes only the numeric part of a fresh id, retrying
            // until the key is free.
            while (dict.ContainsKey(key))
                key = new DatabaseID(key.m_modID, DatabaseID.NewID().m_ID);
            dict.Add(key, value);
        }

        /// <summary>A stable string form of a DatabaseID.</summary>
        public static string EncodeID(DatabaseID id)
        {
            // Form is "modID|id": mod 3, id 42 gives "3|42".
            return id.m_modID + "|" + id.m_ID;
        }

        /// <summary>Reads a DatabaseID back from EncodeID's form. Returns an empty id if the string is malformed.</summary>
        public static DatabaseID DecodeID(string s)
        {
            if (string.IsNullOrEmpty(s)) return default(DatabaseID);
            int i = s.IndexOf('|');
            int modID, id;
            // Rejects a missing or leading separator and any non-integer part; "3|4|5" fails
            // because "4|5" does not parse.
            if (i <= 0 || !int.TryParse(s.Substring(0, i), out modID) || !int.TryParse(s.Substring(i + 1), out id)) return default(DatabaseID);
            return new DatabaseID(modID, id);
        }

        /// <summary>Clears the game's object pools.</summary>
        public static void ClearProjectilePools()
        {
            try { ServiceLocator.GetService<GameObjectPooling>()?.ClearPools(); }
            catch (Exception e) { Debug.LogWarning("UC++ : could not clear projectile pools: " + e.Message); }
        }

        /// <summary>
        /// A dropdown label listing the game's loaded particle effects by index, starting with "None".
        /// </summary>
        public static string ParticleDropdownLabel(string label)
        {
            System.Text.StringBuilder sb = new System.Text.StringBuilder(label + ":None");
            try
            {
                ParticlePlayer pp = ServiceLocator.GetService<ParticlePlayer>();
                if (pp != null && pp.effects != null)
                {
                    for (int i = 0; i < pp.effects.Length; i++)
                    {
                        // Name falls back from EffectName to the root object's name to "Effect i".
                        string n = pp.effects[i] != null && !string.IsNullOrEmpty(pp.effects[i].EffectName) ? pp.effects[i].EffectName
                                 : pp.effects[i] != null && pp.effects[i].effectRoot != null ? pp.effects[i].effectRoot.name
                                 : ("Effect " + i);
                        // '/' and ':' are the label's own separators, so they are replaced inside
                        // names; numbering follows the effects array.
                        sb.Append('/').Append(i).Append(": ").Append(n.Replace("/", "-").Replace(":", "-"));
                    }
                }
            }
            catch (Exception e) { UnityEngine.Debug.LogWarning("UC++ : could not read particle list: " + e.Message); }
            return sb.ToString();
        }

        /// <summary>
        /// The basic projectile to use as a template for an ability's projectile spawn: a prefab that
        /// carries a ProjectileEntity. Prefers the bow arrow prefabs ("P_BOW", "P_BOW_1...", "P_ARROW")
        /// by name; otherwise returns the first projectile prefab that has a ProjectileEntity, or null
        /// if there is none.
        /// </summary>
        public static GameObject BasicProjectileTemplate()
        {
            GameObject firstWithEntity = null;
            foreach (GameObject go in ContentDatabase.Instance().GetAllProjectiles())
            {
                if (go == null || go.GetComponent<ProjectileEntity>() == null) continue;
                // Fallback is the first prefab with a ProjectileEntity in enumeration order.
                if (firstWithEntity == null) firstWithEntity = go;
                string name = go.name.ToUpperInvariant();
                // Returns on the first name match; the prefix test also matches names such as
                // "P_BOW_10".
                if (name == "P_BOW" || name.StartsWith("P_BOW_1") || name == "P_ARROW") return go;
            }
            return firstWithEntity;
        }
    }
}
