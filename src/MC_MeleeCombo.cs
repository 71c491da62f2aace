using Landfall.TABS;
using UnityEngine;

namespace GarneNo
{
    /// <summary>
    /// Combo - consecutive swings ramp the gauge: counter advances extra (the weapon gets
    /// "ready" sooner), hits hit harder and knock further.
    /// </summary>
    public class MC_MeleeCombo : MC_MeleeBase
    {
        public int steps = 3;
        public float damagePerStep = 25f;
        public float speedPerStep = 15f;
        public float knockPerStep = 20f;
        public float resetAfter = 2f;

        /// <summary>
        /// The step and the time of the last swing belong to this component instance. Modify reads
        /// the step set by the most recent swing.
        /// </summary>
        int step;
        float last = -99f;

        public override void OnSwing(MC_MeleeRuntime rt)
        {
            int n = Mathf.Clamp(steps, 1, 8);
            // Swings less than resetAfter apart advance the step and wrap after the last one. With
            // 3 steps they go 0, 1, 2, 0. A longer gap, or the first swing (last starts at -99),
            // restarts at 0.
            step = (Time.time - last <= resetAfter) ? (step + 1) % n : 0;
            last = Time.time;
            rt.combo = step;
            if (step > 0 && rt.weapon != null)
                rt.weapon.internalCounter += rt.weapon.internalCooldown * speedPerStep / 100f * step;
            // The text shows on the final step only, just before the step wraps back to 0.
            if (n > 1 && step == n - 1)
                MC_FloatText.Show(rt.Holder.mainRig.transform, "COMBO x" + n, new Color(1f, 0.85f, 0.3f));
        }

        public override void Modify(MC_MeleeHit h)
        {
            // With 25 per step at step 2 this gives x1.5 damage and +0.4 knock; at step 0 it
            // changes nothing.
            h.mult *= 1f + damagePerStep / 100f * step;
            h.knockMul += knockPerStep / 100f * step;
        }
    }

    /// <summary>
    /// Heavy - every Nth swing is a wind-up blow: brighter trail, bigger hit, big knock on
    /// contact. With an FX object set a burst plays at the contact point.
    /// </summary>
    public class MC_MeleeHeavy : MC_MeleeBase
    {
        public int every = 4;
        public float damageMultiplier = 2.5f;
        public float knockback = 2f;
        public GameObject fx;
        public float fxScale = 1.5f;
        public float shake = 0.5f;
        public Vector3 colour = new Vector3(1f, 0.55f, 0.15f);

        public override void OnSwing(MC_MeleeRuntime rt)
        {
            // Triggers when the swing count is a multiple of every; every of 0 or less never
            // triggers.
            if (every > 0 && rt.swings % every == 0)
            {
                rt.heavyNow = true;
                MC_Vfx.Flash(rt.TipWorld, C(colour, 1f), 4f, 4f, 0.25f);
                var t = rt.Kit<MC_MeleeTrailPlus>();
                if (t != null) t.Tint(C(colour, 1f), 0.5f);
            }
        }

        public override void Modify(MC_MeleeHit h)
        {
            if (!h.heavy) return;          // charged swings only - not later hits raked in that pass
            h.mult *= damageMultiplier;
            h.knockMul += knockback;
        }

        public override void OnHit(MC_MeleeHit h)
        {
            if (!h.heavy) return;
            if (fx != null) MC_PFx.SpawnFx(fx, h.point, Quaternion.LookRotation(h.dir), gameObject, fxScale);
            else
            {
                MC_Vfx.Burst(h.point, C(colour, 1f), 20, 7f, 0.15f, 0.5f, 0.8f, 0.1f);
                MC_PFx.Pulse(MC_PFx.Ground(h.point), 0.2f, 2f, C(colour, 1f), 0.1f, 0.35f);
            }
            MC_CamShake.Shake(shake, 0.25f);
            MC_FloatText.Show(h.target.mainRig.transform, "HEAVY!", C(colour, 1f));
        }
    }

