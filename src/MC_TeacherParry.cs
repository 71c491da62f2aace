/*
 * Gives defenders an automatic parry against melee attackers. Each watched unit carries an
 * MC_TeacherParryUnit, which passes every was-attacked event to Attacked. Attacked checks range,
 * the busy time and control, then asks Sources in order for a landed callback. If one answers, it
 * records an absorb entry and starts Run. Run lunges the defender's weapon along Curve on each
 * physics step and calls Land once, where the enemy swing is stopped and pushed away. Intercept
 * reads the same absorb map, so hits from that attacker are absorbed until the entry expires.
 */
using System.Collections;
using System.Collections.Generic;
using HarmonyLib;
using Landfall.TABS;
using UnityEngine;

namespace GarneNo
{
    /// <summary>
    /// Lunges the defender's own weapon at an attacking enemy weapon along a short curve,
    /// then stops the enemy's swing and pushes its weapon away. Hits from that attacker are
    /// absorbed for a moment after the parry starts. Physics only moves on FixedUpdate, so
    /// the lunge waits on it.
    /// </summary>
    public static class MC_TeacherParry
    {
        /// <summary>
        /// Lunge is an acceleration scaled by the curve value and ragdollControl. Push is a
        /// velocity change in units per second. StopAt is how many seconds into the lunge Land
        /// runs. Reach is the smallest distance an attacker is allowed from.
        /// </summary>
        public const float Lunge = 500f;
        public const float Push = 50f;
        public const float StopAt = 0.15f;
        public const float Reach = 3f;
        /// <summary>
        /// AbsorbFor is longer than the whole lunge, whose last key is at 0.339 s. BusyFor blocks a
        /// new parry on the same host and also sets the spark burst's length.
        /// </summary>
        private const float AbsorbFor = 0.45f;
        private const float BusyFor = 0.35f;

        /// <summary>Strength of the lunge over time, as a share of Lunge.</summary>
        private static readonly Keyframe[] LungeKeys = new Keyframe[]
        {
            new Keyframe(0f, 0f, -0.353f, -0.353f),
            new Keyframe(0.068f, 0.184f, 14.4f, 14.4f),
            new Keyframe(0.109f, 0.822f, 5.977f, 5.977f),
            new Keyframe(0.139f, 0.909f, -1.845f, -1.845f),
            new Keyframe(0.178f, 0.195f, -8.436f, -8.436f),
            new Keyframe(0.339f, 0f, 0f, 0f),
        };

        /// <summary>
        /// Built on first use through Curve.
        /// </summary>
        private static AnimationCurve curve;
        /// <summary>
        /// Holds one entry per defender, so a new parry replaces the last attacker and deadline.
        /// Expired entries are only removed when they are looked up.
        /// </summary>
        private static readonly Dictionary<DataHandler, Absorb> absorb =
            MC_BattleReset.Track(new Dictionary<DataHandler, Absorb>());
        /// <summary>
        /// Filled by Open and read by FromWindow.
        /// </summary>
        private static readonly Dictionary<DataHandler, Window> windows =
            MC_BattleReset.Track(new Dictionary<DataHandler, Window>());
        internal static AnimationCurve Curve => curve ?? (curve = new AnimationCurve(LungeKeys));

        private struct Absorb
        {
            public Unit by;
            public float until;
        }

        private struct Window
        {
            public float until;
            public System.Action<Unit> landed;
        }

        /// <summary>What to call when the parry lands, or null if this source does not answer the attack.</summary>
        public delegate System.Action<Unit> SourceFn(DataHandler defender, Unit attacker);
        /// <summary>
        /// Checked in the order they were added; the first non-null answer wins. With Install, an
        /// open window comes before an ability parry, then melee parry, then guard.
        /// </summary>
        public static readonly List<SourceFn> Sources = new List<SourceFn>();

        private static bool installed;
        /// <summary>
        /// Both counters are only shown on the debug line added in Install.
        /// </summary>
        internal static int started;
        internal static int landedCount;
        private static bool loggedFirst;

