using System;
using System.Collections.Generic;
using HarmonyLib;
using UnityEngine;
using UnityEngine.Rendering.PostProcessing;

namespace GarneNo
{
    // Runtime control of the bloom post effect. One configured percentage scales each bloom's original
    // intensity and raises its threshold as the strength goes down. Original values are cached per bloom,
    // and the settings are re-applied every second while the strength changes, every five seconds otherwise.
    public static class MC_BloomControl
    {
        static readonly Dictionary<Bloom, Original> originals = new Dictionary<Bloom, Original>();
        /// <summary>
        /// -1 never equals a real strength, so the first Tick always counts as a change.
        /// </summary>
        static float lastK = -1f;
        static float next;
        static readonly List<PostProcessVolume> volumes = new List<PostProcessVolume>();

        static System.Reflection.FieldInfo managerVolumes;
        static bool triedManager;
        // PostProcessManager keeps its own volume registry; the scene sweep is only the fallback.
        static List<PostProcessVolume> Volumes()
        {
            volumes.Clear();
            // The reflection lookup runs only once; if the field is not found, every later call
            // goes straight to the scene sweep.
            if (!triedManager) { triedManager = true; managerVolumes = AccessTools.Field(typeof(PostProcessManager), "m_Volumes"); }
            if (managerVolumes != null)
            {
                try
                {
                    // A value that is not a List falls through to the sweep for this call only,
                    // without disabling the registry path.
                    if (managerVolumes.GetValue(PostProcessManager.instance) is List<PostProcessVolume> registry)
                    { volumes.AddRange(registry); return volumes; }
                }
                catch (Exception) { managerVolumes = null; }   // shape changed: one-time fallback to the sweep
            }
            volumes.AddRange(UnityEngine.Object.FindObjectsOfType<PostProcessVolume>());
            return volumes;
        }

        // The configured strength, 0-1 (0.45 when there is no setting).
        public static float Strength => MC_CombatHooks.BloomCfg != null
            ? Mathf.Clamp(MC_CombatHooks.BloomCfg.Value, 0f, 100f) / 100f
            : 0.45f;

        public static void Tick()
        {
            if (Time.unscaledTime < next) return;
            float k = Strength;
            // Re-checks after 1 s while the strength is changing, and every 5 s once it has
            // settled.
            next = Time.unscaledTime + (Mathf.Approximately(k, lastK) ? 5f : 1f);
            lastK = k;
            try
            {
                foreach (var v in Volumes())
                {
                    // Reading v.profile would create an instance, so the shared profile is edited
                    // unless an instance already exists.
                    PostProcessProfile p = v != null ? (v.HasInstantiatedProfile() ? v.profile : v.sharedProfile) : null;
                    if (p == null) continue;
                    if (!p.TryGetSettings(out Bloom bloom) || bloom == null) continue;
                    Original o;
                    if (!originals.TryGetValue(bloom, out o))
                    {
                        // The original values are captured the first time each bloom is seen, so
                        // repeated ticks scale from them instead of compounding.
                        o = new Original { intensity = bloom.intensity.value, threshold = bloom.threshold.value };
                        originals[bloom] = o;
                    }
                    bloom.intensity.Override(o.intensity * k);
                    // For example, intensity 2 and threshold 1 at strength 0.45 become intensity
                    // 0.9 and threshold 1.33.
                    bloom.threshold.Override(o.threshold + (1f - k) * 0.6f);
                }
            }
            catch (Exception e) { MC_Debug.Caught("bloom strength", e); }
        }

        class Original { public float intensity; public float threshold; }
    }
}
