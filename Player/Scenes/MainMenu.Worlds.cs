using System.Linq;
using Pelrimex;
using Pelrimex.Video;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using static Player.SceneKit;

namespace Player
{
    /// <summary>
    /// The worlds on the level-select page: the hard-mode switch, the normal worlds' carousel (one
    /// CarouselCard per world of the WorldList) with their level grid (LevelSelect and its button
    /// prefabs), the hard worlds' carousel, and MaybeOpenLevelSelect with the WorldNudger, which
    /// open the grid (or nudge a new world) when the menu comes back from a level.
    /// Clickable names: World{n}Card (opens world n's grid), World{n}LeftButton, World{n}RightButton,
    /// World{n}BuyButton, BackToWorldsButton, HardModeSwitch (a slider: `set HardModeSwitch 1`);
    /// the grid's buttons are clones of their prefab, so `LevelGrid/#N` picks the N-th entry.
    /// </summary>
    public static partial class MainMenuScene
    {
        // The first index of the hard worlds: LevelSelect and LevelSelectButton treat a world above 3 as hard.
        const int FirstHardWorld = 4;

        static MenuLevelSelectController _normalWorlds;
        static RectTransform _normalWorldsPanel;
        static LevelSelect _worldLevels;

        static partial void AddCarousel()
        {
            int worlds = System.Math.Min(GlobalManager.WorldList.Worlds.Count, FirstHardWorld);

            // The switch at the top right: a slider that snaps to either end (0 normal, 1 hard).
            var hardMode = Ui<HardModeToggle>("HardMode", LevelSelect, 700, 460, 300, 80);
            var hardBackground = Ui<Image>("HardModeBackground", hardMode.transform, 0, 0, 300, 80);
            var hardSwitch = Ui<Slider>("HardModeSwitch", hardMode.transform, 0, 0, 300, 80);
            var hardHandle = Ui<Image>("HardModeHandle", hardSwitch.transform, 0, 0, 80, 80);
            Text("HardModeLabel", hardMode.transform, "LevelSelect/HardMode", -300, 0, 250, 80);
            Set(hardMode, "_slider", hardSwitch);
            Set(hardMode, "_backgroundSprites", new[] { Sprite("HardBackground"), Sprite("HardHandle"), Sprite("NormalBackground"), Sprite("NormalHandle") });
            Set(hardMode, "_backgroundImages", new[] { hardBackground, hardHandle });
            Set(hardMode, "_acceleration", 20f);

            // The normal worlds: their carousel, and the level grid (AddLevelSelect) in its place.
            _normalWorldsPanel = Ui("NormalWorlds", LevelSelect, 0, 0, 1920, 1080);
            var carousel = Ui<CarouselVisual>("WorldCarousel", _normalWorldsPanel, 0, -40, 1920, 700);
            var cards = new CarouselCard[worlds];
            _normalWorlds = _normalWorldsPanel.gameObject.AddComponent<MenuLevelSelectController>();
            for (int i = 0; i < worlds; i++) cards[i] = Card(i, carousel.transform, _normalWorlds);
            Set(carousel, "_cards", cards);
            // A neighbouring card sits off screen: 1200 px away at 0.6 of the size.
            Set(carousel, "_distance", 1200f);
            Set(carousel, "_smallScale", 0.6f);
            Set(carousel, "_speed", 2f);
            Set(_normalWorlds, "_carouselVisual", carousel);

            // The hard worlds (world 4 on): the content has none, so their carousel holds no card.
            var hardWorldsPanel = Ui("HardWorlds", LevelSelect, 0, 0, 1920, 1080);
            var hardCarousel = Ui<CarouselVisual>("HardWorldCarousel", hardWorldsPanel, 0, -40, 1920, 700);
            Set(hardCarousel, "_cards", new CarouselCard[0]);
            var hardWorlds = hardWorldsPanel.gameObject.AddComponent<MenuLevelSelectController>();
            Set(hardWorlds, "_carouselVisual", hardCarousel);
            Set(hardWorlds, "_offset", FirstHardWorld);
            hardWorldsPanel.gameObject.SetActive(false);

            Set(hardMode, "_objectsNotHard", new[] { _normalWorldsPanel.gameObject });
            Set(hardMode, "_objectsHard", new[] { hardWorldsPanel.gameObject });

            // Back from a level: opens the grid on the current world, or nudges a world newly unlocked.
            var maybeOpen = Canvas.gameObject.AddComponent<MaybeOpenLevelSelect>();
            Set(maybeOpen, "_nudger", Canvas.gameObject.AddComponent<WorldNudger>());
            Set(maybeOpen, "_mainMenuAnimations", Animations);
            Set(maybeOpen, "_worldObjects", new[]
            {
                new MaybeOpenLevelSelect.WorldObjects { ObjectsToEnable = new[] { _normalWorldsPanel.gameObject }, LevelSelectController = _normalWorlds, StartIndex = 0, Levels = worlds },
                new MaybeOpenLevelSelect.WorldObjects { ObjectsToEnable = new[] { hardWorldsPanel.gameObject }, LevelSelectController = hardWorlds, StartIndex = FirstHardWorld, Levels = GlobalManager.WorldList.Worlds.Count - worlds, HardModeToggle = hardMode },
            });
        }