        /// <summary>Wire in once.</summary>
        public static void Install()
        {
            // A second call does nothing, so sources and hooks are never added twice.
            if (installed) return;
            installed = true;
            Sources.Add(FromWindow);
            Sources.Add(FromAbilityParry);
            Sources.Add(MC_MeleeParry.TeacherTry);
            Sources.Add(MC_Guard.TeacherTry);
            MC_Hooks.Intercepts.Add(Intercept);
            MC_Hooks.UnitScanned += Scanned;

            MC_Hooks.DebugLines += sb => sb.AppendLine("Teacher parries: " + started + " started, "
                + landedCount + " landed");
        }

        /// <summary>Give a defender the watcher.</summary>
        public static void Watch(DataHandler d)
        {
            // The component check keeps one watcher per unit, even on units where the watcher
            // turned itself off.
            if (d == null || d.unit == null || d.unit.GetComponent<MC_TeacherParryUnit>() != null) return;
            d.unit.gameObject.AddComponent<MC_TeacherParryUnit>().data = d;
        }

        /// <summary>
        /// Answer an attack during the next seconds with a teacher parry, and call landed if
        /// the parry lands.
        /// </summary>
        public static void Open(DataHandler d, float seconds, System.Action<Unit> landed = null)
        {
            // A later Open replaces the earlier window. For example, Open at time 10 with 2
            // seconds answers attacks until time 12.
            if (d == null || d.unit == null || seconds <= 0f) return;
            windows[d] = new Window { until = Time.time + seconds, landed = landed };
            Watch(d);
        }

        /// <summary>
        /// An expired window is removed here, on the first lookup after it runs out.
        /// </summary>
        private static System.Action<Unit> FromWindow(DataHandler d, Unit attacker)
        {
            Window w;
            if (!windows.TryGetValue(d, out w)) return null;
            if (Time.time > w.until) { windows.Remove(d); return null; }
            // A window opened without a callback still answers, because Nothing is returned
            // instead of null.
            return w.landed ?? Nothing;
        }

        private static System.Action<Unit> FromAbilityParry(DataHandler d, Unit attacker)
        {
            var p = d.unit.GetComponent<MC_Parry>();
            // The cast gives both branches of the conditional the same delegate type.
            return p != null && Time.time <= p.until ? (System.Action<Unit>)p.Countered : null;
        }

        private static void Nothing(Unit a) { }

        private static void Scanned(Unit u)
        {
            if (!MC_FrameCfg.GuardReworkOn || u == null || u.data == null
                || u.GetComponent<MC_TeacherParryUnit>() != null) return;
            // Only units with a guard skill above zero are watched when the guard rework is on.
            if (MC_Guard.Skill(u.unitBlueprint) <= 0f) return;
            Watch(u.data);
        }

        private static bool Intercept(DataHandler victim, ref float damage, Unit damager, int kind)
        {
            // Only normal hits from the attacker being parried are absorbed.
            Absorb a;
            // The entry stays while the damager differs; other attackers' hits return false.
            if (kind != 0 || damager == null || victim == null
                || !absorb.TryGetValue(victim, out a)) return false;
            if (Time.time > a.until) { absorb.Remove(victim); return false; }
            return a.by == damager;
        }

