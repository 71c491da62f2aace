using System;
using System.Collections.Generic;
using System.Text;
using Landfall.TABS;
using UnityEngine;

namespace GarneNo
{
    /// <summary>
    /// Combat state and posture.
    ///
    /// <para>For Unit Creator ++: provides persistent battle states (blocking, staggered,
    /// airborne, grabbed, guard broken) as a queryable API rather than per-effect timers,
    /// and drives posture breaks and state-based guard poses.</para>
    /// </summary>
    public static class MC_CombatState
    {
        /// <summary>Every state the framework knows about.</summary>
        public enum State
        {
            /// <summary>No state.</summary>
            None,
            /// <summary>Actively holding a block (taking a hit, or a guard pose is up).</summary>
            Blocking,
            /// <summary>In the brief window after parrying an attack.</summary>
            Parrying,
            /// <summary>Hit stunned, launched, or knocked down.</summary>
            Staggered,
            /// <summary>Off the ground from a knockback.</summary>
            Airborne,
            /// <summary>Pinned by a grab.</summary>
            Grabbed,
            /// <summary>Posture nearly empty.</summary>
            GuardBroken,
        }

        /// <summary>Number of states.</summary>
        public const int Count = 7;

        /// <summary>Full posture for a unit.</summary>
        public const float PostureMax = 100f;
        /// <summary>Posture cost of a blocked attack.</summary>
        public const float BlockCost = 10f;
        /// <summary>Posture cost of a parried attack.</summary>
        public const float ParriedCost = 25f;
        /// <summary>Seconds after the last posture hit before posture starts to come back.</summary>
        public const float RegenDelay = 1.5f;
        /// <summary>Posture regained per second once regeneration has started.</summary>
        public const float RegenPerSecond = 25f;

        /// <summary>Most units tracked at once.</summary>
        private const int MaxUnits = 512;

        private static readonly Dictionary<DataHandler, Entry> entries = MC_BattleReset.Track(new Dictionary<DataHandler, Entry>());
        private static bool hooked;

        /// <summary>Fires after a unit parries an attack (attacker, defender, point).</summary>
        public static event Action<DataHandler, DataHandler, Vector3> OnParried;
        /// <summary>Fires when a unit's posture breaks.</summary>
        public static event Action<DataHandler> OnPostureBreak;
        /// <summary>Fires when a state is gained or lost (unit, state, value).</summary>
        public static event Action<DataHandler, State, bool> OnStateChanged;

        /// <summary>True while the framework is switched on.</summary>
        public static bool On { get { return MC_FrameCfg.CombatOn; } }

        /// <summary>A unit's entry, or null if nothing has happened to it.</summary>
        public static Entry Get(DataHandler d)
        {
            Entry e;
            return d != null && entries.TryGetValue(d, out e) ? e : null;
        }

        /// <summary>Whether the unit currently holds a state.</summary>
        public static bool Has(DataHandler d, State s)
        {
            Entry e;
            return d != null && entries.TryGetValue(d, out e) && e.Has(s);
        }

        /// <summary>Convenience for the common case: effects are handed Units.</summary>
        public static bool Has(Unit u, State s) { return u != null && Has(u.data, s); }

        /// <summary>Seconds left on a state, 0 if the unit does not hold it.</summary>
        public static float Left(DataHandler d, State s)
        {
            Entry e;
            // Clamped at 0 because Until can already be past before the next sweep clears the
            // flag.
            return d == null || !entries.TryGetValue(d, out e) || !e.Has(s) ? 0f : Mathf.Max(0f, e.Until[(int)s] - Time.time);
        }

        /// <summary>Posture remaining for a unit (full if nothing has happened to it).</summary>
        public static float Posture(DataHandler d)
        {
            Entry e;
            return d == null || !entries.TryGetValue(d, out e) ? PostureMax : e.Posture;
        }

        private static Entry Ensure(DataHandler d)
        {
            if (!MC_PFx.Alive(d)) return null;
            Entry e;
            if (entries.TryGetValue(d, out e)) return e;
            // Trim frees only entries that are out of the ticking list; if all 512 are still
            // ticking, a new unit gets no entry and Set and HitPosture ignore it.
            if (entries.Count >= MaxUnits) { Trim(); if (entries.Count >= MaxUnits) return null; }
            Hook();
            e = new Entry { Data = d };
            entries[d] = e;
            return e;
        }

