/*
 * Keeps a temporary halo around a moving body: Init builds either a set of tilted line loops or a
 * set of glow quads as children of this object, and LateUpdate re-places them each frame around
 * the body's current position. The halo fades in over 0.3 s, stays until end, then fades out over
 * 0.4 s before the object destroys itself. If Init is never called, body stays null and the first
 * LateUpdate destroys the object.
 */
using System.Collections.Generic;
using UnityEngine;

namespace GarneNo {
  // Power gathered around a body for a while: either loops of light or a soft cloud of motes
  // on slow orbits.
  public class MC_FxOrbit : MonoBehaviour {
    internal Transform body;
    internal Color colour;
    internal float end, radius, speed;
    internal readonly List<Transform> motes = new List<Transform>();
    internal readonly List<LineRenderer> loops = new List<LineRenderer>();
    internal readonly List<Vector3> tilts = new List<Vector3>();
    internal MaterialPropertyBlock mpb;
    internal float start;
    public void Init(Transform body, Color colour, float seconds, int count, float radius,
      float speed, bool rings) {
      this.body = body; this.colour = colour;
      // A body's scale differs from character to character, so the halo is worked out
      // against its actual size instead of a flat number.
      this.radius = radius * Mathf.Max(0.5f, body.lossyScale.y);
      this.speed = speed;
      start = Time.time; end = Time.time + seconds;
      mpb = new MaterialPropertyBlock();
      int i;
      if (rings) {
        for (i = 0; i < count; i++) {
          LineRenderer lr = MC_FxPlus.MakeLoop("MC_PowerRing", colour, 0.07f, 48);
          lr.transform.SetParent(transform, true);
          loops.Add(lr);
          tilts.Add(new Vector3(UnityEngine.Random.Range(-35f, 35f), UnityEngine.Random.Range(0f, 360f),
            UnityEngine.Random.Range(-35f, 35f)));
        }
      }
      else {
        for (i = 0; i < count; i++) {
          GameObject m = new GameObject("MC_Mote");
          m.transform.SetParent(transform, false);
          m.AddComponent<MeshFilter>().sharedMesh = MC_FxPlus.Quad;
          MeshRenderer mr = m.AddComponent<MeshRenderer>();
          mr.sharedMaterial = MC_FxPlus.Mat(MC_FxPlus.GlowTex, MC_FxPlus.Bright(colour));
          // nothing shadows a sparkle
          mr.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
          motes.Add(m.transform);
        }
      }
    }
    internal void LateUpdate() {
      // The extra 0.4 s past end is the fade-out window; losing the body ends the halo at once.
      if (body == null || Time.time > end + 0.4f) { Destroy(gameObject); return; }
      float age = Time.time - start;
      // Example: at age 0.15 s the ramp-in is 0.5; 0.2 s after end the fade-out is also 0.5.
      float vis = Mathf.Clamp01(age / 0.3f) * Mathf.Clamp01((end + 0.4f - Time.time) / 0.4f);
      Vector3 c = body.position;
      Camera cam = MC_CombatHud.Cam();
      for (int i = 0; i < motes.Count; i++) {
        // Motes sit evenly around the circle, so four motes are a quarter turn apart, and speed is
        // in radians per second.
        float ang = age * speed + (float)i / motes.Count * Mathf.PI * 2f;
        Vector3 p = c + new Vector3(Mathf.Cos(ang) * radius, Mathf.Sin(age * 2f + i) * 0.35f + 0.2f,
          Mathf.Sin(ang) * radius);
        motes[i].position = p;
        // Each mote's scale breathes between 0.27 and 0.43.
        motes[i].localScale = Vector3.one * (0.35f + Mathf.Sin(age * 6f + i) * 0.08f);
        if (cam != null) motes[i].rotation = cam.transform.rotation;
        Renderer r = motes[i].GetComponent<Renderer>();
        mpb.SetColor("_TintColor", new Color(colour.r * 0.5f, colour.g * 0.5f,
          colour.b * 0.5f, colour.a * vis));
        r.SetPropertyBlock(mpb);
      }
      for (int j = 0; j < loops.Count; j++) {
        Quaternion tilt = Quaternion.Euler(tilts[j])
          * Quaternion.Euler(0f, age * speed * 57f * (j % 2 == 0 ? 1f : -1.3f), 0f);
        int n = loops[j].positionCount;
        for (int i = 0; i < n; i++) {
          float ang = (float)i / n * Mathf.PI * 2f;
          loops[j].SetPosition(i, c + tilt * new Vector3(Mathf.Cos(ang) * radius, 0f,
            Mathf.Sin(ang) * radius));
        }
        // Each loop's alpha pulses between 0.4 and 1.0 of the current fade.
        Color lc = colour; lc.a *= vis * (0.7f + Mathf.Sin(age * 5f + j) * 0.3f);
        loops[j].startColor = loops[j].endColor = lc;
      }
    }
  }
}
