using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using I2.Loc;
using Pelrimex;
using Pelrimex.Data;
using Pelrimex.Engine;
using Pelrimex.Ui;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using static Player.SceneKit;

namespace Player
{
    /// <summary>
    /// The Game scene's canvas: the play grid on the left half; on the right the top bar, the fuse,
    /// the sequence, the play and step buttons, the sliding drawer and the log; over them the
    /// win/loss screen, the start popup, the options menu, the tutorial dim and popups, the enemy
    /// info bar, the cards, and the (hidden) test level select.
    /// Clickable names: PlayButton, StepBackButton, StepForwardButton, RestartButton, ExitButton,
    /// OptionsButton, ResumeButton, TestLevelSelectButton (in the options, only when purchased; then Content/#N),
    /// NextLevelButton, TutorialOkButton, EnemyInfoButton, the slots Sequence/Slot0.. and
    /// Drawer1/Slot0.. (rows Drawer1..Drawer3 as the map's Drawer1..3 properties), the play grid's
    /// cells PlayGrid/RowY/CellX (a tap there also hits the enemy at (X, Y), as does a click on
    /// Enemies/#N), and the TimeSlider (set TimeSlider 0|1|2 for 1x, 2x, 4x).
    /// </summary>
    public static partial class GameScene
    {
        record GameUi(UiManager Manager, UiLogArea Log, UiTestLevelSelect TestLevelSelect, UiEnemyInfoBar EnemyInfoBar);

        const float SlotSize = 100, SlotSpacing = 10, SlotPitch = SlotSize + SlotSpacing;
        const int RowSlots = 8, PlayRows = 9, PlayColumns = 9;

