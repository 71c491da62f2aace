using System;
using Landfall.TABS;
using UnityEngine;

namespace GarneNo
{
    /// <summary>
    /// Base for scripts that steer a projectile moved by the game's MoveTransform. It sits
    /// beside the MoveTransform on the same object rather than deriving from it.
    /// </summary>
    public abstract class MC_FlyBase : MonoBehaviour
    {
        protected MoveTransform move;          // the projectile's own mover, set once and reused
        protected ProjectileHit projectileHit; // and its hit handler
        protected float age;

        protected abstract void Fly(float dt);

        protected virtual void OnEnable()
        {
            age = 0f;
            // age is reset before Release, so a hold left over from the last flight is undone
            // without notifying MC_SplitOnRelease.
            Release();      // never start out still holding the body from an earlier flight
        }

        private float savedGravity = float.NaN;

        /// <summary>
        /// Take the body over: MoveTransform's gravity is zeroed and this script places the body
        /// directly. Whatever ProjectileHit does with the body afterwards is left to it.
        /// </summary>
        protected void Hold(Vector3 at, Vector3 dir)
        {
            if (move == null) return;
            // Gravity is saved only on the first hold. NaN in savedGravity marks that the body is
            // not held.
            if (float.IsNaN(savedGravity)) { savedGravity = move.gravity; move.gravity = 0f; }
            if (dir.sqrMagnitude < 1e-6f) dir = transform.forward;
            dir.Normalize();
            transform.position = at;
            transform.rotation = Quaternion.LookRotation(dir);
            // Keep MoveTransform believing in some direction so nothing downstream divides by zero.
            move.velocity = dir * 0.001f;
        }

        /// <summary>Give the body back: MoveTransform resumes integrating from wherever it is now.</summary>
        protected void Release()
        {
            // Releasing when not held does nothing, so it is safe to call repeatedly.
            if (float.IsNaN(savedGravity)) return;
            if (move != null) move.gravity = savedGravity;
            savedGravity = float.NaN;
            // Split scripts are notified only for a release during flight, never at start-up.
            if (age > 0f) foreach (var s in GetComponents<MC_SplitOnRelease>()) s.Released();
        }

        public bool IsHeld { get { return !float.IsNaN(savedGravity); } }

        /// <summary>The body's own gravity, also while it is held.</summary>
        protected float Gravity { get { return float.IsNaN(savedGravity) ? (move != null ? move.gravity : 0f) : savedGravity; } }

        protected virtual void Update()
        {
            // Components are looked up lazily and retried each frame until found.
            if (move == null) move = GetComponent<MoveTransform>();
            if (projectileHit == null) projectileHit = GetComponent<ProjectileHit>();
            if (move == null || !move.enabled) return;
            // Once the projectile has resolved the body is the game's to finish with and there
            // is nothing left to steer.
            if (projectileHit != null && projectileHit.done) return;
            // Time.deltaTime is 0 while the game is paused, so holding and steering stop too.
            float dt = Time.deltaTime;
            if (dt <= 0f) return;
            age += dt;
            try { Fly(dt); }
            catch (Exception e)
            {
                Debug.LogWarning("UC++ : " + GetType().Name + ": " + e.Message);
                // One exception disables the script, so the warning is not logged every frame.
                enabled = false;
            }
        }

        protected bool MyTeam(out Team team) { return MC_PFx.TryTeam(gameObject, out team); }

        /// <summary>
        /// Below a speed of 0.01 the heading falls back to the transform's forward.
        /// </summary>
        protected Vector3 Dir { get { return move != null && move.velocity.sqrMagnitude > 0.0001f ? move.velocity.normalized : transform.forward; } }
        protected float Speed { get { return move != null ? move.velocity.magnitude : 0f; } }
    }
}
