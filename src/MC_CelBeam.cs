/*
 * Pooled beam effect drawn between two points. Get takes an instance from a static stack or builds
 * one, resets it and adds it to the shared active list. The caller then feeds endpoints through
 * Tick each frame, and DrawAll calls Draw on every active beam to render tube, ball and ring
 * meshes from the last endpoints. Done, or ClearAll for every beam, moves instances back to the
 * pool for Get to reuse.
 */
using System.Collections.Generic;
using UnityEngine;

namespace GarneNo
{
    public class MC_CelBeam
    {
        private MC_FxStyle.Ramp ramp;
        private Color tint;
        private float width;
        private Vector3 a;
        private Vector3 b;
        private float start;
        private float nextRing;
        private float seed;
        /// <summary>
        /// False until the first Tick has stored endpoints; while it stays false, Draw renders
        /// nothing and Done skips its burst.
        /// </summary>
        private bool ticked;

        /// <summary>
        /// Returns null when MC_CelKit is not ready, so callers must check the result. Neutral and
        /// Smoke ramps are swapped for KiBlue, and width is clamped to 0.1..8, so 0 becomes 0.1 and
        /// 20 becomes 8. Every per-use field is reset here because a pooled instance keeps the
        /// values from its last use.
        /// </summary>
        public static MC_CelBeam Get(Color col, float width, MC_FxStyle.Ramp ramp)
        {
            if (!MC_CelKit.Ready)
                return null;
            MC_CelKit.Runner.Ensure();
            var b = pool.Count > 0 ? pool.Pop() : new MC_CelBeam();
            b.ramp = ramp == MC_FxStyle.Ramp.Neutral || ramp == MC_FxStyle.Ramp.Smoke
                ? MC_FxStyle.Ramp.KiBlue
                : ramp;
            b.tint = new Color(1f, 1f, 1f, 1f);
            b.width = Mathf.Clamp(width, 0.1f, 8f);
            b.mul = 1f;
            b.fade = 1f;
            b.start = Time.time;
            // A nextRing of 0 lets the first Tick with a usable segment emit a ring at once.
            b.nextRing = 0f;
            b.seed = Random.value * 5f;
            b.ticked = false;
            active.Add(b);
            return b;
        }

        /// <summary>Endpoints every frame.</summary>
        public void Tick(Vector3 from, Vector3 to, float widthMul = 1f)
        {
            // first is read before ticked is set, so the opening impact can only fire on the first
            // call. If that call has near-coincident endpoints (squared length under 1e-4, i.e.
            // under 0.01 units), it returns early and the impact is never fired.
            bool first = !ticked;
            a = from;
            b = to;
            mul = widthMul;
            ticked = true;
            Vector3 d = b - a;
            if (d.sqrMagnitude < 1e-4f)
                return;
            if (first)
                MC_CelKit.Impact(a, Color.white, width * 2f, d.normalized, ramp);
            if (Time.time >= nextRing)
            {
                // Rings and sparks are throttled to one set per 0.12 s of game time, whatever the
                // frame rate.
                nextRing = Time.time + 0.12f;
                MC_CelKit.AirRing(a + d.normalized * 0.3f, d, Color.white, width * 2.2f * mul, 0.25f, ramp);
                MC_CelKit.Sparks(b, ramp, 4, 9f);
            }
        }

        public void Hold()
        {
        }

        /// <summary>Sets the fade, clamped to 0..1.</summary>
        public void Fade(float k)
        {
            fade = Mathf.Clamp01(k);
        }

        /// <summary>Removes the beam, bursts at its end if it was ticked, and recycles it.</summary>
        public void Done()
        {
            // Remove fails when the beam was already released or cleared, so a second Done does
            // nothing and never pushes the same instance twice.
            if (!active.Remove(this))
                return;
            if (ticked)
                MC_CelKit.Burst(b, Color.white, width * 0.8f, ramp);
            pool.Push(this);
        }

        internal static void ClearAll()
        {
            // Unlike Done, this recycles without any burst.
            foreach (var b in active)
                pool.Push(b);
            active.Clear();
        }

        internal static void DrawAll()
        {
            for (int i = 0; i < active.Count; i++)
                active[i].Draw();
        }

        private void Draw()
        {
            if (!ticked)
                return;
            Vector3 d = b - a;
            float len = d.magnitude;
            if (len < 0.01f)
                return;
            float age = Time.time - start;
            // form rises from 0 to 1 over the first 0.12 s, growing the width from 35% to full; at
            // age 0.06 s, form is 0.5 and the factor is 0.675. A 5% sine wobble is then applied on
            // top.
            float form = Mathf.Clamp01(age / 0.12f);
            float wNow = width * mul * (0.35f + 0.65f * form) * (1f + Mathf.Sin(age * 38f) * 0.05f);
            // Fade 1 gives a killAlpha of 0, and fade 0.25 gives 0.75; every draw below receives
            // it.
            float killAlpha = 1f - fade;
            Quaternion look = Quaternion.LookRotation(d / len);
            MC_CelKit.Draw(MC_CelKit.tube, MC_CelKit.TubeP, ramp, tint, a, look, new Vector3(wNow, wNow, len), killAlpha, seed);
            MC_CelKit.Draw(MC_CelKit.tube, MC_CelKit.TubeCoreP, MC_FxStyle.Ramp.Neutral, tint, a, look,
                new Vector3(wNow * 0.5f, wNow * 0.5f, len), killAlpha, seed + 1f);
            float flare = wNow * (1.7f + Mathf.Sin(age * 25f) * 0.12f);
            MC_CelKit.Draw(MC_CelKit.ball, MC_CelKit.BallP, ramp, tint, b, look, Vector3.one * flare, killAlpha, seed + 2f);
            MC_CelKit.Draw(MC_CelKit.ball, MC_CelKit.TubeCoreP, MC_FxStyle.Ramp.Neutral, tint, b, look,
                Vector3.one * flare * 0.6f, killAlpha, seed + 3f);
            MC_CelKit.Draw(MC_CelKit.ball, MC_CelKit.BallP, ramp, tint, a, look, Vector3.one * wNow * 1.3f, killAlpha, seed + 4f);
            // rt is the fractional part of age*2.2, so the ring travels from a to b about every
            // 0.45 s. Its alpha argument grows with rt, up to 0.8, unless killAlpha is higher.
            float rt = (age * 2.2f) % 1f;
            Quaternion rq = look * Quaternion.Euler(90f, 0f, 0f);
            MC_CelKit.Draw(MC_CelKit.ring, MC_CelKit.RingAddP, ramp, tint, a + d * rt, rq,
                new Vector3(wNow * 1.1f, 1f, wNow * 1.1f), Mathf.Max(killAlpha, rt * 0.8f), seed);
        }

        /// <summary>
        /// pool holds released instances for Get; active is the list DrawAll walks and Done removes
        /// from.
        /// </summary>
        private static readonly Stack<MC_CelBeam> pool = new Stack<MC_CelBeam>();
        private static readonly List<MC_CelBeam> active = new List<MC_CelBeam>(8);
        private float mul = 1f;
        private float fade = 1f;
    }
}
