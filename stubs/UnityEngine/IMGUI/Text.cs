// Stand-in for the Unity engine (UnityEngine): Font and TextMesh (keep what is set; nothing is drawn).
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
    public sealed class Font : Object
    {
        Material m_Material;
        public Font(string name) { this.name = name; }

        public int fontSize { get; private set; }
        public bool dynamic { get; private set; }
        /// <summary>The glyph material; a dynamic font makes its own on first use.</summary>
        public Material material
        {
            get { if (m_Material == null && dynamic) m_Material = new Material(Shader.Find("GUI/Text Shader")) { name = "Font Material" }; return m_Material; }
            set => m_Material = value;
        }

        public static Font CreateDynamicFontFromOSFont(string fontname, int size) => CreateDynamicFontFromOSFont(new[] { fontname }, size);
        /// <summary>A dynamic font named after the first installed name in the list (the first name if none is installed: Unity falls back to a default face).</summary>
        public static Font CreateDynamicFontFromOSFont(string[] fontnames, int size)
        {
            var installed = new HashSet<string>(GetOSInstalledFontNames(), StringComparer.OrdinalIgnoreCase);
            string pick = Array.Find(fontnames ?? new string[0], installed.Contains) ?? (fontnames != null && fontnames.Length > 0 ? fontnames[0] : "");
            return new Font(pick) { fontSize = size, dynamic = true };
        }

        /// <summary>The font files' names in the operating system's font folders.</summary>
        public static string[] GetOSInstalledFontNames()
        {
            var names = new SortedSet<string>(StringComparer.OrdinalIgnoreCase);
            string home = Environment.GetFolderPath(Environment.SpecialFolder.UserProfile);
            string[] dirs = { Environment.GetFolderPath(Environment.SpecialFolder.Fonts), "/usr/share/fonts", "/usr/local/share/fonts",
                              "/Library/Fonts", "/System/Library/Fonts", Path.Combine(home, ".fonts"), Path.Combine(home, ".local/share/fonts") };
            foreach (string d in dirs)
            {
                if (string.IsNullOrEmpty(d) || !Directory.Exists(d)) continue;
                try
                {
                    foreach (string f in Directory.EnumerateFiles(d, "*.*", SearchOption.AllDirectories))
                    {
                        string ext = Path.GetExtension(f).ToLowerInvariant();
                        if (ext == ".ttf" || ext == ".otf" || ext == ".ttc") names.Add(Path.GetFileNameWithoutExtension(f));
                    }
                }
                catch (Exception) { }
            }
            var a = new string[names.Count];
            names.CopyTo(a);
            return a;
        }
    }

    /// <summary>Needs a MeshRenderer on its object, as in Unity.</summary>
    [RequireComponent(typeof(MeshRenderer))]
    public sealed class TextMesh : Component
    {
        public string text { get; set; } = "";
        public Font font { get; set; }
        public int fontSize { get; set; }
        public FontStyle fontStyle { get; set; }
        public float characterSize { get; set; } = 1f;
        public TextAnchor anchor { get; set; }
        public TextAlignment alignment { get; set; }
        public Color color { get; set; } = Color.white;
    }
}
