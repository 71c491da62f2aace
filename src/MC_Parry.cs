using System;
using UnityEngine;
using Landfall.TABS;

namespace GarneNo
{
    /// <summary>
    /// A counter window on a unit. While it is open, the first unit that
    /// damages this one is answered: the damage is undone, this unit steps
    /// behind the attacker and strikes it. The component removes itself when
    /// the window closes or the unit dies.
    /// </summary>
    public class MC_Parry : MonoBehaviour
    {
        /// <summary>
        /// Time.time at which the window closes. It is set to 0 after a riposte, so the next
        /// LateUpdate removes the component.
        /// </summary>
        public float until;
        public float damage;
        public Color colour;

        private Unit unit;
        private Action<Rigidbody, Rigidbody> hook;

        // Set by the damage hook and by Countered while the window is open.
        private Unit attacker;

        // Health at the end of the previous frame; -1 until first recorded.
        private float health = -1f;

        void Start()
        {
            unit = GetComponent<Unit>();
            if (unit == null)
            {
                Destroy(this);
                return;
            }
            // Only the second rigidbody is used to find the attacker.
            hook = (weapon, torso) =>
            {
                if (Time.time <= until && torso != null)
                {
                    // The attacker is the unit at the root of its torso.
                    attacker = torso.transform.root.GetComponent<Unit>();
                }
            };
            unit.AddWasDamagedAction(hook);
            MC_TeacherParry.Watch(unit.data);
        }

        /// <summary>
        /// Names the attacker directly while the window is open.
        /// </summary>
        public void Countered(Unit a)
        {
            if (Time.time <= until && a != null)
            {
                attacker = a;
            }
        }

        void LateUpdate()
        {
            if (unit == null || unit.data == null || unit.data.Dead || Time.time > until)
            {
                Destroy(this);
                return;
            }
            // A health reading from an earlier LateUpdate is needed to know what to restore.
            if (attacker != null && health > 0f)
            {
                Unit foe = attacker;
                attacker = null;

                // Undo the health lost to the parried blow.
                unit.data.health = Mathf.Max(unit.data.health, health);

                if (foe.data != null && foe.data.mainRig != null && MC_PFx.Alive(foe.data))
                {
                    // Step behind the attacker, then strike it.
                    Vector3 behind = foe.data.mainRig.position - MC_PQ2.Flat(((Component)foe.data.mainRig).transform.forward) * 1.3f;
                    Vector3 at = unit.data.mainRig.position;
                    // Teleport takes an offset, so the current position is subtracted. The unit
                    // lands 1.3 units behind the attacker's flattened facing.
                    MC_UnitOps.Teleport(unit.data, behind - at);
                    MC_PFx.Damage(foe.data, damage, MC_PQ2.Flat(foe.data.mainRig.position - behind), unit);
                    MC_Vfx.Burst(foe.data.mainRig.position, colour, 40, 7f, 0.35f, 0.6f, 0.3f, 0.2f);
                    MC_Vfx.Flash(foe.data.mainRig.position, colour, 6f, 5f, 0.2f);
                    MC_FloatText.Show(unit.data.mainRig.transform, "COUNTER!", colour);
                    MC_Vfx.HitStop(0.06f);
                }
                until = 0f; // one riposte per window
            }
            // Recorded after any restore, so the next frame compares against the restored value.
            health = unit.data.health;
        }

        void OnDestroy()
        {
            // Unregistered so the unit no longer calls into this destroyed component.
            if (unit != null && hook != null)
            {
                unit.RemoveWasDamagedAction(hook);
            }
        }
    }
}
