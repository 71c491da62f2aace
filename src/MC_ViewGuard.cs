using UnityEngine;
using UnityEngine.SceneManagement;

namespace GarneNo
{
    /// <summary>
    /// Puts the view right after a black screen: the main camera back on, drawing the whole
    /// screen; on request, other cameras drawing over it switched off. It also knows whether a
    /// scene has just loaded, when the black-screen check looks more often.
    /// </summary>
    public class MC_ViewGuard : MonoBehaviour
    {
        static float loadedAt = -100f;

        /// <summary>True for 10 seconds of real time after a scene load.</summary>
        public static bool JustLoaded { get { return Time.unscaledTime - loadedAt < 10f; } }

        public static void Ensure(GameObject host)
        {
            if (host != null && host.GetComponent<MC_ViewGuard>() == null) host.AddComponent<MC_ViewGuard>();
        }

        void OnEnable() { SceneManager.sceneLoaded += Loaded; }
        void OnDisable() { SceneManager.sceneLoaded -= Loaded; }

        static void Loaded(Scene scene, LoadSceneMode mode) { loadedAt = Time.unscaledTime; }

        /// <summary>
        /// Turns the main camera (or else the first screen camera) back on over the whole screen;
        /// with leftovers, also switches off the other screen cameras that draw over it.
        /// </summary>
        public static void Reset(bool leftovers = false)
        {
            // Camera.main and allCameras see only enabled cameras; a switched-off one is found
            // among all of them, the one tagged MainCamera first.
            Camera main = Camera.main;
            if (main == null)
                foreach (Camera c in Object.FindObjectsOfType<Camera>())
                    if (c != null && c.targetTexture == null && (main == null || c.CompareTag("MainCamera"))) main = c;
            if (main == null) return;
            if (!main.gameObject.activeSelf) main.gameObject.SetActive(true);
            main.enabled = true;
            main.rect = new Rect(0f, 0f, 1f, 1f);
            if (!leftovers) return;
            foreach (Camera c in Camera.allCameras)
                if (c != null && c != main && c.targetTexture == null && c.depth >= main.depth) c.enabled = false;
        }
    }
}
