// Stand-in for UnityEngine.SceneManagement and UnityEngine.AsyncOperation (Unity engine core): records which
// scenes are loaded and which is active, destroys the objects of a replaced or unloaded scene (not the
// DontDestroyOnLoad ones), reports load progress over frames and raises sceneLoaded.
// It holds no scene content: a loaded scene starts empty.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Events;

namespace UnityEngine
{
    public class AsyncOperation : YieldInstruction
    {
        internal Action m_onActivate;
        internal int m_ticks;
        public float progress { get; internal set; }
        public bool isDone { get; internal set; }
        public bool allowSceneActivation { get; set; } = true;

        internal void Tick()
        {
            if (isDone) return;
            m_ticks++;
            if (m_ticks == 1) { progress = 0.9f; return; }
            if (!allowSceneActivation) return;
            m_onActivate?.Invoke();
            progress = 1f;
            isDone = true;
        }
    }
}

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single = 0, Additive = 1 }

    public struct Scene
    {
        internal int m_handle;
        internal Scene(int handle) { m_handle = handle; }

        public string name { get { return SceneManager.Record(m_handle)?.name; } }
        public bool isLoaded { get { var r = SceneManager.Record(m_handle); return r != null && r.loaded; } }
        /// <summary>
        /// Internal here, while Unity's Scene.IsValid is public.
        /// </summary>
        internal bool IsValid() { return SceneManager.Record(m_handle) != null; }
    }

    public static class SceneManager
    {
        internal sealed class SceneRecord
        {
            public string name;
            public int handle;
            public bool loaded;
        }

        internal const int DontDestroyHandle = -1;
        static readonly Dictionary<int, SceneRecord> s_records = new Dictionary<int, SceneRecord>();
        static readonly List<AsyncOperation> s_operations = new List<AsyncOperation>();
        static int s_nextHandle = 1;
        static SceneRecord s_active;

        public static event UnityAction<Scene, LoadSceneMode> sceneLoaded;

        static SceneManager() { Clear(); }

        internal static int ActiveHandle { get { return s_active.handle; } }
        internal static SceneRecord Record(int handle) { return s_records.TryGetValue(handle, out var r) ? r : null; }

        public static Scene GetActiveScene() { return new Scene(s_active.handle); }
        public static Scene GetSceneByName(string name)
        {
            var r = s_records.Values.FirstOrDefault(x => x.loaded && x.handle != DontDestroyHandle && x.name == name);
            return new Scene(r == null ? 0 : r.handle);
        }

        public static void LoadScene(string sceneName) { LoadScene(sceneName, LoadSceneMode.Single); }
        public static void LoadScene(string sceneName, LoadSceneMode mode)
        {
            var op = new AsyncOperation { m_ticks = 1, progress = 0.9f };
            op.m_onActivate = () => Load(sceneName, mode);
            s_operations.Add(op);
        }
        public static AsyncOperation LoadSceneAsync(string sceneName)
        {
            var op = new AsyncOperation();
            op.m_onActivate = () => Load(sceneName, LoadSceneMode.Single);
            s_operations.Add(op);
            return op;
        }
        public static AsyncOperation UnloadSceneAsync(string sceneName)
        {
            var scene = GetSceneByName(sceneName);
            if (!scene.IsValid())
            {
                Debug.LogError("Scene to unload is invalid: " + sceneName);
                return null;
            }
            var op = new AsyncOperation { m_ticks = 1, progress = 0.9f };
            op.m_onActivate = () => Unload(s_records[scene.m_handle]);
            s_operations.Add(op);
            return op;
        }

        /// <summary>Advances pending loads and unloads; called at the start of each frame.</summary>
        internal static void Tick()
        {
            foreach (var op in s_operations.ToArray()) op.Tick();
            s_operations.RemoveAll(op => op.isDone);
        }

        static void Load(string name, LoadSceneMode mode)
        {
            var record = new SceneRecord { name = name, handle = s_nextHandle++, loaded = true };
            if (mode == LoadSceneMode.Single)
                foreach (var old in s_records.Values.Where(r => r.loaded && r.handle != DontDestroyHandle).ToArray()) Unload(old);
            s_records[record.handle] = record;
            if (mode == LoadSceneMode.Single || !s_active.loaded) s_active = record;
            sceneLoaded?.Invoke(new Scene(record.handle), mode);
        }

        /// <summary>
        /// No sceneUnloaded or activeSceneChanged event is raised here, unlike Unity's
        /// SceneManager, which offers both.
        /// </summary>
        static void Unload(SceneRecord record)
        {
            if (!record.loaded) return;
            Lifecycle.DestroyScene(record.handle);
            record.loaded = false;
            // When no other loaded scene remains, the unloaded record stays active; Unity does not
            // allow the last loaded scene to be unloaded.
            if (s_active == record)
                s_active = s_records.Values.FirstOrDefault(r => r.loaded && r.handle != DontDestroyHandle) ?? record;
        }

        internal static void Clear()
        {
            s_records.Clear();
            s_operations.Clear();
            sceneLoaded = null;
            s_records[DontDestroyHandle] = new SceneRecord { name = "DontDestroyOnLoad", handle = DontDestroyHandle, loaded = true };
            s_active = new SceneRecord { name = "", handle = s_nextHandle++, loaded = true };
            s_records[s_active.handle] = s_active;
        }
    }
}
