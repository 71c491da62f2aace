// Stand-in for the Unity engine (UnityEngine.Rendering, UnityEngine.Rendering.PostProcessing): enums and post-processing volumes that keep their settings.
using System;
using System.Collections.Generic;

namespace UnityEngine.Rendering
{
    public enum ShadowCastingMode { Off, On, TwoSided, ShadowsOnly }
    public enum BlendMode { Zero, One, DstColor, SrcColor, OneMinusDstColor, SrcAlpha, OneMinusSrcColor, DstAlpha, OneMinusDstAlpha, SrcAlphaSaturate, OneMinusSrcAlpha }
    public enum CompareFunction { Disabled, Never, Less, Equal, LessEqual, Greater, NotEqual, GreaterEqual, Always }
    public enum CullMode { Off, Front, Back }
    public enum AmbientMode { Skybox = 0, Trilight = 1, Flat = 3, Custom = 4 }
    public enum RenderQueue { Background = 1000, Geometry = 2000, AlphaTest = 2450, GeometryLast = 2500, Transparent = 3000, Overlay = 4000 }
    public enum ShaderPropertyType { Color, Vector, Float, Range, Texture, Int }
}

namespace UnityEngine.Rendering.PostProcessing
{
    public abstract class ParameterOverride
    {
        public bool overrideState;
        internal ParameterOverride Copy() => (ParameterOverride)MemberwiseClone();
    }
    public class ParameterOverride<T> : ParameterOverride
    {
        public T value;
        public ParameterOverride() { }
        public ParameterOverride(T value) : this(value, false) { }
        public ParameterOverride(T value, bool overrideState) { this.value = value; this.overrideState = overrideState; }
        public void Override(T x) { overrideState = true; value = x; }
        public static implicit operator T(ParameterOverride<T> prop) => prop.value;
    }
    public sealed class BoolParameter : ParameterOverride<bool> { }
    public sealed class FloatParameter : ParameterOverride<float> { }
    public sealed class ColorParameter : ParameterOverride<Color> { }

    public class PostProcessEffectSettings : ScriptableObject
    {
        public bool active = true;
        public BoolParameter enabled = new BoolParameter { overrideState = true, value = false };
        /// <summary>An Instantiate copy gets its own parameters.</summary>
        protected internal override void OnStandInClone(Object original)
        {
            foreach (var f in GetType().GetFields())
                if (f.GetValue(this) is ParameterOverride p) f.SetValue(this, p.Copy());
        }
    }
    public sealed class Bloom : PostProcessEffectSettings
    {
        public FloatParameter intensity = new FloatParameter { value = 0f };
        public FloatParameter threshold = new FloatParameter { value = 1f };
    }
    public sealed class ColorGrading : PostProcessEffectSettings
    {
        public FloatParameter postExposure = new FloatParameter { value = 0f };
        public FloatParameter saturation = new FloatParameter { value = 0f };
        public FloatParameter contrast = new FloatParameter { value = 0f };
        public ColorParameter colorFilter = new ColorParameter { value = Color.white };
    }
    public sealed class Vignette : PostProcessEffectSettings
    {
        public FloatParameter intensity = new FloatParameter { value = 0f };
        public ColorParameter color = new ColorParameter { value = new Color(0f, 0f, 0f, 1f) };
    }
    public sealed class ChromaticAberration : PostProcessEffectSettings
    {
        public FloatParameter intensity = new FloatParameter { value = 0f };
    }
    public sealed class AutoExposure : PostProcessEffectSettings
    {
        public FloatParameter minLuminance = new FloatParameter { value = 0f };
        public FloatParameter maxLuminance = new FloatParameter { value = 0f };
        public FloatParameter keyValue = new FloatParameter { value = 1f };
    }

    public sealed class PostProcessProfile : ScriptableObject
    {
        public List<PostProcessEffectSettings> settings = new List<PostProcessEffectSettings>();
        /// <summary>
        /// Adding a second effect of a type the profile already holds is accepted in this stub,
        /// unlike the post-processing package, whose AddSettings throws an
        /// InvalidOperationException for a duplicate effect type.
        /// </summary>
        public PostProcessEffectSettings AddSettings(PostProcessEffectSettings effect) { settings.Add(effect); return effect; }
        public T GetSetting<T>() where T : PostProcessEffectSettings { foreach (var s in settings) if (s is T t) return t; return null; }
        public bool TryGetSettings<T>(out T outSetting) where T : PostProcessEffectSettings
        {
            outSetting = GetSetting<T>();
            return outSetting != null;
        }
    }

    public sealed class PostProcessVolume : MonoBehaviour
    {
        public PostProcessProfile sharedProfile;
        public bool isGlobal;
        public float weight = 1f;
        public float priority;
        PostProcessProfile m_InternalProfile;

        /// <summary>Reading it makes (once) a copy of the shared profile, as in Unity.</summary>
        public PostProcessProfile profile
        {
            get
            {
                if (m_InternalProfile == null)
                {
                    m_InternalProfile = ScriptableObject.CreateInstance<PostProcessProfile>();
                    if (sharedProfile != null)
                        foreach (var s in sharedProfile.settings) m_InternalProfile.settings.Add(s != null ? Object.Instantiate(s) : null);
                }
                return m_InternalProfile;
            }
            set => m_InternalProfile = value;
        }
        public bool HasInstantiatedProfile() => m_InternalProfile != null;
        void OnEnable() { if (!PostProcessManager.instance.m_Volumes.Contains(this)) PostProcessManager.instance.m_Volumes.Add(this); }
        void OnDisable() => PostProcessManager.instance.m_Volumes.Remove(this);
        void OnDestroy() => PostProcessManager.instance.m_Volumes.Remove(this);
    }

    public sealed class PostProcessLayer : MonoBehaviour
    {
        public enum Antialiasing { None, FastApproximateAntialiasing, SubpixelMorphologicalAntialiasing, TemporalAntialiasing }
        public LayerMask volumeLayer;
        public bool stopNaNPropagation = true;
        public Antialiasing antialiasingMode = Antialiasing.None;
    }

    public sealed class PostProcessManager
    {
        static PostProcessManager s_Instance;
        public static PostProcessManager instance => s_Instance ?? (s_Instance = new PostProcessManager());
        internal readonly List<PostProcessVolume> m_Volumes = new List<PostProcessVolume>();

        public PostProcessVolume QuickVolume(int layer, float priority, params PostProcessEffectSettings[] settings)
        {
            var go = new GameObject { name = "Quick Volume", layer = layer, hideFlags = HideFlags.HideAndDontSave };
            var volume = go.AddComponent<PostProcessVolume>();
            volume.priority = priority;
            volume.isGlobal = true;
            var profile = volume.profile;
            foreach (var s in settings) profile.AddSettings(s);
            return volume;
        }
    }

    public static class RuntimeUtilities
    {
        public static void DestroyVolume(PostProcessVolume volume, bool destroyProfile, bool destroyGameObject = false)
        {
            if (volume == null) return;
            if (destroyProfile)
            {
                var p = volume.HasInstantiatedProfile() ? volume.profile : volume.sharedProfile;
                // Only the profile object is destroyed here; its effect settings are left alive,
                // unlike the package's DestroyVolume, which destroys each setting of the profile
                // as well.
                if (p != null) Object.Destroy(p);
            }
            if (destroyGameObject) Object.Destroy(volume.gameObject);
            else Object.Destroy(volume);
        }
    }
}