        /// <summary>Give a unit a state for at most <paramref name="seconds"/>. Applying one that is
        /// already present only extends it, never shortens it. Does nothing while combat states are off.</summary>
        public static void Set(DataHandler d, State s, float seconds)
        {
            // None is bit 0, which is never used as a state.
            if (s == State.None || !On) return;
            Entry e = Ensure(d);
            if (e == null) return;
            int i = (int)s;
            // Requested duration is clamped to 0.02–30 s, so 0 still gives a 0.02 s state and 100
            // gives 30 s.
            float until = Time.time + Mathf.Clamp(seconds, 0.02f, 30f);
            bool was = e.Has(s);
            // Re-applying keeps the later end time: a state ending at 5.0 and re-applied to end at
            // 4.0 still ends at 5.0.
            e.Until[i] = was ? Mathf.Max(e.Until[i], until) : until;
            // Since is stamped only on gain, so re-applying Airborne does not restart the 0.25 s
            // landing grace.
            if (!was) { e.Flags |= 1 << i; e.Since[i] = Time.time; }
            // The entry must be in the ticking list before handlers run, or nothing would ever
            // expire the state.
            List(e);
            if (!was) Changed(e, s, true);
        }

        /// <summary>Remove a state early.</summary>
        public static void Clear(DataHandler d, State s)
        {
            Entry e = Get(d);
            if (e != null && e.Has(s)) { e.Flags &= ~(1 << (int)s); Changed(e, s, false); }
        }

        /// <summary>Remove every state and refill posture (respawn, new effect, reset).</summary>
        public static void ClearAll(DataHandler d)
        {
            Entry e = Get(d);
            if (e == null) return;
            // Starts at 1 because index 0 is None.
            for (int i = 1; i < Count; i++)
                if (e.Has((State)i)) { e.Flags &= ~(1 << i); Changed(e, (State)i, false); }
            e.Posture = PostureMax;
        }

        // ------------------------------------------------------ posture

        /// <summary>Remove posture from a unit that has just been hit: an attack, a block or a parry.
        /// Reaching zero breaks the unit's guard for two seconds and refills posture to 60.
        /// Does nothing while the guard is already broken.</summary>
        public static void HitPosture(DataHandler d, float amount)
        {
            if (!On || amount <= 0f) return;
            Entry e = Ensure(d);
            if (e == null) return;
            // While broken, hits take no posture, so a second break cannot stack on the first.
            if (e.Has(State.GuardBroken)) return;
            // Floors at 0: posture 15 minus BlockCost 10 leaves 5; the next block reaches 0 and
            // breaks.
            e.Posture = Mathf.Max(0f, e.Posture - amount);
            e.LastPostureHit = Time.time;
            List(e);
            // At zero posture GuardBroken is set first, then posture refills to 60 and
            // OnPostureBreak fires; regeneration from 60 to 100 takes 1.6 s at 25/s after the 1.5
            // s delay.
            if (e.Posture > 0f) return;
            Set(d, State.GuardBroken, 2f);
            e.Posture = PostureMax * 0.6f;
            try { if (OnPostureBreak != null) OnPostureBreak(d); } catch (Exception x) { MC_Debug.Caught("combat state OnPostureBreak", x); }
        }

        // ------------------------------------------------------ drivers

        // Keep units in a list while they have something left to update, so the one
        // sweep only ever looks at units that actually have state on them.
        private static readonly List<Entry> ticking = new List<Entry>();

        private static void List(Entry e) { if (!e.Listed) { e.Listed = true; ticking.Add(e); MC_CombatStateRunner.Ensure(); } }
        private static void Changed(Entry e, State s, bool on)
        {
            if (on) Demo(e, s);
            try { if (OnStateChanged != null) OnStateChanged(e.Data, s, on); } catch (Exception x) { MC_Debug.Caught("combat state OnStateChanged", x); }
        }

