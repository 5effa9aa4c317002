using System;
using C1.C1Zip;
using System.IO;

/// <summary>
/// 使用C1Zip进行压缩解压操作，并支持Steam类型的压缩和解压.
/// </summary>
public class C1Zip
{
    #region Compress

    /// <summary>
    /// 压缩指定文件.
    /// </summary>
    /// <param name="sourceFile">文件路径.</param>
    /// <param name="zipFile">ZIP路速文件.</param>
    public static void CompressFile(string sourceFile, string zipFile)
    {
        CompressFile(sourceFile, zipFile, "");
    }
    /// <summary>
    /// 压缩指定文件.
    /// </summary>
    /// <param name="sourceFile">文件路径.</param>
    /// <param name="zipFile">ZIP路速文件.</param>
    /// <param name="password">加密密码.</param>
    public static void CompressFile(string sourceFile, string zipFile, string password)
    {
        // The true argument asks for a new archive at zipFile rather than opening an existing one.
        C1ZipFile z = new C1ZipFile(zipFile, true);
        try
        {
            // The password is set before the entry is added so that it applies to that entry.
            z.Password = password;
            z.Entries.Add(sourceFile);
        }
        finally
        {
            z.Close();
        }
    }
    /// <summary>
    /// 压缩指定文件夹.
    /// </summary>
    /// <param name="path">文件夹路径.</param>
    /// <param name="zipFile">ZIP路速文件.</param>
    public static void CompressFolder(string path, string zipFile)
    {
        CompressFolder(path, zipFile, "");
    }
    /// <summary>
    /// 压缩指定文件夹.
    /// </summary>
    /// <param name="path">文件夹路径.</param>
    /// <param name="zipFile">ZIP路速文件.</param>
    /// <param name="password">加密密码.</param>
    public static void CompressFolder(string path, string zipFile, string password)
    {
        C1ZipFile z = new C1ZipFile(zipFile, true);
        try
        {
            z.Password = password;
            // "*.*" with true takes every file, including those in subfolders.
            z.Entries.AddFolder(path, "*.*", true);
        }
        finally
        {
            z.Close();
        }
    }
    /// <summary>
    /// 以流的形式返回压缩后的单个文件的流.
    /// </summary>
    /// <param name="data">数据流内容.</param>
    /// <returns>返回压缩后的数据流.</returns>
    public static byte[] CompressStream(byte[] data)
    {
        MemoryStream outstream = new MemoryStream();
        C1ZStreamWriter zstream = new C1ZStreamWriter(outstream);
        BinaryWriter writer = new BinaryWriter(zstream);
        int length = data.Length;

        // The 4-byte length prefix goes in first so ExtractStream knows how many bytes to read
        // back. A 3-byte input becomes 7 bytes (length plus data) before compression.
        writer.Write(length);
        for (int i = 0; i < length; i++)
        {
            writer.Write(data[i]);
        }
        writer.Flush();

        return outstream.GetBuffer();
    }
    /// <summary>
    /// 以流的形式返回压缩后的单个文件的流.
    /// </summary>
    /// <param name="data">数据流内容.</param>
    /// <param name="password">加密密码.</param>
    /// <returns>返回压缩后的数据流.</returns>
    public static byte[] CompressStream(byte[] data, string password)
    {
        // This overload makes a real zip archive through temp files, not the length-prefixed
        // stream of CompressStream(byte[]). Its output is read back only by ExtractStream(byte[],
        // string).
        string sourceFile = Path.GetTempFileName();
        string zipFile = Path.GetTempFileName();

        byte[] zipByte;
        try
        {
            File.WriteAllBytes(sourceFile, data);
            CompressFile(sourceFile, zipFile, password);
            zipByte = File.ReadAllBytes(zipFile);
        }
        finally
        {
            // Delete errors are swallowed so cleanup cannot replace the result or an exception
            // already thrown.
            try
            {
                File.Delete(sourceFile);
                File.Delete(zipFile);
            }
            catch { }
        }

        return zipByte;
    }
    #endregion

