/*
 * Turns item prefabs into small sprites for UI images. It instantiates a copy far below the origin
 * on a spare layer, strips it down to meshes and renderers, and renders it once with a hidden
 * orthographic camera into a 96-pixel render texture. Request and Peek add jobs to shared static
 * lists and, on first use, create one hidden persistent host object. That host's Update works
 * through the queue at up to three renders a frame. Finished sprites are cached per prefab, and
 * prefabs whose render failed are no longer queued by Request or Peek. A picture that comes out
 * blank is drawn once more with Standard-shader substitutes for its materials.
 */
using System;
using System.Collections.Generic;
using Landfall.TABS;
using UnityEngine;
using UnityEngine.UI;

namespace GarneNo
{
    /// <summary>Real item pictures in the pickers: a small camera framing the
    /// prefab, rendered once into a cached sprite, at most three a frame.</summary>
    public class MC_PropPreview : MonoBehaviour
    {
        /// <summary>
        /// Pixel width and height of the render texture, of the texture read back from it, and of
        /// the sprite.
        /// </summary>
        private const int Size = 96;
        /// <summary>
        /// Static, keyed by prefab. Request and Peek treat an entry whose sprite has been destroyed
        /// as a miss.
        /// </summary>
        private static readonly Dictionary<GameObject, Sprite> cache = new Dictionary<GameObject, Sprite>();
        /// <summary>
        /// Prefabs whose Render returned null. Request and Peek return at once for these instead of
        /// queuing them.
        /// </summary>
        private static readonly HashSet<GameObject> failed = new HashSet<GameObject>();
        /// <summary>
        /// Pending jobs, always taken from index 0. A job with a null Image comes from Peek and
        /// only fills the cache.
        /// </summary>
        private static readonly List<KeyValuePair<GameObject, Image>> queue = new List<KeyValuePair<GameObject, Image>>();
        /// <summary>
        /// Created by Request or Peek whenever it is null; its Update is what drains the queue.
        /// </summary>
        private static MC_PropPreview instance;
        private Camera cam;
        private Light keyLight, fillLight;
        private RenderTexture rt;
        /// <summary>
        /// Preview layer chosen in Setup; it stays -1 until the first render.
        /// </summary>
        private int layer = -1;
        /// <summary>
        /// Makes the script-removal warning in Render appear only for the first prefab that hits
        /// it.
        /// </summary>
        private static bool warned;
        /// <summary>
        /// Point where each copy is built and framed; the camera is moved there for every render.
        /// </summary>
        private static readonly Vector3 Stage = new Vector3(0f, -9000f, 0f);
        /// <summary>
        /// Counts Note calls; only the first twelve are written to the log.
        /// </summary>
        private static int notes;
        /// <summary>
        /// Prefabs Peek has already queued. It is never cleared, so each prefab is queued by Peek
        /// at most once.
        /// </summary>
        private static readonly HashSet<GameObject> asked = new HashSet<GameObject>();
        /// <summary>
        /// Memo of RequireComponent types per component type, filled lazily by Needs.
        /// </summary>
        private static readonly Dictionary<Type, List<Type>> needs = new Dictionary<Type, List<Type>>();

        /// <summary>
        /// Shows a cached sprite straight away; otherwise the job goes to the end of the queue. The
        /// same request made twice is queued twice, but the second is served from the cache once
        /// the first has rendered.
        /// </summary>
        public static void Request(GameObject prop, Image img)
        {
            if (prop == null || img == null) return;
            Sprite s;
            if (cache.TryGetValue(prop, out s) && s != null) { Show(img, s); return; }
            if (failed.Contains(prop)) return;
            if (instance == null)
            {
                GameObject holder = new GameObject("MC_PropPreview");
                // The host survives scene loads and is hidden from the hierarchy and never saved,
                // so the cache and camera outlive a scene.
                DontDestroyOnLoad(holder);
                holder.hideFlags = HideFlags.HideAndDontSave;
                instance = holder.AddComponent<MC_PropPreview>();
            }
            queue.Add(new KeyValuePair<GameObject, Image>(prop, img));
        }

