/*
 * Builds visual pieces for stands and floating text. `Template` spawns a unit blueprint out of
 * sight, copies its static renderers into mesh, material and offset records cached per blueprint,
 * then destroys what it spawned. Primitive meshes and an opaque material are made on first use and
 * kept in static fields. `Part` builds a tinted mesh child, while `Ghost` and `Cry` spawn
 * short-lived effects. `MC_WorldText` draws a camera-facing `TextMesh` that drifts, pulses, scales
 * with distance and fades, removing itself at the end of its life or when overheads are hidden.
 */
using System;
using System.Collections.Generic;
using Landfall.TABS;
using UnityEngine;

namespace GarneNo
{
    // ===================================================== STANDS
    // A stand can appear as ANY unit: it is a spirit standing by you, a tint and a shout on top.
    public static class MC_Stands
    {
        /// <summary>
        /// `pos` is a world-space offset from the unit's rig; `rot` and `scale` are world values
        /// taken at spawn.
        /// </summary>
        public class TemplatePart { public Mesh mesh; public Material[] mats; public Vector3 pos; public Quaternion rot; public Vector3 scale; }

        /// <summary>
        /// Every blueprint gets an entry, even one whose spawn failed, so a failing unit is not
        /// spawned again.
        /// </summary>
        internal static readonly Dictionary<UnitBlueprint, List<TemplatePart>> templates = new Dictionary<UnitBlueprint, List<TemplatePart>>();

        public static List<TemplatePart> Template(UnitBlueprint bp)
        {
            if (bp == null) return null;
            // A cached list is returned even when it is empty.
            if (templates.TryGetValue(bp, out var cached)) return cached;
            var parts = new List<TemplatePart>();
            GameObject[] spawned = null;
            try
            {
                // -900: spawned far below the battlefield, out of sight.
                spawned = bp.Spawn(new Vector3(0, -900f, 0), Quaternion.identity, Team.Blue, 1f, null);
                var first = spawned != null && spawned.Length > 0 ? spawned[0] : null;
                var dh = first != null ? first.GetComponentInChildren<DataHandler>() : null;
                // The anchor is the main rig when a `DataHandler` has one, else the first spawned
                // root.
                Transform rig = dh != null && dh.mainRig != null ? dh.mainRig.transform : (first != null ? first.transform : null);
                if (rig != null)
                {
                    foreach (var root in spawned)
                    {
                        if (root == null) continue;
                        foreach (var r in root.GetComponentsInChildren<Renderer>())
                        {
                            if (r == null) continue;
                            // Only things that stay put make part of a stand. Particles, trails and beams
                            // either fly off or would look wrong standing still, so they are left out.
                            if (r is ParticleSystemRenderer || r is LineRenderer || r is TrailRenderer) continue;
                            // Caps the template at 80 parts; `break` only leaves this root's loop,
                            // but each later root breaks on its first counted renderer, so the
                            // total stays at 80.
                            if (parts.Count >= 80) break;
                            Mesh mesh = null; bool baked = false;
                            // A skinned renderer is baked into a new mesh that holds its spawned
                            // pose.
                            if (r is SkinnedMeshRenderer skin) { mesh = new Mesh(); skin.BakeMesh(mesh); baked = true; }
                            else if (r is MeshRenderer) { var mf = r.GetComponent<MeshFilter>(); mesh = mf != null ? mf.sharedMesh : null; }
                            if (mesh == null) continue;
                            parts.Add(new TemplatePart
                            {
                                mesh = mesh,
                                mats = r.sharedMaterials,
                                pos = r.transform.position - rig.position,
                                rot = r.transform.rotation,
                                // A baked mesh is already in world space, so scaling it again would blow it up.
                                scale = baked ? Vector3.one : r.transform.lossyScale
                            });
                        }
                    }
                }
            }
            catch (Exception e) { Debug.LogWarning("UC++ : could not use that unit as a Stand: " + e.Message); }
            // The spawned unit is removed whether or not the capture threw.
            if (spawned != null)
                foreach (var g in spawned) if (g != null) UnityEngine.Object.Destroy(g);
            templates[bp] = parts;
            return parts;
        }

