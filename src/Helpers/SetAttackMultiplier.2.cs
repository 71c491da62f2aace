/*
 * On Start, adds the configured amount of attack speed to the first Unit found under this object's
 * root.
 */
using Landfall.TABS;
using UnityEngine;

namespace GarneNo.Helpers {
    public class SetAttackMultiplier : MonoBehaviour {
        public float amount = 1.0f;
        void Start() {

            Debug.Log("SetAttackSpeed amount = " + amount);

            transform.root.GetComponentInChildren<Unit>().AddAttackSpeed(amount);
        }
    }
}
