/*
 * Drives a practice dummy along one of several movement patterns. Each FixedUpdate reads the
 * shared range settings from MC_ShootingRange: the movement mode, moveSpeed, the shooter's ground
 * position and the side axis. Most modes build a horizontal target velocity and pull every rig's
 * x/z velocity 30 % toward it. Mode 0 leaves the unit alone, and mode 6 gives timed upward kicks
 * instead. Modes 2, 3 and 5 teleport the unit back to anchor and restart the pattern clock when it
 * drifts too near the shooter or too far from anchor.
 */
using Landfall.TABS;
using UnityEngine;

namespace GarneNo {
/// <summary>Moving-dummy mode. Horizontal velocity is steered toward the pattern's target; the jump
/// mode gives upward kicks instead.</summary>
public class MC_RangeMover : MonoBehaviour
{
    public Vector3 anchor;
    Unit unit;
    /// <summary>
    /// t0 is when the current pattern started and is restarted by Reset; nextJump is the earliest
    /// time of the next kick in mode 6.
    /// </summary>
    float t0, nextJump;

    void Start() { unit = GetComponent<Unit>(); t0 = Time.time; }

    void FixedUpdate()
    {
        if (unit == null || unit.data == null || unit.data.mainRig == null || unit.data.allRigs == null) return;
        int mode = MC_ShootingRange.movement;
        if (mode == 0) return;
        float spd = MC_ShootingRange.moveSpeed;
        Vector3 pos = unit.data.mainRig.position;
        Vector3 away = MC_PQ2.Flat(MC_ShootingRange.ShooterGround - pos);
        Vector3 side = MC_ShootingRange.Side;
        float t = Time.time - t0;
        Vector3 target = Vector3.zero;
        bool isH = true;
        switch (mode)
        {
            // Side-to-side sway. The angular rate is spd/3 with a floor of 0.3, so spd 6 gives 2
            // rad/s with a peak of 6.
            case 1: target = side * Mathf.Cos(t * Mathf.Max(0.3f, spd / 3f)) * spd; break;
            case 2: target = away * spd; if (MC_PQ2.FlatDist(pos, MC_ShootingRange.ShooterGround) < 2.5f) { Reset(); return; } break;
            case 3: target = -away * spd; if (MC_PQ2.FlatDist(pos, anchor) > 12f) { Reset(); return; } break;
            case 4:
                // The orbit point circles anchor at radius 3. The pull scales with distance times
                // 3 and is capped at 1.5 × spd, so the dummy eases in as it catches up.
                float a = t * spd / 3f;
                Vector3 orbit = anchor + new Vector3(Mathf.Cos(a), 0f, Mathf.Sin(a)) * 3f;
                Vector3 to = MC_PQ2.Flat(orbit - pos);
                float maxSpd = spd * 1.5f;
                target = to * Mathf.Min(maxSpd, (orbit - pos).magnitude * 3f);
                break;
            // Mode 5 zigzags: 0.6 × spd toward the shooter, plus a side push that flips every 0.7
            // s over a 1.4 s cycle.
            case 5: target = away * spd * 0.6f + side * (Mathf.Repeat(t, 1.4f) < 0.7f ? 1f : -1f) * spd; if (MC_PQ2.FlatDist(pos, MC_ShootingRange.ShooterGround) < 2.5f) { Reset(); return; } break;
            case 6:
                isH = false;
                if (Time.time >= nextJump)
                {
                    nextJump = Time.time + 1.6f;
                    foreach (var r in unit.data.allRigs.AllRigs)
                        if (r != null) r.velocity += Vector3.up * (4f + spd);
                }
                break;
        }
        // Only x and z are blended, so gravity and the jump kicks keep full control of vertical
        // speed.
        if (!isH) return;
        foreach (var r in unit.data.allRigs.AllRigs)
        {
            if (r == null) continue;
            Vector3 v = r.velocity;
            v.x = Mathf.Lerp(v.x, target.x, 0.3f);
            v.z = Mathf.Lerp(v.z, target.z, 0.3f);
            r.velocity = v;
        }
    }

    void Reset()
    {
        // Teleport takes an offset, here from the main rig to 0.2 above anchor. Restarting t0 also
        // restarts the pattern's phase.
        MC_UnitOps.Teleport(unit.data, anchor + Vector3.up * 0.2f - unit.data.mainRig.position);
        t0 = Time.time;
    }
}
}
