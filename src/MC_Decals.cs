using System.Collections.Generic;
using HarmonyLib;
using UnityEngine;
using UnityEngine.Rendering;

namespace GarneNo
{
    /// <summary>
    /// Flat effects that sit under the feet. A flame footprint, a frost crack,
    /// a barrier of light pressed into the ground: a unit is known by what it
    /// leaves as much as by what it does.
    ///
    /// One cheap camera-facing decal is pooled per instance, and the most
    /// recent few are kept. Older ones fade and come back, so however long a
    /// match runs it never ends up with a thousand stray sprites on the floor.
    /// </summary>
    public static class MC_Decals
    {
        /// <summary>
        /// Ordered oldest first: Place appends and the cap removes from index 0. Entries can be
        /// destroyed or returned to the pool, so they are pruned before use.
        /// </summary>
        internal static readonly List<MC_Decal> live = new List<MC_Decal>();

        public static int Count => live.Count;

        /// <summary>Master switch: exhibition streams often leave them off.</summary>
        public static bool On => MC_CombatHooks.Decals == null || MC_CombatHooks.Decals.Value;

        /// <summary>At most this many alive at a time; nine summoners or a long arena re
        /// could otherwise pile hundreds of flames onto the floor and then scan all of
        /// them every tick. The newest replace the oldest.</summary>
        internal static int Limit => MC_CombatHooks.DecalLimit == null
            ? 60 : Mathf.Clamp(Mathf.RoundToInt(MC_CombatHooks.DecalLimit.Value), 5, 400);

        /// <summary>
        /// Place a decal on the floor under the given point. <paramref name="spin"/> is in
        /// degrees, or -1 for a random turn so repeats do not stamp the same shape twice.
        /// </summary>
        public static MC_Decal Place(Vector3 ground, string tex, Color colour, float size,
            float life, bool glows, float spin = -1f)
        {
            if (!On || string.IsNullOrEmpty(tex)) return null;
            // Drop entries already gone or returned to the pool (inactive), so they do not count
            // against the cap and live[0] below is never null.
            live.RemoveAll(d => d == null || !d.isActiveAndEnabled);
            // Limit is never below 5 and each pass removes one entry, so this loop always ends,
            // leaving room for exactly one more.
            while (live.Count >= Limit)
            {
                // Real-time fade, so an evicted decal still disappears while timeScale is 0.
                live[0].FadeNow(true);
                // The whole point is a hard cap; the one we are fading counts until it is
                // gone, so dropping it from our count regardless keeps the cap exact.
                live.RemoveAt(0);
            }

            // Hug the ground: a decal floating in the air is worse than none.
            Vector3 normal = Vector3.up;
            // GetMask gives 0 when no "Map" layer exists; then the raycast is skipped and the
            // decal lies flat at the given point.
            int map = LayerMask.GetMask("Map");
            // Cast from 1.5 above over 4 units, so floor from 1.5 above to 2.5 below the point is
            // found.
            if (map != 0 && Physics.Raycast(ground + Vector3.up * 1.5f, Vector3.down,
                out RaycastHit hit, 4f, map))
            { ground = hit.point; normal = hit.normal; }

            // Hide the sheet's own background. See MC_FxMat.Decal.
            GameObject go = MC_FxPool.Get("decal/" + tex + "/" + glows,
                () =>
                {
                    GameObject g = new GameObject("MC_Decal");
                    g.AddComponent<MeshFilter>().sharedMesh = MC_FxPlus.Quad;
                    MeshRenderer m = g.AddComponent<MeshRenderer>();
                    m.sharedMaterial = MC_FxMat.Get(glows ? MC_FxMat.Kind.Glow : MC_FxMat.Kind.Decal, tex);
                    m.shadowCastingMode = ShadowCastingMode.Off;
                    m.receiveShadows = false;
                    g.AddComponent<MC_Decal>();
                    return g;
                });
            // Lifted 0.03 along the normal so the quad does not flicker against the floor it lies
            // on.
            go.transform.position = ground + normal * 0.03f;
            // The quad's forward axis points into the ground; the extra roll turns it about the
            // surface normal.
            go.transform.rotation = Quaternion.LookRotation(-normal)
                * Quaternion.Euler(0f, 0f, spin >= 0f ? spin : Random.value * 360f);
            go.transform.localScale = Vector3.one * size;

            MC_Decal d = go.GetComponent<MC_Decal>();
            // Begin clears both fades, so a reused object does not inherit the last one's fade.
            d.Begin(colour, life);
            live.Add(d);
            return d;
        }

