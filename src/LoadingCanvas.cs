/*
 * Fades a loading overlay in and out toward Target and fills its bar from the static Progress
 * value. When both Target and Alpha reach zero, the object deactivates itself and resets the shown
 * progress, so the next load starts its bar from empty.
 */
using UnityEngine;
using UnityEngine.UI;

public class LoadingCanvas : MonoBehaviour {
    [SerializeField] private CanvasGroup canvasGroup;
    [SerializeField] private Image _loadingBar;

    public static string ProgressMessage;
    public static float Progress;

    public float Alpha { get; private set; } = 1;
    public float Target { get; set; } = 1;

    private float _progressShown;

    private void OnDisable() {
        ProgressMessage = null;
    }

    private void Update() {
        // Fading in runs at twice the speed of fading out, and unscaled time keeps the fade moving
        // when the time scale is zero.
        float speed = Target > Alpha ? 10 : 5;
        Alpha = Mathf.MoveTowards(Alpha, Target, Time.unscaledDeltaTime * speed);
        canvasGroup.alpha = Alpha;

        if (Target <= 0 && Alpha <= 0) {
            gameObject.SetActive(false);
            _progressShown = 0;
        } else {
            if (_progressShown < Progress) {
                // Closes a fraction of the gap each frame, so the bar eases in and never moves
                // backward. For example, a gap of 0.5 at 0.02 s adds 0.01.
                _progressShown += Mathf.Max((Progress - _progressShown) * Time.unscaledDeltaTime, 0);
            }
            
            _loadingBar.fillAmount = _progressShown;
        }
    }
}
