/*
 * Every 0.8 units the object moves, it lays a dark ground stripe from the last sample to its
 * current ground point, plus a coloured glow, but only while within width * 2 + 2 of the ground;
 * Init sets the first sample.
 */
using UnityEngine;

namespace GarneNo;

/// <summary>Invisible flyer that carves a dark, burning trench in the ground.</summary>
public class MC_TrenchTrail : MonoBehaviour
{
    internal Color colour;
    internal float width;
    internal Vector3 last;
    public void Init(Color colour, float width) { this.colour = colour; this.width = width; last = transform.position; }
    internal void Update()
    {
        if ((transform.position - last).magnitude < 0.8f) return;
        Vector3 from = MC_PFx.Ground(last), to = MC_PFx.Ground(transform.position);
        if (transform.position.y - to.y < width * 2f + 2f)
        {
            MC_FxPlus.Beam(new[] { from + Vector3.up * 0.04f, to + Vector3.up * 0.04f },
                new Color(0.06f, 0.02f, 0.08f, 0.9f), width, 3f, 0.7f);
            MC_FxPlus.GroundGlow(null, to, colour, width * 1.6f, 0.8f);
        }
        // Advances even when too high, so a stripe never bridges a high gap.
        last = transform.position;
    }
}
