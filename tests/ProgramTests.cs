/*
 * Runs the built program under mono with its registry redirected into a fresh temp folder, answers
 * its dialog with xdotool, and compares what it printed. Each test sets up registry keys through
 * AddProduct or AddSeveralProducts before calling Run, since the program reads them when it
 * starts.
 */
using System;
using System.Diagnostics;
using System.IO;
using Xunit;

namespace updatestub.Tests
{
    // Starts the built updatestub.exe under mono as the README does, on a registry folder made
    // here, and answers its message box with xdotool. Runs under xvfb-run, one test at a time.
    public class ProgramTests
    {
        /// <summary>
        /// Four levels up from the test output folder, tests/bin/Debug/&lt;framework&gt;/, is the
        /// repository root.
        /// </summary>
        static readonly string Root = Path.GetFullPath(Path.Combine(AppContext.BaseDirectory, "../../../.."));
        /// <summary>
        /// xUnit builds a new instance for each test, so every test gets its own empty folder.
        /// </summary>
        readonly string temp = Directory.CreateTempSubdirectory("updatestub").FullName;

        string Registry => Path.Combine(temp, "registry");
        /// <summary>
        /// With MONO_REGISTRY_PATH pointing here, each registry key is a folder and its values sit
        /// in values.xml.
        /// </summary>
        string Company => Path.Combine(Registry, "LocalMachine/software/belladex");

        // Registers product `name` with Settings\InstallPath = temp/name; returns that folder.
        string AddProduct(string name, bool withUpdater)
        {
            string folder = Path.Combine(temp, name), settings = Path.Combine(Company, name, "settings");
            Directory.CreateDirectory(folder);
            Directory.CreateDirectory(settings);
            if (withUpdater) File.Copy(Path.Combine(Root, "stubs/autoupdate.exe"), Path.Combine(folder, "autoupdate.exe"));
            File.WriteAllText(Path.Combine(settings, "values.xml"), $"<values><value name=\"InstallPath\" type=\"string\">{folder}</value></values>");
            return folder;
        }

        /// <summary>
        /// Adds four products: one without a settings key, one without InstallPath, one without an
        /// updater, and one with an updater whose folder name holds a space. Returns that last
        /// folder.
        /// </summary>
        string AddSeveralProducts()
        {
            Directory.CreateDirectory(Path.Combine(Company, "nosettings"));
            Directory.CreateDirectory(Path.Combine(Company, "novalue", "settings"));
            AddProduct("noupdater", false);
            return AddProduct("installed folder", true);
        }

        // Runs the program, presses `keys` in the window titled `title` and returns what was printed.
        string Run(string title, params string[] keys)
        {
            var start = new ProcessStartInfo("mono", Path.Combine(Root, "src/bin/Debug/net48/updatestub.exe"))
            {
                RedirectStandardOutput = true,
                WorkingDirectory = temp,
            };
            // Lets Windows-style paths, with backslashes or a different case, resolve on Linux.
            start.Environment["MONO_IOMAP"] = "all";
            start.Environment["MONO_REGISTRY_PATH"] = Registry;
            start.Environment["PATH"] = Path.Combine(Root, "stubs") + ":" + Environment.GetEnvironmentVariable("PATH");
            using var program = Process.Start(start)!;
            // The name pattern is anchored, so only an exact title matches. timeout ends the wait
            // after 30 seconds, which gives a nonzero exit code when no window shows up.
            var answer = new ProcessStartInfo("timeout", ["30", "xdotool", "search", "--sync", "--onlyvisible", "--name", $"^{title}$", "windowfocus", "--sync", "key", .. keys]);
            using var xdotool = Process.Start(answer)!;
            xdotool.WaitForExit();
            // Kills a program that still hangs after the keys, so the test fails instead of
            // blocking.
            bool exited = program.WaitForExit(30000);
            if (!exited) program.Kill();
            Assert.True(xdotool.ExitCode == 0, $"no window titled {title}");
            Assert.True(exited, "the program did not exit");
            return program.StandardOutput.ReadToEnd().Trim();
        }

        [Fact]
        public void YesLaunchesTheUpdaterOfTheProductThatHoldsIt()
        {
            string folder = AddSeveralProducts();
            Assert.Equal($"autoupdate.exe /admin in {folder}", Run("Launch Updater", "Return"));
        }

        [Fact]
        public void NoStartsNothing()
        {
            AddSeveralProducts();
            // Tab moves focus from the default button to No.
            Assert.Equal("", Run("Launch Updater", "Tab", "Return"));
        }

        [Fact]
        public void NoCompanyKeyShowsError()
        {
            // The registry folder is empty, so the company key does not exist.
            Assert.Equal("", Run("Error", "Return"));
        }

        [Fact]
        public void NoQualifyingProductShowsError()
        {
            AddProduct("noupdater", false);
            Assert.Equal("", Run("Error", "Return"));
        }
    }
}
