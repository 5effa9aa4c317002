/*
 * Saves each file posted to the handler under its original name in the upload folder chosen by the
 * DataExchangeKind request value, then answers "true".
 */
using System.IO;
using System.Web;
/// <summary>
/// 文件上传的帮助类
/// </summary>
public class FileUploadHelper : IHttpHandler
{
	public FileUploadHelper()
	{
	}

	public bool IsReusable
	{
		get { return true; }
	}

	/// <summary>
	/// 把上传的文件以原名保存到该数据交换类型的上传目录中
	/// </summary>
	public void ProcessRequest(HttpContext context)
	{
		string uploadPath = Path.Combine(DirectoryHelper.ServerPath, DirectoryHelper.GetUPLoadPath(context.Request["DataExchangeKind"]));
		Directory.CreateDirectory(uploadPath);
		for (int i = 0; i < context.Request.Files.Count; i++)
		{
			HttpPostedFile file = context.Request.Files[i];
			// Path.GetFileName keeps only the name part of the client-supplied path.
			file.SaveAs(Path.Combine(uploadPath, Path.GetFileName(file.FileName)));
		}
		context.Response.Write("true");
	}
}