        /// <summary>A picture that is already rendered, else null. A miss is
        /// asked for once, queued ahead of the other requests.</summary>
        public static Sprite Peek(GameObject prefab)
        {
            if (prefab == null) return null;
            Sprite s;
            if (cache.TryGetValue(prefab, out s) && s != null) return s;
            // asked.Add returns false once the prefab has been asked for, so only the first miss
            // queues a job. Later calls return null until the sprite is cached.
            if (failed.Contains(prefab) || !asked.Add(prefab)) return null;
            if (instance == null)
            {
                GameObject holder = new GameObject("MC_PropPreview");
                DontDestroyOnLoad(holder);
                holder.hideFlags = HideFlags.HideAndDontSave;
                instance = holder.AddComponent<MC_PropPreview>();
            }
            // Inserting at 0 puts the job ahead of every pending Request job.
            queue.Insert(0, new KeyValuePair<GameObject, Image>(prefab, null));
            return null;
        }

        private static void Show(Image img, Sprite s)
        {
            // White colour leaves the sprite's own colours untinted.
            if (img != null) { img.sprite = s; img.color = Color.white; img.enabled = true; }
        }

        private void Update()
        {
            int made = 0;
            // Only actual renders count toward the limit of three. Cache hits do not, so any
            // number of cached jobs can be served in one frame.
            while (queue.Count > 0 && made < 3)
            {
                KeyValuePair<GameObject, Image> job = queue[0];
                queue.RemoveAt(0);
                if (job.Key == null) continue;
                // Unity's overloaded == reports a destroyed Image as null while the reference is
                // not. This drops jobs whose Image was destroyed after the request, but keeps Peek
                // jobs, whose Image is truly null.
                if ((object)job.Value != null && job.Value == null) continue;
                Sprite s;
                if (!cache.TryGetValue(job.Key, out s))
                {
                    s = Render(job.Key);
                    made++;
                    // A failed render still uses up one of the frame's three renders.
                    if (s == null) { failed.Add(job.Key); continue; }
                    cache[job.Key] = s;
                }
                Show(job.Value, s);
            }
        }

        private void Setup()
        {
            // Runs its body only once; the camera, texture and lights are built on the first
            // render.
            if (cam != null) return;
            // Searches layers 31 down to 8 for one without a name and falls back to 31 if every
            // layer is named. The camera and both lights cull to this layer alone, so only the
            // staged copy is drawn and lit.
            for (int l = 31; l >= 8; l--) { if (string.IsNullOrEmpty(LayerMask.LayerToName(l))) { layer = l; break; } }
            if (layer < 0) layer = 31;
            GameObject camGo = new GameObject("MC_PreviewCam");
            camGo.transform.SetParent(transform, false);
            cam = camGo.AddComponent<Camera>();
            // Kept disabled and rendered by hand through cam.Render in Render.
            cam.enabled = false;
            cam.orthographic = true;
            cam.clearFlags = CameraClearFlags.SolidColor;
            // Alpha-0 background, which is what Blank looks for when it counts opaque pixels.
            cam.backgroundColor = new Color(0f, 0f, 0f, 0f);
            cam.cullingMask = 1 << layer;
            cam.nearClipPlane = 0.01f;
            cam.farClipPlane = 200f;
            cam.allowHDR = false;
            cam.allowMSAA = false;
            // 16-bit depth buffer and 4x multisampling on the texture itself, since MSAA is turned
            // off on the camera.
            rt = new RenderTexture(Size, Size, 16, RenderTextureFormat.ARGB32) { antiAliasing = 4 };
            rt.hideFlags = HideFlags.HideAndDontSave;
            cam.targetTexture = rt;
            camGo.SetActive(false);
            keyLight = MakeLight("MC_PreviewKey", new Vector3(40f, -35f, 0f), 1.15f);
            fillLight = MakeLight("MC_PreviewFill", new Vector3(-20f, 150f, 0f), 0.5f);
        }

