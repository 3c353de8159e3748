// Stand-in for Unity's coroutine scheduler and yield instructions (Unity engine core): Coroutine,
// YieldInstruction, WaitForSeconds (scaled time), WaitForSecondsRealtime (unscaled), nested IEnumerators,
// and MonoBehaviour.Invoke by method name.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class YieldInstruction { }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float m_seconds;
        public WaitForSeconds(float seconds) { m_seconds = seconds; }
    }

    public class WaitForSecondsRealtime : YieldInstruction
    {
        public float waitTime { get; set; }
        public WaitForSecondsRealtime(float time) { waitTime = time; }
    }

    public sealed class Coroutine : YieldInstruction
    {
        internal readonly MonoBehaviour m_owner;
        internal readonly IEnumerator m_root;
        internal readonly Stack<IEnumerator> m_stack = new Stack<IEnumerator>();
        internal bool m_done;
        int m_waitFrame;
        double m_resumeTime = double.NegativeInfinity, m_resumeRealtime = double.NegativeInfinity;
        Coroutine m_waitCoroutine;
        AsyncOperation m_waitOperation;

        internal Coroutine(MonoBehaviour owner, IEnumerator root)
        {
            m_owner = owner;
            m_root = root;
            m_stack.Push(root);
        }

        internal bool Ready
        {
            get
            {
                if (m_waitCoroutine != null) return m_waitCoroutine.m_done;
                if (m_waitOperation != null) return m_waitOperation.isDone;
                return Time.frameCount > m_waitFrame && Time.s_time >= m_resumeTime && Time.s_unscaledTime >= m_resumeRealtime;
            }
        }

        /// <summary>Runs the coroutine until its next yield (or its end).</summary>
        internal void Step()
        {
            m_waitCoroutine = null;
            m_waitOperation = null;
            m_resumeTime = m_resumeRealtime = double.NegativeInfinity;
            while (!m_done)
            {
                var top = m_stack.Peek();
                bool moved;
                try { moved = top.MoveNext(); }
                catch (Exception e) { Debug.LogException(e); m_done = true; return; }
                if (m_done) return;
                if (!moved)
                {
                    m_stack.Pop();
                    if (m_stack.Count == 0) m_done = true;
                    continue;
                }
                var y = top.Current;
                if (y is IEnumerator nested) { m_stack.Push(nested); continue; }
                m_waitFrame = Time.frameCount;
                if (y is WaitForSeconds w) m_resumeTime = Time.s_time + w.m_seconds;
                else if (y is WaitForSecondsRealtime r) m_resumeRealtime = Time.s_unscaledTime + r.waitTime;
                else if (y is Coroutine c) m_waitCoroutine = c;
                else if (y is AsyncOperation op) m_waitOperation = op;
                return;
            }
        }
    }

    internal static class Coroutines
    {
        static readonly List<Coroutine> s_running = new List<Coroutine>();
        static readonly List<Invocation> s_invokes = new List<Invocation>();

        sealed class Invocation
        {
            public MonoBehaviour owner;
            public string method;
            public double due;
            public float repeat;
            public bool cancelled;
        }

        internal static Coroutine Start(MonoBehaviour owner, IEnumerator routine)
        {
            if (routine == null) { Debug.LogError("StartCoroutine: routine is null"); return null; }
            if (owner.m_destroyed || !owner.gameObject.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + owner.name + "' is inactive!");
                return null;
            }
            var c = new Coroutine(owner, routine);
            s_running.Add(c);
            c.Step();
            return c;
        }

        internal static void Stop(MonoBehaviour owner, Func<Coroutine, bool> which)
        {
            foreach (var c in s_running)
                if (c.m_owner == (object)owner && !c.m_done && which(c)) c.m_done = true;
        }

        internal static void AddInvoke(MonoBehaviour owner, string method, float time, float repeat)
        {
            s_invokes.Add(new Invocation { owner = owner, method = method, due = Time.s_time + time, repeat = repeat });
        }

        internal static void CancelInvoke(MonoBehaviour owner, string method)
        {
            foreach (var i in s_invokes)
                if (i.owner == (object)owner && (method == null || i.method == method)) i.cancelled = true;
        }

        internal static void Tick()
        {
            foreach (var c in s_running.ToArray())
                if (!c.m_done && c.Ready) c.Step();
            s_running.RemoveAll(c => c.m_done);

            foreach (var i in s_invokes.ToArray())
            {
                if (i.cancelled || i.due > Time.s_time) continue;
                if (i.owner.m_destroyed) { i.cancelled = true; continue; }
                if (i.repeat > 0f) i.due += i.repeat; else i.cancelled = true;
                var m = Messages.Find(i.owner.GetType(), i.method);
                if (m == null) { Debug.LogError("Trying to Invoke method: " + i.owner.GetType().Name + "." + i.method + " couldn't be called."); continue; }
                try { m.Invoke(i.owner, null); }
                catch (System.Reflection.TargetInvocationException e) { Debug.LogException(e.InnerException ?? e); }
            }
            s_invokes.RemoveAll(i => i.cancelled);
        }

        internal static void Clear() { s_running.Clear(); s_invokes.Clear(); }
    }
}
