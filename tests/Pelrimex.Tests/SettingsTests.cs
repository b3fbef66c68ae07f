/*
 * Plays scripted sessions through the Player via PlayerRun.Run, then checks the printed lines in
 * order and the save.json and prefs.json files in the run's save folder. Each script is
 * newline-separated commands: click, wait, set, drag and show. Passing an earlier run's Home to a
 * second run starts the Player on that run's saved state, which is how the tests check that values
 * are kept between starts. AudioManagerRulesTests instead captures Console.Out around direct
 * AudioManager calls.
 */
using System;
using System.IO;
using System.Linq;
using System.Text.Json;
using Xunit;

namespace Pelrimex.Tests
{
    /// <summary>
    /// The settings page, fullscreen, skins, version and cursor, purchase and restore behind the age
    /// gate, music and sound: each job as a player would try it, through the Player.
    /// </summary>
    public class SettingsTests
    {
        // Win world 0 level 0 (one bomb into the drawer's one slot), so the menu's play button opens
        // level select.
        const string WinFirstLevel =
            "click PlayFirstButton\nwait 3\nclick TutorialOkButton\n" +
            "drag DrawerGrid/Drawer1/Slot0 Sequence/Slot0\nclick PlayButton\nwait 6\n";

        /// <summary>
        /// Parses one file from the run's save folder and returns its root element.
        /// </summary>
        static JsonElement Json(PlayerRun.Result run, string file) =>
            JsonDocument.Parse(File.ReadAllText(Path.Combine(run.SaveFolder, file))).RootElement;

        [Fact]
        public void SettingsPage_KeepsItsValues_AndTheyReachTheGame_UnlockAllAndResetActOnTheSave()
        {
            // Sets both volumes, the dim, the idle toggle, skin 2 and unlock all, then plays into
            // the first level. From there the music, the dim and the drag's grab sound show
            // whether the values reached the game.
            var run = PlayerRun.Run(
                "click SettingsButton\nwait 1\n" +
                "set MusicVolumeSlider 0.3\nset SoundVolumeSlider 0.6\nset BackgroundDimSlider 0.5\nclick StopIdlesToggle\n" +
                "click SkinButton2\nclick UnlockAllLevelsButton\nshow MusicManager\n" +
                "click SettingsBackButton\nclick PlayFirstButton\nwait 3\nshow BackgroundDim\n" +
                "click TutorialOkButton\ndrag DrawerGrid/Drawer1/Slot0 Sequence/Slot0\nshow AudioManager\n");
            PlayerRun.AssertLinesInOrder(run,
                "MusicManager",
                "  music(Clone) [playing MainMenu, volume 0.3]",
                "BackgroundDim [alpha 0.5]",
                "  Sound: SIDEBAR_GRAB [playing SIDEBAR_GRAB, volume 0.6]");
            // Unlock all was saved when the level loaded: every level of every world.
            var worlds = Json(run, "save.json").GetProperty("Worlds");
            // The expected count for each world is the number of .tmx files in its World folder.
            for (int w = 0; w < worlds.GetArrayLength(); w++)
                Assert.Equal(Directory.GetFiles(Path.Combine(PlayerRun.LevelsFolder, $"World{w}"), "*.tmx").Length, worlds[w].GetProperty("LevelsUnlocked").GetInt32());

            // The next start reads them again; reset game clears the save (and the skin).
            var again = PlayerRun.Run("click SettingsButton\nwait 1\nshow Settings\nclick ResetGameButton\n", run.Home);
            // The second start shows the sliders and the toggle with the values set in the first
            // run.
            PlayerRun.AssertLinesInOrder(again,
                "  MusicVolumeSlider [slider 0.3]",
                "  SoundVolumeSlider [slider 0.6]",
                "  BackgroundDimSlider [slider 0.5]",
                "  StopIdlesToggle [toggle on]");
            var save = Json(again, "save.json");
            // After reset, only world 0's first level is open and no stars remain.
            Assert.Equal(new[] { 1, 0 }, save.GetProperty("Worlds").EnumerateArray().Select(w => w.GetProperty("LevelsUnlocked").GetInt32()).ToArray());
            Assert.Empty(save.GetProperty("Worlds")[0].GetProperty("Stars").EnumerateObject());
            var prefs = Json(again, "prefs.json");
            // Reset sets the skin back to 0 but keeps StopIdles at 1.
            Assert.Equal(0, prefs.GetProperty("Ints").GetProperty("playerSkin").GetInt32());
            Assert.Equal(1, prefs.GetProperty("Ints").GetProperty("StopIdles").GetInt32());
            PlayerRun.AssertNoErrors(run);
            PlayerRun.AssertNoErrors(again);
            // Deleting run.Home is enough, because the second run used the same Home.
            Directory.Delete(run.Home, true);
        }

