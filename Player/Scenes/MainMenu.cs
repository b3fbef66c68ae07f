using UnityEngine;
using UnityEngine.UI;
using static Player.SceneKit;

namespace Player
{
    /// <summary>
    /// The MainMenu scene (build index 1): one canvas holding the background, the main menu panel,
    /// the logo, the dim, and the level-select and settings pages, which MainMenuAnimations slides
    /// in from off screen. Features of the menu are added in other files of this partial class:
    /// Build calls each `static partial void Add...()` below after the panels exist; a feature's
    /// file implements its method and hangs its objects on the panels (Canvas, MainMenu, Settings,
    /// LevelSelect) and wires them to Animations.
    /// </summary>
    public static partial class MainMenuScene
    {
        public static RectTransform Canvas, MainMenu, Settings, LevelSelect;
        public static MainMenuAnimations Animations;

        static partial void AddCarousel();
        static partial void AddLevelSelect();
        static partial void AddSettings();
        static partial void AddStory();
        static partial void AddCodex();
        static partial void AddExtras();

        public static void Build()
        {
            Canvas = SceneKit.Canvas("MainMenuCanvas");
            var bg = Ui<Image>("MenuBackground", Canvas, 0, 0, 1920, 1080).transform as RectTransform;
            MainMenu = Ui("MainMenu", Canvas, 0, 0, 1920, 1080);
            var logo = Ui<Image>("Logo", Canvas, 0, 250, 1000, 500).transform as RectTransform;
            logo.localScale = 0.5f * Vector3.one;   // the logo's main-menu scale
            var dim = Ui<CanvasGroup>("MenuDim", Canvas, 0, 0, 1920, 1080);
            dim.gameObject.AddComponent<Image>();
            dim.alpha = 0;
            LevelSelect = Ui("LevelSelect", Canvas, 0, -1080, 1920, 1080);
            Settings = Ui("Settings", Canvas, 1920, 0, 1920, 1080);

            // Where the pages rest when shown (To) and hidden (From): empty rects, as in the scene file.
            var markers = Ui("Markers", Canvas, 0, 0, 1920, 1080);
            markers.gameObject.SetActive(false);
            Animations = Canvas.gameObject.AddComponent<MainMenuAnimations>();
            Set(Animations, "_mainMenu", MainMenu);
            Set(Animations, "_mainMenuTo", Marker("MainMenuTo", markers, 0, 0));
            Set(Animations, "_mainMenuFrom", Marker("MainMenuFrom", markers, -1920, 0));
            Set(Animations, "_logo", logo);
            Set(Animations, "_levelSelect", LevelSelect);
            Set(Animations, "_levelSelectTo", Marker("LevelSelectTo", markers, 0, 0));
            Set(Animations, "_levelSelectFrom", Marker("LevelSelectFrom", markers, 0, -1080));
            Set(Animations, "_settingsMenu", Settings);
            Set(Animations, "_settingsTo", Marker("SettingsTo", markers, 0, 0));
            Set(Animations, "_settingsFrom", Marker("SettingsFrom", markers, 1920, 0));
            Set(Animations, "_bg", bg);
            Set(Animations, "_bgTo", Marker("BackgroundTo", markers, 0, 0));
            Set(Animations, "_bgFrom", Marker("BackgroundFrom", markers, 0, 150, 1.2f));
            Set(Animations, "_dim", dim);

            // Before the first star the menu offers "play" straight into world 0 level 0; after it,
            // "play" opens level select.
            var first = MainMenu.gameObject.AddComponent<FirstOpenButton>();
            var playFirst = Button("PlayFirstButton", MainMenu, first, nameof(FirstOpenButton.PlayFirst), "MainMenu/Play", 0, -100);
            var play = Button("PlayButton", MainMenu, () => Animations.OpenLevelMenu(true), "MainMenu/Play", 0, -100);
            Set(first, "_onFirst", new[] { playFirst.gameObject });
            Set(first, "_onElse", new[] { play.gameObject });
            Button("SettingsButton", MainMenu, () => Animations.OpenSettingsMenu(true), "MainMenu/Settings", 0, -200);
            Button("QuitButton", MainMenu, Animations, nameof(MainMenuAnimations.Quit), "MainMenu/Quit", 0, -300);

            Text("SettingsTitle", Settings, "MainMenu/Settings", 0, 450, 600, 100);
            Button("SettingsBackButton", Settings, () => Animations.OpenSettingsMenu(false), "MainMenu/Back", -760, 460);
            Button("LevelSelectBackButton", LevelSelect, () => Animations.OpenLevelMenu(false), "MainMenu/Back", -760, 460);

            AddCarousel();
            AddLevelSelect();
            AddSettings();
            AddStory();
            AddCodex();
            AddExtras();
        }

        static RectTransform Marker(string name, Transform parent, float x, float y, float scale = 1)
        {
            var rect = Ui(name, parent, x, y, 1920, 1080);
            rect.localScale = scale * Vector3.one;
            return rect;
        }
    }
}
