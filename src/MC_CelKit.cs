// UCPP - anime cel effects kit: custom particle cel shader, toon ramps, bundled art meshes, and the built-in combat effects (slashes, shockwaves, bursts, impacts, auras)
using System;
using System.Collections.Generic;
using HarmonyLib;
using UnityEngine;

namespace GarneNo
{
    // Every effect draws with one cel shader: value bands read off a luminance ramp in one of sixteen ramps, an inner outline, rim tint, and a UV erosion test. Particles use the same shader on real Unity particles. Shared meshes and materials, one property block per draw, a hard budget; every draw null-checks the bundle, so a missing asset means that one effect quietly does not spawn.
    public static class MC_CelKit
    {
        /// <summary>
        /// Latch that makes Load run at most once: after a failed load, Ready keeps answering false
        /// without searching the bundle again.
        /// </summary>
        private static bool tried;
        private static Shader shader;
        /// <summary>
        /// Ready tests only this material, so it stays null until Load has found the shader and
        /// every required asset and built both materials, and it is set back to null when Load
        /// throws.
        /// </summary>
        internal static Material alphaMat;
        internal static Material addMat;
        /// <summary>
        /// One texture holds all ramp rows stacked vertically; Row turns a ramp into the V
        /// coordinate of its row.
        /// </summary>
        internal static Texture2D ramps;
        internal static Texture2D perlin;
        internal static Texture2D voronoi;
        internal static Texture2D streak;
        internal static Texture2D smokeTex;
        internal static Texture2D sparkTex;
        /// <summary>
        /// Of the meshes, only slashMid, ring, ball and tube are required by Load. Any other may be
        /// null, and Add and Draw then return without drawing, so only the effect that uses it is
        /// lost.
        /// </summary>
        internal static Mesh slashThin;
        internal static Mesh slashMid;
        internal static Mesh slashWide;
        internal static Mesh ring;
        internal static Mesh tornado;
        internal static Mesh star;
        internal static Mesh bolt;
        internal static Mesh crack;
        internal static Mesh dome;
        internal static Mesh portal;
        internal static Mesh tube;
        internal static Mesh ball;
        /// <summary>
        /// One block shared by every mesh draw and by Skin and Part. Block rewrites all twenty-six
        /// property IDs below on each call, so no value from an earlier draw carries into the next.
        /// </summary>
        private static MaterialPropertyBlock mpb;

        /// <summary>
        /// Property IDs are looked up once here so that each per-draw Set call avoids a string
        /// lookup.
        /// </summary>
        private static readonly int P_MainTex = Shader.PropertyToID("_MainTex");
        private static readonly int P_Noise1 = Shader.PropertyToID("_Noise1");
        private static readonly int P_Noise2 = Shader.PropertyToID("_Noise2");
        private static readonly int P_N1 = Shader.PropertyToID("_N1");
        private static readonly int P_N2 = Shader.PropertyToID("_N2");
        private static readonly int P_NoiseMix = Shader.PropertyToID("_NoiseMix");
        private static readonly int P_Seed = Shader.PropertyToID("_Seed");
        private static readonly int P_RampRow = Shader.PropertyToID("_RampRow");
        private static readonly int P_Color = Shader.PropertyToID("_Color");
        private static readonly int P_Boost = Shader.PropertyToID("_Boost");
        private static readonly int P_Steps = Shader.PropertyToID("_Steps");
        private static readonly int P_Bias = Shader.PropertyToID("_ValueBias");
        private static readonly int P_UFall = Shader.PropertyToID("_UFall");
        private static readonly int P_VFall = Shader.PropertyToID("_VFall");
        private static readonly int P_Profile = Shader.PropertyToID("_Profile");
        private static readonly int P_Erode = Shader.PropertyToID("_Erode");
        private static readonly int P_AgeErode = Shader.PropertyToID("_AgeErode");
        private static readonly int P_AlphaErode = Shader.PropertyToID("_AlphaErode");
        private static readonly int P_Cut = Shader.PropertyToID("_Cut");
        private static readonly int P_Reveal = Shader.PropertyToID("_Reveal");
        private static readonly int P_Outline = Shader.PropertyToID("_Outline");
        private static readonly int P_Rim = Shader.PropertyToID("_Rim");
        private static readonly int P_RimPow = Shader.PropertyToID("_RimPow");
        private static readonly int P_VertOffset = Shader.PropertyToID("_VertOffset");
        private static readonly int P_Polar = Shader.PropertyToID("_Polar");
        private static readonly int P_Twist = Shader.PropertyToID("_PolarTwist");
        /// <summary>
        /// Reveal value for a piece with no sweep and no tail. It matches what DrawAll computes
        /// when sweep is 0 (2, past the end) and when tailFrom is never reached (-1).
        /// </summary>
        private static readonly Vector4 NoReveal = new Vector4(2, -1, 0, 0);

        /// <summary>
        /// Reading Ready is also what triggers the lazy load, so the first effect call of any kind
        /// pays for the bundle search.
        /// </summary>
        public static bool Ready
        {
            get
            {
                if (!tried) { tried = true; Load(); }
                return alphaMat != null;
            }
        }
        /// <summary>
        /// Finds the shader first and stops if it is missing. It then looks up all textures and
        /// meshes, checks the six it cannot work without, and builds the materials last, so
        /// alphaMat is only non-null when everything before it succeeded.
        /// </summary>
        private static void Load()
        {
            try
            {
                shader = MC_FxMat.Bundled("UCPP/CelFx");
                if (shader == null) { MC_Log.Info("UC++ : anime cel effects: shader UCPP/CelFx not in the effect bundle; Classic look only"); return; }
                ramps = MC_Bundles.Find<Texture2D>("celfx_ramps");
                perlin = MC_Bundles.Find<Texture2D>("celfx_perlin");
                voronoi = MC_Bundles.Find<Texture2D>("celfx_voronoi");
                streak = MC_Bundles.Find<Texture2D>("celfx_streak");
                smokeTex = MC_Bundles.Find<Texture2D>("celfx_smoke");
                sparkTex = MC_Bundles.Find<Texture2D>("celfx_spark");
                slashThin = MC_Bundles.Find<Mesh>("celfx_slash_thin");
                slashMid = MC_Bundles.Find<Mesh>("celfx_slash_mid");
                slashWide = MC_Bundles.Find<Mesh>("celfx_slash_wide");
                ring = MC_Bundles.Find<Mesh>("celfx_ring");
                tornado = MC_Bundles.Find<Mesh>("celfx_tornado");
                star = MC_Bundles.Find<Mesh>("celfx_star");
                bolt = MC_Bundles.Find<Mesh>("celfx_bolt");
                crack = MC_Bundles.Find<Mesh>("celfx_crack");
                dome = MC_Bundles.Find<Mesh>("celfx_dome");
                portal = MC_Bundles.Find<Mesh>("celfx_portal");
                tube = MC_Bundles.Find<Mesh>("celfx_tube");
                ball = MC_Bundles.Find<Mesh>("celfx_ball");
                // Missing voronoi or streak textures fall back to perlin elsewhere, and missing
                // optional meshes only disable their own effects, so just these six stop the kit.
                if (ramps == null || perlin == null || slashMid == null || ring == null || ball == null || tube == null)
                    { Debug.LogWarning("UC++ : anime cel effects: bundle assets missing (celfx_*); Classic look only"); return; }
                // The additive material is built first, so by the time alphaMat, the Ready flag,
                // is set, both materials exist.
                addMat = Make(true);
                alphaMat = Make(false);
                MC_Log.Info("UC++ : anime cel effects kit loaded");
            }
            catch (Exception e) { Debug.LogWarning("UC++ : anime cel effects: " + e.Message); alphaMat = null; }
        }
        /// <summary>
        /// Builds one of the two shared materials. Both read the same ramp and noise textures and
        /// differ only in destination blend factor, render queue and name.
        /// </summary>
        private static Material Make(bool additive)
        {
            var m = new Material(shader) { hideFlags = HideFlags.HideAndDontSave, name = additive ? "UCPP_CelAdd" : "UCPP_CelAlpha" };
            m.SetTexture("_Ramp", ramps);
            m.SetTexture("_Noise1", perlin);
            // A missing voronoi texture falls back to perlin so the second noise slot is never
            // empty.
            m.SetTexture("_Noise2", voronoi ?? perlin);
            // The blend values are UnityEngine.Rendering.BlendMode numbers: 5 SrcAlpha as the
            // source, 1 One for additive glow, 10 OneMinusSrcAlpha for normal alpha blending.
            m.SetFloat("_SrcBlend", 5f);                    // SrcAlpha
            m.SetFloat("_DstBlend", additive ? 1f : 10f);    // One : OneMinusSrcAlpha
            // Culling off draws both faces of the flat cards, and ZWrite off keeps overlapping
            // transparent layers from hiding each other.
            m.SetFloat("_Cull", 0f);
            m.SetFloat("_ZWrite", 0f);
            // Above the transparent queue so the effects draw on top of other transparent parts.
            m.renderQueue = additive ? 3010 : 3005;
            return m;
        }
        /// <summary>
        /// Maps a ramp to the centre of its texel row counted from the top of a sixteen-row
        /// texture; Auto is treated as Neutral. Index 0 gives (15 + 0.5) / 16 = 0.96875, and index
        /// 15 gives 0.5 / 16 = 0.03125.
        /// </summary>
        internal static float Row(MC_FxStyle.Ramp r) { var i = (int)(r == MC_FxStyle.Ramp.Auto ? MC_FxStyle.Ramp.Neutral : r); return (15 - i + 0.5f) / 16f; }
        /// <summary>
        /// Fills the shared block from a preset plus the per-draw tint, erosion, reveal and seed,
        /// and returns that same instance. The caller must hand it to a draw or renderer before the
        /// next Block call overwrites it.
        /// </summary>
        internal static MaterialPropertyBlock Block(Preset p, MC_FxStyle.Ramp ramp, Color tint, float erode, Vector4 reveal, float seed, Texture shape = null)
        {
            if (mpb == null) mpb = new MaterialPropertyBlock();
            // Without a shape texture the white texture is used, so the mesh's own UVs and the
            // noise alone shape the cut.
            mpb.SetTexture(P_MainTex, shape ?? Texture2D.whiteTexture);
            // The preset chooses the second noise: voronoi cells, or the streak texture; either
            // falls back to perlin when missing.
            mpb.SetTexture(P_Noise2, p.voronoi ? (voronoi ?? perlin) : (streak ?? perlin));
            mpb.SetTexture(P_Noise1, perlin);
            mpb.SetVector(P_N1, p.n1); mpb.SetVector(P_N2, p.n2); mpb.SetFloat(P_NoiseMix, p.noiseMix);
            mpb.SetFloat(P_Seed, seed);
            mpb.SetFloat(P_RampRow, Row(ramp == MC_FxStyle.Ramp.Auto ? MC_FxStyle.Ramp.Neutral : ramp));
            mpb.SetColor(P_Color, tint); mpb.SetFloat(P_Boost, p.boost); mpb.SetFloat(P_Steps, p.steps); mpb.SetFloat(P_Bias, p.bias);
            mpb.SetFloat(P_UFall, p.uFall); mpb.SetFloat(P_VFall, p.vFall); mpb.SetFloat(P_Profile, p.profile);
            // Mesh pieces never erode by age; erosion comes only from the erode argument that
            // DrawAll computes. Particles set a nonzero age erosion in BlockFor instead.
            mpb.SetFloat(P_Erode, erode); mpb.SetFloat(P_AgeErode, 0f); mpb.SetFloat(P_AlphaErode, 1f); mpb.SetFloat(P_Cut, p.cut);
            mpb.SetVector(P_Reveal, reveal); mpb.SetFloat(P_Outline, p.outline); mpb.SetFloat(P_Rim, p.rim); mpb.SetFloat(P_RimPow, p.rimPow);
            mpb.SetFloat(P_VertOffset, p.vertOffset); mpb.SetFloat(P_Polar, p.polar); mpb.SetFloat(P_Twist, p.twist);
            return mpb;
        }
        /// <summary>
        /// Immediate one-frame draw outside the piece pool. It takes no budget slot, has no reveal
        /// or tail, and must be called again every frame to stay visible, as AuraTick does.
        /// </summary>
        internal static void Draw(Mesh mesh, Preset p, MC_FxStyle.Ramp ramp, Color tint, Vector3 pos, Quaternion rot, Vector3 scale, float erode, float seed)
        {
            if (mesh == null || !Ready) return;
            Graphics.DrawMesh(mesh, Matrix4x4.TRS(pos, rot, scale), p.additive ? addMat : alphaMat, 0, null, 0, Block(p, ramp, tint, erode, NoReveal, seed), UnityEngine.Rendering.ShadowCastingMode.Off, false);
        }
        // Effect budget: the live cap tracks MC_CombatHooks.Quality (never below 40%). The piece pool is fixed and array-backed (struct copies, nothing boxed per frame for the GC to collect), and the capacity doubles as the engine cap.
        private static readonly Piece[] pieces = new Piece[Capacity];
        /// <summary>
        /// Size of the fixed piece array and the upper bound of Cap.
        /// </summary>
        private const int Capacity = 384;
        /// <summary>
        /// Live cap from the quality setting. Quality 0.5 gives 384 × 0.5 = 192 pieces; Quality 0.2
        /// is clamped to 0.4, and 153.6 rounds to 154; anything above 1 stays at 384.
        /// </summary>
        private static int Cap { get { return Mathf.RoundToInt(Capacity * Mathf.Clamp(MC_CombatHooks.Quality, 0.4f, 1f)); } }
        /// <summary>
        /// live counts alive slots and is what Add compares with Cap. cursor is where the next
        /// free-slot search starts, so slots are handed out round-robin rather than always from
        /// index 0.
        /// </summary>
        private static int live, cursor;
        /// <summary>
        /// Public read of the alive count, for callers that want to gauge load.
        /// </summary>
        public static int Live { get { return live; } }

