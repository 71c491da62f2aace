/*
 * Builds procedural rock meshes and materials, caches them, and spawns rock objects. Get and Mat
 * map any seed to one of eight meshes and one of five stone colours; each is built lazily and then
 * reused. Make combines a random mesh and material into a scaled, randomly rotated object, and can
 * add a glowing shell through Rim. Burst spawns a capped number of these rocks, gives each
 * MC_RockBit motion values, and registers them with MC_FxBudget.
 */
using System.Collections.Generic;
using UnityEngine;

namespace GarneNo
{
    /// <summary>Lumpy tumbling rocks: each rock is an icosahedron with its
    /// vertices noised in and squashed into a slab.</summary>
    public static class MC_Rocks
    {
        private static Mesh[] meshes;
        private static Material[] mats;

        public static Mesh Get(int seed)
        {
            if (meshes == null) meshes = new Mesh[8];
            // The sign is dropped, then wrapped to eight slots: seed -13 gives 13 % 8 = 5.
            int i = Mathf.Abs(seed) % meshes.Length;
            if (meshes[i] == null) meshes[i] = Build(i);
            return meshes[i];
        }

        private static readonly Color[] Stone = {
            new Color(0.42f,0.38f,0.34f), new Color(0.33f,0.3f,0.28f),
            new Color(0.5f,0.45f,0.38f), new Color(0.28f,0.26f,0.27f),
            new Color(0.46f,0.4f,0.32f) };

        public static Material Mat(int seed)
        {
            if (mats == null) mats = new Material[Stone.Length];
            // Five materials, one per Stone colour: seed 7 gives 7 % 5 = 2.
            int i = Mathf.Abs(seed) % mats.Length;
            if (mats[i] == null)
            {
                // Falls back to Diffuse when Standard is not found.
                Shader sh = Shader.Find("Standard") ?? Shader.Find("Diffuse");
                mats[i] = new Material(sh) { color = Stone[i] };
                mats[i].hideFlags = HideFlags.HideAndDontSave;
                if (mats[i].HasProperty("_Glossiness")) mats[i].SetFloat("_Glossiness", 0.08f);
            }
            return mats[i];
        }

        private static Mesh Build(int seed)
        {
            // The global Random state is saved here and restored before returning, so other random
            // sequences are left undisturbed. Each slot has a fixed seed of 9173 + 31 × index, so
            // a given mesh comes out the same every time it is built.
            var prev = UnityEngine.Random.state;
            UnityEngine.Random.InitState(9173 + seed * 31);
            // Golden ratio: the twelve vertices below are a regular icosahedron, and f lists its
            // twenty faces.
            float p = (1f + Mathf.Sqrt(5f)) * 0.5f;
            List<Vector3> v = new List<Vector3>
            {
                new Vector3(-1,p,0), new Vector3(1,p,0), new Vector3(-1,-p,0), new Vector3(1,-p,0),
                new Vector3(0,-1,p), new Vector3(0,1,p), new Vector3(0,-1,-p), new Vector3(0,1,-p),
                new Vector3(p,0,-1), new Vector3(p,0,1), new Vector3(-p,0,-1), new Vector3(-p,0,1)
            };
            int[] f = {
                0,11,5,0,5,1,0,1,7,0,7,10,0,10,11,1,5,9,5,11,4,11,10,2,10,7,6,7,1,8,
                3,9,4,3,4,2,3,2,6,3,6,8,3,8,9,4,9,5,2,4,11,6,2,10,8,6,7,9,8,1 };
            for (int i = 0; i < v.Count; i++) v[i] = v[i].normalized;
            // subdivide once so the noise does not leave long flat faces
            var mid = new Dictionary<long, int>();
            int Mid(int a, int b)
            {
                // Puts the smaller index in the high 32 bits, so both directions of an edge share
                // one midpoint, pushed out onto the unit sphere. After the loop there are 42
                // vertices and 80 triangles.
                long key = a < b ? ((long)a << 32) | (uint)b : ((long)b << 32) | (uint)a;
                int idx;
                if (!mid.TryGetValue(key, out idx)) { idx = v.Count; v.Add(((v[a] + v[b]) * 0.5f).normalized); mid[key] = idx; }
                return idx;
            }
            var tris = new List<int>();
            for (int i = 0; i < f.Length; i += 3)
            {
                int a = f[i], b = f[i + 1], c = f[i + 2];
                int ab = Mid(a, b), bc = Mid(b, c), ca = Mid(c, a);
                // Each face is split into four: three corner triangles and one middle triangle.
                tris.AddRange(new[] { a, ab, ca, b, bc, ab, c, ca, bc, ab, bc, ca });
            }
            // noise, squash into a slab, keep the underside roughly level
            Vector3 squash = new Vector3(UnityEngine.Random.Range(0.8f, 1.15f), UnityEngine.Random.Range(0.55f, 0.8f), UnityEngine.Random.Range(0.8f, 1.15f));
            for (int i = 0; i < v.Count; i++)
            {
                Vector3 q = v[i] * UnityEngine.Random.Range(0.78f, 1.12f);
                q = Vector3.Scale(q, squash);
                // Points below -0.32 are folded back at 15% depth: a y of -0.52 becomes -0.32 +
                // 0.2 × 0.15 = -0.29.
                if (q.y < -0.32f) q.y = -0.32f - (q.y + 0.32f) * 0.15f;
                v[i] = q;
            }
            // flat shaded: every triangle owns its vertices, so the lumps read as faces
            var verts = new Vector3[tris.Count];
            var idxs = new int[tris.Count];
            for (int i = 0; i < tris.Count; i++) { verts[i] = v[tris[i]] * 0.5f; idxs[i] = i; }
            var m = new Mesh();
            m.name = "MC_Rock" + seed;
            m.hideFlags = HideFlags.HideAndDontSave;
            m.vertices = verts;
            m.triangles = idxs;
            m.RecalculateNormals();
            m.RecalculateBounds();
            UnityEngine.Random.state = prev;
            return m;
        }

