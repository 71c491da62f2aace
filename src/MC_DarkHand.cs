/*
 * Makes the hands of a hand-throwing unit obey slowed time and a protective shell by patching the
 * `DarkPHand` script's `Target`, `LateUpdate` and `FixedUpdate` through Harmony. `Install`
 * resolves the private fields by reflection and patches nothing unless every one is found.
 * `PostTarget` records the hand's owner. `PreLate` freezes a hand that reached a shell, crushing
 * it after a short hang, or steps its flight itself at a reduced rate. `PreFixed` lets the
 * engine's fixed step run on only a share of ticks and halts a throw at a shell. Three maps keyed
 * by hand hold the shared state, and `Crush` clears a hand from all three.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using HarmonyLib;
using Landfall.TABS;
using UnityEngine;

namespace GarneNo
{
    // Infinity and the clocks for the Dark Peasant's hands. Its grabbing hand is its own script
    // (`DarkPHand`), so it is patched here.
    public static class MC_DarkHand
    {
        /// <summary>
        /// Owed fraction of a fixed step per hand: at rate 0.25 it reads 0.25, 0.5, 0.75, then
        /// reaches 1.0 and the engine step runs with 0 carried over.
        /// </summary>
        private static readonly Dictionary<DarkPHand, float> fixedShare = MC_BattleReset.Track(new Dictionary<DarkPHand, float>());
        /// <summary>
        /// Owner recorded when the hand targets; the value is null when no unit was found or the
        /// unit is on the grabbed unit's team.
        /// </summary>
        private static readonly Dictionary<DarkPHand, Unit> owners = MC_BattleReset.Track(new Dictionary<DarkPHand, Unit>());
        /// <summary>
        /// `Time.time` when `Blocked` froze the hand; while a hand has an entry here its
        /// `FixedUpdate` never runs.
        /// </summary>
        private static readonly Dictionary<DarkPHand, float> stoppedAt = MC_BattleReset.Track(new Dictionary<DarkPHand, float>());

        private const int ActThrow = 0;             // handAction == 0: Throw
        private const int ActGrabProjectileBlunt = 5;
        private const float HangOnShell = 0.15f;    // how long a stopped hand hangs there before it is crushed

        /// <summary>
        /// Filled by `Install`; the patches read them without null checks because nothing is
        /// patched when any lookup fails.
        /// </summary>
        private static FieldInfo fGrabRig, fTargetRig, fGrabUnit, fTotalT, fAtTargetT, fAtTarget, fVel, fLocalPos, fDone, fAction;
        private static MethodInfo mGoTo;
        private static bool logged;

        internal static void Install(Harmony h)
        {
            try
            {
                var t = typeof(DarkPHand);
                fGrabRig = AccessTools.Field(t, "grabRig");
                fTargetRig = AccessTools.Field(t, "targetRig");
                fGrabUnit = AccessTools.Field(t, "grabUnit");
                fTotalT = AccessTools.Field(t, "totalT");
                fAtTargetT = AccessTools.Field(t, "atTargetT");
                fAtTarget = AccessTools.Field(t, "atTarget");
                fVel = AccessTools.Field(t, "vel");
                fLocalPos = AccessTools.Field(t, "localPos");
                fDone = AccessTools.Field(t, "done");
                fAction = AccessTools.Field(t, "handAction");
                mGoTo = AccessTools.Method(t, "GoToTarget");
                // One missing member leaves the hand entirely unpatched rather than half patched.
                if (fGrabRig == null || fTargetRig == null || fGrabUnit == null || fTotalT == null || fAtTargetT == null
                    || fAtTarget == null || fVel == null || fLocalPos == null || fDone == null || fAction == null || mGoTo == null)
                {
                    Debug.LogWarning("UC++ : Dark Peasant hand fields not found; its hands ignore time stops and Infinity");
                    return;
                }
                // Who the hand is FOR is decided inside Target(), from where it is (below).
                h.Patch(AccessTools.Method(t, "Target"), postfix: new HarmonyMethod(typeof(MC_DarkHand), nameof(PostTarget)));
                h.Patch(AccessTools.Method(t, "LateUpdate"), prefix: new HarmonyMethod(typeof(MC_DarkHand), nameof(PreLate)));
                h.Patch(AccessTools.Method(t, "FixedUpdate"), prefix: new HarmonyMethod(typeof(MC_DarkHand), nameof(PreFixed)));
            }
            catch (Exception e) { Debug.LogWarning("UC++ : Dark Peasant hand hooks failed: " + e.Message); }
        }

        // The hand's owner is the unit where it appears; it is dropped when that unit is on the grabbed
        // unit's team.
        private static void PostTarget(DarkPHand __instance, GameObject grabObject)
        {
            try
            {
                // The unit standing where the hand appears is taken as its owner.
                var parent = MC_InfinityGuard.UnitAt(__instance.transform.position);
                var picked = grabObject != null ? grabObject.GetComponent<Unit>() : null;
                // A same-team owner is dropped, so `ShellOf` is later asked with no owner.
                if (parent != null && picked != null && parent.Team == picked.Team) parent = null;
                // Past 256 entries the whole map is cleared rather than trimmed, so older live
                // hands then look up a null owner.
                if (owners.Count > 256) owners.Clear();
                owners[__instance] = parent;
            }
            catch (Exception e) { MC_PatchGuard.Fail("MC_DarkHand.Target", e); }
        }

        // A stopped hand must not run `LateUpdate`. Below full speed this patch steps the hand itself,
        // scaled by the hand's share of time.
        private static bool PreLate(DarkPHand __instance)
        {
            try
            {
                var rb = fGrabRig.GetValue(__instance) as Rigidbody;
                // No grabbed rig means there is nothing to steer, so the game's own update runs.
                if (rb == null) return true;
                bool at = (bool)fAtTarget.GetValue(__instance);
                // The blunt projectile-grab action skips the shell check; `Blocked` returning true
                // skips the engine update.
                if (Convert.ToInt32(fAction.GetValue(__instance)) != ActGrabProjectileBlunt && Blocked(__instance, rb, at)) return false;
                float rate = MC_ShotClock.RateOf(__instance);
                // A rate this close to 1 counts as full speed and is left to the game.
                if (rate >= 0.999f) return true;
                if (rate <= 0f) return false;
                // Scaled step: with a 0.02 s frame at rate 0.5, the timers advance by 0.01.
                float dt = Time.deltaTime * rate;
                fTotalT.SetValue(__instance, (float)fTotalT.GetValue(__instance) + dt);
                // Once at the target, only the timer and `GoToTarget` are run, at the slowed step.
                if (at)
                {
                    fAtTargetT.SetValue(__instance, (float)fAtTargetT.GetValue(__instance) + dt);
                    mGoTo.Invoke(__instance, null);
                    return false;
                }
                Transform root = __instance.transform;
                Vector3 targetP = rb.transform.TransformPoint((Vector3)fLocalPos.GetValue(__instance));
                var dir = targetP - root.position;
                // A direction shorter than 2 is stretched to length 2, so the wanted speed below
                // never drops under 10 near the target; a zero vector stays zero.
                if (dir.magnitude < 2f) dir = dir.normalized * 2f;
                var vel = (Vector3)fVel.GetValue(__instance);
                // Velocity eases toward `dir * 5` by a fraction `dt * 8`; at dt 0.01 that is 8% of
                // the gap per frame.
                vel = Vector3.Lerp(vel, dir * 5f, dt * 8f);
                var look = rb.position - targetP;
                // `LookRotation` of a near-zero vector is not taken.
                if (look.sqrMagnitude > 0.0001f)
                    root.rotation = Quaternion.Lerp(root.rotation, Quaternion.LookRotation(look), dt * 3f);
                root.position += vel * dt;
                // Within 0.5 of the target point, velocity is zeroed and `GoToTarget` takes over;
                // otherwise the new velocity is stored for the next frame.
                if (Vector3.Distance(targetP, root.position) < 0.5f)
                {
                    fVel.SetValue(__instance, Vector3.zero);
                    mGoTo.Invoke(__instance, null);
                }
                else fVel.SetValue(__instance, vel);
                return false;
            }
            catch (Exception e) { MC_PatchGuard.Fail("MC_DarkHand.LateUpdate", e); return true; }
        }

        private static bool PreFixed(DarkPHand __instance)
        {
            try
            {
                var rb = fGrabRig.GetValue(__instance) as Rigidbody;
                if (rb == null) return true;
                // A hand held on a shell gets no physics step at all.
                if (stoppedAt.ContainsKey(__instance)) return false;
                // handAction == 0 is Throw
                if (Convert.ToInt32(fAction.GetValue(__instance)) == ActThrow && ThrownAtInfinity(__instance, rb)) return false;
                float rate = MC_ShotClock.RateOf(__instance);
                if (rate >= 0.999f) return true;
                if (rate <= 0f) return false;
                // A missing entry starts at 0; the remainder above 1 is carried over so the
                // average matches the rate.
                fixedShare.TryGetValue(__instance, out float acc);
                acc += rate;
                if (acc >= 1f) { fixedShare[__instance] = acc - 1f; return true; }
                fixedShare[__instance] = acc;
                return false;
            }
            catch (Exception e) { MC_PatchGuard.Fail("MC_DarkHand.FixedUpdate", e); return true; }
        }

        // True if this hand is stopped: held at the sphere on the frame it entered, then crushed. `at` is
        // whether the hand has reached its unit (`atTarget`).
        private static bool Blocked(DarkPHand hand, Rigidbody grab, bool at)
        {
            // Already stopped: hold it inside the shell and count the seconds
            if (stoppedAt.TryGetValue(hand, out float since))
            {
                // After `HangOnShell` seconds on the shell, `Crush` destroys the hand; it still
                // reports blocked for this frame.
                if (Time.time - since >= HangOnShell) Crush(hand);    // the engine step is skipped by the caller
                return true;
            }
            // A new stop is only made while the guard is active.
            if (!MC_InfinityGuard.Active) return false;
            owners.TryGetValue(hand, out Unit parent);
            var body = grab.transform.root;
            // A body without a shell never blocks.
            if (!MC_InfinityGuard.ShellOf(body, parent, out Vector3 c, out float r)) return false;
            Vector3 from = hand.transform.position - c;
            // A hand that has reached its unit is snapped even from outside the radius.
            if (!at && from.magnitude > r) return false;   // still travelling towards its unit
            // A hand exactly at the centre is pushed out upward.
            from = from.sqrMagnitude > 0.0001f ? from.normalized : Vector3.up;
            // Places the hand on the sphere surface: centre plus radius along its direction from
            // the centre.
            hand.transform.position = c + from * r;
            if (at) fDone.SetValue(hand, true);
            // Starts the hang clock that the first branch reads on later frames.
            stoppedAt[hand] = Time.time;
            MC_InfinityGuard.ShowStop(body, hand.transform.position);
            if (!logged) { logged = true; Debug.Log("UC++ : Infinity stopped a Dark Peasant hand"); }
            return true;
        }
        private static void Crush(DarkPHand hand)
        {
            Vector3 at = hand.transform.position;
            Vector3 back = -hand.transform.forward;
            Color ink = new Color(0.18f, 0.05f, 0.25f, 1f);
            // Effect failures are swallowed so the map cleanup and `Destroy` below always run.
            try
            {
                MC_FxStyle.Impact(at, new Color(0.55f, 0.35f, 0.85f, 0.95f), 0.55f, back, MC_FxStyle.Family.Other);
                MC_FxPlus.Streaks(at, ink, 12, 6f, 0.3f, 0.07f, 0.5f);
                MC_Vfx.Burst(at, ink, 18, 4f, 0.25f, 0.45f, 0.3f, 0.2f);
            }
            catch (Exception) { }
            // Entries are removed before destroying so no map keeps a dead hand.
            stoppedAt.Remove(hand);
            fixedShare.Remove(hand);
            owners.Remove(hand);
            UnityEngine.Object.Destroy(hand.gameObject);
        }
        private static bool ThrownAtInfinity(DarkPHand hand, Rigidbody grab)
        {
            // A hand already marked done is not stopped again.
            if (!MC_InfinityGuard.Active || (bool)fDone.GetValue(hand)) return false;
            var tgt = fTargetRig.GetValue(hand) as Rigidbody;
            if (tgt == null) return false;
            owners.TryGetValue(hand, out Unit parent);
            var body = tgt.transform.root;
            if (!MC_InfinityGuard.ShellOf(body, parent, out Vector3 c, out float r)) return false;
            // A throw counts as hitting the shell within 0.6 beyond it: with radius 2, a grabbed
            // body within 2.6 of the centre.
            if ((grab.position - c).magnitude > r + 0.6f) return false;
            fDone.SetValue(hand, true);                 // it lands where it struck and goes no further
            // The thrown unit's body is stopped as well, and the stop is shown where it struck.
            MC_InfinityGuard.StopBody(fGrabUnit.GetValue(hand) as DataHandler);
            MC_InfinityGuard.ShowStop(body, grab.position);
            return true;
        }
    }
}
