using System;
using System.Web;
using System.Text;
using System.IO;

/// <summary>
/// DownloadHandler 下载文件处理
/// </summary>
public class DownloadHandler : IHttpHandler
{
    
    public bool IsReusable
    {
        // One instance may serve many requests; all per-request state lives in locals.
        get { return true; }
    }

    public void ProcessRequest(HttpContext context)
    {
        HttpResponse response = context.Response;
        HttpRequest request = context.Request;

        Stream iStream = null;

        // Buffer to read 10K bytes in chunk:
        byte[] buffer = new Byte[10240];

        // Length of the file:
        int length;

        // Total bytes to read:
        long dataToRead;
        string dataExchangeKind = string.Empty;
        string fileName = string.Empty;
        string filePath = string.Empty;
        if (request["DataExchangeKind"] != null)
        {
            dataExchangeKind = request["DataExchangeKind"];
            fileName = request["FileName"];
            // Only the last segment of FileName is kept. Without DataExchangeKind, filePath stays
            // empty, opening fails and the reply is 500.
            filePath = Path.Combine(context.Server.MapPath(context.Request.ApplicationPath), DirectoryHelper.GetZIPPath(dataExchangeKind, Path.GetFileName(fileName)));
        }

        try
        {
            // Open the file.
            iStream = new FileStream(filePath, FileMode.Open,
                        FileAccess.Read, FileShare.ReadWrite);


            // Prepare the response buffer
            response.Clear();

            // get the filestream length
            dataToRead = iStream.Length;

            long iStart = 0;

            // 客户端以 Range 字段指定下载的起点和终点
            if (request.Headers["Range"] != null)
            {
                // 206 是指服务器正确响应客户端的 Range 字段，按指定内容传输给客户端
                response.StatusCode = 206;
                // Only the start of "bytes=start-end" is used and the rest of the file is sent.
                // "bytes=1000-" on a 5000-byte file gives Content-Range "bytes 1000-4999/5000" and
                // Content-Length 4000.
                iStart = long.Parse(request.Headers["Range"].Replace("bytes=", "").Split('-')[0]);
            }

            // 指定返回的是一个不能被客户端读取的流，必须被下载
            // 如果是从指定点开始，指定 Range 头内容，以便使客户端知道本次传输的起始字节
            if (iStart != 0)
                response.AddHeader("Content-Range", "bytes " + iStart.ToString() + "-" + (dataToRead - 1) + "/" + dataToRead);

            response.AddHeader("Content-Length", (dataToRead - iStart).ToString());

            // Identify the file name.
            response.ContentType = "application/octet-stream";

            response.AddHeader("Content-Disposition", "attachment;filename=" +
                                HttpUtility.UrlEncode(Encoding.UTF8.GetBytes(Path.GetFileName(fileName))));

            iStream.Position = iStart;
            dataToRead = dataToRead - iStart;

            while (dataToRead > 0)
            {
                // Verify that the client is connected.
                if (response.IsClientConnected)
                {
                    // Read the data in buffer.
                    length = iStream.Read(buffer, 0, 10240);

                    // Write the data to the current output stream.
                    response.OutputStream.Write(buffer, 0, length);

                    // Flush the data to the HTML output.
                    response.Flush();

                    buffer = new Byte[10240];
                    dataToRead = dataToRead - length;
                }
                else
                {

                    //not connect 
                    //prevent infinite loop 

                    dataToRead = -1;
                }
            }

        }
        catch (Exception)
        {
            response.StatusCode = 500;
        }
        finally
        {
            if (iStream != null)
            {
                //Close the file.
                iStream.Close();
            }
            response.End();
        }
    }
}
