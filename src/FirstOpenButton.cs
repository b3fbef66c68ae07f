/*
 * On enable, shows the _onFirst objects and hides _onElse when the save has no worlds or its first
 * world has no stars, and does the reverse otherwise. PlayFirst calls LoadLevel(0, 0).
 */
using Pelrimex;
using UnityEngine;

public class FirstOpenButton : MonoBehaviour
{
    [SerializeField] private GameObject[] _onFirst;
    [SerializeField] private GameObject[] _onElse;

    private void OnEnable()
    {
        // Short-circuiting the || operator avoids indexing Worlds when the array is empty.
        var isFirstPlay = SaveManager.Current.Worlds.Length == 0
                          || SaveManager.Current.Worlds[0].Stars.Count == 0;

        foreach (var o in _onFirst)
        {
            o.SetActive(isFirstPlay);
        }

        foreach (var o in _onElse)
        {
            o.SetActive(!isFirstPlay);
        }
    }

    public void PlayFirst()
    {
        GlobalManager.AddressableManager.LoadLevel(0, 0);
    }
}
