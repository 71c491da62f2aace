// Stand-in for BepInEx: plug-in base class and attribute, paths, the chain loader and logging.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using BepInEx.Bootstrap;
using BepInEx.Configuration;
using BepInEx.Logging;
using UnityEngine;

namespace BepInEx
{
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false)]
    public class BepInPlugin : Attribute
    {
        public BepInPlugin(string GUID, string Name, string Version)
        {
            this.GUID = GUID;
            this.Name = Name;
            try { this.Version = new Version(Version); } catch { this.Version = null; }
        }
        public string GUID { get; protected set; }
        public string Name { get; protected set; }
        public Version Version { get; protected set; }
    }

    public class PluginInfo
    {
        public BepInPlugin Metadata { get; internal set; }
        public BaseUnityPlugin Instance { get; internal set; }
        public string Location { get; internal set; }
        public string TypeName { get; internal set; }
        public override string ToString() => $"{Metadata?.Name} {Metadata?.Version}";
    }

    public abstract class BaseUnityPlugin : MonoBehaviour
    {
        /// <summary>Like BepInEx: metadata, log source and Config are set up before the plug-in's own constructor body runs.</summary>
        protected BaseUnityPlugin()
        {
            BepInPlugin metadata = GetType().GetCustomAttribute<BepInPlugin>();
            if (metadata == null)
                throw new InvalidOperationException("Can't create an instance of " + GetType().FullName + " because it inherits from BaseUnityPlugin and the BepInPlugin attribute is missing.");
            if (Chainloader.PluginInfos.TryGetValue(metadata.GUID, out PluginInfo info) && info.TypeName == GetType().FullName)
                Info = info;
            else
                Info = new PluginInfo { Metadata = metadata, Instance = this, TypeName = GetType().FullName, Location = GetType().Assembly.Location };
            Logger = BepInEx.Logging.Logger.CreateLogSource(metadata.Name);
            Config = new ConfigFile(Path.Combine(Paths.ConfigPath, metadata.GUID + ".cfg"), false, metadata);
        }
        public PluginInfo Info { get; }
        protected ManualLogSource Logger { get; }
        public ConfigFile Config { get; }
    }

    /// <summary>Folders the loader uses. The host sets them with SetExecutablePath; until then they derive from the working directory.</summary>
    public static class Paths
    {
        static string exe;
        static string root, managed;

        /// <summary>Sets the game's executable (its folder is the game root), and optionally the BepInEx and Managed folders.</summary>
        public static void SetExecutablePath(string executablePath, string bepinRootPath = null, string managedPath = null)
        {
            exe = Path.GetFullPath(executablePath);
            root = bepinRootPath == null ? null : Path.GetFullPath(bepinRootPath);
            managed = managedPath == null ? null : Path.GetFullPath(managedPath);
        }

        public static string ExecutablePath => exe ?? Path.Combine(Directory.GetCurrentDirectory(), "Game.exe");
        public static string ProcessName => Path.GetFileNameWithoutExtension(ExecutablePath);
        public static string GameRootPath => Path.GetDirectoryName(ExecutablePath);
        public static string ManagedPath => managed ?? Path.Combine(GameRootPath, ProcessName + "_Data", "Managed");
        public static string BepInExRootPath => root ?? Path.Combine(GameRootPath, "BepInEx");
        public static string ConfigPath => Path.Combine(BepInExRootPath, "config");
        public static string PluginPath => Path.Combine(BepInExRootPath, "plugins");
    }
}

namespace BepInEx.Bootstrap
{
    public static class Chainloader
    {
        public static Dictionary<string, PluginInfo> PluginInfos { get; } = new Dictionary<string, PluginInfo>();
        public static GameObject ManagerObject { get; private set; }
        static readonly ManualLogSource Log = BepInEx.Logging.Logger.CreateLogSource("BepInEx");

        /// <summary>Loads every plug-in dll under Paths.PluginPath, as the loader does at start-up.</summary>
        public static void Start()
        {
            // Unlike BepInEx, which sorts plug-ins by their declared dependencies and skips those
            // whose dependencies are missing, this stub loads the dlls in plain file order.
            if (!Directory.Exists(Paths.PluginPath)) return;
            foreach (string dll in Directory.GetFiles(Paths.PluginPath, "*.dll", SearchOption.AllDirectories))
                LoadPlugin(dll);
        }

