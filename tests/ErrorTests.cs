/*
 * Drives the import services and the manager page into their failure paths and checks the status
 * 500 and message each returns. Packages come from Site.Package, and SQLite triggers make inserts
 * or deletes abort. Every test that changes shared state (the Version table, a trigger, the
 * App_Data folder) restores it in a finally block, so later tests on the same site still work.
 */
using System.IO;
using System.Net;
using Xunit;

[Collection("site")]
public class ErrorTests
{
    private const string EMPTYREMARKS = "<DataList><Remark/></DataList>";
    private readonly Site m_Site;

    public ErrorTests(Site site)
    {
        m_Site = site;
    }

    /// <summary>
    /// Posts an import without replacement, requires status 500 and returns the body so the caller
    /// can look for the message.
    /// </summary>
    private string Refused(string method, string package)
    {
        return m_Site.Service(method, package, false, HttpStatusCode.InternalServerError);
    }

    [Theory]
    [InlineData("CommentImport", "Data/Comment")]
    [InlineData("RemarkImport", "Data/Remark")]
    [InlineData("SystemRestore", "Data/Backup")]
    [InlineData("UpdateDataImport", "Data/Upgrade")]
    public void APackageOfAnotherKindIsRefused(string method, string folder)
    {
        // The package holds only an identity of kind UpgradeType; each listed import,
        // UpdateDataImport included, is expected to reject it with the format error.
        string package = m_Site.Package(folder, "其他.zip", "IdentInfo.xml", Site.Ident("UpgradeType"));

        Assert.Contains("请确保导入的包格式正确！", Refused(method, package));
    }

    [Fact]
    public void APackageAboveTheDatabaseVersionIsRefused()
    {
        // Version 1 against a package declaring MdbVersion 2 makes the package newer than the
        // database; finally empties Version again.
        m_Site.Sql("delete from Version; insert into Version values (1)");
        try
        {
            string package = m_Site.Package("Data/Remark", "新版本.zip", "IdentInfo.xml", Site.Ident("RemarkType", 2), "RemarkExportInfo.xml", EMPTYREMARKS);

            Assert.Contains("导入的数据版本必须小于或等于当前系统的版本", Refused("RemarkImport", package));
        }
        finally
        {
            m_Site.Sql("delete from Version");
        }
    }

    [Fact]
    public void ACommentPackageWithoutItsExportInfoIsRefused()
    {
        string package = m_Site.Package("Data/Comment", "缺文件.zip", "IdentInfo.xml", Site.Ident("CommentType"));

        Assert.Contains("导入数据包中缺少文件CommentExportInfo.xml", Refused("CommentImport", package));
    }

    [Fact]
    public void AnEntryOutsideThePackageFolderIsRefused()
    {
        // The third entry name climbs out with ../; besides the format error, the test checks that
        // no such file appeared in Data/Remark.
        string package = m_Site.Package("Data/Remark", "越界.zip", "IdentInfo.xml", Site.Ident("RemarkType"), "RemarkExportInfo.xml", EMPTYREMARKS, "../越界.txt", "x");

        Assert.Contains("请确保导入的包格式正确！", Refused("RemarkImport", package));
        Assert.False(File.Exists(m_Site.App("Data/Remark/越界.txt")));
    }

    /// <summary>导入方法、包所在文件夹、表、包类型、数据文件、一行数据、失败信息</summary>
    public static readonly TheoryData<string, string, string, string, string, string, string> OneRowPackages = new TheoryData<string, string, string, string, string, string, string>
    {
        { "CommentImport", "Data/Comment", "Comments", "CommentType", "CommentExportInfo.xml", "<DataList><Comments><RowItem><ID>C9</ID></RowItem></Comments></DataList>", "导入意见失败！" },
        { "RemarkImport", "Data/Remark", "Remark", "RemarkType", "RemarkExportInfo.xml", "<DataList><Remark><RowItem><RemarkCode>R9</RemarkCode></RowItem></Remark></DataList>", "导入备注失败！" },
    };

    [Theory]
    [MemberData(nameof(OneRowPackages))]
    public void AnInsertErrorFailsTheImport(string method, string folder, string table, string kind, string info, string rows, string message)
    {
        string package = m_Site.Package(folder, "插入失败.zip", "IdentInfo.xml", Site.Ident(kind), info, rows);
        // A BEFORE INSERT trigger raising abort makes any insert into the table fail, so importing
        // the one-row package must report the failure message.
        m_Site.Sql("create trigger refuse before insert on " + table + " begin select raise(abort, 'refused'); end");
        try
        {
            Assert.Contains(message, Refused(method, package));
        }
        finally
        {
            m_Site.Sql("drop trigger refuse");
        }
    }

    [Theory]
    [MemberData(nameof(OneRowPackages))]
    public void ADeleteErrorFailsTheRecovery(string method, string folder, string table, string kind, string info, string rows, string message)
    {
        string package = m_Site.Package(folder, "删除失败.zip", "IdentInfo.xml", Site.Ident(kind), info, rows);
        // Empties the table and imports once, so the package's row is present before the replacing
        // import.
        m_Site.Sql("delete from " + table);
        m_Site.Service(method, package);
        // The BEFORE DELETE trigger stops the replacing import (IsConver true) from removing the
        // old row, so the import must fail; Assert.Single then shows the table still holds one
        // row.
        m_Site.Sql("create trigger refuse before delete on " + table + " begin select raise(abort, 'refused'); end");
        try
        {
            Assert.Contains(message, m_Site.Service(method, package, true, HttpStatusCode.InternalServerError));
            Assert.Single(m_Site.Sql("select * from " + table));
        }
        finally
        {
            // The trigger is dropped first, because with it in place the delete would be aborted.
            m_Site.Sql("drop trigger refuse; delete from " + table);
        }
    }

    [Fact]
    public void AMissingDataFileIsReportedAsSuch()
    {
        string data = Path.Combine(m_Site.Root, "App_Data");
        // With App_Data moved away data.dat cannot be opened, and the page's response is expected
        // to carry the SQLite open error text.
        Directory.Move(data, data + ".moved");
        try
        {
            Assert.Contains("Unable to open the database file", m_Site.Get("IBVManager.aspx?command=RemarkExport").Content.ReadAsStringAsync().Result);
        }
        finally
        {
            Directory.Move(data + ".moved", data);
        }
    }

    [Fact]
    public void AnEmptyFileNameImportsNothing()
    {
        m_Site.Sql("delete from Remark");

        // An empty FileName is still answered with true and adds no rows.
        Assert.Contains(">true<", m_Site.Service("RemarkImport", ""));
        Assert.Empty(m_Site.Sql("select * from Remark"));
    }
}
