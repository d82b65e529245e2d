// Stand-in for Unity's Camera: holds its settings; Camera.main is the first enabled camera tagged MainCamera, else the
// first enabled camera; WorldToScreenPoint/ScreenPointToRay and friends are plain perspective math over the transform.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum CameraClearFlags
    {
        Skybox = 1,
        Color = 2,
        SolidColor = 2,
        Depth = 3,
        Nothing = 4
    }

    public class Camera : Behaviour
    {
        public enum MonoOrStereoscopicEye { Left = 0, Right = 1, Mono = 2 }

        static readonly List<Camera> s_Cameras = new List<Camera>();

        [SerializeField] float m_FieldOfView = 60f;
        [SerializeField] float m_NearClipPlane = 0.3f;
        [SerializeField] float m_FarClipPlane = 1000f;
        [SerializeField] bool m_Orthographic;
        [SerializeField] float m_OrthographicSize = 5f;
        [SerializeField] float m_Depth;
        [SerializeField] int m_CullingMask = -1;
        [SerializeField] Color m_BackgroundColor = new Color(0.19f, 0.3f, 0.47f, 0f);
        [SerializeField] CameraClearFlags m_ClearFlags = CameraClearFlags.Skybox;
        [SerializeField] Rect m_Rect = new Rect(0f, 0f, 1f, 1f);
        [NonSerialized] float m_Aspect = -1f;
        [NonSerialized] bool m_CustomProjection;
        [NonSerialized] Matrix4x4 m_Projection;
        [NonSerialized] RenderTexture m_TargetTexture;

        public Camera()
        {
            lock (s_Cameras) s_Cameras.Add(this);
        }

        /// <summary>The first enabled, active camera tagged "MainCamera"; failing that the first enabled, active camera; or null.</summary>
        public static Camera main
        {
            get
            {
                Camera first = null;
                lock (s_Cameras)
                {
                    s_Cameras.RemoveAll(c => c == null);
                    foreach (Camera c in s_Cameras)
                    {
                        if (!c.isActiveAndEnabled) continue;
                        if (c.CompareTag("MainCamera")) return c;
                        // When no active camera carries the MainCamera tag, the first active
                        // camera is returned; Unity returns null in that case.
                        if (first == null) first = c;
                    }
                }
                return first;
            }
        }

        public static Camera[] allCameras
        {
            get
            {
                lock (s_Cameras)
                {
                    s_Cameras.RemoveAll(c => c == null);
                    return s_Cameras.FindAll(c => c.isActiveAndEnabled).ToArray();
                }
            }
        }

        public static int allCamerasCount => allCameras.Length;

        public float fieldOfView { get { return m_FieldOfView; } set { m_FieldOfView = value; } }
        public float nearClipPlane { get { return m_NearClipPlane; } set { m_NearClipPlane = value; } }
        public float farClipPlane { get { return m_FarClipPlane; } set { m_FarClipPlane = value; } }
        public bool orthographic { get { return m_Orthographic; } set { m_Orthographic = value; } }
        public float orthographicSize { get { return m_OrthographicSize; } set { m_OrthographicSize = value; } }
        public float depth { get { return m_Depth; } set { m_Depth = value; } }
        public int cullingMask { get { return m_CullingMask; } set { m_CullingMask = value; } }
        public Color backgroundColor { get { return m_BackgroundColor; } set { m_BackgroundColor = value; } }
        public CameraClearFlags clearFlags { get { return m_ClearFlags; } set { m_ClearFlags = value; } }
        public Rect rect { get { return m_Rect; } set { m_Rect = value; } }
        public RenderTexture targetTexture { get { return m_TargetTexture; } set { m_TargetTexture = value; } }

        public int pixelWidth => m_TargetTexture != null ? m_TargetTexture.width : Mathf.RoundToInt(Screen.width * m_Rect.width);
        public int pixelHeight => m_TargetTexture != null ? m_TargetTexture.height : Mathf.RoundToInt(Screen.height * m_Rect.height);
        public Rect pixelRect => new Rect(m_Rect.x * Screen.width, m_Rect.y * Screen.height, pixelWidth, pixelHeight);

        /// <summary>Width / height of the view; set it to fix it, ResetAspect to follow the screen again.</summary>
        public float aspect
        {
            get { return m_Aspect > 0f ? m_Aspect : (pixelHeight > 0 ? (float)pixelWidth / pixelHeight : 1f); }
            set { m_Aspect = value; }
        }

        public void ResetAspect() { m_Aspect = -1f; }

        public Matrix4x4 projectionMatrix
        {
            get
            {
                if (m_CustomProjection) return m_Projection;
                if (m_Orthographic)
                {
                    float h = m_OrthographicSize, w = h * aspect;
                    return Matrix4x4.Ortho(-w, w, -h, h, m_NearClipPlane, m_FarClipPlane);
                }
                return Matrix4x4.Perspective(m_FieldOfView, aspect, m_NearClipPlane, m_FarClipPlane);
            }
            set
            {
                m_Projection = value;
                m_CustomProjection = true;
            }
        }

        public void ResetProjectionMatrix() { m_CustomProjection = false; }

        /// <summary>World to camera space; the camera looks down its -z (Unity's convention).</summary>
        public Matrix4x4 worldToCameraMatrix
        {
            get
            {
                Transform t = transform;
                Matrix4x4 camToWorld = Matrix4x4.TRS(t.position, t.rotation, Vector3.one);
                return Matrix4x4.Scale(new Vector3(1f, 1f, -1f)) * camToWorld.inverse;
            }
        }

        public Matrix4x4 cameraToWorldMatrix => worldToCameraMatrix.inverse;

        public Vector3 WorldToViewportPoint(Vector3 position)
        {
            Vector3 cam = worldToCameraMatrix.MultiplyPoint3x4(position);
            Vector4 clip = projectionMatrix * new Vector4(cam.x, cam.y, cam.z, 1f);
            float w = clip.w;
            if (Math.Abs(w) < 1e-12f) w = 1e-12f;
            return new Vector3((clip.x / w + 1f) * 0.5f, (clip.y / w + 1f) * 0.5f, -cam.z);
        }

        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            Vector3 v = WorldToViewportPoint(position);
            Rect pr = pixelRect;
            return new Vector3(pr.x + v.x * pr.width, pr.y + v.y * pr.height, v.z);
        }

        public Vector3 WorldToScreenPoint(Vector3 position, MonoOrStereoscopicEye eye) => WorldToScreenPoint(position);

        public Vector3 ViewportToWorldPoint(Vector3 position)
        {
            // Back through the inverse projection at the view depth position.z.
            Matrix4x4 invProj = projectionMatrix.inverse;
            Vector3 ndc = new Vector3(position.x * 2f - 1f, position.y * 2f - 1f, 0f);
            Vector3 nearPoint = invProj.MultiplyPoint(new Vector3(ndc.x, ndc.y, -1f));
            Vector3 farPoint = invProj.MultiplyPoint(new Vector3(ndc.x, ndc.y, 1f));
            Vector3 camPoint;
            if (m_Orthographic)
            {
                camPoint = new Vector3(nearPoint.x, nearPoint.y, -position.z);
            }
            else
            {
                Vector3 dir = farPoint;
                float scale = dir.z != 0f ? -position.z / dir.z : 0f;
                camPoint = dir * scale;
            }
            return cameraToWorldMatrix.MultiplyPoint3x4(camPoint);
        }

        public Vector3 ScreenToViewportPoint(Vector3 position)
        {
            Rect pr = pixelRect;
            return new Vector3(pr.width != 0f ? (position.x - pr.x) / pr.width : 0f, pr.height != 0f ? (position.y - pr.y) / pr.height : 0f, position.z);
        }

        public Vector3 ViewportToScreenPoint(Vector3 position)
        {
            Rect pr = pixelRect;
            return new Vector3(pr.x + position.x * pr.width, pr.y + position.y * pr.height, position.z);
        }

        public Vector3 ScreenToWorldPoint(Vector3 position) => ViewportToWorldPoint(ScreenToViewportPoint(position));

        public Ray ViewportPointToRay(Vector3 position)
        {
            Vector3 near = ViewportToWorldPoint(new Vector3(position.x, position.y, m_NearClipPlane));
            if (m_Orthographic) return new Ray(near, transform.forward);
            // A perspective ray starts at the camera's position; Unity's ScreenPointToRay and
            // ViewportPointToRay start it on the near plane.
            return new Ray(transform.position, near - transform.position);
        }

        public Ray ScreenPointToRay(Vector3 position) => ViewportPointToRay(ScreenToViewportPoint(position));
    }
}
