/*
 * Applies on-hit statuses to foes and bonuses to the shooter. Each hit class checks the target in
 * OnHit and then either acts at once, defers work through AfterDamage, or adds or refreshes a
 * MonoBehaviour on the target that carries the status. That component works every frame and
 * removes itself when its time runs out; Vulnerable and Bleeding also remove themselves when the
 * unit dies. Reapplying a status reuses the existing component instead of adding a second one.
 */
using System.Collections.Generic;
using HarmonyLib;
using Landfall.TABS;
using UnityEngine;

namespace GarneNo
{
    /// <summary>
    /// Each kill earns the attacker a stacking bonus that fades away after a
    /// while. Kills are checked once the hit has actually landed.
    /// </summary>
    public class MC_Bounty : MC_HitBase
    {
        public float attackPerKill = 15f, movePerKill = 5f, duration = 8f;
        public int maxStacks = 5;

        protected override bool OnHit(HitData hit, Unit target)
        {
            // Shooter and target are copied to locals, so the delayed check works on the units of
            // this hit.
            Unit by = Shooter;
            if (!IsFoe(target) || by == null) return false;

            Unit struck = target;
            AfterDamage(delegate
            {
                if (struck == null || struck.data == null || !struck.data.Dead || by == null || !MC_PFx.Alive(by.data)) return;
                MC_FrenzyStacks s = by.GetComponent<MC_FrenzyStacks>() ?? by.gameObject.AddComponent<MC_FrenzyStacks>();
                // Stacks live on the attacker. If the previous bonus window has already passed,
                // counting starts over from zero.
                if (Time.time > s.until) s.stacks = 0;
                // Capped at maxStacks, but at least 1 even when maxStacks is 0 or negative.
                s.stacks = Mathf.Min(Mathf.Max(1, maxStacks), s.stacks + 1);
                s.until = Time.time + duration;
                MC_TimedBuff b = MC_TimedBuff.For(by.data);
                // Percents become fractions. With the defaults at 3 stacks, the second argument is
                // 1 + 3·5/100 = 1.15 from movePerKill and the third is 3·15/100 = 0.45 from
                // attackPerKill, lasting duration and renewed on each kill.
                if (b != null) b.Set("mc_bounty", 1f + s.stacks * movePerKill / 100f, s.stacks * attackPerKill / 100f, 0f, duration);
                MC_FloatText.Show(by.data.mainRig.transform, "BOUNTY x" + s.stacks, new Color(1f, 0.85f, 0.2f));
            });
            return false;
        }
    }

    /// <summary>
    /// The shot bounces from the foe it hit on to another enemy nearby,
    /// losing a bit of its power each time.
    /// </summary>
    public class MC_Ricochet : MC_HitBase
    {
        public int bounces = 3;
        public float range = 12f, damageKept = 0.8f;

        private ProjectileHit hitComp;
        private MoveTransform move;
        private int left;
        /// <summary>
        /// -1 means Awake found no ProjectileHit damage to record.
        /// </summary>
        private float baseDamage = -1f;
        private readonly List<DataHandler> visited = new List<DataHandler>();

        private void Awake()
        {
            hitComp = GetComponent<ProjectileHit>();
            move = GetComponent<MoveTransform>();
            // Starting damage is read once, before any bounce has reduced it.
            if (hitComp != null) baseDamage = hitComp.damage;
        }

        private void OnEnable()
        {
            left = bounces;
            visited.Clear();
            if (hitComp != null)
            {
                // Each bounce scales damage down in place, so re-enabling restores the starting
                // damage and the bounce count.
                if (baseDamage >= 0f) hitComp.damage = baseDamage;
                hitComp.allowRepeat = true;
                // allowRepeat is switched on and allowedHits raised to at least bounces + 2, which
                // is 5 for the default 3.
                hitComp.allowedHits = Mathf.Max(hitComp.allowedHits, bounces + 2);
            }
        }

