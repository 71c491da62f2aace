using System;
using System.Collections.Generic;
using UnityEngine;
using HarmonyLib;
using Landfall.TABS;

namespace GarneNo
{
    // Blocking, Guard Break, Parry, Perfect Parry.
    // Rides the game's attack-modifier chain. A steady unit facing its attacker may block a melee
    // hit: only a style-dependent slice of the damage lands, and a poise bar drains with each block.
    // When the bar runs out the guard breaks: the defender stumbles, its weapon is locked for a
    // moment and it cannot block for 3 seconds. Ranged hits (and, at high skill, beams) may be
    // deflected instead. Parries stagger the attacker and lock its weapon briefly.
    public static class MC_Guard
    {
        /// <summary>
        /// The index matches the guard.style override, 0..4; 4 means no guard at all.
        /// </summary>
        public static readonly string[] StyleNames = { "Auto (by weapon)", "Sword (deflect)", "Shield (absorb)", "Fists (crossed arms)", "Never blocks" };

        // Tier 1..5; anything else (unknown or hand-rolled unit) has no melee guard at all.
        static readonly int[] TierSkill = { 0, 25, 40, 55, 70, 85 };

        static readonly Dictionary<DataHandler, float> guardHp = MC_BattleReset.Track(new Dictionary<DataHandler, float>()); // poise bar; 100 = full
        static readonly Dictionary<DataHandler, float> brokenUntil = MC_BattleReset.Track(new Dictionary<DataHandler, float>());
        static readonly Dictionary<DataHandler, float> nextParry = MC_BattleReset.Track(new Dictionary<DataHandler, float>()); // after a parry/deflect fires: no new one for a while
        static readonly Dictionary<DataHandler, float> lastBlock = MC_BattleReset.Track(new Dictionary<DataHandler, float>()); // a block more than 3 s after the last one starts from a full poise bar
        static readonly Dictionary<DataHandler, float> bonus = new Dictionary<DataHandler, float>(); // extra guard skill added through Bonus

        static MC_Pose.Def recoil;  // ParryRecoil  — struck during a guard
        static MC_Pose.Def stumble; // GuardBreakStumble — empty poise bar
        static bool installed;

        public static void Install()
        {
            if (installed) return;
            installed = true;
            // The flag keeps Defend from joining the modifier chain twice.
            MC_Hooks.AttackMods.Add(Defend);
        }

        // Flat guard-skill bonus — stacks.
        public static void Bonus(DataHandler d, float amount) { if (d != null) { float v; bonus.TryGetValue(d, out v); bonus[d] = v + amount; } }

        // Guard skill. Custom Layer override wins; otherwise the tier ladder (unknown tier → no guard at all,
        // hand-rolled units keep the game untouched).
        public static float Skill(UnitBlueprint bp)
        {
            if (bp == null) return 0f;
            // The custom skill is clamped to 0..100 like the tier values.
            if (MC_UnitPowerStore.I(bp, "guard.custom") == 1) return Mathf.Clamp(MC_UnitPowerStore.F(bp, "guard.skill"), 0f, 100f);
            int t = MC_Tiers.Level(bp);
            // Example: tier 3 gives skill 55.
            return (t >= 1 && t <= 5) ? TierSkill[t] : 0f;
        }

        // Guard pose (Custom Layer override wins). Never blocks → no guard at all.
        static MC_Pose.Style StyleOf(DataHandler d, out bool never)
        {
            // A missing unit reads as 0, which is auto by weapon.
            int ov = d.unit != null ? MC_UnitPowerStore.I(d.unit.unitBlueprint, "guard.style") : 0; // 0 auto, 1 sword, 2 shield, 3 fists, 4 none
            never = ov == 4;
            switch (ov)
            {
                case 1: return MC_Pose.Style.Sword;
                case 2: return MC_Pose.Style.Shield;
                case 3: return MC_Pose.Style.Fists;
                default: return MC_Pose.StyleOf(d);
            }
        }

        // Attacker roughly in front (±70°) — anything outside it is untouched by any layer.
        static bool Facing(DataHandler d, Unit attacker)
        {
            if (attacker == null || attacker.data == null || attacker.data.mainRig == null) return false;
            Vector3 toA = MC_UnitOps.Flat(attacker.data.mainRig.position - d.mainRig.position);
            Vector3 fwd = MC_UnitOps.Flat(d.mainRig.transform.forward);
            // An attacker standing on the same flat spot counts as not facing.
            return toA.sqrMagnitude > 0.0001f && Vector3.Angle(fwd, toA) < 70f;
        }

