using System.Collections.Generic;
using UnityEngine;

namespace GarneNo
{
    /// <summary>
    /// Static pose data library.
    /// </summary>
    public static partial class MC_PoseLib
    {
        private static Vector3 V(float x, float y, float z) { return new Vector3(x, y, z); }
    }
}
