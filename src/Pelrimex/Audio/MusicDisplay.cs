/*
 * Shows the music player's play or pause state and the current track name, and forwards the UI's
 * play, next and back actions to the MusicManager singleton, which must already exist when this
 * component is enabled.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using I2.Loc;

namespace Pelrimex.Audio
{
    public class MusicDisplay : MonoBehaviour
    {
        [SerializeField] private Sprite _playingSprite;
        [SerializeField] private Sprite _pauseSprite;

        [SerializeField] private TMP_Text _text;
        [SerializeField] private Image _playButton;

        private const string PlayingTerm = "Settings/Playing";
        private const string PausedTerm = "Settings/Paused";

        private void OnEnable()
        {
            // Subscribing on enable and refreshing at once keeps the label correct after any
            // change made while this was disabled.
            MusicManager.Instance.StateChange += UpdateInfo;
            UpdateInfo();
        }

        private void OnDisable()
        {
            MusicManager.Instance.StateChange -= UpdateInfo;
        }

        public void TogglePlay()
        {
            MusicManager.Instance.TogglePause();
        }

        public void Next()
        {
            MusicManager.Instance.Next();
        }

        public void Back()
        {
            MusicManager.Instance.Back();
        }

        private void UpdateInfo()
        {
            _playButton.sprite = (MusicManager.Instance.Paused) ? _pauseSprite : _playingSprite;
            // Paused shows only the translated paused term; playing shows the playing term, a
            // space and the enum name, e.g. WickedWoods1.
            _text.text = (MusicManager.Instance.Paused) ? LocalizationManager.GetTermTranslation(PausedTerm) : $"{LocalizationManager.GetTermTranslation(PlayingTerm)} {MusicManager.Instance.SongName}";
        }
    }
}