        // Brace state. A guard only comes up when the body has control to spare: mid-swing,
        // down, or still under 0.7 muscle control means the weapon takes the hit.
        static bool Steady(DataHandler d)
        {
            return d.muscleControl >= 0.7f && d.fallTime <= 0f && !MC_Moves.Busy(d);
        }

        // Damage mod; the result is the number the target actually takes. kind is
        // 0 melee, 1 ranged, 2 beam or strength hits.
        static void Defend(DataHandler d, Unit attacker, int kind, ref float damage)
        {
            if (!MC_FrameCfg.GuardReworkOn) return;
            // Self-inflicted hits and non-positive damage pass through untouched.
            if (damage <= 0f || d == null || d.unit == null || attacker == null || attacker.data == d
                || !MC_PFx.Alive(d) || d.mainRig == null || !Steady(d)) return;
            if (!Facing(d, attacker)) return;
            // While the energy-guard pose is up, non-melee hits lose 80%.
            if (kind != 0 && MC_FrameCfg.EnergyGuardsOn && MC_Pose.CurrentName(d) == "AbGuard")
            {
                damage *= 0.2f;
                MC_FxRecipe.Play("BlockChip", Point(d, attacker), Dir(d, attacker), new Color(0.5f, 0.8f, 1f), 1.2f, true);
                MC_BlockEvents.Fire(d, attacker, Point(d, attacker), false);
                return;
            }
            float skill = Skill(d.unit.unitBlueprint);
            // bonuses add on top, capped at 100
            float b;
            // Example: skill 55 with bonus 20 gives 75. A negative bonus can drop the skill to 0,
            // and then there is no guard.
            if (bonus.TryGetValue(d, out b)) skill = Mathf.Clamp(skill + b, 0f, 100f);
            if (skill <= 0f) return;
            // Beams can be deflected only at skill 70 or more, which means tiers 4 and 5 without
            // bonuses.
            if (kind == 0) Melee(d, attacker, skill, ref damage);
            else if (MC_FrameCfg.ParryDeflectOn && (kind == 1 || (kind == 2 && skill >= 70f))) Deflect(d, attacker, skill, kind, ref damage);
        }

        static Vector3 Point(DataHandler d, Unit attacker)
        {
            // The contact point is 35% of the way from defender to attacker, 0.3 up.
            return Vector3.Lerp(d.mainRig.position + Vector3.up * 0.3f, attacker.data.mainRig.position + Vector3.up * 0.3f, 0.35f);
        }
        static Vector3 Dir(DataHandler d, Unit attacker) { return (attacker.data.mainRig.position - d.mainRig.position).normalized; }
        /// <summary>
        /// The chance is in percent: 50 passes about half the time.
        /// </summary>
        static bool Roll(float chance) { return UnityEngine.Random.value * 100f < chance; }

        // Called at the moment a melee strike is about to reach d. Returns a deferred
        // parry (perfect or not) to run against the attacker, or null.
        public static Action<Unit> TeacherTry(DataHandler d, Unit attacker)
        {
            if (!MC_FrameCfg.GuardReworkOn || d == null || d.unit == null || !Steady(d) || !Facing(d, attacker)) return null;
            float skill = Skill(d.unit.unitBlueprint);
            float b;
            if (bonus.TryGetValue(d, out b)) skill = Mathf.Clamp(skill + b, 0f, 100f);
            float cool;
            // Parry chance is skill * 0.6%, so skill 85 gives 51%. The cooldown map is shared with
            // Deflect.
            if (skill <= 0f || (nextParry.TryGetValue(d, out cool) && Time.time < cool) || !Roll(skill * 0.6f)) return null;
            nextParry[d] = Time.time + 0.7f;
            // Perfect chance is skill / 250, so skill 85 makes 34% of parries perfect.
            bool perfect = UnityEngine.Random.value < skill / 250f;
            // d and perfect are fixed now, but the attacker is whoever the caller passes when it
            // runs the action.
            return (a) => Parry(d, a, perfect);
        }

