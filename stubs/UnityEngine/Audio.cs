// Stand-in for UnityEngine's AudioClip and AudioSource, and UnityEngine.Audio's AudioMixer and AudioMixerGroup
// (Unity engine; not rebuilt here): no sound is made. A clip is only a length in seconds (the Player makes blank
// placeholders with `new AudioClip(name, seconds)`); a source plays it for that long, advancing `time` each frame
// in unscaled time (as Unity's audio ignores Time.timeScale) times |pitch|, and stops at the end unless it loops.
// A mixer keeps the parameter values it is given.
using System.Collections.Generic;

namespace UnityEngine
{
    public partial class AudioClip : Object
    {
        public float length { get; }

        public AudioClip(string name, float lengthSeconds) { this.name = name; length = lengthSeconds; }
    }

    public partial class AudioSource : Behaviour
    {
        public AudioClip clip;
        public float volume = 1f;
        public float pitch = 1f;
        public bool loop;
        public bool playOnAwake = true;
        public Audio.AudioMixerGroup outputAudioMixerGroup;
        [System.NonSerialized] private bool _playing, _paused;
        [System.NonSerialized] private float _time;

        public bool isPlaying => _playing;
        public float time => _time;

        // Plays from the start; a paused source resumes where it was paused.
        public void Play()
        {
            if (clip == null) return;
            if (!_paused) _time = 0f;
            _playing = true;
            _paused = false;
        }

        public void Pause()
        {
            if (!_playing) return;
            _playing = false;
            _paused = true;
        }

        public void Stop()
        {
            _playing = _paused = false;
            _time = 0f;
        }

        private void OnEnable()
        {
            if (playOnAwake) Play();
        }

        private void OnDisable() => Stop();

        private void Update()
        {
            if (!_playing) return;
            _time += Time.unscaledDeltaTime * System.Math.Abs(pitch);
            if (clip == null || _time < clip.length) return;
            if (loop && clip.length > 0) _time %= clip.length;
            else Stop();
        }
    }
}

namespace UnityEngine.Audio
{
    public partial class AudioMixer : Object
    {
        private readonly Dictionary<string, float> _values = new Dictionary<string, float>();

        // A blank placeholder (for the Player).
        public AudioMixer(string name) { this.name = name; }

        public bool SetFloat(string name, float value) { _values[name] = value; return true; }
        // False (value 0) for a parameter that was never set.
        public bool GetFloat(string name, out float value) => _values.TryGetValue(name, out value);
    }

    public partial class AudioMixerGroup : Object
    {
        public AudioMixerGroup(string name) { this.name = name; }
    }
}
