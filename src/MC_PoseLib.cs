using System.Collections.Generic;
using UnityEngine;

namespace GarneNo
{
    /// <summary>
    /// Static pose data library.
    /// </summary>
    public static partial class MC_PoseLib
    {
        /// <summary>
        /// Null until assigned, since it has no initializer.
        /// </summary>
        private static Dictionary<MC_PoseLib.Arch, Template> templates;
        /// <summary>
        /// Default comparer makes signature lookups ordinal and case-sensitive.
        /// </summary>
        private static Dictionary<string, Template> signatures;

        private static Vector3 V(float x, float y, float z) { return new Vector3(x, y, z); }
    }
}