        [Fact]
        public void Fullscreen_IsKept_TheLogoTurnsTheEasterEggSkinOn_VersionAndCursorShow()
        {
            var run = PlayerRun.Run("click SettingsButton\nwait 1\nclick FullscreenToggle\nshow VersionNumber\nshow Cursor\n");
            PlayerRun.AssertLinesInOrder(run, "VersionNumber \"ver1.0.0\"", "Cursor");
            // The toggle writes 0 under this prefs key.
            Assert.Equal(0, Json(run, "prefs.json").GetProperty("Ints").GetProperty("Screenmanager Is Fullscreen mode").GetInt32());

            // The toggle reads off from prefs, and clicking it sets the key back to 1. The logo
            // button then stores playerSkin 1.
            var again = PlayerRun.Run("click SettingsButton\nwait 1\nshow FullscreenToggle\nclick FullscreenToggle\nclick LogoEasterEggButton\n", run.Home);
            PlayerRun.AssertLinesInOrder(again, "FullscreenToggle [toggle off]", "Fullscreen set on display, resolution: 1920, 1080");
            var ints = Json(again, "prefs.json").GetProperty("Ints");
            Assert.Equal(1, ints.GetProperty("Screenmanager Is Fullscreen mode").GetInt32());
            Assert.Equal(1, ints.GetProperty("playerSkin").GetInt32());
            Directory.Delete(run.Home, true);
        }

        [Fact]
        public void BuyAndRestore_AskTheAgeGateOnce_AndTheWorldsStayLocked_ThePrivacyPolicyOpensOnlyWhenOldEnough()
        {
            // Wins the first level, goes to world select and taps world 1's buy button twice. It
            // then restores from settings and opens the privacy policy.
            var run = PlayerRun.Run(WinFirstLevel +
                "click ExitButton\nwait 4\nclick BackToWorldsButton\nwait 1\nclick World0RightButton\nwait 2\n" +
                "click World1BuyButton\nwait 0.5\nshow AgeGate\nclick OldEnoughButton\nwait 0.5\nshow World1Card\n" +
                "click World1BuyButton\nwait 0.5\nshow AgeGate\n" +
                "click LevelSelectBackButton\nclick SettingsButton\nwait 1\nclick RestorePurchaseButton\nclick PrivacyPolicyButton\nwait 0.5\n");
            // "Not purchased" appears once for each buy and once for the restore. Each time, the
            // world card stays not interactable.
            PlayerRun.AssertLinesInOrder(run,
                "AgeGate",
                "  AgeGateQuestion \"Are you 13 or older?\"",
                "Not purchased",
                "World1Card [button, not interactable]",
                "  BuyMessage \"Buy the full game to play this world\"",
                "    World1BuyButton [button]",
                // Asked once: the second buy goes straight to the store.
                "Not purchased",
                "No active object: AgeGate",
                "Not purchased",
                "OpenURL: https://www.studio.example/privacy-policy");
            // The answer is kept in prefs, so the gate is not asked again.
            Assert.Equal(1, Json(run, "prefs.json").GetProperty("Ints").GetProperty("AgeGate").GetInt32());

            // A fresh run with no Home answers too young. The policy then does not open, and the
            // gate does not come back on the second tap.
            var young = PlayerRun.Run("click SettingsButton\nwait 1\nclick PrivacyPolicyButton\nwait 0.5\nshow AgeGate\nclick TooYoungButton\nwait 0.5\nclick PrivacyPolicyButton\nwait 0.5\nshow AgeGate\n");
            PlayerRun.AssertLinesInOrder(young, "AgeGate", "  TooYoungButton [button]", "No active object: AgeGate");
            Assert.DoesNotContain(young.Lines, l => l.StartsWith("OpenURL"));
            // Neither run ever reports a purchase.
            Assert.DoesNotContain(run.Lines.Concat(young.Lines), l => l.StartsWith("Purchased"));
            PlayerRun.AssertNoErrors(run);
            PlayerRun.AssertNoErrors(young);
            Directory.Delete(run.Home, true);
            Directory.Delete(young.Home, true);
        }

