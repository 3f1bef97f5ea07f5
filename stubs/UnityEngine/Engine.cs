// Stand-in for the Unity engine: the player loop that the host drives (messages, coroutines, destroys, scenes).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public static partial class Engine
    {
        static readonly List<GameObject> objects = new List<GameObject>();
        static readonly List<Object> destroyQueue = new List<Object>();
        static readonly List<(Object obj, float time)> delayedDestroys = new List<(Object, float)>();
        static readonly List<(MonoBehaviour target, string method, float time)> invokes = new List<(MonoBehaviour, string, float)>();
        static readonly List<Component> pendingAwake = new List<Component>();
        static int building;
        internal static readonly Scene dontDestroyScene = new Scene("DontDestroyOnLoad", -1);
        internal static Scene activeScene = new Scene("", -1);
        static readonly Dictionary<string, (int index, Action build)> scenes = new Dictionary<string, (int, Action)>();
        static readonly Dictionary<string, GameObject> prefabs = new Dictionary<string, GameObject>();
        static string sceneToLoad;
        /// <summary>Set by Application.Quit; the host's loop ends when it is true.</summary>
        public static bool quitRequested;

        internal static Scene CreationScene() { return activeScene; }
        internal static void Register(GameObject go) { objects.Add(go); }
        internal static IEnumerable<GameObject> AllGameObjects() { return objects.Where(g => !g.destroyed && !g.isPrefab).ToList(); }
        internal static List<GameObject> Roots(Scene s) { return objects.Where(g => !g.destroyed && !g.isPrefab && g.transform.parent == null && g.ownerScene == s).ToList(); }

        internal static List<GameObject> Tree(GameObject root)
        {
            List<GameObject> list = new List<GameObject> { root };
            for (int i = 0; i < list.Count; i++) foreach (Transform c in list[i].transform.children) list.Add(c.gameObject);
            return list;
        }

        /// <summary>Objects made inside Build wake (Awake, OnEnable) only when it returns, after their fields are set.</summary>
        public static void Build(Action make)
        {
            building++;
            try { make(); }
            finally { if (--building == 0) WakePending(); }
        }
        static void WakePending()
        {
            while (pendingAwake.Count > 0)
            {
                List<Component> list = pendingAwake.ToList();
                pendingAwake.Clear();
                foreach (Component c in list) Wake(c);
            }
        }

        internal static void Added(Component c)
        {
            if (building > 0) pendingAwake.Add(c); else Wake(c);
        }
        static void Wake(Component c)
        {
            if (c.destroyed || !(c is MonoBehaviour m) || m.awoken || !c.gameObject.activeInHierarchy) return;
            m.awoken = true;
            m.CallMessage("Awake");
            if (m.enabled && !m.destroyed && m.gameObject.activeInHierarchy) m.CallMessage("OnEnable");
        }
        internal static void RequireComponents(GameObject go, Type type)
        {
            foreach (RequireComponent r in type.GetCustomAttributes(typeof(RequireComponent), true))
            {
                if (r.m_Type0 == typeof(RectTransform)) { if (!(go.transform is RectTransform)) ToRectTransform(go); }
                else if (go.GetComponent(r.m_Type0) == null) Added(go.AddComponentInternal(r.m_Type0));
            }
        }

        /// <summary>A UI component's object gets a RectTransform in place of its Transform, keeping its place in the tree.</summary>
        internal static RectTransform ToRectTransform(GameObject go)
        {
            Transform old = go.transform;
            RectTransform rt = new RectTransform();
            rt.gameObjectRef = go;
            rt.localPosition = old.localPosition; rt.localRotation = old.localRotation; rt.localScale = old.localScale;
            rt.parentRef = old.parentRef;
            if (old.parentRef != null) old.parentRef.children[old.parentRef.children.IndexOf(old)] = rt;
            foreach (Transform c in old.children) { c.parentRef = rt; rt.children.Add(c); }
            go.components[0] = rt;
            return rt;
        }

        internal static void Activate(List<GameObject> tree)
        {
            foreach (GameObject g in tree)
                foreach (Component c in g.components.ToList())
                {
                    if (!g.activeInHierarchy || !(c is MonoBehaviour m) || m.destroyed) continue;
                    if (building > 0 && !m.awoken) { pendingAwake.Add(c); continue; }
                    if (!m.awoken) Wake(m);
                    else if (m.enabled) m.CallMessage("OnEnable");
                }
        }
        internal static void Deactivate(List<GameObject> tree)
        {
            foreach (GameObject g in tree)
            {
                if (!g.activeInHierarchy) continue;
                foreach (Component c in g.components.ToList())
                    if (c is MonoBehaviour m && m.awoken && !m.destroyed)
                    {
                        m.StopAllCoroutines();
                        if (m.enabled) m.CallMessage("OnDisable");
                    }
            }
        }

        internal static void QueueDestroy(Object o) { if (!destroyQueue.Contains(o)) destroyQueue.Add(o); }
        internal static void DestroyLater(Object o, float time) { delayedDestroys.Add((o, time)); }
        internal static void DestroyNow(Object o)
        {
            if (o.destroyed) return;
            if (o is GameObject go)
            {
                List<GameObject> tree = Tree(go);
                Deactivate(tree);
                foreach (GameObject g in tree)
                {
                    foreach (Component c in g.components)
                    {
                        if (c is MonoBehaviour m && m.awoken) m.CallMessage("OnDestroy");
                        c.destroyed = true;
                    }
                    g.destroyed = true;
                }
                go.transform.parentRef?.children.Remove(go.transform);
                objects.RemoveAll(g => g.destroyed);
            }
            else if (o is Transform t) DestroyNow(t.gameObject);
            else if (o is Component c)
            {
                if (c is MonoBehaviour m && m.awoken)
                {
                    m.StopAllCoroutines();
                    if (m.enabled && m.gameObject.activeInHierarchy) m.CallMessage("OnDisable");
                    m.CallMessage("OnDestroy");
                }
                c.destroyed = true;
                c.gameObject.components.Remove(c);
            }
            else o.destroyed = true;
        }

        internal static void Invoke(MonoBehaviour target, string method, float time) { invokes.Add((target, method, time)); }
        internal static bool IsInvoking(MonoBehaviour target, string method) { return invokes.Any(i => i.target == target && (method == null || i.method == method)); }
        internal static void CancelInvoke(MonoBehaviour target, string method) { invokes.RemoveAll(i => ReferenceEquals(i.target, target) && (method == null || i.method == method)); }

        static List<MonoBehaviour> Live()
        {
            return objects.Where(g => !g.destroyed && g.activeInHierarchy).SelectMany(g => g.components)
                .OfType<MonoBehaviour>().Where(m => !m.destroyed && m.enabled && m.awoken).ToList();
        }

        /// <summary>One frame of the player loop: Start, Update, invokes, coroutines, LateUpdate, then destroys and scene loads.</summary>
        public static void Step()
        {
            Time.BeginFrame();
            Input.BeginFrame();
            foreach (MonoBehaviour m in Live()) if (!m.started && m.isActiveAndEnabled) { m.started = true; m.CallMessage("Start"); }
            Physics.Step();
            foreach (MonoBehaviour m in Live()) if (m.started && m.isActiveAndEnabled && !m.destroyed) m.CallMessage("Update");
            foreach (var i in invokes.Where(i => i.time <= Time.time).ToList())
            {
                invokes.Remove(i);
                if (i.target) i.target.CallMessage(i.method);
            }
            foreach (MonoBehaviour m in objects.Where(g => !g.destroyed).SelectMany(g => g.components).OfType<MonoBehaviour>().ToList())
                foreach (Coroutine co in m.coroutines.ToList()) if (!co.done && !m.destroyed) Resume(co);
            foreach (MonoBehaviour m in Live()) if (m.started && m.isActiveAndEnabled && !m.destroyed) m.CallMessage("LateUpdate");
            EndFrame();
        }

        static void EndFrame()
        {
            foreach (var d in delayedDestroys.Where(d => d.time <= Time.time).ToList()) { delayedDestroys.Remove(d); QueueDestroy(d.obj); }
            while (destroyQueue.Count > 0)
            {
                List<Object> list = destroyQueue.ToList();
                destroyQueue.Clear();
                foreach (Object o in list) DestroyNow(o);
            }
            invokes.RemoveAll(i => i.target == null);
            if (sceneToLoad != null) { string s = sceneToLoad; sceneToLoad = null; LoadSceneNow(s); }
        }

        static bool Waiting(Coroutine co)
        {
            switch (co.waitingOn)
            {
                case null: return false;
                case WaitForSeconds w: return Time.time < w.until;
                case WaitForSecondsRealtime w: return Time.realtimeSinceStartup < w.until;
                case Coroutine inner: return !inner.done;
                case CustomYieldInstruction c: return c.keepWaiting;
                case AsyncOperation a: return !a.isDone;
                default: return false;
            }
        }

        static void Resume(Coroutine co)
        {
            if (Waiting(co)) return;
            co.waitingOn = null;
            Advance(co);
        }

        internal static void Advance(Coroutine co)
        {
            while (!co.done && co.stack.Count > 0)
            {
                IEnumerator top = co.stack.Peek();
                bool more;
                try { more = top.MoveNext(); }
                catch (Exception e) { Debug.LogException(e); co.stack.Clear(); break; }
                if (co.done) return;
                if (!more) { co.stack.Pop(); continue; }
                object y = top.Current;
                if (y is IEnumerator nested) { co.stack.Push(nested); continue; }
                if (y is WaitForSeconds w) w.until = Time.time + w.seconds;
                if (y is WaitForSecondsRealtime r) r.until = Time.realtimeSinceStartup + r.seconds;
                co.waitingOn = y;
                return;
            }
            co.done = true;
            co.owner.coroutines.Remove(co);
        }

        // Scenes and prefabs the host registers.
        public static void RegisterScene(string name, int buildIndex, Action build) { scenes[name] = (buildIndex, build); }
        public static void RegisterPrefab(string path, GameObject prefab)
        {
            prefab.isPrefab = true;
            prefabs[path] = prefab;
        }
        /// <summary>Makes an inactive template object for a prefab: its components do not wake until it is instantiated.</summary>
        public static GameObject NewPrefab(string name)
        {
            GameObject go = null;
            building++;
            try { go = new GameObject(name); go.isPrefab = true; }
            finally { building--; }
            return go;
        }
        internal static GameObject Prefab(string path) { return prefabs.TryGetValue(path, out GameObject p) ? p : null; }
        internal static int SceneIndex(string name) { return scenes.TryGetValue(name, out var s) ? s.index : -1; }
        internal static string SceneName(int index) { return scenes.FirstOrDefault(s => s.Value.index == index).Key; }
        internal static void RequestLoad(string name)
        {
            if (!scenes.ContainsKey(name)) { Debug.LogError("Scene '" + name + "' couldn't be loaded because it has not been added to the build settings"); return; }
            sceneToLoad = name;
        }

        public static void LoadSceneNow(string name)
        {
            Scene old = activeScene;
            foreach (GameObject root in Roots(old)) DestroyNow(root);
            if (old.buildIndex >= 0) SceneManager.RaiseUnloaded(old);
            activeScene = new Scene(name, scenes[name].index);
            Time.OnLevelLoaded();
            Build(scenes[name].build);
            SceneManager.RaiseLoaded(activeScene);
        }

        /// <summary>Sends an application message (OnApplicationQuit, OnApplicationPause, OnApplicationFocus) to every live script.</summary>
        public static void Broadcast(string message, params object[] args)
        {
            foreach (MonoBehaviour m in Live()) if (!m.destroyed) m.CallMessage(message, args);
        }

        /// <summary>Clears everything (tests start from an empty engine).</summary>
        public static void Reset()
        {
            foreach (GameObject g in objects.ToList()) if (g.transform.parent == null && !g.destroyed && !g.isPrefab) DestroyNow(g);
            objects.Clear(); destroyQueue.Clear(); delayedDestroys.Clear(); invokes.Clear(); pendingAwake.Clear();
            scenes.Clear(); prefabs.Clear(); sceneToLoad = null; quitRequested = false; building = 0;
            activeScene = new Scene("", -1);
            SceneManager.ClearHandlers();
            Time.Reset();
            Input.Reset();
            Resources.ClearCache();
        }

        /// <summary>Runs frames for that much game time (at least one frame); while time is stopped, that much real time.</summary>
        public static void Run(float seconds)
        {
            float end = Time.time + seconds;
            int realFrames = Mathf.CeilToInt(seconds * 30f), frames = 0;
            while (!quitRequested && frames < realFrames * 20 + 1)
            {
                if (frames > 0 && (Time.time >= end - 1e-4f || (Time.timeScale <= 0f && frames >= realFrames))) break;
                Step();
                frames++;
            }
        }
    }
}
