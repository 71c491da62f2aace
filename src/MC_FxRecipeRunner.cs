/*
 * Plays short-lived streak and light effects from two fixed-size pools held by a single runner
 * object that survives scene loads, and ticks the recipe system once per frame. Lines and Light
 * call Ensure, claim an idle slot (building its renderer or light on first use), set its start
 * state and mark it busy. Update then animates every busy slot from Time.time and releases it when
 * its life runs out. When a pool is full, further requests are dropped rather than queued.
 */
using System;
using UnityEngine;

namespace GarneNo
{
    /// <summary>
    /// Cheap realtime effects for the recipe system. Two transient pools, nothing
    /// per-frame allocated: a LineRenderer pool for streaks and a point Light pool.
    /// Also ticks the effect recipe system once per frame.
    /// </summary>
    public
class MC_FxRecipeRunner : MonoBehaviour
    {
        /// <summary>
        /// These sizes cap how many streaks and lights can run at once.
        /// </summary>
        public const int LinePool = 32;
        public const int LightPool = 3;

        private class LineItem
        {
            public LineRenderer lr;
            public Vector3 from;
            public Vector3 dir;
            public float length;
            public float start;
            public float life;
            public float width;
            public Color colour;
            /// <summary>
            /// Set when a slot is claimed and cleared by Update on release; Free and Light hand out
            /// only slots where it is false.
            /// </summary>
            public bool busy;
        }

        private class LightItem
        {
            public Light light;
            public float start;
            public float life;
            public float intensity;
            public bool busy;
        }

        private readonly LineItem[] lines = new LineItem[LinePool];
        private readonly LightItem[] lights = new LightItem[LightPool];

        /// <summary>
        /// Created by Ensure; the static entry points call Ensure first, so they can dereference it
        /// afterwards.
        /// </summary>
        private static MC_FxRecipeRunner instance;
        private static Material lineMat;     // shared, NEVER destroyed
        /// <summary>
        /// Counts of busy slots, raised on each claim and lowered on each release, so Update can
        /// skip a pool with nothing running.
        /// </summary>
        private int busyLines;
        private int busyLights;

        internal static void Ensure()
        {
            // Unity's null check is also true for a destroyed runner, so a fresh one is built in
            // that case.
            if (instance != null) return;
            var go = new GameObject("MC_FxRecipeRunner");
            DontDestroyOnLoad(go);
            instance = go.AddComponent<MC_FxRecipeRunner>();
        }

        /// <summary>A burst of pooled LineRenderer streaks fanning out from a point
        /// around the given direction.</summary>
        internal static void Lines(Vector3 at, Vector3 dir, Color colour,
                                   int count, float length, float width, float life)
        {
            Ensure();
            // When MC_Photo.Safe is false, a burst is capped at three streaks.
            if (!MC_Photo.Safe) count = Mathf.Min(count, 3);
            // a basis perpendicular to the incoming direction: the wedge fans out around it
            Vector3 u = Vector3.Cross(dir, Vector3.up);
            // A direction close to vertical gives a near-zero cross product with up. For example,
            // dir (0,1,0) gives (0,0,0), so a fixed axis is used instead.
            if (u.sqrMagnitude < 0.01f) u = Vector3.right;
            u.Normalize();
            Vector3 v = Vector3.Cross(u, dir).normalized;
            for (int i = 0; i < count; i++)
            {
                var item = instance.Free();
                // The pool is exhausted, so the remaining streaks of this burst are dropped.
                if (item == null) return;
                // Evenly spaced angles, each jittered by up to 0.3 of a slot. With count 4, i = 1
                // lands between 0.35π and 0.65π radians.
                float t = (i + UnityEngine.Random.Range(-0.3f, 0.3f)) / count * Mathf.PI * 2f;
                // The u/v terms place each streak around dir, and the random dir term tilts it
                // slightly forward or back.
                Vector3 d = (u * Mathf.Cos(t) + v * Mathf.Sin(t)
                           + dir * UnityEngine.Random.Range(-0.25f, 0.25f)).normalized;
                item.from = at + d * 0.12f;          // start slightly off the point
                item.dir = d;
                item.length = length * UnityEngine.Random.Range(0.6f, 1.2f);
                item.width = width;
                item.colour = colour;
                item.start = Time.time;
                item.life = life;
                item.busy = true;
                instance.busyLines++;
                item.lr.enabled = true;
                item.lr.startColor = colour;
                // End alpha is zero, so each streak fades out toward its tip.
                item.lr.endColor = new Color(colour.r, colour.g, colour.b, 0f);
                item.lr.widthMultiplier = width;
                // Both ends start at the same point, so nothing is drawn until Update stretches
                // the streak.
                item.lr.SetPosition(0, item.from);
                item.lr.SetPosition(1, item.from);
            }
        }