        // One mesh per primitive, made once and shared.
        internal static Mesh MeshOf(PrimitiveType t)
        {
            // A temporary primitive lends its shared mesh; destroying the object leaves the mesh
            // usable.
            var g = GameObject.CreatePrimitive(t);
            var m = g.GetComponent<MeshFilter>().sharedMesh;
            UnityEngine.Object.Destroy(g);
            return m;
        }
        /// <summary>
        /// Each getter builds its mesh on first access and reuses the static field afterward.
        /// </summary>
        public static Mesh Sphere { get { return sphere ?? (sphere = MeshOf(PrimitiveType.Sphere)); } }
        public static Mesh Capsule { get { return capsule ?? (capsule = MeshOf(PrimitiveType.Capsule)); } }
        public static Mesh Cube { get { return cube ?? (cube = MeshOf(PrimitiveType.Cube)); } }

        internal static Mesh sphere, capsule, cube;

        // An opaque material on Internal-Colored, a unity builtin.
        internal static Material solidMat;
        public static Material Solid
        {
            get
            {
                if (solidMat == null)
                {
                    // Blend One/Zero overwrites what is behind, giving an opaque result; back
                    // faces are culled, depth is written and queue 2000 is the geometry queue.
                    solidMat = new Material(Shader.Find("Hidden/Internal-Colored"));
                    solidMat.SetInt("_SrcBlend", (int)UnityEngine.Rendering.BlendMode.One);
                    solidMat.SetInt("_DstBlend", (int)UnityEngine.Rendering.BlendMode.Zero);
                    solidMat.SetInt("_Cull", (int)UnityEngine.Rendering.CullMode.Back);
                    solidMat.SetInt("_ZWrite", 1);
                    solidMat.renderQueue = 2000;
                    // Hidden from the hierarchy and kept across scene loads.
                    solidMat.hideFlags = HideFlags.HideAndDontSave;
                }
                return solidMat;
            }
        }

        // A piece under parent, tinted through _TintColor, or through _Color when tintIsColor is set.
        public static Transform Part(Transform parent, Mesh mesh, Material mat, Color colour,
                                     Vector3 localPos, Vector3 scale, Vector3 euler = default(Vector3),
                                     bool tintIsColor = false)
        {
            var g = new GameObject("MC_Part");
            // `false` keeps the given local values relative to the parent rather than the world.
            g.transform.SetParent(parent, false);
            g.transform.localPosition = localPos;
            g.transform.localScale = scale;
            g.transform.localRotation = Quaternion.Euler(euler);
            g.AddComponent<MeshFilter>().sharedMesh = mesh;
            var mr = g.AddComponent<MeshRenderer>();
            mr.sharedMaterial = mat;
            mr.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
            // A property block tints this renderer alone without copying the shared material.
            var mpb = new MaterialPropertyBlock();
            if (tintIsColor) mpb.SetColor("_Color", colour);
            else
            {
                // Colour channels are halved and alpha kept: (1, 0.4, 0.2, 1) becomes (0.5, 0.2,
                // 0.1, 1).
                mpb.SetColor("_TintColor", new Color(colour.r * 0.5f, colour.g * 0.5f, colour.b * 0.5f, colour.a));
            }
            mr.SetPropertyBlock(mpb);
            return g.transform;
        }

        /// <summary>
        /// Fourteen display names; index 0 is "Automatic".
        /// </summary>
        public static readonly string[] Names = {
            "Automatic", "Star Platinum", "The World", "Crazy Diamond", "Gold Experience", "King Crimson",
            "Killer Queen", "Magician's Red", "Hierophant Green", "Silver Chariot", "Sticky Fingers",
            "Gold Experience Requiem", "Custom (slot colour and shout)", "No Stand (just its colour)" };
        public static void Ghost(Vector3 pos, Quaternion rot, Color colour, float size, float life,
                                 Mesh mesh = null)
        {
            // Any mesh as the ghost, a sphere by default
            var g = MC_FxPlus.Piece("MC_GhostFist", mesh ?? Sphere, Texture2D.whiteTexture, colour, pos, rot, life);
            // The ghost grows from `size` to 1.3 times it, e.g. 2 to 2.6.
            g.from = Vector3.one * size;
            g.to = Vector3.one * size * 1.3f;
            g.inFrac = 0.05f;
            g.outFrac = 0.9f;
        }
        // A title card above the stand: its name or its shout
        public static void Cry(Vector3 at, string text, Color colour, float size = 1f)
        {
            // Fixed 0.55 s life with the pulse on.
            MC_WorldText.Show(at, text, colour, size, 0.55f, true);
        }
    }