        /// <summary>
        /// Presets are shared class instances: every piece stores a reference, not a copy, so
        /// changing a field here changes every live and future piece that uses it.
        /// </summary>
        public static readonly Preset BladeP = new Preset { n1 = new Vector4(3, 1, -2.5f, 0), n2 = new Vector4(6, 2, -4f, 0.5f), vFall = -0.9f, bias = -0.5f, outline = 0.07f, cut = 0.1f, steps = 4f };
        public static readonly Preset BladeCoreP = new Preset { n1 = new Vector4(3, 1, -3f, 0), vFall = -1.2f, bias = -0.2f, cut = 0.55f, steps = 2f, additive = true, boost = 1.4f };
        public static readonly Preset RingP = new Preset { n1 = new Vector4(4, 1, 0.6f, 0), n2 = new Vector4(9, 1.5f, -0.8f, 0), vFall = -0.8f, bias = -0.45f, outline = 0.06f, cut = 0.14f, voronoi = true };
        public static readonly Preset RingAddP = new Preset { n1 = new Vector4(6, 1, 1.2f, 0), vFall = -1.4f, bias = -0.4f, cut = 0.45f, steps = 2f, additive = true, boost = 1.3f };
        public static readonly Preset BallP = new Preset { n1 = new Vector4(3, 2, 0.4f, -1.2f), n2 = new Vector4(5, 4, -0.3f, -2f), voronoi = true, rim = -0.6f, rimPow = 1.5f, bias = 0.25f, outline = 0.05f, vertOffset = 0.07f, cut = 0.1f };
        public static readonly Preset StarP = new Preset { n1 = new Vector4(2, 1, 0, 0), noiseMix = 0.25f, vFall = 0.9f, bias = 0.1f, cut = 0.05f, steps = 3f, additive = true, boost = 1.5f };
        public static readonly Preset StarInkP = new Preset { n1 = new Vector4(2, 1, 0, 0), noiseMix = 0.2f, vFall = 0.7f, bias = 0.15f, cut = 0.05f, steps = 3f, outline = 0.08f };
        public static readonly Preset TornadoP = new Preset { n1 = new Vector4(2, 1, 0.3f, -2.4f), n2 = new Vector4(3, 1.5f, -0.2f, -3.4f), vFall = 0.55f, bias = 0.05f, rim = 0.5f, outline = 0.06f, vertOffset = 0.06f, cut = 0.22f };
        public static readonly Preset TornadoCoreP = new Preset { n1 = new Vector4(3, 1, 0.5f, -3.5f), vFall = 0.8f, rim = 0.7f, cut = 0.4f, steps = 2f, additive = true, boost = 1.2f };
        public static readonly Preset BoltP = new Preset { n1 = new Vector4(2, 1, -6f, 0), noiseMix = 0.3f, profile = 2f, bias = 0.35f, cut = 0.05f, steps = 3f, additive = true, boost = 1.6f };
        public static readonly Preset CrackP = new Preset { n1 = new Vector4(3, 1, 0, 0), noiseMix = 0.3f, profile = 1.5f, uFall = 0.6f, bias = 0.25f, outline = 0.1f, cut = 0.05f, steps = 3f };
        public static readonly Preset DomeP = new Preset { n1 = new Vector4(5, 2, 0.2f, -0.4f), n2 = new Vector4(9, 4, -0.3f, 0.2f), voronoi = true, rim = 1.4f, rimPow = 2.5f, bias = -0.25f, cut = 0.32f, steps = 3f, additive = true, boost = 1.2f, vertOffset = 0.02f };
        public static readonly Preset PortalP = new Preset { n1 = new Vector4(3, 1, 0.8f, -0.6f), n2 = new Vector4(5, 2, -0.5f, -1f), polar = 1f, twist = 1.2f, vFall = 0, bias = 0.1f, outline = 0.06f, cut = 0.14f };
        public static readonly Preset TubeP = new Preset { n1 = new Vector4(2, 1, -5f, 0.3f), n2 = new Vector4(4, 2, -8f, -0.4f), rim = -0.7f, rimPow = 1.2f, bias = 0.4f, outline = 0.05f, vertOffset = 0.05f, cut = 0.08f };
        public static readonly Preset TubeCoreP = new Preset { n1 = new Vector4(2, 1, -9f, 0), rim = -0.8f, rimPow = 1.2f, bias = 0.6f, cut = 0.25f, steps = 2f, additive = true, boost = 1.5f };
        public static readonly Preset TrailP = new Preset { n1 = new Vector4(3, 1, -2f, 0), n2 = new Vector4(6, 2, -3f, 0.3f), noiseMix = 0.35f, uFall = 0.5f, profile = 1.6f, bias = 0.2f, outline = 0.06f, cut = 0.12f, steps = 3f };
        public static readonly Preset ParticleP = new Preset { n1 = new Vector4(1, 1, 0, 0), noiseMix = 0.35f, cut = 0.2f, steps = 3f, outline = 0.06f };

