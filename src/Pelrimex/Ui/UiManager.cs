/*
 * Connects the level's UI widgets to the game loop. Buttons raise the On* events for the owning
 * code, and LoadGame pushes a Game's board, inventory and HUD values into the widgets. MEC
 * coroutines such as SetGameState sequence play and stop transitions across the fuse, drawer, aim
 * display and banners. Inventory work is delegated to UiInventoryManager, whose CanPressPlay gates
 * Play. Time speed is held as a slider index from 0 to 2 mapped to scales 1, 2 and 4, and
 * background dimming follows SettingsManager while the object is enabled.
 */
using System;
using System.Collections.Generic;
using Pelrimex.Data;
using Pelrimex.Engine;
using I2.Loc;
using MEC;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Pelrimex.Ui
{
    public class UiManager : MonoBehaviour
    {
        [SerializeField]
        private UiInventoryManager _uiInventoryManager;
        [SerializeField]
        private UiPlayAreaZoom _uiPlayAreaZoom;
        [SerializeField]
        private UiPlayGridController _playGrid;
        [SerializeField]
        private UiFuse _uiFuse;
        [SerializeField]
        private UiLogArea _uiLog;
        [SerializeField]
        private TextMeshProUGUI _aimCounter;
        [SerializeField]
        private TextMeshProUGUI _aimDecimals;
        [SerializeField]
        private UiAnimateBetween _aimDecimalAnimate;
        [SerializeField]
        private Slider _timeSlider;
        [SerializeField]
        private LocalizationParamsManager _timeParams;
        [SerializeField]
        private UiTopBar _uiTopPar;
        [SerializeField]
        private GameObject _nextLevelObj;
        [SerializeField]
        private UiWinLossScreen _winLossScreen;
        [SerializeField]
        private UiOptionsMenu _optionsMenu;
        [SerializeField]
        private UiStartPopup _banner;

        [SerializeField]
        private Image _playButtonImage;
        [SerializeField]
        private Sprite _playSprite;
        [SerializeField]
        private Sprite _pauseSprite;

        [SerializeField] private UITutorialDim _uiTutorialDim;
        [SerializeField] private CanvasGroup _backgroundDim;

        [SerializeField] private GameObject _landscapeTutorialPopup1;
        [SerializeField] private GameObject _landscapeTutorialPopup2;
        [SerializeField] private GameObject _landscapeTutorialPopup3;
        [SerializeField] private GameObject _landscapeTutorialPopup4;

        /// <summary>
        /// Carries the chosen time scale, 1, 2 or 4, not the slider index.
        /// </summary>
        public event Action<float>? OnTimeSliderChanged;
        public event Action? OnPlay;
        public event Action? OnNextLevel;
        public event Action? OnPrevLevel;
        public event Action? OnRestartLevel;


        private void Awake()
        {
            // Applies the saved dim once at start; later changes arrive through the OnEnable
            // subscription.
            _timeSlider.onValueChanged.AddListener(TimeSliderChanged);
            SetBackgroundDim();
        }

        /// <summary>
        /// The subscription to this static event is paired with removal in OnDisable, so a disabled
        /// or destroyed manager is not called.
        /// </summary>
        private void OnEnable()
        {
            SettingsManager.OnBackgroundDimChanged += SetBackgroundDim;
        }

        private void OnDisable()
        {
            SettingsManager.OnBackgroundDimChanged -= SetBackgroundDim;
        }

        /// <summary>
        /// In the tutorial, Play stays refused until the inventory manager reports an emptied
        /// drawer.
        /// </summary>
        public void Play()
        {
            if (!_uiInventoryManager.CanPressPlay)
                return;
            SettingsManager.SetShouldStopIdles(true);
            OnPlay?.Invoke();
        }

        /// <summary>
        /// Maps the slider index to a scale: 0 gives 1, 1 gives 2, 2 gives 4, and anything else
        /// gives 1, so 1.6 rounds to 2 and gives 4. The scale is shown through the localized SPEED
        /// parameter, saved to settings and raised to listeners.
        /// </summary>
        public void TimeSliderChanged(float indexF)
        {
            var index = Mathf.RoundToInt(indexF);
            var scale = index switch
            {
                0 => 1,
                1 => 2,
                2 => 4,
                _ => 1,
            };
            _timeParams.SetParameterValue("SPEED", scale.ToString(), true);
            SettingsManager.SetTimeScale(scale);
            Debug.Log($"set to {scale}");

            OnTimeSliderChanged?.Invoke(scale);
        }

        /// <summary>
        /// Inverse of TimeSliderChanged for restoring a known scale: 4 gives index 2, and unknown
        /// scales give index 0. SetValueWithoutNotify keeps the slider from calling
        /// TimeSliderChanged, so settings are not written back here.
        /// </summary>
        public void TimeSliderSetFromScale(float value)
        {
            Debug.Log($"scale = {value}");
            var scale = Mathf.RoundToInt(value);
            var index = scale switch
            {
                1 => 0,
                2 => 1,
                4 => 2,
                _ => 0,
            };
            Debug.Log($"index = {index}");
            _timeSlider.SetValueWithoutNotify(index);
            _timeParams.SetParameterValue("SPEED", scale.ToString(), true);
            OnTimeSliderChanged?.Invoke(scale);
        }

        public void NextLevel()
        {
            OnNextLevel?.Invoke();
        }

        public void PrevLevel()
        {
            OnPrevLevel?.Invoke();
        }


        public void RestartLevel()
        {
            OnRestartLevel?.Invoke();
        }

        public void ExitToLevelSelect()
        {
            GlobalManager.AddressableManager.LoadMainMenu();
        }


        public void LoadGame(Game game, Inventory referenceInventory, bool hardReset, bool actualReset)
        {
            _optionsMenu.LoadGame(game);
            // World 0 levels 0 and 1 run the inventory in tutorial mode.
            _uiInventoryManager.SetInventory(
                game.World == 0 && game.Level < 2,
                game.Sequence,
                game.Drawer,
                referenceInventory,
                game.LockedSequences,
                game.LockedActions,
                game.DrawerWidths);
            // The dim shows on a hard reset of world 0 levels 0 to 3, but when actualReset is set
            // it shows only for levels 0 to 2.
            _uiTutorialDim.gameObject.SetActive(hardReset && game.World == 0 && game.Level < 4 && (!actualReset || game.Level <= 2));

            // Each of world 0's first four levels has its own popup under a shared parent, shown
            // on a hard reset that is not an actual reset; this method only turns popups on.
            if (game.Level < 4 && !actualReset && hardReset && game.World == 0)
            {
                _landscapeTutorialPopup1.transform.parent.gameObject.SetActive(true);

                if (game.Level == 0)
                {
                    _landscapeTutorialPopup1.SetActive(true);
                }
                else if (game.Level == 1)
                {
                    _landscapeTutorialPopup2.SetActive(true);
                }
                else if (game.Level == 2)
                {
                    _landscapeTutorialPopup3.SetActive(true);
                }
                else if (game.Level == 3)
                {
                    _landscapeTutorialPopup4.SetActive(true);
                }
            }

            // Only a hard reset resizes the play grid and resets the zoom; the rest below runs on
            // every load.
            if (hardReset)
            {
                _playGrid.SetSize(game.Playfield.Width, game.Playfield.Height);
                _uiPlayAreaZoom.ResetZoom();
            }

            // The remaining steps return the HUD to its pre-play state: no active slot, decimals
            // hidden, round shown 1-based, Play icon, and the fuse reset and unlit.
            _aimCounter.text = $"{game.Playfield.AimY}";
            _playGrid.ActiveCellController.SetActive((game.Playfield.AimX, game.Playfield.AimY));
            _uiInventoryManager.SetActiveIndex(-1);
            _aimDecimalAnimate.SetState(false);
            _nextLevelObj.SetActive(false);
            _uiTopPar.SetPar(game.Par);
            _uiTopPar.SetRound(game.RoundCounter + 1);
            ShowPlayButton(true);
            // Opening the drawer reapplies lock visuals from the sets SetInventory just stored, so
            // it has to come after that call.
            _uiInventoryManager.SetDrawerState(true);
            _uiFuse.JumpToStart();
            _uiFuse.SetBurning(false);
            _winLossScreen.gameObject.SetActive(false);
        }

        /// <summary>
        /// Splits y into a whole part and hundredths, so y = 3.47 gives "3" and then the culture's
        /// decimal separator plus "47". The highlighted cell rounds half up, so x = 2.5 selects
        /// column 3.
        /// </summary>
        public void SetAim(float x, float y)
        {
            var decimals = (int) (y * 100) % 100;
            _aimCounter.text = $"{(int)y}";
            _aimDecimals.text = System.Globalization.CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator +
                                decimals.ToString("00");
            _playGrid.ActiveCellController?.SetActive(
                (Mathf.FloorToInt(x + 0.5f), Mathf.FloorToInt(y + 0.5f)));
        }

        public void HideAim()
        {
            // (-1, -1) is passed to mean no cell.
            _playGrid.ActiveCellController?.SetActive((-1, -1));
        }

        /// <summary>
        /// An ended game shows the win or loss screen unless InstantTime is set, in which case it
        /// falls through to the normal path. Otherwise the fuse and play icon switch first, then
        /// the drawer animation runs to completion, then the aim decimals change, and stopping ends
        /// with the round popup. Waits divide by TimeScale, so at scale 2 the 0.3 s pause lasts
        /// 0.15 s.
        /// </summary>
        public IEnumerator<float> SetGameState(RuntimeData runtimeData, bool playing, Game game)
        {
            if (!runtimeData.InstantTime && game.State != GameState.Playing)
            {
                if (game.State == GameState.Won)
                {
                    _winLossScreen.gameObject.SetActive(true);
                    // CancelWith ties the coroutine to the screen's object so it stops along with
                    // it.
                    Timing.RunCoroutine(_winLossScreen.ShowWin(game.Stars)
                        .CancelWith(_winLossScreen.gameObject));
                }
                else
                {
                    _winLossScreen.gameObject.SetActive(true);
                    Timing.RunCoroutine(_winLossScreen.ShowLoss().CancelWith(_winLossScreen.gameObject));
                }

                yield break;
            }

            _winLossScreen.gameObject.SetActive(false);
            _uiInventoryManager.SetActiveIndex(-1);
            if (playing)
            {
                _uiFuse.JumpToStart();
                _uiFuse.SetBurning(true);
                ShowPlayButton(false);
                yield return Timing.WaitForSeconds(0.3f / runtimeData.TimeScale);
            }
            else
            {
                _uiFuse.SetBurning(false);
                ShowPlayButton(true);
            }

            yield return Timing.WaitUntilDone(
                Timing.RunCoroutine(_uiInventoryManager.PlaymodeChanged(runtimeData, playing)));
            _aimDecimalAnimate.Initialize(runtimeData);
            _aimDecimalAnimate.SetState(playing, false);
            yield return Timing.WaitForSeconds(0.5f / runtimeData.TimeScale);

            if (!playing)
            {
                yield return Timing.WaitUntilDone(Timing.RunCoroutine(_banner.ShowRoundPopup(game)));
            }
        }

        public void ShowEnemyBar(EnemyInfoData? enemy)
        {
            _uiInventoryManager.SetEnemyInfo(enemy);
        }

        /// <summary>
        /// Clears the highlight, waits for the fuse to reach the slot's position, then highlights
        /// the slot, so the highlight never runs ahead of the fuse.
        /// </summary>
        public IEnumerator<float> SetActiveIndex(RuntimeData runtimeData, int slot, int count)
        {
            _uiInventoryManager.SetActiveIndex(-1);
            yield return Timing.WaitUntilDone(Timing.RunCoroutine(_uiFuse.SetPosition(runtimeData, slot, count)));
            _uiInventoryManager.SetActiveIndex(slot);
        }

        public IEnumerator<float> RaiseLoop(RuntimeData runtimeData, int slot)
        {
            return _uiInventoryManager.RaiseLoop(runtimeData, slot);
        }

        public IEnumerator<float> HideItem(RuntimeData runtimeData, int slot)
        {
            return _uiInventoryManager.HideItem(runtimeData, slot);
        }

        /// <summary>
        /// The next-level button appears only on victory, and the fuse stops either way.
        /// </summary>
        public void EndGame(bool victory)
        {
            _uiLog.EndGame(victory);
            if (victory)
                _nextLevelObj.SetActive(true);
            _uiFuse.SetBurning(false);
        }

        public IEnumerator<float> StartFinalSegment(RuntimeData runtimeData)
        {
            yield return Timing.WaitUntilDone(Timing.RunCoroutine(_uiFuse.SetPositionEnd(runtimeData, true)));
        }

        /// <summary>
        /// Only the sprite changes and nothing is disabled here; Play checks CanPressPlay itself.
        /// </summary>
        public void ShowPlayButton(bool showPlay)
        {
            Debug.Log($"Showing: {showPlay}");
            _playButtonImage.sprite = showPlay ? _playSprite : _pauseSprite;

        }

        public void ShowPauseBanner(bool showPause)
        {
            _banner.PauseBanner(showPause);
        }

        /// <summary>
        /// Round 0 gets the level popup, and later rounds get the round popup.
        /// </summary>
        public IEnumerator<float> ShowBanner(Game game)
        {
            if (game.RoundCounter != 0)
            {
                return _banner.ShowRoundPopup(game);
            }
            
            return _banner.ShowLevelPopup(game);
        }

        public IEnumerator<float> SetLandscapeLevelInfo(Game game)
        {
            return _banner.ShowLevelInfo(game);
        }

        /// <summary>
        /// Called at Awake and whenever SettingsManager reports a dim change while this object is
        /// enabled.
        /// </summary>
        public void SetBackgroundDim()
        {
            _backgroundDim.alpha = SettingsManager.BackgroundDim;
        }
    }
}
