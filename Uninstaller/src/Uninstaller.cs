/*
 * Uninstalls the program after the user agrees in a right-to-left dialog. It deletes the desktop
 * and Start menu shortcuts and removes the current user's uninstall registry entry. It then writes
 * a batch script to the temp folder that removes the program's own folder. This process cannot
 * delete its own running files, so the script is started without waiting and only deletes once
 * this process has exited.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Windows.Forms;
using Microsoft.Win32;

namespace SmartSchool
{
    static class Uninstaller
    {
        /// <summary>
        /// Windows Forms dialogs expect a single-threaded apartment on the UI thread.
        /// </summary>
        [STAThread]
        static void Main()
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);

            // Button2 makes "No" the default, so pressing Enter cancels the uninstall.
            DialogResult confirm = MessageBox.Show(
                "هل أنت متأكد من رغبتك في إلغاء تثبيت برنامج تسيير الحضور والغياب والرسائل الفورية من جهازك؟",
                "تأكيد إزالة التثبيت",
                MessageBoxButtons.YesNo,
                MessageBoxIcon.Question,
                MessageBoxDefaultButton.Button2,
                MessageBoxOptions.RightAlign | MessageBoxOptions.RtlReading);

            // Any answer other than Yes, including closing the dialog, leaves everything in place.
            if (confirm != DialogResult.Yes) return;

            try
            {
                // 1. Delete shortcuts
                string desktopPath = Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory);
                // Each shortcut is checked first, so a missing one is skipped rather than treated
                // as an error.
                string link1 = Path.Combine(desktopPath, "برنامج الحضور والغياب.lnk");
                if (File.Exists(link1)) File.Delete(link1);
                
                string link2 = Path.Combine(desktopPath, "برنامج الحضور الذكي.lnk");
                if (File.Exists(link2)) File.Delete(link2);

                string startMenuPath = Environment.GetFolderPath(Environment.SpecialFolder.Programs);
                string startLink1 = Path.Combine(startMenuPath, "برنامج الحضور والغياب.lnk");
                if (File.Exists(startLink1)) File.Delete(startLink1);

                string startLink2 = Path.Combine(startMenuPath, "برنامج الحضور الذكي.lnk");
                if (File.Exists(startLink2)) File.Delete(startLink2);

                // 2. Remove registry keys
                try
                {
                    // Passing false means a missing key does not throw, and the empty catch
                    // ignores any other failure here.
                    Registry.CurrentUser.DeleteSubKeyTree(@"Software\Microsoft\Windows\CurrentVersion\Uninstall\SmartSchool", false);
                }
                catch { }

                // 3. Create a self-deleting script to remove directory
                string currentDir = AppDomain.CurrentDomain.BaseDirectory;
                string batPath = Path.Combine(Path.GetTempPath(), "remove_smartschool.bat");
                // The PID is built into the script's wait loop. The folder path has its trailing
                // backslash trimmed, so "C:\App\" becomes "C:\App", and each % is doubled so batch
                // does not expand it.
                int processId = Process.GetCurrentProcess().Id;
                
                // The batch script reads on in UTF-8, the encoding it is written in, waits until this process
                // exits, deletes the folder, and then deletes itself!
                string batchScript = @"@echo off
chcp 65001 > nul
:wait
timeout /t 1 /nobreak > nul
tasklist /fi ""PID eq " + processId + @""" | find """ + processId + @""" > nul && goto wait
rmdir /s /q """ + currentDir.TrimEnd('\\').Replace("%", "%%") + @"""
del ""%~f0""
";
                // Running the uninstaller again overwrites any earlier script at this fixed temp
                // path.
                File.WriteAllText(batPath, batchScript);

                // CreateNoWindow only takes effect when UseShellExecute is false.
                ProcessStartInfo startInfo = new ProcessStartInfo
                {
                    FileName = batPath,
                    CreateNoWindow = true,
                    UseShellExecute = false,
                    WindowStyle = ProcessWindowStyle.Hidden
                };
                // The script is not waited on. It checks each second until this process has exited,
                // since files still in use cannot be removed from the folder.
                Process.Start(startInfo);

                // Success is reported once the script has started, before the folder is actually
                // gone.
                MessageBox.Show(
                    "تمت إزالة برنامج الحضور الذكي والرسائل الفورية بنجاح من جهازك.",
                    "اكتملت الإزالة",
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Information,
                    MessageBoxDefaultButton.Button1,
                    MessageBoxOptions.RightAlign | MessageBoxOptions.RtlReading);
            }
            catch (Exception ex)
            {
                // The error dialog omits the right-to-left options used by the other dialogs.
                MessageBox.Show("حدث خطأ أثناء الإزالة: " + ex.Message, "خطأ", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }
    }
}
