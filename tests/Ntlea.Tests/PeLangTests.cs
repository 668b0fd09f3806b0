using System;
using System.IO;
using NtleaManager;
using Xunit;

namespace Ntlea.Tests
{
    public class PeLangTests
    {
        /// <summary>
        /// Writes a 32-bit PE file whose .rsrc section holds one resource (type 16, id 1) in the
        /// given language, and returns its path.
        /// </summary>
        public static string WritePe(ushort language)
        {
            byte[] pe = new byte[0x260];
            Action<int, uint> put = (offset, value) => BitConverter.GetBytes(value).CopyTo(pe, offset);
            put(0x00, 0x5A4D);                 // MZ
            put(0x3C, 0x40);                   // e_lfanew
            put(0x40, 0x4550);                 // PE\0\0
            put(0x44, 0x0001014C);             // i386, one section
            put(0x54, 0x210200E0);             // optional header size, characteristics
            put(0x58, 0x10B);                  // PE32
            put(0xB4, 16);                     // data directories
            put(0xC8, 0x1000); put(0xCC, 0x5C); // resource directory: RVA, size
            put(0x138, 0x7273722E); put(0x13C, 0x63); // ".rsrc"
            put(0x140, 0x5C); put(0x144, 0x1000); put(0x148, 0x60); put(0x14C, 0x200);
            put(0x20C, 0x10000); put(0x210, 16); put(0x214, 0x80000018);       // types
            put(0x224, 0x10000); put(0x228, 1); put(0x22C, 0x80000030);        // names
            put(0x23C, 0x10000); put(0x240, language); put(0x244, 0x48);       // languages
            put(0x248, 0x1058); put(0x24C, 4);                                // data entry
            string path = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName() + ".exe");
            File.WriteAllBytes(path, pe);
            return path;
        }

        [Fact]
        public void JapaneseResourceGivesItsLanguage()
        {
            PeManager pem = new PeManager(WritePe(1041), "");

            Assert.Equal(1041, pem.Config.LCID);
        }

        [Fact]
        public void ResourceInAnotherLanguageLeavesNoLocale()
        {
            PeManager pem = new PeManager(WritePe(1036), "");

            Assert.Equal(-1, pem.Config.LCID);
        }

        [Fact]
        public void SavedLocaleWinsOverTheResources()
        {
            string file = WritePe(1041);
            new PeManager(file, "", new PeConfig { LCID = 2052 }).SaveConfig();

            Assert.Equal(2052, new PeManager(file, "").Config.LCID);
        }

        [Fact]
        public void LanguageNeutralResourcesGiveZero()
        {
            Assert.Equal(0, new PeLangInfo().GetResLang(WritePe(0)));
        }
    }
}
