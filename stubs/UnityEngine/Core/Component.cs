// Stand-in for Unity's UnityEngine.Component, Behaviour, MonoBehaviour and ScriptableObject: what is attached to a GameObject, and the game's scripts.
using System;
using System.Collections;

namespace UnityEngine
{
    public class Component : Object
    {
        [NonSerialized] internal GameObject m_GameObject;
        // Lifecycle state the engine keeps for MonoBehaviours.
        [NonSerialized] internal bool m_Awoken, m_OnEnabled, m_Started, m_Pending, m_Destroying;

        public GameObject gameObject => m_GameObject;

        public Transform transform => m_GameObject.transform;

        public bool CompareTag(string tag) => m_GameObject.CompareTag(tag);

        public T GetComponent<T>() => m_GameObject.GetComponent<T>();

        public T GetComponentInChildren<T>() => m_GameObject.GetComponentInChildren<T>();

        public T GetComponentInChildren<T>(bool includeInactive) => m_GameObject.GetComponentInChildren<T>(includeInactive);

        public T GetComponentInParent<T>() => m_GameObject.GetComponentInParent<T>();

        public T[] GetComponents<T>() => m_GameObject.GetComponents<T>();

        public T[] GetComponentsInChildren<T>() => m_GameObject.GetComponentsInChildren<T>();
    }

    public class Behaviour : Component
    {
        bool m_Enabled = true;

        // OnEnable / OnDisable follow a change, as in Unity.
        public virtual bool enabled
        {
            get => m_Enabled;
            set
            {
                if (m_Enabled == value) return;
                m_Enabled = value;
                if (this is MonoBehaviour b && (object)m_GameObject != null) EngineLoop.Refresh(b);
            }
        }
    }

    public class MonoBehaviour : Behaviour
    {
        public Coroutine StartCoroutine(IEnumerator routine) => EngineLoop.StartCoroutine(this, routine);

        public void StopAllCoroutines() => EngineLoop.StopRoutines(this);

        public static void print(object message) => Debug.Log(message);
    }

    /// <summary>
    /// Nothing is added to Object here, so this class has no ScriptableObject.CreateInstance, which
    /// Unity's class offers for making instances.
    /// </summary>
    public class ScriptableObject : Object
    {
    }
}
