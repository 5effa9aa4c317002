/*
 * Starts the application once for every test in the "site" collection. The constructor finds
 * run.sh by walking up from the test binaries, launches it with a fresh temporary root and two
 * free ports, and polls the web service until it answers. The helpers reach the site over HTTP
 * (Service, Manager, Upload, Get), read and write its data.dat directly through
 * Microsoft.Data.Sqlite, and build or read zip packages in its folders. Dispose sends run.sh a
 * TERM signal and deletes the whole root.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Microsoft.Data.Sqlite;
using Xunit;

/// <summary>
/// Binds Site to the "site" collection: xUnit creates one instance, shares it with every class
/// marked [Collection("site")] and runs those classes one after another.
/// </summary>
[CollectionDefinition("site")]
public class SiteCollection : ICollectionFixture<Site>
{
}

/// <summary>
/// run.sh 在新的临时 IBV 目录与空闲端口上启动的应用
/// </summary>
public sealed class Site : IDisposable
{
    /// <summary>
    /// A new GUID per instance gives each run its own root under the temp folder.
    /// </summary>
    public readonly string Root = Path.Combine(Path.GetTempPath(), "ibv-" + Guid.NewGuid().ToString("N"));
    public readonly HttpClient Http = new HttpClient();
    private readonly Process m_Run;
    private readonly string m_Url;

    public Site()
    {
        string repo = AppContext.BaseDirectory;
        // Walks up until a folder contains run.sh; if none does, GetDirectoryName finally returns
        // null and Path.Combine throws.
        while (!File.Exists(Path.Combine(repo, "run.sh")))
        {
            repo = Path.GetDirectoryName(repo);
        }
        int port = FreePort();
        m_Url = "http://127.0.0.1:" + port + "/IbvManagement/";
        ProcessStartInfo start = new ProcessStartInfo("bash", Path.Combine(repo, "run.sh"));
        start.Environment["IBV_ROOT"] = Root;
        start.Environment["PORT"] = port.ToString();
        // The FastCGI port is a second free port, passed through the environment like the root and
        // the HTTP port.
        start.Environment["FCGI_PORT"] = FreePort().ToString();
        m_Run = Process.Start(start);
        // Polls every half second until the service page returns 200. Connection errors are
        // swallowed only while time remains and run.sh is alive; otherwise the exception
        // propagates or the assert ends the wait.
        for (DateTime end = DateTime.Now.AddMinutes(5); ; Thread.Sleep(500))
        {
            try
            {
                if (Http.GetAsync(m_Url + "ManagementService.asmx").Result.StatusCode == HttpStatusCode.OK)
                {
                    break;
                }
            }
            catch (AggregateException) when (DateTime.Now < end && !m_Run.HasExited)
            {
            }
            Assert.True(DateTime.Now < end && !m_Run.HasExited, "run.sh did not start");
        }
    }

    private static int FreePort()
    {
        // Binding to port 0 lets the system pick a free loopback port, which is then released for
        // run.sh to take.
        TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        int port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        return port;
    }

    /// <summary>
    /// Packages live under the IbvManagement application folder, while App_Data and Comment sit
    /// directly in Root.
    /// </summary>
    public string App(string path)
    {
        return Path.Combine(Root, "IbvManagement", path);
    }

    /// <summary>POST 表单到 ManagementService.asmx 的方法，检查状态码，返回内容</summary>
    public string Service(string method, string fileName, bool isConver = false, HttpStatusCode expected = HttpStatusCode.OK)
    {
        // IsConver is sent as lowercase true or false; the status is compared with expected, with
        // the body as the failure message, so an unexpected answer shows the server's text.
        HttpResponseMessage response = Http.PostAsync(m_Url + "ManagementService.asmx/" + method, new FormUrlEncodedContent(
            new Dictionary<string, string> { { "IsConver", isConver.ToString().ToLower() }, { "FileName", fileName } })).Result;
        string body = response.Content.ReadAsStringAsync().Result;
        Assert.True(expected == response.StatusCode, body);
        return body;
    }

    /// <summary>经 IBVManager.aspx 执行命令，name 以 base64 传递，返回应答</summary>
    public string Manager(string command, string name = null)
    {
        // The name is UTF-8 encoded, converted to base64 and then URL-escaped, since base64 can
        // contain +, / and =.
        string query = name == null ? "" : "&name=" + Uri.EscapeDataString(Convert.ToBase64String(Encoding.UTF8.GetBytes(name)));
        HttpResponseMessage response = Get("IBVManager.aspx?command=" + command + query);
        string body = response.Content.ReadAsStringAsync().Result;
        Assert.True(response.IsSuccessStatusCode, body);
        return body;
    }

    /// <summary>以 multipart 表单把文件上传到 UpLoad.aspx（文件名按 UTF-8 原样传递，如 curl -F），返回应答</summary>
    public string Upload(string dataExchangeKind, string file)
    {
        ByteArrayContent part = new ByteArrayContent(File.ReadAllBytes(file));
        // Sets the header raw so the UTF-8 file name is not re-encoded; the selector below makes
        // the multipart content write header bytes as UTF-8.
        part.Headers.TryAddWithoutValidation("Content-Disposition", "form-data; name=\"file\"; filename=\"" + Path.GetFileName(file) + "\"");
        MultipartFormDataContent form = new MultipartFormDataContent();
        form.HeaderEncodingSelector = (name, content) => Encoding.UTF8;
        form.Add(part);
        HttpResponseMessage response = Http.PostAsync(m_Url + "UpLoad.aspx?DataExchangeKind=" + dataExchangeKind, form).Result;
        string body = response.Content.ReadAsStringAsync().Result;
        Assert.True(response.IsSuccessStatusCode, body);
        return body;
    }

    public HttpResponseMessage Get(string pathAndQuery, string range = null)
    {
        HttpRequestMessage request = new HttpRequestMessage(HttpMethod.Get, m_Url + pathAndQuery);
        if (range != null)
        {
            request.Headers.TryAddWithoutValidation("Range", range);
        }
        // Does not check the status, so callers can assert error codes and partial responses
        // themselves.
        return Http.Send(request);
    }

    /// <summary>在 data.dat 上执行 SQL，返回各行第一列</summary>
    public List<string> Sql(string sql)
    {
        List<string> rows = new List<string>();
        // Pooling=False keeps no pooled connection holding data.dat open between calls.
        using (SqliteConnection conn = new SqliteConnection("Data Source=" + Path.Combine(Root, "App_Data", "data.dat") + ";Pooling=False"))
        {
            conn.Open();
            SqliteCommand command = conn.CreateCommand();
            command.CommandText = sql;
            using (SqliteDataReader reader = command.ExecuteReader())
            {
                while (reader.Read())
                {
                    // Keeps only the first column of each row, with NULL as null; statements
                    // returning no rows, such as deletes, give an empty list.
                    rows.Add(reader.IsDBNull(0) ? null : reader.GetValue(0).ToString());
                }
            }
        }
        return rows;
    }

    /// <summary>在应用下的 folder 中生成数据包，条目为 (名称, 内容) 对</summary>
    public string Package(string folder, string name, params string[] entries)
    {
        Directory.CreateDirectory(App(folder));
        using (ZipArchive zip = ZipFile.Open(Path.Combine(App(folder), name), ZipArchiveMode.Create))
        {
            // Entries alternate name and content; an odd count leaves the last name without
            // content, and indexing past the end throws.
            for (int i = 0; i < entries.Length; i += 2)
            {
                using (StreamWriter writer = new StreamWriter(zip.CreateEntry(entries[i]).Open()))
                {
                    writer.Write(entries[i + 1]);
                }
            }
        }
        return name;
    }

    public static string Ident(string kind, int version = 0)
    {
        // Version defaults to 0; a higher value lets a test make the package newer than the
        // database.
        return "<Root><IdentName>" + kind + "</IdentName><Date>2026</Date><MdbVersion>" + version + "</MdbVersion></Root>";
    }

    /// <summary>读取数据包的条目：名称 → 内容</summary>
    public static Dictionary<string, string> Entries(string zipFile)
    {
        Dictionary<string, string> entries = new Dictionary<string, string>();
        using (ZipArchive zip = ZipFile.OpenRead(zipFile))
        {
            foreach (ZipArchiveEntry entry in zip.Entries)
            {
                using (StreamReader reader = new StreamReader(entry.Open()))
                {
                    // Keys are full names including folders, for example
                    // App_Data/SystemExchange-data.dat; a repeated name keeps the last contents.
                    entries[entry.FullName] = reader.ReadToEnd();
                }
            }
        }
        return entries;
    }

    public void Dispose()
    {
        // Sends TERM through kill so run.sh can shut down, waits up to a minute for it, then
        // removes the root.
        Process.Start("kill", "-TERM " + m_Run.Id).WaitForExit();
        m_Run.WaitForExit(60000);
        Directory.Delete(Root, true);
    }
}