    /// <summary>
    /// Cleave - hits also rake every other enemy in a front arc within range.
    /// </summary>
    public class MC_MeleeCleave : MC_MeleeBase
    {
        public float radius = 2.5f;
        public float arc = 140f;
        public float damagePercent = 60f;
        public int maxTargets = 4;
        public Vector3 colour = new Vector3(1f, 1f, 1f);

        public override void OnHit(MC_MeleeHit h)
        {
            // The arc is centred on the flat line from the wielder to the struck target. If the
            // two overlap, dir is zero and Unity's Vector3.Angle returns 0, so every foe in radius
            // passes the arc test.
            Vector3 center = h.rt.HolderPos;
            Vector3 dir = MC_PQ2.Flat(h.target.mainRig.position - center).normalized;
            int count = 0;
            foreach (var d in h.rt.Foes(center, radius))
            {
                // The struck target is skipped here; the others are capped at maxTargets.
                if (d == h.target || count >= maxTargets) continue;
                Vector3 to = MC_PQ2.Flat(d.mainRig.position - center);
                // arc is the full width, so 140 means up to 70 degrees either side.
                if (Vector3.Angle(dir, to) > arc * 0.5f) continue;
                // Each extra foe takes a share of the damage actually dealt: 100 dealt at 60
                // percent gives 60 each.
                h.rt.Hurt(d, h.Dealt * damagePercent / 100f, to.normalized, "Cleave");
                count++;
            }
            MC_MeleeFx.Arc(center + Vector3.up * 1.1f, dir, radius * 0.8f, arc, C(colour, 0.8f), 0.08f, 0.25f);
        }
    }

    /// <summary>
    /// Critical - chance to land a brutal blow (and, with an FX object set, an effect on the
    /// target).
    /// </summary>
    public class MC_MeleeCrit : MC_MeleeBase
    {
        public float chance = 15f;
        public float multiplier = 2.5f;
        public GameObject fx;
        public Vector3 colour = new Vector3(1f, 0.9f, 0.2f);

        public override void Modify(MC_MeleeHit h)
        {
            // The roll happens in Modify, so OnHit only sees h.crit if it gets the same hit object
            // after Modify.
            if (!Roll(chance)) return;
            h.crit = true;
            h.mult *= multiplier;
        }

        public override void OnHit(MC_MeleeHit h)
        {
            if (!h.crit) return;
            // With an FX object the text and the FX are shown; without one, CritLook is used
            // instead.
            if (fx != null)
            {
                MC_FloatText.Show(h.target.mainRig.transform, "CRIT!", C(colour, 1f));
                MC_PFx.SpawnFx(fx, h.point, Quaternion.LookRotation(h.dir), gameObject, 1f);
            }
            else MC_Traits.CritLook(h.target, h.point, h.dir, C(colour, 1f));
            var t = h.rt.Kit<MC_MeleeTrailPlus>();
            if (t != null) t.Tint(C(colour, 1f), 0.35f);
        }
    }

    /// <summary>
    /// Backstab - extra damage when the blow lands behind the target.
    /// </summary>
    public class MC_MeleeBackstab : MC_MeleeBase
    {
        public float angle = 70f;
        public float multiplier = 2f;

        public override void Modify(MC_MeleeHit h)
        {
            Transform fwd = h.target.characterForwardObject;
            if (fwd == null) return;
            Vector3 toAttacker = MC_PQ2.Flat(h.rt.HolderPos - h.target.mainRig.position);
            // angle between the target's facing and the attacker
            if (Vector3.Angle(MC_PQ2.Flat(fwd.forward), toAttacker) >= 180f - angle)
            {
                h.mult *= multiplier;
                MC_FloatText.Show(h.target.mainRig.transform, "BACKSTAB", new Color(0.8f, 0.3f, 1f));
            }
        }
    }

    /// <summary>
    /// Armour Pierce - the blow is marked as piercing.
    /// </summary>
    public class MC_MeleeArmourPierce : MC_MeleeBase
    {
        public float chance = 100f;
        public override void Modify(MC_MeleeHit h)
        {
            if (Roll(chance)) h.pierce = true;
        }
    }

    /// <summary>
    /// Sweet Spot - damage rises the closer to the tip the hit lands (multiplier lerped along
    /// the weapon's pivot-to-tip line).
    /// </summary>
    public class MC_MeleeSweetSpot : MC_MeleeBase
    {
        public float tipMultiplier = 1.5f;
        public float baseMultiplier = 0.7f;

