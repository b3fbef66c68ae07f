// Stand-in for UnityEngine's Transform (Unity engine; not rebuilt here), hierarchy part: parent, children, Find by
// path, sibling order, SetParent (moving objects between scenes and prefabs, running the lifecycle the move causes)
// and foreach over the children. The position/rotation/scale part is in the geometry file.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public partial class Transform : Component, IEnumerable
    {
        [NonSerialized] internal Transform _parent;
        [NonSerialized] internal readonly List<Transform> _children = new();

        public Transform parent
        {
            get => _parent;
            set => SetParent(value, true);
        }

        public int childCount => _children.Count;
        public Transform GetChild(int index) => _children[index];

        // "A/B/C": a child named A, its child B, and so on (inactive children included).
        public Transform Find(string path)
        {
            Transform t = this;
            foreach (var part in path.Split('/'))
            {
                t = t._children.Find(c => c.gameObject._name == part);
                if (t == null) return null;
            }
            return t;
        }

        public void SetSiblingIndex(int index)
        {
            var list = _parent != null ? _parent._children : null;
            if (list == null) { gameObject.scene?.SetRootIndex(gameObject, index); return; }
            list.Remove(this);
            list.Insert(Math.Clamp(index, 0, list.Count), this);
        }

        public void SetParent(Transform parent, bool worldPositionStays)
        {
            if (parent == _parent) return;
            for (var p = parent; p != null; p = p._parent) if (p == this) return;   // not under its own descendant
            var go = gameObject;
            bool wasLive = go.Live;
            Vector3 pos = default, scale = default;
            Quaternion rot = default;
            if (worldPositionStays) { pos = position; rot = rotation; scale = WorldScale(this); }

            if (_parent != null) _parent._children.Remove(this);
            else go.scene?.roots.Remove(go);
            _parent = parent;
            if (parent != null)
            {
                parent._children.Add(this);
                SetScene(go, parent.gameObject.scene);
            }
            else go.scene?.roots.Add(go);

            if (worldPositionStays)
            {
                position = pos;
                rotation = rot;
                var ps = parent != null ? WorldScale(parent) : new Vector3(1, 1, 1);
                localScale = new Vector3(Div(scale.x, ps.x), Div(scale.y, ps.y), Div(scale.z, ps.z));
            }

            if (!wasLive && go.Live) Lifecycle.Activate(go);
            else if (wasLive && !go.Live) Lifecycle.Deactivate(go);
        }

        public IEnumerator GetEnumerator()
        {
            for (int i = 0; i < _children.Count; i++) yield return _children[i];
        }

        /// <summary>
        /// Multiplies the local scales axis by axis and ignores rotations, so under a rotated,
        /// non-uniformly scaled parent this can differ from Unity's lossyScale, which Unity derives
        /// from the full transform matrix.
        /// </summary>
        static Vector3 WorldScale(Transform t)
        {
            var s = t.localScale;
            for (var p = t._parent; p != null; p = p._parent)
            {
                var ps = p.localScale;
                s = new Vector3(s.x * ps.x, s.y * ps.y, s.z * ps.z);
            }
            return s;
        }

        static float Div(float a, float b) => b == 0 ? a : a / b;

        static void SetScene(GameObject go, SceneData scene)
        {
            foreach (var o in GameObject.Hierarchy(go, false)) o.scene = scene;
        }
    }
}