        protected override bool OnHit(HitData hit, Unit target)
        {
            if (hitComp == null || move == null || !IsFoe(target)) return false;
            // Every struck foe is added to visited, which is passed to the nearest-enemy search
            // for the next target.
            visited.Add(target.data);
            DataHandler next = null;
            if (left > 0)
            {
                Team team;
                bool hasTeam = MyTeam(out team);
                next = MC_PQ.Nearest(target.data.mainRig.position, range, hasTeam, team, false, visited);
            }
            // With no bounces left or nobody in range, repeat hits are switched off again.
            if (next == null) { hitComp.allowRepeat = false; return false; }

            left--;
            // Damage shrinks with each bounce: at 0.8 kept, 100 becomes 80, then 64, then 51.2.
            // The clamp to 0..1 keeps a bounce from adding damage.
            hitComp.damage *= Mathf.Clamp01(damageKept);
            // Keeps the current speed but at least 20, aims at the next foe's main rig and moves
            // the projectile 0.4 along that line off the hit point.
            float speed = Mathf.Max(20f, move.velocity.magnitude);
            Vector3 dir = (next.mainRig.position - hit.point).normalized;
            move.velocity = dir * speed;
            transform.rotation = Quaternion.LookRotation(dir);
            transform.position = hit.point + dir * 0.4f;
            MC_PFx.Note("ricochet");
            return false;
        }
    }

    /// <summary>
    /// The foe takes extra damage from every further shot while it lasts.
    /// </summary>
    public class MC_Vulnerable : MonoBehaviour
    {
        /// <summary>
        /// extra is the fraction of each health loss added on top; 0.5 adds half again.
        /// </summary>
        public float extra, until;
        public Unit by;

        private DataHandler data;
        private bool hurting;
        /// <summary>
        /// Stays at -1 until the first LateUpdate stores a baseline, so the first frame never adds
        /// damage.
        /// </summary>
        private float lastHealth = -1f;

        private void LateUpdate()
        {
            if (data == null) { Unit u = GetComponent<Unit>(); data = u != null ? u.data : null; }
            if (data == null || data.Dead || Time.time > until) { Destroy(this); return; }
            // Only drops in health since the last frame count; heals are ignored.
            if (lastHealth >= 0f && data.health < lastHealth && !hurting)
            {
                // With extra 0.5, health falling from 100 to 80 removes 10 more, leaving 70.
                // Falling from 40 to 5 would need 17.5 more and reach zero, so a damage call of
                // health + 1 = 6, credited to by, is made instead of editing health.
                float more = (lastHealth - data.health) * extra;
                if (data.health - more <= 0f)
                {
                    hurting = true;
                    MC_PFx.Damage(data, data.health + 1f, Vector3.up, by);
                    hurting = false;
                }
                else data.health -= more;
            }
            // The baseline is stored after the extra is subtracted, so the extra loss is not
            // amplified again next frame.
            lastHealth = data.health;
        }
    }

    public class MC_MarkForDeath : MC_HitBase
    {
        public float extraDamagePercent = 50f, duration = 5f;

        protected override bool OnHit(HitData hit, Unit target)
        {
            if (!IsFoe(target)) return false;
            // Reapplying reuses the component: extra and by are overwritten, and expiry is reset
            // to duration from now rather than extended.
            MC_Vulnerable v = target.GetComponent<MC_Vulnerable>() ?? target.gameObject.AddComponent<MC_Vulnerable>();
            // 50 percent becomes 0.5, and negative values become 0.
            v.extra = Mathf.Max(0f, extraDamagePercent / 100f);
            v.until = Time.time + duration;
            v.by = Shooter;
            MC_StatusRunner.Mark(target.data, duration, new Color(1f, 0.15f, 0.15f, 0.9f));
            MC_PFx.Note("marked");
            return false;
        }
    }

    /// <summary>A wound that keeps draining health until it closes.</summary>
    public class MC_Bleeding : MonoBehaviour
    {
        private Unit unit;
        private Unit by;
        private float tick;
        private readonly List<Wound> wounds = new List<Wound>();

        private class Wound { public float dps, until; }

