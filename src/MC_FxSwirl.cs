/*
 * Draws looping 28-point lines around a centre. Each loop has its own random tilt and spins about
 * its tilted up axis. Over the effect's life the radius eases from r0 to r1 and the alpha fades in
 * and then out. Make builds the object and its child loops, and LateUpdate then drives everything
 * from age alone, following a host transform if one was given. The object destroys itself when its
 * life ends or when a host it has been following is destroyed.
 */
using System.Collections.Generic;
using UnityEngine;

namespace GarneNo;

/// <summary>
/// Energy with a shape: torus loops laid around an axis that tumbles slowly, built
/// from line primitives and moving with its host. One script so an effect's parts
/// all share a lifetime and kill together when the host is released.
/// </summary>
public class MC_FxSwirl : MonoBehaviour
{
    internal Transform follow;
    public Vector3 offset;
    internal Color colour;
    internal float r0, r1;
    internal float life, speed;
    internal float age;
    /// <summary>
    /// When true, each loop's radius grows from 40% to 100% along its points, turning the circle
    /// into a spiral; Make leaves it false.
    /// </summary>
    public bool spiral;
    internal readonly List<LineRenderer> loops = new List<LineRenderer>();
    internal readonly List<Quaternion> tilts = new List<Quaternion>();
    /// <summary>
    /// Set once a host has been seen, so a swirl made without a host is not destroyed for having a
    /// null follow.
    /// </summary>
    internal bool wasFollowing;

    public static MC_FxSwirl Make(Transform follow, Color colour, float fromRadius, float toRadius,
        float seconds, int count, float speed, Vector3 at = default(Vector3))
    {
        var go = new GameObject("MC_FxSwirl");
        // Starts at the host, or at the given point when there is no host.
        go.transform.position = follow != null ? follow.position : at;
        var swirl = go.AddComponent<MC_FxSwirl>();
        swirl.follow = follow; swirl.colour = colour;
        swirl.r0 = fromRadius; swirl.r1 = toRadius;
        // Life is floored at 0.05 s so that LateUpdate's age / life never divides by zero.
        swirl.life = Mathf.Max(0.05f, seconds); swirl.speed = speed;
        Material mat = MC_FxPlus.Mat(MC_FxPlus.SoftLine, MC_FxPlus.Bright(colour));
        // Loop count is clamped to 1–12, and all loops share one material.
        int n = Mathf.Clamp(count, 1, 12);
        for (int i = 0; i < n; i++)
        {
            var obj = new GameObject("MC_SwirlLoop");
            obj.transform.SetParent(go.transform, false);
            var line = obj.AddComponent<LineRenderer>();
            line.sharedMaterial = mat; line.useWorldSpace = true; line.loop = true;
            // The 28 points match LateUpdate's loop; width is 12% of the larger radius with a 0.03
            // minimum, so radii of 0.5 and 2 give 0.24.
            line.positionCount = 28; line.widthMultiplier = Mathf.Max(0.03f, Mathf.Max(fromRadius, toRadius) * 0.12f);
            line.startColor = line.endColor = colour;
            line.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off; line.receiveShadows = false;
            swirl.loops.Add(line);
            swirl.tilts.Add(UnityEngine.Random.rotation);
        }
        return swirl;
    }

    internal void LateUpdate()
    {
        age += Time.deltaTime;
        float u = age / life;
        // Unity's null check makes a host destroyed after being followed end the swirl on the next
        // frame.
        if (u >= 1f || (wasFollowing && follow == null)) { Destroy(gameObject); return; }
        if (follow != null)
        {
            wasFollowing = true;
            transform.position = follow.position + offset;
        }
        // Ease-out: at u = 0.5 the radius is already 75% of the way from r0 to r1.
        float r = Mathf.Lerp(r0, r1, 1f - Mathf.Pow(1f - u, 2f));
        // Fades in over the first eighth of life and out over the last quarter; in between, alpha
        // is the colour's own.
        float fade = Mathf.Min(1f, u * 8f) * Mathf.Min(1f, (1f - u) * 4f);
        Color c = new Color(colour.r, colour.g, colour.b, colour.a * fade);
        for (int q = 0; q < loops.Count; q++)
        {
            var line = loops[q];
            if (line == null) continue;
            line.startColor = line.endColor = c;
            // Each loop spins at speed degrees per second, scaled up by 13% per index, so loop 3
            // turns 39% faster than loop 0 and the loops drift apart.
            Quaternion orient = tilts[q] * Quaternion.AngleAxis(age * speed * (1f + q * 0.13f), Vector3.up);
            for (int i = 0; i < 28; i++)
            {
                float ang = i / 28f * Mathf.PI * 2f;
                // In a spiral, point 0 sits at 0.4 r and point 27 at r; the loop flag joins the
                // last point back to the first.
                float rr = spiral ? r * (0.4f + 0.6f * i / 27f) : r;
                line.SetPosition(i, transform.position + orient * new Vector3(Mathf.Cos(ang) * rr, 0f, Mathf.Sin(ang) * rr));
            }
        }
    }
}
