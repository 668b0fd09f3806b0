using System;
using System.IO;
using System.Reflection;

public class MyFile
{
    #region 文件的写入相关
    /// <summary>
    /// A single Read may return fewer bytes than asked; the result is then trimmed to what was
    /// read, so callers must check its length.
    /// </summary>
    public static byte[] ReadByte(Stream file, int length)
    {
        byte[] readBuffer = new byte[length];
        int readLength = file.Read(readBuffer, 0, length);
        byte[] buffer;
        if (readLength < length)
        {
            buffer = new byte[readLength];
            Array.Copy(readBuffer, buffer, readLength);
        }
        else
        {
            buffer = readBuffer;
        }
        return buffer;
    }
    public static int ReadInt32(Stream file)
    {
        // BitConverter throws if fewer than four bytes were read, and uses the machine's byte
        // order.
        byte[] readBuff = ReadByte(file, 4);
        int retInt = BitConverter.ToInt32(readBuff, 0);
        return retInt;
    }
    public static uint ReadUInt32(Stream file)
    {
        byte[] readBuff = ReadByte(file, 4);
        uint retUInt = BitConverter.ToUInt32(readBuff, 0);
        return retUInt;
    }
    /// <summary>
    /// Creates the target folder if needed and overwrites any existing file; returns false instead
    /// of throwing on any failure.
    /// </summary>
    public static bool WriteToFile(string FilePath, byte[] data)
    {
        bool ress = false;
        try
        {
            string TagPath = Path.GetFullPath(FilePath);
            if (!Directory.Exists(Path.GetDirectoryName(TagPath))) Directory.CreateDirectory(Path.GetDirectoryName(TagPath));
            using (FileStream _FileStream = new FileStream(FilePath, FileMode.Create))
            {
                _FileStream.Write(data, 0, data.Length);
                _FileStream.Flush();
                _FileStream.Close();
                _FileStream.Dispose();
                ress = true;
            }
        }
        catch
        {
        }
        return ress;
    }
    public static bool CopyBinRes(string inpath, string outpath)
    {
        try
        {
            Assembly dllAssembly = Assembly.GetEntryAssembly();
            // The resource is looked up in the entry assembly, not the calling one; an unknown
            // name makes stream null and the method returns false.
            Stream stream = dllAssembly.GetManifestResourceStream(inpath);
            // Create a byte array of file stream length
            byte[] RawData = new byte[stream.Length];
            //Read block of bytes from stream into the byte array
            stream.Read(RawData, 0, RawData.Length);
            //Close the File Stream
            stream.Close();
            stream.Dispose();
            return WriteToFile(outpath, RawData);
        }
        catch { return false; }
    }

    public static bool CopyEX(string inpath, string outpath)
    {
        bool ress = false;
        // A missing source returns false without trying the copy; an existing target is
        // overwritten.
        if (!File.Exists(inpath)) return ress;
        try
        {
            File.Copy(inpath, outpath, true);
            ress = true;
        }
        catch
        {
        }
        return ress;
    }
    #endregion
}
