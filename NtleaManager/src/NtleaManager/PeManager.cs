using System;
using System.Collections.Generic;
using System.Text;
using System.Xml.Serialization;
using System.IO;
using System.Diagnostics;
using System.Globalization;

namespace NtleaManager
{
    public class PeManager
    {
        public PeConfig Config = new PeConfig();

        public string PePath = String.Empty;
        public string PeCMD = String.Empty;

        public PeManager(string Path,string CMD)
        {
            PePath = Path;
            // Settings come from "<exe path>.ntconfig" beside the program; any read or deserialize
            // failure is swallowed, leaving defaults (LCID -1, Mode 0).
            PeCMD = CMD;
            try
            {
                if (File.Exists(PePath + ".ntconfig"))
                {
                    using (FileStream fs = new FileStream(PePath + ".ntconfig", FileMode.Open, FileAccess.Read))
                    {
                        XmlSerializer xs = new XmlSerializer(typeof(PeConfig));
                        Config = (PeConfig)(xs.Deserialize(fs));
                        fs.Close();
                    }
                }
                // Detection runs only when no saved LCID exists, so a saved choice always wins
                // over the embedded resource language.
                if (Config.LCID == -1)
                {
                    PeLangInfo pli = new PeLangInfo();
                    int rlcid = pli.GetResLang(PePath);
                    if (rlcid > 0)
                    {
                        // Only Japanese (1041), Traditional Chinese (1028), Simplified Chinese
                        // (2052) and Korean (1042) are adopted; any other resource language leaves
                        // LCID at -1, so Run starts nothing.
                        if (rlcid == 1041 || rlcid == 1028 || rlcid == 2052 || rlcid == 1042)
                        {
                            // A program whose resource language already matches the current
                            // culture needs no emulation, so LCID stays -1.
                            if (rlcid != CultureInfo.CurrentCulture.LCID)
                            {
                                Config.LCID = rlcid;
                            }
                        }
                    }
                }

            }
            catch
            {
            }
        }

        /// <summary>
        /// Takes the given config as is; nothing is read from disk and no language detection runs.
        /// </summary>
        public PeManager(string Path, string CMD,PeConfig conf)
        {
            PePath = Path;
            PeCMD = CMD;
            Config = conf;
        }

        /// <summary>
        /// 设置PE配置
        /// </summary>
        public void SaveConfig()
        {
            // FileMode.Create truncates an existing config file; a failed write is swallowed
            // silently.
            try
            {
                using (FileStream fs = new FileStream(PePath + ".ntconfig", FileMode.Create))
                {
                    XmlSerializer xs = new XmlSerializer(typeof(PeConfig));
                    xs.Serialize(fs, Config);
                    fs.Flush();
                    fs.Close();
                }
            }
            catch
            {
            }

        }

        /// <summary>
        /// Run PE
        /// </summary>
        /// <returns></returns>
        public bool Run()
        {
            bool r = false;
            try
            {

                // LCID -1 means "no emulation chosen", so Run returns false without starting
                // anything.
                if (Config.LCID > -1)
                {

                    // Mode 0 is the unset default and is treated as mode 1; this changes Config in
                    // memory but is not saved here.
                    if (Config.Mode == 0)
                    {
                        Config.Mode = 1;
                    }

                    switch (Config.Mode)
                    {
                        case 1:
                            r = RunMode1();
                            break;
                        case 2:
                            r = RunMode2();
                            break;
                        // Any mode other than 1 or 2 starts nothing and returns false.
                        default:
                            break;
                    }
                }
            }
            catch
            {
            }
            return r;
        }

        /// <summary>
        /// 运行模式1
        /// </summary>
        /// <returns></returns>
        public bool RunMode1()
        {
            bool r = false;
            try
            {
                // These variables are set on this process and are inherited by the child because
                // UseShellExecute is false; they also stay set for any later launch from this
                // process.
                System.Environment.SetEnvironmentVariable("__COMPAT_LAYER", "#ApplicationLocale");
                // The locale goes out as hex without a prefix, for example 1041 becomes "411".
                System.Environment.SetEnvironmentVariable("ApplocaleID", Convert.ToString(Config.LCID, 16));
                Process cmd = new Process();
                cmd.StartInfo.FileName = PePath;
                cmd.StartInfo.Arguments = PeCMD;
                cmd.StartInfo.UseShellExecute = false;
                cmd.Start();
                r = true;
            }
            catch
            {
            }
            return r;
        }

