/*
 * Exports and imports system update packages built from the application directory. Export copies
 * the application tree into a GUID staging folder while leaving out comment data, App_Data
 * subfolders and the installed server files. It renames App_Data/data.dat so the copy cannot clash
 * with the live database, and zips the result with the SystemExchange marker. Import extracts and
 * checks such a package, copies it over the application directory without deleting user data, then
 * rewrites the live DMCDirectory table from the packaged database before deleting that copy. The
 * remaining methods list and delete the zip files in the import and export folders.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.IO;


/// <summary>
/// 用于系统更新数据的导入和导出
/// </summary>
public class SystemUpdateHelper
{
    private static SystemUpdateHelper m_Instance;
    /// <summary>
    /// Created on first access and shared afterwards; the class holds no other state.
    /// </summary>
    public static SystemUpdateHelper Instance
    {
        get
        {
            if (m_Instance == null)
            {
                m_Instance = new SystemUpdateHelper();
            }
            return m_Instance;
        }
    }

    #region 系统更新数据操作
    /// <summary>
    /// 导出系统更新数据包
    /// </summary>
    /// <returns></returns>
    public string UpdateDataExport()
    {
        string destPath = DirectoryHelper.GetUpdateDataExportPath();
        string tempPath = Guid.NewGuid().ToString();
        string updatetempPath = Path.Combine(destPath, tempPath);
        // The name is built from the current time down to the second and is returned without its
        // folder, which is the form GetExportFile and DeleteExportFile work with.
        string fileName = "系统升级-" + DateTime.Now.ToString("yyyyMMddHHmmss") + ".zip";
        string filePathName = Path.Combine(destPath, fileName);
        try
        {
            DirectoryInfo temp_dir = Directory.CreateDirectory(updatetempPath);
            temp_dir.Attributes = FileAttributes.Normal;
            // CopyUpdateDataDirectory is used here, not CopyDirectory, so user comment data stays
            // out of the update package.
            CopyUpdateDataDirectory(DirectoryHelper.IBVPath, updatetempPath, true);
            if (!ZipFileHelper.CompressDirectory(updatetempPath, filePathName, DataExchangeKind.SystemExchange))
            {
                throw new Exception("数据包压缩失败！");
            }
            InterChangeLogger.Instance.WriteLog("导出升级包");
            return fileName;
        }
        catch (Exception ex)
        {
            throw ex;
        }
        finally
        {
            // Runs after success and after failure alike, removing the staging copy; the zip in
            // the export folder is kept.
            Microsoft.VisualBasic.FileIO.FileSystem.DeleteDirectory(updatetempPath, Microsoft.VisualBasic.FileIO.DeleteDirectoryOption.DeleteAllContents);
        }
    }

    /// <summary>
    /// 删除用户数据包
    /// </summary>
    /// <param name="di"></param>
    private void DeleteUserData(DirectoryInfo di)
    {
        string dataPath = Path.Combine(di.FullName, Path.Combine("App_Data", "data.dat"));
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

    /// <summary>
    /// 删除目录
    /// </summary>
    /// <param name="di"></param>
    public void deleteDirectory(DirectoryInfo di)
    {
        // Clears attributes on files so read-only ones can be deleted. Subfolders are emptied
        // recursively, so the closing di.Delete acts on an empty folder.
        FileInfo[] files = di.GetFiles();
        foreach (FileInfo file in files)
        {
            file.Attributes = FileAttributes.Normal;
            file.Delete();
        }
        DirectoryInfo[] dirs = di.GetDirectories();
        foreach (DirectoryInfo dir in dirs)
        {
            deleteDirectory(dir);
        }
        di.Delete();
    }

    /// <summary>
    /// 导入系统更新数据包
    /// </summary>
    /// <param name="fileName"></param>
    public void UpdateDataImport(string fileName)
    {
        string destPath = DirectoryHelper.GetUpdateDataImportPath();
        // Path.GetFileName strips any folder from the requested name, so the package is always
        // looked up in the update import folder.
        string sourceFilePathName = Path.Combine(destPath, Path.GetFileName(fileName));
        string tempPath = Guid.NewGuid().ToString();
        string updatetempPath = Path.Combine(destPath, tempPath);
        try
        {

            DirectoryInfo temp_dir = Directory.CreateDirectory(updatetempPath);
            if (ZipFileHelper.DecompressDirectory(sourceFilePathName, updatetempPath, DataExchangeKind.SystemExchange))
            {
                // Import stops here, before anything is copied, when the package's version check
                // fails.
                if (!DataIdentInfo.IsDirectoryValidVersion(updatetempPath))
                {
                    throw new Exception("导入的数据版本必须小于或等于当前系统的版本");
                }
                temp_dir.Attributes = FileAttributes.Normal;
                // Existing user data is not deleted first: files not in the package remain, and
                // packaged files replace those with the same name.
                CopyDirectory(updatetempPath, DirectoryHelper.IBVPath, true);
                // Must follow the copy, because UpdateDataBase reads the SystemExchange-data.dat
                // file that the copy has just placed under the application directory.
                UpdateDataBase();
                InterChangeLogger.Instance.WriteLog("系统升级");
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
            Microsoft.VisualBasic.FileIO.FileSystem.DeleteDirectory(updatetempPath, Microsoft.VisualBasic.FileIO.DeleteDirectoryOption.DeleteAllContents);
        }
    }

    /// <summary>
    /// 拷贝目录（不包括IbvManagement、xslt、fop目录及服务器程序文件）
    /// </summary>
    /// <param name="sourceDirectoryName">源目录</param>
    /// <param name="destinationDirectoryName">目标目录</param>
    /// <param name="overwrite">是否进行覆盖操作</param>
    public void CopyDirectory(string sourceDirectoryName, string destinationDirectoryName, bool overwrite)
    {
        DirectoryInfo sourceDirectory = new DirectoryInfo(sourceDirectoryName);

        DirectoryInfo[] directories = sourceDirectory.GetDirectories();

        foreach (DirectoryInfo directory in directories)
        {
            // Same exclusions as the backup copy: IbvManagement, xslt and fop folders at any
            // depth, plus the listed server files. Recursion always passes true for overwrite.
            if (directory.Name == "IbvManagement" || directory.Name == "xslt" || directory.Name == "fop")
                continue;
            DirectoryInfo subDirectory = new DirectoryInfo(Path.Combine(destinationDirectoryName, directory.Name));
            if (!subDirectory.Exists)
            {
                subDirectory.Create();
            }
            CopyDirectory(directory.FullName, subDirectory.FullName, true);
        }

        FileInfo[] files = sourceDirectory.GetFiles();
        foreach (FileInfo file in files)
        {
            string destFileName = Path.Combine(destinationDirectoryName, file.Name);
            if (file.Name == "IBV.exe"
               || file.Name == "CassiniWebServer.ico"
               || file.Name == "MiniServer.dll"
               || file.Name == "Cassini.dll"
               || file.Name == "xsltConfig.xml"
               )
                continue;
            FileInfo destFile = new FileInfo(destFileName);
            if (destFile.Exists)
            {
                // Resetting attributes lets CopyTo replace an existing read-only target.
                destFile.Attributes = FileAttributes.Normal;
            }
            file.CopyTo(destFile.FullName, overwrite);
        }
    }

    /// <summary>
    /// 拷贝更新目录
    /// </summary>
    /// <param name="sourceDirectoryName"></param>
    /// <param name="destinationDirectoryName"></param>
    /// <param name="overwrite"></param>
    public void CopyUpdateDataDirectory(string sourceDirectoryName, string destinationDirectoryName, bool overwrite)
    {
        DirectoryInfo sourceDirectory = new DirectoryInfo(sourceDirectoryName);

        DirectoryInfo[] directories = sourceDirectory.GetDirectories();

        foreach (DirectoryInfo directory in directories)
        {
            // The Parent check skips every folder directly inside a folder named App_Data, so from
            // App_Data only its own top-level files are exported. Comment and IsoView_rl are
            // skipped at any depth.
            if (directory.Name == "IbvManagement" || directory.Name == "xslt" || directory.Name == "fop" || directory.Name == "Comment" || directory.Name == "IsoView_rl" || directory.Parent.Name == "App_Data")
                continue;
            DirectoryInfo subDirectory = new DirectoryInfo(Path.Combine(destinationDirectoryName, directory.Name));
            if (!subDirectory.Exists)
            {
                subDirectory.Create();
            }
            CopyUpdateDataDirectory(directory.FullName, subDirectory.FullName, true);
        }

        FileInfo[] files = sourceDirectory.GetFiles();
        foreach (FileInfo file in files)
        {
            if (file.Name == "IBV.exe"
               || file.Name == "CassiniWebServer.ico"
               || file.Name == "MiniServer.dll"
               || file.Name == "Cassini.dll"
               || file.Name == "xsltConfig.xml"
               )
                continue;
            FileInfo destFile = null;
            // The packaged database gets a prefixed name so unpacking the update never overwrites
            // the live file. App_Data/data.dat is written as App_Data/SystemExchange-data.dat,
            // with the enum value contributing its name.
            if (file.Name == "data.dat")
            {
                destFile = new FileInfo(Path.Combine(destinationDirectoryName, DataExchangeKind.SystemExchange +"-"+ file.Name));
            }
            else
            {
                destFile = new FileInfo(Path.Combine(destinationDirectoryName, file.Name));
            }
            if (destFile.Exists)
            {
                destFile.Attributes = FileAttributes.Normal;
            }
            file.CopyTo(destFile.FullName, overwrite);
        }
    }

    /// <summary>
    /// 将储存dmc与数据目录之间映射关系升级
     /// </summary>
    private void UpdateDataBase()
    {
        // Reads the DMC-to-directory rows from the imported copy and disposes that helper before
        // opening the live database.
        IBVService.DBHelper dbhelper = IBVService.IBVDBHelper.GetIBVDBHelper(DataExchangeKind.SystemExchange + "-data.dat");
        //导入更新时用于缓存数据的表
        DataTable table = null;
        try
        {
            string selectCmd = "select DMC,Directory from DMCDirectory";
            table = dbhelper.ExecuteDataTable(selectCmd);
        }
        finally
        {
            if (dbhelper != null)
                dbhelper.Dispose();
        }
        dbhelper = IBVService.IBVDBHelper.GetIBVDBHelper();
        try
        {
            // All live rows are removed before the imported ones are inserted, so afterwards the
            // table matches the package. An empty package table leaves it empty.
            dbhelper.ExecuteNonQuery("delete from DMCDirectory");
            List<string> lstCommand = new List<string>();
            string commandInsert = "insert into DMCDirectory(DMC,Directory) values ('{0}','{1}')";
            foreach (DataRow row in table.Rows)
            {
                // Single quotes are doubled to keep values inside the SQL string literals; a DMC
                // value a'b becomes 'a''b'.
                lstCommand.Add(string.Format(commandInsert, row["DMC"].ToString().Replace("'", "''"), row["Directory"].ToString().Replace("'", "''")));
            }
            // The batch call is skipped when there is nothing to insert.
            if (lstCommand.Count != 0)
                dbhelper.ExecuteNonQuery(lstCommand);
        }
        finally
        {
            if (dbhelper != null)
                dbhelper.Dispose();

        }
        //删除此时的缓存数据文件
        string dataDatPath = Path.Combine(DirectoryHelper.IBVPath, "App_Data//" + DataExchangeKind.SystemExchange + "-data.dat");
        // The imported database copy is removed once its rows have been transferred. If any
        // earlier step throws, this line is not reached and the file stays.
        Microsoft.VisualBasic.FileIO.FileSystem.DeleteFile(dataDatPath);
    }

    /// <summary>
    /// 删除导入的文件
    /// </summary>
    /// <param name="fileName"></param>
    public void DeleteImportFile(string fileName)
    {
        string destPath = DirectoryHelper.GetUpdateDataImportPath();
        string filePathName = Path.Combine(destPath, Path.GetFileName(fileName));
        FileInfo file = new FileInfo(filePathName);
        // Clearing attributes first lets a read-only package be deleted. The name is reduced to a
        // bare file name, so only files in the update import folder are affected.
        file.Attributes = FileAttributes.Normal;
        Microsoft.VisualBasic.FileIO.FileSystem.DeleteFile(filePathName);
    }

    /// <summary>
    /// 删除导出的文件
    /// </summary>
    /// <param name="fileName"></param>
    public void DeleteExportFile(string fileName)
    {
        string destPath = DirectoryHelper.GetUpdateDataExportPath();
        string filePathName = Path.Combine(destPath, Path.GetFileName(fileName));
        FileInfo file = new FileInfo(filePathName);
        // Same as DeleteImportFile, but for the update export folder.
        file.Attributes = FileAttributes.Normal;
        Microsoft.VisualBasic.FileIO.FileSystem.DeleteFile(filePathName);
    }

    /// <summary>
    /// 得到导入目录下的文件
    /// </summary>
    /// <returns></returns>
    public List<DataExchangeInfo> GetImportFile()
    {
        List<DataExchangeInfo> fileList = new List<DataExchangeInfo>();
        string destPath = DirectoryHelper.GetUpdateDataImportPath();
        DirectoryInfo directory = new DirectoryInfo(destPath);
        // Lists only files directly in the import folder, with just FileName set; CommandName and
        // CommandText keep their empty defaults.
        foreach (FileInfo file in directory.GetFiles())
        {
            DataExchangeInfo dataInfo = new DataExchangeInfo();
            dataInfo.FileName = file.Name;
            fileList.Add(dataInfo);
        }
        return fileList;
    }

    /// <summary>
    /// 得到导出目录下的文件
    /// </summary>
    /// <returns></returns>
    public List<DataExchangeInfo> GetExportFile()
    {
        List<DataExchangeInfo> fileList = new List<DataExchangeInfo>();
        string destPath = DirectoryHelper.GetUpdateDataExportPath();
        DirectoryInfo directory = new DirectoryInfo(destPath);
        // Same listing as GetImportFile, taken from the update export folder.
        foreach (FileInfo file in directory.GetFiles())
        {
            DataExchangeInfo dataInfo = new DataExchangeInfo();
            dataInfo.FileName = file.Name;
            fileList.Add(dataInfo);
        }
        return fileList;
    }
    #endregion
}
