using Landfall.TABS;
using UnityEngine;

namespace GarneNo
{
    /// <summary>
    /// Makes an enemy something to hit rather than a fight: its health is refilled and it
    /// carries the dummy mark.
    /// </summary>
    public class MC_TestDummy : MonoBehaviour
    {
        private Unit unit;

        private void Start()
        {
            unit = GetComponent<Unit>();
        }

        private void Update()
        {
            // A dead dummy is neither marked nor refilled.
            if (unit == null || unit.data == null || unit.data.Dead) return;

            // Re-applying a short mark before it runs out keeps it on for as long as the
            // dummy is in the scene.
            MC_TimedBuff.For(unit.data)?.Set("mc_dummy", 0.02f, -0.95f, 0f, 0.5f);

            // Refills health once it drops below 35%.
            DataHandler d = unit.data;
            // With maxHealth 200, health is refilled once it falls below 70. A maxHealth of zero
            // or less is never refilled.
            if (d.maxHealth > 0f && d.health < d.maxHealth * 0.35f)
            {
                d.health = d.maxHealth;
                if (d.mainRig != null)
                {
                    MC_PFx.Pulse(MC_PFx.Ground(d.mainRig.position), 0.2f, 1.5f,
                        new Color(0.4f, 1f, 0.5f), 0.1f, 0.5f);
                }
            }
        }
    }
}
