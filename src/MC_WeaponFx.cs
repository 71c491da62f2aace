using System;
using Landfall.TABS;
using UnityEngine;

namespace GarneNo
{
    /// <summary>
    /// The swing trail and muzzle flash the editor adds to a weapon. The trail is a child object
    /// named "MC_SwingTrail" under the weapon's root; the muzzle flash is an MC_MuzzleFx on the root.
    /// </summary>
    public static class MC_WeaponFx
    {
        const string TrailName = "MC_SwingTrail";
        static Material trailMaterial;

        /// <summary>The material for trails, made once: the first particle shader found.</summary>
        public static Material TrailMaterial()
        {
            if (trailMaterial == null)
            {
                trailMaterial = new Material(MC_Vfx.FindShader("Legacy Shaders/Particles/Alpha Blended",
                    "Particles/Alpha Blended", "Legacy Shaders/Particles/Additive", "Sprites/Default", "Standard"));
                trailMaterial.hideFlags = HideFlags.HideAndDontSave;
            }
            return trailMaterial;
        }

        /// <summary>The weapon's swing trail, or null when it has none.</summary>
        public static TrailRenderer GetTrail(GameObject weapon)
        {
            if (weapon == null) return null;
            Transform t = weapon.transform.Find(TrailName);
            return t != null ? t.GetComponent<TrailRenderer>() : null;
        }

        /// <summary>
        /// The weapon's swing trail, made when it has none: at the weapon's tip, 0.25 wide, 0.15
        /// seconds long, white at 0.8 opacity.
        /// </summary>
        public static TrailRenderer AddTrail(GameObject weapon)
        {
            if (weapon == null) return null;
            TrailRenderer tr = GetTrail(weapon);
            if (tr != null) return tr;
            GameObject go = new GameObject(TrailName);
            go.transform.SetParent(weapon.transform, false);
            go.transform.localPosition = Tip(weapon);
            tr = go.AddComponent<TrailRenderer>();
            tr.material = TrailMaterial();
            tr.widthMultiplier = 0.25f;
            tr.time = 0.15f;
            tr.minVertexDistance = 0.05f;
            // Tapers to nothing at the tail.
            tr.widthCurve = AnimationCurve.Linear(0f, 1f, 1f, 0f);
            tr.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
            SetTrailColor(tr, Vector3.one, 0.8f);
            return tr;
        }

        /// <summary>Removes the weapon's swing trail at once, so a lookup in the same frame finds none.</summary>
        public static void RemoveTrail(GameObject weapon)
        {
            TrailRenderer tr = GetTrail(weapon);
            if (tr != null) UnityEngine.Object.DestroyImmediate(tr.gameObject);
        }

        /// <summary>The trail's colour as R,G,B; its opacity is startColor.a.</summary>
        public static Vector3 TrailColor(TrailRenderer trail)
        {
            Color c = trail.startColor;
            return new Vector3(c.r, c.g, c.b);
        }

        /// <summary>Colours the trail: the head at the given opacity, fading out at the tail.</summary>
        public static void SetTrailColor(TrailRenderer trail, Vector3 colour, float alpha)
        {
            trail.startColor = new Color(colour.x, colour.y, colour.z, alpha);
            trail.endColor = new Color(colour.x, colour.y, colour.z, 0f);
        }

        /// <summary>The weapon's muzzle flash, or null when it has none.</summary>
        public static MC_MuzzleFx GetMuzzle(GameObject weapon)
        {
            return weapon != null ? weapon.GetComponent<MC_MuzzleFx>() : null;
        }

        /// <summary>The weapon's muzzle flash, added when it has none.</summary>
        public static MC_MuzzleFx AddMuzzle(GameObject weapon)
        {
            MC_MuzzleFx mz = GetMuzzle(weapon);
            return mz != null ? mz : weapon.AddComponent<MC_MuzzleFx>();
        }

        /// <summary>Removes the muzzle flash at once when it has neither an effect nor a particle.</summary>
        public static void RemoveMuzzleIfEmpty(GameObject weapon)
        {
            MC_MuzzleFx mz = GetMuzzle(weapon);
            if (mz != null && mz.IsEmpty) UnityEngine.Object.DestroyImmediate(mz);
        }

        /// <summary>The corner of the weapon's rendered bounds furthest from its origin, in the weapon's space.</summary>
        static Vector3 Tip(GameObject weapon)
        {
            Vector3 tip = Vector3.zero;
            float best = -1f;
            foreach (Renderer r in weapon.GetComponentsInChildren<Renderer>(true))
            {
                if (r is TrailRenderer) continue;
                Bounds b = r.bounds;
                for (int i = 0; i < 8; i++)
                {
                    Vector3 c = b.center + Vector3.Scale(b.extents, new Vector3(
                        (i & 1) == 0 ? -1 : 1, (i & 2) == 0 ? -1 : 1, (i & 4) == 0 ? -1 : 1));
                    Vector3 local = weapon.transform.InverseTransformPoint(c);
                    if (local.sqrMagnitude > best) { best = local.sqrMagnitude; tip = local; }
                }
            }
            return tip;
        }
    }

    /// <summary>
    /// A muzzle flash for a ranged weapon: each shot spawns an effect (scaled) and/or plays one of
    /// the game's built-in particles at the weapon's MuzzleFlash point, or at the weapon.
    /// </summary>
    public class MC_MuzzleFx : MonoBehaviour
    {
        /// <summary>The effect spawned on each shot; null for none.</summary>
        public GameObject fx;
        /// <summary>The game's built-in particle played on each shot; -1 for none.</summary>
        public int particleID = -1;
        public float scale = 1f;

        RangeWeapon range;
        Transform muzzle;

        /// <summary>True when there is neither an effect nor a particle to show.</summary>
        public bool IsEmpty => fx == null && particleID == -1;

        void Start()
        {
            range = GetComponentInChildren<RangeWeapon>(true);
            if (range == null) return;
            muzzle = transform.FindChildRecursive("MuzzleFlash");
            range.AddShootAction(Play);
        }

        public void Play()
        {
            if (this == null || !enabled) return;
            Transform at = muzzle != null ? muzzle : transform;
            if (fx != null)
            {
                GameObject go = Instantiate(fx, at.position, at.rotation);
                go.transform.localScale *= scale;
                Destroy(go, 5f);
            }
            if (particleID != -1)
            {
                // Nothing plays if no ParticlePlayer is registered.
                try { ServiceLocator.GetService<ParticlePlayer>()?.PlayEffect(particleID, at.position, at.forward, (SkinnedMeshRenderer)null); }
                catch (Exception) { }
            }
        }
    }
}
