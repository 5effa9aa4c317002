/*
 * Appends exchange events to a single XML log file under the application's Data//Log folder,
 * through one lazily created shared instance. Each WriteLog call reloads the whole file, adds one
 * Item and saves the file back.
 */
using System;
using System.Web;
using System.Xml;


/// <summary>
/// 日志记录器
/// </summary>
public class InterChangeLogger
{
    private static InterChangeLogger m_Instance;
    /// <summary>
    /// 日志文件路径
    /// </summary>
    private string m_LogPath;

    private InterChangeLogger() { }
    public static InterChangeLogger Instance
    {
        get
        {
            if (m_Instance == null)
            {
                m_Instance = new InterChangeLogger();

                // The path is fixed from DirectoryHelper.ServerPath at first access, so SetIBVPath
                // must have run before then or the log is written at a relative path.
                m_Instance.m_LogPath = System.IO.Path.Combine(DirectoryHelper.ServerPath, "Data//Log//InterChangeLog.xml");

            }
            return m_Instance;
        }
    }
    /// <summary>
    /// 写日志
    /// </summary>
    /// <param name="message">日志数据</param>
    public void WriteLog(string message)
    {
        XmlDocument doc = new XmlDocument();

        if (!System.IO.File.Exists(m_LogPath))
        {
            string docText = "<?xml version=\"1.0\" encoding=\"UTF-8\" ?>\n";
            // A new log starts with a stylesheet instruction pointing to Logger.xslt and an empty
            // Log root.
            docText += "<?xml-stylesheet type=\"text/xsl\" href=\"Logger.xslt\"?>";
            docText += "<Log></Log>";
            doc.LoadXml(docText);
        }
        else
        {

            doc.Load(m_LogPath);
        }

        System.Xml.XmlElement ele = doc.CreateElement("Item");
        System.Xml.XmlElement user = doc.CreateElement("User");
        System.Xml.XmlElement date = doc.CreateElement("Date");
        System.Xml.XmlElement msg = doc.CreateElement("Message");
        date.InnerText = System.DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss", System.Globalization.DateTimeFormatInfo.InvariantInfo);
        msg.InnerText = message;
        // The user is always written as admin, whoever made the call.
        user.InnerText = "admin";
        ele.AppendChild(user);
        ele.AppendChild(date);
        ele.AppendChild(msg);
        doc.DocumentElement.AppendChild(ele);
        if (System.IO.File.Exists(m_LogPath))
        {
            // The attributes are reset to Normal first so that a read-only flag on the file does
            // not block the save.
            System.IO.File.SetAttributes(m_LogPath, System.IO.FileAttributes.Normal);
        }
        doc.Save(m_LogPath);
    }

    public string GetLoggerViewFile()
    {
        // Names the same file as m_LogPath, but relative to the application root.
        return "Data//Log//InterChangeLog.xml";
    }
}
