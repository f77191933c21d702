// Stand-in for Unity's engine (UnityEngine): sprites, renderers and the orthographic camera (nothing is drawn).
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class Sprite : Object
    {
    }

    public class Renderer : Component
    {
        public bool enabled { get; set; } = true;
        public int sortingOrder { get; set; }
        public string sortingLayerName { get; set; } = "Default";
    }

    public sealed class SpriteRenderer : Renderer
    {
        public Sprite sprite { get; set; }
        public Color color { get; set; } = Color.white;
    }

    /// <summary>
    /// Each camera is found by its tag and enabled state here, with no depth ordering.
    /// </summary>
    public sealed class Camera : Behaviour
    {
        internal static readonly List<Camera> s_All = new List<Camera>();

        public float orthographicSize { get; set; } = 5f;
        /// <summary>
        /// These default to 1920 by 1080 and can be set; in Unity, pixelWidth and pixelHeight are
        /// read-only and come from the screen and the viewport rect.
        /// </summary>
        public int pixelWidth { get; set; } = 1920;
        public int pixelHeight { get; set; } = 1080;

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

        internal static Vector3 DefaultScreenToWorld(Vector3 s) { return Map(new Vector3(0f, 0f, -10f), 5f, 1920, 1080, s); }

        internal static Vector3 DefaultWorldToScreen(Vector3 w) { return Unmap(new Vector3(0f, 0f, -10f), 5f, 1920, 1080, w); }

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

        /// <summary>
        /// The mapping is always orthographic and ignores the camera's rotation, unlike Unity,
        /// which uses the camera's full transform and projection.
        /// </summary>
        public Vector3 ScreenToWorldPoint(Vector3 position) { return Map(transform.position, orthographicSize, pixelWidth, pixelHeight, position); }

        public Vector3 WorldToScreenPoint(Vector3 position) { return Unmap(transform.position, orthographicSize, pixelWidth, pixelHeight, position); }

        internal override void Register() { s_All.Add(this); }

        internal override void Unregister() { s_All.Remove(this); }
    }
}