    // Text in the world, drifting up and fading out. A TextMesh with an OS font.
    public class MC_WorldText : MonoBehaviour
    {
        internal static Font font;
        public static Font Font
        {
            get
            {
                if (font == null)
                {
                    // Tries a list of OS fonts at size 64; if creation throws or yields nothing,
                    // the builtin Arial is used.
                    try { font = Font.CreateDynamicFontFromOSFont(new[] { "Yu Gothic UI", "Yu Gothic", "Meiryo", "MS Gothic", "Arial" }, 64); }
                    catch (Exception) { }
                    if (font == null) font = Resources.GetBuiltinResource<Font>("Arial.ttf");
                }
                return font;
            }
        }

        public static MC_WorldText Show(Vector3 at, string text, Color colour, float size, float life, bool punch,
                                        Vector3 drift = default(Vector3))
        {
            // The UI toggle hides the overheads wholesale.
            if (MC_CombatHooks.OverheadHidden) return null;
            var g = new GameObject("MC_WorldText");
            g.transform.position = at;
            var tm = g.AddComponent<TextMesh>();
            tm.font = Font;
            tm.text = text;
            tm.fontSize = 64;
            tm.characterSize = 0.05f;
            tm.anchor = TextAnchor.MiddleCenter;
            tm.alignment = TextAlignment.Center;
            tm.fontStyle = FontStyle.Bold;
            tm.color = colour;
            var mr = g.GetComponent<MeshRenderer>();
            // A `TextMesh` draws with its font's material.
            mr.sharedMaterial = tm.font.material;
            mr.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
            var w = g.AddComponent<MC_WorldText>();
            w.tm = tm; w.life = life; w.colour = colour; w.baseSize = size; w.punch = punch;
            // A zero drift cannot be asked for; it becomes upward motion of 0.8 units per second.
            w.drift = drift == default(Vector3) ? Vector3.up * 0.8f : drift;
            g.transform.localScale = Vector3.one * size;
            return w;
        }
        internal void LateUpdate()
        {
            // Unscaled time keeps text moving and fading while game time is slowed or paused.
            age += Time.unscaledDeltaTime;
            // Life fraction from 0 to 1; the 0.01 floor keeps a zero life from dividing by zero.
            float f = age / Mathf.Max(0.01f, life);
            if (f >= 1f || MC_CombatHooks.OverheadHidden) { Destroy(gameObject); return; }
            transform.position += drift * Time.unscaledDeltaTime;
            var cam = MC_CombatHud.Cam();
            if (cam != null)
            {
                transform.rotation = cam.transform.rotation;
                float d = Vector3.Distance(cam.transform.position, transform.position);
                // With punch, scale starts at 1.6 and falls to 1 by f = 0.15.
                float pulse = punch ? 1f + Mathf.Max(0f, 0.6f - f * 4f) : 1f;
                // Distance factor d / 12 clamped to 0.6–3: at 24 units the text is twice
                // `baseSize`.
                transform.localScale = Vector3.one * baseSize * pulse * Mathf.Clamp(d / 12f, 0.6f, 3f);
            }
            var c = colour;
            // Alpha stays full until 70% of life, then falls linearly: at f = 0.85 it is halved.
            c.a *= f < 0.7f ? 1f : 1f - (f - 0.7f) / 0.3f;
            tm.color = c;
        }

        /// <summary>
        /// Set by `Show` right after the component is added.
        /// </summary>
        internal TextMesh tm; internal float life, age; internal Color colour; internal Vector3 drift;
        internal float baseSize; internal bool punch;
    }
}
