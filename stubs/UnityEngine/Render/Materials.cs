// Stand-in for the Unity engine (UnityEngine): shaders, materials and textures; they keep what is set and draw nothing.
using System;
using System.Collections.Generic;
using UnityEngine.Rendering;

namespace UnityEngine
{
    public enum TextureWrapMode { Repeat, Clamp, Mirror, MirrorOnce }
    public enum FilterMode { Point, Bilinear, Trilinear }
    public enum TextureFormat { Alpha8 = 1, ARGB4444 = 2, RGB24 = 3, RGBA32 = 4, ARGB32 = 5, RGB565 = 7, R16 = 9, DXT1 = 10, DXT5 = 12, RGBA4444 = 13, BGRA32 = 14, RHalf = 15, RGHalf = 16, RGBAHalf = 17, RFloat = 18, RGFloat = 19, RGBAFloat = 20, R8 = 63 }
    public enum RenderTextureFormat { ARGB32 = 0, Depth = 1, ARGBHalf = 2, Shadowmap = 3, RGB565 = 4, ARGB4444 = 5, ARGB1555 = 6, Default = 7, ARGB2101010 = 8, DefaultHDR = 9, ARGBFloat = 11, RGFloat = 12, RGHalf = 13, RFloat = 14, RHalf = 15, R8 = 16 }
    public enum ColorSpace { Uninitialized = -1, Gamma = 0, Linear = 1 }
    [Flags] public enum MaterialGlobalIlluminationFlags { None = 0, RealtimeEmissive = 1, BakedEmissive = 2, AnyEmissive = 3, EmissiveIsBlack = 4 }

    public class Shader : Object
    {
        static readonly Dictionary<string, Shader> found = new Dictionary<string, Shader>();
        static readonly Dictionary<string, int> ids = new Dictionary<string, int>();
        static readonly Dictionary<string, float> globalFloats = new Dictionary<string, float>();
        /// <summary>Declared properties (name, type, default), from a small table of Unity's built-in shaders.</summary>
        internal readonly List<(string name, ShaderPropertyType type, Vector4 value)> props = new List<(string, ShaderPropertyType, Vector4)>();
        /// <summary>
        /// Always true in this stub, whereas Unity reports whether the shader can run on the
        /// current graphics hardware.
        /// </summary>
        public bool isSupported => true;
        public int renderQueue { get; set; } = 2000;

        Shader() { }
        Shader(string n)
        {
            name = n;
            void C(string p, float r, float g, float b, float a) => props.Add((p, ShaderPropertyType.Color, new Vector4(r, g, b, a)));
            void F(string p, float v, ShaderPropertyType t = ShaderPropertyType.Float) => props.Add((p, t, new Vector4(v, 0f, 0f, 0f)));
            void T(string p) => props.Add((p, ShaderPropertyType.Texture, Vector4.zero));
            bool standard = n == "Standard" || n == "Particles/Standard Unlit" || n == "Particles/Standard Surface";
            if (!standard && (n.StartsWith("Particles/") || n.StartsWith("Legacy Shaders/Particles/")))
            { C("_TintColor", 0.5f, 0.5f, 0.5f, 0.5f); T("_MainTex"); F("_InvFade", 1f, ShaderPropertyType.Range); renderQueue = 3000; }
            else if (standard || n == "Diffuse" || n.StartsWith("Legacy Shaders/"))
            {
                C("_Color", 1f, 1f, 1f, 1f); T("_MainTex");
                if (standard)
                {
                    C("_EmissionColor", 0f, 0f, 0f, 1f); T("_EmissionMap");
                    F("_Cutoff", 0.5f, ShaderPropertyType.Range); F("_Glossiness", 0.5f, ShaderPropertyType.Range); F("_Metallic", 0f, ShaderPropertyType.Range);
                    F("_Mode", 0f); F("_SrcBlend", 1f); F("_DstBlend", 0f); F("_ZWrite", 1f);
                    if (n != "Standard") F("_Cull", 2f);
                }
            }
            else if (n == "Hidden/Internal-Colored") { C("_Color", 1f, 1f, 1f, 1f); F("_SrcBlend", 5f); F("_DstBlend", 10f); F("_Cull", 2f); F("_ZWrite", 1f); F("_ZTest", 4f); }
            else if (n == "Unlit/Color") C("_Color", 1f, 1f, 1f, 1f);
            else { C("_Color", 1f, 1f, 1f, 1f); T("_MainTex"); }
        }