        private static readonly Color ParryCol = new Color(1f, 0.85f, 0.35f);
        private static readonly Color BlockCol = new Color(0.85f, 0.85f, 0.8f);
        private static readonly Color BreakCol = new Color(1f, 0.35f, 0.15f);

        /// <summary>Called when a weapon's guard check succeeded against an attack.
        /// Applies the matching state, hit presentation and posture so effect divisions do not
        /// each re-implement what a block means.</summary>
        public static void Guard(DataHandler defender, Unit attacker, Vector3 point, bool parry)
        {
            if (!On || !MC_PFx.Alive(defender)) return;
            DataHandler a = attacker ? attacker.data : null;
            // Effect direction points from defender to attacker, falling back to world forward
            // when either rig is missing.
            Vector3 from = a != null && a.mainRig != null && defender.mainRig != null ? a.mainRig.position - defender.mainRig.position : Vector3.forward;
            if (parry)
            {
                Set(defender, State.Parrying, 0.35f);
                MC_FxRecipe.Play("ParrySparks", point, from, ParryCol, 1f, true);
                if (MC_PFx.Alive(a))
                {
                    try { if (OnParried != null) OnParried(a, defender, point); } catch (Exception x) { MC_Debug.Caught("combat state OnParried", x); }
                    // A parry costs the attacker 25 posture and the defender nothing; a dead
                    // attacker gets neither the event nor the cost.
                    HitPosture(a, ParriedCost);
                }
            }
            else
            {
                Set(defender, State.Blocking, 0.4f);
                MC_FxRecipe.Play("BlockChip", point, from, BlockCol, 1f, true);
                HitPosture(defender, BlockCost);
            }
            if (MC_FrameCfg.PosesOn) MC_Pose.Guard(defender, parry ? 0.4f : 0.55f);
        }

        /// <summary>Called from MC_UnitDmg.Stun: the unit is hit-stunned, so it counts as staggered.</summary>
        public static void Stunned(DataHandler d, float seconds) { if (On && seconds > 0.05f) Set(d, State.Staggered, seconds); }

        /// <summary>Called on a launch: the unit stays "airborne" for the rest of the flight.</summary>
        public static void Launched(DataHandler d, float up)
        {
            // Flight time of a launch is 2·up/9.81 plus 0.4 s margin, clamped to 0.5–4 s; up 9.81
            // gives 2.4 s, up 4 gives about 1.22 s, and below 4 nothing is set.
            if (On && up >= 4f) Set(d, State.Airborne, Mathf.Clamp(2f * up / 9.81f + 0.4f, 0.5f, 4f));
        }

        /// <summary>Guard break: posture is gone and the unit is open.</summary>
        public static void GuardBreak(DataHandler d, float seconds) { Set(d, State.GuardBroken, seconds); }

        // ------------------------------------------------------ demo

        private static void Demo(Entry e, State s)
        {
            if (s != State.GuardBroken || e.Data == null || e.Data.mainRig == null) return;
            Vector3 p = e.Data.mainRig.position + Vector3.up * 0.3f;
            MC_FxRecipe.Play("GuardBreak", p, e.Data.mainRig.transform.forward, BreakCol, 1f, true);
        }

        // ------------------------------------------------------ driver

        internal static void Tick()
        {
            if (ticking.Count == 0) return;
            float now = Time.time;
            float dt = Time.deltaTime;
            // Runs backwards because Unlist moves the last entry into slot i, and that entry has
            // already been visited this sweep.
            for (int i = ticking.Count - 1; i >= 0; i--)
            {
                Entry e = ticking[i];
                DataHandler d = e.Data;
                // A dead unit or a switched-off framework gets every state-off event and full
                // posture before leaving the list; its dictionary entry stays until Trim.
                if (!On || d == null || !MC_PFx.Alive(d)) { if (d != null) ClearAll(d); Unlist(i); continue; }
                if (e.Flags != 0)
                {
                    for (int s = 1; s < Count; s++)
                    {
                        if ((e.Flags & (1 << s)) == 0) continue;
                        // Airborne ends a touch early if the unit is back on the floor well into the arc:
                        // a timer alone leaves it glued in the air for seconds after a landing.
                        bool landed = s == (int)State.Airborne && now - e.Since[s] > 0.25f && d.isGrounded;
                        if (now >= e.Until[s] || landed) { e.Flags &= ~(1 << s); Changed(e, (State)s, false); }
                    }
                }
                // Regeneration starts only 1.5 s after the last hit; at 25/s, posture 40 refills
                // in 2.4 s after that.
                if (e.Posture < PostureMax && now - e.LastPostureHit > RegenDelay)
                    e.Posture = Mathf.Min(PostureMax, e.Posture + RegenPerSecond * dt);
                // Leaves the list only with no states and full posture; the entry then becomes
                // eligible for Trim.
                if (e.Flags == 0 && e.Posture >= PostureMax) Unlist(i);
            }
        }

