using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using HarmonyLib;
using Landfall.TABS;
using DM;

namespace GarneNo
{
    // Fix for the cluster of cascading NREs seen after loading a saved team
    // where some unit references missing content (e.g. from a removed mod).
    //
    // - ContentDatabase.GetGameObject(DatabaseID) returns null for an id it
    //   cannot resolve. Such ids are remembered for a while and answered with
    //   null straight away, so the database is not asked for them every frame.
    // - When UnitBlueprint.RightWeapon and friends are set to null, the stored
    //   ids are cleared as well so the game's own lookups stop tripping over them.
    public static class MC_LoadFixes
    {
        static FieldInfo rightId, leftId, baseId, fistId, propIds;
        static bool installed;
        // records spawn attempts the database could not satisfy, so we do not
        // ask for them again every frame while the bad unit is on screen
        static readonly Dictionary<string, float> missing = new Dictionary<string, float>();

        public static void Install(Harmony h)
        {
            // Patching twice would stack a second copy of every prefix and postfix on the same
            // targets.
            if (installed) return;
            installed = true;

            // A field that is not found stays null, and Clear then does nothing for it.
            rightId = typeof(UnitBlueprint).GetField("m_rightWeaponDatabaseId", BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public);
            leftId = typeof(UnitBlueprint).GetField("m_leftWeaponDatabaseId", BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public);
            baseId = typeof(UnitBlueprint).GetField("m_unitBaseDatabaseId", BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public);
            fistId = typeof(UnitBlueprint).GetField("m_fistRefDatabaseId", BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public);
            propIds = typeof(UnitBlueprint).GetField("m_propDatabaseIds", BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public);

            // The prefix answers ids already known to be missing, and the postfix records new
            // misses. The two need each other.
            Try(h, AccessTools.Method(typeof(ContentDatabase), "GetGameObject", new[] { typeof(DatabaseID) }), "SkipMissing", "NoteMissing");
            Try(h, AccessTools.Method(typeof(ContentDatabase), "GetGameObjects", new[] { typeof(DatabaseID[]) }), "GetMany", null);
            Try(h, AccessTools.PropertySetter(typeof(UnitBlueprint), "RightWeapon"), null, "ClearRight");
            Try(h, AccessTools.PropertySetter(typeof(UnitBlueprint), "LeftWeapon"), null, "ClearLeft");
            Try(h, AccessTools.PropertySetter(typeof(UnitBlueprint), "UnitBase"), null, "ClearBase");
            Try(h, AccessTools.PropertySetter(typeof(UnitBlueprint), "fistRef"), null, "ClearFist");
            Try(h, AccessTools.PropertySetter(typeof(UnitBlueprint), "m_props"), null, "ClearProps");

            // CacheUtil.GetSpriteIconAsync(sprite,path,cb) with no sprite and no
            // path has nothing to load; complete with no sprite instead of
            // letting it fail, and the card simply shows no icon.
            Try(h, AccessTools.Method(typeof(CacheUtil), "GetSpriteIconAsync"), "NoIcon", null);

            // collapse the same error once it gets going, otherwise a single
            // bad unit buries the whole log.
            MC_LogLimiter.Install(h);
        }

        // with neither a sprite nor a path, invokes the optional callback with
        // null and skips the original; otherwise the original runs.
        static bool NoIcon(UnityEngine.Sprite primarySprite, string path, System.Action<UnityEngine.Sprite> doneCallBack)
        {
            if (primarySprite != null || !string.IsNullOrEmpty(path)) return true;
            if (doneCallBack != null) doneCallBack(null);
            return false;
        }

        /// <summary>
        /// A missing target or a failed patch only logs a warning. The other load fixes still get
        /// installed.
        /// </summary>
        static void Try(Harmony h, MethodBase target, string prefix, string postfix)
        {
            try
            {
                if (target == null) { UnityEngine.Debug.LogWarning("UC++ : load fix target missing (" + (prefix ?? postfix) + ")"); return; }
                h.Patch(target,
                    prefix: prefix != null ? new HarmonyMethod(typeof(MC_LoadFixes), prefix) : null,
                    postfix: postfix != null ? new HarmonyMethod(typeof(MC_LoadFixes), postfix) : null);
            }
            catch (Exception e) { UnityEngine.Debug.LogWarning("UC++ : load fix " + (prefix ?? postfix) + " failed: " + e.Message); }
        }

