using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using UnityEngine;
using Landfall.TABS;

namespace GarneNo
{
    /// <summary>
    /// The cast as data: phased authoring (wind-up, active, recovery) with events at times
    /// inside each phase. Gated by MC_FrameCfg.TimelinesOn; while off, Play returns null and
    /// Wrap hands the body back unchanged.
    /// </summary>
    public sealed class MC_Timeline
    {
        /// <summary>
        /// The order matters: sorting, FireRest and the phase loop in Drive all compare phases by
        /// this order.
        /// </summary>
        public enum Phase { WindUp, Active, Recovery, Done }
        public enum EvKind { Call, Fx, Sound, Hitbox, State, Pose }

        /// <summary>Events are added with At/Fx/Sound/Hitbox/State/Pose.</summary>
        private struct Ev
        {
            public Phase phase;
            public float at;
            public EvKind kind;
            public string name;        // recipe/sound key/pose name
            public string[] words;
            public float seconds;      // hitbox/state/pose length
            public float amount;       // fx scale / sound volume / pose weight
            public MC_CombatState.State state;
            public Action<Run> call;
        }
        private readonly List<Ev> events = new List<Ev>();
        private bool sorted;

        public readonly string Name;
        public readonly float WindUp, Active, Recovery;
        /// <summary>False keeps the run going when the caster is staggered.</summary>
        public bool CancelOnStagger = true;

        /// <summary>
        /// Negative lengths become 0 and a null name becomes "timeline".
        /// </summary>
        public MC_Timeline(string name, float windUp, float active, float recovery)
        {
            Name = name ?? "timeline";
            WindUp = Mathf.Max(0f, windUp);
            Active = Mathf.Max(0f, active);
            Recovery = Mathf.Max(0f, recovery);
        }

        public float Length(Phase p)
        {
            switch (p)
            {
                case Phase.WindUp: return WindUp;
                case Phase.Active: return Active;
                case Phase.Recovery: return Recovery;
                default: return 0f;
            }
        }

        private MC_Timeline Add(Ev e)
        {
            // Negative times become 0, so they fire as the phase opens.
            e.at = Mathf.Max(0f, e.at);
            events.Add(e);
            sorted = false;
            return this;
        }

        public MC_Timeline At(Phase p, float t, Action<Run> call)
        {
            return Add(new Ev { phase = p, at = t, kind = EvKind.Call, call = call });
        }

        public MC_Timeline Fx(Phase p, float t, string recipe, float scale = 1f)
        {
            return Add(new Ev { phase = p, at = t, kind = EvKind.Fx, name = recipe, amount = scale });
        }

        /// <summary>
        /// words is split on '|' into lowercase parts; the key keeps the text as given.
        /// </summary>
        public MC_Timeline Sound(Phase p, float t, string words, float volume = 0.8f)
        {
            // Each timeline gets its OWN key space, so two timelines that both ask for the
            // same word chain at the same instant can never take over each other's line.
            return Add(new Ev { phase = p, at = t, kind = EvKind.Sound, name = "timeline_" + Name + "_" + words,
                words = (words ?? "").ToLowerInvariant().Split(new[] { '|' }), amount = volume });
        }

        /// <summary>A live window the tick can hit inside; extends rather than stacks.</summary>
        public MC_Timeline Hitbox(Phase p, float t, float seconds, Action<Run> tick = null)
        {
            return Add(new Ev { phase = p, at = t, kind = EvKind.Hitbox, seconds = seconds, call = tick });
        }

        public MC_Timeline State(Phase p, float t, MC_CombatState.State s, float seconds)
        {
            return Add(new Ev { phase = p, at = t, kind = EvKind.State, state = s, seconds = seconds });
        }

        /// <summary>Plays a named pose for the event's length; a run that is cancelled after
        /// posing releases it.</summary>
        public MC_Timeline Pose(Phase p, float t, string pose, float seconds, float weight = 1f)
        {
            posesInside = true;
            return Add(new Ev { phase = p, at = t, kind = EvKind.Pose, name = pose, seconds = seconds, amount = weight });
        }

        private bool posesInside;
        /// <summary>True once any Pose event was registered.</summary>
        public bool DefinesPose { get { return posesInside; } }

        private void Sort()
        {
            if (sorted) return;
            sorted = true;
            // Phase first, then time, so Fire can walk one index forward; List.Sort is unstable,
            // so ties may fire in any order.
            events.Sort((a, b) => a.phase != b.phase ? a.phase.CompareTo(b.phase) : a.at.CompareTo(b.at));
        }

        // ----------------------------------------------------------------- the runner

        public sealed class Run
        {
            public MC_Timeline Timeline;
            public DataHandler Owner;
            public UnitBlueprint Bp;
            public string Slot;
            public Phase Phase;
            public float PhaseTime;
            public bool Cancelled;
            public Vector3 Aim;
            /// <summary>Free slot for the ability: unit lists, charge counters. Survives the run.</summary>
            public object Tag;

