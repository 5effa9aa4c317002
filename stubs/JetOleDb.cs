// 替身：代替 IBVDBHelper 连接字符串所指的 Jet OLE DB 提供程序（Mono 未实现 System.Data.OleDb），
// 连接交给 Mono.Data.Sqlite：此处的 data.dat 是 SQLite 文件。
// JetOleDbModule 由 Web.config 的 httpModules 加载，把提供程序表中 System.Data.OleDb 一行换成 JetOleDbFactory。
using System.Data;
using System.Data.Common;
using System.Reflection;
using System.Web;
using Mono.Data.Sqlite;

/// <summary>
/// System.Data.OleDb 的替身工厂
/// </summary>
public sealed class JetOleDbFactory : DbProviderFactory
{
    public static readonly JetOleDbFactory Instance = new JetOleDbFactory();

    public override DbConnection CreateConnection()
    {
        return new SqliteConnection();
    }
}

/// <summary>
/// 安装 JetOleDbFactory 的 HTTP 模块
/// </summary>
public class JetOleDbModule : IHttpModule
{
    private const string OLEDB = "System.Data.OleDb";

    public void Init(HttpApplication context)
    {
        DbProviderFactories.GetFactoryClasses();
        DataTable table = (DataTable)typeof(DbProviderFactories).GetField("_providerTable", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
        string factoryType = typeof(JetOleDbFactory).AssemblyQualifiedName;
        lock (table)
        {
            DataRow row = table.Rows.Find(OLEDB);
            if ((string)row[3] == factoryType)
            {
                return;
            }
            object[] values = row.ItemArray;
            values[3] = factoryType;
            table.Rows.Remove(row);
            table.Rows.Add(values);
        }
    }

    public void Dispose()
    {
    }
}
