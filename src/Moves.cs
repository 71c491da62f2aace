/*
 * Adds wind-ups, grabs and air moves to AI-controlled units. Install registers OnHit with
 * MC_Hooks.AttackMods, puts a Harmony prefix on WeaponHandler.Attack, and creates a persistent
 * runner whose Update calls Tick every quarter second. A wind-up cancels a melee attack, plays a
 * pose, then a coroutine repeats the attack later with bypass set so the prefix lets it through.
 * Grabs start from a landed hit in OnHit or at range in Tick, and air moves start only in Tick;
 * all of them run as coroutines on the runner. The static grabbing and held sets mark units as
 * busy, and each move coroutine removes its own entries in a finally block.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using HarmonyLib;
using Landfall.TABS;
using UnityEngine;

namespace GarneNo
{
    /// <summary>Wind-ups, grabs and air moves for units. The settings are read from
    /// each unit's blueprint. Grabs only fire during an attack against a target that
    /// is not already grabbing or being held.</summary>
    public static class MC_Moves
    {
        /// <summary>
        /// The index is the stored "move.windup" value: 0 Auto, 1 None, 2 to 4 Light to Heavy, as
        /// decoded by WindLevel.
        /// </summary>
        public static readonly string[] WindNames = { "Auto", "None", "Light", "Medium", "Heavy" };
        /// <summary>
        /// The index is the grab mode used by DoGrab: 1 slam, 2 throw, 3 stretch with a drawn arm,
        /// 4 lift.
        /// </summary>
        public static readonly string[] GrabNames = {"None", "Grab and slam", "Grab and throw",
            "Stretch grab (pull in)", "Force grab (lift and throw)"};
        /// <summary>
        /// Index 2 is the only value that adds the combo after the dash.
        /// </summary>
        public static readonly string[] AirNames = { "None", "Air dash", "Air dash + air combo" };
        /// <summary>
        /// Indexed by wind level 1 to 3; slot 0 is never read because level 0 returns before the
        /// lookup.
        /// </summary>
        static readonly float[] WindSeconds = { 0, 0.12f, 0.25f, 0.45f };

        class Cfg
        {
            public int wind;
            public int grab;
            public float chance;
            public float damage;
            public int air;
        }

        /// <summary>
        /// Keyed by blueprint, so all units that share a blueprint also share one Cfg.
        /// </summary>
        static readonly Dictionary<UnitBlueprint, Cfg> cache = new Dictionary<UnitBlueprint, Cfg>();
        static float cacheAt = -1f;
        static Cfg Of(UnitBlueprint bp)
        {
            if (bp == null) return null;
            // The whole cache is dropped once a second of unscaled time has passed, so edited
            // settings show within about a second even while game time is paused.
            if (Time.unscaledTime - cacheAt > 1f) { cache.Clear(); cacheAt = Time.unscaledTime; }
            if (cache.TryGetValue(bp, out Cfg c)) return c;
            c = new Cfg { wind = MC_UnitPowerStore.I(bp, "move.windup"), grab = MC_UnitPowerStore.I(bp, "move.grab"),
                          chance = MC_UnitPowerStore.F(bp, "move.grabChance"), damage = MC_UnitPowerStore.F(bp, "move.grabDamage"),
                          air = MC_UnitPowerStore.I(bp, "move.air") };
            // A grab damage of zero or less, including an unset value, becomes 60.
            if (c.damage <= 0) c.damage = 60f;
            cache[bp] = c;
            return c;
        }

        static readonly AccessTools.FieldRef<WeaponHandler, DataHandler> HandlerData =
            AccessTools.FieldRefAccess<WeaponHandler, DataHandler>("data");
        /// <summary>
        /// Handlers with a deferred attack; the prefix rejects further Attack calls on them until
        /// Release runs.
        /// </summary>
        static readonly HashSet<WeaponHandler> winding = new HashSet<WeaponHandler>();
        static readonly HashSet<DataHandler> grabbing = new HashSet<DataHandler>();   // mid-grab / mid-air-move
        static readonly HashSet<DataHandler> held = new HashSet<DataHandler>();       // currently being held
        /// <summary>
        /// The earliest Time.time at which each unit may start its next grab or air move.
        /// </summary>
        static readonly Dictionary<DataHandler, float> nextGrab = new Dictionary<DataHandler, float>();
        static readonly Dictionary<DataHandler, float> nextAir = new Dictionary<DataHandler, float>();

        static bool installed;
        static MC_MovesRunner runner;
        /// <summary>
        /// True only during Release's own Attack call, so the prefix does not wind up the same
        /// attack again.
        /// </summary>
        static bool bypass;                   // set while continuing an attack we already started

        public static void Install(Harmony h)
        {
            // Runs only once, so calling it twice does not register OnHit or the patch a second
            // time.
            if (installed) return; installed = true;
            MC_Hooks.AttackMods.Add(OnHit);
            // Touching Runner creates the runner now, so Tick starts even before any grab happens.
            _ = Runner;
            try
            {
                MethodInfo attack = AccessTools.Method(typeof(WeaponHandler), "Attack");
                if (attack != null)
                    h.Patch(attack,
                        prefix: new HarmonyMethod(typeof(MC_Moves), nameof(BeforeAttack)));
            }
            catch (Exception e) { Debug.LogWarning("UC++ : wind-up hook: " + e.Message); }
        }

        internal static MC_MovesRunner Runner
        {
            get
            {
                // Unity's null check is also true for a destroyed component, so a lost runner gets
                // rebuilt.
                if (runner == null)
                {
                    var o = new GameObject("UCPP_Moves"); UnityEngine.Object.DontDestroyOnLoad(o);
                    runner = o.AddComponent<MC_MovesRunner>();
                }
                return runner;
            }
        }

        /// <summary>
        /// Returning true lets the game's Attack run; returning false drops this call. Only melee
        /// attacks by AI units with at least 0.7 muscle control, a target within weapon reach plus
        /// the target's thickness, and no cooldown are delayed.
        /// </summary>
        static bool BeforeAttack(WeaponHandler __instance, Vector3 position, Rigidbody targetRig,
            Vector3 forceDirection, WeaponHandler.ForceWeapon forceWeapon)
        {
            try
            {
                if (bypass || __instance == null) return true;
                if (winding.Contains(__instance)) return false;     // still winding up
                if (!MC_FrameCfg.WindupsOn) return true;
                DataHandler d = HandlerData(__instance);
                if (d == null || d.unit == null || d.input == null || d.input.hasControl
                    || d.muscleControl < 0.7f || grabbing.Contains(d)) return true;
                // The right weapon is preferred, so a ranged right hand skips the wind-up even if
                // the left hand holds a melee weapon.
                Weapon w = __instance.rightWeapon != null ? __instance.rightWeapon : __instance.leftWeapon;
                if (!(w is MeleeWeapon) || w.IsOnCooldown()) return true;
                if (d.targetData == null
                    || d.distanceToTarget > w.maxRange + d.targetData.unit.thickness) return true;
                int lvl = WindLevel(d.unit.unitBlueprint, w);
                if (lvl <= 0) return true;

                // Example: Medium is 0.25 s, and an attack speed of 2 halves it to 0.125 s. The
                // clamp caps the stretch at ×2, so Heavy lasts at most 0.9 s.
                float secs = WindSeconds[lvl] / Mathf.Clamp(__instance.attackSpeedMultiplier, 0.5f, 3f);
                MC_PoseLib.Play(d, lvl == 3 ? MC_PoseLib.Arch.Slam : MC_PoseLib.Arch.Swing, secs);
                winding.Add(__instance);
                _ = Runner.StartCoroutine(Release(__instance, d, secs, position, targetRig, forceDirection, forceWeapon));
                return false;
            }
            catch (Exception e) { MC_PatchGuard.Fail("MC_Moves.BeforeAttack", e); return true; }
        }

        /// <summary>
        /// Any value other than 1 to 4, including 0, uses the auto rule based on the weapon's
        /// internal cooldown.
        /// </summary>
        static int WindLevel(UnitBlueprint bp, Weapon w)
        {
            Cfg c = Of(bp);
            int v = c != null ? c.wind : 0;
            if (v == 1) return 0;                       // None
            if (v >= 2 && v <= 4) return v - 1;         // Light / Medium / Heavy
            // Auto: the slower the weapon, the bigger the tell.
            float cd = w.internalCooldown;
            // Example: a cooldown of 1.0 gives Medium (0.25 s), 2.0 gives Heavy, and 0.5 gives no
            // wind-up.
            return cd >= 1.8f ? 3 : cd >= 0.9f ? 2 : cd >= 0.6f ? 1 : 0;
        }

        /// <summary>
        /// After the wind-up, this also waits for as long as MC_ShotClock.RateOf returns zero or
        /// less for a living unit.
        /// </summary>
        static IEnumerator Release(WeaponHandler wh, DataHandler d, float secs,
            Vector3 position, Rigidbody targetRig, Vector3 forceDirection, WeaponHandler.ForceWeapon forceWeapon)
        {
            yield return new WaitForSeconds(secs);
            while (MC_PFx.Alive(d) && d.unit != null && MC_ShotClock.RateOf(d.unit) <= 0f)
                yield return null;
            // Removed before any early exit, so a dead unit's handler is never left blocked in the
            // winding set.
            winding.Remove(wh);
            if (wh == null || !MC_PFx.Alive(d)) yield break;
            bypass = true;
            // Uses the target rig's current position if the rig still exists, otherwise the
            // original point. Errors are swallowed, and finally always clears bypass.
            try { wh.Attack(targetRig ? targetRig.position : position, targetRig, forceDirection, forceWeapon); }
            catch (Exception) { }
            finally { bypass = false; }
        }

        // --- grab behaviour ---------------------------------------------------

        public static bool Busy(DataHandler d) => d != null && (grabbing.Contains(d) || held.Contains(d));

        /// <summary>
        /// Checks and arms the cooldown in one step, so a true result has already used up the
        /// cooldown.
        /// </summary>
        static bool Ready(Dictionary<DataHandler, float> map, DataHandler d, float cooldown)
        {
            if (map.TryGetValue(d, out float until) && Time.time < until) return false;
            map[d] = Time.time + cooldown;
            return true;
        }

        /// <summary>
        /// Only kind 0 with positive damage counts; chance is a percentage, so 25 means a 25% roll
        /// per hit.
        /// </summary>
        static void OnHit(DataHandler victim, Unit damager, int kind, ref float damage)
        {
            if (kind != 0 || damager == null || victim == null ||
                damager.data == null || damage <= 0) return;   // only actual attacks trigger a grab
            DataHandler g = damager.data;
            if (Busy(g) || Busy(victim) || !MC_PFx.Alive(victim)) return;
            Cfg c = Of(damager.unitBlueprint);
            int mode = c != null ? c.grab : 0;
            float chance = (c != null && mode > 0) ? c.chance : 0f;
            float dmg = c != null ? c.damage : 60f;
            // With no grab set and auto-grabs enabled, the unit gets a throw using the global
            // chance.
            if (mode == 0 && MC_FrameCfg.AutoGrabsOn) { mode = 2; chance = MC_FrameCfg.AutoGrabChance; }
            if (mode <= 0 || (UnityEngine.Random.value * 100f) >= chance) return;
            // The roll comes before Ready, so a failed roll does not start the 5 s cooldown.
            if (!Ready(nextGrab, g, 5f)) return;
            Grab(g, victim, mode, dmg);
        }

        /// <summary>
        /// Both units are marked busy before the coroutine starts, so overlapping triggers in the
        /// same frame cannot grab either of them again.
        /// </summary>
        public static bool Grab(DataHandler g, DataHandler t, int mode, float damage)
        {
            if (!MC_PFx.Alive(g) || !MC_PFx.Alive(t) || Busy(g) || Busy(t) ||
                t.allRigs == null || t.mainRig == null) return false;
            grabbing.Add(g);
            held.Add(t);
            _ = Runner.StartCoroutine(DoGrab(g, t, Mathf.Clamp(mode, 1, 4), damage));
            return true;
        }

        // --- shared pieces ----------------------------------------------------

        static void SetVelocity(DataHandler d, Vector3 v)
        {
            if (d == null || d.allRigs == null || d.allRigs.AllRigs == null) return;
            foreach (Rigidbody r in d.allRigs.AllRigs) if (r) r.velocity = v;
        }

        /// <summary>
        /// Flat direction toward the target, or the body's facing; a near-zero vector falls back to
        /// world forward.
        /// </summary>
        static Vector3 Forward(DataHandler d)
        {
            Vector3 f = d.mainRig != null ? d.mainRig.transform.forward : Vector3.forward;
            if (d.targetData != null && d.targetData.mainRig != null)
                f = d.targetData.mainRig.position - d.mainRig.position;
            f.y = 0f;
            return f.sqrMagnitude > 0.001f ? f.normalized : Vector3.forward;
        }

        static Transform Hand(DataHandler d)
        {
            try { if (d.weaponHandler != null && d.weaponHandler.rightWeapon != null) return d.weaponHandler.rightWeapon.transform; }
            catch (Exception) { }
            // Falls back to the body rig when there is no right weapon or reading it throws.
            return d.mainRig.transform;
        }

        /// <summary>
        /// Runs in order: reach, carry, release, wait for landing, then damage. Leaving early at
        /// any point still removes the arm and clears both busy marks.
        /// </summary>
        static IEnumerator DoGrab(DataHandler g, DataHandler t, int mode, float damage)
        {
            LineRenderer arm = null;
            try
            {
                // Carry offsets scale with the grabber's height, with a floor of 0.6 so small
                // units still lift clear.
                float size = Mathf.Max(0.6f, g.unit.transform.localScale.y);
                MC_StayUpright.For(g, 1.6f);
                MC_PoseLib.Play(g, MC_PoseLib.Arch.Grab, 0.2f);
                if (mode == 3) arm = MakeArm(g);

                // Reach: the arm stretches out towards the victim.
                float t0 = Time.time, reach = (mode == 3) ? 0.3f : 0.2f;
                // The arm's far end moves from the hand to the victim over the reach time, 0.3 s
                // for a stretch and 0.2 s for the others.
                while (Time.time < t0 + reach && MC_PFx.Alive(g) && MC_PFx.Alive(t))
                {
                    if (arm != null)
                    {
                        float f = (Time.time - t0) / reach;
                        Vector3 h = Hand(g).position;
                        arm.SetPosition(0, h);
                        arm.SetPosition(1, Vector3.Lerp(h, t.mainRig.position, f));
                    }
                    yield return null;
                }
                if (!MC_PFx.Alive(g) || !MC_PFx.Alive(t)) yield break;

                MC_Vfx.HitStop(0.04f);

                // Carry: hold the victim wherever this mode wants it.
                Vector3 lift0 = t.mainRig.position;
                // Mode 4 lifts from where the victim was grabbed, up to 3 × size. The other modes
                // hold the victim 1.1 × size in front at a height of 0.4 rising to 1.0 (slam) or
                // 1.6 (throw) × size. Mode 3 eases in and reaches the hold point at about
                // two-thirds of the time.
                float hold = (mode == 3) ? 0.45f : 0.55f;
                t0 = Time.time;
                while (Time.time < t0 + hold && MC_PFx.Alive(g) && MC_PFx.Alive(t))
                {
                    float f = (Time.time - t0) / hold;
                    Vector3 fwd = Forward(g);
                    Vector3 want;
                    if (mode == 4) want = lift0 + Vector3.up * (0.5f + 2.5f * f) * size;
                    else
                    {
                        Vector3 toHip = g.mainRig.position + fwd * 1.1f * size + Vector3.up * (0.4f + ((mode == 2) ? 1.2f : 0.6f) * f) * size;
                        want = (mode == 3) ? Vector3.Lerp(t.mainRig.position, toHip, Mathf.Clamp01(f * 1.5f)) : toHip;
                    }
                    // A proportional pull: velocity is 12 times the remaining offset, updated
                    // every physics step.
                    SetVelocity(t, (want - t.mainRig.position) * 12f);
                    if (arm != null) { arm.SetPosition(0, Hand(g).position); arm.SetPosition(1, t.mainRig.position); }
                    yield return new WaitForFixedUpdate();
                }
                if (arm != null) { UnityEngine.Object.Destroy(arm.gameObject); arm = null; }
                if (!MC_PFx.Alive(g) || !MC_PFx.Alive(t)) yield break;

                // Release.
                MC_PoseLib.Play(g, (mode == 1 || mode == 3) ? MC_PoseLib.Arch.Slam : MC_PoseLib.Arch.Throw_, 0.08f);
                // The victim's velocity is zeroed first, so the slam or throw impulse starts from
                // rest.
                Vector3 releasePos = t.mainRig.position;
                SetVelocity(t, Vector3.zero);
                bool slam = (mode == 1 || mode == 3);
                if (slam) MC_UnitOps.Impulse(t, Forward(g) * 3f + Vector3.down * 24f);
                else
                {
                    // Thrown at the biggest crowd this unit can see.
                    Vector3 aim = Crowd(g, t, releasePos);
                    // Solves for the launch velocity that reaches aim in 0.7 s under
                    // Physics.gravity. Example: on level ground with gravity −9.81, the vertical
                    // part is 0.5 × 9.81 × 0.7 ≈ 3.43.
                    float tau = 0.7f;
                    Vector3 v = (aim - releasePos) / tau;
                    v.y = (aim.y - releasePos.y) / tau + 0.5f * -Physics.gravity.y * tau;
                    MC_UnitOps.Impulse(t, v);
                }
                // The victim is freed once it is released, but the grabber stays busy until the
                // impact is handled.
                held.Remove(t);

                // Wait for it to land (or not).
                t0 = Time.time;
                // Waits up to 1.4 s. Height is checked only after 0.05 s (slam) or 0.3 s (throw),
                // so the release height itself does not count as a landing.
                while (Time.time < t0 + 1.4f && t != null && t.mainRig != null)
                {
                    if (Time.time > t0 + (slam ? 0.05f : 0.3f) &&
                        t.mainRig.position.y - MC_PFx.Ground(t.mainRig.position).y < 1.2f) break;
                    yield return null;
                }
                if (t == null || t.mainRig == null) yield break;
                Vector3 landed = t.mainRig.position;

                // ...actually hurt them, and whoever else is close, with knockback.
                Hurt(t, damage, Vector3.down, g);
                // Others found within 3 m take 60% damage plus a knockback of 7 sideways and 4 up;
                // for example, 60 damage gives them 36.
                foreach (DataHandler o in MC_PQ.Within(landed, 3f, true, g.team))
                {
                    if (o == t || !MC_PFx.Alive(o)) continue;
                    Hurt(o, damage * 0.6f, o.mainRig.position - landed, g);
                    Vector3 kb = o.mainRig.position - landed; kb.y = 0f;
                    MC_UnitOps.Impulse(o, kb.normalized * 7f + Vector3.up * 4f);
                }
                MC_Vfx.Crater(MC_PFx.Ground(landed), slam ? 1.4f : 1.1f);
            }
            finally
            {
                if (arm != null) UnityEngine.Object.Destroy(arm.gameObject);
                grabbing.Remove(g);
                held.Remove(t);
            }
        }

        /// <summary>
        /// Defaults to a ground point 9 m ahead of the thrower. Within 22 m, it picks the unit with
        /// the most others within 3 m; a tie keeps the earlier one.
        /// </summary>
        static Vector3 Crowd(DataHandler g, DataHandler t, Vector3 from)
        {
            // Thrown ahead of the thrower, or towards the densest group it can see.
            Vector3 best = from + Forward(g) * 9f; best.y = MC_PFx.Ground(best).y;
            int bestN = 0;
            foreach (DataHandler o in MC_PQ.Within(from, 22f, true, g.team))
            {
                if (o == t || o.mainRig == null) continue;
                int n = MC_PQ.Within(o.mainRig.position, 3f, true, g.team).Count;
                if (n > bestN) { bestN = n; best = o.mainRig.position; }
            }
            return best;
        }

        static void Hurt(DataHandler d, float damage, Vector3 dir, DataHandler by)
        {
            if (!MC_PFx.Alive(d) || d.healthHandler == null) return;
            // Units already dead or without a health handler are skipped, and errors from
            // TakeDamage are swallowed.
            try { d.healthHandler.TakeDamage(damage, dir.normalized, by != null ? by.unit : null); }
            catch (Exception) { }
        }

        static LineRenderer MakeArm(DataHandler g)
        {
            var o = new GameObject("UCPP_GrabArm");
            var lr = o.AddComponent<LineRenderer>();
            lr.positionCount = 2; lr.startWidth = 0.13f; lr.endWidth = 0.17f;
            lr.material = new Material(Shader.Find("Sprites/Default"));
            Color c = new Color(0.86f, 0.68f, 0.55f);
            lr.startColor = c; lr.endColor = c;
            lr.SetPosition(0, g.mainRig.position); lr.SetPosition(1, g.mainRig.position);
            // Also added to MC_UnitOps.world, besides being destroyed by DoGrab.
            MC_UnitOps.world.Add(o);
            return lr;
        }

        // --- scanning for who does what ---------------------------------------

        internal static void Tick()
        {
            // Called about four times a second, so every per-tick chance below applies once per
            // quarter second.
            bool air = MC_FrameCfg.AirCombosOn;
            foreach (DataHandler d in MC_PFx.Units())
            {
                if (!MC_PFx.Alive(d) || d.unit == null || d.targetData == null || Busy(d)) continue;
                if (d.input == null || d.input.hasControl) continue;      // only AI-controlled units
                DataHandler t = d.targetData;
                if (!MC_PFx.Alive(t) || t.mainRig == null || Busy(t)) continue;
                Cfg c = Of(d.unit.unitBlueprint);
                if (c == null) continue;
                float dist = d.distanceToTarget;

                // Stretch grabs: reach out and pull, from a little further away than a lunge.
                if ((c.grab == 3 || c.grab == 4) && dist > 4f && dist < 15f &&
                    UnityEngine.Random.value * 100f < c.chance * 0.5f && Ready(nextGrab, d, 6f))
                { Grab(d, t, c.grab, c.damage); continue; }

                // Air dash / air combo: only worth it when the target is off the ground.
                int air3 = c.air;
                // With no air setting, a melee right hand gets the full air combo when air combos
                // are enabled globally.
                if (air3 == 0 && air && d.weaponHandler != null && d.weaponHandler.rightWeapon is MeleeWeapon) air3 = 2;
                if (air3 <= 0 || dist >= 12f) continue;
                float height = t.mainRig.position.y - MC_PFx.Ground(t.mainRig.position).y;
                // Only targets more than 1.6 above the ground qualify; Ready comes last, so the 4
                // s cooldown is used only when a move really starts.
                if (height <= 1.6f || !Ready(nextAir, d, 4f)) continue;
                // Only the attacker is marked busy for an air move; the target stays free for
                // other moves.
                grabbing.Add(d);
                _ = Runner.StartCoroutine(AirMove(d, t, air3 == 2, c.damage * 0.3f));
            }
        }

        /// <summary>
        /// hit is 30% of the grab damage: with 60, each of the three combo hits does 18 and the
        /// final slam does 27.
        /// </summary>
        static IEnumerator AirMove(DataHandler d, DataHandler t, bool combo, float hit)
        {
            try
            {
                MC_StayUpright.For(d, 1.5f);
                MC_PoseLib.Play(d, MC_PoseLib.Arch.Lunge, 0.1f);
                // Dash at the target.
                float t0 = Time.time;
                // Dashes at 22 m/s toward a point just above the target for up to 0.45 s, stopping
                // within 1.6.
                while (Time.time < t0 + 0.45f && MC_PFx.Alive(d) && MC_PFx.Alive(t))
                {
                    Vector3 dir = (t.mainRig.position + Vector3.up * 0.3f) - d.mainRig.position;
                    if (dir.magnitude < 1.6f) break;
                    SetVelocity(d, dir.normalized * 22f);
                    yield return new WaitForFixedUpdate();
                }
                if (!combo || !MC_PFx.Alive(d) || !MC_PFx.Alive(t) ||
                    (t.mainRig.position - d.mainRig.position).magnitude > 2.5f) yield break;

                // A little air combo...
                for (int i = 0; i < 3 && MC_PFx.Alive(d) && MC_PFx.Alive(t); i++)
                {
                    // The combo runs only if the dash ended within 2.5 of the target; each hit
                    // pops both units upward and waits 0.14 s.
                    MC_PoseLib.Play(d, MC_PoseLib.Arch.Punch, 0.06f);
                    SetVelocity(d, Vector3.up * 1.5f);
                    SetVelocity(t, Vector3.up * 2f + (t.mainRig.position - d.mainRig.position).normalized * 1.5f);
                    Hurt(t, hit, t.mainRig.position - d.mainRig.position, d);
                    MC_Vfx.HitStop(0.03f);
                    yield return new WaitForSeconds(0.14f);
                }
                // ...and straight back down, hard, into the ground.
                if (MC_PFx.Alive(d) && MC_PFx.Alive(t))
                {
                    MC_PoseLib.Play(d, MC_PoseLib.Arch.Overhead, 0.06f);
                    SetVelocity(t, Vector3.zero);
                    MC_UnitOps.Impulse(t, Vector3.down * 22f);
                    Hurt(t, hit * 1.5f, Vector3.down, d);
                }
            }
            finally { grabbing.Remove(d); }
        }
    }

    /// <summary>
    /// Keeps moves running across scenes; because it is timed by Time.time, it stops ticking while
    /// the game is paused.
    /// </summary>
    public class MC_MovesRunner : MonoBehaviour
    {
        float next;
        void Update()
        {
            // Throttles Tick to once per 0.25 s; exceptions are reported to MC_PatchGuard.
            if (Time.time < next) return; next = Time.time + 0.25f;
            try { MC_Moves.Tick(); }
            catch (Exception e) { MC_PatchGuard.Fail("MC_Moves.Tick", e); }
        }
    }
}
