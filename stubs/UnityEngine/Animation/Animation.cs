// Stand-in for Unity's UnityEngine.Animation, AnimationState and PlayMode: keeps a state per clip name and records what was played; animates nothing.
using System.Collections.Generic;

namespace UnityEngine
{
    public enum PlayMode
    {
        StopAll = 4,
    }

    public sealed class AnimationState
    {
        // Seconds; settable so the host can give a placeholder clip a length.
        public float length { get; set; }
        public float speed { get; set; } = 1f;
    }

    public sealed class Animation : Behaviour
    {
        readonly Dictionary<string, AnimationState> states = new Dictionary<string, AnimationState>();

        // Host-visible: the clip named by the last Play.
        public string lastPlayed;

        // The state of a clip, made on first use.
        public AnimationState this[string name]
        {
            get
            {
                if (!states.TryGetValue(name, out AnimationState state)) states[name] = state = new AnimationState();
                return state;
            }
        }

        /// <summary>
        /// Always true and nothing plays here; Unity returns false when the clip cannot be played.
        /// </summary>
        public bool Play(string animation, PlayMode mode)
        {
            lastPlayed = animation;
            return true;
        }
    }
}
