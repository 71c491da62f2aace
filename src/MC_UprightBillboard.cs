/*
 * Each frame, turns its object to face the camera around the vertical axis only, optionally
 * flipped 180 degrees and rolled by a sine wobble.
 */
using UnityEngine;

namespace GarneNo
{
    public class MC_UprightBillboard : MonoBehaviour
    {
        public float sway;       // sway wobble in degrees
        public bool mirror;      // face the other way
        public float swaySpeed = 1f;
        private float phase;

        /// <summary>
        /// A random phase keeps several billboards from swaying in step.
        /// </summary>
        private void Start() { phase = UnityEngine.Random.value * 10f; }

        private void LateUpdate()
        {
            Camera cam = MC_CombatHud.Cam();
            if (cam == null) return;
            Vector3 d = transform.position - cam.transform.position;
            d.y = 0;
            // Stops LookRotation from getting a zero vector when the camera is directly above the
            // object.
            if (d.sqrMagnitude < 0.0001f) return;
            Quaternion look = Quaternion.LookRotation(d.normalized, Vector3.up);
            float s = sway > 0 ? Mathf.Sin(Time.time * swaySpeed + phase) * sway : 0f;
            transform.rotation = look * Quaternion.Euler(0, mirror ? 180f : 0f, s);
        }
    }
}
