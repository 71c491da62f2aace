/*
 * Caches scene-wide lookups of particle systems, projectiles, projectile hits and units, so that
 * many modules share one result per interval or per frame instead of each scanning the scene.
 * Particles, hits and units refresh on timers that run on unscaled time. Projectiles come either
 * from Harmony postfixes on MoveTransform or, when tracking is off, from repeated scene scans.
 * InstallShotTracking turns tracking on, and every shot query scans the scene until it has done
 * so. AllShots wraps MoveTransform shots and rigidbody-only physics shots in MC_Shot objects that
 * persist per instance, and it drives the per-frame sweeps of MC_ShotClock and MC_InfinityField.
 */
using HarmonyLib;
using Landfall.TABS;
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

namespace GarneNo
{
    // one FindObjectsOfType per kind per tick instead of one per mod per frame.
    // all the modules read the same cached arrays
    // shots come off MoveTransform.Start/InitializeOnSpawn as they spawn
    public static class MC_SceneCache
    {
        static ParticleSystem[] particles = new ParticleSystem[0];
        static float nextParticles;
        public static ParticleSystem[] Particles()
        {
            // Unscaled time keeps the refresh going while the time scale is 0. The timer starts at
            // 0, so the first call scans. Between refreshes the same array is returned, and it can
            // hold objects destroyed since the scan.
            if (Time.unscaledTime >= nextParticles)
            {
                nextParticles = Time.unscaledTime + 0.3f;
                particles = UnityEngine.Object.FindObjectsOfType<ParticleSystem>();
            }
            return particles;
        }

        static MoveTransform[] shots = new MoveTransform[0];
        static Unit[] units = new Unit[0];
        static float nextShots, nextUnits;
        static bool tracking;
        /// <summary>
        /// known collects every MoveTransform the postfixes have seen; live is a reusable buffer
        /// for this frame's active subset.
        /// </summary>
        static readonly HashSet<MoveTransform> known = new HashSet<MoveTransform>();
        static readonly List<MoveTransform> live = new List<MoveTransform>();
        static int shotsFrame = -1;

        /// <summary>
        /// The two try blocks are independent, so a failure in the MoveTransform patches still lets
        /// the physics patch and the three Install calls be attempted, and the other way round.
        /// </summary>
        internal static void InstallShotTracking(Harmony h)
        {
            try
            {
                MethodInfo start = AccessTools.Method(typeof(MoveTransform), "Start");
                MethodInfo spawn = AccessTools.Method(typeof(MoveTransform), "InitializeOnSpawn");
                if (start == null) { Debug.LogWarning("UC++ : MoveTransform.Start missing, shots fall back to scene scans"); return; }
                HarmonyMethod seen = new HarmonyMethod(typeof(MC_SceneCache), "Seen");
                h.Patch(start, postfix: seen);
                if (spawn != null) h.Patch(spawn, postfix: seen);
                // Objects that ran Start before the patch never reach the postfix, so one scan
                // seeds the set with the current scene.
                foreach (MoveTransform m in UnityEngine.Object.FindObjectsOfType<MoveTransform>()) known.Add(m);
                // Set only after both patches and the seed succeed; an exception above leaves
                // scene scans in use.
                tracking = true;
            }
            catch (Exception e) { Debug.LogWarning("UC++ : shot tracking failed, using scene scans: " + e.Message); }
            try
            {
                // The overload is matched by its full parameter list, including the by-ref
                // Projectile and the nullable byte.
                MethodInfo spawn = AccessTools.Method(typeof(TFBGames.ProjectilesSpawnManager), "SpawnProjectile", new Type[]
                {
                    typeof(GameObject), typeof(Vector3), typeof(Quaternion), typeof(Unit), typeof(byte), typeof(Vector3),
                    typeof(Vector3), typeof(Rigidbody), typeof(Vector3), typeof(TFBGames.Projectile).MakeByRefType(), typeof(bool), typeof(byte?)
                });
                if (spawn != null) h.Patch(spawn, postfix: new HarmonyMethod(typeof(MC_SceneCache), "PhysicsSpawned"));
                else Debug.LogWarning("UC++ : SpawnProjectile missing, cannonballs are not seen as shots");
                // These installs share the try block, so an exception from the lookup or from an
                // earlier install skips the rest, while a null lookup still lets them run.
                MC_ShotClock.Install(h);
                MC_InfinityGuard.Install(h);
                MC_DarkHand.Install(h);
            }
            catch (Exception e) { Debug.LogWarning("UC++ : physics shot tracking failed: " + e.Message); }
        }

        static readonly Dictionary<UnityEngine.GameObject, MC_Shot> physics =
            MC_BattleReset.Track(new Dictionary<UnityEngine.GameObject, MC_Shot>());

