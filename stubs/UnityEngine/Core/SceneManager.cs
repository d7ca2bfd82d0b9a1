// Stand-in for Unity's UnityEngine.SceneManagement: a scene is a name and the code that fills it, registered by the host; loading runs that code.
using System;
using System.Collections.Generic;

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode
    {
        Single = 0,
        Additive = 1
    }

    internal class SceneData
    {
        public string name;
        public bool loaded = true;
    }

    public struct Scene
    {
        internal SceneData m_Data;

        public bool IsValid() => m_Data != null && m_Data.loaded;

        // The scene's root objects, inactive ones included.
        public GameObject[] GetRootGameObjects()
        {
            var roots = new List<GameObject>();
            if (!IsValid()) return roots.ToArray();
            foreach (GameObject g in EngineLoop.s_GameObjects)
                if (!g.m_Destroyed && !g.m_IsAsset && (object)g.transform.m_Parent == null && g.m_Scene == m_Data) roots.Add(g);
            return roots.ToArray();
        }
    }

    public class SceneManager
    {
        static readonly Dictionary<string, Action> s_Registry = new Dictionary<string, Action>();
        static readonly List<SceneData> s_Loaded = new List<SceneData>();
        static readonly List<AsyncOperation> s_Pending = new List<AsyncOperation>();
        static readonly SceneData s_DontDestroy = new SceneData { name = "DontDestroyOnLoad" };
        static SceneData s_Active = Boot();
        static SceneData s_Loading;

        // The scene new root objects go to: the one being loaded, else the active one.
        internal static SceneData CreationScene => s_Loading ?? s_Active;

        // The scene the player starts in, before any load.
        static SceneData Boot()
        {
            var boot = new SceneData { name = "Boot" };
            s_Loaded.Add(boot);
            return boot;
        }

        // Host-facing: the code that creates a scene's objects and wires their fields.
        public static void RegisterScene(string name, Action build) => s_Registry[name] = build;

        // Loaded at the start of the next frame, as in Unity.
        public static void LoadScene(string sceneName)
        {
            AsyncOperation op = Queue(sceneName, LoadSceneMode.Single);
            if (op != null) op.m_Immediate = true;
        }

        // progress reaches 0.9 on the next frame; the frame after (once allowSceneActivation), the scene loads and isDone.
        public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode) => Queue(sceneName, mode);

        public static Scene GetSceneByName(string name)
        {
            foreach (SceneData s in s_Loaded)
                if (s.name == name) return new Scene { m_Data = s };
            return default;
        }

        public static bool SetActiveScene(Scene scene)
        {
            if (!scene.IsValid()) return false;
            s_Active = scene.m_Data;
            return true;
        }

        static AsyncOperation Queue(string sceneName, LoadSceneMode mode)
        {
            if (!s_Registry.ContainsKey(sceneName))
            {
                Console.Error.WriteLine("Scene '" + sceneName + "' couldn't be loaded because it has not been added to the build settings or the AssetBundle has not been loaded.");
                return null;
            }
            var op = new AsyncOperation { m_SceneName = sceneName, m_Mode = mode };
            s_Pending.Add(op);
            return op;
        }

        internal static void ProcessLoads()
        {
            bool blocked = false;
            foreach (AsyncOperation op in s_Pending.ToArray())
            {
                if (!op.m_Immediate && op.progress < 0.9f)
                {
                    op.progress = 0.9f;
                    blocked = true;
                    continue;
                }
                if (blocked || !op.allowSceneActivation)
                {
                    blocked = true; // later loads wait behind this one, as in Unity
                    continue;
                }
                s_Pending.Remove(op);
                Load(op.m_SceneName, op.m_Mode);
                op.progress = 1f;
                op.isDone = true;
            }
        }

        // Single: every object but the DontDestroyOnLoad ones is destroyed and the new scene becomes active.
        static void Load(string name, LoadSceneMode mode)
        {
            if (mode == LoadSceneMode.Single)
            {
                foreach (GameObject g in EngineLoop.s_GameObjects.ToArray())
                    if (!g.m_Destroyed && !g.m_IsAsset && (object)g.transform.m_Parent == null && g.m_Scene != s_DontDestroy)
                        EngineLoop.DestroyTree(g);
                EngineLoop.Purge();
                foreach (SceneData s in s_Loaded) s.loaded = false;
                s_Loaded.Clear();
            }
            var scene = new SceneData { name = name };
            s_Loaded.Add(scene);
            if (mode == LoadSceneMode.Single) s_Active = scene;
            SceneData previous = s_Loading;
            s_Loading = scene;
            try { EngineLoop.Build(s_Registry[name]); }
            catch (Exception e) { EngineLoop.Report(e); }
            finally { s_Loading = previous; }
        }

        internal static void DontDestroy(Object target)
        {
            GameObject go = target as GameObject ?? (target as Component)?.m_GameObject;
            if ((object)go == null || go.m_Destroyed) return;
            GameObject root = go.Root;
            if (!root.m_IsAsset) root.m_Scene = s_DontDestroy;
        }

        internal static void ResetScenes()
        {
            s_Pending.Clear();
            foreach (SceneData s in s_Loaded) s.loaded = false;
            s_Loaded.Clear();
            s_Loading = null;
            s_Active = Boot();
        }
    }
}