        // Poise-bar guard: the blow is blocked and only a slice of it gets through.
        // Sword deflects, shield absorbs, fists cover.
        static void Melee(DataHandler d, Unit attacker, float skill, ref float damage)
        {
            if (!MC_FrameCfg.BlockingOn) return;
            bool never;
            MC_Pose.Style style = StyleOf(d, out never);
            float broken;
            // With "Never blocks" or within 3 s of a guard break, the hit lands in full.
            if (never || (brokenUntil.TryGetValue(d, out broken) && Time.time < broken)) return;
            // Block chance is capped at 75%: skill 85 gives 68, skill 100 gives 75.
            if (!Roll(Mathf.Min(75f, skill * 0.8f))) return;
            // Residual: how much of the blow still lands. Shield < sword < fists.
            float res = style == MC_Pose.Style.Fists ? 0.45f : (style == MC_Pose.Style.Shield ? 0.15f : 0.3f);
            // Poise bar: drains on every block, full again after 3 s without one; running out is the guard break.
            float hpMax = Mathf.Max(50f, d.maxHealth);
            float hp;
            // The first block, or one more than 3 s after the last, starts from a full bar of 100.
            if (!guardHp.TryGetValue(d, out hp) || (lastBlock.TryGetValue(d, out float prev) && Time.time - prev > 3f)) hp = 100f;
            lastBlock[d] = Time.time;
            // The drain scales by max health, floored at 50. Example: 100 damage, sword res 0.3,
            // maxHealth 500 gives 100 * 0.7 / 500 * 240 + 6 = 39.6. Shield drains at 160 instead
            // of 240. Every block costs at least 6.
            hp -= (damage * (1f - res) / hpMax) * (style == MC_Pose.Style.Shield ? 160f : 240f) + 6f;
            Vector3 at = Point(d, attacker);
            if (hp <= 0f)
            {
                // The bar refills for after the break. The breaking hit returns before the
                // residual, so it lands in full.
                guardHp[d] = 100f;
                brokenUntil[d] = Time.time + 3f;
                Break(d, attacker, at);
                return;
            }
            guardHp[d] = hp;
            damage *= res;                                  // only the residual lands
            MC_FxRecipe.Play("BlockChip", at, Dir(d, attacker), new Color(1f, 0.85f, 0.6f), 1f, true);
            if (MC_FrameCfg.GuardAnimsOn) MC_Pose.Play(d, GuardPose(style), 0.45f, 0.9f);
            MC_BlockEvents.Fire(d, attacker, at, false);
        }

        static string GuardPose(MC_Pose.Style s)
        {
            return s == MC_Pose.Style.Fists ? "GuardFists" : s == MC_Pose.Style.Shield ? "GuardShield" : "GuardSword";
        }

        // Deflect + riposte stagger on a parry. Perfect parries hit harder and longer. The attacker's
        // weapon-slot stagger rides the weapon handler's own logic; the body recoil pose plays on top.
        static void Parry(DataHandler d, Unit attacker, bool perfect)
        {
            if (attacker == null || attacker.data == null || !MC_PFx.Alive(d)) return;
            Vector3 at = Point(d, attacker);
            DataHandler af = attacker.data;
            // Exceptions from the weapon handler are swallowed so the push and recoil still
            // happen.
            try { if (MC_FrameCfg.ParryStaggerOn && af.weaponHandler != null) af.weaponHandler.StopAttacksFor(perfect ? 1.1f : 0.6f); } catch (Exception) { }
            if (MC_FrameCfg.ParryStaggerOn && MC_PFx.Alive(af))
            {
                // The attacker is pushed away from the defender, 4 for a perfect parry and 2.5
                // otherwise.
                MC_UnitOps.Impulse(af, MC_UnitOps.Flat(af.mainRig.position - d.mainRig.position).normalized * (perfect ? 4f : 2.5f));
                if (MC_FrameCfg.GuardAnimsOn) MC_Pose.Play(af, Recoil, perfect ? 0.7f : 0.45f, 0.9f);
            }
            if (MC_FrameCfg.ParryLookFull && perfect) MC_FxRecipe.Play("ParrySparks", at, Dir(d, attacker), new Color(1f, 0.85f, 0.5f), 1.4f, true);
        }

        // Guard crushed (poise bar empty): the defender is pushed back and stumbles, brief weapon lockout.
        static void Break(DataHandler d, Unit attacker, Vector3 at)
        {
            MC_FxRecipe.Play("GuardBreak", at, Dir(d, attacker), new Color(1f, 0.7f, 0.4f), 1f, true);
            try { if (d.weaponHandler != null) d.weaponHandler.StopAttacksFor(1.2f); } catch (Exception) { }
            // The defender is pushed directly away from the attacker.
            MC_UnitOps.Impulse(d, MC_UnitOps.Flat(d.mainRig.position - attacker.data.mainRig.position).normalized * 3f);
            if (MC_FrameCfg.GuardAnimsOn) MC_Pose.Play(d, Stumble, 1f, 1f);
            if (MC_FrameCfg.CombatOn) MC_CombatState.GuardBreak(d, 1.2f); // guard poise shattered
        }