        [Fact]
        public void Music_PlaysInOrder_PausesSkipsAndGoesBack_AndBlendsWhenTheMenuAsksForItsTrack()
        {
            // Pauses, skips and goes back through the playlist, waits long enough for a track to
            // end, then leaves a level to make the menu call for its own track.
            var run = PlayerRun.Run(
                "show MusicManager\nclick SettingsButton\nwait 1\nshow MusicText\n" +
                "click MusicPlayButton\nshow MusicText\nshow MusicManager\nclick MusicPlayButton\n" +
                "click MusicNextButton\nshow MusicText\nwait 3\nclick MusicBackButton\nshow MusicText\n" +
                "click MusicBackButton\nshow MusicText\nclick MusicBackButton\nshow MusicText\n" +
                "click MusicNextButton\nwait 150\nshow MusicText\n" +
                // Back in the menu after a level, its PlayMusic blends from Prologue to its track.
                "click SettingsBackButton\nclick PlayFirstButton\nwait 3\nclick ExitButton\nwait 0.5\nshow MusicManager\nwait 1\nshow MusicManager\n");
            PlayerRun.AssertLinesInOrder(run,
                "  music(Clone) [playing MainMenu, volume 1]",
                "MusicText \"Playing MainMenu\"",
                "MusicText \"Paused\"",
                "  music(Clone) (x11)",
                "MusicText \"Playing Prologue\"",
                "MusicText \"Playing Prologue\"",      // back after 2 s restarts the track
                "MusicText \"Playing MainMenu\"",      // back within 2 s goes to the one before
                "MusicText \"Playing NecroRealm3\"",   // and from the first wraps to the last
                "MusicText \"Playing Prologue\"");     // MainMenu ended, the next one plays
            // The last two looks at MusicManager: both tracks part-way through the blend, then the menu's alone.
            var shows = run.Lines.Select((l, i) => (l, i)).Where(x => x.l == "MusicManager").Select(x => run.Lines.Skip(x.i + 1).TakeWhile(l => l.StartsWith("  ")).Where(l => l.Contains("[playing")).ToList()).ToList();
            // The second-to-last show falls inside the blend, with both tracks at a volume below
            // 1.
            Assert.Collection(shows[^2],
                l => Assert.StartsWith("  music(Clone) [playing MainMenu, volume 0.", l),
                l => Assert.StartsWith("  music(Clone) [playing Prologue, volume 0.", l));
            Assert.Equal(new[] { "  music(Clone) [playing MainMenu, volume 1]" }, shows[^1]);
            Directory.Delete(run.Home, true);
        }
    }

    /// <summary>A sound that the scene's AudioManager was not given is reported (every SoundType is given in the Player).</summary>
    [Collection(nameof(ProcessWideState))]
    public class AudioManagerRulesTests
    {
        [Fact]
        public void PlayingASoundWithNoEntry_LogsAnError()
        {
            // AudioManager reports missing sounds on the console. Console.Out is process-wide, so
            // it is captured here and restored in the finally block.
            var output = new StringWriter();
            var console = Console.Out;
            Console.SetOut(output);
            try
            {
                AudioManager.Play(SoundType.Pinhead);
                AudioManager.Stop(SoundType.Toy);
            }
            finally
            {
                Console.SetOut(console);
            }
            // Splitting on '\n' and trimming '\r' lets the check pass with either line ending.
            Assert.Equal(new[] { "Error: No sound for Pinhead", "Error: No sound for Toy" }, output.ToString().Split('\n', StringSplitOptions.RemoveEmptyEntries).Select(l => l.TrimEnd('\r')));
        }
    }
}
