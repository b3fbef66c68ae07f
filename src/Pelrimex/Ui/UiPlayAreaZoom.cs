/*
 * Lets the player pan and zoom the play area rect by touch, or with keys. The rect starts
 * stretched over the parent's left half with 80-unit top and bottom insets. SwapToFree then pins
 * it to a point anchor at that area's centre with a fixed size, caching the size, position and
 * child size that SetZoom and SetPan work from. Scale is the inverse of the zoom level, SetPan
 * clamps the offset, and each change asks the grid controller to refit camera and background. An
 * aspect change resets the layout and re-applies the zoom over two frames.
 */
using UnityEngine;
using UnityEngine.EventSystems;

namespace Pelrimex.Ui
{
    public class UiPlayAreaZoom : MonoBehaviour, IPointerDownHandler, IPointerUpHandler
    {
        [SerializeField] private UiPlayGridController playGridController;

        private RectTransform _rt;
        private RectTransform _parent;

        private Vector2 _defaultSize;
        private Vector2 _defaultAnchor;
        private Vector2 _defaultChildSize;

        private float _cachedAspectRatio;
        private bool _isFree;

        private bool _holdingOneFinger;
        private bool _holdingTwoFingers;
        private float _prevFingerDistance;
        private Vector2 _fingerCenterOrigin;

        private int _updateNextFrame = 0;

        private void Awake()
        {
            _rt = (RectTransform)transform;
            _parent = (RectTransform)_rt.parent;
        }

        private void Start()
        {
            ResetToDefault();
            SwapToFree();
        }

        public void ResetZoom()
        {
            ResetToDefault();
            playGridController.UpdateCameraAndBg();
            SwapToFree();
            // For the next two Update calls, SetZoom(_zoomLevel) re-applies scale and pan.
            _updateNextFrame = 2;
        }

        private void ResetToDefault()
        {
            _rt.anchorMin = Vector2.zero;
            _rt.anchorMax = new Vector2(0.5f, 1f);

            _rt.offsetMin = new Vector2(0f, 80f);
            _rt.offsetMax = new Vector2(0f, -80f);
            _isFree = false;
        }

        private void SwapToFree()
        {
            // Copies the current size before the anchors collapse, because with equal anchors
            // sizeDelta alone gives the size.
            _rt.sizeDelta = _rt.rect.size;
            // (0.25, 0.5) is the centre of the left-half area from ResetToDefault, so
            // anchoredPosition becomes an offset from there.
            _rt.anchorMax = _rt.anchorMin = new Vector2(0.25f, 0.5f);

            _defaultSize = _rt.sizeDelta;
            _defaultAnchor = _rt.anchoredPosition;
            _zoomLevel = 1f;
            _panOffset = Vector2.zero;


            RectTransform child = (RectTransform)_rt.GetChild(0);
            _defaultChildSize = child.rect.size;

            _isFree = true;
            playGridController.UpdateCameraAndBg();
        }

        private float _zoomLevel = 1f;
        private Vector2 _panOffset = Vector2.zero;

        private void SetZoom(float zoom)
        {
            if (!_isFree) SwapToFree();

            // The zoom is clamped to 0.4 to 1.2; since the scale is 1/zoom, 0.4 gives 2.5x and 1.2
            // gives about 0.83x.
            if (zoom > 1.2f) zoom = 1.2f;
            else if (zoom < 0.4f) zoom = 0.4f;
            _zoomLevel = zoom;

            _rt.localScale = Vector3.one / zoom;
            SetPan(_panOffset);
        }

        private void SetPan(Vector2 pos)
        {
            if (!_isFree) SwapToFree();

            // There is room to pan only below zoom 1. An 800-wide child at zoom 0.5 gives 800/0.5
            // - 800 = 800, halved to ±400. At 1 or above, the offset clamps to zero.
            Vector2 extra = _zoomLevel > 1f ? Vector2.zero : _defaultChildSize / _zoomLevel - _defaultChildSize;
            extra /= 2f;

            pos.y = Mathf.Clamp(pos.y, -extra.y, extra.y);
            pos.x = Mathf.Clamp(pos.x, -extra.x, extra.x);
            _panOffset = pos;

            _rt.anchoredPosition = pos + _defaultAnchor;
            playGridController.UpdateCameraAndBg(_zoomLevel == 1f);
        }

