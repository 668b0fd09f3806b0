/*
 * Starts the WPF application and chooses what to do from the command line. With two or more
 * arguments and a known first switch, it does one of three things: opens a per-program settings
 * window, launches a program through NtleaManager.PeManager under a locale, or deletes a program's
 * saved settings. Otherwise it opens the global settings window. Before any of this,
 * LoadLangSetting overwrites the public static UI strings from an XML language file, so windows
 * built afterwards read the translated text. Both launch paths first check that the target path
 * survives conversion to the locale's ANSI code page, and they refuse to run when it does not.
 */
using System;
using System.IO;
using System.Data;
using System.Text;
using System.Diagnostics;
using System.Windows;
using System.Runtime.InteropServices;
using IWshRuntimeLibrary;
using System.Xml;
using System.Windows.Controls;
using System.Globalization;

namespace NtleaGUI
{
    /// <summary>
    /// App.xaml 的交互逻辑
    /// </summary>
    public partial class App : Application
    {
        /// <summary>
        /// Used by ConfigUpdate to deliver WM_CONFIG_UPDATE. SendMessage waits until the target
        /// window has handled the message, so an instance that does not respond stalls the caller.
        /// </summary>
        [DllImport("User32.dll", EntryPoint = "SendMessage")]
        private static extern int SendMessage(IntPtr hWnd, int Msg, int wParam, int lParam);
        [DllImport("kernel32", EntryPoint = "LoadLibrary")]
        static extern IntPtr LoadLibrary(string lpLibFileName);

        public static string ThisPath = "";
        public static string ModeOneGUID = "{fa5bb77b-9484-4e75-1da1-40108fd2cfb9}";
        public static string NtleaUacFixGUID = "{e7e8d8be-d142-4593-88b4-01effbc6328f}";
        public static string NtleaUacFix64GUID = "{86892f8c-5a44-4dba-ba19-128ece34a051}";
        public const int USER = 0X0400;    //自定义消息的通用来源值。    
        /// <summary>
        /// Evaluates to 0x467 (0x0400 + 0x67), which lies in the range Windows leaves for a window
        /// class's private messages. ConfigUpdate sends it with both parameters zero, so receivers
        /// get the signal and no payload.
        /// </summary>
        public const int WM_CONFIG_UPDATE = USER + 0x67;

        /// <summary>
        /// English defaults for the UI strings. They are public static so any window can read them,
        /// and LoadLangSetting replaces each one whose element name appears in the language file.
        /// Strings the file does not mention keep these values.
        /// </summary>
        public static string Lang_Win_DelSelect = "Remove selected item";
        public static string Lang_Win_FileConfigWinTitle = "Application Locale Settings";
        public static string Lang_Win_GlobalConfigWinTitle = "Global Config";
        public static string Lang_Win_FilePath = "File Path";
        public static string Lang_Win_SelectSystemLoadMode = "Select system load mode";
        public static string Lang_Win_SystemGenerallyMode = "Generally mode";
        public static string Lang_Win_SystemCompulsoryMode = "Compulsory mode";
        public static string Lang_Win_LockFontName = "Lock Font";
        public static string Lang_Win_FontSize = "Font Size";
        public static string Lang_Win_SelectLanguage = "Locale";
        public static string Lang_Win_SelectTimeZone = "TimeZone";
        public static string Lang_Win_AdvancedOptions = "Advanced Options";
        public static string Lang_Win_ChangeUILanguageID = "Change UI language ID";
        public static string Lang_Win_ChinesePathCompatibilityMode = "Chinese Path/Username Compatibility Mode";
        public static string Lang_Win_MouseRightLanguageManage = "Right-click to choose language management";
        public static string Lang_Win_InstallInfo = "Install Info";
        public static string Lang_Win_IsNotInstall = "Not installed";
        public static string Lang_Win_IsInstalled = "Installed";
        public static string Lang_Win_Install = "Install";
        public static string Lang_Win_Uninstall = "Uninstall";
        public static string Lang_Win_AutoTakeoverExeFile = "Auto takeover .exe file";
        public static string Lang_Win_upButton = "↑  up ";
        public static string Lang_Win_downButton = "↓ down";
        public static string Lang_Win_delButton = "-  del";
        public static string Lang_Win_addButton = "+  add";
        public static string Lang_Win_OK = "OK";
        public static string Lang_Win_Run = "Run";
        public static string Lang_Win_Cancel = "Cancel";
        public static string Lang_Win_ClickToConfig = "Click here to change settings...";
        public static string Lang_Win_InfoNoFile = "Drag an executable file here to add settings";
        /// <summary>
        /// No case in LoadLangSetting matches this name, so the window title is never taken from a
        /// language file.
        /// </summary>
        public static string WinTitle = "NT Locale Emulator Advance 0.92";