        // Ranged/beam deflect: a deflected ranged hit does nothing, a deflected beam 30%.
        static void Deflect(DataHandler d, Unit attacker, float skill, int kind, ref float damage)
        {
            float cool;
            // Ranged deflect is skill * 0.45% (85 gives 38%), beams skill * 0.35%. The cooldown is
            // shared with parries.
            if ((nextParry.TryGetValue(d, out cool) && Time.time < cool) || !Roll(skill * (kind == 2 ? 0.35f : 0.45f))) return;
            nextParry[d] = Time.time + 0.5f;
            damage = kind == 2 ? damage * 0.3f : 0f;
            // The FX sits 0.6 toward the attacker and 0.4 up from the defender's rig.
            Vector3 at = d.mainRig.position + Vector3.up * 0.4f + Dir(d, attacker) * 0.6f;
            MC_FxRecipe.Play(MC_FrameCfg.ParryLookFull ? "ParrySparks" : "BlockChip", at, Dir(d, attacker), new Color(1f, 0.85f, 0.5f), 0.8f, true);
            if (MC_FrameCfg.GuardAnimsOn) MC_PoseLib.Play(d, MC_PoseLib.Arch.Slash, 0.04f, 0.7f);
            MC_BlockEvents.Fire(d, attacker, at, true);
        }

        // ---------------- guard poses ----------------

        static MC_Pose.Key K(float t) { return new MC_Pose.Key { t = t }; }
        static MC_Pose.Def Recoil { get {
            // Built once on first use and reused for every parry.
            if (recoil == null) recoil = new MC_Pose.Def {
                Name = "ParryRecoil",
                Keys = new[] {
                    K(0f).At(MC_Pose.Limb.HandR, new Vector3(.30f, .40f, -.10f), 1f)
                         .At(MC_Pose.Limb.HandL, new Vector3(-.25f, .20f, .05f), .7f)
                         .At(MC_Pose.Limb.Torso, new Vector3(0f, .02f, -.08f), .7f)
                         .At(MC_Pose.Limb.Head, new Vector3(0f, .03f, -.06f), .6f)
                         .At(MC_Pose.Limb.FootR, new Vector3(0f, 0f, -.15f), .4f),
                    K(1f).At(MC_Pose.Limb.HandR, new Vector3(.28f, .20f, 0f), .4f).At(MC_Pose.Limb.Torso, new Vector3(0f, 0f, -.03f), .3f)
                },
                BlendIn = 0.05f, BlendOut = 0.25f, Stiffness = 260f, Damping = 22f, MaxAccel = 200f };
            return recoil; } }
        static MC_Pose.Def Stumble { get {
            if (stumble == null) stumble = new MC_Pose.Def {
                Name = "GuardBreakStumble",
                Keys = new[] {
                    K(0f).At(MC_Pose.Limb.HandR, new Vector3(.45f, .15f, -.05f), 1f).At(MC_Pose.Limb.HandL, new Vector3(-.45f, .15f, -.05f), 1f)
                         .At(MC_Pose.Limb.Torso, new Vector3(0f, 0f, -.1f), .7f).At(MC_Pose.Limb.Head, new Vector3(0f, .04f, -.08f), .6f),
                    K(.4f).At(MC_Pose.Limb.HandR, new Vector3(.4f, 0f, 0f), .8f).At(MC_Pose.Limb.HandL, new Vector3(-.4f, 0f, 0f), .8f)
                         .At(MC_Pose.Limb.Torso, new Vector3(0f, -.05f, -.06f), .6f).At(MC_Pose.Limb.FootL, new Vector3(0f, 0f, -.18f), .5f).At(MC_Pose.Limb.Head, new Vector3(0f, -.03f, .02f), .4f),
                    K(1f).At(MC_Pose.Limb.HandR, new Vector3(.25f, -.10f, .10f), .3f).At(MC_Pose.Limb.HandL, new Vector3(-.25f, -.10f, .10f), .3f)
                },
                BlendIn = 0.05f, BlendOut = 0.3f, Stiffness = 240f, Damping = 22f, MaxAccel = 200f };
            return stumble; } }
    }
}
