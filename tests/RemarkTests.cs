/*
 * Covers remark exchange in two ways. A hand-built package is uploaded and then imported with and
 * without replacement. A package exported from data.dat is checked for its entries and imported
 * back.
 */
using System.Collections.Generic;
using Xunit;

[Collection("site")]
public class RemarkTests
{
    private readonly Site m_Site;

    public RemarkTests(Site site)
    {
        m_Site = site;
    }

    /// <summary>
    /// Builds one RowItem whose HtmlContent is entity-escaped, so the XML holds the markup as text;
    /// the title also fills TextContent and Title.
    /// </summary>
    private static string Remark(string code, string title)
    {
        return "<RowItem><SaveTime>2026-12-10</SaveTime><HtmlContent>&lt;p&gt;" + title + "&lt;/p&gt;</HtmlContent><RemarkCode>" + code
            + "</RemarkCode><TextContent>" + title + "</TextContent><Title>" + title + "</Title><ObjId>DMC-1</ObjId></RowItem>";
    }

    /// <summary>
    /// Rows come back sorted by code as "code title", which keeps the expected arrays in a fixed
    /// order.
    /// </summary>
    private List<string> Remarks()
    {
        return m_Site.Sql("select RemarkCode || ' ' || Title from Remark order by RemarkCode");
    }

    [Fact]
    public void UploadedRemarkPackageImportsIntoDataDatThenKeepsOrReplaces()
    {
        m_Site.Sql("delete from Remark");
        string package = m_Site.Package("Data", "备注.zip", "IdentInfo.xml", Site.Ident("RemarkType"),
            "RemarkExportInfo.xml", "<DataList><Remark>" + Remark("R1", "一") + Remark("R2", "二") + "</Remark></DataList>");
        // The package is built in Data rather than Data/Remark, so the import below depends on
        // this upload, which answers the plain text true.
        Assert.Equal("true", m_Site.Upload("RemarkExchange", m_Site.App("Data/" + package)));

        Assert.Contains(">true<", m_Site.Service("RemarkImport", package));
        Assert.Equal(new[] { "R1 一", "R2 二" }, Remarks());

        // Only R1 changes locally: without replacement it keeps the local title, and with
        // replacement both rows match the package again.
        m_Site.Sql("update Remark set Title = '本地' where RemarkCode = 'R1'");
        m_Site.Service("RemarkImport", package, false);
        Assert.Equal(new[] { "R1 本地", "R2 二" }, Remarks());
        m_Site.Service("RemarkImport", package, true);
        Assert.Equal(new[] { "R1 一", "R2 二" }, Remarks());
    }

    [Fact]
    public void RemarkExportCarriesTheRemarksQuotesIncluded()
    {
        // Puts a quote in the title and raw markup in HtmlContent, so the round trip checks that
        // both come back unchanged.
        m_Site.Sql("delete from Remark; insert into Remark(Title, SaveTime, HtmlContent, TextContent, RemarkCode, ObjId) values ('it''s', '2026-12-10', '<p>x</p>', 'x', 'R7', 'DMC-7')");

        string package = m_Site.Manager("RemarkExport");

        Dictionary<string, string> entries = Site.Entries(m_Site.App("Data/Remark/" + package));
        Assert.Contains("<IdentName>RemarkType</IdentName>", entries["IdentInfo.xml"]);
        Assert.Contains("<Title>it's</Title>", entries["RemarkExportInfo.xml"]);
        m_Site.Sql("delete from Remark");
        m_Site.Service("RemarkImport", package);
        Assert.Equal(new[] { "it's <p>x</p> R7 DMC-7" }, m_Site.Sql("select Title || ' ' || HtmlContent || ' ' || RemarkCode || ' ' || ObjId from Remark"));
    }
}
