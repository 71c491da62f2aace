using System;
using UnityEngine;
using Landfall.TABS;

namespace GarneNo
{
    // While cursed, each attack the unit makes hurts the unit itself, credited to whoever cursed it.
    // Removes itself once the curse runs out.
    public class MC_CurseOnAttack : MonoBehaviour
    {
        public float damagePerAttack;
        public float until;
        public Landfall.TABS.Unit by;
        Landfall.TABS.Unit unit;
        Action<Vector3, Rigidbody, Vector3> hook;

        void Start()
        {
            unit = GetComponent<Landfall.TABS.Unit>();
            if (unit == null) return;
            hook = (point, rig, dir) =>
            {
                // The hook is checked per attack because it can fire after until but before Update
                // removes the component.
                if (Time.time <= until && unit != null && MC_PFx.Alive(unit.data))
                {
                    // The damage is credited to the curser, not to the cursed unit.
                    MC_PFx.Damage(unit.data, damagePerAttack, Vector3.up, by);
                    MC_PFx.Pulse(unit.data.mainRig.position, 0.6f, 0.1f, new Color(0.4f, 0f, 0.5f), 0.05f, 0.3f);
                }
            };
            // Added here and removed in OnDestroy, so the hook never outlives the component.
            unit.AddAttackAction(hook);
        }

        void Update()
        {
            if (Time.time > until) Destroy(this);
        }

        void OnDestroy()
        {
            if (unit != null && hook != null) unit.RemoveAttackAction(hook);
        }
    }

    // Curses the foes it hits: a purple mark, and damage on each of their attacks for a while.
    // Hitting a cursed foe again refreshes the curse.
    public class MC_Curse : MC_HitBase
    {
        public float damagePerAttack = 15f;
        public float duration = 6f;

        protected override bool OnHit(HitData hit, Landfall.TABS.Unit target)
        {
            if (!IsFoe(target)) return false;
            // An existing curse is reused, so a second hit refreshes the values instead of adding
            // a second hook.
            MC_CurseOnAttack curse = target.GetComponent<MC_CurseOnAttack>() ?? target.gameObject.AddComponent<MC_CurseOnAttack>();
            curse.damagePerAttack = damagePerAttack;
            curse.until = Time.time + duration;
            // The most recent curser gets the credit for later damage.
            curse.by = Shooter;
            MC_StatusRunner.Mark(target.data, duration, new Color(0.4f, 0f, 0.5f, 0.9f));
            MC_PFx.Note("cursed");
            return false;
        }
    }
}
