using UnityEngine;

namespace GarneNo {
  // A beam's own life: fades in fast, fades out over the last part of its life and thins as it goes.
  public class MC_BeamAnim : MonoBehaviour {
    public float life = 1f, width = 0.5f, outFrac = 0.7f, thinTo = 0.4f;
    public bool flicker;
    public Color colour = Color.white;
    internal float age;
    internal LineRenderer lr;
    internal void Awake() { lr = GetComponent<LineRenderer>(); }
    internal void Update() {
      age += Time.deltaTime;
      float a = age / life;
      if (a >= 1f) { Destroy(gameObject); return; }
      // Fade-in takes the first 4% of life, which is 0.04 s for a 1 s beam, and fade-out takes the
      // last outFrac.
      float fade = Mathf.Min(1f, a / 0.04f)
        * Mathf.Min(1f, (1f - a) / Mathf.Max(0.001f, outFrac));
      if (flicker) { fade *= UnityEngine.Random.Range(0.6f, 1f); }
      Color c = colour;
      c.a *= fade;
      lr.startColor = lr.endColor = c;
      // Width shrinks linearly to thinTo of itself by the end.
      lr.widthMultiplier = width * Mathf.Lerp(1f, thinTo, a);
    }
  }
}