    #region Extract
    /// <summary>
    /// 解压文件，将文件解压至文件夹.
    /// </summary>
    /// <param name="zipFile">ZIP路速文件.</param>
    /// <param name="path">文件夹路径.</param>
    public static void ExtractFile(string zipFile, string path)
    {
        ExtractFile(zipFile, path, "");
    }
    /// <summary>
    /// 解压文件，将文件解压至文件夹.
    /// </summary>
    /// <param name="zipFile">ZIP路速文件.</param>
    /// <param name="path">文件夹路径.</param>
    /// <param name="password">加密密码.</param>
    public static void ExtractFile(string zipFile, string path, string password)
    {
        C1.C1Zip.C1ZipFile z = new C1.C1Zip.C1ZipFile();
        // Open runs before the try, so if it throws, Close is not called.
        z.Open(zipFile);
        try
        {
            z.Password = password;
            z.Entries.ExtractFolder(path);
        }
        finally
        {
            z.Close();
        }
    }
    /// <summary>
    /// 以流的形式返回解压后的文件数据流.
    /// </summary>
    /// <param name="compress">压缩后的数据流.</param>
    /// <returns>返回解压后的数据流.</returns>
    public static byte[] ExtractStream(byte[] compress)
    {
        MemoryStream instream = new MemoryStream(compress);
        C1ZStreamReader zstream = new C1ZStreamReader(instream);
        BinaryReader reader = new BinaryReader(zstream);
        // This reads only the layout written by CompressStream(byte[]): an Int32 length, then that
        // many bytes.
        int length = reader.ReadInt32();
        
        // Initalizes The Buffer Of The Data To Read.
        byte[] buffer = new byte[length];

        for (int i = 0; i < length; i++)
        {
            buffer[i] = reader.ReadByte();
        }

        return buffer;
    }
    /// <summary>
    /// 以流的形式返回解压后的文件数据流.
    /// </summary>
    /// <param name="compress">压缩后的数据流.</param>
    /// <param name="password">加密密码.</param>
    /// <returns>返回解压后的数据流.</returns>
    public static byte[] ExtractStream(byte[] compress, string password)
    {
        string zipFile = Path.GetTempFileName();
        // A random folder name under the temp path. Any leftover folder with the same name is
        // removed before extracting.
        string path = Path.GetTempPath() + Path.GetRandomFileName();
        byte[] sourceByte;
        try
        {
            File.WriteAllBytes(zipFile, compress);

            if (Directory.Exists(path))
            {
                Directory.Delete(path, true);
            }
            Directory.CreateDirectory(path);

            ExtractFile(zipFile, path, password);

            //Get File
            string[] files = Directory.GetFiles(path);
            // Directory.GetFiles lists only top-level files. Only the first is returned, and null
            // means the archive produced none there.
            if (files.Length > 0)
            {
                sourceByte = File.ReadAllBytes(files[0]);
            }
            else
            {
                sourceByte = null;
            }
        }
        finally
        {
            try
            {
                File.Delete(zipFile);
                Directory.Delete(path, true);
            }
            catch { }
        }
        return sourceByte;
    }
    /// <summary>
    /// 解压字节流，直接解压至文件夹.
    /// </summary>
    /// <param name="compress">压缩后的数据流.</param>
    /// <param name="path">解压的路径.</param>
    public static void ExtractBytes(byte[] compress, string path)
    {
        ExtractBytes(compress, path, "");
    }
    /// <summary>
    /// 解压字节流，直接解压至文件夹.
    /// </summary>
    /// <param name="compress">压缩后的数据流.</param>
    /// <param name="path">解压的路径.</param>
    public static void ExtractBytes(byte[] compress, string path, string password)
    {
        string zipFile = Path.GetTempFileName();
        try
        {
            File.WriteAllBytes(zipFile, compress);
            ExtractFile(zipFile, path, password);
        }
        finally
        {
            try { File.Delete(zipFile); }
            catch { }
        }
    }
    #endregion

    /// <summary>
    /// 判断是否加密.
    /// </summary>
    /// <param name="zipFile"></param>
    /// <returns></returns>
    public static bool IsEncrypted(string zipFile)
    {
        // Open zip file
        C1ZipFile zip = new C1ZipFile(zipFile);
        try
        {
            // Get count
            if (zip.Entries.Count == 0) return false;

            // Check password
            // If this flag is set and there is no password specified and no
            // password handler is assigned to the PasswordNeeded event, then 
            // an exception will be thrown when trying to access the entry.
            if ((zip.Entries[0].IsEncrypted))
            {
                return true;
            }

            return false;
        }
        finally
        {
            zip.Close();
        }
    }
}
