/*
 * Loads named asset bundles and looks up shaders and other assets across every bundle currently
 * loaded. Load tries a resource embedded in the executing assembly, falls back to a file path, and
 * caches the result by name. FindShader and Find each build a per-bundle index the first time a
 * bundle is consulted. They reuse that index after that and prune entries for bundles that have
 * since been unloaded.
 */
using System.Collections.Generic;
using UnityEngine;

namespace GarneNo
{
    // Loads the mod's asset bundles, from the DLL's embedded resources or else
    // from a file, and finds shaders and assets in any loaded bundle.
    public static class MC_Bundles
    {
        /// <summary>
        /// Bundle names are appended to this to form the manifest resource name.
        /// </summary>
        private const string ResourcePrefix = "UCPP.Bundles.";

        /// <summary>
        /// Keyed case-insensitively, so differently cased names share one cache entry.
        /// </summary>
        private static readonly Dictionary<string, AssetBundle> loaded = new Dictionary<string, AssetBundle>(System.StringComparer.OrdinalIgnoreCase);

        public static bool Embedded(string name)
        {
            return System.Reflection.Assembly.GetExecutingAssembly().GetManifestResourceInfo(ResourcePrefix + name) != null;
        }

        public static AssetBundle Load(string name, string filePath)
        {
            // A failed load is cached as null and an unloaded bundle compares equal to null;
            // either way the load is attempted again.
            if (loaded.TryGetValue(name, out var cached) && cached != null) return cached;

            AssetBundle bundle = null;
            try
            {
                // The embedded copy wins; the file is only read when no resource of that name
                // exists or it gave no bundle.
                using (var stream = System.Reflection.Assembly.GetExecutingAssembly().GetManifestResourceStream(ResourcePrefix + name))
                {
                    if (stream != null)
                    {
                        var data = new byte[stream.Length];
                        stream.Read(data, 0, data.Length);
                        bundle = AssetBundle.LoadFromMemory(data);
                        MC_Log.Info("UC++ : bundle " + name + " loaded from the DLL");
                    }
                }
                if (bundle == null && !string.IsNullOrEmpty(filePath) && System.IO.File.Exists(filePath))
                {
                    bundle = AssetBundle.LoadFromFile(filePath);
                    MC_Log.Info("UC++ : bundle " + name + " loaded from " + filePath);
                }
            }
            catch (System.Exception e)
            {
                Debug.LogWarning("UC++ : bundle " + name + ": " + e.Message);
            }
            // Stores null on failure too; the next call retries because of the null check above.
            loaded[name] = bundle;
            return bundle;
        }

        /// <summary>
        /// Covers every loaded bundle, not just those loaded through Load.
        /// </summary>
        private static IEnumerable<AssetBundle> All()
        {
            foreach (var b in AssetBundle.GetAllLoadedAssetBundles())
            {
                if (b != null) yield return b;
            }
        }

        // Shaders are read once per bundle. Entries whose bundle has been
        // unloaded are dropped when a new bundle is added.
        private static readonly Dictionary<AssetBundle, Dictionary<string, Shader>> shadersByBundle
            = new Dictionary<AssetBundle, Dictionary<string, Shader>>();

        public static Shader FindShader(string name)
        {
            foreach (var b in All())
            {
                // Returns the first match in enumeration order, so a shader present in several
                // bundles comes from whichever is listed first.
                if (name != null && Shaders(b).TryGetValue(name, out var shader) && shader != null) return shader;
            }
            return null;
        }

        private static Dictionary<string, Shader> Shaders(AssetBundle bundle)
        {
            if (shadersByBundle.TryGetValue(bundle, out var cached)) return cached;
            cached = new Dictionary<string, Shader>();
            try
            {
                // Unsupported shaders are skipped and the first shader of a given name is kept. If
                // listing throws, an empty index is still cached and that bundle is not asked
                // again.
                foreach (var s in bundle.LoadAllAssets<Shader>())
                {
                    if (s != null && s.isSupported && !cached.ContainsKey(s.name)) cached[s.name] = s;
                }
            }
            catch (System.Exception) { }
            DropUnloaded(shadersByBundle);
            shadersByBundle[bundle] = cached;
            return cached;
        }

        // Asset paths per bundle, keyed by file name, since the same asset
        // can exist in more than one bundle.
        private static readonly Dictionary<AssetBundle, Dictionary<string, List<string>>> namesByBundle
            = new Dictionary<AssetBundle, Dictionary<string, List<string>>>();

        /// <summary>
        /// Matches by file name without extension or directory, ignoring case.
        /// </summary>
        public static T Find<T>(string assetName) where T : Object
        {
            if (assetName == null) return null;
            foreach (var b in All())
            {
                try
                {
                    if (!Names(b).TryGetValue(assetName, out var paths)) continue;
                    foreach (var path in paths)
                    {
                        // A path whose asset is not of type T gives null, so the next path with
                        // the same name is tried.
                        var asset = b.LoadAsset<T>(path);
                        if (asset != null) return asset;
                    }
                }
                catch (System.Exception) { }
            }
            return null;
        }

        // Asset names are compared without their directory, so the index a
        // miss consults is built once per bundle instead of walking them all.
        private static Dictionary<string, List<string>> Names(AssetBundle bundle)
        {
            if (namesByBundle.TryGetValue(bundle, out var cached)) return cached;
            cached = new Dictionary<string, List<string>>(System.StringComparer.OrdinalIgnoreCase);
            try
            {
                foreach (var path in bundle.GetAllAssetNames())
                {
                    // Several paths can share a file name, so each name maps to a list of full
                    // paths.
                    var name = System.IO.Path.GetFileNameWithoutExtension(path);
                    if (!cached.TryGetValue(name, out var list)) cached[name] = list = new List<string>(1);
                    list.Add(path);
                }
            }
            catch (System.Exception) { }
            DropUnloaded(namesByBundle);
            namesByBundle[bundle] = cached;
            return cached;
        }

        /// <summary>
        /// Collects dead keys first because a dictionary cannot be changed while its keys are being
        /// enumerated.
        /// </summary>
        private static void DropUnloaded<V>(Dictionary<AssetBundle, V> cache)
        {
            List<AssetBundle> dead = null;
            foreach (var b in cache.Keys) if (b == null) (dead ?? (dead = new List<AssetBundle>())).Add(b);
            if (dead == null) return;
            foreach (var b in dead) cache.Remove(b);
        }
    }
}
