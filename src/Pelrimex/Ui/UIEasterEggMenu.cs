/*
 * Each time the object is enabled, shows the easter-egg sprite indexed by the saved "playerSkin"
 * preference. The image is hidden when that index is past the end of the array or its slot is
 * empty.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Pelrimex.Ui
{
  public class UIEasterEggMenu : MonoBehaviour
  {
    [SerializeField] private Sprite[] _easterEggSprites;
    [SerializeField] private Image _image;

    private void OnEnable()
    {
      Refresh();
    }
    public void Refresh()
    {
      var skin = PlayerPrefs.GetInt("playerSkin", 0);

      if (_easterEggSprites.Length <= skin)
      {
        _image.enabled = false;
        return;
      }
      if (_easterEggSprites[skin] == null)
      {
        _image.enabled = false;
        return;
      }

      _image.enabled = true;
      _image.sprite = _easterEggSprites[skin];
    }
  }
}
