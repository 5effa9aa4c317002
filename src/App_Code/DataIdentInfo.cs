/*
 * Builds a version stamp for exchanged data in one of two ways: from the database's Version table,
 * or from IdentInfo.xml in a directory. Save writes such a stamp back as XML.
 * IsDirectoryValidVersion reads both stamps and accepts a package only when its MdbVersion is not
 * newer than the database's.
 */
using System;
using System.Linq;
using System.Web;
using System.Xml.Linq;
using System.Xml;
using System.IO;
using IBVService;

/// <summary>
/// DataIdentInfo 数据标识信息
/// </summary>
public class DataIdentInfo
{
    /// <summary>
    /// Save and GetIdentInfoByXmlFile both combine this name with the directory they are given.
    /// </summary>
    public const string IDENTINFONAME = "IdentInfo.xml";

    private string m_IdentName = string.Empty;
    /// <summary>
    /// 标识名称
    /// </summary>
    public string IdentName
    {
        get { return m_IdentName; }
        set { m_IdentName = value; }
    }

    private string m_Date;
    /// <summary>
    /// 数据标识日期
    /// </summary>
    public string Date
    {
        get { return m_Date; }
        set { m_Date = value; }
    }

    private int m_MdbVersion;
    /// <summary>
    /// 数据库版本
    /// </summary>
    public int MdbVersion
    {
        get { return m_MdbVersion; }
        set { m_MdbVersion = value; }
    }

    public static DataIdentInfo GetIdentInfoByDBHelper(DBHelper dbHelper, string identName)
    {
        DataIdentInfo ident = new DataIdentInfo();
        try
        {
            string sql = "select * from Version";
            System.Data.DataTable dt = dbHelper.ExecuteDataTable(sql);
            // Each row overwrites MdbVersion, so the last row read wins; an empty table leaves 0,
            // and a NULL Version also gives 0.
            foreach (System.Data.DataRow row in dt.Rows)
            {
                ident.MdbVersion = row["Version"] == DBNull.Value
                    ? 0
                    : Convert.ToInt32(row["Version"]);
            }
            ident.IdentName = identName;
            ident.Date = DateTime.Now.ToString();

            return ident;
        }
        finally
        {
            // The helper passed in is disposed here, so callers must not use it again after this
            // call.
            if (dbHelper != null)
            {
                dbHelper.Dispose();
            }
        }
    }

    public static DataIdentInfo GetIdentInfoByXmlFile(string xmlFile)
    {
        DataIdentInfo ident = new DataIdentInfo();
        XmlDocument doc = new XmlDocument();
        doc.Load(xmlFile);
        // The ".//" paths take the first matching element anywhere in the document, so the Root
        // wrapper written by Save is not required.
        XmlNode identNameNode = doc.SelectSingleNode(".//IdentName");
        XmlNode dateNode = doc.SelectSingleNode(".//Date");
        XmlNode mdbVersionNode = doc.SelectSingleNode(".//MdbVersion");

        if (identNameNode != null)
        {
            ident.IdentName = identNameNode.InnerText;
        }
        if (dateNode != null)
        {
            ident.Date = dateNode.InnerText;
        }
        // A missing, empty or non-numeric MdbVersion leaves 0; for example "abc" fails TryParse,
        // which sets 0.
        if (mdbVersionNode != null && !string.IsNullOrEmpty(mdbVersionNode.InnerText))
        {
            int mdbVersion = 0;
            int.TryParse(mdbVersionNode.InnerText, out mdbVersion);
            ident.MdbVersion = mdbVersion;
        }

        return ident;
    }

    public static bool IsDirectoryValidVersion(string directory)
    {
        // XmlDocument.Load throws when the directory has no IdentInfo.xml, so no comparison is
        // made.
        DataIdentInfo iden = GetIdentInfoByXmlFile(Path.Combine(directory, IDENTINFONAME));
        DataIdentInfo DBIden = GetIdentInfoByDBHelper(IBVDBHelper.GetIBVDBHelper(), "");
        // Equal versions pass: a package stamped 5 against database version 5 returns true, while
        // a stamp of 6 returns false.
        if (iden.MdbVersion <= DBIden.MdbVersion)
        {
            return true;
        }
        else
        {
            return false;
        }
    }

    /// <summary>
    /// 保存标识文件至指定目录
    /// </summary>
    /// <param name="directory"></param>
    public void Save(string directory)
    {
        XElement ele = new XElement("Root",
                        new XElement("IdentName", IdentName),
                        new XElement("Date", Date),
                        new XElement("MdbVersion", MdbVersion)
                        );
        ele.Save(Path.Combine(directory, IDENTINFONAME));
    }
}
