using System;
using System.Collections.Generic;
using UnityEngine;

namespace GarneNo
{
	// One stone of debris. It falls, bounces on the ground height it was given, then shrinks away and
	// vanishes. Gravity lives in this component, so no physics setting can make it drop through the ground.
	public class MC_RockBit : MonoBehaviour
	{
		// How many bits exist right now.
		public static int Live {
			get {
				return live.Count;
			}
		}

		// Tied to the Particle accuracy setting (MC_CombatHooks.Particles): 240 bits at 1, clamped
		// between 0.25 (60 bits) and 2 (480 bits).
		public static int Cap {
			get {
				return Mathf.RoundToInt((float)240 * Mathf.Clamp((float)MC_CombatHooks.Particles, (float)0.25, (float)2));
			}
		}

		private void Start()
		{
			this.scale = base.transform.localScale;
			live.Add(this);
			int num = MC_RockBit.Cap;
			// Oldest bits are evicted first. An evicted bit leaves the list at once, so it stops
			// counting while it shrinks. The new bit is added last and the cap is at least 60, so
			// the new bit is never the one evicted.
			while (live.Count > num) {
				MC_RockBit rock = live[0];
				live.RemoveAt(0);
				if (!(rock == null)) {
					rock.Retire();
				}
			}
		}

		private void OnDestroy()
		{
			live.Remove(this);
		}

		// Pushed out by the cap: the stone shrinks away quickly in place. Only the first call counts.
		private void Retire()
		{
			// -1 means the bit is not retiring, so a second eviction does not restart the shrink.
			if (this.retireAt < (float)0) {
				this.retireAt = Time.unscaledTime;
				this.retireScale = base.transform.localScale;
			}
		}

		private void Update()
		{
			if (this.retireAt >= (float)0) {
				// This uses unscaled time, so the shrink continues while the game is paused. 0.1 s
				// after eviction, num is 0.6.
				float num = (float)1 - (Time.unscaledTime - this.retireAt) / MC_RockBit.RetireSeconds;
				if (num <= (float)0) {
					UnityEngine.Object.Destroy(base.gameObject);
					return;
				}
				base.transform.localScale = this.retireScale * num;
				return;
			}
			else {
				float deltaTime = Time.deltaTime;
				this.age += deltaTime;
				this.vel.y = this.vel.y - this.gravity * deltaTime;
				Vector3 vector = base.transform.position + this.vel * deltaTime;
				// The stone rests with its centre 30% of its start height above the ground. With
				// scale.y 0.2, it rests at ground + 0.06.
				float num2 = this.scale.y * (float)0.3;
				if (vector.y < this.ground + num2) {
					vector.y = this.ground + num2;
					// A bounce keeps 30% of the vertical speed and half of the sideways speed and
					// spin. A stone falling at 10 rises at 3.
					float y = Mathf.Abs(this.vel.y) * (float)0.3;
					this.vel = new Vector3(this.vel.x * (float)0.5, y, this.vel.z * (float)0.5);
					this.spin *= (float)0.5;
				}
				base.transform.position = vector;
				base.transform.Rotate(this.spin * deltaTime, Space.World);
				// In the last half second the stone shrinks linearly. With life 2, shrinking
				// starts at 1.5 and the stone is half size at 1.75.
				if (this.age > this.life - (float)0.5) {
					base.transform.localScale = this.scale * Mathf.Clamp01((this.life - this.age) / (float)0.5);
				}
				if (this.age >= this.life) {
					UnityEngine.Object.Destroy(base.gameObject);
				}
				return;
			}
		}

		public Vector3 vel;

		public Vector3 spin;

		public float ground;

		public float life = (float)2;

		public float gravity = (float)18;

		private float age;

		private Vector3 scale;

		private static readonly List<MC_RockBit> live = new List<MC_RockBit>();

		private const float RetireSeconds = (float)0.25;

		private float retireAt = (float)(-1);

		private Vector3 retireScale;
	}
}
