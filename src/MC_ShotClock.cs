using System;
using System.Collections.Generic;
using System.Reflection;
using HarmonyLib;
using UnityEngine;

namespace GarneNo
{
    /// <summary>
    /// Decorative lifetimes held in step with the things they belong to.
    /// </summary>
    public static class MC_ShotClock
    {
        /// <summary>
        /// One held object. rate is the share of normal speed its timers run at (0 stops them).
        /// until is the Time.time at which an unpinned hold lapses. timers is the snapshot taken
        /// when the entry was made.
        /// </summary>
        class Entry
        {
            public GameObject go;
            public float rate, until;
            public bool pinned;
            public Component[] timers;
        }
        /// <summary>
        /// Both maps must agree: every timer in byTimer points at an entry still held in entries.
        /// </summary>
        static readonly Dictionary<GameObject, Entry> entries = MC_BattleReset.Track(new Dictionary<GameObject, Entry>());
        static readonly Dictionary<Component, Entry> byTimer = MC_BattleReset.Track(new Dictionary<Component, Entry>());
        /// <summary>
        /// Kept in unscaled time so sweeping goes on while Time.timeScale is 0.
        /// </summary>
        static float nextSweep;
        /// <summary>
        /// Fields of DelayEvent's nested enumerator, found by name in Install; they stay null when
        /// it is not found.
        /// </summary>
        static FieldInfo delayThis;
        static FieldInfo delayState;
        static FieldInfo delayTime;

        // The world clock: a rate per root object, supplied by a provider.  Effects
        // and the timers of the thing they belong to share the same clock.
        static readonly Dictionary<int, float> rateCache = new Dictionary<int, float>();
        /// <summary>
        /// Starts at -1 so the first call always clears the cache.
        /// </summary>
        static int rateFrame = -1;
        public static Func<Component, float> RateProvider;   // 1 - slow - time stop
        public static bool WorldSlow;
        // WaitForSeconds counts in ordinary time, so a yielded wait is replaced by
        // one that counts in world time.
        static FieldInfo waitSeconds;
        /// <summary>
        /// A per-component fraction of a frame owed to sliced timers, keyed by instance id.
        /// </summary>
        static readonly Dictionary<int, float> slices = new Dictionary<int, float>();

        // Cached per frame and root, never per timer: every timer of the battle
        // asks each frame, so one provider call per root is enough.
        //
        // An exception from the provider falls back to full rate: a broken patch
        // must not be worse than no slow machine.
        public static float RateOf(Component c)
        {
            if (!WorldSlow || RateProvider == null || c == null) return 1f;
            // Emptied once per frame, so a rate change shows from the next frame on.
            if (rateFrame != Time.frameCount) { rateFrame = Time.frameCount; rateCache.Clear(); }
            // Keyed by root, so every child of one unit shares one rate and one provider call.
            int id = c.transform.root.GetInstanceID();
            if (rateCache.TryGetValue(id, out float cached)) return cached;
            // Out-of-range provider values are clamped, e.g. 1.5 becomes 1, so a timer can never
            // run faster than normal.
            try { cached = Mathf.Clamp01(RateProvider(c)); }
            catch (Exception e) { MC_PatchGuard.Fail("MC_ShotClock.RateOf", e); cached = 1f; }
            // The fallback 1 is cached as well, so a failing provider is reported at most once per
            // root per frame.
            rateCache[id] = cached;
            return cached;
        }

