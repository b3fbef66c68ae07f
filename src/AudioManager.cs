/*
 * Plays sound effects by SoundType through a static lookup. Awake turns each Inspector Sound entry
 * into a child GameObject with its own configured AudioSource and registers it in a static
 * dictionary. The static Play and Stop can then be called from anywhere without a reference, but
 * only after some AudioManager has run Awake.
 */
using System.Collections.Generic;
using UnityEngine;
using Pelrimex;

public enum SoundType
{
    None,
    Explosion,
    Walking,
    WinGame,
    HitWall,
    SendProjectile,
    Potion,

    // UI
    UIStone,
    PlayRotate,
    Click,

    // Player
    PlayerDying,
    AimIncrease,
    AimDecrease,
    AimAdjust,

    // Gobo bomb

    FuseBurn,

    //Enemy sounds
    DeepOneFalling,
    GargoyleFalling,
    GargoyleHitGround,
    EnemyHitPot,
    BigSplash,
    RocDrop,
    RocMove,
    RocHit,
    BalloonerFall,
    BalloonerRise,

    //Bomba
    BombaGetBomb,
    MagBombSound,
    PlaceMineSound,
    ExplodeMineSound,
    PosterAppearSound,
    GhostDeathSound,

    //Limited Pulls Mr Bumper / Zoo
    WallBumped = 50,
    BumperBumped = 51,
    ButtonAction = 52,
    WaitAction,
    PinheadFalling,
    ShieldMouseBumped,
    Bubble,
    Toy,
    SIDEBAR_GRAB,
    RotateHandle,
    DeepOneScream,
    ChargeBombCharge,
    absorb,
    GargoyleDeath,
    GargoyleScreech,
    GargoyleFlyAway,
    BiriBiriBell,
    BiriBiri,
    AimStart,
    Swipe,
    CannonReload,
    SoftSplode_Tiny,
    RocScreech,
    Pinhead,
}

[System.Serializable]
public class Sound
{
    public SoundType name;
    public AudioClip clip;
    public UnityEngine.Audio.AudioMixerGroup mixer;

    [Range(0f, 1f)]
    public float volume = 1f;

    [Range(-3f, 3f)]
    public float pitch = 1f;

    public bool loop;

    [HideInInspector]
    public AudioSource source;
}

public class AudioManager : MonoBehaviour
{
    [SerializeField] private Sound[] _sounds;

    /// <summary>
    /// Static, so entries outlive any one instance; a second AudioManager's same-named sounds hit
    /// the duplicate check in Awake and are skipped.
    /// </summary>
    private static readonly Dictionary<SoundType, Sound> _soundDict = new Dictionary<SoundType, Sound>();

    private void Awake()
    {
        for (int i = 0; i < _sounds.Length; i++)
        {
            var sound = _sounds[i];
            // The first entry for a name wins; later ones are logged and get no AudioSource.
            if (_soundDict.ContainsKey(sound.name))
            {
                Debug.LogError($"Duplicate sound name {sound.name} at index {i}");
                continue;
            }

            var obj = new GameObject($"Sound: {sound.name}");
            obj.transform.parent = transform;
            sound.source = obj.AddComponent<AudioSource>();
            sound.source.clip = sound.clip;
            sound.source.volume = sound.volume;
            sound.source.pitch = sound.pitch;
            sound.source.loop = sound.loop;
            sound.source.outputAudioMixerGroup = sound.mixer;
            sound.source.playOnAwake = false;
            _soundDict.Add(sound.name, sound);
            obj.AddComponent<SetVolume>();
        }
    }

    public static void Play(SoundType soundType)
    {
        // Unknown types, including every type when Awake has not run yet, log an error and return
        // rather than throw.
        if (!_soundDict.TryGetValue(soundType, out var sound))
        {
            Debug.LogError($"No sound for {soundType}");
            return;
        }
        sound.source.Play();
    }

    public static void Stop(SoundType soundType)
    {
        if (!_soundDict.TryGetValue(soundType, out var sound))
        {
            Debug.LogError($"No sound for {soundType}");
            return;
        }
        sound.source.Stop();
    }
}
