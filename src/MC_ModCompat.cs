using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using UnityEngine.SceneManagement;

// Load-order agreements with other mods we cannot fix from their side.
//
// Cinematic Overhaul builds some of its meshes lazily (GoreFX.EnsureMeshes, Gore.Sphere,
// BomberModel.Mesh). They are built once, early, so the cost is not paid mid-game.
//
// "Destroying GameObjects immediately is not permitted": when that error is logged, and on
// every scene load, untouched primitive objects left at the scene root are removed.
namespace GarneNo
{
public class MC_ModCompat : MonoBehaviour
{
    private static MC_ModCompat instance;

    private static readonly HashSet<string> primitiveNames = new HashSet<string>
        { "Sphere", "Cube", "Cylinder", "Capsule", "Plane", "Quad" };

    private bool warmed;
    private bool sweepNext;
    private int removed;
    private bool sceneSeen;

    public static void Install()
    {
        // Only the first call installs anything. Later calls do nothing.
        if (instance != null) return;
        GameObject go = new GameObject("MC_ModCompat");
        UnityEngine.Object.DontDestroyOnLoad(go);
        // Hidden and kept across scene loads, so one object serves the whole session.
        go.hideFlags = HideFlags.HideAndDontSave;
        instance = go.AddComponent<MC_ModCompat>();
        Application.logMessageReceived += instance.OnLog;
        SceneManager.sceneLoaded += instance.OnScene;
    }

    void OnDestroy()
    {
        // The handlers are unhooked so the static events never call a destroyed component.
        Application.logMessageReceived -= OnLog;
        SceneManager.sceneLoaded -= OnScene;
    }

    private void OnLog(string message, string stack, LogType type)
    {
        // Only that error text at Error level requests a sweep. The sweep itself waits for Update.
        if (type == LogType.Error && message != null &&
            message.StartsWith("Destroying GameObjects immediately is not permitted")) sweepNext = true;
    }

    private void OnScene(Scene scene, LoadSceneMode mode) { sweepNext = true; sceneSeen = true; }

    void Update()
    {
        // This runs once, on the first Update after frame 5.
        if (!warmed && Time.frameCount > 5)
        {
            warmed = true;
            WarmCinematicOverhaul();
        }
        // sweeping from OnScene would land while the new scene is still wiring itself up
        if (sweepNext) { sweepNext = false; Sweep(); }
        // After a scene load this runs from frame 31, and after frame 1800 regardless. From then
        // on it is called every frame.
        if ((sceneSeen && Time.frameCount > 30) || Time.frameCount > 1800)
            MC_PatchGuard.Report();
        // Errors here are swallowed so the battle-end tick below still runs.
        try { MC_Compat.RestoreUserContentSoon(); } catch (Exception) { }
        MC_BattleEnd.Tick();
    }

    private static Type FindType(string fullName)
    {
        // Every loaded assembly is searched by name. GetType(..., false) returns null instead of
        // throwing.
        foreach (Assembly a in AppDomain.CurrentDomain.GetAssemblies())
        {
            Type t = a.GetType(fullName, false);
            if (t != null) return t;
        }
        return null;
    }

    // Force CO's lazy geometry builds here, early. Silent no-op when CO isn't installed.
    private static void WarmCinematicOverhaul()
    {
        Type gore = FindType("CinematicOverhaul.GoreFX");
        if (gore == null) return;
        List<string> warmed = new List<string>();
        try
        {
            MethodInfo mi = gore.GetMethod("EnsureMeshes",
                BindingFlags.NonPublic | BindingFlags.Static | BindingFlags.Public);
            // Each build has its own try, so one failure does not skip the others. Invoke wraps
            // errors, hence the InnerException unwrap.
            if (mi != null) { mi.Invoke(null, null); warmed.Add("gore meshes"); }
        }
        catch (Exception e)
        { Debug.LogWarning("UC++ : Cinematic Overhaul gore meshes: " + (e.InnerException ?? e).Message); }
        try
        {
            Type gt = FindType("CinematicOverhaul.Gore");
            PropertyInfo sph = gt != null ? gt.GetProperty("Sphere",
                BindingFlags.NonPublic | BindingFlags.Static | BindingFlags.Public) : null;
            // Reading the property is what makes it build. The value itself is discarded.
            if (sph != null) { sph.GetValue(null, null); warmed.Add("stump sphere"); }
        }
        catch (Exception e)
        { Debug.LogWarning("UC++ : Cinematic Overhaul stump sphere: " + (e.InnerException ?? e).Message); }
        try
        {
            Type bt = FindType("CinematicOverhaul.BomberModel");
            // This matches only a Mesh overload taking a single PrimitiveType, then builds one for
            // every PrimitiveType value.
            MethodInfo bm = bt != null ? bt.GetMethod("Mesh",
                BindingFlags.NonPublic | BindingFlags.Static | BindingFlags.Public,
                null, new Type[] { typeof(PrimitiveType) }, null) : null;
            if (bm != null)
            {
                foreach (PrimitiveType pt in Enum.GetValues(typeof(PrimitiveType)))
                    bm.Invoke(null, new object[] { pt });
                warmed.Add("bomber parts");
            }
        }
        catch (Exception e)
        { Debug.LogWarning("UC++ : Cinematic Overhaul bomber parts: " + (e.InnerException ?? e).Message); }
        if (warmed.Count > 0)
            MC_Log.Info("UC++ : built Cinematic Overhaul's " + string.Join(", ", warmed.ToArray()) +
                        " early (stops stray white spheres)");
    }

    private void Sweep()
    {
        for (int i = 0; i < SceneManager.sceneCount; i++)
        {
            Scene s = SceneManager.GetSceneAt(i);
            if (!s.isLoaded) continue;
            GameObject[] roots = s.GetRootGameObjects();
            for (int k = 0; k < roots.Length; k++)
                if (IsLeftover(roots[k])) { removed++; Destroy(roots[k]); }
        }
        // The count is reset after logging so each sweep reports only its own removals.
        if (removed > 0) { Debug.Log("UC++ : removed " + removed + " leftover primitive(s) another mod failed to delete"); removed = 0; }
    }

    // Untouched primitive copy only: identity transform, no extra components, and still
    // wearing the default material. Anything with children or its own material stays put.
    private static bool IsLeftover(GameObject go)
    {
        if (go == null || !primitiveNames.Contains(go.name) || go.transform.childCount > 0) return false;
        Transform tr = go.transform;
        // Position must be within 0.01 of the origin, with no rotation and unit scale, as a
        // freshly created primitive has.
        if (tr.position.sqrMagnitude > 0.0001f || tr.rotation != Quaternion.identity || (tr.localScale - Vector3.one).sqrMagnitude > 0.0001f) return false;
        MeshRenderer rend = go.GetComponent<MeshRenderer>();
        // The prefix also matches instanced copies of Unity's built-in default material.
        if (rend == null || rend.sharedMaterial == null || !rend.sharedMaterial.name.StartsWith("Default-Material")) return false;
        foreach (Component c in go.GetComponents<Component>())
            if (!(c is Transform) && !(c is MeshFilter) && !(c is MeshRenderer) && !(c is Collider)) return false;
        return true;
    }
}
}