        /// <summary>
        /// Per-draw shader settings for one piece type. The field defaults apply wherever a preset
        /// leaves a field out; additive picks addMat over alphaMat, and voronoi picks the second
        /// noise texture.
        /// </summary>
        public class Preset
        {
            // which noise drives the cut: voronoi cells (clean geometric shards - dome, ring) or the streak texture
            public bool voronoi;
            /// <summary>
            /// Passed unchanged to the shader as _N1 and _N2.
            /// </summary>
            public Vector4 n1 = new Vector4(1, 1, 0f, -1f), n2 = new Vector4(2, 2, 0.3f, -1.7f);
            /// <summary>
            /// steps is the number of value bands, and cut the erosion threshold passed as _Cut.
            /// </summary>
            public float noiseMix = 0.6f, steps = 4f, bias, cut = 0.12f;
            public float uFall, vFall, profile;   // directional dissolve, and mesh width bands
            public float outline, rim, rimPow = 2f, boost = 1f;   // inner ink, edge tint
            public float vertOffset, polar, twist;   // vertex displacement along normals, and the radial UV warp (portal)
            public bool additive;
        }
        /// <summary>
        /// One pooled effect instance. start and life are in seconds; inFrac, outFrom, sweep and
        /// tailFrom are fractions of life compared with DrawAll's f. pos is an offset from follow
        /// when hasFollow is set, and emitKind -1 means no particle emission.
        /// </summary>
        private struct Piece
        {
            /// <summary>
            /// Setting hasFollow with follow is what lets DrawAll retire a piece whose followed
            /// object was destroyed, since a plain null follow means no follow at all.
            /// </summary>
            public bool alive; public Mesh mesh; public Preset p; public MC_FxStyle.Ramp ramp; public Color tint;
            public Vector3 pos, vel; public Quaternion rot; public float spin;
            public Vector3 s0, s1; public float ease;
            public Transform follow; public bool hasFollow, billboard;
            public float start, life, inFrac, outFrom, sweep, tailFrom, seed;
            public int emitKind; public float emitRate, emitAcc, emitSize;
        }
        /// <summary>
        /// Claims a free slot and returns its index, or -1 when the kit is off, the mesh is null or
        /// live has reached Cap. Every caller must check for a non-negative index before adjusting
        /// the piece.
        /// </summary>
        private static int Add(Mesh mesh, Preset p, MC_FxStyle.Ramp ramp, Color tint, Vector3 pos, Quaternion rot, Vector3 s0, Vector3 s1, float life)
        {
            if (mesh == null || !Ready || live >= Cap) return -1;
            // Makes sure the LateUpdate driver exists; without it pieces would be stored but never
            // drawn.
            Runner.Ensure();
            for (var tries = 0; tries < Capacity; tries++)
            {
                var i = (cursor + tries) % Capacity;
                if (pieces[i].alive) continue;
                // The cursor moves past the slot just taken, so the next search starts after it.
                cursor = (i + 1) % Capacity;
                // Defaults: ease 3, no fade-in, fade-out from 60% of life, no sweep, and tailFrom
                // 2, which f never reaches, so there is no tail.
                pieces[i] = new Piece { alive = true, mesh = mesh, p = p, ramp = ramp, tint = tint, pos = pos, rot = rot, s0 = s0, s1 = s1, ease = 3f,
                    start = Time.time, life = Mathf.Max(0.02f, life), inFrac = 0f, outFrom = 0.6f, sweep = 0f, tailFrom = 2f, seed = UnityEngine.Random.value * 7f, emitKind = -1 };
                live++;
                return i;
            }
            return -1; // pool saturated with long-lived pieces: drop the effect rather than overwrite one mid-flight
        }
        /// <summary>
        /// Erosion at age fraction t, the larger of a fade-in and a fade-out ramp. With inFrac 0.12
        /// and t 0.06 it is 1 - 0.5 = 0.5; with outFrom 0.6 and t 0.8 it is 0.2 / 0.4 = 0.5;
        /// between the two it is 0.
        /// </summary>
        private static float Erosion(ref Piece pc, float t)
        {
            var e = 0f;
            if (pc.inFrac > 0f && t < pc.inFrac) e = 1f - t / pc.inFrac;   // incoming: resolves out of the cut
            // The 0.001 floor keeps an outFrom of 1 from dividing by zero.
            if (t > pc.outFrom) e = Mathf.Max(e, (t - pc.outFrom) / Mathf.Max(0.001f, 1f - pc.outFrom)); // outgoing
            return Mathf.Clamp01(e);
        }
        /// <summary>
        /// Called by the Runner every LateUpdate. It walks all slots, retires finished pieces,
        /// computes each live piece's pose, scale, erosion and reveal from its age, submits one
        /// draw, and runs its particle emitter.
        /// </summary>
        internal static void DrawAll()
        {
            if (live == 0 || !Ready) return;
            var now = Time.time; var dt = Time.deltaTime; var cam = Camera.main;
            for (var i = 0; i < Capacity; i++)
            {
                if (!pieces[i].alive) continue;
                ref var pc = ref pieces[i];
                // f is the age as a fraction of life: 0 at start, 1 at the end.
                var f = (now - pc.start) / pc.life;
                // A piece retires at the end of its life, or as soon as its followed transform is
                // destroyed. follow is cleared so the slot holds no reference to a dead object.
                if (f >= 1f || (pc.hasFollow && pc.follow == null)) { pc.alive = false; pc.follow = null; live--; continue; }
                // A negative age means a delayed start (start was pushed forward); the piece keeps
                // its slot but neither draws nor emits yet.
                if (f < 0f) continue;
                // Ease-out curve: with ease 3 and f 0.5, eased is 1 - 0.5³ = 0.875, so most of the
                // growth happens early.
                var eased = 1f - Mathf.Pow(1f - f, pc.ease);
                var pos = pc.pos + pc.vel * (now - pc.start);
                // For followed pieces pos is an offset added to the body's current position every
                // frame.
                if (pc.hasFollow) pos += pc.follow.position;
                var rot = pc.rot;
                // Billboards take the camera's orientation and then apply their own rotation as a
                // local roll on top, which is how flashes get their random angle.
                if (pc.billboard && cam != null) rot = Quaternion.LookRotation(cam.transform.forward, cam.transform.up) * pc.rot;
                // Spin is in degrees per second about the local Y axis, applied after the
                // billboard turn.
                if (pc.spin != 0f) rot = rot * Quaternion.Euler(0f, pc.spin * (now - pc.start), 0f);
                var scale = Vector3.LerpUnclamped(pc.s0, pc.s1, eased);
                // Zero-scale pieces, such as the Fire emitter, skip the draw but still run their
                // emitter below.
                var visible = scale.sqrMagnitude > 1e-8f;
                // Reveal sweep: with sweep 0.16 and f 0.08 it is 0.08 / 0.16 × 1.1 = 0.55, and it
                // caps at 1.2 once f passes about 0.145. With no sweep it is 2, the fully revealed
                // value.
                var sweep = pc.sweep > 0f ? Mathf.Min(1.2f, f / pc.sweep * 1.1f) : 2f; // off past 1
                // Tail erase: with tailFrom 0.42 and f 0.71 it is 0.29 / 0.58 × 1.1 = 0.55. Before
                // tailFrom, including the default of 2, it is -1.
                var tailT = f > pc.tailFrom ? (f - pc.tailFrom) / Mathf.Max(0.001f, 1f - pc.tailFrom) * 1.1f : -1f;
                if (visible) Graphics.DrawMesh(pc.mesh, Matrix4x4.TRS(pos, rot, scale), pc.p.additive ? addMat : alphaMat, 0, null, 0,
                    Block(pc.p, pc.ramp, pc.tint, Erosion(ref pc, f), new Vector4(sweep, tailT, 0, 0), pc.seed), UnityEngine.Rendering.ShadowCastingMode.Off, false);
                if (pc.emitKind >= 0 && pc.emitRate > 0f)
                {
                    // Fractional accumulator: at 14 per second, a 0.016 s frame and a multiplier
                    // of 1, it adds 0.224, giving one particle about every fifth frame. The
                    // multiplier scales all piece emission.
                    pc.emitAcc += pc.emitRate * dt * MC_CombatHooks.Particles;
                    // Particles spawn at the piece's current position, so a followed aura leaves
                    // its sparks where the body is now.
                    while (pc.emitAcc >= 1f) { pc.emitAcc -= 1f; EmitOne(pc.emitKind, pc.ramp, pos, pc.emitSize, pc.tint); }
                }
            }
        }
        /// <summary>
        /// Drops every piece, empties all particle systems and clears beams. The Runner calls it on
        /// each scene load; the cursor is left where it was, since any slot is then free.
        /// </summary>
        internal static void ClearAll()
        {
            for (var i = 0; i < Capacity; i++) { pieces[i].alive = false; pieces[i].follow = null; }
            live = 0;
            Particles.Clear();
            MC_CelBeam.ClearAll();
        }

