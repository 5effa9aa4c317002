/*
 * Builds DBHelper instances over password-protected Access database files through the Jet OLE DB
 * provider. Each one is opened at construction and returned to the caller, who then owns it and
 * must Dispose it to close the connection. The three factory methods differ only in the base
 * directory and file name they combine into the data source path. Each opens the connection first
 * and only then resets the file's attributes, so a failure there never blocks the return.
 */
using System.Data.Common;
using System.IO;

namespace IBVService
{
    public class IBVDBHelper
    {
        public static DBHelper GetIBVDBHelper()
        {
            DBHelper dBHelper = null;

            // Path.Combine joins the base directory with this relative path, and the result
            // becomes the Data Source entry of the connection string below.
            string dbPath = Path.Combine(DirectoryHelper.IBVPath, "App_Data//data.dat");

            try
            {
                string connectionString = string.Format("Provider=Microsoft.Jet.OLEDB.4.0;Persist Security Info=True;Jet OLEDB:Database Password=DB_PASSWORD;Data Source={0};", dbPath);
                // ProviderType.Access maps to the System.Data.OleDb factory in DBHelper, whose
                // constructor opens the connection, so a missing file or wrong password throws
                // here and dBHelper stays null.
                dBHelper = new DBHelper(DBHelper.ProviderType.Access, connectionString);


                #region 修改mdb文件的属性
                try
                {
                    // Setting FileAttributes.Normal clears flags such as ReadOnly and Hidden; any
                    // failure is swallowed so the already open helper is still returned.
                    if (!string.IsNullOrEmpty(dbPath) && File.Exists(dbPath))
                    {
                        FileInfo fileInfo = new FileInfo(dbPath);
                        fileInfo.Attributes = FileAttributes.Normal;
                    }
                }
                catch
                {

                }
            }
                #endregion

            catch
            {
                try
                {
                    if (dBHelper != null)
                    {
                        dBHelper.Dispose();
                    }
                }
                catch { }
                // throw; rethrows the original exception with its stack trace after the helper, if
                // one was created, has been closed.
                throw;
            }

            return dBHelper;
        }


        public static DBHelper GetIBVDBHelper(string dbName)
        {
            DBHelper dBHelper = null;

            // dbName is appended as given, e.g. "x.mdb" gives App_Data//x.mdb under
            // DirectoryHelper.IBVPath.
            string dbPath = Path.Combine(DirectoryHelper.IBVPath, "App_Data//"+dbName);

            try
            {
                string connectionString = string.Format("Provider=Microsoft.Jet.OLEDB.4.0;Persist Security Info=True;Jet OLEDB:Database Password=DB_PASSWORD;Data Source={0};", dbPath);
                dBHelper = new DBHelper(DBHelper.ProviderType.Access, connectionString);


                #region 修改mdb文件的属性
                try
                {
                    if (!string.IsNullOrEmpty(dbPath) && File.Exists(dbPath))
                    {
                        FileInfo fileInfo = new FileInfo(dbPath);
                        fileInfo.Attributes = FileAttributes.Normal;
                    }
                }
                catch
                {

                }
            }
            #endregion

            catch
            {
                try
                {
                    if (dBHelper != null)
                    {
                        dBHelper.Dispose();
                    }
                }
                catch { }
                throw;
            }

            return dBHelper;
        }

        public static DBHelper GetDBHelper()
        {
            DBHelper dBHelper = null;

            // Same steps as GetIBVDBHelper, but rooted at DirectoryHelper.ServerPath instead of
            // IBVPath.
            string dbPath = Path.Combine(DirectoryHelper.ServerPath, "App_Data//data.dat");

            try
            {
                string connectionString = string.Format("Provider=Microsoft.Jet.OLEDB.4.0;Persist Security Info=True;Jet OLEDB:Database Password=DB_PASSWORD;Data Source={0};", dbPath);
                dBHelper = new DBHelper(DBHelper.ProviderType.Access, connectionString);


                #region 修改mdb文件的属性
                try
                {
                    if (!string.IsNullOrEmpty(dbPath) && File.Exists(dbPath))
                    {
                        FileInfo fileInfo = new FileInfo(dbPath);
                        fileInfo.Attributes = FileAttributes.Normal;
                    }
                }
                catch
                {

                }
            }
            #endregion

            catch
            {
                try
                {
                    if (dBHelper != null)
                    {
                        dBHelper.Dispose();
                    }
                }
                catch { }
                throw;
            }

            return dBHelper;
        }
    }
}