        /// <summary>
        /// An unpinned hold's own rate comes first. Otherwise, while the world clock runs, the
        /// root's world rate applies. Without it the entry's rate applies, or 1 when there is no
        /// entry.
        /// </summary>
        static float TimerRate(Component c, Entry e)
        {
            if (e != null && !e.pinned) return e.rate;
            // A timer without a hold follows the world directly.
            if (WorldSlow && RateProvider != null) return RateOf(c);
            return e == null ? 1f : e.rate;
        }
        /// <summary>
        /// Pin and Unpin pair up: a pin lasts until Unpin or until the sweep finds the object
        /// inactive.
        /// </summary>
        public static void Pin(GameObject go) => Set(go, 0f, float.MaxValue, true);   // timeStop: timers fully held
        public static void Unpin(GameObject go)
        {
            if (go != null && entries.TryGetValue(go, out var e)) Remove(e);
        }
        /// <summary>
        /// Hold(go, 0.5f) at Time.time 10 keeps half speed until 10.3.
        /// </summary>
        public static void Hold(GameObject go, float rate, float seconds = 0.3f) => Set(go, rate, Time.time + seconds, false);
        static void Set(GameObject go, float rate, float until, bool pinned)
        {
            if (go == null) return;
            // The first hold scans children, inactive ones too. Timers added later are not covered
            // until the entry is dropped and made again.
            if (!entries.TryGetValue(go, out var e))
            {
                var timers = new List<Component>();
                foreach (var t in go.GetComponentsInChildren<RemoveAfterSeconds>(true)) timers.Add(t);
                foreach (var t in go.GetComponentsInChildren<DelayEvent>(true)) timers.Add(t);
                // An object with no timers gets no entry and costs nothing later.
                if (timers.Count == 0) return;
                entries[go] = e = new Entry { go = go, rate = 1f, timers = timers.ToArray() };
                foreach (var t in e.timers) byTimer[t] = e;
            }
            // A pinned owner-wide freeze is never shortened by a spell's 0.3 s hold.
            if (e.pinned && !pinned) return;
            // A pin is only ever set here; only Remove clears it.
            e.pinned |= pinned;
            // The latest rate replaces the earlier one: a hold at 0.2 followed by one at 0.6
            // leaves 0.6.
            e.rate = Mathf.Clamp01(rate);
            // A shorter hold never cuts a longer one short: until 12, then a hold ending at 11,
            // stays 12.
            e.until = Mathf.Max(e.until, until);
        }
        static void Remove(Entry e)
        {
            entries.Remove(e.go);
            foreach (var t in e.timers) if (t != null) byTimer.Remove(t);
        }

        // Twice a second, dead and expired entries are dropped.
        internal static void Sweep()
        {
            // Runs at most every 0.5 s of unscaled time, and only while entries exist.
            if (entries.Count == 0 || Time.unscaledTime < nextSweep) return;
            nextSweep = Time.unscaledTime + 0.5f;
            List<Entry> dead = null;
            // Inactive objects are dropped whether pinned or not; expiry is judged in scaled time.
            foreach (var e in entries.Values)
                if (e.go == null || !e.go.activeInHierarchy || (!e.pinned && Time.time > e.until))
                    (dead ?? (dead = new List<Entry>())).Add(e);
            // Removal waits until after the loop, because changing a Dictionary while enumerating
            // it throws.
            if (dead != null) foreach (var e in dead)
            {
                // A destroyed object's timers compare equal to null, which Remove's check would
                // skip, so they are removed here regardless.
                if (e.go == null) { foreach (var t in e.timers) byTimer.Remove(t); entries.Remove(e.go); }
                else Remove(e);
            }
        }

        internal static void Install(Harmony h)
        {
            var rm = AccessTools.Method(typeof(RemoveAfterSeconds), "Update");
            if (rm != null) h.Patch(rm, prefix: new HarmonyMethod(typeof(MC_ShotClock), nameof(RemoveStep)));
            // Its nested enumerator is private; find it by name and field shape once.
            foreach (var t in typeof(DelayEvent).GetNestedTypes(BindingFlags.NonPublic))
            {
                // Only the first matching nested type is used (see the break below).
                if (!t.Name.StartsWith("<DelayTheEvent>")) continue;
                var flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
                delayThis = t.GetField("<>4__this", flags);
                delayState = t.GetField("<>1__state", flags);
                // The local's suffix varies, so it is matched by prefix and float type; if several
                // match, the last one wins.
                foreach (var f in t.GetFields(flags))
                    if (f.Name.StartsWith("<t>5__") && f.FieldType == typeof(float)) delayTime = f;
                var move = AccessTools.Method(t, "MoveNext");
                // Without all three fields the enumerator is left unpatched and DelayEvent runs on
                // plain time.
                if (move != null && delayThis != null && delayState != null && delayTime != null)
                    h.Patch(move, prefix: new HarmonyMethod(typeof(MC_ShotClock), nameof(DelayStep)));
                break;
            }
            InstallWorldClock(h);
        }

