// Stand-in for Unity's Instantiate and its serialization rules (Unity engine core): a deep clone of a
// GameObject hierarchy that copies every component's serialized fields (public and [SerializeField]; on
// stand-in types all their own fields), remapping references into the cloned hierarchy to the clones.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    internal static class SerializedFields
    {
        const BindingFlags Flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
        static readonly Dictionary<Type, FieldInfo[]> s_fields = new Dictionary<Type, FieldInfo[]>();

        static bool IsCore(Type t)
        {
            return t == typeof(object) || t == typeof(Object) || t == typeof(Component) || t == typeof(Behaviour)
                || t == typeof(MonoBehaviour) || t == typeof(ScriptableObject) || t == typeof(ValueType);
        }

        /// <summary>The fields Unity serializes for a type: public or [SerializeField], not static, readonly or [NonSerialized].
        /// Fields declared by stand-in types (this assembly) are all taken: they hold the engine's native state.</summary>
        internal static FieldInfo[] Fields(Type type)
        {
            if (s_fields.TryGetValue(type, out var result)) return result;
            var list = new List<FieldInfo>();
            for (var t = type; t != null && !IsCore(t); t = t.BaseType)
            {
                bool standIn = t.Assembly == typeof(Object).Assembly;
                list.InsertRange(0, t.GetFields(Flags).Where(f => !f.IsInitOnly && !f.IsLiteral && (f.Attributes & FieldAttributes.NotSerialized) == 0
                    && (standIn || f.IsPublic || f.IsDefined(typeof(SerializeField), false))));
            }
            return s_fields[type] = list.ToArray();
        }

        /// <summary>A [Serializable] class/struct, or a stand-in struct (Vector3, Color, ...), that Unity serializes by value.</summary>
        internal static bool IsSerializableData(Type t)
        {
            return !t.IsPrimitive && !t.IsEnum && !t.IsAbstract && !typeof(Object).IsAssignableFrom(t)
                && t.Assembly != typeof(object).Assembly
                && (t.IsDefined(typeof(SerializableAttribute), false) || (t.IsValueType && t.Assembly == typeof(Object).Assembly));
        }

        /// <summary>Unity's serializer leaves no serialized field of a script null: UnityEvents and [Serializable]
        /// classes are made (also as array or list items), arrays and lists start empty, strings "".</summary>
        internal static void FillNulls(object obj, int depth)
        {
            if (depth > 7) return;
            foreach (var f in Fields(obj.GetType()))
            {
                if (f.DeclaringType.Assembly == typeof(Object).Assembly) continue;
                Type t = f.FieldType;
                object v = f.GetValue(obj);
                if (v == null)
                {
                    if (t == typeof(string)) v = "";
                    else if (t.IsArray && t.GetArrayRank() == 1) v = Array.CreateInstance(t.GetElementType(), 0);
                    else if (IsList(t) || IsMadeBySerializer(t)) v = New(t);
                    else continue;
                    f.SetValue(obj, v);
                }
                if (IsMadeBySerializer(t) && !typeof(Events.UnityEventBase).IsAssignableFrom(t)) FillNulls(v, depth + 1);
                else if (v is IList items && (t.IsArray || IsList(t)))
                {
                    Type itemType = t.IsArray ? t.GetElementType() : t.GetGenericArguments()[0];
                    if (!IsMadeBySerializer(itemType)) continue;
                    for (int i = 0; i < items.Count; i++)
                    {
                        if (items[i] == null) items[i] = New(itemType);
                        FillNulls(items[i], depth + 1);
                    }
                }
            }
        }

        static bool IsMadeBySerializer(Type t)
        {
            return !t.IsValueType && !t.IsAbstract && (typeof(Events.UnityEventBase).IsAssignableFrom(t) || IsSerializableData(t));
        }

        internal static bool IsList(Type t) { return t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>); }

        internal static object New(Type t)
        {
            try { return Activator.CreateInstance(t, true); }
            catch (MissingMethodException) { return RuntimeHelpers.GetUninitializedObject(t); }
        }
    }

    internal static class Cloner
    {
        internal static Object Clone(Object original, Transform parent, bool worldSpace, Vector3? position, Quaternion? rotation)
        {
            if (original == null) throw new ArgumentException("The Object you want to instantiate is null.");
            var map = new Dictionary<object, Object>(ReferenceEqualityComparer.Instance);
            GameObject sourceGo = original as GameObject ?? (original as Component)?.gameObject;
            if (sourceGo == null)
            {
                var copy = (Object)SerializedFields.New(original.GetType());
                map[original] = copy;
                CopyFields(original, copy, map);
                copy.name = original.name + "(Clone)";
                if (copy is ScriptableObject so) Lifecycle.RegisterScriptable(so);
                return copy;
            }

            var pairs = new List<(Object, Object)>();
            var root = Shell(sourceGo, map, pairs);
            foreach (var (src, dst) in pairs) CopyFields(src, dst, map);
            root.name = sourceGo.name + "(Clone)";

            var t = root.m_transform;
            var srcT = sourceGo.m_transform;
            if (parent != null)
            {
                t.m_parent = parent;
                parent.m_children.Add(t);
            }
            if (position.HasValue) { t.position = position.Value; t.rotation = rotation.Value; }
            else if (parent == null || worldSpace) { t.position = srcT.position; t.rotation = srcT.rotation; }

            root.m_activeSelf = sourceGo.m_activeSelf;
            if (root.activeInHierarchy) Lifecycle.SyncHierarchy(root);
            return map[original];
        }

        /// <summary>Creates the clone hierarchy with components but no field values and no lifecycle calls.</summary>
        static GameObject Shell(GameObject src, Dictionary<object, Object> map, List<(Object, Object)> pairs)
        {
            var go = new GameObject(src.name, false) { tag = src.tag, layer = src.layer };
            map[src] = go;
            var t = (Transform)Lifecycle.AddRaw(go, src.m_transform.GetType());
            t.CopyFrom(src.m_transform);
            map[src.m_transform] = t;
            foreach (var c in src.m_components)
            {
                if (c.m_destroyed || c is Transform) continue;
                var d = Lifecycle.AddRaw(go, c.GetType());
                if (c is Behaviour b) ((Behaviour)d).SetEnabledSilently(b.enabled);
                map[c] = d;
                pairs.Add((c, d));
            }
            foreach (var child in src.m_transform.m_children)
            {
                if (child.m_gameObject.m_destroyed) continue;
                var cg = Shell(child.m_gameObject, map, pairs);
                cg.m_activeSelf = child.m_gameObject.m_activeSelf;
                cg.m_transform.m_parent = t;
                t.m_children.Add(cg.m_transform);
            }
            return go;
        }

        static void CopyFields(object src, object dst, Dictionary<object, Object> map)
        {
            foreach (var f in SerializedFields.Fields(src.GetType()))
                if (TryClone(f.GetValue(src), map, 0, out var v)) f.SetValue(dst, v);
        }

        static bool TryClone(object value, Dictionary<object, Object> map, int depth, out object result)
        {
            result = value;
            // Null is copied as null here, where Unity's serializer gives the clone an empty
            // string for a null string field and a new instance for a null [Serializable] class
            // field.
            if (value == null) return true;
            var t = value.GetType();
            if (value is Object o) { result = map.TryGetValue(o, out var m) ? m : o; return true; }
            if (t.IsPrimitive || t.IsEnum || value is string || value is decimal) return true;
            if (depth > 10) return false;
            // Nested arrays and lists, such as an array of arrays or a list of lists, are cloned
            // element by element here; Unity does not serialize them, so its clone keeps the
            // field's initial value.
            if (t.IsArray && t.GetArrayRank() == 1)
            {
                var src = (Array)value;
                var arr = Array.CreateInstance(t.GetElementType(), src.Length);
                for (int i = 0; i < src.Length; i++)
                {
                    if (!TryClone(src.GetValue(i), map, depth + 1, out var e)) return false;
                    arr.SetValue(e, i);
                }
                result = arr;
                return true;
            }
            if (SerializedFields.IsList(t))
            {
                var list = (IList)Activator.CreateInstance(t);
                foreach (var item in (IList)value)
                {
                    if (!TryClone(item, map, depth + 1, out var e)) return false;
                    list.Add(e);
                }
                result = list;
                return true;
            }
            // A cloned UnityEvent starts with no listeners. Unity likewise drops runtime
            // listeners, but it would copy persistent listeners, which this stub does not have.
            if (value is Events.UnityEventBase) { result = SerializedFields.New(t); return true; }
            // Other structs, such as one without [Serializable] or a library struct, are copied as
            // they stand here. Unity does not serialize them, so its clone keeps the initial
            // value. Other reference types return false, which leaves the clone's own value.
            if (!SerializedFields.IsSerializableData(t)) return t.IsValueType;
            var copy = SerializedFields.New(t);
            foreach (var f in SerializedFields.Fields(t))
                if (TryClone(f.GetValue(value), map, depth + 1, out var v)) f.SetValue(copy, v);
            result = copy;
            return true;
        }
    }
}
