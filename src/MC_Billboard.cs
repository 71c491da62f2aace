using UnityEngine;

namespace GarneNo
{
    // View-facing FX quad. Parent it to a bone and it always faces the running camera.
    public class MC_Billboard : MonoBehaviour
    {
        public float spin;         // z-spin in degrees per second (applied after the facing rotation)
        public float pulse;        // 0 = none; otherwise scale oscillates by ± this fraction
        public float pulseSpeed = 9f;
        float angle;
        Vector3 baseScale;

        public static GameObject Make(Transform parent, string tex, Color tint, float size,
            float spin, float pulse = 0f)
        {
            var go = new GameObject("MC_Billboard");
            // worldPositionStays = false places the quad at the parent's origin, using the local
            // scale set next.
            go.transform.SetParent(parent, false);
            go.transform.localScale = Vector3.one * size;
            go.AddComponent<MeshFilter>().sharedMesh = MC_FxPlus.Quad;
            var r = go.AddComponent<MeshRenderer>();
            // the shared Glow material is scene-owned; tinting it tinted every burst in the scene
            var glowMat = MC_OwnedMaterial.On(go, MC_FxMat.Instance(MC_FxMat.Kind.Glow, tex));
            glowMat.SetColor("_TintColor", tint);
            r.sharedMaterial = glowMat;
            r.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
            r.receiveShadows = false;
            var b = go.AddComponent<MC_Billboard>();
            b.spin = spin; b.pulse = pulse;
            b.angle = UnityEngine.Random.value * 360f;   // desynchronise a field of billboards
            return go;
        }

        /// <summary>
        /// The base scale is captured after Make has set the size. Pulse oscillates around it:
        /// pulse 0.2 gives 0.8× to 1.2×.
        /// </summary>
        void Start() { baseScale = transform.localScale; }

        void LateUpdate()
        {
            var cam = MC_CombatHud.Cam();
            if (cam == null) return;
            // Spin uses Time.deltaTime and pulse uses Time.time, so both follow the game's time
            // scale.
            angle += spin * Time.deltaTime;
            // pure camera-facing rotation: forward = the view ray's direction so it stays face-on for a
            // perspective camera.
            Vector3 fwd = cam.transform.forward;
            // Using the camera's up keeps the quad upright on screen; the spin is applied in local
            // space after the facing rotation.
            transform.rotation = Quaternion.LookRotation(fwd, cam.transform.up) * Quaternion.Euler(0f, 0f, angle);
            if (pulse > 0f)
                transform.localScale = baseScale * (1f + Mathf.Sin(Time.time * pulseSpeed) * pulse);
        }
    }
}
