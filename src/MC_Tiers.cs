using System;
using System.Collections.Generic;
using System.Reflection;
using HarmonyLib;
using Landfall.TABS;
using UnityEngine;

namespace GarneNo
{
    /// <summary>
    /// Power tiers for named characters, switched on from their own menu. What a fighter
    /// lands is multiplied by the square root of its tier's factor, what lands on it is
    /// divided by the same, and its cost is multiplied by the whole factor. A tier comes
    /// from the value stored on the blueprint, else from a table of known names.
    /// </summary>
    public static class MC_Tiers
    {
        public const int SigFirst = 97;

        public static readonly string[] SigOrder =
        {
            "Gojo Satoru", "Ryomen Sukuna", "Saitama", "Goku", "Vegeta", "Thor", "Hulk",
            "The Flash", "Sung Jinwoo", "All Might", "Ichigo Kurosaki", "Naruto Uzumaki",
            "Sasuke Uchiha", "Itachi Uchiha", "Pain", "Byakuya Kuchiki", "Piccolo", "Eren Yeager",
            "Megumi Fushiguro", "Hakari Kinji", "Hiromi Higuruma", "Jogo", "Mahito",
            "Naoya Zenin", "Yuji Itadori", "DIO", "Jotaro Kujo", "Giorno Giovanna",
            "Monkey D. Luffy", "Roronoa Zoro", "Trafalgar Law", "Levi Ackerman", "Killua Zoldyck",
            "Gon Freecss", "Izuku Midoriya", "Shoto Todoroki", "Shigeo Kageyama (Mob)",
            "Darth Vader", "Aang", "Kyojuro Rengoku", "Tanjiro Kamado", "Zenitsu Agatsuma",
            "David Martinez", "Adam Smasher", "Johnny Silverhand", "V", "Rebecca", "Lucy", "Maine",
            "Dagon",
        };

        /// <summary>
        /// Indexes match the stored tier values: 1 to 5 are the tiers, 6 is None, and any other
        /// value means Auto (the name table).
        /// </summary>
        public static readonly string[] Names =
        {
            "Auto", "Street", "City", "Country", "Planet", "Top", "None",
        };

        private static bool installed;

        /// <summary>Tier of each known character, by name.</summary>
        private static readonly Dictionary<string, int> Premade =
                new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase)
        {
                { "Gojo Satoru", 5 },
                { "Ryomen Sukuna", 5 },
                { "Saitama", 5 },
                { "Goku", 4 },
                { "Vegeta", 4 },
                { "Thor", 4 },
                { "Hulk", 4 },
                { "The Flash", 4 },
                { "Sung Jinwoo", 4 },
                { "All Might", 3 },
                { "All Might (Young)", 3 },
                { "All Might (Weakened)", 2 },
                { "All For One (Prime)", 3 },
                { "All For One (Old)", 3 },
                { "Tomura Shigaraki (League)", 2 },
                { "Tomura Shigaraki (Awakened)", 3 },
                { "Ichigo Kurosaki", 3 },
                { "Naruto Uzumaki", 3 },
                { "Sasuke Uchiha", 3 },
                { "Itachi Uchiha", 3 },
                { "Pain", 3 },
                { "Byakuya Kuchiki", 3 },
                { "Piccolo", 3 },
                { "Eren Yeager", 3 },
                { "Megumi Fushiguro", 3 },
                { "Shigeo Kageyama (Mob)", 3 },
                { "Aang", 3 },
                { "Hakari Kinji", 2 },
                { "Hiromi Higuruma", 2 },
                { "Jogo", 2 },
                { "Mahito", 2 },
                { "Naoya Zenin", 2 },
                { "Yuji Itadori", 2 },
                { "DIO", 2 },
                { "Jotaro Kujo", 2 },
                { "Giorno Giovanna", 2 },
                { "Josuke Higashikata", 2 },
                { "Diavolo", 2 },
                { "Yoshikage Kira", 2 },
                { "Muhammad Avdol", 2 },
                { "Noriaki Kakyoin", 2 },
                { "Jean Pierre Polnareff", 2 },
                { "Bruno Bucciarati", 2 },
                { "Enrico Pucci", 2 },
                { "Monkey D. Luffy", 2 },
                { "Roronoa Zoro", 2 },
                { "Trafalgar Law", 2 },
                { "Levi Ackerman", 2 },
                { "Killua Zoldyck", 2 },
                { "Gon Freecss", 2 },
                { "Izuku Midoriya", 2 },
                { "Gojo Satoru (Young)", 2 },
                { "Gojo Satoru (Shinjuku)", 4 },
                { "Ryomen Sukuna (Shinjuku)", 4 },
                { "Ryomen Sukuna (Heian)", 4 },
                { "Mahoraga", 3 },
                { "Yuji Itadori (Shinjuku)", 3 },
                { "Mahito (Instant Spirit Body)", 3 },
                { "Shoto Todoroki (Final War)", 3 },
                { "Izuku Midoriya (Dark Deku)", 3 },
                { "Izuku Midoriya (Final War)", 3 },
                { "Katsuki Bakugo", 2 },
                { "Katsuki Bakugo (Pro)", 3 },
                { "Endeavor", 3 },
                { "Endeavor (Flame Hero)", 3 },
                { "Shoto Todoroki", 2 },
                { "Darth Vader", 2 },
                { "Kyojuro Rengoku", 2 },
                { "Tanjiro Kamado", 2 },
                { "Zenitsu Agatsuma", 2 },
                { "David Martinez", 2 },
                { "Adam Smasher", 2 },
                { "Dagon", 2 },
                { "Johnny Silverhand", 1 },
                { "V", 1 },
                { "Rebecca", 1 },
                { "Lucy", 1 },
                { "Maine", 1 },
        };