        /// <summary>
        /// Swap-removal: constant time, list order is not kept.
        /// </summary>
        private static void Unlist(int i) { ticking[i].Listed = false; int last = ticking.Count - 1; ticking[i] = ticking[last]; ticking.RemoveAt(last); }
        private static readonly List<DataHandler> drop = new List<DataHandler>();
        private static void Trim()
        {
            drop.Clear();
            // Keys are collected first because removing from a Dictionary while enumerating it
            // throws.
            foreach (KeyValuePair<DataHandler, Entry> kv in entries) if (!kv.Value.Listed) drop.Add(kv.Key);
            foreach (DataHandler d in drop) entries.Remove(d);
            drop.Clear();
        }

        private static void Hook()
        {
            if (hooked) return;
            hooked = true;
            // Subscribed once, on the first tracked unit; a death clears only units already
            // tracked.
            MC_Hooks.Died += delegate (DataHandler d, Unit killer) { if (d != null && entries.ContainsKey(d)) ClearAll(d); };
        }

        // ================================================================ debug
        //
        // The text is rebuilt at most four times a second for the unit nearest the middle
        // of the screen, so the overlay can show it without string building every frame.

        private static string text = "";
        private static float textAt = -99f;
        private static readonly StringBuilder sb = new StringBuilder(512);
        private static float pickAt = -99f;
        private static DataHandler picked;

        /// <summary>Text for the debug overlay.</summary>
        public static string DebugText()
        {
            // Unscaled time keeps the readout refreshing while the game is paused or slowed.
            if (Time.unscaledTime - textAt < 0.25f) return text;
            textAt = Time.unscaledTime;
            // The unit is re-picked every half second, or at once when the picked one dies.
            if (Time.unscaledTime - pickAt > 0.5f || !MC_PFx.Alive(picked)) { pickAt = Time.unscaledTime; picked = Nearest(); }
            sb.Length = 0;
            sb.Append("Frameworks: combat states ").Append(On ? "ON" : "off")
                .Append(", timelines ").Append(MC_FrameCfg.TimelinesOn ? "ON" : "off")
                .Append(", poses ").Append(MC_FrameCfg.PosesOn ? "ON" : "off")
                .Append(", effect recipes ").Append(MC_FrameCfg.RecipesOn ? "ON" : "off").Append('\n');
            sb.Append("Tracked units: ").Append(entries.Count).Append(" (ticking ").Append(ticking.Count)
                .Append("), timelines running: ").Append(MC_Timeline.Running)
                .Append(", poses playing: ").Append(MC_Pose.Playing)
                .Append(", recipes this second: ").Append(MC_FxRecipe.PlaysLastSecond).Append('\n');
            sb.Append("Ability poses: ").Append(MC_FrameCfg.AbilityPosesOn ? "ON" : "off")
                .Append(" (strength ").Append(MC_FrameCfg.AbilityPoseStrength != null ? MC_FrameCfg.AbilityPoseStrength.Value.ToString("0") : "100")
                .Append("%), started ").Append(MC_Pose.Started)
                .Append(", refused ").Append(MC_Pose.Refused)
                .Append(", let go early ").Append(MC_Pose.CutShort);
            if (MC_Pose.CutShort > 0) sb.Append(" (last: ").Append(MC_Pose.LastCut).Append(')');
            sb.Append('\n').Append("  last pose: ").Append(MC_Pose.Last).Append('\n');
            sb.Append('\n');
            if (picked == null || picked.unit == null)
            {
                sb.Append("No unit near the middle of the screen.");
            }
            else
            {
                // Instantiated units carry a "(Clone)" suffix, stripped for display.
                sb.Append("Unit (nearest the middle of the screen): ").Append(picked.unit.name.Replace("(Clone)", "").Trim()).Append('\n');
                Entry e = Get(picked);
                sb.Append("  posture ").Append((e != null ? e.Posture : PostureMax).ToString("0"))
                    .Append(" / ").Append(PostureMax.ToString("0")).Append('\n');
                sb.Append("  states:");
                bool any = false;
                if (e != null) for (int s = 1; s < Count; s++) if (e.Has((State)s))
                        {
                            any = true;
                            sb.Append(' ').Append(((State)s).ToString()).Append(" (")
                              .Append(Mathf.Max(0f, e.Until[s] - Time.time).ToString("0.0")).Append(" s)");
                        }
                if (!any) sb.Append(" none");
                sb.Append('\n');
                sb.Append("  timeline: "); MC_Timeline.Describe(picked, sb); sb.Append('\n');
                sb.Append("  pose: "); MC_Pose.Describe(picked, sb);
            }
            text = sb.ToString();
            return text;
        }

