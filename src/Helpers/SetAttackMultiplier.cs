/*
 * Adds the configured attack-speed amount to the unit found under this object's root when it
 * starts.
 */
using UnityEngine;

namespace GarneNo.Helpers
{
	public class SetAttackMultiplier : MonoBehaviour
	{
		public float amount = 1f;
		private void Start()
		{
			Debug.Log("SetAttackSpeed amount = " + amount);
			transform.root.GetComponentInChildren<global::Landfall.TABS.Unit>().AddAttackSpeed(amount);
		}
	}
}