        static GameUi BuildUi(Transform background, StepGameManager step)
        {
            var canvas = Canvas("GameCanvas");
            var manager = canvas.gameObject.AddComponent<UiManager>();
            var inventoryManager = canvas.gameObject.AddComponent<UiInventoryManager>();

            var backgroundDim = Ui<CanvasGroup>("BackgroundDim", canvas, 0, 0, 1920, 1080);
            backgroundDim.gameObject.AddComponent<Image>();

            // The play grid: one row per y (row 0 is the cart's), one cell per x from 1, laid out
            // by PlayGridLayout; its pivot is its bottom edge's centre. The play area's pivot is the
            // point UiPlayAreaZoom anchors the zoomed area to (the left half's centre), which its
            // panning takes as the origin.
            var playArea = Ui("PlayArea", canvas, 0, 0, 1920, 1080);
            playArea.pivot = new Vector2(0.25f, 0.5f);
            playArea.localPosition = new Vector3(-480, 0, 0);
            var zoom = Ui<UiPlayAreaZoom>("PlayAreaZoom", playArea, 0, 0, 960, 920);
            var grid = Ui<UiPlayGridController>("PlayGrid", zoom.transform, 0, 0, 960, 920);
            ((RectTransform)grid.transform).pivot = new Vector2(0.5f, 0);
            var rows = new UiPlayRowController[PlayRows];
            for (int y = 0; y < PlayRows; y++)
            {
                rows[y] = Ui<UiPlayRowController>($"Row{y}", grid.transform);
                var cells = new UiPlayCell[PlayColumns];
                for (int x = 0; x < PlayColumns; x++)
                {
                    cells[x] = Ui<UiPlayCell>($"Cell{x + 1}", rows[y].transform);
                    cells[x]._highlightImage = cells[x].gameObject.AddComponent<Image>();
                }
                Set(rows[y], "_items", cells.Select(c => c.gameObject).ToArray());
                Set(rows[y], "_cells", cells);
            }
            grid.gameObject.AddComponent<PlayGridLayout>().Rows = rows.Select(r => (RectTransform)r.transform).ToArray();
            Set(grid, "_aspectRatioFitter", grid.gameObject.AddComponent<AspectRatioFitter>());
            Set(grid, "_rows", rows);
            Set(grid, "_worldBackground", background);
            Set(zoom, "playGridController", grid);

            // The aim's height over the play grid; its decimals slide in while a round plays.
            var aimCounter = Ui<TextMeshProUGUI>("AimCounter", canvas, -880, 470, 100, 80);
            var aimDecimals = Ui<TextMeshProUGUI>("AimDecimals", canvas, -800, 470, 80, 80);
            var aimDecimalAnimate = Slide(aimDecimals.transform, Marker("AimDecimalsHidden", canvas, -880, 470), Marker("AimDecimalsShown", canvas, -800, 470));
            var stepCounter = Ui<TextMeshProUGUI>("StepCounter", canvas, -880, 390, 100, 60);
            var timeSlider = Ui<Slider>("TimeSlider", canvas, -780, -500, 300, 40);
            timeSlider.maxValue = 2;
            var timeLabel = Text("TimeLabel", canvas, "InGame/Speed", -780, -450, 300, 50).gameObject.AddComponent<LocalizationParamsManager>();
            var speedPopup = Text("SpeedPopup", timeSlider.transform, "InGame/Speed", 0, 60, 300, 50).gameObject;
            speedPopup.AddComponent<LocalizationParamsManager>();
            speedPopup.SetActive(false);
            var timeSliderPopup = timeSlider.gameObject.AddComponent<UiTimeSliderPopup>();
            Set(timeSliderPopup, "_dragHandler", timeSlider.gameObject.AddComponent<UiDragHandler>());
            Set(timeSliderPopup, "_popup", speedPopup);

            // The inventory: fuse, sequence, buttons and the drawer, on the right half.
            var inventory = Ui("Inventory", canvas, 480, 0, 960, 1080);
            var fuse = BuildFuse(inventory);
            var sequence = ActionGrid("SequenceGrid", inventory, 220, new[] { "Sequence" }, out var sequenceDrag);
            var play = Button("PlayButton", inventory, manager, nameof(UiManager.Play), "InGame/Play", 0, 100, 200, 90);
            var playTutorial = Ui<UITutorialTrigger>("PlayTutorialMark", play.transform, 0, 0, 200, 90).gameObject;
            playTutorial.AddComponent<Image>();
            playTutorial.SetActive(false);
            Button("StepBackButton", inventory, step, nameof(StepGameManager.PauseBeforeCurrent), "InGame/StepBack", -200, 100, 150, 90);
            Button("StepForwardButton", inventory, step, nameof(StepGameManager.PauseAfterNext), "InGame/StepForward", 200, 100, 150, 90);
            var drawerPanel = Ui("DrawerPanel", inventory, 0, -250, 960, 340);
            var drawer = Slide(drawerPanel, Marker("DrawerClosed", inventory, 0, -900), Marker("DrawerOpen", inventory, 0, -250));
            var drawerGrid = ActionGrid("DrawerGrid", drawerPanel, 0, new[] { "Drawer1", "Drawer2", "Drawer3" }, out var drawerDrag);
            // The piece under the finger while dragged: over everything in the inventory.
            var heldParent = Ui("HeldParent", inventory, 0, 0, 960, 1080);
            var heldSlot = Slot("HeldSlot", heldParent, 0);
            heldSlot.gameObject.SetActive(false);

            var log = Ui<UiLogArea>("LogArea", canvas, 480, -480, 960, 120);
            Set(log, "_logText", Ui<TextMeshProUGUI>("LogText", log.transform, 0, 0, 940, 120));
            Set(log, "_topLeftText", stepCounter);

            var options = Ui<UiOptionsMenu>("OptionsMenu", canvas, 0, 0, 900, 700);
            var topBar = Ui<UiTopBar>("TopBar", canvas, 480, 490, 960, 100);
            var roundCounter = Text("RoundCounter", topBar.transform, "InGame/Round", -370, 0, 200, 60).gameObject.AddComponent<LocalizationParamsManager>();
            var parText = Ui<TextMeshProUGUI>("ParText", topBar.transform, -220, 0, 100, 60);
            var realm = Text("LevelRealm", topBar.transform, "InGame/Realm", -70, 0, 200, 60).gameObject.AddComponent<LocalizationParamsManager>();
            var levelTitle = Text("LevelTitle", topBar.transform, null, 120, 0, 180, 60).GetComponent<Localize>();
            Button("RestartButton", topBar.transform, manager, nameof(UiManager.RestartLevel), "InGame/Restart", 260, 0, 100, 80);
            Button("OptionsButton", topBar.transform, () => options.gameObject.SetActive(true), "InGame/Options", 360, 0, 100, 80);
            Button("ExitButton", topBar.transform, manager, nameof(UiManager.ExitToLevelSelect), "InGame/Exit", 440, 0, 60, 80);
            Set(topBar, "_roundCounter", roundCounter);
            Set(topBar, "_parText", parText);

            var enemyInfo = BuildEnemyInfo(canvas, inventoryManager);
            var winLoss = BuildWinLoss(canvas, manager, out var nextLevel);
            var banner = BuildStartPopup(canvas, realm, levelTitle);

            options.gameObject.AddComponent<Image>();
            var optionsLevel = Text("OptionsLevelName", options.transform, null, 0, 200, 800, 80).GetComponent<Localize>();
            var optionsRealm = Text("OptionsRealm", options.transform, "InGame/Realm", 0, 100, 800, 80).gameObject.AddComponent<LocalizationParamsManager>();
            var optionsPar = Text("OptionsPar", options.transform, "InGame/Par", 0, 0, 800, 80).gameObject.AddComponent<LocalizationParamsManager>();
            Button("ResumeButton", options.transform, () => options.gameObject.SetActive(false), "InGame/Resume", 0, -200);
            Set(options, "_levelName", new[] { optionsLevel });
            Set(options, "_par", optionsPar);
            Set(options, "_realmParams", new[] { optionsRealm });
            options.gameObject.SetActive(false);

            // The tutorial: the dim spotlights the marks that the tutorial triggers sit on; the
            // popups of world 0's levels 0-3 share one parent. While a popup shows, its override
            // trigger spotlights it; its OK button hands the dim back to the triggers (levels 0 and
            // 1 mark the pieces and the play button), or, in levels 2 and 3, which mark nothing,
            // lets it fade out and turn off.
            var dim = Ui<Image>("TutorialDim", canvas, 0, 0, 1920, 1080);
            dim.material = Material("TutorialDim");
            var tutorialDim = dim.gameObject.AddComponent<UITutorialDim>();
            Set(tutorialDim, "_dim", dim);
            Set(tutorialDim, "_dimRectInScreenParent", dim.transform);
            Set(tutorialDim, "_canvasRect", canvas);
            dim.gameObject.SetActive(false);
            var tutorialPopups = Ui("TutorialPopups", canvas, 0, 0, 1200, 600);
            var popups = new GameObject[4];
            for (int i = 0; i < popups.Length; i++)
            {
                var popup = popups[i] = Ui($"TutorialPopup{i + 1}", tutorialPopups, 0, 50, 1200, 500).gameObject;
                Text($"Tutorial{i + 1}Text", popup.transform, $"InGame/Tutorial{i + 1}", 0, 0, 1100, 400);
                var spotlight = popup.AddComponent<UITutorialOverrideTrigger>();
                Set(spotlight, "_position", new Vector2(0.5f, (540 + 50) / 1080f));
                Set(spotlight, "_value", 1f);
                var ok = Button("TutorialOkButton", popup.transform, () =>
                {
                    popup.SetActive(false);
                    tutorialPopups.gameObject.SetActive(false);
                }, "InGame/Ok", 0, -200);
                ok.onClick.AddPersistentListener(tutorialDim, nameof(UITutorialDim.ResetOverride));
                if (i >= 2) ok.onClick.AddPersistentListener(tutorialDim, nameof(UITutorialDim.DeactivateAfterFadeOut));
                popup.SetActive(false);
            }
            tutorialPopups.gameObject.SetActive(false);

            var testLevelSelect = BuildTestLevelSelect(canvas, options.gameObject);

            var spriteData = ScriptableObject.CreateInstance<SpriteData>();
            spriteData.name = "SpriteData";
            spriteData.PositivePotions = Frames("PositivePotion", 9);
            spriteData.NegativePotions = Frames("NegativePotion", 9);
            spriteData.Bomb = Frames("Bomb", 9);
            spriteData.Move = Frames("Move", 9);
            spriteData.Special = Frames("Special", 9);
            spriteData.PotionPositiveBackground = Sprite("PositivePotionBackground");
            spriteData.PotionNegativeBackground = Sprite("NegativePotionBackground");
            spriteData.MoveBackground = Sprite("MoveBackground");
            spriteData.BombBackground = Sprite("BombBackground");
            spriteData.SpecialBackground = Sprite("SpecialBackground");

            Set(inventoryManager, "_drawer", drawer);
            Set(inventoryManager, "_activeActions", sequence);
            Set(inventoryManager, "_drawerActions", drawerGrid);
            Set(inventoryManager, "_drawerGridGrab", drawerDrag);
            Set(inventoryManager, "_actionGridDrag", sequenceDrag);
            Set(inventoryManager, "_spriteData", spriteData);
            Set(inventoryManager, "_heldParent", heldParent);
            Set(inventoryManager, "_heldSlot", heldSlot);
            Set(inventoryManager, "_enemyInfoBar", enemyInfo);
            Set(inventoryManager, "_enemyInfoObject", enemyInfo.gameObject);
            Set(inventoryManager, "_inventoryObject", inventory.gameObject);
            Set(inventoryManager, "_buttonTutorial", playTutorial);

            Set(manager, "_uiInventoryManager", inventoryManager);
            Set(manager, "_uiPlayAreaZoom", zoom);
            Set(manager, "_playGrid", grid);
            Set(manager, "_uiFuse", fuse);
            Set(manager, "_uiLog", log);
            Set(manager, "_aimCounter", aimCounter);
            Set(manager, "_aimDecimals", aimDecimals);
            Set(manager, "_aimDecimalAnimate", aimDecimalAnimate);
            Set(manager, "_timeSlider", timeSlider);
            Set(manager, "_timeParams", timeLabel);
            Set(manager, "_uiTopPar", topBar);
            Set(manager, "_nextLevelObj", nextLevel);
            Set(manager, "_winLossScreen", winLoss);
            Set(manager, "_optionsMenu", options);
            Set(manager, "_banner", banner);
            Set(manager, "_playButtonImage", play.GetComponent<Image>());
            Set(manager, "_playSprite", Sprite("Play"));
            Set(manager, "_pauseSprite", Sprite("Pause"));
            Set(manager, "_uiTutorialDim", tutorialDim);
            Set(manager, "_backgroundDim", backgroundDim);
            for (int i = 0; i < popups.Length; i++)
                Set(manager, $"_landscapeTutorialPopup{i + 1}", popups[i]);

            return new GameUi(manager, log, testLevelSelect, enemyInfo);
        }