        /// <summary>A shader of that name (the same object for the same name).</summary>
        public static Shader Find(string name)
        {
            // Any non-null name gives a shader here, built on first use from the table in the
            // constructor. Unity returns null for a shader it cannot find.
            if (name == null) return null;
            if (!found.TryGetValue(name, out var s) || s == null) found[name] = s = new Shader(name);
            return s;
        }
        public static int PropertyToID(string name)
        {
            if (!ids.TryGetValue(name, out int id)) ids[name] = id = ids.Count + 1;
            return id;
        }
        internal static string IdToName(int id) { foreach (var kv in ids) if (kv.Value == id) return kv.Key; return "#" + id; }
        public static void SetGlobalFloat(string name, float value) => globalFloats[name] = value;
        public int GetPropertyCount() => props.Count;
        public string GetPropertyName(int index) => props[index].name;
        public ShaderPropertyType GetPropertyType(int index) => props[index].type;
        internal bool Declares(string prop) => props.Exists(p => p.name == prop);
        internal Vector4 Default(string prop) { foreach (var p in props) if (p.name == prop) return p.value; return Vector4.zero; }
    }

    /// <summary>Named property values of a material or property block.</summary>
    internal sealed class PropertyStore
    {
        internal readonly Dictionary<string, Color> colors = new Dictionary<string, Color>();
        internal readonly Dictionary<string, float> floats = new Dictionary<string, float>();
        internal readonly Dictionary<string, int> ints = new Dictionary<string, int>();
        internal readonly Dictionary<string, Vector4> vectors = new Dictionary<string, Vector4>();
        internal readonly Dictionary<string, Texture> textures = new Dictionary<string, Texture>();
        internal readonly Dictionary<string, Vector2> scales = new Dictionary<string, Vector2>();
        internal readonly Dictionary<string, Vector2> offsets = new Dictionary<string, Vector2>();
        internal bool Has(string n) => colors.ContainsKey(n) || floats.ContainsKey(n) || ints.ContainsKey(n) || vectors.ContainsKey(n) || textures.ContainsKey(n);
        internal void CopyFrom(PropertyStore o)
        {
            foreach (var kv in o.colors) colors[kv.Key] = kv.Value;
            foreach (var kv in o.floats) floats[kv.Key] = kv.Value;
            foreach (var kv in o.ints) ints[kv.Key] = kv.Value;
            foreach (var kv in o.vectors) vectors[kv.Key] = kv.Value;
            foreach (var kv in o.textures) textures[kv.Key] = kv.Value;
            foreach (var kv in o.scales) scales[kv.Key] = kv.Value;
            foreach (var kv in o.offsets) offsets[kv.Key] = kv.Value;
        }
        internal void ClearAll() { colors.Clear(); floats.Clear(); ints.Clear(); vectors.Clear(); textures.Clear(); scales.Clear(); offsets.Clear(); }
    }

    public class Material : Object
    {
        internal PropertyStore store = new PropertyStore();
        readonly HashSet<string> keywords = new HashSet<string>();
        readonly Dictionary<string, string> tags = new Dictionary<string, string>();
        Shader _shader;
        protected internal override void OnStandInClone(Object original) { store = new PropertyStore(); store.CopyFrom(((Material)original).store); }
        int _queue = -1;

        /// <summary>A blank placeholder (missing art).</summary>
        Material() : this(Shader.Find("Standard")) { }
        public Material(Shader shader) { _shader = shader; }
        public Material(Material source) { CopyAll(source); name = source.name; }

