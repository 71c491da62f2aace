using UnityEngine;
using UnityEngine.Rendering;

namespace GarneNo
{
    /// <summary>
    /// Heat haze and shock waves: the pieces that are unusable without the bundle's
    /// Distortion shader. A ring of warped air is what sells a landing or a blast, and
    /// without something here that would be missing from every element, so they are ours.
    ///
    /// Distortion warps whatever is already on screen, so it must be drawn after the world
    /// and cannot light the fog. Unity draws transparent materials after all opaque ones
    /// regardless of queue, which is what makes doing that by hand for ordinary effects
    /// pointless, but for this it is exactly right.
    /// </summary>
    public static class MC_Waves
    {
        public static bool On => (MC_CombatHooks.ScreenWaves == null || MC_CombatHooks.ScreenWaves.Value)
            && MC_FxMat.Available(MC_FxMat.Kind.Distortion);

        internal static ParticleSystem Make(string tex)
        {
            GameObject go = new GameObject("MC_Wave");
            ParticleSystem ps = go.AddComponent<ParticleSystem>();
            // Stopped and cleared so the new system sits idle; it only ever produces particles
            // through Emit.
            ps.Stop(true, ParticleSystemStopBehavior.StopEmittingAndClear);

            ParticleSystem.MainModule m = ps.main;
            m.playOnAwake = false;
            m.loop = false;
            m.simulationSpace = ParticleSystemSimulationSpace.World;
            // At most 20 live particles per pooled system; a burst past that is not emitted.
            m.maxParticles = 20;

            // Bursts are driven from code so a wave can be sized to what happened.
            ParticleSystem.EmissionModule em = ps.emission;
            // With emission off, only explicit Emit calls produce particles.
            em.enabled = false;
            ParticleSystem.ShapeModule sh = ps.shape;
            sh.enabled = false;

            // A wave inflates quickly and then slows as it reaches full size.
            ParticleSystem.SizeOverLifetimeModule sl = ps.sizeOverLifetime;
            sl.enabled = true;
            // Starts at 10% of startSize with a steep 2.5 out-tangent and ends at full startSize.
            sl.size = new ParticleSystem.MinMaxCurve(1f,
                new AnimationCurve(
                    new Keyframe(0f, 0.10f, 0f, 2.5f),
                    new Keyframe(1f, 1.00f)));
            // Fades in quickly and out over the whole life, for either case.
            ParticleSystem.ColorOverLifetimeModule cl = ps.colorOverLifetime;
            cl.enabled = true;
            Gradient g = new Gradient();
            // Alpha goes 0 to 1 by 15% of life, then back to 0 at the end.
            g.SetKeys(new GradientColorKey[] { new GradientColorKey(Color.white, 0f) },
                new GradientAlphaKey[] { new GradientAlphaKey(0f, 0f), new GradientAlphaKey(1f, 0.15f), new GradientAlphaKey(0f, 1f) });
            cl.color = new ParticleSystem.MinMaxGradient(g);

            ParticleSystemRenderer pr = go.GetComponent<ParticleSystemRenderer>();
            pr.sharedMaterial = MC_FxMat.Get(MC_FxMat.Kind.Distortion, tex);
            // Caps a particle at 4 times the viewport size when the camera is close.
            pr.maxParticleSize = 4f;
            pr.shadowCastingMode = ShadowCastingMode.Off;
            return ps;
        }

        /// <summary>A ring of compressed air racing outward. The ground cracks, a heavy step,
        /// an object landing: anything that sends a visible tremor through the floor.</summary>
        public static void Ring(Vector3 at, float radius, float seconds, float strength)
            => Emit("shock_dudv", at, radius * 2f, seconds, strength);

        /// <summary>A heated vertical sheet rising from the ground, letting go of what it
        /// was carrying. Strength is the maximum tex-offset, kept small.</summary>
        public static void Haze(Vector3 at, float size, float seconds)
            => Emit("haze_dudv", at, size, seconds, 0.04f);

        /// <summary>
        /// Size is a diameter: Ring passes radius × 2. Nothing is drawn when waves are off or the
        /// Distortion shader is unavailable.
        /// </summary>
        internal static void Emit(string tex, Vector3 at, float size, float seconds, float strength)
        {
            if (!On) return;
            try
            {
                // Pooled by texture: a Distortion material is one of the most expensive
                // objects in the frame to create, far too much to pay every cast.
                GameObject go = MC_FxPool.Get("wave/" + tex,
                    () => Make(tex).gameObject);
                ParticleSystem ps = go.GetComponent<ParticleSystem>();
                // The material's strength stays fixed; each burst's own strength is carried
                // in the particle's alpha instead.
                ParticleSystemRenderer pr = go.GetComponent<ParticleSystemRenderer>();
                // Strength is fixed at 0.12, and the burst's share rides in alpha as strength /
                // 0.12, clamped. Ring at 0.05 gives about 0.42, Haze at 0.04 about 0.33, and
                // anything from 0.12 up saturates.
                pr.sharedMaterial.SetFloat("_Strength", 0.12f);

                ps.Emit(new ParticleSystem.EmitParams
                {
                    position = at,
                    startSize = size,
                    startLifetime = seconds,
                    startColor = new Color(1f, 1f, 1f, Mathf.Clamp01(strength / 0.12f)),
                    applyShapeToPosition = false,
                }, 1);
                // One shot, so let pool hygiene clean it up after the burst has faded.
                go.GetComponent<MC_Pooled>().ReturnAfter(seconds + 0.2f);
            }
            catch (System.Exception e) { MC_Debug.Caught("shockwave", e); }
        }

    }
}
