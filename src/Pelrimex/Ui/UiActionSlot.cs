/*
 * Drives one slot's visuals: an item sprite over an optional background sprite, highlight dimming,
 * activation and tutorial overlays, and an animated lock icon. The lock state lives in _isLocked,
 * which AnimateLock sets and OnEnable reads, so re-enabling the object shows the final lock frame
 * without replaying the animation.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Pelrimex.Ui
{
  public struct ActionWithText
  {
    public string DescriptionColor;
    public string DescriptionText;
    public Sprite Image;
    public Sprite Bg;
  }

  public class UiActionSlot : MonoBehaviour
  {
    [SerializeField] private Image _itemImage;
    [SerializeField] private Image _bgImage;
    [SerializeField] private GameObject _actionsActivated;
    [SerializeField] private GameObject _itemsActivated;
    [SerializeField] private GameObject _tutorialActivated;
    [SerializeField] private Image _lockedImage;
    [SerializeField] private Sprite[] _lockedSprites;
    [SerializeField] private UiAnimateImageOneShot _dustRing;

    bool _isLocked = false;

    /// <summary>
    /// Editor-time helper that fills references from fixed child paths under Holder. The tutorial
    /// overlay, lock image and lock sprites are not found here and must be assigned by hand.
    /// </summary>
    void Reset()
    {
      _itemImage = transform.Find("Holder/Action").GetComponentInChildren<Image>(true);
      _bgImage = transform.Find("Holder/ActionBackground").GetComponentInChildren<Image>();
      _actionsActivated = transform.Find("Holder/ActionsActivated").gameObject;
      _itemsActivated = transform.Find("Holder/ItemsActivated").gameObject;
      _dustRing = transform.Find("Holder/DustRing").GetComponent<UiAnimateImageOneShot>();
    }

    public void ResetContent()
    {
      SetHighlight(false);
      SetImage(null, null);
      SetActivated(false);
      SetTutorial(false);
      // Reapplies the current lock state directly, showing its end frame instead of animating.
      OnEnable();
      SetItemPosition(Vector2.zero);
      if (_dustRing != null)
      {
        _dustRing.Clear();
      }
    }

    public void SetHighlight(bool highlight)
    {
      // A highlighted slot is dimmed to alpha 0.25 on both images, while an unhighlighted one is
      // fully opaque.
      Color color = new Color(1, 1, 1, highlight ? 0.25f : 1f);
      _itemImage.color = color;
      _bgImage.color = color;
    }

    public void SetImage(Sprite action, Sprite bg)
    {
      SetItemPosition(Vector2.zero);
      _itemImage.enabled = action != null;
      _itemImage.sprite = action;
      _bgImage.enabled = bg != null;
      _bgImage.sprite = bg;
    }

    public void SetActivated(bool activated)
    {
      if (_actionsActivated == null || _itemsActivated == null) return;
      if (!activated)
      {
        _actionsActivated.SetActive(false);
        _itemsActivated.SetActive(false);
      }
      else
      {
        // The action overlay is used when a background sprite is showing, otherwise the item
        // overlay.
        if (_bgImage.enabled)
          _actionsActivated.SetActive(true);
        else
          _itemsActivated.SetActive(true);

      }
    }

    public void SetTutorial(bool activated)
    {
      if (_tutorialActivated == null) return;
      _tutorialActivated.SetActive(activated);
    }

    private void OnEnable()
    {
      if (_lockedImage == false)
        return;
      _lockedImage.enabled = _isLocked;
      _lockedImage.sprite = _lockedSprites[^1];
    }
    public void SetLocked(bool locked)
    {
      // Requesting the current state does nothing, so the animation only plays on a real change.
      if (_lockedImage == null || _isLocked == locked) return;
      _lockedImage.StopAllCoroutines();
      _lockedImage.enabled = true;
      _lockedImage.StartCoroutine(AnimateLock(locked));
    }

    /// <summary>
    /// Plays the lock sprites forward when locking and backward when unlocking, at twelve frames
    /// per second. The image stays visible during playback and is hidden at the end only when
    /// unlocking.
    /// </summary>
    IEnumerator AnimateLock(bool toLocked)
    {
      _isLocked = toLocked;
      for (int i = 0; i < _lockedSprites.Length; i++)
      {
        _lockedImage.sprite = _lockedSprites[toLocked ? i : _lockedSprites.Length - i - 1];
        yield return new WaitForSeconds(1 / 12f);
      }
      _lockedImage.enabled = toLocked;
    }

    /// <summary>
    /// The pivot shifts opposite to the offset: an offset of (0.1, 0) gives pivot (0.4, 0.5), which
    /// draws the image a tenth of its width further right.
    /// </summary>
    public void SetItemPosition(Vector2 offset)
    {
      ((RectTransform)_itemImage.transform).pivot = new Vector2(0.5f, 0.5f) - offset;
    }


    public IEnumerator<float> PoofAnimation(Pelrimex.Data.RuntimeData data)
    {
      return _dustRing.AnimateRoutine(data);
    }
  }
}
