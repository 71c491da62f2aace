// Stand-in for the Unity engine (UnityEngine): UnityEngine.Events (UnityEvent, UnityAction).
using System;
using System.Collections.Generic;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);
    public delegate void UnityAction<T0, T1>(T0 arg0, T1 arg1);
    public delegate void UnityAction<T0, T1, T2>(T0 arg0, T1 arg1, T2 arg2);

    /// <summary>Listeners run in the order added (a snapshot, so a listener may add or remove others).</summary>
    [Serializable]
    public abstract class UnityEventBase
    {
        /// <summary>
        /// Only listeners added by code are kept. Unity's UnityEvent also invokes persistent
        /// listeners set up in the Inspector, and this stub has no storage for them.
        /// </summary>
        internal readonly List<Delegate> calls = new List<Delegate>();
        public void RemoveAllListeners() => calls.Clear();
        protected void Add(Delegate d) { if (d != null) calls.Add(d); }
        protected void Fire(Action<Delegate> call)
        {
            foreach (Delegate d in calls.ToArray()) call(d);
        }
    }

    [Serializable]
    public class UnityEvent : UnityEventBase
    {
        public void AddListener(UnityAction call) => Add(call);
        public void Invoke() => Fire(d => ((UnityAction)d)());
    }

    [Serializable]
    public abstract class UnityEvent<T0> : UnityEventBase
    {
        public void AddListener(UnityAction<T0> call) => Add(call);
        public void Invoke(T0 arg0) => Fire(d => ((UnityAction<T0>)d)(arg0));
    }

    [Serializable]
    public abstract class UnityEvent<T0, T1, T2> : UnityEventBase
    {
        public void AddListener(UnityAction<T0, T1, T2> call) => Add(call);
        public void Invoke(T0 arg0, T1 arg1, T2 arg2) => Fire(d => ((UnityAction<T0, T1, T2>)d)(arg0, arg1, arg2));
    }
}
