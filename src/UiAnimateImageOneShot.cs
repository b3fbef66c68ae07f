/*
 * Plays a sprite list once on a UI Image and then hides it; the image is also hidden on enable and
 * by Clear. The playback coroutine runs at _framerate times the RuntimeData time scale and follows
 * scale changes while it plays.
 */
using System.Collections.Generic;
using Pelrimex.Data;
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Image))]
public class UiAnimateImageOneShot : MonoBehaviour
{
    [SerializeField] private Sprite[] _sprites;
    [SerializeField] private float _framerate;
    [SerializeField] private Image _image;

    private void Reset()
    {
        _framerate = 12;
        _image = GetComponent<Image>();
    }

    private void OnEnable()
    {
        _image.enabled = false;
    }

    public void Clear()
    {
        _image.enabled = false;
    }

    public IEnumerator<float> AnimateRoutine(RuntimeData data)
    {
        Debug.Log($"{_sprites.Length}");
        // Nothing is shown when there are no sprites or when InstantTime is set on the
        // RuntimeData.
        if (_sprites.Length == 0 || data.InstantTime)
        {
            yield break;
        }

        _image.enabled = true;

        float speed = data.TimeScale * _framerate;
        // Keeps speed in step with time scale changes mid-play; the handler is removed after
        // playback.
        System.Action<float> onTimeScale = (timeScale) => speed = timeScale * _framerate;
        data.TimeScaleChanged += onTimeScale;
        int prevFrame = -1;
        // t counts frames: 8 sprites at 12 fps and TimeScale 2 advance 24 frames per second, so
        // playback finishes in a third of a second, and since t stays below the length, the floor
        // is always a valid index.
        for (float t = 0; t < _sprites.Length;)
        {
            int frame = Mathf.FloorToInt(t);
            if (frame != prevFrame)
            {
                prevFrame = frame;
                _image.sprite = _sprites[frame];
            }

            yield return float.NegativeInfinity;
            t += Time.deltaTime * speed;
        }


        _image.sprite = _sprites[_sprites.Length - 1];
        _image.enabled = false;
        data.TimeScaleChanged -= onTimeScale;
    }
}
