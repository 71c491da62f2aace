/*
 * Plays a collision particle effect for a weapon that deals damage on contact. Start registers
 * Play with the CollisionWeapon, but only when both that component and CollisionFX are present.
 * Each hit points the effect back along the impulse and scales spark speed by its strength. Hits
 * on objects whose root name contains "humanoid" play nothing.
 */
using UnityEngine;
using Landfall.TABS;

namespace GarneNo
{
    class DoCollisionFX : MonoBehaviour
    {
        ParticleSystem pSparksSys;
        ParticleSystem.MainModule pSparksMain;
        CollisionWeapon collisionWeapon;

        public ParticleSystem CollisionFX;

        private void Start()
        {
            collisionWeapon = GetComponent<CollisionWeapon>();

            if (collisionWeapon != null && CollisionFX != null)
            {
                // Takes the first child of CollisionFX to be the spark system whose speed and
                // trails are changed.
                pSparksSys = CollisionFX.transform.GetChild(0).GetComponent<ParticleSystem>();
                pSparksMain = pSparksSys.main;

                var trailsModule = pSparksSys.trails;
                trailsModule.enabled = false;

                collisionWeapon.AddCollisionAction(Play);
            }
        }

        void Play(Collision col, float amt)
        {
            if (!col.GetContact(0).otherCollider.transform.root.name.ToLowerInvariant().Contains("humanoid"))
            {
                Quaternion rot = CollisionFX.transform.rotation;
                rot.SetLookRotation(col.impulse.normalized);
                rot.SetLookRotation(col.impulse.normalized);
                Vector3 eulerRotation = rot.eulerAngles;
                // Turning the look rotation 180 degrees around Y points the effect back against
                // the impulse.
                eulerRotation.y += 180;
                rot.eulerAngles = eulerRotation;
                CollisionFX.transform.rotation = rot;

                // An impulse of 200 gives amount 2, so sparks start at 15 * 2 = 30 times their
                // base speed.
                float amount = col.impulse.magnitude / 100.0f;
                pSparksMain.startSpeedMultiplier = 15 * amount;
                CollisionFX.Play(true);
            }
        }
    }
}
