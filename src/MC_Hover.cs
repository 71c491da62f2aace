/*
 * Keeps a unit hovering for a set time: For attaches or reuses one component per unit, and each
 * physics step cancels gravity, damps vertical speed and pulls the main rigidbody toward a bobbing
 * height. It removes itself when the unit stops being alive, time runs out or the rig list is
 * null.
 */
using UnityEngine;

namespace GarneNo
{
	public class MC_Hover : MonoBehaviour
	{
		public float until;

		private DataHandler data;

		private float height = -1f;

		public static void For(DataHandler d, float seconds)
		{
			if (!(d == null) && !(d.unit == null))
			{
				MC_Hover obj = d.unit.GetComponent<MC_Hover>() ?? d.unit.gameObject.AddComponent<MC_Hover>();
				obj.data = d;
				// Max keeps the later end time, so a shorter call never cuts an active hover
				// short.
				obj.until = Mathf.Max(obj.until, Time.time + seconds);
			}
		}

		private void FixedUpdate()
		{
			if (!MC_PFx.Alive(data) || Time.time > until || data.allRigs == null)
			{
				Destroy(this);
				return;
			}
			if (height < 0f)
			{
				height = Mathf.Max(data.mainRig.position.y, MC_PFx.Ground(data.mainRig.position).y + 2.5f);
			}
			Rigidbody[] allRigs = data.allRigs.AllRigs;
			foreach (Rigidbody val in allRigs)
			{
				if (val != null)
				{
					val.AddForce(-Physics.gravity, ForceMode.Acceleration);
					val.velocity = new Vector3(val.velocity.x, val.velocity.y * 0.9f, val.velocity.z);
				}
			}
			// Target bobs 0.15 around height; 0.5 below it gives 15 upward acceleration.
			float num = height + Mathf.Sin(Time.time * 2f) * 0.15f;
			data.mainRig.AddForce(Vector3.up * (num - data.mainRig.position.y) * 30f, ForceMode.Acceleration);
		}
	}
}
