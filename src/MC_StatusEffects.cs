/*
 * Adds hit effects for projectiles or weapons. Each class deriving MC_HitBase overrides OnHit to
 * act on the struck unit, the hit point or the shooter, and every OnHit shown returns false.
 * Effects that outlast the hit either hand a duration to shared helpers (MC_TimedBuff keyed by
 * strings such as "mc_stun", MC_StatusRunner, MC_ZoneRunner) or attach a MonoBehaviour to the
 * unit. Those components (burning, sleeping, polymorphed, tethered) each keep an absolute end time
 * compared with Time.time in Update and remove themselves once it passes or the unit dies.
 * Re-hitting a unit reuses its existing component and overwrites or extends its fields instead of
 * stacking a second one.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Landfall.TABS;
using UnityEngine;

namespace GarneNo
{
    /// <summary>
    /// Damages its unit in chunks of about half a second until `until`. On the first damage tick it
    /// tries once to spread to at most two nearby units.
    /// </summary>
    public class MC_Burning : MonoBehaviour
    {
        /// <summary>
        /// Damage per second, applied as dps * tick, so a 0.5 second tick at dps 10 deals 5.
        /// </summary>
        public float dps;
        /// <summary>
        /// Absolute Time.time at which burning stops; Ignite can only push it later.
        /// </summary>
        public float until;
        /// <summary>
        /// Chain depth: 0 for a direct hit, and only units below 2 spread, so a chain reaches at
        /// most hit, generation 1 and generation 2.
        /// </summary>
        public int generation;
        public float spreadRadius;
        /// <summary>
        /// Unit credited with the damage; if it becomes null, the spread search changes to the
        /// burning unit's own team.
        /// </summary>
        public Unit by;
        private Unit unit;
        private float tick;
        /// <summary>
        /// Set on the first damage tick and never reset, including by Ignite, so each component
        /// spreads at most once.
        /// </summary>
        private bool spread;

        private void Update()
        {
            if (unit == null) unit = GetComponent<Unit>();
            // Destroys only this component, not the unit.
            if (unit == null || !MC_PFx.Alive(unit.data) || Time.time > until) { Destroy(this); return; }
            tick += Time.deltaTime;
            // Damage uses the time actually accumulated, so frame timing does not change the
            // total: a tick of 0.52 at dps 10 deals 5.2.
            if (tick < 0.5f) return;
            MC_PFx.Damage(unit.data, dps * tick, Vector3.up, by);
            tick = 0f;
            Vector3 pos = unit.data.mainRig.position;
            MC_PFx.Bolt(pos, pos + Vector3.up * 0.8f + UnityEngine.Random.insideUnitSphere * 0.3f,
                new Color(1f, 0.5f, 0.1f, 0.8f), 0.08f, 0.3f);

            if (!spread && generation < 2)
            {
                spread = true;
                int spreads = 0;
                // Searches foes of the shooter's team, or all units once the shooter is gone,
                // keeping only the burning unit's teammates.
                foreach (DataHandler d in MC_PQ.Within(pos, spreadRadius, by != null, by != null ? by.Team : unit.data.team, false))
                {
                    // Skips the burning unit itself and units already burning, so spreading never
                    // refreshes an existing burn. It uses continue rather than break, so after two
                    // spreads the rest of the list is still walked and skipped.
                    if (d.unit == null || d.unit == unit || d.unit.GetComponent<MC_Burning>() != null || spreads >= 2) continue;
                    if (by == null && d.team != unit.data.team) continue;
                    spreads++;
                    // The new burn gets the remaining time rather than a fresh duration. With
                    // until = 12 at t = 10, it burns for 2 seconds and ends with its source.
                    Ignite(d.unit, dps, until - Time.time, generation + 1, spreadRadius, by);
                    MC_PFx.Bolt(pos, d.mainRig.position, new Color(1f, 0.5f, 0.1f, 0.8f), 0.05f, 0.3f);
                }
            }
        }

        /// <summary>
        /// Reuses the unit's component if there is one. dps and until take the larger value, so a
        /// weaker or shorter ignite never reduces an active burn. With dps 10 until t = 12,
        /// Ignite(6, 5s) at t = 10 keeps dps 10 and moves until to 15. generation, spreadRadius and
        /// by are overwritten outright.
        /// </summary>
        public static void Ignite(Unit u, float dps, float seconds, int generation, float spreadRadius, Unit by)
        {
            MC_Burning b = u.GetComponent<MC_Burning>() ?? u.gameObject.AddComponent<MC_Burning>();
            b.dps = Mathf.Max(b.dps, dps);
            b.until = Mathf.Max(b.until, Time.time + seconds);
            b.generation = generation;
            b.spreadRadius = spreadRadius;
            b.by = by;
        }
    }

    /// <summary>
    /// Ignites foes only, as generation 0, crediting the shooter.
    /// </summary>
    public class MC_BurnHit : MC_HitBase
    {
        public float damagePerSecond = 10f, duration = 5f, spreadRadius = 3f;
        protected override bool OnHit(HitData hit, Unit target)
        {
            if (IsFoe(target)) { MC_Burning.Ignite(target, damagePerSecond, duration, 0, spreadRadius, Shooter); MC_PFx.Note("burning"); }
            return false;
        }
    }

    /// <summary>
    /// Creates the zone on the ground below the hit point whatever was struck, passing the
    /// shooter's team together with whether MyTeam found one.
    /// </summary>
    public class MC_PoisonCloud : MC_HitBase
    {
        public float radius = 3f, duration = 5f, damagePerSecond = 15f;
        protected override bool OnHit(HitData hit, Unit target)
        {
            bool has = MyTeam(out Team team);
            MC_ZoneRunner.Create(MC_PFx.Ground(hit.point), radius, duration, damagePerSecond, 0f, null, null, team, has, Shooter, new Color(0.45f, 0.9f, 0.2f));
            MC_PFx.Note("poison cloud");
            return false;
        }
    }

    /// <summary>
    /// Applies three things to a foe: a timed buff, bleeding, and a status mark, all lasting the
    /// same duration.
    /// </summary>
    public class MC_Acid : MC_HitBase
    {
        public float duration = 6f, attackLoss = 40f, damagePerSecond = 6f;
        protected override bool OnHit(HitData hit, Unit target)
        {
            if (!IsFoe(target)) return false;
            // Attack loss is clamped to 0–95 percent and passed as a negative fraction: 40 becomes
            // -0.4.
            MC_TimedBuff.For(target.data)?.Set("mc_acid", 1f, -Mathf.Clamp(attackLoss, 0f, 95f) / 100f, 0f, duration);
            // Reuses an existing bleeding component and adds to it, so acid and other bleeding
            // sources share one component.
            MC_Bleeding b = target.GetComponent<MC_Bleeding>() ?? target.gameObject.AddComponent<MC_Bleeding>();
            b.Add(damagePerSecond, duration, false, Shooter);
            MC_StatusRunner.Mark(target.data, duration, new Color(0.6f, 1f, 0.2f, 0.9f));
            MC_PFx.Note("acid");
            return false;
        }
    }

    /// <summary>
    /// Pulls units in the radius toward the hit point at once, then explodes there after the delay.
    /// </summary>
    public class MC_Implode : MC_HitBase
    {
        public float radius = 5f, pull = 12f, delay = 0.6f, damage = 60f;
        protected override bool OnHit(HitData hit, Unit target)
        {
            // Team, point and shooter are copied into locals so the delayed lambda uses values
            // from the moment of the hit rather than reading this component later.
            bool has = MyTeam(out Team team);
            Vector3 at = hit.point;
            Unit by = Shooter;
            // Each unit gets pull toward the point plus 2 upward. A unit exactly at the point gets
            // a zero horizontal part, since Unity normalizes a zero vector to zero.
            foreach (DataHandler d in MC_PQ.Within(at, radius, has, team, false))
                MC_UnitOps.Impulse(d, (at - d.mainRig.position).normalized * pull + Vector3.up * 2f);
            MC_PFx.Pulse(at, radius, 0.2f, new Color(0.4f, 0.2f, 0.8f), 0.2f, delay);
            // The explosion radius is 70 percent of the pull radius: radius 5 explodes over 3.5.
            MC_PQ.Later(delay, () => MC_ExplosionHelper.Explode(at, damage, radius * 0.7f, 600f, null, 1f, null, has, team, by));
            return false;
        }
    }

    /// <summary>
    /// Freezes a foe and draws a line from 1.5 above the hit point down to the ground for the
    /// freeze duration.
    /// </summary>
    public class MC_PinHit : MC_HitBase
    {
        public float duration = 3f;
        protected override bool OnHit(HitData hit, Unit target)
        {
            if (IsFoe(target))
            {
                MC_StatusRunner.Apply(target.data, MC_StatusRunner.Kind.Freeze, duration, 0f, hit.point,
                    new Color(0.8f, 0.7f, 0.5f, 0.9f));
                MC_PFx.Bolt(hit.point + Vector3.up * 1.5f, MC_PFx.Ground(hit.point), new Color(0.6f, 0.45f, 0.3f), 0.08f, duration);
                MC_PFx.Note("pinned");
            }
            return false;
        }
    }

    public class MC_Knockdown : MC_HitBase
    {
        public float force = 8f;
        protected override bool OnHit(HitData hit, Unit target)
        {
            if (!IsFoe(target) || target.data.allRigs == null) return false;
            // Direction is the flattened forward of this component.
            Vector3 dir = MC_PQ2.Flat(transform.forward);
            foreach (Rigidbody rb in target.data.allRigs.AllRigs)
            {
                if (rb == null) continue;
                // Rigs above the main rig are pushed forward and slightly up, and the rest
                // backward, which tips the body over. With force 8, upper rigs get +8 along dir
                // plus 1 up, and lower rigs get -8.
                bool high = rb.position.y > target.data.mainRig.position.y;
                rb.AddForce((high ? dir : -dir) * force + Vector3.up * (high ? 1f : 0f), ForceMode.VelocityChange);
            }
            // Adds a short timed buff under "mc_knockdown" (0.2, -0.5) for 1.2 seconds.
            MC_TimedBuff.For(target.data)?.Set("mc_knockdown", 0.2f, -0.5f, 0f, 1.2f);
            MC_PFx.Note("knocked down");
            return false;
        }
    }

    public class MC_StunHit : MC_HitBase
    {
        public float duration = 1.5f;
        protected override bool OnHit(HitData hit, Unit target)
        {
            if (IsFoe(target))
            {
                // Uses 0.02 and -0.95, the same pair MC_Sleeping refreshes every frame, under its
                // own key "mc_stun".
                MC_TimedBuff.For(target.data)?.Set("mc_stun", 0.02f, -0.95f, 0f, duration);
                MC_StatusRunner.Mark(target.data, duration, new Color(1f, 1f, 0.3f, 0.9f));
                MC_FloatText.Show(target.data.mainRig.transform, "STUNNED", new Color(1f, 1f, 0.4f));
                MC_PFx.Note("stunned");
            }
            return false;
        }
    }

    public class MC_BlindHit : MC_HitBase
    {
        public float duration = 4f;
        protected override bool OnHit(HitData hit, Unit target)
        {
            if (IsFoe(target))
            {
                MC_TimedBuff.For(target.data)?.Set("mc_blind", 0.7f, -0.7f, 0f, duration);
                MC_StatusRunner.Mark(target.data, duration, new Color(0.1f, 0.1f, 0.1f, 0.9f));
                MC_PFx.Note("blinded");
            }
            return false;
        }
    }

    public class MC_ConfuseHit : MC_HitBase
    {
        public float duration = 3f;
        protected override bool OnHit(HitData hit, Unit target)
        {
            // Only acts when the shooter's team is known, since that team is passed to the Mind
            // status.
            if (IsFoe(target) && MyTeam(out Team team))
            {
                MC_StatusRunner.Apply(target.data, MC_StatusRunner.Kind.Mind, duration, 0f, hit.point,
                    new Color(1f, 0.6f, 0.9f, 0.9f), team);
                MC_FloatText.Show(target.data.mainRig.transform, "???", new Color(1f, 0.6f, 0.9f));
                MC_PFx.Note("confused");
            }
            return false;
        }
    }

    public class MC_TauntHit : MC_HitBase
    {
        public float radius = 6f, duration = 4f, pull = 15f;
        protected override bool OnHit(HitData hit, Unit target)
        {
            Unit sh = Shooter;
            // Needs a live shooter reference and a team; otherwise nothing happens, not even the
            // pulse.
            if (sh == null || !MyTeam(out Team team)) return false;
            // The list is captured once, so units that enter the radius later are not taunted.
            List<DataHandler> list = MC_PQ.Within(hit.point, radius, true, team, false);
            MC_PFx.Pulse(MC_PFx.Ground(hit.point), 0.2f, radius, new Color(1f, 0.3f, 0.2f), 0.15f, 0.5f);
            // Runs on MC_KitRunner.Instance, so the coroutine is tied to that object rather than
            // to this hit component.
            MC_KitRunner.Instance.StartCoroutine(Taunt(list, sh, duration, pull));
            return false;
        }

        /// <summary>
        /// Every 0.1 seconds, pushes each living listed unit horizontally toward the shooter. It
        /// stops at the end time or as soon as the shooter is destroyed or dead.
        /// </summary>
        private static IEnumerator Taunt(List<DataHandler> list, Unit shooter, float seconds, float pull)
        {
            float end = Time.time + seconds;
            while (Time.time < end && shooter != null && MC_PFx.Alive(shooter.data))
            {
                foreach (DataHandler d in list)
                {
                    if (!MC_PFx.Alive(d)) continue;
                    MC_PFx.Push(d, MC_PQ2.Flat(shooter.data.mainRig.position - d.mainRig.position) * pull);
                }
                yield return new WaitForSeconds(0.1f);
            }
        }
    }

    public class MC_RootHit : MC_HitBase
    {
        public float duration = 3f;
        protected override bool OnHit(HitData hit, Unit target)
        {
            if (IsFoe(target))
            {
                // Key "mc_root" with 0.02 and 0 for the duration.
                MC_TimedBuff.For(target.data)?.Set("mc_root", 0.02f, 0f, 0f, duration);
                Vector3 p = MC_PFx.Ground(target.data.mainRig.position);
                // Four lines start 0.5 out from the ground point at 90 degree steps and meet 0.8
                // above it, lasting as long as the root.
                for (int i = 0; i < 4; i++)
                    MC_PFx.Bolt(p + Quaternion.AngleAxis(i * 90f, Vector3.up) * Vector3.forward * 0.5f,
                        p + Vector3.up * 0.8f, new Color(0.3f, 0.7f, 0.2f), 0.06f, duration);
                MC_PFx.Note("rooted");
            }
            return false;
        }
    }

    /// <summary>
    /// Holds its unit asleep by refreshing a buff each frame, and wakes it when time runs out, when
    /// it dies, or when it loses health between frames.
    /// </summary>
    public class MC_Sleeping : MonoBehaviour
    {
        public float until;
        private DataHandler data;
        /// <summary>
        /// -1 means no health has been recorded yet, so the first Update cannot wake the unit.
        /// </summary>
        private float health = -1f;
        private float nextZ;

        private void Update()
        {
            if (data == null) { Unit u = GetComponent<Unit>(); data = u != null ? u.data : null; }
            // Wakes on a drop of more than 0.5 since the last frame. From 100 to 99.4 wakes; from
            // 100 to 99.6 does not, and because the baseline moves every frame, repeated small
            // drops never wake it.
            if (!MC_PFx.Alive(data) || Time.time > until || (health >= 0f && data.health < health - 0.5f))
            {
                // Writes "mc_sleep" as (1, 0) for 0.01 seconds in place of the last (0.02, -0.95)
                // entry for 0.3 seconds.
                MC_TimedBuff.For(data)?.Set("mc_sleep", 1f, 0f, 0f, 0.01f);
                Destroy(this);
                return;
            }
            health = data.health;
            // Refreshed with only 0.3 seconds each frame, so if this component disappears without
            // the wake branch, the effect ends within 0.3 seconds.
            MC_TimedBuff.For(data)?.Set("mc_sleep", 0.02f, -0.95f, 0f, 0.3f);
            // Shows the "z z z" text at most once every 1.2 seconds.
            if (Time.time > nextZ)
            {
                nextZ = Time.time + 1.2f;
                MC_FloatText.Show(data.mainRig.transform, "z z z", new Color(0.7f, 0.8f, 1f));
            }
        }
    }

    public class MC_SleepHit : MC_HitBase
    {
        public float maxDuration = 6f;
        protected override bool OnHit(HitData hit, Unit target)
        {
            if (!IsFoe(target)) return false;
            Unit u = target;
            float dur = maxDuration;
            // Target and duration are captured in locals. The sleep is attached in the AfterDamage
            // callback and only if the unit is still alive then. Hitting a sleeping unit again
            // resets until to now plus dur, even if that is shorter than the time left.
            AfterDamage(() =>
            {
                if (u != null && MC_PFx.Alive(u.data))
                {
                    MC_Sleeping s = u.GetComponent<MC_Sleeping>() ?? u.gameObject.AddComponent<MC_Sleeping>();
                    s.until = Time.time + dur;
                    MC_PFx.Note("asleep");
                }
            });
            return false;
        }
    }

    /// <summary>
    /// Sits on the unit spawned in place of a polymorphed one, with the real unit kept inactive in
    /// `original`. When time is up, the real unit returns at the spawned unit's position. If the
    /// spawned unit dies, the real unit is reactivated and killed. Either way the spawned unit's
    /// whole GameObject is destroyed.
    /// </summary>
    public class MC_Polymorphed : MonoBehaviour
    {
        public GameObject original;
        public float until;
        private Unit unit;

        private void Update()
        {
            if (unit == null) unit = GetComponent<Unit>();
            // A missing Unit or data counts as dead.
            bool dead = unit == null || unit.data == null || unit.data.Dead;
            if (!dead && Time.time < until) return;
            if (original != null)
            {
                Unit o = original.GetComponent<Unit>();
                if (dead)
                {
                    // Damage of current health plus 99999, credited to no one, kills the restored
                    // unit.
                    if (o != null && o.data != null) { original.SetActive(true); MC_PFx.Damage(o.data, o.data.health + 99999f, Vector3.up, null); }
                }
                else
                {
                    Vector3 pos = unit.data.mainRig.position;
                    original.SetActive(true);
                    // Teleport takes an offset, so this moves the original's main rig onto the
                    // spawned unit's position.
                    if (o != null && o.data != null && o.data.mainRig != null) MC_UnitOps.Teleport(o.data, pos - o.data.mainRig.position);
                    MC_PFx.Pulse(MC_PFx.Ground(pos), 0.2f, 1.5f, new Color(1f, 0.6f, 1f), 0.12f, 0.4f);
                }
            }
            Destroy(gameObject);
        }
    }

    public class MC_Polymorph : MC_HitBase
    {
        public string unitId = "";
        public float duration = 5f;
        protected override bool OnHit(HitData hit, Unit target)
        {
            // Ignores non-foes, dead units, and units that are themselves spawned polymorph forms.
            if (!IsFoe(target) || target.GetComponent<MC_Polymorphed>() != null || !MC_PFx.Alive(target.data)) return false;
            UnitBlueprint bp = MC_UnitPowerStore.UnitById(unitId);
            // When UnitById returns null, shrinks the foe by 0.7 and applies "mc_poly" (0.6, -0.8)
            // instead.
            if (bp == null)
            {
                MC_StatusRunner.Apply(target.data, MC_StatusRunner.Kind.Shrink, duration, 0.7f, hit.point, new Color(1f, 0.6f, 1f));
                MC_TimedBuff.For(target.data)?.Set("mc_poly", 0.6f, -0.8f, 0f, duration);
                return false;
            }
            Vector3 pos = target.data.mainRig.position;
            // Spawns one unit of the blueprint on the target's team, facing the target's flattened
            // forward. If the spawn yields nothing, the target is left untouched.
            var spawned = MC_UnitOps.SpawnUnits(bp, 1, pos, MC_PQ2.Flat(target.data.mainRig.transform.forward), target.data.team, 100f, true);
            if (spawned.Count == 0) return false;
            MC_Polymorphed p = spawned[0].AddComponent<MC_Polymorphed>();
            p.original = target.gameObject;
            p.until = Time.time + duration;
            // Deactivated only after the spawned unit holds a reference to it, so MC_Polymorphed
            // can bring it back.
            target.gameObject.SetActive(false);
            MC_PFx.Pulse(MC_PFx.Ground(pos), 0.2f, 1.5f, new Color(1f, 0.6f, 1f), 0.12f, 0.4f);
            MC_PFx.Note("polymorphed");
            return false;
        }
    }

    public class MC_SizeSwap : MC_HitBase
    {
        public float percent = 30f, duration = 6f;
        protected override bool OnHit(HitData hit, Unit target)
        {
            Unit me = Shooter;
            if (!IsFoe(target)) return false;
            // Clamped to 5–80 percent. 30 shrinks the foe by 0.3 and passes -0.3 to the shooter,
            // if the shooter is alive.
            float a = Mathf.Clamp(percent, 5f, 80f) / 100f;
            MC_StatusRunner.Apply(target.data, MC_StatusRunner.Kind.Shrink, duration, a, hit.point,
                new Color(1f, 0.6f, 0.9f));
            if (me != null && MC_PFx.Alive(me.data))
                MC_StatusRunner.Apply(me.data, MC_StatusRunner.Kind.Shrink, duration, -a, hit.point,
                    new Color(0.6f, 1f, 0.6f));
            MC_PFx.Note("size swap");
            return false;
        }
    }

    public class MC_PushIntoLine : MC_HitBase
    {
        public float radius = 4f, force = 8f;
        protected override bool OnHit(HitData hit, Unit target)
        {
            // The bool result is ignored; true is passed to Within regardless.
            MyTeam(out Team team);
            Vector3 dir = MC_PQ2.Flat(transform.forward);
            foreach (DataHandler d in MC_PQ.Within(hit.point, radius, true, team, false))
            {
                // rel is the unit's flat offset from the hit point. perp removes its part along
                // dir, leaving the sideways distance from the line through the hit point along
                // dir.
                Vector3 rel = Vector3.ProjectOnPlane(d.mainRig.position - hit.point, Vector3.up);
                Vector3 perp = rel - dir * Vector3.Dot(rel, dir);
                // Units within 0.2 of the line (squared 0.04) are left alone. Others are pushed
                // toward the line with min(force, 3 * distance): 1 off gives 3, and 4 off gives
                // min(8, 12) = 8.
                if (perp.sqrMagnitude > 0.04f)
                    MC_UnitOps.Impulse(d, -perp.normalized * Mathf.Min(force, perp.magnitude * 3f));
            }
            return false;
        }
    }

    /// <summary>
    /// Keeps its unit within maxLength of anchor by pushing it back toward the anchor, and draws a
    /// line between them until time runs out or either side dies.
    /// </summary>
    public class MC_Tethered : MonoBehaviour
    {
        public Unit anchor;
        public float maxLength = 6f;
        public float until;
        private DataHandler data;
        private LineRenderer line;

        private void Update()
        {
            if (data == null) { Unit u = GetComponent<Unit>(); data = u != null ? u.data : null; }
            if (!MC_PFx.Alive(data) || anchor == null || !MC_PFx.Alive(anchor.data) || Time.time > until)
            {
                // The line is a separate object, so it is destroyed along with the component.
                if (line != null) Destroy(line.gameObject);
                Destroy(this);
                return;
            }
            if (line == null) line = MC_PFx.NewLine("MC_Tether", new Color(0.8f, 0.8f, 0.6f), 0.05f, 2, false);
            Vector3 a = anchor.data.mainRig.position;
            Vector3 b = data.mainRig.position;
            line.SetPosition(0, a);
            line.SetPosition(1, b);
            float d = (b - a).magnitude;
            // The push grows with the excess length: at 8 with maxLength 6, the push is 2 * 30 =
            // 60 toward the anchor.
            if (d > maxLength) MC_PFx.Push(data, (a - b).normalized * (d - maxLength) * 30f);
        }
    }

    public class MC_TetherHit : MC_HitBase
    {
        public float maxLength = 6f, duration = 5f;
        protected override bool OnHit(HitData hit, Unit target)
        {
            Unit me = Shooter;
            if (!IsFoe(target) || me == null) return false;
            // A second tether replaces the anchor, length and end time on the existing component.
            MC_Tethered t = target.GetComponent<MC_Tethered>() ?? target.gameObject.AddComponent<MC_Tethered>();
            t.anchor = me;
            t.maxLength = maxLength;
            t.until = Time.time + duration;
            MC_PFx.Note("tethered");
            return false;
        }
    }

    public class MC_ExplodeOnHit : MC_HitBase
    {
        public float damage = 60f, radius = 3f, force = 500f, fxScale = 1f;
        public GameObject fx;
        protected override bool OnHit(HitData hit, Unit target)
        {
            bool has = MyTeam(out Team team);
            // Explodes at the hit point whatever was struck, passing the team only together with
            // whether MyTeam found one.
            MC_ExplosionHelper.Explode(hit.point, damage, radius, force, fx, fxScale, null, has, team, Shooter);
            MC_PFx.Note("exploded");
            return false;
        }
    }

    public class MC_ExtraKnockback : MC_HitBase
    {
        public float force = 15f, upward = 0.3f;
        protected override bool OnHit(HitData hit, Unit target)
        {
            if (!IsFoe(target)) return false;
            // Uses the flattened forward, then adds upward and renormalizes, so force stays the
            // total speed. With upward 0.3 and force 15, the launch is 15 tilted about 17 degrees
            // up.
            Vector3 dir = Vector3.ProjectOnPlane(transform.forward, Vector3.up).normalized;
            MC_UnitOps.Impulse(target.data, (dir + Vector3.up * upward).normalized * force);
            MC_PFx.Note("knocked back");
            return false;
        }
    }

    public class MC_Launch : MC_HitBase
    {
        public float force = 14f;
        protected override bool OnHit(HitData hit, Unit target)
        {
            if (!IsFoe(target)) return false;
            MC_UnitOps.Impulse(target.data, Vector3.up * force);
            MC_PFx.Note("launched");
            return false;
        }
    }

    public class MC_Harpoon : MC_HitBase
    {
        public float strength = 20f;
        protected override bool OnHit(HitData hit, Unit target)
        {
            Unit me = Shooter;
            if (!IsFoe(target) || me == null || !MC_PFx.Alive(me.data)) return false;
            Vector3 d = me.data.mainRig.position - target.data.mainRig.position;
            // Pulls the foe toward the shooter with min(strength, 3 * distance) plus 3 upward: at
            // distance 4, speed 12 toward the shooter.
            MC_UnitOps.Impulse(target.data, d.normalized * Mathf.Min(strength, d.magnitude * 3f) + Vector3.up * 3f);
            MC_PFx.Bolt(target.data.mainRig.position, me.data.mainRig.position, new Color(0.8f, 0.8f, 0.8f, 0.8f), 0.03f, 0.3f);
            MC_PFx.Note("harpooned");
            return false;
        }
    }

    public class MC_Grapple : MC_HitBase
    {
        public float strength = 20f;
        protected override bool OnHit(HitData hit, Unit target)
        {
            Unit me = Shooter;
            // Never checks the target, so it works on any hit; it pulls the shooter toward the hit
            // point the same way Harpoon pulls a foe, with 4 upward.
            if (me == null || !MC_PFx.Alive(me.data)) return false;
            Vector3 d = hit.point - me.data.mainRig.position;
            MC_UnitOps.Impulse(me.data, d.normalized * Mathf.Min(strength, d.magnitude * 3f) + Vector3.up * 4f);
            MC_PFx.Bolt(me.data.mainRig.position, hit.point, new Color(0.8f, 0.8f, 0.8f, 0.8f), 0.03f, 0.3f);
            MC_PFx.Note("grappled");
            return false;
        }
    }

    public class MC_SwapPlaces : MC_HitBase
    {
        public float maxDistance = 60f;
        protected override bool OnHit(HitData hit, Unit target)
        {
            Unit me = Shooter;
            if (!IsFoe(target) || me == null || !MC_PFx.Alive(me.data)) return false;
            // Both positions are read before either teleport, so each offset is based on where
            // both units were before the swap.
            Vector3 a = me.data.mainRig.position, b = target.data.mainRig.position;
            if ((a - b).magnitude > maxDistance) return false;
            MC_UnitOps.Teleport(me.data, b - a);
            MC_UnitOps.Teleport(target.data, a - b);
            MC_PFx.Bolt(a, b, new Color(0.7f, 0.5f, 1f, 0.8f), 0.05f, 0.4f);
            MC_PFx.Note("swapped");
            return false;
        }
    }

    public class MC_FreezeHit : MC_HitBase
    {
        public float duration = 2f;
        protected override bool OnHit(HitData hit, Unit target)
        {
            if (IsFoe(target))
            {
                // Duration is floored at 0.2 seconds.
                MC_StatusRunner.Apply(target.data, MC_StatusRunner.Kind.Freeze, Mathf.Max(0.2f, duration), 0f, hit.point,
                    new Color(0.6f, 0.9f, 1f, 0.95f));
                MC_PFx.Note("frozen");
            }
            return false;
        }
    }

    public class MC_FearHit : MC_HitBase
    {
        public float duration = 3f;
        protected override bool OnHit(HitData hit, Unit target)
        {
            if (IsFoe(target))
            {
                MC_StatusRunner.Apply(target.data, MC_StatusRunner.Kind.Fear, Mathf.Max(0.2f, duration), 0f,
                    hit.point - transform.forward * 3f, new Color(0.55f, 0.2f, 0.8f, 0.95f));
                MC_PFx.Note("feared");
            }
            return false;
        }
    }

    public class MC_ShrinkHit : MC_HitBase
    {
        public float shrinkPercent = 40f, duration = 5f;
        protected override bool OnHit(HitData hit, Unit target)
        {
            if (IsFoe(target))
            {
                // Shrink is clamped to 5–90 percent, so 40 passes 0.4.
                MC_StatusRunner.Apply(target.data, MC_StatusRunner.Kind.Shrink, Mathf.Max(0.2f, duration),
                    Mathf.Clamp(shrinkPercent, 5f, 90f) / 100f, hit.point,
                    new Color(1f, 0.6f, 0.9f, 0.9f));
                MC_PFx.Note("shrunk");
            }
            return false;
        }
    }

    public class MC_CharmHit : MC_HitBase
    {
        public float duration = 5f, chance = 100f;
        protected override bool OnHit(HitData hit, Unit target)
        {
            // Random.value is in [0, 1], so chance 100 always succeeds; team is required for the
            // Mind status.
            if (IsFoe(target) && MyTeam(out Team team) && UnityEngine.Random.value * 100f <= chance)
            {
                MC_StatusRunner.Apply(target.data, MC_StatusRunner.Kind.Mind, Mathf.Max(0.5f, duration), 0f,
                    hit.point, new Color(1f, 0.4f, 0.8f, 0.95f), team);
                MC_PFx.Note("charmed");
            }
            return false;
        }
    }

    public class MC_SlowHit : MC_HitBase
    {
        public float slowPercent = 50f, duration = 3f;
        protected override bool OnHit(HitData hit, Unit target)
        {
            if (IsFoe(target))
            {
                // The first value is the fraction kept: 50 percent slow gives 0.5, and anything
                // over 100 gives 0.
                MC_TimedBuff.For(target.data)?.Set("mc_pslow", Mathf.Clamp01(1f - slowPercent / 100f), 0f, 0f, Mathf.Max(0.2f, duration));
                MC_StatusRunner.Mark(target.data, duration, new Color(0.4f, 0.6f, 1f, 0.8f));
                MC_PFx.Note("slowed");
            }
            return false;
        }
    }

    public class MC_WeakenHit : MC_HitBase
    {
        public float attackPercent = 50f, duration = 4f;
        protected override bool OnHit(HitData hit, Unit target)
        {
            if (IsFoe(target))
            {
                // 50 gives -0.5, and loss is capped at 95 percent.
                MC_TimedBuff.For(target.data)?.Set("mc_pweak", 1f, -Mathf.Clamp(attackPercent, 0f, 95f) / 100f, 0f, Mathf.Max(0.2f, duration));
                MC_StatusRunner.Mark(target.data, duration, new Color(0.5f, 0.5f, 0.5f, 0.8f));
                MC_PFx.Note("weakened");
            }
            return false;
        }
    }

    public class MC_ExecuteHit : MC_HitBase
    {
        public float belowPercent = 20f;
        protected override bool OnHit(HitData hit, Unit target)
        {
            if (!IsFoe(target)) return false;
            DataHandler d = target.data;
            // Checks health after the hit's damage. maxHealth is floored at 1 to avoid dividing by
            // zero. At 30 of 200 (15 percent, at or below 20), the unit is killed. The lambda
            // reads transform and Shooter when it runs.
            AfterDamage(() =>
            {
                if (MC_PFx.Alive(d) && d.health / Mathf.Max(1f, d.maxHealth) * 100f <= belowPercent)
                {
                    MC_PFx.Damage(d, d.health + 99999f, transform.forward, Shooter);
                    MC_FloatText.Show(d.mainRig.transform, "EXECUTED", new Color(1f, 0.2f, 0.2f));
                    MC_PFx.Note("executed");
                }
            });
            return false;
        }
    }

    public class MC_PercentDamage : MC_HitBase
    {
        public float percent = 10f;
        public bool ofCurrentHealth;
        protected override bool OnHit(HitData hit, Unit target)
        {
            if (!IsFoe(target)) return false;
            DataHandler d = target.data;
            // Applied at once, not deferred. 10 percent of max health 300 deals 30; with
            // ofCurrentHealth and 120 health, it deals 12.
            MC_PFx.Damage(d, (ofCurrentHealth ? d.health : d.maxHealth) * percent / 100f, transform.forward, Shooter);
            MC_PFx.Note("percent damage");
            return false;
        }
    }
}
