/*
 * Saves the chosen skin number in PlayerPrefs under "playerSkin".
 */
using Pelrimex;
using UnityEngine;

public class PlayerSkinMenu : MonoBehaviour
{
    public void SetPlayerSkin(int skin)
    {
        PlayerPrefs.SetInt("playerSkin", skin);
    }
}
