/*
 * Fades a cell's highlight alpha toward 0.5 or 0 at 5 per second. The component disables itself
 * once the target is reached, so Update runs only during a fade, and SetHighlight re-enables it.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Pelrimex.Ui
{
    public class UiPlayCell : MonoBehaviour
    {
        public Image _highlightImage;
        private bool _highlighted;
        private float _opacity;

        public const float MaxOpacity = 0.5f;
        public const float FadeSpeed = 5f;

        private void Update()
        {
            if (_highlighted)
            {
                _opacity += Time.deltaTime * FadeSpeed;
                // A full fade from 0 to 0.5 takes 0.1 s.
                if (_opacity >= MaxOpacity)
                {
                    enabled = false;
                    _opacity = MaxOpacity;
                }
            }
            else
            {
                _opacity -= Time.deltaTime * FadeSpeed;
                if (_opacity <= 0f)
                {
                    enabled = false;
                    _opacity = 0f;
                }
            }

            Color color = _highlightImage.color;
            color.a = _opacity;
            _highlightImage.color = color;
        }

        public void SetHighlight(bool highlighted)
        {
            _highlighted = highlighted;
            this.enabled = true;
        }
    }
}
