/*
 * Plays the particle system on a descendant named "MuzzleFlash" each time the RangeWeapon on the
 * same object fires. Play and Stop also act on its child particle systems.
 */
using UnityEngine;
using Landfall.TABS;

namespace GarneNo
{
    public class DoMuzzleFlash : MonoBehaviour
    {

        RangeWeapon rangeWeapon;
        ParticleSystem muzzleFlash;

        private void Start()
        {
            rangeWeapon = GetComponent<RangeWeapon>();
            Transform muzTrans = transform.FindChildRecursive("MuzzleFlash");
            if (muzTrans)
            {
                muzzleFlash = muzTrans.GetComponent<ParticleSystem>();
                // Play is registered only when the MuzzleFlash descendant is found.
                rangeWeapon.AddShootAction(Play);
            }
        }

        public bool isPlaying { get { return muzzleFlash.isPlaying; } }

        public void Play()
        {
            muzzleFlash.Play(true);
        }

        public void Stop()
        {
            muzzleFlash.Stop(true);
        }
    }
}