        /// <summary>
        /// World n's card: its picture, title, progress, the messages CarouselCard picks from, the
        /// chains, the dots, the buy button and the buttons to the neighbouring cards. A click on the
        /// card opens the world's level grid (CarouselCard enables that only for a world paid and unlocked).
        /// </summary>
        static CarouselCard Card(int n, Transform carousel, MenuLevelSelectController controller)
        {
            var rect = Ui($"World{n}Card", carousel, 0, 0, 700, 600);
            var image = rect.gameObject.AddComponent<Image>();
            var open = rect.gameObject.AddComponent<Button>();
            open.onClick.AddListener(() => controller.OpenWorld(n));
            var card = rect.gameObject.AddComponent<CarouselCard>();

            var picture = Ui<Image>("WorldImage", rect, 0, 100, 600, 300);
            picture.sprite = Sprite($"World{n}");
            Text("Title", rect, $"LevelSelect/World_{n}_Title", 0, 260, 600, 60);
            var statTitle = Text("StatsTitle", rect, "Carousel/Progress", -150, -120, 300, 120);
            var stats = Ui<TextMeshProUGUI>("Stats", rect, 150, -120, 300, 120);
            var quest = Text("QuestText", rect, "Carousel/Quest", 0, -120, 600, 60);
            var info = Text("InfoMessage", rect, "Carousel/Info", 0, -220, 600, 60);
            var unlock = Text("UnlockMessage", rect, "Carousel/Unlock", 0, -220, 600, 60);
            var demo = Text("DemoMessage", rect, "Carousel/Demo", 0, -220, 600, 60);
            var buy = Text("BuyMessage", rect, "Carousel/Buy", 0, -200, 600, 60);
            var buyButton = Button($"World{n}BuyButton", buy.transform, card, nameof(CarouselCard.Purchase), "Carousel/BuyButton", 0, -60, 200, 60);
            foreach (var message in new Component[] { info, unlock, demo, buy }) message.gameObject.SetActive(false);

            var chains = Ui<Image>("Chains", rect, 0, 0, 700, 600);
            var chainsAnimator = chains.gameObject.AddComponent<Animator>();
            var dots = Ui("Dots", rect, 0, -280, 300, 30);
            var left = Button($"World{n}LeftButton", rect, term: "Carousel/Previous", x: -390, y: 0, width: 80, height: 120);
            var right = Button($"World{n}RightButton", rect, term: "Carousel/Next", x: 390, y: 0, width: 80, height: 120);

            Set(card, "_leftButton", left);
            Set(card, "_rightButton", right);
            Set(card, "_bgButton", open);
            Set(card, "buyButton", buyButton);
            Set(card, "_dotsParent", dots);
            // The dots: prefabs that each card instantiates, one per card.
            Set(card, "_emptyDotPrefab", UiPrefab("DotEmpty", 30, 30));
            Set(card, "_filledDotPrefab", UiPrefab("DotFilled", 30, 30));
            Set(card, "_chains", chains.gameObject);
            Set(card, "_chainsAnimator", chainsAnimator);
            Set(card, "_chainsUnlockHash", Animator.StringToHash("Unlock"));
            Set(card, "_buyMessage", buy.gameObject);
            Set(card, "_unlockMessage", unlock.gameObject);
            Set(card, "_infoMessage", info.gameObject);
            Set(card, "_demoMessage", demo.gameObject);
            Set(card, "_statText", stats);
            Set(card, "_questText", quest);
            Set(card, "_statTitle", statTitle);
            Set(card, "_mainImage", picture);
            Set(card, "_imagesToGrey", new[] { picture, image });
            return card;
        }

