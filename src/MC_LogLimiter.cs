/*
 * Throttles repeated log lines. It patches UnityEngine.Logger's Log, LogFormat and LogException
 * overloads with prefixes that reduce each call to a text key and ask Allow whether the original
 * call may run. Each key has its own window, starting at its first sighting, in which the first
 * Allowed lines pass and the rest are counted as hidden. After Window seconds, Flush reports the
 * hidden count through MC_Log.Info.
 */
using System;
using System.Collections.Generic;
using HarmonyLib;
using UnityEngine;

namespace GarneNo
{
    // Some errors get logged in bursts of many identical lines a second. Keep
    // the first few of each line per time window and replace the rest with
    // one running total.
    public static class MC_LogLimiter
    {
        /// <summary>
        /// start opens the key's current window, count is the number of lines seen in it, hidden is
        /// the number suppressed since the last report, and sample is the key text used in that
        /// report.
        /// </summary>
        class Entry { public float start; public int count, hidden; public string sample; }
        static readonly Dictionary<string, Entry> seen = new Dictionary<string, Entry>();
        static bool reporting;
        static float nextSweep;
        /// <summary>
        /// Example: a burst of 50 identical lines shows 10 and hides 40. The hidden count is
        /// reported after 30 s, either by the next identical line or by a sweep.
        /// </summary>
        const int Allowed = 10;
        const float Window = 30f;
        /// <summary>
        /// HiddenTotal is only ever incremented here, so it counts suppressed lines since startup.
        /// </summary>
        public static int HiddenTotal;

        public static void Install(Harmony h)
        {
            try
            {
                var t = typeof(UnityEngine.Logger);
                var m1 = AccessTools.Method(t, "Log", new[] { typeof(LogType), typeof(object) });
                var m2 = AccessTools.Method(t, "Log", new[] { typeof(LogType), typeof(object), typeof(UnityEngine.Object) });
                var m3 = AccessTools.Method(t, "LogFormat", new[] { typeof(LogType), typeof(UnityEngine.Object), typeof(string), typeof(object[]) });
                var m4 = AccessTools.Method(t, "LogException", new[] { typeof(Exception), typeof(UnityEngine.Object) });
                if (m1 != null) h.Patch(m1, prefix: new HarmonyMethod(typeof(MC_LogLimiter), "PreLog"));
                if (m2 != null) h.Patch(m2, prefix: new HarmonyMethod(typeof(MC_LogLimiter), "PreLog"));
                if (m3 != null) h.Patch(m3, prefix: new HarmonyMethod(typeof(MC_LogLimiter), "PreFormat"));
                if (m4 != null) h.Patch(m4, prefix: new HarmonyMethod(typeof(MC_LogLimiter), "PreException"));
            }
            catch (Exception e) { Debug.LogWarning("UC++ : log limiter unavailable: " + e.Message); }
        }

        static bool PreLog(object message) { return Allow(message != null ? message.ToString() : "null"); }

        static bool PreFormat(string format, object[] args)
        {
            string text;
            // If formatting throws, the raw format string becomes the key, so the line is still
            // counted.
            try { text = args == null || args.Length == 0 ? format : string.Format(format, args); }
            catch (Exception) { text = format; }
            return Allow(text ?? "");
        }

        static bool PreException(Exception exception)
        {
            if (exception == null) return true;
            var stack = exception.StackTrace ?? "";
            int n = stack.IndexOf('\n');
            // The key combines exception type, message and the first stack line, so the same
            // exception from the same place groups together.
            return Allow(exception.GetType().Name + ": " + exception.Message + " @ " + (n > 0 ? stack.Substring(0, n) : stack));
        }

        static bool Allow(string text)
        {
            // While a summary is being written, every line passes, so the limiter's own report is
            // never counted or hidden.
            if (reporting) return true;
            try
            {
                float now = Time.realtimeSinceStartup;
                string key = text.Length > 200 ? text.Substring(0, 200) : text;
                Entry e;
                if (!seen.TryGetValue(key, out e))
                {
                    // Past 4000 keys the whole table is dropped, which bounds memory and restarts
                    // every window.
                    if (seen.Count > 4000) seen.Clear();
                    e = new Entry { start = now, sample = key };
                    seen[key] = e;
                }
                if (now - e.start > Window) { Flush(e); e.start = now; e.count = 0; }
                e.count++;
                // At most once per Window, a sweep reports keys that went quiet after being
                // throttled.
                if (now > nextSweep) { nextSweep = now + Window; Sweep(now); }
                if (e.count <= Allowed) return true;
                e.hidden++; HiddenTotal++;
                return false;
            }
            catch (Exception) { return true; }
        }

        static void Flush(Entry e)
        {
            if (e.hidden <= 0) return;
            int n = e.hidden; e.hidden = 0;
            reporting = true;
            try { MC_Log.Info("UC++ log limiter: hid " + n + " repeats of: " + e.sample); }
            finally { reporting = false; }
        }

        static void Sweep(float now)
        {
            foreach (var e in seen.Values) if (now - e.start > Window) Flush(e);
        }
    }
}
