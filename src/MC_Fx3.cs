/*
 * Spawns short-lived combat visuals: projectile hits, a forward air-blast cone, a flame jet, a
 * fireball explosion, ice and rock spikes, and a stretching punch arm. Most effects combine
 * one-shot pieces from MC_FxPlus, MC_Vfx and MC_Feel with particle systems built here by the
 * shared System helper. Timed effects run as coroutines on the MC_KitRunner instance, because a
 * static class cannot start coroutines itself. AirBlast first fires Punch at the strike point,
 * then streams rings and dust over several frames. The crystal mesh and ice material are built on
 * first use, cached in static fields and shared by every ice and rock spike.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
namespace GarneNo
{
    public static class MC_Fx3
    {
        /// <summary>
        /// Looked up on each access, so coroutines always go to whatever runner instance currently
        /// exists.
        /// </summary>
        private static MC_KitRunner R => MC_KitRunner.Instance;
        // ---------- projectile hit ----------
        public static void Punch(Vector3 at, Vector3 dir, Color col, float power)
        {
            // Every size and count below scales with power, so it is bounded to 0.1–3 here; at
            // power 1 the white glow is 2.2 and the colored glow 3.6.
            power = Mathf.Clamp(power, 0.1f, 3f);
            // A zero or near-zero direction falls back to forward, so LookRotation and the later
            // cross products get a usable vector.
            dir = dir.sqrMagnitude > 0.001f ? dir.normalized : Vector3.forward;
            Quaternion rot = Quaternion.LookRotation(dir);
            MC_FxPlus.Glow(at, Color.white, 0.8f + 1.4f * power, 0.12f);
            MC_FxPlus.Glow(at, col, 1.2f + 2.4f * power, 0.22f, false);
            for (int k = 0; k < 2; k++) // expanding rings in a preserved spell-color ramp (white core first)
            {
                // With cel styling active and room available, a stylised air ring replaces the
                // quad ring, and continue skips the quad. It receives half of the quad's final
                // scale and a color ramp derived from col.
                if (MC_FxStyle.CelHere && MC_CelKit.Room()) { MC_CelKit.AirRing(at + dir * (0.2f + k * 0.35f) * power, dir, k == 0 ? Color.white : col, (1.2f + k * 1.3f) * (0.6f + power) * 0.5f, 0.22f + k * 0.1f, MC_FxStyle.RampFor(col)); continue; }
                var ring = MC_FxPlus.Piece("MC_PunchRing", MC_FxPlus.Quad, MC_FxPlus.RingTex, k == 0 ? Color.white : col, at + dir * (0.2f + k * 0.35f) * power, rot, 0.22f + k * 0.1f);
                // Each ring grows from 0.3 to (1.2 + 1.3k)(0.6 + power); at power 1 that is 1.92
                // for the white ring and 4.0 for the colored one.
                ring.from = Vector3.one * 0.3f; ring.to = Vector3.one * (1.2f + k * 1.3f) * (0.6f + power);
                ring.inFrac = 0.02f; ring.outFrac = 0.8f; ring.easePow = 4f;
            }
            // Streak count is 5 + 7·power: 12 at power 1 and 26 at the maximum of 3.
            int n = Mathf.RoundToInt(5f + 7f * power);
            // tan is perpendicular to dir. When dir is nearly vertical the cross product collapses
            // toward zero, so its squared length is checked and right is used instead.
            Vector3 tan = Vector3.Cross(dir, Vector3.up).normalized;
            if (tan.sqrMagnitude < 0.01f) tan = Vector3.right;
            // tan and tan2 span the plane across the hit direction, so cos/sin of a random angle
            // gives a random radial direction in that plane.
            Vector3 tan2 = Vector3.Cross(tan, dir);
            for (int i = 0; i < n; i++) // streaks: major outward, minor trailing back
            {
                float ang = Random.value * Mathf.PI * 2f;
                Vector3 major = (tan * Mathf.Cos(ang) + tan2 * Mathf.Sin(ang)) * Random.Range(0.25f, 0.8f) * (0.6f + power * 0.5f);
                // minor reaches 1.2–2.6 units back along the incoming direction plus the radial
                // offset. Each beam therefore runs from behind the hit to just short of it,
                // reading as a trailing streak.
                Vector3 minor = -dir * Random.Range(1.2f, 2.6f) * (0.7f + power * 0.5f) + major;
                MC_FxPlus.Beam(new[] { at + minor, at - dir * 0.3f + major * 0.4f }, new Color(1, 1, 1, 0.75f),
                    Random.Range(0.03f, 0.07f) * (0.7f + power * 0.3f), 0.13f, 0.9f);
            }
            MC_FxPlus.Streaks(at, MC_FxPlus.Hot(col, 0.4f), Mathf.RoundToInt(8f + 14f * power), 6f + 6f * power, 0.3f, 0.08f, 0.6f);
            var gp = MC_PFx.Ground(at);
            // Ground dust and a shockwave appear only when the hit is less than 1.6 units above
            // the ground point and power exceeds 0.4.
            if (at.y - gp.y < 1.6f && power > 0.4f)
            {
                MC_FxPlus.Shockwave(gp, 0.3f, 1.2f + 1.8f * power, Dust, 0.45f);
                MC_Vfx.Burst(gp + Vector3.up * 0.15f, Dust, Mathf.RoundToInt(6f + 10f * power), 2f + 2f * power, 0.4f, 0.7f, -0.05f, 0.4f);
            }
            // Camera shake is reserved for power above 0.6; at power 1 the two values passed are
            // 0.17 and 0.23.
            if (power > 0.6f) MC_CamShake.ShakeDir(dir, 0.05f + power * 0.12f, 0.15f + power * 0.08f);
        }
        // ---------- melee "air blast" cone (punch impact) ----------
        // A broad, fast shockwave fan erupting forward: star streaks + several
        // expanding rings travelling along the direction + a dust cloud at the
        // far end. `angleDeg` = full cone angle.
        public static void AirBlast(Vector3 origin, Vector3 dir, float reach, float angleDeg, Color col, float power)
        {
            // Returns immediately; the blast unfolds over roughly half a second on the runner.
            R.StartCoroutine(AirBlastRoutine(origin, dir, reach, angleDeg, col, power));
        }
        private static IEnumerator AirBlastRoutine(Vector3 origin, Vector3 dir, float reach, float angleDeg, Color col, float power)
        {
            dir = MC_UnitOps.Flat(dir);
            var face = Quaternion.LookRotation(dir);
            // spread is the cone's half-width per unit of distance. A 90° cone gives tan(45°) = 1,
            // so at 4 units ahead the fan is 4 units wide on each side. The angle is bounded to
            // 5–160° so the tangent stays finite.
            float spread = Mathf.Tan(Mathf.Clamp(angleDeg, 5f, 160f) * 0.5f * Mathf.Deg2Rad); // half-width / length
            // The blast opens with a regular projectile-hit burst placed 0.8 units in front of the
            // origin.
            Punch(origin + dir * 0.8f, dir, col, power); // tight initial bite
            MC_Vfx.Flash(origin + dir * 2f, col, reach, 5f + 3f * power, 0.35f);
            // A crisp, *sharp* fan of bright beams bursting out from the strike,
            // plus a few restrained expanding rings travelling along the blast.
            Vector3 side = Vector3.Cross(Vector3.up, dir);
            // 18 + 30·power beams, e.g. 48 at power 1.
            int beams = Mathf.RoundToInt(18f + 30f * power);
            for (int i = 0; i < beams; i++)
            {
                float d0 = Random.Range(0.5f, reach * 0.35f);
                // The far end lies 35–80% of reach beyond the near end, so a beam can extend up to
                // about 1.15 × reach.
                float d1 = d0 + Random.Range(reach * 0.35f, reach * 0.8f);
                float side0 = Random.Range(-1f, 1f);
                float up = Random.Range(-0.3f, 1f);
                // Both ends share the same side and up factors and scale them by spread times
                // their own distance. Each beam therefore lies on one ray out of the origin,
                // inside the cone. The up range −0.3..1 tilts most beams upward.
                Vector3 p0 = origin + dir * d0 + (side * side0 + Vector3.up * up) * spread * d0;
                Vector3 p1 = origin + dir * d1 + (side * side0 + Vector3.up * up) * spread * d1;
                MC_FxPlus.Beam(new[] { p0, p1 }, new Color(1, 1, 1, Random.Range(0.35f, 0.75f)),
                    Random.Range(0.04f, 0.12f) * (0.6f + power * 0.4f), Random.Range(0.18f, 0.35f), 0.9f);
            }
            int rings = 6;
            for (int i = 0; i < rings; i++)
            {
                // Rings are spaced evenly from 12% to 100% of reach; with 6 rings the positions
                // are 0.12, 0.296, 0.472, 0.648, 0.824 and 1.0 of reach.
                float ringAt = reach * (0.12f + 0.88f * i / (rings - 1));
                // The ring size follows the cone's half-width at that distance, plus 0.6 so the
                // nearest ring is never tiny.
                float ringHalf = spread * ringAt + 0.6f;
                var ringPiece = MC_FxPlus.Piece("MC_AirRing", MC_FxPlus.Quad, MC_FxPlus.RingTex, i % 2 == 0 ? Color.white : col,
                    origin + dir * ringAt + Vector3.up * 0.4f, face, 0.32f);
                ringPiece.from = Vector3.one * ringHalf * 1.2f; ringPiece.to = Vector3.one * ringHalf * 2.6f;
                ringPiece.inFrac = 0.04f; ringPiece.outFrac = 0.85f; ringPiece.easePow = 4f;
                // The 25 ms wait between rings makes them appear one after another, travelling
                // outward.
                yield return new WaitForSeconds(0.025f);
            }
            // Ground dust blooming outward along the direction.
            Vector3 g0 = MC_PFx.Ground(origin);
            // The dust phase lasts 0.35 s of game time, with bursts every 0.04 s, so about 9
            // rounds are emitted.
            float t0 = Time.time, travel = 0.35f;
            while (Time.time < t0 + travel)
            {
                // f runs from 0 toward 1 over the phase and moves the dust front from the origin
                // toward full reach.
                float f = (Time.time - t0) / travel;
                float ringAt2 = reach * f;
                float half = spread * ringAt2 + 0.5f;
                // Five bursts across the fan: k·0.5 places them at −1, −0.5, 0, 0.5 and 1 times
                // the current half-width.
                for (int k = -2; k <= 2; k++) // earthy rolling haze along the path
                    MC_Vfx.Burst(MC_PFx.Ground(g0 + dir * ringAt2 + side * half * k * 0.5f) + Vector3.up * 0.2f,
                        Dust, 3, 2.5f + power, 0.6f, 0.8f, -0.08f, 0.3f);
                yield return new WaitForSeconds(0.04f);
            }
            // Settling cloud where the fan ends.
            MC_Vfx.Burst(MC_PFx.Ground(g0 + dir * reach) + Vector3.up * 0.3f, new Color(0.4f, 0.34f, 0.28f, 1f),
                Mathf.RoundToInt(10f + 20f * power), 5f + 4f * power, 0.25f, 1.1f, 1.4f, spread * reach * 0.5f);
            var trail = new Vector3[6];
            // Six ground-snapped points from 10% to 100% of reach, lifted 0.04 so the scorch line
            // sits just above the surface.
            for (int i = 0; i < trail.Length; i++) trail[i] = MC_PFx.Ground(g0 + dir * reach * (0.1f + 0.9f * i / (trail.Length - 1))) + Vector3.up * 0.04f;
            var tr = MC_FxPlus.BeamPiece(trail, new Color(0.08f, 0.06f, 0.05f, 0.75f), 0.5f + power * 0.5f, 4f, 0.5f);
            // The scorch beam narrows toward its far end, to 0.6 of its width.
            tr.thinTo = 0.6f;
        }
        // ---------- flame jet ----------
        private static Gradient FireGradient(Color col)
        {
            // The color runs from near-white at birth, through orange blended with col, to a dark
            // ember red. Alpha rises from 0 to full by 8% of life and fades to 0 at death.
            var g = new Gradient();
            g.SetKeys(new[] {
                new GradientColorKey(new Color(1f, 0.97f, 0.85f), 0f),
                new GradientColorKey(Color.Lerp(new Color(1f, 0.75f, 0.2f), col, 0.4f), 0.2f),
                new GradientColorKey(Color.Lerp(new Color(1f, 0.35f, 0.05f), col, 0.5f), 0.55f),
                new GradientColorKey(new Color(0.35f, 0.08f, 0.03f), 1f) },
                new[] { new GradientAlphaKey(0f, 0f), new GradientAlphaKey(1f, 0.08f), new GradientAlphaKey(0.7f, 0.6f), new GradientAlphaKey(0f, 1f) });
            return g;
        }
        /// <summary>
        /// Creates a bare emitter for the fire effects. The system is stopped and cleared before
        /// configuration because Unity rejects changing main.duration while a system is playing.
        /// World simulation space keeps emitted particles in place if the object moves, and
        /// additive selects the glowing material over the soft-dot one.
        /// </summary>
        private static ParticleSystem System(string name, Vector3 at, Quaternion rot, bool additive)
        {
            var go = new GameObject(name);
            go.transform.SetPositionAndRotation(at, rot);
            var ps = go.AddComponent<ParticleSystem>();
            ps.Stop(true, ParticleSystemStopBehavior.StopEmittingAndClear);
            var r = go.GetComponent<ParticleSystemRenderer>();
            r.material = additive ? MC_Vfx.Additive : MC_FxPlus.Mat(MC_Vfx.SoftDot, false);
            r.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
            var m = ps.main;
            m.playOnAwake = false;
            m.simulationSpace = ParticleSystemSimulationSpace.World;
            m.maxParticles = 1500;
            return ps;
        }
        public static void FlameJet(Vector3 origin, Vector3 dir, float reach, float angleDeg, Color col, float seconds, float power = 1f)
        {
            dir = dir.normalized;
            var rot = Quaternion.LookRotation(dir);
            float life = 0.5f;
            var ps = System("MC_FlameJet", origin, rot, true);
            var m = ps.main;
            m.loop = true; m.duration = seconds;
            m.startLifetime = new ParticleSystem.MinMaxCurve(life * 0.7f, life);
            // Speeds are chosen so particles cover about the reach in one lifetime: reach 6 with
            // life 0.5 gives 9.6–13.2 units per second.
            m.startSpeed = new ParticleSystem.MinMaxCurve(reach / life * 0.8f, reach / life * 1.1f);
            m.startSize = new ParticleSystem.MinMaxCurve(0.35f * power, 0.7f * power);
            m.startRotation = new ParticleSystem.MinMaxCurve(0f, Mathf.PI * 2f);
            // The emission rate scales with power and with the global MC_CombatHooks.Particles
            // multiplier.
            var em = ps.emission; em.rateOverTime = 260f * power * MC_CombatHooks.Particles;
            var sh = ps.shape;
            sh.shapeType = ParticleSystemShapeType.Cone;
            // The shape angle is measured from the axis, so half of the full cone angle is used,
            // bounded to 2–60°.
            sh.angle = Mathf.Clamp(angleDeg * 0.5f, 2f, 60f);
            sh.radius = 0.15f;
            var cc = ps.colorOverLifetime; cc.enabled = true; cc.color = new ParticleSystem.MinMaxGradient(FireGradient(col));
            var so = ps.sizeOverLifetime; so.enabled = true;
            // Flames swell from 0.4× to 3.2× their start size over their life.
            so.size = new ParticleSystem.MinMaxCurve(1f, new AnimationCurve(new Keyframe(0f, 0.4f), new Keyframe(0.5f, 2.2f), new Keyframe(1f, 3.2f)));
            var nz = ps.noise; nz.enabled = true; nz.strength = 1.2f; nz.frequency = 0.8f; nz.scrollSpeed = 2f;
            // Particles faster than half the mean launch speed are damped by 8% per step, so the
            // jet slows and billows near its end.
            var lv = ps.limitVelocityOverLifetime; lv.enabled = true; lv.dampen = 0.08f; lv.limit = reach / life * 0.5f;
            ps.Play();
            // smoke loft above the flame
            var smoke = System("MC_FlameSmoke", origin + dir * reach * 0.4f, rot, false);
            var sm = smoke.main;
            sm.loop = true; sm.duration = seconds;
            sm.startLifetime = new ParticleSystem.MinMaxCurve(0.8f, 1.4f);
            sm.startSpeed = new ParticleSystem.MinMaxCurve(reach * 0.6f, reach * 1.1f);
            sm.startSize = new ParticleSystem.MinMaxCurve(0.8f * power, 1.6f * power);
            sm.startColor = new Color(0.12f, 0.1f, 0.09f, 0.45f);
            // The negative gravity modifier makes smoke drift upward.
            sm.gravityModifier = -0.08f;
            var se = smoke.emission; se.rateOverTime = 40f * power * MC_CombatHooks.Particles;
            var sham = smoke.shape;
            sham.shapeType = ParticleSystemShapeType.Cone; sham.angle = Mathf.Clamp(angleDeg * 0.5f, 5f, 60f);
            var scol = smoke.colorOverLifetime; scol.enabled = true;
            var sg = new Gradient();
            sg.SetKeys(new[] { new GradientColorKey(Color.white, 0f), new GradientColorKey(Color.white, 1f) },
                new[] { new GradientAlphaKey(0f, 0f), new GradientAlphaKey(1f, 0.25f), new GradientAlphaKey(0f, 1f) });
            scol.color = new ParticleSystem.MinMaxGradient(sg);
            var sso = smoke.sizeOverLifetime; sso.enabled = true;
            sso.size = new ParticleSystem.MinMaxCurve(1f, AnimationCurve.Linear(0f, 0.6f, 1f, 2.4f));
            smoke.Play();
            // Both systems loop, so these coroutines are what end them after the given seconds.
            R.StartCoroutine(StopAfter(ps, seconds));
            R.StartCoroutine(StopAfter(smoke, seconds));
            // The light flicker outlasts the jet by 0.3 s.
            MC_Feel.Flicker(origin + dir * reach * 0.4f + Vector3.up * 0.5f, new Color(1f, 0.5f, 0.15f), false, seconds + 0.3f, reach * 1.2f);
            // The muzzle glow lasts at most 0.4 s, even for longer jets.
            MC_FxPlus.Glow(origin, new Color(1f, 0.85f, 0.5f), 2f * power, Mathf.Min(0.4f, seconds), false);
            var trail = new Vector3[5];
            for (int i = 0; i < trail.Length; i++)
                trail[i] = MC_PFx.Ground(origin + dir * reach * (0.15f + 0.85f * i / (trail.Length - 1))) + Vector3.up * 0.04f;
            var dk = MC_FxPlus.BeamPiece(trail, new Color(0.07f, 0.04f, 0.02f, 0.7f), 1f * power, 5f, 0.5f);
            dk.thinTo = 0.4f;
            // A wide dark scorch and a narrow hot streak share the same path.
            var hot = MC_FxPlus.BeamPiece(trail, new Color(1f, 0.4f, 0.08f, 0.8f), 0.3f * power, 2f, 0.8f);
            hot.thinTo = 0.4f;
        }
        private static IEnumerator StopAfter(ParticleSystem ps, float seconds)
        {
            yield return new WaitForSeconds(seconds);
            // Skipped if the system was already destroyed. StopEmitting lets live particles
            // finish, and the 2 s destroy delay exceeds the longest particle lifetime used here
            // (1.4 s).
            if (ps != null) { ps.Stop(true, ParticleSystemStopBehavior.StopEmitting); Object.Destroy(ps.gameObject, 2f); }
        }
        // ---------- fireball ----------
        public static void Fireball(Vector3 at, float radius, Color col)
        {
            // Per-impact overrides.
            if (MC_TabsFx.Explosion(at, radius, col)) return;
            // Cel-styled burst; falls back to the particle sphere below.
            if (MC_CelRoute.Burst(at, col, radius)) return;
            // Bounded only after both override paths, so those receive the unclamped radius.
            radius = Mathf.Clamp(radius, 0.5f, 15f);
            // Bright colors with red at least equal to blue count as fire; others are lightened
            // 20% toward white for the body.
            bool hot = MC_FxPlus.Bright(col) && col.r >= col.b; // yellow/orange/red
            var body = hot ? col : Color.Lerp(col, Color.white, 0.2f);
            MC_FxPlus.Glow(at, Color.white, radius * 1.4f, 0.15f);
            MC_FxPlus.Glow(at, body, radius * 2.6f, 0.4f, false);
            // volumetric expanding sphere of fire/gas
            var ps = System("MC_Fireball", at, Quaternion.identity, true);
            var m = ps.main;
            // A non-looping system with zero rate and a single burst at t = 0.
            m.loop = false; m.duration = 0.2f;
            m.startLifetime = new ParticleSystem.MinMaxCurve(0.45f, 0.8f);
            m.startSpeed = new ParticleSystem.MinMaxCurve(radius * 1.5f, radius * 3.2f);
            m.startSize = new ParticleSystem.MinMaxCurve(radius * 0.35f, radius * 0.7f);
            m.startRotation = new ParticleSystem.MinMaxCurve(0f, Mathf.PI * 2f);
            var em = ps.emission; em.rateOverTime = 0f;
            // Burst count is (40 + 8·radius) × the particle multiplier, bounded to 10–300 so it
            // fits the short cast; radius 2 at multiplier 1 gives 56.
            em.SetBursts(new[] { new ParticleSystem.Burst(0f, (short)Mathf.Clamp(Mathf.RoundToInt((40f + radius * 8f) * MC_CombatHooks.Particles), 10, 300)) });
            var sh = ps.shape;
            sh.shapeType = ParticleSystemShapeType.Sphere;
            sh.radius = radius * 0.2f;
            var cc = ps.colorOverLifetime; cc.enabled = true;
            cc.color = new ParticleSystem.MinMaxGradient(FireGradient(body));
            var so = ps.sizeOverLifetime; so.enabled = true;
            so.size = new ParticleSystem.MinMaxCurve(1f, new AnimationCurve(new Keyframe(0f, 0.5f), new Keyframe(0.3f, 1.4f), new Keyframe(1f, 1.8f)));
            var lv = ps.limitVelocityOverLifetime; lv.enabled = true; lv.dampen = 0.25f; lv.limit = radius * 0.8f;
            ps.Play();
            // Destroyed after 2 s, longer than the 0.8 s maximum lifetime.
            Object.Destroy(ps.gameObject, 2f);
            // flash & shockwave on the ground
            var gp = MC_PFx.Ground(at);
            MC_FxPlus.Shockwave(gp, 0.3f, radius * 1.8f, Dust, 0.6f);
            MC_FxPlus.Shockwave(gp, 0.3f, radius * 1.2f, MC_FxPlus.Hot(body, 0.4f), 0.35f);
            MC_Vfx.Burst(gp + Vector3.up * 0.2f, new Color(0.38f, 0.32f, 0.27f, 1f),
                Mathf.RoundToInt(10f + radius * 5f), radius * 2.4f, 0.22f, 1.2f, 1.5f, radius * 0.3f);
            MC_FxPlus.Streaks(at, new Color(1f, 0.7f, 0.25f), Mathf.RoundToInt(20f + radius * 6f), radius * 4f, 0.6f, 0.12f, 0.9f);
            // billowing smoke
            var smo = new GameObject("MC_BlastSmoke"); smo.transform.position = at + Vector3.up * radius * 0.3f;
            // The smoke anchor lives for 5 s, and the puffs are attached to its transform.
            Object.Destroy(smo, 5f);
            MC_FxPlus.Puffs(smo.transform, new Color(0.16f, 0.14f, 0.13f, 0.6f),
                0.5f, 30f * radius, 1.2f + radius * 0.45f, 1.5f);
            // Feel layer: the blast blooms a point light, scorches the ground,
            // and flings a few glowing embers.
            MC_Feel.Flicker(at + Vector3.up * 1f, body, false, 0.8f, radius * 4f);
            // The scorch mark uses the fire element for hot colors and the blast element
            // otherwise.
            MC_Feel.Scar(gp, radius * 0.6f, hot ? MC_Element.Fire : MC_Element.Blast);
            MC_Feel.Embers(at, radius * 0.6f, 2f);
            // Shake scales with radius, bounded to 0.06–0.4; radius 5 gives 0.225.
            MC_CamShake.Shake(Mathf.Clamp(radius * 0.045f, 0.06f, 0.4f), 0.3f);
        }
        // ---------- ice spikes ----------
        private static Mesh crystal;
        private static Material iceMat;
        public static Mesh Crystal
        {
            get
            {
                // Built on first access and cached. The null check also rebuilds it if the mesh
                // was destroyed.
                if (crystal == null)
                {
                    // low-poly hexagonal prism with a pointed tip
                    var bot = new List<Vector3>(); var top = new List<Vector3>();
                    // Six bottom corners at radius 0.5 on y = 0, six top corners at radius 0.42 on
                    // y = 0.72, and a tip at y = 1. The unit height lets transform scale set the
                    // spike size directly.
                    for (int i = 0; i < 6; i++)
                    {
                        float a = i / 6f * Mathf.PI * 2f;
                        bot.Add(new Vector3(Mathf.Cos(a) * 0.5f, 0f, Mathf.Sin(a) * 0.5f));
                        top.Add(new Vector3(Mathf.Cos(a) * 0.42f, 0.72f, Mathf.Sin(a) * 0.42f));
                    }
                    Vector3 tip = new Vector3(0f, 1f, 0f);
                    var v = new List<Vector3>(); var t = new List<int>();
                    // Each triangle adds three new vertices rather than sharing them, so
                    // RecalculateNormals gives flat, faceted shading. Six sides of three triangles
                    // make 18 triangles and 54 vertices, with no bottom cap.
                    System.Action<Vector3, Vector3, Vector3> tri = (a, b, c) => { int k = v.Count; v.Add(a); v.Add(b); v.Add(c); t.Add(k); t.Add(k + 1); t.Add(k + 2); };
                    for (int i = 0; i < 6; i++)
                    {
                        // j wraps from 5 back to 0 to close the ring of sides.
                        int j = (i + 1) % 6;
                        tri(bot[i], top[i], top[j]); tri(bot[i], top[j], bot[j]);
                        tri(top[i], tip, top[j]);
                    }
                    crystal = new Mesh { name = "MC_Crystal" };
                    crystal.SetVertices(v); crystal.SetTriangles(t, 0); crystal.RecalculateNormals(); crystal.RecalculateBounds();
                    // HideAndDontSave keeps the generated mesh out of the hierarchy and out of
                    // saved scenes.
                    crystal.hideFlags = HideFlags.HideAndDontSave;
                }
                return crystal;
            }
        }
        public static Material Ice
        {
            get
            {
                if (iceMat == null)
                {
                    var sh = Shader.Find("Standard");
                    if (sh != null)
                    {
                        iceMat = new Material(sh);
                        // Mode 3 is the Standard shader's Transparent mode. The blend, ZWrite,
                        // keyword and render-queue settings below reproduce what that mode sets,
                        // using premultiplied alpha.
                        iceMat.SetFloat("_Mode", 3);
                        iceMat.SetInt("_SrcBlend", (int)UnityEngine.Rendering.BlendMode.One);
                        iceMat.SetInt("_DstBlend", (int)UnityEngine.Rendering.BlendMode.OneMinusSrcAlpha);
                        iceMat.SetInt("_ZWrite", 0);
                        iceMat.DisableKeyword("_ALPHATEST_ON"); iceMat.DisableKeyword("_ALPHABLEND_ON");
                        iceMat.EnableKeyword("_ALPHAPREMULTIPLY_ON");
                        iceMat.renderQueue = 3000;
                        iceMat.color = new Color(0.72f, 0.9f, 1f, 0.55f);
                        iceMat.SetFloat("_Glossiness", 0.95f); iceMat.SetFloat("_Metallic", 0.1f);
                        iceMat.EnableKeyword("_EMISSION"); iceMat.SetColor("_EmissionColor", new Color(0.12f, 0.25f, 0.35f));
                    }
                    else iceMat = MC_FxPlus.Mat(Texture2D.whiteTexture, false);
                    iceMat.hideFlags = HideFlags.HideAndDontSave;
                }
                return iceMat;
            }
        }
        public static MC_Crystal Spike(Vector3 basePos, Vector3 up, float height, float width, float life, float delay = 0f)
        {
            var go = new GameObject("MC_IceSpike");
            go.transform.position = basePos;
            // Aligns the mesh's up axis with the given direction, then adds a random spin about
            // that axis so neighbouring spikes do not look identical.
            go.transform.rotation = Quaternion.FromToRotation(Vector3.up, up) * Quaternion.Euler(0f, Random.value * 360f, 0f);
            go.AddComponent<MeshFilter>().sharedMesh = Crystal;
            var mr = go.AddComponent<MeshRenderer>(); mr.sharedMaterial = Ice; mr.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
            var cr = go.AddComponent<MC_Crystal>();
            cr.size = new Vector3(width, height, width);
            cr.life = life; cr.delay = delay;
            // The spike starts at zero scale. Its size, life and delay are handed to MC_Crystal.
            go.transform.localScale = Vector3.zero;
            return cr;
        }
        public static void IceCluster(Vector3 ground, float scale, float life, float delay = 0f)
        {
            // The integer Range excludes its maximum, so a cluster has 3 to 5 spikes.
            int count = Random.Range(3, 6);
            for (int i = 0; i < count; i++)
            {
                Vector2 o = Random.insideUnitCircle * 0.5f * scale;
                // Spikes farther from the center lean outward in proportion to their offset.
                Vector3 up = (Vector3.up + new Vector3(o.x, 0f, o.y) * 0.9f).normalized;
                // The first spike is made 25% taller, to act as the centerpiece.
                float h = Random.Range(1.1f, 2.8f) * scale * (i == 0 ? 1.25f : 1f);
                // Bases are sunk 0.1 below ground, and each spike's delay is 0.02 s later than the
                // previous one.
                Spike(ground + new Vector3(o.x, -0.1f, o.y), up, h, Random.Range(0.35f, 0.7f) * scale, life, delay + i * 0.02f);
            }
        }
        // ---------- rubber-arm punch ----------
        public static IEnumerator RubberPunch(DataHandler user, Vector3 target, Color skin, float thickness = 0.2f)
        {
            // A coroutine the caller must start itself; it ends without drawing anything if the
            // user or rig is missing.
            if (user == null || user.mainRig == null) yield break;
            // Without a right hand, the arm extends from the rig's root transform.
            var hand = user.rightHand != null ? user.rightHand : user.mainRig.transform;
            var go = new GameObject("MC_RubberArm");
            var lr = go.AddComponent<LineRenderer>();
            lr.sharedMaterial = MC_Stands.Solid;
            lr.positionCount = 12;
            lr.widthMultiplier = thickness;
            lr.numCapVertices = 4;
            lr.startColor = lr.endColor = skin;
            lr.useWorldSpace = true;
            var fist = MC_Stands.Part(go.transform, MC_Stands.Sphere, MC_Stands.Solid, skin, Vector3.zero, Vector3.one * thickness * 2.4f, default, true);
            // Extend 0.07 s, hold 0.04 s, retract 0.12 s: 0.23 s in total.
            float outT = 0.07f, holdT = 0.04f, backT = 0.12f;
            float t0 = Time.time;
            // The loop also stops early if the hand object is destroyed.
            while (Time.time < t0 + outT + holdT + backT && hand != null)
            {
                float el = Time.time - t0;
                // f goes 0→1 while extending, stays 1 while holding, then falls back to 0. For
                // example, 0.035 s in gives 0.5, and 0.17 s in gives 1 − 0.06/0.12 = 0.5.
                float f = el < outT ? el / outT : el < outT + holdT ? 1f : 1f - (el - outT - holdT) / backT;
                Vector3 s = hand.position;
                Vector3 e = Vector3.Lerp(s, target, f);
                Vector3 dir = e - s; Vector3 perp = Vector3.Cross(dir.normalized, Vector3.up);
                for (int i = 0; i < 12; i++)
                {
                    float u = i / 11f;
                    // The sin(u·π) factor is zero at both ends, so the shoulder and fist stay
                    // anchored. The wobble travels over time and shrinks to half as the arm
                    // reaches full stretch.
                    Vector3 wob = perp * Mathf.Sin(u * Mathf.PI * 2f + el * 30f) * 0.08f * (1f - f * 0.5f) * Mathf.Sin(u * Mathf.PI);
                    lr.SetPosition(i, Vector3.Lerp(s, e, u) + wob);
                }
                fist.position = e;
                yield return null;
            }
            Object.Destroy(go);
        }
        // ---------- rock spike (rubble-colored crystal) ----------
        public static void RockSpike(Vector3 ground, float height, float width, float life)
        {
            var go = new GameObject("MC_RockSpike");
            go.transform.position = ground + Vector3.down * 0.1f;
            // Tilted up to 18° on both horizontal axes with a random yaw; unlike ice spikes there
            // is no delay.
            go.transform.rotation = Quaternion.Euler(Random.Range(-18f, 18f), Random.value * 360f, Random.Range(-18f, 18f));
            go.AddComponent<MeshFilter>().sharedMesh = Crystal;
            go.AddComponent<MeshRenderer>().sharedMaterial = MC_Debris.RockMat;
            var cr = go.AddComponent<MC_Crystal>();
            cr.size = new Vector3(width, height, width);
            cr.life = life;
            cr.rock = true; // dark rims are settled rock, not ice
            go.transform.localScale = Vector3.zero;
        }
        /// <summary>
        /// The shared dust tint for hit shockwaves, the air-blast haze and fireball ground rings.
        /// </summary>
        private static readonly Color Dust = new Color(0.68f, 0.62f, 0.54f, 0.85f);
    }
}
