/*
 * Runs the uninstaller end to end. Each test fills a private Windows folder with empty patch
 * files, points WINDIR, STUB_LOG and PATH at it, and invokes the program's entry point while a UI
 * timer answers its message box. The facts then check which installed files survive and which tool
 * calls reached the log. boxText carries the prompt text from the timer back to the assertions.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Xunit;

namespace Ntlea.Tests
{
    /// <summary>
    /// Starts Uninstall.exe through its entry point, with a Windows folder of the test's own and
    /// the stand-ins of stubs/ (copied beside this assembly) on PATH; needs a display (xvfb-run).
    /// </summary>
    public class UninstallTests
    {
        /// <summary>
        /// Each id gives one .sdb under AppPatch\Custom and one expected sdbinst line, in this
        /// order.
        /// </summary>
        static readonly string[] Guids = { "{fa5bb77b-9484-4e75-1da1-40108fd2cfb9}", "{e7e8d8be-d142-4593-88b4-01effbc6328f}", "{86892f8c-5a44-4dba-ba19-128ece34a051}" };
        static readonly string Here = AppDomain.CurrentDomain.BaseDirectory;
        /// <summary>
        /// xUnit builds a new instance per fact, so each test gets its own folder and log path.
        /// </summary>
        readonly string windir = PeManagerRunTests.TempPath();
        readonly string log = PeManagerRunTests.TempPath();
        string boxText;

        string[] InstalledFiles()
        {
            // Yields five paths: the three .sdb files, then ntleam1.dll.
            return Guids.Select(g => Path.Combine(windir, "AppPatch", "Custom", g + ".sdb"))
                .Concat(new[] { Path.Combine(windir, "AppPatch", "ntleam1.dll") }).ToArray();
        }

        void RunUninstall(DialogResult answer)
        {
            Directory.CreateDirectory(Path.Combine(windir, "AppPatch", "Custom"));
            foreach (string file in InstalledFiles())
            {
                File.WriteAllText(file, "");
            }
            // This puts an explorer.exe under WINDIR for the program to find.
            File.Copy(Path.Combine(Here, "explorer.exe"), Path.Combine(windir, "explorer.exe"));
            Environment.SetEnvironmentVariable("WINDIR", windir);
            Environment.SetEnvironmentVariable("STUB_LOG", log);
            string path = Environment.GetEnvironmentVariable("PATH");
            // PATH is process-wide and outlives a test, so Here is prepended only once.
            if (!path.StartsWith(Here + Path.PathSeparator))
            {
                Environment.SetEnvironmentVariable("PATH", Here + Path.PathSeparator + path);
            }

            System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer { Interval = 200 };
            // Ticks run on the UI thread inside the box's modal loop; setting DialogResult closes
            // the box with the chosen answer.
            timer.Tick += delegate
            {
                foreach (Form box in Application.OpenForms.Cast<Form>().ToArray())
                {
                    timer.Stop();
                    // Mono's message box keeps its text in this field.
                    boxText = (string)box.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(box);
                    box.DialogResult = answer;
                }
            };
            timer.Start();
            // This blocks until the program returns, so the timer must already be running.
            Assembly.Load("Uninstall").EntryPoint.Invoke(null, null);
        }

        [Fact]
        public void YesRemovesThePatchesAndRestartsTheShell()
        {
            // Started from another folder, as the system's removal panel does; the menu library
            // lies beside the program.
            File.WriteAllText(Path.Combine(Here, "NTLEA_Menu.dll"), "");
            string started = Environment.CurrentDirectory;
            Environment.CurrentDirectory = Directory.CreateDirectory(windir).FullName;
            try
            {
                RunUninstall(DialogResult.Yes);
            }
            finally
            {
                Environment.CurrentDirectory = started;
            }

            // WaitForLines waits for five log lines: three sdbinst removals, then RegAsm, then
            // explorer.
            Assert.All(InstalledFiles(), file => Assert.False(File.Exists(file), file));
            // explorer.exe is not waited for.
            Assert.Equal(Guids.Select(g => "sdbinst.exe\t-q\t-g\t" + g)
                .Concat(new[] { "RegAsm.com\t/unregister\tNTLEA_Menu.dll\t/CodeBase", "explorer.exe\t" + Here }),
                PeManagerRunTests.WaitForLines(log, 5));
        }

        [Fact]
        public void NoRemovesNothing()
        {
            RunUninstall(DialogResult.No);

            Assert.All(InstalledFiles(), file => Assert.True(File.Exists(file), file));
            // The pause gives any tool that was wrongly started time to create the log before its
            // absence is checked.
            Thread.Sleep(500);
            Assert.False(File.Exists(log));
        }

        [Fact]
        public void LanguageFileSetsTheWarning()
        {
            string language = Path.Combine(Here, "Language");
            Directory.CreateDirectory(language);
            File.WriteAllText(Path.Combine(language, "en-us.xml"),
                "<LanguageInfo><Language><Lang_Info_UninstallNeedReloadDesktop>Remove it all?</Lang_Info_UninstallNeedReloadDesktop></Language></LanguageInfo>");
            try
            {
                RunUninstall(DialogResult.No);
            }
            finally
            {
                // Removing the folder keeps later tests on the default prompt.
                Directory.Delete(language, true);
            }

            Assert.Equal("Remove it all?", boxText);
        }
    }
}
