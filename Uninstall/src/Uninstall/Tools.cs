using System;
using System.Management;

namespace Uninstall
{
    public class Tools
    {
        /// <summary>
        /// Wraps Arguments in c only when it contains a space, e.g. ("a b", "\"") gives "\"a b\""
        /// while "ab" stays unchanged.
        /// </summary>
        public static string CheckComArguments(string Arguments, string c)
        {
            string result = string.Empty;
            if (Arguments.IndexOf(" ") > -1)
            {
                result = c + Arguments + c;
            }
            else
            {
                result = Arguments;
            }
            return result;
        }
        /// <summary>
        /// Queries WMI for processor address width; with several processors the last one wins, and
        /// with none the result is null.
        /// </summary>
        public static string GetSystemAddressWidth()
        {
            ConnectionOptions connection = new ConnectionOptions();
            ManagementScope scope = new ManagementScope("\\\\localhost", connection);
            ObjectQuery query = new ObjectQuery("select AddressWidth from Win32_Processor");
            string returnvalue = null;
            using (ManagementObjectSearcher searcher = new ManagementObjectSearcher(scope, query))
            using (ManagementObjectCollection managementObjList = searcher.Get())
            {
                foreach (ManagementObject managementObj in managementObjList)
                {
                    returnvalue = managementObj["AddressWidth"].ToString();
                    managementObj.Dispose();
                }
            }
            return returnvalue;
        }
    }
}