        public float SecondsLeft()
        {
            float s = 0f;
            // Longest time remaining across all wounds, or 0 when there are none.
            foreach (Wound w in wounds) s = Mathf.Max(s, w.until - Time.time);
            return s;
        }

        public void Add(float dps, float duration, bool stack, Unit source)
        {
            by = source;
            // Without stacking, a new wound replaces the current ones; with stacking, their rates
            // add up. The latest source gets credit for all of them.
            if (!stack) wounds.Clear();
            wounds.Add(new Wound { dps = dps, until = Time.time + duration });
        }

        private void Update()
        {
            if (unit == null) unit = GetComponent<Unit>();
            // Closed wounds are dropped first, so the component removes itself once the last one
            // expires or the unit dies.
            wounds.RemoveAll(w => Time.time > w.until);
            if (unit == null || unit.data == null || unit.data.Dead || wounds.Count == 0) { Destroy(this); return; }
            tick += Time.deltaTime;
            // Damage comes in batches of at least 0.5 s: the summed rate times the elapsed time.
            // Two wounds of 10 per second over 0.52 s deal 10.4.
            if (tick < 0.5f) return;
            float dps = 0f;
            foreach (Wound w in wounds) dps += w.dps;
            MC_PFx.Damage(unit.data, dps * tick, Vector3.down, by);
            tick = 0f;
            MC_PFx.Pulse(MC_PFx.Ground(unit.data.mainRig.position), 0.1f, 0.5f, new Color(0.7f, 0f, 0f, 0.8f), 0.05f, 0.3f);
        }
    }

    public class MC_Bleed : MC_HitBase
    {
        public float damagePerSecond = 10f, duration = 5f;
        public bool stacks = true;

        protected override bool OnHit(HitData hit, Unit target)
        {
            if (IsFoe(target))
            {
                (target.GetComponent<MC_Bleeding>() ?? target.gameObject.AddComponent<MC_Bleeding>()).Add(damagePerSecond, duration, stacks, Shooter);
                MC_PFx.Note("bleeding");
            }
            return false;
        }
    }

    public class MC_Disarm : MC_HitBase
    {
        public float chance = 30f;

        protected override bool OnHit(HitData hit, Unit target)
        {
            // chance is a percentage, so the default 30 disarms on about 30 percent of foe hits.
            // Foes without a holding handler are skipped.
            if (!IsFoe(target) || target.holdingHandler == null || Random.value * 100f > chance) return false;
            target.holdingHandler.LetGoOfAll();
            MC_FloatText.Show(target.data.mainRig.transform, "DISARMED", new Color(1f, 0.8f, 0.3f));
            MC_PFx.Note("disarmed");
            return false;
        }
    }

    /// <summary>A foe cannot use any of its unit's powers while this lasts.</summary>
    public class MC_Silenced : MonoBehaviour
    {
        public float until;
        private Behaviour powers;

        private void Start()
        {
            // The powers component is found by type name; if the unit has none, silence does
            // nothing.
            powers = GetComponent("MC_UnitPowers") as Behaviour;
            if (powers != null) powers.enabled = false;
        }

        private void Update() { if (Time.time > until) Destroy(this); }

        private void OnDestroy()
        {
            // Re-enabled whenever this component is destroyed, whether by expiry or otherwise.
            if (powers != null) powers.enabled = true;
        }
    }

    public class MC_SilenceHit : MC_HitBase
    {
        public float duration = 4f;

        protected override bool OnHit(HitData hit, Unit target)
        {
            if (!IsFoe(target)) return false;
            // A repeat silence reuses the component and only moves its expiry, because Start has
            // already disabled the powers.
            MC_Silenced s = target.GetComponent<MC_Silenced>() ?? target.gameObject.AddComponent<MC_Silenced>();
            s.until = Time.time + duration;
            MC_StatusRunner.Mark(target.data, duration, new Color(0.6f, 0.3f, 0.9f, 0.9f));
            MC_PFx.Note("silenced");
            return false;
        }
    }
}
