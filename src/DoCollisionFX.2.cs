/*
 * Plays a collision particle effect for a weapon: Start hooks Play into the sibling
 * CollisionWeapon's collision actions, and each collision turns the effect using the impulse
 * direction and scales its sparks' start speed by impact strength.
 */
using System;
using UnityEngine;



namespace GarneNo
{
	class DoCollisionFX : MonoBehaviour
	{
		ParticleSystem pSparksSys;
		ParticleSystem.MainModule pSparksMain;
		CollisionWeapon collisionWeapon;
		public ParticleSystem CollisionFX;


		void Start()
		{
			collisionWeapon = GetComponent<CollisionWeapon>();

			if(collisionWeapon != null && CollisionFX != null)
			{
				pSparksSys = CollisionFX.transform.GetChild(0).GetComponent<ParticleSystem>();
				pSparksMain = pSparksSys.main;

				var trails = pSparksSys.trails;
				trails.enabled = false;

				collisionWeapon.AddCollisionAction(Play);
			}
		}

		void Play(Collision col, float amt)
		{
			// Contacts whose other collider's root name contains "humanoid" show no effect.
			if(col.GetContact(0).otherCollider.transform.root.name.ToLower().Contains("humanoid"))
				return;


			Quaternion qLook = CollisionFX.transform.rotation;
			qLook.SetLookRotation(col.impulse.normalized);
			var rot = CollisionFX.transform.rotation;
			rot.SetLookRotation(col.impulse.normalized);
			var euler = rot.eulerAngles;
			euler.y += 180;
			rot.eulerAngles = euler;
			CollisionFX.transform.rotation = rot;

			// Example: an impulse of magnitude 200 gives impMag 2, so sparks start at speed 30.
			float impMag = col.impulse.magnitude/100f;

			pSparksMain.startSpeedMultiplier = 15f * impMag;

			CollisionFX.Play(true);
		}
	}
}
