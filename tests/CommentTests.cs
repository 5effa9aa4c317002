/*
 * Runs the comment exchange from start to finish against the running site. The constructor seeds
 * one row each in Comments, Crefs and Refcattachs, and puts the matching attachment file in
 * Comment/docs. Each test then exports a package through IBVManager.aspx and checks either the
 * package's zip entries or what the CommentImport service writes back. xUnit creates a new class
 * instance per test, so this seeding runs before every test.
 */
using System.Collections.Generic;
using System.IO;
using Xunit;

[Collection("site")]
public class CommentTests
{
    /// <summary>
    /// The export test expects this name both as the packed Path element and as the zip entry name
    /// of the attachment's contents.
    /// </summary>
    private const string ATTACHMENT = "COM-M-S-2026-001-q-1.txt";
    private readonly Site m_Site;
    private readonly string m_Docs;

    public CommentTests(Site site)
    {
        m_Site = site;
        m_Docs = Path.Combine(site.Root, "Comment", "docs");
        // The title it''s is an SQL-escaped single quote, so both tests also check that the quote
        // survives export and import unchanged.
        m_Site.Sql("delete from Comments; delete from Crefs; delete from Refcattachs;"
            + "insert into Comments values ('C1', '', 'M', 'S', '2026', '001', 'q', 'it''s', '2026-12-10', 'zh', 'CN', '企业', '北京', 'CN', '1', '2', '0', '1', '内容', '1');"
            + "insert into Crefs(CID, DMC, Title, ObjectType, Issno, Lang, ObjectDate) values ('C1', 'DMC-1', '标题', 'dm', '001', 'zh', '2026-12-01');"
            + "insert into Refcattachs(CID, FileName, ExtFilename, Path) values ('C1', 'COM-M-S-2026-001-q-1', 'txt', '" + ATTACHMENT + "')");
        // Comment/docs must already exist under the root, because Directory.Delete throws when the
        // folder is missing; emptying it leaves only the one attachment.
        Directory.Delete(m_Docs, true);
        Directory.CreateDirectory(m_Docs);
        File.WriteAllText(Path.Combine(m_Docs, ATTACHMENT), "附件");
    }

    [Fact]
    public void CommentExportPacksCommentsReferencesAndAttachments()
    {
        string package = m_Site.Manager("CommentExport");

        // The manager command answers with the package name, which is relative to Data/Comment.
        Dictionary<string, string> entries = Site.Entries(m_Site.App("Data/Comment/" + package));
        Assert.Contains("<IdentName>CommentType</IdentName>", entries["IdentInfo.xml"]);
        string info = entries["CommentExportInfo.xml"];
        Assert.Contains("<ctitle>it's</ctitle>", info);
        Assert.Contains("<DMC>DMC-1</DMC>", info);
        Assert.Contains("<Path>" + ATTACHMENT + "</Path>", info);
        Assert.Equal("附件", entries[ATTACHMENT]);
    }

    [Fact]
    public void CommentImportBringsBackCommentsThenKeepsOrReplaces()
    {
        string package = m_Site.Manager("CommentExport");
        // Clears all three tables and the attachment, so everything asserted next can only have
        // come from the package.
        m_Site.Sql("delete from Comments; delete from Crefs; delete from Refcattachs");
        File.Delete(Path.Combine(m_Docs, ATTACHMENT));

        m_Site.Service("CommentImport", package);

        Assert.Equal(new[] { "C1 it's 内容" }, m_Site.Sql("select ID || ' ' || ctitle || ' ' || ccontent from Comments"));
        Assert.Equal(new[] { "C1 DMC-1 2026-12-01" }, m_Site.Sql("select CID || ' ' || DMC || ' ' || ObjectDate from Crefs"));
        // The imported Path is not the bare exported name but a path under the site root, doubled
        // separators included.
        Assert.Equal(new[] { "C1 " + m_Site.Root + "/Comment//docs//" + ATTACHMENT }, m_Site.Sql("select CID || ' ' || Path from Refcattachs"));
        Assert.Equal("附件", File.ReadAllText(Path.Combine(m_Docs, ATTACHMENT)));

        m_Site.Sql("update Comments set ctitle = '本地'");
        // With IsConver false the existing comment keeps its local title; with true the packaged
        // title replaces it.
        m_Site.Service("CommentImport", package, false);
        Assert.Equal(new[] { "本地" }, m_Site.Sql("select ctitle from Comments"));
        m_Site.Service("CommentImport", package, true);
        Assert.Equal(new[] { "it's" }, m_Site.Sql("select ctitle from Comments"));
        // Replacing leaves exactly one reference row and one attachment row, not duplicates.
        Assert.Equal(new[] { "1 1" }, m_Site.Sql("select (select count(*) from Crefs) || ' ' || (select count(*) from Refcattachs)"));
    }
}
