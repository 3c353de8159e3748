// Stand-in for UnityEngine.MonoBehaviour (Unity engine core): script components whose message methods
// (Awake, OnEnable, Start, Update, ...) the frame loop calls; coroutines and Invoke by name.
using System;
using System.Collections;
using System.Reflection;

namespace UnityEngine
{
    public class MonoBehaviour : Behaviour
    {
        internal bool m_awoken, m_onEnabled, m_started, m_startQueued;

        public static void print(object message) { Debug.Log(message); }

        public Coroutine StartCoroutine(IEnumerator routine) { return Coroutines.Start(this, routine); }
        public Coroutine StartCoroutine(string methodName)
        {
            var m = Messages.Find(GetType(), methodName);
            if (m == null || !typeof(IEnumerator).IsAssignableFrom(m.ReturnType))
            {
                Debug.LogError("Coroutine '" + methodName + "' couldn't be started!");
                return null;
            }
            var routine = (IEnumerator)m.Invoke(this, null);
            return Coroutines.Start(this, routine);
        }
        public void StopCoroutine(IEnumerator routine) { Coroutines.Stop(this, c => ReferenceEquals(c.m_root, routine)); }
        public void StopCoroutine(Coroutine routine) { Coroutines.Stop(this, c => ReferenceEquals(c, routine)); }
        public void StopAllCoroutines() { Coroutines.Stop(this, c => true); }

        public void Invoke(string methodName, float time) { Coroutines.AddInvoke(this, methodName, time, -1f); }
    }
}