        private static readonly Dictionary<UnitBlueprint, int> cache =
            new Dictionary<UnitBlueprint, int>();
        private static float cacheAt = -1f;

        /// <summary>Whether tiers are switched on in the menu.</summary>
        public static bool On => MC_FrameCfg.TiersOn;

        /// <summary>
        /// The factor for a tier level: Gap to the power of the level minus two, or 1 where
        /// there is no tier.
        /// </summary>
        public static float Power(int level) =>
                level <= 0 ? 1f : Mathf.Pow(Gap, level - 2);

        /// <summary>How many times stronger one tier's character is than the next tier down.</summary>
        public static float Gap => MC_FrameCfg.TierAnimeGapOn ? 10f : 3f;

        /// <summary>
        /// With Gap 3, level 5 gives sqrt(27), about 5.196. A tier 5 hitting an untiered unit deals
        /// about 5.2 times the damage; two tier 5 units cancel out.
        /// </summary>
        public static float Half(int level) => Mathf.Sqrt(Power(level));

        /// <summary>
        /// A blueprint's tier: the stored value if it is 1 to 5, no tier if it is set to None,
        /// otherwise the name table.
        /// </summary>
        public static int Level(UnitBlueprint bp)
        {
            if (bp == null) return 0;
            // Answers are kept for a second, then looked up again.
            if (Time.unscaledTime - cacheAt > 1f)
            {
                cache.Clear();
                cacheAt = Time.unscaledTime;
            }
            int found;
            if (cache.TryGetValue(bp, out found)) return found;

            // Values outside 1 to 6, such as an unset value, fall through to the name table.
            int stored = MC_UnitPowerStore.I(bp, "tier.level");
            int level;
            if (stored >= 1 && stored <= 5)
            {
                level = stored;
            }
            else if (stored == 6)
            {
                level = 0;
            }
            else
            {
                // The entity's display name is preferred. The asset name is the fallback.
                string name = bp.Entity != null && !string.IsNullOrEmpty(bp.Entity.Name)
                    ? bp.Entity.Name : bp.name;
                // A name not in the table gets no tier.
                level = name != null && Premade.TryGetValue(name.Trim(), out int g) ? g : 0;
            }
            cache[bp] = level;
            return level;
        }

        public static void Install(Harmony h)
        {
            if (installed) return;
            installed = true;
            MC_Hooks.AttackMods.Add(Attack);
            try
            {
                // The postfix is picked to match the cost's return type.
                MethodInfo cost = AccessTools.Method(typeof(UnitBlueprint), "GetUnitCost");
                // If the game has no GetUnitCost, cost is left unscaled while damage scaling still
                // applies.
                if (cost != null)
                {
                    h.Patch(cost,
                        postfix: new HarmonyMethod(typeof(MC_Tiers),
                            cost.ReturnType == typeof(uint) ? nameof(AfterCostInt) : nameof(AfterCost)));
                }
            }
            catch (Exception e) { Debug.LogWarning("UC++ : tier cost hook: " + e.Message); }
        }

        private static void Attack(DataHandler victim, Unit damager, int kind, ref float damage)
        {
            // Zero or negative damage is left as it is.
            if (!On || damage <= 0f) return;
            if (damager != null)
            {
                int l = Level(damager.unitBlueprint);
                // The attacker's factor is applied first. The victim's factor then divides the
                // result.
                damage *= Half(l);
            }
            if (victim != null && victim.unit != null)
            {
                int l = Level(victim.unit.unitBlueprint);
                damage /= Half(l);
            }
        }

        /// <summary>
        /// Multiplies a unit's cost by its tier's factor, capped at ten million.
        /// </summary>
        private static void AfterCostInt(UnitBlueprint __instance, ref uint __result)
        {
            float f = __result;
            AfterCost(__instance, ref f);
            // For example, a cost of 100 at level 3 with Gap 3 becomes 300. Level 1 gives 33.33,
            // which rounds to 33. The game's cost is a uint.
            __result = (uint)Mathf.RoundToInt(f);
        }

        private static void AfterCost(UnitBlueprint __instance, ref float __result)
        {
            try
            {
                if (!On) return;
                int level = Level(__instance);
                // Units with no tier keep their cost. The cap applies before any rounding back to
                // int.
                if (level > 0) __result = Mathf.Min(__result * Power(level), 10000000f);
            }
            catch (Exception) { }
        }
    }
}
