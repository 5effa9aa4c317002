/*
 * Collects provider-specific DbParameter objects for the DBHelper query methods, which copy them
 * onto a command through ToArray. Each Add looks up the factory by the stored provider invariant
 * name, so parameter types match that provider, and appends to a list that keeps insertion order.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;

namespace IBVService
{
    public class DbParameters
    {
        string m_ProviderName;
        /// <summary>
        /// Order matters: with System.Data.OleDb, which DBHelper uses for Access, parameters bind
        /// by position, not by name.
        /// </summary>
        List<DbParameter> m_DbParameterList = new List<DbParameter>();

        public DbParameters(string providerName)
        {
            m_ProviderName = providerName;
        }

        public List<DbParameter> DbParameterList
        {
            get { return m_DbParameterList; }
        }

        public DbParameter[] ToArray()
        {
            return m_DbParameterList.ToArray();
        }

        public void Add(string name, object value)
        {
            // GetFactory throws if the provider name is not registered, and this lookup repeats on
            // every Add.
            DbProviderFactory provider = DbProviderFactories.GetFactory(m_ProviderName);
            DbParameter parameter = provider.CreateParameter();
            parameter.ParameterName = name;
            parameter.Value = value;
            m_DbParameterList.Add(parameter);
        }

        /// <summary>
        /// 加载附件用
        /// </summary>
        /// <param name="name"></param>
        /// <param name="value"></param>
        /// <param name="dbtype"></param>
        public void Add(string name, object value, DbType dbtype)
        {
            DbProviderFactory provider = DbProviderFactories.GetFactory(m_ProviderName);
            DbParameter parameter = provider.CreateParameter();
            parameter.ParameterName = name;
            parameter.DbType = dbtype;
            // For Binary parameters a string value is taken as a file path and replaced by the
            // file's full contents read into memory; other values, or null, pass through
            // unchanged.
            if (dbtype == DbType.Binary && value != null && value.GetType().ToString() == "System.String")
            {
                string filePath = Convert.ToString(value);
                value = System.IO.File.ReadAllBytes(filePath);//适用于小文件
            }

            parameter.Value = value;
            m_DbParameterList.Add(parameter);
        } 

        public void Add(string name, object value, DbType dbtype, int size)
        {
            DbProviderFactory provider = DbProviderFactories.GetFactory(m_ProviderName);
            DbParameter parameter = provider.CreateParameter();
            parameter.ParameterName = name;
            parameter.DbType = dbtype;

            if (dbtype == DbType.Binary && value != null && value.GetType().ToString() == "System.String")
            {
                string filePath =  Convert.ToString(value);
                value = System.IO.File.ReadAllBytes(filePath);
            }

            // Size is set before Value; the Binary file-path conversion applies here as well.
            parameter.Size = size;
            parameter.Value = value;
            m_DbParameterList.Add(parameter);
        }
    }
}
