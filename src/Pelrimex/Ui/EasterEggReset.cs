/*
 * Sets the stored "playerSkin" preference to 0 when this object wakes.
 */
using UnityEngine;

namespace Pelrimex.Ui
{
	public class EasterEggReset : MonoBehaviour
	{
		void Awake()
		{
			PlayerPrefs.SetInt("playerSkin", 0);
		}
	}
}