        /// <summary>
        /// A slot grid as UiActionGrid's editor Reset leaves it: each child a row (a horizontal
        /// layout group) of RowSlots slots, rows counting up from the first, slot size and spacing
        /// taken from the layout; and the drag handler that takes the grid's presses.
        /// </summary>
        static UiActionGrid ActionGrid(string name, Transform parent, float y, string[] rowNames, out UiDragHandler drag)
        {
            var grid = Ui<UiActionGrid>(name, parent, 0, y, RowSlots * SlotPitch, rowNames.Length * SlotPitch);
            drag = grid.gameObject.AddComponent<UiDragHandler>();
            var rowType = typeof(UiActionGrid).GetNestedType("Row", BindingFlags.NonPublic);
            var rows = Array.CreateInstance(rowType, rowNames.Length);
            for (int r = 0; r < rowNames.Length; r++)
            {
                var row = Ui(rowNames[r], grid.transform, 0, (r - (rowNames.Length - 1) / 2f) * SlotPitch, RowSlots * SlotPitch, SlotSize);
                row.gameObject.AddComponent<HorizontalLayoutGroup>().spacing = SlotSpacing;
                var slots = new UiActionSlot[RowSlots];
                for (int j = 0; j < RowSlots; j++)
                    slots[j] = Slot($"Slot{j}", row, (j - (RowSlots - 1) / 2f) * SlotPitch);
                rows.SetValue(Activator.CreateInstance(rowType, new object[] { slots }), r);
            }
            Set(grid, "_slots", rows);
            Set(grid, "_rect", grid.transform);
            Set(grid, "_slotSize", new Vector2(SlotSize, SlotSize));
            Set(grid, "_spacing", new Vector2(SlotSpacing, SlotSpacing));
            return grid;
        }

