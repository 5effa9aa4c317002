/*
 * Backs up and restores the application directory as a zip package. Backup copies
 * DirectoryHelper.IBVPath into a GUID-named staging folder beside the backup output, leaving out
 * the IbvManagement, xslt and fop folders and the server program files, then has ZipFileHelper
 * stamp and compress it with the SystemExchange marker. Restore extracts a package into a staging
 * folder and rejects it if the marker or version check fails; otherwise it removes existing user
 * data and copies the extracted tree over the application directory. In both directions the
 * staging folder is deleted in a finally block, so it disappears whether the operation succeeds or
 * throws.
 */
using System;
using System.Collections.Generic;
using IBVService;
using System.IO;


/// <summary>
/// 用于系统备份还原
/// </summary>
public class SystemBackupHelper
{
    private static SystemBackupHelper m_Instance;
    /// <summary>
    /// Created on first access and then shared by every caller; the class keeps no other state.
    /// </summary>
    public static SystemBackupHelper Instance
    {
        get
        {
            if (m_Instance == null)
            {
                m_Instance = new SystemBackupHelper();
            }
            return m_Instance;
        }
    }
    /// <summary>
    /// 系统备份
    /// </summary>
    /// <returns></returns>
    public string SystemBackup()
    {
        string destPath = DirectoryHelper.GetSystemBackupPath();
        // A new GUID name gives each run its own staging folder, so files from another run cannot
        // end up in this package.
        string tempPath = Guid.NewGuid().ToString();
        string systemtempPath = Path.Combine(destPath, tempPath);
        // The 14-digit timestamp is formatted with the invariant culture, so the name layout does
        // not depend on the server's culture settings.
        string fileName = "系统备份-" + DateTime.Now.ToString("yyyyMMddHHmmss",System.Globalization.CultureInfo.InvariantCulture) + ".zip";
        string filePathName = Path.Combine(destPath, fileName);
        try
        {
            DirectoryInfo temp_dir = Directory.CreateDirectory(systemtempPath);
            temp_dir.Attributes = FileAttributes.Normal;
            CopyDirectory(DirectoryHelper.IBVPath, systemtempPath, true);
            // CompressDirectory first writes the identification file into the staging folder, and
            // DecompressDirectory checks that file on restore.
            if (!ZipFileHelper.CompressDirectory(systemtempPath, filePathName, DataExchangeKind.SystemExchange))
            {
                throw new Exception("数据包压缩失败！");
            }
            InterChangeLogger.Instance.WriteLog("系统备份");
            return fileName;
        }
        catch (Exception ex)
        {
            throw ex;
        }
        finally
        {
            Microsoft.VisualBasic.FileIO.FileSystem.DeleteDirectory(systemtempPath, Microsoft.VisualBasic.FileIO.DeleteDirectoryOption.DeleteAllContents);
        }
    }

    /// <summary>
    /// 删除目录
    /// </summary>
    /// <param name="di"></param>
    public void deleteDirectory(DirectoryInfo di)
    {
        // Attributes are reset to Normal before each delete because FileInfo.Delete fails on
        // read-only files. Files go first and subfolders are emptied recursively, so the final
        // di.Delete finds the folder empty.
        FileInfo[] files = di.GetFiles();
        foreach (FileInfo file in files)
        {
            file.Attributes = FileAttributes.Normal;
            file.Delete();
        }
        DirectoryInfo[] dirs = di.GetDirectories();
        foreach (DirectoryInfo dir in dirs)
        {
            dir.Attributes = FileAttributes.Normal;
            deleteDirectory(dir);
        }
        di.Delete();
    }