        /// <summary>Called when the unit is attacked. One parry at a time per defender; the first source that answers decides.</summary>
        internal static void Attacked(MC_TeacherParryUnit host, DataHandler d,
                                      Rigidbody enemyWeapon, Rigidbody enemyTorso)
        {
            // Runs in battle, or outside it while MC_MeleeRange is active.
            if (!MC_Battle.InBattleNow() && !MC_MeleeRange.Active) return;
            if (!MC_PFx.Alive(d) || d.mainRig == null || enemyWeapon == null || Time.time < host.busyUntil)
            {
                return;
            }
            // A defender already running a routine is not switched to another one.
            if (d.input != null && d.input.hasControl) return;

            var mw = enemyWeapon.GetComponent<MeleeWeapon>();
            if (mw == null) return;
            // The attacker comes from the weapon's owner data first, else from the root of the
            // enemy torso.
            Unit attacker = mw.connectedData != null
                ? mw.connectedData.unit : null;
            if (attacker == null && enemyTorso != null)
            {
                attacker = enemyTorso.transform.root.GetComponent<Unit>();
            }
            if (attacker == null || attacker == d.unit || attacker.data == null
                || attacker.data.mainRig == null || attacker.Team == d.unit.Team)
            {
                return;
            }

            // Only an attacker that can actually reach counts.
            float reach = Mathf.Max(Reach, mw.maxRange + 1f);
            Vector3 toHim = attacker.data.mainRig.position - d.mainRig.position;
            if (toHim.sqrMagnitude > reach * reach) return;

            System.Action<Unit> landed = null;
            foreach (var source in Sources)
            {
                // A throwing source counts as no answer, and the next source is still asked.
                try { landed = source(d, attacker); }
                catch (System.Exception e) { MC_PatchGuard.Fail("MC_TeacherParry.Source", e); landed = null; }
                if (landed != null) break;
            }
            if (landed == null) return;

            // Busy time and absorb are set only once a source has answered.
            host.busyUntil = Time.time + BusyFor;
            absorb[d] = new Absorb { by = attacker, until = Time.time + AbsorbFor };
            // Since entries leave only on lookup, the map is emptied whole once it passes 400.
            if (absorb.Count > 400) absorb.Clear();
            started++;
            if (!loggedFirst)
            {
                loggedFirst = true;
                Debug.Log("UC++ : Teacher parry started (" + d.unit.name + " vs " + attacker.name
                    + "); counts on the F11 debug state page");
            }
            // The coroutine lives on the host's GameObject, so it ends with that object.
            host.StartCoroutine(Run(d, attacker, enemyWeapon, mw, landed));
        }

        /// <summary>
        /// Prefers the right-hand weapon. Without any weapon rigidbody, Run adds no lunge force but
        /// still lands.
        /// </summary>
        private static Rigidbody OwnWeapon(DataHandler d)
        {
            var wh = d.weaponHandler;
            if (wh == null) return null;
            if (wh.rightWeapon != null && wh.rightWeapon.rigidbody != null) return wh.rightWeapon.rigidbody;
            return wh.leftWeapon != null ? wh.leftWeapon.rigidbody : null;
        }

        private static IEnumerator Run(DataHandler d, Unit attacker, Rigidbody enemyWeapon,
                                       MeleeWeapon mw, System.Action<Unit> landed)
        {
            Rigidbody own = OwnWeapon(d);
            // The last key's time, 0.339 s, is how long the lunge runs.
            float end = Curve[Curve.length - 1].time;
            float t = 0f;
            bool stopped = false;
            var wait = new WaitForFixedUpdate();

            // Each pass is one physics step. With a 0.02 s step, t is about 0.16 on the pass that
            // first reaches StopAt.
            while (t < end && MC_PFx.Alive(d))
            {
                if (own != null && enemyWeapon != null)
                {
                    // The target is the enemy's centre of mass led by 0.03 s of its velocity. The
                    // force points along minus to, from own weapon toward that target. At the
                    // curve peak, 0.909, this is about 455 times ragdollControl.
                    Vector3 to = own.position - (enemyWeapon.worldCenterOfMass + enemyWeapon.velocity * 0.03f);
                    // Skips normalizing a vector that is close to zero.
                    if (to.sqrMagnitude > 0.0001f)
                    {
                        own.AddForce(-Lunge * Curve.Evaluate(t) * d.ragdollControl * to.normalized,
                                     ForceMode.Acceleration);
                    }
                    // A clash pops you up; the shove should not start your fall.
                    if (d.cantFallForSeconds < 0.5f) d.cantFallForSeconds = 0.5f;
                }
                if (!stopped && t >= StopAt)
                {
                    stopped = true;
                    Land(d, attacker, enemyWeapon, mw, own, landed);
                }
                t += Time.fixedDeltaTime;
                yield return wait;
            }

            // Lands if the loop ends before StopAt while the defender lives. If the defender dies,
            // nothing lands.
            if (!stopped && MC_PFx.Alive(d)) Land(d, attacker, enemyWeapon, mw, own, landed);
        }

