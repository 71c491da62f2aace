/*
 * Attaches one component per effect kind to a unit, shows a kind-specific look, and removes it
 * when its time runs out, the unit dies or the rig is gone. Show either extends an existing
 * component of the same kind or adds a new one and calls Begin. Begin builds persistent pieces for
 * freeze, burn, fear and wet, and Update then emits throttled periodic effects for stun, mind,
 * mark, fear, shrink and freeze. Hide sets the expiry to zero so that the next Update ends the
 * effect. End plays freeze's shatter, destroys the persistent pieces, stops the particle system
 * and removes the component.
 */
using System.Collections.Generic;
using UnityEngine;

namespace GarneNo;

/// <summary>
/// One cheap, deliberate rendering for each combat condition.
/// </summary>
public class MC_StatusFx : MonoBehaviour
{
    internal DataHandler data;
    internal string kind;
    /// <summary>
    /// until is the expiry in Time.time; next throttles Update's periodic effects.
    /// </summary>
    internal float until, next;
    internal readonly List<GameObject> parts = new List<GameObject>();
    internal ParticleSystem ps;
    /// <summary>
    /// Seconds accumulated since the start, used as the phase of the orbiting glows.
    /// </summary>
    internal float spin;
    /// <summary>
    /// Makes End run its exit effects and cleanup once only.
    /// </summary>
    internal bool ended;

    public static void Show(DataHandler d, string kind, float seconds)
    {
        // A zero or negative duration does nothing, and does not extend an existing effect either.
        if (d == null || d.unit == null || d.mainRig == null || seconds <= 0f) return;
        // Repeating a kind keeps the later expiry, so 2 s left plus a new 1 s Show keeps 2 s; a
        // repeat never shortens the effect or adds a second component.
        foreach (var existing in d.unit.GetComponents<MC_StatusFx>())
            if (existing.kind == kind) { existing.until = Mathf.Max(existing.until, Time.time + seconds); return; }
        var fx = d.unit.gameObject.AddComponent<MC_StatusFx>();
        fx.data = d; fx.kind = kind; fx.until = Time.time + seconds; fx.Begin();
    }

    /// <summary>
    /// Does not end at once: an expiry of zero makes the next Update call End.
    /// </summary>
    public static void Hide(DataHandler d, string kind)
    {
        if (d == null || d.unit == null) return;
        foreach (var existing in d.unit.GetComponents<MC_StatusFx>())
            if (existing.kind == kind) existing.until = 0f;
    }

    /// <summary>
    /// Assumes data and mainRig are set, which Show and Update check first.
    /// </summary>
    internal Transform Body { get { return data.mainRig.transform; } }
    internal void Begin()
    {
        switch (kind)
        {
            case "freeze":
                // Up to five anchors; missing ones are skipped, and each anchor present gets three
                // crystals.
                Transform[] bodies = { data.mainRig.transform, data.torso, data.head, data.footLeft, data.footRight };
                int bodyCount = 0;
                foreach (Transform body in bodies) if (body != null)
                    {
                        for (int i = 0; i < 3; i++)
                        {
                            Vector3 outward = (UnityEngine.Random.onUnitSphere + Vector3.up * 0.3f).normalized;
                            // bodyCount counts crystals across all anchors, so the last argument
                            // rises by 0.015 per crystal, from 0 to 0.21 over fifteen.
                            MC_Crystal crystal = MC_Fx3.Spike(body.position + outward * 0.15f, outward,
                                UnityEngine.Random.Range(0.25f, 0.55f), 0.28f, 999f, bodyCount++ * 0.015f);
                            // Parenting with world pose kept makes each crystal move with its
                            // anchor, and listing it lets End remove it.
                            if (crystal != null) { crystal.transform.SetParent(body, true); parts.Add(crystal.gameObject); }
                        }
                    }
                MC_FxPlus.Glow(Body.position, new Color(0.7f, 0.95f, 1f), 2.5f, 0.4f, true);
                MC_Vfx.Burst(Body.position, Color.white, 25, 3f, 0.2f, 0.6f, 0f, 0.5f);
                break;
            // Burn, fear and wet keep their particle system in ps so End can stop it.
            case "burn":
                ps = MC_FxPlus.Flames(Body, new Color(1f, 0.45f, 0.1f), 9999f, 35f, 1.4f, 0.35f, 0.35f);
                break;
            case "fear":
                ps = MC_FxPlus.Puffs(Body, new Color(0.25f, 0.1f, 0.35f, 0.6f), 9999f, 12f, 0.5f, 2f);
                break;
            case "wet":
                ps = MC_Vfx.Stream(Body, new Color(0.6f, 0.8f, 1f), 18f, 9999f, 0.08f, 0.3f, 2f, 0.4f);
                break;
        }
    }

