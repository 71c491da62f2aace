/*
 * Builds a standalone figure of ten rib lines and a spine line, plus a skull glow, flames on the
 * rig and a ground pillar. Each LateUpdate re-poses the lines on the ground below the rig, facing
 * the rig's flattened forward and scaled by the unit's height scale. Ribs stack five levels high,
 * one pair per level, and pulse gently in width. The figure destroys itself on expiry, death or a
 * lost rig, stopping the flames first.
 */
using System.Collections.Generic;
using UnityEngine;

namespace GarneNo;

/// <summary>A humanoid spirit: ribcage, spine, glowing skull and flames, scaled with the pilot.</summary>
public class MC_SusanooFx : MonoBehaviour
{
    internal DataHandler data;
    internal Color colour;
    /// <summary>
    /// Expiry in Time.time; the skull and flames receive the same seconds.
    /// </summary>
    internal float until;
    internal LineRenderer spine;
    internal readonly List<LineRenderer> ribs = new List<LineRenderer>();
    internal MC_FxAnim skull;
    internal ParticleSystem flames;

    public static void Make(DataHandler d, Color colour, float seconds)
    {
        if (d == null || d.mainRig == null) return;
        var go = new GameObject("MC_Susanoo");
        var f = go.AddComponent<MC_SusanooFx>();
        f.data = d; f.colour = colour; f.until = Time.time + seconds;
        // Ribs are added level by level, two per level, matching the ribs[li++] order in
        // LateUpdate.
        for (int rib = 0; rib < 5; rib++)
            for (int side = 0; side < 2; side++)
            {
                var l = MC_Vfx.Line("MC_SusanooRib", colour, 0.18f, 12);
                l.transform.SetParent(go.transform, true);
                f.ribs.Add(l);
            }
        f.spine = MC_Vfx.Line("MC_SusanooSpine", colour, 0.3f, 2);
        f.spine.transform.SetParent(go.transform, true);
        f.skull = MC_FxPlus.GlowPiece(d.mainRig.position + Vector3.up * 3f, colour, 2.4f, seconds, false);
        f.flames = MC_FxPlus.Flames(d.mainRig.transform, colour, seconds, 60f, 3.5f, 1.2f, 0.9f);
        MC_FxPlus.Pillar(MC_PFx.Ground(d.mainRig.position), colour, 1.5f, 6f, 0.7f);
    }

    internal void LateUpdate()
    {
        if (data == null || data.Dead || data.mainRig == null || Time.time >= until)
        {
            if (flames != null) { flames.Stop(); }
            Destroy(gameObject); return;
        }
        // Scale is the unit's world Y scale clamped to 0.5–4, so a unit at scale 6 is drawn at 4.
        float s = Mathf.Clamp(data.unit.transform.lossyScale.y, 0.5f, 4f);
        Vector3 at = MC_PFx.Ground(data.mainRig.position), fwd = data.mainRig.transform.forward;
        // Forward is flattened onto the ground; when the rig faces straight up or down, world
        // forward stands in.
        fwd.y = 0f; fwd = fwd.sqrMagnitude < 0.01f ? Vector3.forward : fwd.normalized;
        Vector3 side = Vector3.Cross(Vector3.up, fwd);
        // Widths pulse by ±4% at 3 radians per second.
        float breathe = 1f + Mathf.Sin(Time.time * 3f) * 0.04f;
        spine.SetPosition(0, at - fwd * 0.6f * s);
        spine.SetPosition(1, at - fwd * 0.6f * s + Vector3.up * 3.4f * s);
        int li = 0;
        for (int rib = 0; rib < 5; rib++)
        {
            // Levels sit from 0.8 to 2.8 up in steps of 0.5; the middle level is widest at 1.6,
            // narrowing to 1.3 at the top and bottom, all times s.
            float h = (0.8f + rib * 0.5f) * s;
            float w = (1.6f - Mathf.Abs(rib - 2) * 0.15f) * s * breathe;
            for (int side2 = 0; side2 < 2; side2++)
            {
                var l = ribs[li++];
                float sign = side2 == 0 ? 1f : -1f;
                for (int i = 0; i < 12; i++)
                {
                    // Each rib is a half turn: it leaves the spine, swings w to the side at its
                    // midpoint while dipping 0.25 s, and ends 1.8 s ahead of the spine.
                    float a = i / 11f * Mathf.PI;
                    Vector3 p = at - fwd * 0.6f * s + Vector3.up * (h - Mathf.Sin(a) * 0.25f * s)
                        + side * sign * Mathf.Sin(a) * w + fwd * (1f - Mathf.Cos(a)) * 0.9f * s;
                    l.SetPosition(i, p);
                }
            }
        }
        // The skull glow sits 0.4 s above the top of the spine.
        if (skull != null) skull.transform.position = at + Vector3.up * 3.8f * s;
    }
}