        /// <summary>
        /// 运行模式2
        /// </summary>
        /// <returns></returns>
        public bool RunMode2()
        {
            bool r = false;
            try
            {
                if (Config.LCID > -1)
                {
                    int LocalePatchFlag = 0;

                    StringBuilder Arguments = new StringBuilder();
                    

                    Arguments.Append(" " + Tools.CheckComArguments(PePath, "\""));
                    // Throws for an LCID the framework does not know; the catch turns that into a
                    // false return.
                    CultureInfo tlci = new CultureInfo(Config.LCID);
                    
                    // Each switch is a letter followed by its value, quoted only when it contains
                    // a space, e.g. "C932" for the Japanese ANSI code page.
                    Arguments.Append(" " + Tools.CheckComArguments("C"+tlci.TextInfo.ANSICodePage, "\""));
                    Arguments.Append(" " + Tools.CheckComArguments("L"+tlci.LCID, "\""));
                    

                    int TimeZone = 0;
                    // -1000000 is the "unset" sentinel; a set value is sent with its sign flipped,
                    // so 540 goes out as "T-540".
                    if (Config.TimeZone > -1000000)
                    {
                        TimeZone = -Config.TimeZone;
                    }
                    else
                    {
                        // Fallback offsets in minutes with the sign flipped: UTC+9 (Japan, Korea)
                        // gives -540, UTC+8 (Chinese locales) gives -480.
                        switch (Config.LCID)
                        {
                            case 1041:
                                TimeZone = -540;
                                break;
                            case 1028:
                                TimeZone = -480;
                                break;
                            case 2052:
                                TimeZone = -480;
                                break;
                            case 1042:
                                TimeZone = -540;
                                break;
                            default:
                                // Uses the local zone's offset on 1/1/0001, negated the same way,
                                // for example UTC+2 gives -120.
                                TimeZone = (int)-(System.TimeZone.CurrentTimeZone.GetUtcOffset(new DateTime(1, 1, 1)).TotalMinutes);
                                break;
                        }
                    }

                    
                    Arguments.Append(" " + Tools.CheckComArguments("T" + TimeZone, "\""));
                    if (Config.ChinesePathCompatibilityMode)
                    {
                        // Bit 1 of the P switch is the path compatibility option and bit 4 marks a
                        // custom font; P is sent only when some bit is set.
                        LocalePatchFlag |= 1;
                    }
                    
                    if (Config.FontName != String.Empty)
                    {
                        Arguments.Append(" " + Tools.CheckComArguments("F" + Config.FontName, "\""));
                        LocalePatchFlag |= 4;
                    }

                    // Font size is always sent, even with no font name; default is 100.
                    Arguments.Append(" " + Tools.CheckComArguments("S"+Config.FontSize, "\""));

                    if (PeCMD != String.Empty)
                    {
                        // Double quotes in the program's own arguments become single quotes so
                        // that the whole A switch can be wrapped in one pair of double quotes.
                        Arguments.Append(" " + Tools.CheckComArguments("A" + PeCMD.Replace("\"", "'"), "\""));
                    }


                    if (LocalePatchFlag > 0)
                    {
                        Arguments.Append(" " + Tools.CheckComArguments("P" + LocalePatchFlag, "\""));
                    }
                    
                    Process cmd = new Process();
                    // The helper is expected in this assembly's folder; the working directory is
                    // set there too, not to the target program's folder.
                    cmd.StartInfo.FileName = GetAssemblyPath() + "\\ntleac.exe";
                    cmd.StartInfo.Arguments = Arguments.ToString();
                    cmd.StartInfo.WorkingDirectory = GetAssemblyPath();
                    cmd.StartInfo.UseShellExecute = false;
                    cmd.Start();
                    r = true;
                }
            }
            catch
            {
            }
            return r;
        }