    internal void Update()
    {
        // Expiry, death or a missing rig end the effect before any other work.
        if (data == null || data.mainRig == null || data.Dead || Time.time >= until)
        { End(); return; }
        spin += Time.deltaTime;
        // spin advances every frame, but effects wait for next; each case sets its own interval,
        // and kinds without a case wait one second.
        if (Time.time < next) return;
        // Falls back to 0.8 above the rig when there is no head transform.
        Vector3 head = data.head != null ? data.head.position : (Body.position + Vector3.up * 0.8f);
        switch (kind)
        {
            case "stun":
                next = Time.time + 0.06f;
                for (int i = 0; i < 3; i++)
                {
                    // Three glows 120° apart circle at radius 0.35, 0.45 above the head, turning 6
                    // radians per second.
                    float a = spin * 6f + i * Mathf.PI * 2f / 3f;
                    MC_FxPlus.Glow(head + Vector3.up * 0.45f + new Vector3(Mathf.Cos(a), 0, Mathf.Sin(a)) * 0.35f,
                        new Color(1f, 0.95f, 0.4f), 0.35f, 0.12f, true);
                }
                break;
            case "mind":
                next = Time.time + 0.08f;
                for (int i = 0; i < 2; i++)
                {
                    // Two opposite glows circle at radius 0.25, turning 5 radians per second.
                    float a = spin * 5f + i * Mathf.PI;
                    MC_FxPlus.Glow(head + Vector3.up * 0.5f + new Vector3(Mathf.Cos(a), 0, Mathf.Sin(a)) * 0.25f,
                        new Color(1f, 0.4f, 0.9f), 0.3f, 0.15f, false);
                }
                break;
            case "mark":
                next = Time.time + 0.5f;
                MC_FxRework.Ring(head + Vector3.up * 0.7f, Vector3.up, new Color(1f, 0.2f, 0.2f), 0.4f, 0.25f, 0.5f);
                MC_FxPlus.Glow(head + Vector3.up * 0.7f, new Color(1f, 0.2f, 0.2f), 0.5f, 0.5f, true);
                break;
            // Fear shows both the puffs from Begin and these streaks.
            case "fear":
                next = Time.time + 0.4f;
                MC_FxPlus.Streaks(head + Vector3.up * 0.2f, new Color(0.6f, 0.75f, 1f), 2, 1.5f, 0.4f, 0.06f, 1.5f);
                break;
            case "shrink":
                next = Time.time + 0.3f;
                MC_FxRework.Ring(Body.position, Vector3.up, new Color(0.5f, 1f, 0.6f, 0.7f), 0.8f, 0.2f, 0.3f);
                break;
            case "freeze":
                next = Time.time + 0.3f;
                MC_Vfx.Burst(Body.position, new Color(0.85f, 0.95f, 1f, 0.6f), 2, 0.4f, 0.12f, 1f, 0.2f, 0.5f);
                break;
            default:
                next = Time.time + 1f;
                break;
        }
    }

    internal void End()
    {
        if (ended) return;
        ended = true;
        // Freeze ends with a shatter of streaks and a burst, played only while the rig still
        // exists.
        if (kind == "freeze" && data != null && data.mainRig != null)
        {
            MC_FxPlus.Streaks(Body.position, new Color(0.75f, 0.95f, 1f), 30, 7f, 0.5f, 0.09f, 1.5f);
            MC_Vfx.Burst(Body.position, Color.white, 20, 4f, 0.2f, 0.5f, 1f, 0.5f);
        }
        foreach (var part in parts) if (part != null) Destroy(part);
        // The particle object outlives the component by two seconds, so particles already emitted
        // can finish after Stop.
        if (ps != null) { ps.Stop(); Destroy(ps.gameObject, 2f); }
        // Only this component is removed; the unit stays.
        Destroy(this);
    }
    /// <summary>
    /// Also cleans up when the component goes without End having run; after End, the parts it finds
    /// are already destroyed.
    /// </summary>
    internal void OnDestroy()
    {
        foreach (var part in parts) if (part != null) Destroy(part);
        if (ps != null) ps.Stop();
    }
}