        /// <summary>A slot with the children UiActionSlot's editor Reset looks for under Holder/.</summary>
        static UiActionSlot Slot(string name, Transform parent, float x)
        {
            var slot = Ui<UiActionSlot>(name, parent, x, 0, SlotSize, SlotSize);
            var holder = Ui("Holder", slot.transform, 0, 0, SlotSize, SlotSize);
            var background = Ui<Image>("ActionBackground", holder, 0, 0, SlotSize, SlotSize);
            var action = Ui<Image>("Action", holder, 0, 0, SlotSize * 0.8f, SlotSize * 0.8f);
            var actionsActivated = Ui<Image>("ActionsActivated", holder, 0, 0, SlotSize, SlotSize).gameObject;
            var itemsActivated = Ui<Image>("ItemsActivated", holder, 0, 0, SlotSize, SlotSize).gameObject;
            var tutorial = Ui<UITutorialTrigger>("Tutorial", holder, 0, 0, SlotSize, SlotSize).gameObject;
            tutorial.AddComponent<Image>();
            var locked = Ui<Image>("Locked", holder, 0, 0, SlotSize, SlotSize);
            locked.enabled = false;
            var dust = Ui<Image>("DustRing", holder, 0, 0, SlotSize * 1.5f, SlotSize * 1.5f);
            var dustRing = dust.gameObject.AddComponent<UiAnimateImageOneShot>();
            Set(dustRing, "_sprites", Frames("DustRing", 6));
            Set(dustRing, "_framerate", 12f);
            Set(dustRing, "_image", dust);
            actionsActivated.SetActive(false);
            itemsActivated.SetActive(false);
            tutorial.SetActive(false);

            Set(slot, "_itemImage", action);
            Set(slot, "_bgImage", background);
            Set(slot, "_actionsActivated", actionsActivated);
            Set(slot, "_itemsActivated", itemsActivated);
            Set(slot, "_tutorialActivated", tutorial);
            Set(slot, "_lockedImage", locked);
            Set(slot, "_lockedSprites", Frames("Lock", 4));
            Set(slot, "_dustRing", dustRing);
            return slot;
        }

