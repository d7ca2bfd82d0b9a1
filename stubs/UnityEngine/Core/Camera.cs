// Stand-in for Unity's UnityEngine.Camera: a perspective projection from the object's transform onto the Screen, for the game's screen/world conversions; renders nothing.
using System;
using System.Collections.Generic;
using UnityEngine.Rendering;

namespace UnityEngine
{
    public sealed class Camera : Behaviour
    {
        static readonly List<Camera> s_All = new List<Camera>();

        Matrix4x4 m_Projection;
        bool m_CustomProjection;
        readonly List<KeyValuePair<CameraEvent, CommandBuffer>> m_CommandBuffers = new List<KeyValuePair<CameraEvent, CommandBuffer>>();

        public Camera() { s_All.Add(this); }

        public float fieldOfView { get; set; } = 60f;

        public float nearClipPlane { get; set; } = 0.3f;

        public float farClipPlane { get; set; } = 1000f;

        // The enabled camera on an active object tagged "MainCamera".
        public static Camera main
        {
            get
            {
                s_All.RemoveAll(c => c.m_Destroyed);
                foreach (Camera c in s_All)
                    if (c.enabled && (object)c.m_GameObject != null && EngineLoop.Live(c.m_GameObject) && c.m_GameObject.tag == "MainCamera")
                        return c;
                return null;
            }
        }

        // Computed from fieldOfView, the screen's aspect and the clip planes, until one is set.
        public Matrix4x4 projectionMatrix
        {
            get => m_CustomProjection ? m_Projection
                : Matrix4x4.Perspective(fieldOfView, (float)Screen.width / Screen.height, nearClipPlane, farClipPlane);
            set { m_Projection = value; m_CustomProjection = true; }
        }

        // Camera space looks down -z, as in Unity; the camera's scale is not part of it.
        Matrix4x4 cameraToWorld => Matrix4x4.TRS(transform.position, transform.rotation, new Vector3(1f, 1f, -1f));

        // z is the distance along the camera's forward.
        public Vector3 ScreenToWorldPoint(Vector3 position) =>
            ViewportToWorldPoint(new Vector3(position.x / Screen.width, position.y / Screen.height, position.z));

        public Vector3 ViewportToWorldPoint(Vector3 position)
        {
            Matrix4x4 unproject = projectionMatrix.inverse;
            float x = position.x * 2f - 1f, y = position.y * 2f - 1f;
            Vector3 near = unproject.MultiplyPoint(new Vector3(x, y, -1f));
            Vector3 far = unproject.MultiplyPoint(new Vector3(x, y, 1f));
            float t = far.z == near.z ? 0f : (-position.z - near.z) / (far.z - near.z);
            return cameraToWorld.MultiplyPoint3x4(near + (far - near) * t);
        }

        // The returned z is the distance along the camera's forward.
        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            Vector3 local = cameraToWorld.inverse.MultiplyPoint3x4(position);
            Vector3 ndc = projectionMatrix.MultiplyPoint(local);
            return new Vector3((ndc.x + 1f) * 0.5f * Screen.width, (ndc.y + 1f) * 0.5f * Screen.height, -local.z);
        }

        // From the near plane through the viewport point.
        public Ray ViewportPointToRay(Vector3 pos)
        {
            Vector3 origin = ViewportToWorldPoint(new Vector3(pos.x, pos.y, nearClipPlane));
            Vector3 further = ViewportToWorldPoint(new Vector3(pos.x, pos.y, nearClipPlane + 1f));
            return new Ray(origin, (further - origin).normalized);
        }

        public void AddCommandBuffer(CameraEvent evt, CommandBuffer buffer) =>
            m_CommandBuffers.Add(new KeyValuePair<CameraEvent, CommandBuffer>(evt, buffer));

        public void RemoveAllCommandBuffers() => m_CommandBuffers.Clear();

        public int commandBufferCount => m_CommandBuffers.Count;
    }
}