        // A slow that quickened the world would be no penalty at all, so these
        // clocks travel with time instead of outrunning it.
        static readonly string[] SlicedUpdates = {
            "ConditionalEvent", "KillAfterSeconds", "CountEvent", "Counter", "EnableComponentAfterSeconds",
            "DamageOverTimeEffect", "StunEffect", "AttackSpeedOverTimeEffect", "FearEffect", "PotionEffect",
            "Effect_IceArrow", "SinkOnDeath", "ExplosionRadiusCurve", "SphereRadiusChange",
            "TrailRendererOverTime", "ShaderParamaterAnimation", "StormCloud", "Charges", "HealthTransfer",
            "AssassinPoofEffect" };
        /// <summary>
        /// Types whose coroutines have their yielded WaitForSeconds swapped; some also appear in
        /// SlicedUpdates.
        /// </summary>
        static readonly string[] ScaledWaits = {
            "ConditionalEvent", "SpawnObject", "ExplosionSpawnObject", "StunEffect", "Explosion",
            "Effect_IceArrow", "Charges", "HealthTransfer", "AssassinPoofEffect",
            "EventSequence", "SpellSequence", "ParentSpell", "ProjectileHit", "CopySelf",
            "BlinkDagger", "DarkPHands", "VapireBite", "ReviveStick" };
        /// <summary>
        /// Per enumerator type, [&lt;&gt;2__current, &lt;&gt;4__this]. Null results are cached too,
        /// so a type lacking them is probed only once.
        /// </summary>
        static readonly Dictionary<Type, FieldInfo[]> coFields = new Dictionary<Type, FieldInfo[]>();

        static void InstallWorldClock(Harmony h)
        {
            int sliced = 0, scaled = 0;
            // If this private field is missing, no coroutine wait is patched (see the check
            // below).
            waitSeconds = typeof(WaitForSeconds).GetField("m_Seconds", BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public);
            var slow = new HarmonyMethod(typeof(MC_ShotClock), nameof(Slice));
            foreach (var n in SlicedUpdates)
            {
                try
                {
                    var t = typeof(DelayEvent).Assembly.GetType(n);
                    var m = t != null ? AccessTools.DeclaredMethod(t, "Update") : null;
                    // Only an Update the type declares itself is a distinct method to patch.
                    if (m == null || m.IsAbstract) continue;
                    h.Patch(m, prefix: slow);
                    sliced++;
                }
                catch (Exception e) { UnityEngine.Debug.LogWarning("UC++ : world clock: " + n + ".Update not patched: " + e.Message); }
            }
            if (waitSeconds != null)
            {
                var fn = new HarmonyMethod(typeof(MC_ShotClock), nameof(ScaleWait));
                foreach (var n in ScaledWaits)
                {
                    try
                    {
                        var t = typeof(DelayEvent).Assembly.GetType(n);
                        if (t == null) continue;
                        foreach (var nested in t.GetNestedTypes(BindingFlags.Public | BindingFlags.NonPublic))
                        {
                            // Every nested enumerator of the type is covered, not just one
                            // coroutine.
                            if (!nested.Name.StartsWith("<") || !typeof(System.Collections.IEnumerator).IsAssignableFrom(nested)) continue;
                            var mv = AccessTools.Method(nested, "MoveNext");
                            // A postfix, so the value just yielded is already in <>2__current,
                            // ready to be swapped.
                            if (mv != null) { h.Patch(mv, postfix: fn); scaled++; }
                        }
                    }
                    catch (Exception e) { UnityEngine.Debug.LogWarning("UC++ : world clock: " + n + " waits not patched: " + e.Message); }
                }
            }
            MC_Log.Info("UC++ : world clock: " + sliced + " timer updates, " + scaled + " coroutine waits follow time stops and slow motion");
        }

        // Rate is taken per root.  Sliced timers run once every 1/rate frames, so
        // their per-frame steps are spread over a matching stretch of world time.
        static bool Slice(MonoBehaviour __instance)
        {
            if (!WorldSlow) return true;
            float rate = RateOf(__instance);
            // Rates within 0.001 of 1 count as full speed.
            if (rate >= 0.999f) return true;
            // Kept per component, not per root, so each timer keeps its own phase.
            int id = __instance.GetInstanceID();
            slices.TryGetValue(id, out float acc);
            acc += rate;
            // At rate 0.25 the sum goes 0.25, 0.5, 0.75, 1.0, so Update runs every fourth frame.
            // At rate 0 it never runs. Returning false skips the original Update.
            if (acc >= 1f) { slices[id] = acc - 1f; return true; }
            slices[id] = acc;
            return false;
        }