        /// <summary>One pooled point Light at a point, decaying to black over life.</summary>
        internal static void Light(Vector3 at, Color colour, float range, float intensity, float life)
        {
            Ensure();
            // When MC_Photo.Safe is false, intensity is capped at 1.2.
            if (!MC_Photo.Safe) intensity = Mathf.Min(intensity, 1.2f);
            LightItem item = null;
            // Lights are built lazily in slot order, and the scan stops at the first idle slot, so
            // later slots are not created until needed.
            for (int i = 0; i < instance.lights.Length; i++)
            {
                var lt = instance.lights[i];
                if (lt == null)
                {
                    var go = new GameObject("MC_RecipeLight");
                    go.transform.SetParent(instance.transform, false);
                    var l = go.AddComponent<Light>();
                    l.type = LightType.Point;
                    l.shadows = LightShadows.None;
                    l.enabled = false;
                    lt = instance.lights[i] = new LightItem { light = l };
                }
                if (!lt.busy) { item = lt; break; }
            }
            // All light slots are busy, so the request is dropped.
            if (item == null) return;
            item.busy = true;
            instance.busyLights++;
            item.start = Time.time;
            item.life = life;
            item.intensity = intensity;
            item.light.transform.position = at;
            item.light.color = colour;
            item.light.range = range;
            item.light.intensity = intensity;
            item.light.enabled = true;
        }

        /// <summary>
        /// Builds line slots on demand in the same first-idle order. It returns null when every
        /// slot is busy.
        /// </summary>
        private LineItem Free()
        {
            for (int i = 0; i < lines.Length; i++)
            {
                var item = lines[i];
                if (item == null)
                {
                    // The shared material is created when the first line slot is built.
                    if (lineMat == null) lineMat = MC_FxPlus.Mat(MC_ProcTex.Spark, true);
                    var go = new GameObject("MC_ClashLine");
                    go.transform.SetParent(transform, false);
                    var lr = go.AddComponent<LineRenderer>();
                    lr.sharedMaterial = lineMat;
                    lr.positionCount = 2;
                    lr.useWorldSpace = true;
                    lr.numCapVertices = 0;
                    lr.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
                    lr.receiveShadows = false;
                    lr.enabled = false;
                    item = lines[i] = new LineItem { lr = lr };
                }
                // A slot whose renderer has been destroyed is never reused or rebuilt.
                if (!item.busy && item.lr != null) return item;
            }
            return null;
        }

        // ---- ticking ------------------------------------------------------

        private void Update()
        {
            // The catch keeps a failing recipe tick from stopping the pool animation below.
            try { MC_FxRecipe.Tick(); }
            catch (Exception ex) { MC_Debug.Caught("effect recipe tick", ex); }
            float now = Time.time;
            if (busyLines > 0)
            {
                for (int i = 0; i < lines.Length; i++)
                {
                    var item = lines[i];
                    if (item == null || !item.busy) continue;
                    // The 0.01 floor guards against a zero life; such an effect ends within a
                    // hundredth of a second.
                    float t = (now - item.start) / Mathf.Max(0.01f, item.life);
                    // A slot is also released if its renderer was destroyed, so the busy count
                    // stays matched.
                    if (t >= 1f || item.lr == null)
                    {
                        item.busy = false;
                        busyLines--;
                        if (item.lr != null) item.lr.enabled = false;
                        continue;
                    }
                    // ease-out expansion, fading trailing edge, thinning wedge
                    float e = 1f - (1f - t) * (1f - t);
                    // The tail holds at the start until t = 0.35, then catches up with the head at
                    // t = 1. At t = 0.675 it sits halfway.
                    float fade = Mathf.Clamp01((t - 0.35f) / 0.65f);
                    item.lr.SetPosition(0, item.from + item.dir * item.length * fade);
                    item.lr.SetPosition(1, item.from + item.dir * item.length * e);
                    // Width shrinks linearly to 30% of the starting width by the end of life.
                    item.lr.widthMultiplier = item.width * (1f - t * 0.7f);
                }
            }
            if (busyLights > 0)
            {
                for (int i = 0; i < lights.Length; i++)
                {
                    var lt = lights[i];
                    if (lt == null || !lt.busy) continue;
                    float t = (now - lt.start) / Mathf.Max(0.01f, lt.life);
                    if (t >= 1f || lt.light == null)
                    {
                        lt.busy = false;
                        busyLights--;
                        if (lt.light != null) lt.light.enabled = false;
                        continue;
                    }
                    // Quadratic falloff: at t = 0.5 the light is at 25% of its starting intensity.
                    lt.light.intensity = lt.intensity * (1f - t) * (1f - t);
                }
            }
        }
    }
}
