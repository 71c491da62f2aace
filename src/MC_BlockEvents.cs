using System;
using System.Collections.Generic;
using HarmonyLib;
using Landfall.TABS;
using UnityEngine;

namespace GarneNo
{
    // One event for every game path that ends in a block or parry. Three of the game's methods are hooked:
    // BlockMove.ProjectileBlock (a projectile stopped by a shield; the shooter comes from the projectile),
    // Parry.DoParry (a shield parry), and CollisionWeapon.OnCollisionEnter (a swinging melee weapon striking
    // an enemy's weapon or shield). Fire passes the outcome on to the registered hooks and the runtimes.
    public static class MC_BlockEvents
    {
        static bool installed;
        /// <summary>
        /// Re-entrancy guard: a hook that itself causes a block or parry will not fire a nested
        /// event.
        /// </summary>
        static bool firing;

        public static void Fire(DataHandler defender, Unit attacker, Vector3 point, bool parry)
        {
            if (firing || !MC_PFx.Alive(defender) || defender.unit == null) return;
            float now = Time.time;
            // throttle per defender and bound memory: a runaway map is just reset
            var throttle = parry ? lastParry : lastBlock;
            // Blocks and parries are throttled separately: at most one of each per defender every
            // 0.25 s.
            if (throttle.TryGetValue(defender, out float prev) && now - prev < 0.25f) return;
            throttle[defender] = now;
            // Past 400 defenders the whole map is dropped, including the entry just written, so
            // every throttle restarts.
            if (throttle.Count > 400) throttle.Clear();
            firing = true;
            try
            {
                if (MC_Hooks.Guarded != null) MC_Hooks.Guarded(defender, parry);
                if (MC_Hooks.GuardedBy != null) MC_Hooks.GuardedBy(defender, attacker, parry);
                if (MC_Hooks.BlockCut != null) MC_Hooks.BlockCut(defender);
                MC_MeleeRuntime.Guarded(defender, attacker, point, parry);
                MC_CombatState.Guard(defender, attacker, point, parry);
            }
            catch (Exception e) { Debug.LogWarning("UC++ : block/parry event: " + e.Message); }
            finally { firing = false; }
        }

        // Block: BlockMove.ProjectileBlock's bool return is the verdict. Shield parry: a prefix on
        // Parry.DoParry reads its ConditionalEvent fields. Weapon clash: a postfix on
        // CollisionWeapon.OnCollisionEnter.
        public static void Install(Harmony h)
        {
            // Install is idempotent, so calling it twice never patches twice.
            if (installed) return;
            installed = true;
            TryPatch(h, AccessTools.Method(typeof(BlockMove), "ProjectileBlock"), null, "AfterProjectileBlock");
            TryPatch(h, AccessTools.Method(typeof(Parry), "DoParry"), "BeforeParry", null);
            TryPatch(h, AccessTools.Method(typeof(CollisionWeapon), "OnCollisionEnter"), null, "AfterWeaponCollision");
        }

        static void TryPatch(Harmony h, System.Reflection.MethodInfo target, string prefix = null, string postfix = null)
        {
            // A missing target is logged and skipped, and the other patches are still attempted.
            if (target == null) { Debug.LogWarning("UC++ : block/parry hook target missing (" + (prefix ?? postfix) + ")"); return; }
            try { h.Patch(target, prefix: prefix != null ? new HarmonyMethod(typeof(MC_BlockEvents), prefix) : null,
                postfix: postfix != null ? new HarmonyMethod(typeof(MC_BlockEvents), postfix) : null); }
            catch (Exception e) { Debug.LogWarning("UC++ : block/parry hook " + target.Name + ": " + e.Message); }
        }

        static void AfterProjectileBlock(BlockMove __instance, UnityEngine.GameObject projectile, HitData hit, bool __result)
        {
            // A false result means the projectile was not blocked.
            if (!__result || __instance == null) return;
            try
            {
                // The defender's DataHandler is searched from the root of the blocking object's
                // hierarchy.
                DataHandler dh = __instance.transform.root.GetComponentInChildren<DataHandler>();
                Unit shooter = projectile != null ? MC_PFx.Shooter(projectile) : null;
                Fire(dh, shooter, hit != null ? hit.point : __instance.transform.position, false);
            }
            catch (Exception e) { MC_PatchGuard.Fail("MC_BlockEvents.AfterProjectileBlock", e); }
        }

        static void BeforeParry(Parry __instance)
        {
            try
            {
                // As a prefix, this reads the ConditionalEvent's fields as they are before DoParry
                // runs.
                ConditionalEvent ce = __instance.GetComponent<ConditionalEvent>();
                DataHandler dh = ce != null ? ce.data : null;
                Rigidbody enemyRb = ce != null ? ce.cachedEnemyWeapon : null;
                Weapon weapon = enemyRb != null ? enemyRb.GetComponent<Weapon>() : null;
                Unit attacker = weapon != null && weapon.connectedData != null ? weapon.connectedData.unit : null;
                // The contact point falls back from the enemy weapon's rigidbody, to the
                // defender's main rig, to the world origin.
                Fire(dh, attacker, enemyRb != null ? enemyRb.position
                    : dh != null && dh.mainRig != null ? dh.mainRig.position : Vector3.zero, true);
            }
            catch (Exception e) { MC_PatchGuard.Fail("MC_BlockEvents.BeforeParry", e); }
        }

        // `attacker` is the owner of the swinging weapon; the event goes to the owner of the struck one.
        static void AfterWeaponCollision(CollisionWeapon __instance, Collision collision)
        {
            try
            {
                if (__instance == null || collision == null || collision.rigidbody == null) return;
                // only a weapon that is swinging counts, and only when it strikes another weapon
                MeleeWeapon swinging = __instance.GetComponent<MeleeWeapon>();
                if (swinging == null || !swinging.isSwinging) return;
                Weapon struck = collision.rigidbody.GetComponent<Weapon>();
                if (struck == null) return;
                DataHandler enemyHandler = struck.connectedData;
                DataHandler attackerHandler = swinging.connectedData;
                // The same handler on both sides means a unit's own weapons touching each other.
                if (enemyHandler == null || attackerHandler == null || enemyHandler == attackerHandler) return;
                Unit enemyUnit = enemyHandler.unit;
                // Only hits against the opposing team count.
                if (enemyUnit == null || attackerHandler.unit == null || enemyUnit.Team == attackerHandler.unit.Team) return;
                // light contacts (a weapon resting against another) are ignored
                if (collision.relativeVelocity.sqrMagnitude < 9f) return;

                // a struck shield is a block, any other struck weapon a parry
                bool parry = !struck.name.ToLowerInvariant().Contains("shield");
                // The first contact point is used when there is one; otherwise the struck weapon's
                // position.
                Vector3 point = collision.contactCount > 0 ? collision.GetContact(0).point : struck.transform.position;
                Fire(enemyHandler, attackerHandler.unit, point, parry);
            }
            catch (Exception e) { MC_PatchGuard.Fail("MC_BlockEvents.AfterWeaponCollision", e); }
        }

        /// <summary>
        /// Registered with MC_BattleReset so entries for destroyed handlers are pruned.
        /// </summary>
        static readonly Dictionary<DataHandler, float> lastBlock = MC_BattleReset.Track(new Dictionary<DataHandler, float>());
        static readonly Dictionary<DataHandler, float> lastParry = MC_BattleReset.Track(new Dictionary<DataHandler, float>());
    }
}
