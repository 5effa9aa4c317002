-- data.dat 的表结构（此处 data.dat 为 SQLite 文件）
CREATE TABLE Version (Version INTEGER);
CREATE TABLE Comments (ID TEXT, parentID TEXT, modelic TEXT, sendid TEXT, diyear TEXT, seqnum TEXT, ctype TEXT, ctitle TEXT, issdate TEXT, clanguage TEXT, clanguageCountry TEXT, entname TEXT, city TEXT, country TEXT, security TEXT, priority TEXT, response TEXT, crefs TEXT, ccontent TEXT, refcattach TEXT);
CREATE TABLE Crefs (ID INTEGER PRIMARY KEY, CID TEXT, DMC TEXT, Title TEXT, ObjectType TEXT, Issno TEXT, Lang TEXT, ObjectDate TEXT);
CREATE TABLE Refcattachs (ID INTEGER PRIMARY KEY, CID TEXT, FileName TEXT, ExtFilename TEXT, Path TEXT);
CREATE TABLE Remark (ID INTEGER PRIMARY KEY, Title TEXT, SaveTime TEXT, HtmlContent TEXT, TextContent TEXT, RemarkCode TEXT, ObjId TEXT);
CREATE TABLE DMCDirectory (DMC TEXT, Directory TEXT);
