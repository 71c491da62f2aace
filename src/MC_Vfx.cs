/*
 * Spawns short-lived combat visuals in Unity (particle bursts, rings, streams, lightning lines,
 * trails, flashes, orbs, craters and domes) and briefly changes time scale for slow motion and hit
 * stop. Shared materials and the soft-dot texture are built on first read and cached in static
 * fields. Most entry points first ask MC_FxBudget.Allow, and several offer the effect to
 * MC_CelRoute, which returns true when it has drawn it so the built-in version is skipped. Timed
 * parts run as coroutines on MC_KitRunner.Instance, so that object must exist before any timed
 * effect starts. Spawned objects are mostly given a delayed Destroy or removed by their coroutine,
 * and scorch marks are capped through a queue.
 */
using System.Collections;
using System.Collections.Generic;
using Landfall.TABS;
using UnityEngine;
using static GarneNo.MC_FxPlus;

namespace GarneNo
{
    public static class MC_Vfx
    {
        /// <summary>
        /// FIFO of scorch-mark objects made by CraterMarks, used to keep at most CraterCap of them
        /// alive. Entries can already be destroyed when read, so null entries at the front are
        /// dropped before new ones are queued.
        /// </summary>
        private static readonly Queue<GameObject> craters = new Queue<GameObject>();
        /// <summary>
        /// Backing cache for Additive. While it is null (never built, or the material was
        /// destroyed), the next read of Additive builds a fresh material.
        /// </summary>
        internal static Material additive;
        /// <summary>
        /// Backing cache for LineAdditive, rebuilt on the next read whenever it is null.
        /// </summary>
        internal static Material lineAdditive;
        /// <summary>
        /// Backing cache for SoftDot, generated once and reused by Additive when no bundled glow
        /// texture exists.
        /// </summary>
        internal static Texture2D softDot;
        /// <summary>
        /// Upper bound on queued scorch marks in CraterMarks, and also the upper clamp on the
        /// crater dust burst count in CraterDust.
        /// </summary>
        private const int CraterCap = 40;
        /// <summary>
        /// Cached copy of LineAdditive carrying the SoftLine texture, shared by every trail that
        /// uses SoftTrail.
        /// </summary>
        private static Material softTrail;

        /// <summary>
        /// Returns the first shader that Shader.Find resolves, trying the names in the order given,
        /// or null if none resolve or the list is empty. Callers list preferred shaders first and
        /// more widely available ones last.
        /// </summary>
        internal static Shader FindShader(params string[] names)
        {
            foreach (var n in names)
            {
                var s = Shader.Find(n);
                if (s != null) return s;
            }
            return null;
        }

        /// <summary>
        /// Builds a 32x32 radial falloff once: white RGB with alpha = (1 − d/15.5)² clamped at 0,
        /// where d is the distance from the pixel to the centre (15.5, 15.5). For pixel (15,15), d
        /// ≈ 0.707, so r ≈ 0.046 and alpha ≈ 0.91. For pixel (15,0), d ≈ 15.51, so r &gt; 1 and
        /// alpha is 0. The outer edge is therefore fully transparent.
        /// </summary>
        public static Texture2D SoftDot
        {
            get
            {
                if (softDot != null) return softDot;
                softDot = new Texture2D(32, 32, TextureFormat.RGBA32, false);
                softDot.hideFlags = HideFlags.HideAndDontSave;
                // Clamp wrap stops the opposite edge bleeding in when the texture is sampled at UV
                // 0 or 1.
                softDot.wrapMode = TextureWrapMode.Clamp;
                for (var y = 0; y < 32; y++)
                    for (var x = 0; x < 32; x++)
                    {
                        var r = new Vector2(x - 15.5f, y - 15.5f).magnitude / 15.5f;
                        var a = Mathf.Clamp01(1f - r);
                        a *= a;
                        softDot.SetPixel(x, y, new Color(1, 1, 1, a));
                    }

                // SetPixel only writes the CPU copy. Apply uploads the pixels so materials
                // actually see the dot.
                softDot.Apply();
                return softDot;
            }
        }

        /// <summary>
        /// Shared additive particle material. The shader is MC_FxMat.GlowShader when that is
        /// non-null, otherwise the first fallback name that resolves. The result is reused by every
        /// renderer that NewSystem creates.
        /// </summary>
        public static Material Additive
        {
            get
            {
                if (additive != null) return additive;
                var bundle = MC_FxMat.GlowShader;
                var sh = bundle ?? FindShader(
                    "Legacy Shaders/Particles/Additive (Soft)",
                    "Legacy Shaders/Particles/Additive",
                    "Particles/Additive",
                    "Legacy Shaders/Particles/Alpha Blended",
                    "Sprites/Default");
                MC_FxMat.EnsureSoftParticles();
                additive = new Material(sh);
                // Uses the bundled "glow" texture when MC_FxMat reports it, otherwise the
                // procedural SoftDot.
                additive.mainTexture = MC_FxMat.Has("glow") ? MC_FxMat.Tex("glow") : SoftDot;
                // Each property is set only when the chosen shader has it, because the material
                // may be built from any of the fallbacks and they do not share one property set.
                if (additive.HasProperty("_InvFade")) additive.SetFloat("_InvFade", 1.5f);
                if (additive.HasProperty("_TintColor")) additive.SetColor("_TintColor", new Color(0.5f, 0.5f, 0.5f, 0.5f));
                additive.hideFlags = HideFlags.HideAndDontSave;
                return additive;
            }
        }

        /// <summary>
        /// Copies LineAdditive (shader and properties) and swaps in the SoftLine texture. Changing
        /// this copy leaves LineAdditive itself untouched.
        /// </summary>
        public static Material SoftTrail
        {
            get
            {
                if (softTrail != null) return softTrail;
                softTrail = new Material(LineAdditive);
                softTrail.mainTexture = SoftLine;
                softTrail.hideFlags = HideFlags.HideAndDontSave;
                return softTrail;
            }
        }

        /// <summary>
        /// Like Additive but without the alpha-blended fallback and without a main texture. Line,
        /// SoftTrail and the primitive orb spheres all derive from it.
        /// </summary>
        public static Material LineAdditive
        {
            get
            {
                if (lineAdditive != null) return lineAdditive;
                var shader = MC_FxMat.GlowShader ?? FindShader(
                                 "Legacy Shaders/Particles/Additive (Soft)",
                                 "Legacy Shaders/Particles/Additive",
                                 "Particles/Additive",
                                 "Sprites/Default");
                lineAdditive = new Material(shader);
                if (lineAdditive.HasProperty("_TintColor"))
                    lineAdditive.SetColor("_TintColor", new Color(0.5f, 0.5f, 0.5f, 0.5f));
                lineAdditive.hideFlags = HideFlags.HideAndDontSave;
                return lineAdditive;
            }
        }

