using UnityEngine;

namespace GarneNo {
  // A physics-free effect piece: scales up and fades in and out, and owns its whole life.
  // While the game reports it frozen (hitstop and the like) it holds where it is.
  public class MC_FxAnim : MonoBehaviour {
    public float life = 1f, angle, spin, pulse;
    public Vector2 uvScroll;
    public Color colour = Color.white;
    public bool billboard, groundFollow;
    public Transform follow;
    public Vector3 from = Vector3.one, to = Vector3.one;
    public Vector3 offset;
    public float inFrac = 0.1f, outFrac = 0.6f, easePow = 3f, pulseSpeed = 8f;
    public DataHandler owner = MC_KitRunner.Owner;
    internal float age;
    internal Renderer rend;
    internal MaterialPropertyBlock mpb;
    internal void Awake() {
      rend = GetComponent<Renderer>();
      mpb = new MaterialPropertyBlock();
    }
    internal void LateUpdate() {
      // A frozen piece returns before its age moves, so its place, scale, spin and fade all hold
      // until the freeze ends.
      if (MC_Hooks.FxFrozen != null && MC_Hooks.FxFrozen(owner, transform.position, follow)) return;
      // short pieces keep a quarter of real time even under slow motion, so they never hang
      age += life < 3f ? Mathf.Max(Time.deltaTime, Time.unscaledDeltaTime * 0.25f) : Time.deltaTime;
      float a = age / life;
      if (a >= 1f) { Destroy(gameObject); return; }
      if (follow != null) {
        Vector3 wp = follow.position + offset;
        // Ground follow ignores offset and sits 0.05 above the ground under the target.
        if (groundFollow) wp = MC_PFx.Ground(follow.position) + Vector3.up * 0.05f;
        transform.position = wp;
      }
      // This is an ease-out: with easePow 3, halfway through life k = 1 - 0.5^3 = 0.875 of the way
      // from `from` to `to`.
      float k = 1f - Mathf.Pow(1f - a, easePow);
      transform.localScale = Vector3.LerpUnclamped(from, to, k);
      if (billboard) {
        Camera cam = MC_CombatHud.Cam();
        if (cam != null) transform.rotation = cam.transform.rotation * Quaternion.Euler(0f, 0f, angle + spin * age);
      }
      else if (spin != 0f) transform.Rotate(Vector3.up, spin * Time.deltaTime, Space.World);
      // Fade rises over the first inFrac of life, falls over the last outFrac, and is then
      // squared. With outFrac 0.6 at a = 0.7 it is (0.3/0.6)^2 = 0.25.
      float e = Mathf.Min(1f, a / Mathf.Max(0.001f, inFrac)) * Mathf.Min(1f, (1f - a) / Mathf.Max(0.001f, outFrac));
      e *= e;
      // Pulse cuts alpha by up to the pulse fraction, and pulse 1 reaches zero at each sine peak.
      if (pulse > 0f) { e *= 1f - pulse * 0.5f * (1f + Mathf.Sin(age * pulseSpeed)); }
      if (rend != null) {
        rend.GetPropertyBlock(mpb);
        // Only alpha carries the fade, and rgb goes in halved.
        mpb.SetColor("_TintColor", new Color(colour.r * 0.5f, colour.g * 0.5f, colour.b * 0.5f, colour.a * e));
        if (uvScroll != Vector2.zero)
          mpb.SetVector("_MainTex_ST", new Vector4(1f, 1f, uvScroll.x * age, uvScroll.y * age));
        rend.SetPropertyBlock(mpb);
      }
    }
  }
}
