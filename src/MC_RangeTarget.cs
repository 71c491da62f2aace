using System.Collections;
using Landfall.TABS;
using UnityEngine;

namespace GarneNo {
/// <summary>Marker on practice dummies. Woundable targets are dropped back to 30 % health every few
/// seconds and get a short wound debuff.</summary>
public class MC_RangeTarget : MonoBehaviour
{
    public bool isTarget;
    public bool wounded;
    public float health = -1;
    float next;

    IEnumerator Start()
    {
        // Health is applied two frames after start; the default of -1, or any value at or below
        // zero, keeps the unit's own health.
        yield return null;
        yield return null;
        var u = GetComponent<Unit>();
        if (u != null && u.data != null && health > 0) { u.data.maxHealth = health; u.data.health = health; }
    }

    void Update()
    {
        if (!wounded || Time.time < next) return;
        // Runs at most once every 6 s, and fires on the first frame because next starts at 0.
        next = Time.time + 6;
        var u = GetComponent<Unit>();
        if (u != null && u.data != null && u.data.maxHealth > 0)
        {
            u.data.health = u.data.maxHealth * 0.3f;
            MC_TimedBuff.For(u.data)?.Set("mc_dummy", 0.02f, -0.95f, 0, 7);
        }
    }
}
}