        public static string Lang_Info_NotFindFile = "The file \"{0}\" was not found.";
        public static string Lang_Info_CheckDriverError = "An error has occurred while processing the request.";
        public static string Lang_Info_InstallPathIsNotAllEnglishWord = "To maximize compatibility, the name of the installation directory for this program must consist of only alphabet, numbers, space, or other single byte characters.";
        public static string Lang_Info_UninstallNeedReloadDesktop = "Uninstalling this program will restart your desktop and close all open browser windows. Do you wish to continue?";
        public static string Lang_Info_SelectedLanguageHasBeenInList = "The selected language has been in the list.";
        /// <summary>
        /// Format arguments as filled in by Application_Startup: {0} is the culture's display name,
        /// {1} the path as given, and {2} the same path after the round trip through that culture's
        /// ANSI code page, where unmappable characters show as '?'.
        /// </summary>
        public static string Lang_Info_FilePathLanguageError = "File path contains character(s) that are not valid under \"{0}\" encoding. All characters within the file path must be valid under \"{0}\" encoding in order to execute this program correctly. Please edit file path.\r\n\r\nOriginal path:\r\n\"{1}\"\r\n\r\nConverted file path under \"{0}\":\r\n\"{2}\"";

        /// <summary>
        /// Handles the Startup event. Switches are compared after ToLower, so -RUN works like -run.
        /// Fewer than two arguments, an unknown switch, or -runin with only two arguments all fall
        /// through to the global settings window at the end. The -shell, -clear and -runin branches
        /// open no window, so they end the application themselves with Shutdown(-1).
        /// </summary>
        private void Application_Startup(object sender, StartupEventArgs e)
        {
            // Runs first so every window created below reads the localized strings.
            LoadLangSetting();
            //获取命令行
            string[] args = e.Args;
            //运行模式
            //如果参数个数大于等于2，则为命令行模式
            if (args.Length >= 2)
            {
                //-run模式
                if (args[0].ToLower() == "-run")
                {
                    // Window_FileConfig receives the target path and a mode, 0 here and 1 in the
                    // -config branch. Any exception from Show is swallowed, and the method returns
                    // without calling Shutdown, leaving the window open.
                    Window_FileConfig win = new Window_FileConfig(args[1], 0);

                    try
                    {
                        win.Show();
                    }
                    catch
                    {
                    }


                    return;
                }
                else if (args[0].ToLower() == "-shell")//shell
                {
                    // file and arg may be replaced below by a shortcut's target and arguments,
                    // before any extra command-line arguments are appended.
                    string file = args[1];
                    string arg = string.Empty;

                    // A .lnk is resolved through the WSH COM shortcut object so that its target is
                    // launched instead. The shortcut's working directory, when not blank, becomes
                    // this process's current directory, which a directly started process then
                    // inherits.
                    if (System.IO.Path.GetExtension(file).ToLower() == ".lnk")
                    {
                        WshShell shell = new WshShell();
                        IWshShortcut shortcut = (IWshShortcut)shell.CreateShortcut(file);
                        file = shortcut.TargetPath;
                        arg = shortcut.Arguments;
                        if (shortcut.WorkingDirectory.Trim() != string.Empty)
                        {
                            System.Environment.CurrentDirectory = shortcut.WorkingDirectory;
                        }
                    }

                    // Each argument from index 2 onward is passed through CheckComArguments with a
                    // double quote and joined with spaces. The leading space left when arg started
                    // empty is trimmed: if CheckComArguments returns X and Y, arg goes from empty
                    // to ' X Y' and then to 'X Y'.
                    if (args.Length > 2)
                    {
                        for (int i = 2; i < args.Length; i++)
                        {
                            arg += " " + NtleaManager.Tools.CheckComArguments(args[i], "\"");
                        }
                        arg = arg.Trim();
                    }

                    try
                    {
                        NtleaManager.PeManager pem = new NtleaManager.PeManager(file, arg);
                        // The path check runs only for a positive LCID from the loaded
                        // configuration.
                        if (pem.Config.LCID > 0)
                        {
                            CultureInfo ci = new CultureInfo(pem.Config.LCID);
                            // The path is encoded from UTF-16 into the culture's ANSI code page
                            // and decoded back, and characters that page cannot represent come
                            // back as '?'. Because '?' cannot occur in a Windows file name, any
                            // '?' in u2a marks a path that does not survive the conversion. For
                            // example, a path containing Hangul, checked against LCID 1033 (ANSI
                            // code page 1252), triggers the error.
                            Encoding encoding = Encoding.GetEncoding(ci.TextInfo.ANSICodePage);
                            byte[] bytes_unicode = System.Text.Encoding.Unicode.GetBytes(file);
                            byte[] bytes_ansi = System.Text.Encoding.Convert(System.Text.Encoding.Unicode, encoding, bytes_unicode);
                            string u2a = encoding.GetString(bytes_ansi);

                            if (u2a.IndexOf("?") > -1)
                            {
                                MessageBox.Show(String.Format(Lang_Info_FilePathLanguageError, ci.DisplayName, file, u2a), "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                                App.Current.Shutdown(-1);
                                return;
                            }
                        }
                        // When Run returns false, the program is still started with the same file
                        // and arguments, directly and without the shell.
                        if (!pem.Run())
                        {
                            ProcessStartInfo psi = new ProcessStartInfo(file, arg);
                            psi.UseShellExecute = false;
                            System.Diagnostics.Process.Start(psi);
                        }
                    }
                    catch (Exception)
                    {
                        // Any exception while building the PeManager, checking the path or running
                        // falls back to the same direct start. An unsupported LCID in the
                        // configuration is one such exception.
                        ProcessStartInfo psi = new ProcessStartInfo(file, arg);
                        psi.UseShellExecute = false;
                        System.Diagnostics.Process.Start(psi);
                    }

                    // Exit code -1 is used on every exit from this branch, whether or not the
                    // launch succeeded.
                    App.Current.Shutdown(-1);
                    return;
                }
                else if (args[0].ToLower() == "-config")//config add
                {
                    // Unlike the -run branch, Show is not wrapped in a try block here.
                    Window_FileConfig win = new Window_FileConfig(args[1], 1);
                    win.Show();
                    return;
                }
                else if (args[0].ToLower() == "-clear")
                {
                    // The settings file is named by appending .ntconfig to the full target path,
                    // e.g. C:\g\a.exe becomes C:\g\a.exe.ntconfig. It is deleted only while the
                    // target file itself exists. File.Delete raises no error when the settings
                    // file is already absent, and any other error is ignored.
                    if (System.IO.File.Exists(args[1]))
                    {
                        try
                        {
                            System.IO.File.Delete(args[1] + ".ntconfig");
                        }
                        catch
                        {
                        }
                    }
                    App.Current.Shutdown(-1);
                    return;
                }
                else if (args[0].ToLower() == "-runin" && args.Length >= 3)
                {
                    // Here the locale comes from the command line instead of a saved
                    // configuration: args[1] is a decimal LCID and args[2] is the file to open. A
                    // non-numeric LCID makes Convert.ToInt32 throw, and the catch below swallows
                    // it before a silent shutdown.
                    NtleaManager.PeConfig pc = new NtleaManager.PeConfig();
                    try
                    {
                        pc.LCID = Convert.ToInt32(args[1]);
                        if (pc.LCID > 0)
                        {
                            // Same '?' round-trip test as the -shell branch, applied to args[2].
                            CultureInfo ci = new CultureInfo(pc.LCID);
                            Encoding encoding = Encoding.GetEncoding(ci.TextInfo.ANSICodePage);
                            string file = args[2];
                            byte[] bytes_unicode = System.Text.Encoding.Unicode.GetBytes(file);
                            byte[] bytes_ansi = System.Text.Encoding.Convert(System.Text.Encoding.Unicode, encoding, bytes_unicode);
                            string u2a = encoding.GetString(bytes_ansi);

                            if (u2a.IndexOf("?") > -1)
                            {
                                MessageBox.Show(String.Format(Lang_Info_FilePathLanguageError, ci.DisplayName, file, u2a), "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                                App.Current.Shutdown(-1);
                                return;
                            }
                        }

                        NtleaManager.PeManager pm;


                        // An .exe is launched itself with no arguments. Any other file is opened
                        // with the command registered for its extension.
                        if (System.IO.Path.GetExtension(args[2]).ToLower() == ".exe")
                        {
                            pm = new NtleaManager.PeManager(args[2], string.Empty, pc);
                        }
                        else
                        {
                            string openCmd = NtleaManager.FileTypeInfo.GetDefaultOpenCommand(System.IO.Path.GetExtension(args[2]).ToLower());
                            if (openCmd == string.Empty)
                            {
                                MessageBox.Show("Unknown File Type");
                                App.Current.Shutdown(-1);
                                return;
                            }
                            // A command of exactly "%1" %* runs the file itself, so it is handled
                            // like an .exe.
                            if (openCmd == "\"%1\" %*")
                            {
                                pm = new NtleaManager.PeManager(args[2], string.Empty, pc);
                            }
                            else
                            {


                                // Splits the open command into a program path and an argument
                                // template. The delimiter is the opening quote character if the
                                // command starts with one, else a space. The search starts at
                                // index 1 to skip an opening quote, and the +1 keeps the closing
                                // quote inside the path part until quotes are stripped. With no
                                // delimiter found, the whole command is the path.
                                string markString = " ";
                                if (openCmd.Substring(0, 1) == "\"")
                                {
                                    markString = "\"";
                                }
                                else if (openCmd.Substring(0, 1) == "'")
                                {
                                    markString = "\'";
                                }

                                int execFilePathLength = openCmd.IndexOf(markString, 1);
                                if (execFilePathLength < 0)
                                {
                                    execFilePathLength = openCmd.Length;
                                }
                                else
                                {
                                    execFilePathLength++;
                                }

                                // Example: for "C:\v.exe" "%1" the closing quote is at index 9, so
                                // the length is 10, execFilePath is C:\v.exe and execArg is a
                                // space followed by "%1". Below, that becomes '%1' in single
                                // quotes, then 'D:\a.txt' for args[2] = D:\a.txt. An unquoted
                                // C:\v.exe %1 splits at the space into C:\v.exe and %1.
                                string execFilePath = openCmd.Substring(0, execFilePathLength).Trim();
                                execFilePath = execFilePath.Replace("\"", "");
                                string execArg = openCmd.Substring(execFilePathLength);

                                // A remainder of zero or one character is passed on unchanged, so
                                // %1 is substituted only when at least two characters follow the
                                // path. Double quotes are turned into single quotes before the
                                // substitution, so a quoted "%1" ends up wrapped in single quotes.
                                if (execArg.Length > 1)
                                {
                                    if (execArg.Substring(0, 1) == " ")
                                    {
                                        execArg = execArg.Substring(1);
                                    }
                                    execArg = execArg.Replace("\"", "'");
                                    execArg = execArg.Replace("%1", args[2]);
                                }

                                pm = new NtleaManager.PeManager(execFilePath, execArg, pc);

                            }
                        }

                        // The result of Run is ignored. Unlike the -shell branch, there is no
                        // direct-start fallback, and any exception above is swallowed before the
                        // shutdown below.
                        pm.Run();

                    }
                    catch
                    {
                    }

                    App.Current.Shutdown(-1);
                    return;
                }
            }
            // Reached with no switch, an unrecognised switch, or too few arguments.
            Window_GlobalConfig win2 = new Window_GlobalConfig();
            win2.Show();
        }

        /// <summary>
        /// Notifies every process that shares this executable's process name, this one included, by
        /// sending WM_CONFIG_UPDATE to its main window. Processes without a main window, such as
        /// instances running a windowless command-line branch, have a zero handle and are skipped.
        /// Matching is by name only, so an unrelated program with the same process name also
        /// receives the message.
        /// </summary>
        public static void ConfigUpdate()
        {
            Process[] processes = Process.GetProcessesByName(Process.GetCurrentProcess().ProcessName);
            foreach (Process process in processes)
            {
                IntPtr i = process.MainWindowHandle;
                if (i != IntPtr.Zero)
                {
                    SendMessage(i, App.WM_CONFIG_UPDATE, 0, 0);
                }
            }
        }

        /// <summary>
        /// Looks for Language\&lt;culture&gt;.xml under the application's base directory, using the
        /// lower-cased UI culture name such as zh-cn. It falls back to en-us.xml and returns,
        /// leaving the defaults, when neither file exists. Any exception is swallowed, such as
        /// malformed XML or a missing LanguageInfo root; strings assigned before the failure keep
        /// their new values.
        /// </summary>
        private void LoadLangSetting()
        {
            try
            {
                string LangName = System.Globalization.CultureInfo.CurrentUICulture.Name.ToLower();
                if (!File.Exists(AppDomain.CurrentDomain.BaseDirectory + @"\Language\" + LangName + ".xml"))
                {
                    LangName = "en-us";
                    if (!File.Exists(AppDomain.CurrentDomain.BaseDirectory + @"\Language\" + LangName + ".xml"))
                    {
                        return;
                    }
                }

                XmlDocument xml = new XmlDocument();
                xml.Load(AppDomain.CurrentDomain.BaseDirectory + @"\Language\" + LangName + ".xml");
                XmlNode xf = xml.SelectSingleNode("LanguageInfo");
                XmlNodeList xnl = xf.SelectNodes("Language");
                // Only the first Language element is read, because the break after the inner loop
                // ends the outer loop. Children are matched by element name to the static field of
                // the same name. Unknown names are ignored, and a repeated element overwrites the
                // earlier value.
                foreach (XmlNode xn in xnl)
                {
                    foreach (XmlNode cn in xn.ChildNodes)
                    {
                        switch (cn.Name)
                        {
                            case "Lang_Win_DelSelect":
                                Lang_Win_DelSelect = cn.InnerText;
                                break;
                            case "Lang_Win_FileConfigWinTitle":
                                Lang_Win_FileConfigWinTitle = cn.InnerText;
                                break;
                            case "Lang_Win_GlobalConfigWinTitle":
                                Lang_Win_GlobalConfigWinTitle = cn.InnerText;
                                break;
                            case "Lang_Win_FilePath":
                                Lang_Win_FilePath = cn.InnerText;
                                break;
                            case "Lang_Win_SelectSystemLoadMode":
                                Lang_Win_SelectSystemLoadMode = cn.InnerText;
                                break;
                            case "Lang_Win_SystemGenerallyMode":
                                Lang_Win_SystemGenerallyMode = cn.InnerText;
                                break;
                            case "Lang_Win_SystemCompulsoryMode":
                                Lang_Win_SystemCompulsoryMode = cn.InnerText;
                                break;
                            case "Lang_Win_LockFontName":
                                Lang_Win_LockFontName = cn.InnerText;
                                break;
                            case "Lang_Win_FontSize":
                                Lang_Win_FontSize = cn.InnerText;
                                break;
                            case "Lang_Win_SelectLanguage":
                                Lang_Win_SelectLanguage = cn.InnerText;
                                break;
                            case "Lang_Win_SelectTimeZone":
                                Lang_Win_SelectTimeZone = cn.InnerText;
                                break;
                            case "Lang_Win_AdvancedOptions":
                                Lang_Win_AdvancedOptions = cn.InnerText;
                                break;
                            case "Lang_Win_ChangeUILanguageID":
                                Lang_Win_ChangeUILanguageID = cn.InnerText;
                                break;
                            case "Lang_Win_ChinesePathCompatibilityMode":
                                Lang_Win_ChinesePathCompatibilityMode = cn.InnerText;
                                break;
                            case "Lang_Win_MouseRightLanguageManage":
                                Lang_Win_MouseRightLanguageManage = cn.InnerText;
                                break;
                            case "Lang_Win_InstallInfo":
                                Lang_Win_InstallInfo = cn.InnerText;
                                break;
                            case "Lang_Win_IsNotInstall":
                                Lang_Win_IsNotInstall = cn.InnerText;
                                break;
                            case "Lang_Win_IsInstalled":
                                Lang_Win_IsInstalled = cn.InnerText;
                                break;
                            case "Lang_Win_Install":
                                Lang_Win_Install = cn.InnerText;
                                break;
                            case "Lang_Win_Uninstall":
                                Lang_Win_Uninstall = cn.InnerText;
                                break;
                            case "Lang_Win_AutoTakeoverExeFile":
                                Lang_Win_AutoTakeoverExeFile = cn.InnerText;
                                break;
                            case "Lang_Win_upButton":
                                Lang_Win_upButton = cn.InnerText;
                                break;
                            case "Lang_Win_downButton":
                                Lang_Win_downButton = cn.InnerText;
                                break;
                            case "Lang_Win_delButton":
                                Lang_Win_delButton = cn.InnerText;
                                break;
                            case "Lang_Win_addButton":
                                Lang_Win_addButton = cn.InnerText;
                                break;
                            case "Lang_Win_OK":
                                Lang_Win_OK = cn.InnerText;
                                break;
                            case "Lang_Win_Run":
                                Lang_Win_Run = cn.InnerText;
                                break;
                            case "Lang_Win_Cancel":
                                Lang_Win_Cancel = cn.InnerText;
                                break;
                            case "Lang_Info_NotFindFile":
                                Lang_Info_NotFindFile = cn.InnerText;
                                break;
                            case "Lang_Info_CheckDriverError":
                                Lang_Info_CheckDriverError = cn.InnerText;
                                break;
                            case "Lang_Win_ClickToConfig":
                                Lang_Win_ClickToConfig = cn.InnerText;
                                break;
                            case "Lang_Win_InfoNoFile":
                                Lang_Win_InfoNoFile = cn.InnerText;
                                break;
                            case "Lang_Info_InstallPathIsNotAllEnglishWord":
                                Lang_Info_InstallPathIsNotAllEnglishWord = cn.InnerText;
                                break;
                            case "Lang_Info_UninstallNeedReloadDesktop":
                                Lang_Info_UninstallNeedReloadDesktop = cn.InnerText;
                                break;
                            case "Lang_Info_SelectedLanguageHasBeenInList":
                                Lang_Info_SelectedLanguageHasBeenInList = cn.InnerText;
                                break;
                            case "Lang_Info_FilePathLanguageError":
                                Lang_Info_FilePathLanguageError = cn.InnerText;
                                break;
                        }
                    }
                    break;
                }
            }
            catch
            {
            }
        }
    }
}
