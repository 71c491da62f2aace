using System.Collections.Generic;
using UnityEngine;

namespace GarneNo
{
    // Holds materials created for a GameObject and destroys them together with it.
    public class MC_OwnedMaterial : MonoBehaviour
    {
        /// <summary>
        /// Adds the holder on first use and returns the material, so creation and registration fit
        /// in one expression.
        /// </summary>
        public static Material On(GameObject go, Material m)
        {
            if (go != null && m != null) (go.GetComponent<MC_OwnedMaterial>() ?? go.AddComponent<MC_OwnedMaterial>()).owned.Add(m);
            return m;
        }
        private void OnDestroy() { foreach (var m in owned) if (m != null) Object.Destroy(m); }
        private readonly List<Material> owned = new List<Material>();
    }
}