    /// <summary>
    /// 拷贝目录
    /// </summary>
    /// <param name="sourceDirectoryName"></param>
    /// <param name="destinationDirectoryName"></param>
    /// <param name="overwrite"></param>
    public void CopyDirectory(string sourceDirectoryName, string destinationDirectoryName, bool overwrite)
    {
        DirectoryInfo sourceDirectory = new DirectoryInfo(sourceDirectoryName);

        // Folders named IbvManagement, xslt or fop are skipped at every depth, not only at the
        // top; names are compared exactly and case-sensitively.
        DirectoryInfo[] directories = sourceDirectory.GetDirectories();

        foreach (DirectoryInfo directory in directories)
        {
            if (directory.Name == "IbvManagement" || directory.Name == "xslt" || directory.Name == "fop")
                continue;
            DirectoryInfo subDirectory = new DirectoryInfo(Path.Combine(destinationDirectoryName, directory.Name));
            if (!subDirectory.Exists)
            {
                subDirectory.Create();
            }
            // Recursive calls always pass true, so the overwrite argument only governs files in
            // the top-level folder.
            CopyDirectory(directory.FullName, subDirectory.FullName, true);
        }

        FileInfo[] files = sourceDirectory.GetFiles();
        foreach (FileInfo file in files)
        {
            // These server program files are skipped wherever they appear, so neither backup nor
            // restore copies them.
            if (file.Name == "IBV.exe"
               || file.Name == "CassiniWebServer.ico"
               || file.Name == "MiniServer.dll"
               || file.Name == "Cassini.dll"
               || file.Name == "xsltConfig.xml"
               )
                continue;
            FileInfo destFile = new FileInfo(Path.Combine(destinationDirectoryName, file.Name));
            if (destFile.Exists)
            {
                // Clearing attributes on an existing target lets CopyTo replace a read-only file.
                destFile.Attributes = FileAttributes.Normal;
            }
            file.CopyTo(destFile.FullName, overwrite);
        }
    }

    /// <summary>
    /// 系统还原
    /// </summary>
    /// <param name="fileName"></param>
    public void SystemRestore(string fileName)
    {
        string destPath = DirectoryHelper.GetSystemRestorePath();
        // Path.GetFileName drops any directory part of the requested name, so only a package
        // inside the restore folder can be opened.
        string sourceFilePathName = Path.Combine(destPath, Path.GetFileName(fileName));
        string tempPath = Guid.NewGuid().ToString();
        string restoretempPath = Path.Combine(destPath, tempPath);
        try
        {
            DirectoryInfo temp_dir = Directory.CreateDirectory(restoretempPath);
            // A false result covers both a missing or mismatched SystemType marker and any entry
            // that would extract outside the staging folder.
            if (ZipFileHelper.DecompressDirectory(sourceFilePathName, restoretempPath, DataExchangeKind.SystemExchange))
            {
                if (!DataIdentInfo.IsDirectoryValidVersion(restoretempPath))
                {
                    throw new Exception("导入的数据版本必须小于或等于当前系统的版本");
                }
                temp_dir.Attributes = FileAttributes.Normal;
                // User data is removed before copying, so folders absent from the backup do not
                // survive the restore.
                DeleteUserData(DirectoryHelper.IBVPath);
                CopyDirectory(restoretempPath, DirectoryHelper.IBVPath, true);
                InterChangeLogger.Instance.WriteLog("系统还原");
            }
            else
            {
                throw new Exception("请确保导入的包格式正确！");
            }
        }
        catch (Exception ex)
        {
            throw ex;
        }
        finally
        {
            Microsoft.VisualBasic.FileIO.FileSystem.DeleteDirectory(restoretempPath, Microsoft.VisualBasic.FileIO.DeleteDirectoryOption.DeleteAllContents);
        }
    }

    /// <summary>
    /// 删除用户数据
    /// </summary>
    /// <param name="path"></param>
    private void DeleteUserData(string path)
    {
        // Deletes App_Data/data.dat and every subfolder of App_Data, Comment and IsoView_rl. Files
        // lying directly in those three folders are kept, and a missing folder is skipped.
        DirectoryInfo di = new DirectoryInfo(path);
        string dataPath = Path.Combine(di.FullName, "App_Data//data.dat");
        FileInfo dataFile = new FileInfo(dataPath);
        if (dataFile.Exists)
        {
            dataFile.Attributes = FileAttributes.Normal;
            dataFile.Delete();
        }
        string commentdata = Path.Combine(di.FullName, "App_Data");
        DirectoryInfo commentDir = new DirectoryInfo(commentdata);
        if (commentDir.Exists)
        {
            DirectoryInfo[] filedirs = commentDir.GetDirectories();
            foreach (DirectoryInfo filedir in filedirs)
            {
                deleteDirectory(filedir);
            }
        }
        commentdata = Path.Combine(di.FullName, "Comment");
        commentDir = new DirectoryInfo(commentdata);
        if (commentDir.Exists)
        {
            DirectoryInfo[] filedirs = commentDir.GetDirectories();
            foreach (DirectoryInfo filedir in filedirs)
            {
                deleteDirectory(filedir);
            }
        }

        commentdata = Path.Combine(di.FullName, "IsoView_rl");
        commentDir = new DirectoryInfo(commentdata);
        if (commentDir.Exists)
        {
            DirectoryInfo[] filedirs = commentDir.GetDirectories();
            foreach (DirectoryInfo filedir in filedirs)
            {
                deleteDirectory(filedir);
            }
        }
    }

}
