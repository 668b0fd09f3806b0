using System;
using System.Runtime.InteropServices;
using System.Text;

namespace Uninstall
{
    /// <summary>
    /// Resource enumeration imports; only GetWindowsDirectory is used in this program.
    /// </summary>
    public class Win32Api
    {
        [DllImport("kernel32")]
        public static extern IntPtr LoadLibrary(string lpLibFileName);

        [DllImport("kernel32.dll", SetLastError = true)]
        public static extern bool FreeLibrary(IntPtr hModule);

        [DllImport("kernel32.dll")]
        public static extern bool EnumResourceTypes(IntPtr hModule, EnumResTypeProc lpEnumFunc, IntPtr lParam);

        [DllImport("kernel32.dll")]
        public static extern bool EnumResourceNames(IntPtr hModule, IntPtr lpszType, EnumResNameProcDelegate lpEnumFunc, IntPtr lParam);

        [DllImport("kernel32.dll", SetLastError = true)]
        public static extern bool EnumResourceLanguages(IntPtr hModule, IntPtr lpszType, IntPtr lpName, EnumResLangDelegate lpEnumFunc, IntPtr lParam);

        public delegate bool EnumResLangDelegate(IntPtr hModule, IntPtr lpszType, IntPtr lpszName, UInt16 wIDLanguage, IntPtr lParam);

        public delegate bool EnumResNameProcDelegate(IntPtr hModule, IntPtr lpszType, IntPtr lpszName, IntPtr lParam);

        public delegate bool EnumResTypeProc(IntPtr hModule, IntPtr strType, IntPtr param);

        /// <summary>
        /// Fills WinDir with at most count characters; the return value giving the needed length is
        /// not read here, so a longer path comes back truncated.
        /// </summary>
        [DllImport("kernel32")]
        public extern static void GetWindowsDirectory(StringBuilder WinDir, int count);
    }
}
