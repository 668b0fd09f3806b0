using System;
using System.IO;
using System.Reflection;

public class MyFile
{
    /// <summary>
    /// 从文件中读取指定长度的字节
    /// </summary>
    /// <param name="file">要读取的文件</param>
    /// <param name="length">要读取的长度</param>
    /// <returns>读取到的字节</returns>
    public static byte[] ReadByte(Stream file, int length)
    {
        byte[] fileBytes = new byte[length];
        // A single Read may return fewer bytes, e.g. at the end of the stream; the result is then
        // trimmed to the bytes actually read.
        int readLength = file.Read(fileBytes, 0, length);

        byte[] returnBytes;
        if (readLength < length)
        {
            returnBytes = new byte[readLength];
            Array.Copy(fileBytes, returnBytes, readLength);
        }
        else
        {
            returnBytes = fileBytes;
        }

        return returnBytes;
    }


    /// <summary>
    /// 从文件中读取一个Int
    /// </summary>
    /// <param name="file">要读取的文件</param>
    /// <returns>读取到的整数</returns>
    public static int ReadInt32(Stream file)
    {
        //读取的是LE格式的数据
        byte[] bytes = ReadByte(file, 4);
        // Throws if fewer than 4 bytes remain, since the trimmed array is too short; bytes are
        // read in machine byte order, little-endian on x86.
        int retInt = BitConverter.ToInt32(bytes, 0);

        return retInt;
    }

    /// <summary>
    /// 从文件中读取一个UInt
    /// </summary>
    /// <param name="file">要读取的文件</param>
    /// <returns>读取到的无符号整数</returns>
    public static uint ReadUInt32(Stream file)
    {
        // Throws on fewer than 4 bytes, as ReadInt32 does.
        byte[] bytes = ReadByte(file, 4);
        uint retUInt = BitConverter.ToUInt32(bytes, 0);

        return retUInt;
    }

    /// <summary>
    /// 将二进制数据写入文件
    /// </summary>
    /// <param name="FilePath">目标文件</param>
    /// <param name="data">数据源</param>
    /// <returns>是否成功</returns>
    public static bool WriteToFile(string FilePath, byte[] data)
    {
        bool r = false;
        try
        {
            // Creates any missing parent folders first; the file is then overwritten.
            string s = Path.GetFullPath(FilePath);
            if (!Directory.Exists(Path.GetDirectoryName(s)))
            {
                Directory.CreateDirectory(Path.GetDirectoryName(s));
            }
            using (FileStream F = new FileStream(FilePath, FileMode.Create))
            {
                F.Write(data, 0, data.Length);
                F.Flush();
                F.Close();
                F.Dispose();

                r = true;
            }

        }
        catch
        {
        }
        return r;

    }

    /// <summary>
    /// 拷贝程序资源
    /// </summary>
    /// <param name="inpath">资源路径</param>
    /// <param name="outpath">目标文件</param>
    /// <returns>是否成功</returns>
    public static bool CopyBinRes(string inpath, string outpath)
    {
        try
        {
            Assembly A = Assembly.GetEntryAssembly();
            // The name is the full manifest resource name of the entry assembly; a missing
            // resource gives null, the next line throws, and the catch returns false.
            Stream stm = A.GetManifestResourceStream(inpath);

            byte[] RawData = new byte[stm.Length];

            // Assumes a single Read fills the whole buffer.
            stm.Read(RawData, 0, RawData.Length);
            stm.Close();
            stm.Dispose();
            return MyFile.WriteToFile(outpath, RawData);
        }
        catch
        {            
            return false;
        }
    }

    /// <summary>
    /// 拷贝文件
    /// </summary>
    /// <param name="inpath">源文件</param>
    /// <param name="outpath">目标文件</param>
    /// <returns></returns>
    public static bool CopyEX(string inpath, string outpath)
    {
        bool r = false;
        if (!File.Exists(inpath))
        {
            return r;
        }

        try
        {
            // Overwrites an existing target; false when the source is missing or the copy fails.
            File.Copy(inpath, outpath, true);
            r = true;
        }
        catch
        {
        }
        return r;
    }
}
