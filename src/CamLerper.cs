/*
 * Drives an orbit camera that eases toward a focus point, yaw, pitch and zoom set by callers.
 * DoLerp, ResetView, Orbit, Zoom and Pan only change target fields, and LateUpdate moves the
 * current values toward them each frame. When snapNext is set, LateUpdate copies the targets
 * across in one frame instead. It then keeps the camera above the floor, places it on a sphere
 * around the pivot, and slides it sideways so the pivot appears at ScreenX of the screen width.
 */
using UnityEngine;

namespace GarneNo
{
public class CamLerper : MonoBehaviour
    {
        public GameObject TempCam;

        Camera Cam;
        Transform Rotator, Tipper;

        // Orbit camera state (read on LateUpdate)
        Vector3 pivot = new Vector3(0f,1f,0f), pivotTarget = new Vector3(0f, 1f, 0f);
        /// <summary>
        /// ScreenX of 0.68 gives a sideways offset of (0.68 - 0.5) * 2 = 0.36 of the half-width of
        /// the view.
        /// </summary>
        const float DefaultYaw = 0f, DefaultPitch = 8f, ScreenX = 0.68f; // horizontal screen position of the model, as a fraction of the width
        /// <summary>
        /// The distance LateUpdate aims for is fitDistance * zoom, so zoom below 1 moves closer
        /// than the fitted distance.
        /// </summary>
        float pitch = DefaultPitch, pitchTarget = DefaultPitch, distance = 4f, fitDistance = 4f;
        float zoom = 1f, zoomTarget = 1f;
        /// <summary>
        /// Starts true so the first LateUpdate jumps straight to the targets instead of easing from
        /// the defaults.
        /// </summary>
        bool snapNext = true;
        Vector3 pivotVelocity;

        float yaw, yawTarget;

        private void Awake()
        {
            Cam = GetComponent<Camera>();

            // Any TempCam assigned in the Inspector is replaced here by a new inactive object.
            TempCam = new GameObject("tempCam");
            TempCam.SetActive(false);

            Tipper = new GameObject("MC_CamTipper").transform;
            Rotator = new GameObject("MC_CamRotator").transform;
            // Builds the chain Rotator > Tipper > camera; LateUpdate resets both rig transforms to
            // the origin every frame, so the camera's world pose is just what it sets itself.
            Tipper.SetParent(Rotator, true);
            transform.SetParent(Tipper, true);
        }

        /// <summary>
        /// Only sets targets: the move happens over later LateUpdate calls, or at once if Snap was
        /// called. With keepView false, the angles and zoom are also sent back to their defaults.
        /// </summary>
        public void DoLerp(Vector3 focusPos, Vector3 focusDimensions, bool keepView)
        {
            pivotTarget = focusPos;
            fitDistance = FitDistance(focusDimensions);
            if (!keepView)
            {
                yawTarget = DefaultYaw; pitchTarget = DefaultPitch; zoomTarget = 1f;
            }
        }
        public void DoLerp(Vector3 focusPos, Vector3 focusDimensions) => DoLerp(focusPos, focusDimensions, true);

        public void Snap() { snapNext = true; }  // reset and unit switch

        public void ResetView()                  // back to front and level
        {
            yawTarget = DefaultYaw; pitchTarget = DefaultPitch; zoomTarget = 1f;
        }

        public void Orbit(float dYaw, float dPitch)
        {
            yawTarget += dYaw;
            // Pitch stays between -15 and 85 degrees; LateUpdate may raise it further to keep the
            // camera above the floor.
            pitchTarget = Mathf.Clamp(pitchTarget + dPitch, -15f, 85f);
            // Writing the current values as well skips the easing in LateUpdate, so dragging moves
            // the camera with no lag.
            yaw = yawTarget;     // follow mouse directly; smoothing only on preset jumps
            pitch = pitchTarget;
        }

        public void Zoom(float wheel)
        {
            // The factor is 0.8^(wheel*10): wheel 0.1 gives 0.8, taking zoomTarget from 1 to 0.8
            // (closer). The result is clamped to 0.15..6.
            zoomTarget = Mathf.Clamp(zoomTarget * Mathf.Pow(0.8f, wheel * 10f), 0.15f, 6f);
        }