        /// <summary>
        /// Creates a new world-space LineRenderer with `points` positions, all of which the caller
        /// must set. No destruction is scheduled here, so the caller owns the object's lifetime.
        /// Stretch mode maps the texture once over the whole length, and the cap and corner
        /// vertices round the ends and joins.
        /// </summary>
        public static LineRenderer Line(string name, Color colour, float width, int points)
        {
            var go = new GameObject(name);
            var lr = go.AddComponent<LineRenderer>();
            lr.sharedMaterial = Mat(SoftLine, Bright(colour));
            lr.textureMode = LineTextureMode.Stretch;
            lr.useWorldSpace = true;
            lr.positionCount = points;
            lr.widthMultiplier = width;
            lr.startColor = colour;
            lr.endColor = colour;
            lr.numCapVertices = 4;
            lr.numCornerVertices = 2;
            lr.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
            lr.receiveShadows = false;
            return lr;
        }

        /// <summary>
        /// Returns a stopped, non-looping, world-space system with rateOverTime 0, so nothing
        /// appears until the caller adds bursts or a rate and calls Play. Start values are random
        /// between a fraction of each argument and the argument itself. For example, life 0.6,
        /// speed 8 and size 0.35 give lifetimes of 0.36–0.6, speeds of 3.2–8 and sizes of
        /// 0.175–0.35. Colours fall between the colour and 60% toward white.
        /// </summary>
        internal static ParticleSystem NewSystem(string name, Vector3 pos, Color colour, float size, float life, float speed, float gravity)
        {
            var go = new GameObject(name);
            go.transform.position = pos;
            // Runs the optional tagging hook on the bare object before any particle components are
            // added.
            MC_Hooks.TagFx?.Invoke(go);
            var ps = go.AddComponent<ParticleSystem>();
            // Stops and clears before the main module is edited, because Unity rejects some
            // changes, such as duration, while a system is playing.
            ps.Stop(true, ParticleSystemStopBehavior.StopEmittingAndClear);
            var main = ps.main;
            main.loop = false;
            main.duration = 0.5f;
            main.playOnAwake = false;
            main.startLifetime = new ParticleSystem.MinMaxCurve(life * 0.6f, life);
            main.startSpeed = new ParticleSystem.MinMaxCurve(speed * 0.4f, speed);
            main.startSize = new ParticleSystem.MinMaxCurve(size * 0.5f, size);
            main.startColor = new ParticleSystem.MinMaxGradient(colour, Color.Lerp(colour, Color.white, 0.6f));
            main.gravityModifier = gravity;
            main.simulationSpace = ParticleSystemSimulationSpace.World;
            main.maxParticles = 600;
            var em = ps.emission;
            em.rateOverTime = 0;
            var col = ps.colorOverLifetime;
            col.enabled = true;
            // Colour keys are white so the start colour passes through unchanged. Alpha runs from
            // 1 at birth to 0.8 at half life and 0 at death.
            var g = new Gradient();
            g.SetKeys(
                new[] { new GradientColorKey(Color.white, 0f), new GradientColorKey(Color.white, 1f) },
                new[] { new GradientAlphaKey(1f, 0f), new GradientAlphaKey(0.8f, 0.5f), new GradientAlphaKey(0f, 1f) });
            col.color = new ParticleSystem.MinMaxGradient(g);
            var sz = ps.sizeOverLifetime;
            sz.enabled = true;
            // Particles shrink linearly to 20% of their start size by the end of life.
            sz.size = new ParticleSystem.MinMaxCurve(1f, AnimationCurve.Linear(0f, 1f, 1f, 0.2f));
            var r = go.GetComponent<ParticleSystemRenderer>();
            r.material = Additive;
            r.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
            r.receiveShadows = false;
            return ps;
        }

        /// <summary>
        /// One-shot spherical burst. Size and radius are scaled and the colour tinted before the
        /// budget and cel checks, so MC_CelRoute.Sparks receives the final values.
        /// </summary>
        public static void Burst(Vector3 pos, Color colour, int count, float speed = 8f, float size = 0.35f,
            float life = 0.6f, float gravity = 0.3f, float radius = 0.2f)
        {
            size *= MC_KitRunner.FxScale;
            radius *= MC_KitRunner.FxScale;
            colour = MC_KitRunner.Tint(colour);
            if (!MC_FxBudget.Allow()) return;
            if (MC_CelRoute.Sparks(pos, colour, count, speed, life, size, radius)) return;
            var ps = NewSystem("MC_Burst", pos, colour, size, life, speed, gravity);
            var sh = ps.shape;
            sh.shapeType = ParticleSystemShapeType.Sphere;
            sh.radius = Mathf.Max(0.01f, radius);
            // Requested count × MC_CombatHooks.Particles is rounded, passed through
            // MC_FxBudget.Particles, then clamped to 1–500 to fit the short the Burst constructor
            // takes. For example, 40 at a multiplier of 0.5 asks the budget for 20.
            ps.emission.SetBursts(new[] { new ParticleSystem.Burst(0f, (short)Mathf.Clamp(MC_FxBudget.Particles(Mathf.RoundToInt(count * MC_CombatHooks.Particles), pos), 1, 500)) });
            ps.Play();
            MC_FxBudget.Track(ps.gameObject);
            // The longest particle lives `life` seconds, so the extra second lets every particle
            // finish before the object goes.
            Object.Destroy(ps.gameObject, life + 1f);
            // Only bright, large and fast bursts get extras. Taking count 30, speed 8, size 0.35
            // and life 0.6 at FxScale 1 gives 10 streaks at speed 12.8 and size 0.1225, plus a
            // glow of size 3.5 lasting 0.35 s.
            if (Bright(colour) && count >= 12 && speed >= 2.5f)
            {
                Streaks(pos, colour, count / 3, speed * 1.6f, life * 0.6f, Mathf.Clamp(size * 0.35f, 0.05f, 0.2f), gravity + 0.4f);
                Glow(pos, colour, Mathf.Clamp(speed * 0.35f + size * 2f, 1f, 6f), Mathf.Min(0.35f, life * 0.6f));
            }
        }