        void CopyAll(Material source)
        {
            _shader = source._shader; _queue = source._queue;
            store.CopyFrom(source.store);
            foreach (var k in source.keywords) keywords.Add(k);
            foreach (var kv in source.tags) tags[kv.Key] = kv.Value;
            globalIlluminationFlags = source.globalIlluminationFlags;
        }

        public Shader shader { get => _shader; set => _shader = value; }
        public Color color { get => GetColor("_Color"); set => SetColor("_Color", value); }
        public Texture mainTexture { get => GetTexture("_MainTex"); set => SetTexture("_MainTex", value); }
        public Vector2 mainTextureScale { get => GetTextureScale("_MainTex"); set => SetTextureScale("_MainTex", value); }
        public Vector2 mainTextureOffset { get => GetTextureOffset("_MainTex"); set => SetTextureOffset("_MainTex", value); }
        public int renderQueue { get => _queue >= 0 ? _queue : (_shader != null ? _shader.renderQueue : 2000); set => _queue = value; }
        public MaterialGlobalIlluminationFlags globalIlluminationFlags { get; set; } = MaterialGlobalIlluminationFlags.EmissiveIsBlack;

        public void SetColor(string name, Color value) => store.colors[name] = value;
        Vector4 Default(string name) => _shader != null ? _shader.Default(name) : Vector4.zero;
        public Color GetColor(string name) { var v = store.colors.TryGetValue(name, out var c) ? (Vector4)c : store.vectors.TryGetValue(name, out var w) ? w : Default(name); return new Color(v.x, v.y, v.z, v.w); }
        public void SetFloat(string name, float value) => store.floats[name] = value;
        public float GetFloat(string name) => store.floats.TryGetValue(name, out var f) ? f : (store.ints.TryGetValue(name, out var i) ? i : Default(name).x);
        public void SetInt(string name, int value) { store.ints[name] = value; store.floats[name] = value; }
        public int GetInt(string name) => store.ints.TryGetValue(name, out var i) ? i : (int)GetFloat(name);
        public void SetVector(string name, Vector4 value) => store.vectors[name] = value;
        public void SetTexture(string name, Texture value) => store.textures[name] = value;
        public Texture GetTexture(string name) => store.textures.TryGetValue(name, out var t) ? t : null;
        public void SetTextureScale(string name, Vector2 value) => store.scales[name] = value;
        public Vector2 GetTextureScale(string name) => store.scales.TryGetValue(name, out var v) ? v : Vector2.one;
        public void SetTextureOffset(string name, Vector2 value) => store.offsets[name] = value;
        public Vector2 GetTextureOffset(string name) => store.offsets.TryGetValue(name, out var v) ? v : Vector2.zero;
        /// <summary>True when the shader declares the property or a value was set on this material.</summary>
        public bool HasProperty(string name) => store.Has(name) || (_shader != null && _shader.Declares(name));
        public void EnableKeyword(string keyword) => keywords.Add(keyword);
        public void DisableKeyword(string keyword) => keywords.Remove(keyword);
        public bool IsKeywordEnabled(string keyword) => keywords.Contains(keyword);
        public void SetOverrideTag(string tag, string val) => tags[tag] = val;
    }

