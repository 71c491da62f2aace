// Stand-in for the Unity engine (UnityEngine): Camera (projection computed from its transform and Screen), Light, RenderSettings, Graphics; nothing is drawn.
using System.Collections.Generic;
using UnityEngine.Rendering;

namespace UnityEngine
{
    public enum CameraClearFlags { Skybox = 1, Color = 2, SolidColor = 2, Depth = 3, Nothing = 4 }
    [System.Flags] public enum DepthTextureMode { None = 0, Depth = 1, DepthNormals = 2, MotionVectors = 4 }
    public enum LightType { Spot, Directional, Point, Area, Rectangle = 3, Disc }
    public enum LightShadows { None, Hard, Soft }
    public enum FogMode { Linear = 1, Exponential, ExponentialSquared }

    public sealed class Camera : Behaviour
    {
        static readonly List<Camera> s_Cameras = new List<Camera>();
        float? m_Aspect;

        public Camera() { s_Cameras.Add(this); }

        public float fieldOfView { get; set; } = 60f;
        public bool orthographic { get; set; }
        public float orthographicSize { get; set; } = 5f;
        public float nearClipPlane { get; set; } = 0.3f;
        public float farClipPlane { get; set; } = 1000f;
        public CameraClearFlags clearFlags { get; set; } = CameraClearFlags.Skybox;
        public Color backgroundColor { get; set; } = new Color(0.19215687f, 0.3019608f, 0.4745098f, 0f);
        public int cullingMask { get; set; } = -1;
        public float depth { get; set; }
        public RenderTexture targetTexture { get; set; }
        public DepthTextureMode depthTextureMode { get; set; }
        public bool allowHDR { get; set; } = true;
        public bool allowMSAA { get; set; } = true;
        /// <summary>Viewport rectangle, 0..1 of the target.</summary>
        public Rect rect { get; set; } = new Rect(0f, 0f, 1f, 1f);
        public Rect pixelRect
        {
            get { float w = TargetW, h = TargetH; return new Rect(rect.x * w, rect.y * h, rect.width * w, rect.height * h); }
            set { float w = TargetW, h = TargetH; rect = new Rect(value.x / w, value.y / h, value.width / w, value.height / h); }
        }
        float TargetW => targetTexture != null ? targetTexture.width : Screen.width;
        float TargetH => targetTexture != null ? targetTexture.height : Screen.height;
        public int pixelWidth => (int)pixelRect.width;
        public int pixelHeight => (int)pixelRect.height;
        public float aspect { get => m_Aspect ?? (pixelHeight > 0 ? (float)pixelWidth / pixelHeight : 1f); set => m_Aspect = value; }

        /// <summary>The first enabled camera tagged "MainCamera".</summary>
        public static Camera main
        {
            get
            {
                s_Cameras.RemoveAll(c => c == null);
                foreach (var c in s_Cameras) if (c.isActiveAndEnabled && c.CompareTag("MainCamera")) return c;
                return null;
            }
        }
        /// <summary>
        /// Always null in this stub. In Unity it is the camera that is currently rendering while
        /// render callbacks run, and this stub never renders.
        /// </summary>
        public static Camera current => null;
        public static Camera[] allCameras
        {
            get
            {
                s_Cameras.RemoveAll(c => c == null);
                var l = s_Cameras.FindAll(c => c.isActiveAndEnabled);
                l.Sort((a, b) => a.depth.CompareTo(b.depth));
                return l.ToArray();
            }
        }

        // Camera space here: x right, y up, z forward (distance in front of the camera), as the viewport's z.
        Vector3 ToLocal(Vector3 p) => Quaternion.Inverse(transform.rotation) * (p - transform.position);
        Vector3 ToWorld(Vector3 l) => transform.position + transform.rotation * l;
        float Tan => Mathf.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad);

