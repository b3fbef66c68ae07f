/*
 * Keeps the player's settings in PlayerPrefs. Each getter reads its key again on every access and
 * falls back to a default when the key was never set, so a new value is seen by the next read,
 * with no cached copy to refresh. Music volume, background dim and time scale are static, while
 * sound-effect volume and stop-idles go through an instance. Only the background dim raises an
 * event when it changes; SetVolume notices volume changes by polling every frame.
 */
using System;
using UnityEngine;

namespace Pelrimex {
    /// <summary>
    /// The player's settings, kept in PlayerPrefs. Some are reached through the type and some
    /// through GlobalManager.SettingsManager.
    /// </summary>
    public class SettingsManager {
        private const string MusicVolumeKey = "MusicVolume";
        private const string SoundEffectVolumeKey = "SoundEffectVolume";
        private const string StopIdlesKey = "StopIdles";
        private const string BackgroundDimKey = "BackgroundDim";
        private const string TimeScaleKey = "TimeScale";

        public static event Action OnBackgroundDimChanged;

        /// <summary>
        /// With no saved value, volumes read as 1 (full), the dim as 0 (none) and the time scale as
        /// 1.
        /// </summary>
        public static float MusicVolume => PlayerPrefs.GetFloat(MusicVolumeKey, 1);
        public static float BackgroundDim => PlayerPrefs.GetFloat(BackgroundDimKey, 0);
        public static float TimeScale => PlayerPrefs.GetFloat(TimeScaleKey, 1);
        public float SoundEffectVolume => PlayerPrefs.GetFloat(SoundEffectVolumeKey, 1);
        /// <summary>
        /// Stored as 1 or 0 by SetStopIdles; any other stored number reads as false.
        /// </summary>
        public bool StopIdles => PlayerPrefs.GetInt(StopIdlesKey, 0) == 1;

        /// <summary>
        /// True while a round plays; not kept between sessions.
        /// </summary>
        private static bool _shouldStopIdles;

        public static void SetShouldStopIdles(bool stop) {
            _shouldStopIdles = stop;
        }

        public static void SetTimeScale(float scale) {
            PlayerPrefs.SetFloat(TimeScaleKey, scale);
        }

        public void SetMusicVolume(float volume) {
            PlayerPrefs.SetFloat(MusicVolumeKey, volume);
        }

        public void SetSoundEffectVolume(float volume) {
            PlayerPrefs.SetFloat(SoundEffectVolumeKey, volume);
        }

        public void SetStopIdles(bool stop) {
            PlayerPrefs.SetInt(StopIdlesKey, stop ? 1 : 0);
        }

        public void SetBackgroundDim(float dim) {
            // The value is stored before the event fires, so a handler that reads BackgroundDim
            // gets the new dim.
            PlayerPrefs.SetFloat(BackgroundDimKey, dim);
            OnBackgroundDimChanged?.Invoke();
        }
    }
}
