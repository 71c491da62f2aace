// Stand-in for the Unity engine (UnityEngine): the host's hooks (frame loop, input, scenes) and the engine's player loop behind them.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public static partial class StandIn
    {
        /// <summary>Scene builders by scene name: SceneManager.LoadScene runs the one of the scene it loads.</summary>
        public static Dictionary<string, Action> SceneBuilders { get; } = new Dictionary<string, Action>();
        /// <summary>Mouse position in screen pixels (origin bottom left), as Input.mousePosition gives it.</summary>
        public static Vector3 MousePosition { get => Input.s_MousePosition; set => Input.s_MousePosition = value; }
        /// <summary>Scroll wheel delta that Input.GetAxis("Mouse ScrollWheel") gives during the next frame.</summary>
        public static Vector2 MouseScrollDelta { get => Input.s_PendingScroll; set => Input.s_PendingScroll = value; }
        /// <summary>Called after CreatePrimitive built a primitive (the rendering stand-in may give it a mesh).</summary>
        public static Action<GameObject, PrimitiveType> PrimitiveCreated;
        /// <summary>Called after each fixed step's FixedUpdate (physics may step here).</summary>
        public static event Action<float> FixedStep;

        /// <summary>Takes a root GameObject out of the scenes, as a prefab asset: no messages, not found by Find, kept across scene loads; Instantiate copies it into the active scene.</summary>
        public static GameObject MakeAsset(GameObject go)
        {
            if (!Object.Alive(go)) return go;
            go.transform.SetParent(null, true);
            bool was = go.Running;
            go.m_Scene = 0;
            if (was) Deactivate(go);
            return go;
        }

        /// <summary>True once Application.Quit ran (nothing exits).</summary>
        public static bool QuitRequested { get; set; }
        /// <summary>URLs that Application.OpenURL was given (nothing opens).</summary>
        public static List<string> OpenedUrls { get; } = new List<string>();
        /// <summary>The application gains or loses focus: Application.isFocused, OnApplicationFocus, focusChanged.</summary>
        public static void SetFocus(bool focused)
        {
            if (Application.isFocused == focused) return;
            Application.isFocused = focused;
            foreach (var b in Live()) if (Object.Alive(b) && b.isActiveAndEnabled) Send(b, "OnApplicationFocus", focused);
        }

        public static void PressKey(KeyCode k) => Input.Press(k, true);
        public static void HoldKey(KeyCode k) => Input.Press(k, false);
        public static void ReleaseKey(KeyCode k) => Input.Release(k);

        static int s_Serial;
        internal static int NextSerial() => System.Threading.Interlocked.Increment(ref s_Serial);
        static readonly List<MonoBehaviour> s_Behaviours = new List<MonoBehaviour>();
        static readonly List<Coroutine> s_Coroutines = new List<Coroutine>();
        static readonly List<(MonoBehaviour b, string m, float at, float repeat)> s_Invokes = new List<(MonoBehaviour, string, float, float)>();
        static readonly List<(Object o, float at)> s_Destroys = new List<(Object, float)>();
        static bool s_InEndOfFrame;

        // ---- frame loop ----
        public static void Frames(int n, float dt = 1f / 60f) { for (int i = 0; i < n; i++) Frame(dt); }

        /// <summary>Runs one frame: Start, FixedUpdate steps, Update, Invoke, coroutines, LateUpdate, OnGUI, end-of-frame coroutines, pending Destroy.</summary>
        public static void Frame(float dt = 1f / 60f)
        {
            Time.BeginFrame(dt);
            Input.BeginFrame();
            RunStarts();

            int steps = 0, maxSteps = Math.Max(1, (int)Math.Ceiling(Time.maximumDeltaTime / Math.Max(Time.fixedDeltaTime, 1e-4f)));
            while (Time.s_FixedTime + 1e-5f < Time.s_Time && Time.fixedDeltaTime > 0f)
            {
                if (++steps > maxSteps) { Time.s_FixedTime = Time.s_Time; break; }
                Time.s_FixedTime += Time.fixedDeltaTime;
                Time.s_InFixed = true;
                try
                {
                    Each("FixedUpdate");
                    // Nothing simulates physics in this loop; only FixedStep handlers run after
                    // FixedUpdate. Unity runs its own physics step after FixedUpdate.
                    try { FixedStep?.Invoke(Time.fixedDeltaTime); } catch (Exception e) { Debug.LogException(e); }
                    StepCoroutines(c => c.m_Wait is WaitForFixedUpdate);
                }
                finally { Time.s_InFixed = false; }
            }

            Each("Update");
            RunInvokes();
            StepCoroutines(ReadyAfterUpdate);
            Each("LateUpdate");
            var gui = Live().Where(b => b.isActiveAndEnabled && b.m_Started && FindMethod(b.GetType(), "OnGUI", 0) != null).ToList();
            try { RunGuiPass(() => { foreach (var b in gui) if (Object.Alive(b) && b.isActiveAndEnabled) Call(b, "OnGUI"); }); }
            catch (Exception e) { Debug.LogException(e); }
            s_InEndOfFrame = true;
            try { StepCoroutines(c => c.m_Wait is WaitForEndOfFrame && c.m_ReadyFrame <= Time.frameCount); }
            finally { s_InEndOfFrame = false; }
            RunDestroys();
            Input.EndFrame();
        }

        /// <summary>Destroys every GameObject (DontDestroyOnLoad ones and prefab assets too), unloads the bundles, clears time, input, coroutines and scenes.</summary>
        public static void Reset()
        {
            foreach (var g in GameObject.All().Where(g => g.m_Transform.m_Parent == null).ToArray()) DestroyNow(g);
            AssetBundle.UnloadAllAssetBundles(false);
            GameObject.s_All.Clear();
            s_Behaviours.Clear(); s_Coroutines.Clear(); s_Invokes.Clear(); s_Destroys.Clear();
            QuitRequested = false; OpenedUrls.Clear(); Application.isFocused = true;
            Time.Reset();
            Input.Reset();
            SceneManager.Reset();
        }

        static IEnumerable<MonoBehaviour> Live()
        {
            s_Behaviours.RemoveAll(b => b.m_Destroyed);
            // Behaviours that share an execution order run in creation order here, by their
            // serial; Unity leaves the order among such behaviours undefined.
            return s_Behaviours.OrderBy(b => ExecutionOrder(b.GetType())).ThenBy(b => b.m_Serial).ToArray();
        }
        static readonly Dictionary<Type, int> s_Order = new Dictionary<Type, int>();
        static int ExecutionOrder(Type t)
        {
            lock (s_Order)
            {
                if (!s_Order.TryGetValue(t, out int o))
                    s_Order[t] = o = (t.GetCustomAttribute<DefaultExecutionOrder>(true)?.order) ?? 0;
                return o;
            }
        }

        static void RunStarts()
        {
            for (int pass = 0; pass < 8; pass++)
            {
                var todo = Live().Where(b => !b.m_Started && b.m_Awoken && b.isActiveAndEnabled).ToList();
                if (todo.Count == 0) return;
                foreach (var b in todo)
                {
                    if (b.m_Started || !Object.Alive(b) || !b.isActiveAndEnabled) continue;
                    b.m_Started = true;
                    Call(b, "Start");
                }
            }
        }

        static void Each(string message)
        {
            foreach (var b in Live())
                if (Object.Alive(b) && b.m_Started && b.isActiveAndEnabled && FindMethod(b.GetType(), message, 0) != null) Call(b, message);
        }

        // ---- messages ----
        static readonly Dictionary<(Type, string, int), MethodInfo> s_Methods = new Dictionary<(Type, string, int), MethodInfo>();
        static bool IsCoreBase(Type t) => t == typeof(MonoBehaviour) || t == typeof(Behaviour) || t == typeof(Component) || t == typeof(ScriptableObject) || t == typeof(Object) || t == typeof(object);

        /// <summary>The method a Unity message of that name calls on the type, whatever its access (inherited private ones too); null if none.</summary>
        internal static MethodInfo FindMethod(Type type, string name, int args)
        {
            var key = (type, name, args);
            lock (s_Methods)
            {
                if (s_Methods.TryGetValue(key, out var m)) return m;
                for (var t = type; t != null && !IsCoreBase(t) && m == null; t = t.BaseType)
                    m = t.GetMethods(BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
                         .FirstOrDefault(x => x.Name == name && x.GetParameters().Length == args && !x.IsGenericMethodDefinition);
                s_Methods[key] = m;
                return m;
            }
        }

        /// <summary>Calls a message; an exception is logged as Unity logs it. Start returning IEnumerator runs as a coroutine.</summary>
        internal static bool Call(object target, string name)
        {
            var m = FindMethod(target.GetType(), name, 0);
            if (m == null) return false;
            try
            {
                // Any message whose method returns an IEnumerator is started as a coroutine here,
                // whereas Unity lets only some messages, such as Start, be coroutines.
                var r = m.Invoke(target, BindingFlags.DoNotWrapExceptions, null, null, null);
                if (r is IEnumerator e && target is MonoBehaviour b) StartCoroutine(b, e, null);
            }
            catch (Exception e) { Debug.LogException(e, target as Object); }
            return true;
        }

        /// <summary>SendMessage: a method of that name with no parameter or one that takes the value.</summary>
        internal static bool Send(object target, string name, object value)
        {
            var m = FindMethod(target.GetType(), name, 1);
            if (m != null && (value == null ? !m.GetParameters()[0].ParameterType.IsValueType : m.GetParameters()[0].ParameterType.IsInstanceOfType(value)))
            {
                try { var r = m.Invoke(target, BindingFlags.DoNotWrapExceptions, null, new[] { value }, null); if (r is IEnumerator e && target is MonoBehaviour b) StartCoroutine(b, e, null); }
                catch (Exception e) { Debug.LogException(e, target as Object); }
                return true;
            }
            return Call(target, name);
        }

        // ---- lifecycle ----
        internal static Component CreateComponent(Type type, GameObject go)
        {
            var prev = Component.s_PendingOwner;
            Component.s_PendingOwner = go;
            Component c;
            try { c = (Component)Activator.CreateInstance(type, true); }
            catch (TargetInvocationException e) when (e.InnerException != null) { ExceptionDispatchInfo.Capture(e.InnerException).Throw(); throw; }
            finally { Component.s_PendingOwner = prev; }
            c.m_GameObject = go;
            return c;
        }

        internal static void ComponentAdded(Component c)
        {
            if (!(c is MonoBehaviour b)) return;
            s_Behaviours.Add(b);
            if (c.m_GameObject.Running) AwakeAndEnable(b);
        }

        internal static void ComponentAddedInactive(MonoBehaviour b) => s_Behaviours.Add(b);

        static void AwakeAndEnable(MonoBehaviour b)
        {
            if (!b.m_Awoken) { b.m_Awoken = true; Call(b, "Awake"); }
            if (Object.Alive(b) && b.m_Enabled && !b.m_OnEnabled && b.m_GameObject.Running) { b.m_OnEnabled = true; Call(b, "OnEnable"); }
        }

        internal static void Activate(GameObject g)
        {
            foreach (var go in g.Descendants(false))
                foreach (var c in go.m_Components.ToArray())
                    if (c is MonoBehaviour b && Object.Alive(b) && go.Running) AwakeAndEnable(b);
        }

        internal static void Deactivate(GameObject g)
        {
            foreach (var go in g.Descendants(true).ToArray())
                foreach (var c in go.m_Components.ToArray())
                    if (c is MonoBehaviour b)
                    {
                        StopCoroutines(b, x => true);
                        if (b.m_OnEnabled) { b.m_OnEnabled = false; Call(b, "OnDisable"); }
                    }
        }

        internal static void EnabledChanged(MonoBehaviour b)
        {
            if (b.m_Destroyed || b.m_GameObject == null) return;
            if (b.m_Enabled) { if (b.m_GameObject.Running) AwakeAndEnable(b); }
            else if (b.m_OnEnabled) { b.m_OnEnabled = false; Call(b, "OnDisable"); }
        }

        internal static void QueueDestroy(Object o, float t)
        {
            if (o is Transform tr && tr.m_GameObject != null) { Debug.LogError("Destroying the transform component is not permitted. Destroy the GameObject instead."); return; }
            s_Destroys.Add((o, t > 0f ? Time.time + t : float.NegativeInfinity));
        }

        static void RunDestroys()
        {
            for (int round = 0; round < 4 && s_Destroys.Count > 0; round++)
            {
                float now = Time.time;
                var due = s_Destroys.Where(d => d.at <= now).ToList();
                if (due.Count == 0) return;
                s_Destroys.RemoveAll(d => d.at <= now);
                foreach (var d in due) DestroyNow(d.o);
            }
        }

        internal static void DestroyNow(Object o)
        {
            if (o is null || o.m_Destroyed || o.m_Dying) return;
            if (o is GameObject g)
            {
                var all = g.Descendants(true).ToList();
                foreach (var go in all) { go.m_Dying = true; foreach (var c in go.m_Components) c.m_Dying = true; }
                foreach (var go in all)
                    foreach (var c in go.m_Components.ToArray())
                        if (c is MonoBehaviour b && b.m_OnEnabled) { b.m_OnEnabled = false; Call(b, "OnDisable"); }
                foreach (var go in all)
                    foreach (var c in go.m_Components.ToArray()) DestroyComponent(c);
                g.m_Transform?.m_Parent?.m_Children.Remove(g.m_Transform);
                foreach (var go in all) { go.m_Destroyed = true; GameObject.s_All.Remove(go); }
                return;
            }
            if (o is Component comp)
            {
                if (comp is Transform && comp.m_GameObject != null && !comp.m_GameObject.m_Dying) { Debug.LogError("Destroying the transform component is not permitted. Destroy the GameObject instead."); return; }
                comp.m_Dying = true;
                if (comp is MonoBehaviour b && b.m_OnEnabled) { b.m_OnEnabled = false; Call(b, "OnDisable"); }
                DestroyComponent(comp);
                comp.m_GameObject?.m_Components.Remove(comp);
                return;
            }
            o.m_Dying = true;
            if (o is ScriptableObject) { Call(o, "OnDisable"); Call(o, "OnDestroy"); }
            try { o.OnStandInDestroy(); } catch (Exception e) { Debug.LogException(e); }
            o.m_Destroyed = true;
        }

        static void DestroyComponent(Component c)
        {
            if (c is MonoBehaviour b)
            {
                StopCoroutines(b, x => true);
                CancelInvokes(b, null);
                if (b.m_Awoken) Call(b, "OnDestroy");
            }
            try { c.OnStandInDestroy(); } catch (Exception e) { Debug.LogException(e, c); }
            c.m_Destroyed = true;
        }

        // ---- coroutines ----
        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine, string method)
        {
            if (routine == null) { Debug.LogError("Coroutine couldn't be started!"); return null; }
            if (!Object.Alive(owner) || owner.m_GameObject == null || !owner.m_GameObject.Running)
            {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + (owner?.m_GameObject?.m_Name ?? "") + "' is inactive!");
                return null;
            }
            var co = new Coroutine { m_Owner = owner, m_Root = routine, m_Method = method };
            co.m_Stack.Push(routine);
            s_Coroutines.Add(co);
            Step(co);
            return co;
        }

        internal static void StopCoroutines(MonoBehaviour owner, Func<Coroutine, bool> which)
        {
            foreach (var c in s_Coroutines) if (c.m_Owner == (object)owner && !c.m_Done && which(c)) c.m_Done = true;
        }

        static bool ReadyAfterUpdate(Coroutine c)
        {
            switch (c.m_Wait)
            {
                case WaitForEndOfFrame _: case WaitForFixedUpdate _: return false;
                case WaitForSeconds _: return Time.time >= c.m_WaitTime && c.m_ReadyFrame <= Time.frameCount;
                case Coroutine other: return other.m_Done;
                case AsyncOperation op: return op.isDone;
                default: return c.m_ReadyFrame <= Time.frameCount;
            }
        }

        static void StepCoroutines(Func<Coroutine, bool> ready)
        {
            s_Coroutines.RemoveAll(c => c.m_Done);
            foreach (var c in s_Coroutines.ToArray())
                if (!c.m_Done && ready(c)) Step(c);
        }

        static void Step(Coroutine co)
        {
            while (!co.m_Done)
            {
                if (!Object.Alive(co.m_Owner) || co.m_Stack.Count == 0) { co.m_Done = true; return; }
                var e = co.m_Stack.Peek();
                bool more;
                try { more = e.MoveNext(); }
                catch (Exception ex) { co.m_Done = true; Debug.LogException(ex, co.m_Owner); return; }
                if (co.m_Done) return;
                if (!more) { co.m_Stack.Pop(); continue; }
                object y = e.Current;
                if (y is IEnumerator nested) { co.m_Stack.Push(nested); continue; }
                co.m_Wait = y;
                co.m_ReadyFrame = Time.frameCount + 1;
                if (y is WaitForSeconds w) co.m_WaitTime = Time.time + w.m_Seconds;
                else if (y is WaitForEndOfFrame) co.m_ReadyFrame = s_InEndOfFrame ? Time.frameCount + 1 : Time.frameCount;
                else if (y is Coroutine other && other.m_Done) continue;
                return;
            }
        }

        // ---- Invoke ----
        internal static void AddInvoke(MonoBehaviour b, string method, float time, float repeat)
        {
            if (FindMethod(b.GetType(), method, 0) == null) { Debug.LogError("Trying to Invoke method: " + b.GetType().Name + "." + method + " couldn't be called."); return; }
            s_Invokes.Add((b, method, Time.time + Math.Max(0f, time), repeat));
        }
        internal static void CancelInvokes(MonoBehaviour b, string method) => s_Invokes.RemoveAll(i => i.b == (object)b && (method == null || i.m == method));
        internal static bool IsInvoking(MonoBehaviour b, string method) => s_Invokes.Exists(i => i.b == (object)b && (method == null || i.m == method));

        static void RunInvokes()
        {
            float now = Time.time;
            foreach (var inv in s_Invokes.Where(i => i.at <= now).ToList())
            {
                int idx = s_Invokes.IndexOf(inv);
                if (idx < 0) continue;
                if (!Object.Alive(inv.b)) { s_Invokes.RemoveAt(idx); continue; }
                if (inv.repeat > 0f) s_Invokes[idx] = (inv.b, inv.m, inv.at + inv.repeat, inv.repeat);
                else s_Invokes.RemoveAt(idx);
                Call(inv.b, inv.m);
            }
        }
    }
}