        /// <summary>
        /// Builds a directional light without shadows that affects only the preview layer. It stays
        /// disabled except during a render.
        /// </summary>
        private Light MakeLight(string name, Vector3 euler, float intensity)
        {
            GameObject g = new GameObject(name);
            g.transform.SetParent(transform, false);
            g.transform.rotation = Quaternion.Euler(euler);
            Light l = g.AddComponent<Light>();
            l.type = LightType.Directional;
            l.intensity = intensity;
            l.color = Color.white;
            l.shadows = LightShadows.None;
            l.cullingMask = 1 << layer;
            l.enabled = false;
            return l;
        }

        /// <summary>Removes every component the looks do not need.</summary>
        private static void StripToLooks(GameObject inst)
        {
            // Up to eight passes. A component skipped because another one requires it can be
            // removed in a later pass, after the component that needs it has been destroyed.
            for (int pass = 0; pass < 8; pass++)
            {
                bool removed = false, stuck = false;
                foreach (Component c in inst.GetComponentsInChildren<Component>(true))
                {
                    if (c == null || KeepForLooks(c)) continue;
                    if (Needed(c)) { stuck = true; continue; }
                    try { UnityEngine.Object.DestroyImmediate(c); removed = true; }
                    catch (Exception) { stuck = true; }
                }
                // Stops once a pass found nothing left in the way, or once a pass removed nothing
                // and so made no progress.
                if (!stuck || !removed) break;
            }
        }

        private static bool KeepForLooks(Component c)
        {
            // Kept: transforms, mesh filters, and every renderer except particle, trail and line
            // renderers.
            return c is Transform || c is MeshFilter || (c is Renderer && !(c is ParticleSystemRenderer) && !(c is TrailRenderer) && !(c is LineRenderer));
        }

        /// <summary>
        /// True when another component on the same GameObject depends on comp. That covers two
        /// fixed pairs (a Joint holding a Rigidbody, a ParticleSystemRenderer holding a
        /// ParticleSystem) and any RequireComponent on the other type that names comp's type or one
        /// of its bases.
        /// </summary>
        private static bool Needed(Component comp)
        {
            Type t = comp.GetType();
            foreach (Component other in comp.GetComponents<Component>())
            {
                if (other == null || other == comp) continue;
                if ((other is Joint && comp is Rigidbody) || (other is ParticleSystemRenderer && comp is ParticleSystem))
                    return true;
                foreach (Type need in Needs(other.GetType()))
                    if (need != null && need.IsAssignableFrom(t)) return true;
            }
            return false;
        }

        /// <summary>
        /// Reads t's RequireComponent attributes, inherited ones included, and adds all three type
        /// slots each time. Empty slots are null and are skipped by Needed. If reflection throws,
        /// an empty list is cached for t.
        /// </summary>
        private static List<Type> Needs(Type t)
        {
            List<Type> found;
            if (!needs.TryGetValue(t, out found))
            {
                found = new List<Type>();
                try
                {
                    foreach (RequireComponent rc in t.GetCustomAttributes(typeof(RequireComponent), true))
                    {
                        found.Add(rc.m_Type0); found.Add(rc.m_Type1); found.Add(rc.m_Type2);
                    }
                }
                catch (Exception) { }
                needs[t] = found;
            }
            return found;
        }