        /// <summary>
        /// The fuse over the sequence, burning from its start (full) on the left to its end on the
        /// right; its head stops over each slot: Evens for an even slot count, Odds for an odd one,
        /// each centred.
        /// </summary>
        static UiFuse BuildFuse(Transform parent)
        {
            const float half = RowSlots * SlotPitch / 2;
            var fuse = Ui<UiFuse>("Fuse", parent, 0, 330, 2 * half, 40);
            var line = Ui<Image>("FuseLine", fuse.transform, 0, 0, 2 * half, 20);
            var head = Ui<Image>("FuseHead", fuse.transform, -half, 0, 40, 40);
            List<UiFuse.FusePosition> Positions(string name, int count) => Enumerable.Range(0, count).Select(i =>
            {
                float x = (i - (count - 1) / 2f) * SlotPitch;
                return new UiFuse.FusePosition { FillAmount = 1 - (x + half) / (2 * half), Position = Marker($"{name}{i}", fuse.transform, x, 0) };
            }).ToList();
            Set(fuse, "_fuse", line);
            Set(fuse, "_fuseHead", head.transform);
            Set(fuse, "_start", Marker("FuseStart", fuse.transform, -half, 0));
            Set(fuse, "_end", Marker("FuseEnd", fuse.transform, half, 0));
            Set(fuse, "Evens", Positions("FuseEven", RowSlots));
            Set(fuse, "Odds", Positions("FuseOdd", RowSlots - 1));
            Set(fuse, "_speed", 4f);
            return fuse;
        }