            /// <summary>
            /// Index of the next event to fire; it only moves forward, so each event fires at most
            /// once per run.
            /// </summary>
            internal int next;
            internal bool openActive;
            internal bool activeEnded;
            internal bool posed;
            internal float hitboxLeft;
            internal Action<Run> hitboxTick;

            /// <summary>True while a Hitbox window is open.</summary>
            public bool HitboxOpen { get { return hitboxLeft > 0f; } }
            public void Cancel() { Cancelled = true; }

            /// <summary>Closes an open-ended Active phase; the run goes on through Recovery.</summary>
            public void EndActive() { activeEnded = true; }
        }

        /// <summary>
        /// Shared by every timeline; Start refuses new runs at MaxRunning.
        /// </summary>
        private static readonly List<Run> running = new List<Run>();
        public const int MaxRunning = 64;
        public static int Running { get { return running.Count; } }

        /// <summary>Multiplier on the clock this runner fires its events on; a null rate means real time.</summary>
        public static Func<DataHandler, float> Rate;

        public static bool On { get { return MC_FrameCfg.TimelinesOn; } }

        /// <summary>Plays the timeline on a fresh run from wind-up.</summary>
        public static Run Play(MC_Timeline tl, DataHandler owner, UnitBlueprint bp = null, string slot = null)
        {
            return Start(tl, owner, bp, slot, false);
        }

        /// <summary>openActive: the Active phase lasts until EndActive instead of its own length.</summary>
        private static Run Start(MC_Timeline tl, DataHandler owner, UnitBlueprint bp, string slot, bool openActive)
        {
            // Returns null when timelines are off, the owner is dead or 64 runs are live; callers
            // must handle null.
            if (!On) return null;
            if (tl == null || !MC_PFx.Alive(owner)) return null;
            if (running.Count >= MaxRunning) return null;  // bounded
            Hook();
            tl.Sort();
            Run r = new Run
            {
                Timeline = tl,
                Owner = owner,
                Bp = bp,
                Slot = slot,
                Phase = Phase.WindUp,
                openActive = openActive,
                Aim = owner.mainRig != null ? owner.mainRig.transform.forward : Vector3.forward,
            };
            // StartCoroutine runs Drive up to its first yield right away, so time-zero wind-up
            // events fire here with the kit runner's owner set; finally restores it even if that
            // throws.
            running.Add(r);
            // The run is started with the owner set as the kit runner's owner.
            DataHandler prev = MC_KitRunner.Owner;
            MC_KitRunner.Owner = owner;
            try
            {
                MC_KitRunner.Instance.StartCoroutine(Drive(r));
            }
            finally
            {
                MC_KitRunner.Owner = prev;
            }
            return r;
        }

        private static IEnumerator Drive(Run r)
        {
            MC_Timeline tl = r.Timeline;
            for (Phase p = Phase.WindUp; p <= Phase.Recovery; p++)
            {
                r.Phase = p;
                r.PhaseTime = 0f;
                bool open = p == Phase.Active && r.openActive;
                float len = tl.Length(p);
                // Fired before the wait, so time-zero events fire even in a zero-length phase.
                Fire(r, p);
                // An open Active ignores its own length and waits for EndActive.
                while (!r.Cancelled && (open ? !r.activeEnded : r.PhaseTime < len))
                {
                    yield return null;
                    if (!MC_PFx.Alive(r.Owner)) { r.Cancelled = true; break; }
                    float dt = Time.deltaTime;
                    // A rate of 0 freezes the phase clock and the hit window; rates above 10 are
                    // capped.
                    if (Rate != null) dt *= Mathf.Clamp(Rate(r.Owner), 0f, 10f);
                    r.PhaseTime += dt;
                    if (r.hitboxLeft > 0f)
                    {
                        r.hitboxLeft -= dt;
                        // A failing tick is logged and the run goes on.
                        if (r.hitboxTick != null) try { r.hitboxTick(r); } catch (Exception e) { MC_Debug.Caught("timeline " + tl.Name + " hit window", e); }
                    }
                    Fire(r, p);
                }
                // A cancelled run fires none of its remaining events.
                if (r.Cancelled) break;
                // Events timed past the phase's end still fire as it ends: one at 1.2 s in a 1 s
                // wind-up fires at 1 s.
                FireRest(r, p);
            }
            Finish(r);
        }

        private static void Finish(Run r)
        {
            r.Phase = Phase.Done;
            r.hitboxLeft = 0f;
            r.hitboxTick = null;
            // Only a cancelled run that posed releases the pose here.
            if (r.Cancelled && r.posed) MC_Pose.Release(r.Owner);
            running.Remove(r);
        }

        private static void Fire(Run r, Phase p)
        {
            List<Ev> l = r.Timeline.events;
            // Stops at the first event of another phase or a later time; correct only because
            // events are sorted.
            while (r.next < l.Count && l[r.next].phase == p && l[r.next].at <= r.PhaseTime && !r.Cancelled)
            {
                Do(r, l[r.next]);
                r.next++;
            }
        }

