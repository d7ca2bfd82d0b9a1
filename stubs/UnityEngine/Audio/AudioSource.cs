// Stand-in for Unity's UnityEngine.AudioSource: keeps its settings and what it was told to play; sounds nothing.
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class AudioSource : AudioBehaviour
    {
        public AudioClip clip { get; set; }
        public bool loop { get; set; }
        public bool mute { get; set; }
        public float pitch { get; set; } = 1f;
        public bool playOnAwake { get; set; } = true;
        public float spatialBlend { get; set; }
        public float volume { get; set; } = 1f;

        // True from Play() until Stop() (no clip ever ends by itself).
        public bool isPlaying { get; private set; }

        // Host-visible: every clip given to PlayOneShot, in order.
        public List<AudioClip> playedOneShots = new List<AudioClip>();

        public void Play() { isPlaying = true; }
        public void Stop() { isPlaying = false; }
        public void PlayOneShot(AudioClip clip) { playedOneShots.Add(clip); }
    }
}