        private static DataHandler Nearest()
        {
            Camera cam = MC_CombatHud.Cam();
            if (cam == null) return null;
            Ray r = cam.ViewportPointToRay(new Vector3(0.5f, 0.5f, 0f));
            DataHandler best = null; float bestD = float.MaxValue;
            Unit[] units = MC_SceneCache.Units();
            if (units == null) return null;
            for (int i = 0; i < units.Length; i++)
            {
                Unit u = units[i];
                if (u == null || !MC_PFx.Alive(u.data)) continue;
                Vector3 v = u.data.mainRig.position - r.origin;
                float along = Vector3.Dot(v, r.direction);
                // Units behind the camera or farther than 120 along the ray are skipped.
                if (along < 0f || along > 120f) continue;
                // Distance from the screen-centre ray plus 5% of depth, so at equal offset the
                // nearer unit wins: offset 1 at depth 20 scores 2, at depth 100 scores 6.
                float off = (v - r.direction * along).magnitude + along * 0.05f;
                if (off < bestD) { bestD = off; best = u.data; }
            }
            return best;
        }

        /// <summary>Per-unit record. Everything is indexed by <see cref="State"/>; index 0 is unused.</summary>
        public sealed class Entry
        {
            /// <summary>The unit.</summary>
            public DataHandler Data;
            /// <summary>One flag per state: bit i set means <see cref="State"/> i is held.</summary>
            public int Flags;
            /// <summary>Presence test, the same mask test the driver uses: bit <see cref="State"/> i set means that state is held.</summary>
            public bool Has(State s) { return ((Flags & (1 << (int)s)) != 0); }
            /// <summary>Time.time at which each state ends.</summary>
            public readonly float[] Until = new float[Count];
            /// <summary>Time.time at which each state started (airborne uses this to land early).</summary>
            public readonly float[] Since = new float[Count];
            /// <summary>Remaining posture.</summary>
            public float Posture = PostureMax;
            /// <summary>List bookkeeping: is this unit in the driver's list.</summary>
            internal bool Listed;
            /// <summary>Time of the last posture hit, used to delay regeneration.</summary>
            public float LastPostureHit = -99f;
        }
    }

    /// <summary>Drives <see cref="MC_CombatState.Tick"/>.</summary>
    public class MC_CombatStateRunner : MonoBehaviour
    {
        private static MC_CombatStateRunner instance;
        internal static void Ensure()
        {
            // One runner, created lazily and kept across scene loads.
            if (instance == null)
            {
                GameObject go = new GameObject("MC_CombatStateRunner");
                DontDestroyOnLoad(go);
                instance = go.AddComponent<MC_CombatStateRunner>();
            }
        }
        /// <summary>
        /// A failing tick is logged here instead of propagating out of Update.
        /// </summary>
        private void Update() { try { MC_CombatState.Tick(); } catch (Exception e) { MC_Debug.Caught("combat state tick", e); } }
    }
}
