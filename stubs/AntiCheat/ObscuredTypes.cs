// Stand-in for Anti-Cheat Toolkit's obscured types (CodeStage.AntiCheat.ObscuredTypes): plain values with
// implicit conversions to and from int/float; nothing is hidden in memory.
using System;
using UnityEngine;

namespace CodeStage.AntiCheat.ObscuredTypes
{
    [Serializable]
    public struct ObscuredInt
    {
        [SerializeField] int m_value;

        public static implicit operator ObscuredInt(int value) { return new ObscuredInt { m_value = value }; }
        public static implicit operator int(ObscuredInt value) { return value.m_value; }
        public override string ToString() { return m_value.ToString(); }
    }

    [Serializable]
    public struct ObscuredFloat
    {
        [SerializeField] float m_value;

        public static implicit operator ObscuredFloat(float value) { return new ObscuredFloat { m_value = value }; }
        public static implicit operator float(ObscuredFloat value) { return value.m_value; }
        public override string ToString() { return m_value.ToString(); }
    }
}
