using System.Collections.Generic;
using System.IO;
using System.Linq;
using Xunit;
using static Pelrimex.Tests.PlayerRun;

namespace Pelrimex.Tests
{
    /// <summary>
    /// The card codex and the enemy codex in the main menu, and paging through a card. The codex
    /// order is Target, Starfish, Roc (card 0, shown by World0's RocWatch), Deep One, then the other
    /// enemies a player meets.
    /// </summary>
    public class CodexTests
    {
        [Fact]
        public void CardCodex_ShowsSeenCards_AndOpensAndClosesThem()
        {
            // The save marks the Roc's card (0) seen; the first two cards are unlocked from the start.
            var run = PlayerRun.Run(
                "click OpenCardCodexButton\nshow CardCodex\n" +
                "click CardEntry4\nclick CardEntry3\nshow CardCodex\n" +
                "click ButtonExit\nshow CardCodex\n",
                SavedHome(cardsSeen: "0"));

            var pages = Blocks(run, "CardCodex");
            Assert.Equal(3, pages.Count);
            var first = new[]
            {
                "CardCodex",
                "  CardCodexTitle \"Cards\"",
                "  CardCodexBackButton [button]",
                "    Label \"Back\"",
                "  CardEntry1 [button]",
                "    Art",
                "    Label \"Target\"",
                "  CardEntry2 [button]",
                "    Art",
                "    Label \"Starfish\"",
                "  CardEntry3 [button]",
                "    Art",
                "    Label \"Roc\"",
                "  CardEntry4 [button, not interactable]",
                "    Art",
                "    Label \"???\"",
            };
            // A card for each of the 20 enemies a player meets: the 16 after the first four unseen too.
            Assert.Equal(first, pages[0].Take(first.Length));
            Assert.Equal("  CardEntry20 [button, not interactable]", pages[0][^4]);
            Assert.Equal(17, pages[0].Count(l => l == "    Label \"???\""));
            Assert.Equal("  CardHolder", pages[0][^1]);
            Assert.Contains("Not interactable: CardEntry4", run.Lines);
            // The Roc's card is open over the page, and the back button is gone while it is.
            Assert.Equal(new[] { "  CardHolder", "    RocCard(Clone)", "      Title \"Roc\"" }, pages[1].SkipWhile(l => l != "  CardHolder").Take(3));
            Assert.DoesNotContain(pages[1], l => l.Contains("Back"));
            Assert.Equal(pages[0], pages[2]);
            AssertNoErrors(run);
            Directory.Delete(run.Home, true);
        }

        [Fact]
        public void EnemyCodex_ShowsSeenEnemies_HidesSpareButtons_AndOpensTheirCards()
        {
            // The save marks the Deep One's card (3) seen; the first enemy is always shown.
            var run = PlayerRun.Run(
                "click OpenEnemyCodexButton\nshow EnemyCodex\n" +
                "click EnemyEntry2\nclick EnemyEntry4\nshow EnemyCodex/CardHolder\nshow EnemyCodexBackButton\n" +
                "click ButtonExit\nshow EnemyCodexBackButton\n",
                SavedHome(cardsSeen: "3"));

            PlayerRun.AssertLinesInOrder(run,
                "EnemyCodex",
                "  EnemyCodexTitle \"Enemies\"",
                "  EnemyCodexBackButton [button]",
                "    Label \"Back\"",
                "  EnemyEntry1 [button]",
                "    Label \"Target\"",
                "  EnemyEntry2 [button, not interactable]",
                "    Label \"???\"",
                "  EnemyEntry3 [button, not interactable]",
                "    Label \"???\"",
                "  EnemyEntry4 [button]",
                "    Label \"Deep One\"",
                "  CardHolder",
                "Not interactable: EnemyEntry2",
                "CardHolder",
                "  DeepOneCard(Clone)",
                "    Title \"Deep One\"",
                "      Page1 \"A deep one flies up when a bomb hits it.\"",
                // Hidden while the card is open, back once it is closed.
                "No active object: EnemyCodexBackButton",
                "EnemyCodexBackButton [button]");
            // Twenty-four places for twenty enemies: the last four are hidden.
            Assert.Contains("  EnemyEntry20 [button, not interactable]", run.Lines);
            Assert.DoesNotContain(run.Lines, l => l.Contains("EnemyEntry21") || l.Contains("EnemyEntry24"));
            AssertNoErrors(run);
            Directory.Delete(run.Home, true);
        }

        [Fact]
        public void Card_OpensOnItsFirstPage_PagesForwardAndBack_AndExitsFromTheLast()
        {
            var run = PlayerRun.Run(
                "click OpenCardCodexButton\nclick CardEntry3\nshow CardHolder\n" +
                "click ButtonForward\nshow CardHolder\nclick ButtonForward\nshow CardHolder\n" +
                "click ButtonBack\nshow CardHolder\nclick ButtonForward\nclick ButtonExitLast\nshow CardCodexBackButton\nshow CardHolder\n",
                SavedHome(cardsSeen: "0"));

            var shown = Blocks(run, "CardHolder");
            Assert.Equal(5, shown.Count);
            // Page, dots (the filled one at the page's place) and the buttons each page shows.
            string[] Card(int page, string dots, params string[] buttons) => new[]
                {
                    "CardHolder",
                    "  RocCard(Clone)",
                    "    Title \"Roc\"",
                    "    Pages",
                    $"      Page{page} \"{RocPages[page - 1]}\"",
                    "    Dots",
                }.Concat(dots.Select(d => d == 'o' ? "      FilledDot" : "      Dot"))
                .Concat(buttons.SelectMany(b => new[] { $"    {b} [button]", $"      Label \"{Labels[b]}\"" })).ToArray();
            Assert.Equal(Card(1, "o..", "ButtonForward", "ButtonExit"), Merged(shown[0]));
            Assert.Equal(Card(2, ".o.", "ButtonBack", "ButtonForward", "ButtonExit"), Merged(shown[1]));
            Assert.Equal(Card(3, "..o", "ButtonBack", "ButtonExitLast", "ButtonExit"), Merged(shown[2]));
            Assert.Equal(Card(2, ".o.", "ButtonBack", "ButtonForward", "ButtonExit"), Merged(shown[3]));
            // The last page's exit closed the card and brought the codex's back button back.
            Assert.Equal(new[] { "CardHolder" }, shown[4]);
            Assert.Contains("CardCodexBackButton [button]", run.Lines);
            AssertNoErrors(run);
            Directory.Delete(run.Home, true);
        }

        static readonly string[] RocPages =
        {
            "A roc moves one square along every round.",
            "Aim where it will be when the bomb arrives, not where it is now.",
            "If a roc lands in your aim column, the level is lost.",
        };

        static readonly Dictionary<string, string> Labels = new()
        {
            ["ButtonBack"] = "Back", ["ButtonForward"] = "Next", ["ButtonExitLast"] = "Got it", ["ButtonExit"] = "Close",
        };

        /// <summary>A new HOME whose save (world 0 open to level 3) marks these cards seen.</summary>
        static string SavedHome(string cardsSeen) =>
            HomeWithSave("{\"Worlds\":[{\"LevelsUnlocked\":4},{\"LevelsUnlocked\":0}],\"CardsSeen\":[" + cardsSeen + "]}");

        /// <summary>Undoes `show`'s merging of identical sibling leaves ("Dot (x2)").</summary>
        static string[] Merged(string[] block) => block.SelectMany(l =>
            l.EndsWith(" (x2)") ? Enumerable.Repeat(l[..^5], 2) : new[] { l }).ToArray();
    }
}