        /// <summary>Loads the dll (or takes the already loaded assembly of that name) and loads its plug-ins.</summary>
        public static List<PluginInfo> LoadPlugin(string dllPath)
        {
            string full = Path.GetFullPath(dllPath);
            AssemblyName name = AssemblyName.GetAssemblyName(full);
            Assembly asm = AppDomain.CurrentDomain.GetAssemblies().FirstOrDefault(a => a.GetName().Name == name.Name)
                ?? Assembly.LoadFrom(full);
            return LoadPlugins(asm, full);
        }

        /// <summary>Finds the [BepInPlugin] classes of the assembly, adds each to the manager GameObject
        /// (constructor, then Awake and OnEnable) and lists it in PluginInfos.</summary>
        public static List<PluginInfo> LoadPlugins(Assembly asm) => LoadPlugins(asm, asm.Location);

        static List<PluginInfo> LoadPlugins(Assembly asm, string location)
        {
            var loaded = new List<PluginInfo>();
            Type[] types;
            try { types = asm.GetTypes(); } catch (ReflectionTypeLoadException e) { types = e.Types.Where(t => t != null).ToArray(); }
            foreach (Type type in types.Where(t => !t.IsAbstract && typeof(BaseUnityPlugin).IsAssignableFrom(t)))
            {
                BepInPlugin meta = type.GetCustomAttribute<BepInPlugin>();
                if (meta == null) continue;
                if (PluginInfos.TryGetValue(meta.GUID, out PluginInfo old) && old.Instance != null)
                {
                    Log.LogWarning($"Skipping [{meta.Name} {meta.Version}] because it is already loaded");
                    continue;
                }
                if (ManagerObject == null)
                {
                    ManagerObject = new GameObject("BepInEx_Manager");
                    UnityEngine.Object.DontDestroyOnLoad(ManagerObject);
                }
                var info = new PluginInfo { Metadata = meta, TypeName = type.FullName, Location = location };
                PluginInfos[meta.GUID] = info;
                Log.LogInfo($"Loading [{meta.Name} {meta.Version}]");
                try
                {
                    info.Instance = (BaseUnityPlugin)ManagerObject.AddComponent(type);
                    loaded.Add(info);
                }
                catch (Exception e)
                {
                    PluginInfos.Remove(meta.GUID);
                    Log.LogError($"Error loading [{meta.Name}] : {(e is TargetInvocationException && e.InnerException != null ? e.InnerException : e)}");
                }
            }
            return loaded;
        }
    }
}

namespace BepInEx.Logging
{
    [Flags]
    public enum LogLevel { None = 0, Fatal = 1, Error = 2, Warning = 4, Message = 8, Info = 16, Debug = 32, All = 63 }

    public class ManualLogSource
    {
        public ManualLogSource(string sourceName) { SourceName = sourceName; }
        public string SourceName { get; }

        /// <summary>Writes through UnityEngine.Debug, with BepInEx's "[Level:Source]" prefix.</summary>
        public void Log(LogLevel level, object data)
        {
            // This stub calls UnityEngine.Debug directly; in BepInEx a log source only raises an
            // event, and the registered listeners, such as the console and the log file, write it
            // out.
            string line = $"[{level,-7}:{SourceName,10}] {data}";
            if ((level & (LogLevel.Fatal | LogLevel.Error)) != 0) UnityEngine.Debug.LogError(line);
            else if ((level & LogLevel.Warning) != 0) UnityEngine.Debug.LogWarning(line);
            else UnityEngine.Debug.Log(line);
        }
        /// <summary>
        /// Only these three helpers exist in this stub; BepInEx also has LogFatal, LogMessage and
        /// LogDebug.
        /// </summary>
        public void LogError(object data) => Log(LogLevel.Error, data);
        public void LogWarning(object data) => Log(LogLevel.Warning, data);
        public void LogInfo(object data) => Log(LogLevel.Info, data);
    }

    public static class Logger
    {
        /// <summary>
        /// BepInEx also adds the new source to Logger.Sources so that listeners receive its
        /// messages; this stub keeps no such list.
        /// </summary>
        public static ManualLogSource CreateLogSource(string sourceName) => new ManualLogSource(sourceName);
    }
}