        public override void Modify(MC_MeleeHit h)
        {
            Vector3 a = h.rt.BaseWorld, b = h.rt.TipWorld - a;
            // This projects the hit point onto the pivot-to-tip line, clamped to 0 to 1. A
            // near-zero-length weapon counts as a tip hit.
            float t = b.sqrMagnitude > 0.0001f
                ? Mathf.Clamp01(Vector3.Dot(h.point - a, b) / b.sqrMagnitude) : 1f;
            // With the defaults, a hit halfway along gives Lerp(0.7, 1.5, 0.5) = 1.1, and a hit at
            // the pivot gives 0.7.
            h.mult *= Mathf.Lerp(baseMultiplier, tipMultiplier, t);
            if (t > 0.85f && tipMultiplier > 1.2f)
                MC_FloatText.Show(h.target.mainRig.transform, "SWEET SPOT", new Color(0.4f, 1f, 0.6f));
        }
    }

    /// <summary>
    /// Life Steal - the blow heals its wielder.
    /// </summary>
    public class MC_MeleeLifesteal : MC_MeleeBase
    {
        public float percent = 20f;

        public override void OnHit(MC_MeleeHit h)
        {
            MC_Traits.Lifesteal(h.rt.Holder, h.target, h.Dealt, percent, 0f);
        }
    }

    /// <summary>
    /// Knockback - blows fling the target (mode: 0 away, 1 up, 2 down, 3 back,
    /// 4 sideways).
    /// </summary>
    public class MC_MeleeKnockback : MC_MeleeBase
    {
        public float force = 10f;
        public int mode;

        public override void OnHit(MC_MeleeHit h)
        {
            if (!MC_PFx.Alive(h.target)) return;
            // Flat and normalised, so if the units overlap this is zero and only the vertical
            // parts below remain.
            Vector3 away = MC_PQ2.Flat(h.target.mainRig.position - h.rt.HolderPos).normalized;
            Vector3 push;
            switch (mode)
            {
                case 1: push = Vector3.up * force; break;
                case 2: push = Vector3.down * force * 1.5f; break;
                case 3: push = -away * force + Vector3.up * 2f; break;
                case 4: push = Vector3.Cross(away, Vector3.up) * force + Vector3.up * 2f; break;
                default: push = away * force + Vector3.up * force * 0.3f; break;
            }
            MC_UnitOps.Impulse(h.target, push);
        }
    }

    /// <summary>
    /// Shockwave - hits send a ground pulse through everything near the one struck.
    /// </summary>
    public class MC_MeleeShockwave : MC_MeleeBase
    {
        public float radius = 3f;
        public float damagePercent = 40f;
        public float force = 8f;
        public float chance = 100f;
        public Vector3 colour = new Vector3(0.8f, 0.9f, 1f);

        public override void OnHit(MC_MeleeHit h)
        {
            if (!Roll(chance)) return;
            MC_PFx.Pulse(MC_PFx.Ground(h.point), 0.2f, radius, C(colour, 1f), 0.12f, 0.35f);
            foreach (var d in h.rt.Foes(h.point, radius))
            {
                Vector3 away = MC_PQ2.Flat(d.mainRig.position - h.point).normalized;
                // The struck target is pushed like the rest but not hurt again, since it already
                // took the blow.
                if (d != h.target) h.rt.Hurt(d, h.Dealt * damagePercent / 100f, away, "Shockwave");
                MC_UnitOps.Impulse(d, away * force + Vector3.up * force * 0.4f);
            }
        }
    }

    /// <summary>
    /// Chain - the hit arcs to a second (third...) nearby enemy.
    /// </summary>
    public class MC_MeleeChain : MC_MeleeBase
    {
        public int jumps = 3;
        public float range = 5f;
        public float damagePercent = 50f;
        public float chance = 100f;
        public Vector3 colour = new Vector3(0.5f, 0.8f, 1f);