        // ---------- effects ----------
        private static Color Tint(Color c) { return new Color(1f, 1f, 1f, Mathf.Clamp01(c.a <= 0f ? 1f : Mathf.Max(0.6f, c.a))); }
        /// <summary>
        /// Orientation whose Z axis is forward and Y axis is as close to normal as possible. A zero
        /// forward falls back to world forward, and a normal that is zero or within about 11.5° of
        /// forward (|dot| &gt; 0.98) falls back to world up, then world right.
        /// </summary>
        private static Quaternion Facing(Vector3 forward, Vector3 normal)
        {
            if (forward.sqrMagnitude < 1e-6f) forward = Vector3.forward;
            if (normal.sqrMagnitude < 1e-6f || Mathf.Abs(Vector3.Dot(forward.normalized, normal.normalized)) > 0.98f)
            { normal = Vector3.up; if (Mathf.Abs(Vector3.Dot(forward.normalized, normal)) > 0.98f) normal = Vector3.right; }
            return Quaternion.LookRotation(forward, normal);
        }
        /// <summary>
        /// Sparks with no preferred direction, spread over the whole sphere.
        /// </summary>
        internal static void Sparks(Vector3 at, MC_FxStyle.Ramp ramp, int count, float speed) { Sparks(at, ramp, count, speed, Vector3.zero); }

        // anime slash arc: a crescent card sized by `radius` and `degrees` of arc about `normal` from `forward`, `thickness` picking the card width; 300 degrees or more spins a full ring instead
        public static void Slash(Vector3 centre, Vector3 forward, Vector3 normal, float radius, float degrees, Color col, float life, float thickness, MC_FxStyle.Ramp ramp, float delay = 0f, int flipMode = -1)
        {
            // A NaN centre would poison the draw matrix; only x is tested.
            if (!Ready || float.IsNaN(centre.x)) return;
            radius = Mathf.Clamp(radius, 0.15f, 6.0f); life = Mathf.Clamp(life, 0.15f, 2.0f);
            // Example: thickness 0.6 at radius 2 gives width 0.3; no thickness gives 0.30. Either
            // picks the mid card below.
            var width = thickness > 0f ? thickness / radius : 0.30f;   // chord/radius keeps the designed width at any arc
            var rot = Facing(forward, normal);
            // Arcs of 300° or more become a spinning ring that grows from 80% to the full radius,
            // with no sweep.
            if (degrees >= 300f)
            {
                var p = Add(ring, BladeP, ramp, Tint(col), centre, rot, new Vector3(radius * 0.8f, 1f, radius * 0.8f), new Vector3(radius, 1f, radius), life);
                // 900°/s spin, a short resolve-in over the first 12% of life, and an earlier fade
                // from 45%.
                if (p >= 0) { pieces[p].spin = 900f; pieces[p].outFrom = 0.45f; pieces[p].inFrac = 0.12f; }
                Sparks(centre, ramp, 8, radius * 3f);
                return;
            }
            // Card by width: below 0.18 thin, below 0.34 mid, otherwise wide.
            var m = width < 0.18f ? slashThin : width < 0.34f ? slashMid : slashWide;
            // Half-width of the card relative to an 80° reference. 90° gives sin 45° / sin 80° =
            // 0.7071 / 0.9848 ≈ 0.718; 160° gives exactly 1; 20° gives 0.176, clamped up to 0.30;
            // the widest, 170°, gives about 1.012.
            var half = Mathf.Clamp(Mathf.Sin(Mathf.Clamp(degrees, 20f, 170f) * 0.5f * Mathf.Deg2Rad) / Mathf.Sin(80f * Mathf.Deg2Rad), 0.30f, 1.05f);
            // x carries the arc width and z the radius; y stays 1, so the card stays flat.
            var s = new Vector3(radius * half, 1f, radius);
            // mirrored at random unless flipMode picks it (1 = mirrored)
            if (flipMode < 0 ? UnityEngine.Random.value < 0.5f : flipMode == 1) s.x = -s.x;
            // The blade card grows only from 92% to 100%, so it reads as appearing at full size
            // while its reveal sweeps along it.
            var a = Add(m, BladeP, ramp, Tint(col), centre, rot, s * 0.92f, s, life);
            // A delay shifts start, so the piece waits with negative age while holding its budget
            // slot. The reveal completes in the first 16% of life and the tail starts erasing at
            // 42%.
            if (a >= 0) { pieces[a].start += delay; pieces[a].sweep = 0.16f; pieces[a].tailFrom = 0.42f; pieces[a].outFrom = 0.55f; }
            // An additive core on the thin card with the neutral ramp at 70% of the life, sweeping
            // a little slower and tailing a little earlier than the blade.
            var b = Add(slashThin, BladeCoreP, MC_FxStyle.Ramp.Neutral, Tint(col), centre, rot, s * 0.95f, s * 1.02f, life * 0.7f);
            if (b >= 0) { pieces[b].start += delay; pieces[b].sweep = 0.2f; pieces[b].tailFrom = 0.35f; pieces[b].outFrom = 0.5f; }
            // Sparks at the 80° point of the card, on the mirrored side when x is negative.
            // (int)radius is cast before doubling, so radius 2.7 gives 4 + 2 × 2 = 8 sparks. They
            // spawn at once, ignoring delay.
            Sparks(centre + rot * new Vector3(Mathf.Sin(80f * Mathf.Deg2Rad) * s.x, 0f, Mathf.Cos(80f * Mathf.Deg2Rad) * radius), ramp, 4 + (int)radius * 2, 4f + radius * 2f);
        }
        /// <summary>
        /// Ground ring effect: an inked ring racing out from 15% of the radius, a faster additive
        /// ring just above it, and a circle of dust puffs. Burst, Aura, Dome and Pillar also call
        /// it.
        /// </summary>
        public static void Shockwave(Vector3 ground, Color col, float radius, float seconds, MC_FxStyle.Ramp ramp)
        {
            if (!Ready) return;
            radius = Mathf.Clamp(radius, 0.3f, 40f); seconds = Mathf.Clamp(seconds, 0.15f, 4f);
            // A small lift keeps the flat ring off the ground surface.
            var at = ground + Vector3.up * 0.06f;
            var rot = Quaternion.identity;
            var p = Add(ring, RingP, ramp, Tint(col), at, rot, new Vector3(radius * 0.15f, 1f, radius * 0.15f), new Vector3(radius, 1f, radius), seconds);
            if (p >= 0) { pieces[p].outFrom = 0.35f; pieces[p].ease = 4f; }   // eased grow: racing out then settling - no hard stop
            // The additive ring is 2 cm higher and 10% wider, and lives 60% as long with ease 5,
            // so it flares ahead of the inked ring and is gone first.
            var a = Add(ring, RingAddP, MC_FxStyle.Ramp.Neutral, Tint(col), at + Vector3.up * 0.02f, rot, new Vector3(radius * 0.2f, 1f, radius * 0.2f), new Vector3(radius * 1.1f, 1f, radius * 1.1f), seconds * 0.6f);
            if (a >= 0) { pieces[a].outFrom = 0.2f; pieces[a].ease = 5f; }
            // Dust count is radius × 3 clamped to 4–16, then passed through the particle budget
            // for this position.
            var dust = MC_FxBudget.Particles(Mathf.Clamp((int)(radius * 3), 4, 16), ground);
            for (var i = 0; i < dust; i++)
            {
                // Puffs are evenly spaced; radius 2 gives 6 puffs, one every 60°, each pushed
                // outward at 1.6 × radius.
                var ang = (i / (float)dust) * Mathf.PI * 2f;
                var d = new Vector3(Mathf.Cos(ang), 0, Mathf.Sin(ang));
                Particles.Emit(Particles.Smoke, MC_FxStyle.Ramp.Smoke, ground + d * (radius * 0.3f) + Vector3.up * 0.3f, d * (radius * 1.6f) + Vector3.up * 0.4f, Mathf.Clamp(radius * 0.35f, 0.4f, 2.5f), 0.7f, Color.white);
            }
        }
        /// <summary>
        /// Ring in mid-air. A near-zero normal makes it a camera-facing billboard, the -90° X tilt
        /// standing the flat ring up toward the view; otherwise the ring's up axis is turned onto
        /// the normal. The radius is not clamped here.
        /// </summary>
        public static void AirRing(Vector3 at, Vector3 normal, Color col, float radius, float seconds, MC_FxStyle.Ramp ramp)
        {
            if (!Ready) return;
            var up = normal.sqrMagnitude < 1e-4f;
            var rot = up ? Quaternion.Euler(-90f, 0f, 0f) : Quaternion.FromToRotation(Vector3.up, normal.normalized);
            var p = Add(ring, RingAddP, ramp, Tint(col), at, rot, new Vector3(radius * 0.3f, 1f, radius * 0.3f), new Vector3(radius, 1f, radius), Mathf.Clamp(seconds, 0.08f, 3f));
            if (p >= 0) { pieces[p].billboard = up; pieces[p].outFrom = 0.25f; pieces[p].ease = 4f; }
        }
        public static void Burst(Vector3 at, Color col, float size, MC_FxStyle.Ramp ramp)
        {
            if (!Ready) return;
            size = Mathf.Clamp(size, 0.3f, 20f);
            // Neutral and smoke ramps are swapped for Fire, so an explosion always has a hot
            // palette.
            var bright = ramp == MC_FxStyle.Ramp.Neutral || ramp == MC_FxStyle.Ramp.Smoke ? MC_FxStyle.Ramp.Fire : ramp;
            // The fireball grows from 0.4 to 2.2 times size over 0.75 s with a random orientation,
            // so no two bursts show the same noise face.
            var p = Add(ball, BallP, bright, Tint(col), at, UnityEngine.Random.rotation, Vector3.one * (size * 0.4f), Vector3.one * (size * 2.2f), 0.75f);
            if (p >= 0) { pieces[p].outFrom = 0.3f; pieces[p].ease = 4f; }
            var flash = Add(star, StarP, MC_FxStyle.Ramp.Neutral, Tint(col), at, Quaternion.Euler(0f, 0f, UnityEngine.Random.value * 360f), Vector3.one * (size * 1.2f), Vector3.one * (size * 3f), 0.16f);
            if (flash >= 0) { pieces[flash].billboard = true; pieces[flash].outFrom = 0.4f; }
            // Shockwave on the ground below the burst, sized 2.2 × size, for 0.5 s.
            Shockwave(MC_PFx.Ground(at), col, size * 2.2f, 0.5f, bright);
            var n = MC_FxBudget.Particles(Mathf.Clamp((int)(size * 5), 6, 22), at);
            for (var i = 0; i < n; i++)
            {
                // Y is folded up and remapped into 0.1–0.9, so debris never heads downward and
                // never lies perfectly flat.
                var d = UnityEngine.Random.onUnitSphere; d.y = Mathf.Abs(d.y) * 0.8f + 0.1f; // up-biased burst
                Particles.Emit(Particles.Smoke, MC_FxStyle.Ramp.Smoke, at + d * size * 0.5f, d * (size * (1.5f + UnityEngine.Random.value * 2f)), size * (0.6f + UnityEngine.Random.value * 0.5f), 0.9f + UnityEngine.Random.value * 0.6f, Color.white);
                // A fire flake for every other smoke puff, thrown faster and shorter-lived.
                if (i % 2 == 0) Particles.Emit(Particles.Fire, bright, at + d * size * 0.3f, d * (size * 3f), size * 0.7f, 0.45f, Color.white);
            }
            Sparks(at, bright, 10 + (int)(size * 3), 8f + size * 3f);
        }
        /// <summary>
        /// Hit marker: a bright star, a larger inked star and a camera-facing ring, all under a
        /// quarter second, plus sparks thrown along dir.
        /// </summary>
        public static void Impact(Vector3 at, Color col, float size, Vector3 dir, MC_FxStyle.Ramp ramp)
        {
            if (!Ready) return;
            size = Mathf.Clamp(size, 0.2f, 10f);
            var flash = Add(star, StarP, ramp, Tint(col), at, Quaternion.Euler(0f, 0f, UnityEngine.Random.value * 360f), Vector3.one * (size * 0.6f), Vector3.one * (size * 1.6f), 0.14f);
            if (flash >= 0) { pieces[flash].billboard = true; pieces[flash].outFrom = 0.35f; }
            var ink = Add(star, StarInkP, ramp, Tint(col), at, Quaternion.Euler(0f, 0f, UnityEngine.Random.value * 360f), Vector3.one * (size * 0.9f), Vector3.one * (size * 2f), 0.2f);
            if (ink >= 0) { pieces[ink].billboard = true; pieces[ink].outFrom = 0.3f; }
            // A local named ring hides the static mesh field, hence the qualified MC_CelKit.ring.
            var ring = Add(MC_CelKit.ring, RingAddP, ramp, Tint(col), at, Quaternion.Euler(-90f, 0f, 0f), new Vector3(size * 0.3f, 1f, size * 0.3f), new Vector3(size * 1.6f, 1f, size * 1.6f), 0.22f);
            if (ring >= 0) { pieces[ring].billboard = true; pieces[ring].outFrom = 0.2f; }
            // Sparks lean along dir; a zero dir gives an even spray.
            Sparks(at, ramp, 6 + (int)(size * 4), 6f + size * 4f, dir);
        }

