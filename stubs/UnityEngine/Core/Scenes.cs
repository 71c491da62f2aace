// Stand-in for the Unity engine (UnityEngine): scenes (SceneManager, Scene), AsyncOperation, Resources and AssetBundle.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine.Events;

namespace UnityEngine
{
    public class AsyncOperation : YieldInstruction
    {
        bool m_Done;
        Action<AsyncOperation> m_Completed;
        public bool isDone => m_Done;
        public float progress => m_Done ? 1f : allowSceneActivation ? 0f : 0.9f;
        public bool allowSceneActivation { get; set; } = true;
        public event Action<AsyncOperation> completed
        {
            add { if (m_Done) value?.Invoke(this); else m_Completed += value; }
            remove { m_Completed -= value; }
        }
        internal void Finish()
        {
            if (m_Done) return;
            m_Done = true;
            try { m_Completed?.Invoke(this); } catch (Exception e) { Debug.LogException(e); }
        }
    }

    /// <summary>Loads what the game put under Resources: the host registers assets by path in <see cref="Assets"/>.</summary>
    public static class Resources
    {
        /// <summary>Assets by path (without extension), as if under a Resources folder.</summary>
        public static readonly Dictionary<string, Object> Assets = new Dictionary<string, Object>(StringComparer.OrdinalIgnoreCase);
        public static Object Load(string path) => Assets.TryGetValue(path, out var o) && o ? o : null;
        public static T Load<T>(string path) where T : Object => Load(path) as T;
        public static Object Load(string path, Type systemTypeInstance) { var o = Load(path); return systemTypeInstance.IsInstanceOfType(o) ? o : null; }
        public static Object[] LoadAll(string path, Type systemTypeInstance)
        {
            string p = path.TrimEnd('/');
            return Assets.Where(kv => (p.Length == 0 || kv.Key.Equals(p, StringComparison.OrdinalIgnoreCase) || kv.Key.StartsWith(p + "/", StringComparison.OrdinalIgnoreCase))
                                      && kv.Value && systemTypeInstance.IsInstanceOfType(kv.Value)).Select(kv => kv.Value).ToArray();
        }
        public static T[] LoadAll<T>(string path) where T : Object => LoadAll(path, typeof(T)).Cast<T>().ToArray();
        /// <summary>A built-in resource: a blank one of the asked type, the same each time for a path.</summary>
        public static T GetBuiltinResource<T>(string path) where T : Object => (T)GetBuiltinResource(typeof(T), path);
        public static Object GetBuiltinResource(Type type, string path)
        {
            string key = "builtin:" + type.FullName + ":" + path;
            if (!Assets.TryGetValue(key, out var o) || !o) { Assets[key] = o = AssetBundle.Blank(type, Path.GetFileNameWithoutExtension(path)); }
            return o;
        }
        public static Object[] FindObjectsOfTypeAll(Type type) => Object.AllObjects().Where(type.IsInstanceOfType).ToArray();
        public static T[] FindObjectsOfTypeAll<T>() where T : Object => Object.AllObjects().OfType<T>().ToArray();
    }
    /// <summary>
    /// A bundle file that is present loads as a bundle whose assets are blank placeholders of the asked type (names it was
    /// asked for are listed by GetAllAssetNames); a missing file gives null, as in Unity.
    /// </summary>
    public class AssetBundle : Object
    {
        static readonly List<AssetBundle> s_Loaded = new List<AssetBundle>();
        readonly Dictionary<string, Object> m_Assets = new Dictionary<string, Object>(StringComparer.OrdinalIgnoreCase);
        internal string m_Path;

        public static AssetBundle LoadFromFile(string path) => LoadFromFile(path, 0u, 0ul);
        public static AssetBundle LoadFromFile(string path, uint crc, ulong offset)
        {
            // crc and offset are ignored, and the file is only checked for existence, never read.
            // Any existing file therefore loads as a bundle, whereas Unity fails on a file that is
            // not a valid bundle or whose CRC does not match.
            if (string.IsNullOrEmpty(path) || !File.Exists(path)) { Debug.LogError("Unable to open archive file: " + path); return null; }
            string full = Path.GetFullPath(path);
            if (s_Loaded.Any(b => b.m_Path == full))
            {
                Debug.LogError("The AssetBundle '" + path + "' can't be loaded because another AssetBundle with the same files is already loaded.");
                return null;
            }
            var ab = new AssetBundle { m_Path = full, name = Path.GetFileName(path) };
            s_Loaded.Add(ab);
            return ab;
        }
        public static AssetBundle LoadFromMemory(byte[] binary) => LoadFromMemory(binary, 0u);
        public static AssetBundle LoadFromMemory(byte[] binary, uint crc)
        {
            // Only a null array fails. Any other content and the crc are ignored, unlike Unity,
            // which fails on data that is not a valid bundle.
            if (binary == null) { Debug.LogError("Failed to decompress data for the AssetBundle 'Memory'."); return null; }
            var ab = new AssetBundle { name = "Memory" };
            s_Loaded.Add(ab);
            return ab;
        }
        public static IEnumerable<AssetBundle> GetAllLoadedAssetBundles() => s_Loaded.Where(b => b).ToArray();
        public static void UnloadAllAssetBundles(bool unloadAllObjects) { foreach (var b in s_Loaded.ToArray()) b.Unload(unloadAllObjects); }

