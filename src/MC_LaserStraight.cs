using UnityEngine;

namespace GarneNo
{
    /// <summary>It just keeps going. Holds the velocity it had on its first frame,
    /// so no speed or direction change sticks.</summary>
    public class MC_LaserStraight : MC_FlyBase
    {
        private Vector3 v;

        protected override void OnEnable()
        {
            base.OnEnable();
            v = Vector3.zero;
        }

        protected override void Fly(float dt)
        {
            // Zero means no velocity captured yet. The first non-zero velocity is kept for the
            // rest of the flight.
            if (v == Vector3.zero) v = move.velocity;
            move.velocity = v;
        }
    }
}