        // charge aura: two spinning tornado layers following the body up from its feet, sparks rising through them, a ground shockwave and a flash. `seconds` is the aura's life.
        public static void Aura(Transform body, Color col, float seconds, MC_FxStyle.Ramp ramp)
        {
            // Nothing is spawned without a body, since the tornado layers follow it.
            if (!Ready || body == null) return;
            seconds = Mathf.Clamp(seconds, 0.3f, 30f);
            // World Y scale is the height factor, clamped to 0.5–4.
            var h = Mathf.Clamp(body.lossyScale.y, 0.5f, 4f);
            // Stored as an offset from the body, because followed pieces add the body position
            // every frame.
            var feet = MC_PFx.Ground(body.position) - body.position + Vector3.down * 0.05f;   // offset from the followed body
            // Fade-in covers about 0.18 s, capped at 25% of life. For 2 s that is 0.09 of life;
            // for 0.5 s, 0.36 is capped to 0.25.
            var fin = Mathf.Min(0.25f, 0.18f / seconds);
            // The fade-out starts about 0.35 s before the end, at no less than 60% of life. For 2
            // s outFrom is 0.825; for 0.5 s, 0.7 is capped so outFrom is 0.6.
            var fout = 1f - Mathf.Min(0.4f, 0.35f / seconds);
            var p = Add(tornado, TornadoP, ramp, Tint(col), feet, Quaternion.identity, new Vector3(0.7f, 0.5f, 0.7f) * h, new Vector3(1.05f, 1.25f, 1.05f) * h, seconds);
            // The outer layer spins 120°/s and emits 14 sparks per second scaled by height.
            if (p >= 0) { Follow(p, body); pieces[p].inFrac = fin; pieces[p].outFrom = fout; pieces[p].ease = 6f; pieces[p].spin = 120f; pieces[p].emitKind = Particles.Spark; pieces[p].emitRate = 14f; pieces[p].emitSize = 0.18f * h; }
            var q = Add(tornado, TornadoCoreP, MC_FxStyle.Ramp.Neutral, Tint(col), feet, Quaternion.Euler(0f, 90f, 0f), new Vector3(0.5f, 0.45f, 0.5f) * h, new Vector3(0.75f, 1.05f, 0.75f) * h, seconds);
            // The inner layer counter-spins at 200°/s from a 90° start, so the two patterns never
            // line up.
            if (q >= 0) { Follow(q, body); pieces[q].inFrac = fin; pieces[q].outFrom = fout; pieces[q].ease = 6f; pieces[q].spin = -200f; }
            Shockwave(MC_PFx.Ground(body.position), col, 3f * h, 0.45f, ramp);
            // The flash is placed at the body's position once and does not follow it.
            var flash = Add(star, StarP, ramp, Tint(col), body.position, Quaternion.identity, Vector3.one * h, Vector3.one * (h * 3f), 0.15f);
            if (flash >= 0) { pieces[flash].billboard = true; pieces[flash].outFrom = 0.4f; }
        }
        /// <summary>
        /// Marks a piece as following t; DrawAll retires it when t is destroyed.
        /// </summary>
        private static void Follow(int i, Transform t) { pieces[i].follow = t; pieces[i].hasFollow = true; }
        /// <summary>
        /// A zero-scale ring piece that is never drawn and serves only as a timed emitter,
        /// producing 26 fire particles per second at the point for its life.
        /// </summary>
        public static void Fire(Vector3 at, Color col, float size, float seconds, MC_FxStyle.Ramp ramp)
        {
            if (!Ready) return;
            var p = Add(ring, RingAddP, ramp, Tint(col), at, Quaternion.identity, Vector3.zero, Vector3.zero, Mathf.Clamp(seconds, 0.2f, 20f));
            if (p >= 0) { pieces[p].emitKind = Particles.Fire; pieces[p].emitRate = 26f; pieces[p].emitSize = Mathf.Clamp(size, 0.2f, 6f); }
        }

        // lightning: two bolt cards from `from` to `to`, the second mirrored and a beat later, scaled with the length so the card keeps its shape, and the reveal sweeping along them so they write in instead of popping
        public static void Lightning(Vector3 from, Vector3 to, Color col, float width, MC_FxStyle.Ramp ramp)
        {
            if (!Ready) return;
            // Segments under 5 cm are skipped, so LookRotation never gets a near-zero vector.
            var d = to - from; var len = d.magnitude; if (len < 0.05f) return;
            var bright = ramp == MC_FxStyle.Ramp.Neutral || ramp == MC_FxStyle.Ramp.Smoke ? MC_FxStyle.Ramp.Lightning : ramp;
            // Width relative to 0.12: width 0.24 gives w = 2, clamped to 0.4–4.
            var w = Mathf.Clamp(width / 0.12f, 0.4f, 4f);
            for (var i = 0; i < 2; i++)
            {
                // Each card gets its own random roll about the segment, so the two bolts fork
                // apart.
                var rot = Quaternion.LookRotation(d) * Quaternion.Euler(0f, 0f, UnityEngine.Random.value * 360f);
                // z spans the full length from `from`; x and y scale with half the length times w,
                // and the second card's negative x mirrors it.
                var s = new Vector3(len * 0.5f * w * (i == 0 ? 1f : -1f), len * 0.5f * w, len);
                // No growth (s0 equals s1); lives are 0.12 s and 0.20 s.
                var p = Add(bolt, BoltP, bright, Tint(col), from, rot, s, s, 0.12f + i * 0.08f);
                // The second card starts 0.04 s later; both reveal over the first 15% of life.
                if (p >= 0) { pieces[p].outFrom = 0.4f; pieces[p].sweep = 0.15f; pieces[p].start += i * 0.04f; }
            }
            Sparks(to, bright, 4, 5f);
        }