        /// <summary>
        /// Flat ring burst at the ground. Particles are emitted on the edge of a small circle laid
        /// horizontal by the 90° X rotation, and move outward at up to radius × 2.2 for at most 0.5
        /// s, which is about 1.1 × radius of travel. Two pulses and count/3 streaks go with it.
        /// </summary>
        public static void Ring(Vector3 ground, Color colour, float radius, int count = 60)
        {
            if (!MC_FxBudget.Allow()) return;
            var ps = NewSystem("MC_RingBurst", ground + Vector3.up * 0.2f, colour, 0.5f, 0.5f, radius * 2.2f, 0f);
            var sh = ps.shape;
            sh.shapeType = ParticleSystemShapeType.Circle;
            sh.radius = 0.3f;
            sh.rotation = new Vector3(90f, 0f, 0f);
            sh.radiusThickness = 0f;
            ps.emission.SetBursts(new[] { new ParticleSystem.Burst(0f, (short)Mathf.Clamp(MC_FxBudget.Particles(count, ground), 1, 400)) });
            ps.Play();
            MC_FxBudget.Track(ps.gameObject);
            Object.Destroy(ps.gameObject, 2f);
            MC_PFx.Pulse(ground, 0.2f, radius, colour, 0.25f, 0.45f);
            MC_PFx.Pulse(ground, 0.2f, radius * 0.7f, Hot(colour, 0.7f), 0.1f, 0.3f);
            Streaks(ground + Vector3.up * 0.3f, colour, count / 3, radius * 3.5f, 0.35f, 0.12f, 0.2f);
        }

        /// <summary>
        /// Continuous emitter parented to `follow`, whose position is read at once, so `follow`
        /// must be non-null. Because particles simulate in world space, already-emitted particles
        /// stay where they were born and leave a wake as the body moves. StopLater ends the emitter
        /// after `seconds`.
        /// </summary>
        public static ParticleSystem Stream(Transform follow, Color colour, float rate, float seconds,
            float size = 0.3f, float speed = 2f, float gravity = -0.3f, float radius = 0.5f)
        {
            var ps = NewSystem("MC_Stream", follow.position, colour, size, 0.8f, speed, gravity);
            ps.transform.SetParent(follow, true);
            var main = ps.main;
            main.loop = true;
            var sh = ps.shape;
            sh.shapeType = ParticleSystemShapeType.Sphere;
            sh.radius = radius;
            var em = ps.emission;
            em.rateOverTime = rate;
            ps.Play();
            MC_KitRunner.Instance.StartCoroutine(StopLater(ps, seconds));
            return ps;
        }

        /// <summary>
        /// Stops emission but lets live particles finish. The emitter is unparented so later
        /// destruction of the followed object does not cut them off. The 1.5 s delay outlasts the
        /// 0.8 s particle lifetime that Stream uses. If the parent was destroyed first, the emitter
        /// went with it and the null check skips the rest.
        /// </summary>
        internal static IEnumerator StopLater(ParticleSystem ps, float seconds)
        {
            yield return new WaitForSeconds(seconds);
            if (ps != null)
            {
                ps.Stop(true, ParticleSystemStopBehavior.StopEmitting);
                ps.transform.SetParent(null, true);
                Object.Destroy(ps.gameObject, 1.5f);
            }
        }

        /// <summary>
        /// Applies the budget and cel checks at once, then draws the bolt over several frames in
        /// LightningRoutine.
        /// </summary>
        public static void Lightning(Vector3 from, Vector3 to, Color colour, float width = 0.12f,
            float life = 0.35f, int segments = 10, float jitter = 0.5f)
        {
            if (!MC_FxBudget.Allow()) return;
            if (MC_CelRoute.Lightning(from, to, colour, width)) return;
            MC_KitRunner.Instance.StartCoroutine(LightningRoutine(from, to, colour, width, life, segments, jitter));
        }

        /// <summary>
        /// Either forwards every step of MC_BoltFx.Strike, or draws a wide glow line, a core line
        /// and, for bolts longer than 1.5, two fork lines. These are rebuilt every 0.03 s until
        /// `life` runs out and then destroyed. If `life` is zero or less, the loop never runs and
        /// the lines are destroyed immediately.
        /// </summary>
        internal static IEnumerator LightningRoutine(Vector3 from, Vector3 to, Color colour, float width,
            float life, int segments, float jitter)
        {
            if (MC_BoltFx.Wanted(width, life))
            {
                var strike = MC_BoltFx.Strike(from, to, colour, width, life, segments, jitter);
                while (strike.MoveNext())
                    yield return strike.Current;
            }
            else
            {
                var bright = Bright(colour);
                var glow = Line("MC_Lightning", new Color(colour.r, colour.g, colour.b, 0.75f), width * 5f, segments + 1);
                glow.sharedMaterial = Mat(SoftLine, bright);
                glow.textureMode = LineTextureMode.Stretch;
                // Bright colours get a hot core. Dark ones get a core darkened 30% toward black,
                // with the non-bright material and 1.6× width so the bolt still reads.
                var core = Line("MC_LightningCore", bright ? Hot(colour, 0.85f) : Color.Lerp(colour, Color.black, 0.3f), width, segments + 1);
                if (!bright)
                {
                    core.sharedMaterial = Mat(SoftLine, false);
                    core.textureMode = LineTextureMode.Stretch;
                    core.widthMultiplier = width * 1.6f;
                }
                int forks = Vector3.Distance(from, to) > 1.5f ? 2 : 0;
                MC_FxBudget.Track(glow.gameObject);
                var forkLines = new LineRenderer[forks];
                for (var i = 0; i < forks; i++)
                {
                    forkLines[i] = Line("MC_LightningFork", new Color(colour.r, colour.g, colour.b, 0.8f), width * 2f, 5);
                    forkLines[i].sharedMaterial = Mat(SoftLine, bright);
                    forkLines[i].textureMode = LineTextureMode.Stretch;
                }
                var pts = new Vector3[segments + 1];
                float end = Time.time + life;
                bool first = true;
                while (Time.time < end)
                {
                    // t falls from 1 at spawn to 0 at the end. Glow width follows t and core width
                    // follows √t, so the core outlasts the glow: at t = 0.25 the glow is at 25%
                    // and the core at 50%.
                    float t = (end - Time.time) / life;
                    for (var i = 0; i <= segments; i++)
                    {
                        float u = i / (float)segments;
                        Vector3 p = Vector3.Lerp(from, to, u);
                        // End points stay pinned and interior points are jittered by up to jitter
                        // × sin(u·π). With 10 segments and jitter 0.5, point 5 can move up to 0.5,
                        // but point 1 only about 0.155.
                        if (i > 0 && i < segments) p += UnityEngine.Random.insideUnitSphere * jitter * Mathf.Sin(u * Mathf.PI);
                        pts[i] = p;
                        glow.SetPosition(i, p);
                        core.SetPosition(i, p);
                    }
                    float dist = Vector3.Distance(from, to);
                    for (int f = 0; f < forks; f++)
                    {
                        // Integer Range excludes the upper bound, so forks start at an interior
                        // point, 1 to segments−1.
                        int idx = UnityEngine.Random.Range(1, segments);
                        Vector3 start = pts[idx];
                        // Each fork heads along the bolt direction bent by a random unit vector ×
                        // 0.9. Its length is 15–30% of the bolt, split into five points, all
                        // jittered except the first.
                        Vector3 dir = (to - from).normalized + UnityEngine.Random.onUnitSphere * 0.9f;
                        Vector3 step = dir.normalized * dist * UnityEngine.Random.Range(0.15f, 0.3f);
                        for (var i = 0; i < 5; i++)
                            forkLines[f].SetPosition(i, start + step * (i / 4f) + (i > 0 ? UnityEngine.Random.insideUnitSphere * jitter * 0.4f : Vector3.zero));
                        forkLines[f].widthMultiplier = width * 2f * t * UnityEngine.Random.Range(0.4f, 1f);
                    }
                    float flick = UnityEngine.Random.Range(0.75f, 1f);
                    glow.widthMultiplier = width * 5f * t * flick;
                    core.widthMultiplier = width * (bright ? 1f : 1.6f) * Mathf.Sqrt(t) * flick;
                    // Impact effects at `to` are spawned once, on the first pass only, and only
                    // for bright bolts of width at least 0.05. The default width of 0.12 gives a
                    // glow of size 1.68 with a flash flag set.
                    if (first)
                    {
                        first = false;
                        if (bright && width >= 0.05f)
                        {
                            Glow(to, colour, Mathf.Clamp(width * 14f, 0.8f, 4f), Mathf.Min(0.3f, life), width >= 0.1f);
                            Streaks(to, colour, 8, 6f, 0.25f, 0.07f, 0.6f);
                        }
                    }
                    yield return new WaitForSeconds(0.03f);
                }
                Object.Destroy(glow.gameObject);
                Object.Destroy(core.gameObject);
                foreach (var f in forkLines) Object.Destroy(f.gameObject);
            }
        }

