using System.IO;
using System.Linq;
using Newtonsoft.Json.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using static Pelrimex.Tests.PlayerRun;

namespace Pelrimex.Tests
{
    /// <summary>
    /// The main menu's worlds: the carousel, the level grid, the way back from a level (and the
    /// nudge of a world newly unlocked), the story scenes and hard mode, each run from the Player
    /// on a save the test writes into its own HOME.
    /// </summary>
    public class MenuTests
    {
        // World 0: the first two levels cleared (3 and 1 stars), the third open, the story before
        // the second level seen.
        const string Progress = "{\"Worlds\":[{\"Stars\":{\"FirstThrow\":3,\"HigherAim\":1},\"LevelsUnlocked\":3,\"StoryLevelsSeen\":[2]},{}]}";

        [Fact]
        public void Carousel_ShowsEachWorldsStatus_CyclesWithItsButtons_AndOpensOnlyAPaidWorld()
        {
            var run = PlayerRun.Run(
                "click PlayButton\nwait 1\nshow WorldCarousel\n" +
                "click World0RightButton\nwait 1\nshow WorldCarousel\n" +
                "click World1Card\nclick World1BuyButton\nwait 0.2\nclick OldEnoughButton\n" +
                "click World1LeftButton\nwait 1\nclick World0Card\nwait 0.2\nshow WorldLevels\n",
                HomeWithSave(Progress));

            AssertNoErrors(run);
            PlayerRun.AssertLinesInOrder(run,
                // World 0 in the middle: paid and open, 2 of 4 levels cleared, 4 of 12 stars.
                "WorldCarousel",
                "  World0Card [button]",
                "    Title \"World 1\"",
                "    Stats \"2 / 4\\n4 / 12\"",
                "    InfoMessage \"Open\"",
                "      DotFilled(Clone)",
                "      DotEmpty(Clone)",
                "    World0RightButton [button]",
                "  World1Card [button, not interactable] [off screen]",
                // World 1 slid in: not paid, so the buy message and the chains, and no opening it.
                "WorldCarousel",
                "  World0Card [button] [off screen]",
                "  World1Card [button, not interactable]",
                "    Title \"World 2\"",
                "    QuestText \"Part of the full game\"",
                "    BuyMessage \"Buy the full game to play this world\"",
                "      World1BuyButton [button]",
                "    Chains",
                "    World1LeftButton [button]",
                "Not interactable: World1Card",
                // The buy button asks the age gate, then the store, which says no.
                "Firebase event: openPurchase",
                "Not purchased",
                // Back to world 0, whose card opens its level grid.
                "WorldLevels",
                "  BackToWorldsButton [button]",
                "  WorldTitle \"World 1\"",
                "  WorldStats \"2 / 4\\n4 / 12\"");
            Assert.DoesNotContain(run.Lines, l => l.StartsWith("Setting current world"));
            Directory.Delete(run.Home, true);
        }

        [Fact]
        public void LevelGrid_ShowsCompletedUnlockedAndLockedLevels_WithStoryEntries_AndLoadsTheClickedLevel()
        {
            var run = PlayerRun.Run(
                "click PlayButton\nwait 1\nclick World0Card\nwait 0.2\nshow LevelGrid\n" +
                "click LevelGrid/#5\nclick LevelGrid/#3\nwait 2\n",
                HomeWithSave(Progress));

            AssertNoErrors(run);
            PlayerRun.AssertLinesInOrder(run,
                "LevelGrid",
                "  CompletedLevelButton(Clone) [button]",
                "    Number \"01\"",
                "    Name \"First Throw\"",
                "    StarFilled (x3)",
                "  StoryButton(Clone) [button]",
                "    Number \"\"",
                "    Name \"Departure\"",
                "  CompletedLevelButton(Clone) [button]",
                "    Number \"02\"",
                "    Name \"Higher Aim\"",
                "    StarEmpty (x2)",
                "    StarFilled",
                "  UnlockedLevelButton(Clone) [button]",
                "    Number \"03\"",
                "    Name \"Side Step\"",
                "    StarEmpty (x3)",
                "  LockedStoryButton(Clone) [button, not interactable]",
                "  LockedLevelButton(Clone) [button, not interactable]",
                "    Number \"04\"",
                "    Name \"Roc Watch\"",
                "Not interactable: LevelGrid/#5",
                // Level 03 (index 2) of world 0, through AddressableManager into the Game scene.
                "Setting current world and level to 0-2",
                "Loading game scene for world 0",
                "Loading addressables for world 0",
                "Finished loading addressables for world 0",
                "Loading 0-2");
            var save = Save(run);
            Assert.Equal(0, (int)save["CurrentWorld"]);
            Assert.Equal(2, (int)save["CurrentLevel"]);
            Directory.Delete(run.Home, true);
        }

