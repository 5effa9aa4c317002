/*
 * Checks two things: that Download.aspx serves a package whole or from a Range header, and that an
 * export adds one Item to the interchange log.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Xml.Linq;
using Xunit;

[Collection("site")]
public class DownloadAndLogTests
{
    private readonly Site m_Site;

    public DownloadAndLogTests(Site site)
    {
        m_Site = site;
    }

    [Fact]
    public void DownloadServesThePackageWholeAndFromARange()
    {
        // Uses 30000 bytes repeating 0 to 255, so any offset error in a partial answer shows up as
        // a content mismatch.
        byte[] data = Enumerable.Range(0, 30000).Select(i => (byte)i).ToArray();
        Directory.CreateDirectory(m_Site.App("Data/Remark"));
        File.WriteAllBytes(m_Site.App("Data/Remark/下载.zip"), data);
        string url = "Download.aspx?DataExchangeKind=RemarkExchange&FileName=" + Uri.EscapeDataString("下载.zip");

        HttpResponseMessage whole = m_Site.Get(url);
        Assert.Equal(HttpStatusCode.OK, whole.StatusCode);
        Assert.Equal(data, whole.Content.ReadAsByteArrayAsync().Result);

        foreach (string range in new[] { "bytes=1000-", "bytes=1000-1999" })
        {
            HttpResponseMessage part = m_Site.Get(url, range);
            Assert.Equal(HttpStatusCode.PartialContent, part.StatusCode);
            // Both the open range and the one ending at 1999 are expected to return bytes 1000 to
            // 29999 of 30000, that is 29000 bytes.
            Assert.Equal("bytes 1000-29999/30000", part.Content.Headers.ContentRange.ToString());
            Assert.Equal(data.Skip(1000), part.Content.ReadAsByteArrayAsync().Result);
        }

        // Inserting missing before the name points at a file that does not exist, which the page
        // answers with status 500.
        Assert.Equal(HttpStatusCode.InternalServerError, m_Site.Get(url.Replace("FileName=", "FileName=missing")).StatusCode);
    }

    [Fact]
    public void EachExchangeAddsAnItemToTheLog()
    {
        string log = m_Site.App("Data/Log/InterChangeLog.xml");
        // The log may be absent or may already hold items from earlier tests, so the count is
        // taken before the export.
        int before = File.Exists(log) ? XDocument.Load(log).Root.Elements("Item").Count() : 0;

        m_Site.Manager("RemarkExport");

        XElement[] items = XDocument.Load(log).Root.Elements("Item").ToArray();
        Assert.Equal(before + 1, items.Length);
        Assert.Equal("admin 导出备注", items.Last().Element("User").Value + " " + items.Last().Element("Message").Value);
    }
}
