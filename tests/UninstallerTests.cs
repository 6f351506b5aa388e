/*
 * Checks the uninstaller's confirm dialog by running Uninstaller.exe under mono with HOME and
 * TMPDIR inside the test's temp folder. Before each run, both shortcut files are placed on the
 * desktop and in the working folder, and an uninstall key is laid out in mono's file-backed
 * registry. Answering Yes must remove all of them and leave remove_smartschool.bat in TMPDIR.
 * Answering No must leave everything and write no script.
 */
using System.Diagnostics;
using System.IO;
using Xunit;

namespace SmartSchool.Tests
{
    public class UninstallerTests : ProgramTest
    {
        /// <summary>
        /// Each name is created both on the desktop and in the working folder.
        /// </summary>
        private static readonly string[] Shortcuts = { "برنامج الحضور والغياب.lnk", "برنامج الحضور الذكي.lnk" };
        private readonly string install;
        private readonly string desktop;
        private readonly string tmp;
        private readonly string working;
        private readonly string registryKey;

        public UninstallerTests()
        {
            install = Folder("install");
            desktop = Folder("home", "Desktop");
            tmp = Folder("tmp");
            // Mono answers "" for the Start menu, so those shortcuts are looked up in the working folder.
            working = Folder("working");
            // Mono keeps CurrentUser keys as folders under HOME/.mono/registry, so the uninstall
            // key exists exactly while this folder does.
            registryKey = Folder("home", ".mono", "registry", "CurrentUser", "software", "microsoft", "windows", "currentversion", "uninstall", "smartschool");
        }

        private Process Answer(string button)
        {
            // Running from the install folder makes that folder the target of the script's rmdir.
            File.Copy(Path.Combine(Repo, "Uninstaller", "bin", "Debug", "net48", "Uninstaller.exe"), Path.Combine(install, "Uninstaller.exe"));
            // An empty values file gives mono an existing key to delete.
            File.WriteAllText(Path.Combine(registryKey, "values.xml"), "<values/>");
            foreach (string shortcut in Shortcuts)
            {
                // Empty files are enough, since only their existence is checked.
                File.WriteAllText(Path.Combine(desktop, shortcut), "");
                File.WriteAllText(Path.Combine(working, shortcut), "");
            }
            // HOME moves the desktop and registry into the temp folder, and TMPDIR moves where the
            // script is written.
            Process uninstaller = Start("mono", Path.Combine(install, "Uninstaller.exe"), working, ("HOME", Folder("home")), ("TMPDIR", tmp));
            Press(button);
            if (button == "Yes")
            {
                // Mono runs no batch file, so a message box follows; which one is not asserted.
                Press("OK");
            }
            AssertExits(uninstaller);
            // The process is returned so its Id can be matched in the script.
            return uninstaller;
        }

        private void AssertInstalled(bool exist)
        {
            foreach (string shortcut in Shortcuts)
            {
                Assert.Equal(exist, File.Exists(Path.Combine(desktop, shortcut)));
                Assert.Equal(exist, File.Exists(Path.Combine(working, shortcut)));
            }
            Assert.Equal(exist, Directory.Exists(registryKey));
        }

        [Fact]
        public void ConfirmedRemovesShortcutsAndKeyAndWritesRemovalScript()
        {
            Process uninstaller = Answer("Yes");
            AssertInstalled(false);
            string script = File.ReadAllText(Path.Combine(tmp, "remove_smartschool.bat"));
            // The script is written in UTF-8 and waits for the uninstaller itself to exit.
            Assert.Contains("chcp 65001", script);
            Assert.Contains("PID eq " + uninstaller.Id, script);
            // Only the opening quote and install path are matched, because the rest of the line is
            // not asserted.
            Assert.Contains("rmdir /s /q \"" + install, script);
            // %~f0 expands to the batch file's own full path, so the script deletes itself.
            Assert.Contains("del \"%~f0\"", script);
        }

        [Fact]
        public void DeclinedRemovesNothing()
        {
            Answer("No");
            AssertInstalled(true);
            // No script was written when the answer was No.
            Assert.False(File.Exists(Path.Combine(tmp, "remove_smartschool.bat")));
        }
    }
}