        public void Pan(Vector2 screenDelta)
        {
            // Screen distance stays constant across zoom (approximately true at this alignment)
            float worldPerPixel = 2f * distance * Mathf.Tan(Cam.fieldOfView * 0.5f * Mathf.Deg2Rad) / Mathf.Max(1, Screen.height);
            Vector3 shift = (transform.right * -screenDelta.x + transform.up * -screenDelta.y) * worldPerPixel;
            // Shifting both the pivot and its target makes the pan take effect at once, with no
            // easing.
            pivotTarget += shift; pivot += shift;
        }

        float FitDistance(Vector3 size)
        {
            // Without a camera there is no field of view to fit against, so the default distance
            // of 4 is used.
            if (!Cam) return 4f;
            // Treats the box as a sphere with half its diagonal as radius, with a minimum of 0.35.
            float radius = Mathf.Max(0.35f, size.magnitude * 0.5f);
            float vert = Cam.fieldOfView * 0.5f * Mathf.Deg2Rad;
            // Horizontal half-angle from the aspect ratio (at least 0.5), narrowed by the 0.6
            // factor; the smaller of the two half-angles is the one the sphere must fit.
            float horiz = Mathf.Atan(Mathf.Tan(vert) * Mathf.Max(0.5f, Cam.aspect) * 0.6f);
            float half = Mathf.Min(vert, horiz);
            // Distance at which the sphere fills the half-angle, plus 5%, clamped to 1.2..400. For
            // size (1,2,1), a 60 degree field of view and 16:9: radius 1.22, half-angle 0.524 rad,
            // giving 1.22 / 0.5 * 1.05 ≈ 2.57.
            return Mathf.Clamp(radius / Mathf.Sin(half) * 1.05f, 1.2f, 400f);
        }

        private void LateUpdate()
        {
            if (!Cam) return;
            // Unscaled time keeps the camera moving when the game is paused; the 0.1 s cap stops a
            // long frame from jumping the easing.
            float dt = Mathf.Min(Time.unscaledDeltaTime, 0.1f);

            if (snapNext)
            {
                snapNext = false;
                pivot = pivotTarget; yaw = yawTarget; pitch = pitchTarget; zoom = zoomTarget;
                distance = fitDistance * zoom;
            }
            else
            {
                pivot = Vector3.SmoothDamp(pivot, pivotTarget, ref pivotVelocity, 0.25f, float.PositiveInfinity, dt);
                // Easing factor that does not depend on frame rate: at 60 fps (dt ≈ 0.0167) f ≈
                // 0.125, so each frame closes about 12.5% of the gap.
                float f = 1f - Mathf.Exp(-8f * dt);
                yaw = Mathf.LerpAngle(yaw, yawTarget, f);
                pitch = Mathf.Lerp(pitch, pitchTarget, f);
                zoom = Mathf.Lerp(zoom, zoomTarget, 1f - Mathf.Exp(-12f * dt));
                distance = Mathf.Lerp(distance, fitDistance * zoom, f);
            }

            // Keep the rig at the origin
            Rotator.position = Vector3.zero;
            Rotator.rotation = Quaternion.identity;
            Tipper.localPosition = Vector3.zero;
            Tipper.localRotation = Quaternion.identity;

            // Keep the camera above the floor
            float minPitch = Mathf.Asin(Mathf.Clamp((0.3f - pivot.y) / Mathf.Max(0.1f, distance), -1f, 1f)) * Mathf.Rad2Deg;
            minPitch = Mathf.Max(minPitch, -15f);
            if (pitch < minPitch) pitch = minPitch;
            // The target is raised too, so easing does not pull the pitch back under the floor on
            // the next frame.
            if (pitchTarget < minPitch) pitchTarget = minPitch;

            Quaternion rot = Quaternion.Euler(pitch, yaw, 0f);
            Vector3 pos = pivot + rot * new Vector3(0f, 0f, -distance);

            // Shift the view so the model sits at ScreenX of the screen width, keeping the same angle
            float halfWidth = distance * Mathf.Tan(Cam.fieldOfView * 0.5f * Mathf.Deg2Rad) * Cam.aspect;
            // Moving the camera left along its own right axis by 0.36 half-widths makes the pivot
            // appear right of centre, without changing the view angle.
            pos -= rot * Vector3.right * ((ScreenX - 0.5f) * 2f * halfWidth);

            transform.SetPositionAndRotation(pos, rot);
        }
    }
}
