/*
 * Adds decoration, chosen by beam name, to a beam whose end points are driven elsewhere. The
 * constructor creates optional persistent lines for some names. Fire plays a one-off flourish at
 * the muzzle. Tick is called with the current start and end points: it re-poses the persistent
 * lines and spawns throttled transient effects. Done destroys the persistent lines. Every branch
 * compares the exact name string, so an unknown name gets only the default glow, streaks and
 * scorch marks.
 */
using System;
using UnityEngine;

namespace GarneNo;

/// <summary>Beam identity: a signature, a trail that keeps moving, scorch marks,
/// an echo ring at every emitter, and element shock where the beam lands.</summary>
public class MC_BeamDress
{
    internal readonly string name;
    internal readonly Color colour;
    internal readonly float width;
    internal readonly DataHandler data;
    /// <summary>
    /// Times, in Time.time seconds, when Tick may next spawn ring effects and a scorch mark; both
    /// start at zero, so the first Tick is not throttled.
    /// </summary>
    internal float nextRing, nextScar;
    /// <summary>
    /// Each is created for only one beam name and stays null otherwise; Done destroys whichever
    /// exist.
    /// </summary>
    internal LineRenderer helix, dark;
    /// <summary>
    /// Time of construction; Tick turns the time since then into the helix's scroll.
    /// </summary>
    internal float start;

    public MC_BeamDress(string name, Color colour, float width, DataHandler data)
    {
        // Null becomes empty so every name comparison here, in Fire and in Tick sees a string; an
        // empty name falls to the defaults.
        this.name = name ?? "";
        this.colour = colour;
        this.width = width;
        this.data = data;
        start = Time.time;
        // The helix gets 60 points, the same count Tick writes each call.
        if (this.name == "Special Beam Cannon")
            helix = MC_Vfx.Line("MC_BeamHelix", Color.Lerp(colour, Color.white, 0.3f), width * 0.35f, 60);
        if (this.name == "Cero")
        {
            // Two points, which Tick pins to the beam's ends, drawn 2.1 times the beam width.
            dark = MC_Vfx.Line("MC_CeroDark", new Color(0.12f, 0, 0.02f, 0.8f), width * 2.1f, 2);
            dark.sharedMaterial = MC_FxPlus.Mat(MC_FxPlus.SoftLine, false);
        }
    }

    public void Fire(Vector3 at, Vector3 dir)
    {
        // Muzzle flourish chosen by name; sizes scale with width, so a width of 2 gives the
        // default glow a size of 10.
        switch (name)
        {
            case "Final Flash":
                MC_FxPlus.Glow(at, Color.Lerp(colour, Color.white, 0.5f), width * 9f, 0.6f, true);
                MC_FxRework.Ring(at, dir, colour, width, width * 6f, 0.5f);
                break;
            case "Kamehameha":
                MC_FxRework.Ring(at, dir, Color.white, width * 0.5f, width * 4f, 0.4f);
                MC_FxPlus.Glow(at, colour, width * 6f, 0.4f, true);
                break;
            case "Cero":
                MC_FxPlus.Glow(at, new Color(1, 0.1f, 0.15f), width * 5f, 0.5f, true);
                break;
            case "Byakurai":
            case "Special Beam Cannon":
                MC_FxPlus.Glow(at, Color.white, width * 6f, 0.25f, true);
                break;
            default:
                MC_FxPlus.Glow(at, colour, width * 5f, 0.35f, true);
                break;
        }
        // The ground shockwave centres under the caster's main rig, not at the muzzle, and is
        // skipped without data; its size is width * 4 + 1, so 5 for a width of 1.
        if (data != null && data.mainRig != null)
            MC_FxPlus.Shockwave(MC_PFx.Ground(data.mainRig.position), 0.3f, width * 4f + 1f, colour, 0.5f);
    }

