// Stand-in for the Unity engine (UnityEngine): ParticleSystem and its modules; settings are kept, particles are counted and age with Time.time, nothing is drawn.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum ParticleSystemStopBehavior { StopEmittingAndClear, StopEmitting }
    public enum ParticleSystemSimulationSpace { Local, World, Custom }
    public enum ParticleSystemScalingMode { Hierarchy, Local, Shape }
    public enum ParticleSystemStopAction { None, Disable, Destroy, Callback }
    public enum ParticleSystemShapeType { Sphere = 0, Hemisphere = 2, Cone = 4, Box = 5, Mesh = 6, ConeVolume = 8, Circle = 10, SingleSidedEdge = 12, MeshRenderer = 13, SkinnedMeshRenderer = 14, BoxShell = 15, BoxEdge = 16, Donut = 17, Rectangle = 18, Sprite = 19, SpriteRenderer = 20 }
    public enum ParticleSystemRenderMode { Billboard, Stretch, HorizontalBillboard, VerticalBillboard, Mesh, None }
    public enum ParticleSystemCurveMode { Constant, Curve, TwoCurves, TwoConstants }
    public enum ParticleSystemGradientMode { Color, Gradient, TwoColors, TwoGradients, RandomColor }
    public enum ParticleSystemAnimationType { WholeSheet, SingleRow }
    public enum ParticleSystemVertexStream
    {
        Position, Normal, Tangent, Color, UV, UV2, UV3, UV4, AnimBlend, AnimFrame, Center, VertexID, SizeX, SizeXY, SizeXYZ,
        Rotation, Rotation3D, RotationSpeed, RotationSpeed3D, Velocity, Speed, AgePercent, InvStartLifetime, StableRandomX, StableRandomXY,
        StableRandomXYZ, StableRandomXYZW, VaryingRandomX, VaryingRandomXY, VaryingRandomXYZ, VaryingRandomXYZW, Custom1X, Custom1XY,
        Custom1XYZ, Custom1XYZW, Custom2X, Custom2XY, Custom2XYZ, Custom2XYZW, NoiseSumX, NoiseSumXY, NoiseSumXYZ, NoiseImpulseX,
        NoiseImpulseXY, NoiseImpulseXYZ, MeshIndex, ParticleIndex, ColorPackedAsTwoFloats, Custom = Custom1X
    }

    [RequireComponent(typeof(ParticleSystemRenderer))]
    public sealed class ParticleSystem : Component
    {
        public struct MinMaxCurve
        {
            ParticleSystemCurveMode m_Mode;
            float m_Multiplier, m_Min, m_Max;
            AnimationCurve m_CurveMin, m_CurveMax;
            public MinMaxCurve(float constant) { m_Mode = ParticleSystemCurveMode.Constant; m_Multiplier = 1f; m_Min = 0f; m_Max = constant; m_CurveMin = null; m_CurveMax = null; }
            public MinMaxCurve(float min, float max) { m_Mode = ParticleSystemCurveMode.TwoConstants; m_Multiplier = 1f; m_Min = min; m_Max = max; m_CurveMin = null; m_CurveMax = null; }
            public MinMaxCurve(float multiplier, AnimationCurve curve) { m_Mode = ParticleSystemCurveMode.Curve; m_Multiplier = multiplier; m_Min = 0f; m_Max = 1f; m_CurveMin = null; m_CurveMax = curve; }
            public MinMaxCurve(float multiplier, AnimationCurve min, AnimationCurve max) { m_Mode = ParticleSystemCurveMode.TwoCurves; m_Multiplier = multiplier; m_Min = 0f; m_Max = 1f; m_CurveMin = min; m_CurveMax = max; }
            public ParticleSystemCurveMode mode { get => m_Mode; set => m_Mode = value; }
            public float constant { get => m_Max; set => m_Max = value; }
            public float constantMin { get => m_Min; set => m_Min = value; }
            public float constantMax { get => m_Max; set => m_Max = value; }
            public float curveMultiplier { get => m_Multiplier; set => m_Multiplier = value; }
            public AnimationCurve curve { get => m_CurveMax; set => m_CurveMax = value; }
            public float Evaluate(float time) => Evaluate(time, 1f);
            public float Evaluate(float time, float lerpFactor)
            {
                switch (m_Mode)
                {
                    case ParticleSystemCurveMode.Constant: return m_Max;
                    case ParticleSystemCurveMode.TwoConstants: return Mathf.Lerp(m_Min, m_Max, lerpFactor);
                    case ParticleSystemCurveMode.Curve: return (m_CurveMax != null ? m_CurveMax.Evaluate(time) : 0f) * m_Multiplier;
                    default: return Mathf.Lerp(m_CurveMin != null ? m_CurveMin.Evaluate(time) : 0f, m_CurveMax != null ? m_CurveMax.Evaluate(time) : 0f, lerpFactor) * m_Multiplier;
                }
            }
            public static implicit operator MinMaxCurve(float constant) => new MinMaxCurve(constant);
        }

        public struct MinMaxGradient
        {
            ParticleSystemGradientMode m_Mode;
            Gradient m_GradientMin, m_GradientMax;
            Color m_ColorMin, m_ColorMax;
            public MinMaxGradient(Color color) { m_Mode = ParticleSystemGradientMode.Color; m_GradientMin = null; m_GradientMax = null; m_ColorMin = Color.black; m_ColorMax = color; }
            public MinMaxGradient(Color min, Color max) { m_Mode = ParticleSystemGradientMode.TwoColors; m_GradientMin = null; m_GradientMax = null; m_ColorMin = min; m_ColorMax = max; }
            public MinMaxGradient(Gradient gradient) { m_Mode = ParticleSystemGradientMode.Gradient; m_GradientMin = null; m_GradientMax = gradient; m_ColorMin = Color.black; m_ColorMax = Color.black; }
            public MinMaxGradient(Gradient min, Gradient max) { m_Mode = ParticleSystemGradientMode.TwoGradients; m_GradientMin = min; m_GradientMax = max; m_ColorMin = Color.black; m_ColorMax = Color.black; }
            public ParticleSystemGradientMode mode { get => m_Mode; set => m_Mode = value; }
            public Color color { get => m_ColorMax; set => m_ColorMax = value; }
            public Color colorMin { get => m_ColorMin; set => m_ColorMin = value; }
            public Color colorMax { get => m_ColorMax; set => m_ColorMax = value; }
            public Gradient gradient { get => m_GradientMax; set => m_GradientMax = value; }
            public Gradient gradientMin { get => m_GradientMin; set => m_GradientMin = value; }
            public Gradient gradientMax { get => m_GradientMax; set => m_GradientMax = value; }
            public Color Evaluate(float time, float lerpFactor)
            {
                switch (m_Mode)
                {
                    case ParticleSystemGradientMode.Color: return m_ColorMax;
                    case ParticleSystemGradientMode.TwoColors: return Color.Lerp(m_ColorMin, m_ColorMax, lerpFactor);
                    case ParticleSystemGradientMode.TwoGradients: return Color.Lerp(G(m_GradientMin, time), G(m_GradientMax, time), lerpFactor);
                    case ParticleSystemGradientMode.RandomColor: return G(m_GradientMax, lerpFactor);
                    default: return G(m_GradientMax, time);
                }
            }
            static Color G(Gradient g, float t) => g != null ? g.Evaluate(t) : Color.white;
            public static implicit operator MinMaxGradient(Color color) => new MinMaxGradient(color);
            public static implicit operator MinMaxGradient(Gradient gradient) => new MinMaxGradient(gradient);
        }

        public struct Burst
        {
            public float time;
            public MinMaxCurve count;
            public int cycleCount;
            public float repeatInterval;
            public float probability;
            public Burst(float _time, short _count) : this(_time, new MinMaxCurve(_count)) { }
            public Burst(float _time, short _minCount, short _maxCount) : this(_time, new MinMaxCurve(_minCount, _maxCount)) { }
            public Burst(float _time, short _minCount, short _maxCount, int _cycleCount, float _repeatInterval) : this(_time, new MinMaxCurve(_minCount, _maxCount)) { cycleCount = _cycleCount; repeatInterval = _repeatInterval; }
            public Burst(float _time, MinMaxCurve _count) { time = _time; count = _count; cycleCount = 1; repeatInterval = 0.01f; probability = 1f; }
        }

        public struct Particle
        {
            public Vector3 position { get; set; }
            public Vector3 velocity { get; set; }
            public float rotation { get; set; }
            public float startLifetime { get; set; }
            public float remainingLifetime { get; set; }
            public float startSize { get; set; }
            public Color32 startColor { get; set; }
        }

        public struct EmitParams
        {
            internal bool m_Position, m_Velocity, m_Size, m_Lifetime, m_Color, m_Rotation;
            Vector3 m_Pos, m_Vel; float m_StartSize, m_Life, m_Rot; Color32 m_Col;
            public Vector3 position { get => m_Pos; set { m_Pos = value; m_Position = true; } }
            public Vector3 velocity { get => m_Vel; set { m_Vel = value; m_Velocity = true; } }
            public float startSize { get => m_StartSize; set { m_StartSize = value; m_Size = true; } }
            public float startLifetime { get => m_Life; set { m_Life = value; m_Lifetime = true; } }
            public Color32 startColor { get => m_Col; set { m_Col = value; m_Color = true; } }
            public float rotation { get => m_Rot; set { m_Rot = value; m_Rotation = true; } }
            public bool applyShapeToPosition { get; set; }
        }

        /// <summary>Everything set on the system's modules.</summary>
        internal sealed class Modules
        {
            internal MainData main = new MainData();
            internal EmissionData emission = new EmissionData();
            internal ShapeData shape = new ShapeData();
            internal ColorData colorOverLifetime = new ColorData(), colorBySpeed = new ColorData();
            internal CurveData sizeOverLifetime = new CurveData(), rotationOverLifetime = new CurveData();
            internal VelocityData velocityOverLifetime = new VelocityData();
            internal LimitData limitVelocityOverLifetime = new LimitData();
            internal NoiseData noise = new NoiseData();
            internal TrailData trails = new TrailData();
            internal SheetData textureSheetAnimation = new SheetData();
            internal Modules Copy()
            {
                var c = (Modules)MemberwiseClone();
                c.main = (MainData)main.Clone(); c.emission = (EmissionData)emission.Clone(); c.emission.bursts = (Burst[])emission.bursts.Clone();
                c.shape = (ShapeData)shape.Clone(); c.colorOverLifetime = (ColorData)colorOverLifetime.Clone(); c.colorBySpeed = (ColorData)colorBySpeed.Clone();
                c.sizeOverLifetime = (CurveData)sizeOverLifetime.Clone(); c.rotationOverLifetime = (CurveData)rotationOverLifetime.Clone();
                c.velocityOverLifetime = (VelocityData)velocityOverLifetime.Clone(); c.limitVelocityOverLifetime = (LimitData)limitVelocityOverLifetime.Clone();
                c.noise = (NoiseData)noise.Clone(); c.trails = (TrailData)trails.Clone(); c.textureSheetAnimation = (SheetData)textureSheetAnimation.Clone();
                return c;
            }
        }
        internal class Data { public bool enabled; internal object Clone() => MemberwiseClone(); }
        internal sealed class MainData : Data
        {
            public float duration = 5f, gravityMul = 1f, simSpeed = 1f;
            public bool loop = true, playOnAwake = true;
            public MinMaxCurve life = 5f, speed = 5f, size = 1f, rot = 0f;
            public MinMaxGradient color = Color.white;
            public ParticleSystemSimulationSpace space;
            public ParticleSystemScalingMode scaling = ParticleSystemScalingMode.Local;
            public ParticleSystemStopAction stopAction;
            public int max = 1000;
        }
        internal sealed class EmissionData : Data { public MinMaxCurve rate = 10f, distance = 0f; public Burst[] bursts = new Burst[0]; public EmissionData() { enabled = true; } }
        internal sealed class ShapeData : Data
        {
            public ParticleSystemShapeType type = ParticleSystemShapeType.Cone;
            public float radius = 1f, angle = 25f, thickness = 1f;
            public Vector3 position, rotation, scale = Vector3.one;
            public Mesh mesh; public MeshRenderer meshRenderer;
            public ShapeData() { enabled = true; }
        }
        internal sealed class ColorData : Data { public MinMaxGradient color = Color.white; public Vector2 range = new Vector2(0f, 1f); }
        internal sealed class CurveData : Data { public MinMaxCurve x = 1f, y = 1f, z = 1f; }
        internal sealed class VelocityData : Data { public MinMaxCurve x = 0f, y = 0f, z = 0f, radial = 0f, orbitalY = 0f; public ParticleSystemSimulationSpace space; }
        internal sealed class LimitData : Data { public MinMaxCurve limit = 1f, drag = 0f; public float dampen; }
        internal sealed class NoiseData : Data { public MinMaxCurve strength = 1f, scroll = 0f; public float frequency = 0.5f; }
        internal sealed class TrailData : Data
        {
            public MinMaxGradient overLife = Color.white, overTrail = Color.white;
        }
        internal sealed class SheetData : Data { public int x = 1, y = 1; public ParticleSystemAnimationType anim; public MinMaxCurve frame = 0f; }

        internal Modules m = new Modules();
        List<Particle> m_Particles = new List<Particle>();
        bool m_Playing, m_Emitting, m_Paused;
        float m_PlayStart, m_LastUpdate, m_EmitCarry;
        int m_BurstsDone;

        public ParticleSystem()
        {
            // A new system with playOnAwake set starts at once, as in Unity.
            if (m.main.playOnAwake) { m_Playing = m_Emitting = true; m_PlayStart = m_LastUpdate = Time.time; }
        }
        protected internal override void OnStandInClone(Component original)
        {
            var o = (ParticleSystem)original;
            m = o.m.Copy();
            m_Particles = new List<Particle>();
            m_Playing = m_Emitting = m.main.playOnAwake; m_Paused = false; m_PlayStart = m_LastUpdate = Time.time; m_BurstsDone = 0; m_EmitCarry = 0f;
        }

        float Now => Time.time;

        /// <summary>Ages particles and emits what rate and bursts gave since the last look.</summary>
        void Step()
        {
            float now = Now, dt = (now - m_LastUpdate) * m.main.simSpeed;
            m_LastUpdate = now;
            if (m_Paused || dt < 0f) return;
            if (dt > 0f)
            {
                Vector3 g = Physics.gravity * m.main.gravityMul;
                // Particles move only under their own velocity and gravity, in world coordinates.
                // Unlike Unity, a Local simulation space does not carry them along with the
                // transform. The velocity, limit velocity and noise modules never change their
                // motion.
                for (int i = m_Particles.Count - 1; i >= 0; i--)
                {
                    var p = m_Particles[i];
                    p.remainingLifetime -= dt;
                    if (p.remainingLifetime <= 0f) { m_Particles.RemoveAt(i); continue; }
                    p.velocity += g * dt;
                    p.position += p.velocity * dt;
                    m_Particles[i] = p;
                }
            }
            if (!m_Playing) return;
            float t = (now - m_PlayStart) * m.main.simSpeed;
            if (m_Emitting && m.emission.enabled)
            {
                var b = m.emission.bursts;
                // Each burst fires once per loop, with a count drawn between its min and max. Its
                // cycleCount, repeatInterval and probability are never read here, whereas Unity
                // repeats a burst cycleCount times at repeatInterval and skips it by probability.
                while (m_BurstsDone < b.Length && b[m_BurstsDone].time <= t) { EmitNow(Mathf.RoundToInt(b[m_BurstsDone].count.Evaluate(0f, Random.value))); m_BurstsDone++; }
                // Only rateOverTime emits in this stub. rateOverDistance is stored but never read,
                // while Unity also emits particles as the emitter moves.
                float rate = m.emission.rate.Evaluate(m.main.duration > 0f ? (t % m.main.duration) / m.main.duration : 0f);
                m_EmitCarry += rate * dt;
                if (m_EmitCarry >= 1f) { int n = (int)m_EmitCarry; m_EmitCarry -= n; EmitNow(n); }
            }
            if (t >= m.main.duration)
            {
                if (m.main.loop) { m_PlayStart += m.main.duration / Mathf.Max(0.0001f, m.main.simSpeed); m_BurstsDone = 0; }
                else { m_Emitting = false; if (m_Particles.Count == 0) StopNow(); }
            }
        }
        void StopNow()
        {
            m_Playing = false;
            // A Callback stop action does nothing here, whereas Unity sends
            // OnParticleSystemStopped to the object's scripts.
            if (m.main.stopAction == ParticleSystemStopAction.Destroy) Object.Destroy(gameObject);
            else if (m.main.stopAction == ParticleSystemStopAction.Disable) gameObject.SetActive(false);
        }
        IEnumerable<ParticleSystem> Systems(bool withChildren) => withChildren ? GetComponentsInChildren<ParticleSystem>(true) : new[] { this };

        /// <summary>
        /// These getters advance the simulation before they answer. Particles therefore age only
        /// when a getter, Play, Stop, Pause or Emit is called, not every frame as in Unity.
        /// </summary>
        public bool isPlaying { get { Step(); return m_Playing && !m_Paused; } }
        public int particleCount { get { Step(); return m_Particles.Count; } }
        public float time { get { Step(); return m_Playing ? (Now - m_PlayStart) * m.main.simSpeed : 0f; } set => m_PlayStart = Now - value; }

        public void Play() => Play(true);
        public void Play(bool withChildren)
        {
            foreach (var s in Systems(withChildren))
            {
                if (s.m_Paused) { s.m_Paused = false; s.m_LastUpdate = s.Now; continue; }
                if (s.m_Playing && s.m_Emitting) continue;
                s.Step();
                s.m_Playing = s.m_Emitting = true; s.m_PlayStart = s.m_LastUpdate = s.Now; s.m_BurstsDone = 0; s.m_EmitCarry = 0f;
                s.Step();
            }
        }
        public void Stop() => Stop(true, ParticleSystemStopBehavior.StopEmitting);
        public void Stop(bool withChildren) => Stop(withChildren, ParticleSystemStopBehavior.StopEmitting);
        public void Stop(bool withChildren, ParticleSystemStopBehavior stopBehavior)
        {
            foreach (var s in Systems(withChildren))
            {
                s.Step();
                s.m_Emitting = false; s.m_Paused = false;
                if (stopBehavior == ParticleSystemStopBehavior.StopEmittingAndClear) s.m_Particles.Clear();
                // Stopping ends playback and runs the stop action at once, even while particles
                // are still alive. In Unity, a system stopped with StopEmitting keeps playing
                // until its particles have died, and only then runs its stop action.
                if (s.m_Playing) s.StopNow();
            }
        }
        public void Pause() => Pause(true);
        public void Pause(bool withChildren) { foreach (var s in Systems(withChildren)) { s.Step(); s.m_Paused = true; } }
        public void Clear() => Clear(true);
        public void Clear(bool withChildren) { foreach (var s in Systems(withChildren)) s.m_Particles.Clear(); }

        void EmitNow(int count) { for (int i = 0; i < count && m_Particles.Count < m.main.max; i++) Add(default); }
        public void Emit(EmitParams emitParams, int count)
        {
            Step();
            for (int i = 0; i < count && m_Particles.Count < m.main.max; i++) Add(emitParams);
        }
        void Add(EmitParams e)
        {
            var mm = m.main;
            float r = Random.value, t = mm.duration > 0f ? Mathf.Repeat((Now - m_PlayStart) / mm.duration, 1f) : 0f;
            float life = e.m_Lifetime ? e.startLifetime : mm.life.Evaluate(t, r);
            // Every new particle starts at the transform's position and heads along its forward
            // axis. The shape module and applyShapeToPosition are ignored, whereas Unity spreads
            // particles over the configured shape.
            Vector3 pos = transform != null ? transform.position : Vector3.zero;
            Vector3 dir = transform != null ? transform.forward : Vector3.forward;
            if (e.m_Position) pos = mm.space == ParticleSystemSimulationSpace.World || transform == null ? e.position : transform.TransformPoint(e.position);
            m_Particles.Add(new Particle
            {
                position = pos,
                velocity = e.m_Velocity ? e.velocity : dir * mm.speed.Evaluate(t, r),
                startLifetime = life,
                remainingLifetime = life,
                startSize = e.m_Size ? e.startSize : mm.size.Evaluate(t, r),
                startColor = e.m_Color ? e.startColor : (Color32)mm.color.Evaluate(t, r),
                rotation = e.m_Rotation ? e.rotation : mm.rot.Evaluate(t, r) * Mathf.Rad2Deg,
            });
        }
        public int GetParticles(Particle[] particles) { Step(); int n = Math.Min(particles.Length, m_Particles.Count); m_Particles.CopyTo(0, particles, 0, n); return n; }

        public MainModule main => new MainModule(this);
        public EmissionModule emission => new EmissionModule(this);
        public ShapeModule shape => new ShapeModule(this);
        /// <summary>
        /// This module and those after it only store their settings. Step never applies color,
        /// size, rotation, velocity, noise, trails or texture sheet settings to particles, as Unity
        /// does.
        /// </summary>
        public ColorOverLifetimeModule colorOverLifetime => new ColorOverLifetimeModule(this);
        public ColorBySpeedModule colorBySpeed => new ColorBySpeedModule(this);
        public SizeOverLifetimeModule sizeOverLifetime => new SizeOverLifetimeModule(this);
        public RotationOverLifetimeModule rotationOverLifetime => new RotationOverLifetimeModule(this);
        public VelocityOverLifetimeModule velocityOverLifetime => new VelocityOverLifetimeModule(this);
        public LimitVelocityOverLifetimeModule limitVelocityOverLifetime => new LimitVelocityOverLifetimeModule(this);
        public NoiseModule noise => new NoiseModule(this);
        public TrailModule trails => new TrailModule(this);
        public TextureSheetAnimationModule textureSheetAnimation => new TextureSheetAnimationModule(this);

        public struct MainModule
        {
            readonly ParticleSystem s; MainData d => s.m.main;
            internal MainModule(ParticleSystem s) { this.s = s; }
            public float duration { get => d.duration; set { if (s.m_Playing || s.m_Particles.Count > 0) Debug.LogError("Setting the duration while system is still playing is not supported. Please wait until the system has stopped and all particles have expired or call Stop with ParticleSystemStopBehavior.StopEmittingAndClear to stop the system and clear all particles."); else d.duration = Mathf.Max(0.05f, value); } }
            public bool loop { get => d.loop; set => d.loop = value; }
            public bool playOnAwake { get => d.playOnAwake; set => d.playOnAwake = value; }
            public MinMaxCurve startLifetime { get => d.life; set => d.life = value; }
            public MinMaxCurve startSpeed { get => d.speed; set => d.speed = value; }
            public float startSpeedMultiplier { get => d.speed.mode == ParticleSystemCurveMode.Constant || d.speed.mode == ParticleSystemCurveMode.TwoConstants ? d.speed.constantMax : d.speed.curveMultiplier; set => Scale(ref d.speed, value, startSpeedMultiplier); }
            public MinMaxCurve startSize { get => d.size; set => d.size = value; }
            public MinMaxCurve startRotation { get => d.rot; set => d.rot = value; }
            public MinMaxGradient startColor { get => d.color; set => d.color = value; }
            /// <summary>
            /// Only the curve's constant is kept, which is constantMax in TwoConstants mode, and
            /// the getter hands back a Constant curve. Unity keeps and evaluates the whole curve.
            /// </summary>
            public MinMaxCurve gravityModifier { get => d.gravityMul; set => d.gravityMul = value.constant; }
            public ParticleSystemSimulationSpace simulationSpace { get => d.space; set => d.space = value; }
            public float simulationSpeed { get => d.simSpeed; set => d.simSpeed = value; }
            public ParticleSystemScalingMode scalingMode { get => d.scaling; set => d.scaling = value; }
            public int maxParticles { get => d.max; set => d.max = Math.Max(0, value); }
            public ParticleSystemStopAction stopAction { get => d.stopAction; set => d.stopAction = value; }
            static void Scale(ref MinMaxCurve c, float v, float old)
            {
                if (c.mode == ParticleSystemCurveMode.Constant) c.constant = v;
                else if (c.mode == ParticleSystemCurveMode.TwoConstants) { float k = old != 0f ? v / old : 0f; c.constantMin *= k; c.constantMax = v; }
                else c.curveMultiplier = v;
            }
        }
        public struct EmissionModule
        {
            readonly ParticleSystem s; EmissionData d => s.m.emission;
            internal EmissionModule(ParticleSystem s) { this.s = s; }
            public bool enabled { get => d.enabled; set => d.enabled = value; }
            public MinMaxCurve rateOverTime { get => d.rate; set => d.rate = value; }
            public MinMaxCurve rateOverDistance { get => d.distance; set => d.distance = value; }
            public int burstCount { get => d.bursts.Length; set => Array.Resize(ref d.bursts, Math.Max(0, value)); }
            public void SetBursts(Burst[] bursts) => SetBursts(bursts, bursts.Length);
            public void SetBursts(Burst[] bursts, int size) { d.bursts = new Burst[size]; Array.Copy(bursts, d.bursts, size); Array.Sort(d.bursts, (a, b) => a.time.CompareTo(b.time)); }
            public int GetBursts(Burst[] bursts) { int n = Math.Min(bursts.Length, d.bursts.Length); Array.Copy(d.bursts, bursts, n); return n; }
        }
        public struct ShapeModule
        {
            readonly ParticleSystem s; ShapeData d => s.m.shape;
            internal ShapeModule(ParticleSystem s) { this.s = s; }
            public bool enabled { get => d.enabled; set => d.enabled = value; }
            public ParticleSystemShapeType shapeType { get => d.type; set => d.type = value; }
            public float radius { get => d.radius; set => d.radius = value; }
            public float radiusThickness { get => d.thickness; set => d.thickness = value; }
            public float angle { get => d.angle; set => d.angle = value; }
            public Vector3 position { get => d.position; set => d.position = value; }
            public Vector3 rotation { get => d.rotation; set => d.rotation = value; }
            public Vector3 scale { get => d.scale; set => d.scale = value; }
            public Mesh mesh { get => d.mesh; set => d.mesh = value; }
            public MeshRenderer meshRenderer { get => d.meshRenderer; set => d.meshRenderer = value; }
        }
        public struct ColorOverLifetimeModule
        {
            readonly ParticleSystem s; ColorData d => s.m.colorOverLifetime;
            internal ColorOverLifetimeModule(ParticleSystem s) { this.s = s; }
            public bool enabled { get => d.enabled; set => d.enabled = value; }
            public MinMaxGradient color { get => d.color; set => d.color = value; }
        }
        public struct ColorBySpeedModule
        {
            readonly ParticleSystem s; ColorData d => s.m.colorBySpeed;
            internal ColorBySpeedModule(ParticleSystem s) { this.s = s; }
            public bool enabled { get => d.enabled; set => d.enabled = value; }
            public MinMaxGradient color { get => d.color; set => d.color = value; }
            public Vector2 range { get => d.range; set => d.range = value; }
        }
        public struct SizeOverLifetimeModule
        {
            readonly ParticleSystem s; CurveData d => s.m.sizeOverLifetime;
            internal SizeOverLifetimeModule(ParticleSystem s) { this.s = s; }
            public bool enabled { get => d.enabled; set => d.enabled = value; }
            public MinMaxCurve size { get => d.x; set => d.x = value; }
            public MinMaxCurve x { get => d.x; set => d.x = value; }
            public MinMaxCurve y { get => d.y; set => d.y = value; }
            public MinMaxCurve z { get => d.z; set => d.z = value; }
        }
        public struct RotationOverLifetimeModule
        {
            readonly ParticleSystem s; CurveData d => s.m.rotationOverLifetime;
            internal RotationOverLifetimeModule(ParticleSystem s) { this.s = s; }
            public bool enabled { get => d.enabled; set => d.enabled = value; }
            public MinMaxCurve x { get => d.x; set => d.x = value; }
            public MinMaxCurve y { get => d.y; set => d.y = value; }
            public MinMaxCurve z { get => d.z; set => d.z = value; }
        }
        public struct VelocityOverLifetimeModule
        {
            readonly ParticleSystem s; VelocityData d => s.m.velocityOverLifetime;
            internal VelocityOverLifetimeModule(ParticleSystem s) { this.s = s; }
            public bool enabled { get => d.enabled; set => d.enabled = value; }
            public MinMaxCurve x { get => d.x; set => d.x = value; }
            public MinMaxCurve y { get => d.y; set => d.y = value; }
            public MinMaxCurve z { get => d.z; set => d.z = value; }
            public MinMaxCurve radial { get => d.radial; set => d.radial = value; }
            public MinMaxCurve orbitalY { get => d.orbitalY; set => d.orbitalY = value; }
            public ParticleSystemSimulationSpace space { get => d.space; set => d.space = value; }
        }
        public struct LimitVelocityOverLifetimeModule
        {
            readonly ParticleSystem s; LimitData d => s.m.limitVelocityOverLifetime;
            internal LimitVelocityOverLifetimeModule(ParticleSystem s) { this.s = s; }
            public bool enabled { get => d.enabled; set => d.enabled = value; }
            public MinMaxCurve limit { get => d.limit; set => d.limit = value; }
            public float dampen { get => d.dampen; set => d.dampen = value; }
            public MinMaxCurve drag { get => d.drag; set => d.drag = value; }
        }
        public struct NoiseModule
        {
            readonly ParticleSystem s; NoiseData d => s.m.noise;
            internal NoiseModule(ParticleSystem s) { this.s = s; }
            public bool enabled { get => d.enabled; set => d.enabled = value; }
            public MinMaxCurve strength { get => d.strength; set => d.strength = value; }
            public float frequency { get => d.frequency; set => d.frequency = value; }
            public MinMaxCurve scrollSpeed { get => d.scroll; set => d.scroll = value; }
        }
        public struct TrailModule
        {
            readonly ParticleSystem s; TrailData d => s.m.trails;
            internal TrailModule(ParticleSystem s) { this.s = s; }
            public bool enabled { get => d.enabled; set => d.enabled = value; }
            public MinMaxGradient colorOverLifetime { get => d.overLife; set => d.overLife = value; }
            public MinMaxGradient colorOverTrail { get => d.overTrail; set => d.overTrail = value; }
        }
        public struct TextureSheetAnimationModule
        {
            readonly ParticleSystem s; SheetData d => s.m.textureSheetAnimation;
            internal TextureSheetAnimationModule(ParticleSystem s) { this.s = s; }
            public bool enabled { get => d.enabled; set => d.enabled = value; }
            public int numTilesX { get => d.x; set => d.x = value; }
            public int numTilesY { get => d.y; set => d.y = value; }
            public ParticleSystemAnimationType animation { get => d.anim; set => d.anim = value; }
            public MinMaxCurve frameOverTime { get => d.frame; set => d.frame = value; }
        }
    }

    public sealed class ParticleSystemRenderer : Renderer
    {
        List<ParticleSystemVertexStream> m_Streams = new List<ParticleSystemVertexStream> { ParticleSystemVertexStream.Position, ParticleSystemVertexStream.Normal, ParticleSystemVertexStream.Color, ParticleSystemVertexStream.UV };
        public ParticleSystemRenderMode renderMode { get; set; }
        public float velocityScale { get; set; }
        public float lengthScale { get; set; } = 2f;
        public float sortingFudge { get; set; }
        public float maxParticleSize { get; set; } = 0.5f;
        public Mesh mesh { get; set; }
        public Material trailMaterial { get; set; }
        public void SetActiveVertexStreams(List<ParticleSystemVertexStream> streams) => m_Streams = new List<ParticleSystemVertexStream>(streams);
        /// <summary>The box around the live particles, or the emitter's position.</summary>
        public override Bounds bounds
        {
            get
            {
                var ps = GetComponent<ParticleSystem>();
                var b = new Bounds(transform.position, Vector3.zero);
                if (ps == null) return b;
                var arr = new ParticleSystem.Particle[ps.particleCount];
                int n = ps.GetParticles(arr);
                for (int i = 0; i < n; i++) b.Encapsulate(new Bounds(arr[i].position, Vector3.one * arr[i].startSize));
                return b;
            }
        }
    }
}
