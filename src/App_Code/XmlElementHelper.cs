/*
 * Reads the text of a named child element and returns an empty string when the child is missing or
 * empty, so callers never get null.
 */
using System.Xml;

/// <summary>
/// XML帮助类
/// </summary>
public class XmlElementHelper
{
    /// <summary>
    /// 获取节点子节点值
    /// </summary>
    /// <param name="node"></param>
    /// <param name="name"></param>
    /// <returns></returns>
    public static string GetChildTextByName(XmlNode node, string name)
    {
        // The name is evaluated as an XPath relative to node, and the first match wins.
        XmlNode tempNode = node.SelectSingleNode(name);
        if (tempNode != null)
        {
            if (!string.IsNullOrEmpty(tempNode.InnerText))
            {
                return tempNode.InnerText;
            }
            return string.Empty;
        }
        return string.Empty;
    }
}
