// Stand-in for the Unity engine (UnityEngine): meshes and renderers; they keep what is set and draw nothing.
using System;
using System.Collections.Generic;
using UnityEngine.Rendering;

namespace UnityEngine
{
    public enum LineTextureMode { Stretch, Tile, DistributePerSegment, RepeatPerSegment }
    public enum LineAlignment { View, TransformZ, Local = 1 }
    public enum SkinQuality { Auto, Bone1, Bone2, Bone4 = 4 }

    public sealed class Mesh : Object
    {
        Vector3[] m_Vertices = new Vector3[0], m_Normals = new Vector3[0];
        Vector2[] m_Uv = new Vector2[0];
        Color[] m_Colors = new Color[0];
        List<int[]> m_SubMeshes = new List<int[]> { new int[0] };
        Bounds m_Bounds;

        public Mesh() { }
        /// <summary>
        /// This is always true in this stub, unlike Unity, where a mesh imported without Read/Write
        /// enabled reports false.
        /// </summary>
        public bool isReadable => true;
        /// <summary>Setting vertices recomputes the bounds, as Unity does.</summary>
        public Vector3[] vertices { get => (Vector3[])m_Vertices.Clone(); set { m_Vertices = value != null ? (Vector3[])value.Clone() : new Vector3[0]; RecalculateBounds(); } }
        public Vector3[] normals { get => (Vector3[])m_Normals.Clone(); set => m_Normals = value != null ? (Vector3[])value.Clone() : new Vector3[0]; }
        public Vector2[] uv { get => (Vector2[])m_Uv.Clone(); set => m_Uv = value != null ? (Vector2[])value.Clone() : new Vector2[0]; }
        public Color[] colors { get => (Color[])m_Colors.Clone(); set => m_Colors = value != null ? (Color[])value.Clone() : new Color[0]; }
        /// <summary>All submeshes' indices together, as Unity gives them.</summary>
        public int[] triangles
        {
            get { var l = new List<int>(); foreach (var s in m_SubMeshes) l.AddRange(s); return l.ToArray(); }
            set { m_SubMeshes = new List<int[]> { value != null ? (int[])value.Clone() : new int[0] }; Check(m_SubMeshes[0]); }
        }
        public Bounds bounds { get => m_Bounds; set => m_Bounds = value; }

        void Check(int[] tris)
        {
            foreach (int i in tris) if (i < 0 || i >= m_Vertices.Length) throw new ArgumentException("Mesh.triangles: some indices are referencing out of bounds vertices.");
        }
        public void Clear() => Clear(true);
        /// <summary>
        /// keepVertexLayout is ignored in this stub, and every array is dropped. In Unity, passing
        /// true keeps the mesh's vertex attribute layout.
        /// </summary>
        public void Clear(bool keepVertexLayout)
        {
            m_Vertices = new Vector3[0]; m_Normals = new Vector3[0]; m_Uv = new Vector2[0]; m_Colors = new Color[0];
            m_SubMeshes = new List<int[]> { new int[0] }; m_Bounds = default;
        }
        public void MarkDynamic() { }
        public void SetVertices(List<Vector3> inVertices) => vertices = inVertices.ToArray();
        public void SetColors(List<Color> inColors) => colors = inColors.ToArray();
        /// <summary>
        /// Only channel 0 is stored in this stub, and UVs for any other channel are silently
        /// dropped. Unity stores every UV channel.
        /// </summary>
        public void SetUVs(int channel, List<Vector2> uvs) { if (channel == 0) uv = uvs.ToArray(); }
        public void SetTriangles(int[] triangles, int submesh, bool calculateBounds)
        {
            if (submesh < 0 || submesh >= m_SubMeshes.Count) throw new IndexOutOfRangeException("Failed setting triangles. Submesh index is out of bounds.");
            var t = (int[])triangles.Clone(); Check(t); m_SubMeshes[submesh] = t;
            if (calculateBounds) RecalculateBounds();
        }
        public void SetTriangles(List<int> triangles, int submesh) => SetTriangles(triangles.ToArray(), submesh, true);
        public void RecalculateBounds()
        {
            if (m_Vertices.Length == 0) { m_Bounds = default; return; }
            Vector3 min = m_Vertices[0], max = m_Vertices[0];
            foreach (var v in m_Vertices) { min = Vector3.Min(min, v); max = Vector3.Max(max, v); }
            m_Bounds = new Bounds((min + max) * 0.5f, max - min);
        }
        /// <summary>Area-weighted vertex normals from the triangles.</summary>
        public void RecalculateNormals()
        {
            var n = new Vector3[m_Vertices.Length];
            foreach (var s in m_SubMeshes)
                for (int i = 0; i + 2 < s.Length; i += 3)
                {
                    Vector3 f = Vector3.Cross(m_Vertices[s[i + 1]] - m_Vertices[s[i]], m_Vertices[s[i + 2]] - m_Vertices[s[i]]);
                    n[s[i]] += f; n[s[i + 1]] += f; n[s[i + 2]] += f;
                }
            for (int i = 0; i < n.Length; i++) n[i] = n[i].normalized;
            m_Normals = n;
        }

