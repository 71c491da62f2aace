/*
 * Turns raw asset strings into display names and groups assets into dropdown section labels.
 * Pretty caches each result in a static dictionary and tries the localizer before Tidy, which
 * drops leading type-prefix tokens and title-cases all-caps words. Category chooses a label by
 * asset type: keyword matches for projectiles, prefab components plus a name-derived era for
 * weapons, gear type for props, and the first faction for units. Any exception inside Category
 * yields "Other". CategorySortKey puts the fallback sections after the named ones.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Text.RegularExpressions;
using HarmonyLib;
using Landfall.TABS;
using GarneNo.Database;
using UnityEngine;

namespace GarneNo
{
    /// <summary>Turns the game's raw asset strings into something a person can read.
    ///
    /// The game's own localisation table is asked first, and tidying the raw string
    /// is only the fallback.</summary>
    public static class MC_Names
    {
        /// <summary>
        /// Null or empty input comes back unchanged and is not cached. Nothing here clears
        /// PrettyCache, so the first result for a raw string is reused on every later call.
        /// </summary>
        public static string Pretty(string raw)
        {
            if (string.IsNullOrEmpty(raw)) return raw;
            if (PrettyCache.TryGetValue(raw, out string hit)) return hit;
            string pretty = TryLocalize(raw) ?? Tidy(raw);
            PrettyCache[raw] = pretty;
            return pretty;
        }

        static string TryLocalize(string key)
        {
            // A key containing a space is treated as text that is already readable and is never
            // sent to the localizer.
            if (key.IndexOf(' ') >= 0) return null;
            try
            {
                string translated = Localizer.GetSinglePhrase(key, Array.Empty<string>());
                // A blank result, one that echoes the key, or one starting with '#' counts as no
                // translation, so Pretty falls back to Tidy.
                if (string.IsNullOrWhiteSpace(translated) || translated == key || translated.StartsWith("#")) return null;
                // Rich-text markers like <style=italic> leak through on some names;
                // a dropdown row has no business drawing them.
                translated = Regex.Replace(translated, "<[^>]*>", "").Trim();
                // If only tags were left, returning null lets Tidy handle the raw string instead.
                return translated.Length == 0 ? null : translated;
            }
            catch (Exception) { return null; }
        }

        static string Tidy(string raw)
        {
            bool hasLower = false;
            foreach (char c in raw) if (char.IsLower(c)) { hasLower = true; break; }
            // Mixed-case names without underscores are taken as already readable.
            if (hasLower && raw.IndexOf('_') < 0) return raw;

            // Example: "WEAPON_MEDIEVAL_SWORD" splits into WEAPON, MEDIEVAL, SWORD and then loses
            // WEAPON, giving "Medieval Sword". The prefix loop always keeps one token, so a lone
            // "WEAPON" becomes "Weapon".
            var tokens = new List<string>(raw.Split(new[] { '_', ' ' }, StringSplitOptions.RemoveEmptyEntries));
            while (tokens.Count > 1 && TypePrefixes.Contains(tokens[0].ToUpperInvariant())) tokens.RemoveAt(0);

            var sb = new StringBuilder();
            foreach (string t in tokens)
            {
                if (sb.Length > 0) sb.Append(' ');
                sb.Append(TitleCase(t));
            }
            // A string made only of separators, such as "__", yields no tokens and is returned as
            // it was.
            return sb.Length == 0 ? raw : sb.ToString();
        }

        static string TitleCase(string token)
        {
            if (token.Length == 0) return token;
            // Only all-caps tokens are recased, for example "SWORD" becomes "Sword", while any
            // token with lowercase keeps its casing.
            if (token.ToUpperInvariant() != token) return token;
            return char.ToUpperInvariant(token[0]) + token.Substring(1).ToLowerInvariant();
        }

        static bool HasAny(string upper, params string[] words)
        {
            // This is a plain substring test, so "FIREBALL_CANNON" matches the magic group first
            // because the groups are checked in order.
            foreach (string w in words) if (upper.Contains(w)) return true;
            return false;
        }

        /// <summary>The dropdown's section headers, derived from the asset itself rather
        /// than from hand-written lists.</summary>
        public static string Category(string rawName, DatabaseID id, AssetType type)
        {
            try
            {
                // A null name becomes empty, so no keyword matches and a projectile lands in
                // "Other Projectiles".
                string upper = (rawName ?? "").ToUpperInvariant();
                switch (type)
                {
                    case AssetType.PROJECTILE:
                        if (HasAny(upper, "SPELL", "MAGIC", "ORB", "HEAL", "LIGHTNING", "STORM", "ZEUS", "LASER", "BEAM", "TESLA", "PLASMA", "PULSE", "SKULL", "STASIS", "FIRERAY", "FIREBALL")) return "Magic & Energy";
                        if (HasAny(upper, "ARROW", "BOW", "BALLISTA", "HWACHA", "DART", "BOLT")) return "Arrows & Bolts";
                        if (HasAny(upper, "BULLET", "MUSKET", "BLUNDERBUS", "RIFLE", "PISTOL", "GUN", "CANNON", "FLINTLOCK", "REVOLVER", "SHOTGUN", "MOSSBERG", "AA-12", "AK", "AWP", "MINIGUN", "ROCKET", "MISSILE", "GRENADE", "BOMB", "DYNAMITE", "WINCHESTER")) return "Guns, Cannons & Bombs";
                        if (HasAny(upper, "SPEAR", "JAVELIN", "AXE", "KNIFE", "SHURIKEN", "SWORD", "GLAIVE", "CHAKRAM", "HARPOON", "LASSO")) return "Thrown Weapons";
                        if (HasAny(upper, "ROCK", "BOULDER", "CATAPULT", "STONE", "CHEST", "PRESENT", "BALL", "POT", "APPLE", "JUG")) return "Thrown Objects";
                        return "Other Projectiles";

                    case AssetType.WEAPON:
                    {
                        GameObject w = MC_DatabaseMaster._instance.GetItemByGUID(id, AssetType.WEAPON) as GameObject;
                        string kind = "Other Weapons";
                        if (w != null)
                        {
                            // Ranged is checked first, so a prefab that carries both components is
                            // listed as ranged.
                            if (w.GetComponentInChildren<RangeWeapon>(true) != null) kind = "Ranged Weapons";
                            else if (w.GetComponentInChildren<MeleeWeapon>(true) != null) kind = "Melee Weapons";
                        }
                        string era = Era(upper, "WEAPON");
                        // Example: "WEAPON_MEDIEVAL_SWORD" with a RangeWeapon child gives
                        // "Medieval - Ranged Weapons".
                        return era == null ? kind : era + " - " + kind;
                    }

                    case AssetType.PROP:
                    {
                        GameObject go = MC_DatabaseMaster._instance.GetItemByGUID(id, AssetType.PROP) as GameObject;
                        CharacterItem ci = go != null ? go.GetComponent<CharacterItem>() : null;
                        // The gear enum name goes through TitleCase, so only all-caps enum names
                        // are recased.
                        if (ci != null) return TitleCase(ci.GearT.ToString()) + " Props";
                        return "Other Props";
                    }

                    case AssetType.UNIT:
                    {
                        Faction[] fs = MC_DatabaseMaster._instance.db.GetFactionsByUnit(id);
                        if (fs != null && fs.Length > 0 && fs[0] != null) return Pretty(fs[0].Entity.Name);
                        return "Units Without A Faction";
                    }

                    default:
                        return "Original";
                }
            }
            catch (Exception) { return "Other"; }
        }

        static string Era(string upper, string prefix)
        {
            string[] p = upper.Split('_');
            // At least three parts are required, so "WEAPON_SWORD" has no era and "WEAPON_MISC_X"
            // is excluded on purpose.
            return p.Length >= 3 && p[0] == prefix && p[1] != "MISC" ? TitleCase(p[1]) : null;
        }

        public static int CategorySortKey(string category)
        {
            // "Original" and faction names get 0. "Other..." and "Units Without A Faction" get 1
            // and sort last.
            return category.StartsWith("Other") || category.StartsWith("Units Without") ? 1 : 0;
        }

        /// <summary>
        /// Compared against upper-cased tokens, so a lowercase "weapon_" prefix is dropped as well.
        /// </summary>
        static readonly HashSet<string> TypePrefixes = new HashSet<string>
        {
            "PROJECTILE", "WEAPON", "UNIT", "PROP", "FACTION", "MOVE", "MISC", "P", "PS", "B", "E", "W"
        };

        static readonly Dictionary<string, string> PrettyCache = new Dictionary<string, string>();

    }
}