        /// <summary>
        /// Attaches a TrailRenderer child at the local origin of `follow` and returns null when
        /// `follow` is null. The width tapers linearly to zero. Colour runs from a head 50% toward
        /// white at full alpha to the plain colour fully transparent at the tail. EndTrail ends
        /// emission after `seconds`.
        /// </summary>
        public static TrailRenderer Trail(Transform follow, Color colour, float width, float time, float seconds)
        {
            if (follow == null) return null;
            var go = new GameObject("MC_Trail");
            go.transform.SetParent(follow, false);
            var tr = go.AddComponent<TrailRenderer>();
            tr.material = SoftTrail;
            tr.time = time;
            tr.minVertexDistance = 0.05f;
            tr.widthMultiplier = width;
            tr.widthCurve = AnimationCurve.Linear(0f, 1f, 1f, 0f);
            var grad = new Gradient();
            grad.SetKeys(
                new[] { new GradientColorKey(Color.Lerp(colour, Color.white, 0.5f), 0f), new GradientColorKey(colour, 1f) },
                new[] { new GradientAlphaKey(1f, 0f), new GradientAlphaKey(0f, 1f) });
            tr.colorGradient = grad;
            tr.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
            // Lighting data and stretch mode are enabled only when the cel style is active and
            // MC_CelKit.Skin reports that it skinned this trail.
            if (MC_FxStyle.CelHere && MC_CelKit.Skin(tr, colour))
            {
                tr.generateLightingData = true;
                tr.textureMode = LineTextureMode.Stretch;
            }
            MC_KitRunner.Instance.StartCoroutine(EndTrail(tr, seconds));
            return tr;
        }

        /// <summary>
        /// Stops new trail points and unparents the trail while keeping its world position, so the
        /// drawn trail stays in place and ages out. It is destroyed after tr.time + 0.1 s, once the
        /// last point has expired.
        /// </summary>
        internal static IEnumerator EndTrail(TrailRenderer tr, float seconds)
        {
            yield return new WaitForSeconds(seconds);
            if (tr != null)
            {
                tr.emitting = false;
                tr.transform.SetParent(null, true);
                Object.Destroy(tr.gameObject, tr.time + 0.1f);
            }
        }

        /// <summary>Drops time to <paramref name="scale"/> for seconds of real time, then back.</summary>
        public static void SlowMo(float scale, float seconds)
        {
            if (!MC_CombatHooks.On(MC_CombatHooks.SlowMotion, true)) return;
            SlowMoAlways(scale, seconds);
        }

        /// <summary>As SlowMo, but not gated by the slow-motion toggle.</summary>
        internal static void SlowMoAlways(float scale, float seconds)
        {
            // Declines to start while another slow motion is running, or while time is already
            // below half speed (paused or slowed by something else). For example, a 0.05 hit stop
            // requested during a 0.3 slow motion is dropped rather than stacked.
            if (slowMo || Time.timeScale < 0.5f) return;
            MC_KitRunner.Instance.StartCoroutine(SlowMoRoutine(scale, seconds));
        }

        /// <summary>
        /// True from the start of SlowMoRoutine until that routine finishes. SlowMoAlways reads it
        /// to refuse overlapping slowdowns.
        /// </summary>
        internal static bool slowMo;

        /// <summary>
        /// Saves the previous time scale, applies the new one and waits in real time, since a
        /// scaled wait would be stretched by the slowdown: 0.2 s at scale 0.05 would last 4 real
        /// seconds. The old scale is restored only if nothing has changed the scale since.
        /// </summary>
        internal static IEnumerator SlowMoRoutine(float scale, float seconds)
        {
            slowMo = true;
            var before = Time.timeScale;
            Time.timeScale = scale;
            MC_TimeGuard.Note(scale);
            yield return new WaitForSecondsRealtime(seconds);
            if (Mathf.Approximately(Time.timeScale, scale)) // something else hasn't changed it since
            {
                Time.timeScale = before;
                MC_TimeGuard.Restored(Time.timeScale);
            }
            slowMo = false;
        }

        /// <summary>Brief freeze on a hit that landed hard, scaled by its own setting.</summary>
        public static void HitStop(float seconds)
        {
            // The setting is read as a percentage, so a value of 50 gives 0.5 and a missing
            // setting gives 1. A 0.3 s request at 50% freezes at scale 0.05 for 0.15 s, and no hit
            // stop lasts longer than 0.4 s. Settings at or below 1% turn hit stop off.
            float scale = MC_CombatHooks.HitStopScale != null ? MC_CombatHooks.HitStopScale.Value / 100f : 1f;
            if (MC_CombatHooks.On(MC_CombatHooks.HitStop, true) && scale > 0.01f)
                SlowMoAlways(0.05f, Mathf.Min(0.4f, seconds * scale));
        }