        // A WaitForSeconds the coroutine has just yielded is swapped for a wait
        // counted in its owner's world time.
        //
        // The owner is whatever component is stored as <>4__this.  Enumerators
        // without one keep their ordinary wait.
        static void ScaleWait(object __instance)
        {
            // Only waits yielded while the world clock runs are swapped; an earlier wait keeps
            // counting in ordinary time.
            if (!WorldSlow) return;
            try
            {
                var type = __instance.GetType();
                if (!coFields.TryGetValue(type, out var f))
                {
                    var flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
                    coFields[type] = f = new[] { type.GetField("<>2__current", flags), type.GetField("<>4__this", flags) };
                }
                if (f[0] == null || f[1] == null) return;
                if (!(f[0].GetValue(__instance) is WaitForSeconds w)) return;
                if (!(f[1].GetValue(__instance) is Component owner) || owner == null) return;
                // The length is kept but counted in world time: a 2 s wait at rate 0.5 lasts 4 s.
                f[0].SetValue(__instance, new MC_WorldWait(owner, (float)waitSeconds.GetValue(w)));
            }
            catch (Exception e) { MC_PatchGuard.Fail("MC_ShotClock.ScaleWait", e); }
        }

        internal static void ClearSlices() { slices.Clear(); rateCache.Clear(); }

        static void RemoveStep(RemoveAfterSeconds __instance, ref float ___counter)
        {
            // With no entry, the timer is only touched while the world clock runs.
            if (entries.Count == 0 || !byTimer.TryGetValue(__instance, out var e))
            {
                e = null;
                if (!WorldSlow) return;
            }
            // An expired hold is dropped on first touch instead of waiting for the sweep; this
            // frame then runs at normal speed.
            if (e != null && !e.pinned && Time.time > e.until) { Remove(e); return; }
            float rate = TimerRate(__instance, e);
            if (rate >= 1f) return;
            // Offset the share of this frame the timer is not owed.
            ___counter += Time.deltaTime * (1f - rate);
        }

        static void DelayStep(object __instance)
        {
            if (entries.Count == 0 && !WorldSlow) return;
            try
            {
                // Only the waiting state is stepped; the first run keeps its normal time.
                if ((int)delayState.GetValue(__instance) != 1) return;
                if (!(delayThis.GetValue(__instance) is DelayEvent d) || d == null) return;
                if (!byTimer.TryGetValue(d, out var e))
                {
                    e = null;
                    if (!WorldSlow) return;
                }
                if (e != null && !e.pinned && Time.time > e.until) { Remove(e); return; }
                float rate = TimerRate(d, e);
                if (rate >= 1f) return;
                float t = (float)delayTime.GetValue(__instance);
                // Clamped at 0. With deltaTime 0.02 and rate 0.25, t drops by 0.015 this frame.
                delayTime.SetValue(__instance, Mathf.Max(0f, t - Time.deltaTime * (1f - rate)));
            }
            catch (Exception e) { MC_PatchGuard.Fail("MC_ShotClock.DelayStep", e); }
        }
    }

    // A yield instruction that waits in world-scaled time: while the owner's
    // world is stopped or slowed, the wait advances at that rate.
    public sealed class MC_WorldWait : CustomYieldInstruction
    {
        readonly Component owner;
        readonly float seconds;
        float waited;
        /// <summary>
        /// Guards against adding time twice when keepWaiting is read more than once in a frame.
        /// </summary>
        int lastFrame = -1;
        public MC_WorldWait(Component owner, float seconds) { this.owner = owner; this.seconds = seconds; }
        public override bool keepWaiting
        {
            get
            {
                // A destroyed owner ends the wait at once rather than leaving it hanging.
                if (owner == null) return false;
                if (lastFrame != Time.frameCount)
                {
                    lastFrame = Time.frameCount;
                    // At rate 0 nothing is added, so the wait holds through a time stop.
                    waited += Time.deltaTime * MC_ShotClock.RateOf(owner);
                }
                return waited < seconds;
            }
        }
    }
}
