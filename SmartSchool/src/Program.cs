/*
 * Launches an Electron app from the executable's own folder and blocks until that app exits. It
 * quits at once if another process with the same name is running. Otherwise it tries the bundled
 * electron.exe first. If that file is missing, fails to start or throws, it falls back to running
 * npx electron through a hidden cmd window. Failures from either attempt appear in an error
 * message box.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Windows.Forms;

namespace SmartSchool
{
    static class Program
    {
        [STAThread]
        static void Main()
        {
            string appDir = AppDomain.CurrentDomain.BaseDirectory;
            Process currentProcess = Process.GetCurrentProcess();
            Process[] instances = Process.GetProcessesByName(currentProcess.ProcessName);

            // The list includes this process, so a length above one means another copy is already
            // running.
            if (instances.Length > 1)
            {
                return;
            }

            string localElectronPath = Path.Combine(appDir, "node_modules", "electron", "dist", "electron.exe");
            if (File.Exists(localElectronPath))
            {
                try
                {
                    ProcessStartInfo startInfo = new ProcessStartInfo();
                    startInfo.FileName = localElectronPath;
                    // The quoted "." makes Electron load the app from the working directory, which
                    // is set to appDir.
                    startInfo.Arguments = "\".\"";
                    startInfo.WorkingDirectory = appDir;
                    startInfo.UseShellExecute = false;

                    Process electronProcess = Process.Start(startInfo);
                    if (electronProcess != null)
                    {
                        electronProcess.WaitForExit();
                        // Returning only here means a null process or a caught exception still
                        // falls through to the npx fallback.
                        return;
                    }
                }
                catch (Exception ex)
                {
                    MessageBox.Show("فشل تشغيل نافذة Electron:\n" + ex.Message, "SmartSchool", MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
            }

            try
            {
                ProcessStartInfo npxStartInfo = new ProcessStartInfo();
                npxStartInfo.FileName = "cmd.exe";
                // With /c, cmd exits when npx finishes, so WaitForExit below lasts as long as the
                // app.
                npxStartInfo.Arguments = "/c npx electron .";
                npxStartInfo.WorkingDirectory = appDir;
                npxStartInfo.CreateNoWindow = true;
                npxStartInfo.WindowStyle = ProcessWindowStyle.Hidden;

                Process npxProcess = Process.Start(npxStartInfo);
                if (npxProcess != null)
                {
                    npxProcess.WaitForExit();
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show("تعذر تشغيل تطبيق Electron: " + ex.Message, "خطأ", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }
    }
}
