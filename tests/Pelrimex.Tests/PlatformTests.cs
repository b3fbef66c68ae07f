using System;
using System.IO;
using System.Linq;
using PelriMex.Steam;
using Steamworks;
using Xunit;

namespace Pelrimex.Tests
{
    /// <summary>
    /// One Player run shared by the platform jobs: World 0 level 0 won from the main menu, restarted,
    /// won again, then Exit to the menu (which saves) and the end of input (quit).
    /// </summary>
    public class WonLevelRun : IDisposable
    {
        public readonly PlayerRun.Result Run = PlayerRun.Run(
            "show AgeGate\n" +
            "click PlayFirstButton\nwait 3\nclick Drawer1/Slot0\nclick PlayButton\nwait 10\n" +
            "click RestartButton\nwait 3\nclick Drawer1/Slot0\nclick PlayButton\nwait 10\n" +
            "click ExitButton\nwait 3\n");

        public void Dispose() => Directory.Delete(Run.Home, true);
    }

    /// <summary>Steam achievements and stats, Unity analytics and Firebase, run from the Player.</summary>
    public class PlatformTests : IClassFixture<WonLevelRun>
    {
        readonly PlayerRun.Result _run;

        public PlatformTests(WonLevelRun won)
        {
            _run = won.Run;
            PlayerRun.AssertNoErrors(_run);
        }

        [Fact]
        public void Steam_GrantsFromTheSaveAtStart_UnlocksFromEachWonLevel_CountsResets_AndWritesThemAtQuit()
        {
            // A new save has no stars; each win asks UnlockFromLevel (world 0 level 0 grants nothing);
            // the restart counts a reset, written at quit.
            PlayerRun.AssertLinesInOrder(_run,
                "Initialized Steam!", "Trying to unlock from save file", "Checking world: 0", "Checking world: 1", "Fetched resets: 0",
                "Unlocking from level 0 at world 0",
                "Reset, currently at 1",
                "Unlocking from level 0 at world 0",
                "Finished loading main menu scene",
                "Steam stat set: RESETS_COUNT = 1", "Steam stats stored");
            Assert.DoesNotContain(_run.Lines, l => l.StartsWith("Steam achievement triggered") || l.StartsWith("Steam stat set: STARS_COLLECTED"));

            // A new start on that save: its 3 stars raise the stars stat, which is stored; no reset this time.
            var again = PlayerRun.Run("wait 0.5\n", _run.Home);
            PlayerRun.AssertLinesInOrder(again,
                "Initialized Steam!", "Trying to unlock from save file", "Checking world: 0", "Checking world: 1",
                "Steam stat set: STARS_COLLECTED = 3", "Steam stats stored", "Fetched resets: 0");
            Assert.DoesNotContain(again.Lines, l => l.StartsWith("Steam stat set: RESETS_COUNT"));
        }

        [Fact]
        public void Analytics_StartsWithTheServices_WithoutTheAgeGate_AndRecordsEachWonLevel()
        {
            // The age gate is asked only before purchases and links; analytics collects from the start.
            Assert.Contains("No active object: AgeGate", _run.Lines);
            var events = _run.Lines.Where(l => l.StartsWith("Analytics event: ")).ToArray();
            Assert.Equal(2, events.Length);
            Assert.StartsWith("Analytics event: levelCompleted {levelNumber=1, worldNumber=1, levelStars=3, levelAlreadyCompleted=false, levelResets=0, levelRounds=1, levelTotalTime=", events[0]);
            Assert.StartsWith("Analytics event: levelCompleted {levelNumber=1, worldNumber=1, levelStars=3, levelAlreadyCompleted=true, levelResets=1, levelRounds=1, levelTotalTime=", events[1]);
            // The time runs on across the restart.
            float Time(string e) => float.Parse(e[(e.LastIndexOf('=') + 1)..^1], System.Globalization.CultureInfo.InvariantCulture);
            Assert.InRange(Time(events[0]), 1, 10);
            Assert.True(Time(events[1]) > Time(events[0]) + 10);
            // Each event follows SteamManager's unlock line of the same win.
            Assert.All(events, e => Assert.Equal("Unlocking from level 0 at world 0", _run.Lines[Array.IndexOf(_run.Lines, e) - 1]));
        }

        [Fact]
        public void Firebase_InitializesAtStart_AndLogsAppOpenOnce()
        {
            PlayerRun.AssertLinesInOrder(_run, "Firebase Initialized.", "Firebase event: app_open", "Finished loading main menu scene");
            Assert.Single(_run.Lines, "Firebase event: app_open");
        }
    }

    /// <summary>SteamManager.UnlockFromLevel's rules, in process on the Steamworks stand-in.</summary>
    [Collection(nameof(ProcessWideState))]
    public class SteamRulesTests
    {
        /// <summary>The achievements UnlockFromLevel newly triggers (the stand-in keeps them for the process).</summary>
        static string[] Unlock(int level, int world)
        {
            string[] Triggered() => SteamUserStats.Achievements.Where(a => a.State).Select(a => a.Name).ToArray();
            var before = Triggered();
            SteamManager.UnlockFromLevel(level, world);
            return Triggered().Except(before).OrderBy(n => n).ToArray();
        }

        [Fact]
        public void UnlockFromLevel_Prologue_BossesOfEachWorldAndItsHardCounterpart_HardWorlds()
        {
            var initialized = SteamManager.Initialized;
            try
            {
                // Without the Steam client nothing is granted.
                SteamManager.Initialized = false;
                Assert.Empty(Unlock(14, 0));

                SteamManager.Initialized = true;
                // Neither the prologue's last level nor a boss level.
                Assert.Empty(Unlock(0, 0));
                Assert.Empty(Unlock(24, 0));
                Assert.Empty(Unlock(14, 1));
                Assert.Empty(Unlock(23, 3));
                // The prologue: level 14 of world 0.
                Assert.Equal(new[] { "PROLOGUE" }, Unlock(14, 0));
                // Any level of a hard world (above 3).
                Assert.Equal(new[] { "HARD_LEVEL" }, Unlock(3, 4));
                // Level 24 is a world's boss; a hard world shares its boss with world - 3.
                Assert.Equal(new[] { "CRAB" }, Unlock(24, 1));
                Assert.Equal(new[] { "DRAGON" }, Unlock(24, 5));
                Assert.Equal(new[] { "BEHOLDER" }, Unlock(24, 3));
                Assert.Empty(Unlock(24, 2));
                Assert.Empty(Unlock(24, 4));
                Assert.Empty(Unlock(24, 6));
            }
            finally
            {
                SteamManager.Initialized = initialized;
            }
        }
    }
}
