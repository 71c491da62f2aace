using UnityEngine;
using UnityEngine.Rendering;

namespace GarneNo
{
    /// <summary>
    /// A single-frame crescent of coloured light.
    ///
    /// Two layers, not one: the bright core is the swing itself, and a wider soft
    /// band behind it is what gives the brightness somewhere to spill, because
    /// brightness on its own does not glow on this renderer. Both are drawn with
    /// the "add" shader, which lights the world and blows out in HDR.
    /// </summary>
    public class MC_SlashMesh : MonoBehaviour
    {
        internal Mesh mesh;
        internal Vector3[] verts;
        internal Color[] cols;
        internal int n;
        internal float age;
        internal float life;
        internal Color colour;

        /// <summary>A crescent swung around <paramref name="normal"/>, starting at <paramref name="forward"/>.</summary>
        public static void Spawn(Vector3 centre, Vector3 forward, Vector3 normal, float radius,
            float degrees, Color colour, float life, float thickness)
        {
            // One budget check covers both layers.
            if (!MC_FxBudget.Allow()) return;
            foreach (bool glow in new[] { true, false })
            {
                GameObject go = new GameObject(glow ? "MC_SlashGlow" : "MC_SlashCore");
                MC_Hooks.TagFx?.Invoke(go);
                MC_FxBudget.Track(go);
                MC_SlashMesh s = go.AddComponent<MC_SlashMesh>();
                // The glow band is 2.4 times wider at alpha 0.55; the core is the colour pushed
                // 0.7 toward white.
                s.Build(centre, forward.normalized, normal.normalized, radius, degrees,
                    glow ? thickness * 2.4f : thickness,
                    glow ? new Color(colour.r, colour.g, colour.b, 0.55f)
                         : MC_FxMat.WhiteHot(colour, 0.7f),
                    life);

                MeshRenderer r = go.AddComponent<MeshRenderer>();
                r.sharedMaterial = MC_FxMat.Get(MC_FxMat.Kind.Glow, glow ? "glow" : "spark");
                r.shadowCastingMode = ShadowCastingMode.Off;
                r.receiveShadows = false;
            }
            // A broad slash is a mass of air and dust as much as light.
            if (radius * thickness > 0.5f)
                MC_Waves.Haze(centre + forward * radius, radius, life + 0.2f);
        }

        internal void Build(Vector3 centre, Vector3 forward, Vector3 normal, float radius,
            float degrees, float thickness, Color c, float seconds)
        {
            // 28 segments: 58 vertices and 168 triangle indices.
            n = 28;
            colour = c;
            // Floor of 0.1 s so the fade maths in Update always has a span.
            life = Mathf.Max(0.1f, seconds);
            verts = new Vector3[(n + 1) * 2];
            cols = new Color[verts.Length];
            Vector2[] uv = new Vector2[verts.Length];
            int[] tris = new int[n * 6];

            for (int i = 0; i <= n; i++)
            {
                float f = i / (float)n;
                // Direction around the swing
                Vector3 dir = Quaternion.AngleAxis(Mathf.Lerp(-degrees * 0.5f, degrees * 0.5f, f), normal) * forward;
                // Thickest in the middle, tapering to points at both ends
                float w = thickness * Mathf.Pow(Mathf.Sin(f * Mathf.PI), 0.7f) * 0.5f;
                verts[i * 2] = centre + dir * (radius - w);
                verts[i * 2 + 1] = centre + dir * (radius + w);
                uv[i * 2] = new Vector2(f, 0f);
                uv[i * 2 + 1] = new Vector2(f, 1f);
                if (i < n)
                {
                    int k = i * 6;
                    // Two triangles per segment join this inner/outer pair to the next one.
                    tris[k] = i * 2; tris[k + 1] = i * 2 + 1; tris[k + 2] = i * 2 + 2;
                    tris[k + 3] = i * 2 + 1; tris[k + 4] = i * 2 + 3; tris[k + 5] = i * 2 + 2;
                }
            }
            // Colours start all zero, so nothing shows until the first Update.
            mesh = new Mesh { vertices = verts, uv = uv, triangles = tris, colors = cols };
            mesh.RecalculateBounds();
            gameObject.AddComponent<MeshFilter>().sharedMesh = mesh;
        }

        internal void Update()
        {
            age += Time.deltaTime;
            // Quick in, swept out: it should look like it was drawn, then leave
            float appear = Mathf.Clamp01(age / 0.07f);
            // Fade runs from 1 at 0.07 s to 0 at life; the 0.05 floor keeps the divisor positive.
            float fade = Mathf.Clamp01(1f - (age - 0.07f) / Mathf.Max(0.05f, life - 0.07f));
            if (age >= life) { Destroy(gameObject); return; }

            for (int i = 0; i <= n; i++)
            {
                float f = i / (float)n;
                // The tip reveals slightly behind, so the slash appears to be swept out
                float k = f <= appear ? 1f : 0f;
                Color c = colour;
                // Alpha rises along the arc from 0.6 at the start to 1 at the end.
                c.a *= k * fade * Mathf.Lerp(0.6f, 1f, f);
                cols[i * 2] = c; cols[i * 2 + 1] = c;
            }
            mesh.colors = cols;
        }

        internal void OnDestroy()
        { if (mesh != null) Destroy(mesh); }
    }
}
