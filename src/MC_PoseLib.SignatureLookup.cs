using System;
using System.Collections.Generic;
using UnityEngine;

namespace GarneNo
{
    public static partial class MC_PoseLib
    {
        /// <summary>
        /// Ingame animation signatures.
        /// </summary>
        private static Dictionary<string, Template> signatures;

        private static Template SignatureOf(string move)
        {
            Build(); // once, before we look for it in anything.
            // A null or empty name has no signature, so HasSignature reports false.
            if (string.IsNullOrEmpty(move))
            {
                return null;
            }
            if (signatures.TryGetValue(move, out var t))
            {
                return t;
            }
            // Loose fallback: first key contained in the name
            foreach (var kv in signatures)
            {
                // With several keys inside the name, the pick follows dictionary enumeration
                // order; case is ignored here.
                if (move.IndexOf(kv.Key, StringComparison.OrdinalIgnoreCase) >= 0)
                {
                    return kv.Value;
                }
            }
            return null;
        }

        /// <summary>
        /// Loose substring matches also count as true.
        /// </summary>
        public static bool HasSignature(string move) => SignatureOf(move) != null;
    }
}
