/*
 * Follows one range projectile until it finishes. While MC_ShootingRange.trace is on, it samples
 * the projectile's positions into a lazily created line. End runs once, triggered by
 * ProjectileHit.done, disabling or destruction. It marks the shared Shot record done and colours a
 * pulse and the trail green on a recorded hit or red otherwise. The trail then fades out over
 * three seconds.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace GarneNo {
/// <summary>Attached to every range projectile. Always reports its result; draws its flight path only
/// while tracing is on.</summary>
public class MC_RangeShot : MonoBehaviour
{
    internal MC_ShootingRange.Shot record;
    internal bool wasHeld;
    internal float releasedAt = -99;
    readonly List<Vector3> points = new List<Vector3>();
    LineRenderer line;
    ProjectileHit hit;
    /// <summary>
    /// Guards End, which Update, OnDisable and OnDestroy can each call.
    /// </summary>
    bool ended;

    void Start() { hit = GetComponent<ProjectileHit>(); points.Add(transform.position); }

    void Update()
    {
        if (ended) return;
        if (MC_ShootingRange.trace)
        {
            Vector3 p = transform.position;
            // A point is added only after moving more than about 0.14 units (squared 0.02), so a
            // stationary shot adds nothing.
            if (points.Count == 0 || (p - points[points.Count - 1]).sqrMagnitude > 0.02f)
            {
                // The list stops growing at 400 points, but the line is still refreshed.
                if (points.Count < 400) points.Add(p);
                if (line == null) line = MC_Vfx.Line("MC_RangeTrace",
                    new Color(1, 1, 1, 0.7f), 0.035f, 2);
                line.positionCount = points.Count;
                line.SetPositions(points.ToArray());
            }
        }
        if (hit != null && hit.done) End();
    }

    void OnDisable() { End(); }
    void OnDestroy() { End(); }

    void End()
    {
        if (ended) return;
        ended = true;
        if (record != null) record.done = true;
        Color col = record != null && record.hit
            ? new Color(0.4f, 1f, 0.4f) : new Color(1f, 0.35f, 0.3f);
        if (MC_ShootingRange.Open) MC_PFx.Pulse(transform.position, 0.1f, 0.6f, col, 0.06f, 2f);
        if (line != null)
        {
            line.startColor = col; line.endColor = col;
            // The fade runs on a separate persistent object, because a coroutine started here
            // would stop when this projectile is destroyed.
            if (MC_EditorTools.Instance != null) MC_EditorTools.Instance.StartCoroutine(Fade(line));
            else Destroy(line.gameObject, 3f);
        }
    }

    static IEnumerator Fade(LineRenderer lr)
    {
        Color c = lr.startColor;
        // Uses unscaled time so the fade finishes even when game time is slowed or paused. Alpha
        // runs from 0.8 down to 0.
        for (float t = 0; t < 3f; t += Time.unscaledDeltaTime)
        {
            // The line may be destroyed by other code during the fade.
            if (lr == null) yield break;
            Color a = new Color(c.r, c.g, c.b, Mathf.Lerp(0.8f, 0f, t / 3f));
            lr.startColor = a; lr.endColor = a;
            yield return null;
        }
        if (lr != null) Destroy(lr.gameObject);
    }
}
}
