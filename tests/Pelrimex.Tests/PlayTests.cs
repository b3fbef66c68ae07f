using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json.Linq;
using Xunit;
using static Pelrimex.Tests.PlayerRun;

namespace Pelrimex.Tests
{
    /// <summary>
    /// Playing a level in the Game scene, run from the Player: a map from a file, the first level
    /// from the main menu, arranging the pieces, playing rounds to a win or a loss, restart, next
    /// level and exit, and the stars a won level saves.
    /// </summary>
    public class PlayTests
    {
        // Testing/TestMap.tmx: the cart at x 3 aims at height 1; a roc at (2, 2) flies one square
        // right a round; the drawer holds move left 1, a potion (aim x2) and a bomb. Played in that
        // order they hit the roc before it moves.
        const string WinTestMap = "click Drawer1/Slot0\nclick Drawer1/Slot1\nclick Drawer1/Slot2\nclick PlayButton\nwait 12\n";
        // World0/Level0 (FirstThrow): one bomb, one target; a tutorial level.
        const string WinFirstLevel = "click PlayFirstButton\nwait 3\nclick Drawer1/Slot0\nclick PlayButton\nwait 10\n";

        [Theory]
        [InlineData("Testing/TestMap.tmx")]
        [InlineData(null)]   // `--map` with no file: GameManager falls back to Testing/TestMap.tmx
        public void MapFromAFile_IsReadFromTheFiles_Played_AndNothingSaved(string map)
        {
            var args = map == null ? new[] { "--map" } : new[] { "--map", map };
            var run = PlayerRun.Run("wait 3.5\nshow TopBar\nshow Drawer1\n" + WinTestMap + "show WinLossScreen\nshow LogArea\n", null, 60, args);

            AssertNoErrors(run);
            Assert.Equal(map != null, run.Lines.Contains($"Loading map at '{map}'"));
            PlayerRun.AssertLinesInOrder(run, new[]
            {
                "Setting current world and level to -1",
                "Loading level from file",
                "TopBar", "  RoundCounter \"Round 1\"", "  ParText \"1 = \"", "  LevelRealm \"Test, level 0\"", "  LevelTitle \"Test map\"",
                "Drawer1", "  Slot0", "  Slot1", "  Slot2",
            }.Concat(ThreeStars).Concat(new[] { "LogArea", "  LogText \"Victory!\"" }).ToArray());
            Assert.DoesNotContain("  Slot3", Blocks(run, "Drawer1")[0]);
            // Test mode: neither the win nor the level is saved.
            Assert.DoesNotContain(run.Lines, l => l.StartsWith("Analytics event: levelCompleted"));
            Assert.False(File.Exists(Path.Combine(run.SaveFolder, "save.json")));
            Directory.Delete(run.Home, true);
        }

        [Fact]
        public void PlayFirst_LoadsWorld0Level0_FromWorld0sData()
        {
            var run = PlayerRun.Run("show MainMenu\nclick PlayFirstButton\nwait 3\nshow TopBar\nshow Drawer1\nshow TutorialPopups\nclick OptionsButton\nshow OptionsMenu\n");

            AssertNoErrors(run);
            PlayerRun.AssertLinesInOrder(run,
                "MainMenu", "  PlayFirstButton [button]",
                "Setting current world and level to 0-0",
                "Loading addressables for world 0",
                "Finished loading addressables for world 0",
                "Loading 0-0",
                // World0/Level0.tmx: FirstThrow, par 1, one bomb in a one-slot drawer (marked by the tutorial).
                "TopBar", "  RoundCounter \"Round 1\"", "  ParText \"1 = \"", "  LevelRealm \"World 1, level 1\"", "  LevelTitle \"First Throw\"",
                "Drawer1", "  Slot0",
                "TutorialPopups", "  TutorialPopup1");
            Assert.Equal(new[] { "Slot0" }, MarkedSlots(Blocks(run, "Drawer1")[0]));
            Assert.DoesNotContain("Loading level from file", run.Lines);
            // Not purchased: the options hold no developers' level select, which loads any world.
            var options = Blocks(run, "OptionsMenu")[0];
            Assert.Contains("  ResumeButton [button]", options);
            Assert.DoesNotContain(options, l => l.Contains("TestLevelSelectButton"));
            Directory.Delete(run.Home, true);
        }

