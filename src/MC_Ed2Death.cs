/*
 * Plays three death effects for a killed unit: fade, dissolve and explode. Play picks the effect
 * from the look number and returns it as a coroutine that the caller must run. Every effect ends
 * with the unit's renderers hidden or disabled, and each one adds particle bursts or flashes
 * through MC_Vfx.
 */
using System;
using System.Collections.Generic;
using Landfall.TABS;
using GarneNo.Database;
using UnityEngine;

namespace GarneNo
{
    /// <summary>The killed-unit looks, numbered as MC_UnitLooks.DeathLooks; MC_Ed2Death plays 7 to 9.</summary>
    public static class MC_DeathFx
    {
        /// <summary>
        /// The enum values are the look numbers that Play casts from its int argument.
        /// </summary>
        public enum Look { Fade = 7, Dissolve = 8, Explode = 9 }
    }

    /// <summary>
    /// Edge-2 killed-unit looks. Each look hides the unit's renderers and
    /// plays its own effect in their place.
    /// </summary>
    public static class MC_Ed2Death
    {
        /// <summary>Death compositions: Fade / Dissolve / Explode family.</summary>
        public static System.Collections.IEnumerator Play(DataHandler d, int look, Color col,
            List<Renderer> rs, Vector3 centre, Vector3 ground)
        {
            switch ((MC_DeathFx.Look)look)
            {
                case MC_DeathFx.Look.Fade: return Fade(d, col, rs, centre);
                case MC_DeathFx.Look.Dissolve: return Dissolve(d, col, rs, centre);
                // Any look other than 7 or 8 falls through to Explode.
                default: return Explode(d, col, rs, centre, ground);
            }
        }

        private static System.Collections.IEnumerator Fade(DataHandler d, Color col, List<Renderer> rs, Vector3 centre)
        {
            var mats = new List<Material>();
            var baseColours = new List<Color>();
            foreach (var r in rs)
            {
                if (r == null) continue;
                // Renderer.materials returns per-renderer instances, so switching them to fade
                // mode does not change shared materials.
                foreach (var m in r.materials)
                {
                    if (m == null || !m.HasProperty("_Color")) continue;
                    MC_MatSpec.ToFadeMode(m);
                    // mats and baseColours are filled together, so index i refers to the same
                    // material in both lists.
                    mats.Add(m); baseColours.Add(m.GetColor("_Color"));
                }
            }
            const float fadeDur = 1.6f;
            for (float t = 0; t < fadeDur; t += Time.deltaTime)
            {
                // Alpha falls linearly from 1 over 1.6 seconds. For example, at t = 0.4 the alpha
                // is 0.75.
                var a = 1f - (t / fadeDur);
                for (int i = 0; i < mats.Count; i++)
                {
                    if (mats[i] == null) continue;
                    var bc = baseColours[i]; bc.a = a; mats[i].SetColor("_Color", bc);
                }
                yield return null;
            }
            // The loop exits before alpha reaches 0 exactly, so the renderers are then hidden
            // outright.
            MC_UnitLooks.Hide(rs);
            MC_Vfx.Burst(centre, new Color(col.r, col.g, col.b), 10, 1.2f, 0.18f, 1.2f, -0.3f, 0.5f);
        }

