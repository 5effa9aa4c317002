using System.Web;
/// <summary>
/// 文件上传的帮助类
/// </summary>
public class FileUploadHelper
{
	public FileUploadHelper()
	{
	}
	
}
