/*
 * Runs one persistent music player that steps through the MusicType tracks in declaration order,
 * crossfades to requested tracks and fades a mixer lowpass parameter. Awake registers the
 * singleton and builds one non-looping AudioSource per MusicData. Update advances when the current
 * track ends, while ChangeSong, Back and Next move the shared _currentTrack and raise StateChange
 * for displays. Fades run as MEC coroutines on unscaled time, so they continue while the time
 * scale is zero.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Audio;
using MEC;
using System;

namespace Pelrimex.Audio
{
	public class MusicManager : MonoBehaviour
	{
		/// <summary>
		/// In seconds, may want to change this to a percentage. At this point it becomes a toss up between which function of back
		/// occured. Are we pressing back to the previous song or to restart the same song. As of now I will set it to 2 seconds or 6%.
		/// If I want to move to a percentage it would be * 100/time.
		/// </summary>
		public const float TimeForPreviousSong = 2f;

		/// <summary>
		/// Sets how long the crossfade loop runs, but Lerp receives the raw elapsed seconds and
		/// clamps them, so the volume change itself completes after one second.
		/// </summary>
		public const float TrackBlendTime = 1f;

        public static MusicManager Instance;
        private MusicType _currentTrack = MusicType.None;

		public enum MusicType
		{
			None,
			MainMenu,
			Prologue,
			WickedWoods1,
			WickedWoods2,
			WickedWoods3,
			RustyCanyon1,
			RustyCanyon2,
			RustyCanyon3,
			NecroRealm1,
			NecroRealm2,
			NecroRealm3
		}

		[Serializable]
        public class MusicData
		{
            public MusicType Type;
            public AudioClip Clip;

            [HideInInspector]
            public AudioSource Source;
        }

        [SerializeField] private AudioMixer _mixer;
        [SerializeField] private AudioMixerGroup _group;
        [SerializeField] private MusicData[] _musicData;
        public event Action StateChange;
        private CoroutineHandle _lowpassHandle;
        private CoroutineHandle _blendHandle;
		public const string LowpassParameter = "MusicLowpass";
		public const float LowpassDefault = 22000;
		public const float LowpassMuted = 1000;
		public const float LowpassTransitionTime = 1;

        private Dictionary<MusicType, AudioSource> _musicMap;
        public bool Paused = false;
        public string SongName => Enum.GetName(typeof(MusicType), _currentTrack);

        private void Awake()
        {
            //Singleton
            if (Instance != null && Instance != this) {
                // A later copy destroys itself so the first instance and its sources stay in
                // charge.
                Destroy(gameObject);
                return;
            }

            Instance = this;

            _musicMap = new Dictionary<MusicType, AudioSource>();
            foreach (MusicData data in _musicData)
            {
                GameObject songObject = Instantiate(new GameObject("music"), transform);
                AudioSource source = songObject.AddComponent<AudioSource>();
                source.outputAudioMixerGroup = _group;
                source.clip = data.Clip;
                source.playOnAwake = false;
                source.loop = false;
                songObject.AddComponent<SetVolume>();
                // Add throws if two MusicData entries share a Type, and a MusicType without an
                // entry throws on lookup when it is requested or becomes current.
                _musicMap.Add(data.Type, source);
            }
        }

		private void Start()
		{
			_mixer.SetFloat(LowpassParameter, LowpassDefault);
		}
        public void SetLowpass(bool lowpass)
		{
            if (Timing.IsValidAndRunning(_lowpassHandle))
            {
                Timing.KillCoroutines(_lowpassHandle);
            }
            // Killing the running fade first means the new fade starts from whatever value the
            // mixer holds now.
            _lowpassHandle = Timing.RunCoroutine(SetLowpassCoroutine(lowpass));
        }

        private IEnumerator<float> SetLowpassCoroutine(bool lowpass)
        {
            _mixer.GetFloat(LowpassParameter, out float start);
			for (float t = 0; t < LowpassTransitionTime; t += Time.unscaledDeltaTime)
			{
				_mixer.SetFloat(LowpassParameter, Mathf.Lerp(start, lowpass ? LowpassMuted : LowpassDefault, t));
				// In MEC, yielding negative infinity waits for the next frame.
				yield return float.NegativeInfinity;
			}
        }

        public void ChangeSong(MusicType song)
        {
            if (Timing.IsValidAndRunning(_blendHandle))
            {
                Timing.KillCoroutines(_blendHandle);
            }
            _blendHandle = Timing.RunCoroutine(ChangeSongCoroutine(song));
        }

        private IEnumerator<float> ChangeSongCoroutine(MusicType song)
        {
            // Requesting a track that is already audible does nothing, so repeated requests do not
            // restart it.
            if (_musicMap[song].isPlaying)
            {
                yield break;
            }
            List<MusicType> toFade = new List<MusicType>();

            foreach (var type in _musicMap.Keys)
            {
                if (_musicMap[type].isPlaying)
                {
                    toFade.Add(type);
                }
            }
            _musicMap[song].volume = 0;
            _musicMap[song].Play();

            Dictionary<MusicType, float> toFadeStart = new Dictionary<MusicType, float>();
			foreach (var otherTrack in toFade)
			{
                toFadeStart.Add(otherTrack, _musicMap[otherTrack].volume);
			}

            // Example: at t = 0.5 the new track is at half of SettingsManager.MusicVolume and each
            // old track at half its recorded start volume.
            for (float t = 0; t < TrackBlendTime; t += Time.unscaledDeltaTime)
            {
                _musicMap[song].volume = Mathf.Lerp(0, SettingsManager.MusicVolume, t);
                foreach (var otherTrack in toFadeStart.Keys)
                {
					_musicMap[otherTrack].volume = Mathf.Lerp(toFadeStart[otherTrack], 0, t);
				}
                yield return float.NegativeInfinity;
            }
			// Set only after the fade completes; if another ChangeSong kills this blend first,
			// _currentTrack keeps its old value and the half-faded tracks are collected again as
			// tracks to fade out.
			_currentTrack = song;
			foreach (var otherTrack in toFadeStart.Keys)
			{
				_musicMap[otherTrack].Stop();
			}
            StateChange?.Invoke();
        }

        public void TogglePause()
        {
            Pause(!Paused);
            StateChange?.Invoke();
        }

        private void Pause(bool pause)
        {
            Paused = pause;
            if (pause)
            {
                _musicMap[_currentTrack].Pause();
            }
            else
            {
                _musicMap[_currentTrack].Play();
            }
        }

        public void Back()
        {
            // Read before Stop, which rewinds the source.
            float playedTime = _musicMap[_currentTrack].time;
            Pause(false);
            _musicMap[_currentTrack].Stop();
            // Under two seconds in steps back one track; otherwise the same track restarts from
            // the beginning. Example: MainMenu (1) after one second gives 0, which wraps to the
            // last value, NecroRealm3 (11), skipping None.
            if (playedTime < TimeForPreviousSong)
			{
                int newIndex = (int)_currentTrack - 1;
                if (newIndex <= 0)
                {
                    newIndex = Enum.GetValues(typeof(MusicType)).Length - 1;
                }
				_currentTrack = (MusicType)newIndex;
			}
            _musicMap[_currentTrack].Play();
            _musicMap[_currentTrack].volume = SettingsManager.MusicVolume;
            StateChange?.Invoke();
        }

        public void Next()
        {
            Pause(false);
            _musicMap[_currentTrack].Stop();
            PlayNext();
        }

        private void PlayNext()
        {
            _currentTrack++;
            // Wrapping to MainMenu keeps None out of the rotation: NecroRealm3 (11) increments to
            // 12, which equals the member count, so playback returns to MainMenu.
            if ((int)_currentTrack >= Enum.GetValues(typeof(MusicType)).Length)
            {
                _currentTrack = MusicType.MainMenu;
            }
            _musicMap[_currentTrack].Play();
            _musicMap[_currentTrack].volume = SettingsManager.MusicVolume;
            StateChange?.Invoke();
        }

		private void Update()
        {
            if (Paused)
            {
                return;
            }
            // None means nothing has played yet, so the first unpaused Update starts MainMenu.
            // Sources do not loop, so a finished track is followed by the next, but not while a
            // crossfade is running.
            if (_currentTrack == MusicType.None || (!_musicMap[_currentTrack].isPlaying && !Timing.IsValidAndRunning(_blendHandle)))
            {
                PlayNext();
            }
        }
    }
}