        /// <summary>
        /// Hands the whole aura to MC_CelRoute when it accepts it. Otherwise this lays a pulsing
        /// ground glow under the body and adds style-specific streams, all lasting `seconds`. Any
        /// style number not listed, 0 included, falls to the flame default. `body` must be
        /// non-null.
        /// </summary>
        public static void AuraStyle(Transform body, Color colour, float seconds, int style)
        {
            if (MC_CelRoute.Aura(body, colour, seconds)) return;
            GroundGlow(body, MC_PFx.Ground(body.position), colour, 2.6f, seconds).pulse = 0.35f;
            switch (style)
            {
                case 1: // inferno: heavy flame, ember streams
                    Stream(body, new Color(1f, 0.45f, 0.1f), 90f, seconds, 0.5f, 3f, -1.2f, 0.4f);
                    Stream(body, colour, 40f, seconds, 0.3f, 4f, -1.5f, 0.3f);
                    break;
                case 2: // storm: bright sparks + crackling bolts to the core
                    Stream(body, colour, 50f, seconds, 0.2f, 5f, 0f, 0.5f);
                    MC_KitRunner.Instance.StartCoroutine(Crackle(body, colour, seconds));
                    break;
                case 3: // earthen: chunky grey dust
                    Stream(body, new Color(0.5f, 0.5f, 0.55f), 35f, seconds, 0.9f, 1f, -0.3f, 0.5f);
                    Stream(body, colour, 20f, seconds, 0.3f, 2f, -0.5f, 0.4f);
                    break;
                case 4: // radiant: slow bright motes over the whole body
                    Stream(body, new Color(1f, 0.6f, 0.8f), 45f, seconds, 0.25f, 2.5f, 0.15f, 1.2f);
                    break;
                case 5: // abyssal: dark ash rising
                    Stream(body, new Color(0.08f, 0.02f, 0.12f), 70f, seconds, 0.6f, 1.5f, -0.4f, 0.5f);
                    Stream(body, colour, 20f, seconds, 0.2f, 3f, -0.6f, 0.3f);
                    break;
                default: // flame
                    MC_FxPlus.Flames(body, colour, seconds, 70f, 2f, 0.4f, 0.45f);
                    Stream(body, Color.Lerp(colour, Color.white, 0.5f), 18f, seconds, 0.15f, 4f, -1f, 0.3f);
                    break;
            }
        }

        /// <summary>
        /// Every 0.08 s, while time remains and the body exists, draws a small bolt between two
        /// random points within 0.8 of the body, with the end raised 0.5. A 2 s aura gives about 25
        /// bolts, each passing through Lightning's budget check. At width 0.04 these bolts are
        /// under the 0.05 threshold for impact glow and streaks.
        /// </summary>
        internal static IEnumerator Crackle(Transform body, Color colour, float seconds)
        {
            float end = Time.time + seconds;
            while (Time.time < end && body != null)
            {
                var o = body.position;
                Lightning(o + UnityEngine.Random.insideUnitSphere * 0.8f, o + UnityEngine.Random.insideUnitSphere * 0.8f + Vector3.up * 0.5f,
                    colour, 0.04f, 0.12f, 5, 0.25f);
                yield return new WaitForSeconds(0.08f);
            }
        }

        /// <summary>Flood the unit's googly eyes with emission + a light for the duration.</summary>
        public static void GlowEyes(Unit unit, Color colour, float seconds)
        {
            if (unit != null)
                MC_KitRunner.Instance.StartCoroutine(GlowEyesRoutine(unit, colour, seconds));
        }

        /// <summary>
        /// Gathers every renderer under each GooglyEye, inactive ones included, and gives each eye
        /// its own point light. While time remains and the unit exists, it reapplies a colour and
        /// doubled emission override every 0.25 s. It then clears the renderers' property blocks
        /// and destroys the lights. Lights parented to eyes go with a destroyed unit, and the null
        /// checks skip them.
        /// </summary>
        internal static IEnumerator GlowEyesRoutine(Unit unit, Color colour, float seconds)
        {
            var rs = new List<Renderer>();
            var lights = new List<Light>();
            foreach (var e in unit.GetComponentsInChildren<GooglyEye>(true))
            {
                rs.AddRange(e.GetComponentsInChildren<Renderer>(true));
                var l = new GameObject("MC_EyeGlow").AddComponent<Light>();
                l.transform.SetParent(e.transform, false);
                l.color = colour;
                l.range = 0.8f;
                l.intensity = 3f;
                l.shadows = LightShadows.None;
                lights.Add(l);
            }
            var block = new MaterialPropertyBlock();
            float end = Time.time + seconds;
            while (Time.time < end && unit != null)
            {
                foreach (var r in rs)
                    if (r != null)
                    {
                        // The existing block is read first so other per-renderer overrides
                        // survive. Only _Color and _EmissionColor are replaced.
                        r.GetPropertyBlock(block);
                        block.SetColor("_Color", colour);
                        block.SetColor("_EmissionColor", colour * 2f);
                        r.SetPropertyBlock(block);
                    }
                yield return new WaitForSeconds(0.25f);
            }
            // Passing null clears every property override on the renderer, not only the two set
            // above.
            foreach (var r in rs)
                if (r != null)
                    r.SetPropertyBlock(null);
            foreach (var l in lights)
                if (l != null)
                    Object.Destroy(l.gameObject);
        }

        /// <summary>
        /// Same as the three-argument form with surface marks enabled.
        /// </summary>
        public static void Crater(Vector3 ground, float radius)
        {
            Crater(ground, radius, true);
        }