        public override void OnHit(MC_MeleeHit h)
        {
            if (!Roll(chance) || h.target == null) return;
            MC_MeleeRuntime rt = h.rt;
            // Every unit already struck is excluded from the search, so no unit is chained twice.
            var hit = new System.Collections.Generic.HashSet<DataHandler>();
            hit.Add(h.target);
            Vector3 from = h.point;
            // The damage is fixed from the first blow and does not fall off with each jump.
            float dmg = h.Dealt * damagePercent / 100f;
            // jumps is clamped to 1 to 12. The chain stops early when no further unit is within
            // range of the last link.
            for (int i = 0; i < Mathf.Clamp(jumps, 1, 12); i++)
            {
                DataHandler next = MC_PQ.Nearest(from, range, true, rt.Team, false, hit);
                if (next == null) break;
                hit.Add(next);
                Vector3 to = next.mainRig.position;
                // These locals are new each loop pass, so each delayed call keeps its own ends and
                // target. The damage lands 0.07 s later per jump, outside the hit callback, so the
                // bolt's own path is where it reaches.
                Vector3 a = from;
                float delay = 0.07f * i;
                MC_PQ.Later(delay, () =>
                {
                    MC_Vfx.Lightning(a, to, C(colour, 1f), 0.06f, 0.25f, 8, 0.3f);
                    using (MC_MeleeRuntime.HitFrom(a, to, 1f)) rt.Hurt(next, dmg, (to - a).normalized, "Chain Lightning");
                });
                from = to;
            }
        }
    }

    /// <summary>
    /// Shield Break - hits do much more against targets carrying a shield, and can rip the
    /// shield off.
    /// </summary>
    public class MC_MeleeShieldBreak : MC_MeleeBase
    {
        public float multiplier = 2.5f;
        public float disarmChance = 20f;

        static bool HasShield(DataHandler d)
        {
            // A shield is any Weapon under the unit whose name contains "shield", in any case; the
            // children are searched again on every hit.
            foreach (var w in d.unit.GetComponentsInChildren<Weapon>())
                if (w.name.ToLowerInvariant().Contains("shield")) return true;
            return false;
        }

        public override void Modify(MC_MeleeHit h)
        {
            if (!HasShield(h.target)) return;
            h.mult *= multiplier;
            h.pierce = true;
            MC_FloatText.Show(h.target.mainRig.transform, "SHIELD BREAK", new Color(1f, 0.6f, 0.2f));
        }

        public override void OnHit(MC_MeleeHit h)
        {
            if (!MC_PFx.Alive(h.target) || !Roll(disarmChance)) return;
            // Every held shield found is let go, not just the first.
            foreach (var w in h.target.unit.GetComponentsInChildren<Weapon>())
            {
                if (!w.name.ToLowerInvariant().Contains("shield")) continue;
                Holdable hold = w.GetComponent<Holdable>();
                if (hold != null && hold.held)
                {
                    hold.LetGoOfall();
                    MC_FloatText.Show(h.target.mainRig.transform, "DISARMED", new Color(1f, 0.6f, 0.2f));
                }
            }
        }
    }

    /// <summary>
    /// Soul Link - tag the struck enemy: part of the damage it takes is shared with a nearby
    /// ally for a few seconds.
    /// </summary>
    public class MC_MeleeSoulLink : MC_MeleeBase
    {
        public float sharePercent = 50f;
        public float seconds = 4f;
        public float range = 6f;

        public override void OnHit(MC_MeleeHit h)
        {
            if (!MC_PFx.Alive(h.target)) return;
            DataHandler ally = MC_PQ.Nearest(h.target.mainRig.position, range, true, h.rt.Team, false,
                new System.Collections.Generic.HashSet<DataHandler> { h.target });
            if (ally == null) return;
            // The share is clamped to 0 to 1, so 150 percent acts as full sharing.
            MC_CombatHooks.Link(h.target.unit, ally.unit, Mathf.Clamp01(sharePercent / 100f), seconds);
            MC_PFx.Bolt(h.target.mainRig.position, ally.mainRig.position, new Color(0.6f, 0.3f, 1f, 0.8f), 0.04f, 0.4f);
        }
    }

