// Stand-in for UnityEngine.EventSystems, the Unity UI event system (Unity engine; not rebuilt here). The pointer
// comes from the Player through PointerDown/PointerMove/PointerUp (screen pixels). A press finds the topmost active
// RectTransform under the point (later siblings and deeper children are on top) that has an enabled handler in its
// parent chain, and the events go to the nearest enabled handler of each kind up that chain, as Unity's
// ExecuteEvents does: pointer down, then begin drag on the first move, drag on each move, pointer up and end drag
// on release. The same pointer is what Input reports (a finger on a touch screen: touch 0, and mouse button 0 at
// its position, as Unity simulates the mouse from a touch), and a press on a world object sends OnMouseDown to its
// scripts, as Unity's mouse messages do.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine.EventSystems
{
    public partial class UIBehaviour : MonoBehaviour { }

    public partial class BaseEventData
    {
        public void Use() { }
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
            Input.mousePosition = screen;
            Input.SetTouches(screen);
            Input.SetMouseButton(0, true);
            _data = new PointerEventData { position = screen, pointerId = 0, pressEventCamera = cam };
            GameObject hit = Raycast(screen, cam);
            _dragging = false;
            _press = Execute<IPointerDownHandler>(Handler<IPointerDownHandler>(hit), h => h.OnPointerDown(_data));
            _drag = Handler<IDragHandler>(hit);
            SendMouseDown(screen, cam);
        }

        // Driver: the pointer moves while down; the first move begins the drag.
        public void PointerMove(Vector2 screen)
        {
            if (_data == null) return;
            _data.position = screen;
            Input.mousePosition = screen;
            Input.SetTouches(screen);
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
            Input.mousePosition = screen;
            Input.SetTouches();
            Input.SetMouseButton(0, false);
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

        // Unity's mouse messages, which the UI does not block: the topmost world object under the point (later in
        // hierarchy order is on top) whose scripts have OnMouseDown gets it. With no colliders here, an object is hit
        // where one of its sprites lies, as a collider fitted to them would be.
        static void SendMouseDown(Vector2 screen, Camera cam)
        {
            Vector3 world = cam.ScreenToWorldPoint(screen);
            MonoBehaviour top = null;
            foreach (GameObject root in Engine.RootObjects().Where(r => r.activeSelf))
                foreach (MonoBehaviour b in root.GetComponentsInChildren<MonoBehaviour>())
                    if (!(b.transform is RectTransform) && OnMouseDown(b.GetType()) != null && b.GetComponentsInChildren<SpriteRenderer>().Any(r => OnSprite(r, world)))
                        top = b;
            if (top == null) return;
            foreach (MonoBehaviour b in top.gameObject.components.OfType<MonoBehaviour>().ToArray())
                OnMouseDown(b.GetType())?.Invoke(b, null);
        }

        static MethodInfo OnMouseDown(Type type)
        {
            for (; type != null && type != typeof(MonoBehaviour); type = type.BaseType)
            {
                MethodInfo m = type.GetMethod("OnMouseDown", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, Type.EmptyTypes);
                if (m != null) return m;
            }
            return null;
        }

        static bool OnSprite(SpriteRenderer r, Vector3 world)
        {
            if (r.sprite == null) return false;
            Vector2 p = (Vector2)r.transform.InverseTransformPoint(world) * r.sprite.pixelsPerUnit + r.sprite.pivot;
            return p.x >= 0 && p.x <= r.sprite.rect.width && p.y >= 0 && p.y <= r.sprite.rect.height;
        }

        static bool Contains(RectTransform rt, Vector2 screen, Camera cam)
        {
            if (!RectTransformUtility.ScreenPointToLocalPointInRectangle(rt, screen, cam, out Vector2 local)) return false;
            Rect r = rt.rect;
            return local.x >= r.xMin && local.x <= r.xMin + r.width && local.y >= r.yMin && local.y <= r.yMin + r.height;
        }
    }
}
