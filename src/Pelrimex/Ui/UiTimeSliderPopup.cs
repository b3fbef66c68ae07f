/*
 * Shows the slider handle's popup while dragging and hides it half a second after release.
 */
using UnityEngine;

namespace Pelrimex.Ui
{
    public class UiTimeSliderPopup : MonoBehaviour
    {
        [SerializeField] private UiDragHandler _dragHandler;
        [SerializeField] private GameObject _popup;

        private float _time;

        private void Reset()
        {
            _dragHandler = GetComponent<UiDragHandler>();
            _popup = transform.Find("Handle Slide Area/Handle/Popup").gameObject;
        }

        private void Awake()
        {
            // Pressing sets a 600 s timer that keeps the popup shown, and releasing cuts it to 0.5
            // s.
            _dragHandler.OnPointerDownEvent += _ => _time = 600f;
            _dragHandler.OnPointerUpEvent += _ => _time = 0.5f;
        }

        private void Update()
        {
            // Update stops at zero, so the popup is hidden once and then left alone.
            if (_time <= 0f) return;
            _time -= Time.deltaTime;

            _popup.SetActive(_time > 0f);
        }
    }
}
