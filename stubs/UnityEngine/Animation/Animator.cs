// Stand-in for Unity's UnityEngine.Animator: records the last state played; animates nothing,
// but fires the animation events of the state's clip as Unity does.
using System.Collections.Generic;

namespace UnityEngine
{
    public class Animator : Behaviour
    {
        // Host-visible: the state named by the last Play or CrossFade.
        public string lastPlayed;

        // Host-facing: the events of each state's clip (Unity keeps them in the AnimationClip asset): `time` seconds
        // into the state, `function` is called on the scripts of this object.
        public Dictionary<string, List<KeyValuePair<float, string>>> events = new Dictionary<string, List<KeyValuePair<float, string>>>();

        [System.NonSerialized] float m_Elapsed;
        [System.NonSerialized] int m_Fired;
        [System.NonSerialized] int m_Plays;
        internal static readonly List<Animator> s_Playing = new List<Animator>();

        public void AddEvent(string stateName, float time, string function)
        {
            if (!events.ContainsKey(stateName)) events[stateName] = new List<KeyValuePair<float, string>>();
            events[stateName].Add(new KeyValuePair<float, string>(time, function));
            events[stateName].Sort((a, b) => a.Key.CompareTo(b.Key));
        }

        public void Play(string stateName) { Begin(stateName); }
        public void Play(string stateName, int layer, float normalizedTime) { Begin(stateName); }
        public void CrossFade(string stateName, float normalizedTransitionDuration) { Begin(stateName); }
        public void SetTrigger(string name) { }

        void Begin(string stateName)
        {
            lastPlayed = stateName;
            m_Elapsed = 0;
            m_Fired = 0;
            m_Plays++;
            if (events.ContainsKey(stateName) && !s_Playing.Contains(this)) s_Playing.Add(this);
        }

        // After the frame's Update: the events whose time has come, on animators of active objects
        internal static void Advance(float deltaTime)
        {
            foreach (Animator a in s_Playing.ToArray())
            {
                List<KeyValuePair<float, string>> list;
                if (a == null || !a.events.TryGetValue(a.lastPlayed, out list) || a.m_Fired >= list.Count) { s_Playing.Remove(a); continue; }
                if (!a.enabled || !a.gameObject.activeInHierarchy) continue;
                a.m_Elapsed += deltaTime;
                int play = a.m_Plays;
                while (a.m_Plays == play && a.m_Fired < list.Count && list[a.m_Fired].Key <= a.m_Elapsed)
                {
                    string function = list[a.m_Fired++].Value;
                    foreach (MonoBehaviour b in a.GetComponents<MonoBehaviour>()) EngineLoop.Call(b, function);
                }
            }
        }
    }
}
