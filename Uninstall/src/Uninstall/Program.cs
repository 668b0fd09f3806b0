using System;
using System.Windows.Forms;

namespace Uninstall
{
    static class Program
    {
        #region 全局变量
        /// <summary>
        /// Patch database identifiers passed to sdbinst with -g; each names one installed patch set
        /// to remove.
        /// </summary>
        public static string ModeOneGUID = "{fa5bb77b-9484-4e75-1da1-40108fd2cfb9}";
        public static string NtleaUacFixGUID = "{e7e8d8be-d142-4593-88b4-01effbc6328f}";
        public static string NtleaUacFix64GUID = "{86892f8c-5a44-4dba-ba19-128ece34a051}";
        #endregion
        #region 全局变量 语言设置
        /// <summary>
        /// Built-in English text, kept when no language file is found or loading fails.
        /// </summary>
        public static string Lang_Info_UninstallNeedReloadDesktop = "Uninstalling this program will restart your desktop and close all open browser windows. Do you wish to continue?";
        #endregion

        #region 主函数入口
        /// <summary>
        /// 应用程序的主入口点。
        /// </summary>
        [STAThread]
        static void Main()
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            LoadLangSetting();
            NtleaGuiUninstall uninstaller = new NtleaGuiUninstall();
            uninstaller.NowUninstall();
        }
        #endregion

        #region 加载语言设置文件
        private static void LoadLangSetting()
        {
            try
            {
                // Culture names are lowercased so "zh-CN" maps to a file named "zh-cn.xml".
                String filename = System.Globalization.CultureInfo.CurrentUICulture.Name.ToLower();
                if (!System.IO.File.Exists(AppDomain.CurrentDomain.BaseDirectory + "\\Language\\" + filename + ".xml"))
                {
                    // Falls back to English; if that file is missing too, the built-in text stays.
                    filename = "en-us";
                    if (!System.IO.File.Exists(AppDomain.CurrentDomain.BaseDirectory + "\\Language\\" + filename + ".xml"))
                        return;
                }
                System.Xml.XmlDocument doc = new System.Xml.XmlDocument();
                doc.Load(AppDomain.CurrentDomain.BaseDirectory + "\\Language\\" + filename + ".xml");
                System.Xml.XmlNode root = doc.SelectSingleNode("LanguageInfo");
                // Only the first Language element is read; the break at the end of the loop stops
                // after it.
                System.Xml.XmlNodeList nodeList = root.SelectNodes("Language");
                foreach (System.Xml.XmlNode node in nodeList)
                {
                    foreach (System.Xml.XmlNode childNode in node.ChildNodes)
                    {
                        switch (childNode.Name)
                        {
                            // Unknown child elements are ignored, so extra keys in a language file
                            // do no harm.
                            case "Lang_Info_UninstallNeedReloadDesktop":
                                Lang_Info_UninstallNeedReloadDesktop = childNode.InnerText;
                                break;
                            default:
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
        #endregion
    }
}
