using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Text;
using System.Windows.Forms;

namespace Uninstall
{
    /// <summary>
    /// Runs the whole removal in one pass; every step except the shell restart swallows its own
    /// errors.
    /// </summary>
    class NtleaGuiUninstall
    {
        #region public void NowUninstall() // 卸载程序
        /// <summary>
        /// 卸载程序
        /// </summary>
        public void NowUninstall()
        {
            // Nothing is removed unless the user answers Yes; the shell is restarted later, which
            // is why the warning comes first.
            if (MessageBox.Show(Program.Lang_Info_UninstallNeedReloadDesktop, "Warning", MessageBoxButtons.YesNo, MessageBoxIcon.Warning) == System.Windows.Forms.DialogResult.Yes)
            {
                Assembly dllAssembly = this.GetType().Assembly;
                StringBuilder WinSysPath = new StringBuilder(256);
                //剥夺系统补丁
                Win32Api.GetWindowsDirectory(WinSysPath, 256);
                try
                {
                    ProcessStartInfo startInfo = new ProcessStartInfo("sdbinst.exe", "  -q -g " + Program.ModeOneGUID);
                    startInfo.UseShellExecute = false;
                    startInfo.WindowStyle = ProcessWindowStyle.Hidden;
                    startInfo.RedirectStandardInput = false;
                    startInfo.RedirectStandardOutput = true;
                    startInfo.CreateNoWindow = true;
                    Process P = Process.Start(startInfo);
                    // Waits at most ten seconds; a slower sdbinst is left running and the library
                    // delete is tried anyway.
                    if (P != null) P.WaitForExit(10000);
                    // The library is deleted only after its patch database is uninstalled, since
                    // an installed database may still reference it.
                    System.IO.File.Delete(WinSysPath.ToString() + "\\AppPatch\\ntleam1.dll");
                }
                catch (Exception ex) { }

                try
                {
                    ProcessStartInfo startInfo = new ProcessStartInfo("sdbinst.exe", "  -q -g " + Program.NtleaUacFixGUID);
                    startInfo.UseShellExecute = false;
                    startInfo.WindowStyle = ProcessWindowStyle.Hidden;
                    startInfo.RedirectStandardInput = false;
                    startInfo.RedirectStandardOutput = true;
                    startInfo.CreateNoWindow = true;
                    Process P = Process.Start(startInfo);
                    if (P != null) P.WaitForExit(10000);
                }
                catch (Exception ex) { }
                try
                {
                    ProcessStartInfo startInfo = new ProcessStartInfo("sdbinst.exe", "  -q -g " + Program.NtleaUacFix64GUID);
                    startInfo.UseShellExecute = false;
                    startInfo.WindowStyle = ProcessWindowStyle.Hidden;
                    startInfo.RedirectStandardInput = false;
                    startInfo.RedirectStandardOutput = true;
                    startInfo.CreateNoWindow = true;
                    Process P = Process.Start(startInfo);
                    if (P != null) P.WaitForExit(10000);
                }
                catch (Exception ex) { }

                try
                {
                    string regAsmName = string.Empty;
                    // WMI reports "64" or "32"; anything else, including null, selects the 32-bit
                    // tool.
                    if (Tools.GetSystemAddressWidth() == "64")
                    {
                        regAsmName = "RegAsm64.com";
                    }
                    else
                    {
                        regAsmName = "RegAsm.com";
                    }
                    // Both variants are written under the same name, so the unregister step below
                    // needs no bitness check.
                    using (Stream stream = dllAssembly.GetManifestResourceStream("NtleaGUI.FileRes." + regAsmName))
                    {
                        byte[] regAsmData = MyFile.ReadByte(stream, (int)stream.Length);
                        MyFile.WriteToFile(AppDomain.CurrentDomain.BaseDirectory + "\\RegAsm.com", regAsmData);
                        stream.Close();
                    }
                }
                catch (Exception ex) { }

                // Runs in this program's folder, where RegAsm.com is written and NTLEA_Menu.dll
                // lies, whatever folder the removal was started from; a failed start, as when
                // RegAsm.com could not be written, leaves the shell restart below to run.
                try
                {
                    ProcessStartInfo startInfo2 = new ProcessStartInfo("RegAsm.com", " /unregister NTLEA_Menu.dll /CodeBase");
                    startInfo2.WorkingDirectory = AppDomain.CurrentDomain.BaseDirectory;
                    startInfo2.UseShellExecute = false;
                    startInfo2.WindowStyle = ProcessWindowStyle.Hidden;
                    startInfo2.RedirectStandardInput = false;
                    startInfo2.RedirectStandardOutput = true;
                    startInfo2.CreateNoWindow = true;
                    Process p2 = Process.Start(startInfo2);
                    if (p2 != null) p2.WaitForExit(10000);
                }
                catch (Exception ex) { }

                // Explorer holds the menu component loaded, so every instance is killed before it
                // is started again.
                foreach (Process myproc in Process.GetProcessesByName("explorer"))
                {
                    try
                    {
                        myproc.Kill();
                        myproc.WaitForExit(1000);
                    }
                    catch(Exception ex) { }
                }
                // Restarted explicitly because killing the shell does not always bring it back;
                // the argument opens a window on this program's folder.
                ProcessStartInfo startInfoMain = new ProcessStartInfo(WinSysPath.ToString() + "\\explorer.exe",
                " " + AppDomain.CurrentDomain.BaseDirectory);
                startInfoMain.UseShellExecute = false;
                Process.Start(startInfoMain);
            }
        }
        #endregion
    }
}
