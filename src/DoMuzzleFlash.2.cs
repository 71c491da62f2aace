/*
 * Plays a muzzle-flash particle system each time the sibling RangeWeapon shoots; Start looks for a
 * descendant named MuzzleFlash and registers Play only when it finds one.
 */
using GarneNo;
using UnityEngine;

namespace GarneNo
{
	public class DoMuzzleFlash : MonoBehaviour 
	{
		RangeWeapon rangeWeapon;
		ParticleSystem muzzleFlash;

		void Start()
		{
			rangeWeapon = GetComponent<RangeWeapon>();

			// Unfortunately has to be hard-coded
			var MFlash = transform.FindChildRecursive("MuzzleFlash");

			if(MFlash)
			{
				muzzleFlash = MFlash.GetComponent<ParticleSystem>();
				rangeWeapon.AddShootAction(Play);
			}
		}

		public void Play()
		{
			muzzleFlash.Play(true);
		}

		public void Stop()
		{
			muzzleFlash.Stop(true);
		}

		public bool isPlaying
		{
			get{ return muzzleFlash.isPlaying; }
		}
	}
}
