// Stand-in for UnityEngine's Transform geometry, RectTransform, Camera, Display, Screen, Canvas, CanvasGroup and
// RectTransformUtility (Unity engine; not rebuilt here). Positions are real TRS math up the parent chain. A
// RectTransform keeps Unity's anchor model (rect from anchors, sizeDelta and pivot) and computes it live from its
// parent's rect, so no layout pass is needed. The Camera is orthographic: screen pixels (0,0) bottom-left to
// (Screen.width, Screen.height) map onto 2*orthographicSize world units of height around its position. Every root
// Canvas is "Screen Space - Camera" on Camera.main: it covers the screen, Screen.width x Screen.height canvas units.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public partial class Transform
    {
        Vector3 _localPosition;
        Quaternion _localRotation = Quaternion.identity;
        Vector3 _localScale = Vector3.one;

        public Vector3 localPosition { get => GetLocalPosition(); set => SetLocalPosition(value); }
        public Quaternion localRotation { get => GetLocalRotation(); set => _localRotation = value; }
        public Vector3 localScale { get => GetLocalScale(); set => _localScale = value; }

        internal virtual Vector3 GetLocalPosition() => _localPosition;
        internal virtual void SetLocalPosition(Vector3 v) => _localPosition = v;
        internal virtual Quaternion GetLocalRotation() => _localRotation;
        internal virtual Vector3 GetLocalScale() => _localScale;

        public Vector3 position
        {
            get => parent != null ? parent.TransformPoint(localPosition) : localPosition;
            set => localPosition = parent != null ? parent.InverseTransformPoint(value) : value;
        }

        public Quaternion rotation
        {
            get => parent != null ? parent.rotation * localRotation : localRotation;
            set => localRotation = parent != null ? Quaternion.Inverse(parent.rotation) * value : value;
        }

        public Vector3 up { get => rotation * Vector3.up; set => rotation = FromToRotation(Vector3.up, value); }
        public Vector3 right { get => rotation * new Vector3(1, 0, 0); set => rotation = FromToRotation(new Vector3(1, 0, 0), value); }

        // Rotates about an axis in this transform's own space, as Unity's Rotate(axis, angle) does.
        public void Rotate(Vector3 axis, float angle) => localRotation = localRotation * Quaternion.AngleAxis(angle, axis);

        public Vector3 TransformPoint(Vector3 p)
        {
            Vector3 v = localPosition + localRotation * Vector3.Scale(localScale, p);
            return parent != null ? parent.TransformPoint(v) : v;
        }

        public Vector3 InverseTransformPoint(Vector3 p)
        {
            Vector3 v = parent != null ? parent.InverseTransformPoint(p) : p;
            v = Quaternion.Inverse(localRotation) * (v - localPosition);
            Vector3 s = localScale;
            return new Vector3(s.x == 0 ? 0 : v.x / s.x, s.y == 0 ? 0 : v.y / s.y, s.z == 0 ? 0 : v.z / s.z);
        }

        static Quaternion FromToRotation(Vector3 from, Vector3 to)
        {
            float lf = MathF.Sqrt(from.x * from.x + from.y * from.y + from.z * from.z);
            float lt = MathF.Sqrt(to.x * to.x + to.y * to.y + to.z * to.z);
            if (lf < 1e-6f || lt < 1e-6f) return Quaternion.identity;
            from /= lf; to /= lt;
            float dot = Math.Clamp(from.x * to.x + from.y * to.y + from.z * to.z, -1f, 1f);
            Vector3 axis = Vector3.Cross(from, to);
            if (axis.x * axis.x + axis.y * axis.y + axis.z * axis.z < 1e-12f)
            {
                if (dot > 0) return Quaternion.identity;
                // Opposite directions: half a turn, about the z axis when possible (a 2D game turns in its plane).
                axis = MathF.Abs(from.z) < 0.9f ? Vector3.forward - from * from.z : Vector3.Cross(from, new Vector3(1, 0, 0));
            }
            return Quaternion.AngleAxis(MathF.Acos(dot) * 180f / MathF.PI, axis);
        }
    }

    public partial class RectTransform : Transform
    {
        Vector2 _anchoredPosition, _sizeDelta = new Vector2(100, 100);
        Vector2 _anchorMin = new Vector2(0.5f, 0.5f), _anchorMax = new Vector2(0.5f, 0.5f), _pivot = new Vector2(0.5f, 0.5f);

        public Vector2 anchoredPosition { get => RootCanvas ? Vector2.zero : _anchoredPosition; set => _anchoredPosition = value; }
        public Vector2 sizeDelta { get => RootCanvas ? new Vector2(Screen.width, Screen.height) : _sizeDelta; set => _sizeDelta = value; }
        public Vector2 anchorMin { set => _anchorMin = value; }
        public Vector2 anchorMax { set => _anchorMax = value; }
        public Vector2 pivot { get => RootCanvas ? new Vector2(0.5f, 0.5f) : _pivot; set => _pivot = value; }

        // Lower-left and upper-right corners relative to their anchors; setting one keeps the other corner in place.
        public Vector2 offsetMin
        {
            get => anchoredPosition - sizeDelta * pivot;
            set
            {
                Vector2 d = value - offsetMin;
                _sizeDelta -= d;
                _anchoredPosition += d * (new Vector2(1, 1) - _pivot);
            }
        }

        public Vector2 offsetMax
        {
            get => anchoredPosition + sizeDelta * (new Vector2(1, 1) - pivot);
            set
            {
                Vector2 d = value - offsetMax;
                _sizeDelta += d;
                _anchoredPosition += d * _pivot;
            }
        }

        // In local space: the pivot is at the origin.
        public Rect rect
        {
            get
            {
                Vector2 size = sizeDelta;
                if (parent is RectTransform p) size += p.rect.size * (_anchorMax - _anchorMin);
                Vector2 pv = pivot;
                return new Rect(-pv.x * size.x, -pv.y * size.y, size.x, size.y);
            }
        }

        // Where anchoredPosition (0,0) sits in the parent's local space.
        Vector2 AnchorReference()
        {
            if (!(parent is RectTransform p)) return Vector2.zero;
            Rect pr = p.rect;
            return pr.min + pr.size * (_anchorMin + (_anchorMax - _anchorMin) * _pivot);
        }

        internal override Vector3 GetLocalPosition()
        {
            if (RootCanvas) return DrivenCanvasLocalPosition();
            Vector2 p = AnchorReference() + _anchoredPosition;
            return new Vector3(p.x, p.y, base.GetLocalPosition().z);
        }

        internal override void SetLocalPosition(Vector3 v)
        {
            base.SetLocalPosition(new Vector3(0, 0, v.z));
            _anchoredPosition = new Vector2(v.x, v.y) - AnchorReference();
        }

        internal override Quaternion GetLocalRotation() => RootCanvas ? CanvasCamera.DrivenRotation(this) : base.GetLocalRotation();
        internal override Vector3 GetLocalScale() => RootCanvas ? CanvasCamera.DrivenScale() : base.GetLocalScale();

        // A Canvas with no Canvas above it: Unity drives its transform to cover the camera's view.
        bool RootCanvas
        {
            get
            {
                if (GetComponent<Canvas>() == null) return false;
                for (Transform t = parent; t != null; t = t.parent)
                    if (t.GetComponent<Canvas>() != null) return false;
                return true;
            }
        }

        Vector3 DrivenCanvasLocalPosition()
        {
            Vector3 world = CanvasCamera.DrivenPosition();
            return parent != null ? parent.InverseTransformPoint(world) : world;
        }
    }

    // How a root canvas sits in front of Camera.main (or on the screen, in pixels, when there is no camera).
    static class CanvasCamera
    {
        const float PlaneDistance = 100f;

        internal static Vector3 DrivenPosition()
        {
            Camera cam = Camera.main;
            if (cam == null) return new Vector3(Screen.width / 2f, Screen.height / 2f, 0);
            return cam.transform.position + cam.transform.rotation * Vector3.forward * PlaneDistance;
        }

        internal static Quaternion DrivenRotation(Transform t)
        {
            Camera cam = Camera.main;
            Quaternion world = cam == null ? Quaternion.identity : cam.transform.rotation;
            return t.parent != null ? Quaternion.Inverse(t.parent.rotation) * world : world;
        }

        internal static Vector3 DrivenScale()
        {
            Camera cam = Camera.main;
            return cam == null ? Vector3.one : Vector3.one * cam.UnitsPerPixel;
        }
    }

    public partial class Camera : Behaviour
    {
        static readonly List<Camera> _all = new List<Camera>();
        public Camera() { _all.Add(this); }

        public float orthographicSize = 5f;
        public int targetDisplay;

        // The first enabled camera on an active object in a loaded scene.
        public static Camera main
        {
            get
            {
                _all.RemoveAll(c => c == null);
                foreach (Camera c in _all)
                    if (c.enabled && c.gameObject.Live) return c;
                return null;
            }
        }

        internal float UnitsPerPixel => 2f * orthographicSize / Screen.height;

        // z of the result is the distance in front of the camera.
        public Vector3 WorldToScreenPoint(Vector3 world)
        {
            Vector3 local = Quaternion.Inverse(transform.rotation) * (world - transform.position);
            float k = UnitsPerPixel;
            return new Vector3(local.x / k + Screen.width / 2f, local.y / k + Screen.height / 2f, local.z);
        }

        // z of the input is the distance in front of the camera.
        public Vector3 ScreenToWorldPoint(Vector3 screen)
        {
            float k = UnitsPerPixel;
            Vector3 local = new Vector3((screen.x - Screen.width / 2f) * k, (screen.y - Screen.height / 2f) * k, screen.z);
            return transform.position + transform.rotation * local;
        }
    }

    public partial class Display
    {
        // One monitor: its native resolution, which is what the screen starts at.
        public static Display[] displays = { new Display() };
        public int systemWidth => 1920;
        public int systemHeight => 1080;
    }

    public static partial class Screen
    {
        public static int width { get; private set; } = 1920;
        public static int height { get; private set; } = 1080;
        public static float dpi => 0f;   // unknown, as Unity reports it when the system does not say

        public static void SetResolution(int width, int height, bool fullscreen)
        {
            Screen.width = width;
            Screen.height = height;
        }
    }

    public partial class Canvas : Behaviour
    {
        // Geometry is always computed live here, so there is nothing to bring up to date.
        public static void ForceUpdateCanvases() { }
    }

    public partial class CanvasGroup : Behaviour
    {
        float _alpha = 1f;
        public float alpha { get => _alpha; set => _alpha = Math.Clamp(value, 0f, 1f); }
    }

    public static partial class RectTransformUtility
    {
        // A null camera means an overlay canvas: world x/y are screen pixels.
        public static Vector2 WorldToScreenPoint(Camera cam, Vector3 worldPoint) =>
            cam == null ? new Vector2(worldPoint.x, worldPoint.y) : (Vector2)cam.WorldToScreenPoint(worldPoint);

        // Casts the screen point along the camera's view onto the rect's plane; false when the ray misses it.
        public static bool ScreenPointToLocalPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector2 localPoint)
        {
            localPoint = Vector2.zero;
            Vector3 origin = cam == null ? new Vector3(screenPoint.x, screenPoint.y, 0) : cam.ScreenToWorldPoint(new Vector3(screenPoint.x, screenPoint.y, 0));
            Vector3 dir = cam == null ? Vector3.forward : cam.transform.rotation * Vector3.forward;
            Vector3 normal = rect.rotation * Vector3.forward;
            Vector3 p0 = rect.position;
            float denom = Dot(dir, normal);
            if (MathF.Abs(denom) < 1e-6f) return false;
            float t = Dot(p0 - origin, normal) / denom;
            localPoint = rect.InverseTransformPoint(origin + dir * t);
            return true;
        }

        static float Dot(Vector3 a, Vector3 b) => a.x * b.x + a.y * b.y + a.z * b.z;
    }
}
