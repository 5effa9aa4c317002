/*
 * Packs and unpacks data-exchange zip files with the C1Zip library and tags each package with the
 * kind of exchange it holds. Before compressing, an identification file carrying one of four
 * marker strings is written into the source folder so it travels inside the zip. Unpacking first
 * reads that file from the archive and accepts the package only if its IdentName matches the
 * marker for the requested kind. It then checks that every entry would land inside the target
 * folder before extracting everything. Both operations report failure by returning false.
 */
using System;
using C1.C1Zip;
using System.Xml;
using IBVService;
using System.IO;

/// <summary>
/// 数据交换包的压缩与解压
/// </summary>
public class ZipFileHelper
{
    /// <summary>
    /// Marker values written to and read from the IdentName node; each DataExchangeKind value has
    /// exactly one.
    /// </summary>
    private const string Comment = "CommentType";
    private const string Remark = "RemarkType";
    private const string Upgrade = "UpgradeType";
    private const string System = "SystemType";

    /// <summary>
    /// 压缩一个文件夹中所有的内容
    /// </summary>
    /// <param name="srcDirectory">源目录</param>
    /// <param name="targetZipFile">目标包</param>
    public static bool CompressDirectory(string srcDirectory, string targetZipFile,DataExchangeKind exchangeKind)
    {
        // Null or empty paths return false before the identification file is written.
        if (string.IsNullOrEmpty(srcDirectory) || string.IsNullOrEmpty(targetZipFile))
        {
            return false;
        }
        // Called outside the try, so a failure while building or saving the identification data
        // propagates as an exception instead of returning false.
        GenerateChangeTypeFile(srcDirectory, exchangeKind);


        try
        {
            C1Zip.CompressFolder(srcDirectory, targetZipFile);
        }
        catch (Exception)
        {
            return false;
        }
        return true;
    }

    /// <summary>
    ///解压一个zip文件
    /// </summary>
    /// <param name="srcZipFile">源zip包</param>
    /// <param name="destDirectory">目标目录</param>
    
    public static bool DecompressDirectory(string srcZipFile, string destDirectory,DataExchangeKind kindType)
    {
        if (string.IsNullOrEmpty(srcZipFile) || string.IsNullOrEmpty(destDirectory))
        {
            return false;
        }
        // Closed in the finally block below on every path, including the early false returns.
        C1ZipFile file = new C1ZipFile(srcZipFile);
        try
        {
            bool isValidate = false;
            foreach (C1ZipEntry entry in file.Entries)
            {
                if (entry.FileName == DataIdentInfo.IDENTINFONAME)
                {
                    file.Entries.Extract(entry.FileName, Path.Combine(destDirectory, entry.FileName));
                    XmlDocument doc = new XmlDocument();
                    // With no resolver set, loading the identification XML resolves no external
                    // resources.
                    doc.XmlResolver = null;
                    doc.Load(Path.Combine(destDirectory, entry.FileName));
                    // Takes the first IdentName element anywhere in the document; a missing node
                    // or empty text leaves the package unaccepted.
                    XmlNode node = doc.SelectSingleNode(".//IdentName");
                    if (node != null)
                    {
                        if(!string.IsNullOrEmpty(node.InnerText))
                        {
                            if (kindType == DataExchangeKind.CommentExchange)
                            {
                                if (node.InnerText == ZipFileHelper.Comment)
                                {
                                    isValidate = true;
                                    break;
                                }
                            }
                            else if (kindType == DataExchangeKind.RemarkExchange)
                            {
                                if (node.InnerText == ZipFileHelper.Remark)
                                {
                                    isValidate = true;
                                    break;
                                }
                            }
                            else if (kindType == DataExchangeKind.UpgradeExchange)
                            {
                                if (node.InnerText == ZipFileHelper.Upgrade)
                                {
                                    isValidate = true;
                                    break;
                                }
                            }
                            else if (kindType == DataExchangeKind.SystemExchange)
                            {
                                if (node.InnerText == ZipFileHelper.System)
                                {
                                    isValidate = true;
                                    break;
                                }
                            }
                        }
                    }
                }
            }
            // A package without the identification entry, or whose marker belongs to another kind,
            // is rejected here.
            if (!isValidate)
                return false;
            try
            {
                foreach (C1ZipEntry entry in file.Entries)
                {
                    // All entries are checked before the full extraction, so a single entry
                    // pointing outside the target rejects the whole package.
                    if (!IsEntryInsideDirectory(destDirectory, entry.FileName))
                    {
                        return false;
                    }
                }
                C1Zip.ExtractFile(srcZipFile, destDirectory);
            }
            catch (Exception)
            {
                return false;
            }
            return true;
        }
        finally
        {
            file.Close();
        }


    }
    /// <summary>
    /// 判断压缩包中的条目解压后是否位于目标目录之内
    /// </summary>
    /// <param name="destDirectory">目标目录</param>
    /// <param name="entryName">条目名称</param>
    private static bool IsEntryInsideDirectory(string destDirectory, string entryName)
    {
        // An empty entry name resolves to the target folder itself and is accepted.
        if (string.IsNullOrEmpty(entryName))
        {
            return true;
        }
        // The trailing separator stops a sibling folder from passing the case-insensitive prefix
        // test. With target C:\t, the path C:\tx\a does not start with C:\t\, and an entry ..\a
        // resolves to C:\a and is rejected as well.
        string basePath = Path.GetFullPath(destDirectory);
        string separator = Path.DirectorySeparatorChar.ToString();
        if (!basePath.EndsWith(separator))
        {
            basePath += separator;
        }
        string fullPath = Path.GetFullPath(Path.Combine(basePath, entryName));
        return fullPath.StartsWith(basePath, StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>
    /// 得到文件标识
    /// </summary>
    /// <param name="srcDirectory"></param>
    /// <param name="exchangeKind"></param>
    private static void GenerateChangeTypeFile(string srcDirectory, DataExchangeKind exchangeKind)
    {
        DBHelper dbhelper = IBVDBHelper.GetIBVDBHelper();
        // Chooses the marker for the requested kind and saves identification info, built through
        // the database helper, into the folder. A kind outside the four values writes no file.
        if (exchangeKind.Equals(DataExchangeKind.CommentExchange))
        {
            DataIdentInfo ident = DataIdentInfo.GetIdentInfoByDBHelper(dbhelper, ZipFileHelper.Comment);
            ident.Save(srcDirectory);
        }
        else if (exchangeKind.Equals(DataExchangeKind.RemarkExchange))
        {
            DataIdentInfo ident = DataIdentInfo.GetIdentInfoByDBHelper(dbhelper, ZipFileHelper.Remark);
            ident.Save(srcDirectory);
        }
        else if (exchangeKind.Equals(DataExchangeKind.UpgradeExchange))
        {
            DataIdentInfo ident = DataIdentInfo.GetIdentInfoByDBHelper(dbhelper, ZipFileHelper.Upgrade);
            ident.Save(srcDirectory);
        }
        else if (exchangeKind.Equals(DataExchangeKind.SystemExchange))
        {
            DataIdentInfo ident = DataIdentInfo.GetIdentInfoByDBHelper(dbhelper, ZipFileHelper.System);
            ident.Save(srcDirectory);
        }
    }
}
