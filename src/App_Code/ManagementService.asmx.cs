/*
 * Exposes the restore and import operations as web methods. Each one passes the file name to the
 * matching singleton helper and returns the string "true" once that helper finishes.
 */
using System.Web;
using System.Web.Script.Serialization;
using System.Web.Services;
using System.Web.Services.Protocols;

/// <summary>
/// ManagementService 管理服务
/// </summary>
[WebService(Namespace = "http://tempuri.org/")]
[WebServiceBinding(ConformsTo = WsiProfiles.BasicProfile1_1)]
public class ManagementService : System.Web.Services.WebService {

    public ManagementService() {

    }

    /// <summary>
    /// 系统还原
    /// </summary>
    /// <param name="FileName"></param>
    [WebMethod]
    public string SystemRestore(string FileName)
    {
        SystemBackupHelper.Instance.SystemRestore(FileName);
        return "true";
    }

    [WebMethod]
    public string UpdateDataImport(string FileName)
    {
        SystemUpdateHelper.Instance.UpdateDataImport(FileName);
        return "true";
    }

    [WebMethod]
    public string CommentImport(bool IsConver, string FileName)
    {
        CommentDataExchange.Instance.Import(IsConver, FileName);
        return "true";
    }

    [WebMethod]
    public string RemarkImport(bool IsConver, string FileName)
    {
        // IsConver is passed as the recovery flag: true deletes and replaces matching remarks,
        // false adds only new ones; if the helper throws, the caller gets the exception instead of
        // "true".
        RemarkDataExchange.Instance.Import(IsConver, FileName);
        return "true";
    }

}
