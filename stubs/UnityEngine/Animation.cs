// Stand-in for UnityEngine.Animator (with AnimatorStateInfo) and UnityEngine.Animations.RotationConstraint:
// nothing is animated; an animator stores the parameters set on it and gives them back.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public struct AnimatorStateInfo
    {
        internal float m_Length;

        public float length { get { return m_Length; } }
    }

    public class Animator : Behaviour
    {
        readonly Dictionary<string, object> m_Parameters = new Dictionary<string, object>();
        float m_Speed = 1f;

        public float speed { get { return m_Speed; } set { m_Speed = value; } }

        public void SetBool(string name, bool value) { m_Parameters[name] = value; }
        public void SetInteger(string name, int value) { m_Parameters[name] = value; }

        // A trigger stays set: there is no state machine here to consume it.
        public void SetTrigger(string name) { m_Parameters[name] = true; }

        public bool GetBool(string name)
        {
            object v;
            return m_Parameters.TryGetValue(name, out v) && v is bool && (bool)v;
        }

        // No clips are played, so the current state has no length.
        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex) { return default(AnimatorStateInfo); }
    }
}

namespace UnityEngine.Animations
{
    public struct ConstraintSource
    {
        Transform m_SourceTransform;
        float m_Weight;

        public Transform sourceTransform { get { return m_SourceTransform; } set { m_SourceTransform = value; } }
        public float weight { get { return m_Weight; } set { m_Weight = value; } }
    }

    public class RotationConstraint : Behaviour
    {
        List<ConstraintSource> m_Sources = new List<ConstraintSource>();

        public void SetSource(int index, ConstraintSource source)
        {
            if (index < 0 || index > m_Sources.Count) throw new ArgumentOutOfRangeException("index");
            if (index == m_Sources.Count) m_Sources.Add(source);
            else m_Sources[index] = source;
        }
    }
}
