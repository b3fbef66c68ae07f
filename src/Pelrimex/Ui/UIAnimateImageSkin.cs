/*
 * When the saved "playerSkin" preference equals _playerSkin, the animated image's sprites are
 * replaced with this skin's set. The image is then sized from the canvas scaler's reference pixels
 * per unit whether or not the skin matched.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Pelrimex.Ui
{
  public class UIAnimateImageSkin : MonoBehaviour
  {
    [SerializeField] private UiAnimateImage _animateImage;
    [SerializeField] private Sprite[] _sprites;
    [SerializeField] private int _playerSkin;
    [SerializeField] private CanvasScaler _canvasScaler;

    private void Start()
    {
      if (PlayerPrefs.GetInt("playerSkin", 0) == _playerSkin)
      {
        _animateImage.SetSprites(_sprites);
      }
      _animateImage.SetPivotAndSize(_canvasScaler.referencePixelsPerUnit);
    }
  }
}
