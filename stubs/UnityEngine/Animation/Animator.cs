// Stand-in for Unity's UnityEngine.Animator: records the last state played and the last trigger set; animates nothing.
namespace UnityEngine
{
    public class Animator : Behaviour
    {
        // Host-visible: the state named by the last Play or CrossFade, and the last trigger set.
        public string lastPlayed;
        public string lastTrigger;

        public void Play(string stateName) { lastPlayed = stateName; }
        public void Play(string stateName, int layer, float normalizedTime) { lastPlayed = stateName; }
        public void CrossFade(string stateName, float normalizedTransitionDuration) { lastPlayed = stateName; }
        public void SetTrigger(string name) { lastTrigger = name; }
    }
}
