/*
 * Holds one hidden, inactive GameObject that persists across scene loads and is created when the
 * singleton is first used; anything parented under it stays inactive.
 */
using Landfall.TABS;
using UnityEngine;

namespace GarneNo.Database
{
    internal class MC_ItemPool
    {
        public static readonly MC_ItemPool _instance = new MC_ItemPool();

        public GameObject ObjectPool;
        private MC_ItemPool()
        {
            if (MCCreatorController._instance.DebugMode) Debug.Log("ITEM POOL");

            // Create MC_ObjectPool Game Object
            ObjectPool = new GameObject("MC_ObjectPool");
            SetFlagsChildren(ObjectPool.transform);
            GameObject.DontDestroyOnLoad(ObjectPool);
            ObjectPool.SetActive(false);
        }

        /// <summary>
        /// Marks a transform and all its descendants DontSave by recursing through every child.
        /// </summary>
        public void SetFlagsChildren(Transform child)
        {
            child.gameObject.hideFlags = HideFlags.DontSave;
            for (int i = 0; i < child.childCount; i++)
                SetFlagsChildren(child.GetChild(i));
        }
    }
}
