// Stand-in for UnityEngine's ParticleSystem (Unity engine; not rebuilt here): no particles are simulated; it
// holds whether it is playing.
namespace UnityEngine
{
    public partial class ParticleSystem : Component
    {
        [System.NonSerialized] private bool _playing;

        public bool isPlaying => _playing;
        public void Play() => _playing = true;
        public void Stop() => _playing = false;
        public void Clear() { }   // there are no particles to remove
    }
}