    public void Tick(Vector3 a, Vector3 b)
    {
        Vector3 d = b - a;
        float len = d.magnitude;
        // Below 0.01 units the direction can't be normalised, so this call does nothing and the
        // persistent lines keep their last pose.
        if (len < 0.01f) return;
        d /= len;
        float age = Time.time - start;
        // Ring effects repeat every 0.09 s for Kamehameha and every 0.14 s for every other name,
        // whatever the frame rate.
        if (Time.time >= nextRing)
        {
            nextRing = Time.time + (name == "Kamehameha" ? 0.09f : 0.14f);
            switch (name)
            {
                case "Galick Gun":
                case "Cero":
                    for (int i = 0; i < 2; i++)
                    {
                        // Each of the two arcs starts at a random point along the beam and reaches
                        // up to 1.8 widths in a random direction.
                        Vector3 p = Vector3.Lerp(a, b, UnityEngine.Random.value);
                        MC_Vfx.Lightning(p, p + UnityEngine.Random.onUnitSphere * width * 1.8f,
                            name == "Cero" ? new Color(1, 0.2f, 0.25f) : new Color(0.85f, 0.5f, 1f),
                            0.06f, 0.12f, 5, 0.4f);
                    }
                    break;
                case "Kamehameha":
                case "Final Flash":
                    // The ring starts 0.3 units past the start, then MC_FxMove slides it along the
                    // beam at 40 units per second and stops it after len units; the last argument
                    // is len / 40 capped at 0.6, so len 20 gives 0.5.
                    var r = MC_FxRework.RingPiece(a + d * 0.3f, d, new Color(1, 1, 1, 0.7f), width * 0.7f, width * 1.4f, Mathf.Min(0.6f, len / 40f))
                        .gameObject.AddComponent<MC_FxMove>();
                    r.velocity = d * 40f;
                    r.until = len;
                    break;
                case "Heat Vision":
                    MC_FxPlus.GroundGlow(null, MC_PFx.Ground(b), new Color(1, 0.35f, 0.05f), 1.2f, 1.6f);
                    break;
            }
            // Whatever the name, each throttled tick ends with streaks and a glow at the end
            // point.
            MC_FxPlus.Streaks(b, colour, 6, 9f, 0.3f, 0.07f, 0.4f);
            MC_FxPlus.Glow(b, colour, width * 3f, 0.15f, false);
        }
        // A scorch is laid only when the end point is less than 1.5 above the ground below it, at
        // most every 0.3 s; its size is width clamped to 0.5–2.5, so a width of 4 marks at 2.5.
        if (Time.time >= nextScar && b.y - MC_PFx.Ground(b).y < 1.5f)
        {
            nextScar = Time.time + 0.3f;
            MC_Feel.Scar(MC_PFx.Ground(b), Mathf.Clamp(width, 0.5f, 2.5f), name == "Heat Vision" || name == "Cero" ? MC_Element.Fire : MC_Element.Dark);
        }
        if (helix != null)
        {
            // Builds a frame around d: right is horizontal and perpendicular to it; when d is
            // nearly vertical the cross product vanishes and world right stands in, then up2
            // completes the frame.
            Vector3 right = Vector3.Cross(d, Vector3.up).normalized;
            if (right.sqrMagnitude < 0.01f) right = Vector3.right;
            Vector3 up2 = Vector3.Cross(right, d);
            for (int i = 0; i < 60; i++)
            {
                float t = i / 59f;
                // Phase climbs 2.2 radians per unit of beam length and drops 25 radians per second
                // of age, so the twist appears to travel toward b, at a radius of 0.9 widths.
                float ang = t * len * 2.2f - age * 25f;
                helix.SetPosition(i, Vector3.Lerp(a, b, t) + (right * Mathf.Cos(ang) + up2 * Mathf.Sin(ang)) * width * 0.9f);
            }
        }
        if (dark != null)
        {
            // The dark underlay is re-pinned to both ends on every call.
            dark.SetPosition(0, a);
            dark.SetPosition(1, b);
        }
    }

    /// <summary>
    /// Tick's transient effects are not tracked here, so only the persistent lines are removed.
    /// </summary>
    public void Done()
    {
        if (helix != null) UnityEngine.Object.Destroy(helix.gameObject);
        if (dark != null) UnityEngine.Object.Destroy(dark.gameObject);
    }
}