        private static System.Collections.IEnumerator Dissolve(DataHandler d, Color col, List<Renderer> rs, Vector3 centre)
        {
            var order = new List<Renderer>();
            foreach (var r in rs) if (r != null) order.Add(r);
            // A Fisher–Yates shuffle gives a random order in which parts vanish.
            for (int i = order.Count - 1; i > 0; i--) // shuffle
            {
                var j = UnityEngine.Random.Range(0, i + 1);
                var tmp = order[i]; order[i] = order[j]; order[j] = tmp;
            }
            MC_UnitLooks.Tint(rs, Color.Lerp(Color.white, col, 0.6f));
            MC_Vfx.Flash(centre, col, 5f, 2f, 0.25f);
            const float dur = 1.5f;
            float t = 0; int next = 0;
            while (next < order.Count)
            {
                t += Time.deltaTime;
                // The number of hidden renderers follows elapsed time. For example, with 10
                // renderers at t = 0.3 s, ceil(10 × 0.2) = 2 are hidden. Everything is gone by
                // about 1.5 s. With no renderers the loop never runs.
                var target = Mathf.Min(order.Count, Mathf.CeilToInt(order.Count * Mathf.Clamp01(t / dur)));
                while (next < target)
                {
                    var r = order[next++];
                    if (r == null) continue;
                    // Bounds are read before the renderer is disabled, and the burst uses them.
                    var b = r.bounds;
                    r.enabled = false;
                    // next has already been incremented, so the burst fires on every second
                    // renderer (the 2nd, 4th and so on).
                    if (next % 2 == 0)
                        MC_Vfx.Burst(b.center, col, 5, 1.4f, 0.14f, 1.1f, -0.5f, Mathf.Clamp(b.extents.magnitude * 0.6f, 0.05f, 0.6f));
                }
                yield return null;
            }
        }

        private static System.Collections.IEnumerator Explode(DataHandler d, Color col, List<Renderer> rs, Vector3 centre, Vector3 ground)
        {
            // gib colour: the largest renderer's tint, falls back to grey
            var gib = Color.gray;
            // Starting at -1 means the first renderer with a colour always replaces the grey
            // default. The size is the squared bounds diagonal, not a real area.
            float gibArea = -1f;
            foreach (var r in rs)
            {
                if (r == null || r.sharedMaterial == null || !r.sharedMaterial.HasProperty("_Color")) continue;
                var a = r.bounds.size.sqrMagnitude;
                if (a > gibArea) { gibArea = a; gib = r.sharedMaterial.GetColor("_Color"); }
            }
            gib.a = 1f;
            // Rig points are taken before the renderers are hidden, and they become the gib spawn
            // positions.
            var pts = MC_UnitLooks.RigPoints(d);
            MC_UnitLooks.Hide(rs);
            MC_FxStyle.Burst(centre, col, 1.6f, MC_FxStyle.Family.Other);
            MC_Vfx.Flash(centre, col, 9f, 5f, 0.25f);
            MC_Vfx.Burst(centre, col, 36, 6f, 0.16f, 0.7f, 0.2f, 0.3f);
            MC_Vfx.Burst(centre, new Color(0.35f, 0.33f, 0.3f), 24, 1.8f, 0.6f, 1.5f, -0.2f, 0.5f);
            int n = 0;
            foreach (var pt in pts)
            {
                // No more than 14 gibs are spawned, however many rig points there are.
                if (n >= 14) break;
                n++;
                var g = MC_PQ2.Prim(PrimitiveType.Cube, gib, true);
                g.name = "MC_Gib";
                g.transform.position = pt + UnityEngine.Random.insideUnitSphere * 0.1f;
                g.transform.rotation = UnityEngine.Random.rotation;
                g.transform.localScale = new Vector3(UnityEngine.Random.Range(0.1f, 0.26f), UnityEngine.Random.Range(0.08f, 0.2f), UnityEngine.Random.Range(0.1f, 0.26f));
                var rb = g.AddComponent<Rigidbody>();
                rb.mass = 0.25f;
                // A point almost at the centre gets a random direction, because normalising a
                // near-zero offset would not give a usable one.
                var from = pt - centre; from = from.sqrMagnitude < 0.01f ? UnityEngine.Random.onUnitSphere : from.normalized;
                rb.velocity = from * UnityEngine.Random.Range(4f, 8f) + Vector3.up * UnityEngine.Random.Range(2f, 5f);
                rb.angularVelocity = UnityEngine.Random.insideUnitSphere * 8f;
                // Each gib destroys itself after 4.5 seconds.
                UnityEngine.Object.Destroy(g, 4.5f);
            }
            // All of the explode work happens before the first yield, so the coroutine ends at
            // once.
            yield break;
        }
    }
}
