using System.Collections.Generic;
using UnityEngine;

namespace GarneNo
{
    // Derived GUIStyles, made once per key and kept, so changing the copy never touches the
    // caller's style. A copy is rebuilt only when the base style's reference changes.
    public static class MC_GuiCache
    {
        static readonly Dictionary<string, KeyValuePair<GUIStyle, GUIStyle>> made = new Dictionary<string, KeyValuePair<GUIStyle, GUIStyle>>();

        public static GUIStyle Derived(string key, GUIStyle basis, System.Action<GUIStyle> setup)
        {
            KeyValuePair<GUIStyle, GUIStyle> pair;
            // The cached copy is reused only for the very same basis instance; a new basis object
            // under the same key rebuilds it.
            if (made.TryGetValue(key, out pair) && ReferenceEquals(pair.Key, basis) && pair.Value != null) return pair.Value;
            var st = new GUIStyle(basis);
            // setup runs only when a copy is built, not on every call.
            setup(st);
            made[key] = new KeyValuePair<GUIStyle, GUIStyle>(basis, st);
            return st;
        }
    }
}
