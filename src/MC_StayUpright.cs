using Landfall.TABS;
using UnityEngine;

namespace GarneNo
{
    /// <summary>
    /// Holds a unit upright for a while (grabs, air moves): its hip and torso are turned back
    /// to the stance they had when it started, by a damped spring torque.
    /// </summary>
    public class MC_StayUpright : MonoBehaviour
    {
        float until;
        DataHandler d;
        Rigidbody hip, torso;
        Vector3 hipUp, torsoUp;

        public static void For(DataHandler d, float seconds)
        {
            if (d == null || d.mainRig == null) return;
            MC_StayUpright s = d.GetComponent<MC_StayUpright>();
            if (s == null)
            {
                s = d.gameObject.AddComponent<MC_StayUpright>();
                s.d = d;
                s.hip = d.mainRig;
                s.torso = d.torso != null ? d.torso.GetComponent<Rigidbody>() : null;
                // The up each body has in its own space while the unit stands.
                s.hipUp = Quaternion.Inverse(s.hip.rotation) * Vector3.up;
                if (s.torso != null) s.torsoUp = Quaternion.Inverse(s.torso.rotation) * Vector3.up;
            }
            s.until = Mathf.Max(s.until, Time.time + seconds);
        }

        void FixedUpdate()
        {
            if (Time.time > until || d == null || d.Dead || hip == null) { Destroy(this); return; }
            Right(hip, hipUp);
            if (torso != null) Right(torso, torsoUp);
        }

        static void Right(Rigidbody rb, Vector3 localUp)
        {
            Vector3 up = rb.rotation * localUp;
            // 40 per radian of tilt, damped by 6 times the tipping speed; turning about the
            // vertical is left free.
            Vector3 axis = Vector3.Cross(up, Vector3.up);
            Vector3 tip = rb.angularVelocity - Vector3.Project(rb.angularVelocity, Vector3.up);
            rb.AddTorque(axis * 40f - tip * 6f, ForceMode.Acceleration);
        }
    }
}