        internal Mesh Copy()
        {
            var m = new Mesh { name = name };
            m.m_Vertices = (Vector3[])m_Vertices.Clone(); m.m_Normals = (Vector3[])m_Normals.Clone();
            m.m_Uv = (Vector2[])m_Uv.Clone(); m.m_Colors = (Color[])m_Colors.Clone();
            m.m_SubMeshes = m_SubMeshes.ConvertAll(s => (int[])s.Clone()); m.m_Bounds = m_Bounds;
            return m;
        }
        /// <summary>Copies this mesh's data into target (for skinned baking).</summary>
        internal void CopyInto(Mesh target)
        {
            var c = Copy();
            target.m_Vertices = c.m_Vertices; target.m_Normals = c.m_Normals; target.m_Uv = c.m_Uv;
            target.m_Colors = c.m_Colors; target.m_SubMeshes = c.m_SubMeshes; target.m_Bounds = c.m_Bounds;
        }
    }

    public sealed class MeshFilter : Component
    {
        Mesh m_Mesh;
        bool m_Owned;
        /// <summary>A copy shares the mesh but does not own it.</summary>
        protected internal override void OnStandInClone(Component original) => m_Owned = false;
        public Mesh sharedMesh { get => m_Mesh; set { m_Mesh = value; m_Owned = false; } }
        /// <summary>Reading it makes (once) this filter's own copy of the shared mesh, as in Unity.</summary>
        public Mesh mesh
        {
            get
            {
                if (m_Mesh != null && !m_Owned) { var n = m_Mesh.name; m_Mesh = m_Mesh.Copy(); m_Mesh.name = n + " Instance"; m_Owned = true; }
                else if (m_Mesh == null) { m_Mesh = new Mesh(); m_Owned = true; }
                return m_Mesh;
            }
            set { m_Mesh = value; m_Owned = true; }
        }
    }

    public class Renderer : Component
    {
        Material[] m_Materials = new Material[0];
        HashSet<Material> m_Instances = new HashSet<Material>();
        MaterialPropertyBlock m_Block;
        bool m_Enabled = true;
        /// <summary>A copy shares the materials but owns none of them, and has its own property block.</summary>
        protected internal override void OnStandInClone(Component original)
        {
            m_Instances = new HashSet<Material>();
            if (m_Block != null) { var b = new MaterialPropertyBlock(); b.CopyFrom(m_Block); m_Block = b; }
        }

        public bool enabled { get => m_Enabled; set => m_Enabled = value; }
        /// <summary>
        /// This is always false in this stub, unlike Unity, where it is true for a renderer
        /// combined by static batching.
        /// </summary>
        public bool isPartOfStaticBatch => false;
        public ShadowCastingMode shadowCastingMode { get; set; } = ShadowCastingMode.On;
        public bool receiveShadows { get; set; } = true;

