using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Pelrimex.Tests
{
    /// <summary>
    /// Runs the built Player as a user would: `dotnet Player.dll` as a separate process, working
    /// directory the repo's Levels/, its own temporary HOME (so its own save and prefs), commands on
    /// standard input.
    /// </summary>
    public static class PlayerRun
    {
        public record Result(string Output, int ExitCode, string Home)
        {
            public string[] Lines => Output.Split('\n').Select(l => l.TrimEnd('\r')).ToArray();
            public string SaveFolder => Path.Combine(Home, ".config", "unity3d", "Pelrimex");
        }

        /// <summary>The repo's Levels/ folder: beside Pelrimex.csproj, found by walking up from the test assembly.</summary>
        public static string LevelsFolder
        {
            get
            {
                for (var dir = new DirectoryInfo(AppContext.BaseDirectory); dir != null; dir = dir.Parent)
                    if (File.Exists(Path.Combine(dir.FullName, "Pelrimex.csproj"))) return Path.Combine(dir.FullName, "Levels");
                throw new DirectoryNotFoundException("No Pelrimex.csproj above " + AppContext.BaseDirectory);
            }
        }

        /// <summary>
        /// Runs the Player with these commands (one a line) and arguments; home = null makes a new
        /// temporary HOME, pass a Result's Home to run again on the same save. Killed after the timeout.
        /// </summary>
        public static Result Run(string commands, string home = null, int timeoutSeconds = 60, params string[] args)
        {
            home ??= Directory.CreateTempSubdirectory("pelrimex-player-").FullName;
            var start = new ProcessStartInfo("dotnet")
            {
                WorkingDirectory = LevelsFolder,
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
                UseShellExecute = false,
            };
            start.ArgumentList.Add(Path.Combine(AppContext.BaseDirectory, "Player.dll"));
            foreach (var arg in args) start.ArgumentList.Add(arg);
            start.Environment["HOME"] = home;

            using var process = Process.Start(start);
            Task<string> output = process.StandardOutput.ReadToEndAsync(), errors = process.StandardError.ReadToEndAsync();
            process.StandardInput.Write(commands);
            process.StandardInput.Close();
            if (!process.WaitForExit(timeoutSeconds * 1000))
            {
                process.Kill(true);
                process.WaitForExit();
                Assert.Fail($"The Player did not finish in {timeoutSeconds} s. Output:\n{output.Result}{errors.Result}");
            }
            process.WaitForExit();
            return new Result(output.Result + errors.Result, process.ExitCode, home);
        }

        /// <summary>`show WinLossScreen` after a win with three stars.</summary>
        public static readonly string[] ThreeStars =
        {
            "WinLossScreen", "  Win", "    WinTitle \"Level cleared\"",
            "    Star0", "      Full", "    Star1", "      Full", "    Star2", "      Full",
            "  NextLevelButton [button]",
        };

        /// <summary>The run ended with exit code 0 and logged no exception, error or warning.</summary>
        public static void AssertNoErrors(Result run)
        {
            Assert.Equal(0, run.ExitCode);
            Assert.DoesNotContain(run.Lines, l => l.StartsWith("Exception") || l.StartsWith("Error") || l.StartsWith("Warning"));
        }

        /// <summary>A new HOME holding this save (SaveManager.SaveData as JSON).</summary>
        public static string HomeWithSave(string json)
        {
            var home = Directory.CreateTempSubdirectory("pelrimex-player-").FullName;
            var folder = Path.Combine(home, ".config", "unity3d", "Pelrimex");
            Directory.CreateDirectory(folder);
            File.WriteAllText(Path.Combine(folder, "save.json"), json);
            return home;
        }

        public static JObject Save(Result run) => JObject.Parse(File.ReadAllText(Path.Combine(run.SaveFolder, "save.json")));

        /// <summary>Each `show NAME` listing: its first line and the indented lines after it.</summary>
        public static List<string[]> Blocks(Result run, string name)
        {
            var blocks = new List<string[]>();
            var lines = run.Lines;
            for (int i = 0; i < lines.Length; i++)
            {
                if (lines[i] != name && !lines[i].StartsWith(name + " ")) continue;
                int end = i + 1;
                while (end < lines.Length && lines[end].StartsWith("  ")) end++;
                blocks.Add(lines[i..end]);
            }
            return blocks;
        }

        /// <summary>The slots of a `show Drawer1` listing that show the tutorial's mark.</summary>
        public static string[] MarkedSlots(string[] block)
        {
            var marked = new List<string>();
            string slot = null;
            foreach (var line in block)
            {
                if (line.StartsWith("  Slot")) slot = line.Trim().Split(' ')[0];
                else if (line == "      Tutorial") marked.Add(slot);
            }
            return marked.ToArray();
        }

        /// <summary>Asserts that these exact lines appear in the output in this order (other lines may come between).</summary>
        public static void AssertLinesInOrder(Result result, params string[] expected)
        {
            var lines = result.Lines;
            int at = 0;
            foreach (var line in expected)
            {
                int found = Array.IndexOf(lines, line, at);
                Assert.True(found >= 0, $"Expected line \"{line}\" (after line {at}) in the output:\n{result.Output}");
                at = found + 1;
            }
        }
    }
}