        public Vector3 WorldToViewportPoint(Vector3 position)
        {
            Vector3 l = ToLocal(position);
            float x, y;
            if (orthographic) { x = l.x / (orthographicSize * aspect); y = l.y / orthographicSize; }
            else
            {
                float z = Mathf.Abs(l.z) < 1e-6f ? 1e-6f : l.z;
                x = l.x / (z * Tan * aspect); y = l.y / (z * Tan);
            }
            return new Vector3((x + 1f) * 0.5f, (y + 1f) * 0.5f, l.z);
        }
        public Vector3 ViewportToWorldPoint(Vector3 position)
        {
            float x = position.x * 2f - 1f, y = position.y * 2f - 1f, z = position.z;
            return orthographic
                ? ToWorld(new Vector3(x * orthographicSize * aspect, y * orthographicSize, z))
                : ToWorld(new Vector3(x * z * Tan * aspect, y * z * Tan, z));
        }
        public Vector3 ViewportToScreenPoint(Vector3 position) { var r = pixelRect; return new Vector3(r.x + position.x * r.width, r.y + position.y * r.height, position.z); }
        public Vector3 ScreenToViewportPoint(Vector3 position) { var r = pixelRect; return new Vector3((position.x - r.x) / r.width, (position.y - r.y) / r.height, position.z); }
        public Vector3 WorldToScreenPoint(Vector3 position) => ViewportToScreenPoint(WorldToViewportPoint(position));
        /// <summary>A ray from the near plane through the viewport point.</summary>
        public Ray ViewportPointToRay(Vector3 position)
        {
            Vector3 o = ViewportToWorldPoint(new Vector3(position.x, position.y, nearClipPlane));
            Vector3 d = orthographic ? transform.forward : (o - transform.position).normalized;
            return new Ray(o, d);
        }
        public Ray ScreenPointToRay(Vector3 position) => ViewportPointToRay(ScreenToViewportPoint(position));
        /// <summary>
        /// Does nothing here, whereas Unity renders the camera into its target immediately.
        /// </summary>
        public void Render() { }
        public void CopyFrom(Camera other)
        {
            fieldOfView = other.fieldOfView; orthographic = other.orthographic; orthographicSize = other.orthographicSize; nearClipPlane = other.nearClipPlane;
            farClipPlane = other.farClipPlane; clearFlags = other.clearFlags; backgroundColor = other.backgroundColor; cullingMask = other.cullingMask; depth = other.depth;
            targetTexture = other.targetTexture; rect = other.rect; depthTextureMode = other.depthTextureMode; allowHDR = other.allowHDR; allowMSAA = other.allowMSAA;
            transform.position = other.transform.position; transform.rotation = other.transform.rotation;
        }
    }

    public sealed class Light : Behaviour
    {
        public LightType type { get; set; } = LightType.Point;
        public Color color { get; set; } = Color.white;
        public float intensity { get; set; } = 1f;
        public float range { get; set; } = 10f;
        public LightShadows shadows { get; set; } = LightShadows.None;
        public int cullingMask { get; set; } = -1;
    }

    public sealed class RenderSettings : Object
    {
        public static AmbientMode ambientMode { get; set; } = AmbientMode.Skybox;
        public static Color ambientLight { get; set; } = new Color(0.212f, 0.227f, 0.259f, 1f);
        public static float ambientIntensity { get; set; } = 1f;
        public static bool fog { get; set; }
        public static Color fogColor { get; set; } = new Color(0.5f, 0.5f, 0.5f, 1f);
        public static float fogDensity { get; set; } = 0.01f;
        public static FogMode fogMode { get; set; } = FogMode.ExponentialSquared;
        public static Material skybox { get; set; }
    }

    public static class Graphics
    {
        /// <summary>
        /// This stub ignores every argument and draws nothing, whereas Unity queues the mesh to be
        /// drawn in the current frame.
        /// </summary>
        public static void DrawMesh(Mesh mesh, Matrix4x4 matrix, Material material, int layer, Camera camera, int submeshIndex, MaterialPropertyBlock properties, ShadowCastingMode castShadows, bool receiveShadows = true) { }
    }
}
