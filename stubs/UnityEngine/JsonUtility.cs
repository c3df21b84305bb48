// Stand-in for Unity's JsonUtility (Unity is not available here).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Text.Json;

namespace UnityEngine
{
    /// <summary>
    /// Only FromJsonOverwrite exists here; Unity's JsonUtility also offers FromJson and ToJson.
    /// </summary>
    public static class JsonUtility
    {
        // Fills the object's serialised fields (public or [SerializeField]) named in the JSON; other fields keep their values.
        public static void FromJsonOverwrite(string json, object objectToOverwrite)
        {
            if (string.IsNullOrEmpty(json)) return;
            if (objectToOverwrite == null) throw new ArgumentNullException(nameof(objectToOverwrite));
            JsonDocument doc;
            try { doc = JsonDocument.Parse(json); }
            catch (JsonException e) { throw new ArgumentException("JSON parse error: " + e.Message, e); }
            using (doc)
            {
                if (doc.RootElement.ValueKind != JsonValueKind.Object) throw new ArgumentException("JSON must represent an object type.");
                Populate(doc.RootElement, objectToOverwrite);
            }
        }

        static readonly Dictionary<Type, Dictionary<string, FieldInfo>> cache = new Dictionary<Type, Dictionary<string, FieldInfo>>();

        // Instantiate's serialisation rule (Serializer.Fields), less references to engine objects, which JSON does not carry.
        static Dictionary<string, FieldInfo> Fields(Type type)
        {
            if (cache.TryGetValue(type, out var map)) return map;
            map = new Dictionary<string, FieldInfo>();
            foreach (FieldInfo f in Serializer.Fields(type))
            {
                Type t = f.FieldType.IsArray ? f.FieldType.GetElementType() : Serializer.IsList(f.FieldType) ? f.FieldType.GetGenericArguments()[0] : f.FieldType;
                if (!typeof(Object).IsAssignableFrom(t)) map.TryAdd(f.Name, f);
            }
            return cache[type] = map;
        }

        static void Populate(JsonElement obj, object target)
        {
            var fields = Fields(target.GetType());
            foreach (JsonProperty p in obj.EnumerateObject())
            {
                if (!fields.TryGetValue(p.Name, out FieldInfo f)) continue;
                object current = f.GetValue(target);
                if (Convert(p.Value, f.FieldType, current, out object v)) f.SetValue(target, v);
            }
        }

        static bool Convert(JsonElement e, Type t, object current, out object result)
        {
            result = null;
            JsonValueKind k = e.ValueKind;
            if (t == typeof(string))
            {
                if (k != JsonValueKind.String) return false;
                result = e.GetString();
                return true;
            }
            if (t == typeof(bool))
            {
                if (k != JsonValueKind.True && k != JsonValueKind.False) return false;
                result = k == JsonValueKind.True;
                return true;
            }
            if (t.IsEnum)
            {
                if (k == JsonValueKind.Number && e.TryGetInt64(out long n)) { result = Enum.ToObject(t, n); return true; }
                if (k == JsonValueKind.String && Enum.TryParse(t, e.GetString(), out result)) return true;
                return false;
            }
            if (t.IsPrimitive)
            {
                if (k != JsonValueKind.Number) return false;
                if (t == typeof(float)) { result = (float)e.GetDouble(); return true; }
                if (t == typeof(double)) { result = e.GetDouble(); return true; }
                try { result = System.Convert.ChangeType(e.TryGetInt64(out long n) ? n : (object)Math.Truncate(e.GetDouble()), t); return true; }
                catch (Exception) { return false; }
            }
            if (t.IsArray || Serializer.IsList(t))
            {
                if (k != JsonValueKind.Array) return false;
                Type et = t.IsArray ? t.GetElementType() : t.GetGenericArguments()[0];
                var items = new List<object>();
                foreach (JsonElement item in e.EnumerateArray())
                    items.Add(Convert(item, et, null, out object iv) ? iv : Default(et));
                if (t.IsArray)
                {
                    Array arr = Array.CreateInstance(et, items.Count);
                    for (int i = 0; i < items.Count; i++) arr.SetValue(items[i], i);
                    result = arr;
                }
                else
                {
                    IList list = (IList)Activator.CreateInstance(t);
                    foreach (object o in items) list.Add(o);
                    result = list;
                }
                return true;
            }
            if (k != JsonValueKind.Object) return false;
            object inner = current ?? Default(t) ?? Activator.CreateInstance(t, true);
            Populate(e, inner);
            result = inner;
            return true;
        }

        static object Default(Type t) => t.IsValueType ? Activator.CreateInstance(t) : null;
    }
}
