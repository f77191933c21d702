// Stand-in for Unity's engine (UnityEngine): sprites, renderers and the orthographic camera (nothing is drawn).
using System.Collections.Generic;

namespace UnityEngine
{
    public class Texture : Object
    {
        public int width { get; set; } = 100;
        public int height { get; set; } = 100;
    }

    public class Texture2D : Texture
    {
        public Texture2D()
        {
        }

        public Texture2D(int width, int height)
        {
            this.width = width;
            this.height = height;
        }
    }

    public class Material : Object
    {
        public Color color { get; set; } = Color.white;

        public Material()
        {
        }

        public Material(Material source)
        {
            color = source.color;
        }
    }

    public sealed class Sprite : Object
    {
        public Texture2D texture { get; set; }
        public float pixelsPerUnit { get; set; } = 100f;
        public Rect rect { get; set; } = new Rect(0f, 0f, 100f, 100f);
        public Vector2 pivot { get; set; } = new Vector2(50f, 50f);

        public Bounds bounds
        {
            get { return new Bounds(Vector3.zero, new Vector3(rect.width / pixelsPerUnit, rect.height / pixelsPerUnit, 0f)); }
        }

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot)
        {
            return Create(texture, rect, pivot, 100f);
        }

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit)
        {
            Sprite s = new Sprite();
            s.texture = texture;
            s.rect = rect;
            s.pivot = new Vector2(pivot.x * rect.width, pivot.y * rect.height);
            s.pixelsPerUnit = pixelsPerUnit;
            return s;
        }
    }

    public class Renderer : Component
    {
        public bool enabled { get; set; } = true;
        public int sortingOrder { get; set; }
        public string sortingLayerName { get; set; } = "Default";
        public int sortingLayerID { get; set; }
        public Material material { get; set; } = new Material();
        public Material sharedMaterial { get { return material; } set { material = value; } }
        public bool isVisible { get { return enabled && m_GameObject != null && m_GameObject.activeInHierarchy; } }

        public virtual Bounds bounds
        {
            get { return new Bounds(transform.position, transform.lossyScale); }
        }
    }

    public enum SpriteDrawMode
    {
        Simple = 0,
        Sliced = 1,
        Tiled = 2
    }

    public sealed class SpriteRenderer : Renderer
    {
        public Sprite sprite { get; set; }
        public Color color { get; set; } = Color.white;
        public bool flipX { get; set; }
        public bool flipY { get; set; }
        public SpriteDrawMode drawMode { get; set; }
        public Vector2 size { get; set; } = Vector2.one;

        public override Bounds bounds
        {
            get
            {
                Vector3 s = transform.lossyScale;
                Vector3 b = sprite != null ? sprite.bounds.size : Vector3.one;
                return new Bounds(transform.position, new Vector3(b.x * s.x, b.y * s.y, 0f));
            }
        }
    }

    public enum CameraClearFlags
    {
        Skybox = 1,
        SolidColor = 2,
        Depth = 3,
        Nothing = 4
    }

    public sealed class Camera : Behaviour
    {
        internal static readonly List<Camera> s_All = new List<Camera>();

        public bool orthographic { get; set; } = true;
        public float orthographicSize { get; set; } = 5f;
        public float fieldOfView { get; set; } = 60f;
        public float nearClipPlane { get; set; } = 0.3f;
        public float farClipPlane { get; set; } = 1000f;
        public float depth { get; set; }
        public int cullingMask { get; set; } = -1;
        public Color backgroundColor { get; set; } = new Color(0.19f, 0.3f, 0.47f, 0f);
        public CameraClearFlags clearFlags { get; set; } = CameraClearFlags.SolidColor;
        public int pixelWidth { get; set; } = 1920;
        public int pixelHeight { get; set; } = 1080;
        public float aspect { get { return pixelHeight == 0 ? 1f : (float)pixelWidth / pixelHeight; } }
        public Rect pixelRect { get { return new Rect(0f, 0f, pixelWidth, pixelHeight); } }

        public static Camera main
        {
            get
            {
                foreach (Camera c in s_All)
                {
                    GameObject go = c.m_GameObject;
                    if (!c.m_Destroyed && c.m_Enabled && go.IsLive && go.activeInHierarchy && go.tag == "MainCamera")
                    {
                        return c;
                    }
                }
                return null;
            }
        }

        public static Camera current { get { return main; } }

        public static Camera[] allCameras
        {
            get { return s_All.FindAll(c => c.isActiveAndEnabled).ToArray(); }
        }

        internal static Vector3 DefaultScreenToWorld(Vector3 s)
        {
            return Map(new Vector3(0f, 0f, -10f), 5f, 1920, 1080, s);
        }

        internal static Vector3 DefaultWorldToScreen(Vector3 w)
        {
            return Unmap(new Vector3(0f, 0f, -10f), 5f, 1920, 1080, w);
        }

        private static Vector3 Map(Vector3 cam, float size, int w, int h, Vector3 s)
        {
            float halfH = size, halfW = size * w / h;
            return new Vector3(cam.x + (s.x / w - 0.5f) * 2f * halfW, cam.y + (s.y / h - 0.5f) * 2f * halfH, cam.z + s.z);
        }

        private static Vector3 Unmap(Vector3 cam, float size, int w, int h, Vector3 p)
        {
            float halfH = size, halfW = size * w / h;
            return new Vector3(((p.x - cam.x) / (2f * halfW) + 0.5f) * w, ((p.y - cam.y) / (2f * halfH) + 0.5f) * h, p.z - cam.z);
        }

        public Vector3 ScreenToWorldPoint(Vector3 position)
        {
            return Map(transform.position, orthographicSize, pixelWidth, pixelHeight, position);
        }

        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            return Unmap(transform.position, orthographicSize, pixelWidth, pixelHeight, position);
        }

        public Vector3 ViewportToWorldPoint(Vector3 position)
        {
            return ScreenToWorldPoint(new Vector3(position.x * pixelWidth, position.y * pixelHeight, position.z));
        }

        public Vector3 WorldToViewportPoint(Vector3 position)
        {
            Vector3 s = WorldToScreenPoint(position);
            return new Vector3(s.x / pixelWidth, s.y / pixelHeight, s.z);
        }

        public Vector3 ScreenToViewportPoint(Vector3 position)
        {
            return new Vector3(position.x / pixelWidth, position.y / pixelHeight, position.z);
        }

        internal override void Register()
        {
            s_All.Add(this);
        }

        internal override void Unregister()
        {
            s_All.Remove(this);
        }
    }
}
