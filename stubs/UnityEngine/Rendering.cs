// Stand-in for Unity's rendering, particle, animation and 2D collider components (Unity is not available here):
// they hold their values and draw nothing; bounds come from the transform and sprite sizes.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum RenderMode { ScreenSpaceCamera = 1 }
    public enum SpriteDrawMode { Sliced = 1 }
    public enum FilterMode { Trilinear = 2 }
    public enum TextureFormat { RGB24 = 3 }

    public sealed class Camera : Behaviour
    {
        internal static readonly List<Camera> cameras = new List<Camera>();  // creation order

        [SerializeField] bool m_Orthographic = true;
        [SerializeField] float m_OrthographicSize = 5f;

        internal override void OnSceneAdd() => cameras.Add(this);

        public static Camera[] allCameras => cameras.Where(c => c.isActiveAndEnabled).ToArray();
        public static Camera main => cameras.FirstOrDefault(c => c.isActiveAndEnabled && c.CompareTag("MainCamera"));
        public static Camera current => null;  // as in a player's Update

        public bool orthographic { get => m_Orthographic; set => m_Orthographic = value; }
        public float orthographicSize { get => m_OrthographicSize; set => m_OrthographicSize = value; }
        /// <summary>
        /// Unlike Unity's Camera.aspect, this has no setter and ignores the camera's viewport rect,
        /// dividing the whole screen's width by its height.
        /// </summary>
        public float aspect => (float)Screen.width / Screen.height;

        // Orthographic, unrotated camera on the current screen; z is the distance in front of the camera.
        public Vector3 ScreenToWorldPoint(Vector3 p)
        {
            var c = transform.position;
            return new Vector3(c.x + (p.x / Screen.width * 2f - 1f) * m_OrthographicSize * aspect,
                               c.y + (p.y / Screen.height * 2f - 1f) * m_OrthographicSize, c.z + p.z);
        }
    }

    public sealed class Canvas : Behaviour
    {
        [SerializeField] RenderMode m_RenderMode;
        [SerializeField] Camera m_Camera;

        public RenderMode renderMode { get => m_RenderMode; set => m_RenderMode = value; }
        public Camera worldCamera { get => m_Camera; set => m_Camera = value; }
    }

    public class Renderer : Component
    {
        [SerializeField] bool m_Enabled = true;
        [SerializeField] Material m_Material;
        [SerializeField] int m_SortingLayerID, m_SortingOrder;
        bool ownsMaterial;
        static readonly Dictionary<string, Material> defaults = new Dictionary<string, Material>();

        // Unity gives sprite and particle renderers a built-in default material.
        internal Renderer(string defaultMaterial = null)
        {
            if (defaultMaterial != null && !defaults.TryGetValue(defaultMaterial, out m_Material))
                m_Material = defaults[defaultMaterial] = new Material(defaultMaterial);
        }

        public bool enabled { get => m_Enabled; set => m_Enabled = value; }
        public int sortingLayerID { get => m_SortingLayerID; set => m_SortingLayerID = value; }
        public string sortingLayerName { get => SortingLayer.IDToName(m_SortingLayerID); set => m_SortingLayerID = SortingLayer.NameToID(value); }
        public int sortingOrder { get => m_SortingOrder; set => m_SortingOrder = value; }

        public Material sharedMaterial { get => m_Material; set { m_Material = value; ownsMaterial = false; } }

        // The first read makes this renderer's own copy of the shared material.
        public Material material
        {
            get
            {
                if (!ownsMaterial && m_Material != null) { m_Material = new Material(m_Material) { name = m_Material.name + " (Instance)" }; ownsMaterial = true; }
                return m_Material;
            }
            set => sharedMaterial = value;
        }

        // World-space box.
        public Bounds bounds { get { var (c, s) = LocalRect(); return WorldBox(transform, c, s); } }

        // Centre and size of what is drawn, in the object's local units.
        internal virtual (Vector2, Vector2) LocalRect() => (Vector2.zero, Vector2.zero);

        internal static (Vector2, Vector2) SpriteRect(Sprite sprite) =>
            sprite == null ? (Vector2.zero, Vector2.zero) : ((Vector2)sprite.bounds.center, (Vector2)sprite.bounds.size);

        internal static Bounds WorldBox(Transform t, Vector2 center, Vector2 size)
        {
            Vector3 min = new Vector3(float.MaxValue, float.MaxValue, float.MaxValue), max = -min;
            for (int i = 0; i < 4; i++)
            {
                var p = t.TransformPoint(center.x + size.x * ((i & 1) - 0.5f), center.y + size.y * ((i >> 1) - 0.5f), 0);
                min = Vector3.Min(min, p);
                max = Vector3.Max(max, p);
            }
            var b = new Bounds();
            b.SetMinMax(min, max);
            return b;
        }
    }

    public sealed class SpriteRenderer : Renderer
    {
        [SerializeField] Sprite m_Sprite;
        [SerializeField] Color m_Color = Color.white;
        [SerializeField] bool m_FlipX, m_FlipY, m_SizeSet;
        [SerializeField] Vector2 m_Size;
        [SerializeField] SpriteDrawMode m_DrawMode;

        public SpriteRenderer() : base("Sprites-Default") { }

        public Sprite sprite { get => m_Sprite; set => m_Sprite = value; }
        public Color color { get => m_Color; set => m_Color = value; }
        public bool flipX { get => m_FlipX; set => m_FlipX = value; }
        public bool flipY { get => m_FlipY; set => m_FlipY = value; }
        public SpriteDrawMode drawMode { get => m_DrawMode; set => m_DrawMode = value; }

        // The sliced/tiled draw size; until set, the sprite's size in units.
        public Vector2 size
        {
            get => m_SizeSet || m_Sprite == null ? m_Size : (Vector2)m_Sprite.bounds.size;
            set { m_Size = value; m_SizeSet = true; }
        }

        // Sliced: size, placed by the sprite's pivot; otherwise the sprite.
        internal override (Vector2, Vector2) LocalRect()
        {
            if (m_DrawMode != SpriteDrawMode.Sliced) return SpriteRect(m_Sprite);
            var s = size;
            return m_Sprite == null ? (Vector2.zero, s)
                : (new Vector2((0.5f - m_Sprite.pivot.x / m_Sprite.rect.width) * s.x, (0.5f - m_Sprite.pivot.y / m_Sprite.rect.height) * s.y), s);
        }
    }

    /// <summary>
    /// This stub has no sprite property and keeps the base LocalRect, so its bounds are an empty
    /// box at the transform, while Unity's SpriteMask masks with a sprite and sizes its bounds by
    /// it.
    /// </summary>
    public class SpriteMask : Renderer
    {
        [SerializeField] int m_FrontSortingLayerID, m_FrontSortingOrder, m_BackSortingLayerID, m_BackSortingOrder;

        public SpriteMask() : base("Sprites-Mask") { }

        public int frontSortingLayerID { get => m_FrontSortingLayerID; set => m_FrontSortingLayerID = value; }
        public int frontSortingOrder { get => m_FrontSortingOrder; set => m_FrontSortingOrder = value; }
        public int backSortingLayerID { get => m_BackSortingLayerID; set => m_BackSortingLayerID = value; }
        public int backSortingOrder { get => m_BackSortingOrder; set => m_BackSortingOrder = value; }
    }

    /// <summary>
    /// Because LocalRect is not overridden, bounds here is a zero-size box at the transform's
    /// position, whereas Unity's MeshRenderer takes its bounds from the mesh.
    /// </summary>
    public class MeshRenderer : Renderer { }
    public sealed class ParticleSystemRenderer : Renderer { public ParticleSystemRenderer() : base("Default-ParticleSystem") { } }

    public sealed class Sprite : Object
    {
        Texture2D m_Texture;
        Rect m_Rect;
        Vector2 m_Pivot;  // pixels from the rect's bottom-left
        float m_PixelsPerUnit = 100f;

        public Texture2D texture => m_Texture;
        public Rect rect => m_Rect;
        public Vector2 pivot => m_Pivot;
        public Vector4 border => default;  // no sprite here is nine-sliced
        public Bounds bounds => new Bounds(
            new Vector3((m_Rect.width / 2f - m_Pivot.x) / m_PixelsPerUnit, (m_Rect.height / 2f - m_Pivot.y) / m_PixelsPerUnit, 0),
            new Vector3(m_Rect.width / m_PixelsPerUnit, m_Rect.height / m_PixelsPerUnit, 0));

        // pivot is normalised (0..1) within rect.
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit = 100f) =>
            new Sprite
            {
                name = "", m_Texture = texture, m_Rect = rect, m_PixelsPerUnit = pixelsPerUnit,
                m_Pivot = new Vector2(pivot.x * rect.width, pivot.y * rect.height)
            };

        // A blank placeholder of the given pixel size, 100 pixels per unit, pivot in the centre.
        internal static Sprite Create(string name, float widthPx, float heightPx)
        {
            var s = Create(new Texture2D((int)widthPx, (int)heightPx) { name = name }, new Rect(0, 0, widthPx, heightPx), new Vector2(0.5f, 0.5f), 100f);
            s.name = name;
            return s;
        }
    }

    public class Texture : Object
    {
        internal int m_Width, m_Height;
        public int width => m_Width;
        public int height => m_Height;
        public FilterMode filterMode { get; set; }
    }

    // No pixels are kept: every pixel reads white.
    public sealed class Texture2D : Texture
    {
        public Texture2D(int width, int height) { m_Width = Math.Max(width, 0); m_Height = Math.Max(height, 0); }
        /// <summary>
        /// textureFormat and mipChain are ignored, so unlike Unity no format or mip levels are
        /// kept.
        /// </summary>
        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain) : this(width, height) { }

        public Color GetPixel(int x, int y) => Color.white;
    }

    public static class ImageConversion
    {
        // Takes the PNG's size from its header; the texture stays blank. False if the data is not a PNG.
        public static bool LoadImage(this Texture2D tex, byte[] data, bool markNonReadable = false)
        {
            byte[] sig = { 0x89, 0x50, 0x4E, 0x47, 0x0D, 0x0A, 0x1A, 0x0A };
            // Only PNG is accepted: JPEG data, which Unity's LoadImage also decodes, returns false
            // here, markNonReadable is ignored, and only the size is taken, not the pixels.
            if (data == null || data.Length < 24 || !data.Take(8).SequenceEqual(sig)) return false;
            int Int(int at) => data[at] << 24 | data[at + 1] << 16 | data[at + 2] << 8 | data[at + 3];
            tex.m_Width = Int(16);
            tex.m_Height = Int(20);
            return true;
        }
    }

    public class Material : Object
    {
        readonly Dictionary<string, Color> colors = new Dictionary<string, Color>();

        public Material(Material source) { name = source.name; colors = new Dictionary<string, Color>(source.colors); }
        internal Material(string name) { this.name = name; }

        public Color color { get => GetColor("_Color"); set => SetColor("_Color", value); }
        public Color GetColor(string name) => colors.TryGetValue(name, out var c) ? c : Color.white;
        public void SetColor(string name, Color value) => colors[name] = value;
    }

    // Nothing is simulated: particleCount is always 0.
    public sealed class ParticleSystem : Component
    {
        public struct MinMaxCurve
        {
            public float constantMax { get; set; }
            public MinMaxCurve(float constant) : this() { constantMax = constant; }
            public static implicit operator MinMaxCurve(float constant) => new MinMaxCurve(constant);
        }

        public struct MainModule
        {
            readonly ParticleSystem ps;
            internal MainModule(ParticleSystem ps) { this.ps = ps; }
            public MinMaxCurve startSize { get => ps.m_StartSize; set => ps.m_StartSize = value; }
        }

        [SerializeField] MinMaxCurve m_StartSize = 1f;

        public MainModule main => new MainModule(this);
        public int particleCount => 0;

        /// <summary>
        /// Play, Stop, Clear and Emit do nothing here, so where Unity's Emit(count) adds particles
        /// at once, particleCount stays 0.
        /// </summary>
        public void Play(bool withChildren = true) { }
        public void Stop() { }
        public void Clear(bool withChildren = true) { }
        public void Emit(int count) { }
    }

    public sealed class Animator : Behaviour
    {
        [SerializeField] bool m_KeepStateOnDisable;

        public bool keepAnimatorControllerStateOnDisable { get => m_KeepStateOnDisable; set => m_KeepStateOnDisable = value; }

        // No clip or event is played.
        public void Play(string stateName, int layer = -1, float normalizedTime = float.NegativeInfinity) { }
    }

    // Bounds: the world box of the shape; empty while the collider is disabled or its object inactive.
    public class Collider2D : Behaviour
    {
        [SerializeField] Vector2 m_Offset;

        public Vector2 offset { get => m_Offset; set => m_Offset = value; }
        public Bounds bounds => isActiveAndEnabled ? WorldBounds() : default;
        internal virtual Bounds WorldBounds() => new Bounds(transform.TransformPoint(m_Offset), Vector3.zero);
    }

    public sealed class BoxCollider2D : Collider2D
    {
        [SerializeField] Vector2 m_Size = Vector2.one;
        public Vector2 size { get => m_Size; set => m_Size = value; }
        internal override Bounds WorldBounds() => Renderer.WorldBox(transform, offset, m_Size);
    }

    public sealed class CircleCollider2D : Collider2D
    {
        [SerializeField] float m_Radius = 0.5f;
        internal override Bounds WorldBounds()
        {
            var s = transform.lossyScale;
            float d = 2f * m_Radius * Math.Max(Math.Abs(s.x), Math.Abs(s.y));
            return new Bounds(transform.TransformPoint(offset), new Vector3(d, d, 0));
        }
    }
}