        public Material sharedMaterial
        {
            get => m_Materials.Length > 0 ? m_Materials[0] : null;
            set { if (m_Materials.Length == 0) m_Materials = new Material[1]; m_Materials[0] = value; }
        }
        public Material[] sharedMaterials
        {
            get => (Material[])m_Materials.Clone();
            set => m_Materials = value != null ? (Material[])value.Clone() : new Material[0];
        }
        Material Own(int i)
        {
            var m = m_Materials[i];
            if (m == null || m_Instances.Contains(m)) return m;
            var inst = new Material(m) { name = m.name + " (Instance)" };
            m_Instances.Add(inst);
            return m_Materials[i] = inst;
        }
        /// <summary>The first material, made this renderer's own copy the first time it is read, as in Unity.</summary>
        public Material material
        {
            get => m_Materials.Length > 0 ? Own(0) : null;
            set => sharedMaterial = value;
        }
        public Material[] materials
        {
            get { for (int i = 0; i < m_Materials.Length; i++) Own(i); return (Material[])m_Materials.Clone(); }
            set => sharedMaterials = value;
        }
        public void GetMaterials(List<Material> m) { m.Clear(); m.AddRange(materials); }

        public void SetPropertyBlock(MaterialPropertyBlock properties)
        {
            if (properties == null) { m_Block = null; return; }
            if (m_Block == null) m_Block = new MaterialPropertyBlock();
            m_Block.CopyFrom(properties);
        }
        /// <summary>
        /// materialIndex is ignored in this stub, so the block applies to the whole renderer. Unity
        /// keeps a separate block for each material slot.
        /// </summary>
        public void SetPropertyBlock(MaterialPropertyBlock properties, int materialIndex) => SetPropertyBlock(properties);
        public void GetPropertyBlock(MaterialPropertyBlock dest) { dest.Clear(); if (m_Block != null) dest.CopyFrom(m_Block); }
        /// <summary>
        /// materialIndex is ignored in this stub, and the renderer-wide block is returned. Unity
        /// returns the block set for that material slot.
        /// </summary>
        public void GetPropertyBlock(MaterialPropertyBlock dest, int materialIndex) => GetPropertyBlock(dest);
        public bool HasPropertyBlock() => m_Block != null && !m_Block.isEmpty;

        /// <summary>Local-space box of what is drawn.</summary>
        protected virtual Bounds LocalBounds() => default;
        /// <summary>World-space box: the local box's corners through the transform.</summary>
        public virtual Bounds bounds
        {
            get
            {
                Bounds lb = LocalBounds();
                Transform t = transform;
                Vector3 c = lb.center, e = lb.extents;
                var b = new Bounds(t.TransformPoint(c), Vector3.zero);
                for (int i = 0; i < 8; i++)
                    b.Encapsulate(t.TransformPoint(c + new Vector3((i & 1) != 0 ? e.x : -e.x, (i & 2) != 0 ? e.y : -e.y, (i & 4) != 0 ? e.z : -e.z)));
                return b;
            }
        }
    }

    public class MeshRenderer : Renderer
    {
        protected override Bounds LocalBounds() { var f = GetComponent<MeshFilter>(); return f != null && f.sharedMesh != null ? f.sharedMesh.bounds : default; }
    }

    public class SkinnedMeshRenderer : Renderer
    {
        public Mesh sharedMesh { get; set; }
        public Transform[] bones { get; set; } = new Transform[0];
        public Transform rootBone { get; set; }
        public bool updateWhenOffscreen { get; set; }
        public SkinQuality quality { get; set; }
        protected override Bounds LocalBounds() => sharedMesh != null ? sharedMesh.bounds : default;
        /// <summary>No skinning runs here, so the baked mesh is the shared mesh in its bind pose.</summary>
        public void BakeMesh(Mesh mesh) { if (sharedMesh != null) sharedMesh.CopyInto(mesh); else mesh.Clear(); }
    }

    public sealed class SpriteRenderer : Renderer
    {
        public Sprite sprite { get; set; }
        public Color color { get; set; } = Color.white;
        protected override Bounds LocalBounds() => sprite != null ? sprite.bounds : default;
    }

