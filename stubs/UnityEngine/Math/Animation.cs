// Stand-in for the Unity engine (UnityEngine): Animator and legacy Animation; they keep what is set and animate nothing.
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class AnimationClip : Object
    {
        public float length { get; set; }
        public WrapMode wrapMode { get; set; }
        public bool legacy { get; set; }
    }

    public class AnimationState
    {
        public string name { get; set; }
        public AnimationClip clip { get; set; }
        public bool enabled { get; set; }
        public float speed { get; set; } = 1f;
        public float time { get; set; }
        public float weight { get; set; }
        public WrapMode wrapMode { get; set; }
        public float length => clip != null ? clip.length : 0f;
        public float normalizedTime { get => length > 0f ? time / length : 0f; set => time = value * length; }
        internal AnimationState Copy() => (AnimationState)MemberwiseClone();
    }

    public class Animation : Behaviour, IEnumerable
    {
        private readonly List<AnimationState> m_States = new List<AnimationState>();

        public AnimationClip clip { get; set; }
        public WrapMode wrapMode { get; set; }
        public bool isPlaying { get { foreach (var s in m_States) if (s.enabled) return true; return false; } }
        public AnimationState this[string name] => m_States.Find(s => s.name == name);

        public bool Play() => clip != null && Play(clip.name);
        public bool Play(string animation)
        {
            AnimationState st = this[animation];
            if (st == null) return false;
            foreach (var s in m_States) s.enabled = false;
            st.enabled = true; st.time = 0f; st.weight = 1f;
            return true;
        }
        public bool IsPlaying(string name) => this[name]?.enabled == true;
        public void Stop() { foreach (var s in m_States) { s.enabled = false; s.time = 0f; } }
        public void Stop(string name) { AnimationState s = this[name]; if (s != null) { s.enabled = false; s.time = 0f; } }
        public IEnumerator GetEnumerator() => m_States.GetEnumerator();

        protected internal override void OnStandInClone(Component original)
        {
            for (int i = 0; i < m_States.Count; i++) m_States[i] = m_States[i].Copy();
        }
    }

    public class Animator : Behaviour
    {
        private readonly Dictionary<int, float> m_Floats = new Dictionary<int, float>();
        private readonly Dictionary<int, int> m_States = new Dictionary<int, int>();

        public float speed { get; set; } = 1f;

        public static int StringToHash(string name)
        {
            unchecked
            {
                int h = (int)2166136261;
                foreach (char c in name ?? "") h = (h ^ c) * 16777619;
                return h;
            }
        }

        public void SetFloat(string name, float value) => m_Floats[StringToHash(name)] = value;
        public void SetFloat(int id, float value) => m_Floats[id] = value;
        public float GetFloat(int id) => m_Floats.TryGetValue(id, out float v) ? v : 0f;

        public void Play(string stateName, int layer = -1, float normalizedTime = float.NegativeInfinity) => Play(StringToHash(stateName), layer, normalizedTime);
        /// <summary>
        /// Only the state hash is recorded for each layer, and a negative layer is stored under 0.
        /// normalizedTime is ignored here, while Unity uses it to set where the state starts
        /// playing.
        /// </summary>
        public void Play(int stateNameHash, int layer = -1, float normalizedTime = float.NegativeInfinity) => m_States[layer < 0 ? 0 : layer] = stateNameHash;
        /// <summary>
        /// Update has an empty body in this stub, so no state, time or parameter ever changes.
        /// Unity's Animator.Update(deltaTime) advances the animator by deltaTime.
        /// </summary>
        public void Update(float deltaTime) { }
    }
}