        [Fact]
        public void ArrangingPieces_TapsAndDrags_RefusesLockedSlots_AndInTheTutorialOnlySlotIToSlotI()
        {
            // World 0 level 1 (HigherAim, a tutorial level): the drawer holds a potion (slot 0) and a
            // bomb (slot 1); the tutorial marks the first filled drawer slot, and the play button once
            // the drawer is empty.
            var tutorial = PlayerRun.Run(WinFirstLevel + "click NextLevelButton\nwait 3\nshow Drawer1\n" +
                "click Drawer1/Slot1\nshow Drawer1\n" +                       // bomb to sequence slot 0: refused (1 to 0)
                "click Drawer1/Slot0\nshow Drawer1\n" +                       // potion to sequence slot 0
                "click Drawer1/Slot1\nshow Drawer1\nshow PlayButton\n" +      // bomb to the first empty slot, 1
                "click Sequence/Slot0\nshow Drawer1\nshow PlayButton\n" +     // the potion back to the drawer
                "drag Drawer1/Slot0 Sequence/Slot0\nshow PlayButton\n" +      // and dragged into slot 0 again
                "click PlayButton\nwait 10\nshow WinLossScreen\n");

            AssertNoErrors(tutorial);
            var drawer = Blocks(tutorial, "Drawer1").Select(MarkedSlots).ToList();
            Assert.Equal(new[] { "Slot0" }, drawer[0]);
            Assert.Equal(new[] { "Slot0" }, drawer[1]);
            Assert.Equal(new[] { "Slot1" }, drawer[2]);
            Assert.Empty(drawer[3]);
            Assert.Equal(new[] { "Slot0" }, drawer[4]);
            var play = Blocks(tutorial, "PlayButton");
            Assert.Contains("  PlayTutorialMark", play[0]);
            Assert.DoesNotContain("  PlayTutorialMark", play[1]);
            Assert.Contains("  PlayTutorialMark", play[2]);
            PlayerRun.AssertLinesInOrder(tutorial, new[] { "Loading 0-1" }.Concat(ThreeStars).ToArray());

            // World1/Level1.tmx (DeepDive): sequence slot 0 holds a locked move right 2, drawer slot
            // 0 a locked potion, drawer slot 1 the bomb. Only [move right 2, bomb] wins: the bomb
            // sends the deep one up into the roc.
            var locked = PlayerRun.Run("wait 3.5\n" +
                "click Drawer1/Slot0\n" +                        // locked: stays
                "drag Drawer1/Slot1 Sequence/Slot0\n" +          // onto a locked slot: refused
                "click Drawer1/Slot1\n" +                        // to the first empty unlocked slot, 1
                "click PlayButton\nwait 12\nshow WinLossScreen\n", null, 60, "--map", "World1/Level1.tmx");

            AssertNoErrors(locked);
            PlayerRun.AssertLinesInOrder(locked, ThreeStars);
            Directory.Delete(tutorial.Home, true);
            Directory.Delete(locked.Home, true);
        }

        [Fact]
        public void ARound_PlaysThroughTheSequencerAndUi_ToTheNextRound_ALoss_OrAWinWithStars()
        {
            var run = PlayerRun.Run("wait 3.5\n" +
                // Only move left: the cart steps left, throws nothing, the roc flies on: round 2.
                "click Drawer1/Slot0\nclick PlayButton\nwait 1.5\nshow Fuse\nshow LogArea\nshow StepCounter\nwait 8\nshow TopBar\nshow Inventory\n" +
                // Only the bomb: it misses, and the roc flies over the cart and drops its rock on it.
                "click RestartButton\nwait 4\nclick Drawer1/Slot2\nclick PlayButton\nwait 20\nshow WinLossScreen\nshow LogArea\n" +
                // All three: won in round 1 of par 1, three stars.
                "click RestartButton\nwait 4\n" + WinTestMap + "show WinLossScreen\nshow AimCounter\n",
                null, 60, "--map", "Testing/TestMap.tmx");

            AssertNoErrors(run);
            PlayerRun.AssertLinesInOrder(run, new[]
            {
                // The round is reckoned when play is pressed (the roc drops a rock beside the cart),
                // then played. Mid-round: the fuse burns at the first slot, whose move the log tells.
                "Enemy #0 drops rock.",
                "Fuse", "  FuseLine", "  FuseHead",
                "LogArea", "  LogText \"<size=56><color=#9EDEFE>Left 1</color></size>\"",
                "StepCounter \"1\"",
                "TopBar", "  RoundCounter \"Round 2\"",
                "Inventory", "    Sequence", "    DrawerGrid",
                "Restart: True",
                "Enemy #0 drops rock and destroys cart.",
                "WinLossScreen", "  Loss", "    LossTitle \"The cart is lost\"",
                "LogArea", "  LogText \"Defeat\"",
                "Restart: True",
            }.Concat(ThreeStars).Concat(new[] { "AimCounter \"2\"" }).ToArray());
            Directory.Delete(run.Home, true);
        }

