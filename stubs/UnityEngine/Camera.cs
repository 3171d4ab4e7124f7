// Stand-in for Unity's Camera: no renderer, but the projection is real (perspective and
// orthographic, pixelRect from the target texture or the screen, times rect).
using System;
using System.Linq;

namespace UnityEngine
{

    public class Camera : Behaviour
    {
        public float fieldOfView = 60f;
        public bool orthographic;
        public float orthographicSize = 5f;
        public float nearClipPlane = 0.3f;
        public Rect rect = new Rect(0f, 0f, 1f, 1f);
        public RenderTexture targetTexture;
        public float depth;
        public int cullingMask = -1;

        public static Camera main =>
            Engine.FindAll<Camera>(false).FirstOrDefault(c => c.enabled && c.CompareTag("MainCamera"));

        public Rect pixelRect
        {
            get
            {
                float w = targetTexture != null ? targetTexture.width : Screen.width;
                float h = targetTexture != null ? targetTexture.height : Screen.height;
                return new Rect(rect.x * w, rect.y * h, rect.width * w, rect.height * h);
            }
        }
        /// <summary>
        /// aspect always follows pixelRect here and cannot be set. Unity's Camera.aspect also has a
        /// setter.
        /// </summary>
        public float aspect => pixelRect.height > 0f ? pixelRect.width / pixelRect.height : 1f;

        // Camera space: x right, y up, z forward (distance along the view).
        Vector3 HalfExtentsAt(float z)
        {
            float hh = orthographic ? orthographicSize : Mathf.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad) * z;
            return new Vector3(hh * aspect, hh, z);
        }

        Vector2 ScreenToNdc(Vector3 p)
        {
            var r = pixelRect;
            return new Vector2((p.x - r.x) / r.width * 2f - 1f, (p.y - r.y) / r.height * 2f - 1f);
        }

        Vector3 CameraToWorld(Vector3 local) => transform.position + transform.rotation * local;

        public Vector3 ScreenToWorldPoint(Vector3 p)
        {
            var ndc = ScreenToNdc(p);
            var e = HalfExtentsAt(p.z);
            return CameraToWorld(new Vector3(ndc.x * e.x, ndc.y * e.y, p.z));
        }

        public Vector3 WorldToScreenPoint(Vector3 world)
        {
            var local = Quaternion.Inverse(transform.rotation) * (world - transform.position);
            var e = HalfExtentsAt(local.z);
            var r = pixelRect;
            float nx = e.x != 0f ? local.x / e.x : 0f, ny = e.y != 0f ? local.y / e.y : 0f;
            return new Vector3(r.x + (nx + 1f) * 0.5f * r.width, r.y + (ny + 1f) * 0.5f * r.height, local.z);
        }

        public Ray ScreenPointToRay(Vector3 p)
        {
            var near = ScreenToWorldPoint(new Vector3(p.x, p.y, nearClipPlane));
            if (orthographic) return new Ray(near, transform.forward);
            return new Ray(near, near - transform.position);
        }

    }
}
