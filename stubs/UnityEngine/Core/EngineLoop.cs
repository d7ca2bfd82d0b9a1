// Stand-in for the Unity player loop (host-facing; Unity has no public name for it): runs frames, calls the scripts' messages, runs coroutines, destroys objects.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public static class EngineLoop
    {
        // Seconds per frame.
        public static float frameTime = 1f / 60f;

        // Every exception a game method threw while the engine called it (also printed to Console.Error, as Unity logs them).
        public static List<Exception> exceptions = new List<Exception>();

        internal static readonly List<GameObject> s_GameObjects = new List<GameObject>();
        internal static readonly List<MonoBehaviour> s_Behaviours = new List<MonoBehaviour>();
        internal static int s_DeferDepth;
        internal static int s_FrameCount;
        internal static bool s_InFixedStep;
        static readonly List<MonoBehaviour> s_PendingAwake = new List<MonoBehaviour>();
        static readonly List<Object> s_ToDestroy = new List<Object>();
        static readonly List<Routine> s_Routines = new List<Routine>();
        static readonly Dictionary<(Type, string), (MethodInfo, int)> s_Methods = new Dictionary<(Type, string), (MethodInfo, int)>();
        static double s_FixedTime;

        // One frame: time, scene loads, Start, FixedUpdate + physics steps, Update, coroutines, LateUpdate,
        // end-of-frame coroutines, Destroy, then this frame's input becomes the previous one.
        public static void Frame()
        {
            s_FrameCount++;
            Time.Advance(frameTime);
            SceneManager.ProcessLoads();
            RunStarts();
            float step = Time.fixedDeltaTime;
            if (step > 0f)
            {
                s_FixedTime += Time.deltaTime;
                while (s_FixedTime >= step - 1e-7)
                {
                    s_FixedTime -= step;
                    s_InFixedStep = true;
                    try
                    {
                        Send("FixedUpdate");
                        PhysicsStep.Run(step);
                    }
                    finally { s_InFixedStep = false; }
                }
            }
            Send("Update");
            // Animation events fire here before the yield-null and WaitForSeconds coroutines
            // resume. In Unity those coroutines resume after Update but before its internal
            // animation update, so the two run in the opposite order in this stub.
            Animator.Advance(Time.deltaTime);
            ResumeRoutines(false);
            Send("LateUpdate");
            ResumeRoutines(true);
            // Objects passed to Destroy during the frame are only removed here, after the
            // end-of-frame coroutines have run. Unity destroys them after the Update loop and
            // before rendering, so WaitForEndOfFrame code in Unity no longer sees them.
            ProcessDestroys();
            Input.EndFrame();
        }

        public static void Frames(int n)
        {
            for (int i = 0; i < n; i++) Frame();
        }

        // Runs create with Awake/OnEnable held back until it returns, then calls them in creation order
        // (as Unity's scene loading does after deserializing, so fields can be wired first).
        public static void Build(Action create)
        {
            s_DeferDepth++;
            try { create(); }
            finally { EndDefer(); }
        }

        // Marks go and its hierarchy as an asset (a prefab): in no scene, no lifecycle, not found by Find; Instantiate makes live copies.
        public static GameObject Asset(GameObject go)
        {
            go.m_IsAsset = true;
            go.m_Scene = null;
            RefreshTree(go);
            return go;
        }

        // Destroys every live object at once (also DontDestroyOnLoad ones), unloads scenes, clears coroutines,
        // resets Time and Input; keeps the scene and Resources registries.
        public static void Reset()
        {
            foreach (GameObject g in s_GameObjects.ToArray())
                if (!g.m_Destroyed && !g.m_IsAsset && (object)g.transform.m_Parent == null) DestroyTree(g);
            Purge();
            s_Routines.Clear();
            Animator.s_Playing.Clear();
            s_ToDestroy.Clear();
            s_PendingAwake.Clear();
            s_DeferDepth = 0;
            s_FixedTime = 0;
            s_InFixedStep = false;
            SceneManager.ResetScenes();
            PhysicsStep.Reset();
            Time.ResetTime();
            Input.ResetInput();
            exceptions.Clear();
        }

        internal static bool Live(GameObject g) => !g.m_Destroyed && g.activeInHierarchy && !g.IsAsset;

        internal static void Report(Exception e)
        {
            exceptions.Add(e);
            Console.Error.WriteLine(e.ToString());
        }

        // ---- messages ----

        static (MethodInfo, int) Method(Type type, string name)
        {
            if (s_Methods.TryGetValue((type, name), out var found)) return found;
            Type arg = name.StartsWith("OnTrigger") ? typeof(Collider) : name.StartsWith("OnCollision") ? typeof(Collision) : null;
            (MethodInfo, int) result = default;
            for (Type t = type; t != null && t != typeof(MonoBehaviour) && result.Item1 == null; t = t.BaseType)
            {
                foreach (MethodInfo m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (m.Name != name || m.IsGenericMethodDefinition) continue;
                    ParameterInfo[] ps = m.GetParameters();
                    if (ps.Length == 1 && arg != null && ps[0].ParameterType.IsAssignableFrom(arg)) { result = (m, 1); break; }
                    if (ps.Length == 0) result = (m, 0);
                }
            }
            return s_Methods[(type, name)] = result;
        }

        // Calls a message on a script by reflection (private methods too); an exception is reported and the frame goes on.
        internal static void Call(MonoBehaviour b, string name, object arg = null)
        {
            (MethodInfo m, int n) = Method(b.GetType(), name);
            if (m == null) return;
            try
            {
                object result = m.Invoke(b, BindingFlags.DoNotWrapExceptions, null, n == 0 ? null : new[] { arg }, null);
                // Only an IEnumerator returned by Start is run as a coroutine; one returned by any
                // other message is dropped. Unity also runs collision and trigger messages
                // declared as coroutines.
                if (result is IEnumerator routine && name == "Start") StartCoroutine(b, routine);
            }
            catch (Exception e) { Report(e); }
        }

        static void Send(string message)
        {
            foreach (MonoBehaviour b in s_Behaviours.ToArray())
                if (b.m_OnEnabled && b.m_Started) Call(b, message);
        }

        static void RunStarts()
        {
            for (int pass = 0; pass < 100; pass++)
            {
                bool any = false;
                foreach (MonoBehaviour b in s_Behaviours.ToArray())
                {
                    if (!b.m_OnEnabled || b.m_Started) continue;
                    b.m_Started = true;
                    any = true;
                    Call(b, "Start");
                }
                if (!any) return;
            }
        }

        // ---- Awake / OnEnable / OnDisable ----

        // Brings a script's state in line with its object: Awake the first time it is live, OnEnable/OnDisable on change.
        internal static void Refresh(MonoBehaviour b)
        {
            GameObject go = b.m_GameObject;
            if (b.m_Destroyed || b.m_Destroying || (object)go == null || go.m_Destroying || go.m_Destroyed) return;
            bool live = go.activeInHierarchy && !go.IsAsset;
            if (live && !b.m_Awoken)
            {
                if (s_DeferDepth > 0)
                {
                    if (!b.m_Pending) { b.m_Pending = true; s_PendingAwake.Add(b); }
                    return;
                }
                b.m_Awoken = true;
                Call(b, "Awake");
                live = !b.m_Destroyed && !b.m_Destroying && !go.m_Destroying && go.activeInHierarchy && !go.IsAsset;
            }
            bool want = live && b.m_Awoken && b.enabled;
            if (want == b.m_OnEnabled) return;
            b.m_OnEnabled = want;
            Call(b, want ? "OnEnable" : "OnDisable");
        }

        internal static void RefreshTree(GameObject go)
        {
            if (go.m_Destroyed) return;
            bool live = go.activeInHierarchy && !go.IsAsset;
            foreach (Component c in go.m_Components.ToArray())
            {
                if (!(c is MonoBehaviour b)) continue;
                Refresh(b);
                if (!live) StopRoutines(b); // deactivating an object stops its coroutines
            }
            foreach (Transform child in go.transform.m_Children.ToArray()) RefreshTree(child.m_GameObject);
        }

        internal static void EndDefer()
        {
            if (--s_DeferDepth > 0) return;
            while (s_PendingAwake.Count > 0)
            {
                MonoBehaviour[] pending = s_PendingAwake.ToArray();
                s_PendingAwake.Clear();
                foreach (MonoBehaviour b in pending)
                {
                    b.m_Pending = false;
                    Refresh(b);
                }
            }
        }

        // ---- Find ----

        internal static T[] FindAll<T>(bool firstOnly) where T : Object
        {
            var list = new List<T>();
            bool objects = typeof(T).IsAssignableFrom(typeof(GameObject));
            foreach (GameObject g in s_GameObjects)
            {
                if (!Live(g)) continue;
                if (objects) list.Add((T)(Object)g);
                foreach (Component c in g.m_Components) if (c is T t) list.Add(t);
                if (firstOnly && list.Count > 0) break;
            }
            return list.ToArray();
        }

        // ---- Destroy ----

        internal static void DestroyLater(Object obj)
        {
            if ((object)obj != null && !obj.m_Destroyed) s_ToDestroy.Add(obj);
        }

        internal static void DestroyNow(Object obj)
        {
            Destroy(obj);
            Purge();
        }

        static void Destroy(Object obj)
        {
            if ((object)obj == null || obj.m_Destroyed) return;
            if (obj is GameObject go) DestroyTree(go);
            else if (obj is Transform) Console.Error.WriteLine("Can't destroy Transform component of '" + obj.name + "'. If you want to destroy the game object, please call 'Destroy' on the game object instead.");
            else if (obj is Component c) DestroyComponent(c);
            else obj.m_Destroyed = true;
        }

        static void ProcessDestroys()
        {
            while (s_ToDestroy.Count > 0)
            {
                Object[] list = s_ToDestroy.ToArray();
                s_ToDestroy.Clear();
                foreach (Object o in list) Destroy(o);
            }
            Purge();
        }

        static void Collect(GameObject go, List<GameObject> all)
        {
            all.Add(go);
            foreach (Transform child in go.transform.m_Children.ToArray()) Collect(child.m_GameObject, all);
        }

        // OnDisable for the enabled scripts of the hierarchy, then OnDestroy for those that woke, then gone.
        internal static void DestroyTree(GameObject root)
        {
            if (root.m_Destroyed || root.m_Destroying) return;
            var all = new List<GameObject>();
            Collect(root, all);
            foreach (GameObject g in all) g.m_Destroying = true;
            foreach (GameObject g in all)
                foreach (Component c in g.m_Components.ToArray())
                    if (c is MonoBehaviour b && b.m_OnEnabled) { b.m_OnEnabled = false; Call(b, "OnDisable"); }
            foreach (GameObject g in all)
                foreach (Component c in g.m_Components.ToArray())
                    if (c is MonoBehaviour b && b.m_Awoken) Call(b, "OnDestroy");
            foreach (GameObject g in all)
            {
                foreach (Component c in g.m_Components)
                {
                    c.m_Destroyed = true;
                    if (c is MonoBehaviour b) StopRoutines(b);
                }
                g.m_Destroyed = true;
            }
            Transform parent = root.transform.m_Parent;
            if ((object)parent != null) parent.m_Children.Remove(root.transform);
            root.transform.m_Parent = null;
        }

        static void DestroyComponent(Component c)
        {
            if (c is MonoBehaviour b)
            {
                if (b.m_Destroying) return;
                b.m_Destroying = true;
                if (b.m_OnEnabled) { b.m_OnEnabled = false; Call(b, "OnDisable"); }
                if (b.m_Awoken) Call(b, "OnDestroy");
                StopRoutines(b);
            }
            c.m_GameObject?.m_Components.Remove(c);
            c.m_Destroyed = true;
        }

        internal static void Purge()
        {
            s_GameObjects.RemoveAll(g => g.m_Destroyed);
            s_Behaviours.RemoveAll(b => b.m_Destroyed);
        }

        // ---- coroutines ----

        class Routine
        {
            public MonoBehaviour owner;
            public readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
            public Coroutine handle;
            public object wait;
            public double until;
            public int frame;
            public bool over;
        }

        internal static Coroutine StartCoroutine(MonoBehaviour b, IEnumerator routine)
        {
            if (routine == null) throw new NullReferenceException("routine is null");
            GameObject go = b.m_GameObject;
            if (b.m_Destroyed || (object)go == null || !Live(go))
            {
                Console.Error.WriteLine("Coroutine couldn't be started because the the game object '" + b.name + "' is inactive!");
                return null;
            }
            var r = new Routine { owner = b, handle = new Coroutine() };
            r.stack.Push(routine);
            s_Routines.Add(r);
            Step(r); // runs at once up to its first yield, as in Unity
            return r.handle;
        }

        // Runs the routine to its next yield; a yielded IEnumerator runs nested, its caller goes on when it ends.
        static void Step(Routine r)
        {
            try
            {
                while (!r.over)
                {
                    if (r.stack.Count == 0)
                    {
                        r.over = true;
                        r.handle.m_Done = true;
                        // Those waiting on it go on at once.
                        foreach (Routine waiting in s_Routines.ToArray())
                            if (!waiting.over && ReferenceEquals(waiting.wait, r.handle)) Step(waiting);
                        break;
                    }
                    IEnumerator top = r.stack.Peek();
                    if (!top.MoveNext()) { r.stack.Pop(); continue; }
                    if (r.over) break;
                    object current = top.Current;
                    if (current is IEnumerator nested) { r.stack.Push(nested); continue; }
                    if (current is Coroutine finished && finished.m_Done) continue;
                    r.wait = current;
                    r.frame = s_FrameCount;
                    if (current is WaitForSeconds w) r.until = Time.s_Time + w.m_Seconds;
                    break;
                }
            }
            catch (Exception e)
            {
                r.over = true;
                Report(e);
            }
        }

        static void ResumeRoutines(bool endOfFrame)
        {
            foreach (Routine r in s_Routines.ToArray())
            {
                if (r.over || (r.wait is WaitForEndOfFrame) != endOfFrame) continue;
                if (!endOfFrame && r.frame >= s_FrameCount) continue; // yielded this frame: goes on next frame
                if (r.wait is WaitForSeconds && Time.s_Time + 1e-6 < r.until) continue;
                if (r.wait is AsyncOperation op && !op.isDone) continue;
                if (r.wait is Coroutine c && !c.m_Done) continue;
                Step(r);
            }
            s_Routines.RemoveAll(r => r.over);
        }

        internal static void StopRoutines(MonoBehaviour b)
        {
            foreach (Routine r in s_Routines)
                if (ReferenceEquals(r.owner, b)) r.over = true;
        }
    }
}
