using UnityEngine;

namespace GarneNo
{
    /// <summary>
    /// Makes an energy orb breathe: its size swells and shrinks a little and its light
    /// flickers, on top of whatever size and light the orb is given.
    /// </summary>
    public class MC_OrbPulse : MonoBehaviour
    {
        float seed, lastScale = 1f, lastGlow = 1f;
        Light glow;

        void Awake()
        {
            seed = Random.value * 10f;
            glow = GetComponent<Light>();
        }

        void Update()
        {
            float t = Time.time + seed;
            // 6% either way, about one and a half times a second.
            float s = 1f + 0.06f * Mathf.Sin(t * 9f);
            // Last frame's pulse is taken out first, so a size the orb is given meanwhile stays.
            transform.localScale = transform.localScale / lastScale * s;
            lastScale = s;
            if (glow != null)
            {
                float g = Mathf.Lerp(0.8f, 1.2f, Mathf.PerlinNoise(t * 4f, seed));
                glow.intensity = glow.intensity / lastGlow * g;
                lastGlow = g;
            }
        }
    }
}
