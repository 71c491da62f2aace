/*
 * Describes one unit material as plain values, writes them into a material name, reads them back
 * from that name, and applies them to a Unity Material. Name writes an optional {key=value;...}
 * block holding only the non-default extras, then [r/g/b/a] and the glow. Parse reads the same
 * layout, clamps each extra into its range and keeps the default for anything that fails to read.
 * Apply picks a shader through ShaderFor and flips the Standard blend mode, then sets textures,
 * emission and metallic/smoothness, or hands Toon materials to ApplyToon instead. Static
 * dictionaries shared by every call map materials to specs, raw names to labels, and shader
 * properties to their defaults.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using UnityEngine;

namespace GarneNo
{
    /// <summary>
    /// A value recipe for one unit material: a base color, an emission glow, a chosen shader
    /// family, and the Inspect values the game already understands (metallic, smoothness).
    /// Custom materials round-trip through their editor name.
    /// </summary>
    public class MC_MatSpec
    {
        /// <summary>
        /// Name always starts with this, but RowLabel and the swatch loader test for it with
        /// Contains, so the marker anywhere in a name counts.
        /// </summary>
        public const string Prefix = "CUSTOM_";

        public Color color = Color.white;
        public float glow;            // added on top of the color as emission
        public int shader;            // index into ShaderNames
        /// <summary>
        /// Name writes mt only when this is 0 or more, and ParseExt clamps read values into 0..1,
        /// so the -1 marker survives a round trip by being left out.
        /// </summary>
        public float metallic = -1f;  // -1: leave the shader default
        public float smooth = -1f;    // -1: leave the shader default (_Glossiness or _Smoothness)
        public bool tintTexture;      // multiply the original texture by the color
        /// <summary>
        /// NeedsDriver, Name and RowLabel all treat values at or below 0.001 as off.
        /// </summary>
        public float teamStrength;    // 0..1: team color shows on this slot
        public bool hidden;           // the slot renders nothing
        /// <summary>
        /// Name writes rc and rw only when this alpha is above 0.001, so a zero-alpha rim adds
        /// nothing to the name and rimWidth then falls back to its default on Parse.
        /// </summary>
        public Color rim = new Color(1, 1, 1, 0); // UCPP Toon only: rim light color + alpha (alpha = strength)
        public float rimWidth = 0.5f;             // UCPP Toon only: 0 thin hard rim .. 1 wide soft rim
        public Color outline = Color.black;       // UCPP Toon only: outline color
        public float outlineWidth;                // UCPP Toon only: 0..2, 0 = no outline
        /// <summary>
        /// Any nonzero value makes NeedsDriver true, and value 1 also turns on emission in Apply,
        /// even with no glow.
        /// </summary>
        public int anim;              // index into AnimNames
        public float animSpeed = 1f;  // 0.1..5
        /// <summary>
        /// Nonzero makes Apply replace the main texture with MC_MatPattern's texture built from
        /// color and color2, tiled patternScale times on both axes.
        /// </summary>
        public int pattern;           // index into PatternNames
        public float patternScale = 4f; // 1..16
        public Color color2 = Color.white; // second color for the pattern
        /// <summary>
        /// Name never writes this, so Parse never restores it. CopyFrom keeps the current value
        /// when it is set.
        /// </summary>
        public string slotName;       // friendly slot label for the current flow

        /// <summary>
        /// Name stores shader, anim and pattern as indexes into these arrays, and ParseExt clamps
        /// read indexes to their lengths. Apply treats shader 2 as Toon, 3 as the emission-only
        /// look and 4 as forced fade, so reordering these changes what saved names mean.
        /// </summary>
        public static readonly string[] ShaderNames = { "Game default", "Standard", "UCPP Toon", "Unlit", "Transparent" };
        /// <summary>
        /// Positions match the cases in ApplyPreset.
        /// </summary>
        public static readonly string[] PresetNames = { "Matte", "Plastic", "Metal", "Chrome", "Gold", "Glass", "Emissive", "Toon" };
        public static readonly string[] AnimNames = { "None", "Pulse glow", "Rainbow", "Flicker" };
        public static readonly string[] PatternNames = { "None", "Stripes", "Camo", "Checker", "Noise" };

        /// <summary>
        /// Register purges entries whose materials Unity has destroyed, but only once the map holds
        /// more than 512.
        /// </summary>
        private static readonly Dictionary<Material, MC_MatSpec> registry = new Dictionary<Material, MC_MatSpec>();
        /// <summary>
        /// Cache for Friendly. Once it holds 2048 entries, new names are still computed but no
        /// longer stored.
        /// </summary>
        private static readonly Dictionary<string, string> friendly = new Dictionary<string, string>();
        /// <summary>
        /// Keyed as "shader name|property" and filled by ShaderDefault.
        /// </summary>
        private static readonly Dictionary<string, float> shaderDefaults = new Dictionary<string, float>();

        /// <summary>Copy for editing or overwriting, so built-in/original specs never mutate.</summary>
        public MC_MatSpec Clone()
        {
            // The copy is shallow, but every field is a value type or an immutable string, so
            // edits to the copy never reach the original.
            return (MC_MatSpec)MemberwiseClone();
        }

        /// <summary>Overwrite every value with another spec, keeping this instance's slot.</summary>
        public void CopyFrom(MC_MatSpec o)
        {
            // Saved before the copy so a spec bound to a slot keeps its own label. A spec with no
            // label takes the other spec's.
            string keepSlot = slotName;
            color = o.color; glow = o.glow; shader = o.shader; metallic = o.metallic; smooth = o.smooth;
            tintTexture = o.tintTexture; teamStrength = o.teamStrength; hidden = o.hidden; rim = o.rim; rimWidth = o.rimWidth;
            outline = o.outline; outlineWidth = o.outlineWidth; anim = o.anim; animSpeed = o.animSpeed;
            pattern = o.pattern; patternScale = o.patternScale; color2 = o.color2;
            slotName = keepSlot ?? o.slotName;
        }

        /// <summary>
        /// True when anim is set or teamStrength is above 0.001, the same threshold Name uses for
        /// ts.
        /// </summary>
        public bool NeedsDriver { get { return anim != 0 || teamStrength > 0.001f; } }

        // editor name: CUSTOM_{ext where needed}[r/g/b/a]glow - a spec is recoverable from any material alone
        public string Name()
        {
            // Example: a red spec on Standard with glow 2 and every other value at its default
            // gives CUSTOM_{sh=1}[1/0/0/1]2, and an all-default spec gives CUSTOM_[1/1/1/1]0.
            StringBuilder sb = new StringBuilder(Prefix);
            StringBuilder ext = new StringBuilder();
            // Each extra is written only when it differs from the value Parse leaves in place.
            // Rim, outline, anim and pattern also write the values paired with them.
            if (shader != 0) Add(ext, "sh", shader.ToString(CultureInfo.InvariantCulture));
            if (metallic >= 0f) Add(ext, "mt", F(metallic));
            if (smooth >= 0f) Add(ext, "sm", F(smooth));
            if (tintTexture) Add(ext, "tt", "1");
            if (teamStrength > 0.001f) Add(ext, "ts", F(teamStrength));
            if (hidden) Add(ext, "hd", "1");
            if (rim.a > 0.001f) { Add(ext, "rc", Hex8(rim)); Add(ext, "rw", F(rimWidth)); }
            if (outlineWidth > 0.001f) { Add(ext, "oc", Hex8(outline)); Add(ext, "ow", F(outlineWidth)); }
            if (anim != 0) { Add(ext, "an", anim.ToString(CultureInfo.InvariantCulture)); Add(ext, "sp", F(animSpeed)); }
            if (pattern != 0) { Add(ext, "pt", pattern.ToString(CultureInfo.InvariantCulture)); Add(ext, "ps", F(patternScale)); Add(ext, "c2", Hex8(color2)); }
            // The block goes before '[' because Parse reads it only when '}' comes before '['.
            if (ext.Length > 0) sb.Append('{').Append(ext).Append('}');
            // channels capped at 5 chars and alpha and glow at 4
            sb.Append('[').Append(N(color.r, 5)).Append('/').Append(N(color.g, 5)).Append('/').Append(N(color.b, 5))
              .Append('/').Append(N(color.a, 4)).Append(']').Append(N(glow, 4));
            return sb.ToString();
        }

        /// <summary>
        /// Pairs are joined with ';' because ParseExt splits on it.
        /// </summary>
        private static void Add(StringBuilder sb, string key, string value)
        {
            if (sb.Length > 0) sb.Append(';');
            sb.Append(key).Append('=').Append(value);
        }

        private static string N(float f, int maxLength)
        {
            // Negatives become 0 and at most three decimals are kept, then the text is cut to
            // maxLength, e.g. 0.123 with a limit of 4 becomes "0.12".
            string s = Mathf.Max(0f, f).ToString("0.###", CultureInfo.InvariantCulture);
            return s.Length <= maxLength ? s : s.Substring(0, maxLength);
        }

        private static string F(float f)
        {
            // Same format as N but without clamping or cutting, so -1 and values above 1 keep
            // their sign and digits. Name calls it only after checking the value.
            return f.ToString("0.###", CultureInfo.InvariantCulture);
        }

        /// <summary>Color32 hex, 00-FF per channel (r,g,b,a).</summary>
        private static string Hex8(Color c)
        {
            // The implicit Color32 conversion turns each 0..1 channel into a byte, so 1 is written
            // as FF and 0 as 00.
            Color32 c32 = c;
            return c32.r.ToString("X2") + c32.g.ToString("X2") + c32.b.ToString("X2") + c32.a.ToString("X2");
        }

        private static Color FromHex8(string s, Color fallback)
        {
            // Accepts RRGGBBAA, or RRGGBB with alpha 255. Any other length returns the fallback,
            // and bad hex digits throw into ParseExt's per-key catch, which also keeps the old
            // value.
            if (s == null || (s.Length != 8 && s.Length != 6)) return fallback;
            byte r = byte.Parse(s.Substring(0, 2), NumberStyles.HexNumber, CultureInfo.InvariantCulture);
            byte g = byte.Parse(s.Substring(2, 2), NumberStyles.HexNumber, CultureInfo.InvariantCulture);
            byte b = byte.Parse(s.Substring(4, 2), NumberStyles.HexNumber, CultureInfo.InvariantCulture);
            byte a = s.Length == 8 ? byte.Parse(s.Substring(6, 2), NumberStyles.HexNumber, CultureInfo.InvariantCulture) : (byte)255;
            return new Color32(r, g, b, a);
        }

        private static float P(string s)
        {
            // Invariant culture matches F and N, so '.' is the decimal point whatever the system
            // locale. A failed read throws to the caller's catch.
            return float.Parse(s, CultureInfo.InvariantCulture);
        }

        public static MC_MatSpec Parse(string name)
        {
            // Never returns null. A name without a usable [...] part gives a default spec, and an
            // exception partway through keeps whatever was filled in before it.
            MC_MatSpec s = new MC_MatSpec();
            if (string.IsNullOrEmpty(name)) return s;
            try
            {
                int open = name.IndexOf('[');
                int close = name.LastIndexOf(']');
                if (open < 0 || close < open) return s;   // not ours
                int eo = name.IndexOf('{');
                int ec = name.IndexOf('}');
                // The extras are read before the color, so a bad color still leaves them set.
                if (eo >= 0 && ec > eo && ec < open) ParseExt(s, name.Substring(eo + 1, ec - eo - 1));
                // Missing channels default to 1, e.g. [0.5/0.2] reads as (0.5, 0.2, 1, 1). Unlike
                // the extras, channels are not clamped here.
                string[] ch = name.Substring(open + 1, close - open - 1).Split('/');
                float r = ch.Length > 0 ? P(ch[0]) : 1f;
                float g = ch.Length > 1 ? P(ch[1]) : 1f;
                float b = ch.Length > 2 ? P(ch[2]) : 1f;
                float a = ch.Length > 3 ? P(ch[3]) : 1f;
                s.color = new Color(r, g, b, a);
                // Everything after ']' is the glow. Empty text leaves 0, and negatives become 0.
                if (close + 1 < name.Length) s.glow = Mathf.Max(0f, P(name.Substring(close + 1)));
            }
            catch (Exception)
            {
            }
            return s;
        }

        private static void ParseExt(MC_MatSpec s, string ext)
        {
            // Unknown keys and pieces with no key before '=' are skipped. Each piece has its own
            // try, so one bad value does not drop the rest.
            string[] parts = ext.Split(';');
            foreach (string p in parts)
            {
                int eq = p.IndexOf('=');
                if (eq <= 0) continue;
                string key = p.Substring(0, eq);
                string val = p.Substring(eq + 1);
                try
                {
                    switch (key)
                    {
                        // The (int) cast truncates, so sh=2.9 reads as 2, and out-of-range indexes
                        // clamp into the name arrays.
                        case "sh": s.shader = Mathf.Clamp((int)P(val), 0, ShaderNames.Length - 1); break;
                        case "mt": s.metallic = Mathf.Clamp01(P(val)); break;
                        case "sm": s.smooth = Mathf.Clamp01(P(val)); break;
                        case "tt": s.tintTexture = val == "1"; break;
                        case "ts": s.teamStrength = Mathf.Clamp01(P(val)); break;
                        case "hd": s.hidden = val == "1"; break;
                        case "rc": s.rim = FromHex8(val, s.rim); break;
                        case "rw": s.rimWidth = Mathf.Clamp01(P(val)); break;
                        case "oc": s.outline = FromHex8(val, s.outline); break;
                        case "ow": s.outlineWidth = Mathf.Clamp(P(val), 0f, 2f); break;
                        case "an": s.anim = Mathf.Clamp((int)P(val), 0, AnimNames.Length - 1); break;
                        case "sp": s.animSpeed = Mathf.Clamp(P(val), 0.1f, 5f); break;
                        case "pt": s.pattern = Mathf.Clamp((int)P(val), 0, PatternNames.Length - 1); break;
                        case "ps": s.patternScale = Mathf.Clamp(P(val), 1f, 16f); break;
                        case "c2": s.color2 = FromHex8(val, s.color2); break;
                    }
                }
                catch (Exception)
                {
                }
            }
        }

        public static MC_MatSpec Of(Material m)
        {
            // Returns null for unregistered materials, which RowLabel then reads with Parse.
            if (m == null) return null;
            MC_MatSpec s;
            registry.TryGetValue(m, out s);
            return s;
        }

        public static void Register(Material m, MC_MatSpec s)
        {
            if (m == null) return;
            // The purge removes only keys that Unity's == reports as null (destroyed), so a map of
            // live materials keeps growing.
            if (registry.Count > 512)
            {
                // drop materials Unity has destroyed
                List<Material> dead = null;
                // Dead keys are collected first, because removing while enumerating Keys would
                // throw.
                foreach (Material k in registry.Keys)
                    if (k == null) (dead = dead ?? new List<Material>()).Add(k);
                if (dead != null) foreach (Material d in dead) registry.Remove(d);
            }
            registry[m] = s;
        }

        /// <summary>Turn a material name into a player-facing label.</summary>
        public static string Friendly(string raw)
        {
            // Example: "M_Hero_BodyArmor01 (Instance)" loses the suffix, then "M" is skipped and
            // "BodyArmor01" becomes "Body Armor", giving "Hero body armor".
            if (string.IsNullOrEmpty(raw)) return "Material";
            string cached;
            if (friendly.TryGetValue(raw, out cached)) return cached;
            string label = raw;
            try
            {
                string s = raw;
                int inst = s.IndexOf(" (Instance)", StringComparison.Ordinal);
                // The check is inst > 0, so a name that starts with the suffix is kept whole.
                if (inst > 0) s = s.Substring(0, inst);
                List<string> words = new List<string>();
                foreach (string piece in s.Split('_', ' ', '-'))
                {
                    // Trailing digits are stripped from each piece, so numbered copies share a
                    // label and all-digit pieces vanish.
                    string w = piece.TrimEnd('0', '1', '2', '3', '4', '5', '6', '7', '8', '9');
                    if (w.Length == 0) continue;
                    string wl = w.ToLowerInvariant();
                    if (wl == "m" || wl == "mat" || wl == "material" || wl == "mtl") continue;
                    words.Add(SplitCamel(w));
                }
                // When nothing is left, e.g. "Mat_01", the raw name becomes the only word and the
                // label is "Mat_01".
                if (words.Count == 0) words.Add(raw);
                // With three or more words the first is dropped, e.g. Unit_Knight_Arm_Left gives
                // "Knight (arm left)".
                if (words.Count >= 3) label = Capital(words[1]) + " (" + string.Join(" ", words.GetRange(2, words.Count - 2).ToArray()).ToLowerInvariant() + ")";
                else if (words.Count == 2) label = Capital(words[0]) + " " + words[1].ToLowerInvariant();
                else label = Capital(words[0]);
            }
            catch (Exception)
            {
                // Any failure falls back to the raw name, and that result is cached like any
                // other.
                label = raw;
            }
            // cache, bounded
            if (friendly.Count < 2048) friendly[raw] = label;
            return label;
        }

        private static string Capital(string s)
        {
            return s.Length > 0 ? char.ToUpperInvariant(s[0]) + s.Substring(1) : s;
        }

        private static string SplitCamel(string s)
        {
            StringBuilder sb = new StringBuilder();
            for (int i = 0; i < s.Length; i++)
            {
                // A space goes in only where a lowercase letter meets an uppercase one, so
                // "BodyArmor" becomes "Body Armor" while "HPBar" stays whole.
                if (i > 0 && char.IsUpper(s[i]) && char.IsLower(s[i - 1])) sb.Append(' ');
                sb.Append(s[i]);
            }
            return sb.ToString();
        }

        /// <summary>Short subtitle for the ring's material row: friendly slot name, plus detail on custom materials.</summary>
        public static string RowLabel(Material cur)
        {
            if (cur == null) return "Material";
            MC_MatSpec s = Of(cur);
            // A material with no registered spec and no prefix is treated as a game material and
            // gets only a friendly name. Otherwise the spec comes from the registry or, failing
            // that, from the name.
            if (s == null && !cur.name.Contains(Prefix)) return Friendly(cur.name);
            if (s == null) s = Parse(cur.name);
            // Parsed specs have no slotName, so their label comes from Friendly("Material"), which
            // returns "Material".
            string slot = Friendly(s.slotName ?? "Material");
            string detail = slot + " - custom";
            if (s.hidden) detail += ", hidden";
            // Example: teamStrength 0.5 on a parsed spec gives "Material - custom, team 50%".
            if (s.teamStrength > 0.001f) detail += ", team " + Mathf.RoundToInt(s.teamStrength * 100f) + "%";
            return detail;
        }

        /// <summary>
        /// Kept once found. While the lookup keeps failing, it is retried on every call.
        /// </summary>
        private static Shader standard;

        private static Shader Standard()
        {
            if (standard == null) standard = Shader.Find("Standard");
            // Falls back to the shader that MCPickerColor._instance.DefaultShader() returns.
            return standard ?? MCPickerColor._instance.DefaultShader();
        }

        public static Shader ShaderFor(int index)
        {
            // Indexes 3 and 4 both use Standard. Apply gets their looks from emission and the fade
            // blend mode, not from a separate shader.
            switch (index)
            {
                case 1: return Standard();
                case 2: return ToonShader() ?? MCPickerColor._instance.DefaultShader();
                case 3: return Standard();
                case 4: return Standard();
                default: return MCPickerColor._instance.DefaultShader();
            }
        }

        /// <summary>The bundled Toon shader. Null (never throws) so every caller can fall back cleanly.</summary>
        public static Shader ToonShader()
        {
            // Any exception becomes null, so ShaderFor can fall back to the default shader.
            try { return MC_FxMat.Bundled("UCPP/Toon"); }
            catch (Exception) { return null; }
        }

        private static bool IsToon(Material m)
        {
            return m.shader != null && m.shader.name == "UCPP/Toon";
        }

        // the shader's own default, read once from a fresh instance of the shader
        private static float ShaderDefault(Material m, string prop, float fallback)
        {
            // Cached per shader and property, so the probe material is built at most once per
            // pair. The fallback is cached too when the shader lacks the property.
            string key = m.shader.name + "|" + prop;
            float cached;
            if (shaderDefaults.TryGetValue(key, out cached)) return cached;
            Material fresh = new Material(m.shader);
            cached = fresh.HasProperty(prop) ? fresh.GetFloat(prop) : fallback;
            // The probe is queued for destruction as soon as its value has been read.
            UnityEngine.Object.Destroy(fresh);
            shaderDefaults[key] = cached;
            return cached;
        }

        public static bool HasSmoothness(Material m)
        {
            // Either property name counts. Apply writes _Glossiness when both exist.
            return m != null && (m.HasProperty("_Glossiness") || m.HasProperty("_Smoothness"));
        }

        public static bool HasMetallic(Material m)
        {
            return m != null && m.HasProperty("_Metallic");
        }

        /// <summary>Standard -> opaque: value-only flip of its existing blend properties
        /// (never touches its textures).</summary>
        public static void ToOpaqueMode(Material material)
        {
            material.SetOverrideTag("RenderType", "");
            material.SetFloat("_Mode", 0f);
            material.SetInt("_SrcBlend", (int)UnityEngine.Rendering.BlendMode.One);
            material.SetInt("_DstBlend", (int)UnityEngine.Rendering.BlendMode.Zero);
            material.SetInt("_ZWrite", 1);
            material.DisableKeyword("_ALPHATEST_ON");
            material.DisableKeyword("_ALPHABLEND_ON");
            material.DisableKeyword("_ALPHAPREMULTIPLY_ON");
            // -1 hands the render queue back to the shader's own value.
            material.renderQueue = -1;
        }

        /// <summary>Standard -> fade (alpha-blended): value-only flip, used for transparent
        /// looks; the opaque flip resets these back on Apply.</summary>
        public static void ToFadeMode(Material material)
        {
            material.SetOverrideTag("RenderType", "Transparent");
            material.SetFloat("_Mode", 2f);
            material.SetInt("_SrcBlend", (int)UnityEngine.Rendering.BlendMode.SrcAlpha);
            material.SetInt("_DstBlend", (int)UnityEngine.Rendering.BlendMode.OneMinusSrcAlpha);
            material.SetInt("_ZWrite", 0);
            material.DisableKeyword("_ALPHATEST_ON");
            material.EnableKeyword("_ALPHABLEND_ON");
            material.DisableKeyword("_ALPHAPREMULTIPLY_ON");
            // 3000 is Unity's Transparent queue, so faded slots draw after opaque geometry.
            material.renderQueue = 3000;
        }

        private static Texture MainTexture(Material m)
        {
            if (m == null || !m.HasProperty("_MainTex")) return null;
            return m.GetTexture("_MainTex");
        }

        public void Apply(Material mat, Material slotOriginal)
        {
            if (mat == null) return;
            Shader target = ShaderFor(shader);
            // A null target leaves the current shader in place.
            if (target != null && mat.shader != target) mat.shader = target;
            // Toon applies only when index 2 is chosen and the Toon shader really loaded. If
            // ShaderFor fell back, the normal path runs.
            bool toon = shader == 2 && IsToon(mat);
            bool heat = shader == 3;
            // hidden ignores alpha outright
            float alpha = hidden ? 0f : color.a;
            // Example: color.a 0.35 (the Glass preset) fades, while alpha 1 on shader 1 stays
            // opaque. Toon never fades.
            bool fade = !toon && (alpha < 0.999f || shader == 4 || hidden);
            // without alpha properties there is nothing to flip, so fall back to Standard
            if (fade && !mat.HasProperty("_SrcBlend") && Standard() != null) mat.shader = Standard();
            // Opaque is written on every non-fade Apply, which resets any earlier fade.
            if (fade) ToFadeMode(mat); else ToOpaqueMode(mat);
            if (toon)
            {
                ApplyToon(mat);
                // Returning here leaves the textures, emission and metallic values that an earlier
                // Standard Apply set.
                return;
            }
            bool pattern = this.pattern > 0;
            // pattern overrides the texture
            Texture tex = null;
            Vector2 scale = Vector2.one, offset = Vector2.zero;
            // A pattern wins over tintTexture. Tinting reuses the original slot's main texture
            // with its tiling and offset.
            if (pattern) { tex = MC_MatPattern.Get(this.pattern, color, color2); scale = new Vector2(patternScale, patternScale); }
            else if (tintTexture && slotOriginal != null) { tex = MainTexture(slotOriginal); if (tex != null) { scale = slotOriginal.mainTextureScale; offset = slotOriginal.mainTextureOffset; } }
            // heat always emits
            bool emit = !hidden && (glow > 0f || heat || anim == 1);
            // white stays white for pattern renders
            Color mainColor = pattern ? Color.white : color;
            // Heat path: black base color, main texture cleared, any pattern or tint texture moved
            // to the emission map, and highlights and reflections turned off.
            if (heat)
            {
                // black base: the look comes from emission alone
                mat.SetColor("_Color", new Color(0f, 0f, 0f, alpha));
                SetTex(mat, "_MainTex", null, Vector2.one, Vector2.zero);
                SetTex(mat, "_EmissionMap", tex, scale, offset);
                mat.EnableKeyword("_SPECULARHIGHLIGHTS_OFF");
                mat.EnableKeyword("_GLOSSYREFLECTIONS_OFF");
            }
            else
            {
                // Alpha is the hidden-aware value, so a hidden slot is fully transparent even when
                // color.a is 1.
                mat.SetColor("_Color", new Color(mainColor.r, mainColor.g, mainColor.b, alpha));
                SetTex(mat, "_MainTex", tex, scale, offset);
                // emission follows the pattern too, so glowing slots flow with their own texture
                SetTex(mat, "_EmissionMap", pattern ? tex : null, scale, offset);
                mat.DisableKeyword("_SPECULARHIGHLIGHTS_OFF");
                mat.DisableKeyword("_GLOSSYREFLECTIONS_OFF");
            }
            // Example: color (1, 0.5, 0) with glow 2 gives emission (3, 1.5, 0). With anim 1 and
            // glow 0, emission is switched on but set to black.
            if (emit)
            {
                // a glowing pattern keeps its texture colors instead of flooding with the base color
                Color emBase = pattern || (heat && tex != null) ? Color.white : color;
                Color em = glow > 0f || heat ? emBase * (1f + glow) : Color.black;
                // Alpha is reset to 1 because the multiply also scaled it.
                em.a = 1f;
                mat.EnableKeyword("_EMISSION");
                mat.globalIlluminationFlags = MaterialGlobalIlluminationFlags.RealtimeEmissive;
                mat.SetColor("_EmissionColor", em);
            }
            else
            {
                // Clearing the color, the flag and the keyword removes glow left over from an
                // earlier Apply.
                mat.SetColor("_EmissionColor", Color.black);
                mat.globalIlluminationFlags = MaterialGlobalIlluminationFlags.EmissiveIsBlack;
                mat.DisableKeyword("_EMISSION");
            }
            // Heat forces 0 for both values. Otherwise -1 writes the shader's own default, so a
            // value set earlier does not linger.
            if (HasMetallic(mat))
                mat.SetFloat("_Metallic", heat ? 0f : metallic < 0f ? ShaderDefault(mat, "_Metallic", 0f) : metallic);
            if (HasSmoothness(mat))
            {
                string prop = mat.HasProperty("_Glossiness") ? "_Glossiness" : "_Smoothness";
                mat.SetFloat(prop, heat ? 0f : smooth < 0f ? ShaderDefault(mat, prop, 0.5f) : smooth);
            }
        }

        private void ApplyToon(Material mat)
        {
            // Only color, rim and outline reach a Toon material. Alpha, glow, pattern, metallic
            // and smoothness are ignored.
            mat.SetColor("_Color", new Color(color.r, color.g, color.b, 1f));
            mat.SetColor("_RimColor", rim);
            // width slider -> rim power: 0 thin hard rim <-> 1 wide soft rim
            mat.SetFloat("_RimPower", Mathf.Lerp(12f, 1.5f, rimWidth));
            mat.SetColor("_OutlineColor", outline);
            mat.SetFloat("_OutlineWidth", outlineWidth);
        }

        private static void SetTex(Material mat, string prop, Texture tex, Vector2 scale, Vector2 offset)
        {
            // Properties the shader lacks are skipped, so callers pass names without checking
            // first.
            if (!mat.HasProperty(prop)) return;
            mat.SetTexture(prop, tex);
            mat.SetTextureScale(prop, scale);
            mat.SetTextureOffset(prop, offset);
        }

        /// <summary>Apply defaults for a preset so leftover advanced values can never spoil it.</summary>
        public void ApplyPreset(int index)
        {
            // Resets the values every preset shares before the switch sets its own. Anim, pattern,
            // tint, team and color2 keep their values, and an index outside 0..7 gets only these
            // shared defaults.
            shader = 0; metallic = 0f; smooth = 0.5f; glow = 0f; color.a = 1f; rim.a = 0f; outlineWidth = 0f; hidden = false;
            switch (index)
            {
                case 0: smooth = 0.05f; break;            // Matte
                case 1: smooth = 0.75f; break;            // Plastic
                case 2: metallic = 0.9f; smooth = 0.6f; break; // Metal
                case 3: metallic = 1f; smooth = 0.95f; color = new Color(0.9f, 0.92f, 0.95f, 1f); break; // Chrome
                case 4: metallic = 1f; smooth = 0.8f; color = new Color(1f, 0.77f, 0.28f, 1f); break;    // Gold
                case 5: shader = 4; color.a = 0.35f; smooth = 0.95f; break; // Glass
                case 6: glow = 3f; smooth = 0.3f; break;  // Emissive
                case 7: shader = 2; rim = new Color(1f, 1f, 1f, 0.35f); rimWidth = 0.5f; break; // Toon
            }
        }
    }
}