        // ground crack: a flat crack card laid on the ground at a random heading, revealed by a sweep and held
        public static void Crack(Vector3 ground, float radius, Color col, float seconds, MC_FxStyle.Ramp ramp)
        {
            if (!Ready) return;
            radius = Mathf.Clamp(radius, 0.3f, 20f);
            // Constant scale with a random yaw, lifted 4 cm off the ground.
            var p = Add(crack, CrackP, ramp, Tint(col), ground + Vector3.up * 0.04f, Quaternion.Euler(0f, UnityEngine.Random.value * 360f, 0f),
                Vector3.one * radius, Vector3.one * radius, Mathf.Clamp(seconds, 0.3f, 10f));
            // The reveal finishes by 12% of life and the card holds until 75%.
            if (p >= 0) { pieces[p].sweep = 0.12f; pieces[p].outFrom = 0.75f; }
        }

        // energy dome: a half-sphere of energy growing out of the ground, held, and dissolving with its voronoi cells, over a shockwave
        public static void Dome(Vector3 ground, float radius, Color col, float seconds, MC_FxStyle.Ramp ramp)
        {
            if (!Ready) return;
            radius = Mathf.Clamp(radius, 0.5f, 40f); seconds = Mathf.Clamp(seconds, 0.3f, 60f);
            var p = Add(dome, DomeP, ramp, Tint(col), ground, Quaternion.identity, Vector3.one * (radius * 0.2f), Vector3.one * radius, seconds);
            // Growth-in takes 0.3 s (0.15 of life at 2 s), capped at 30% of life. The fade-out
            // starts 0.4 s before the end, no earlier than 70%: at 2 s, outFrom is 0.8.
            if (p >= 0) { pieces[p].inFrac = Mathf.Min(0.3f, 0.3f / seconds); pieces[p].outFrom = 1f - Mathf.Min(0.3f, 0.4f / seconds); pieces[p].ease = 5f; }
            // The shockwave runs only 0.5 s regardless of the dome's duration.
            Shockwave(ground, col, radius, 0.5f, ramp);
        }

        // portal: a swirling floor disc that opens out of nothing and dissolves away again while a spinning lip ring holds around it, sparks rising from it
        public static void Portal(Vector3 ground, Color col, float size, float seconds, MC_FxStyle.Ramp ramp)
        {
            if (!Ready) return;
            size = Mathf.Clamp(size, 0.3f, 20f);
            // The disc's seconds are not clamped; Add's 0.02 s floor is the only lower bound.
            // Without the portal mesh the disc is skipped and only the lip ring spawns.
            var p = Add(portal, PortalP, ramp, Tint(col), ground + Vector3.up * 0.05f, Quaternion.Euler(90f, 0f, 0f), Vector3.one * (size * 0.1f), Vector3.one * size, seconds); // lying floor disc
            // The disc grows from 10% to full size, fades in over 15% and out from 75%, and emits
            // 10 sparks per second.
            if (p >= 0) { pieces[p].inFrac = 0.15f; pieces[p].outFrom = 0.75f; pieces[p].ease = 5f; pieces[p].emitKind = Particles.Spark; pieces[p].emitRate = 10f; pieces[p].emitSize = 0.15f; }
            var l = Add(ring, RingP, ramp, Tint(col), ground + Vector3.up * 0.06f, Quaternion.identity, Vector3.one * (size * 0.2f), Vector3.one * (size * 1.15f), seconds);
            // The lip ring opens to 1.15 × size, slightly past the disc, and spins 60°/s.
            if (l >= 0) { pieces[l].inFrac = 0.15f; pieces[l].outFrom = 0.75f; pieces[l].spin = 60f; pieces[l].ease = 5f; }
        }

        // smoke puff: a few `smoke` particles rising and fading (landing dust, a cloud around a fallen body)
        public static void Smoke(Vector3 at, Color col, float size, int puffs)
        {
            if (!Ready) return;
            // The requested puff count passes through the particle budget first.
            puffs = MC_FxBudget.Particles(puffs, at);
            // Tint goes 35% of the way from white toward the colour with full alpha: pure red
            // gives (1, 0.65, 0.65).
            var tinted = Color.Lerp(Color.white, new Color(col.r, col.g, col.b, 1f), 0.35f);
            for (var i = 0; i < puffs; i++)
            {
                // The random offset is folded into the upper hemisphere so puffs spread up and
                // out, never into the ground.
                var d = UnityEngine.Random.insideUnitSphere; d.y = Mathf.Abs(d.y);
                Particles.Emit(Particles.Smoke, MC_FxStyle.Ramp.Smoke, at + d * size * 0.4f, d * size + Vector3.up * 0.5f,
                    size * (0.7f + UnityEngine.Random.value * 0.6f), 1.2f + UnityEngine.Random.value * 0.8f, tinted);
            }
        }

        // re-skin a renderer (a ki trail or glow) with the cel shader: the trail preset on the ramp picked from its colour
        public static bool Skin(Renderer r, Color col)
        {
            // Replaces the renderer's shared material with the alpha cel material and sets its
            // property block from the shared block; false when the kit is off or there is no
            // renderer.
            if (!Ready || r == null) return false;
            r.sharedMaterial = alphaMat;
            r.SetPropertyBlock(Block(TrailP, MC_FxStyle.RampFor(col), Color.white, 0f, NoReveal, UnityEngine.Random.value * 7f));
            return true;
        }

        // the ki charge orb: a hot core wrapped in the eroding ball shell, as two child mesh renderers
        public static GameObject OrbBody(Color col)
        {
            // The ball mesh is checked again even though Load already requires it.
            if (!Ready || ball == null) return null;
            var ramp = MC_FxStyle.RampFor(col);
            // Neutral and smoke colours are swapped for the KiBlue ramp so the orb always has an
            // energy palette.
            if (ramp == MC_FxStyle.Ramp.Neutral || ramp == MC_FxStyle.Ramp.Smoke) ramp = MC_FxStyle.Ramp.KiBlue;
            // The returned object is not a pooled piece: it takes no budget slot, and the caller
            // owns it and must destroy it.
            var go = new GameObject("MC_Orb");
            // An additive core at 0.7 scale inside an inked shell at 1.1, both drawn on the ball
            // mesh.
            Part(go.transform, "MC_OrbCore", TubeCoreP, MC_FxStyle.Ramp.Neutral, 0.7f);
            Part(go.transform, "MC_OrbShell", BallP, ramp, 1.1f);
            return go;
        }
        // one static cel-shaded draw as a child: the ball mesh, the right material and a property block
        private static void Part(Transform parent, string name, Preset p, MC_FxStyle.Ramp ramp, float scale)
        {
            // Created under parent without keeping world position, so scale is relative to the orb
            // root.
            var go = new GameObject(name);
            go.transform.SetParent(parent, false);
            go.transform.localScale = Vector3.one * scale;
            go.AddComponent<MeshFilter>().sharedMesh = MC_CelKit.ball;
            var r = go.AddComponent<MeshRenderer>();
            r.sharedMaterial = p.additive ? addMat : alphaMat;
            r.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
            r.receiveShadows = false;
            // Each part gets a random seed, so two orbs do not erode in step.
            r.SetPropertyBlock(Block(p, ramp, Color.white, 0f, NoReveal, UnityEngine.Random.value * 7f));
        }

        // ---------- larger pieces: flash, streak, pillar, spray, sustained aura ----------
        // is there headroom for an n-piece effect under the live cap
        public static bool Room(int n = 4) { return Ready && live + n < Cap; }

        /// <summary>Bright cel flash at a point: a star + optional ink layer, both short-lived so a chain of hits stays readable without piling. <paramref name="size"/> is a radius in world units.</summary>
        public static void Flash(Vector3 at, Color col, float size, float life, MC_FxStyle.Ramp ramp, bool ink = true)
        {
            // Size is clamped to 0.1–12 and life to 0.08–0.6 s.
            if (!Ready) return;
            size = Mathf.Clamp(size, 0.1f, 12f); life = Mathf.Clamp(life, 0.08f, 0.6f);
            var c = Tint(col);
            var p = Add(star, StarP, ramp, c, at, Quaternion.Euler(0f, 0f, UnityEngine.Random.value * 360f), Vector3.one * (size * 0.35f), Vector3.one * size, life);
            if (p >= 0) { pieces[p].billboard = true; pieces[p].outFrom = 0.35f; }
            // The ink layer only appears at size 0.6 or more and outlives the star by 30%, so it
            // is the last thing to fade.
            if (ink && size >= 0.6f)
            {
                var b = Add(star, StarInkP, ramp, c, at, Quaternion.Euler(0f, 0f, UnityEngine.Random.value * 360f), Vector3.one * (size * 0.5f), Vector3.one * (size * 1.25f), life * 1.3f);
                if (b >= 0) { pieces[b].billboard = true; pieces[b].outFrom = 0.3f; }
            }
        }

        /// <summary>Speed streak from a to b: a halo tube narrowing onto a brighter core tube along the same line.</summary>
        public static void Line(Vector3 a, Vector3 b, Color col, float width, float life, MC_FxStyle.Ramp ramp)
        {
            if (!Ready) return;
            // Segments under 2 cm are skipped.
            var d = b - a; var len = d.magnitude; if (len < 0.02f) return;
            width = Mathf.Clamp(width, 0.03f, 6f); life = Mathf.Clamp(life, 0.08f, 10f);
            // Dividing by len gives a unit direction; len is at least 0.02 here.
            var rot = Quaternion.LookRotation(d / len);
            var bright = ramp == MC_FxStyle.Ramp.Neutral || ramp == MC_FxStyle.Ramp.Smoke ? MC_FxStyle.Ramp.KiBlue : ramp;
            // The halo narrows from 1.4 × width to width along the full length.
            var halo = Add(tube, TubeP, bright, Tint(col), a, rot, new Vector3(width * 1.4f, width * 1.4f, len), new Vector3(width, width, len), life);
            if (halo >= 0) { pieces[halo].outFrom = 0.45f; pieces[halo].ease = 5f; }
            // The core narrows from 0.7 to 0.4 × width and lives 80% as long, with an earlier
            // fade.
            var core = Add(tube, TubeCoreP, MC_FxStyle.Ramp.Neutral, Tint(col), a, rot, new Vector3(width * 0.7f, width * 0.7f, len), new Vector3(width * 0.4f, width * 0.4f, len), life * 0.8f);
            if (core >= 0) { pieces[core].outFrom = 0.35f; pieces[core].ease = 5f; }
        }