        static bool IsMissing(DatabaseID id)
        {
            float until;
            // Expired entries are never removed. They stop counting once unscaled time passes
            // them, so the next lookup reaches the database again.
            return missing.TryGetValue(id.ToString(), out until) && Time.unscaledTime < until;
        }

        static bool SkipMissing(DatabaseID databaseId, ref UnityEngine.GameObject __result)
        {
            try
            {
                // If the check itself throws, the original lookup runs, so this prefix never
                // blocks a lookup by failing.
                if (IsMissing(databaseId)) { __result = null; return false; }
            }
            catch (Exception e) { MC_PatchGuard.Fail("MC_LoadFixes.SkipMissing", e); }
            return true;
        }

        static void NoteMissing(DatabaseID databaseId, UnityEngine.GameObject __result)
        {
            try
            {
                if (__result == null && databaseId != default(DatabaseID))
                {
                    var key = databaseId.ToString();
                    // This logs only the first time a key is seen. The key is never removed, so
                    // 30-second renewals stay silent.
                    if (!missing.ContainsKey(key)) UnityEngine.Debug.Log("UC++ : content " + key + " is missing (a removed mod?); not asking for it again every frame");
                    // Unscaled time is used so pause or slow motion does not stretch the 30
                    // seconds. If the id is still missing after that, the next miss renews it.
                    missing[key] = Time.unscaledTime + 30f;
                }
            }
            catch (Exception e) { MC_PatchGuard.Fail("MC_LoadFixes.NoteMissing", e); }
        }

        /// <summary>
        /// This replaces the original whenever ids are given. A null array yields an empty array,
        /// and an exception hands the call back to the original.
        /// </summary>
        static bool GetMany(ContentDatabase __instance, DatabaseID[] databaseIds, ref UnityEngine.GameObject[] __result)
        {
            if (databaseIds == null) { __result = new UnityEngine.GameObject[0]; return false; }
            UnityEngine.GameObject[] result;
            try
            {
                result = new UnityEngine.GameObject[databaseIds.Length];
                // Each id goes through the patched GetGameObject, so misses found here are
                // recorded as well.
                for (int i = 0; i < databaseIds.Length; i++) result[i] = IsMissing(databaseIds[i]) ? null : __instance.GetGameObject(databaseIds[i]);
            }
            catch (Exception e) { MC_PatchGuard.Fail("MC_LoadFixes.GetMany", e); return true; }
            __result = result;
            return false;
        }

        static void Clear(FieldInfo f, UnitBlueprint bp)
        {
            try { f?.SetValue(bp, default(DatabaseID)); } catch (Exception) { }
        }

        /// <summary>
        /// These run only when null is assigned. A real object leaves the stored id as it is.
        /// </summary>
        static void ClearRight(UnitBlueprint __instance, UnityEngine.GameObject value) { if (value == null) Clear(rightId, __instance); }
        static void ClearLeft(UnitBlueprint __instance, UnityEngine.GameObject value) { if (value == null) Clear(leftId, __instance); }
        static void ClearBase(UnitBlueprint __instance, UnityEngine.GameObject value) { if (value == null) Clear(baseId, __instance); }
        static void ClearFist(UnitBlueprint __instance, UnityEngine.GameObject value) { if (value == null) Clear(fistId, __instance); }
        static void ClearProps(UnitBlueprint __instance, UnityEngine.GameObject[] value)
        {
            // An empty prop array counts as cleared too. The ids become an empty array, not null.
            if (value == null || value.Length == 0)
            {
                try { propIds?.SetValue(__instance, new DatabaseID[0]); } catch (Exception) { }
            }
        }
    }
}
