using System.Data.Common;
using System.IO;

namespace IBVService
{
    public class IBVDBHelper
    {
        public static DBHelper GetIBVDBHelper()
        {
            DBHelper dBHelper = null;

            string mybd_path = Path.Combine(DirectoryHelper.IBVPath, "App_Data//data.dat");

            try
            {
                string connectionString = string.Format("Provider=Microsoft.Jet.OLEDB.4.0;Persist Security Info=True;Jet OLEDB:Database Password=DB_PASSWORD;Data Source={0};", mybd_path);
                dBHelper = new DBHelper(DBHelper.ProviderType.Access, connectionString);


                #region 修改mdb文件的属性
                try
                {
                    if (!string.IsNullOrEmpty(mybd_path) && File.Exists(mybd_path))
                    {
                        FileInfo fileInfo = new FileInfo(mybd_path);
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
            }

            return dBHelper;
        }


        public static DBHelper GetIBVDBHelper(string dateName)
        {
            DBHelper dBHelper = null;

            string mybd_path = Path.Combine(DirectoryHelper.IBVPath, "App_Data//"+dateName);

            try
            {
                string connectionString = string.Format("Provider=Microsoft.Jet.OLEDB.4.0;Persist Security Info=True;Jet OLEDB:Database Password=DB_PASSWORD;Data Source={0};", mybd_path);
                dBHelper = new DBHelper(DBHelper.ProviderType.Access, connectionString);


                #region 修改mdb文件的属性
                try
                {
                    if (!string.IsNullOrEmpty(mybd_path) && File.Exists(mybd_path))
                    {
                        FileInfo fileInfo = new FileInfo(mybd_path);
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
            }

            return dBHelper;
        }

        public static DBHelper GetDBHelper()
        {
            DBHelper dBHelper = null;

            string mybd_path = Path.Combine(DirectoryHelper.ServerPath, "App_Data//data.dat");

            try
            {
                string connectionString = string.Format("Provider=Microsoft.Jet.OLEDB.4.0;Persist Security Info=True;Jet OLEDB:Database Password=DB_PASSWORD;Data Source={0};", mybd_path);
                dBHelper = new DBHelper(DBHelper.ProviderType.Access, connectionString);


                #region 修改mdb文件的属性
                try
                {
                    if (!string.IsNullOrEmpty(mybd_path) && File.Exists(mybd_path))
                    {
                        FileInfo fileInfo = new FileInfo(mybd_path);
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

            }

            return dBHelper;
        }
    }
}