        /// <summary>Vertical cel pillar on the ground: a halo tube and a core tube rising out of the ground to full height, with a shockwave at its foot.</summary>
        public static void Pillar(Vector3 ground, Color col, float radius, float height, float life, MC_FxStyle.Ramp ramp)
        {
            if (!Ready) return;
            radius = Mathf.Clamp(radius, 0.1f, 20f); height = Mathf.Clamp(height, 0.2f, 80f); life = Mathf.Clamp(life, 0.15f, 20f);
            // Local Z points world up, so the length axis, scaled by height, rises out of the
            // ground.
            var rot = Quaternion.LookRotation(Vector3.up, Vector3.forward); // card height runs out of the ground
            // The halo grows from 15% of the height and 40% of the radius to full size.
            var halo = Add(tube, TubeP, ramp, Tint(col), ground, rot, new Vector3(radius * 0.4f, radius * 0.4f, height * 0.15f), new Vector3(radius, radius, height), life);
            if (halo >= 0) { pieces[halo].spin = 0f; pieces[halo].outFrom = 0.6f; pieces[halo].ease = 5f; }
            // The core overshoots to 105% of the height inside a 0.45 radius and lives 80% as
            // long.
            var core = Add(tube, TubeCoreP, MC_FxStyle.Ramp.Neutral, Tint(col), ground, rot, new Vector3(radius * 0.15f, radius * 0.15f, height * 0.2f), new Vector3(radius * 0.45f, radius * 0.45f, height * 1.05f), life * 0.8f);
            if (core >= 0) { pieces[core].outFrom = 0.5f; pieces[core].ease = 5f; }
            // The shockwave runs at most 0.6 s, or less for shorter pillars.
            Shockwave(ground, col, radius * 2f, Mathf.Min(0.6f, life), ramp);
        }

        /// <summary>Radial spark spray: <paramref name="count"/> sparks around a point at jittered speed, size and life.</summary>
        public static void Spray(Vector3 at, Color col, int count, float speed, float size, float life, float radius = 0f)
        {
            if (!Ready) return;
            // The ramp is taken from the colour and the sparks themselves are untinted.
            var ramp = MC_FxStyle.RampFor(col);
            // Count is clamped to 1–40 before the particle budget.
            count = MC_FxBudget.Particles(Mathf.Clamp(count, 1, 40), at);
            size = Mathf.Clamp(size, 0.04f, 1.2f); life = Mathf.Clamp(life, 0.1f, 2f);
            for (var i = 0; i < count; i++)
            {
                var dir = UnityEngine.Random.onUnitSphere;
                // A nonzero radius starts sparks on a sphere shell, moving outward from it.
                Particles.Emit(Particles.Spark, ramp, at + dir * radius, dir * (speed * (0.5f + UnityEngine.Random.value * 0.7f)),
                    size * (0.7f + UnityEngine.Random.value * 0.6f), life * (0.6f + UnityEngine.Random.value * 0.6f), Color.white);
            }
        }

        /// <summary>One frame of a sustained aura: the two spinning tornado layers drawn directly at the feet, resolving in over the first 0.25s, plus sparks rising at <paramref name="sparkRate"/> per second.</summary>
        public static void AuraTick(Transform body, Vector3 feet, float height, MC_FxStyle.Ramp ramp, float age, float seed, float sparkRate)
        {
            // Each call draws one frame only and uses no pool slots, so the caller must call it
            // every frame and track age and seed itself.
            if (!Ready || body == null) return;
            var h = Mathf.Clamp(height, 0.5f, 8f);
            // fadeIn goes from 0 to 1 over the first 0.25 s; fadeOut is its complement, used as
            // erosion, so the layers resolve in from fully eroded.
            var fadeIn = Mathf.Clamp01(age / 0.25f); var fadeOut = 1f - fadeIn;
            // Scale grows from 70% to 100% over the same 0.25 s.
            var grow = 0.7f + 0.3f * fadeIn;
            // ±4% height pulse at 9 rad/s; the seed offsets its phase.
            var wob = 1f + Mathf.Sin(age * 9f + seed) * 0.04f; // living wobble
            // The outer layer spins 120°/s from the age, matching the pooled Aura's spin.
            Draw(tornado, TornadoP, ramp, Color.white, feet, Quaternion.Euler(0f, age * 120f, 0f),
                new Vector3(1f, 1.2f * wob, 1f) * h * grow, fadeOut, seed);
            // The core counter-spins at 200°/s from 90°, with seed + 1 so its noise differs from
            // the outer layer.
            Draw(tornado, TornadoCoreP, MC_FxStyle.Ramp.Neutral, Color.white, feet, Quaternion.Euler(0f, 90f - age * 200f, 0f),
                new Vector3(0.72f, 1f * wob, 0.72f) * h * grow, fadeOut, seed + 1f);
            // spark spray: up-biased little flecks through the spin (count carries the fractional rate so low rates still tick)
            var want = sparkRate * Time.deltaTime * MC_CombatHooks.Particles;
            // The fraction becomes a random extra spark: 0.224 gives 0 sparks with a 22.4% chance
            // of 1.
            var n = (int)want + (UnityEngine.Random.value < want - (int)want ? 1 : 0);
            for (var i = 0; i < n; i++)
            {
                // Offsets lie horizontally within 0.35 × h, at a random height from the feet to h.
                var off = UnityEngine.Random.insideUnitSphere * 0.35f * h; off.y = UnityEngine.Random.value * h;
                Particles.Emit(Particles.Spark, ramp, feet + off, Vector3.up * (2f + UnityEngine.Random.value * 2.5f) * h * 0.6f,
                    0.15f * h, 0.35f + UnityEngine.Random.value * 0.25f, Color.white);
            }
        }

        /// <summary>
        /// Spark spray. With a direction, each random unit vector is scaled by 0.6 and added to the
        /// normalised direction, so sparks fan in a cone around dir.
        /// </summary>
        internal static void Sparks(Vector3 at, MC_FxStyle.Ramp ramp, int count, float speed, Vector3 dir)
        {
            // The count passes through the particle budget.
            count = MC_FxBudget.Particles(count, at);
            for (var i = 0; i < count; i++)
            {
                var d = UnityEngine.Random.onUnitSphere; if (dir.sqrMagnitude > 0.01f) d = (d * 0.6f + dir.normalized).normalized;
                // Every spark starts at the same point; size is 0.12–0.24 and life 0.25–0.5 s.
                Particles.Emit(Particles.Spark, ramp, at, d * (speed * (0.5f + UnityEngine.Random.value * 0.7f)), 0.12f + UnityEngine.Random.value * 0.12f, 0.25f + UnityEngine.Random.value * 0.25f, Color.white);
            }
        }
        /// <summary>
        /// One emitter particle for a piece. Fire gets a horizontal jitter that also feeds its
        /// velocity, so flames splay outward as they rise; other kinds rise straight up from a
        /// random point up to 1.5 units above.
        /// </summary>
        private static void EmitOne(int kind, MC_FxStyle.Ramp ramp, Vector3 at, float size, Color tint)
        {
            if (kind == Particles.Fire)
            {
                var d = UnityEngine.Random.insideUnitSphere * size * 0.4f; d.y = 0f;
                Particles.Emit(kind, ramp, at + d, Vector3.up * (1.5f + size * 1.5f) + d, size * (0.6f + UnityEngine.Random.value * 0.6f), 0.5f + UnityEngine.Random.value * 0.4f, Color.white);
                return;
            }
            var off = UnityEngine.Random.insideUnitSphere * 0.5f;
            Particles.Emit(kind, ramp, at + off + Vector3.up * UnityEngine.Random.value * 1.5f, Vector3.up * (2f + UnityEngine.Random.value * 3f), size, 0.4f + UnityEngine.Random.value * 0.3f, Color.white);
        }

        // ---------- custom cel-shaded particles ----------
        public static class Particles
        {
            /// <summary>
            /// Particle kinds; also used as the multiplier in the system key.
            /// </summary>
            public const int Smoke = 0;
            public const int Fire = 1;
            public const int Spark = 2;
            /// <summary>
            /// One engine particle system per kind and ramp, keyed kind × 32 + ramp: Fire with ramp
            /// value 5 gives 37. Keys stay distinct while ramp values are below 32.
            /// </summary>
            private static readonly Dictionary<int, ParticleSystem> systems = new Dictionary<int, ParticleSystem>();
            /// <summary>
            /// The vertex layout the cel shader reads from particles. Get and Skin both apply it,
            /// so engine-made and game-owned systems feed the shader the same way.
            /// </summary>
            private static readonly List<ParticleSystemVertexStream> streams = new List<ParticleSystemVertexStream>
                { ParticleSystemVertexStream.Position, ParticleSystemVertexStream.Normal, ParticleSystemVertexStream.Color, ParticleSystemVertexStream.UV, ParticleSystemVertexStream.Custom1X, ParticleSystemVertexStream.AgePercent };
            /// <summary>
            /// One reused emit-parameter struct; Emit sets every field it relies on before each
            /// call.
            /// </summary>
            private static ParticleSystem.EmitParams ep;

