// Stand-in for Unity's UnityEngine.GameObject: a named, tagged holder of components in the Transform hierarchy, active or not.
using System;
using System.Collections.Generic;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public sealed class GameObject : Object
    {
        [NonSerialized] internal readonly List<Component> m_Components = new List<Component>();
        [NonSerialized] internal bool m_Active = true, m_IsAsset, m_Destroying;
        [NonSerialized] internal SceneData m_Scene; // meaningful for root objects
        Transform m_Transform;
        string m_Tag = "Untagged";

        public GameObject(string name)
        {
            this.name = name;
            m_Scene = SceneManager.CreationScene;
            m_Transform = new Transform();
            m_Transform.m_GameObject = this;
            m_Components.Add(m_Transform);
            EngineLoop.s_GameObjects.Add(this);
        }

        public GameObject gameObject => this;

        public Transform transform => m_Transform;

        /// <summary>
        /// Any string is accepted as a tag in this stub, while Unity throws when the tag has not
        /// been defined in the project's tag list.
        /// </summary>
        public string tag { get => m_Tag; set => m_Tag = value; }

        public bool CompareTag(string tag) => m_Tag == tag;

        public bool activeSelf => m_Active;

        // As Unity: active itself and all its parents (prefab assets too: they are just never live).
        public bool activeInHierarchy
        {
            get
            {
                for (Transform t = m_Transform; (object)t != null; t = t.m_Parent)
                    if (!t.m_GameObject.m_Active) return false;
                return true;
            }
        }

        public void SetActive(bool value)
        {
            if (m_Active == value) return;
            m_Active = value;
            EngineLoop.RefreshTree(this);
        }

        public T AddComponent<T>() where T : Component => (T)AddComponentInternal(typeof(T));

        public Component AddComponent(Type componentType) => AddComponentInternal(componentType);

        internal Component AddComponentInternal(Type type)
        {
            if (type == typeof(Transform)) return m_Transform;
            if (type == typeof(RectTransform)) return m_Transform as RectTransform ?? ReplaceTransform();
            var c = (Component)Activator.CreateInstance(type, true);
            c.m_GameObject = this;
            m_Components.Add(c);
            if (c is MonoBehaviour b)
            {
                EngineLoop.s_Behaviours.Add(b);
                EngineLoop.Refresh(b);
            }
            return c;
        }

        // A RectTransform takes the Transform's place, keeping its parent, children and local values.
        RectTransform ReplaceTransform()
        {
            Transform old = m_Transform;
            var rt = new RectTransform();
            rt.m_GameObject = this;
            rt.m_LocalPosition = old.m_LocalPosition;
            rt.m_LocalRotation = old.m_LocalRotation;
            rt.m_LocalScale = old.m_LocalScale;
            rt.m_Parent = old.m_Parent;
            if ((object)old.m_Parent != null) old.m_Parent.m_Children[old.m_Parent.m_Children.IndexOf(old)] = rt;
            foreach (Transform child in old.m_Children) child.m_Parent = rt;
            rt.m_Children.AddRange(old.m_Children);
            old.m_Children.Clear();
            m_Components[0] = rt;
            m_Transform = rt;
            old.m_Destroyed = true;
            return rt;
        }

        internal GameObject Root
        {
            get
            {
                Transform t = m_Transform;
                while ((object)t.m_Parent != null) t = t.m_Parent;
                return t.m_GameObject;
            }
        }

        internal bool IsAsset => Root.m_IsAsset;

        public T GetComponent<T>()
        {
            foreach (Component c in m_Components) if (c is T t) return t;
            return default;
        }

        public T[] GetComponents<T>()
        {
            var list = new List<T>();
            foreach (Component c in m_Components) if (c is T t) list.Add(t);
            return list.ToArray();
        }

        // Self and children, depth first, on active objects only (Unity's default).
        public T GetComponentInChildren<T>()
        {
            T[] all = GetComponentsInChildren<T>();
            return all.Length > 0 ? all[0] : default;
        }

        public T[] GetComponentsInChildren<T>()
        {
            var list = new List<T>();
            if (activeInHierarchy) Collect(this, list);
            return list.ToArray();
        }

        public T GetComponentInChildren<T>(bool includeInactive)
        {
            var list = new List<T>();
            if (includeInactive || activeInHierarchy) Collect(this, list, includeInactive);
            return list.Count > 0 ? list[0] : default;
        }

        static void Collect<T>(GameObject go, List<T> list, bool includeInactive = false)
        {
            foreach (Component c in go.m_Components) if (c is T t) list.Add(t);
            foreach (Transform child in go.m_Transform.m_Children)
                if (includeInactive || child.m_GameObject.m_Active) Collect(child.m_GameObject, list, includeInactive);
        }

        // Self and parents, on active objects only.
        public T GetComponentInParent<T>()
        {
            for (Transform t = m_Transform; (object)t != null; t = t.m_Parent)
            {
                if (!t.m_GameObject.activeInHierarchy) continue;
                foreach (Component c in t.m_GameObject.m_Components) if (c is T found) return found;
            }
            return default;
        }

        // By name among active objects; a name with '/' is a path down the hierarchy ('/' first: from a root).
        public static GameObject Find(string name)
        {
            string[] parts = name.Split('/', StringSplitOptions.RemoveEmptyEntries);
            if (parts.Length == 0) return null;
            string rest = string.Join("/", parts, 1, parts.Length - 1);
            foreach (GameObject g in EngineLoop.s_GameObjects.ToArray())
            {
                if (!EngineLoop.Live(g) || g.name != parts[0]) continue;
                if (name.StartsWith("/") && (object)g.m_Transform.m_Parent != null) continue;
                Transform t = rest.Length == 0 ? g.m_Transform : g.m_Transform.FindChild(rest);
                if ((object)t != null && EngineLoop.Live(t.m_GameObject)) return t.m_GameObject;
            }
            return null;
        }

        /// <summary>
        /// A tag that has not been defined gives an empty array in this stub, while Unity throws
        /// for it.
        /// </summary>
        public static GameObject[] FindGameObjectsWithTag(string tag)
        {
            var list = new List<GameObject>();
            foreach (GameObject g in EngineLoop.s_GameObjects)
                if (EngineLoop.Live(g) && g.m_Tag == tag) list.Add(g);
            return list.ToArray();
        }
    }
}
