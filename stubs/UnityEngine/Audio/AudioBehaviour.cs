// Stand-in for Unity's UnityEngine.AudioBehaviour: the base of audio components.
namespace UnityEngine
{
    public class AudioBehaviour : Behaviour
    {
    }
}
