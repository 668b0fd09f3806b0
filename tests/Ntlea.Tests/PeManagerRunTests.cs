using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using Microsoft.Win32;
using NtleaManager;
using Xunit;

namespace Ntlea.Tests
{
    public class PeManagerRunTests
    {
        public static string TempPath()
        {
            return Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
        }

        /// <summary>
        /// Writes a shell script with its run bit and returns its path.
        /// </summary>
        static string WriteScript(string body)
        {
            string path = TempPath();
            File.WriteAllText(path, "#!/bin/sh\n" + body + "\n");
            // Waits for chmod, so the script can run as soon as this returns.
            Process.Start("chmod", "+x " + path).WaitForExit();
            return path;
        }

        /// <summary>
        /// The lines that started programs have written to the file, waiting up to ten seconds
        /// for the given count.
        /// </summary>
        public static string[] WaitForLines(string path, int count = 1)
        {
            string[] lines = new string[0];
            // 100 tries of 100 ms make the ten seconds. A file with fewer lines than count is read
            // again.
            for (int i = 0; i < 100 && lines.Length < count; i++)
            {
                Thread.Sleep(100);
                // The file may not exist yet; until it does, the last lines read are kept.
                lines = File.Exists(path) ? File.ReadAllLines(path) : lines;
            }
            return lines;
        }

        [Fact]
        public void SavedSettingsAreReadBack()
        {
            string file = TempPath();
            PeConfig saved = new PeConfig { Mode = 2, LCID = 1028, ChinesePathCompatibilityMode = true, TimeZone = 480, TimeZoneId = "Taipei Standard Time", FontName = "MingLiU", FontSize = 120 };
            new PeManager(file, "", saved).SaveConfig();

            PeConfig read = new PeManager(file, "").Config;

            Assert.Equal(new object[] { 2, 1028, true, 480, "Taipei Standard Time", "MingLiU", 120 },
                new object[] { read.Mode, read.LCID, read.ChinesePathCompatibilityMode, read.TimeZone, read.TimeZoneId, read.FontName, read.FontSize });
        }

        [Fact]
        public void ModeOneStartsTheProgramWithTheLocaleInItsEnvironment()
        {
            string log = TempPath();
            string target = WriteScript("echo \"$ApplocaleID $__COMPAT_LAYER $*\" > " + log);

            Assert.True(new PeManager(target, "a b", new PeConfig { LCID = 1041 }).Run());

            // The script echoes both variables and its arguments. LCID 1041 arrives in hex as 411,
            // and "a b" as two arguments.
            Assert.Equal(new[] { "411 #ApplicationLocale a b" }, WaitForLines(log));
        }

        [Fact]
        public void ModeTwoGivesTheLoaderEverySwitch()
        {
            string log = TempPath();
            // Started programs write their name and arguments, separated by tabs, to the file
            // named by STUB_LOG.
            Environment.SetEnvironmentVariable("STUB_LOG", log);
            PeConfig font = new PeConfig { Mode = 2, LCID = 1041, FontName = "MS Gothic", FontSize = 120, ChinesePathCompatibilityMode = true };
            Assert.True(new PeManager("/opt/game.exe", "-w \"save 1\"", font).Run());
            // Locale 1041 gives code page 932. The double-quoted argument comes back in single
            // quotes.
            Assert.Equal(new[] { "ntleac.exe", "/opt/game.exe", "C932", "L1041", "T-540", "FMS Gothic", "S120", "A-w 'save 1'", "P5" },
                WaitForLines(log)[0].Split('\t'));

            File.Delete(log);
            Assert.True(new PeManager("/opt/game.exe", "", new PeConfig { Mode = 2, LCID = 1041, TimeZone = 540 }).Run());
            // With no font name, arguments or path compatibility, those switches are left out, and
            // the size is S100.
            Assert.Equal(new[] { "ntleac.exe", "/opt/game.exe", "C932", "L1041", "T-540", "S100" },
                WaitForLines(log)[0].Split('\t'));
        }

        [Fact]
        public void NoLocaleOrAnUnknownModeStartsNothing()
        {
            string log = TempPath();
            string target = WriteScript("echo started > " + log);

            Assert.False(new PeManager(target, "", new PeConfig()).Run());
            Assert.False(new PeManager(target, "", new PeConfig { LCID = 1041, Mode = 3 }).Run());

            // Gives a wrongly started script time to write the file before its absence is checked.
            Thread.Sleep(500);
            Assert.False(File.Exists(log));
        }

        [Fact]
        public void OpenCommandFollowsTheShellKeysDefaultVerb()
        {
            // Mono keeps its registry in files; this points it at a folder of the test's own.
            Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", TempPath());
            RegistryKey root = Registry.ClassesRoot;
            root.CreateSubKey(".nttedit").SetValue("", "NttEditFile");
            // The shell key's default value names the verb, so edit is chosen over open.
            root.CreateSubKey(@"NttEditFile\shell").SetValue("", "edit");
            root.CreateSubKey(@"NttEditFile\shell\edit\command").SetValue("", "editor.exe \"%1\"");
            root.CreateSubKey(@"NttEditFile\shell\open\command").SetValue("", "viewer.exe \"%1\"");
            root.CreateSubKey(".nttview").SetValue("", "NttViewFile");
            // With no default verb, open is used.
            root.CreateSubKey(@"NttViewFile\shell\open\command").SetValue("", "viewer.exe %1");

            Assert.Equal("editor.exe \"%1\"", FileTypeInfo.GetDefaultOpenCommand(".nttedit"));
            Assert.Equal("viewer.exe %1", FileTypeInfo.GetDefaultOpenCommand(".nttview"));
            // An unregistered extension gives an empty string, not null.
            Assert.Equal("", FileTypeInfo.GetDefaultOpenCommand(".nttnone"));
        }
    }
}