        /// <summary>
        /// 获取当前程序路径
        /// </summary>
        /// <returns></returns>
        string GetAssemblyPath()
        {
            // LocalPath reads file:///C:/dir/, file://server/share/dir/ and file:///dir/ alike; the
            // folder is returned with a separator at its end.
            string nm = new Uri(System.Reflection.Assembly.GetExecutingAssembly().CodeBase).LocalPath;
            return Path.GetDirectoryName(nm) + Path.DirectorySeparatorChar;


        }
    }

    /// <summary>
    /// PE运行参数
    /// </summary>
    public class PeConfig
    {
        /// <summary>
        /// 运行模式:1,模拟环境运行PE 2,模拟环境运行进程
        /// </summary>
        public int Mode = 0;

        /// <summary>
        /// 模拟语言环境
        /// </summary>
        public int LCID = -1;

        /// <summary>
        /// 更换系统DBCS CodePage
        /// </summary>
        public bool ChinesePathCompatibilityMode = false;

        /// <summary>
        /// 模拟环境时区
        /// </summary>
        public int TimeZone = -1000000;

        /// <summary>
        /// 模拟环境时区 Name
        /// </summary>
        public String TimeZoneId = String.Empty;

        /// <summary>
        /// 更换DBCS Code Page后的字体名称
        /// </summary>
        public String FontName = String.Empty;

        /// <summary>
        /// 更换DBCS Code Page后的字体大小
        /// </summary>
        public int FontSize = 100;
    }

    /// <summary>
    /// 该类自动通过搜索PE文件资源节获取对应的Locale信息
    /// </summary>
    public class PeLangInfo
    {
        public List<IntPtr> TypeProcList = new List<IntPtr>();
        public List<IntPtr> NameProcList = new List<IntPtr>();
        public List<UInt16> LangList = new List<UInt16>();

        /// <summary>
        /// 获取资源结表所需的 Locale ID
        /// </summary>
        /// <param name="PePath">PE文件</param>
        /// <returns></returns>
        public int GetResLang(string PePath)
        {
            if (File.Exists(PePath))
            {
                // Maps the target as a data file and image resource only (LOAD_LIBRARY_AS_DATAFILE |
                // LOAD_LIBRARY_AS_IMAGE_RESOURCE), so none of its code or its libraries' code runs and
                // a program of the other bitness loads too; the handle is freed on both return paths.
                IntPtr hModule = Win32Api.LoadLibraryEx(PePath, IntPtr.Zero, 0x22);
                if (hModule != IntPtr.Zero)
                {
                    TypeProcList.Clear();
                    Win32Api.EnumResourceTypes(hModule, this.EnumResTypeProcFunc, IntPtr.Zero);
                    foreach (IntPtr nValue in this.TypeProcList)
                    {
                        NameProcList.Clear();
                        Win32Api.EnumResourceNames(hModule, nValue, this.EnumResNameProcFunc, IntPtr.Zero);
                        foreach (IntPtr NameValue in NameProcList)
                        {
                            // The language callback stops at the first nonzero language and stores
                            // it in ResLCID, which ends the whole search.
                            Win32Api.EnumResourceLanguages(hModule, nValue, NameValue, this.EnumResLangDelegateFunc, IntPtr.Zero);
                            if (ResLCID > 0)
                            {
                                Win32Api.FreeLibrary(hModule);
                                return ResLCID;
                            }
                        }
                    }
                    Win32Api.FreeLibrary(hModule);
                }
            }
            // ResLCID is an instance field kept across calls, so 0 is returned only when no call
            // on this object has found a language.
            return ResLCID;
        }
        private int ResLCID;

        public bool EnumResTypeProcFunc(IntPtr hModule, IntPtr strType, IntPtr param)
        {
            TypeProcList.Add(strType);
            return true;
        }
        public bool EnumResNameProcFunc(IntPtr hModule, IntPtr lpszType, IntPtr lpszName, IntPtr lParam)
        {
            NameProcList.Add(lpszName);
            return true;
        }
        private bool EnumResLangDelegateFunc(IntPtr hModule, IntPtr lpszType, IntPtr lpszName, UInt16 wIDLanguage, IntPtr lParam)
        {
            if (wIDLanguage > 0)
            {
                ResLCID = wIDLanguage;
                // Returning false stops EnumResourceLanguages after the first nonzero language ID.
                return false;
            }
            return true;
        }

    }

}