        /// <summary>
        /// Remove every decal now. Called at the start of each battle so marks from the
        /// last one do not carry over; the pool itself is kept for reuse.
        /// </summary>
        public static void ClearAll()
        {
            // Scaled-time fade here; the pool keeps the objects.
            foreach (MC_Decal d in live)
                if (d != null) d.FadeNow();
            live.Clear();
        }
    }

    /// <summary>
    /// A single ground decal. It appears during the first moment (so it reads as being
    /// painted rather than popping) and then fades and returns itself to the pool.
    /// </summary>
    public class MC_Decal : MonoBehaviour
    {
        internal MeshRenderer mr;
        internal MaterialPropertyBlock block;
        internal Color colour;
        internal float born;
        internal float life;
        internal float fadeFrom = -1f;          // scaled-time fade (battle effects)
        internal float realFadeFrom = -1f;      // unscaled-time fade (exhibition glyphs)
        private const float RealFadeSeconds = 0.35f;
        public float spinSpeed;

        public void Begin(Color c, float seconds)
        {
            // Set up once per pooled object; reuse keeps the renderer and block.
            if (mr == null) { mr = GetComponent<MeshRenderer>(); block = new MaterialPropertyBlock(); }
            colour = c;
            born = Time.time;
            life = seconds;
            fadeFrom = -1f;
            realFadeFrom = -1f;
            spinSpeed = 0f;
            Apply(0f);
        }

        public void FadeNow(bool realTime = false)
        {
            if (realTime)
            {
                // The exhibition toggles run at timeScale 0, so a battle's scaled clock
                // the callers are using would stop and their fades would never complete.
                // These fade in real seconds; a decal that boost and SkipAnimation leave
                // frozen mid-fade did exactly that and stayed on screen for good.
                if (realFadeFrom < 0f) realFadeFrom = Time.unscaledTime;
            }
            else if (fadeFrom < 0f) fadeFrom = Time.time;
        }

        internal void Apply(float alpha)
        {
            Color c = colour; c.a *= alpha;
            // The wash is summed, so it is kept dim; full colour comes from stacking layers.
            block.SetColor("_TintColor", new Color(c.r * 0.5f, c.g * 0.5f, c.b * 0.5f, c.a * 0.5f));
            mr.SetPropertyBlock(block);
        }

        internal void Update()
        {
            if (mr == null) return;
            float age = Time.time - born;
            // Quick in: it should appear, not be painted on slowly.
            float alpha = Mathf.Clamp01(age / 0.15f);
            // Once its life is over the scaled fade starts and takes 1.2 s. A life of 2 s means
            // gone 3.2 s after Begin, in game time.
            if (fadeFrom < 0f && age > life) fadeFrom = Time.time;
            if (fadeFrom >= 0f)
            {
                float k = (Time.time - fadeFrom) / 1.2f;
                // Returns at once so Apply never runs on an object already back in the pool.
                if (k >= 1f) { MC_FxPool.Return(gameObject); return; }
                alpha *= 1f - k;
            }
            // Both fades can run together; their factors multiply and whichever finishes first
            // returns the object.
            if (realFadeFrom >= 0f)
            {
                float k = (Time.unscaledTime - realFadeFrom) / RealFadeSeconds;
                if (k >= 1f) { MC_FxPool.Return(gameObject); return; }
                alpha *= 1f - k;
            }
            // spinSpeed is in degrees per second on the scaled clock.
            if (spinSpeed != 0f) transform.Rotate(0f, 0f, spinSpeed * Time.deltaTime, Space.Self);
            Apply(alpha);
        }
    }
}
