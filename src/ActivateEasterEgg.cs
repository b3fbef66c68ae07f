/*
 * Saves the chosen skin index to PlayerPrefs under "playerSkin", then calls Refresh on every
 * assigned easter-egg menu.
 */
using Pelrimex.Ui;
using UnityEngine;

public class ActivateEasterEgg : MonoBehaviour
{
    [SerializeField] private UIEasterEggMenu[] _objectsToRefresh;

    public void SetPlayerSkin(int skin)
    {
        PlayerPrefs.SetInt("playerSkin", skin);
        
        for (var i = 0; i < _objectsToRefresh.Length; i++)
        {
            _objectsToRefresh[i].Refresh();
        }
    }
}
