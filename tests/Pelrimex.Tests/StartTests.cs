using System.IO;
using System.Linq;
using Xunit;

namespace Pelrimex.Tests
{
    /// <summary>The start: the Player boots to the main menu, answers the commands, and quits.</summary>
    public class StartTests
    {
        [Fact]
        public void BootsToTheMainMenu_OpensAndClosesSettings_AndQuits()
        {
            var run = PlayerRun.Run(
                "show\n" +
                "click SettingsButton\nwait 1\nshow Settings\nclick UnlockAllLevelsButton\n" +
                "click SettingsBackButton\nwait 1\nshow Settings\n" +
                "click QuitButton\nshow\n");

            PlayerRun.AssertNoErrors(run);
            PlayerRun.AssertLinesInOrder(run,
                "Game started regularly",
                "Finished loading main menu scene",
                // The main menu, before any star: play goes straight into the first level.
                "MainMenuCanvas",
                "  MainMenu",
                "    PlayFirstButton [button]",
                "      Label \"Play\"",
                "    SettingsButton [button]",
                "      Label \"Settings\"",
                "    QuitButton [button]",
                "      Label \"Quit\"",
                "  Settings [off screen]",
                // Settings slid in.
                "Settings",
                "  SettingsTitle \"Settings\"",
                "  SettingsBackButton [button]",
                "    Label \"Back\"",
                // And out again.
                "Settings [off screen]");
            // Quit ended the Player: the last `show` never ran.
            Assert.Single(run.Lines, "MainMenuCanvas");
            // The save is written at quit: it keeps every level unlocked.
            Assert.Equal(new[] { 4, 2 }, PlayerRun.Save(run)["Worlds"].Select(w => (int)w["LevelsUnlocked"]));
            Directory.Delete(run.Home, true);
        }
    }
}
