// Stand-in for the Unity engine (UnityEngine): MonoBehaviour, coroutines and their yield instructions, Time.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class MonoBehaviour : Behaviour
    {
        internal bool m_Awoken, m_OnEnabled, m_Started;
        internal readonly int m_Serial = StandIn.NextSerial();

        public MonoBehaviour() { }

        public static void print(object message) => Debug.Log(message);

        public Coroutine StartCoroutine(IEnumerator routine) => StandIn.StartCoroutine(this, routine, null);
        public void StopAllCoroutines() => StandIn.StopCoroutines(this, c => true);

        public void Invoke(string methodName, float time) => StandIn.AddInvoke(this, methodName, time, -1f);
        public void InvokeRepeating(string methodName, float time, float repeatRate) => StandIn.AddInvoke(this, methodName, time, repeatRate);
        public bool IsInvoking() => StandIn.IsInvoking(this, null);
        public bool IsInvoking(string methodName) => StandIn.IsInvoking(this, methodName);
    }

    public class YieldInstruction { }

    public sealed class Coroutine : YieldInstruction
    {
        internal MonoBehaviour m_Owner;
        internal IEnumerator m_Root;
        internal string m_Method;
        internal readonly Stack<IEnumerator> m_Stack = new Stack<IEnumerator>();
        internal object m_Wait;
        internal float m_WaitTime;
        internal int m_ReadyFrame;
        internal bool m_Done;
        internal Coroutine() { }
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal float m_Seconds;
        public WaitForSeconds(float seconds) { m_Seconds = seconds; }
    }
    public sealed class WaitForEndOfFrame : YieldInstruction { }
    public sealed class WaitForFixedUpdate : YieldInstruction { }

    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }
        public object Current => null;
        public bool MoveNext() => keepWaiting;
        public virtual void Reset() { }
    }
    public class WaitForSecondsRealtime : CustomYieldInstruction
    {
        float m_Until = -1f;
        public float waitTime { get; set; }
        public WaitForSecondsRealtime(float time) { waitTime = time; }
        public override bool keepWaiting
        {
            get
            {
                if (m_Until < 0f) m_Until = Time.realtimeSinceStartup + waitTime;
                bool wait = Time.realtimeSinceStartup < m_Until;
                if (!wait) m_Until = -1f;
                return wait;
            }
        }
        public override void Reset() { m_Until = -1f; }
    }

    public static class Time
    {
        internal static float s_Time, s_DeltaTime, s_UnscaledTime, s_UnscaledDeltaTime, s_FixedTime, s_LevelLoadTime, s_Realtime;
        internal static bool s_InFixed;
        static float s_TimeScale = 1f;
        static readonly System.Diagnostics.Stopwatch s_Clock = System.Diagnostics.Stopwatch.StartNew();
        static double s_ClockAtFrame;

        public static float time => s_InFixed ? s_FixedTime : s_Time;
        public static float deltaTime => s_InFixed ? fixedDeltaTime : s_DeltaTime;
        public static float unscaledTime => s_UnscaledTime;
        public static float unscaledDeltaTime => s_UnscaledDeltaTime;
        public static float fixedDeltaTime { get; set; } = 0.02f;
        public static float maximumDeltaTime { get; set; } = 1f / 3f;
        public static float timeScale { get => s_TimeScale; set => s_TimeScale = value < 0f ? 0f : value; }
        public static int frameCount { get; internal set; }
        public static bool inFixedTimeStep => s_InFixed;

        /// <summary>The host's clock: advances by each frame's dt, and with the wall clock inside a frame.</summary>
        public static float realtimeSinceStartup
        {
            get
            {
                lock (s_Clock)
                {
                    // The part added for time inside the current frame is capped at one second, so
                    // this clock comes from frame steps plus a bounded wall-clock offset rather
                    // than, as in Unity, the real wall clock alone.
                    float inFrame = (float)Math.Min(s_Clock.Elapsed.TotalSeconds - s_ClockAtFrame, 1.0);
                    float v = s_UnscaledTime + inFrame;
                    if (v > s_Realtime) s_Realtime = v;
                    return s_Realtime;
                }
            }
        }

        internal static void BeginFrame(float dt)
        {
            lock (s_Clock) { s_ClockAtFrame = s_Clock.Elapsed.TotalSeconds; if (s_Realtime < s_UnscaledTime + dt) s_Realtime = s_UnscaledTime + dt; }
            frameCount++;
            s_UnscaledDeltaTime = dt;
            s_UnscaledTime += dt;
            // dt is used exactly as given, and maximumDeltaTime is never applied. Unity caps a
            // frame's deltaTime at maximumDeltaTime.
            s_DeltaTime = dt * s_TimeScale;
            s_Time += s_DeltaTime;
        }
        internal static void Reset()
        {
            s_Time = s_DeltaTime = s_UnscaledTime = s_UnscaledDeltaTime = s_FixedTime = s_LevelLoadTime = s_Realtime = 0f;
            s_InFixed = false; s_TimeScale = 1f; fixedDeltaTime = 0.02f; maximumDeltaTime = 1f / 3f; frameCount = 0;
            lock (s_Clock) s_ClockAtFrame = s_Clock.Elapsed.TotalSeconds;
        }
    }
}
