// Stand-in for Unity's engine (UnityEngine): the Host that drives frames, lifecycle messages, coroutines, Invoke and Destroy.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public static class Host
    {
        public static float FrameStep = 1f / 60f;
        public static string PrefsFile;
        public static string ResourcesRoot = System.IO.Path.Combine(AppContext.BaseDirectory, "Resources");
        public static bool PointerOverUI;

        public static bool QuitRequested { get; internal set; }

        internal static event Action<float, float> TweenTick;
        internal static event Action ResetAll;

        internal sealed class InvokeEntry
        {
            internal MonoBehaviour owner;
            internal string name;
            internal MethodInfo method;
            internal double time;
        }

        internal static readonly List<GameObject> s_Live = new List<GameObject>();
        internal static readonly List<Coroutine> s_Coroutines = new List<Coroutine>();
        internal static readonly List<InvokeEntry> s_Invokes = new List<InvokeEntry>();
        private static readonly List<Object> s_DestroyQueue = new List<Object>();
        private static readonly List<KeyValuePair<Object, double>> s_Delayed = new List<KeyValuePair<Object, double>>();
        internal static readonly Dictionary<string, Action> s_Scenes = new Dictionary<string, Action>();
        internal static readonly List<string> s_SceneOrder = new List<string>();
        internal static string s_PendingScene;
        internal static readonly string[] s_Layers = { "Default", "TransparentFX", "Ignore Raycast", "", "Water", "UI", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "" };
        internal static readonly HashSet<int> s_Mouse = new HashSet<int>();
        internal static readonly HashSet<KeyCode> s_Keys = new HashSet<KeyCode>();
        internal static Vector3 s_MousePosition;
        private static readonly Dictionary<(Type, string), MethodInfo> s_Methods = new Dictionary<(Type, string), MethodInfo>();

        public static void SetLayers(params string[] names)
        {
            for (int i = 0; i < s_Layers.Length; i++)
            {
                s_Layers[i] = i < names.Length && names[i] != null ? names[i] : "";
            }
        }

        public static void RegisterScene(string name, Action build)
        {
            if (!s_Scenes.ContainsKey(name))
            {
                s_SceneOrder.Add(name);
            }
            s_Scenes[name] = build;
        }

        public static GameObject CreatePrefab(string name) { return new GameObject(name, true, false, false); }

        public static IEnumerable<GameObject> LiveObjects()
        {
            List<GameObject> r = new List<GameObject>();
            foreach (GameObject go in s_Live)
            {
                if (!go.m_Destroyed && !go.m_Building)
                {
                    r.Add(go);
                }
            }
            return r;
        }

        public static void SetMouseWorld(float x, float y)
        {
            Camera cam = Camera.main;
            s_MousePosition = cam != null ? cam.WorldToScreenPoint(new Vector3(x, y, 0f)) : Camera.DefaultWorldToScreen(new Vector3(x, y, 0f));
            s_MousePosition.z = 0f;
        }

        public static void PressMouse(int button) { s_Mouse.Add(button); }

        public static void PressKey(KeyCode key) { s_Keys.Add(key); }

        public static void Run(float seconds)
        {
            // The stub always advances by whole fixed frames, unlike Unity's variable frame time.
            // For example, 1 second at a FrameStep of 1/60 gives ceil(60 - 0.0001) = 60 steps. The
            // small subtraction stops float error from adding a 61st step.
            int n = Math.Max(1, (int)Math.Ceiling(seconds / FrameStep - 1e-4));
            for (int i = 0; i < n; i++)
            {
                Step();
            }
        }

        public static void Reset()
        {
            foreach (GameObject go in s_Live)
            {
                go.m_Destroyed = true;
                foreach (Component c in go.m_Components)
                {
                    c.m_Destroyed = true;
                    c.Unregister();
                }
            }
            s_Live.Clear();
            s_Coroutines.Clear();
            s_Invokes.Clear();
            s_DestroyQueue.Clear();
            s_Delayed.Clear();
            s_PendingScene = null;
            s_Mouse.Clear();
            s_Keys.Clear();
            s_MousePosition = Vector3.zero;
            PointerOverUI = false;
            QuitRequested = false;
            Physics2D.ResetState();
            Camera.s_All.Clear();
            Animator.s_All.Clear();
            AudioSource.s_All.Clear();
            Time.ResetState();
            PlayerPrefs.s_Cache = null;
            SceneManager.ResetState();
            ResetAll?.Invoke();
        }

        /// <summary>
        /// A frame here sends only Start, OnMouseDown and Update to scripts, never FixedUpdate or
        /// LateUpdate as Unity does. The 2D bodies also move after Update rather than in a fixed
        /// step before it.
        /// </summary>
        public static void Step()
        {
            Time.Advance(FrameStep);

            foreach (GameObject go in s_Live.ToArray())
            {
                if (!go.IsLive || !go.activeInHierarchy)
                {
                    continue;
                }
                foreach (Component c in go.m_Components.ToArray())
                {
                    if (c is MonoBehaviour && !c.m_Started && c.m_EnabledCalled && !c.m_Destroyed && go.activeInHierarchy)
                    {
                        c.m_Started = true;
                        Send(c, "Start", null);
                    }
                }
            }

            // Left button only, hitting only 2D colliders, and only OnMouseDown is sent. Unity
            // also sends OnMouseUp, OnMouseDrag and the enter/exit messages, and checks 3D
            // colliders.
            if (s_Mouse.Contains(0))
            {
                Camera cam = Camera.main;
                Vector3 w = cam != null ? cam.ScreenToWorldPoint(s_MousePosition) : Camera.DefaultScreenToWorld(s_MousePosition);
                Collider2D hit = Physics2D.TopmostAt(w);
                if (hit != null)
                {
                    SendToObject(hit.gameObject, "OnMouseDown", null, false);
                }
            }

            Physics2D.StepTriggers();

            foreach (GameObject go in s_Live.ToArray())
            {
                if (!go.IsLive || !go.activeInHierarchy)
                {
                    continue;
                }
                foreach (Component c in go.m_Components.ToArray())
                {
                    if (c is MonoBehaviour && c.m_Started && c.m_EnabledCalled && !c.m_Destroyed && go.activeInHierarchy)
                    {
                        Send(c, "Update", null);
                    }
                }
            }
            foreach (Animator a in Animator.s_All.ToArray())
            {
                a.Tick(Time.deltaTime, true);
            }
            Physics2D.StepBodies(Time.deltaTime);
            foreach (AudioSource s in AudioSource.s_All.ToArray())
            {
                s.Tick(Time.deltaTime);
            }

            foreach (InvokeEntry e in s_Invokes.ToArray())
            {
                if (!s_Invokes.Contains(e))
                {
                    continue;
                }
                if (e.owner.m_Destroyed)
                {
                    s_Invokes.Remove(e);
                    continue;
                }
                if (Time.timeAsDouble + 1e-5 < e.time || !e.owner.m_GameObject.activeInHierarchy)
                {
                    continue;
                }
                s_Invokes.Remove(e);
                Call(e.owner, e.method, null);
            }

            foreach (Coroutine co in s_Coroutines.ToArray())
            {
                if (co.m_Done)
                {
                    continue;
                }
                GameObject go = co.m_Owner.m_GameObject;
                if (co.m_Owner.m_Destroyed || go == null || !go.IsLive || !go.activeInHierarchy)
                {
                    co.m_Done = true;
                    continue;
                }
                if (co.Ready())
                {
                    co.Advance();
                }
            }
            s_Coroutines.RemoveAll(c => c.m_Done);

            TweenTick?.Invoke(Time.deltaTime, Time.unscaledDeltaTime);

            foreach (KeyValuePair<Object, double> d in s_Delayed.ToArray())
            {
                if (Time.timeAsDouble + 1e-5 >= d.Value)
                {
                    s_Delayed.Remove(d);
                    Destroy(d.Key, 0f);
                }
            }

            while (s_DestroyQueue.Count > 0)
            {
                Object[] batch = s_DestroyQueue.ToArray();
                s_DestroyQueue.Clear();
                foreach (Object o in batch)
                {
                    DestroyNow(o, true);
                }
            }

            if (s_PendingScene != null)
            {
                LoadPendingScene();
            }

            // Presses are forgotten at the end of every step, so a key or button counts as held
            // for one frame only, unlike Unity, where it stays held until released.
            s_Mouse.Clear();
            s_Keys.Clear();
            PointerOverUI = false;
        }

        private static void LoadPendingScene()
        {
            string name = s_PendingScene;
            s_PendingScene = null;
            Scene old = SceneManager.GetActiveScene();
            foreach (GameObject go in s_Live.ToArray())
            {
                if (go.IsLive && go.m_Transform.m_Parent == null && !go.m_DontDestroy)
                {
                    DestroyNow(go, true);
                }
            }
            SceneManager.RaiseUnloaded(old);
            SceneManager.s_Active = name;
            try
            {
                s_Scenes[name]();
            }
            catch (Exception e)
            {
                LogException(e);
            }
            SceneManager.RaiseLoaded(SceneManager.GetActiveScene(), LoadSceneMode.Single);
        }

        internal static void Destroy(Object obj, float t)
        {
            if (Object.IsNull(obj))
            {
                return;
            }
            if (t > 0f)
            {
                s_Delayed.Add(new KeyValuePair<Object, double>(obj, Time.timeAsDouble + t));
                return;
            }
            GameObject owner = obj as GameObject ?? (obj as Component)?.m_GameObject;
            if (owner != null && owner.m_IsPrefab)
            {
                Debug.LogError("Destroying assets is not permitted to avoid data loss: " + obj.name);
                return;
            }
            if (obj is Transform)
            {
                Debug.LogError("Can't destroy Transform component of '" + obj.name + "'. If you want to destroy the game object, please call 'Destroy' on the game object instead.");
                return;
            }
            if (!s_DestroyQueue.Contains(obj))
            {
                s_DestroyQueue.Add(obj);
            }
        }

        internal static void DestroyNow(Object obj, bool messages)
        {
            if (Object.IsNull(obj))
            {
                return;
            }
            if (obj is GameObject go)
            {
                List<GameObject> all = new List<GameObject>();
                Subtree(go.m_Transform, all);
                if (messages && go.IsLive)
                {
                    foreach (GameObject g in all)
                    {
                        foreach (Component c in g.m_Components.ToArray())
                        {
                            Disable(c);
                        }
                    }
                    foreach (GameObject g in all)
                    {
                        foreach (Component c in g.m_Components.ToArray())
                        {
                            if (c.m_Awoken && c is MonoBehaviour && !c.m_Destroyed)
                            {
                                Send(c, "OnDestroy", null);
                            }
                        }
                    }
                }
                if (go.m_Transform.m_Parent != null)
                {
                    go.m_Transform.m_Parent.m_Children.Remove(go.m_Transform);
                }
                foreach (GameObject g in all)
                {
                    g.m_Destroyed = true;
                    foreach (Component c in g.m_Components)
                    {
                        c.m_Destroyed = true;
                        c.Unregister();
                    }
                }
                s_Live.RemoveAll(g => g.m_Destroyed);
                Forget();
            }
            else if (obj is Component comp)
            {
                if (comp is Transform)
                {
                    Destroy(obj, 0f);
                    return;
                }
                if (messages && comp.m_GameObject != null && comp.m_GameObject.IsLive)
                {
                    Disable(comp);
                    if (comp.m_Awoken && comp is MonoBehaviour)
                    {
                        Send(comp, "OnDestroy", null);
                    }
                }
                comp.m_Destroyed = true;
                comp.Unregister();
                if (comp.m_GameObject != null)
                {
                    comp.m_GameObject.m_Components.Remove(comp);
                }
                Forget();
            }
            else
            {
                obj.m_Destroyed = true;
            }
        }

        private static void Forget()
        {
            s_Invokes.RemoveAll(e => e.owner.m_Destroyed);
            foreach (Coroutine co in s_Coroutines)
            {
                if (co.m_Owner.m_Destroyed)
                {
                    co.m_Done = true;
                }
            }
        }

        private static void Subtree(Transform t, List<GameObject> into)
        {
            into.Add(t.m_GameObject);
            foreach (Transform c in t.m_Children)
            {
                Subtree(c, into);
            }
        }

        internal static void StopCoroutines(MonoBehaviour owner)
        {
            foreach (Coroutine co in s_Coroutines)
            {
                if (co.m_Owner == (object)owner)
                {
                    co.m_Done = true;
                }
            }
        }

        internal static void Refresh(GameObject go)
        {
            if (go != null && go.IsLive)
            {
                RefreshTree(go.m_Transform);
            }
        }

        internal static void RefreshTree(Transform t)
        {
            GameObject go = t.m_GameObject;
            if (go.m_Destroyed)
            {
                return;
            }
            Component[] comps = go.m_Components.ToArray();
            if (go.activeInHierarchy)
            {
                // All components of an object are woken before any is enabled, unlike Unity, which
                // calls Awake and then OnEnable for each script in turn before moving to the next.
                foreach (Component c in comps)
                {
                    if (go.activeInHierarchy)
                    {
                        Awake(c);
                    }
                }
                foreach (Component c in comps)
                {
                    if (go.activeInHierarchy && c is Behaviour b && b.m_Enabled)
                    {
                        Enable(c);
                    }
                }
            }
            else
            {
                foreach (Component c in comps)
                {
                    Disable(c);
                    if (c is MonoBehaviour mb)
                    {
                        StopCoroutines(mb);
                    }
                }
            }
            foreach (Transform child in t.m_Children.ToArray())
            {
                RefreshTree(child);
            }
        }

        internal static void RefreshComponent(Component c)
        {
            GameObject go = c.m_GameObject;
            if (go == null || !go.IsLive || c.m_Destroyed || !go.activeInHierarchy)
            {
                return;
            }
            Awake(c);
            if (c is Behaviour b && go.activeInHierarchy)
            {
                if (b.m_Enabled)
                {
                    Enable(c);
                }
                else
                {
                    Disable(c);
                }
            }
        }

        private static void Awake(Component c)
        {
            if (c.m_Awoken || c.m_Destroyed)
            {
                return;
            }
            c.m_Awoken = true;
            if (c is MonoBehaviour)
            {
                Send(c, "Awake", null);
            }
        }

        private static void Enable(Component c)
        {
            if (c.m_EnabledCalled || !c.m_Awoken || c.m_Destroyed || !(c is Behaviour b) || !b.m_Enabled)
            {
                return;
            }
            c.m_EnabledCalled = true;
            c.EngineEnable();
            if (c is MonoBehaviour)
            {
                Send(c, "OnEnable", null);
            }
        }

        private static void Disable(Component c)
        {
            if (!c.m_EnabledCalled)
            {
                return;
            }
            c.m_EnabledCalled = false;
            c.EngineDisable();
            if (c is MonoBehaviour)
            {
                Send(c, "OnDisable", null);
            }
        }

        internal static void SendToObject(GameObject go, string message, object arg, bool includeDisabled)
        {
            if (Object.IsNull(go) || !go.IsLive || !go.activeInHierarchy)
            {
                return;
            }
            foreach (Component c in go.m_Components.ToArray())
            {
                if (c is MonoBehaviour && !c.m_Destroyed && c.m_Awoken && (includeDisabled || c.m_EnabledCalled) && go.activeInHierarchy)
                {
                    Send(c, message, arg);
                }
            }
        }

        internal static MethodInfo FindMethod(Type type, string name) { return FindMethod(type, name, false); }

        private static MethodInfo FindMethod(Type type, string name, bool withArg)
        {
            lock (s_Methods)
            {
                string key = withArg ? name + "(1)" : name;
                if (s_Methods.TryGetValue((type, key), out MethodInfo found))
                {
                    return found;
                }
                MethodInfo zero = null, one = null;
                for (Type t = type; t != null && zero == null && one == null; t = t.BaseType)
                {
                    foreach (MethodInfo mi in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    {
                        if (mi.Name == name && !mi.IsGenericMethodDefinition)
                        {
                            int n = mi.GetParameters().Length;
                            zero = n == 0 ? zero ?? mi : zero;
                            one = n == 1 ? one ?? mi : one;
                        }
                    }
                }
                MethodInfo m = withArg ? one ?? zero : zero;
                s_Methods[(type, key)] = m;
                return m;
            }
        }

        internal static void Send(Object target, string message, object arg)
        {
            MethodInfo m = FindMethod(target.GetType(), message, arg != null);
            if (m != null)
            {
                Call(target, m, arg);
            }
        }

        private static void Call(Object target, MethodInfo m, object arg)
        {
            object result;
            try
            {
                result = m.Invoke(target, m.GetParameters().Length == 0 ? null : new object[] { arg });
            }
            catch (TargetInvocationException e)
            {
                LogException(e.InnerException ?? e);
                return;
            }
            catch (ArgumentException e)
            {
                LogException(e);
                return;
            }
            if (result is IEnumerator routine && target is MonoBehaviour mb)
            {
                mb.StartCoroutine(routine);
            }
        }

        internal static void LogException(Exception e)
        {
            System.Text.StringBuilder b = new System.Text.StringBuilder("[Exception] " + e.GetType().Name + ": " + e.Message);
            foreach (string line in (e.StackTrace ?? "").Split('\n'))
            {
                if (line.Length > 0 && !line.Contains("System.Reflection") && !line.Contains("InvokeStub_") && !line.Contains("UnityEngine.Host."))
                {
                    b.Append(Environment.NewLine).Append(line.TrimEnd('\r'));
                }
            }
            Console.WriteLine(b.ToString());
        }
    }
}
