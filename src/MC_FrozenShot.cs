using System;
using System.Collections.Generic;
using UnityEngine;

namespace GarneNo
{
    /// <summary>
    /// A held-still copy of a unit's shot.
    ///
    /// A copy of the projectile prefab is made to one side of the model being looked at, flying across the view. Once it
    /// has come level with the model's centre, or after a short while, it is frozen: the rigidbodies stopped, the colliders
    /// and most behaviours switched off, the particles paused and the trails kept, so it can be turned round and looked at.
    ///
    /// The model is hidden while the copy is shown. A new copy is made when the projectile or the model changes.
    /// </summary>
    public static class MC_FrozenShot
    {
        public static bool On;

        private static GameObject shot;
        private static GameObject madeFrom;
        private static GameObject madeForModel;
        private static Vector3 centre;
        private static Vector3 dir;
        private static float firedAt;
        private static bool frozen;
        private static float nextTry;

        private static readonly List<Renderer> hidden = new List<Renderer>();
        private static readonly List<Collider> blocked = new List<Collider>();
        private static readonly HashSet<string> logged = new HashSet<string>();

        /// <summary>
        /// Clearing madeForModel makes the next Tick treat the model as new.
        /// </summary>
        public static void Clear()
        {
            if (shot != null) UnityEngine.Object.Destroy(shot);
            shot = null;
            madeFrom = null;
            madeForModel = null;
            frozen = false;
            ShowModel();
        }

        private static void ShowModel()
        {
            foreach (Renderer r in hidden) if (r != null) r.enabled = true;
            hidden.Clear();
            foreach (Collider c in blocked) if (c != null) c.enabled = true;
            blocked.Clear();
        }

        private static void HideModel(GameObject model)
        {
            if (model == null) return;
            foreach (Renderer r in model.GetComponentsInChildren<Renderer>())
            {
                if (!r.enabled) continue;
                r.enabled = false;
                hidden.Add(r);
            }
            foreach (Collider c in model.GetComponentsInChildren<Collider>())
            {
                if (!c.enabled) continue;
                c.enabled = false;
                blocked.Add(c);
            }
        }

        private static Camera ViewCam()
        {
            MCCreator ct = MCCreator._instance;
            Camera cam = ct != null && ct.SceneCam != null ? ct.SceneCam.GetComponent<Camera>() : null;
            return cam != null ? cam : Camera.main;
        }

        public static void Tick(GameObject projectile, GameObject model)
        {
            if (!On || projectile == null) return;

            bool modelChanged = model != madeForModel;
            if (modelChanged)
            {
                // The old model is restored and the centre recomputed first, since Fire aims the
                // copy at the new centre.
                ShowModel();
                centre = model != null ? MC_EditorTools.BoundsCenter(model) : Vector3.zero;
                madeForModel = model;
            }

            // A copy that is missing, because Fire failed or it was destroyed, is remade at most
            // every 1.5 s rather than every frame.
            if (modelChanged || projectile != madeFrom || (shot == null && Time.unscaledTime >= nextTry))
            {
                if (shot != null) UnityEngine.Object.Destroy(shot);
                // The model must be shown before it is hidden again. HideModel skips renderers
                // that are already off, so they would drop out of the list and never come back on.
                ShowModel();
                shot = Fire(projectile);
                HideModel(model);
                madeFrom = projectile;
                nextTry = Time.unscaledTime + 1.5f;
                return;
            }
            if (shot == null || frozen) return;

            // The copy flies on while it is still on the near side of the centre (dot below zero)
            // and less than 2.5 s have passed. It starts 9 units back, so the dot begins at -9 and
            // passes 0 at the centre. Unscaled time keeps a paused or slowed game from stalling
            // this.
            if (Vector3.Dot(shot.transform.position - centre, dir) < 0f && Time.unscaledTime - firedAt <= 2.5f) return;
            Freeze(shot);
        }

