/*
 * Fills the options menu's localized labels for a game. Every params manager gets the par number,
 * the one-based level number and the realm title, and every name label gets the level name term;
 * empty slots are skipped.
 */
using Pelrimex.Engine;
using I2.Loc;
using UnityEngine;

public class UiOptionsMenu : MonoBehaviour
{
    [SerializeField] private Localize[] _levelName;
    [SerializeField] private LocalizationParamsManager _par;
    [SerializeField] private LocalizationParamsManager[] _realmParams;

    public void LoadGame(Game game)
    {
        _par.SetParameterValue("ParNumber", $"{game.Par}");
        // Worlds above 3 reuse the title of the world three lower, so world 5 reads World_2_Title.
        string worldKey = $"LevelSelect/World_{(game.World > 3 ? game.World - 3 : game.World)}_Title";
        foreach (var realmParams in _realmParams)
        {
            if (realmParams)
            {
                realmParams.SetParameterValue("LEVEL", $"{game.Level+1}");
                realmParams.SetParameterValue("REALM", LocalizationManager.GetTermTranslation(worldKey));
            }
        }

        string levelKey = game.World < 0 ? "LevelSelect/Level_Test_title" : $"Levels/{Pelrimex.GlobalManager.WorldList.Worlds[game.World].LevelNames[game.Level]}";

        foreach (var levelName in _levelName)
        {
            if (levelName)
            {
                levelName.SetTerm(levelKey);
            }
        }
    }
}
