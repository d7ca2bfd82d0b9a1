// Stand-in for Unity's UnityEngine.Object: the base of everything the engine owns, with Unity's null rule (a destroyed object equals null and is false).
using System;

namespace UnityEngine
{
    public class Object
    {
        static int s_LastID;
        [NonSerialized] internal int m_InstanceID = ++s_LastID;
        [NonSerialized] internal bool m_Destroyed;
        [NonSerialized] string m_Name;

        public Object() { }

        // A component's name is its GameObject's name, as in Unity.
        public string name
        {
            // In this stub, reading the name of a destroyed object still returns a value, whereas
            // Unity throws.
            get { return this is Component c && (object)c.m_GameObject != null ? c.m_GameObject.name : m_Name; }
            set { if (this is Component c && (object)c.m_GameObject != null) c.m_GameObject.name = value; else m_Name = value; }
        }

        static bool IsNull(Object o) => (object)o == null || o.m_Destroyed;

        public static bool operator ==(Object x, Object y)
        {
            bool xNull = IsNull(x), yNull = IsNull(y);
            if (xNull || yNull) return xNull && yNull;
            return ReferenceEquals(x, y);
        }

        public static bool operator !=(Object x, Object y) => !(x == y);

        public static implicit operator bool(Object exists) => !IsNull(exists);

        public override bool Equals(object other) => other is Object o ? this == o : other == null && m_Destroyed;

        public override int GetHashCode() => m_InstanceID;

        public override string ToString() => (m_Destroyed ? "null" : name) + " (" + GetType().FullName + ")";

        // Destroyed at the end of the current frame.
        public static void Destroy(Object obj) => EngineLoop.DestroyLater(obj);

        public static void DestroyImmediate(Object obj) => EngineLoop.DestroyNow(obj);

        public static void DontDestroyOnLoad(Object target) => SceneManagement.SceneManager.DontDestroy(target);

        public static T Instantiate<T>(T original) where T : Object => (T)Cloner.Clone(original, false, default, default);

        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object =>
            (T)Cloner.Clone(original, true, position, rotation);

        public static T FindObjectOfType<T>() where T : Object
        {
            T[] all = EngineLoop.FindAll<T>(true);
            return all.Length > 0 ? all[0] : null;
        }

        public static T[] FindObjectsOfType<T>() where T : Object => EngineLoop.FindAll<T>(false);
    }
}
