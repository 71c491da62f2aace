using System.Collections.Generic;
using UnityEngine;

// Built-in assets from the UnityPackage. Each model lives in its own bundle, named
// ucpp_m_<name>, and is only looked up once the UCPP/Toon shader is available.
namespace GarneNo
{
public static class MC_Models
{
    /// <summary>
    /// Names match without regard to case. A miss once the shader is available is stored as null too,
    /// so each name is looked up at most once.
    /// </summary>
    private static readonly Dictionary<string, GameObject> prefabs =
        new Dictionary<string, GameObject>(System.StringComparer.OrdinalIgnoreCase);
    private static bool colourSpaceSet;

    public static GameObject Prefab(string name)
    {
        if (string.IsNullOrEmpty(name)) return null;
        GameObject g;
        if (prefabs.TryGetValue(name, out g)) return g;
        g = null;
        bool ready = false;
        // "sword" is looked up as bundle asset "ucpp_m_sword". Nothing is looked up unless the
        // UCPP/Toon shader is found.
        try { if (MC_FxMat.Bundled("UCPP/Toon") != null) { ready = true; g = MC_Bundles.Find<GameObject>("ucpp_m_" + name); } }
        catch (System.Exception e) { Debug.LogWarning("UC++ : model " + name + ": " + e.Message); }
        if (ready) prefabs[name] = g;
        return g;
    }

    public static bool Has(string name) { return Prefab(name) != null; }

    public static GameObject Spawn(string name, Transform parent)
    {
        GameObject pf = Prefab(name);
        if (pf == null) return null;
        // The global is set once, before the first model appears.
        SetColourSpace();
        // The copy is parented without keeping its world pose. The local reset below then seats it
        // exactly on the parent's origin.
        GameObject g = Object.Instantiate<GameObject>(pf, parent, false);
        g.name = "MC_Model_" + name;
        g.transform.localPosition = Vector3.zero;
        g.transform.localRotation = Quaternion.identity;
        g.transform.localScale = Vector3.one;
        return g;
    }

    // The first mesh in the model.
    public static Mesh SharedMesh(string name)
    {
        GameObject pf = Prefab(name);
        if (pf == null) return null;
        MeshFilter mf = pf.GetComponentInChildren<MeshFilter>(true);
        return mf != null ? mf.sharedMesh : null;
    }

    // Retint the _Color property per renderer through a MaterialPropertyBlock.
    public static void Tint(GameObject go, Color c)
    {
        if (go == null) return;
        foreach (Renderer r in go.GetComponentsInChildren<Renderer>(true))
        {
            MaterialPropertyBlock mpb = new MaterialPropertyBlock();
            // Reading the existing block first keeps other per-renderer properties. Only _Color is
            // replaced, and no material copy is made.
            r.GetPropertyBlock(mpb);
            mpb.SetColor("_Color", c);
            r.SetPropertyBlock(mpb);
        }
    }

    // Puts every renderer on a tinted reflection material and flips the model upside down.
    public static bool Reflect(GameObject go, Color tint, float fadeHeight)
    {
        Shader sh = MC_FxMat.Bundled("UCPP/ToonReflect");
        if (go == null || sh == null) return false;
        Material mirror = MC_OwnedMaterial.On(go, new Material(sh));
        mirror.SetColor("_Color", tint);
        mirror.SetFloat("_FadeHeight", fadeHeight);
        mirror.hideFlags = HideFlags.HideAndDontSave;
        foreach (Renderer r in go.GetComponentsInChildren<Renderer>(true))
        {
            // One mirror entry per slot keeps each renderer's submesh count unchanged.
            Material[] mats = new Material[r.sharedMaterials.Length];
            for (int i = 0; i < mats.Length; i++) mats[i] = mirror;
            r.sharedMaterials = mats;
        }
        Vector3 s = go.transform.localScale;
        // Using -Abs keeps the model flipped if Reflect runs twice, instead of flipping it back.
        go.transform.localScale = new Vector3(s.x, -Mathf.Abs(s.y), s.z);
        return true;
    }

    private static void SetColourSpace()
    {
        if (colourSpaceSet) return;
        colourSpaceSet = true;
        Shader.SetGlobalFloat("_UCPP_Linear", QualitySettings.activeColorSpace == ColorSpace.Linear ? 1f : 0f);
    }
}
}
