/*
 * Moves this camera to frame a target. Awake builds a disabled helper camera copying this camera's
 * field of view and nests this object under two new transforms. DoLerp then runs a coroutine that,
 * for about one second, eases both parent rotations back to identity. At the same time it moves
 * the camera toward the position that GetCamPos works out.
 */
using UnityEngine;
using System.Collections;

namespace GarneNo
{
    public class CamLerper : MonoBehaviour
    {
        public GameObject TempCam;
        private Camera Cam;
        private Transform Rotator;
        private Transform Tipper;

        void Awake()
        {
            Cam = GetComponent<Camera>();
            TempCam = new GameObject("tempCam");
            Camera c = TempCam.AddComponent<Camera>();
            c.enabled = false;
            c.usePhysicalProperties = Cam.usePhysicalProperties;
            c.fieldOfView = Cam.fieldOfView;

            Tipper = new GameObject().transform;
            Rotator = new GameObject().transform;
            // Passing true keeps world poses while nesting, so the camera doesn't jump when it
            // gains these parents.
            Tipper.SetParent(Rotator, true);
            transform.SetParent(Tipper, true);

        }
        public void DoLerp(Vector3 focusPos, Vector3 focusDimensions)
        {
            // Stops any earlier lerp so that two coroutines never fight over the same transforms.
            StopAllCoroutines();
            StartCoroutine(LerpCam(focusPos, focusDimensions));
        }
        public IEnumerator LerpCam(Vector3 focusPos, Vector3 focusDimensions)
        {
            Vector3 adjustedCamPos = GetCamPos(focusPos, focusDimensions);

            float timeTaken = 0;
            float lerpDuration = 1;

            while (timeTaken <= lerpDuration)
            {
                float val = EaseInOut((timeTaken / lerpDuration));
                // Each frame lerps from the current value rather than a fixed start, so progress
                // compounds on top of the eased fraction.
                Rotator.rotation = Quaternion.Lerp(Rotator.rotation, (Quaternion.identity), val);
                Tipper.rotation = Quaternion.Lerp(Tipper.rotation, (Quaternion.identity), val);
                transform.position = Vector3.Lerp(transform.position, adjustedCamPos, EaseInOut((timeTaken / lerpDuration)));
                timeTaken = timeTaken + Time.deltaTime;

                yield return null;
            }
        }
        public Vector3 GetCamPos(Vector3 focusPos, Vector3 focusDimensions)
        {
            //distance
            float size = GetLargestAxis(focusDimensions) * 0.5f;
            // Distance at which half the largest dimension fills half the vertical view; for
            // example, size 1 and field of view 60 give 1/tan(30°), about 1.73.
            float dist = size / (Mathf.Tan(Cam.fieldOfView * 0.5f * Mathf.Deg2Rad));
            if (dist < 0.8f) dist = 0.8f;

            Vector3 AdjustedCamPos = focusPos;
            AdjustedCamPos.y = focusPos.y;
            // The distance is set as an absolute z, not as an offset from focusPos.z.
            AdjustedCamPos.z = -dist;
            TempCam.transform.position = AdjustedCamPos;
            //horiz
            Vector3 ScreenspacePosition = new Vector3((Screen.width * 0.7f), (Screen.height / 2f), (AdjustedCamPos.z) - focusPos.z);
            // World x under 70% of the screen width, as seen by the helper camera from the
            // candidate position.
            float x1 = TempCam.GetComponent<Camera>().ScreenToWorldPoint(ScreenspacePosition).x;
            float x2 = focusPos.x;
            float offset = x1 - x2;

            AdjustedCamPos.x += offset;

            return AdjustedCamPos;
        }
        float EaseIn(float t)
        {
            return t * t;
        }
        float Flip(float x)
        {
            return 1 - x;
        }
        float EaseOut(float t)
        {
            t = Flip(t);
            return Flip(Mathf.Pow(t, 3));
        }
        float EaseInOut(float t)
        {
            // Blends ease-in and ease-out, weighted by t; at t = 0.5 this gives lerp(0.25, 0.875,
            // 0.5) = 0.5625.
            return Mathf.Lerp(EaseIn(t), EaseOut(t), t);
        }
        private float GetLargestAxis(Vector3 v)
        {
            return Mathf.Max(Mathf.Max(v.x, v.y), v.z);
        }
    }
}