        /// <summary>Fires every event left up to and including the given phase.</summary>
        private static void FireRest(Run r, Phase p)
        {
            List<Ev> l = r.Timeline.events;
            while (r.next < l.Count && (int)l[r.next].phase <= (int)p && !r.Cancelled)
            {
                Do(r, l[r.next]);
                r.next++;
            }
        }

        /// <summary>
        /// Each event's failure is caught and logged, so later events still fire.
        /// </summary>
        private static void Do(Run r, Ev e)
        {
            DataHandler d = r.Owner;
            try
            {
                switch (e.kind)
                {
                    case EvKind.Call:
                        if (e.call != null) e.call(r);
                        break;
                    case EvKind.Fx:
                        if (d != null && d.mainRig != null)
                        {
                            Vector3 at = d.torso != null ? d.torso.position : d.mainRig.position;
                            MC_FxRecipe.Play(e.name, at, r.Aim, Color.white, e.amount);
                        }
                        break;
                    case EvKind.Sound:
                        if (d != null && d.mainRig != null)
                            MC_Feel.PlayWords(e.name, e.words, d.mainRig.position, e.amount, 1f);
                        break;
                    case EvKind.Hitbox:
                        // The window takes the longer of what is left and the new length; the tick
                        // is replaced by the latest event's, even a null one.
                        r.hitboxLeft = Mathf.Max(r.hitboxLeft, e.seconds);
                        r.hitboxTick = e.call;
                        break;
                    case EvKind.State:
                        MC_CombatState.Set(d, e.state, e.seconds);
                        break;
                    case EvKind.Pose:
                        // A pose counts only when the ability animates and Play reports success.
                        if (MC_Pose.AbilityAnimates(r.Bp, r.Slot, true) && MC_Pose.Play(d, e.name, e.seconds, e.amount))
                            r.posed = true;
                        break;
                }
            }
            catch (Exception x) { MC_Debug.Caught("timeline " + r.Timeline.Name + " " + e.kind, x); }
        }

        /// <summary>Every running timeline of this unit stops at its next frame.
        /// staggerOnly ends only the timelines that cancel on stagger.</summary>
        public static void CancelAll(DataHandler d, bool staggerOnly = false)
        {
            // Only sets flags; each run ends and leaves the list in Finish, so the list is not
            // changed here.
            for (int i = 0; i < running.Count; i++)
            {
                Run r = running[i];
                if (r.Owner != d) continue;
                if (staggerOnly && !r.Timeline.CancelOnStagger) continue;
                r.Cancelled = true;
            }
        }

        private static bool hooked;
        private static void Hook()
        {
            // Subscribes once, on the first run started.
            if (hooked) return;
            hooked = true;
            MC_Hooks.Died += delegate(DataHandler d, Unit killer) { CancelAll(d); };
            MC_CombatState.OnStateChanged += delegate(DataHandler d, MC_CombatState.State s, bool on)
            { if (on && s == MC_CombatState.State.Staggered) CancelAll(d, true); };
        }

        /// <summary>The ability's own body with the timeline around it: the body starts after the
        /// wind-up, and the Active phase lasts until the body ends.</summary>
        public static IEnumerator Wrap(DataHandler owner, UnitBlueprint bp, string slot, MC_Timeline tl, IEnumerator body)
        {
            // The body comes back unchanged when timelines are off, no timeline is given or Start
            // refuses the run.
            if (body == null || !On || tl == null) return body;
            Run r = Start(tl, owner, bp, slot, true);
            return r == null ? body : Wrapped(r, body);
        }

        private static IEnumerator Wrapped(Run r, IEnumerator body)
        {
            while (!r.Cancelled && r.Phase == Phase.WindUp) yield return null;
            // A run cancelled during wind-up never starts the body.
            if (r.Cancelled) yield break;
            try
            {
                while (!r.Cancelled)
                {
                    bool more;
                    // A throwing body is treated as finished.
                    try { more = body.MoveNext(); }
                    catch (Exception e) { MC_Debug.Caught("timeline " + r.Timeline.Name + " body", e); more = false; }
                    if (!more) break;
                    // The body's own yield values pass through, so its waits keep their meaning.
                    yield return body.Current;
                }
            }
            finally
            {
                // The body returned or the wrapper was stopped: the Active phase ends either way.
                r.EndActive();
            }
        }

        /// <summary>Appends the unit's running timeline, or "none".</summary>
        public static void Describe(DataHandler d, StringBuilder sb)
        {
            // Only the first run of this unit in the list is described.
            for (int i = 0; i < running.Count; i++)
            {
                Run r = running[i];
                if (r.Owner != d) continue;
                sb.Append(r.Timeline.Name).Append(' ').Append(r.Phase).Append(' ')
                  .Append(r.PhaseTime.ToString("0.00"));
                if (r.Phase == Phase.Active && r.openActive) sb.Append(" s (until the move ends)");
                else sb.Append(" / ").Append(r.Timeline.Length(r.Phase).ToString("0.00")).Append(" s");
                if (r.HitboxOpen) sb.Append(", hit window open");
                return;
            }
            sb.Append("none");
        }
    }
}
