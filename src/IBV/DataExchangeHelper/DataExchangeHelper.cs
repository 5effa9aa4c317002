/// <summary>
/// 导出和导入相关的类
/// </summary>
public class DataExchangeInfo
{
    public string FileName
    {
        set { m_FileName = value; }
        get { return m_FileName; }
    }

    public string CommandName
    {
        set { m_CommandName = value; }
        get { return m_CommandName; }
    }

    public string CommandText
    {
        set { m_CommandText = value; }
        get { return m_CommandText; }
    }

    /// <summary>
    /// Each backing field starts as an empty string, so a new DataExchangeInfo never returns null
    /// unless a caller assigns null.
    /// </summary>
    private string m_FileName = string.Empty;
    private string m_CommandName = string.Empty;
    private string m_CommandText = string.Empty;
}

/// <summary>
/// 数据交换的类型
/// </summary>
public enum DataExchangeKind
{
    /// <summary>
    /// ZipFileHelper maps each kind to its own marker string written into packages. Backup, restore
    /// and system update all use SystemExchange.
    /// </summary>
    CommentExchange = 0,
    RemarkExchange = 1,
    UpgradeExchange = 2,
    SystemExchange = 3,
}
