// Stand-in for Unity's player loop and UnityEngine.Time (Unity engine core). EngineLoop is not a Unity type:
// it is the entry the start program and the tests use to advance frames and to reset the engine.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public static class EngineLoop
    {
        /// <summary>Raised at the start of each frame, before Start/Update; stand-ins dispatch queued callbacks here.</summary>
        public static event Action BeforeUpdate;
        /// <summary>Raised by Reset after every object is destroyed and the engine state cleared; stand-ins with static state clear it here.</summary>
        public static event Action Resetting;
        /// <summary>Set by Application.Quit; the start program stops its loop when it is true.</summary>
        public static bool QuitRequested { get; internal set; }

        public static void Frames(int n, float deltaTime = 1f / 60f)
        {
            for (int i = 0; i < n; i++) Frame(deltaTime);
        }

        public static void Frame(float deltaTime = 1f / 60f)
        {
            Time.BeginFrame(deltaTime);
            SceneManagement.SceneManager.Tick();
            BeforeUpdate?.Invoke();
            Lifecycle.RunStarts();
            // Fixed steps catch up without any limit here. Unity bounds a frame's time through
            // Time.maximumDeltaTime.
            while (Time.s_fixedTime + Time.fixedDeltaTime <= Time.s_time)
            {
                Time.BeginFixed();
                Lifecycle.Broadcast("FixedUpdate");
                Time.EndFixed();
            }
            Lifecycle.RunStarts();
            Lifecycle.Broadcast("Update");
            Coroutines.Tick();
            Lifecycle.Broadcast("LateUpdate");
            Lifecycle.EndOfFrame();
        }

        public static void Reset()
        {
            Lifecycle.DestroyAll();
            Coroutines.Clear();
            Lifecycle.Clear();
            SceneManagement.SceneManager.Clear();
            Time.Clear();
            QuitRequested = false;
            Resetting?.Invoke();
        }

        /// <summary>
        /// This only sets the flag and sends OnApplicationQuit, so the process runs on until the
        /// start program stops. A Unity player shuts down.
        /// </summary>
        internal static void Quit()
        {
            if (QuitRequested) return;
            QuitRequested = true;
            Lifecycle.Broadcast("OnApplicationQuit", false);
        }
    }

    public static class Time
    {
        internal static double s_time, s_unscaledTime, s_fixedTime;
        static float s_deltaTime, s_timeScale = 1f, s_fixedDeltaTime = 0.02f;
        static bool s_inFixed;

        public static float time { get { return (float)(s_inFixed ? s_fixedTime : s_time); } }
        public static float deltaTime { get { return s_inFixed ? fixedDeltaTime : s_deltaTime; } }
        public static float unscaledDeltaTime { get; private set; }
        public static float fixedTime { get { return (float)s_fixedTime; } }
        public static float fixedDeltaTime { get { return s_fixedDeltaTime; } set { s_fixedDeltaTime = Math.Max(0.0001f, value); } }
        public static float timeScale { get { return s_timeScale; } set { s_timeScale = Math.Max(0f, value); } }
        public static int frameCount { get; private set; }

        internal static void BeginFrame(float dt)
        {
            unscaledDeltaTime = dt;
            s_deltaTime = dt * s_timeScale;
            s_time += s_deltaTime;
            s_unscaledTime += dt;
            frameCount++;
        }
        internal static void BeginFixed() { s_fixedTime += fixedDeltaTime; s_inFixed = true; }
        internal static void EndFixed() { s_inFixed = false; }
        internal static void Clear()
        {
            s_time = s_unscaledTime = s_fixedTime = 0;
            s_deltaTime = 0f; unscaledDeltaTime = 0f; s_timeScale = 1f; fixedDeltaTime = 0.02f; frameCount = 0; s_inFixed = false;
        }
    }

    /// <summary>Finds and calls message methods by name on the runtime type (private ones too, most-derived wins).</summary>
    internal static class Messages
    {
        static readonly Dictionary<(Type, string), MethodInfo> s_cache = new Dictionary<(Type, string), MethodInfo>();
        const BindingFlags Flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

        internal static MethodInfo Find(Type type, string name)
        {
            if (s_cache.TryGetValue((type, name), out var m)) return m;
            for (var t = type; t != null && m == null; t = t.BaseType)
                m = t.GetMethod(name, Flags, null, Type.EmptyTypes, null);
            return s_cache[(type, name)] = m;
        }

        internal static void Call(MonoBehaviour mb, string name)
        {
            var m = Find(mb.GetType(), name);
            if (m == null) return;
            try
            {
                var result = m.Invoke(mb, null);
                // Any message that returns an IEnumerator is started as a coroutine here. Unity
                // does this for Start and some event messages, but not for Awake or Update.
                if (result is IEnumerator routine && !mb.m_destroyed) mb.StartCoroutine(routine);
            }
            catch (TargetInvocationException e) { Debug.LogException(e.InnerException ?? e); }
        }
    }

    /// <summary>Registry of live objects and the lifecycle rules: Awake, OnEnable, Start, OnDisable, OnDestroy.</summary>
    internal static class Lifecycle
    {
        [ThreadStatic] static GameObject s_constructingFor;
        static readonly List<GameObject> s_gameObjects = new List<GameObject>();
        static readonly List<MonoBehaviour> s_behaviours = new List<MonoBehaviour>();
        static readonly List<ScriptableObject> s_scriptables = new List<ScriptableObject>();
        static readonly List<MonoBehaviour> s_startQueue = new List<MonoBehaviour>();
        static readonly List<(Object obj, double due)> s_pendingDestroy = new List<(Object, double)>();

        internal static GameObject ConstructingFor { get { return s_constructingFor; } }

        internal static Component Construct(Type type, GameObject go)
        {
            var prev = s_constructingFor;
            s_constructingFor = go;
            try { return (Component)Activator.CreateInstance(type, true); }
            finally { s_constructingFor = prev; }
        }

        internal static void RegisterGameObject(GameObject go) { s_gameObjects.Add(go); }

        internal static void RegisterScriptable(ScriptableObject so)
        {
            s_scriptables.Add(so);
            CallAny(so, "Awake");
            if (!so.m_destroyed) CallAny(so, "OnEnable");
        }

        static void CallAny(Object o, string name)
        {
            var m = Messages.Find(o.GetType(), name);
            if (m == null) return;
            try { m.Invoke(o, null); }
            catch (TargetInvocationException e) { Debug.LogException(e.InnerException ?? e); }
        }

        internal static IEnumerable<GameObject> LiveGameObjects() { return s_gameObjects.Where(g => !g.m_destroyed); }

        internal static IEnumerable<Object> FindObjects(Type type)
        {
            if (typeof(ScriptableObject).IsAssignableFrom(type))
                return s_scriptables.Where(s => !s.m_destroyed && type.IsInstanceOfType(s)).ToList();
            var list = new List<Object>();
            foreach (var g in s_gameObjects.ToArray())
            {
                if (g.m_destroyed || !g.activeInHierarchy) continue;
                if (type.IsInstanceOfType(g)) list.Add(g);
                foreach (var c in g.m_components) if (!c.m_destroyed && type.IsInstanceOfType(c)) list.Add(c);
            }
            return list;
        }

        // ---- components ----
        internal static Component AddComponent(GameObject go, Type type)
        {
            if (go.m_destroyed) return null;
            if (type == null || !typeof(Component).IsAssignableFrom(type) || type.IsAbstract)
            {
                Debug.LogError("AddComponent: " + type + " is not a component type that can be added");
                return null;
            }
            foreach (RequireComponent rc in type.GetCustomAttributes(typeof(RequireComponent), true))
                if (rc.m_Type0 != null && go.GetComponent(rc.m_Type0) == null) AddComponent(go, rc.m_Type0);
            var c = AddRaw(go, type);
            if (c is MonoBehaviour mb && go.activeInHierarchy) Sync(mb);
            return c;
        }

        /// <summary>Adds a component without running its lifecycle (used by AddComponent and Instantiate).</summary>
        internal static Component AddRaw(GameObject go, Type type)
        {
            if (typeof(Transform).IsAssignableFrom(type))
            {
                if (type.IsInstanceOfType(go.m_transform)) return go.m_transform;
                var old = go.m_transform;
                var t = (Transform)Construct(type, go);
                t.CopyFrom(old);
                t.m_parent = old.m_parent;
                if (old.m_parent != null) old.m_parent.m_children[old.m_parent.m_children.FindIndex(x => ReferenceEquals(x, old))] = t;
                foreach (var child in old.m_children) { child.m_parent = t; t.m_children.Add(child); }
                old.m_children.Clear();
                old.m_destroyed = true;
                go.m_components[0] = t;
                go.m_transform = t;
                return t;
            }
            var c = Construct(type, go);
            SerializedFields.FillNulls(c, 0);
            go.m_components.Add(c);
            if (c is MonoBehaviour mb) s_behaviours.Add(mb);
            return c;
        }

        // ---- activation ----
        internal static void SyncHierarchy(GameObject go)
        {
            foreach (var c in go.m_components.ToArray())
                if (c is MonoBehaviour mb) Sync(mb);
            foreach (var child in go.m_transform.m_children.ToArray()) SyncHierarchy(child.m_gameObject);
        }

        internal static void Sync(MonoBehaviour mb)
        {
            if (mb.m_destroyed) return;
            var go = mb.m_gameObject;
            bool active = go.activeInHierarchy;
            if (active && !mb.m_awoken)
            {
                mb.m_awoken = true;
                Messages.Call(mb, "Awake");
                if (mb.m_destroyed) return;
                active = go.activeInHierarchy;
            }
            bool want = active && mb.enabled;
            if (want && !mb.m_onEnabled)
            {
                mb.m_onEnabled = true;
                if (!mb.m_started && !mb.m_startQueued) { mb.m_startQueued = true; s_startQueue.Add(mb); }
                Messages.Call(mb, "OnEnable");
            }
            else if (!want && mb.m_onEnabled)
            {
                mb.m_onEnabled = false;
                Messages.Call(mb, "OnDisable");
            }
            if (!active && !mb.m_destroyed) Coroutines.Stop(mb, c => true);
        }

        // ---- frame phases ----
        internal static void RunStarts()
        {
            while (true)
            {
                var ready = s_startQueue.Where(mb => mb.m_destroyed || mb.m_onEnabled).ToArray();
                if (ready.Length == 0) return;
                foreach (var mb in ready)
                {
                    s_startQueue.RemoveAll(x => ReferenceEquals(x, mb));
                    if (mb.m_destroyed) continue;
                    mb.m_started = true;
                    Messages.Call(mb, "Start");
                }
            }
        }

        internal static void Broadcast(string message, bool startedOnly = true)
        {
            foreach (var mb in s_behaviours.ToArray())
            {
                if (mb.m_destroyed) continue;
                if (startedOnly ? mb.m_started && mb.m_onEnabled : mb.m_awoken) Messages.Call(mb, message);
            }
        }

        // ---- destruction ----
        internal static void ScheduleDestroy(Object obj, float t)
        {
            s_pendingDestroy.Add((obj, t > 0f ? Time.s_time + t : double.NegativeInfinity));
        }

        internal static void EndOfFrame()
        {
            while (true)
            {
                var due = s_pendingDestroy.Where(p => p.due <= Time.s_time).ToArray();
                if (due.Length == 0) break;
                s_pendingDestroy.RemoveAll(p => p.due <= Time.s_time);
                foreach (var p in due) DestroyNow(p.obj);
            }
            s_gameObjects.RemoveAll(g => g.m_destroyed);
            s_behaviours.RemoveAll(b => b.m_destroyed);
            s_scriptables.RemoveAll(s => s.m_destroyed);
        }

        internal static void DestroyNow(Object obj)
        {
            if (obj == null) return;
            if (obj is GameObject go) DestroyGameObject(go);
            else if (obj is Transform) Debug.LogError("Destroying the transform component is not permitted. Destroy the GameObject instead.");
            else if (obj is MonoBehaviour mb)
            {
                if (mb.m_onEnabled) { mb.m_onEnabled = false; Messages.Call(mb, "OnDisable"); }
                StopAll(mb);
                if (mb.m_awoken) Messages.Call(mb, "OnDestroy");
                mb.m_destroyed = true;
                mb.m_gameObject.m_components.RemoveAll(x => ReferenceEquals(x, mb));
            }
            else if (obj is Component c)
            {
                c.m_destroyed = true;
                c.m_gameObject.m_components.RemoveAll(x => ReferenceEquals(x, c));
            }
            else if (obj is ScriptableObject so)
            {
                CallAny(so, "OnDisable");
                CallAny(so, "OnDestroy");
                so.m_destroyed = true;
            }
            else obj.m_destroyed = true;
        }

        static void StopAll(MonoBehaviour mb)
        {
            Coroutines.Stop(mb, c => true);
            Coroutines.CancelInvoke(mb, null);
        }

        static void DestroyGameObject(GameObject go)
        {
            var all = new List<GameObject>();
            Collect(go.m_transform, all);
            var mbs = all.SelectMany(g => g.m_components.OfType<MonoBehaviour>()).ToArray();
            foreach (var mb in mbs)
                if (mb.m_onEnabled && !mb.m_destroyed) { mb.m_onEnabled = false; Messages.Call(mb, "OnDisable"); }
            foreach (var mb in mbs) StopAll(mb);
            foreach (var mb in mbs)
                if (mb.m_awoken && !mb.m_destroyed) Messages.Call(mb, "OnDestroy");
            foreach (var g in all)
            {
                g.m_destroyed = true;
                foreach (var c in g.m_components) c.m_destroyed = true;
            }
            var p = go.m_transform.m_parent;
            if (p != null) p.m_children.RemoveAll(x => ReferenceEquals(x, go.m_transform));
        }

        static void Collect(Transform t, List<GameObject> into)
        {
            if (t.m_gameObject.m_destroyed) return;
            into.Add(t.m_gameObject);
            foreach (var c in t.m_children.ToArray()) Collect(c, into);
        }

        /// <summary>Destroys every root object of the given scene handle now (scene unload).</summary>
        internal static void DestroyScene(int handle)
        {
            foreach (var g in s_gameObjects.ToArray())
                if (!g.m_destroyed && g.m_transform.m_parent == null && g.m_sceneHandle == handle) DestroyGameObject(g);
        }

        internal static void DestroyAll()
        {
            foreach (var g in s_gameObjects.ToArray())
                if (!g.m_destroyed && g.m_transform.m_parent == null) DestroyGameObject(g);
            foreach (var so in s_scriptables.ToArray()) if (!so.m_destroyed) DestroyNow(so);
        }

        internal static void Clear()
        {
            s_gameObjects.Clear(); s_behaviours.Clear(); s_scriptables.Clear(); s_startQueue.Clear(); s_pendingDestroy.Clear();
        }
    }
}
