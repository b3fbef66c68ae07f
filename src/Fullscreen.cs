/*
 * Syncs a toggle with fullscreen state. The toggle's starting value is read from PlayerPrefs,
 * defaulting to fullscreen. Each change saves the new value and switches the resolution. The
 * windowed size is remembered before going fullscreen and restored when leaving.
 */
using UnityEngine;
using UnityEngine.UI;

public class Fullscreen : MonoBehaviour
{
    private const string WindowedWidthKey = "WindowedWidth";
    private const string WindowedHeightKey = "WindowedHeightKey";

    private bool _fullscreen;
    [SerializeField] private Toggle _fullscreenToggle;

    private void Awake()
    {
        _fullscreen = PlayerPrefs.GetInt("Screenmanager Is Fullscreen mode", 1) == 1;

        _fullscreenToggle.isOn = _fullscreen;

        _fullscreenToggle.onValueChanged.AddListener(Toggle);
    }

    private void Toggle(bool newValue)
    {
        _fullscreen = newValue;
        PlayerPrefs.SetInt("Screenmanager Is Fullscreen mode", newValue ? 1 : 0);

        if (newValue)
        {
            // Saved before switching so the window can return to this size. If nothing was saved,
            // leaving fullscreen falls back to the current screen size.
            PlayerPrefs.SetInt(WindowedWidthKey, Screen.width);
            PlayerPrefs.SetInt(WindowedHeightKey, Screen.height);

            // Fullscreen uses the native resolution of the display that the main camera renders
            // to.
            var monitor = Display.displays[Camera.main.targetDisplay];

            var width  = monitor.systemWidth;
            var height = monitor.systemHeight;
            
            Debug.Log($"Fullscreen set on display, resolution: {width}, {height}");

            Screen.SetResolution(width, height, true);
        }
        else
        {
            Screen.SetResolution(PlayerPrefs.GetInt(WindowedWidthKey, Screen.width), PlayerPrefs.GetInt(WindowedHeightKey, Screen.height), false);
        }
    }
}
