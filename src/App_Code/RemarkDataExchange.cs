/*
 * Moves remark records between the Remark table and zip packages. Export reads every row, writes
 * the rows as RowItem elements under DataList/Remark in RemarkExportInfo.xml inside a temporary
 * GUID folder, then zips that folder into Data//Remark under a timestamped name and returns the
 * bare file name. Import takes such a name from Data//Remark, extracts the package to another GUID
 * folder and checks its version stamp against the database. It then parses the rows and either
 * deletes and re-inserts them or adds only new ones. Each operation writes a log entry when it
 * succeeds.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Xml;
using System.IO;
using System.Xml.Linq;
using System.Data;
using IBVService;

/// <summary>
/// 备注数据交换
/// </summary>
public class RemarkDataExchange
{
    #region Constructor And Instance
    /// <summary>
    /// 私有构造方法
    /// </summary>
    private RemarkDataExchange()
    {
    }
    #endregion

    /// <summary>
    /// This is the data file inside each package; Export writes it, and Import refuses a package
    /// that lacks it.
    /// </summary>
    private const string REMARKEXPORTINFO = "RemarkExportInfo.xml";

    private static RemarkDataExchange m_Instance;
    /// <summary>
    /// The instance is created on first access and kept for the process; it holds no per-call
    /// state, and each operation works only with locals.
    /// </summary>
    public static RemarkDataExchange Instance
    {
        get
        {
            if (m_Instance == null)
            {
                m_Instance = new RemarkDataExchange();
            }
            return m_Instance;
        }
    }

    /// <summary>
    /// 备注导出方法：导出备注并压缩成ZIP包，ZIP文件名包含时间
    /// </summary>
    /// <returns></returns>
    public string Export()
    {
        List<RemarkElement> RemarkElements = GetAllRemarkElements();
        List<XElement> RemarkEles = new List<XElement>();

        foreach (RemarkElement item in RemarkElements)
        {
            XElement ele = GetRemarkElement(item);
            if (ele != null)
            {
                RemarkEles.Add(ele);
            }
        }
        XElement root = new XElement("DataList",
                                    new XElement("Remark", RemarkEles.ToArray())
                                        );
        // A fresh GUID folder for each export keeps concurrent exports from writing into the same
        // temporary files.
        Guid id = Guid.NewGuid();
        string exportTempPath = Path.Combine(DirectoryHelper.ServerPath, DirectoryHelper.REMARKEXPORTTEMP);
        exportTempPath = Path.Combine(exportTempPath, id.ToString());

        if (!Directory.Exists(exportTempPath))
        {
            Directory.CreateDirectory(exportTempPath);
        }

        root.Save(Path.Combine(exportTempPath, REMARKEXPORTINFO));
        // The stamp uses the local time to the second in yyyyMMddHHmmss form, so two exports
        // within one second produce the same zip path.
        string fileName = string.Format("备注导出-{0}.zip", DateTime.Now.ToString("yyyyMMddHHmmss"));
        fileName = Path.Combine(Path.Combine(DirectoryHelper.ServerPath, DirectoryHelper.REMARKEXPORTTEMP), fileName);

        bool compressed = ZipFileHelper.CompressDirectory(exportTempPath, fileName, DataExchangeKind.RemarkExchange);

        // The temporary folder is removed before the result is checked, so it is gone whether or
        // not compression succeeded.
        if (Directory.Exists(exportTempPath))
        {
            Directory.Delete(exportTempPath, true);
        }
        if (!compressed)
        {
            throw new Exception("数据包压缩失败！");
        }

        InterChangeLogger.Instance.WriteLog("导出备注");
        // Only the file name is returned, which is the form that Import and GetZIPPath expect.
        return Path.GetFileName(fileName);
    }
    /// <summary>
    /// 备注 导入处理
    /// </summary>
    /// <param name="isRecovery"></param>
    /// <param name="zipFile"></param>
    public void Import(bool isRecovery, string zipFile)
    {
        if (string.IsNullOrEmpty(zipFile))
        {
            return;
        }

        Guid id = Guid.NewGuid();
        string importTempPath = Path.Combine(DirectoryHelper.ServerPath, DirectoryHelper.REMARKIMPORTTEMP);
        try
        {
            // Path.GetFileName drops any folder part, so the package is always read from
            // Data//Remark; for example, x\y\pack.zip becomes Data//Remark\pack.zip.
            zipFile = Path.Combine(importTempPath, Path.GetFileName(zipFile));
            importTempPath = Path.Combine(importTempPath, id.ToString());
            if (!File.Exists(importTempPath))
            {
                Directory.CreateDirectory(importTempPath);
            }

            // A false result from decompression is reported as a malformed package.
            if (ZipFileHelper.DecompressDirectory(zipFile, importTempPath, DataExchangeKind.RemarkExchange))
            {
                // This reads IdentInfo.xml from the extracted folder, so a package without that
                // file fails in XmlDocument.Load before any row is touched, and a package stamped
                // newer than the database is rejected.
                if (!DataIdentInfo.IsDirectoryValidVersion(importTempPath))
                {
                    throw new Exception("导入的数据版本必须小于或等于当前系统的版本");
                }

                string importFilePath = Path.Combine(importTempPath, REMARKEXPORTINFO);
                if (!File.Exists(importFilePath))
                {
                    throw new Exception(string.Format("导入数据包中缺少文件{0}", REMARKEXPORTINFO));
                }
                XmlDocument doc = new XmlDocument();
                doc.Load(importFilePath);

                // Only RowItem elements directly under a Remark element are read; with no matches
                // the list stays empty, and the import changes nothing except writing a log entry.
                XmlNodeList nodes = doc.SelectNodes(".//Remark/RowItem");
                List<RemarkElement> items = new List<RemarkElement>();
                foreach (XmlNode node in nodes)
                {
                    XmlElement ele = node as XmlElement;
                    RemarkElement item = ParseRemarkRowItem(ele);
                    items.Add(item);
                }
                // In recovery mode every matching RemarkCode is deleted before any insert. Each
                // delete and insert opens its own connection with no enclosing transaction, so a
                // failure partway leaves the earlier changes in place.
                if (isRecovery)
                {
                    foreach (RemarkElement item in items)
                    {
                        if (!DeleteRemark(item))
                        {
                            throw new Exception("导入备注失败！");
                        }
                    }
                }
                foreach (RemarkElement item in items)
                {
                    // Without recovery, a code already present is skipped. Because inserts happen
                    // one at a time, two package rows with the same code add only the first; in
                    // recovery mode both are inserted.
                    if (isRecovery || !IsExistRemark(item))
                    {

                        ImportSingleRemark(item);
                    }
                }
                InterChangeLogger.Instance.WriteLog("导入备注");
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
            // Deletes whatever folder importTempPath names at this point, normally the GUID
            // extraction folder, after both success and failure.
            if (!string.IsNullOrEmpty(importTempPath))
            {
                if (Directory.Exists(importTempPath))
                {
                    Directory.Delete(importTempPath, true);
                }
            }
        }
    }
    /// <summary>
    /// 导入单个备注
    /// </summary>
    /// <param name="rm"></param>
    private void ImportSingleRemark(RemarkElement rm)
    {
        // Turns a false result from AddRemark into an exception, which stops the remaining
        // inserts.
        if (!AddRemark(rm))
        {
            throw new Exception("导入备注失败！");
        }
    }
    /// <summary>
    /// 是否已经存在此备注
    /// </summary>
    /// <param name="rm"></param>
    /// <returns></returns>
    private bool IsExistRemark(RemarkElement rm)
    {
        DBHelper dbHelper = IBVDBHelper.GetIBVDBHelper();
        try
        {
            // Matches on RemarkCode alone: any returned row counts as present, and the other
            // columns are not compared.
            string sql = string.Format("select * from Remark where RemarkCode='{0}'", EscapeSql(rm.RemarkCode));
            DataTable dt = dbHelper.ExecuteDataTable(sql);
            if (dt.Rows.Count > 0)
            {
                return true;
            }
            else
            {
                return false;
            }
        }
        finally
        {
            if (dbHelper != null)
            {
                dbHelper.Dispose();
            }
        }
    }
    /// <summary>
    /// 删除此备注
    /// </summary>
    /// <param name="rm"></param>
    /// <returns></returns>
    private bool DeleteRemark(RemarkElement rm)
    {
        DBHelper dbHelper = IBVDBHelper.GetIBVDBHelper();
        try
        {
            // Removes every row that shares this code, so duplicate rows in the table all go.
            string sql = string.Format("delete from Remark where RemarkCode='{0}'", EscapeSql(rm.RemarkCode));
            dbHelper.ExecuteNonQuery(sql);
            return true;
        }
        catch
        {
            // Any database error becomes false, which Import then turns into an exception.
            return false;
        }
        finally
        {
            if (dbHelper != null)
            {
                dbHelper.Dispose();
            }
        }
    }

    /// <summary>
    /// 解析Remark Xml 节点
    /// </summary>
    /// <param name="ele"></param>
    /// <returns></returns>
    private RemarkElement ParseRemarkRowItem(XmlElement ele)
    {
        RemarkElement remark = new RemarkElement();
        // Missing or empty child elements become empty strings, never null.
        remark.SaveTime = XmlElementHelper.GetChildTextByName(ele, "SaveTime");
        remark.HtmlContent = XmlElementHelper.GetChildTextByName(ele, "HtmlContent");
        remark.RemarkCode = XmlElementHelper.GetChildTextByName(ele, "RemarkCode");
        remark.TextContent = XmlElementHelper.GetChildTextByName(ele, "TextContent");
        remark.Title = XmlElementHelper.GetChildTextByName(ele, "Title");
        remark.ObjId = XmlElementHelper.GetChildTextByName(ele, "ObjId");

        return remark;
    }

    /// <summary>
    /// 获取数据库中所有备注并组合成 备注元素
    /// </summary>
    /// <returns>所有备注</returns>
    private List<RemarkElement> GetAllRemarkElements()
    {
        List<RemarkElement> ret = new List<RemarkElement>();
        DBHelper dbHelper = IBVDBHelper.GetIBVDBHelper();
        try
        {
            string sql = "select * from Remark";
            DataTable dt = dbHelper.ExecuteDataTable(sql);

            foreach (DataRow row in dt.Rows)
            {
                RemarkElement remark = new RemarkElement();
                // SaveTime is not checked for DBNull, but DBNull converts to an empty string, so
                // the result matches the other fields.
                remark.SaveTime = row["SaveTime"].ToString();
                remark.HtmlContent = row["HtmlContent"] == DBNull.Value ? string.Empty : row["HtmlContent"].ToString();
                remark.RemarkCode = row["RemarkCode"] == DBNull.Value ? string.Empty : row["RemarkCode"].ToString();
                remark.TextContent = row["TextContent"] == DBNull.Value ? string.Empty : row["TextContent"].ToString();
                remark.Title = row["Title"] == DBNull.Value ? string.Empty : row["Title"].ToString();
                remark.ObjId = row["ObjId"] == DBNull.Value ? string.Empty : row["ObjId"].ToString();

                ret.Add(remark);
            }
        }
        finally
        {
            if (dbHelper != null)
            {
                dbHelper.Dispose();
            }
        }
        return ret;
    }
    /// <summary>
    /// 将ReMarkElement转换成XML节点
    /// </summary>
    /// <param name="remark"></param>
    /// <returns></returns>
    private XElement GetRemarkElement(RemarkElement remark)
    {
        // The child element names match the Remark column names and are the names
        // ParseRemarkRowItem reads back.
        XElement ele = new XElement("RowItem",
                            new XElement("SaveTime", remark.SaveTime),
                            new XElement("HtmlContent", remark.HtmlContent),
                            new XElement("RemarkCode", remark.RemarkCode),
                            new XElement("TextContent", remark.TextContent),
                            new XElement("Title", remark.Title),
                            new XElement("ObjId", remark.ObjId)
                            );
        return ele;
    }
    /// <summary>
    /// 把备注插入数据库
    /// </summary>
    /// <param name="remark"></param>
    /// <returns></returns>
    private bool AddRemark(RemarkElement remark)
    {
        DBHelper dbHelper = IBVDBHelper.GetIBVDBHelper();
        try
        {
            // Every value is inserted as a quoted text literal; a null field formats as an empty
            // string and is stored as ''.
            string sql = string.Format(@"INSERT INTO Remark(
                                                    Title, 
                                                    SaveTime, 
                                                    HtmlContent,  
                                                    TextContent,
                                                    RemarkCode,
                                                    ObjId) VALUES ('{0}','{1}','{2}','{3}','{4}','{5}')"
                                                    , EscapeSql(remark.Title),
                                                    EscapeSql(remark.SaveTime),
                                                    EscapeSql(remark.HtmlContent),
                                                    EscapeSql(remark.TextContent),
                                                    EscapeSql(remark.RemarkCode),
                                                    EscapeSql(remark.ObjId));
            dbHelper.ExecuteNonQuery(sql);
            return true;
        }
        catch
        {
            return false;
        }
        finally
        {
            if (dbHelper != null)
            {
                dbHelper.Dispose();
            }
        }
    }

    /// <summary>
    /// 转义SQL字符串中的单引号
    /// </summary>
    /// <param name="value"></param>
    /// <returns></returns>
    private static string EscapeSql(string value)
    {
        // Doubles each single quote, so it's becomes it''s; null passes through unchanged.
        return value == null ? null : value.Replace("'", "''");
    }

    /// <summary>
    /// A plain field holder for one remark; the same field names serve as the table columns and the
    /// XML child elements.
    /// </summary>
    public class RemarkElement
    {
        public string SaveTime;
        public string HtmlContent;
        public string RemarkCode;
        public string TextContent;
        public string Title;
        public string ObjId;
    }
}
