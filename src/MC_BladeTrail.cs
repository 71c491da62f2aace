using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace GarneNo
{
    /// <summary>
    /// Sweep blur behind a blade: the recent positions of the hand-side point and the blade edge are
    /// kept for the attached <see cref="TrailRenderer"/>'s lifetime and drawn as a two-sided triangle
    /// strip that fades from edge to tail, using the trail's material and colour gradient.
    /// A stationary blade leaves no blur. World-space mesh, rebuilt in LateUpdate.
    /// </summary>
    public class MC_BladeTrail : MonoBehaviour
    {
        public float bladeStart = 0.3f;
        public float opacity = 0.65f;

        TrailRenderer trail;
        GameObject meshObject;
        Mesh mesh;
        MeshRenderer meshRenderer;
        readonly List<Sample> samples = new List<Sample>();
        readonly List<Vector3> verts = new List<Vector3>();
        readonly List<Color> cols = new List<Color>();
        readonly List<int> tris = new List<int>();
        readonly List<Vector2> uvs = new List<Vector2>();

        struct Sample { public Vector3 a, b; public float time; }

        void OnEnable() { samples.Clear(); }

        void Start()
        {
            trail = GetComponent<TrailRenderer>();
        }

        void LateUpdate()
        {
            if (trail == null || transform.parent == null) return;
            // The 0.02 s floor keeps Build from dividing by zero when the trail's time is 0.
            float life = Mathf.Max(0.02f, trail.time);
            float now = Time.time;
            // edge and hand, in world space, from the current moment
            Vector3 edge = transform.position;
            // The hand point lies on the line from the parent's origin to the blade. For example,
            // localPosition (0,1,0) with bladeStart 0.3 gives parent-local (0,0.3,0).
            Vector3 hand = transform.parent.TransformPoint(transform.localPosition * Mathf.Clamp01(bladeStart));
            // Samples are kept oldest first, so expired ones are always at the front.
            while (samples.Count > 0 && now - samples[0].time > life)
                samples.RemoveAt(0);
            // 0.0009 is 0.03 squared: the edge must move more than 0.03 units to add a sample.
            // Otherwise the last sample keeps its timestamp, so a still blade's samples age out
            // and leave no blur.
            if (samples.Count == 0 || (samples[samples.Count - 1].b - edge).sqrMagnitude > 0.0009f)
                samples.Add(new Sample { a = hand, b = edge, time = now });
            else
            {
                // Sample is a struct, so the modified copy has to be written back into the list.
                var last = samples[samples.Count - 1];   // still: no new sample
                last.a = hand; last.b = edge;
                samples[samples.Count - 1] = last;
            }
            // At least two samples are needed to form one quad of the strip.
            if (samples.Count < 2 || !trail.enabled)
            {
                if (meshRenderer != null) meshRenderer.enabled = false;
                return;
            }
            Build(now, life);
        }

        void Build(float now, float life)
        {
            if (meshObject == null)
            {
                meshObject = new GameObject("MC_BladeTrailMesh");
                // The mesh object has no parent and an identity transform, because the vertices
                // are already in world space.
                meshObject.hideFlags = HideFlags.DontSave;
                mesh = new Mesh();
                mesh.name = "MC_BladeTrail";
                mesh.MarkDynamic();
                meshObject.AddComponent<MeshFilter>().sharedMesh = mesh;
                meshRenderer = meshObject.AddComponent<MeshRenderer>();
                meshRenderer.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
                meshRenderer.receiveShadows = false;
            }
            meshObject.layer = gameObject.layer;   // the game's world scenes draw selected layers only
            meshRenderer.sharedMaterial = trail.sharedMaterial;
            meshRenderer.enabled = true;
            verts.Clear(); cols.Clear(); tris.Clear(); uvs.Clear();
            var grad = trail.colorGradient;
            // Because the newest sample comes first, vertex pair 0 is the fresh edge and t grows
            // along the strip.
            for (int i = samples.Count - 1; i >= 0; i--)   // newest sample first
            {
                var s = samples[i];
                float t = Mathf.Clamp01((now - s.time) / life);     // 0 fresh edge, 1 old tail
                var col = grad.Evaluate(t);
                // Alpha fades linearly with age. With the default opacity 0.65 at t = 0.5, the
                // gradient's alpha is multiplied by 0.325; the hand side gets a further 0.35×.
                col.a *= opacity * (1f - t);
                var tail = col;
                tail.a *= 0.35f;                                    // hand side is fainter
                verts.Add(s.a);
                verts.Add(s.b);
                cols.Add(tail);
                cols.Add(col);
                uvs.Add(new Vector2(t, 0f));
                uvs.Add(new Vector2(t, 1f));
            }
            // Each pair of consecutive samples (vertices i to i+3) forms one quad, emitted in both
            // windings so it shows from either side.
            for (int i = 0; i + 3 < verts.Count; i += 2)
            {
                tris.Add(i); tris.Add(i + 1); tris.Add(i + 2);
                tris.Add(i + 1); tris.Add(i + 3); tris.Add(i + 2);
                tris.Add(i); tris.Add(i + 2); tris.Add(i + 1);          // back face (two-sided sweep)
                tris.Add(i + 1); tris.Add(i + 2); tris.Add(i + 3);
            }
            // Clearing first keeps old triangle indices from pointing past a shorter vertex list.
            mesh.Clear();
            mesh.SetVertices(verts);
            mesh.SetColors(cols);
            mesh.SetUVs(0, uvs);
            mesh.SetTriangles(tris, 0);
            mesh.RecalculateBounds();
        }

        void OnDisable()
        {
            samples.Clear();
            if (meshRenderer != null) meshRenderer.enabled = false;
        }

        void OnDestroy()
        {
            // The mesh object is not a child of this one and the mesh was created with new Mesh(),
            // so neither is destroyed with this component.
            if (meshObject != null) Object.Destroy(meshObject);
            if (mesh != null) Object.Destroy(mesh);
        }
    }
}
