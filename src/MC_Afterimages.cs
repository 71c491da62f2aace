/*
 * Draws a streak along the projectile's flight direction once per interval of age. Each streak is
 * a bolt that lasts fade seconds.
 */
using UnityEngine;

namespace GarneNo
{
    /// <summary>Leaves short fading streaks behind it.</summary>
    public class MC_Afterimages : MC_FlyBase
    {
        public float   interval = 0.05f;
        public float   fade     = 0.3f;
        public Vector3 colour   = new Vector3(1f, 1f, 1f);

        private float next;

        protected override void OnEnable()
        {
            base.OnEnable();
            // Starting at zero makes the first Fly call after enabling draw a streak straight
            // away.
            next = 0f;
        }

        protected override void Fly(float dt)
        {
            if (age < next) return;
            next = age + interval;

            // The streak spans 0.4 units either side of the current position. Its width is 0.3 of
            // the x world scale with a floor of 0.1, so a scale of 2 gives 0.6.
            MC_PFx.Bolt(transform.position - Dir * 0.4f, transform.position + Dir * 0.4f,
                MC_PFx.ToColor(colour, 0.5f), Mathf.Max(0.1f, transform.lossyScale.x * 0.3f), fade);
        }

    }
}
