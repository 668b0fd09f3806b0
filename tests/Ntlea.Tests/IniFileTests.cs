using System.IO;
using NtleaGUI;
using Xunit;

namespace Ntlea.Tests
{
    public class IniFileTests
    {
        [Fact]
        public void SettingsOkKeepsOtherEntriesAndStoresLastLanguage()
        {
            string path = Path.GetTempFileName();
            File.WriteAllLines(path, new[] { "[Window]", "Left=10", "[LastSetting]", "Language=2052", "Mode=2" });

            // What Window_FileConfig's OK button does with config.ini.
            IniFile configFile = new IniFile(path);
            configFile.WriteInteger("LastSetting", "Language", 1041);
            configFile.UpdateFile();

            // The other section and key stay in place; only the Language line changes.
            Assert.Equal(new[] { "[Window]", "Left=10", "[LastSetting]", "Language=1041", "Mode=2" }, File.ReadAllLines(path));
        }

        [Fact]
        public void MissingFileIsCreatedWithTheNewSection()
        {
            string path = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());

            IniFile configFile = new IniFile(path);
            configFile.WriteInteger("LastSetting", "Language", 1042);
            configFile.UpdateFile();

            // With no file, the nameless section is empty and writes nothing, so the output starts
            // at the header.
            Assert.Equal(new[] { "[LastSetting]", "Language=1042" }, File.ReadAllLines(path));
        }
    }
}
