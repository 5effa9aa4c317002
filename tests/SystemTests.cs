/*
 * Covers backup and restore, the update package, a backup whose zip cannot be written and deleting
 * an update package. Each test writes files under the site root and checks data.dat and the
 * folders after the call.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using Xunit;

[Collection("site")]
public class SystemTests
{
    private readonly Site m_Site;

    public SystemTests(Site site)
    {
        m_Site = site;
    }

    private void Write(string path, string text)
    {
        // Paths are relative to Root, not the application folder, because App_Data, Comment, xml
        // and IsoView_rl sit there.
        path = Path.Combine(m_Site.Root, path);
        Directory.CreateDirectory(Path.GetDirectoryName(path));
        File.WriteAllText(path, text);
    }

    [Fact]
    public void RestoreBringsBackDataAndAttachmentsOfTheBackup()
    {
        string docs = Path.Combine(m_Site.Root, "Comment", "docs");
        m_Site.Sql("delete from Remark; insert into Remark(Title, RemarkCode) values ('备份前', 'R1')");
        // Emptying Comment/docs before writing a.txt means the backup holds that one attachment.
        Directory.Delete(docs, true);
        Write("Comment/docs/a.txt", "a");
        string package = m_Site.Manager("Backup");
        // Changes both data and attachments after the backup; the restore must bring back R1 and
        // a.txt and leave no b.txt.
        m_Site.Sql("delete from Remark; insert into Remark(Title, RemarkCode) values ('备份后', 'R2')");
        File.Delete(Path.Combine(docs, "a.txt"));
        Write("Comment/docs/b.txt", "b");

        m_Site.Service("SystemRestore", package);

        Assert.Equal(new[] { "R1 备份前" }, m_Site.Sql("select RemarkCode || ' ' || Title from Remark"));
        Assert.Equal(new[] { "a.txt" }, Directory.GetFiles(docs).Select(Path.GetFileName));
    }

    [Fact]
    public void UpdatePackageCarriesDataDatAndReplacesDmcDirectory()
    {
        m_Site.Sql("delete from DMCDirectory; insert into DMCDirectory values ('DMC-A', 'a')");
        Write("App_Data/cache/x.txt", "x");
        Write("IsoView_rl/i.txt", "i");
        Write("Comment/docs/c.txt", "c");
        Write("xml/d.xml", "<d/>");
        // Files in App_Data/cache, IsoView_rl and Comment must stay out of the update package, xml
        // must go in, and the database travels as App_Data/SystemExchange-data.dat rather than
        // data.dat.
        string package = m_Site.Manager("UpdateDataExport");

        string[] entries = Site.Entries(m_Site.App("Data/Upgrade/" + package)).Keys.ToArray();
        Assert.Contains("App_Data/SystemExchange-data.dat", entries);
        Assert.Contains("xml/d.xml", entries);
        Assert.DoesNotContain(entries, e => e == "App_Data/data.dat" || e.StartsWith("App_Data/cache") || e.StartsWith("IsoView_rl") || e.StartsWith("Comment"));

        m_Site.Sql("delete from DMCDirectory; insert into DMCDirectory values ('DMC-B', 'b')");
        // The import restores the exported DMCDirectory row over the later change and leaves no
        // SystemExchange-data.dat behind in App_Data.
        m_Site.Service("UpdateDataImport", package);
        Assert.Equal(new[] { "DMC-A a" }, m_Site.Sql("select DMC || ' ' || Directory from DMCDirectory"));
        Assert.False(File.Exists(Path.Combine(m_Site.Root, "App_Data", "SystemExchange-data.dat")));
    }

    [Fact]
    public void ABackupWhosePackageCannotBeWrittenFails()
    {
        // Names follow yyyyMMddHHmmss for the next 30 seconds, so every backup name the request
        // could pick is already taken by a folder and compression fails.
        string[] packages = Enumerable.Range(0, 30).Select(i => m_Site.App("Data/Backup/系统备份-" + DateTime.Now.AddSeconds(i).ToString("yyyyMMddHHmmss") + ".zip")).ToArray();
        foreach (string package in packages)
        {
            // File.Delete does nothing when the file is absent, so this only clears an earlier
            // backup of the same name.
            File.Delete(package);
            Directory.CreateDirectory(package);
        }
        try
        {
            HttpResponseMessage response = m_Site.Get("IBVManager.aspx?command=Backup");

            Assert.Equal(HttpStatusCode.InternalServerError, response.StatusCode);
            Assert.Contains("数据包压缩失败！", response.Content.ReadAsStringAsync().Result);
        }
        finally
        {
            foreach (string package in packages)
            {
                Directory.Delete(package);
            }
        }
    }

    [Fact]
    public void DelRemovesAnUpdatePackage()
    {
        Directory.CreateDirectory(m_Site.App("Data/Upgrade"));
        File.WriteAllText(m_Site.App("Data/Upgrade/旧升级包.zip"), "x");

        // Del gets the file name through base64 and answers true after removing it from
        // Data/Upgrade.
        Assert.Equal("true", m_Site.Manager("Del", "旧升级包.zip"));
        Assert.False(File.Exists(m_Site.App("Data/Upgrade/旧升级包.zip")));
    }
}