    /// <summary>
    /// Blood Shield - damage dealt builds an absorb pool on the wielder (soaks hits until it
    /// is used up or runs out).
    /// </summary>
    public class MC_MeleeBloodShield : MC_MeleeBase
    {
        public float percent = 30f;
        public float maxPercentOfHealth = 40f;
        public float lasts = 5f;
        /// <summary>
        /// This is per component instance. Each hit pushes it forward, and when it passes, Tick
        /// clears the whole pool at once.
        /// </summary>
        float until;

        public override void OnHit(MC_MeleeHit h)
        {
            DataHandler holder = h.rt.Holder;
            // With 500 max health and 40 percent, the cap is 200. A 100 damage hit at 30 percent
            // adds 30.
            float cap = holder.maxHealth * maxPercentOfHealth / 100f;
            h.rt.bloodShield = Mathf.Min(cap, h.rt.bloodShield + h.Dealt * percent / 100f);
            until = Time.time + lasts;
            MC_Vfx.Burst(holder.mainRig.position, new Color(0.7f, 0f, 0.1f), 5, 1.5f, 0.15f, 0.5f, -0.2f, 0.4f);
        }

        public override void Tick(MC_MeleeRuntime rt, float dt)
        {
            if (Time.time > until) rt.bloodShield = 0f;
        }

        public override void OnHolderHurt(MC_MeleeRuntime rt, ref float damage, Unit damager, int kind)
        {
            if (rt.bloodShield <= 0f) return;
            // Damage is reduced through ref. A hit of 50 against a pool of 30 lets 20 through and
            // empties the pool.
            float absorbed = Mathf.Min(rt.bloodShield, damage);
            rt.bloodShield -= absorbed;
            damage -= absorbed;
            MC_Vfx.Burst(rt.HolderPos + Vector3.up, new Color(0.8f, 0f, 0.1f), 6, 3f, 0.1f, 0.3f, 0.5f, 0.3f);
        }
    }

    /// <summary>
    /// Reset on Kill - a kill hands the counter back (the weapon is ready again at once).
    /// </summary>
    public class MC_MeleeResetOnKill : MC_MeleeBase
    {
        public override void OnKill(MC_MeleeHit h)
        {
            if (h.rt.weapon != null)
            {
                // Setting the counter one past the cooldown leaves it ready, whatever it held
                // before.
                h.rt.weapon.internalCounter = h.rt.weapon.internalCooldown + 1f;
                MC_Vfx.Flash(h.rt.TipWorld, new Color(1f, 1f, 0.6f), 4f, 4f, 0.2f);
            }
        }
    }

    /// <summary>
    /// Soul Harvest - each kill stacks damage for the wielder (up to a cap).
    /// </summary>
    public class MC_MeleeSoulHarvest : MC_MeleeBase
    {
        public float damagePerKill = 10f;
        public int maxStacks = 10;
        int stacks;

        public override void Modify(MC_MeleeHit h)
        {
            // The bonus uses the stacks from before this hit's kill. With 10 stacks at 10 percent
            // it gives x2.
            h.mult *= 1f + stacks * damagePerKill / 100f;
        }

        public override void OnKill(MC_MeleeHit h)
        {
            // Stacks only grow, up to maxStacks.
            if (stacks >= maxStacks) return;
            stacks++;
            MC_PFx.Bolt(h.point, h.rt.HolderPos + Vector3.up, new Color(0.5f, 0.9f, 1f, 0.8f), 0.05f, 0.4f);
            MC_FloatText.Show(h.rt.Holder.mainRig.transform, "SOUL +" + stacks, new Color(0.5f, 0.9f, 1f));
        }
    }

    // ---------------- more on-hit effects ----------------

    /// <summary>
    /// Shatter - bonus damage against a target that is stunned, rooted or asleep. Reads the
    /// mod's status runners and timed states.
    /// </summary>
    public class MC_MeleeShatter : MC_MeleeBase
    {
        public float multiplier = 3f;

