// Stand-in for the Unity engine (UnityEngine): what Object.Instantiate does (copies a hierarchy and its components' fields).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    /// <summary>
    /// Copies objects as Instantiate does: every instance field but [NonSerialized] and delegate ones is copied; references
    /// to objects inside the copied hierarchy point to the copies; arrays, lists, dictionaries, hash sets and
    /// [Serializable] classes are copied one level, other objects are shared.
    /// </summary>
    internal static class Cloner
    {
        /// <summary>
        /// Instantiate works in three passes. Tree builds inactive copies of every GameObject and
        /// component and maps each original to its copy. CopyFields then copies fields through
        /// Value, which swaps references found in that map for their copies, so links inside the
        /// hierarchy point into the clone. Only after that are the saved activeSelf flags restored
        /// and StandIn's hooks run, and activation happens only for a root that is in a scene.
        /// Originals that are neither GameObjects nor components go to CloneAsset instead.
        /// </summary>
        internal static Object Clone(Object original, Transform parent, bool worldStays, Vector3? pos, Quaternion? rot)
        {
            if (!Object.Alive(original)) throw new ArgumentException("The Object you want to instantiate is null.");
            if (!Object.Alive(parent)) parent = null;
            GameObject src = original as GameObject ?? (original as Component)?.m_GameObject;
            if (src == null) return CloneAsset(original);

            var map = new Dictionary<object, Object>(ReferenceEqualityComparer.Instance);
            var pairs = new List<(Component from, Component to)>();
            var actives = new List<(GameObject go, bool active)>();
            GameObject root = Tree(src, map, pairs, actives);
            foreach (var (from, to) in pairs) CopyFields(from, to, map, 0);
            foreach (var (from, to) in pairs) to.OnStandInClone((Component)from);
            root.m_Name = src.m_Name + "(Clone)";

            Transform st = src.m_Transform, rt = root.m_Transform;
            if (parent != null)
            {
                rt.m_Parent = parent;
                parent.m_Children.Add(rt);
                if (pos.HasValue) { rt.position = pos.Value; rt.rotation = rot.Value; }
                else if (worldStays) { rt.rotation = st.rotation; rt.position = st.position; }
                rt.OnStandInParentChanged();
            }
            else if (pos.HasValue) { rt.position = pos.Value; rt.rotation = rot.Value; }
            else if (st.m_Parent != null) { rt.position = st.position; rt.rotation = st.rotation; }

            foreach (var (go, active) in actives) go.m_ActiveSelf = active;
            foreach (var (from, to) in pairs) if (to is MonoBehaviour) StandIn.ComponentAddedInactive((MonoBehaviour)to);
            if (root.Running) StandIn.Activate(root);
            return map[original];
        }

        static GameObject Tree(GameObject src, Dictionary<object, Object> map, List<(Component, Component)> pairs, List<(GameObject, bool)> actives)
        {
            var go = new GameObject(src.m_Name);
            go.m_ActiveSelf = false;
            actives.Add((go, src.m_ActiveSelf));
            go.tag = src.tag; go.layer = src.layer; go.isStatic = src.isStatic; go.hideFlags = src.hideFlags;
            map[src] = go;
            if (src.m_Transform.GetType() != typeof(Transform)) go.AddComponent(src.m_Transform.GetType());
            go.m_Transform.CopyLocal(src.m_Transform);
            map[src.m_Transform] = go.m_Transform;
            pairs.Add((src.m_Transform, go.m_Transform));
            foreach (var c in src.m_Components.ToArray())
            {
                if (c is Transform || !Object.Alive(c)) continue;
                var n = StandIn.CreateComponent(c.GetType(), go);
                go.m_Components.Add(n);
                if (c is Behaviour b) ((Behaviour)n).m_Enabled = b.m_Enabled;
                map[c] = n;
                pairs.Add((c, n));
            }
            foreach (var ch in src.m_Transform.m_Children.ToArray())
            {
                if (!Object.Alive(ch.m_GameObject)) continue;
                var cg = Tree(ch.m_GameObject, map, pairs, actives);
                cg.m_Transform.m_Parent = go.m_Transform;
                go.m_Transform.m_Children.Add(cg.m_Transform);
                GameObject.s_All.Remove(cg);
                GameObject.s_All.Add(cg);
            }
            return go;
        }

        static Object CloneAsset(Object original)
        {
            Type t = original.GetType();
            Object copy;
            try { copy = (Object)Activator.CreateInstance(t, true); }
            catch (MissingMethodException) { copy = (Object)RuntimeHelpers.GetUninitializedObject(t); copy.Register(); }
            var map = new Dictionary<object, Object>(ReferenceEqualityComparer.Instance) { [original] = copy };
            CopyFields(original, copy, map, 0);
            copy.m_Name = original.m_Name + "(Clone)";
            copy.hideFlags = original.hideFlags;
            copy.OnStandInClone(original);
            if (copy is ScriptableObject) { StandIn.Call(copy, "Awake"); StandIn.Call(copy, "OnEnable"); }
            return copy;
        }

        static bool IsCore(Type t) => t == typeof(object) || t == typeof(Object) || t == typeof(Component) || t == typeof(Behaviour)
            || t == typeof(MonoBehaviour) || t == typeof(ScriptableObject) || t == typeof(Transform) || t == typeof(GameObject);

        static readonly Dictionary<Type, FieldInfo[]> s_Fields = new Dictionary<Type, FieldInfo[]>();
        static FieldInfo[] Fields(Type type)
        {
            lock (s_Fields)
            {
                if (s_Fields.TryGetValue(type, out var fs)) return fs;
                var list = new List<FieldInfo>();
                // Private fields without SerializeField are copied here too, and Value also copies
                // dictionaries and hash sets. This differs from Unity, whose Instantiate copies
                // only serialized data.
                for (var t = type; t != null && !IsCore(t); t = t.BaseType)
                    foreach (var f in t.GetFields(BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
                        if (!f.IsNotSerialized && !typeof(Delegate).IsAssignableFrom(f.FieldType)) list.Add(f);
                return s_Fields[type] = list.ToArray();
            }
        }

        static void CopyFields(object from, object to, Dictionary<object, Object> map, int depth)
        {
            foreach (var f in Fields(from.GetType()))
            {
                try { f.SetValue(to, Value(f.GetValue(from), map, depth)); }
                catch (Exception) { }
            }
        }

        static object Value(object v, Dictionary<object, Object> map, int depth)
        {
            switch (v)
            {
                case null: return null;
                case Object o: return map.TryGetValue(o, out var m) ? m : o;
                case string _: return v;
            }
            Type t = v.GetType();
            if (t.IsPrimitive || t.IsEnum || t.IsValueType || depth > 8) return v;
            if (v is Array a)
            {
                if (a.Rank != 1) return a.Clone();
                var n = Array.CreateInstance(t.GetElementType(), a.Length);
                for (int i = 0; i < a.Length; i++) n.SetValue(Value(a.GetValue(i), map, depth + 1), i);
                return n;
            }
            if (t.IsGenericType)
            {
                var def = t.GetGenericTypeDefinition();
                if (def == typeof(List<>))
                {
                    var src = (IList)v;
                    var n = (IList)Activator.CreateInstance(t, src.Count);
                    foreach (var x in src) n.Add(Value(x, map, depth + 1));
                    return n;
                }
                if (def == typeof(Dictionary<,>))
                {
                    var n = (IDictionary)Activator.CreateInstance(t, t.GetProperty("Comparer").GetValue(v));
                    foreach (DictionaryEntry e in (IDictionary)v) n[e.Key] = Value(e.Value, map, depth + 1);
                    return n;
                }
                if (def == typeof(HashSet<>)) return Activator.CreateInstance(t, v, t.GetProperty("Comparer").GetValue(v));
            }
            if (t.IsDefined(typeof(SerializableAttribute), false) && !(t.Namespace ?? "").StartsWith("System") && !typeof(Delegate).IsAssignableFrom(t))
            {
                object n;
                try { n = Activator.CreateInstance(t, true); } catch (Exception) { return v; }
                CopyFields(v, n, map, depth + 1);
                return n;
            }
            return v;
        }
    }
}