        [Fact]
        public void BackFromALevel_NudgesANewWorldOnce_ThenOpensTheGridOnTheCurrentWorld()
        {
            // World 0 cleared, so world 1 is unlocked but not yet nudged.
            var home = HomeWithSave("{\"Worlds\":[{\"Stars\":{\"FirstThrow\":3,\"HigherAim\":2,\"SideStep\":3,\"RocWatch\":1},\"LevelsUnlocked\":4,\"StoryLevelsSeen\":[2,4]},{\"LevelsUnlocked\":1}]}");
            var run = PlayerRun.Run(
                "click PlayButton\nwait 1\nclick World0Card\nclick LevelGrid/#3\nwait 2\nclick ExitButton\nwait 3\nshow WorldCarousel\n" +
                "click World1LeftButton\nwait 1\nclick World0Card\nclick LevelGrid/#3\nwait 2\nclick ExitButton\nwait 3\nshow WorldLevels\n",
                home);

            AssertNoErrors(run);
            PlayerRun.AssertLinesInOrder(run,
                "Setting current world and level to 0-2",
                "Loading main menu scene",
                "Finished loading main menu scene",
                // Back the first time: the carousel has slid to world 1.
                "WorldCarousel",
                "  World0Card [button] [off screen]",
                "  World1Card [button, not interactable]",
                "Setting current world and level to 0-2",
                "Loading main menu scene",
                // Back the second time: world 1 was nudged, so the grid opens on world 0, level 2.
                "WORLDS 0 LEVEL 2",
                "Finished loading main menu scene",
                "WorldLevels",
                "  BackToWorldsButton [button]",
                "  WorldTitle \"World 1\"",
                "  WorldStats \"4 / 4\\n9 / 12\"");
            Assert.Single(run.Lines, "WorldCarousel");
            Assert.Single(run.Lines, "WORLDS 0 LEVEL 2");
            Assert.True((bool)Save(run)["Worlds"][1]["Nudged"]);
            Directory.Delete(run.Home, true);
        }

        [Fact]
        public void Story_OpensFromItsEntry_StepsThroughItsSegments_IsSavedAsSeen_AndOpensTheNextLevel()
        {
            var run = PlayerRun.Run(
                "click PlayButton\nwait 1\nclick World0Card\nwait 0.2\nclick LevelGrid/#2\n" +
                "click LevelGrid/#1\nwait 4\nshow StoryNextButton\nwait 4\nshow Story\n" +
                "click StoryNextButton\nwait 0.5\nshow Story\n" +
                "click StoryExitButton\nwait 2\nshow Story\nshow LevelGrid\n",
                HomeWithSave("{\"Worlds\":[{\"Stars\":{\"FirstThrow\":3},\"LevelsUnlocked\":2},{}]}"));

            AssertNoErrors(run);
            PlayerRun.AssertLinesInOrder(run,
                // Level 02 waits for the story before it.
                "Not interactable: LevelGrid/#2",
                // Next waits for the line to roll out, not only for the portrait's second.
                "StoryNextButton [button, not interactable]",
                "Story",
                "    StoryName \"Captain\"",
                "    StoryText \"The cart is loaded. Up the road, the grid is full of them.\"",
                "  StoryNextButton [button]",
                "Story",
                "    StoryName \"Pelrimex\"",
                "    StoryText \"Then I throw until the way is clear.\"",
                "  StoryNextButton [button, not interactable]",
                "  StoryExitButton [button]",
                // Closed, and level 02 open.
                "No active object: Story",
                "  UnlockedLevelButton(Clone) [button]",
                "    Number \"02\"");
            Assert.Equal(new[] { 2 }, Save(run)["Worlds"][0]["StoryLevelsSeen"].Select(t => (int)t));
            Directory.Delete(run.Home, true);
        }