    /// <summary>Width and colour along a line or trail, stored the way Unity does (curve times multiplier, gradient).</summary>
    internal sealed class LineStyle
    {
        internal AnimationCurve width = AnimationCurve.Linear(0f, 1f, 1f, 1f);
        internal Gradient color = NewGradient(Color.white, Color.white);
        internal float multiplier = 1f;
        internal List<Vector3> points = new List<Vector3>();
        internal LineStyle Copy()
        {
            var c = (LineStyle)MemberwiseClone();
            c.points = new List<Vector3>(points);
            c.width = new AnimationCurve(width.keys);
            c.color = new Gradient { mode = color.mode }; c.color.SetKeys(color.colorKeys, color.alphaKeys);
            return c;
        }
        internal float Div(float w) => multiplier != 0f ? w / multiplier : w;
        internal static Gradient NewGradient(Color a, Color b)
        {
            var g = new Gradient();
            g.SetKeys(new[] { new GradientColorKey(a, 0f), new GradientColorKey(b, 1f) }, new[] { new GradientAlphaKey(a.a, 0f), new GradientAlphaKey(b.a, 1f) });
            return g;
        }
        internal Bounds Box(float pad)
        {
            if (points.Count == 0) return default;
            var b = new Bounds(points[0], Vector3.zero);
            foreach (var p in points) b.Encapsulate(p);
            b.Expand(pad);
            return b;
        }
    }

    public sealed class LineRenderer : Renderer
    {
        internal LineStyle s = new LineStyle();
        protected internal override void OnStandInClone(Component original) { base.OnStandInClone(original); s = s.Copy(); }
        public float widthMultiplier { get => s.multiplier; set => s.multiplier = value; }
        public AnimationCurve widthCurve { get => s.width; set => s.width = value ?? AnimationCurve.Linear(0f, 1f, 1f, 1f); }
        public Gradient colorGradient { get => s.color; set => s.color = value ?? LineStyle.NewGradient(Color.white, Color.white); }
        public float startWidth { get => s.width.Evaluate(0f) * s.multiplier; set => s.width = AnimationCurve.Linear(0f, s.Div(value), 1f, s.width.Evaluate(1f)); }
        public float endWidth { get => s.width.Evaluate(1f) * s.multiplier; set => s.width = AnimationCurve.Linear(0f, s.width.Evaluate(0f), 1f, s.Div(value)); }
        public Color startColor { get => s.color.Evaluate(0f); set => s.color = LineStyle.NewGradient(value, endColor); }
        public Color endColor { get => s.color.Evaluate(1f); set => s.color = LineStyle.NewGradient(startColor, value); }
        public int numCapVertices { get; set; }
        public int numCornerVertices { get; set; }
        public LineTextureMode textureMode { get; set; }
        public LineAlignment alignment { get; set; }
        public bool generateLightingData { get; set; }
        public bool useWorldSpace { get; set; } = true;
        public bool loop { get; set; }
        protected override Bounds LocalBounds() => s.Box(0f);
        public override Bounds bounds => useWorldSpace ? s.Box(Mathf.Max(startWidth, endWidth)) : base.bounds;
        public int positionCount
        {
            get => s.points.Count;
            set { value = Math.Max(0, value); while (s.points.Count < value) s.points.Add(Vector3.zero); if (s.points.Count > value) s.points.RemoveRange(value, s.points.Count - value); }
        }
        public void SetPosition(int index, Vector3 position)
        {
            if (index < 0 || index >= s.points.Count) throw new IndexOutOfRangeException("LineRenderer.SetPosition index out of bounds!");
            s.points[index] = position;
        }
        public Vector3 GetPosition(int index) => index >= 0 && index < s.points.Count ? s.points[index] : Vector3.zero;
        public void SetPositions(Vector3[] positions) { for (int i = 0; i < positions.Length && i < s.points.Count; i++) s.points[i] = positions[i]; }
    }

