/*
 * On scene start, picks a world to nudge and, on every start after the first in a session, reopens
 * level select. Reopening lowpasses the music, jumps the menu to the level-select layout, and
 * activates the world group whose range holds the chosen world. It also turns on that group's hard
 * toggle. It then either centres on the saved current level or hands the world to WorldNudger.
 */
using System;
using Pelrimex;
using Pelrimex.Audio;
using Pelrimex.Video;
using UnityEngine;
using UnityEngine.Serialization;

public class MaybeOpenLevelSelect : MonoBehaviour
{
    /// <summary>
    /// One group covers Levels consecutive world indices from StartIndex, together with its
    /// controller and an optional hard toggle.
    /// </summary>
    [Serializable]
    public class WorldObjects
    {
        public GameObject[] ObjectsToEnable;
        public MenuLevelSelectController LevelSelectController;
        public int StartIndex;
        public int Levels;
        public HardModeToggle HardModeToggle;
    }

    [SerializeField] private GameObject _mainMenu;
    
    [SerializeField] private WorldNudger _nudger;
    [SerializeField] private MainMenuAnimations _mainMenuAnimations;
    [SerializeField] private WorldObjects[] _worldObjects;
    private int _toNudge = 0;
    /// <summary>
    /// The flag is static, so it survives scene reloads. The first Start only records the nudge
    /// choice.
    /// </summary>
    private static bool _hasOpenedOnce;
    
    public WorldObjects[] GetWorldObjects() => _worldObjects;

    void Start()
    {
        // −1 means there is no world to nudge.
        _toNudge = -1;
        for (int i = 0; i < SaveManager.Current.Worlds.Length; i++)
        {
            // Picks the first world after index 0 that is not yet nudged and has an unlocked
            // level. World 4 also needs level index 24 of world 3 in its star record.
            if (SaveManager.Current.Worlds[i].Nudged == false
                && (i > 0 
                    && (i != 4 || SaveManager.Current.Worlds[3].Stars.ContainsKey(GlobalManager.WorldList.Worlds[3].LevelNames[24]))
                    && SaveManager.Current.Worlds[i].LevelsUnlocked > 0))
            {
                _toNudge = i;
                break;
            }
        }
        
        if (_hasOpenedOnce == false)
        {
            _hasOpenedOnce = true;
            return;
        }
        
        
        MusicManager.Instance.SetLowpass(true);

        if (_mainMenuAnimations !=  null)
            _mainMenuAnimations.SetInstantOpenLevelMenu();
        
        // With no nudge the saved current world is shown. A nudge of world 1 shows world 0, and
        // any other nudge shows the nudged world.
        int world = _toNudge == -1 ? SaveManager.Current.CurrentWorld :
            _toNudge == 1 ? 0 : _toNudge;
        
        int count = 0;
        for (int i = 0; i < _worldObjects.Length; i++)
        {
            count += _worldObjects[i].Levels;
        }
        
        for (int j = 0; j < count; j++)
        {
            for (int i = 0; i < _worldObjects.Length; i++)
            {
                // For example, StartIndex 3 with Levels 3 matches worlds 3, 4 and 5.
                if (world >= _worldObjects[i].StartIndex && world < _worldObjects[i].StartIndex + _worldObjects[i].Levels)
                {
                    for (int k = 0; k < _worldObjects[i].ObjectsToEnable.Length; k++)
                    {
                        _worldObjects[i].ObjectsToEnable[k].SetActive(true);
                    }

                    if (_worldObjects[i].HardModeToggle != null)
                    {
                        // Hard is set for the matched group whatever the world is, and SetHard
                        // also writes the choice to PlayerPrefs.
                        _worldObjects[i].HardModeToggle.SetHard(true);
                    }

                    if (_toNudge == -1)
                    {
                        _worldObjects[i].LevelSelectController.OpenWorldCenterOnLevel(world,
                            SaveManager.Current.CurrentLevel);
                    }
                    else
                    {
                        _nudger.NudgeWorld(_toNudge, _worldObjects[i]);    
                    }

                    // The world's group is opened or nudged once.
                    return;
                }
            }
        }
    }
}
