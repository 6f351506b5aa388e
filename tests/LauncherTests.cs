/*
 * Runs the built SmartSchool launcher under mono from a fresh copy of its build output and checks
 * how it opens its shell. The shell can come from a stub electron.exe under the app's own
 * node_modules folder, or from stubs found through PATH and npm_config_prefix. A second copy must
 * exit silently while the first runs, and with no shell at all an error window must appear. Each
 * test reads the stub's first output line to learn that the shell started, then closes the
 * launcher's input so everything can end.
 */
using System.Diagnostics;
using System.IO;
using System.Threading.Tasks;
using Xunit;

namespace SmartSchool.Tests
{
    public class LauncherTests : ProgramTest
    {
        private static readonly string Stubs = Path.Combine(Repo, "stubs");
        private readonly string app;

        public LauncherTests()
        {
            app = Folder("app");
            // Only top-level files of the Debug net48 build are copied, and GetFiles throws
            // DirectoryNotFoundException if the SmartSchool project was not built first.
            foreach (string file in Directory.GetFiles(Path.Combine(Repo, "SmartSchool", "bin", "Debug", "net48")))
            {
                File.Copy(file, Path.Combine(app, Path.GetFileName(file)));
            }
        }

        private void AddLocalShell()
        {
            // Folder creates every missing directory, so the stub lands at
            // app/node_modules/electron/dist/electron.exe.
            File.Copy(Path.Combine(Stubs, "bin", "electron"), Path.Combine(Folder("app", "node_modules", "electron", "dist"), "electron.exe"));
        }

        private static string FirstLine(Process process)
        {
            Task<string> line = process.StandardOutput.ReadLineAsync();
            // ReadLineAsync yields null at end of stream, so a program that exits silently gives
            // null here rather than tripping this timeout.
            Assert.True(line.Wait(60000), "the program printed nothing");
            return line.Result;
        }

        // The shell stand-in names the app folder and closes when the launcher's input ends.
        private void AssertShellOpensApp(Process launcher)
        {
            Assert.Equal("Electron stand-in: app " + app, FirstLine(launcher));
            launcher.StandardInput.Close();
            AssertExits(launcher);
        }

        [Fact]
        public void StartsLocalShellInItsOwnFolder()
        {
            AddLocalShell();
            // The working folder is elsewhere, so the shell is found only if the launcher looks
            // beside its own exe.
            AssertShellOpensApp(Start("mono", Path.Combine(app, "SmartSchool.exe"), Folder("elsewhere")));
        }

        [Fact]
        public void WithoutLocalShellRunsNpxThroughCmd()
        {
            // PATH entries are joined with ':', the Unix separator, with the stubs first so they
            // win over real programs.
            string path = Path.Combine(Stubs, "bin") + ":" + System.Environment.GetEnvironmentVariable("PATH");
            AssertShellOpensApp(Start("mono", Path.Combine(app, "SmartSchool.exe"), Folder("elsewhere"), ("PATH", path), ("npm_config_prefix", Stubs)));
        }

        [Fact]
        public void SecondCopyExitsWhileFirstRuns()
        {
            AddLocalShell();
            // A runtime file named SmartSchool names each copy's process SmartSchool, as Windows does.
            string runtime = Path.Combine(app, "SmartSchool");
            // readlink -f follows the which result to mono's real file, so the copy is a working
            // runtime and not a symlink.
            File.Copy(Shell("readlink -f \"$(which $0)\"", "mono").Trim(), runtime);
            Process first = Start(runtime, "SmartSchool.exe", app);
            // Reading the first line makes sure the first copy's shell is running before the
            // second copy starts.
            FirstLine(first);

            Process second = Start(runtime, "SmartSchool.exe", app);
            AssertExits(second);
            // The second copy printed nothing, so it started no shell.
            Assert.Equal("", second.StandardOutput.ReadToEnd());
            first.StandardInput.Close();
            AssertExits(first);
        }

        [Fact]
        public void WithoutRunnerShowsError()
        {
            Process launcher = Start("mono", Path.Combine(app, "SmartSchool.exe"), app);
            // Mono's X windows give the caption in its script only to getwindowname.
            string names = Shell("timeout 30 xdotool search --sync --name \"^$0$\" > /dev/null && xdotool search --name . getwindowname %@", "OK");
            Assert.Contains("خطأ", names.Split('\n'));
            Press("OK");
            AssertExits(launcher);
        }
    }
}
