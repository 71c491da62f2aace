/*
 * Once per interval of age, teleports the projectile by a random offset and flashes a pulse at the
 * spot it left. The offset comes from a sphere of radius jitter, with the vertical part squashed.
 */
using UnityEngine;

namespace GarneNo
{
    /// <summary>Shakes around it which makes it a nightmare to hit.</summary>
    public class MC_ChaosBlink : MC_FlyBase
    {
        public float interval = 0.25f;
        public float jitter   = 2.5f;

        private float next;

        protected override void OnEnable()
        {
            base.OnEnable();
            // Zero makes the first Fly call after enabling jump at once.
            next = 0f;
        }

        protected override void Fly(float dt)
        {
            if (age < next) return;
            next = age + interval;

            var from = transform.position;
            var offset = UnityEngine.Random.insideUnitSphere * jitter;
                // Squashing y keeps the jumps mostly horizontal: with jitter 2.5 the vertical
                // shift stays within ±0.75.
                offset.y *= 0.3f;
            // Velocity is not touched here, so the shot keeps flying from the new spot.
            transform.position = from + offset;
            MC_PFx.Pulse(from, 0.4f, 0.05f, new Color(0.7f, 0.4f, 1f, 0.8f), 0.04f, 0.2f);
        }
    }
}
