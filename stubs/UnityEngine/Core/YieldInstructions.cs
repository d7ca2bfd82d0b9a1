// Stand-in for Unity's yield instructions: YieldInstruction, Coroutine, WaitForSeconds, WaitForEndOfFrame and AsyncOperation (a scene load in progress).
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public class YieldInstruction
    {
    }

    public sealed class Coroutine : YieldInstruction
    {
        internal bool m_Done;

        internal Coroutine() { }
    }

    // Waits this many seconds of scaled time.
    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float m_Seconds;

        public WaitForSeconds(float seconds) { m_Seconds = seconds; }
    }

    public sealed class WaitForEndOfFrame : YieldInstruction
    {
        public WaitForEndOfFrame() { }
    }

    public class AsyncOperation : YieldInstruction
    {
        internal string m_SceneName;
        internal LoadSceneMode m_Mode;
        internal bool m_Immediate; // SceneManager.LoadScene: no 0.9 stage

        internal AsyncOperation() { }

        public bool allowSceneActivation { get; set; } = true;

        public bool isDone { get; internal set; }

        public float progress { get; internal set; }
    }
}
