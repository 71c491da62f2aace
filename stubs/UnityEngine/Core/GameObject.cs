// Stand-in for the Unity engine (UnityEngine): GameObject, Component, Behaviour, ScriptableObject (the working object model).
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    /// <summary>
    /// Models Unity's objects in memory. Every GameObject is listed in s_All and owns its
    /// components in m_Components, with its Transform added first. An object counts as running only
    /// when it is active in the hierarchy and its root's scene handle is not zero. Activation
    /// changes, added components and enabled toggles are passed to StandIn, which runs the script
    /// callbacks.
    /// </summary>
    public enum SendMessageOptions { RequireReceiver, DontRequireReceiver }
    public enum PrimitiveType { Sphere, Capsule, Cylinder, Cube, Plane, Quad }

    public sealed class GameObject : Object
    {
        internal static readonly List<GameObject> s_All = new List<GameObject>();
        internal readonly List<Component> m_Components = new List<Component>();
        internal bool m_ActiveSelf = true;
        internal int m_Scene;
        internal Transform m_Transform;
        string m_Tag = "Untagged";

        public GameObject() : this("New Game Object") { }
        public GameObject(string name) : this(name, null) { }
        public GameObject(string name, params Type[] components)
        {
            m_Name = name ?? "";
            m_Scene = SceneManagement.SceneManager.ActiveHandle;
            s_All.Add(this);
            Type tt = components?.FirstOrDefault(t => t != null && typeof(Transform).IsAssignableFrom(t)) ?? typeof(Transform);
            m_Transform = (Transform)StandIn.CreateComponent(tt, this);
            m_Components.Add(m_Transform);
            if (components != null)
                foreach (var t in components) if (t != null && !typeof(Transform).IsAssignableFrom(t)) AddComponent(t);
        }

        internal static IEnumerable<GameObject> All() => s_All.ToArray().Where(g => !g.m_Destroyed);

        public Transform transform => m_Transform;
        public GameObject gameObject => this;
        public int layer { get; set; }
        public string tag { get => m_Tag; set => m_Tag = value ?? "Untagged"; }
        public bool isStatic { get; set; }
        public bool activeSelf => m_ActiveSelf;
        public bool activeInHierarchy => m_ActiveSelf && !m_Destroyed && (m_Transform?.m_Parent == null || m_Transform.m_Parent.m_GameObject.activeInHierarchy);
        /// <summary>Active in a scene: not a prefab-like asset (StandIn.MakeAsset, bundle placeholders) nor inactive.</summary>
        internal bool Running => activeInHierarchy && m_Transform.root.m_GameObject.m_Scene != 0;
        internal bool IsAsset => m_Transform.root.m_GameObject.m_Scene == 0;
        internal bool DontSave => (hideFlags & HideFlags.DontSave) == HideFlags.DontSave;
        public SceneManagement.Scene scene => new SceneManagement.Scene(m_Transform != null ? m_Transform.root.m_GameObject.m_Scene : m_Scene);
        public bool CompareTag(string tag) => m_Tag == tag;

        public void SetActive(bool value)
        {
            if (m_ActiveSelf == value || m_Destroyed) return;
            bool was = Running;
            m_ActiveSelf = value;
            bool now = Running;
            if (!was && now) StandIn.Activate(this);
            else if (was && !now) StandIn.Deactivate(this);
        }

        // ---- components ----
        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));
        public Component AddComponent(Type componentType)
        {
            if (componentType == null || !typeof(Component).IsAssignableFrom(componentType) || componentType.IsAbstract)
            {
                Debug.LogError("AddComponent asking for invalid type " + componentType);
                return null;
            }
            if (m_Destroyed) return null;
            foreach (RequireComponent rc in componentType.GetCustomAttributes(typeof(RequireComponent), true))
                foreach (var t in new[] { rc.m_Type0, rc.m_Type1, rc.m_Type2 })
                    if (t != null && GetComponent(t) == null && !t.IsAbstract) AddComponent(t);
            if (typeof(Transform).IsAssignableFrom(componentType))
            {
                if (componentType.IsInstanceOfType(m_Transform)) return null;
                var nt = (Transform)StandIn.CreateComponent(componentType, this);
                nt.TakeOver(m_Transform);
                return nt;
            }
            if (componentType.IsDefined(typeof(DisallowMultipleComponent), true))
            {
                var existing = GetComponent(componentType);
                if (existing != null) return null;
            }
            var c = StandIn.CreateComponent(componentType, this);
            m_Components.Add(c);
            StandIn.ComponentAdded(c);
            return c;
        }

        public Component GetComponent(Type type) => type == null ? null : m_Components.FirstOrDefault(c => Alive(c) && type.IsInstanceOfType(c));
        public T GetComponent<T>() { foreach (var c in m_Components) if (Alive(c) && c is T t) return t; return default; }
        /// <summary>By class name, as Unity does: a component whose class or a base class has that name.</summary>
        public Component GetComponent(string type) => m_Components.FirstOrDefault(c => Alive(c) && Named(c.GetType(), type));
        private static bool Named(Type t, string name) { for (; t != null; t = t.BaseType) if (t.Name == name || t.FullName == name) return true; return false; }
        public bool TryGetComponent<T>(out T component) { component = GetComponent<T>(); return component != null; }
        public bool TryGetComponent(Type type, out Component component) { component = GetComponent(type); return component != null; }
        public Component[] GetComponents(Type type) => m_Components.Where(c => Alive(c) && type.IsInstanceOfType(c)).ToArray();
        public T[] GetComponents<T>() => m_Components.Where(c => Alive(c)).OfType<T>().ToArray();

        /// <summary>As Unity's *InChildren: the object itself is always searched, includeInactive decides which children are.</summary>
        internal IEnumerable<GameObject> Descendants(bool includeInactive, bool self = true)
        {
            if (!self && !includeInactive && !activeInHierarchy) yield break;
            yield return this;
            if (m_Transform == null) yield break;
            foreach (var ch in m_Transform.m_Children.ToArray())
                foreach (var g in ch.m_GameObject.Descendants(includeInactive, false)) yield return g;
        }
        internal IEnumerable<GameObject> Ancestors(bool includeInactive)
        {
            for (var t = m_Transform; t != null; t = t.m_Parent)
                if (includeInactive || t.m_GameObject.activeInHierarchy) yield return t.m_GameObject;
        }

        public T GetComponentInChildren<T>() => GetComponentInChildren<T>(false);
        public T GetComponentInChildren<T>(bool includeInactive) { foreach (var g in Descendants(includeInactive)) { var c = g.GetComponent<T>(); if (c != null) return c; } return default; }
        public T[] GetComponentsInChildren<T>() => GetComponentsInChildren<T>(false);
        public T[] GetComponentsInChildren<T>(bool includeInactive) => Descendants(includeInactive).SelectMany(g => g.GetComponents<T>()).ToArray();
        public Component[] GetComponentsInChildren(Type type, bool includeInactive) => Descendants(includeInactive).SelectMany(g => g.GetComponents(type)).ToArray();
        public T GetComponentInParent<T>() => GetComponentInParent<T>(false);
        public T GetComponentInParent<T>(bool includeInactive) { foreach (var g in Ancestors(includeInactive)) { var c = g.GetComponent<T>(); if (c != null) return c; } return default; }

        // ---- messages ----
        public void SendMessage(string methodName) => SendMessage(methodName, null, SendMessageOptions.RequireReceiver);
        public void SendMessage(string methodName, object value) => SendMessage(methodName, value, SendMessageOptions.RequireReceiver);
        public void SendMessage(string methodName, SendMessageOptions options) => SendMessage(methodName, null, options);
        public void SendMessage(string methodName, object value, SendMessageOptions options)
        {
            bool any = false;
            foreach (var c in m_Components.ToArray()) if (c is MonoBehaviour b && Alive(b)) any |= StandIn.Send(b, methodName, value);
            if (!any && options == SendMessageOptions.RequireReceiver) Debug.LogError("SendMessage " + methodName + " has no receiver!");
        }

        // ---- find ----
        public static GameObject Find(string name)
        {
            if (name == null) return null;
            if (name.Contains('/'))
            {
                string[] parts = name.Trim('/').Split('/');
                foreach (var r in All()) if (r.m_Transform.m_Parent == null && r.Running && r.m_Name == parts[0])
                {
                    var t = parts.Length == 1 ? r.m_Transform : r.m_Transform.Find(string.Join("/", parts.Skip(1)));
                    if (t != null && t.m_GameObject.Running) return t.m_GameObject;
                }
                return null;
            }
            return All().FirstOrDefault(g => g.Running && g.m_Name == name);
        }

        /// <summary>A GameObject with a MeshFilter, a MeshRenderer and a collider, when those types exist.</summary>
        public static GameObject CreatePrimitive(PrimitiveType type)
        {
            var go = new GameObject(type.ToString());
            foreach (var n in new[] { "UnityEngine.MeshFilter", "UnityEngine.MeshRenderer",
                type == PrimitiveType.Sphere ? "UnityEngine.SphereCollider" : type == PrimitiveType.Capsule || type == PrimitiveType.Cylinder ? "UnityEngine.CapsuleCollider"
                : type == PrimitiveType.Cube ? "UnityEngine.BoxCollider" : "UnityEngine.MeshCollider" })
            {
                var t = typeof(GameObject).Assembly.GetType(n);
                if (t != null) go.AddComponent(t);
            }
            StandIn.PrimitiveCreated?.Invoke(go, type);
            return go;
        }
    }

    public class Component : Object
    {
        [ThreadStatic] internal static GameObject s_PendingOwner;
        internal GameObject m_GameObject;

        public Component() { m_GameObject = s_PendingOwner; }

        public GameObject gameObject => m_GameObject;
        public Transform transform => m_GameObject?.m_Transform;
        /// <summary>Called on a component copied by Instantiate after its fields were copied from the original.</summary>
        protected internal virtual void OnStandInClone(Component original) { }
        public string tag { get => m_GameObject?.tag; set => m_GameObject.tag = value; }
        public bool CompareTag(string tag) => m_GameObject != null && m_GameObject.CompareTag(tag);

        public T GetComponent<T>() => m_GameObject.GetComponent<T>();
        public Component GetComponent(string type) => m_GameObject.GetComponent(type);
        public bool TryGetComponent<T>(out T component) => m_GameObject.TryGetComponent(out component);
        public bool TryGetComponent(Type type, out Component component) => m_GameObject.TryGetComponent(type, out component);
        public Component[] GetComponents(Type type) => m_GameObject.GetComponents(type);
        public T[] GetComponents<T>() => m_GameObject.GetComponents<T>();
        public T GetComponentInChildren<T>() => m_GameObject.GetComponentInChildren<T>();
        public T GetComponentInChildren<T>(bool includeInactive) => m_GameObject.GetComponentInChildren<T>(includeInactive);
        public T[] GetComponentsInChildren<T>() => m_GameObject.GetComponentsInChildren<T>();
        public T[] GetComponentsInChildren<T>(bool includeInactive) => m_GameObject.GetComponentsInChildren<T>(includeInactive);
        public T GetComponentInParent<T>() => m_GameObject.GetComponentInParent<T>();

        public void SendMessage(string methodName) => m_GameObject.SendMessage(methodName);
        public void SendMessage(string methodName, object value) => m_GameObject.SendMessage(methodName, value);
        public void SendMessage(string methodName, SendMessageOptions options) => m_GameObject.SendMessage(methodName, options);
        public void SendMessage(string methodName, object value, SendMessageOptions options) => m_GameObject.SendMessage(methodName, value, options);
    }

    public class Behaviour : Component
    {
        internal bool m_Enabled = true;
        public bool enabled
        {
            get => m_Enabled;
            set
            {
                if (m_Enabled == value) return;
                m_Enabled = value;
                if (this is MonoBehaviour b) StandIn.EnabledChanged(b);
            }
        }
        public bool isActiveAndEnabled => m_Enabled && m_GameObject != null && m_GameObject.Running;
    }

    public class ScriptableObject : Object
    {
        public ScriptableObject() { }
        public static T CreateInstance<T>() where T : ScriptableObject => (T)CreateInstance(typeof(T));
        public static ScriptableObject CreateInstance(Type type)
        {
            var so = (ScriptableObject)Activator.CreateInstance(type, true);
            StandIn.Call(so, "Awake");
            StandIn.Call(so, "OnEnable");
            return so;
        }
    }
}
