/*
 * Base for the program tests: each test instance owns a unique temp folder and a list of the
 * processes it started. Folder builds directories inside it, Start launches a program with
 * redirected input and output, Shell and Press drive sh and xdotool, and Dispose kills every
 * started process tree before deleting the folder. Tests run one at a time, so a name search on
 * the display cannot match another test's window.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace SmartSchool.Tests
{
    // Runs the built programs as processes in a temp folder and presses their buttons with xdotool.
    public abstract class ProgramTest : IDisposable
    {
        /// <summary>
        /// Four levels up from the test assembly's folder is the repository root that holds
        /// SmartSchool, Uninstaller and stubs.
        /// </summary>
        protected static readonly string Repo = Path.GetFullPath(Path.Combine(AppContext.BaseDirectory, "..", "..", "..", ".."));
        private readonly string temp = Directory.CreateTempSubdirectory("smartschool-").FullName;
        private readonly List<Process> started = new List<Process>();

        protected string Folder(params string[] parts)
        {
            // With no parts Path.Combine gives "", so the temp folder itself is returned; existing
            // folders are accepted.
            return Directory.CreateDirectory(Path.Combine(temp, Path.Combine(parts))).FullName;
        }

        protected Process Start(string fileName, string arguments, string workingFolder, params (string Name, string Value)[] environment)
        {
            ProcessStartInfo startInfo = new ProcessStartInfo(fileName, arguments);
            startInfo.WorkingDirectory = workingFolder;
            startInfo.RedirectStandardInput = true;
            startInfo.RedirectStandardOutput = true;
            foreach ((string name, string value) in environment)
            {
                // Entries are added over the inherited environment, so only the named variables
                // change.
                startInfo.Environment[name] = value;
            }
            // Recording the process lets Dispose kill it even when an assertion fails first.
            started.Add(Process.Start(startInfo));
            return started[started.Count - 1];
        }

        // Runs a sh script with one argument as $0, and fails unless it ends with status 0.
        protected static string Shell(string script, string argument)
        {
            Process shell = Process.Start(new ProcessStartInfo("sh", new[] { "-c", script, argument }) { RedirectStandardOutput = true });
            // Output is read to the end before waiting, so a full pipe cannot stall the script.
            string output = shell.StandardOutput.ReadToEnd();
            Assert.True(shell.WaitForExit(40000) && shell.ExitCode == 0, "failed: " + script + " " + argument);
            return output;
        }

        protected static void Press(string button)
        {
            // Takes the first window named exactly as the button and clicks 10,10 inside it; if
            // none appears in 30 seconds, the test fails through Shell.
            Shell("w=$(timeout 30 xdotool search --sync --name \"^$0$\" | head -1); [ -n \"$w\" ] && xdotool mousemove --window \"$w\" 10 10 click 1", button);
        }

        protected static void AssertExits(Process process)
        {
            Assert.True(process.WaitForExit(60000), "the program did not end");
        }

        public void Dispose()
        {
            foreach (Process process in started)
            {
                // Kill(true) also ends child processes, such as a shell stub the launcher started.
                process.Kill(true);
            }
            Directory.Delete(temp, true);
        }
    }
}
