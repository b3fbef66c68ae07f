// Stand-in for UnityEngine.UI, the Unity UI package (Unity engine; not rebuilt here): graphics hold their colour,
// sprite and fill; Button, Slider and Toggle hold their state and raise their events as Unity does; ScrollRect
// moves its content. Nothing is drawn and no layout pass runs: positions are the ones the scene code gives.
using System;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public partial class Graphic : UIBehaviour
    {
        static Material _defaultMaterial;

        public Color color = Color.white;

        Material _material;
        // Unset, it is the shared default UI material, as in Unity.
        public Material material
        {
            get => _material != null ? _material : (_defaultMaterial ??= new Material("Default UI Material"));
            set => _material = value;
        }
    }

    public partial class MaskableGraphic : Graphic { }

    public partial class Image : MaskableGraphic
    {
        public Sprite sprite;

        float _fillAmount = 1f;
        public float fillAmount { get => _fillAmount; set => _fillAmount = Math.Clamp(value, 0f, 1f); }
    }

    public partial class RawImage : MaskableGraphic { }

    public partial class Selectable : UIBehaviour
    {
        public bool interactable = true;
    }

    public partial class Button : Selectable
    {
        [Serializable] public partial class ButtonClickedEvent : UnityEvent { }

        public ButtonClickedEvent onClick = new ButtonClickedEvent();
    }

    public partial class Slider : Selectable
    {
        [Serializable] public partial class SliderEvent : UnityEvent<float> { }

        public SliderEvent onValueChanged = new SliderEvent();

        float _minValue, _maxValue = 1f, _value;

        public float maxValue { set { _maxValue = value; Set(_value, true); } }
        public float value { get => _value; set => Set(value, true); }

        public void SetValueWithoutNotify(float input) => Set(input, false);

        // Clamped to the range; listeners hear of a change only.
        void Set(float input, bool notify)
        {
            float v = Math.Clamp(input, Math.Min(_minValue, _maxValue), Math.Max(_minValue, _maxValue));
            if (v == _value) return;
            _value = v;
            if (notify) onValueChanged.Invoke(v);
        }
    }

    public partial class Toggle : Selectable
    {
        [Serializable] public partial class ToggleEvent : UnityEvent<bool> { }

        public ToggleEvent onValueChanged = new ToggleEvent();

        bool _isOn;
        public bool isOn { get => _isOn; set => Set(value, true); }

        public void SetIsOnWithoutNotify(bool value) => Set(value, false);

        void Set(bool value, bool notify)
        {
            if (value == _isOn) return;
            _isOn = value;
            if (notify) onValueChanged.Invoke(value);
        }
    }

    public partial class ScrollRect : UIBehaviour
    {
        public RectTransform content;

        // 0 shows the content's lower/left end in this rect, 1 its upper/right end.
        public Vector2 normalizedPosition
        {
            set { SetNormalized(0, value.x); SetNormalized(1, value.y); }
        }

        (float min, float hidden, float viewMin) Bounds(int axis)
        {
            RectTransform view = (RectTransform)transform;
            Rect cr = content.rect;
            Vector2 min = view.InverseTransformPoint(content.TransformPoint(cr.min));
            Vector2 max = view.InverseTransformPoint(content.TransformPoint(cr.min + cr.size));
            Rect vr = view.rect;
            float a = axis == 0 ? Math.Min(min.x, max.x) : Math.Min(min.y, max.y);
            float size = axis == 0 ? Math.Abs(max.x - min.x) : Math.Abs(max.y - min.y);
            return (a, size - (axis == 0 ? vr.width : vr.height), axis == 0 ? vr.xMin : vr.yMin);
        }

        void SetNormalized(int axis, float value)
        {
            if (content == null) return;
            var (min, hidden, viewMin) = Bounds(axis);
            float delta = viewMin - value * Math.Max(hidden, 0) - min;
            // The content's own parent is usually this rect; the shift is made in that parent's units.
            Vector3 shift = axis == 0 ? new Vector3(delta, 0, 0) : new Vector3(0, delta, 0);
            Transform view = transform;
            Vector3 worldShift = view.TransformPoint(shift) - view.TransformPoint(Vector3.zero);
            Transform p = content.parent;
            Vector3 localShift = p == null ? worldShift : p.InverseTransformPoint(worldShift) - p.InverseTransformPoint(Vector3.zero);
            content.anchoredPosition += (Vector2)localShift;
        }
    }

    public abstract partial class LayoutGroup : UIBehaviour
    {
        // No layout pass runs here: children keep the positions the scene code gave them.
        public virtual void SetLayoutHorizontal() { }
        public virtual void SetLayoutVertical() { }
    }

    public abstract partial class HorizontalOrVerticalLayoutGroup : LayoutGroup
    {
        public float spacing;
        public bool reverseArrangement;
    }

    public partial class HorizontalLayoutGroup : HorizontalOrVerticalLayoutGroup { }

    public partial class ContentSizeFitter : UIBehaviour { }

    public partial class AspectRatioFitter : UIBehaviour
    {
        public float aspectRatio = 1f;
    }

    public partial class CanvasScaler : UIBehaviour
    {
        public float referencePixelsPerUnit = 100f;
    }

    public static partial class LayoutRebuilder
    {
        // No layout pass runs here (see LayoutGroup).
        public static void ForceRebuildLayoutImmediate(RectTransform layoutRoot) { }
    }
}
