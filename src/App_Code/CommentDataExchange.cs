/*
 * Moves comment records, their data references and their attachments between installations as a
 * zip package. Export reads the Comments, Crefs and Refcattachs tables and writes them to one XML
 * file. It copies every file from the local Comment//docs folder next to that XML file and
 * compresses the folder with ZipFileHelper. Import unzips such a package into a temporary folder,
 * checks the version and rebuilds each comment with its child rows by matching CID to the comment
 * ID. It then inserts the comments through AddComment, AddRefObject and AddRefAttach, either
 * skipping existing ones or, in recovery mode, deleting them first. Each database method opens its
 * own DBHelper and disposes it in a finally block.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Data;
using System.IO;
using C1.C1Zip;
using System.Xml;
using System.Xml.Linq;
using IBVService;

/// <summary>
/// CommentDataExchange 的摘要说明
/// </summary>
public class CommentDataExchange
{
    #region 属性

    /// <summary>
    /// Name of the XML file inside the package; Export writes it at the package root and Import
    /// throws if the unzipped package lacks it.
    /// </summary>
    private const string COMMENTEXPORTINFO = "CommentExportInfo.xml";
    private static CommentDataExchange m_Instance;
	
    /// <summary>
    /// Lazily created shared instance: the first read builds it and every later read returns the
    /// same object; the class keeps no other per-instance state.
    /// </summary>
    public static CommentDataExchange Instance
    {
        get
        {
            if (m_Instance == null)
            {
                m_Instance = new CommentDataExchange();
            }

            return m_Instance;
        }
    }

    #endregion

    #region 导出方法

    /// <summary>
    /// Builds the package in a fresh GUID folder under the export temp directory and zips it into
    /// that same temp directory. It returns only the zip's file name, not its full path, so callers
    /// must combine it with COMEXPORTTEMP themselves.
    /// </summary>
    public string Export()
    {
        //获取所有意见
        List<CommentElement> allComments = GetAllCommentElements();
        //获取所有附件数据
        List<Refcattach> allCommentAttaches = GetAllCommentRefAttaches();
        //获取所有数据参考
        List<RefObject> allRefObjects = GetAllCommentRefObjects();

        List<XElement> allComXelments = new List<XElement>();
        List<XElement> allRefAttachXelments = new List<XElement>();
        List<XElement> allRefObjXelments = new List<XElement>();

        foreach (CommentElement com in allComments)
        {
            XElement comEle = GetCommentElement(com);
            if (comEle != null)
            {
                allComXelments.Add(comEle);
            }
        }

        foreach (Refcattach refAttach in allCommentAttaches)
        {
            XElement refAttachEle = GetRefAttachElement(refAttach);
            if (refAttachEle != null)
            {
                allRefAttachXelments.Add(refAttachEle);
            }
        }

        foreach (RefObject refObj in allRefObjects)
        {
            XElement refObjEle = GetRefObjectElement(refObj);
            if (refObjEle != null)
            {
                allRefObjXelments.Add(refObjEle);
            }
        }

        // Root layout DataList/Comments, DataList/Crefs and DataList/Refcattachs, each holding
        // RowItem children; Import's XPath queries depend on exactly these element names.
        XElement exportEle = new XElement("DataList",
            new XElement("Comments", allComXelments.ToArray()),
             new XElement("Crefs", allRefObjXelments.ToArray()),
            new XElement("Refcattachs", allRefAttachXelments.ToArray()));

        //产生随机数GUID
        Guid info = Guid.NewGuid();
        //意见导出信息打包的相对路径
        string directoryPath = Path.Combine(DirectoryHelper.ServerPath, DirectoryHelper.COMEXPORTTEMP);
        // A new GUID per call keeps concurrent or repeated exports from writing into the same
        // working folder.
        directoryPath = Path.Combine(directoryPath, info.ToString());
        //如果该目录不存在，则创建
        if (!Directory.Exists(directoryPath))
        {
            Directory.CreateDirectory(directoryPath);
        }

        exportEle.Save(Path.Combine(directoryPath, COMMENTEXPORTINFO));

        // The whole attachment folder is packaged, not only the files named in Refcattachs; only
        // top-level files are taken and subfolders are not copied.
        string attachPath = Path.Combine(DirectoryHelper.IBVPath, "Comment//docs");
        string[] attachFiles = Directory.GetFiles(attachPath);

        FileInfo attFile = null;

        string fileDestPath = string.Empty;

        foreach (string file in attachFiles)
        {
            fileDestPath = Path.Combine(directoryPath, Path.GetFileName(file));
            // The destination folder was just created under a new GUID, so copying without
            // overwrite does not collide.
            File.Copy(file, fileDestPath);
            attFile = new FileInfo(fileDestPath);
            // Read-only attributes are cleared on the copies so the recursive Directory.Delete
            // below can remove the working folder.
            attFile.Attributes = FileAttributes.Normal;
        }

        // The archive name carries a yyyyMMddHHmmss stamp of the local time, so the name only
        // changes from one second to the next.
        string fileName = string.Format("意见导出-{0}.zip", DateTime.Now.ToString("yyyyMMddHHmmss"));
        string destPath = Path.Combine(DirectoryHelper.ServerPath, DirectoryHelper.COMEXPORTTEMP);
        fileName = Path.Combine(destPath, fileName);

        bool compressed = ZipFileHelper.CompressDirectory(directoryPath, fileName, DataExchangeKind.CommentExchange);

        // The working folder is removed whether or not compression worked, and this happens before
        // the failure is thrown, so a failed export leaves no unpacked files behind.
        if (Directory.Exists(directoryPath))
        {
            Directory.Delete(directoryPath, true);
        }
        if (!compressed)
        {
            throw new Exception("数据包压缩失败！");
        }

        InterChangeLogger.Instance.WriteLog("导出意见");

        //返回临时压缩包,挂载到ZIP文件上
        return Path.GetFileName(fileName);
    }

    #endregion

    #region 导入方法
    /// <summary>
    /// Imports a package that must already sit in the import temp directory; any folder part of
    /// zipFile is dropped and only its file name is used. With isRecovery false, comments that
    /// already exist (same five key fields) are skipped; with isRecovery true, matching stored
    /// comments are deleted and every packaged comment is inserted. An empty or null zipFile
    /// returns without doing anything.
    /// </summary>
    public void Import(bool isRecovery, string zipFile)
    {
        if (string.IsNullOrEmpty(zipFile))
        {
            return;
        }

        Guid unzipResult = Guid.NewGuid();
        string destinationPath = Path.Combine(DirectoryHelper.ServerPath, DirectoryHelper.COMIMPORTTEMP);
        try
        {
            zipFile = Path.Combine(destinationPath, Path.GetFileName(zipFile));
            // Unpacks into a GUID subfolder, so parallel imports do not share files; the finally
            // block removes this subfolder but leaves the zip itself in place.
            destinationPath = Path.Combine(destinationPath, unzipResult.ToString());
            if (!File.Exists(destinationPath))
            {
                Directory.CreateDirectory(destinationPath);
            }

            if (ZipFileHelper.DecompressDirectory(zipFile, destinationPath, DataExchangeKind.CommentExchange))
            {
                // The version check runs before any XML is read, so a package from a newer system
                // is rejected without touching the database.
                if (!DataIdentInfo.IsDirectoryValidVersion(destinationPath))
                {
                    throw new Exception("导入的数据版本必须小于或等于当前系统的版本");
                }

                string comExportFile = Path.Combine(destinationPath, COMMENTEXPORTINFO);

                if (!File.Exists(comExportFile))
                {
                    throw new Exception(string.Format("导入数据包中缺少文件{0}", COMMENTEXPORTINFO));
                }

                XmlDocument xmlDoc = new XmlDocument();
                xmlDoc.Load(comExportFile);

                // These queries mirror the layout Export writes; a package with other element
                // names yields empty lists and imports nothing.
                XmlNodeList comElementList = xmlDoc.SelectNodes(".//Comments/RowItem");
                XmlNodeList refObjEleList = xmlDoc.SelectNodes(".//Crefs/RowItem");
                XmlNodeList refAttachEleList = xmlDoc.SelectNodes(".//Refcattachs/RowItem");

                //读取所有的意见
                Dictionary<string, CommentElement> commentDic = new Dictionary<string, CommentElement>();

                XmlElement comEle = null;
                CommentElement comElement;

                foreach (XmlNode comNode in comElementList)
                {
                    comEle = comNode as XmlElement;
                    comElement = ParseCommentRowItem(comEle);

                    // Comments are keyed by their exported ID, and if an ID appears twice only the
                    // first RowItem is kept.
                    if (!commentDic.ContainsKey(comElement.ID))
                    {
                        commentDic.Add(comElement.ID, comElement);
                    }
                }

                //读取所有的数据参考

                XmlElement refObjEle = null;
                RefObject refObj;
                CommentElement relComElement;

                foreach (XmlNode refObjNode in refObjEleList)
                {
                    refObjEle = refObjNode as XmlElement;
                    refObj = ParseRefObjectRowItem(refObjEle);

                    // A reference whose CID matches no comment ID in the package is dropped, not
                    // imported on its own.
                    if (commentDic.ContainsKey(refObj.CID))
                    {
                        relComElement = commentDic[refObj.CID];
                        relComElement.RefObjList.Add(refObj);
                    }
                }

                //读取所有的附件

                XmlElement refAttachEle = null;
                Refcattach refAttach;

                foreach (XmlNode refattachNode in refAttachEleList)
                {
                    refAttachEle = refattachNode as XmlElement;
                    refAttach = ParseRefAttachRowItem(refAttachEle);

                    // Attachments are attached the same way; unmatched CIDs are ignored.
                    if (commentDic.ContainsKey(refAttach.CID))
                    {
                        relComElement = commentDic[refAttach.CID];
                        relComElement.RefAttachList.Add(refAttach);
                    }
                }
                //如果是恢复操作，先删除入库以后产生的意见，然后再进行导入操作
                if (isRecovery)
                {
                    // Every packaged comment is deleted from the database first, together with its
                    // stored references and attachment files; the first failure aborts the import
                    // with an exception.
                    foreach (CommentElement comele in commentDic.Values)
                    {
                        if (!DeleteComment(comele))
                        {
                            throw new Exception("导入意见失败！");
                        }
                    }
                }

                foreach (CommentElement comele in commentDic.Values)
                {
                    // In recovery mode the existence check is skipped, because the matching rows
                    // were just deleted above.
                    if (isRecovery || !IsExistComment(comele))
                    {
                        ImportSingleComment(destinationPath, comele);
                    }
                }
                InterChangeLogger.Instance.WriteLog("导入意见");
            }
            else
            {
                throw new Exception("请确保导入的包格式正确！");
            }
        }
        catch (Exception ex)
        {
            throw ex;
        }
        finally
        {
            //删除临时文件
            if (!string.IsNullOrEmpty(destinationPath) && Directory.Exists(destinationPath))
            {
                // The unpacked folder is always deleted, both after success and after any
                // exception.
                Directory.Delete(destinationPath, true);
            }
        }
    }

    /// <summary>
    /// Writes one comment, then its references, then its attachments, in that order; the first
    /// insert that reports false stops the import with an exception. attachDirectory is the
    /// unpacked folder that AddRefAttach copies files from.
    /// </summary>
    private void ImportSingleComment(string attachDirectory, CommentElement com)
    {
        if (!AddComment(com))
        {
            throw new Exception("导入意见失败！");
        }

        foreach (RefObject refObj in com.RefObjList)
        {
            if (!AddRefObject(refObj))
            {
                throw new Exception("导入意见失败！");
            }
        }

        foreach (Refcattach refAttach in com.RefAttachList)
        {
            if (!AddRefAttach(refAttach, com, attachDirectory))
            {
                throw new Exception("导入意见失败！");
            }
        }
    }
    #endregion

    #region Xelement的操作

    /// <summary>
    /// 意见转DOM树
    /// </summary>
    /// <param name="com"></param>
    /// <returns></returns>
    private XElement GetCommentElement(CommentElement com)
    {
        // The element names here must match those read in ParseCommentRowItem; the language
        // property is stored under "clanguage". The computed ccode is not written, since import
        // rebuilds it from its parts.
        XElement retEle = new XElement("RowItem",
            new XElement("ID", com.ID),
            new XElement("parentID", com.parentID),
            new XElement("modelic", com.modelic),
                new XElement("sendid", com.sendid),
                new XElement("diyear", com.diyear),
                new XElement("seqnum", com.seqnum),
                new XElement("ctype", com.ctype),
                new XElement("ctitle", com.ctitle),
                new XElement("issdate", com.issdate),
                new XElement("clanguage", com.language),
                new XElement("clanguageCountry", com.languageCountry),
                new XElement("entname", com.entname),
                new XElement("city", com.city),
                new XElement("country", com.country),
                new XElement("security", com.security),
                new XElement("priority", com.priority),
                new XElement("response", com.response),
                new XElement("crefs", com.crefs),
                new XElement("ccontent", com.ccontent),
                new XElement("refcattach", com.refcattach));
        return retEle;
    }

    private XElement GetRefObjectElement(RefObject refObj)
    {
        // One RowItem per reference; CID carries the owning comment's ID and is what Import uses
        // to regroup references under comments.
        XElement retEle = new XElement("RowItem",
            new XElement("ID", refObj.ID),
            new XElement("CID", refObj.CID),
            new XElement("DMC", refObj.DMC),
            new XElement("Title", refObj.Title),
            new XElement("ObjectType", refObj.ObjectType),
            new XElement("ObjectDate", refObj.ObjectDate),
            new XElement("Lang", refObj.Lang),
            new XElement("Issno", refObj.Issno));
        return retEle;
    }

    private XElement GetRefAttachElement(Refcattach attach)
    {
        // Path is written as stored in the database; on import only its file-name part is kept.
        XElement retEle = new XElement("RowItem",
            new XElement("ID", attach.ID),
            new XElement("CID", attach.CID),
            new XElement("FileName", attach.FileName),
            new XElement("ExtFilename", attach.ExtFileName),
            new XElement("Path", attach.Path));
        return retEle;
    }
    #endregion

    #region  XmlElement的操作

    /// <summary>
    /// Rebuilds a CommentElement from one RowItem and gives it empty child lists, which Import
    /// fills afterwards from the Crefs and Refcattachs sections.
    /// </summary>
    private CommentElement ParseCommentRowItem(XmlElement ele)
    {
        CommentElement comEle = new CommentElement();

        comEle.ID = XmlElementHelper.GetChildTextByName(ele, "ID");
        comEle.parentID = XmlElementHelper.GetChildTextByName(ele, "parentID");
        comEle.modelic = XmlElementHelper.GetChildTextByName(ele, "modelic");
        comEle.sendid = XmlElementHelper.GetChildTextByName(ele, "sendid");
        comEle.diyear = XmlElementHelper.GetChildTextByName(ele, "diyear");
        comEle.seqnum = XmlElementHelper.GetChildTextByName(ele, "seqnum");
        comEle.ctype = XmlElementHelper.GetChildTextByName(ele, "ctype");
        comEle.ctitle = XmlElementHelper.GetChildTextByName(ele, "ctitle");
        comEle.issdate = XmlElementHelper.GetChildTextByName(ele, "issdate");
        comEle.language = XmlElementHelper.GetChildTextByName(ele, "clanguage");
        comEle.languageCountry = XmlElementHelper.GetChildTextByName(ele, "clanguageCountry");
        comEle.entname = XmlElementHelper.GetChildTextByName(ele, "entname");
        comEle.city = XmlElementHelper.GetChildTextByName(ele, "city");
        comEle.country = XmlElementHelper.GetChildTextByName(ele, "country");
        comEle.security = XmlElementHelper.GetChildTextByName(ele, "security");
        comEle.priority = XmlElementHelper.GetChildTextByName(ele, "priority");
        comEle.response = XmlElementHelper.GetChildTextByName(ele, "response");
        comEle.crefs = XmlElementHelper.GetChildTextByName(ele, "crefs");
        comEle.ccontent = XmlElementHelper.GetChildTextByName(ele, "ccontent");
        comEle.refcattach = XmlElementHelper.GetChildTextByName(ele, "refcattach");

        //初始化
        comEle.RefAttachList = new List<Refcattach>();
        comEle.RefObjList = new List<RefObject>();

        //获取该意见的编号
        if (!string.IsNullOrEmpty(comEle.modelic) && !string.IsNullOrEmpty(comEle.sendid) && !string.IsNullOrEmpty(comEle.diyear) && !string.IsNullOrEmpty(comEle.seqnum) && !string.IsNullOrEmpty(comEle.ctype))
        {
            // ccode joins the five key parts with dashes only when all are non-empty; for example
            // parts "A","B","C","D","E" give "A-B-C-D-E", and if any part is empty ccode is "".
            comEle.ccode = comEle.modelic + "-" + comEle.sendid + "-" + comEle.diyear + "-" + comEle.seqnum + "-" + comEle.ctype;
        }
        else
        {
            comEle.ccode = "";
        }
        return comEle;
    }

    /// <summary>
    /// Reads one reference RowItem into a RefObject; its CID later decides which comment it belongs
    /// to.
    /// </summary>
    private RefObject ParseRefObjectRowItem(XmlElement ele)
    {
        RefObject refObj = new RefObject();
        refObj.ID = XmlElementHelper.GetChildTextByName(ele, "ID");
        refObj.CID = XmlElementHelper.GetChildTextByName(ele, "CID");
        refObj.DMC = XmlElementHelper.GetChildTextByName(ele, "DMC");
        refObj.Title = XmlElementHelper.GetChildTextByName(ele, "Title");
        refObj.ObjectType = XmlElementHelper.GetChildTextByName(ele, "ObjectType");
        refObj.ObjectDate = XmlElementHelper.GetChildTextByName(ele, "ObjectDate ");
        refObj.Lang = XmlElementHelper.GetChildTextByName(ele, "Lang");
        refObj.Issno = XmlElementHelper.GetChildTextByName(ele, "Issno");

        return refObj;
    }

    private Refcattach ParseRefAttachRowItem(XmlElement ele)
    {
        Refcattach refAttach = new Refcattach();
        refAttach.ID = XmlElementHelper.GetChildTextByName(ele, "ID");
        refAttach.CID = XmlElementHelper.GetChildTextByName(ele, "CID");
        refAttach.FileName = XmlElementHelper.GetChildTextByName(ele, "FileName");
        refAttach.ExtFileName = XmlElementHelper.GetChildTextByName(ele, "ExtFilename");
        string path = XmlElementHelper.GetChildTextByName(ele, "Path");
        //验证身份是根据id和文件名来验证的需要去掉路径
        path = Path.GetFileName(path);
        path = Path.Combine(DirectoryHelper.IBVPath, "Comment//docs//" + path);
        refAttach.Path = path;

        return refAttach;
    }
    #endregion

    #region  获取所有意见信息
    /// <summary>
    /// Loads every Comments row; each column is turned into a string with ToString, so a DBNull
    /// column becomes an empty string.
    /// </summary>
    public List<CommentElement> GetAllCommentElements()
    {
        List<CommentElement> retLst = new List<CommentElement>();
        DBHelper ibvDBHelper = IBVDBHelper.GetIBVDBHelper();
        try
        { 
            string strSql = "select * from Comments";
            DataTable dbComs = ibvDBHelper.ExecuteDataTable(strSql);


            foreach (DataRow dr in dbComs.Rows)
            {
                CommentElement comEle = new CommentElement();
                comEle.ID = dr["ID"].ToString();
                comEle.parentID = dr["parentID"].ToString();
                comEle.modelic = dr["modelic"].ToString();
                comEle.sendid = dr["sendid"].ToString();
                comEle.diyear = dr["diyear"].ToString();
                comEle.seqnum = dr["seqnum"].ToString();
                comEle.ctype = dr["ctype"].ToString();
                comEle.ctitle = dr["ctitle"].ToString();
                comEle.issdate = dr["issdate"].ToString();
                comEle.language = dr["clanguage"].ToString();
                comEle.languageCountry = dr["clanguageCountry"].ToString();
                comEle.entname = dr["entname"].ToString();
                comEle.city = dr["city"].ToString();
                comEle.country = dr["country"].ToString();
                comEle.security = dr["security"].ToString();
                comEle.priority = dr["priority"].ToString();
                comEle.response = dr["response"].ToString();
                //获取该意见的编号
                if (!string.IsNullOrEmpty(comEle.modelic) && !string.IsNullOrEmpty(comEle.sendid) && !string.IsNullOrEmpty(comEle.diyear) && !string.IsNullOrEmpty(comEle.seqnum) && !string.IsNullOrEmpty(comEle.ctype))
                {
                    // Same five-part ccode rule as in ParseCommentRowItem, so exported and
                    // imported comments build the same code.
                    comEle.ccode = comEle.modelic + "-" + comEle.sendid + "-" + comEle.diyear + "-" + comEle.seqnum + "-" + comEle.ctype;
                }
                else
                {
                    comEle.ccode = "";
                }
                comEle.crefs = dr["crefs"].ToString();
                comEle.ccontent = dr["ccontent"].ToString();
                comEle.refcattach = dr["refcattach"].ToString();

                retLst.Add(comEle);
            }
        }
        finally
        {
            if (ibvDBHelper != null)
            {
                // Disposed in finally so the connection is released even if the query or a column
                // lookup throws.
                ibvDBHelper.Dispose();
            }
        }
        return retLst;
    }


    /// <summary>
    /// Loads every Crefs row as a RefObject, in the same way as GetAllCommentElements.
    /// </summary>
    public List<RefObject> GetAllCommentRefObjects()
    {
        List<RefObject> retLst = new List<RefObject>();

        DBHelper ibvDBHelper = IBVDBHelper.GetIBVDBHelper();
        try
        {
            string strSql = "select * from Crefs";
            DataTable dbComs = ibvDBHelper.ExecuteDataTable(strSql);


            foreach (DataRow dr in dbComs.Rows)
            {
                RefObject refObj = new RefObject();
                refObj.ID = dr["ID"].ToString();
                refObj.CID = dr["CID"].ToString();
                refObj.DMC = dr["DMC"].ToString();
                refObj.Title = dr["Title"].ToString();
                refObj.ObjectType = dr["ObjectType"].ToString();
                refObj.ObjectDate = dr["ObjectDate"].ToString();
                refObj.Lang = dr["Lang"].ToString();
                refObj.Issno = dr["Issno"].ToString();
                retLst.Add(refObj);
            }
        }
        finally
        {
            if (ibvDBHelper != null)
            {
                ibvDBHelper.Dispose();
            }
        }
        return retLst;
    }

    /// <summary>
    /// Loads every Refcattachs row as a Refcattach, keeping the stored Path unchanged for export.
    /// </summary>
    public List<Refcattach> GetAllCommentRefAttaches()
    {
        List<Refcattach> retLst = new List<Refcattach>();

        DBHelper ibvDBHelper = IBVDBHelper.GetIBVDBHelper();
        try
        {
            string strSql = "select * from Refcattachs";
            DataTable dbComs = ibvDBHelper.ExecuteDataTable(strSql);


            foreach (DataRow dr in dbComs.Rows)
            {
                Refcattach refAtta = new Refcattach();
                refAtta.ID = dr["ID"].ToString();
                refAtta.CID = dr["CID"].ToString();
                refAtta.FileName = dr["FileName"].ToString();
                refAtta.ExtFileName = dr["ExtFilename"].ToString();
                refAtta.Path = dr["Path"].ToString();
                retLst.Add(refAtta);
            }
        }
        finally
        {
            if (ibvDBHelper != null)
            {
                ibvDBHelper.Dispose();
            }
        }
        return retLst;
    }
    #endregion

    /// <summary>
    /// Doubles single quotes so the value can be placed inside a quoted SQL literal, e.g. O'Neil
    /// becomes O''Neil; null is returned as null.
    /// </summary>
    private static string EscapeSql(string value)
    {
        return value == null ? value : value.Replace("'", "''");
    }

    /// <summary>
    /// A comment counts as existing when any row matches all five key fields modelic, sendid,
    /// diyear, seqnum and ctype; the stored ID is not compared.
    /// </summary>
    public bool IsExistComment(CommentElement com)
    {
        DBHelper ibvDBHelper = IBVDBHelper.GetIBVDBHelper();
        try
        {
            string strSql = string.Format("select id from Comments where modelic='{0}' and sendid='{1}' and diyear='{2}' and seqnum='{3}' and ctype='{4}'", EscapeSql(com.modelic), EscapeSql(com.sendid), EscapeSql(com.diyear), EscapeSql(com.seqnum), EscapeSql(com.ctype));
            DataTable dbComs = ibvDBHelper.ExecuteDataTable(strSql);
            if (dbComs.Rows.Count > 0)
            {
                return true;
            }
            return false;
        }
        finally
        {
            if (ibvDBHelper != null)
            {
                ibvDBHelper.Dispose();
            }
        }
    }

    public bool DeleteComment(CommentElement com)
    {

        DBHelper ibvDBHelper = IBVDBHelper.GetIBVDBHelper();
        try
        {
            // The match uses only four key fields and leaves out ctype, so every stored comment
            // sharing modelic, sendid, diyear and seqnum is removed, whatever its type.
            string strSql = string.Format("select * from Comments where modelic='{0}' and sendid='{1}' and diyear='{2}' and seqnum='{3}'", EscapeSql(com.modelic), EscapeSql(com.sendid), EscapeSql(com.diyear), EscapeSql(com.seqnum));
            DataTable dbComs = ibvDBHelper.ExecuteDataTable(strSql);
            if (dbComs.Rows.Count > 0)
            {
                foreach (DataRow dr in dbComs.Rows)
                {
                    // A null ID becomes an empty string, so the deletes below then target rows
                    // whose ID or CID is ''.
                    string id = dr["ID"] == System.DBNull.Value ? string.Empty : dr["ID"].ToString();
                    ibvDBHelper.ExecuteNonQuery(string.Format("delete from Comments where  ID='{0}'", EscapeSql(id)));
                    // Child rows are removed by CID, which links references and attachments to the
                    // comment's ID.
                    ibvDBHelper.ExecuteNonQuery(string.Format("delete from Crefs where  CID='{0}'", EscapeSql(id)));
                    ibvDBHelper.ExecuteNonQuery(string.Format("delete from Refcattachs where  CID='{0}'", EscapeSql(id)));
                    // The file pattern uses the five key values of the stored row, ctype included,
                    // so for row parts A, B, C, D and E every file whose name contains "A-B-C-D-E"
                    // is deleted.
                    string files = dr["modelic"] + "-" + dr["sendid"] + "-" + dr["diyear"] + "-" + dr["seqnum"] + "-" + dr["ctype"];
                    string attachPath = Path.Combine(DirectoryHelper.IBVPath, "Comment//docs");

                    DirectoryInfo attDire = null;

                    if (Directory.Exists(attachPath))
                    {
                        attDire = new DirectoryInfo(attachPath);

                        FileInfo[] attFiles = attDire.GetFiles("*" + files + "*");

                        foreach (FileInfo file in attFiles)
                        {
                            // The read-only attribute is cleared first because File.Delete refuses
                            // read-only files.
                            file.Attributes = FileAttributes.Normal;
                            File.Delete(file.FullName);
                        }
                    }

                }
            }
            return true;
        }
        catch
        {
            // Any exception is turned into false; Import then throws its own "import failed"
            // exception.
            return false;
        }
        finally
        {
            if (ibvDBHelper != null)
            {
                ibvDBHelper.Dispose();
            }
        }
    }


    /// <summary>
    /// Inserts one comment row, including its exported ID, so references and attachments that keep
    /// the same CID still point to it. Returns false on any exception.
    /// </summary>
    public bool AddComment(CommentElement com)
    {
        DBHelper ibvDBHelper = IBVDBHelper.GetIBVDBHelper();
        try
        {
            // These fields are quote-escaped in place on the caller's object and are therefore
            // passed below without EscapeSql, so their quotes are doubled only once. The Contains
            // calls require these fields to be non-null.
            if (com.modelic.Contains("'"))
            {
                com.modelic = com.modelic.Replace("'", "''");
            }
            if (com.sendid.Contains("'"))
            {
                com.sendid = com.sendid.Replace("'", "''");
            }
            if (com.seqnum.Contains("'"))
            {
                com.seqnum = com.seqnum.Replace("'", "''");
            }
            if (com.ctitle.Contains("'"))
            {
                com.ctitle = com.ctitle.Replace("'", "''");
            }
            if (com.entname.Contains("'"))
            {
                com.entname = com.entname.Replace("'", "''");
            }
            if (com.city.Contains("'"))
            {
                com.city = com.city.Replace("'", "''");
            }
            if (com.ccontent.Contains("'"))
            {
                com.ccontent = com.ccontent.Replace("'", "''");
            }
            if (com.refcattach.Contains("'"))
            {
                com.refcattach = com.refcattach.Replace("'", "''");
            }
            // The column list ends with id, matching placeholder {19}; the values must keep this
            // same order.
            string strSql = "insert into Comments(parentID,modelic,sendid,diyear,seqnum,ctype,ctitle,issdate,clanguage,clanguageCountry,entname,city,country,security,priority,response,crefs,ccontent,refcattach,id)" +
            "values ('{0}','{1}','{2}','{3}','{4}','{5}','{6}','{7}','{8}','{9}','{10}','{11}','{12}','{13}','{14}','{15}','{16}','{17}','{18}','{19}')";
            strSql = string.Format(strSql,
                EscapeSql(com.parentID),
                com.modelic,
                com.sendid,
                EscapeSql(com.diyear),
                com.seqnum,
                EscapeSql(com.ctype),
                com.ctitle,
                EscapeSql(com.issdate),
                EscapeSql(com.language),
                EscapeSql(com.languageCountry),
                com.entname,
                com.city,
                EscapeSql(com.country),
                EscapeSql(com.security),
                EscapeSql(com.priority),
                EscapeSql(com.response),
                EscapeSql(com.crefs),
                com.ccontent,
                com.refcattach,
            EscapeSql(com.ID));
            ibvDBHelper.ExecuteNonQuery(strSql);
            return true;
        }
        catch
        {

            return false;
        }

        finally
        {
            if (ibvDBHelper != null)
            {
                ibvDBHelper.Dispose();
            }
        }
    }


    /// <summary>
    /// Inserts one reference without an ID column, so the database supplies the row ID and only CID
    /// ties the row to its comment. Returns false on any failure.
    /// </summary>
    public bool AddRefObject(RefObject refObj)
    {
        DBHelper ibvDBHelper = IBVDBHelper.GetIBVDBHelper();
        try
        {
            string strSql = "insert into Crefs(CID,Dmc,Title,ObjectType,Issno,Lang,ObjectDate)values ('{0}','{1}','{2}','{3}','{4}','{5}','{6}')";
            strSql = string.Format(strSql, EscapeSql(refObj.CID), EscapeSql(refObj.DMC), EscapeSql(refObj.Title), EscapeSql(refObj.ObjectType), EscapeSql(refObj.Issno), EscapeSql(refObj.Lang), EscapeSql(refObj.ObjectDate));
            ibvDBHelper.ExecuteNonQuery(strSql);
            return true;
        }
        catch
        {
            return false;
        }
        finally
        {
            if (ibvDBHelper != null)
            {
                ibvDBHelper.Dispose();
            }
        }
    }

    /// <summary>
    /// Inserts the attachment row, then copies the comment's files from the unpacked folder into
    /// the local attachment folder, creating that folder if needed.
    /// </summary>
    public bool AddRefAttach(Refcattach refAttach, CommentElement com, string tempDirectory)
    {
        DBHelper ibvDBHelper = IBVDBHelper.GetIBVDBHelper();
        try
        {
            string strSql = "insert into Refcattachs(CID,FileName,ExtFilename,Path)values ('{0}','{1}','{2}','{3}')";
            strSql = string.Format(strSql, EscapeSql(refAttach.CID), EscapeSql(refAttach.FileName), EscapeSql(refAttach.ExtFileName), EscapeSql(refAttach.Path));
            ibvDBHelper.ExecuteNonQuery(strSql);

            //拷贝附件到Comment\docs目录下
            string attDirectory = Path.Combine(DirectoryHelper.IBVPath, "Comment//docs");
            if (!Directory.Exists(attDirectory))
            {
                Directory.CreateDirectory(attDirectory);
            }

            // The copy does not depend on refAttach: each call copies every unpacked file whose
            // name starts with "COM-" followed by modelic, sendid, diyear and seqnum joined by
            // dashes, e.g. "COM-A-B-C-D*".
            string[] attFronts = Directory.GetFiles(tempDirectory, string.Format("COM-{0}-{1}-{2}-{3}*", com.modelic, com.sendid, com.diyear, com.seqnum));
            foreach (string file in attFronts)
            {
                string destFile = Path.Combine(attDirectory, Path.GetFileName(file));
                if (File.Exists(destFile))
                {
                    // A read-only destination is reset to normal first, because File.Copy with
                    // overwrite fails on a read-only target.
                    File.SetAttributes(destFile, FileAttributes.Normal);
                }
                File.Copy(file, destFile, true);
            }
            return true;
        }
        catch
        {
            // A failed insert or copy returns false, and ImportSingleComment turns that into an
            // exception.
            return false;
        }
        finally
        {
            if (ibvDBHelper != null)
            {
                ibvDBHelper.Dispose();
            }
        }
    }
}

/// <summary>
/// CommnetDDNObject 的摘要说明
/// </summary>
public class CommnetDDNObject
{
    /// <summary>
    /// Public string fields with no behaviour of their own; every field not set in the constructor
    /// starts as null.
    /// </summary>
    public string id;
    public string modelic;
    public string sendid;
    public string recvid;
    public string diyear;
    public string seqnum;
    public string issdate;
    public string security_class;
    public string security_commcls;
    public string authrtn;
    public string dispto_entname;
    public string dispto_city;
    public string dispto_country;
    public string dispfrom_entname;
    public string dispfrom_city;
    public string dispfrom_country;

    public string path;
    public string outputtime;

    /// <summary>
    /// The three dispto and three dispfrom fields start as "Default"; every other field stays null
    /// until it is assigned.
    /// </summary>
    public CommnetDDNObject()
    {
        this.dispto_entname = "Default";
        this.dispto_city = "Default";
        this.dispto_country = "Default";
        this.dispfrom_entname = "Default";
        this.dispfrom_city = "Default";
        this.dispfrom_country = "Default";
    }
}
