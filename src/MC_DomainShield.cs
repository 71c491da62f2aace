using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering;

namespace GarneNo
{
    /// <summary>
    /// A built barrier rather than the bundle's shield mesh.
    ///
    /// MC_Shield stretches the mesh's own fresnel shell and uses it for bubbles, spheres
    /// and cages, which are silhouettes you slightly see through. A domain is the
    /// opposite brief: it is a triumph of one unit over another, so it has to read as
    /// finished.
    /// </summary>
    public class MC_DomainShield : MonoBehaviour
    {
        /// <summary>
        /// Removed only in OnDestroy; a shattered dome is only deactivated, so it stays listed.
        /// </summary>
        internal static readonly List<MC_DomainShield> live = new List<MC_DomainShield>();
        internal Material mat;
        internal float crack;
        internal float shown;
        internal float shatterAt = -1f;

        /// <summary>Attach a dome centred on <paramref name="root"/> and stretched to cover
        /// the arena.</summary>
        public static void Add(Transform root, float radius, Color inside)
        {
            // Without the bundle there is no shield shader, so no dome is built.
            if (!MC_FxMat.HasBundle || root == null) return;
            try
            {
                GameObject go = new GameObject("MC_DomainBarrier");
                // Local placement, so the dome sits on the root's origin and moves with it.
                go.transform.SetParent(root, false);
                // Slightly wider than the radius and flattened, so the dome sits lower than it is wide.
                go.transform.localScale = new Vector3(radius * 1.02f, radius * 0.82f, radius * 1.02f);
                go.AddComponent<MeshFilter>().sharedMesh = MC_FxPlus.Dome;

                MeshRenderer r = go.AddComponent<MeshRenderer>();
                r.shadowCastingMode = ShadowCastingMode.Off;   // a see-through shell casts no shadow
                // Edge is the inside colour ×4, then pushed toward white by 0.35.
                Color edge = MC_FxMat.WhiteHot(new Color(inside.r * 4f, inside.g * 4f, inside.b * 4f, 1f), 0.35f);
                var d = go.AddComponent<MC_DomainShield>();
                // A caster's own light is white, and on white the usual light/dark split
                // is invisible, so its barrier gets its own palette: luminance carries the
                // same two-layer reading without leaning on hue.
                bool mono = inside.grayscale < 0.15f;
                // The mono branch keeps the inside colour at alpha 0.45; otherwise the fill is the
                // edge colour at alpha 0.12.
                Color fill = mono ? new Color(inside.r, inside.g, inside.b, 0.45f)
                                  : new Color(edge.r, edge.g, edge.b, 0.12f);
                d.mat = MC_FxMat.Shield(fill, MC_FxMat.Hdr(edge, mono ? 0.9f : 1.6f));
                r.sharedMaterial = d.mat;
                live.Add(d);
            }
            catch (System.Exception e) { MC_Debug.Caught("domain barrier", e); }
        }

        /// <summary>The domain under the given spot, for effects that fall on it.</summary>
        internal static MC_DomainShield Near(Vector3 ground)
        {
            MC_DomainShield best = null;
            // Only domains within 4 units count and the nearest wins; the result is null when none
            // is that close.
            float bd = 4f;
            foreach (MC_DomainShield d in live)
            {
                if (d == null) continue;
                float dist = Vector3.Distance(d.transform.position, ground);
                if (dist < bd) { bd = dist; best = d; }
            }
            return best;
        }

        /// <summary>Raise the crack on any domain standing near the blast that just landed.</summary>
        public static void Crack(Vector3 ground, float amount)
        {
            MC_DomainShield d = Near(ground);
            // Max keeps a smaller later hit from lowering the crack; the value stays in 0..1.
            if (d != null) d.crack = Mathf.Clamp01(Mathf.Max(d.crack, amount));
        }

        /// <summary>The owner is down: let the barrier break up rather than persist over a corpse.</summary>
        public static void Shatter(Vector3 ground)
        {
            MC_DomainShield d = Near(ground);
            // The shatterAt guard keeps repeated calls from restarting the break-up.
            if (d != null && d.shatterAt < 0f) { d.crack = 1f; d.shatterAt = Time.time; }
        }

        internal void Update()
        {
            if (mat == null) return;
            // The shown crack moves 2 per second, so going from 0 to 1 takes 0.5 s.
            shown = Mathf.MoveTowards(shown, crack, Time.deltaTime * 2f);
            mat.SetFloat("_Crack", shown);
            if (shatterAt >= 0f)
            {
                // Lerp clamps k, so alpha holds at 0 once 0.5 s have passed.
                float k = (Time.time - shatterAt) / 0.5f;
                Color c = mat.GetColor("_Color"); c.a = Mathf.Lerp(0.12f, 0f, k);
                mat.SetColor("_Color", c);
                // Grows about 60% per second, compounded each frame.
                transform.localScale *= 1f + Time.deltaTime * 0.6f;
                // Hidden rather than destroyed: the dome mesh is shared and must not be
                // taken down with the object.
                if (k >= 1f) gameObject.SetActive(false);
            }
        }

        internal void OnDestroy()
        {
            live.Remove(this);
            // The material is created per dome, so it is destroyed with it; the shared mesh is
            // left alone.
            if (mat != null) Destroy(mat);
        }
    }
}
