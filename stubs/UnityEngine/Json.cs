// Stand-in for UnityEngine.JsonUtility (Unity engine core): JSON over the fields Unity serializes (public and
// [SerializeField]), nested [Serializable] data, arrays and lists; Unity objects are written by instance id.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace UnityEngine
{
    public static class JsonUtility
    {
        public static string ToJson(object obj) { return ToJson(obj, false); }
        public static string ToJson(object obj, bool prettyPrint)
        {
            if (obj == null) return "";
            // An array or list passed in directly is written as a JSON array here; Unity's
            // JsonUtility does not serialize a top-level array.
            return ToNode(obj, 0).ToJsonString(new JsonSerializerOptions { WriteIndented = prettyPrint });
        }

        public static T FromJson<T>(string json) { return (T)FromJson(json, typeof(T)); }
        public static object FromJson(string json, Type type)
        {
            if (string.IsNullOrEmpty(json)) return null;
            // Any type is created and filled here, Unity objects included; Unity's FromJson
            // rejects types derived from MonoBehaviour or ScriptableObject.
            var obj = SerializedFields.New(type);
            Fill(JsonNode.Parse(json) as JsonObject, obj);
            return obj;
        }

        static JsonNode ToNode(object v, int depth)
        {
            if (v == null) return null;
            switch (v)
            {
                case string s: return JsonValue.Create(s);
                case bool b: return JsonValue.Create(b);
                case Enum e: return JsonValue.Create(Convert.ToInt64(e, CultureInfo.InvariantCulture));
                case float f: return JsonValue.Create(f);
                case double d: return JsonValue.Create(d);
                case Object o: return new JsonObject { ["instanceID"] = o.GetInstanceID() };
            }
            var t = v.GetType();
            if (t.IsPrimitive || v is decimal) return JsonValue.Create(Convert.ToDecimal(v, CultureInfo.InvariantCulture));
            if (v is IList list && (t.IsArray || SerializedFields.IsList(t)))
            {
                var arr = new JsonArray();
                foreach (var item in list) arr.Add(ToNode(item, depth + 1));
                return arr;
            }
            var obj = new JsonObject();
            if (depth > 10) return obj;
            foreach (var f in SerializedFields.Fields(t))
            {
                var fv = f.GetValue(v);
                if (Writable(f.FieldType)) obj[f.Name] = ToNode(fv, depth + 1);
            }
            return obj;
        }

        static bool Writable(Type t)
        {
            if (t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t)) return true;
            if (t.IsArray) return t.GetArrayRank() == 1 && Writable(t.GetElementType());
            if (SerializedFields.IsList(t)) return Writable(t.GetGenericArguments()[0]);
            return SerializedFields.IsSerializableData(t);
        }

        static void Fill(JsonObject node, object target)
        {
            if (node == null) return;
            foreach (var f in SerializedFields.Fields(target.GetType()))
            {
                if (!node.TryGetPropertyValue(f.Name, out var child) || !Writable(f.FieldType)) continue;
                if (typeof(Object).IsAssignableFrom(f.FieldType)) continue;
                f.SetValue(target, Read(child, f.FieldType, f.GetValue(target)));
            }
        }

        static object Read(JsonNode node, Type t, object existing)
        {
            if (node == null) return t.IsValueType ? Activator.CreateInstance(t) : null;
            if (t == typeof(string)) return node.GetValue<JsonElement>().ValueKind == JsonValueKind.String ? node.GetValue<string>() : node.ToJsonString();
            if (t.IsEnum) return Enum.ToObject(t, node.GetValue<long>());
            if (t.IsPrimitive) return node.Deserialize(t);
            if (t.IsArray || SerializedFields.IsList(t))
            {
                var et = t.IsArray ? t.GetElementType() : t.GetGenericArguments()[0];
                var items = new List<object>();
                foreach (var item in node.AsArray()) items.Add(Read(item, et, null));
                if (t.IsArray)
                {
                    var arr = Array.CreateInstance(et, items.Count);
                    for (int i = 0; i < items.Count; i++) arr.SetValue(items[i], i);
                    return arr;
                }
                var list = (IList)Activator.CreateInstance(t);
                foreach (var item in items) list.Add(item);
                return list;
            }
            var obj = existing ?? SerializedFields.New(t);
            Fill(node as JsonObject, obj);
            return obj;
        }
    }
}
