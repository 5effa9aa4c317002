/*
 * Dispatches management requests to the backup, update, comment and remark exchange helpers. The
 * command parameter names a DataExchangeCommand, the optional name parameter carries a
 * Base64-encoded file name, and IsConver is passed to the import calls. Export and backup commands
 * reply with the name of the created zip; the others reply "true". Exceptions from the helpers
 * propagate out of the handler.
 */
using System;
using System.Data;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;

/// <summary>
/// 管理请求的处理程序
/// </summary>
public class IBVManagerHandler : IHttpHandler, System.Web.SessionState.IRequiresSessionState
{
    public IBVManagerHandler()
    {
    }
    public bool IsReusable
    {
        get {
            return false;
        }
    }

    public void ProcessRequest(HttpContext context)
    {
        string receivedString=string.Empty;
        if (context.Request["name"] != null)
        {
            receivedString = DecodeFromBase64String(context.Request["name"]);
        }
        // Enum.Parse accepts a member name or its number, so command=Backup and command=2 select
        // the same case; a missing or unknown value throws.
        DataExchangeCommand command = (DataExchangeCommand)Enum.Parse(typeof(DataExchangeCommand), context.Request["command"]);
        // A missing IsConver value converts to false.
        bool isConver = Convert.ToBoolean(context.Request["IsConver"]);
        string result = "true";
        switch (command)
        {
            case DataExchangeCommand.Backup:
                result = SystemBackupHelper.Instance.SystemBackup();
                break;
            case DataExchangeCommand.Restore:
                SystemBackupHelper.Instance.SystemRestore(receivedString);
                break;
            case DataExchangeCommand.UpdateDataExport:
                result = SystemUpdateHelper.Instance.UpdateDataExport();
                break;
            case DataExchangeCommand.UpdateDataImport:
                SystemUpdateHelper.Instance.UpdateDataImport(receivedString);
                break;
            case DataExchangeCommand.CommentExport:
                result = CommentDataExchange.Instance.Export();
                break;
            case DataExchangeCommand.CommentImport:
                CommentDataExchange.Instance.Import(isConver, receivedString);
                break;
            case DataExchangeCommand.RemarkExport:
                result = RemarkDataExchange.Instance.Export();
                break;
            case DataExchangeCommand.RemarkImport:
                RemarkDataExchange.Instance.Import(isConver, receivedString);
                break;
            // Del only removes a file from the update import folder.
            case DataExchangeCommand.Del:
                SystemUpdateHelper.Instance.DeleteImportFile(receivedString);
                break;
        }
        context.Response.Write(result);
    }

    /// <summary>
    /// Base64解码
    /// </summary>
    /// <param name="code">the text to decode</param>
    /// <returns>the decoded text</returns>
    private string DecodeFromBase64String(string code)
    {
        // Null or empty input gives null, which the restore and import cases then pass on.
        if (string.IsNullOrEmpty(code))
        {
            return null;
        }
        byte[] decodeByte = Convert.FromBase64String(code);
        // Bytes are decoded with the system's default encoding, so names round-trip only when the
        // client encoded them in that same code page.
        return System.Text.Encoding.Default.GetString(decodeByte);
    }
}

public enum DataExchangeCommand
{
    Del = 0,
    Restore = 1,
    Backup = 2,
    UpdateDataExport = 3,
    UpdateDataImport = 4,
    CommentExport = 5,
    CommentImport = 6,
    RemarkExport=7,
    RemarkImport=8,
}
