/*
 * Plain data containers for a comment record and the objects and attachments it refers to. Only
 * CommentElement is marked serializable, and the shown code gives none of them any behaviour.
 */
using System;
using System.Collections.Generic;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;

#region 定义需要上传的文件节点
 [Serializable]
 public struct CommentElement
 {
    public string ID;
    public string parentID;
    public string modelic;
    public string sendid;
    public string diyear;
    public string seqnum;
    public string ctype;
    public string ctitle;
    public string issdate;
    public string language;
    public string languageCountry;
    public string entname;
    public string city;
    public string country;
    public string security;
    public string priority;
    public string response;
    public string crefs;
    public string ccontent;
    public string refcattach;
    public string ccode;
    /// <summary>
    /// Because CommentElement is a struct, copies of a value share these two List references, so an
    /// item added through one copy is seen through the other. A default-constructed value leaves
    /// both lists null.
    /// </summary>
    public List<RefObject> RefObjList;
    public List<Refcattach> RefAttachList;
 }
#endregion
#region 定义引用对象结构
public struct RefObject
{
    public string ID;
    public string CID;
    public string DMC;
    public string Title;
    public string ObjectType;
    public string Issno;
    public string Lang;
    public string ObjectDate;
}
#endregion
#region 定义引用附件结构
public struct Refcattach
{
    public string ID;
    public string CID;
    public string FileName;
    public string ExtFileName;
    public string Path;
}
#endregion