        [Fact]
        public void HardModeSwitch_ShowsTheHardWorlds_AndKeepsTheChoice()
        {
            var run = PlayerRun.Run("click PlayButton\nwait 1\nset HardModeSwitch 0.7\nwait 1\nshow LevelSelect\n", HomeWithSave(Progress));

            AssertNoErrors(run);
            PlayerRun.AssertLinesInOrder(run,
                "LevelSelect",
                "    HardModeSwitch [slider 1]",
                "  HardWorlds");
            Assert.DoesNotContain("  NormalWorlds", run.Lines);
            Assert.Equal(1, (int)JObject.Parse(File.ReadAllText(Path.Combine(run.SaveFolder, "prefs.json")))["Ints"]["HardMode"]);

            // The next start remembers it; the switch pulled below the middle goes back to normal.
            var again = PlayerRun.Run("click PlayButton\nwait 1\nshow HardMode\nset HardModeSwitch 0.3\nwait 1\nshow LevelSelect\n", run.Home);

            AssertNoErrors(again);
            PlayerRun.AssertLinesInOrder(again,
                "HardMode",
                "  HardModeSwitch [slider 1]",
                "LevelSelect",
                "    HardModeSwitch [slider 0]",
                "  NormalWorlds",
                "    WorldCarousel");
            Assert.DoesNotContain("  HardWorlds", again.Lines);
            Directory.Delete(run.Home, true);
        }
    }

    /// <summary>
    /// A world card's states that no Player run reaches: the store stand-in never sells, so a
    /// world after the first is never paid there. The card is prefab content (parented first, then
    /// given components, so no lifecycle runs).
    /// </summary>
    [Collection(nameof(ProcessWideState))]
    public class CarouselCardRulesTests
    {
        [Fact]
        public void APaidWorld_ShowsTheUnlockMessageAndChainsUntilUnlockedAndNudged_ThenOpens()
        {
            var root = UnityEngine.Engine.CreatePrefab("Card");
            var card = root.AddComponent<CarouselCard>();
            GameObject Part(string name, string field)
            {
                var part = new GameObject(name);
                part.transform.SetParent(root.transform, false);
                if (field != null) Player.SceneKit.Set(card, field, part);
                return part;
            }
            TextMeshProUGUI Text(string name, string field)
            {
                var text = Part(name, null).AddComponent<TextMeshProUGUI>();
                Player.SceneKit.Set(card, field, text);
                return text;
            }
            var open = root.AddComponent<Button>();
            Player.SceneKit.Set(card, "_bgButton", open);
            Player.SceneKit.Set(card, "buyButton", root.AddComponent<Button>());
            Player.SceneKit.Set(card, "_imagesToGrey", new Image[0]);
            GameObject chains = Part("Chains", "_chains"), buy = Part("Buy", "_buyMessage"), unlock = Part("Unlock", "_unlockMessage"),
                info = Part("Info", "_infoMessage"), demo = Part("Demo", "_demoMessage");
            TextMeshProUGUI stats = Text("Stats", "_statText"), quest = Text("Quest", "_questText");
            Text("StatTitle", "_statTitle");
            foreach (var message in new[] { buy, unlock, info, demo }) message.SetActive(false);

            // Paid, but the world before it is not cleared yet.
            card.SetStatus(true, hasPaid: true, hasUnlocked: false, 2, 0, 0, nudged: false, isDemo: false);
            Assert.Equal((true, true, false, false), (chains.activeSelf, unlock.activeSelf, info.activeSelf, buy.activeSelf));
            Assert.Equal((false, true, false), (open.enabled, stats.gameObject.activeSelf, quest.gameObject.activeSelf));

            // Unlocked, not yet nudged: still chained, but it opens.
            card.SetStatus(true, hasPaid: true, hasUnlocked: true, 2, 0, 0, nudged: false, isDemo: false);
            Assert.Equal((true, true, false, true), (chains.activeSelf, unlock.activeSelf, info.activeSelf, open.enabled));

            // Nudged: the chains are gone and the info shows.
            card.SetStatus(true, hasPaid: true, hasUnlocked: true, 2, 1, 3, nudged: true, isDemo: false);
            Assert.Equal((false, false, true, true), (chains.activeSelf, unlock.activeSelf, info.activeSelf, open.enabled));
            Assert.Equal("1 / 2\n3 / 6", stats.text);
        }
    }
}