    public sealed class MaterialPropertyBlock
    {
        internal readonly PropertyStore store = new PropertyStore();
        public bool isEmpty => !(store.colors.Count > 0 || store.floats.Count > 0 || store.vectors.Count > 0 || store.textures.Count > 0);
        public void Clear() => store.ClearAll();
        public void SetColor(string name, Color value) => store.colors[name] = value;
        public void SetColor(int nameID, Color value) => SetColor(Shader.IdToName(nameID), value);
        public Color GetColor(string name) => store.colors.TryGetValue(name, out var c) ? c : default;
        public void SetFloat(string name, float value) => store.floats[name] = value;
        public void SetFloat(int nameID, float value) => SetFloat(Shader.IdToName(nameID), value);
        public float GetFloat(string name) => store.floats.TryGetValue(name, out var f) ? f : 0f;
        public void SetInt(string name, int value) => store.floats[name] = value;
        public void SetVector(string name, Vector4 value) => store.vectors[name] = value;
        public void SetVector(int nameID, Vector4 value) => SetVector(Shader.IdToName(nameID), value);
        public void SetTexture(string name, Texture value) => store.textures[name] = value;
        public void SetTexture(int nameID, Texture value) => SetTexture(Shader.IdToName(nameID), value);
        public Texture GetTexture(string name) => store.textures.TryGetValue(name, out var t) ? t : null;
        internal void CopyFrom(MaterialPropertyBlock o) { store.ClearAll(); store.CopyFrom(o.store); }
    }

    public class Texture : Object
    {
        protected Texture() { }
        protected int _w, _h;
        public virtual int width { get => _w; set => _w = value; }
        public virtual int height { get => _h; set => _h = value; }
        public FilterMode filterMode { get; set; } = FilterMode.Bilinear;
        public TextureWrapMode wrapMode { get => wrapModeU; set { wrapModeU = value; wrapModeV = value; } }
        public TextureWrapMode wrapModeU { get; set; }
        public TextureWrapMode wrapModeV { get; set; }
        public int anisoLevel { get; set; } = 1;
    }

    public class Texture2D : Texture
    {
        Color[] pixels;
        static Texture2D white;
        readonly bool mips;

        public TextureFormat format { get; private set; }
        /// <summary>
        /// Always true in this stub, even after Apply with makeNoLongerReadable, which Unity turns
        /// false and then refuses pixel reads.
        /// </summary>
        public bool isReadable => true;