        private Sprite Render(GameObject prefab)
        {
            GameObject stage = null;
            try
            {
                Setup();
                stage = new GameObject("MC_PreviewStage");
                // The stage is inactive while the copy is built and stripped, so scripts on the
                // copy are not awakened or enabled first.
                stage.SetActive(false);
                stage.transform.position = Stage;
                GameObject inst = Instantiate(prefab, stage.transform);
                inst.transform.localPosition = Vector3.zero;
                inst.transform.localRotation = Quaternion.identity;

                // For each LOD group, renderers that appear only in lower levels are disabled, so
                // that only LOD 0 adds to the bounds and the picture. A renderer shared with LOD 0
                // stays on.
                foreach (LODGroup group in inst.GetComponentsInChildren<LODGroup>(true))
                {
                    LOD[] lods = group.GetLODs();
                    HashSet<Renderer> keep = new HashSet<Renderer>();
                    if (lods.Length > 0 && lods[0].renderers != null)
                        foreach (Renderer r in lods[0].renderers) if (r != null) keep.Add(r);
                    for (int l = 1; l < lods.Length; l++)
                        if (lods[l].renderers != null)
                            foreach (Renderer r in lods[l].renderers)
                                if (r != null && !keep.Contains(r)) r.enabled = false;
                }

                StripToLooks(inst);

                // Any MonoBehaviour left after stripping stops the render with null, which puts
                // the prefab into failed.
                foreach (MonoBehaviour mb in inst.GetComponentsInChildren<MonoBehaviour>(true))
                {
                    if (mb == null) continue;
                    if (!warned) { warned = true; Debug.LogWarning("UC++ : no item picture for " + prefab.name + " (its script " + mb.GetType().Name + " could not be removed)"); }
                    return null;
                }

                bool any = false;
                Bounds b = new Bounds();
                // Every object is moved to the preview layer before the stage is activated, so the
                // camera sees the whole copy.
                foreach (Transform t in inst.GetComponentsInChildren<Transform>(true)) t.gameObject.layer = layer;
                stage.SetActive(true);
                // Without the true argument only active renderers are returned, which is why the
                // stage is activated first.
                foreach (Renderer r in inst.GetComponentsInChildren<Renderer>())
                {
                    if (r == null || !r.enabled) continue;
                    if (r is ParticleSystemRenderer || r is LineRenderer || r is TrailRenderer) continue;
                    SkinnedMeshRenderer skinned = r as SkinnedMeshRenderer;
                    // Keeps skinned bounds current even though the copy is off to one side.
                    if (skinned != null) skinned.updateWhenOffscreen = true;
                    if (!any) { b = r.bounds; any = true; } else b.Encapsulate(r.bounds);
                }
                // Rejects a copy with no renderers, one whose squared size is below 1e-6 (under
                // 0.001 m across), or one whose diagonal is over 60 m.
                if (!any || b.size.sqrMagnitude < 0.000001f || b.size.magnitude > 60f)
                {
                    Note(prefab, "nothing to frame (" + (any ? "size " + b.size.magnitude.ToString("0.##") + " m" : "no visible renderer") + ")");
                    return null;
                }

                // Fixed oblique view. For bounds with extents magnitude 0.5, the camera sits 0.5 ×
                // 4 + 1 = 3 m from the centre and the orthographic half-height is 0.525, just
                // wider than the bounding sphere.
                Vector3 dir = new Vector3(0.55f, 0.3f, 1f).normalized;
                float rad = Mathf.Max(b.extents.magnitude, 0.05f);
                cam.transform.position = b.center + dir * (rad * 4f + 1f);
                cam.transform.LookAt(b.center);
                cam.orthographicSize = rad * 1.05f;

                Texture2D tex = null;
                // At most two attempts; the second runs after Plain has swapped the materials and
                // the first texture has been destroyed. If both come out blank, the second texture
                // is still used.
                for (int left = 0; left < 2; left++)
                {
                    if (left == 1) { Note(prefab, "empty picture, drawn again with plain materials (" + Shaders(inst) + ")"); Plain(inst); UnityEngine.Object.Destroy(tex); }
                    keyLight.enabled = true;
                    fillLight.enabled = true;
                    cam.gameObject.SetActive(true);
                    try { cam.Render(); }
                    finally { cam.gameObject.SetActive(false); keyLight.enabled = false; fillLight.enabled = false; }

                    // ReadPixels copies from the active render texture, so rt is made active and
                    // the previous target put back afterwards.
                    RenderTexture prev = RenderTexture.active;
                    RenderTexture.active = rt;
                    tex = new Texture2D(Size, Size, TextureFormat.RGBA32, false);
                    tex.ReadPixels(new Rect(0f, 0f, Size, Size), 0, 0);
                    tex.Apply();
                    RenderTexture.active = prev;
                    if (!Blank(tex)) break;
                }
                tex.hideFlags = HideFlags.HideAndDontSave;
                // Whole texture, centred pivot, 100 pixels per unit.
                Sprite sprite = Sprite.Create(tex, new Rect(0f, 0f, Size, Size), new Vector2(0.5f, 0.5f), 100f);
                sprite.hideFlags = HideFlags.HideAndDontSave;
                return sprite;
            }
            catch (Exception e)
            {
                Debug.LogWarning("UC++ : clothing preview for " + (prefab != null ? prefab.name : "?") + " failed: " + e.Message);
                return null;
            }
            finally
            {
                // The stage is destroyed on every path, early returns and exceptions included.
                // Cached sprites and substitute materials are not children of it and remain.
                if (stage != null) UnityEngine.Object.DestroyImmediate(stage);
            }
        }