        /// <summary>Ground impact. The radius is capped so a structure's collider does not give a
        /// crater the size of a building.</summary>
        public static void Crater(Vector3 ground, float radius, bool marks)
        {
            // For example, radius 12 becomes 8 and 0.1 becomes 0.3. MC_MapScar records the crater
            // even when the cel route then takes over the visuals.
            radius = Mathf.Clamp(radius, 0.3f, 8f);
            MC_MapScar.Crater(ground, radius);
            if (MC_CelRoute.Crack(ground, radius, new Color(0.3f, 0.27f, 0.24f), 4f)) return;
            try
            {
                // Mark lifetime grows with size: radius 0.3 gives 4.5 s, radius 3 gives 7 s, and
                // radius 8 reaches the 9 s cap.
                float lingers = Mathf.Clamp(4f + radius, 4.5f, 9f);
                if (marks)
                {
                    // With decals on, two placed decals stand in for the drawn marks.
                    if (MC_Decals.On)
                    {
                        MC_Decals.Place(ground, "scorch", new Color(0.12f, 0.1f, 0.08f, 0.6f), radius * 2.6f, lingers, false);
                        MC_Decals.Place(ground, "crack", new Color(0.14f, 0.12f, 0.1f, 0.85f), radius * 3.4f, lingers, false);
                    }
                    else
                        CraterMarks(ground, radius, lingers);
                }
                // A dusty ring quad lies flat just above the ground with a random yaw and grows
                // from 0.5 to 3.6 times the radius. The last argument scales with radius, bounded
                // to 0.5–1; radius 3 gives 0.69.
                var wave = Piece("MC_CraterWave", Quad, MC_ProcTex.On ? MC_ProcTex.Ring : RingTex,
                    new Color(0.62f, 0.56f, 0.48f, 0.3f), ground + Vector3.up * 0.07f, Quaternion.Euler(90f, UnityEngine.Random.value * 360f, 0f),
                    Mathf.Clamp(0.45f + radius * 0.08f, 0.5f, 1f));
                wave.GetComponent<MeshRenderer>().sharedMaterial = Mat(MC_ProcTex.On ? MC_ProcTex.Ring : RingTex, false);
                wave.from = Vector3.one * radius * 0.5f;
                wave.to = Vector3.one * radius * 3.6f;
                wave.inFrac = 0.04f;
                wave.outFrac = 0.75f;
                wave.easePow = 2.5f;
                CraterDust(ground, radius);
                // Rocks thrown from the rim — not a flat disc, an upheaval.
                int rocks = Mathf.Clamp(2 + (int)radius, 2, 5);
                for (var i = 0; i < rocks; i++)
                {
                    // Rocks are spread evenly round the rim with ±25° jitter and placed 0.8 ×
                    // radius out. There are 2 + (int)radius of them within 2–5, so radius 0.3
                    // gives 2, radius 2.7 gives 4, and radius 3 or more gives 5.
                    Vector3 a = Quaternion.AngleAxis(i * 360f / rocks + UnityEngine.Random.Range(-25f, 25f), Vector3.up) * Vector3.forward;
                    MC_Rocks.Burst(ground + a * radius * 0.8f + Vector3.up * 0.15f,
                        2 + (int)(radius * 0.8f), 2.5f + radius * 0.9f, Mathf.Clamp(0.1f + radius * 0.04f, 0.1f, 0.35f));
                }
            }
            catch (System.Exception e) { MC_Debug.Caught("crater", e); }
        }

        /// <summary>
        /// Draws one dark scorch quad that grows from 1.6 to 2.4 times the radius, registered in
        /// the capped crater queue. It then draws jagged crack lines radiating from the centre,
        /// each lasting 80% of the scorch time.
        /// </summary>
        private static void CraterMarks(Vector3 ground, float radius, float lasts)
        {
            // Scorched earth: a mid ring for the char, a thin outer ring where it peters out.
            var scorch = Piece("MC_Crater", Quad, GlowTex, new Color(0.08f, 0.07f, 0.06f, 0.25f),
                ground + Vector3.up * 0.03f, Quaternion.Euler(90f, UnityEngine.Random.value * 360f, 0f), lasts);
            scorch.from = Vector3.one * radius * 1.6f;
            scorch.to = Vector3.one * radius * 2.4f;
            scorch.inFrac = 0.02f; scorch.outFrac = 0.35f; scorch.easePow = 6f;
            // Keep at most CraterCap scorch marks alive; the oldest go first.
            while (craters.Count > 0 && craters.Peek() == null) craters.Dequeue();
            craters.Enqueue(scorch.gameObject);
            // The cap counts every queued entry. Entries already destroyed but sitting behind a
            // live one still count until they reach the front.
            while (craters.Count > CraterCap)
            {
                var old = craters.Dequeue();
                if (old != null) Object.Destroy(old);
            }

            // Cracks radiating out.
            int lines = 4 + (int)(radius * 1.5f);
            for (var i = 0; i < lines; i++)
            {
                Vector3 dir = Quaternion.AngleAxis(i * 360f / lines + UnityEngine.Random.Range(-20f, 20f), Vector3.up) * Vector3.forward;
                var perp = Vector3.Cross(Vector3.up, dir);
                float len = radius * UnityEngine.Random.Range(1.1f, 1.8f);
                var points = new Vector3[5];
                for (var p = 0; p < points.Length; p++)
                {
                    // Points run from 30% to 100% of the crack length. The first point lies
                    // exactly on the ray and the rest drift sideways by up to ±12% of the length,
                    // all 0.04 above ground.
                    float t = Mathf.Lerp(0.3f, 1f, p / (float)(points.Length - 1));
                    points[p] = ground + dir * len * t + perp * (p == 0 ? 0f : UnityEngine.Random.Range(-0.12f, 0.12f) * len) + Vector3.up * 0.04f;
                }
                // Crack width is 5% of the radius, kept within 0.04–0.12.
                var c = BeamPiece(points, new Color(0.1f, 0.09f, 0.08f, 0.7f), Mathf.Clamp(radius * 0.05f, 0.04f, 0.12f), lasts * 0.8f, 0.4f);
                c.thinTo = 0.6f;
            }
        }