    public sealed class TrailRenderer : Renderer
    {
        internal LineStyle s = new LineStyle();
        protected internal override void OnStandInClone(Component original) { base.OnStandInClone(original); s = s.Copy(); }
        public float widthMultiplier { get => s.multiplier; set => s.multiplier = value; }
        public AnimationCurve widthCurve { get => s.width; set => s.width = value ?? AnimationCurve.Linear(0f, 1f, 1f, 1f); }
        public Gradient colorGradient { get => s.color; set => s.color = value ?? LineStyle.NewGradient(Color.white, Color.white); }
        public float startWidth { get => s.width.Evaluate(0f) * s.multiplier; set => s.width = AnimationCurve.Linear(0f, s.Div(value), 1f, s.width.Evaluate(1f)); }
        public float endWidth { get => s.width.Evaluate(1f) * s.multiplier; set => s.width = AnimationCurve.Linear(0f, s.width.Evaluate(0f), 1f, s.Div(value)); }
        public Color startColor { get => s.color.Evaluate(0f); set => s.color = LineStyle.NewGradient(value, endColor); }
        public Color endColor { get => s.color.Evaluate(1f); set => s.color = LineStyle.NewGradient(startColor, value); }
        public int numCapVertices { get; set; }
        public int numCornerVertices { get; set; }
        public LineTextureMode textureMode { get; set; }
        public LineAlignment alignment { get; set; }
        public bool generateLightingData { get; set; }
        public float time { get; set; } = 5f;
        public float minVertexDistance { get; set; } = 0.1f;
        /// <summary>
        /// Nothing in this class adds points as the object moves, whatever emitting holds. A Unity
        /// trail records new points while it emits and drops them after time seconds.
        /// </summary>
        public bool emitting { get; set; } = true;
        public int positionCount => s.points.Count;
        public override Bounds bounds => s.Box(Mathf.Max(startWidth, endWidth));
        public void Clear() => s.points.Clear();
        public void SetPosition(int index, Vector3 position) => s.points[index] = position;
        public Vector3 GetPosition(int index) => s.points[index];
    }

    public struct LOD
    {
        public float screenRelativeTransitionHeight;
        public Renderer[] renderers;
        public LOD(float screenRelativeTransitionHeight, Renderer[] renderers) { this.screenRelativeTransitionHeight = screenRelativeTransitionHeight; this.renderers = renderers; }
    }

    public class LODGroup : Component
    {
        LOD[] m_LODs = new LOD[0];
        public bool enabled { get; set; } = true;
        public LOD[] GetLODs() => (LOD[])m_LODs.Clone();
        /// <summary>
        /// This does nothing in this stub, unlike Unity, which recomputes the group's reference
        /// point and size from its renderers.
        /// </summary>
        public void RecalculateBounds() { }
        /// <summary>A copy's levels name the copied renderers (found by their place under the group), as Instantiate does.</summary>
        protected internal override void OnStandInClone(Component original)
        {
            Transform from = original.transform, to = transform;
            for (int l = 0; l < m_LODs.Length; l++)
            {
                var rs = m_LODs[l].renderers == null ? null : (Renderer[])m_LODs[l].renderers.Clone();
                for (int i = 0; rs != null && i < rs.Length; i++)
                {
                    if (rs[i] == null || !rs[i].transform.IsChildOf(from)) continue;
                    var path = new List<int>();
                    for (var t = rs[i].transform; t != from; t = t.parent) path.Insert(0, t.GetSiblingIndex());
                    Transform c = to;
                    foreach (int k in path) c = c != null && k < c.childCount ? c.GetChild(k) : null;
                    int idx = Array.IndexOf(rs[i].GetComponents<Renderer>(), rs[i]);
                    var cr = c != null ? c.GetComponents<Renderer>() : null;
                    rs[i] = cr != null && idx < cr.Length ? cr[idx] : null;
                }
                m_LODs[l].renderers = rs;
            }
        }
    }
}

namespace UnityEngine
{
    /// <summary>Unity's built-in primitive meshes, given to GameObject.CreatePrimitive's objects.</summary>
    internal static class Primitives
    {
        static readonly Dictionary<PrimitiveType, Mesh> s_Meshes = new Dictionary<PrimitiveType, Mesh>();

