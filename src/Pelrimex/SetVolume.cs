using Pelrimex.Audio;
using UnityEngine;

namespace Pelrimex
{
    /// <summary>
    /// Sits beside an AudioSource and applies the volume setting to it: the music volume when the
    /// source is one of the MusicManager's tracks, otherwise the sound-effect volume times the
    /// sound's own volume.
    /// </summary>
    public class SetVolume : MonoBehaviour
    {
        private AudioSource _source;
        private bool _isMusic;
        private float _ownVolume;
        private float _setting = -1;

        private void Awake()
        {
            _source = GetComponent<AudioSource>();
            _isMusic = transform.parent.GetComponent<MusicManager>() != null;
            _ownVolume = _source.volume;
        }

        /// <summary>
        /// Polled, so a change on the settings page is heard at once. MusicManager sets a track's
        /// volume itself when it starts or blends it, so only a playing track is changed here.
        /// </summary>
        private void Update()
        {
            var setting = _isMusic ? SettingsManager.MusicVolume : GlobalManager.SettingsManager.SoundEffectVolume;
            if (setting == _setting)
            {
                return;
            }

            _setting = setting;
            if (!_isMusic)
            {
                _source.volume = _ownVolume * setting;
            }
            else if (_source.isPlaying)
            {
                _source.volume = setting;
            }
        }
    }
}
