/*
 * Drives a full-screen dim with a spotlight by writing "_Dim" (spotlight size) and "_Point"
 * (spotlight position) to the image's material. Callers request a target point and scale. Update
 * then waits out a 1.5 s delay, fading out any spotlight already shown, and fades in at the new
 * point over one second with a cosine ease. Override mode instead tweens position and scale
 * straight from their current values. Pause fades out and holds until the next request. The static
 * Instance and rect references are set in Awake, so other components have to wait for them.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Pelrimex.Ui
{
    public class UITutorialDim : MonoBehaviour
    {
        public static UITutorialDim Instance;
        [SerializeField] private Image _dim;
        [SerializeField] private RectTransform _dimRectInScreenParent;
        [SerializeField] private RectTransform _canvasRect;

        public static RectTransform DimRect;
        public static RectTransform CanvasRect;

        private Material _dimMaterial;
        private float _delay;
        private float _transitionTime;
        private float _targetScale;
        /// <summary>
        /// Stays below zero until the first target is set, so the first SetPositionAndScale or
        /// SetOverride starts from the requested scale instead of reading the material.
        /// </summary>
        private float _lastTargetScale = -1f;
        private Vector2 _targetPos;
        /// <summary>
        /// Zero means no override has run yet, and the first SetOverride then starts its tween at
        /// the new point.
        /// </summary>
        private Vector2 _lastTargetPos = Vector2.zero;
        private bool _active;
        private bool _stop;
        private bool _deactivate;
        public Vector2 LastScreenPos { get; private set; }
        public bool Override { get; private set; }

        private void Awake()
        {
            Instance = this;
            _dimMaterial = _dim.material;
            _dimMaterial.SetFloat("_Dim", 0f);
            _dimMaterial.SetVector("_Point", new Vector2(.5f, .5f));
            DimRect = _dimRectInScreenParent;
            CanvasRect = _canvasRect;
        }


        private void Update()
        {
            // Nothing runs until a nonzero scale has been requested.
            if (_targetScale == 0) return;
            // While paused this block is skipped, so only a fade-out already running continues.
            if (!_stop)
            {
                // _delay counts down before the spotlight fades in. If one is showing
                // during the delay, it fades out first.
                if (_delay > 0f)
                {
                    _delay -= Time.unscaledDeltaTime;
                    if (_active)
                    {
                        _active = false;
                        _transitionTime = 1f;
                    }
                }
                else if (!_active)
                {
                    // Reached when the delay has run out and nothing is shown: a pending
                    // deactivation hides the object instead of fading in.
                    if (_deactivate)
                    {
                        _deactivate = false;
                        this.gameObject.SetActive(false);
                        return;
                    }

                    _active = true;
                    _transitionTime = 1f;
                    _dimMaterial.SetVector("_Point", _targetPos);
                    _lastTargetScale = _targetScale;
                }
            }

            if (_transitionTime > 0f)
            {
                _transitionTime -= Time.unscaledDeltaTime;
                // Override tweens both values from where they were to the new target, with no fade
                // through zero.
                if (Override)
                {
                    float time = Mathf.Clamp01(1f - _transitionTime);
                    // Cosine ease-in-out: 0 maps to 0, 0.5 to 0.5 and 1 to 1, slow at both ends.
                    time = -(Mathf.Cos(Mathf.PI * time) - 1) / 2f;
                    _dimMaterial.SetFloat("_Dim", Mathf.Lerp(_lastTargetScale, _targetScale, time));
                    _dimMaterial.SetVector("_Point", Vector2.Lerp(_lastTargetPos, _targetPos, time));
                    return;
                }

                // A fade-in runs 0 to 1 toward _targetScale; a fade-out runs 1 to 0 from
                // _lastTargetScale, so the old spotlight shrinks at its old point.
                float lerp = _active ? 1 - _transitionTime : _transitionTime;
                lerp = Mathf.Clamp01(lerp);
                lerp = -(Mathf.Cos(Mathf.PI * lerp) - 1) / 2f;
                if (_active)
                {
                    _dimMaterial.SetFloat("_Dim", Mathf.Lerp(0, _targetScale, lerp));
                }
                else
                {
                    _dimMaterial.SetFloat("_Dim", Mathf.Lerp(0, _lastTargetScale, lerp));
                }

                // Once fully faded out, the spotlight jumps to the new point, and the new scale
                // becomes the start value for the next fade-out.
                if (lerp <= 0.001f)
                {
                    _dimMaterial.SetVector("_Point", _targetPos);
                    _lastTargetScale = _targetScale;
                }
            }
        }

        public void SetPositionAndScale(Vector2 screenPos, float scale)
        {
            LastScreenPos = screenPos;
            _targetPos = screenPos;
            if (_lastTargetScale < 0)
            {
                _lastTargetScale = scale;
            }
            else
            {
                // Later calls start from the size currently on screen, so a fade cut off halfway
                // continues from there.
                _lastTargetScale = _dimMaterial.GetFloat("_Dim");
            }

            _targetScale = scale;
            // A shown spotlight gets a fresh one-second fade-out; with _active cleared below,
            // Update then treats the delay as running.
            if (_active)
            {
                _transitionTime = 1f;
            }

            _active = false;
            _delay = 1.5f;
            _stop = false;
        }

        public void SetOverride(Vector2 screenPos, float scale)
        {
            Override = true;
            LastScreenPos = screenPos;

            if (_lastTargetPos == Vector2.zero)
            {
                _lastTargetPos = screenPos;
            }
            else
            {
                _lastTargetPos = _dimMaterial.GetVector("_Point");
            }

            _targetPos = screenPos;
            if (_lastTargetScale < 0)
            {
                _lastTargetScale = scale;
            }
            else
            {
                _lastTargetScale = _dimMaterial.GetFloat("_Dim");
            }

            _targetScale = scale;
            if (_active)
            {
                _transitionTime = 1;
            }
        }

        /// <summary>
        /// Returns to the normal delayed flow, so the spotlight fades in at the current target
        /// after 1.5 s.
        /// </summary>
        public void ResetOverride()
        {
            if (_active)
            {
                _transitionTime = 1;
            }

            Override = false;
            _delay = 1.5f;
            _stop = false;
        }


        /// <summary>
        /// Takes effect only in Update, once the delay is over and no spotlight is active.
        /// </summary>
        public void DeactivateAfterFadeOut()
        {
            _deactivate = true;
        }

        /// <summary>
        /// _stop keeps Update from starting the delay or a fade-in, though a shown spotlight still
        /// fades out.
        /// </summary>
        public void Pause()
        {
            _stop = true;
            if (_active)
            {
                _transitionTime = 1;
            }

            _active = false;
        }
    }
}