        /// <summary>A blank object of the type: a GameObject, a component on a new GameObject, or an object made without arguments.</summary>
        internal static Object Blank(Type type, string name)
        {
            if (type == null || type == typeof(Object)) type = typeof(GameObject);
            Object o;
            if (type == typeof(GameObject)) o = new GameObject(name) { m_Scene = 0 };
            else if (typeof(Component).IsAssignableFrom(type) && !type.IsAbstract)
            {
                var go = new GameObject(name) { m_Scene = 0 };
                o = typeof(Transform).IsAssignableFrom(type) ? go.AddComponent(type) ?? go.transform : go.AddComponent(type);
            }
            else if (typeof(ScriptableObject).IsAssignableFrom(type)) o = ScriptableObject.CreateInstance(type);
            else
            {
                try { o = (Object)Activator.CreateInstance(type, true); }
                catch (Exception) { o = (Object)System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject(type); o.Register(); }
            }
            if (o != null) o.name = name;
            return o;
        }

        public bool Contains(string name) => m_Assets.ContainsKey(name);
        public T LoadAsset<T>(string name) where T : Object => (T)LoadAsset(name, typeof(T));
        public Object LoadAsset(string name, Type type)
        {
            if (name == null) throw new NullReferenceException("The input asset name cannot be null.");
            string key = name + "|" + type.FullName;
            if (!m_Assets.TryGetValue(key, out var o) || !o) m_Assets[key] = o = Blank(type, Path.GetFileNameWithoutExtension(name));
            return o;
        }
        public T[] LoadAllAssets<T>() where T : Object => LoadAllAssets(typeof(T)).Cast<T>().ToArray();
        public Object[] LoadAllAssets(Type type) => m_Assets.Values.Where(o => o && type.IsInstanceOfType(o)).Distinct().ToArray();
        public string[] GetAllAssetNames() => m_Assets.Keys.Select(k => k.Substring(0, k.LastIndexOf('|')).ToLowerInvariant()).Distinct().ToArray();
        /// <summary>
        /// This always returns an empty array, so a bundle never supplies scenes, and the bundle
        /// loop in Resolve never finds a match. Unity returns the scene paths of a scene bundle.
        /// </summary>
        public string[] GetAllScenePaths() => new string[0];
        public void Unload(bool unloadAllLoadedObjects)
        {
            if (unloadAllLoadedObjects) foreach (var o in m_Assets.Values.ToArray()) if (o) DestroyImmediate(o is Component c ? c.gameObject : o);
            m_Assets.Clear();
            s_Loaded.Remove(this);
            m_Destroyed = true;
        }
    }
}

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single = 0, Additive = 1 }
    public struct Scene : IEquatable<Scene>
    {
        readonly int m_Handle;
        internal Scene(int handle) { m_Handle = handle; }
        internal SceneManager.Data D => SceneManager.Get(m_Handle);
        public int handle => m_Handle;
        public string name { get => D?.name; set { if (D != null) D.name = value; } }
        public string path => D?.path;
        public int buildIndex => D?.buildIndex ?? -1;
        public bool isLoaded => D != null && D.loaded;
        public bool IsValid() => D != null && D.loaded;
        internal IEnumerable<GameObject> Roots() { int h = m_Handle; return GameObject.All().Where(g => g.m_Transform.m_Parent == null && g.m_Scene == h); }
        public GameObject[] GetRootGameObjects() => Roots().ToArray();
        public bool Equals(Scene other) => m_Handle == other.m_Handle;
        public override bool Equals(object obj) => obj is Scene s && Equals(s);
        public override int GetHashCode() => m_Handle;
        public static bool operator ==(Scene lhs, Scene rhs) => lhs.m_Handle == rhs.m_Handle;
        public static bool operator !=(Scene lhs, Scene rhs) => lhs.m_Handle != rhs.m_Handle;
    }

    public static class SceneManager
    {
        internal class Data { public int handle; public string name, path; public int buildIndex; public bool loaded; }
        static readonly List<Data> s_Scenes = new List<Data>();
        static int s_NextHandle = 1;
        static int s_Active;
        internal static int s_DontDestroy = -1;

        public static event UnityAction<Scene, LoadSceneMode> sceneLoaded;
        public static event UnityAction<Scene> sceneUnloaded;
        public static event UnityAction<Scene, Scene> activeSceneChanged;

        static SceneManager() { Reset(); }
        /// <summary>Calls each handler on its own; an exception is logged, as Unity logs exceptions of its callbacks.</summary>
        static void Raise(Delegate d, params object[] args)
        {
            if (d == null) return;
            foreach (var h in d.GetInvocationList())
                try { h.DynamicInvoke(args); }
                catch (System.Reflection.TargetInvocationException e) { Debug.LogException(e.InnerException ?? e); }
        }
        internal static Data Get(int handle) => s_Scenes.FirstOrDefault(d => d.handle == handle) ?? (handle == s_DontDestroy ? s_DontDestroyData : null);
        static readonly Data s_DontDestroyData = new Data { handle = -1, name = "DontDestroyOnLoad", path = "", buildIndex = -1, loaded = true };
        internal static int ActiveHandle => s_Active;
        internal static int DontDestroyScene => s_DontDestroy;

        internal static void Reset()
        {
            s_Scenes.Clear();
            var first = New("", -1);
            first.loaded = true;
            s_Active = first.handle;
        }
        static Data New(string name, int buildIndex)
        {
            var d = new Data { handle = s_NextHandle++, name = name, path = name.Length == 0 ? "" : "Assets/Scenes/" + name + ".unity", buildIndex = buildIndex };
            s_Scenes.Add(d);
            return d;
        }

        public static int sceneCount => s_Scenes.Count(d => d.loaded);
        public static Scene GetActiveScene() => new Scene(s_Active);
        public static bool SetActiveScene(Scene scene)
        {
            if (!scene.isLoaded) return false;
            var old = GetActiveScene();
            s_Active = scene.handle;
            if (old != scene) Raise(activeSceneChanged, old, scene);
            return true;
        }
        public static Scene GetSceneAt(int index)
        {
            var l = s_Scenes.Where(d => d.loaded).ToList();
            if (index < 0 || index >= l.Count) throw new ArgumentException("Index out of range");
            return new Scene(l[index].handle);
        }

        static string Resolve(string nameOrPath)
        {
            if (nameOrPath == null) return null;
            string n = Path.GetFileNameWithoutExtension(nameOrPath);
            if (StandIn.SceneBuilders.ContainsKey(nameOrPath)) return nameOrPath;
            if (StandIn.SceneBuilders.ContainsKey(n)) return n;
            foreach (var b in AssetBundle.GetAllLoadedAssetBundles())
                foreach (var p in b.GetAllScenePaths()) if (p == nameOrPath || Path.GetFileNameWithoutExtension(p) == n) return n;
            return null;
        }
        static int BuildIndex(string name) => StandIn.SceneBuilders.Keys.ToList().IndexOf(name);

        public static void LoadScene(string sceneName) => LoadScene(sceneName, LoadSceneMode.Single);
        /// <summary>Loads at once: unloads the old scenes' objects (Single), runs the scene's builder, raises sceneLoaded.</summary>
        public static void LoadScene(string sceneName, LoadSceneMode mode)
        {
            string n = Resolve(sceneName);
            if (n == null) { Debug.LogError("Scene '" + sceneName + "' couldn't be loaded because it has not been added to the build settings or the AssetBundle has not been loaded."); return; }
            // The load completes inside this call, so the new scene's builder has run and
            // sceneLoaded has been raised before it returns. Unity finishes a LoadScene call in
            // the next frame.
            Load(n, mode);
        }

        static void Unload(int handle)
        {
            var d = s_Scenes.FirstOrDefault(x => x.handle == handle);
            if (d == null || !d.loaded) return;
            foreach (var g in new Scene(handle).GetRootGameObjects())
                if (g.DontSave) g.m_Scene = s_DontDestroy; else StandIn.DestroyNow(g);
            d.loaded = false;
            Raise(sceneUnloaded, new Scene(handle));
            if (s_Active == handle)
            {
                var next = s_Scenes.FirstOrDefault(x => x.loaded);
                if (next != null) SetActiveScene(new Scene(next.handle));
            }
        }

        static void Load(string name, LoadSceneMode mode)
        {
            var d = New(name, BuildIndex(name));
            if (mode == LoadSceneMode.Single)
                foreach (var old in s_Scenes.Where(x => x.loaded && x != d).ToArray()) Unload(old.handle);
            d.loaded = true;
            if (mode == LoadSceneMode.Single || s_Scenes.Count(x => x.loaded) == 1)
            {
                var oldActive = new Scene(s_Active);
                s_Active = d.handle;
                Time.s_LevelLoadTime = Time.s_Time;
                Raise(activeSceneChanged, oldActive, new Scene(d.handle));
            }
            int prevActive = s_Active;
            s_Active = d.handle;
            try
            {
                if (StandIn.SceneBuilders.TryGetValue(name, out var build) && build != null) build();
            }
            catch (Exception e) { Debug.LogException(e); }
            finally { if (s_Active == d.handle) s_Active = prevActive; }
            Raise(sceneLoaded, new Scene(d.handle), mode);
        }
    }
}
