// Stand-in for UnityEngine.GameObject (Unity is not available here).
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public sealed class GameObject : Object
    {
        internal static readonly List<GameObject> scene = new List<GameObject>();  // scene objects, creation order

        internal readonly List<Component> components = new List<Component>();
        internal bool inScene;  // false for assets, clones under construction and destroyed objects
        bool m_Active = true;
        string m_Tag = "Untagged";

        public GameObject() : this("New Game Object") { }
        public GameObject(string name) : this(name, true) { }

        internal GameObject(string name, bool sceneObject)
        {
            this.name = name;
            transform = new Transform();
            Attach(transform);
            if (sceneObject) EnterScene();
        }

        // A bundle asset (prefab): no lifecycle, not found by Find, never updated; Instantiate makes scene clones.
        internal static GameObject CreateAsset(string name) => new GameObject(name, false);

        public Transform transform { get; private set; }
        public GameObject gameObject => this;
        /// <summary>
        /// Any int is accepted as a layer here, while Unity only allows layers 0 to 31.
        /// </summary>
        public int layer { get; set; }
        /// <summary>
        /// Any string is stored here, even one never declared as a tag, and null becomes
        /// "Untagged"; Unity throws when the tag is not defined in the project.
        /// </summary>
        public string tag { get => m_Tag; set => m_Tag = value ?? "Untagged"; }
        public bool CompareTag(string tag) => m_Tag == tag;
        public bool activeSelf => m_Active;
        public bool activeInHierarchy => inScene && m_Active && (transform.parent is null || transform.parent.gameObject.activeInHierarchy);

        public void SetActive(bool value)
        {
            if (m_Active == value) return;
            m_Active = value;
            Refresh();
        }

        internal void SetActiveRaw(bool value) => m_Active = value;

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public Component AddComponent(Type type)
        {
            if (type == typeof(Transform)) return transform;
            if (type == typeof(RectTransform)) return UseRectTransform();
            var c = (Component)Activator.CreateInstance(type, true);
            Attach(c);
            if (inScene) { c.OnSceneAdd(); c.Sync(); }
            return c;
        }

        internal void Attach(Component c) { c.go = this; components.Add(c); }

        internal void EnterScene()
        {
            inScene = true;
            scene.Add(this);
            foreach (var c in components) c.OnSceneAdd();
        }

        // Replaces the Transform by a RectTransform with the same pose, parent and children.
        internal RectTransform UseRectTransform()
        {
            if (transform is RectTransform rt) return rt;
            var old = transform;
            rt = new RectTransform { go = this };
            rt.CopyPose(old);
            if (old.parentRaw != null) { rt.parentRaw = old.parentRaw; var l = old.parentRaw.children; l[l.IndexOf(old)] = rt; }
            rt.children.AddRange(old.children);
            foreach (var ch in rt.children) ch.parentRaw = rt;
            components[components.IndexOf(old)] = rt;
            transform = rt;
            old.destroyed = true;
            return rt;
        }

        public T GetComponent<T>() { foreach (var c in components) if (c is T t) return t; return default; }
        public Component GetComponent(Type type) => components.FirstOrDefault(type.IsInstanceOfType);
        public T[] GetComponents<T>() => components.OfType<T>().ToArray();

        // Self, then descendants depth-first; without includeInactive the walk skips children whose activeSelf is false.
        public T GetComponentInChildren<T>(bool includeInactive = false) => GetComponentsInChildren<T>(includeInactive).FirstOrDefault();
        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
        {
            var found = new List<T>();
            Walk(found, includeInactive);
            return found.ToArray();
        }

        void Walk<T>(List<T> found, bool includeInactive)
        {
            foreach (var c in components) if (c is T t) found.Add(t);
            foreach (var child in transform.children)
                if (includeInactive || child.gameObject.m_Active) child.gameObject.Walk(found, includeInactive);
        }

        /// <summary>
        /// The name is compared whole, so a path containing slashes matches only an object with
        /// that exact name; Unity reads the slashes as a hierarchy path.
        /// </summary>
        public static GameObject Find(string name) => scene.FirstOrDefault(g => g.name == name && g.activeInHierarchy);
        /// <summary>
        /// An undefined tag simply gives an empty array here, while Unity throws.
        /// </summary>
        public static GameObject[] FindGameObjectsWithTag(string tag) => scene.Where(g => g.m_Tag == tag && g.activeInHierarchy).ToArray();

        internal static IEnumerable<GameObject> SceneRoots() => scene.Where(g => g.transform.parent is null).ToList();

        internal void Collect(List<GameObject> into)
        {
            into.Add(this);
            foreach (var child in transform.children) child.gameObject.Collect(into);
        }

        // Sends Awake/OnEnable/OnDisable where this subtree's activation changed.
        internal void Refresh()
        {
            if (!inScene) return;
            foreach (var c in components.ToArray()) c.Sync();
            foreach (var child in transform.children.ToArray()) child.gameObject.Refresh();
        }

        internal void Kill()
        {
            if (destroyed) return;
            var nodes = new List<GameObject>();
            Collect(nodes);
            bool wasInScene = inScene;
            foreach (var g in nodes) g.inScene = false;
            if (wasInScene)
            {
                foreach (var g in nodes) foreach (var c in g.components.ToArray()) c.Sync();
                foreach (var g in nodes)
                    foreach (var c in g.components.ToArray())
                        if (c is MonoBehaviour mb && mb.awoken && !mb.destroyed) PlayerLoop.Send(mb, "OnDestroy");
            }
            transform.parentRaw?.children.Remove(transform);
            transform.parentRaw = null;
            foreach (var g in nodes) g.Discard();  // PlayerLoop drops them from scene in one pass after the frame's destroys
        }

        internal void Discard()
        {
            destroyed = true;
            inScene = false;
            foreach (var c in components) c.destroyed = true;
        }
    }
}
