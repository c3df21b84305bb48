// Stand-in for Unity's Component, Behaviour, MonoBehaviour, Transform and RectTransform (Unity is not available here).
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Component : Object
    {
        internal GameObject go;
        internal bool dying, live;

        public GameObject gameObject => go;
        public Transform transform => go?.transform;
        public bool CompareTag(string tag) => go.CompareTag(tag);

        public T GetComponent<T>() => go.GetComponent<T>();
        public T[] GetComponents<T>() => go.GetComponents<T>();
        public T GetComponentInChildren<T>(bool includeInactive = false) => go.GetComponentInChildren<T>(includeInactive);
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) => go.GetComponentsInChildren<T>(includeInactive);

        internal virtual void OnSceneAdd() { }
        internal virtual void OnEngineEnable() { }
        internal virtual void OnEngineDisable() { }

        // Engine components: OnEngineEnable/Disable when the component becomes active and enabled, or stops being so.
        internal virtual void Sync()
        {
            bool want = !dying && !destroyed && (!(this is Behaviour b) || b.enabled) && go.activeInHierarchy;
            if (want == live) return;
            live = want;
            if (want) OnEngineEnable(); else OnEngineDisable();
        }

        internal void Kill()
        {
            if (destroyed || this is Transform) return;
            dying = true;
            if (go.inScene)
            {
                Sync();
                if (this is MonoBehaviour mb && mb.awoken) PlayerLoop.Send(mb, "OnDestroy");
            }
            go.components.Remove(this);
            destroyed = true;
        }
    }

    public class Behaviour : Component
    {
        [SerializeField] bool m_Enabled = true;

        public bool enabled
        {
            get => m_Enabled;
            set { if (m_Enabled == value) return; m_Enabled = value; if (go != null && go.inScene) Sync(); }
        }

        public bool isActiveAndEnabled => m_Enabled && !dying && go != null && go.activeInHierarchy;
    }

    // Messages (Awake, OnEnable, Start, Update, OnDisable, OnDestroy, OnApplicationFocus/Pause) are found by reflection.
    public class MonoBehaviour : Behaviour
    {
        internal bool awoken, started;

        internal override void OnSceneAdd() => PlayerLoop.behaviours.Add(this);

        internal override void Sync()
        {
            if (destroyed) return;
            if (!awoken)
            {
                if (dying || !go.activeInHierarchy) return;
                awoken = true;
                PlayerLoop.Send(this, "Awake");
            }
            bool want = !dying && enabled && go.activeInHierarchy;
            if (want == live) return;
            live = want;
            PlayerLoop.Send(this, want ? "OnEnable" : "OnDisable");
        }
    }

    public class Transform : Component, IEnumerable
    {
        [SerializeField] Vector3 m_LocalPosition;
        [SerializeField] Quaternion m_LocalRotation = Quaternion.identity;
        [SerializeField] Vector3 m_LocalScale = Vector3.one;
        internal Transform parentRaw;
        internal readonly List<Transform> children = new List<Transform>();

        protected internal Transform() { }

        internal void CopyPose(Transform t) { m_LocalPosition = t.m_LocalPosition; m_LocalRotation = t.m_LocalRotation; m_LocalScale = t.m_LocalScale; }

        public Vector3 localPosition { get => m_LocalPosition; set => m_LocalPosition = value; }
        public Quaternion localRotation { get => m_LocalRotation; set => m_LocalRotation = value; }
        public Vector3 localScale { get => m_LocalScale; set => m_LocalScale = value; }

        public Vector3 position
        {
            get => parentRaw == null ? m_LocalPosition : parentRaw.TransformPoint(m_LocalPosition);
            set => m_LocalPosition = parentRaw == null ? value : parentRaw.InverseTransformPoint(value);
        }

        public Quaternion rotation
        {
            get => parentRaw == null ? m_LocalRotation : parentRaw.rotation * m_LocalRotation;
            set => m_LocalRotation = parentRaw == null ? value : Quaternion.Inverse(parentRaw.rotation) * value;
        }

        public Vector3 lossyScale => parentRaw == null ? m_LocalScale : Vector3.Scale(parentRaw.lossyScale, m_LocalScale);

        public Vector3 TransformPoint(Vector3 p)
        {
            var v = m_LocalPosition + m_LocalRotation * Vector3.Scale(m_LocalScale, p);
            return parentRaw == null ? v : parentRaw.TransformPoint(v);
        }

        public Vector3 TransformPoint(float x, float y, float z) => TransformPoint(new Vector3(x, y, z));

        public Vector3 InverseTransformPoint(Vector3 p)
        {
            if (parentRaw != null) p = parentRaw.InverseTransformPoint(p);
            var v = Quaternion.Inverse(m_LocalRotation) * (p - m_LocalPosition);
            return new Vector3(Div(v.x, m_LocalScale.x), Div(v.y, m_LocalScale.y), Div(v.z, m_LocalScale.z));
        }

        static float Div(float a, float b) => b == 0 ? 0 : a / b;

        public void SetPositionAndRotation(Vector3 position, Quaternion rotation) { this.position = position; this.rotation = rotation; }
        public void Rotate(float xAngle, float yAngle, float zAngle) => m_LocalRotation *= Quaternion.Euler(xAngle, yAngle, zAngle);

        // Setting parent keeps the world pose, as in Unity.
        public Transform parent { get => parentRaw; set => SetParent(value, true); }

        public void SetParent(Transform p, bool worldPositionStays)
        {
            if (ReferenceEquals(p, parentRaw) || (p != null && p.IsChildOf(this))) return;
            Vector3 wp = position, ws = lossyScale;
            Quaternion wr = rotation;
            bool wasActive = go.activeInHierarchy;
            parentRaw?.children.Remove(this);
            parentRaw = p;
            p?.children.Add(this);
            if (worldPositionStays)
            {
                position = wp;
                rotation = wr;
                var ps = p == null ? Vector3.one : p.lossyScale;
                m_LocalScale = new Vector3(Div(ws.x, ps.x), Div(ws.y, ps.y), Div(ws.z, ps.z));
            }
            if (go.activeInHierarchy != wasActive) go.Refresh();
        }

        public int childCount => children.Count;
        public Transform GetChild(int index) => children[index];
        public bool IsChildOf(Transform p) { for (var t = this; t != null; t = t.parentRaw) if (ReferenceEquals(t, p)) return true; return false; }

        // Direct-child names separated by '/'; inactive children are found too.
        public Transform Find(string path)
        {
            var t = this;
            foreach (var part in path.Split('/'))
                if ((t = t.children.Find(c => c.name == part)) is null) return null;
            return t;
        }

        public IEnumerator GetEnumerator() => children.ToArray().GetEnumerator();
    }

    // Plain layout data: the anchored position is the local x/y; rect size is sizeDelta plus the anchors' share of
    // the parent's size (a root Canvas has the screen's size).
    public sealed class RectTransform : Transform
    {
        [SerializeField] Vector2 m_AnchorMin = new Vector2(0.5f, 0.5f);
        [SerializeField] Vector2 m_AnchorMax = new Vector2(0.5f, 0.5f);
        [SerializeField] Vector2 m_SizeDelta = new Vector2(100, 100);
        [SerializeField] Vector2 m_Pivot = new Vector2(0.5f, 0.5f);

        public Vector2 sizeDelta { get => m_SizeDelta; set => m_SizeDelta = value; }

        public Vector2 anchoredPosition
        {
            // In Unity, anchoredPosition is the pivot's offset from the anchors' reference point.
            // This stub ignores the anchors and the pivot, so its value matches Unity's only when
            // that reference point lies on the parent's pivot.
            get => new Vector2(localPosition.x, localPosition.y);
            set => localPosition = new Vector3(value.x, value.y, localPosition.z);
        }

        public Rect rect
        {
            get
            {
                Vector2 size = m_SizeDelta;
                if (parent is RectTransform p)
                {
                    Vector2 ps = p.rect.size;
                    size.x += ps.x * (m_AnchorMax.x - m_AnchorMin.x);
                    size.y += ps.y * (m_AnchorMax.y - m_AnchorMin.y);
                }
                else if (GetComponent<Canvas>() != null) size = new Vector2(Screen.width, Screen.height);
                return new Rect(-m_Pivot.x * size.x, -m_Pivot.y * size.y, size.x, size.y);
            }
        }

        // Bottom-left, top-left, top-right, bottom-right in world space.
        public void GetWorldCorners(Vector3[] corners)
        {
            var r = rect;
            corners[0] = TransformPoint(r.xMin, r.yMin, 0);
            corners[1] = TransformPoint(r.xMin, r.yMax, 0);
            corners[2] = TransformPoint(r.xMax, r.yMax, 0);
            corners[3] = TransformPoint(r.xMax, r.yMin, 0);
        }
    }
}