        private static void Note(GameObject prefab, string why)
        {
            // Post-increment, so calls one through twelve log and later calls stay silent.
            if (notes++ < 12) Debug.Log("UC++ : item picture for " + (prefab != null ? prefab.name : "?") + ": " + why);
        }

        /// <summary>True for a view where only the background shows; such a
        /// view is thrown away, and the item is drawn again with plain
        /// materials.</summary>
        private static bool Blank(Texture2D tex)
        {
            // Returns false as soon as 12 pixels with alpha above 24 have been found. A picture
            // with only 11 such pixels counts as blank.
            int seen = 0;
            foreach (Color32 c in tex.GetPixels32()) if (c.a > 24 && ++seen >= 12) return false;
            return true;
        }

        /// <summary>
        /// Lists the distinct shader names on enabled renderers, with "none" for a missing material
        /// or shader, for the retry note.
        /// </summary>
        private static string Shaders(GameObject inst)
        {
            HashSet<string> seen = new HashSet<string>();
            foreach (Renderer r in inst.GetComponentsInChildren<Renderer>())
            {
                if (r == null || !r.enabled) continue;
                foreach (Material m in r.sharedMaterials)
                    seen.Add(m != null && m.shader != null ? m.shader.name : "none");
            }
            return string.Join(", ", new List<string>(seen).ToArray());
        }

        /// <summary>The plain Standard substitute, one per material.</summary>
        private static readonly Dictionary<Material, Material> plain = new Dictionary<Material, Material>();
        /// <summary>
        /// One hidden Standard material made on first read. It stands in as the dictionary key for
        /// empty material slots, because a Dictionary cannot take a null key. It needs standard,
        /// which Plain sets before reading it.
        /// </summary>
        private static Material standardFallbackKey
        {
            get
            {
                if (fallbackKey == null)
                {
                    Material m = new Material(standard);
                    m.hideFlags = HideFlags.HideAndDontSave;
                    fallbackKey = m;
                }
                return fallbackKey;
            }
        }
        private static Material fallbackKey;
        private static Shader standard;

        /// <summary>Draws the item with the plain Standard shader, keeping its
        /// texture and colour, for when the game's own materials draw nothing
        /// outside of the game.</summary>
        private static void Plain(GameObject inst)
        {
            // If no Standard shader can be found, the materials are left as they are.
            if (standard == null) { standard = Shader.Find("Standard"); if (standard == null) return; }
            foreach (Renderer r in inst.GetComponentsInChildren<Renderer>())
            {
                if (r == null || !r.enabled) continue;
                Material[] orig = r.sharedMaterials;
                for (int i = 0; i < orig.Length; i++)
                {
                    Material m = orig[i];
                    // Substitutes are cached statically by original material, so every item that
                    // uses the same material shares one substitute.
                    Material key = m ?? standardFallbackKey;
                    Material sub;
                    if (!plain.TryGetValue(key, out sub) || sub == null)
                    {
                        sub = new Material(standard);
                        sub.hideFlags = HideFlags.HideAndDontSave;
                        if (m != null && m.HasProperty("_Color"))
                        {
                            Color c = m.GetColor("_Color");
                            // Alpha is forced to 1 so that a transparent original colour does not
                            // draw nothing again.
                            c.a = 1f;
                            sub.SetColor("_Color", c);
                        }
                        if (m != null && m.HasProperty("_MainTex") && m.GetTexture("_MainTex") != null)
                            sub.SetTexture("_MainTex", m.GetTexture("_MainTex"));
                        plain[key] = sub;
                    }
                    orig[i] = sub;
                }
                // sharedMaterials returns a copy of the array, so the edited array has to be
                // assigned back.
                r.sharedMaterials = orig;
            }
        }
    }
}