        private static GameObject Fire(GameObject projectile)
        {
            try
            {
                Camera cam = ViewCam();
                dir = cam != null ? cam.transform.right : Vector3.right;
                // The direction is flattened so the shot flies level. If the camera looks straight
                // down, almost nothing is left, so the code falls back to world right.
                dir.y = 0f;
                dir = dir.sqrMagnitude > 0.001f ? dir.normalized : Vector3.right;

                Vector3 point = centre - dir * 9f;
                GameObject copy = UnityEngine.Object.Instantiate(projectile, point, Quaternion.LookRotation(dir, Vector3.up));
                copy.name = "MC_FrozenShot";
                copy.transform.localScale = projectile.transform.lossyScale;   // the prefab's own size, not the gun's child scale
                copy.SetActive(true);

                // Behaviours are switched on, inactive ones included, so the copy moves and emits
                // even if the prefab has them off.
                foreach (Behaviour b in copy.GetComponentsInChildren<Behaviour>(true)) b.enabled = true;
                foreach (TrailRenderer t in copy.GetComponentsInChildren<TrailRenderer>(true)) { t.Clear(); t.emitting = true; }

                firedAt = Time.unscaledTime;
                frozen = false;
                return copy;
            }
            catch (Exception e)
            {
                Debug.LogWarning("UC++ : frozen shot could not fire " + projectile.name + ": " + e.Message);
                return null;
            }
        }

        /// <summary>Stop where it is: the kinematic body stops it, the particle emitters are frozen so what is on screen stays so,
        /// the trails are kept, and everything that could still harm something, touch a surface or play a
        /// sound is switched off. What is being looked at is then the game's own shot model, standing still.</summary>
        private static void Freeze(GameObject copy)
        {
            // This is set before the try, so a freeze that throws is not tried again every frame.
            frozen = true;
            try
            {
                foreach (Behaviour b in copy.GetComponentsInChildren<Behaviour>(true))
                {
                    bool stays = b is Light || b is MC_Glow || b is MC_HoldGlow || b is MC_ProjectileTrail;
                    b.enabled = stays;
                }
                foreach (Collider c in copy.GetComponentsInChildren<Collider>(true)) c.enabled = false;               // no contact damage, no hit sound, nothing to stop it
                foreach (Rigidbody b in copy.GetComponentsInChildren<Rigidbody>(true))
                {
                    b.velocity = Vector3.zero;
                    b.angularVelocity = Vector3.zero;
                    b.isKinematic = true;
                    b.detectCollisions = false;
                }
                foreach (ParticleSystem p in copy.GetComponentsInChildren<ParticleSystem>(true))
                {
                    ParticleSystem.MainModule main = p.main;
                    main.stopAction = ParticleSystemStopAction.None;     // do not take the bolt away at the end of its life
                    p.Pause(false);
                }
                // The long time keeps the trail points that are already laid down from fading.
                foreach (TrailRenderer t in copy.GetComponentsInChildren<TrailRenderer>(true)) { t.emitting = false; t.time = 100000f; }
                foreach (LineRenderer l in copy.GetComponentsInChildren<LineRenderer>(true)) l.enabled = true;

                // The copy's name is always the same, so this logs once for each projectile name.
                string key = copy.name + madeFrom.name;
                if (logged.Add(key)) MC_Log.Info("UC++ : frozen shot of " + madeFrom.name + " at " + copy.transform.position
                    + " after " + (Time.unscaledTime - firedAt).ToString("0.00") + " s ("
                    + copy.GetComponentsInChildren<Renderer>().Length + " renderers, "
                    + copy.GetComponentsInChildren<ParticleSystem>().Length + " particle systems, "
                    + copy.GetComponentsInChildren<TrailRenderer>().Length + " trails)");
            }
            catch (Exception e)
            {
                Debug.LogWarning("UC++ : frozen shot could not freeze: " + e.Message);
            }
        }
    }
}
