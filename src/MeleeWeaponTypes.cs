/*
 * Defines attachable melee weapon behaviours, each a MC_MeleeBase subclass that overrides some of
 * the hooks OnHit, OnGround, OnSwing, Tick, SpeedBonus, Modify and OnHolderHurt, and acts through
 * the MC_MeleeRuntime handed to it. Several swing hooks fire when rt.swings is a multiple of an
 * every field, and several tick hooks wait on a Time.time stamp plus a target distance band. Most
 * damage is rt.WeaponDamage scaled by a percent field, dealt through rt.Hurt with a label, with
 * knockback through MC_UnitOps.Impulse. State lives in each component's private fields, except
 * parry, which also registers in a static map keyed by holder.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Landfall.TABS;
using UnityEngine;

namespace GarneNo
{
    /// <summary>
    /// Plays the style effect at each hit point and, when onGround is set, at ground contacts.
    /// Heavy or critical hits draw 1.4 times larger and ground contacts 0.6 times, so with size 1 a
    /// crit shows at 1.4 and a ground strike at 0.6.
    /// </summary>
    public class MC_MeleeHitVisual : MC_MeleeBase
    {
        public int style = 0;
        public Vector3 colour = new Vector3(1f, 0.9f, 0.6f);
        public float size = 1f;
        public bool onGround = true;

        public override void OnHit(MC_MeleeHit h)
        {
            MC_MeleeFx.Play(style, h.point, h.dir, C(colour), size * ((h.heavy || h.crit) ? 1.4f : 1f));
        }

        public override void OnGround(MC_MeleeRuntime rt, Vector3 point, Vector3 normal)
        {
            if (onGround) MC_MeleeFx.Play(style, point, normal, C(colour), size * 0.6f);
        }
    }

    /// <summary>
    /// SpeedBonus returns a bonus relative to a baseline of 1: attackRate 1.5 yields 0.5, and
    /// attackRate 1 yields 0.
    /// </summary>
    public class MC_MeleeTiming : MC_MeleeBase
    {
        public float attackRate = 1f;
        public float swingForce = 1f;
        public float recoveryPause = 0f;

        public override float SpeedBonus(MC_MeleeRuntime rt)
        {
            // While the time since rt.lastSwing is still under recoveryPause, the bonus is forced
            // to -1; a recoveryPause of 0 disables this branch. With pause 0.5, a swing 0.3 s ago
            // gives -1, and one 0.6 s ago falls through to attackRate - 1.
            if (recoveryPause > 0f && Time.time - rt.lastSwing < recoveryPause) return -1f;
            return attackRate - 1f;
        }
    }

    /// <summary>
    /// Pushes the holder toward the target on each swing, but only when the target distance lies
    /// within minDistance and maxDistance inclusive. With defaults a target 4 away gives ToTarget*8
    /// plus 1 up, while one at 1 or 7 gives nothing.
    /// </summary>
    public class MC_MeleeLunge : MC_MeleeBase
    {
        public float force = 8f;
        public float minDistance = 1.5f;
        public float maxDistance = 6f;
        public float upward = 1f;

        public override void OnSwing(MC_MeleeRuntime rt)
        {
            float d = rt.TargetDistance;
            if (d < minDistance || d > maxDistance) return;
            MC_UnitOps.Impulse(rt.Holder, rt.ToTarget * force + Vector3.up * upward);
        }
    }

    /// <summary>
    /// On qualifying swings sets the holder's rig spinning about the vertical, draws a near-full
    /// ring and a ground pulse, then hurts and knocks back foes within radius in a callback handed
    /// to MC_PQ.Later with 0.12.
    /// </summary>
    public class MC_MeleeSpin : MC_MeleeBase
    {
        public int every = 5;
        public float radius = 3f;
        public float damagePercent = 80f;
        public float knockback = 6f;
        public Vector3 colour = new Vector3(0.9f, 0.9f, 1f);

        public override void OnSwing(MC_MeleeRuntime rt)
        {
            // An every of zero or less turns the spin off rather than dividing by zero; with every
            // 5 it fires when rt.swings is 5, 10, 15 and so on.
            if (every <= 0 || rt.swings % every != 0) return;
            DataHandler h = rt.Holder;
            h.mainRig.angularVelocity = Vector3.up * 30f;
            Vector3 c = rt.HolderPos + Vector3.up * 0.9f;
            MC_MeleeFx.Arc(c, rt.ToTarget, radius * 0.85f, 359f, C(colour, 0.9f), 0.12f, 0.35f);
            MC_PFx.Pulse(MC_PFx.Ground(c), 0.3f, radius, C(colour), 0.08f, 0.3f);
            // Damage is fixed at swing time: 40 weapon damage at 80 percent gives 32, whatever the
            // weapon does before the callback runs.
            float dmg = rt.WeaponDamage * damagePercent / 100f;
            MC_PQ.Later(0.12f, () =>
            {
                // The callback re-checks rt.Ready and reads rt.HolderPos when it runs, so foes are
                // found around where the holder is then, not where the swing began.
                if (!rt.Ready) return;
                foreach (DataHandler d in rt.Foes(rt.HolderPos, radius))
                {
                    // Each foe's offset from the holder passes through MC_PQ2.Flat before
                    // normalising, and a fixed 2 up is added afterwards so the lift does not
                    // depend on that direction.
                    Vector3 dir = MC_PQ2.Flat(d.mainRig.position - rt.HolderPos).normalized;
                    rt.Hurt(d, dmg, dir, "Spin Attack");
                    MC_UnitOps.Impulse(d, dir * knockback + Vector3.up * 2f);
                }
            });
            MC_FloatText.Show(h.mainRig.transform, "SPIN!", C(colour));
        }
    }

    /// <summary>
    /// Lengthens the weapon's colliders and its maxRange by one clamped factor; Apply is a plain
    /// public method, not a hook override, and the applied flag makes repeat calls do nothing.
    /// </summary>
    public class MC_MeleeReach : MC_MeleeBase
    {
        public float multiplier = 1.4f;

        private bool applied;

        public void Apply(MC_MeleeRuntime rt)
        {
            // A multiplier approximately equal to 1 returns before applied is set, so a later call
            // with a changed multiplier can still scale.
            if (applied || Mathf.Approximately(multiplier, 1f)) return;
            applied = true;
            // Clamped to the range 0.3 to 4: a multiplier of 10 becomes 4 and 0.1 becomes 0.3.
            float m = Mathf.Clamp(multiplier, 0.3f, 4f);
            foreach (Collider col in GetComponentsInChildren<Collider>(true))
            {
                if (col is BoxCollider bx)
                {
                    Vector3 s = bx.size;
                    // Picks the box's longest axis, preferring x then y on ties. Size (0.2, 1.5,
                    // 0.1) selects y; with m 1.4 it grows to 2.1 and a center y of 0.5 moves to
                    // 0.7, stretching the box away from its local origin along that axis only.
                    int axis = (s.x >= s.y && s.x >= s.z) ? 0 : (s.y >= s.z ? 1 : 2);
                    s[axis] *= m;
                    Vector3 cc = bx.center;
                    cc[axis] *= m;
                    bx.size = s;
                    bx.center = cc;
                }
                else if (col is CapsuleCollider cap)
                {
                    // Capsules scale height and the center component along their own direction (0,
                    // 1 or 2, used directly as the vector index); radius is left unchanged.
                    cap.height *= m;
                    Vector3 cc = cap.center;
                    cc[cap.direction] *= m;
                    cap.center = cc;
                }
            }
            // maxRange takes the same factor as the colliders, once per component.
            if (rt.weapon != null) rt.weapon.maxRange *= m;
        }
    }

    /// <summary>
    /// Tick registers this component under its holder and hands each new holder to
    /// MC_TeacherParry.Watch. The static TeacherTry, given a defender, decides whether a parry
    /// happens and returns Landed as the action to run with the damaging unit, or null for no
    /// parry.
    /// </summary>
    public class MC_MeleeParry : MC_MeleeBase
    {
        public float chance = 30f;
        public float cooldown = 1.5f;
        public bool counter = true;
        public float stagger = 6f;

        /// <summary>
        /// Shared by every instance so the static TeacherTry can find a component from a
        /// DataHandler alone; the map is passed through MC_BattleReset.Track when created.
        /// </summary>
        private static readonly Dictionary<DataHandler, MC_MeleeParry> byHolder = MC_BattleReset.Track(new Dictionary<DataHandler, MC_MeleeParry>());
        private float next;
        private MC_MeleeRuntime runtime;
        private DataHandler watched;

        public override void Tick(MC_MeleeRuntime rt, float dt)
        {
            runtime = rt;
            DataHandler h = rt.Holder;
            if (h == null) return;
            // Written on every tick, so when several parry components share a holder the last one
            // ticked is the one found.
            byHolder[h] = this;
            // watched keeps Watch from being called every tick; it is called again only when the
            // holder changes.
            if (h != watched)
            {
                watched = h;
                MC_TeacherParry.Watch(h);
            }
        }

        public static Action<Unit> TeacherTry(DataHandler d, Unit attacker)
        {
            // No parry when nothing is registered, the component has been destroyed, it has not
            // ticked yet, its runtime is not ready, or the runtime now belongs to a holder other
            // than the map key.
            if (!byHolder.TryGetValue(d, out MC_MeleeParry p) || p == null || p.runtime == null
                || !p.runtime.Ready || p.runtime.Holder != d) return null;
            // The cooldown is checked before rolling and set only on success, so failed rolls cost
            // nothing; a parry at time 10 with cooldown 1.5 blocks tries until 11.5.
            if (Time.time < p.next || !MC_MeleeBase.Roll(p.chance)) return null;
            p.next = Time.time + p.cooldown;
            return p.Landed;
        }

        /// <summary>
        /// Uses the runtime saved by the last Tick, and does nothing if it is missing or no longer
        /// ready.
        /// </summary>
        private void Landed(Unit damager)
        {
            MC_MeleeRuntime rt = runtime;
            if (rt == null || !rt.Ready) return;
            MC_Traits.ParryText(rt.Holder, MC_Traits.ParryCol);
            // The stagger pushes a living damager flat away from the parrier, scaled by stagger,
            // plus 1 up; a stagger of 0 or less skips it.
            if (damager != null && damager.data != null && MC_PFx.Alive(damager.data) && stagger > 0f)
                MC_UnitOps.Impulse(damager.data, MC_PQ2.Flat(damager.data.mainRig.position - rt.HolderPos).normalized * stagger + Vector3.up);
            // With counter set, the weapon's internalCounter is set one above its
            // internalCooldown, the same assignment the teleport makes on arrival.
            if (counter && rt.weapon != null) rt.weapon.internalCounter = rt.weapon.internalCooldown + 1f;
        }
    }

    /// <summary>
    /// Taking damage arms a counter for window seconds; the next hit modified while armed is
    /// multiplied by multiplier and uses up the stance.
    /// </summary>
    public class MC_MeleeCounterStance : MC_MeleeBase
    {
        public float multiplier = 2f;
        public float window = 3f;

        private float armedUntil;

        public override void OnHolderHurt(MC_MeleeRuntime rt, ref float damage, Unit damager, int kind)
        {
            // The arming visual shows only if the stance had already lapsed; each further hurt
            // just extends armedUntil, so hurts at 5 and 7 with window 3 keep it armed until 10.
            if (armedUntil < Time.time) MC_Traits.ArmLook(rt.HolderPos + Vector3.up);
            armedUntil = Time.time + window;
        }

        public override void Modify(MC_MeleeHit h)
        {
            if (Time.time <= armedUntil)
            {
                // Zeroing armedUntil means only one hit gets the bonus; with multiplier 2 an
                // h.mult of 1.5 becomes 3.
                armedUntil = 0f;
                h.mult *= multiplier;
                MC_Traits.CounterHit(h.target, "COUNTER");
            }
        }
    }

    /// <summary>
    /// When off cooldown and the target is between minDistance and maxDistance, fires a projectile
    /// template at it or, if no template resolves, flies a copy of the weapon out to the target and
    /// back, hurting foes at the turn.
    /// </summary>
    public class MC_MeleeThrow : MC_MeleeBase
    {
        public float minDistance = 7f;
        public float maxDistance = 25f;
        public float cooldown = 6f;
        public float damagePercent = 150f;
        public float speed = 22f;
        public GameObject projectile;
        public string projectileName = "";

        private float next;
        /// <summary>
        /// Set by FlyCopy for its whole run and checked first in Tick, holding back further throws
        /// during a flight.
        /// </summary>
        private bool flying;

        public override void Tick(MC_MeleeRuntime rt, float dt)
        {
            if (flying || Time.time < next) return;
            float d = rt.TargetDistance;
            if (d < minDistance || d > maxDistance) return;
            // The cooldown is stamped before a path is chosen, so the projectile and the thrown
            // copy both wait the full cooldown.
            next = Time.time + cooldown;
            DataHandler t = rt.Target;
            GameObject tpl = MC_PQ.Template(projectile, projectileName);
            if (tpl != null)
            {
                rt.EnsureTeamHolder();
                Vector3 from = rt.TipWorld;
                // Aims 0.5 above the target's rig as it stands now, with a velocity of length
                // speed from the weapon tip.
                Vector3 at = t.mainRig.position + Vector3.up * 0.5f;
                MC_PQ.Fire(tpl, gameObject, from, (at - from).normalized * speed);
            }
            else rt.Run(FlyCopy(rt, t));
        }

        /// <summary>
        /// Builds one part per enabled MeshRenderer that has a mesh and hides the original so the
        /// weapon looks gone from the hand, moves the copy out and back over equal times, and at
        /// the end re-enables only the renderers it hid.
        /// </summary>
        private IEnumerator FlyCopy(MC_MeleeRuntime rt, DataHandler t)
        {
            flying = true;
            List<Renderer> own = new List<Renderer>();
            GameObject copy = new GameObject("MC_ThrownWeapon");
            copy.transform.position = transform.position;
            foreach (MeshRenderer m in GetComponentsInChildren<MeshRenderer>())
            {
                MeshFilter f = m.GetComponent<MeshFilter>();
                if (f == null || f.sharedMesh == null || !m.enabled) continue;
                GameObject part = new GameObject("part");
                part.transform.SetParent(copy.transform, false);
                part.transform.position = m.transform.position;
                part.transform.rotation = m.transform.rotation;
                // The new root has unit scale and no rotation, so copying lossyScale into
                // localScale keeps each part's world size.
                part.transform.localScale = m.transform.lossyScale;
                part.AddComponent<MeshFilter>().sharedMesh = f.sharedMesh;
                part.AddComponent<MeshRenderer>().sharedMaterials = m.sharedMaterials;
                m.enabled = false;
                own.Add(m);
            }
            MC_Vfx.Trail(copy.transform, new Color(1f, 1f, 1f, 0.6f), 0.2f, 0.25f, 10f);
            Vector3 start = copy.transform.position;
            Vector3 end = t.mainRig.position + Vector3.up * 0.3f;
            // Outbound time is distance over speed, with speed floored at 5 and the result at 0.2:
            // 22 units at speed 22 takes 1 s, and 2 units takes 0.2 rather than about 0.09. The
            // return takes the same time, so the loop runs to twice that.
            float time = Mathf.Max(0.2f, Vector3.Distance(start, end) / Mathf.Max(5f, speed));
            bool struck = false;
            for (float a = 0f; a < time * 2f; a += Time.deltaTime)
            {
                // If the copy is destroyed from elsewhere the loop stops, but the cleanup below
                // still runs.
                if (copy == null) break;
                bool back = a >= time;
                // Damage happens once, on the first frame of the return leg, to foes within 1.6 of
                // end, the target position captured at launch rather than where the target is now.
                if (back && !struck)
                {
                    struck = true;
                    foreach (DataHandler d in rt.Foes(end, 1.6f))
                    {
                        using (MC_MeleeRuntime.HitFrom(end, 2f)) rt.Hurt(d, rt.WeaponDamage * damagePercent / 100f, (end - start).normalized, "Weapon Throw");
                    }
                    MC_MeleeFx.Play(0, end, end - start, Color.white, 1.2f);
                }
                // The return leg aims at the holder's current chest height each frame, or back at
                // start once the runtime is not ready.
                Vector3 home = rt.Ready ? rt.HolderPos + Vector3.up * 0.8f : start;
                // p runs 0 to 1 on each leg, and the sine adds an arc peaking 1.2 up at p 0.5 and
                // returning to 0 at both ends.
                float p = back ? (a - time) / time : a / time;
                Vector3 at = back ? Vector3.Lerp(end, home, p) : Vector3.Lerp(start, end, p);
                at += Vector3.up * Mathf.Sin(p * Mathf.PI) * 1.2f;
                copy.transform.position = at;
                copy.transform.Rotate(Vector3.up, 900f * Time.deltaTime, Space.World);
                yield return null;
            }
            if (copy != null) Destroy(copy);
            // The null check skips renderers destroyed during the flight; flying is cleared last
            // so the next throw can start.
            foreach (Renderer r in own) if (r != null) r.enabled = true;
            flying = false;
        }
    }

    /// <summary>
    /// On qualifying swings launches a wave from in front of the holder toward the target: a
    /// template projectile if one resolves, otherwise a new MC_SlashWave given this runtime and
    /// damage.
    /// </summary>
    public class MC_MeleeSlash : MC_MeleeBase
    {
        public int every = 1;
        public GameObject projectile;
        public string projectileName = "";
        public float speed = 30f;
        public float range = 12f;
        public float damagePercent = 60f;
        public float width = 2f;
        public Vector3 colour = new Vector3(0.7f, 0.9f, 1f);
        public bool onlyAtFullHealth = false;

        public override void OnSwing(MC_MeleeRuntime rt)
        {
            if (every <= 0 || rt.swings % every != 0) return;
            // With onlyAtFullHealth, health must be at least 99 percent of max: 99 of 100 passes,
            // 98.9 does not.
            if (onlyAtFullHealth && rt.Holder.health < rt.Holder.maxHealth * 0.99f) return;
            Vector3 dir = rt.ToTarget;
            // The start point is 0.9 up and 0.8 along the target direction from the holder.
            Vector3 from = rt.HolderPos + Vector3.up * 0.9f + dir * 0.8f;
            GameObject tpl = MC_PQ.Template(projectile, projectileName);
            if (tpl != null)
            {
                rt.EnsureTeamHolder();
                MC_PQ.Fire(tpl, gameObject, from, dir * speed);
                return;
            }
            // The initializer sets the position before AddComponent, and the wave's fields are
            // filled right after it.
            MC_SlashWave w = new GameObject("MC_SlashWave") { transform = { position = from } }.AddComponent<MC_SlashWave>();
            w.rt = rt;
            w.dir = dir;
            w.speed = speed;
            w.range = range;
            w.width = width;
            // Damage is fixed at swing time from the weapon's current damage.
            w.damage = rt.WeaponDamage * damagePercent / 100f;
            w.colour = C(colour);
        }
    }

    /// <summary>
    /// With a chance from Roll, schedules one extra Attack on the current target delay seconds
    /// after a swing.
    /// </summary>
    public class MC_MeleeDoubleStrike : MC_MeleeBase
    {
        public float chance = 100f;
        public float delay = 0.3f;

        public override void OnSwing(MC_MeleeRuntime rt)
        {
            // rt.inDouble is true only during the extra Attack, so a swing raised by that Attack
            // cannot schedule yet another; the finally clears it even if Attack throws.
            if (rt.inDouble || rt.mw == null || !Roll(chance)) return;
            MeleeWeapon mw = rt.mw;
            MC_PQ.Later(delay, () =>
            {
                // The target is read when the callback runs, and the extra attack is dropped if
                // there is none or the runtime or weapon is gone.
                DataHandler t = rt.Target;
                if (!rt.Ready || t == null || mw == null) return;
                rt.inDouble = true;
                try { mw.Attack(t.mainRig.position, t.mainRig, Vector3.zero, false); }
                finally { rt.inDouble = false; }
            });
        }
    }

    public class MC_MeleeDash : MC_MeleeBase
    {
        public float minDistance = 3f;
        public float maxDistance = 10f;
        public float force = 18f;
        public float damagePercent = 60f;
        public float cooldown = 5f;
        public Vector3 colour = new Vector3(0.8f, 0.9f, 1f);

        private float next;

        /// <summary>
        /// When off cooldown and the target is within the distance band, launches the holder toward
        /// it with a trail and starts Through.
        /// </summary>
        public override void Tick(MC_MeleeRuntime rt, float dt)
        {
            float d = rt.TargetDistance;
            if (Time.time < next || d < minDistance || d > maxDistance) return;
            next = Time.time + cooldown;
            Vector3 dir = rt.ToTarget;
            MC_UnitOps.Impulse(rt.Holder, dir * force + Vector3.up * 1.5f);
            MC_Vfx.Trail(rt.Holder.mainRig.transform, C(colour, 0.7f), 0.5f, 0.3f, 0.6f);
            rt.Run(Through(rt, dir));
        }

        private IEnumerator Through(MC_MeleeRuntime rt, Vector3 dir)
        {
            HashSet<DataHandler> done = new HashSet<DataHandler>();
            float dmg = rt.WeaponDamage * damagePercent / 100f;
            // Checks about every 0.05 s while t is under 0.45, about nine checks, stopping early
            // once the runtime is not ready. done keeps each foe to one hit per dash; 40 weapon
            // damage at 60 percent gives 24.
            for (float t = 0f; t < 0.45f && rt.Ready; t += 0.05f)
            {
                foreach (DataHandler d in rt.Foes(rt.HolderPos, 1.4f))
                {
                    if (!done.Add(d)) continue;
                    rt.Hurt(d, dmg, dir, "Dash Through");
                    MC_MeleeFx.Play(2, d.mainRig.position, dir, C(colour), 1f);
                }
                yield return new WaitForSeconds(0.05f);
            }
        }
    }

    /// <summary>
    /// Leaps at targets in range and, in a callback handed to MC_PQ.Later with 0.8, slams the
    /// ground, hurting and throwing foes within radius.
    /// </summary>
    public class MC_MeleeLeap : MC_MeleeBase
    {
        public float minDistance = 4f;
        public float maxDistance = 12f;
        public float cooldown = 8f;
        public float height = 7f;
        public float radius = 3f;
        public float damagePercent = 100f;

        private float next;

        public override void Tick(MC_MeleeRuntime rt, float dt)
        {
            float d = rt.TargetDistance;
            if (Time.time < next || d < minDistance || d > maxDistance) return;
            next = Time.time + cooldown;
            // The forward push scales with distance over 0.8, the same figure later passed to
            // MC_PQ.Later: a target 8 away gives ToTarget*10 plus height up.
            MC_UnitOps.Impulse(rt.Holder, rt.ToTarget * (d / 0.8f) + Vector3.up * height);
            float dmg = rt.WeaponDamage * damagePercent / 100f;
            MC_PQ.Later(0.8f, () =>
            {
                if (!rt.Ready) return;
                // The slam point is the ground under wherever the holder is when the callback
                // runs, not the target.
                Vector3 at = MC_PFx.Ground(rt.HolderPos);
                MC_Vfx.Crater(at, radius * 0.5f);
                MC_PFx.Pulse(at, 0.3f, radius, new Color(1f, 0.8f, 0.5f), 0.12f, 0.4f);
                MC_CamShake.Shake(0.5f, 0.3f);
                foreach (DataHandler d in rt.Foes(at, radius))
                {
                    Vector3 dir = MC_PQ2.Flat(d.mainRig.position - at).normalized;
                    rt.Hurt(d, dmg, dir, "Leap Slam");
                    MC_UnitOps.Impulse(d, dir * 6f + Vector3.up * 4f);
                }
            });
        }
    }

    /// <summary>
    /// On hits when rt.swings is a multiple of every, launches a living target straight up and,
    /// with hopWithIt, the holder at 60 percent of that force, 12 and 7.2 with defaults.
    /// </summary>
    public class MC_MeleeUppercut : MC_MeleeBase
    {
        public int every = 3;
        public float force = 12f;
        public bool hopWithIt = true;

        public override void OnHit(MC_MeleeHit h)
        {
            // The gate reads the swing count at hit time, so every hit landed while it is a
            // multiple of every qualifies, not only the first.
            if (every <= 0 || h.rt.swings % every != 0 || !MC_PFx.Alive(h.target)) return;
            MC_UnitOps.Impulse(h.target, Vector3.up * force);
            if (hopWithIt) MC_UnitOps.Impulse(h.rt.Holder, Vector3.up * force * 0.6f);
            MC_MeleeFx.Play(4, h.point, Vector3.up, new Color(1f, 0.9f, 0.6f), 1f);
        }
    }

    /// <summary>
    /// On qualifying swings raises a line of spikes along the target direction, each spacing
    /// further out, handed to MC_PQ.Later 0.05 s apart.
    /// </summary>
    public class MC_MeleeSpikes : MC_MeleeBase
    {
        public int every = 3;
        public int count = 6;
        public float spacing = 1.2f;
        public float damagePercent = 50f;
        public float launch = 8f;
        public Vector3 colour = new Vector3(0.55f, 0.45f, 0.35f);

        public override void OnSwing(MC_MeleeRuntime rt)
        {
            if (every <= 0 || rt.swings % every != 0) return;
            Vector3 dir = rt.ToTarget;
            Vector3 from = rt.HolderPos;
            float dmg = rt.WeaponDamage * damagePercent / 100f;
            HashSet<DataHandler> done = new HashSet<DataHandler>();
            // count is clamped to 1 through 20, so 0 still makes one spike; i starts at 1, so the
            // first spike stands one spacing from the holder.
            for (int i = 1; i <= Mathf.Clamp(count, 1, 20); i++)
            {
                // Positions, direction and origin are fixed at swing time, so the line does not
                // follow the holder or the target.
                Vector3 at = MC_PFx.Ground(from + dir * spacing * i);
                MC_PQ.Later(0.05f * i, () =>
                {
                    GameObject sp = MC_PQ2.Prim(PrimitiveType.Cylinder, C(colour), false);
                    sp.transform.position = at + Vector3.up * 0.5f;
                    sp.transform.localScale = new Vector3(0.35f, 0.6f, 0.35f);
                    sp.transform.rotation = Quaternion.Euler(UnityEngine.Random.Range(-12f, 12f), 0f, UnityEngine.Random.Range(-12f, 12f));
                    Destroy(sp, 0.7f);
                    MC_Vfx.Burst(at, C(colour), 6, 3f, 0.15f, 0.5f, 2f, 0.3f);
                    // The spike and burst still show when the runtime is not ready; only the
                    // damage is skipped.
                    if (!rt.Ready) return;
                    foreach (DataHandler d in rt.Foes(at, 1f))
                    {
                        // done is shared by all spikes of one swing, so a foe near two spikes
                        // (spacing 1.2 against a 1 radius) is hurt and launched once.
                        if (!done.Add(d)) continue;
                        using (MC_MeleeRuntime.HitFrom(at, 1.5f)) rt.Hurt(d, dmg, Vector3.up, "Ground Spikes");
                        MC_UnitOps.Impulse(d, Vector3.up * launch);
                    }
                });
            }
        }
    }

    public class MC_MeleeRetreat : MC_MeleeBase
    {
        public float chance = 100f;
        public float force = 7f;

        /// <summary>
        /// After a hit, if Roll passes and the runtime is ready, pushes the holder flat away from
        /// the target, scaled by force, plus 1.5 up.
        /// </summary>
        public override void OnHit(MC_MeleeHit h)
        {
            if (!Roll(chance) || !h.rt.Ready) return;
            Vector3 dir = MC_PQ2.Flat(h.rt.HolderPos - h.target.mainRig.position).normalized;
            MC_UnitOps.Impulse(h.rt.Holder, dir * force + Vector3.up * 1.5f);
        }
    }

    /// <summary>
    /// Missing health scales both the speed bonus and the damage multiplier in a straight line.
    /// </summary>
    public class MC_MeleeBerserk : MC_MeleeBase
    {
        public float maxSpeedPercent = 100f;
        public float maxDamagePercent = 50f;

        private static float Missing(MC_MeleeRuntime rt)
        {
            DataHandler h = rt.Holder;
            // Max health is floored at 1 to avoid dividing by zero, and the result is clamped to 0
            // through 1. At 25 of 100 health it gives 0.75, so defaults yield speed bonus 0.75 and
            // damage multiplier 1.375.
            return Mathf.Clamp01(1f - h.health / Mathf.Max(1f, h.maxHealth));
        }

        public override float SpeedBonus(MC_MeleeRuntime rt) { return Missing(rt) * maxSpeedPercent / 100f; }

        public override void Modify(MC_MeleeHit h) { h.mult *= 1f + Missing(h.rt) * maxDamagePercent / 100f; }
    }

    /// <summary>
    /// Builds stacks on hits for a speed bonus and drops them all when no hit has landed for
    /// decayAfter seconds.
    /// </summary>
    public class MC_MeleeMomentum : MC_MeleeBase
    {
        public float speedPerHit = 10f;
        public int maxStacks = 8;
        public float decayAfter = 2f;

        private int stacks;

        public override void OnHit(MC_MeleeHit h)
        {
            // Capped at maxStacks, so with 8 stacks at 10 each the bonus peaks at 0.8.
            stacks = Mathf.Min(maxStacks, stacks + 1);
        }

        public override void Tick(MC_MeleeRuntime rt, float dt)
        {
            // Decay clears every stack at once rather than one at a time.
            if (stacks > 0 && Time.time - rt.lastHit > decayAfter) stacks = 0;
        }

        public override float SpeedBonus(MC_MeleeRuntime rt) { return stacks * speedPerHit / 100f; }

        public int Stacks { get { return stacks; } }
    }

    /// <summary>
    /// Moves the holder next to targets in the distance band and resets the weapon's counter so it
    /// can strike on arrival.
    /// </summary>
    public class MC_MeleeTeleport : MC_MeleeBase
    {
        public float minDistance = 6f;
        public float maxDistance = 20f;
        public float cooldown = 6f;
        public Vector3 colour = new Vector3(0.6f, 0.3f, 1f);

        private float next;

        public override void Tick(MC_MeleeRuntime rt, float dt)
        {
            float d = rt.TargetDistance;
            if (Time.time < next || d < minDistance || d > maxDistance) return;
            next = Time.time + cooldown;
            DataHandler t = rt.Target;
            Transform facing = t.characterForwardObject;
            // Uses the target's characterForwardObject forward when present, landing 1.5 behind
            // it; otherwise it falls back to ToTarget, which puts the point 1.5 short of the
            // target on the holder's side.
            Vector3 point = t.mainRig.position - MC_PQ2.Flat(facing != null ? facing.forward : rt.ToTarget).normalized * 1.5f;
            Vector3 from = rt.HolderPos;
            MC_MeleeFx.Play(15, from, Vector3.up, C(colour), 1f);
            // Shift is given the offset from the current position, not the destination itself.
            MC_MeleeRuntime.Shift(rt.Holder, MC_PQ2.Flat(point - from));
            MC_MeleeFx.Play(15, point, Vector3.up, C(colour), 1f);
            if (rt.weapon != null) rt.weapon.internalCounter = rt.weapon.internalCooldown + 1f;
        }
    }

    /// <summary>
    /// Tick has two phases: while Time.time is before until it rams, hurting and throwing each foe
    /// within 1.4 once per charge; otherwise it starts a charge when off cooldown and the target is
    /// between minDistance and 60 away.
    /// </summary>
    public class MC_MeleeCharge : MC_MeleeBase
    {
        public float minDistance = 6f;
        public float speedMultiplier = 2.2f;
        public float seconds = 2f;
        public float cooldown = 8f;
        public float damagePercent = 30f;
        public float knock = 9f;

        private readonly HashSet<DataHandler> rammed = new HashSet<DataHandler>();
        private float next;
        private float until;

        public override void Tick(MC_MeleeRuntime rt, float dt)
        {
            if (Time.time < until)
            {
                foreach (DataHandler d in rt.Foes(rt.HolderPos, 1.4f))
                {
                    if (!rammed.Add(d)) continue;
                    Vector3 dir = MC_PQ2.Flat(d.mainRig.position - rt.HolderPos).normalized;
                    rt.Hurt(d, rt.WeaponDamage * damagePercent / 100f, dir, "Charge");
                    MC_UnitOps.Impulse(d, dir * knock + Vector3.up * 3f);
                }
                // Returning here stops a new charge from starting while one is running.
                return;
            }
            if (Time.time < next || rt.TargetDistance < minDistance || rt.TargetDistance > 60f) return;
            next = Time.time + cooldown;
            // The cooldown runs from the charge's start, so with defaults the 8 s include the 2 s
            // charge.
            until = Time.time + seconds;
            rammed.Clear();
            // If MC_TimedBuff.For returns null the buff is skipped, but the ram phase still runs
            // for the full seconds.
            MC_TimedBuff.For(rt.Holder)?.Set("mc_charge", speedMultiplier, 0f, 0.2f, seconds);
            MC_FloatText.Show(rt.Holder.mainRig.transform, "CHARGE!", new Color(1f, 0.6f, 0.3f));
        }
    }

    /// <summary>
    /// Each swing schedules count phantom strikes, clamped to 1 through 10; the values passed to
    /// MC_PQ.Later are 0.1, 0.18, 0.26 for three.
    /// </summary>
    public class MC_MeleePhantom : MC_MeleeBase
    {
        public int count = 3;
        public float radius = 3.5f;
        public float damagePercent = 30f;
        public Vector3 colour = new Vector3(0.6f, 0.85f, 1f);

        public override void OnSwing(MC_MeleeRuntime rt)
        {
            float dmg = rt.WeaponDamage * damagePercent / 100f;
            for (int i = 0; i < Mathf.Clamp(count, 1, 10); i++)
            {
                MC_PQ.Later(0.1f + 0.08f * i, () =>
                {
                    if (!rt.Ready) return;
                    // Each strike looks for the nearest foe on its own when it runs, so several
                    // strikes can land on the same one.
                    DataHandler t = MC_PQ.Nearest(rt.HolderPos, radius, true, rt.Team);
                    Vector3 at = t != null
                        ? t.mainRig.position
                        : rt.HolderPos + UnityEngine.Random.insideUnitSphere * radius * 0.5f + Vector3.up;
                    Vector3 dir = UnityEngine.Random.onUnitSphere;
                    MC_MeleeFx.Play(2, at, dir, C(colour, 0.7f), 0.9f);
                    if (t != null) rt.Hurt(t, dmg, dir, "Phantom Blade");
                });
            }
        }
    }

    public class MC_MeleeGravity : MC_MeleeBase
    {
        public float radius = 5f;
        public float angle = 100f;
        public float strength = 8f;

        /// <summary>
        /// Each swing pulls foes within radius and inside a cone of angle degrees around ToTarget
        /// toward the holder.
        /// </summary>
        public override void OnSwing(MC_MeleeRuntime rt)
        {
            Vector3 at = rt.HolderPos;
            Vector3 dir = rt.ToTarget;
            foreach (DataHandler d in rt.Foes(at, radius))
            {
                Vector3 delta = MC_PQ2.Flat(d.mainRig.position - at);
                // Half the angle is allowed on each side, 50 degrees either way for 100; foes
                // within 1.2 flat distance are left alone.
                if (Vector3.Angle(dir, delta) > angle * 0.5f || delta.magnitude <= 1.2f) continue;
                // The negated offset points back at the holder, scaled by strength, with 1 up
                // added.
                MC_UnitOps.Impulse(d, -delta.normalized * strength + Vector3.up);
                MC_PFx.Bolt(d.mainRig.position, at + Vector3.up, new Color(0.5f, 0.3f, 0.9f, 0.6f), 0.03f, 0.25f);
            }
        }
    }
}