        /// <summary>
        /// Dust shoots outward from a horizontal circle, with `spread` serving as the start speed.
        /// For radius 3, spread is 7.2, size 2.7, lifetime 1.35 s and velocity limit 1.08. The low
        /// limit with damping makes the dust billow out and then hang.
        /// </summary>
        private static void CraterDust(Vector3 ground, float radius)
        {
            if (!MC_FxBudget.Allow()) return;
            float spread = Mathf.Clamp(radius * 2.4f, 1.5f, 14f);
            var ps = NewSystem("MC_CraterDust", ground + Vector3.up * 0.25f, new Color(0.6f, 0.55f, 0.47f, 0.5f),
                Mathf.Clamp(radius * 0.9f, 0.7f, 6f), Mathf.Clamp(0.9f + radius * 0.15f, 1f, 2.2f), spread, -0.03f);
            var m = ps.main;
            m.startColor = new ParticleSystem.MinMaxGradient(new Color(0.55f, 0.5f, 0.43f, 0.45f), new Color(0.7f, 0.65f, 0.58f, 0.35f));
            m.startRotation = new ParticleSystem.MinMaxCurve(0f, Mathf.PI * 2f);
            ps.transform.rotation = Quaternion.Euler(90f, 0, 0);
            var shape = ps.shape;
            shape.shapeType = ParticleSystemShapeType.Circle;
            shape.radius = Mathf.Max(0.1f, radius * 0.4f);
            shape.radiusThickness = 0f;
            var sizeo = ps.sizeOverLifetime;
            // Replaces the shrinking curve that NewSystem set, so dust grows from half to 1.4
            // times its start size. The module is already enabled there.
            sizeo.size = new ParticleSystem.MinMaxCurve(1f, AnimationCurve.Linear(0f, 0.5f, 1f, 1.4f));
            var lv = ps.limitVelocityOverLifetime;
            lv.enabled = true;
            lv.limit = spread * 0.15f;
            lv.dampen = 0.15f;
            var r = ps.GetComponent<ParticleSystemRenderer>();
            if (MC_ProcTex.On) MC_ProcTex.Sheet(ps, MC_ProcTex.Smoke, false);
            else r.material = Mat(MC_FxMat.Tex("smoke"), false);
            r.sortingFudge = 2f;
            // The burst has (10 + 3 × radius) × the particle multiplier particles after the
            // budget, so radius 3 gives 19 at multiplier 1. The result is clamped to 3 to
            // CraterCap.
            ps.emission.SetBursts(new[] { new ParticleSystem.Burst(0f,
                (short)Mathf.Clamp(MC_FxBudget.Particles(Mathf.RoundToInt((10f + radius * 3f) * MC_CombatHooks.Particles), ground), 3, CraterCap)) });
            ps.Play();
            MC_FxBudget.Track(ps.gameObject);
            Object.Destroy(ps.gameObject, 3.5f);
        }

        /// <summary>A short-lived point light — for the flash of a blast or a lightning hit.</summary>
        public static void Flash(Vector3 pos, Color colour, float range = 8f, float intensity = 4f, float life = 0.25f)
        {
            // Range is scaled before the budget check. When MC_Photo.Safe is false, the flash is
            // capped to intensity 1.2 and stretched to last at least 0.4 s.
            range *= MC_KitRunner.FxScale;
            if (!MC_Photo.Safe) { intensity = Mathf.Min(intensity, 1.2f); life = Mathf.Max(life, 0.4f); }
            if (!MC_FxBudget.Allow()) return;
            var go = new GameObject("MC_Flash") { transform = { position = pos } };
            var l = go.AddComponent<Light>();
            l.type = LightType.Point;
            l.color = colour;
            l.range = range;
            l.intensity = intensity;
            l.shadows = LightShadows.None;
            MC_FxBudget.Track(go);
            MC_KitRunner.Instance.StartCoroutine(FadeLight(l, life));
            // A bright, strong flash also gets a soft glow behind the light.
            if (Bright(colour) && intensity >= 2f)
            {
                var c = colour;
                c.a = Mathf.Clamp01(intensity / 6f) * 0.8f;
                Glow(pos, c, Mathf.Clamp(range * 0.35f, 1f, 7f), Mathf.Clamp(life * 1.3f, 0.12f, 0.6f));
            }
        }

        /// <summary>
        /// Fades intensity linearly to zero over `life` seconds of game time, so slow motion
        /// lengthens the fade. It then destroys the light object. A zero or negative life skips the
        /// loop and destroys the light at once.
        /// </summary>
        internal static IEnumerator FadeLight(Light l, float life)
        {
            float start = l.intensity;
            float t0 = Time.time;
            while (l != null && Time.time < t0 + life)
            {
                l.intensity = start * (1f - (Time.time - t0) / life);
                yield return null;
            }
            if (l != null) Object.Destroy(l.gameObject);
        }

        /// <summary>An energy orb: a bright glowing sphere with a trail and a point light.</summary>
        public static GameObject Orb(Color colour, float size, bool trail = true)
        {
            // Tries three builds in order: a cel orb body when the cel style is active, a bundled
            // rim-shader orb when the shader and both ring textures exist, and finally two
            // primitive spheres. Each build adds a point light of range 5 × size + 3 (size 0.5
            // gives 5.5), an MC_OrbPulse, an optional trail and a 20 s self-destruct. The caller
            // positions and moves the orb.
            var cel = MC_FxStyle.CelHere ? MC_CelKit.OrbBody(colour) : null;
            if (cel != null)
            {
                var light = cel.AddComponent<Light>();
                light.color = colour;
                light.range = size * 5f + 3f;
                light.intensity = 3f;
                light.shadows = LightShadows.None;
                cel.transform.localScale = Vector3.one * size;
                cel.AddComponent<MC_OrbPulse>();
                if (trail)
                {
                    var tr = cel.AddComponent<TrailRenderer>();
                    tr.time = 0.35f;
                    tr.widthMultiplier = 0.8f;
                    tr.widthCurve = AnimationCurve.Linear(0f, 1f, 1f, 0f);
                    tr.startColor = colour;
                    tr.endColor = new Color(colour.r, colour.g, colour.b, 0f);
                    tr.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
                    tr.generateLightingData = true;
                    // When MC_CelKit.Skin does not skin the trail, it falls back to the shared
                    // SoftTrail material.
                    if (!MC_CelKit.Skin(tr, colour)) tr.material = SoftTrail;
                }
                UnityEngine.Object.Destroy(cel, 20f);
                return cel;
            }
            // Prefer the rim-glow energy-orb shader from the bundle, recoloured to the spell colour.
            var orbRim = MC_FxMat.Bundled("UCPP/Rim");
            if (orbRim != null && MC_FxMat.Has("orb_swirl") && MC_FxMat.Has("orb_ring"))
                return EnergyOrb(colour, size, trail, orbRim);
            var go = new GameObject("MC_Orb");
            var core = GameObject.CreatePrimitive(PrimitiveType.Sphere);
            // CreatePrimitive adds a collider. Removing it keeps the orb out of physics contacts.
            Object.Destroy(core.GetComponent<Collider>());
            core.transform.SetParent(go.transform, false);
            core.GetComponent<MeshRenderer>().material = MC_OwnedMaterial.On(core, new Material(LineAdditive) { color = Color.white });
            core.GetComponent<MeshRenderer>().shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
            // The core and shell scales are relative to the root, which is later scaled by `size`,
            // so the core is 0.6 × size across and the shell 1.1 × size.
            core.transform.localScale = Vector3.one * 0.6f;
            core.GetComponent<MeshRenderer>().material.SetColor("_TintColor", Color.Lerp(colour, Color.white, 0.5f));

            var shell = GameObject.CreatePrimitive(PrimitiveType.Sphere);
            Object.Destroy(shell.GetComponent<Collider>());
            shell.transform.SetParent(go.transform, false);
            var sm = MC_OwnedMaterial.On(shell, new Material(LineAdditive));
            sm.SetColor("_TintColor", new Color(colour.r * 0.5f, colour.g * 0.5f, colour.b * 0.5f, 0.35f));
            shell.GetComponent<MeshRenderer>().material = sm;
            shell.GetComponent<MeshRenderer>().shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
            shell.transform.localScale = Vector3.one * 1.1f;

            var l = go.AddComponent<Light>();
            l.color = colour;
            l.range = size * 5f + 3f;
            l.intensity = 3f;
            l.shadows = LightShadows.None;
            go.transform.localScale = Vector3.one * size;
            go.AddComponent<MC_OrbPulse>();

            if (trail)
            {
                var tr = go.AddComponent<TrailRenderer>();
                tr.material = SoftTrail;
                tr.time = 0.35f;
                tr.widthMultiplier = 0.8f;
                tr.widthCurve = AnimationCurve.Linear(0f, 1f, 1f, 0f);
                tr.startColor = colour;
                tr.endColor = new Color(colour.r, colour.g, colour.b, 0f);
                tr.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
            }
            Object.Destroy(go, 20f);
            return go;
        }