            /// <summary>
            /// Queues one particle on the system for kind and ramp, creating that system on first
            /// use; it does nothing while the kit is off.
            /// </summary>
            public static void Emit(int kind, MC_FxStyle.Ramp ramp, Vector3 at, Vector3 vel, float size, float life, Color tint)
            {
                var ps = Get(kind, ramp);
                if (ps == null) return;
                // Each particle gets a random starting rotation so the flakes do not line up.
                ep.position = at; ep.velocity = vel; ep.startSize = size; ep.startLifetime = life; ep.startColor = tint; ep.rotation = UnityEngine.Random.value * 360f;
                // Shape is disabled on these systems, and this makes the given position exact.
                ep.applyShapeToPosition = false;
                ps.Emit(ep, 1);
            }
            /// <summary>
            /// Returns the cached system for the key, or builds one when none exists or the old one
            /// was destroyed.
            /// </summary>
            private static ParticleSystem Get(int kind, MC_FxStyle.Ramp ramp)
            {
                if (!Ready) return null;
                var key = kind * 32 + (int)ramp;
                ParticleSystem ps;
                if (systems.TryGetValue(key, out ps) && ps != null) return ps;
                var go = new GameObject("UCPP_CelParticles_" + kind + "_" + ramp);
                // Kept across scenes and parented under the Runner, so every system lives as long
                // as the kit.
                UnityEngine.Object.DontDestroyOnLoad(go);
                go.transform.SetParent(Runner.Ensure().transform, false);
                ps = go.AddComponent<ParticleSystem>();
                // A new system is stopped and cleared before configuring, since Unity allows
                // duration to be set only while a system is not playing.
                ps.Stop(true, ParticleSystemStopBehavior.StopEmittingAndClear);
                var main = ps.main;
                // World simulation keeps particles where they were emitted even if the parent
                // moves.
                main.playOnAwake = false; main.loop = true; main.duration = 1f; main.simulationSpace = ParticleSystemSimulationSpace.World;
                main.maxParticles = kind == Spark ? 600 : 400;
                // Sparks fall under gravity; fire rises under a small negative gravity, and smoke
                // only drifts up.
                main.gravityModifier = kind == Spark ? 0.8f : kind == Fire ? -0.15f : -0.02f;
                main.scalingMode = ParticleSystemScalingMode.Hierarchy;
                // Emission is off, so particles exist only through Emit.
                var emission = ps.emission; emission.enabled = false;
                var shape = ps.shape; shape.enabled = false;
                var lim = ps.limitVelocityOverLifetime;
                // Smoke and fire are dampened toward 0.2 units per second, so fast bursts settle
                // into drifting clouds; sparks keep their speed.
                if (kind != Spark) { lim.enabled = true; lim.dampen = 0.12f; lim.limit = 0.2f; }
                var size = ps.sizeOverLifetime; size.enabled = true;
                // Sparks shrink to 20% over their life. Smoke and fire start at half size, reach
                // full size at 30% of life and end at 125%.
                size.size = new ParticleSystem.MinMaxCurve(1f, kind == Spark
                    ? AnimationCurve.Linear(0f, 1f, 1f, 0.2f)
                    : new AnimationCurve(new Keyframe(0f, 0.5f), new Keyframe(0.3f, 1f), new Keyframe(1f, 1.25f)));
                var r = go.GetComponent<ParticleSystemRenderer>();
                r.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
                r.receiveShadows = false;
                r.sharedMaterial = kind == Spark ? addMat : alphaMat;
                // Sparks are stretched along their velocity into streaks, using the additive
                // material.
                if (kind == Spark) { r.renderMode = ParticleSystemRenderMode.Stretch; r.velocityScale = 0.05f; r.lengthScale = 1.5f; }
                else
                {
                    // Smoke and fire are billboards stepping through the whole 4×4 sheet once per
                    // lifetime.
                    r.renderMode = ParticleSystemRenderMode.Billboard; // textured soft flake from a 4x4 sheet
                    var tex = ps.textureSheetAnimation; tex.enabled = true; tex.numTilesX = 4; tex.numTilesY = 4;
                    tex.animation = ParticleSystemAnimationType.WholeSheet; tex.frameOverTime = new ParticleSystem.MinMaxCurve(1f, AnimationCurve.Linear(0f, 0f, 1f, 1f));
                }
                r.SetActiveVertexStreams(streams);
                // Each system gets its own block from BlockFor, independent of the shared mesh
                // block.
                r.SetPropertyBlock(BlockFor(kind, ramp));
                // The system plays so emitted particles simulate and render.
                ps.Play();
                systems[key] = ps;
                return ps;
            }
            /// <summary>Style a game-owned particle system (a ki trail child) the same way: soft textured flakes, stretched sparks, the cel ramp on top.</summary>
            public static bool Skin(ParticleSystem ps, int kind, MC_FxStyle.Ramp ramp)
            {
                if (!Ready || ps == null) return false;
                var r = ps.GetComponent<ParticleSystemRenderer>();
                if (r == null) return false;
                r.sharedMaterial = kind == Spark ? addMat : alphaMat;
                r.renderMode = kind == Spark ? ParticleSystemRenderMode.Stretch : ParticleSystemRenderMode.Billboard;
                if (kind != Spark)
                {
                    var tex = ps.textureSheetAnimation; tex.enabled = true; tex.numTilesX = 4; tex.numTilesY = 4;
                    tex.animation = ParticleSystemAnimationType.WholeSheet; tex.frameOverTime = new ParticleSystem.MinMaxCurve(1f, AnimationCurve.Linear(0f, 0f, 1f, 1f));
                }
                r.SetActiveVertexStreams(streams);
                r.SetPropertyBlock(BlockFor(kind, ramp));
                return true;
            }
            /// <summary>
            /// Allocates a new block for each system with fixed per-kind values. Particles erode
            /// with age (0.3 for sparks, 0.85 for smoke and fire), whereas mesh pieces do not; only
            /// smoke gets an inner outline.
            /// </summary>
            private static MaterialPropertyBlock BlockFor(int kind, MC_FxStyle.Ramp ramp)
            {
                var blk = new MaterialPropertyBlock();
                blk.SetTexture(P_MainTex, kind == Spark ? (sparkTex ?? Texture2D.whiteTexture) : (smokeTex ?? Texture2D.whiteTexture));
                blk.SetTexture(P_Noise1, perlin); blk.SetTexture(P_Noise2, voronoi ?? perlin);
                blk.SetVector(P_N1, new Vector4(1f, 1f, 0f, -0.3f)); blk.SetVector(P_N2, new Vector4(2f, 2f, 0.2f, -0.5f));
                blk.SetFloat(P_NoiseMix, kind == Spark ? 0f : 0.3f);
                blk.SetFloat(P_RampRow, Row(ramp));
                blk.SetColor(P_Color, Color.white); blk.SetFloat(P_Boost, kind == Spark ? 1.6f : 1f);
                blk.SetFloat(P_Steps, 3f); blk.SetFloat(P_Bias, kind == Fire ? 0.15f : 0f);
                blk.SetFloat(P_AgeErode, kind == Spark ? 0.3f : 0.85f); blk.SetFloat(P_AlphaErode, 1f);
                blk.SetFloat(P_Cut, kind == Spark ? 0.3f : 0.15f);
                // Same reveal as NoReveal: fully revealed, no tail.
                blk.SetVector(P_Reveal, new Vector4(2f, -1f, 0f, 0f));
                blk.SetFloat(P_Outline, kind == Smoke ? 0.07f : 0f);
                return blk;
            }
            /// <summary>
            /// Removes all live particles but keeps the systems for reuse.
            /// </summary>
            public static void Clear()
            {
                foreach (var ps in systems.Values) if (ps != null) ps.Clear();
            }
        }

        // ---------- runner & object life cycle ----------
        internal class Runner : MonoBehaviour
        {
            /// <summary>
            /// Single driver object shared by all pieces and particle systems.
            /// </summary>
            private static Runner instance;
            /// <summary>
            /// Creates the driver on first use, kept across scenes, and hooks scene loads so every
            /// effect is wiped when a new scene arrives.
            /// </summary>
            public static Runner Ensure()
            {
                if (instance == null)
                {
                    var go = new GameObject("UCPP_CelFx");
                    UnityEngine.Object.DontDestroyOnLoad(go);
                    instance = go.AddComponent<Runner>();
                    // Subscribed once each time a new instance is created.
                    UnityEngine.SceneManagement.SceneManager.sceneLoaded += (a, b) => ClearAll();
                }
                return instance;
            }
            /// <summary>
            /// Runs after Update, so followed transforms have reached their final positions for the
            /// frame. Meshes queued with DrawMesh appear for one frame only, so pieces, beams and
            /// overlays must be submitted here every frame.
            /// </summary>
            private void LateUpdate()
            {
                // A single catch covers all three calls, so an exception in DrawAll also skips the
                // beam and overlay draws for that frame.
                try { DrawAll(); MC_CelBeam.DrawAll(); MC_CelHitFeel.DrawOverlays(); } catch (Exception e) { MC_Debug.Caught("cel effects", e); }
            }
        }
    }
}