        [Fact]
        public void RestartNextLevelAndExit()
        {
            var run = PlayerRun.Run(WinFirstLevel +
                "click NextLevelButton\nwait 3\nshow TopBar\n" +
                "click RestartButton\nwait 1\nshow TopBar\n" +
                "click ExitButton\nwait 3\nshow MainMenuCanvas\n");

            AssertNoErrors(run);
            PlayerRun.AssertLinesInOrder(run,
                "Loading 0-0",
                // Next level: SaveManager.NextLevel moves on to level 1, loaded in the same Game scene.
                "Setting current world and level to 0-1",
                "Addressables for world 0 already loaded",
                "Running 'restart current level'", "Restart: False",
                "Loading 0-1",
                "TopBar", "  RoundCounter \"Round 1\"", "  ParText \"1 = \"", "  LevelRealm \"World 1, level 2\"", "  LevelTitle \"Higher Aim\"",
                // Restart: the same level again.
                "Running 'restart current level'", "Restart: True", "Restarts: 1",
                "Loading 0-1",
                "TopBar", "  RoundCounter \"Round 1\"", "  ParText \"1 = \"", "  LevelRealm \"World 1, level 2\"", "  LevelTitle \"Higher Aim\"",
                // Exit: back to the main menu, at its level select.
                "Loading main menu scene",
                "Finished loading main menu scene",
                "MainMenuCanvas", "  LevelSelect");
            Assert.Equal(1, (int)Save(run)["CurrentLevel"]);
            Directory.Delete(run.Home, true);
        }

        [Fact]
        public void AWonLevel_SavesItsStars_UnlocksTheNext_AndANewStartReadsThem()
        {
            // The input ends in the win screen: the save written at quit keeps the win.
            var won = PlayerRun.Run(WinFirstLevel);

            AssertNoErrors(won);
            var world0 = Save(won)["Worlds"][0];
            Assert.Equal(3, (int)world0["Stars"]["FirstThrow"]);
            Assert.Equal(2, (int)world0["LevelsUnlocked"]);

            // A new start on that save: with a star in world 0 the menu's play opens the level
            // select instead of playing the first level.
            var again = PlayerRun.Run("show MainMenu\n", won.Home);
            AssertNoErrors(again);
            PlayerRun.AssertLinesInOrder(again, "MainMenu", "  PlayButton [button]");
            Assert.DoesNotContain("  PlayFirstButton [button]", again.Lines);
            Directory.Delete(won.Home, true);
        }

        [Fact]
        public void AMapWithEveryEnemyAndAction_Spawns_TellsAPart_AndPlaysByTheRules()
        {
            // Testing/AllEnemies.tmx: the cart at (4, 2) plays firework, loop, potion, mine, remote,
            // move right 2, magnet, wait. The firework bursts the crossfish, whose plus bursts the
            // propeller starfish (an X); with the gargoyle and the familiar, eight go down, and the
            // loop fires again. The potion (aim 4) and the mine lay a mine at (4, 4). The move crosses
            // the ghost: aim 2. The magnet carries the pinhead, stops on the shield mouse, pulls crab 1
            // along its row, and the pinhead bursts the balloon at (7, 2): the ballooner falls (#17).
            // The wait moves the enemies and lands them: crab 2's rock falls beside it, in the aim column.
            var run = PlayerRun.Run("wait 3.5\nshow Enemies\nshow Drawer1\nclick Enemies/#18\nwait 1\nshow EnemyInfo\nclick EnemyInfoButton\nclick ButtonExit\n" +
                string.Concat(Enumerable.Range(0, 8).Select(i => $"click Drawer1/Slot{i}\n")) +
                "click PlayButton\nwait 40\nshow WinLossScreen\nshow Mines\nshow Enemies\n", null, 60, "--map", "Testing/AllEnemies.tmx");

            AssertNoErrors(run);
            var spawned = new[]
            {
                "Beholder", "DragonLink", "DragonLink", "DragonDrop", "Frosty", "Starstrider", "PropellerStarfish", "Wyvern",
                "Crossfish", "Rug", "Ghost", "Gargoyle", "Familiar", "ShieldMouse", "Crab1", "Crab2", "Pinhead", "Balloner",
                "BeholderEye", "BeholderEye", "BeholderEye", "BeholderEye", "BallonerTop",
            };
            var pieces = new[] { "Bomb1", "Special1", "PositivePotion0", "Bomb2", "Special2", "Move2", "Bomb3", "Special0" };
            PlayerRun.AssertLinesInOrder(run, new[] { "Enemies" }.Concat(spawned.Select((name, i) => $"  {i}: {name}"))
                .Concat(pieces.Select(piece => $"      Action [{piece}]"))
                // A beholder's eye tells the beholder's name and opens its card.
                .Concat(new[] { "EnemyInfo", "  EnemyAnimation", "  EnemyName \"Beholder\"", "Opened card: BeholderCard", "Closed card!",
                    "Enemy #17 drops rock.", "Enemy #15 drops rock and destroys cart.", "Special_Wait",
                    "WinLossScreen", "  Loss", "Mines", "  Mine(Clone)" }).ToArray());
            // Left: the beholder and its eyes, the dragon and the two crabs.
            Assert.Equal(new[] { 0, 1, 2, 3, 14, 15, 18, 19, 20, 21 },
                Blocks(run, "Enemies")[1].Where(l => !l.StartsWith("    ")).Skip(1).Select(l => int.Parse(l.Split(':')[0])));
            Directory.Delete(run.Home, true);
        }
    }
}
