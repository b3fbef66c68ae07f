/*
 * Fills one grid button with a localized name term, a two-digit number, star icons and a click
 * callback. The name comes from the story data when given, and otherwise from the world's level
 * name list. Worlds above 3 use the hard star set.
 */
using System;
using Pelrimex;
using I2.Loc;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class LevelSelectButton : MonoBehaviour
{
    [SerializeField] private TextMeshProUGUI _number;
    [SerializeField] private GameObject[] _starsEmpty;
    [SerializeField] private GameObject[] _starsFilled;
    
    [SerializeField] private GameObject[] _starsHardEmpty;
    [SerializeField] private GameObject[] _starsHardFilled;
    [SerializeField] private Localize _levelName;
    [SerializeField] private Button _button;


    //level is 0 indexed
    public void Set(int world, int level, int stars = 0, Action<int> onClick = null, StoryLevelData storyData = null)
    {
        var isStoryLevel = storyData != null;
        // For normal levels, world and level must be valid indices into WorldList.
        var key = isStoryLevel ? $"Story/{storyData.TitleTerm}" : $"Levels/{GlobalManager.WorldList.Worlds[world].LevelNames[level]}";
        _levelName.SetTerm(key);
        // Level index 0 displays as "01". Story buttons show no number.
        _number.text = isStoryLevel ? "" : $"{level + 1:D2}";
        
        // All four star arrays need at least as many entries as _starsEmpty.
        for (int i = 0; i < _starsEmpty.Length; i++)
        {
            _starsEmpty[i].SetActive(i >= stars && world < 4);
            _starsFilled[i].SetActive(i < stars && world < 4);
            
            _starsHardEmpty[i].SetActive(i >= stars && world > 3);
            _starsHardFilled[i].SetActive(i < stars && world > 3);
        }

        // Old listeners are removed first, so calling Set again never stacks callbacks. A null
        // onClick leaves the button with no handler.
        _button.onClick.RemoveAllListeners();
        if (onClick != null)
        {
            _button.onClick.AddListener(() => onClick(level));
        }
    }
}
