// Stand-in for UnityEngine.Object, Instantiate/Destroy and the serialisation attributes (Unity is not available here).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    // A serialised field value that Instantiate must copy itself (UnityEventBase implements it): returns a copy
    // whose Object references are passed through remap (which maps the original tree to the clone).
    internal interface ICloneableStandIn { object CloneFor(Func<Object, Object> remap); }

    [AttributeUsage(AttributeTargets.Field)] public sealed class SerializeField : Attribute { }

    public class UnassignedReferenceException : SystemException
    {
        public UnassignedReferenceException() { }
        public UnassignedReferenceException(string message) : base(message) { }
    }

    public class Object
    {
        static int lastId;
        readonly int id = ++lastId;
        string m_Name;
        internal bool destroyed;

        public string name
        {
            get => this is Component c ? c.gameObject?.name : m_Name;
            set { if (this is Component c) { if (c.gameObject != null) c.gameObject.name = value; } else m_Name = value; }
        }

        public override string ToString() => name + " (" + GetType().FullName + ")";
        public override int GetHashCode() => id;
        public override bool Equals(object other) => other is Object o ? this == o : other == null && !Alive(this);

        static bool Alive(Object o) => (object)o != null && !o.destroyed;
        // Unity's "destroyed equals null".
        public static bool operator ==(Object a, Object b) =>
            (object)a == null || (object)b == null ? !Alive(a) && !Alive(b) : ReferenceEquals(a, b);
        public static bool operator !=(Object a, Object b) => !(a == b);

        // Destroyed at the end of the frame in which Time.time reaches now + t.
        public static void Destroy(Object obj, float t = 0f) { if ((object)obj != null) PlayerLoop.QueueDestroy(obj, t); }

        /// <summary>
        /// Unity also has overloads that take a parent Transform; only these two exist here.
        /// </summary>
        public static T Instantiate<T>(T original) where T : Object => (T)Clone(original, null, default);
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object =>
            (T)Clone(original, position, rotation);

        // Clones the original's whole GameObject tree as a new scene root (at the original's world pose unless a position
        // is given): components are constructed fresh, their serialised fields (public or [SerializeField]) copied, and
        // references into the original tree re-pointed.
        static Object Clone(Object original, Vector3? position, Quaternion rotation)
        {
            if ((object)original == null) throw new ArgumentException("The Object you want to instantiate is null.");
            // Only GameObjects and components can be cloned here; Unity also instantiates other
            // objects, such as ScriptableObjects.
            var srcRoot = original as GameObject ?? (original as Component)?.gameObject
                ?? throw new NotSupportedException("Only GameObjects and components are instantiated.");
            var map = new Dictionary<Object, Object>(ReferenceEqualityComparer.Instance);
            var pairs = new List<(Component, Component)>();
            var root = CloneNode(srcRoot, map, pairs);
            Func<Object, Object> remap = o => (object)o != null && map.TryGetValue(o, out var c) ? c : o;
            foreach (var (src, dst) in pairs) Serializer.CopyFields(src, dst, remap, 0);
            root.name = srcRoot.name + "(Clone)";

            Transform t = root.transform, st = srcRoot.transform;
            t.localPosition = position ?? st.position;
            t.localRotation = position.HasValue ? rotation : st.rotation;
            t.localScale = st.lossyScale;

            var nodes = new List<GameObject>();
            root.Collect(nodes);
            foreach (var g in nodes) g.EnterScene();
            root.Refresh();
            return map[original];
        }

        static GameObject CloneNode(GameObject src, Dictionary<Object, Object> map, List<(Component, Component)> pairs)
        {
            var g = new GameObject(src.name, false) { tag = src.tag, layer = src.layer };
            g.SetActiveRaw(src.activeSelf);
            if (src.transform is RectTransform) g.UseRectTransform();
            map[src] = g;
            map[src.transform] = g.transform;
            pairs.Add((src.transform, g.transform));
            foreach (var c in src.components)
            {
                if (c is Transform) continue;
                var n = (Component)Activator.CreateInstance(c.GetType(), true);
                g.Attach(n);
                map[c] = n;
                pairs.Add((c, n));
            }
            foreach (var child in src.transform.children)
                CloneNode(child.gameObject, map, pairs).transform.SetParent(g.transform, false);
            return g;
        }
    }

    // Unity's serialisation rule, used by Instantiate and JsonUtility: public or [SerializeField] instance fields (not
    // readonly or [NonSerialized]) of serialisable types; [Serializable] classes (and engine classes) are copied deeply.
    internal static class Serializer
    {
        static readonly Dictionary<Type, FieldInfo[]> cache = new Dictionary<Type, FieldInfo[]>();

        internal static FieldInfo[] Fields(Type type)
        {
            if (cache.TryGetValue(type, out var fields)) return fields;
            var list = new List<FieldInfo>();
            for (var t = type; t != null && t != typeof(Component) && t != typeof(Object) && t != typeof(object); t = t.BaseType)
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if ((f.IsPublic || f.IsDefined(typeof(SerializeField), false)) && !f.IsInitOnly && !f.IsDefined(typeof(NonSerializedAttribute), false) && Serializable(f.FieldType))
                        list.Add(f);
            return cache[type] = list.ToArray();
        }

        internal static bool IsList(Type t) => t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>);

        static bool Serializable(Type t)
        {
            if (t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t)) return true;
            if (typeof(Delegate).IsAssignableFrom(t) || t.IsInterface) return false;
            if (t.IsArray || IsList(t))
            {
                var e = t.IsArray ? t.GetElementType() : t.GetGenericArguments()[0];
                return (!t.IsArray || t.GetArrayRank() == 1) && !e.IsArray && !IsList(e) && Serializable(e);
            }
            if (t.Assembly == typeof(Object).Assembly) return !t.IsAbstract || typeof(ICloneableStandIn).IsAssignableFrom(t);
            if (t.Assembly == typeof(object).Assembly) return false;
            return t.IsDefined(typeof(SerializableAttribute), false) && !t.IsAbstract;
        }

        internal static void CopyFields(object src, object dst, Func<Object, Object> remap, int depth)
        {
            foreach (var f in Fields(src.GetType())) f.SetValue(dst, Copy(f.GetValue(src), remap, depth));
        }

        static object Copy(object v, Func<Object, Object> remap, int depth)
        {
            switch (v)
            {
                // A null field stays null in the clone, while Unity's serializer does not keep
                // null for serialised class, array or list fields and gives fresh empty values.
                case null: return null;
                case Object o: return remap(o);
                case ICloneableStandIn c: return c.CloneFor(remap);
                case string _: return v;
                case Array a:
                    var arr = Array.CreateInstance(a.GetType().GetElementType(), a.Length);
                    for (int i = 0; i < a.Length; i++) arr.SetValue(Copy(a.GetValue(i), remap, depth), i);
                    return arr;
                case IList l when IsList(v.GetType()):
                    var list = (IList)Activator.CreateInstance(v.GetType());
                    foreach (var item in l) list.Add(Copy(item, remap, depth));
                    return list;
            }
            var t = v.GetType();
            // A struct is returned as it is, so object references inside it keep pointing into the
            // original tree; Unity remaps those too.
            if (t.IsValueType) return v;
            if (depth >= 8) return null;
            var copy = t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null
                ? Activator.CreateInstance(t, true) : RuntimeHelpers.GetUninitializedObject(t);
            CopyFields(v, copy, remap, depth + 1);
            return copy;
        }
    }
}