        /// <summary>
        /// Harmony passes the spawned object in as __result. Objects with a MoveTransform are
        /// already tracked through Seen, units are skipped, and an object needs at least one
        /// Rigidbody to count. If the same GameObject comes back again, its existing wrapper is
        /// restarted rather than replaced.
        /// </summary>
        static void PhysicsSpawned(UnityEngine.GameObject __result)
        {
            try
            {
                if (__result == null
                    || __result.GetComponentInChildren<MoveTransform>(true) != null
                    || __result.GetComponentInChildren<Unit>(true) != null) return;
                Rigidbody[] bodies = __result.GetComponentsInChildren<Rigidbody>(true);
                if (bodies.Length == 0) return;
                MC_Shot again;
                if (physics.TryGetValue(__result, out again)) again.Restart();
                else physics[__result] = new MC_Shot(__result, bodies);
            }
            catch (Exception e) { Debug.LogWarning("UC++ : physics shot not tracked: " + e.Message); }
        }

        static readonly Dictionary<MoveTransform, MC_Shot> wraps = MC_BattleReset.Track(new Dictionary<MoveTransform, MC_Shot>());
        static readonly List<MC_Shot> allList = new List<MC_Shot>();
        static MC_Shot[] all = new MC_Shot[0];
        static int allFrame = -1;
        /// <summary>
        /// Rebuilt at most once per frame: the first caller pays, and later callers in that frame
        /// get the same array. Wrappers are kept in wraps so each MC_Shot keeps its identity across
        /// frames, and physics shots join only while Threat() holds. Sweep and Release ride on this
        /// rebuild, so they run only in frames where something asks for shots.
        /// </summary>
        public static MC_Shot[] AllShots()
        {
            if (allFrame == Time.frameCount) return all;
            allFrame = Time.frameCount;
            allList.Clear();
            foreach (MoveTransform m in ShotsFresh())
            {
                if (m == null) continue;
                MC_Shot w;
                if (!wraps.TryGetValue(m, out w))
                {
                    w = new MC_Shot(m);
                    wraps[m] = w;
                }
                allList.Add(w);
            }
            foreach (MC_Shot p in physics.Values)
                if (p.Threat()) allList.Add(p);
            all = allList.ToArray();
            MC_ShotClock.Sweep();
            MC_InfinityField.Release();
            return all;
        }

        static void Seen(MoveTransform __instance)
        {
            known.Add(__instance);
        }

        // tracked list refreshed once per frame; without tracking, frequent scene scans
        public static MoveTransform[] ShotsFresh()
        {
            if (!tracking)
            {
                // Subtracting 0.17 allows a rescan 0.03 s after the last one: a scan at 1.00 sets
                // nextShots to 1.20, and the next scan is allowed from 1.03. This shares its timer
                // and array with Shots.
                if (Time.unscaledTime >= nextShots - 0.17f) { nextShots = Time.unscaledTime + 0.2f; shots = UnityEngine.Object.FindObjectsOfType<MoveTransform>(); }
                return shots;
            }
            if (shotsFrame != Time.frameCount)
            {
                shotsFrame = Time.frameCount;
                // Destroyed objects compare equal to null under Unity, so this prunes them.
                // Inactive or disabled ones stay in known and only leave this frame's list.
                known.RemoveWhere(m => m == null);
                live.Clear();
                foreach (MoveTransform m in known) if (m.isActiveAndEnabled) live.Add(m);
                shots = live.ToArray();
            }
            return shots;
        }

        public static MoveTransform[] Shots()
        {
            if (tracking) return ShotsFresh();
            // Without tracking this waits the full 0.2 s, but a ShotsFresh scan also pushes this
            // shared timer forward.
            if (Time.unscaledTime >= nextShots) { nextShots = Time.unscaledTime + 0.2f; shots = UnityEngine.Object.FindObjectsOfType<MoveTransform>(); }
            return shots;
        }

        static ProjectileHit[] hits = new ProjectileHit[0];
        static float nextHits;
        public static ProjectileHit[] ProjectileHits()
        {
            if (Time.unscaledTime >= nextHits) { nextHits = Time.unscaledTime + 0.2f; hits = UnityEngine.Object.FindObjectsOfType<ProjectileHit>(); }
            return hits;
        }

        public static Unit[] Units()
        {
            if (Time.unscaledTime >= nextUnits)
            {
                nextUnits = Time.unscaledTime + 0.4f;
                // Every 0.4 s, taken from MC_UnitRegistry when it reports tracking, otherwise from
                // a scene scan.
                units = MC_UnitRegistry.Tracking ? MC_UnitRegistry.UnitArray() : UnityEngine.Object.FindObjectsOfType<Unit>();
            }
            return units;
        }
    }
}
