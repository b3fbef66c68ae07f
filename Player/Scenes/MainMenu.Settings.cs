using Pelrimex.Animations;
using Pelrimex.Audio;
using Pelrimex.Ui;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using static Player.SceneKit;

namespace Player
{
    /// <summary>
    /// The settings page (SettingsPage's volumes, stop idles and background dim, Fullscreen, the
    /// music player MusicDisplay, the player skins, unlock all, reset, restore purchase, privacy
    /// policy) and the menu's extras: its music (PlayMusic), the easter egg behind the logo, the
    /// menu's player in its skin, the version number and the cursor.
    /// </summary>
    public static partial class MainMenuScene
    {
        static partial void AddSettings()
        {
            var page = Settings.gameObject.AddComponent<SettingsPage>();
            Set(page, "_musicSlider", SettingsSlider("MusicVolumeSlider", "Settings/MusicVolume", 330));
            Set(page, "_seSlider", SettingsSlider("SoundVolumeSlider", "Settings/SoundVolume", 250));
            Set(page, "_bgDimSlider", SettingsSlider("BackgroundDimSlider", "Settings/BackgroundDim", 170));
            Set(page, "_stopIdlesToggle", SettingsToggle("StopIdlesToggle", "Settings/StopIdles", 90));
            var fullscreen = SettingsToggle("FullscreenToggle", "Settings/Fullscreen", 10);
            Set(fullscreen.gameObject.AddComponent<Fullscreen>(), "_fullscreenToggle", fullscreen);

            // The music player: the track's name (or "paused") above back, play/pause and next.
            var display = Ui<MusicDisplay>("MusicDisplay", Settings, 0, -110, 900, 160);
            var play = Button("MusicPlayButton", display.transform, display, nameof(MusicDisplay.TogglePlay), "Settings/PlayPause", 0, -40, 200);
            Button("MusicBackButton", display.transform, display, nameof(MusicDisplay.Back), "Settings/PreviousTrack", -250, -40, 200);
            Button("MusicNextButton", display.transform, display, nameof(MusicDisplay.Next), "Settings/NextTrack", 250, -40, 200);
            Set(display, "_text", Ui<TextMeshProUGUI>("MusicText", display.transform, 0, 40, 800, 60));
            Set(display, "_playButton", play.GetComponent<Image>());
            Set(display, "_playingSprite", Sprite("Playing"));
            Set(display, "_pauseSprite", Sprite("Paused"));

            // Reset game also wakes EasterEggReset (a second persistent call: SetActive(true)), so
            // the skin goes back to the default with the save.
            var eggReset = Child("EasterEggReset", Settings);
            eggReset.AddComponent<EasterEggReset>();
            eggReset.SetActive(false);
            Button("UnlockAllLevelsButton", Settings, page, nameof(SettingsPage.UnlockAllLevels), "Settings/UnlockAllLevels", -540, -270, 340);
            var reset = Button("ResetGameButton", Settings, page, nameof(SettingsPage.ResetGame), "Settings/ResetGame", -180, -270, 340);
            reset.onClick.AddListener(() => eggReset.SetActive(true));
            Set(page, "_restorePurchase", Button("RestorePurchaseButton", Settings, page, nameof(SettingsPage.RestorePurchase), "Settings/RestorePurchase", 180, -270, 340));
            Button("PrivacyPolicyButton", Settings, page, nameof(SettingsPage.ShowPrivacyPolicy), "Settings/PrivacyPolicy", 540, -270, 340);

            // The skin chooser: PlayerSkinMenu.SetPlayerSkin(n) with the skin number as the call's argument.
            var skins = Ui<PlayerSkinMenu>("PlayerSkinMenu", Settings, 0, -380, 1200, 100);
            Text("PlayerSkinLabel", skins.transform, "Settings/PlayerSkin", -450, 0, 300);
            for (int i = 0; i < 3; i++)
            {
                int skin = i;
                Button($"SkinButton{i}", skins.transform, () => skins.SetPlayerSkin(skin), $"Settings/Skin{i}", -150 + 300 * i, 0, 260);
            }
        }

        static Slider SettingsSlider(string name, string term, float y)
        {
            Text(name + "Label", Settings, term, -350, y, 500);
            return Ui<Slider>(name, Settings, 250, y, 600, 40);
        }

        static Toggle SettingsToggle(string name, string term, float y)
        {
            Text(name + "Label", Settings, term, -350, y, 500);
            var toggle = Ui<Toggle>(name, Settings, 250, y, 60, 60);
            toggle.gameObject.AddComponent<Image>();
            return toggle;
        }

        static partial void AddExtras()
        {
            // The menu's track, unmuffled; level select muffles it (PlayMusic.SetLowpass as further
            // persistent calls of the buttons that open and close it, as MaybeOpenLevelSelect does
            // when it opens level select itself).
            var music = Music(new GameObject("MainMenuMusic"), MusicManager.MusicType.MainMenu);
            Canvas.Find("MainMenu/PlayButton").GetComponent<Button>().onClick.AddListener(() => music.SetLowpass(true));
            Canvas.Find("LevelSelect/LevelSelectBackButton").GetComponent<Button>().onClick.AddListener(() => music.SetLowpass(false));

            // The menu's player: an animated image whose frames UIAnimateImageSkin swaps for the
            // kept skin's, and an Animator whose controller PlayerEasterEgg picks for it.
            var image = Ui<Image>("MenuPlayer", MainMenu, -600, -250, 200, 200);
            var player = image.gameObject;
            var animate = Animate(image, Frames("Player", 4));
            var scaler = Canvas.gameObject.AddComponent<CanvasScaler>();
            for (int skin = 1; skin <= 2; skin++)
            {
                var skinned = player.AddComponent<UIAnimateImageSkin>();
                Set(skinned, "_animateImage", animate);
                Set(skinned, "_sprites", Frames($"PlayerSkin{skin}_", 4));
                Set(skinned, "_playerSkin", skin);
                Set(skinned, "_canvasScaler", scaler);
            }
            Skin(player.AddComponent<Animator>());

            // The easter egg: a press on the logo turns skin 1 on and redraws the badge that shows it.
            var badge = Ui<Image>("EasterEggBadge", MainMenu, 600, -250, 150, 150).gameObject.AddComponent<UIEasterEggMenu>();
            Set(badge, "_image", badge.GetComponent<Image>());
            Set(badge, "_easterEggSprites", new[] { null, Sprite("Skin1Badge"), Sprite("Skin2Badge") });
            var logoButton = Button("LogoEasterEggButton", Canvas.Find("Logo"), width: 1000, height: 500);
            var activate = logoButton.gameObject.AddComponent<ActivateEasterEgg>();
            Set(activate, "_objectsToRefresh", new[] { badge });
            logoButton.onClick.AddListener(() => activate.SetPlayerSkin(1));

            var version = Ui<TextMeshProUGUI>("VersionNumber", Canvas, 800, -510, 300, 60);
            Set(version.gameObject.AddComponent<UIVersionNumber>(), "_text", version);

            // Last in the canvas, so the cursor image is drawn over everything (it has no handler, so
            // it never takes a press).
            var cursor = Ui<CursorManager>("Cursor", Canvas, 0, 0, 64, 64);
            Set(cursor, "_camera", Camera.main);
            Set(cursor, "_cursor", cursor.gameObject.AddComponent<Image>());
        }
    }
}