        private static void Land(DataHandler d, Unit attacker, Rigidbody enemyWeapon, MeleeWeapon mw,
                                 Rigidbody own, System.Action<Unit> landed)
        {
            // If the enemy or its weapon is gone or dead, the clash is left alone.
            if (enemyWeapon == null || mw == null || attacker == null || !MC_PFx.Alive(attacker.data)) return;

            Vector3 where;
            try
            {
                // The swing is stopped before the push.
                mw.StopSwing();
                // Knock the enemy weapon away from the defender.
                Vector3 clash = enemyWeapon.position - d.mainRig.position;
                // If the weapon sits on the defender's main rig, the push goes along the line
                // between the two bodies.
                if (clash.sqrMagnitude < 0.0001f) clash = attacker.data.mainRig.position - d.mainRig.position;
                // VelocityChange ignores the weapon's mass.
                enemyWeapon.AddForce(clash.normalized * Push, ForceMode.VelocityChange);
                where = own != null
                    ? (enemyWeapon.position + own.position) * 0.5f
                    : Vector3.Lerp(d.mainRig.position, enemyWeapon.position, 0.6f);
            }
            catch (System.Exception e) { MC_PatchGuard.Fail("MC_TeacherParry.Land", e); return; }

            // Counted only after the stop and push went through.
            landedCount++;
            Color gold = new Color(1f, 0.85f, 0.5f);
            MC_MeleeFx.Play(0, where, Vector3.up, gold, 1.2f);
            MC_Vfx.Burst(where, gold, 14, 7f, 0.12f, BusyFor, 0.6f, 0.05f);
            // A failing sound is ignored and does not block the callback.
            try { ServiceLocator.GetService<SoundPlayer>()
                      .PlaySoundEffect("Medieval Hits/Sword", 1f, where, SoundEffectVariations.MaterialType.Metal, null, 1f); }
            catch (System.Exception) { }
            // A failing callback is reported, and the block event below still fires.
            try { if (landed != null) landed(attacker); }
            catch (System.Exception e) { MC_PatchGuard.Fail("MC_TeacherParry.Landed", e); }

            MC_BlockEvents.Fire(d, attacker, where, true);
        }
    }

    /// <summary>
    /// Runs on the unit. Hooks its was-attacked event and hands each attack to the teacher parry.
    /// </summary>
    public class MC_TeacherParryUnit : MonoBehaviour
    {
        /// <summary>
        /// Set by Watch right after AddComponent, before Start runs.
        /// </summary>
        public DataHandler data;
        /// <summary>
        /// Read and written by Attacked.
        /// </summary>
        internal float busyUntil;
        private Unit unit;
        /// <summary>
        /// Kept so OnDestroy can remove the same delegate it added.
        /// </summary>
        private System.Action<Rigidbody, Rigidbody> hook;

        private void Start()
        {
            unit = GetComponent<Unit>();
            if (unit == null || data == null)
            {
                // Removes only this component; no hook is added.
                Destroy(this);
                return;
            }
            // A unit with its own Parry keeps that one.
            if (unit.GetComponentInChildren<Parry>() != null)
            {
                // Left on the unit but disabled, so Watch finds it and adds no second watcher.
                enabled = false;
                return;
            }
            hook = (weapon, torso) =>
            {
                try { MC_TeacherParry.Attacked(this, data, weapon, torso); }
                catch (System.Exception e) { MC_PatchGuard.Fail("MC_TeacherParry.Attacked", e); }
            };
            // Errors thrown by Attacked are reported inside the hook and go no further.
            unit.AddWasAttackedAction(hook);
        }

        private void OnDestroy()
        {
            // The hook is null if Start returned early, so only a hook that was added is removed.
            if (unit != null && hook != null) unit.RemoveWasAttackedAction(hook);
        }
    }
}
