// Stand-in for Unity's event system (UnityEngine.EventSystems): EventSystem, raycasters, pointer
// event data and the pointer down/up handlers. Only the left mouse button is dispatched: a press
// raycasts every enabled raycaster and sends OnPointerDown to the frontmost hit (or its nearest
// parent handler); the release sends OnPointerUp to the object that took the press.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.EventSystems
{
    public interface IEventSystemHandler { }
    public interface IPointerDownHandler : IEventSystemHandler { void OnPointerDown(PointerEventData eventData); }
    public interface IPointerUpHandler : IEventSystemHandler { void OnPointerUp(PointerEventData eventData); }

    public class BaseEventData
    {
        public BaseEventData(EventSystem eventSystem) { currentEventSystem = eventSystem; }
        public EventSystem currentEventSystem { get; }
    }

    public class PointerEventData : BaseEventData
    {
        public enum InputButton { Left, Right, Middle }
        public PointerEventData(EventSystem eventSystem) : base(eventSystem) { }
        public Vector2 position { get; set; }
        public Vector2 pressPosition { get; set; }
        public InputButton button { get; set; }
        public GameObject pointerPress { get; set; }
        public RaycastResult pointerPressRaycast { get; set; }
    }

    public struct RaycastResult
    {
        public GameObject gameObject;
        public BaseRaycaster module;
        public float distance;
        public float index;
        public int depth;
        public int sortingLayer;
        public int sortingOrder;
        public Vector3 worldPosition;
        public Vector3 worldNormal;
        public Vector2 screenPosition;
        public bool isValid => module != null && gameObject != null;
        public override string ToString() => $"{(gameObject != null ? gameObject.name : "none")} depth {depth} distance {distance}";
    }

    public abstract class BaseRaycaster : MonoBehaviour
    {
        public abstract void Raycast(PointerEventData eventData, List<RaycastResult> resultAppendList);
        public abstract Camera eventCamera { get; }
        public virtual int sortOrderPriority => int.MinValue;
    }

    public class EventSystem : MonoBehaviour
    {
        static EventSystem s_Current;
        [System.NonSerialized] GameObject m_Pressed;
        [System.NonSerialized] PointerEventData m_PressData;

        public static EventSystem current
        {
            get => s_Current != null ? s_Current : null;
            set => s_Current = value;
        }

        void OnEnable() { if (current == null) current = this; }
        void OnDisable() { if (s_Current == this) s_Current = null; }

        // Every enabled raycaster's hits, front first: overlay raycasters before camera ones, a
        // deeper camera first, then sortingLayer, sortingOrder and depth (higher first), distance.
        public void RaycastAll(PointerEventData eventData, List<RaycastResult> raycastResults)
        {
            raycastResults.Clear();
            var all = new List<RaycastResult>();
            foreach (var r in Engine.allComponents.OfType<BaseRaycaster>().ToArray())
                if (UiStandIn.Live(r)) r.Raycast(eventData, all);
            // Unity's comparer weighs camera depth only when both hits have a camera, then
            // renderOrderPriority after sortOrderPriority. Here a hit with no event camera always
            // sorts ahead of any hit with one, and there is no renderOrderPriority step.
            raycastResults.AddRange(all
                .OrderBy(h => h.module != null && h.module.eventCamera != null ? 1 : 0)
                .ThenByDescending(h => h.module != null && h.module.eventCamera != null ? h.module.eventCamera.depth : 0f)
                .ThenByDescending(h => h.module != null ? h.module.sortOrderPriority : int.MinValue)
                .ThenByDescending(h => h.sortingLayer)
                .ThenByDescending(h => h.sortingOrder)
                .ThenByDescending(h => h.depth)
                .ThenBy(h => h.distance)
                .ThenBy(h => h.index));
        }

        /// <summary>
        /// In Unity the EventSystem hands input to an input module; here Update reads the left
        /// mouse button itself and sends only pointer down and pointer up. There is no click, drag
        /// or other button, so a release sends OnPointerUp to the pressed object wherever the
        /// pointer ends.
        /// </summary>
        void Update()
        {
            if (current != this) return;
            if (Input.GetMouseButtonDown(0))
            {
                var data = new PointerEventData(this) { position = Input.mousePosition, pressPosition = Input.mousePosition };
                var hits = new List<RaycastResult>();
                RaycastAll(data, hits);
                m_Pressed = null;
                m_PressData = data;
                if (hits.Count > 0)
                {
                    data.pointerPressRaycast = hits[0];
                    m_Pressed = HandlerObject<IPointerDownHandler>(hits[0].gameObject);
                    data.pointerPress = m_Pressed;
                    if (m_Pressed != null)
                        foreach (var h in Handlers<IPointerDownHandler>(m_Pressed)) h.OnPointerDown(data);
                }
            }
            if (Input.GetMouseButtonUp(0) && m_Pressed != null)
            {
                var target = m_Pressed;
                var data = m_PressData;
                m_Pressed = null;
                data.position = Input.mousePosition;
                if (target) foreach (var h in Handlers<IPointerUpHandler>(target)) h.OnPointerUp(data);
            }
        }

        static IEnumerable<T> Handlers<T>(GameObject go) =>
            go.GetComponents<MonoBehaviour>().Where(UiStandIn.Live).OfType<T>().ToArray();

        // The object itself or its nearest parent with an enabled handler of the kind.
        static GameObject HandlerObject<T>(GameObject go)
        {
            for (var t = go != null ? go.transform : null; t != null; t = t.parent)
                if (Handlers<T>(t.gameObject).Any()) return t.gameObject;
            return null;
        }
    }

    // The UI stand-ins' static state, put back by Host.Reset.
    internal static class UiStandIn
    {
        internal static void Reset() => EventSystem.current = null;

        internal static bool Live(Behaviour b) =>
            b != null && b.enabled && b.gameObject.inScene && b.gameObject.activeInHierarchy;
    }
}