        public static GameObject Make(Vector3 at, float size, Color? rim = null)
        {
            // Drawn from the global Random, so the mesh and colour vary with the caller's random
            // sequence.
            var seed = UnityEngine.Random.Range(0, 1000);
            var go = new GameObject("MC_Rock");
            go.AddComponent<MeshFilter>().sharedMesh = MC_Rocks.Get(seed);
            go.AddComponent<MeshRenderer>().sharedMaterial = MC_Rocks.Mat(seed);
            go.transform.position = at;
            go.transform.rotation = UnityEngine.Random.rotation;
            go.transform.localScale = Vector3.one * size;
            if (rim.HasValue) MC_Rocks.Rim(go, rim.Value);
            return go;
        }

        /// <summary>A glow standing proud of a chunk of rock, one material per
        /// colour.</summary>
        private static readonly Dictionary<Color, Material> rims = new Dictionary<Color, Material>();
        /// <summary>
        /// Materials are cached by colour, and the whole cache is dropped once it holds more than
        /// 40 entries. The tint is half the colour at alpha 0.32. The shell reuses the rock's mesh
        /// at 1.18 scale and casts no shadow; the rock must carry a MeshFilter.
        /// </summary>
        public static void Rim(GameObject rock, Color colour)
        {
            Material mat;
            if (!rims.TryGetValue(colour, out mat) || mat == null)
            {
                mat = new Material(MC_FxPlus.Mat(Texture2D.whiteTexture, true));
                mat.hideFlags = HideFlags.HideAndDontSave;
                if (mat.HasProperty("_TintColor"))
                    mat.SetColor("_TintColor", new Color(colour.r * 0.5f, colour.g * 0.5f, colour.b * 0.5f, 0.32f));
                if (rims.Count > 40) rims.Clear();
                rims[colour] = mat;
            }
            var rim = new GameObject("MC_RockRim");
            rim.transform.SetParent(rock.transform, false);
            rim.transform.localScale = Vector3.one * 1.18f;
            rim.AddComponent<MeshFilter>().sharedMesh = rock.GetComponent<MeshFilter>().sharedMesh;
            var mr = rim.AddComponent<MeshRenderer>();
            mr.sharedMaterial = mat;
            mr.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
        }

        private static int burstFrame = -1;
        /// <summary>
        /// Upper limit on burst rocks across all Burst calls within one frame.
        /// </summary>
        private const int BurstPerFrame = 60;
        private static int burstMade;

        public static void Burst(Vector3 at, int count, float speed, float size)
        {
            // The count is scaled by two MC_CombatHooks factors, clamped to 2–24, trimmed by
            // MC_FxBudget.Particles, and then limited to what is left of the frame's 60. For
            // example, 10 requested with factors of 1 after 55 already made this frame yields 5.
            count = Mathf.Clamp(Mathf.RoundToInt(count * MC_CombatHooks.Particles * MC_CombatHooks.Quality), 2, 24);
            count = Mathf.Min(count, MC_FxBudget.Particles(count, at));
            // The first call in a new frame resets the counter.
            if (burstFrame != Time.frameCount) { burstFrame = Time.frameCount; burstMade = 0; }
            count = Mathf.Min(count, BurstPerFrame - burstMade);
            if (count <= 0) return;
            burstMade += count;
            // The ground height is sampled once at the burst point and shared by every piece.
            float ground = MC_PFx.Ground(at).y;
            for (int i = 0; i < count; i++)
            {
                var go = MC_Rocks.Make(at + UnityEngine.Random.insideUnitSphere * 0.3f, size * UnityEngine.Random.Range(0.5f, 1.3f));
                var b = go.AddComponent<MC_RockBit>();
                Vector3 d = UnityEngine.Random.insideUnitSphere;
                // Always upward: y is at least 0.4 before normalising.
                d.y = Mathf.Abs(d.y) + 0.4f;
                b.vel = d.normalized * speed * UnityEngine.Random.Range(0.5f, 1.1f);
                b.spin = UnityEngine.Random.insideUnitSphere * 400f;
                b.ground = ground;
                b.life = UnityEngine.Random.Range(1.6f, 2.6f);
                MC_FxBudget.Track(go);
            }
        }
    }
}
