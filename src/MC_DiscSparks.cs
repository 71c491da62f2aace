/*
 * Every 0.06 s it sprays three streaks in its colour at the object, while spinning the object 900
 * degrees per second about its own up axis.
 */
using UnityEngine;

namespace GarneNo;

/// <summary>Sparks that dress the shape of the disc.</summary>
public class MC_DiscSparks : MonoBehaviour
{
    public Color colour;
    internal float next;
    internal void Update()
    {
        if (Time.time >= next)
        {
            next = Time.time + 0.06f;
            MC_FxPlus.Streaks(transform.position, colour, 3, 6f, 0.2f, 0.05f, 0.5f);
        }
        transform.Rotate(Vector3.up, 900f * Time.deltaTime);
    }
}
