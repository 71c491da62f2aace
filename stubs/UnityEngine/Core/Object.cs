// Stand-in for the Unity engine (UnityEngine): Object, the base of every engine object (lifetime, == null, Instantiate, Destroy, Find).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    [Flags]
    public enum HideFlags { None = 0, HideInHierarchy = 1, HideInInspector = 2, DontSaveInEditor = 4, NotEditable = 8, DontSaveInBuild = 16, DontUnloadUnusedAsset = 32, DontSave = 52, HideAndDontSave = 61 }


    public class Object
    {
        static int s_nextId;
        static readonly ConditionalWeakTable<Object, object> s_all = new ConditionalWeakTable<Object, object>();
        int m_InstanceID;
        internal string m_Name = "";
        internal bool m_Destroyed, m_Dying;

        public Object() { Register(); }
        /// <summary>Gives a new instance ID and lists the object (also for clones made without a constructor).</summary>
        internal void Register()
        {
            m_InstanceID = System.Threading.Interlocked.Decrement(ref s_nextId);
            m_Destroyed = m_Dying = false;
            s_all.AddOrUpdate(this, null);
        }

        public string name
        {
            get => this is Component c && c.m_GameObject != null ? c.m_GameObject.m_Name : m_Name;
            set { if (this is Component c && c.m_GameObject != null) c.m_GameObject.m_Name = value ?? ""; else m_Name = value ?? ""; }
        }

        public HideFlags hideFlags { get; set; }
        public int GetInstanceID() => m_InstanceID;
        public override int GetHashCode() => m_InstanceID;
        public override bool Equals(object other) => other is Object o ? this == o : other == null && !Alive(this);
        public override string ToString() => Alive(this) ? name + " (" + GetType().FullName + ")" : "null";

        internal static bool Alive(Object o) => !(o is null) && !o.m_Destroyed;
        public static bool operator ==(Object x, Object y)
        {
            bool xn = !Alive(x), yn = !Alive(y);
            if (xn || yn) return xn && yn;
            return ReferenceEquals(x, y);
        }
        public static bool operator !=(Object x, Object y) => !(x == y);
        public static implicit operator bool(Object exists) => Alive(exists);

        /// <summary>Every Object created and not yet collected (for Resources.FindObjectsOfTypeAll).</summary>
        internal static IEnumerable<Object> AllObjects() { foreach (var kv in s_all) if (!kv.Key.m_Destroyed) yield return kv.Key; }

        // ---- Instantiate ----
        public static Object Instantiate(Object original) => Cloner.Clone(original, null, false, null, null);
        public static Object Instantiate(Object original, Transform parent) => Cloner.Clone(original, parent, false, null, null);
        public static Object Instantiate(Object original, Transform parent, bool instantiateInWorldSpace) => Cloner.Clone(original, parent, instantiateInWorldSpace, null, null);
        public static Object Instantiate(Object original, Vector3 position, Quaternion rotation) => Cloner.Clone(original, null, false, position, rotation);
        public static Object Instantiate(Object original, Vector3 position, Quaternion rotation, Transform parent) => Cloner.Clone(original, parent, false, position, rotation);
        public static T Instantiate<T>(T original) where T : Object => (T)Cloner.Clone(original, null, false, null, null);
        public static T Instantiate<T>(T original, Transform parent) where T : Object => (T)Cloner.Clone(original, parent, false, null, null);
        public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays) where T : Object => (T)Cloner.Clone(original, parent, worldPositionStays, null, null);
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object => (T)Cloner.Clone(original, null, false, position, rotation);
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object => (T)Cloner.Clone(original, parent, false, position, rotation);

        // ---- Destroy ----
        public static void Destroy(Object obj) => Destroy(obj, 0f);
        public static void Destroy(Object obj, float t)
        {
            if (!Alive(obj)) return;
            StandIn.QueueDestroy(obj, t);
        }
        public static void DestroyImmediate(Object obj) => DestroyImmediate(obj, false);
        /// <summary>
        /// allowDestroyingAssets is ignored, so an asset is destroyed the same way as a scene
        /// object. Unity refuses to destroy an asset unless this argument is true.
        /// </summary>
        public static void DestroyImmediate(Object obj, bool allowDestroyingAssets) => StandIn.DestroyNow(obj);

        /// <summary>Called on a copy made by Instantiate after its fields were copied from the original.</summary>
        protected internal virtual void OnStandInClone(Object original) { }
        /// <summary>Called once when the object is destroyed.</summary>
        protected internal virtual void OnStandInDestroy() { }

        public static void DontDestroyOnLoad(Object target)
        {
            GameObject go = target as GameObject ?? (target as Component)?.gameObject;
            if (!Alive(go) || go.IsAsset) return;
            if (go.m_Transform.m_Parent != null) { Debug.LogWarning("DontDestroyOnLoad only works for root GameObjects or components on root GameObjects."); return; }
            go.m_Scene = SceneManagement.SceneManager.DontDestroyScene;
        }

        // ---- Find ----
        internal static IEnumerable<Object> SceneObjects(Type type, bool includeInactive)
        {
            if (type == typeof(GameObject))
            {
                foreach (var g in GameObject.All()) if ((includeInactive ? !g.IsAsset : g.Running) && !g.DontSave) yield return g;
                yield break;
            }
            if (typeof(Component).IsAssignableFrom(type) || type.IsInterface)
            {
                foreach (var g in GameObject.All())
                {
                    if ((includeInactive ? g.IsAsset : !g.Running) || g.DontSave) continue;
                    foreach (var c in g.m_Components) if (Alive(c) && type.IsInstanceOfType(c)) yield return c;
                }
                if (!type.IsInterface) yield break;
            }
            foreach (var o in AllObjects()) if (!(o is GameObject) && !(o is Component) && type.IsInstanceOfType(o) && (o.hideFlags & HideFlags.DontSave) != HideFlags.DontSave) yield return o;
        }

        public static Object FindObjectOfType(Type type) => SceneObjects(type, false).FirstOrDefault();
        public static T[] FindObjectsOfType<T>() where T : Object => SceneObjects(typeof(T), false).Cast<T>().ToArray();
        public static T[] FindObjectsOfType<T>(bool includeInactive) where T : Object => SceneObjects(typeof(T), includeInactive).Cast<T>().ToArray();
        public static Object[] FindObjectsOfTypeAll(Type type) => Resources.FindObjectsOfTypeAll(type);
    }
}
