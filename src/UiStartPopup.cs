/*
 * Drives the start-of-level, start-of-round and pause banners. ShowLevelPopup and ShowRoundPopup
 * each pick one panel, fill its text, then run a timed ShowPopup through MEC and wait on it.
 * _bannerHandle is shared, so starting a banner or pausing kills the one already running. A caller
 * waiting on a killed banner also stops waiting.
 */
using System.Collections.Generic;
using Pelrimex.Engine;
using I2.Loc;
using MEC;
using UnityEngine;

public class UiStartPopup : MonoBehaviour
{
    [SerializeField] private GameObject _levelPopup;
    [SerializeField] private GameObject _roundPopup;
    [SerializeField] private GameObject _pausePopup;
    [SerializeField] private GameObject _blocker;
    [SerializeField] private Localize _levelTitle;
    [SerializeField] private TMPro.TextMeshProUGUI _levelParText;
    [SerializeField] private TMPro.TextMeshProUGUI _roundParText;
    [SerializeField] private LocalizationParamsManager _roundNumber;
    [SerializeField] private LocalizationParamsManager _realmParams;
    [SerializeField] private LocalizationParamsManager _realmParamsLandscape;
    [SerializeField] private Localize _levelTitleLandscape;
    private CoroutineHandle _bannerHandle;
    private bool _quitEarly;

    /// <summary>
    /// Shows the banner for the given seconds of scaled game time or until QuitEarly, then hides
    /// the whole object.
    /// </summary>
    private IEnumerator<float> ShowPopup(float seconds)
    {
        // The flag is cleared here, so a QuitEarly made before this banner starts does not cut it
        // short.
        _quitEarly = false;
        gameObject.SetActive(true);
        for (float t = 0; t < seconds && !_quitEarly; t += Time.deltaTime)
        {
            yield return float.NegativeInfinity;
        }

        gameObject.SetActive(false);
    }

    /// <summary>
    /// Hides at once; the running ShowPopup sees the flag on its next step and exits.
    /// </summary>
    public void QuitEarly()
    {
        _quitEarly = true;
        gameObject.SetActive(false);
    }

    /// <summary>
    /// Only fills the landscape labels and finishes on its first step.
    /// </summary>
    public IEnumerator<float> ShowLevelInfo(Game game)
    {
        string title = game.World < 0 ? "LevelSelect/Level_Test_title" : $"Levels/{Pelrimex.GlobalManager.WorldList.Worlds[game.World].LevelNames[game.Level]}";
        string worldKey = $"LevelSelect/World_{(game.World > 3 ? game.World - 3 : game.World)}_Title";
        _realmParamsLandscape.SetParameterValue("LEVEL", $"{game.Level + 1}");
        _realmParamsLandscape.SetParameterValue("REALM", LocalizationManager.GetTermTranslation(worldKey));
        _levelTitleLandscape.SetTerm(title);
        yield break;
    }

    public void PauseBanner(bool paused)
    {
        if (Timing.IsValidAndRunning(_bannerHandle))
        {
            Timing.KillCoroutines(_bannerHandle);
        }

        // Pausing hides the blocker and shows this object with only the pause panel; unpausing
        // shows the blocker and hides the whole object.
        _blocker.SetActive(!paused);
        gameObject.SetActive(paused);
        _pausePopup.SetActive(paused);

        if (!paused)
            return;

        _levelPopup.SetActive(false);
        _roundPopup.SetActive(false);
    }

    public IEnumerator<float> ShowLevelPopup(Game game)
    {
        _pausePopup.SetActive(false);
        _levelPopup.SetActive(true);
        _roundPopup.SetActive(false);
        // A negative world marks a test level with a fixed title; otherwise the level name comes
        // from the world list by world and level index.
        string title = game.World < 0 ? "LevelSelect/Level_Test_title" : $"Levels/{Pelrimex.GlobalManager.WorldList.Worlds[game.World].LevelNames[game.Level]}";
        string worldKey = $"LevelSelect/World_{(game.World > 3 ? game.World - 3 : game.World)}_Title";

        if (_levelTitle)
        {
            _levelTitle.SetTerm(title);
        }
        if (_realmParams)
        {
            _realmParams.SetParameterValue("LEVEL", $"{game.Level + 1}");
            _realmParams.SetParameterValue("REALM", LocalizationManager.GetTermTranslation(worldKey));
        }
        _levelParText.text = $"{game.Par} = ";

        if (Timing.IsValidAndRunning(_bannerHandle))
        {
            Timing.KillCoroutines(_bannerHandle);
        }

        // Three seconds of game time, or less if QuitEarly is called; the loop below returns once
        // the banner ends or is killed.
        _bannerHandle = Timing.RunCoroutine(ShowPopup(3));
        while (Timing.IsValidAndRunning(_bannerHandle))
        {
            yield return float.NegativeInfinity;
        }
    }

    public IEnumerator<float> ShowRoundPopup(Game game)
    {
        _pausePopup.SetActive(false);
        _levelPopup.SetActive(false);
        _roundPopup.SetActive(true);
        _roundNumber.SetParameterValue("ROUND", $"{game.RoundCounter}");
        _roundParText.text = $"{game.Par} = ";

        if (Timing.IsValidAndRunning(_bannerHandle))
        {
            Timing.KillCoroutines(_bannerHandle);
        }

        // Works like the level banner but lasts two seconds, with the round counter filled in.
        _bannerHandle = Timing.RunCoroutine(ShowPopup(2));
        while (Timing.IsValidAndRunning(_bannerHandle))
        {
            yield return float.NegativeInfinity;
        }
    }
}