        /// <summary>The enemy info bar that takes the inventory's place, and the cards' parent and blocker.</summary>
        static UiEnemyInfoBar BuildEnemyInfo(RectTransform canvas, UiInventoryManager inventoryManager)
        {
            var bar = Ui<UiEnemyInfoBar>("EnemyInfo", canvas, 480, -100, 960, 700);
            Set(bar, "_animation", Animate(Ui<Image>("EnemyAnimation", bar.transform, 0, 100, 300, 300), new Sprite[0]));
            Set(bar, "_enemyName", Text("EnemyName", bar.transform, null, 0, -100, 600, 80).GetComponent<Localize>());
            Set(bar, "_enemyInfoButton", Button("EnemyInfoButton", bar.transform, term: "InGame/EnemyInfo", y: -220));
            Set(bar, "_inventoryManager", inventoryManager);
            bar.gameObject.SetActive(false);

            var cards = Ui("Cards", canvas, 0, 0, 1920, 1080);
            var blocker = Ui<Image>("CardBlocker", cards, 0, 0, 1920, 1080).gameObject;
            blocker.SetActive(false);
            Set(bar, "_enemyInfoParent", cards);
            Set(bar, "_blocker", blocker);
            return bar;
        }

        /// <summary>The end screen: three stars (child 0 empty, child 1 full) on a win, the wheel and dust on a loss.</summary>
        static UiWinLossScreen BuildWinLoss(RectTransform canvas, UiManager manager, out GameObject nextLevel)
        {
            var screen = Ui<UiWinLossScreen>("WinLossScreen", canvas, 0, 0, 1000, 700);
            screen.gameObject.AddComponent<Image>();
            var win = Ui("Win", screen.transform, 0, 50, 900, 500).gameObject;
            Text("WinTitle", win.transform, "InGame/Won", 0, 180, 800, 100);
            var stars = new Transform[3];
            for (int i = 0; i < stars.Length; i++)
            {
                stars[i] = Ui($"Star{i}", win.transform, (i - 1) * 250, 0, 200, 200);
                Ui<Image>("Empty", stars[i], 0, 0, 200, 200).sprite = Sprite("StarEmpty");
                Ui<Image>("Full", stars[i], 0, 0, 200, 200).sprite = Sprite("StarFull");
            }
            var loss = Ui("Loss", screen.transform, 0, 50, 900, 500).gameObject;
            Text("LossTitle", loss.transform, "InGame/Lost", 0, 180, 800, 100);
            Set(screen, "_wheelImage", Ui<Image>("Wheel", loss.transform, 0, 0, 300, 300));
            Set(screen, "_dustImageLeft", Ui<Image>("DustLeft", loss.transform, -250, -100, 200, 200));
            Set(screen, "_dustImageRight", Ui<Image>("DustRight", loss.transform, 250, -100, 200, 200));
            Set(screen, "_wheelAnimation", Frames("Wheel", 6));
            Set(screen, "_dustAnimation", Frames("Dust", 5));
            Set(screen, "_winParent", win);
            Set(screen, "_lossParent", loss);
            Set(screen, "_stars", stars);
            nextLevel = Button("NextLevelButton", screen.transform, manager, nameof(UiManager.NextLevel), "InGame/NextLevel", 0, -270).gameObject;
            win.SetActive(false);
            loss.SetActive(false);
            screen.gameObject.SetActive(false);
            return screen;
        }

