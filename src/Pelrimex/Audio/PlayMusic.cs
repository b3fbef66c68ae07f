/*
 * Lets a scene object request a music track and a lowpass state from MusicManager, either through
 * its public methods or automatically each time it is enabled.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Pelrimex.Audio
{
    public class PlayMusic : MonoBehaviour
    {
        [SerializeField] private MusicManager.MusicType Track;
        [SerializeField] private bool _playOnAwake;
        [SerializeField] private bool _lowpassOnAwake;
        [SerializeField] private bool _lowpassEnabled;

        public void SetLowpass(bool lowpass) {
            MusicManager.Instance.SetLowpass(lowpass);
        }

        public void PlayTrack() {
            MusicManager.Instance.ChangeSong(Track);
        }
        /// <summary>
        /// OnEnable runs on every enable, so re-enabling the object repeats these requests;
        /// ChangeSong ignores a track already playing.
        /// </summary>
        private void OnEnable()
        {
            if (Track != MusicManager.MusicType.None && _playOnAwake)
            {
                PlayTrack();
            }
            if (_lowpassOnAwake)
			{
                SetLowpass(_lowpassEnabled);
            }
        }
	}
}
