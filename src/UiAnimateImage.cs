/*
 * Loops a sprite list on a UI Image at a fixed frame rate taken from Time.time, so instances
 * showing the same sprites stay in phase. SetSprites swaps the list, and SetPivotAndSize fits the
 * rect to the first sprite.
 */
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Image))]
public class UiAnimateImage : MonoBehaviour
{
    [SerializeField] private Sprite[] _sprites;
    [SerializeField] private float _framerate;
    [SerializeField] private Image _image;

    private int _prevIndex;

    private void Reset()
    {
        _framerate = 12;
        _image = GetComponent<Image>();
    }

    private void Update()
    {
        if (_sprites.Length == 0)
        {
            return;
        }

        float animationTime = _sprites.Length / _framerate;
        // The position within one loop picks the frame: 6 sprites at 12 fps loop every 0.5 s, and
        // at Time.time 1.3 that gives 0.3 / 0.5 · 6 = 3.6, so index 3.
        int index = Mathf.FloorToInt((Time.time % animationTime) / animationTime * _sprites.Length);

        if (index == _prevIndex)
        {
            return;
        }

        _prevIndex = index;
        _image.sprite = _sprites[index];
    }

    public void SetSprites(Sprite[] animatedSprite)
    {
        _sprites = animatedSprite ?? new Sprite[0];
        _image.sprite = _sprites.Length > 0 ? _sprites[0] : null;
        // -1 never matches a real index, so the next Update reassigns the frame.
        _prevIndex = -1;
    }

    internal void SetPivotAndSize(float pixelsPerUnit)
    {
        RectTransform rect = _image.GetComponent<RectTransform>();
        Sprite sample = _sprites[0];
        rect.pivot = new Vector2(sample.pivot.x / sample.rect.width, sample.pivot.y / sample.rect.height);
        // Needs at least one sprite; a 32×48 sprite at 16 pixels per unit with pixelsPerUnit 32
        // gives sizer 0.5 and a 64×96 rect.
        float sizer = (sample.pixelsPerUnit / pixelsPerUnit);
        rect.sizeDelta = new Vector2(sample.rect.width, sample.rect.height) / sizer;
    }

    public void SetFramerate(int framerate)
    {
        _framerate = framerate;
    }
}
