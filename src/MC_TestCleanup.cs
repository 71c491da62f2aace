using System.Collections.Generic;
using Landfall.TABS;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace GarneNo
{
    /// <summary>
    /// Clears what a test leaves behind: effect roots that appeared in the scene during the
    /// test and were never removed.
    /// </summary>
    public static class MC_TestCleanup
    {
        /// <summary>
        /// Instance IDs of the scene roots that existed before the test.
        /// </summary>
        private static readonly HashSet<int> before = new HashSet<int>();

        /// <summary>Call before a test loads the scene; the current roots are the scene's own.</summary>
        public static void Snapshot()
        {
            before.Clear();
            foreach (GameObject go in Roots())
            {
                before.Add(go.GetInstanceID());
            }
        }

        /// <summary>
        /// Call after a test has put its scene back. A root that did not exist before is
        /// destroyed if it holds renderers, particles or lights, unless it holds a camera, a
        /// canvas, a unit or the mod's own runner or HUD. Destroyed roots take their children
        /// and components with them.
        /// </summary>
        public static void Sweep()
        {
            try
            {
                // Coroutines stop first so nothing spawns new effects while roots are being swept.
                MC_KitRunner.Instance.StopAllCoroutines();
                MC_Hooks.TestCleanup?.Invoke();
                MC_BattleEnd.Cleanup();

                foreach (GameObject go in Roots())
                {
                    // Roots from the snapshot are never touched.
                    if (go == null || before.Contains(go.GetInstanceID())) continue;
                    if (!Leftover(go)) continue;

                    // Destroy takes effect at the end of the frame, not immediately.
                    Object.Destroy(go);
                }
                System.GC.Collect();
            }
            catch (System.Exception e) { MC_Debug.Caught("test clean-up", e); }
        }

        private static bool Leftover(GameObject go)
        {
            // Inactive children are searched too. Any camera, canvas or unit anywhere under the
            // root keeps the whole root.
            if (go.GetComponentInChildren<Camera>(true) != null
                || go.GetComponentInChildren<Canvas>(true) != null
                || go.GetComponentInChildren<Unit>(true) != null) return false;
            if (go.GetComponent<MC_KitRunner>() != null || go.GetComponent<MC_CombatHud>() != null) return false;
            return go.GetComponentInChildren<Renderer>(true) != null
                || go.GetComponentInChildren<ParticleSystem>(true) != null
                || go.GetComponentInChildren<Light>(true) != null;
        }

        private static List<GameObject> Roots()
        {
            var roots = new List<GameObject>();
            // Every loaded scene is included, so roots in additively loaded scenes are swept as
            // well.
            for (int s = 0; s < SceneManager.sceneCount; s++)
            {
                Scene scene = SceneManager.GetSceneAt(s);
                if (scene.isLoaded) roots.AddRange(scene.GetRootGameObjects());
            }
            return roots;
        }
    }
}
