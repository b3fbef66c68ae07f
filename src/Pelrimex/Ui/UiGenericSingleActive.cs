/*
 * Keeps at most one key active, calling the supplied callbacks to activate a new key and
 * deactivate the previous one. Exceptions from either callback are logged rather than thrown, so a
 * failing item does not stop the switch.
 */
using System;
using UnityEngine;

namespace Pelrimex.Ui
{
  public class UiGenericSingleActive<T> where T : struct
  {
    T? _activeKey;
    Action<T> _setActive;
    Action<T> _setUnactive;

    public UiGenericSingleActive(Action<T> setActive, Action<T> setUnactive)
    {
      _setActive = setActive;
      _setUnactive = setUnactive;
    }

    public void SetActive(T key)
    {
      if (_activeKey != null)
      {
        // Requesting the key that is already active calls neither callback.
        if (_activeKey.Value.Equals(key))
          return;
        try
        {
          _setUnactive?.Invoke(_activeKey.Value);
        }
        catch (Exception e)
        {
          Debug.LogError($"Failed to deactivate item with key {_activeKey}");
          Debug.LogException(e);
        }
        // Cleared even if the deactivation threw, as in DeactivateAll.
        _activeKey = null;
      }
      try
      {
        _setActive(key);
        // Recorded only when activation succeeds; on failure no key is recorded.
        _activeKey = key;
      }
      catch (Exception e)
      {
        Debug.LogError($"Failed to activate item with key {key}");
        Debug.LogException(e);

      }
    }

    /// <summary>
    /// Deactivates the current key, if there is one, and leaves nothing active.
    /// </summary>
    public void DeactivateAll()
    {
      if (_activeKey == null)
        return;
      try
      {
        _setUnactive?.Invoke(_activeKey.Value);
      }
      catch (Exception e)
      {
        Debug.LogError($"Failed to deactivate item with key {_activeKey}");
        Debug.LogException(e);
      }
      _activeKey = null;
    }
  }
}
