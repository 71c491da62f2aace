/*
 * Adds name-specific extra lines and ground marks to a wave whose core line is drawn elsewhere.
 * The constructor creates up to two 13-point lines, chosen by name. Tick takes the wave centre,
 * its travel and side directions, and a function returning the 13 core points. It copies those
 * points into the extra lines with name-specific offsets and, every 0.07 s, spawns a mark near the
 * centre. Done destroys the extra lines, and names without a case get no lines and no marks.
 */
using System;
using UnityEngine;

namespace GarneNo;

/// <summary>Wave identity riding the core line.</summary>
public class MC_WaveDress
{
    internal readonly string name;
    internal readonly Color colour;
    internal readonly float width;
    /// <summary>
    /// Tick writes exactly the lines its case expects, so the constructor's case labels and Tick's
    /// case labels must stay in step.
    /// </summary>
    internal LineRenderer extra, extra2;
    internal float nextMark;

    public MC_WaveDress(string name, Color colour, float width)
    {
        this.name = name ?? "";
        this.colour = colour;
        this.width = width;
        switch (this.name)
        {
            case "Getsuga Tensho":
                extra = MC_Vfx.Line("MC_GetsugaDark", new Color(0.05f, 0, 0.02f, 0.95f), 0.8f, 13);
                extra.sharedMaterial = MC_FxPlus.Mat(MC_FxPlus.SoftLine, false);
                extra2 = MC_Vfx.Line("MC_GetsugaEdge", new Color(1, 0.15f, 0.2f), 0.25f, 13);
                break;
            case "Three-Sword Tornado":
                extra = MC_Vfx.Line("MC_ThreeSword2", colour, 0.3f, 13);
                extra2 = MC_Vfx.Line("MC_ThreeSword3", Color.white, 0.15f, 13);
                break;
            case "Water Wheel":
            case "Waterbending Whip":
                extra = MC_Vfx.Line("MC_WaterFoam", new Color(0.9f, 0.97f, 1f), 0.2f, 13);
                break;
        }
    }

    /// <summary>
    /// point(i) must return core point i for i from 0 to 12.
    /// </summary>
    public void Tick(Vector3 centre, Vector3 dir, Vector3 side, Func<int, Vector3> point)
    {
        switch (name)
        {
            case "Getsuga Tensho":
                for (int i = 0; i < 13; i++)
                {
                    Vector3 p = point(i);
                    // A dark band sits just ahead of the core, with a red edge 0.25 further along
                    // dir.
                    extra.SetPosition(i, p + dir * 0.02f);
                    extra2.SetPosition(i, p + dir * 0.25f);
                }
                break;
            case "Three-Sword Tornado":
                for (int i = 0; i < 13; i++)
                {
                    Vector3 p = point(i);
                    // Two copies trail behind the core: one 0.6 above and 0.4 back, the other 0.5
                    // below and 0.8 back.
                    extra.SetPosition(i, p + Vector3.up * 0.6f - dir * 0.4f);
                    extra2.SetPosition(i, p - Vector3.up * 0.5f - dir * 0.8f);
                }
                break;
            case "Water Wheel":
            case "Waterbending Whip":
                // Foam rides 0.25 above the core with a ±0.08 ripple at 20 radians per second,
                // offset one radian per point so the ripple travels along the line.
                for (int i = 0; i < 13; i++)
                    extra.SetPosition(i, point(i) + Vector3.up * (0.25f + Mathf.Sin(Time.time * 20f + i) * 0.08f));
                break;
        }
        // Marks come at most every 0.07 s; nextMark starts at zero, so the first Tick places one.
        if (Time.time >= nextMark)
        {
            nextMark = Time.time + 0.07f;
            Vector3 g = MC_PFx.Ground(centre);
            switch (name)
            {
                case "Getsuga Tensho":
                    // A short dark bar across the path, 0.6 widths long, lifted 0.03 above the
                    // ground.
                    MC_FxPlus.Beam(new[] { g - side * width * 0.3f + Vector3.up * 0.03f, g + side * width * 0.3f + Vector3.up * 0.03f },
                        new Color(0.08f, 0.02f, 0.04f, 0.85f), 0.25f, 2.5f, 0.7f);
                    MC_FxPlus.Streaks(centre, new Color(1, 0.2f, 0.25f), 4, 6f, 0.3f, 0.06f, 0.5f);
                    break;
                case "Three-Sword Tornado":
                    // A hostless 0.3 s swirl of three loops, 0.5 above the centre, growing from
                    // 0.25 to 0.4 widths.
                    MC_FxSwirl.Make(null, new Color(0.85f, 1f, 0.9f, 0.6f), width * 0.25f, width * 0.4f, 0.3f, 3, 900f, centre + Vector3.up * 0.5f);
                    break;
                case "Water Wheel":
                case "Waterbending Whip":
                    MC_Vfx.Burst(centre + Vector3.up * 0.4f, new Color(0.8f, 0.92f, 1f), 6, 3f, 0.15f, 0.5f, 1.4f, 0.4f);
                    break;
            }
        }
    }

    public void Done()
    {
        if (extra != null) UnityEngine.Object.Destroy(extra.gameObject);
        if (extra2 != null) UnityEngine.Object.Destroy(extra2.gameObject);
    }
}
