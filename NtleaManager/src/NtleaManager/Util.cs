using System;
using System.Text;
using System.IO;
using System.Runtime.InteropServices;
using Microsoft.Win32;
using System.Management;

namespace NtleaManager
{
    public class Tools
    {
        /// <summary>
        /// Wraps the value in c only when it contains a space; quotes already inside are not
        /// escaped.
        /// </summary>
        public static string CheckComArguments(string Arguments, string c)
        {
            string r = string.Empty;

            if (Arguments.IndexOf(" ") > -1)
            {
                r=c+Arguments+c;
            }
            else
            {
                r = Arguments;
            }

            return r;
        }

        /// <summary>
        /// Get System Address Width (32 or 64).
        /// </summary>
        /// <returns></returns>
        public static string GetSystemAddressWidth()
        {
            // WMI query; address width comes back as text, e.g. "32" or "64".
            ConnectionOptions co = new ConnectionOptions();
            ManagementScope ms = new ManagementScope("\\\\localhost", co);
            ObjectQuery oq = new ObjectQuery("select AddressWidth from Win32_Processor");
            string address = null;
            using (ManagementObjectSearcher mos = new ManagementObjectSearcher(ms, oq))
            using (ManagementObjectCollection moc = mos.Get())
            {
                // With several processors the last one's value wins; null if the query returns
                // nothing.
                foreach (ManagementObject mo in moc)
                {
                    address = mo["AddressWidth"].ToString();
                    mo.Dispose();
                }
            }

            return address;
        }
    }


    /// <summary>
    /// Windows Api 调用
    /// </summary>
    public class Win32Api
    {
        /// <summary>
        /// Load Dynamic-Link Library
        /// </summary>
        /// <param name="lpLibFileName"></param>
        /// <returns></returns>
        [DllImport("kernel32")]
        public static extern IntPtr LoadLibrary(string lpLibFileName);

        /// <summary>
        /// Load a file as the dwFlags say, e.g. as a data file only
        /// </summary>
        [DllImport("kernel32", SetLastError = true)]
        public static extern IntPtr LoadLibraryEx(string lpLibFileName, IntPtr hFile, uint dwFlags);

        /// <summary>
        /// Free Loaded DLL
        /// </summary>
        /// <param name="hModule"></param>
        /// <returns></returns>
        [DllImportAttribute("kernel32.dll", SetLastError = true)]
        public static extern bool FreeLibrary(IntPtr hModule);

        /// <summary>
        /// 枚举资源类型
        /// </summary>
        /// <param name="hModule"></param>
        /// <param name="lpEnumFunc"></param>
        /// <param name="lParam"></param>
        /// <returns></returns>
        [DllImport("kernel32.dll")]
        public static extern bool EnumResourceTypes(IntPtr hModule, EnumResTypeProc lpEnumFunc, IntPtr lParam);

        /// <summary>
        /// 枚举资源名称
        /// </summary>
        /// <param name="hModule"></param>
        /// <param name="lpszType"></param>
        /// <param name="lpEnumFunc"></param>
        /// <param name="lParam"></param>
        /// <returns></returns>
        [DllImport("kernel32.dll")]
        public static extern bool EnumResourceNames(IntPtr hModule, IntPtr lpszType, EnumResNameProcDelegate lpEnumFunc, IntPtr lParam);

        /// <summary>
        /// 枚举资源语言
        /// </summary>
        /// <param name="hModule"></param>
        /// <param name="lpszType"></param>
        /// <param name="lpName"></param>
        /// <param name="lpEnumFunc"></param>
        /// <param name="lParam"></param>
        /// <returns></returns>
        [DllImport("kernel32.dll", SetLastError = true)]
        public static extern bool EnumResourceLanguages(IntPtr hModule, IntPtr lpszType, IntPtr lpName, EnumResLangDelegate lpEnumFunc, IntPtr lParam);

        /// <summary>
        /// Fills WinDir with at most count characters.
        /// </summary>
        [DllImport("kernel32")]
        public static extern void GetWindowsDirectory(System.Text.StringBuilder WinDir, int count);

        /// <summary>
        /// The callback signatures match the native enumeration callbacks; each returns true to
        /// keep enumerating and false to stop.
        /// </summary>
        public delegate bool EnumResTypeProc(IntPtr hModule, IntPtr strType, IntPtr param);
        public delegate bool EnumResNameProcDelegate(IntPtr hModule, IntPtr lpszType, IntPtr lpszName, IntPtr lParam);
        public delegate bool EnumResLangDelegate(IntPtr hModule, IntPtr lpszType, IntPtr lpszName, UInt16 wIDLanguage, IntPtr lParam);

    }

    public class FileTypeInfo
    {
        /// <summary>
        /// 获取可执行文件打开命令行
        /// </summary>
        /// <param name="Extension"></param>
        /// <returns></returns>
        public static string GetDefaultOpenCommand(string Extension)
        {
            // Follows HKCR\<ext> default value to <type>\shell, then the default verb (or "open")
            // to its command string; returns empty if any key is missing, since the null access
            // throws and is caught. The keys opened on the way are closed in every case.
            string RetCommand = string.Empty;
            RegistryKey FileType = null, ShellKey = null, FileCommand = null;
            try
            {                
                RegistryKey CR = Registry.ClassesRoot;
                FileType = CR.OpenSubKey(Extension, false);
                string TypeInfoReg = (string)FileType.GetValue(string.Empty);
                if (TypeInfoReg!=null && TypeInfoReg!=string.Empty)
                {
                    ShellKey = CR.OpenSubKey(TypeInfoReg + "\\shell", false);
                    string DefaultVerb = (string)ShellKey.GetValue(string.Empty);
                    if (DefaultVerb == null || DefaultVerb == string.Empty)
                    {
                        DefaultVerb = "open";
                    }
                    FileCommand = ShellKey.OpenSubKey(DefaultVerb + "\\command", false);
                    string CommandValue = (string)FileCommand.GetValue(string.Empty);
                    if (CommandValue != null && CommandValue != string.Empty)
                    {
                        RetCommand = CommandValue;
                    }
                }
                CR.Close();
            }
            catch
            {
            }
            finally
            {
                if (FileCommand != null) FileCommand.Close();
                if (ShellKey != null) ShellKey.Close();
                if (FileType != null) FileType.Close();
            }
            return RetCommand;
        }
    }
}
