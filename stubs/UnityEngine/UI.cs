// Stand-in for Unity's UI (uGUI): Canvas, RectTransformUtility and, in UnityEngine.UI, Graphic,
// Image, RawImage, Text and GraphicRaycaster. No renderer and no layout pass: a graphic is the rect
// of its RectTransform in the world, and a canvas' transform is whatever the scene gives it (an
// overlay canvas is not moved to the screen; the screen point is read as the world point).
using System.Collections.Generic;
using System.Linq;
using UnityEngine.EventSystems;

namespace UnityEngine
{
    public enum RenderMode { ScreenSpaceOverlay, ScreenSpaceCamera, WorldSpace }

    [RequireComponent(typeof(RectTransform))]
    public sealed class Canvas : Behaviour
    {
        public Camera worldCamera;
        RenderMode m_RenderMode = RenderMode.ScreenSpaceCamera;

        // Screen-space overlay whenever there is no camera.
        public RenderMode renderMode
        {
            get => worldCamera == null ? RenderMode.ScreenSpaceOverlay : m_RenderMode;
            set => m_RenderMode = value;
        }
        internal Camera eventCamera => renderMode == RenderMode.ScreenSpaceOverlay ? null : worldCamera;
    }

    public static class RectTransformUtility
    {
        // Where the screen point meets the rect's plane. Without a camera the screen point is the
        // world point (a line along z through it); with one, the camera's ray must hit the plane.
        public static bool ScreenPointToWorldPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector3 worldPoint)
        {
            worldPoint = Vector3.zero;
            if (rect == null) return false;
            var plane = new Plane(rect.rotation * Vector3.forward, rect.position);
            var ray = cam == null ? new Ray(new Vector3(screenPoint.x, screenPoint.y, 0f), Vector3.forward) : cam.ScreenPointToRay(screenPoint);
            float along = Vector3.Dot(ray.direction, plane.normal);
            if (Mathf.Abs(along) < 1e-9f) return false;
            float enter = -(Vector3.Dot(ray.origin, plane.normal) + plane.distance) / along;
            if (cam != null && enter < 0f) return false;
            worldPoint = ray.GetPoint(enter);
            return true;
        }

        // True whenever the plane is met, also outside the rect; the point is in the rect's space.
        public static bool ScreenPointToLocalPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector2 localPoint)
        {
            localPoint = Vector2.zero;
            if (!ScreenPointToWorldPointInRectangle(rect, screenPoint, cam, out var world)) return false;
            localPoint = rect.InverseTransformPoint(world);
            return true;
        }

        public static bool RectangleContainsScreenPoint(RectTransform rect, Vector2 screenPoint, Camera cam) =>
            ScreenPointToLocalPointInRectangle(rect, screenPoint, cam, out var local) && rect.rect.Contains(local);
    }
}

namespace UnityEngine.UI
{
    [RequireComponent(typeof(RectTransform))]
    public abstract class Graphic : MonoBehaviour
    {
        [SerializeField] Color m_Color = Color.white;
        public bool raycastTarget = true;

        public virtual Color color
        {
            get => m_Color;
            set { bool same = m_Color == value; m_Color = value; if (!same) SetVerticesDirty(); }
        }
        public RectTransform rectTransform => transform as RectTransform;
        // The nearest canvas among its parents (itself included).
        public Canvas canvas => GetComponentInParent<Canvas>();
        public virtual void SetVerticesDirty() { }
    }

    public class Image : Graphic { }

    public class RawImage : Graphic
    {
        public Texture texture;
        public Rect uvRect = new Rect(0f, 0f, 1f, 1f);
    }

    public class Text : Graphic
    {
        [SerializeField] string m_Text = "";
        public virtual string text { get => m_Text; set { if (m_Text == value) return; m_Text = value; SetVerticesDirty(); } }
    }

    // Hits the raycast-target graphics of its own canvas that contain the point, front first:
    // a graphic drawn later (a later sibling, or deeper in the hierarchy) is in front.
    [RequireComponent(typeof(Canvas))]
    public class GraphicRaycaster : BaseRaycaster
    {
        public override Camera eventCamera
        {
            get { var c = GetComponent<Canvas>(); return c == null ? null : c.eventCamera; }
        }

        public override void Raycast(PointerEventData eventData, List<RaycastResult> resultAppendList)
        {
            var canvas = GetComponent<Canvas>();
            if (canvas == null || !UiStandIn.Live(canvas)) return;
            var cam = canvas.eventCamera;
            var hits = new List<RaycastResult>();
            int depth = 0;
            foreach (var g in DrawOrder(canvas.transform))
            {
                if (g.canvas != canvas) continue;
                depth++;
                if (!g.raycastTarget || !UiStandIn.Live(g)) continue;
                var rt = g.rectTransform;
                if (!RectTransformUtility.RectangleContainsScreenPoint(rt, eventData.position, cam)) continue;
                RectTransformUtility.ScreenPointToWorldPointInRectangle(rt, eventData.position, cam, out var world);
                hits.Add(new RaycastResult
                {
                    gameObject = g.gameObject,
                    module = this,
                    distance = cam == null ? 0f : Vector3.Distance(cam.transform.position, world),
                    depth = depth,
                    screenPosition = eventData.position,
                    worldPosition = world,
                    worldNormal = -rt.forward
                });
            }
            foreach (var h in hits.OrderByDescending(h => h.depth))
            {
                var r = h;
                r.index = resultAppendList.Count;
                resultAppendList.Add(r);
            }
        }

        static IEnumerable<Graphic> DrawOrder(Transform t)
        {
            foreach (var g in t.gameObject.GetComponents<Graphic>()) yield return g;
            foreach (var c in t.children.ToArray())
                foreach (var g in DrawOrder(c)) yield return g;
        }
    }
}