        /// <summary>The banner: the level popup, the round popup and the pause popup, over a blocker.</summary>
        static UiStartPopup BuildStartPopup(RectTransform canvas, LocalizationParamsManager realmLandscape, Localize titleLandscape)
        {
            var popup = Ui<UiStartPopup>("StartPopup", canvas, 0, 0, 1920, 1080);
            var blocker = Ui<Image>("Blocker", popup.transform, 0, 0, 1920, 1080).gameObject;
            var level = Ui("LevelPopup", popup.transform, 0, 0, 900, 400).gameObject;
            var title = Text("LevelPopupTitle", level.transform, null, 0, 100, 800, 80).GetComponent<Localize>();
            var realm = Text("LevelPopupRealm", level.transform, "InGame/Realm", 0, 0, 800, 80).gameObject.AddComponent<LocalizationParamsManager>();
            var levelPar = Ui<TextMeshProUGUI>("LevelPopupPar", level.transform, 0, -100, 300, 80);
            var round = Ui("RoundPopup", popup.transform, 0, 0, 900, 400).gameObject;
            var roundNumber = Text("RoundPopupNumber", round.transform, "InGame/Round", 0, 50, 800, 80).gameObject.AddComponent<LocalizationParamsManager>();
            var roundPar = Ui<TextMeshProUGUI>("RoundPopupPar", round.transform, 0, -50, 300, 80);
            var pause = Ui("PausePopup", popup.transform, 0, 0, 900, 400).gameObject;
            Text("PauseTitle", pause.transform, "InGame/Paused", 0, 0, 800, 80);
            Set(popup, "_levelPopup", level);
            Set(popup, "_roundPopup", round);
            Set(popup, "_pausePopup", pause);
            Set(popup, "_blocker", blocker);
            Set(popup, "_levelTitle", title);
            Set(popup, "_levelParText", levelPar);
            Set(popup, "_roundParText", roundPar);
            Set(popup, "_roundNumber", roundNumber);
            Set(popup, "_realmParams", realm);
            Set(popup, "_realmParamsLandscape", realmLandscape);
            Set(popup, "_levelTitleLandscape", titleLandscape);
            level.SetActive(false);
            round.SetActive(false);
            pause.SetActive(false);
            popup.gameObject.SetActive(false);
            return popup;
        }

        /// <summary>
        /// The developers' level list (TestLevelSelect/Panel/Scroll/Viewport/Content): its buttons
        /// hide the object four parents up, TestLevelSelect, which the options menu's
        /// TestLevelSelectButton shows. It starts hidden (OnEnable reads the current world, which is
        /// -1 for a map from a file).
        /// </summary>
        static UiTestLevelSelect BuildTestLevelSelect(RectTransform canvas, GameObject options)
        {
            var panel = Ui("TestLevelSelect", canvas, 0, 0, 1920, 1080).gameObject;
            var opener = Button("TestLevelSelectButton", options.transform, () =>
            {
                options.SetActive(false);
                panel.SetActive(true);
            }, "InGame/TestLevelSelect", 0, -300);
            canvas.gameObject.AddComponent<PurchasedOnly>().Target = opener.gameObject;
            var window = Ui<Image>("Panel", panel.transform, 0, 0, 800, 900).transform;
            var viewport = Ui("Viewport", Ui("Scroll", window, 0, 0, 800, 900), 0, 0, 800, 900);
            var list = Ui<UiTestLevelSelect>("Content", viewport, 0, 0, 800, 900);
            var prefab = UiPrefab("TestLevelButton", 700, 80);
            prefab.AddComponent<Button>();
            Ui<TextMeshProUGUI>("Label", prefab.transform, 0, 0, 700, 80).fontSize = 40;
            Set(list, "_buttonPrefab", prefab);
            panel.SetActive(false);
            return list;
        }

