// Stand-in for the Windows Script Host COM object (IWshRuntimeLibrary), which is not there off
// Windows. Only what NtleaGUI calls is here: WshShell.CreateShortcut(path) reads the .lnk file
// itself (Shell Link format) and gives its TargetPath, Arguments and WorkingDirectory.
using System;
using System.IO;
using System.Text;

namespace IWshRuntimeLibrary
{
    public interface IWshShortcut
    {
        string TargetPath { get; }
        string Arguments { get; }
        string WorkingDirectory { get; }
    }

    public class WshShell
    {
        public IWshShortcut CreateShortcut(string PathLink)
        {
            return new ShellLink(File.ReadAllBytes(PathLink));
        }
    }

    class ShellLink : IWshShortcut
    {
        const int HasLinkTargetIDList = 0x01, HasLinkInfo = 0x02, HasName = 0x04, HasRelativePath = 0x08;
        const int HasWorkingDir = 0x10, HasArguments = 0x20, IsUnicode = 0x80;

        public string TargetPath { get; private set; }
        public string Arguments { get; private set; }
        public string WorkingDirectory { get; private set; }

        public ShellLink(byte[] data)
        {
            TargetPath = Arguments = WorkingDirectory = string.Empty;
            int flags = BitConverter.ToInt32(data, 0x14);
            // The header is followed by the optional ID list, link info and string data, in order.
            int pos = BitConverter.ToInt32(data, 0);
            if ((flags & HasLinkTargetIDList) != 0)
            {
                pos += 2 + BitConverter.ToUInt16(data, pos);
            }
            if ((flags & HasLinkInfo) != 0)
            {
                int infoSize = BitConverter.ToInt32(data, pos);
                int infoHeaderSize = BitConverter.ToInt32(data, pos + 4);
                // Bit 1 of the link info flags: a volume ID and a local base path are present.
                if ((BitConverter.ToInt32(data, pos + 8) & 1) != 0)
                {
                    if (infoHeaderSize >= 0x24)
                    {
                        TargetPath = ReadZeroUnicode(data, pos + BitConverter.ToInt32(data, pos + 28))
                            + ReadZeroUnicode(data, pos + BitConverter.ToInt32(data, pos + 32));
                    }
                    else
                    {
                        TargetPath = ReadZeroAnsi(data, pos + BitConverter.ToInt32(data, pos + 16))
                            + ReadZeroAnsi(data, pos + BitConverter.ToInt32(data, pos + 24));
                    }
                }
                pos += infoSize;
            }
            bool unicode = (flags & IsUnicode) != 0;
            foreach (int flag in new int[] { HasName, HasRelativePath, HasWorkingDir, HasArguments })
            {
                if ((flags & flag) == 0)
                {
                    continue;
                }
                int count = BitConverter.ToUInt16(data, pos);
                int length = unicode ? count * 2 : count;
                string text = (unicode ? Encoding.Unicode : Encoding.Default).GetString(data, pos + 2, length);
                pos += 2 + length;
                if (flag == HasWorkingDir)
                {
                    WorkingDirectory = text;
                }
                else if (flag == HasArguments)
                {
                    Arguments = text;
                }
            }
        }

        static string ReadZeroAnsi(byte[] data, int start)
        {
            int end = Array.IndexOf(data, (byte)0, start);
            return Encoding.Default.GetString(data, start, end - start);
        }

        static string ReadZeroUnicode(byte[] data, int start)
        {
            int end = start;
            while (data[end] != 0 || data[end + 1] != 0)
            {
                end += 2;
            }
            return Encoding.Unicode.GetString(data, start, end - start);
        }
    }
}