        static bool Disabled(DataHandler d)
        {
            foreach (var s in d.unit.GetComponentsInChildren<MC_StatusRunner>())
                if (s.kind == MC_StatusRunner.Kind.Freeze) return true;
            // The keys must match the names the stun, root and sleep states are stored under in
            // the timed buffs.
            var tb = d.unit.GetComponent<MC_TimedBuff>();
            if (tb != null)
                foreach (var st in tb.ActiveList())
                    if (st.Key == "mc_stun" || st.Key == "mc_root" || st.Key == "mc_sleep")
                        return true;
            return false;
        }

        public override void Modify(MC_MeleeHit h)
        {
            if (!Disabled(h.target)) return;
            h.mult *= multiplier;
            MC_FloatText.Show(h.target.mainRig.transform, "SHATTER", new Color(0.6f, 0.9f, 1f));
            MC_MeleeFx.Play(8, h.point, h.dir, new Color(0.7f, 0.95f, 1f), 1.4f);
        }
    }

    /// <summary>
    /// Flames - hits can set a patch of fire burning under the struck target.
    /// </summary>
    public class MC_MeleeFlames : MC_MeleeBase
    {
        public float chance = 50f;
        public float radius = 1.6f;
        public float seconds = 4f;
        public float dps = 15f;
        public Vector3 colour = new Vector3(1f, 0.45f, 0.1f);

        public override void OnHit(MC_MeleeHit h)
        {
            if (Roll(chance))
                MC_ZoneRunner.Create(MC_PFx.Ground(h.point), radius, seconds, dps, 0f, null, null,
                    h.rt.Team, true, h.rt.Unit, C(colour, 0.6f));
        }
    }

    /// <summary>
    /// Giant Slayer - extra damage the bigger the target is than the wielder (by max health,
    /// capped). Small units hitting big ones are the point.
    /// </summary>
    public class MC_MeleeGiantSlayer : MC_MeleeBase
    {
        public float maxBonusPercent = 100f;

        public override void Modify(MC_MeleeHit h)
        {
            var holder = h.rt.Holder;
            // The wielder's max health is floored at 1 so the division cannot blow up. Only
            // targets with more max health than the wielder qualify.
            float ratio = h.target.maxHealth / Mathf.Max(1f, holder.maxHealth);
            if (ratio <= 1f) return;
            // The bonus reaches its full size at four times the wielder's health. A target of 800
            // against 200 gives ratio 4 and x2 with a 100 percent bonus.
            float f = Mathf.Clamp01((ratio - 1f) / 3f);
            h.mult *= 1f + f * maxBonusPercent / 100f;
        }
    }

    /// <summary>
    /// Toss - landing hits can fling the target through the air.
    /// </summary>
    public class MC_MeleeToss : MC_MeleeBase
    {
        public float chance = 25f;
        public float force = 9f;

        public override void OnHit(MC_MeleeHit h)
        {
            if (!MC_PFx.Alive(h.target) || !Roll(chance)) return;
            // This points from the target toward the wielder, so the throw carries the target
            // toward and up past it.
            Vector3 away = MC_PQ2.Flat(h.rt.HolderPos - h.target.mainRig.position).normalized;
            MC_UnitOps.Impulse(h.target, away * force * 1.4f + Vector3.up * force);
            MC_FloatText.Show(h.target.mainRig.transform, "TOSSED", Color.white);
        }
    }

    /// <summary>
    /// Doom - a chance-based delayed burst: after a few seconds the target takes a big chunk
    /// of the wielder's weapon damage.
    /// </summary>
    public class MC_MeleeDoom : MC_MeleeBase
    {
        public float chance = 30f;
        public float delay = 3f;
        public float damagePercent = 200f;
        public Vector3 colour = new Vector3(0.6f, 0.1f, 0.9f);

        public override void OnHit(MC_MeleeHit h)
        {
            if (!MC_PFx.Alive(h.target) || !Roll(chance)) return;
            DataHandler d = h.target;
            MC_MeleeRuntime rt = h.rt;
            // The damage is taken from the weapon's damage when the hit lands, not from the damage
            // dealt. 30 weapon damage at 200 percent is 60.
            float dmg = rt.WeaponDamage * damagePercent / 100f;
            MC_StatusRunner.Mark(d, delay, C(colour, 0.9f));
            MC_FloatText.Show(d.mainRig.transform, "DOOMED", C(colour, 1f));
            MC_PQ.Later(delay, () =>
            {
                // The target can die during the delay; the burst is skipped then.
                if (MC_PFx.Alive(d))
                {
                    MC_MeleeFx.Play(15, d.mainRig.position, Vector3.up, C(colour, 1f), 1.5f);
                    rt.Hurt(d, dmg, Vector3.up, "Doom");
                }
            });
        }
    }

