using System;
using Landfall.TABS;
using GarneNo.Database;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace GarneNo
{
    /// <summary>
    /// Attached to a Practice-Range dummy: sways it laterally (in firing-line
    /// space) so a test unit shows accuracy and projectiles actually intercept a
    /// moving target instead of a fixed post.
    /// </summary>
    public class MC_DummyStrafe : MonoBehaviour
    {
        private Unit unit; private float t0;
        private void Start() { unit = GetComponent<Unit>(); t0 = Time.time; }

        private void FixedUpdate()
        {
            if (unit == null || unit.data == null || unit.data.mainRig == null || unit.data.allRigs == null) return;
            // Time is measured from Start, so each dummy begins at cos(0), which is full speed
            // toward +z.
            var t = Time.time - t0;
            // side-to-side only (z) - unit faces +x, so this is a clean strafe in
            // firing-line space rather than a position cycle it could drift off in
            var vz = Mathf.Cos(t * 1.2f) * 4.0f;
            foreach (var rb in unit.data.allRigs.AllRigs)
            {
                if (rb == null) continue;
                // Blending 30% per physics step steers toward the target without snapping. x and y
                // stay under normal physics.
                var v = rb.velocity; v.z = Mathf.Lerp(v.z, vz, 0.3f); rb.velocity = v;
            }
        }
    }
}