        /// <summary>
        /// The level grid of one world, in the carousel's place: title, stats, picture, a button back
        /// to the worlds, and the scrolled grid that LevelSelect fills from its five button prefabs.
        /// The story entries (AddStory) are given to it there.
        /// </summary>
        static partial void AddLevelSelect()
        {
            var page = Ui("WorldLevels", _normalWorldsPanel, 0, 0, 1920, 1080);
            _worldLevels = page.gameObject.AddComponent<LevelSelect>();
            Button("BackToWorldsButton", page, _normalWorlds, nameof(MenuLevelSelectController.OpenWorldSelect), "LevelSelect/Worlds", -760, 360);
            var title = Ui<TextMeshProUGUI>("WorldTitle", page, 0, 400, 800, 80);
            var hardText = Text("HardText", page, "LevelSelect/Hard", 0, 330, 300, 60);
            var stats = Ui<TextMeshProUGUI>("WorldStats", page, 600, 360, 300, 120);
            var picture = Ui<Image>("WorldPicture", page, -600, 0, 500, 300);

            var scroll = Ui<ScrollRect>("LevelScroll", page, 100, -100, 1200, 700);
            var grid = Ui("LevelGrid", scroll.transform, 0, 0, 1200, 700);
            scroll.content = grid;
            var ensureVisible = scroll.gameObject.AddComponent<ScrollRectEnsureVisible>();
            Set(ensureVisible, "_scrollRect", scroll);
            Set(ensureVisible, "_grid", grid);

            Set(_worldLevels, "_completedPrefab", LevelButton("CompletedLevelButton", true));
            Set(_worldLevels, "_unlockedPrefab", LevelButton("UnlockedLevelButton", true));
            Set(_worldLevels, "_lockedPrefab", LevelButton("LockedLevelButton", false));
            Set(_worldLevels, "_storyPrefab", LevelButton("StoryButton", true, stars: false));
            Set(_worldLevels, "_storyLockedPrefab", LevelButton("LockedStoryButton", false, stars: false, term: "LevelSelect/StoryLocked"));
            Set(_worldLevels, "_grid", grid);
            Set(_worldLevels, "_layoutGroupToRebuild", grid);
            Set(_worldLevels, "_worldStats", stats);
            Set(_worldLevels, "_worldTitle", title.gameObject.AddComponent<I2.Loc.Localize>());
            Set(_worldLevels, "_mainImage", picture);
            Set(_worldLevels, "_scrollRectEnsureVisible", ensureVisible);
            Set(_worldLevels, "_hardText", hardText.gameObject);
            Set(_normalWorlds, "_levelSelect", _worldLevels);
            page.gameObject.SetActive(false);
        }

        /// <summary>
        /// A level (or story) button prefab: number, name, and for a level three stars of each kind
        /// (normal and hard, empty and filled). A locked one cannot be pressed; the locked story entry
        /// has a fixed name.
        /// </summary>
        static LevelSelectButton LevelButton(string name, bool interactable, bool stars = true, string term = null)
        {
            var prefab = UiPrefab(name, 200, 200);
            var button = prefab.AddComponent<Button>();
            button.interactable = interactable;
            var levelButton = prefab.AddComponent<LevelSelectButton>();
            var number = Ui<TextMeshProUGUI>("Number", prefab.transform, 0, 40, 180, 80);
            var levelName = Ui<TextMeshProUGUI>("Name", prefab.transform, 0, -20, 180, 40).gameObject.AddComponent<I2.Loc.Localize>();
            levelName.Term = term;
            // Hidden until LevelSelectButton.Set shows the ones that apply.
            GameObject[] Stars(string star) => (stars ? new[] { -60, 0, 60 } : new int[0]).Select(x =>
            {
                var image = Ui<Image>(star, prefab.transform, x, -75, 50, 50).gameObject;
                image.SetActive(false);
                return image;
            }).ToArray();
            Set(levelButton, "_number", number);
            Set(levelButton, "_starsEmpty", Stars("StarEmpty"));
            Set(levelButton, "_starsFilled", Stars("StarFilled"));
            Set(levelButton, "_starsHardEmpty", Stars("HardStarEmpty"));
            Set(levelButton, "_starsHardFilled", Stars("HardStarFilled"));
            Set(levelButton, "_levelName", levelName);
            Set(levelButton, "_button", button);
            return levelButton;
        }
    }
}