        private void Update()
        {
            if (_updateNextFrame > 0)
            {
                _updateNextFrame--;
                // If ResetToDefault cleared _isFree, this call swaps to free first; the old zoom
                // is kept but the pan returns to zero.
                SetZoom(_zoomLevel);
            }

            CheckAspectRatio();
            if (Input.GetKeyDown(KeyCode.Backspace))
            {
                ResetToDefault();
                SwapToFree();
                return;
            }

            if (Input.GetKey(KeyCode.Alpha9)) SetZoom(_zoomLevel - Time.deltaTime / 3f);
            else if (Input.GetKey(KeyCode.Alpha0)) SetZoom(_zoomLevel + Time.deltaTime / 3f);
            if (Input.GetKey(KeyCode.RightArrow)) SetPan(_panOffset + Vector2.right * Time.deltaTime * 500f);
            else if (Input.GetKey(KeyCode.LeftArrow)) SetPan(_panOffset + Vector2.left * Time.deltaTime * 500f);
            else if (Input.GetKey(KeyCode.UpArrow)) SetPan(_panOffset + Vector2.down * Time.deltaTime * 500f);
            else if (Input.GetKey(KeyCode.DownArrow)) SetPan(_panOffset + Vector2.up * Time.deltaTime * 500f);

            // Gestures run only while the pointer is down on this area with one or two touches;
            // otherwise the hold flags clear, so the next gesture starts fresh.
            if (!_pressingPlayArea || Input.touchCount < 1 || Input.touchCount > 2)
            {
                _holdingOneFinger = _holdingTwoFingers = false;
                return;
            }

            // for some reason Input.GetTouch(0) bugs out a lot so just doing mouse input for 
            // testing in editor since we are going android only anyway
            // Touches also read as the mouse button, so two fingers are told apart by the count.
            if (Input.touchCount < 2 && Input.GetMouseButton(0))
            {
                _holdingTwoFingers = false;
                OneFingerLogic();
            }
            else if (Input.touchCount == 2)
            {
                _holdingOneFinger = false;
                TwoFingerLogic();
            }
        }

        private void OneFingerLogic()
        {
            Vector3 fingerPos = Input.mousePosition;
            RectTransformUtility.ScreenPointToLocalPointInRectangle(_parent, fingerPos, GlobalManager.Camera,
                out Vector2 pos);

            if (!_holdingOneFinger)
            {
                _holdingOneFinger = true;
                // On the first frame, stores the offset between the rect's current position and
                // the finger, both in parent space.
                _fingerCenterOrigin = (Vector2)(_parent.InverseTransformPoint(transform.position)) - pos - _defaultAnchor;
            }
            else
            {
                // The rect follows the finger by keeping that offset, and the offset is re-derived
                // from where the rect actually ended, which differs when SetPan clamps.
                SetPan(_fingerCenterOrigin + pos);
                _fingerCenterOrigin = (Vector2)(_parent.InverseTransformPoint(transform.position)) - pos - _defaultAnchor;
            }
        }

        private void TwoFingerLogic()
        {
            Touch touch1 = Input.GetTouch(0);
            Touch touch2 = Input.GetTouch(1);

            // Distance is measured in inches, assuming 160 dpi when the screen reports 0.
            float dpi = Screen.dpi == 0 ? 160f : Screen.dpi;
            float fingerDistance = (touch1.position - touch2.position).magnitude / dpi;

            if (!_holdingTwoFingers)
            {
                _holdingTwoFingers = true;
                _prevFingerDistance = fingerDistance;
            }
            else
            {
                if (_prevFingerDistance != fingerDistance)
                {
                    // Zoom changes by the change in finger spacing: spreading from 1.0 to 1.5
                    // inches takes zoom 1 to 0.5, doubling the scale.
                    SetZoom(_zoomLevel + (_prevFingerDistance - fingerDistance));
                    _prevFingerDistance = fingerDistance;
                }
            }
        }

        private void CheckAspectRatio()
        {
            float aspectRatio = (float)Screen.width / Screen.height;
            // _cachedAspectRatio starts at 0, so the first Update always runs this reset.
            if (Mathf.Abs(aspectRatio - _cachedAspectRatio) < 0.0001f) return;

            _cachedAspectRatio = aspectRatio;
            ResetToDefault();
            playGridController.UpdateCameraAndBg();
            _updateNextFrame = 2;
        }

        private bool _pressingPlayArea;

        public void OnPointerUp(PointerEventData eventData)
        {
            eventData.Use();
            _pressingPlayArea = false;
        }

        public void OnPointerDown(PointerEventData eventData)
        {
            eventData.Use();
            _pressingPlayArea = true;
        }
    }
}