        [System.Runtime.CompilerServices.ModuleInitializer]
        internal static void Hook() => StandIn.PrimitiveCreated += (go, type) =>
        {
            var m = Get(type);
            var f = go.GetComponent<MeshFilter>(); if (f != null) f.sharedMesh = m;
            var c = go.GetComponent<MeshCollider>(); if (c != null) c.sharedMesh = m;
            var r = go.GetComponent<MeshRenderer>(); if (r != null && r.sharedMaterial == null) r.sharedMaterial = DefaultMaterial;
        };
        static Material s_Default;
        static Material DefaultMaterial => s_Default != null ? s_Default : (s_Default = new Material(Shader.Find("Standard")) { name = "Default-Material" });

        internal static Mesh Get(PrimitiveType type)
        {
            if (s_Meshes.TryGetValue(type, out var m) && m != null) return m;
            var v = new List<Vector3>(); var t = new List<int>();
            void Quad(Vector3 a, Vector3 b, Vector3 c, Vector3 d) { int i = v.Count; v.Add(a); v.Add(b); v.Add(c); v.Add(d); t.AddRange(new[] { i, i + 2, i + 1, i + 2, i + 3, i + 1 }); }
            void Grid(int rows, int cols, Func<int, int, Vector3> at)
            {
                int i0 = v.Count;
                for (int r = 0; r <= rows; r++) for (int c = 0; c <= cols; c++) v.Add(at(r, c));
                for (int r = 0; r < rows; r++) for (int c = 0; c < cols; c++)
                {
                    int a = i0 + r * (cols + 1) + c, b = a + cols + 1;
                    t.AddRange(new[] { a, b, a + 1, a + 1, b, b + 1 });
                }
            }
            switch (type)
            {
                case PrimitiveType.Quad: Quad(new Vector3(-0.5f, -0.5f, 0f), new Vector3(0.5f, -0.5f, 0f), new Vector3(-0.5f, 0.5f, 0f), new Vector3(0.5f, 0.5f, 0f)); break;
                case PrimitiveType.Plane: Grid(10, 10, (r, c) => new Vector3(5f - c, 0f, 5f - r)); break;
                case PrimitiveType.Cube:
                    for (int ax = 0; ax < 3; ax++) for (int s = -1; s <= 1; s += 2)
                    {
                        Vector3 n = Vector3.zero; n[ax] = s * 0.5f;
                        Vector3 u = Vector3.zero; u[(ax + 1) % 3] = 0.5f; Vector3 w = Vector3.zero; w[(ax + 2) % 3] = 0.5f * s;
                        Quad(n - u - w, n - u + w, n + u - w, n + u + w);
                    }
                    break;
                case PrimitiveType.Cylinder:
                    Grid(1, 24, (r, c) => new Vector3(0.5f * Mathf.Cos(c * Mathf.PI / 12f), r * 2f - 1f, 0.5f * Mathf.Sin(c * Mathf.PI / 12f)));
                    for (int y = -1; y <= 1; y += 2) Grid(1, 24, (r, c) => new Vector3(0.5f * r * Mathf.Cos(c * Mathf.PI / 12f), y, 0.5f * r * y * Mathf.Sin(c * Mathf.PI / 12f)));
                    break;
                default:
                    float half = type == PrimitiveType.Capsule ? 0.5f : 0f;
                    Grid(12, 24, (r, c) =>
                    {
                        float th = r * Mathf.PI / 12f, ph = c * Mathf.PI / 12f;
                        float y = 0.5f * Mathf.Cos(th);
                        return new Vector3(0.5f * Mathf.Sin(th) * Mathf.Cos(ph), y + (y > 0f ? half : y < 0f ? -half : 0f), 0.5f * Mathf.Sin(th) * Mathf.Sin(ph));
                    });
                    break;
            }
            m = new Mesh { name = type.ToString() };
            // These meshes get no UVs in this stub, unlike Unity's built-in primitives, which come
            // with texture coordinates.
            m.SetVertices(v); m.SetTriangles(t, 0); m.RecalculateNormals();
            return s_Meshes[type] = m;
        }
    }
}