        /// <summary>A blank placeholder (missing art): 2×2 white.</summary>
        Texture2D() : this(2, 2) { Fill(Color.white); }
        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true) { }
        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain) : this(width, height, textureFormat, mipChain, false) { }
        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain, bool linear)
        {
            mips = mipChain; format = textureFormat; Alloc(width, height);
        }
        void Alloc(int w, int h)
        {
            _w = Math.Max(0, w); _h = Math.Max(0, h);
            pixels = new Color[_w * _h];
        }
        public override int width { get => _w; set => throw new NotSupportedException("Texture2D width is read-only"); }
        public override int height { get => _h; set => throw new NotSupportedException("Texture2D height is read-only"); }

        public static Texture2D whiteTexture { get { if (white == null) { white = new Texture2D(4, 4) { name = "UnityWhite" }; white.Fill(Color.white); } return white; } }
        void Fill(Color c) { for (int i = 0; i < pixels.Length; i++) pixels[i] = c; }

        int Index(int x, int y)
        {
            if (wrapModeU == TextureWrapMode.Repeat) { x %= _w; if (x < 0) x += _w; } else x = Mathf.Clamp(x, 0, _w - 1);
            if (wrapModeV == TextureWrapMode.Repeat) { y %= _h; if (y < 0) y += _h; } else y = Mathf.Clamp(y, 0, _h - 1);
            return y * _w + x;
        }
        public Color GetPixel(int x, int y) => pixels.Length == 0 ? default : pixels[Index(x, y)];
        public Color GetPixelBilinear(float u, float v)
        {
            if (pixels.Length == 0) return default;
            float fx = u * _w - 0.5f, fy = v * _h - 0.5f;
            int x0 = Mathf.FloorToInt(fx), y0 = Mathf.FloorToInt(fy);
            float tx = fx - x0, ty = fy - y0;
            Color a = Color.Lerp(GetPixel(x0, y0), GetPixel(x0 + 1, y0), tx), b = Color.Lerp(GetPixel(x0, y0 + 1), GetPixel(x0 + 1, y0 + 1), tx);
            return Color.Lerp(a, b, ty);
        }
        public void SetPixel(int x, int y, Color color) { if (x >= 0 && y >= 0 && x < _w && y < _h) pixels[y * _w + x] = color; }
        public Color[] GetPixels() => (Color[])pixels.Clone();
        public void SetPixels(Color[] colors) => SetPixels(colors, 0);
        public void SetPixels(Color[] colors, int miplevel)
        {
            // miplevel is ignored and level 0 is always written, unlike Unity, which writes the
            // given mip level.
            if (colors == null || colors.Length < pixels.Length) throw new ArgumentException("Array size must be at least width*height");
            Array.Copy(colors, pixels, pixels.Length);
        }
        public Color32[] GetPixels32() => GetPixels32(0);
        /// <summary>
        /// miplevel is ignored here as well, and level 0 is always read, whereas Unity reads the
        /// given mip level.
        /// </summary>
        public Color32[] GetPixels32(int miplevel) { var r = new Color32[pixels.Length]; for (int i = 0; i < r.Length; i++) r[i] = pixels[i]; return r; }
        public void SetPixels32(Color32[] colors) => SetPixels32(colors, 0);
        public void SetPixels32(Color32[] colors, int miplevel)
        {
            if (colors == null || colors.Length < pixels.Length) throw new ArgumentException("Array size must be at least width*height");
            for (int i = 0; i < pixels.Length; i++) pixels[i] = colors[i];
        }
        /// <summary>
        /// Empty in this stub because pixels live only in the managed array, whereas Unity uploads
        /// them to the GPU here.
        /// </summary>
        public void Apply() { }
        public void Apply(bool updateMipmaps) { }
        public void Apply(bool updateMipmaps, bool makeNoLongerReadable) { }
        public bool Resize(int width, int height) { Alloc(width, height); return true; }
        public bool Reinitialize(int width, int height) => Resize(width, height);
        /// <summary>Nothing is rendered, so the read area becomes black.</summary>
        public void ReadPixels(Rect source, int destX, int destY) => ReadPixels(source, destX, destY, true);
        public void ReadPixels(Rect source, int destX, int destY, bool recalculateMipMaps)
        {
            // Unity copies this area from RenderTexture.active or the screen. This stub only
            // paints it black, clipped to the texture by SetPixel, and ignores recalculateMipMaps.
            for (int j = 0; j < (int)source.height; j++) for (int i = 0; i < (int)source.width; i++) SetPixel(destX + i, destY + j, Color.black);
        }
    }

    public static class ImageConversion
    {
        // Unity's rows run bottom-up, PNG rows top-down.
        public static byte[] EncodeToPNG(this Texture2D tex)
        {
            var png = BigGustave.PngBuilder.Create(tex.width, tex.height, true);
            Color32[] px = tex.GetPixels32();
            for (int y = 0; y < tex.height; y++)
                for (int x = 0; x < tex.width; x++)
                {
                    Color32 c = px[y * tex.width + x];
                    png.SetPixel(new BigGustave.Pixel(c.r, c.g, c.b, c.a, false), x, tex.height - 1 - y);
                }
            using (var ms = new System.IO.MemoryStream()) { png.Save(ms); return ms.ToArray(); }
        }
        /// <summary>Reads a PNG into the texture (resized to it); false, texture unchanged, for anything else.</summary>
        public static bool LoadImage(this Texture2D tex, byte[] data, bool markNonReadable)
        {
            // Only PNG is decoded here, whereas Unity also reads JPG. markNonReadable is ignored,
            // so the texture stays readable, whereas Unity drops the readable pixel copy when it
            // is true.
            BigGustave.Png png;
            try { png = BigGustave.Png.Open(data); } catch (Exception) { return false; }
            var px = new Color32[png.Width * png.Height];
            for (int y = 0; y < png.Height; y++)
                for (int x = 0; x < png.Width; x++)
                {
                    BigGustave.Pixel p = png.GetPixel(x, png.Height - 1 - y);
                    px[y * png.Width + x] = new Color32(p.R, p.G, p.B, p.A);
                }
            tex.Reinitialize(png.Width, png.Height);
            tex.SetPixels32(px);
            return true;
        }
        public static bool LoadImage(this Texture2D tex, byte[] data) => LoadImage(tex, data, false);
    }

    public class RenderTexture : Texture
    {
        public static RenderTexture active { get; set; }
        public int depth { get; set; }
        public RenderTextureFormat format { get; set; }
        public int antiAliasing { get; set; } = 1;
        bool created;

        RenderTexture() : this(256, 256, 24) { }
        public RenderTexture(int width, int height, int depth) : this(width, height, depth, RenderTextureFormat.Default) { }
        public RenderTexture(int width, int height, int depth, RenderTextureFormat format) { _w = width; _h = height; this.depth = depth; this.format = format; }
        /// <summary>
        /// This stub only sets a flag, whereas Unity allocates the texture on the GPU.
        /// </summary>
        public bool Create() { created = true; return true; }
        public void Release() { created = false; }
        public bool IsCreated() => created;
    }

    public enum SpriteMeshType { FullRect, Tight }

    public class Sprite : Object
    {
        public Texture2D texture { get; private set; }
        public Rect rect { get; private set; }
        public Rect textureRect => rect;
        /// <summary>Pivot in pixels from the rect's bottom-left corner, as Unity gives it.</summary>
        public Vector2 pivot { get; private set; }
        public float pixelsPerUnit { get; private set; } = 100f;
        public Vector4 border { get; private set; }
        public Bounds bounds => new Bounds(new Vector3((rect.width * 0.5f - pivot.x) / pixelsPerUnit, (rect.height * 0.5f - pivot.y) / pixelsPerUnit, 0f), new Vector3(rect.width / pixelsPerUnit, rect.height / pixelsPerUnit, 0f));
        public Vector2[] uv
        {
            get
            {
                // Always the four rect corners here, whereas Unity gives one UV per vertex of the
                // sprite's generated mesh, which for a Tight mesh can have more vertices.
                float w = texture != null && texture.width > 0 ? texture.width : 1f, h = texture != null && texture.height > 0 ? texture.height : 1f;
                return new[] { new Vector2(rect.xMin / w, rect.yMax / h), new Vector2(rect.xMax / w, rect.yMax / h), new Vector2(rect.xMin / w, rect.yMin / h), new Vector2(rect.xMax / w, rect.yMin / h) };
            }
        }

        /// <summary>A blank placeholder (missing art) over a 2×2 white texture.</summary>
        Sprite() : this(new Texture2D(2, 2), new Rect(0f, 0f, 2f, 2f), new Vector2(1f, 1f), 100f, Vector4.zero) { texture.SetPixels(new[] { Color.white, Color.white, Color.white, Color.white }); }
        Sprite(Texture2D t, Rect r, Vector2 pivotPixels, float ppu, Vector4 b) { texture = t; rect = r; pivot = pivotPixels; pixelsPerUnit = ppu; border = b; }
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) => Create(texture, rect, pivot, 100f, 0, SpriteMeshType.Tight, Vector4.zero);
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit) => Create(texture, rect, pivot, pixelsPerUnit, 0, SpriteMeshType.Tight, Vector4.zero);
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit, uint extrude) => Create(texture, rect, pivot, pixelsPerUnit, extrude, SpriteMeshType.Tight, Vector4.zero);
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit, uint extrude, SpriteMeshType meshType) => Create(texture, rect, pivot, pixelsPerUnit, extrude, meshType, Vector4.zero);
        /// <summary>pivot is given relative to the rect (0..1), as in Unity.</summary>
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit, uint extrude, SpriteMeshType meshType, Vector4 border)
        {
            if (texture == null) return null;
            // extrude and meshType are dropped and no mesh is built, whereas Unity uses them to
            // generate the sprite's mesh.
            return new Sprite(texture, rect, new Vector2(pivot.x * rect.width, pivot.y * rect.height), pixelsPerUnit, border);
        }
    }
}