    /// <summary>
    /// Echo Strike - the same blow lands a second time a moment later on the same target.
    /// </summary>
    public class MC_MeleeEcho : MC_MeleeBase
    {
        public float delay = 0.4f;
        public float damagePercent = 50f;
        public Vector3 colour = new Vector3(0.6f, 0.8f, 1f);

        public override void OnHit(MC_MeleeHit h)
        {
            DataHandler d = h.target;
            MC_MeleeRuntime rt = h.rt;
            // The damage and direction are copied now, so later changes to h do not affect the
            // echo.
            float dmg = h.Dealt * damagePercent / 100f;
            Vector3 dir = h.dir;
            MC_PQ.Later(delay, () =>
            {
                if (!MC_PFx.Alive(d)) return;
                MC_MeleeFx.Play(2, d.mainRig.position, dir, C(colour, 0.7f), 1f);
                rt.Hurt(d, dmg, dir, "Echo Strike");
            });
        }
    }

    /// <summary>
    /// Siphon - hits drain the target's speed and lend it to the wielder, briefly.
    /// </summary>
    public class MC_MeleeSiphon : MC_MeleeBase
    {
        public float percent = 25f;
        public float seconds = 3f;

        public override void OnHit(MC_MeleeHit h)
        {
            // Clamped to 90 percent, so a siphoned target keeps at least a tenth of its speed. 25
            // gives 0.75 to the target and 1.25 to the wielder.
            float p = Mathf.Clamp(percent, 0f, 90f) / 100f;
            MC_TimedBuff.For(h.target)?.Set("mc_siphoned", 1f - p, 0f, 0f, seconds);
            MC_TimedBuff.For(h.rt.Holder)?.Set("mc_siphon", 1f + p, 0f, 0f, seconds);
        }
    }

    // ---------------- stat-ups and AoE finishers ----------------

    /// <summary>
    /// Velocity Strike - damage scales with how fast the wielder is moving when it connects.
    /// </summary>
    public class MC_MeleeVelocity : MC_MeleeBase
    {
        public float fullSpeed = 15f;
        public float maxBonusPercent = 100f;

        public override void Modify(MC_MeleeHit h)
        {
            var r = h.rt.rig;
            if (r == null) return;
            // fullSpeed is floored at 1. Moving at 7.5 against 15 gives half the bonus, and
            // anything faster than fullSpeed gives the full bonus.
            float f = Mathf.Clamp01(r.velocity.magnitude / Mathf.Max(1f, fullSpeed));
            h.mult *= 1f + f * maxBonusPercent / 100f;
        }
    }

    /// <summary>
    /// Earthshatter - a hit can crack the ground where it lands: a bigger burst, everything
    /// nearby is thrown up and struck.
    /// </summary>
    public class MC_MeleeEarthshatter : MC_MeleeBase
    {
        public float chance = 25f;
        public float radius = 2.5f;
        public float damagePercent = 50f;
        public float launch = 7f;

        public override void OnHit(MC_MeleeHit h)
        {
            if (!Roll(chance)) return;
            Vector3 g = MC_PFx.Ground(h.point);
            MC_Vfx.Crater(g, radius * 0.6f);
            MC_Vfx.Burst(g, new Color(0.45f, 0.35f, 0.25f), 24, 7f, 0.25f, 0.9f, 2f, radius * 0.4f);
            MC_CamShake.Shake(0.4f, 0.3f);
            // Unlike Shockwave, the struck target is not skipped, so it can take this damage on
            // top of the blow.
            foreach (var d in h.rt.Foes(g, radius))
            {
                h.rt.Hurt(d, h.Dealt * damagePercent / 100f, Vector3.up, "Earthshatter");
                MC_UnitOps.Impulse(d, Vector3.up * launch);
            }
        }
    }
}
