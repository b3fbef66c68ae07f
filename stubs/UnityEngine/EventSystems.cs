// Stand-in for UnityEngine.EventSystems, the Unity UI event system (Unity engine; not rebuilt here). The pointer
// comes from the Player through PointerDown/PointerMove/PointerUp (screen pixels). A press finds the topmost active
// RectTransform under the point (later siblings and deeper children are on top) that has an enabled handler in its
// parent chain, and the events go to the nearest enabled handler of each kind up that chain, as Unity's
// ExecuteEvents does: pointer down, then begin drag on the first move, drag on each move, pointer up and end drag
// on release.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.EventSystems
{
    public partial class UIBehaviour : MonoBehaviour { }

    public partial class BaseEventData
    {
        internal bool used;
        public void Use() => used = true;
    }

    public partial class PointerEventData : BaseEventData
    {
        public Vector2 position;
        public int pointerId;
        public Camera pressEventCamera;
    }

    public interface IEventSystemHandler { }
    public interface IPointerDownHandler : IEventSystemHandler { void OnPointerDown(PointerEventData eventData); }
    public interface IPointerUpHandler : IEventSystemHandler { void OnPointerUp(PointerEventData eventData); }
    public interface IBeginDragHandler : IEventSystemHandler { void OnBeginDrag(PointerEventData eventData); }
    public interface IDragHandler : IEventSystemHandler { void OnDrag(PointerEventData eventData); }
    public interface IEndDragHandler : IEventSystemHandler { void OnEndDrag(PointerEventData eventData); }

    public partial class EventSystem : UIBehaviour
    {
        static readonly List<EventSystem> _all = new List<EventSystem>();
        public EventSystem() { _all.Add(this); }

        // The enabled one on an active object.
        public static EventSystem current
        {
            get
            {
                _all.RemoveAll(e => e == null);
                return _all.FirstOrDefault(e => e.enabled && e.gameObject.Live);
            }
        }

        // The pointer's state between down and up.
        [NonSerialized] GameObject _press, _drag;
        [NonSerialized] bool _dragging;
        [NonSerialized] PointerEventData _data;

        // Driver (for the Player): the pointer goes down at a screen point.
        public void PointerDown(Vector2 screen)
        {
            Camera cam = Camera.main;
            _data = new PointerEventData { position = screen, pointerId = 0, pressEventCamera = cam };
            GameObject hit = Raycast(screen, cam);
            _dragging = false;
            _press = Execute<IPointerDownHandler>(Handler<IPointerDownHandler>(hit), h => h.OnPointerDown(_data));
            _drag = Handler<IDragHandler>(hit);
        }

        // Driver: the pointer moves while down; the first move begins the drag.
        public void PointerMove(Vector2 screen)
        {
            if (_data == null) return;
            _data.position = screen;
            if (_drag == null) return;
            if (!_dragging)
            {
                _dragging = true;
                Execute<IBeginDragHandler>(_drag, h => h.OnBeginDrag(_data));
            }
            Execute<IDragHandler>(_drag, h => h.OnDrag(_data));
        }

        // Driver: the pointer is released; the release goes to what took the press, the drag's end to the dragged.
        public void PointerUp(Vector2 screen)
        {
            if (_data == null) return;
            _data.position = screen;
            Execute<IPointerUpHandler>(_press, h => h.OnPointerUp(_data));
            if (_dragging) Execute<IEndDragHandler>(_drag, h => h.OnEndDrag(_data));
            _press = _drag = null;
            _dragging = false;
            _data = null;
        }

        static bool Live(Component c) => c != null && (!(c is Behaviour b) || (b.enabled && c.gameObject.activeInHierarchy));

        // The nearest object up the parent chain that has an enabled T, or null.
        static GameObject Handler<T>(GameObject from) where T : class, IEventSystemHandler
        {
            for (Transform t = from != null ? from.transform : null; t != null; t = t.parent)
                if (t.gameObject.components.Any(c => c is T && Live(c))) return t.gameObject;
            return null;
        }

        // Calls every enabled T on that object; returns it when one was there.
        static GameObject Execute<T>(GameObject target, Action<T> call) where T : class, IEventSystemHandler
        {
            if (target == null) return null;
            bool any = false;
            foreach (Component c in target.gameObject.components)
                if (c is T h && Live(c)) { any = true; call(h); }
            return any ? target : null;
        }

        static readonly Type[] HandlerTypes =
            { typeof(IPointerDownHandler), typeof(IPointerUpHandler), typeof(IBeginDragHandler), typeof(IDragHandler), typeof(IEndDragHandler) };

        // The topmost active RectTransform under the point whose parent chain holds an enabled handler.
        static GameObject Raycast(Vector2 screen, Camera cam)
        {
            GameObject top = null;
            foreach (GameObject root in Engine.RootObjects())
                Visit(root.transform, screen, cam, ref top);
            return top;
        }

        static void Visit(Transform t, Vector2 screen, Camera cam, ref GameObject top)
        {
            if (!t.gameObject.activeSelf) return;
            if (t is RectTransform rt && Contains(rt, screen, cam) && HandlerTypes.Any(type => HasHandler(t, type)))
                top = t.gameObject;
            for (int i = 0; i < t.childCount; i++) Visit(t.GetChild(i), screen, cam, ref top);
        }

        static bool HasHandler(Transform t, Type type)
        {
            for (; t != null; t = t.parent)
                if (t.gameObject.components.Any(c => type.IsInstanceOfType(c) && Live(c))) return true;
            return false;
        }

        static bool Contains(RectTransform rt, Vector2 screen, Camera cam)
        {
            if (!RectTransformUtility.ScreenPointToLocalPointInRectangle(rt, screen, cam, out Vector2 local)) return false;
            Rect r = rt.rect;
            return local.x >= r.xMin && local.x <= r.xMin + r.width && local.y >= r.yMin && local.y <= r.yMin + r.height;
        }
    }
}