        /// <summary>A UiAnimateBetween sliding target between two marker rects (0 hides it at the end).</summary>
        static UiAnimateBetween Slide(Transform target, RectTransform zero, RectTransform one)
        {
            var slide = target.gameObject.AddComponent<UiAnimateBetween>();
            Set(slide, "_target", target);
            Set(slide, "_zeroPos", zero);
            Set(slide, "_onePos", one);
            Set(slide, "_speed", 4f);
            Set(slide, "_disableTargetAtZero", true);
            return slide;
        }

        /// <summary>An empty inactive rect that only marks a position.</summary>
        static RectTransform Marker(string name, Transform parent, float x, float y)
        {
            var marker = Ui(name, parent, x, y);
            marker.gameObject.SetActive(false);
            return marker;
        }
    }

    /// <summary>
    /// Shows its target (the developers' level select opener, which loads any world) only while the
    /// game is purchased, following PurchaseManager.OnPurchaseStatusChanged.
    /// </summary>
    public class PurchasedOnly : MonoBehaviour
    {
        public GameObject Target;

        void Awake()
        {
            GlobalManager.PurchaseManager.OnPurchaseStatusChanged += Show;
            Show();
        }

        void OnDestroy() => GlobalManager.PurchaseManager.OnPurchaseStatusChanged -= Show;

        void Show() => Target.SetActive(PurchaseManager.HasPurchased);
    }

    /// <summary>
    /// Unity's layout of the play grid, which the UI stand-in does not do (it has no layout pass):
    /// the AspectRatioFitter (Fit In Parent) sizes the grid inside the play area, and the rows and
    /// cells take the places that UiPlayGridController's camera fit reads back: a row is one unit
    /// high (row 1's height is the unit), row y's centre is y + 1.25 units above the grid's bottom
    /// edge (0.75 below row 0, 0.5 above the top row), and a row's active cells, one unit wide,
    /// stand centred with half a unit to spare at each end. It runs at the end of each frame, as
    /// Unity rebuilds a canvas's layout before drawing it.
    /// </summary>
    public class PlayGridLayout : MonoBehaviour
    {
        public RectTransform[] Rows;

        void LateUpdate()
        {
            var grid = (RectTransform)transform;
            var area = ((RectTransform)grid.parent).rect.size;
            float aspect = GetComponent<AspectRatioFitter>().aspectRatio;
            var size = area.x / area.y > aspect ? new Vector2(area.y * aspect, area.y) : new Vector2(area.x, area.x / aspect);
            grid.anchorMin = Vector2.zero;
            grid.anchorMax = new Vector2(1, 1);
            grid.anchoredPosition = Vector2.zero;
            grid.sizeDelta = size - area;

            int rows = Rows.Count(r => r.gameObject.activeSelf);
            float unit = size.y / (rows + 1.25f);
            for (int y = 0; y < Rows.Length; y++)
            {
                Rows[y].sizeDelta = new Vector2(size.x, unit);
                Rows[y].anchoredPosition = new Vector2(0, (y + 1.25f) * unit - size.y / 2);
                var cells = Enumerable.Range(0, Rows[y].childCount).Select(i => (RectTransform)Rows[y].GetChild(i)).ToArray();
                int columns = cells.Count(c => c.gameObject.activeSelf);
                for (int x = 0; x < cells.Length; x++)
                {
                    cells[x].sizeDelta = new Vector2(unit, unit);
                    cells[x].anchoredPosition = new Vector2((x + 1 - (columns + 1) / 2f) * unit, 0);
                }
            }
        }
    }
}
