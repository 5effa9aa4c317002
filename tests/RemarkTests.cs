using System.Net;
using Xunit;

[Collection("site")]
public class RemarkTests
{
    private readonly Site m_Site;

    public RemarkTests(Site site)
    {
        m_Site = site;
    }

    private static string Remark(string code, string title)
    {
        return "<RowItem><SaveTime>2026-12-10</SaveTime><HtmlContent>&lt;p&gt;" + title + "&lt;/p&gt;</HtmlContent><RemarkCode>" + code
            + "</RemarkCode><TextContent>" + title + "</TextContent><Title>" + title + "</Title><ObjId>DMC-1</ObjId></RowItem>";
    }

    [Fact]
    public void RemarkImportLandsInDataDat()
    {
        m_Site.Sql("delete from Remark");
        string package = m_Site.Package("Data/Remark", "remarks.zip", "IdentInfo.xml", Site.Ident("RemarkType"),
            "RemarkExportInfo.xml", "<DataList><Remark>" + Remark("R1", "一") + Remark("R2", "二") + "</Remark></DataList>");

        (HttpStatusCode status, string body) = m_Site.Service("RemarkImport", "IsConver=false&FileName=" + package);

        Assert.Equal(HttpStatusCode.OK, status);
        Assert.Contains("true", body);
        Assert.Equal(new[] { "R1 一", "R2 二" }, m_Site.Sql("select RemarkCode || ' ' || Title from Remark order by RemarkCode"));
    }
}
