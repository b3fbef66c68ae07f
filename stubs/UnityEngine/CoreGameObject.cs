// Stand-in for UnityEngine's GameObject (Unity engine; not rebuilt here): the object that holds components, its
// active state (activeSelf, activeInHierarchy, SetActive with the lifecycle messages), AddComponent (with
// RequireComponent, and a RectTransform that takes the place of the Transform), component lookup and static Find.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public partial class GameObject : Object
    {
        [NonSerialized] internal readonly List<Component> components = new();
        [NonSerialized] internal bool _activeSelf = true;
        [NonSerialized] internal SceneData scene;    // the scene (or the prefab or hidden holder) the object lives in

        public GameObject(string name) : this(name, Scenes.SceneForNewObject()) { }

        internal GameObject(string name, SceneData scene)
        {
            _name = name ?? "";
            var t = (Transform)Activator.CreateInstance(typeof(Transform), true);
            t._gameObject = this;
            components.Add(t);
            this.scene = scene;
            scene?.roots.Add(this);
        }

        public Transform transform => (Transform)components[0];
        public GameObject gameObject => this;
        public bool activeSelf => _activeSelf;
        public bool activeInHierarchy => _activeSelf && (transform.parent is not { } p || p.gameObject.activeInHierarchy);

        // True when the object's lifecycle runs now: it is in a loaded, built scene and active in the hierarchy.
        internal bool Live => !destroyed && scene is { live: true } && activeInHierarchy;

        public void SetActive(bool value)
        {
            if (_activeSelf == value) return;
            bool wasLive = Live;
            _activeSelf = value;
            if (!wasLive && Live) Lifecycle.Activate(this);
            else if (wasLive && !Live) Lifecycle.Deactivate(this);
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        internal Component AddComponent(Type type)
        {
            foreach (RequireComponent req in type.GetCustomAttributes(typeof(RequireComponent), true))
                if (req.m_Type0 != null && GetComponent(req.m_Type0) == null) AddComponent(req.m_Type0);
            if (type.IsInstanceOfType(transform)) return transform;
            var c = (Component)Activator.CreateInstance(type, true);
            c._gameObject = this;
            if (c is Transform t) { ReplaceTransform(t); return t; }
            components.Add(c);
            if (c is Behaviour b && Live) Lifecycle.AwakeAndEnable(b);
            return c;
        }

        // A RectTransform added to an object takes the Transform's place: same parent, children, sibling index and pose.
        void ReplaceTransform(Transform t)
        {
            var old = transform;
            t._parent = old._parent;
            if (old._parent != null) old._parent._children[old._parent._children.IndexOf(old)] = t;
            t._children.AddRange(old._children);
            foreach (var child in t._children) child._parent = t;
            old._children.Clear();
            t.localPosition = old.localPosition;
            t.localRotation = old.localRotation;
            t.localScale = old.localScale;
            components[0] = t;
            old.destroyed = true;
        }

        internal Component GetComponent(Type type) => components.Find(type.IsInstanceOfType);

        public T GetComponent<T>()
        {
            foreach (var c in components) if (c is T t) return t;
            return default;
        }

        public T GetComponentInChildren<T>() => GetComponentInChildren<T>(false);
        public T GetComponentInChildren<T>(bool includeInactive)
        {
            if (!includeInactive && !activeInHierarchy) return default;
            var found = GetComponent<T>();
            if (found != null) return found;
            foreach (var child in transform._children)
            {
                found = child.gameObject.GetComponentInChildren<T>(includeInactive);
                if (found != null) return found;
            }
            return default;
        }

        public T[] GetComponentsInChildren<T>() => GetComponentsInChildren<T>(false);
        public T[] GetComponentsInChildren<T>(bool includeInactive)
        {
            var list = new List<T>();
            foreach (var go in Hierarchy(this, !includeInactive))
                foreach (var c in go.components) if (c is T t) list.Add(t);
            return list.ToArray();
        }

        // Finds an active object by name in the loaded scenes.
        public static GameObject Find(string name)
        {
            foreach (var s in Scenes.LiveScenes())
                foreach (var root in s.roots.ToArray())
                    foreach (var go in Hierarchy(root, true))
                        if (go._name == name) return go;
            return null;
        }

        // The object and its descendants in hierarchy order (depth first), optionally only the active ones.
        internal static IEnumerable<GameObject> Hierarchy(GameObject root, bool activeOnly)
        {
            if (activeOnly && !root.activeInHierarchy) yield break;
            var stack = new Stack<GameObject>();
            stack.Push(root);
            while (stack.Count > 0)
            {
                var go = stack.Pop();
                if (activeOnly && !go._activeSelf) continue;
                yield return go;
                var children = go.transform._children;
                for (int i = children.Count - 1; i >= 0; i--) stack.Push(children[i].gameObject);
            }
        }
    }
}
