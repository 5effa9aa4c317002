/*
 * Maps each kind of data exchange to a working folder under the web application's physical root
 * and builds paths and URLs from it. SetIBVPath must run first, because it caches the application
 * root and its parent in static fields that every absolute-path method reads. Until then those
 * fields are empty, and combining with them yields paths relative to the process's current
 * directory.
 */
using System;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.IO;

/// <summary>
/// DirectoryHelper 目录辅助类
/// </summary>
public class DirectoryHelper
{
    #region 常量
    /// <summary>
    /// Export and import of the same kind share one folder, so a package written by an export is
    /// found by the matching import.
    /// </summary>
    public const string COMEXPORTTEMP = "Data//Comment";
    public const string COMIMPORTTEMP = "Data//Comment";
    public const string REMARKEXPORTTEMP = "Data//Remark";
    public const string REMARKIMPORTTEMP = "Data//Remark";
    public const string SYSTEMBACKUP = "Data//Backup";
    public const string SYSTEMRESTORE = "Data//Backup";
    public const string UPDATEEXPORT = "Data//Upgrade";
    public const string UPDATEIMPORT = "Data//Upgrade";
    /// <summary>
    /// The placeholders are the DataExchangeKind name and the bare zip file name, which the
    /// download handler turns back into a path through GetZIPPath.
    /// </summary>
    public const string DownloadFormat = "Download.aspx?DataExchangeKind={0}&FileName={1}";
    public const string UpLoadFormat = "UpLoad.aspx?DataExchangeKind={0}";
    #endregion

    #region 静态属性
    private static string m_IBVPath = string.Empty;
    /// <summary>
    /// IBV服务器上级目录，从上一级可以拿到下属独立项目的数据库
    /// </summary>
    public static string IBVPath
    {
        get { return m_IBVPath; }
    }

    private static string m_ServerPath = string.Empty;
    /// <summary>
    /// IBVService服务器路径
    /// </summary>
    public static string ServerPath
    {
        get { return m_ServerPath; }
    }

    /// <summary>
    /// 设置写IBVServer路径
    /// </summary>
    public static void SetIBVPath(HttpServerUtility server, HttpRequest Request)
    {
        // Only the first call does any work; later calls return once both fields are filled, so
        // the paths stay fixed for the process.
        if (m_IBVPath != string.Empty && m_ServerPath != string.Empty)
        {
            return;
        }

        string serverPath = server.MapPath(Request.ApplicationPath);
        m_ServerPath = serverPath;
        // For example, a root of D:\Web\IBVService gives IBVPath D:\Web.
        DirectoryInfo parentDi = Directory.GetParent(serverPath);
        m_IBVPath = parentDi.FullName;
    }

    public static string GetZIPPath(string dataExchangeKind,string zipFileName)
    {
        // The name is matched case-insensitively, and a name that is not a member throws
        // ArgumentException; a numeric string such as "99" parses even when undefined and falls to
        // the default branch.
        DataExchangeKind dek = (DataExchangeKind)Enum.Parse(typeof(DataExchangeKind),dataExchangeKind,true);
        switch (dek)
        {
            case DataExchangeKind.CommentExchange:
                // The result is relative to the application root; for example, CommentExchange
                // with a.zip gives Data//Comment\a.zip.
                return Path.Combine(COMEXPORTTEMP, zipFileName);
            case DataExchangeKind.RemarkExchange:
                return Path.Combine(REMARKEXPORTTEMP, zipFileName);
            case DataExchangeKind.SystemExchange:
                return Path.Combine(SYSTEMBACKUP, zipFileName);
            case DataExchangeKind.UpgradeExchange:
                return Path.Combine(UPDATEEXPORT, zipFileName);
            default:
                // Unmatched kinds return an empty string rather than throwing.
                return string.Empty;
        }
    }
    
    public static string GetUPLoadPath(string dataExchangeKind)
    {
        DataExchangeKind dek = (DataExchangeKind)Enum.Parse(typeof(DataExchangeKind), dataExchangeKind, true);
        switch (dek)
        {
            case DataExchangeKind.CommentExchange:
                return COMIMPORTTEMP;
            case DataExchangeKind.RemarkExchange:
                return REMARKIMPORTTEMP;
            case DataExchangeKind.SystemExchange:
                return SYSTEMRESTORE;
            case DataExchangeKind.UpgradeExchange:
                return UPDATEIMPORT;
            default:
                return string.Empty;
        }
    }

    public static string GetSystemBackupPath()
    {
        // These four getters only combine paths; unlike GetPathByCommand, they never create the
        // folder.
        return Path.Combine(m_ServerPath, SYSTEMBACKUP);
    }

    public static string GetSystemRestorePath()
    {
        return Path.Combine(m_ServerPath, SYSTEMRESTORE);
    }

    public static string GetUpdateDataExportPath()
    {
        return Path.Combine(m_ServerPath, UPDATEEXPORT);
    }

    public static string GetUpdateDataImportPath()
    {
        return Path.Combine(m_ServerPath, UPDATEIMPORT);
    }

    public static string GetPathByCommand(DataExchangeCommand cmd)
    {
        string ret = string.Empty;
        DirectoryInfo dirInfo = null;
        switch (cmd)
        {
            case DataExchangeCommand.CommentExport:
                ret = COMEXPORTTEMP;
                break;
            case DataExchangeCommand.CommentImport:
                ret = COMIMPORTTEMP;
                break;
            case DataExchangeCommand.RemarkExport:
                ret = REMARKEXPORTTEMP;
                break;
            case DataExchangeCommand.RemarkImport:
                ret = REMARKIMPORTTEMP;
                break;
            case DataExchangeCommand.Backup:
                ret = SYSTEMBACKUP;
                break;
            case DataExchangeCommand.Restore:
                ret = SYSTEMRESTORE;
                break;
            case DataExchangeCommand.UpdateDataExport:
                ret = UPDATEEXPORT;
                break;
            case DataExchangeCommand.UpdateDataImport:
                ret = UPDATEIMPORT;
                break;
            default:
                // An unmatched command leaves ret empty, so the combined result is ServerPath
                // itself.
                break;
        }
        ret = Path.Combine(m_ServerPath, ret);
        dirInfo = new DirectoryInfo(ret);
        // The folder is created on demand along with any missing parents, so callers can write
        // into the returned path right away.
        if (!dirInfo.Exists)
        {
            dirInfo.Create();
        }
        return ret;
    }
    #endregion
}