        /// <summary>
        /// Bundled orb: a white core billboard, a rim-shaded sphere tinted to the spell colour, two
        /// counter-rotating ring billboards, a light and an optional trail. Its lifetime is the
        /// same 20 s as the other orb builds.
        /// </summary>
        private static GameObject EnergyOrb(Color colour, float size, bool trail, Shader rim)
        {
            var go = new GameObject("MC_Orb");
            var bright = Color.Lerp(colour, Color.white, 0.55f);
            // Bright core billboard.
            MC_Billboard.Make(go.transform, "core", new Color(1f, 1f, 1f, 0.9f), 0.75f, 0f, 0.08f);
            // The rim-shader shell, recoloured.
            var shell = GameObject.CreatePrimitive(PrimitiveType.Sphere);
            Object.Destroy(shell.GetComponent<Collider>());
            shell.name = "MC_OrbShell";
            shell.transform.SetParent(go.transform, false);
            var mat = MC_OwnedMaterial.On(shell, new Material(rim));
            mat.SetColor("_TintColor", colour);
            mat.SetFloat("_Power", 1.6f);
            mat.SetFloat("_Boost", 2.2f);
            mat.SetFloat("_Flicker", 0.55f);
            mat.SetFloat("_Inflate", 0f);
            mat.SetFloat("_Speed", 2.5f);
            var noise = MC_FxMat.Tex("noise");
            // The wrap mode is set on the returned noise texture itself so the scrolling noise
            // tiles. The change applies to every material using that texture.
            if (noise != null) { noise.wrapMode = TextureWrapMode.Repeat; mat.SetTexture("_NoiseTex", noise); }
            var sr = shell.GetComponent<MeshRenderer>();
            sr.sharedMaterial = mat;
            sr.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
            sr.receiveShadows = false;
            shell.transform.localScale = Vector3.one * 1.1f;
            // Two spinning rings.
            MC_Billboard.Make(go.transform, "orb_swirl", new Color(bright.r * 0.6f, bright.g * 0.6f, bright.b * 0.6f, 0.95f), 1.25f, 260f, 0f);
            MC_Billboard.Make(go.transform, "orb_ring", new Color(colour.r * 0.55f, colour.g * 0.55f, colour.b * 0.55f, 0.75f), 1.6f, -170f, 0.05f);
            var l = go.AddComponent<Light>();
            l.color = colour;
            l.range = size * 5f + 3f;
            l.intensity = 3f;
            l.shadows = LightShadows.None;
            go.transform.localScale = Vector3.one * size;
            go.AddComponent<MC_OrbPulse>();
            if (trail)
            {
                var tr = go.AddComponent<TrailRenderer>();
                tr.material = SoftTrail;
                tr.time = 0.35f;
                tr.widthMultiplier = 0.8f;
                tr.widthCurve = AnimationCurve.Linear(0f, 1f, 1f, 0f);
                tr.startColor = colour;
                tr.endColor = new Color(colour.r, colour.g, colour.b, 0f);
                tr.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
            }
            Object.Destroy(go, 20f);
            return go;
        }

        /// <summary>A semi-transparent dome around a point — a Wall of Light/Air.</summary>
        public static IEnumerator Dome(Vector3 ground, float radius, float seconds, Color colour,
            System.Func<bool> stop = null)
        {
            yield return MC_FxPlus.Shield(ground, radius, seconds, colour, stop);
        }

        /// <summary>A dome of rings (the gridwork) for walls and shields.</summary>
        public static IEnumerator RingDome(Vector3 ground, float radius, float seconds, Color colour,
            System.Func<bool> stop = null)
        {
            // Stacked latitude circles, alternate rings spinning opposite ways, drawn in world space.
            var lines = new List<LineRenderer>();
            const int arcs = 7;
            for (var i = 0; i < arcs; i++)
            {
                var lr = Line("MC_Dome", new Color(colour.r, colour.g, colour.b, 0.35f), 0.12f, 48);
                lr.loop = true;
                lines.Add(lr);
            }
            float t0 = Time.time;
            while (Time.time < t0 + seconds && (stop == null || !stop()))
            {
                float k = Mathf.Clamp01((Time.time - t0) / 0.4f);
                float spin = (Time.time - t0) * 20f;
                for (var i = 0; i < arcs; i++)
                {
                    // Latitudes run from 0° to about 77° in steps of 90/7°. For ring 3 at radius
                    // 4, the latitude is 38.6°, giving a ring radius of 3.13 at height 1.75 + 0.1.
                    float lat = i / (float)arcs * 90f * Mathf.Deg2Rad;
                    float r = Mathf.Cos(lat) * radius * k;
                    float h = Mathf.Sin(lat) * radius * 0.7f * k;
                    for (var p = 0; p < 48; p++)
                    {
                        // Even rings turn one way and odd rings the other, each offset by the same
                        // spin angle.
                        float lon = (p / 48f * 360f + spin * (i % 2 == 0 ? 1f : -1f)) * Mathf.Deg2Rad;
                        lines[i].SetPosition(p, ground + new Vector3(Mathf.Cos(lon) * r, h + 0.1f, Mathf.Sin(lon) * r));
                    }
                }
                yield return null;
            }
            foreach (var lr in lines) Object.Destroy(lr.gameObject);
        }
    }
}
