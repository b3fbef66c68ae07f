using System;
using System.Linq;
using MEC;
using Pelrimex;
using Pelrimex.Audio;
using PelriMex.Steam;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using static Player.SceneKit;

namespace Player
{
    /// <summary>
    /// The Bootstrap scene (build index 0, stays loaded): GlobalManager and the managers it hands out,
    /// the camera, the loading overlay, the services, music and sound, and the EventSystem.
    /// </summary>
    public static class BootstrapScene
    {
        public static void Build()
        {
            // First in the hierarchy, so its Awake hands out the managers before anything else wakes.
            var globalObject = new GameObject("GlobalManager");

            var camera = new GameObject("MainCamera").AddComponent<Camera>();
            camera.transform.position = new Vector3(0, 0, -10);
            camera.orthographicSize = 5;

            new GameObject("EventSystem").AddComponent<EventSystem>();

            // The overlay starts opaque and fades out once the main menu is in.
            var loadingRect = Canvas("LoadingCanvas");
            var loadingCanvas = loadingRect.gameObject.AddComponent<LoadingCanvas>();
            Set(loadingCanvas, "canvasGroup", loadingRect.gameObject.AddComponent<CanvasGroup>());
            Set(loadingCanvas, "_loadingBar", Ui<Image>("LoadingBar", loadingRect, 0, -400, 1200, 40));

            var analytics = new GameObject("AnalyticsManager").AddComponent<AnalyticsManager>();
            new GameObject("FirebaseManager").AddComponent<FirebaseManager>();
            new GameObject("SteamManager").AddComponent<SteamManager>();
            var purchaseManager = new GameObject("PurchaseManager").AddComponent<PurchaseManager>();

            // The age gate is asked before anything leaves the game (e.g. the privacy policy link).
            var services = new GameObject("UnityGameServices").AddComponent<UnityGameServicesInitializer>();
            var ageGate = Canvas("AgeGate");
            ageGate.SetParent(services.transform, false);
            Text("AgeGateQuestion", ageGate, "AgeGate/Question", 0, 150, 1200, 200);
            Set(services, "_analyticsManager", analytics);
            Set(services, "_ageGatePanel", ageGate.gameObject);
            Set(services, "_oldEnoughButton", Button("OldEnoughButton", ageGate, term: "AgeGate/OldEnough", x: -250, y: -100));
            Set(services, "_tooYoungButton", Button("TooYoungButton", ageGate, term: "AgeGate/TooYoung", x: 250, y: -100));
            ageGate.gameObject.SetActive(false);

            // Blank tracks of a song's length, one per MusicType.
            var music = new GameObject("MusicManager").AddComponent<MusicManager>();
            Set(music, "_mixer", new AudioMixer("Mixer"));
            Set(music, "_group", new AudioMixerGroup("Music"));
            Set(music, "_musicData", Enum.GetValues<MusicManager.MusicType>().Where(t => t != MusicManager.MusicType.None)
                .Select(t => new MusicManager.MusicData { Type = t, Clip = Clip(t.ToString(), 150) }).ToArray());

            // Blank sounds, one per SoundType; the sounds that run while something lasts loop.
            var loops = new[] { SoundType.FuseBurn, SoundType.Walking, SoundType.AimIncrease, SoundType.AimDecrease };
            var audio = new GameObject("AudioManager").AddComponent<AudioManager>();
            Set(audio, "_sounds", Enum.GetValues<SoundType>().Where(t => t != SoundType.None)
                .Select(t => new Sound { name = t, clip = Clip(t.ToString(), 1), loop = loops.Contains(t) }).ToArray());

            var timing = globalObject.AddComponent<Timing>();
            var addressables = globalObject.AddComponent<AddressableManager>();
            Set(addressables, "_mainMenuScene", Content.MainMenuScene);
            Set(addressables, "_gameScene", Content.GameScene);
            Set(addressables, "_timing", timing);
            var global = globalObject.AddComponent<GlobalManager>();
            Set(global, "_addressableManager", addressables);
            Set(global, "_purchaseManager", purchaseManager);
            Set(global, "_unityGameServicesInitializer", services);
            Set(global, "_worldList", Content.WorldList);
            Cards.Build();
            Set(global, "_cardData", Content.CardData);
            Set(global, "_loadingCanvas", loadingCanvas);
            Set(global, "_camera", camera);
        }
    }
}
