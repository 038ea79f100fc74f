/*
 * Tests the launcher end to end by running its built executable under mono in a fresh game folder,
 * with TMPDIR pointed at a fresh folder where the error log is expected. Run drives the launcher
 * like a user: it presses Return on the expected message box through xdotool and returns the
 * launcher's standard output. Each test arranges the game file, runs the launcher once or twice,
 * then checks the output, the log lines and whether the game file is still there.
 */
using System;
using System.Diagnostics;
using System.IO;
using Xunit;

namespace GameLauncher.Tests
{
    public class LauncherTests
    {
        /// <summary>
        /// Four folders above the test binaries; the launcher build and the stub game are found
        /// from here.
        /// </summary>
        static string root = Path.GetFullPath(Path.Combine(AppContext.BaseDirectory, "../../../.."));
        string gameDir = Directory.CreateTempSubdirectory().FullName;
        string tmpDir = Directory.CreateTempSubdirectory().FullName;

        string GameExe => Path.Combine(gameDir, "A10SHELL.EXE");
        string ErrLog => Path.Combine(tmpDir, "A-10 II_ERR.LOG");

        // Runs the launcher in gameDir as a user would, pressing Return on the box titled box.
        string Run(string box)
        {
            var start = new ProcessStartInfo("mono", Path.Combine(root, "src/bin/Debug/net48/GameLauncher.exe"));
            start.WorkingDirectory = gameDir;
            start.Environment["TMPDIR"] = tmpDir;
            start.RedirectStandardOutput = true;
            using var p = Process.Start(start);
            // Output is read while the launcher runs so that a full pipe cannot block it.
            var output = p.StandardOutput.ReadToEndAsync();
            try
            {
                var shown = false;
                // Polls every 500 ms, at most 60 times; with no box expected, it just waits for
                // exit.
                for (int i = 0; box != null && i < 60 && !p.WaitForExit(500); i++)
                {
                    using var x = Process.Start("xdotool", new[] { "search", "--name", "^" + box + "$", "key", "--window", "%1", "Return" });
                    x.WaitForExit(10000);
                    // xdotool fails while no window has the exact title, so one success is enough.
                    shown |= x.HasExited && x.ExitCode == 0;
                }
                Assert.True(p.WaitForExit(30000), "the launcher did not exit");
                Assert.Equal(box != null, shown);
                Assert.True(output.Wait(10000));
                return output.Result;
            }
            finally
            {
                // Kills the whole process tree so a hung launcher cannot outlive the test.
                if (!p.HasExited) p.Kill(true);
            }
        }

        [Fact]
        public void LaunchStartsTheGameInItsFolderAndKeepsIt()
        {
            File.Copy(Path.Combine(root, "stubs/A10SHELL.EXE"), GameExe);
            Assert.Contains("A-10 II started in " + gameDir, Run(null));
            Assert.True(File.Exists(GameExe));
            Assert.False(File.Exists(ErrLog));
        }

        [Fact]
        public void MissingGameShowsPanicAndAppendsToLog()
        {
            Run("Panic!");
            var line = Assert.Single(File.ReadAllLines(ErrLog));
            Assert.StartsWith("Error: ", line);
            Assert.EndsWith("A10SHELL.EXE not found in \"" + GameExe + "\"", line);

            Run("Panic!");
            // The second run adds a line rather than replacing the log.
            Assert.Equal(2, File.ReadAllLines(ErrLog).Length);
        }

        [Fact]
        public void GameThatCannotStartShowsErrorLogsAndIsRemoved()
        {
            // An empty file cannot be run as a program.
            File.WriteAllText(GameExe, "");
            Run("Error");
            var line = Assert.Single(File.ReadAllLines(ErrLog));
            Assert.StartsWith("Error: ", line);
            Assert.Contains("Access denied", line);
            Assert.False(File.Exists(GameExe));
        }
    }
}
