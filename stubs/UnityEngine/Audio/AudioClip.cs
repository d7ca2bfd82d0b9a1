// Stand-in for Unity's UnityEngine.AudioClip: a sound asset with no samples; its length is whatever the host sets.
namespace UnityEngine
{
    public sealed class AudioClip : Object
    {
        // Seconds; settable so the host can give placeholder clips a length.
        public float length { get; set; }

        public bool LoadAudioData() => true;
    }
}
