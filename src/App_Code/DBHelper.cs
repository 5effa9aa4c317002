using System;
using System.Data;
using System.Data.Common;
using System.Collections.Generic;

namespace IBVService
{
	/// <summary>
	/// This class allows easy access to a database. It is intentionally designed to eliminate vendor
	/// dependency on a particular database provider (e.g., Microsoft SQL Server, Oracle, Microsoft Access,
	/// etc).
	/// 
	/// The purpose of this class is to provide a consistent interface across all vendors' implementations
	/// while using a vendor specific connection.
	/// </summary>
	public class DBHelper : IDisposable
	{
		#region Declarations

		public enum ProviderType
		{
			SqlServer,
			Oracle,
			MySql,
			Access,
			Sqlite,
		}

		string m_ErrorMessage;
		DbConnection m_Conn;
		DbCommand m_DbCommand;
		DbTransaction m_DbTransaction;
		bool m_IsTransaction;
		Dictionary<ProviderType, string> m_ProviderName = new Dictionary<ProviderType, string>();
		#endregion

		#region Properties
		public string ErrorMessage
		{
			get { return m_ErrorMessage; }
		}

		/// <summary>
		/// The value is in seconds, and 0 means wait without limit. It affects m_DbCommand and the
		/// adapter commands copied from it.
		/// </summary>
		public int TimeOut
		{
			get { return m_DbCommand.CommandTimeout; }
			set { m_DbCommand.CommandTimeout = value; }
		}

		void InitProviderList()
		{
			m_ProviderName.Add(ProviderType.Access, "System.Data.OleDb");
			m_ProviderName.Add(ProviderType.MySql, "CoreLab.MySql");
			m_ProviderName.Add(ProviderType.Oracle, "System.Data.OracleClient");
			m_ProviderName.Add(ProviderType.Sqlite, "System.Data.SQLite");
			m_ProviderName.Add(ProviderType.SqlServer, "System.Data.SqlClient");
		}
		#endregion

		public DBHelper(ProviderType providerType,string connectionString)
		{
			InitProviderList();

			// The enum is mapped to a provider invariant name here; an enum value with no entry
			// throws KeyNotFoundException. The connection is opened at once and stays open until
			// Dispose.
			DbProviderFactory provider = DbProviderFactories.GetFactory(m_ProviderName[providerType]);
			m_Conn = provider.CreateConnection();
			m_Conn.ConnectionString = connectionString;
			m_Conn.Open();
			m_DbCommand = m_Conn.CreateCommand();
		}

        public DbConnection Conn
        {
            get { return m_Conn; }
        }

		/// <summary>
		/// This method allows to start transactions on the database offering the possibility to
		/// commit or rollback at any time.
		/// </summary>
		public void BeginTransaction()
		{
			// The flag is set because adapter-based reads use separate commands that must be
			// enlisted by hand. m_DbCommand is enlisted directly.
			m_IsTransaction = true;
			m_DbTransaction = m_Conn.BeginTransaction();
			m_DbCommand.Transaction = m_DbTransaction;
		}

		/// <summary>
		/// This must follow BeginTransaction. Without it m_DbTransaction is null and this throws.
		/// </summary>
		public void Commit()
		{
			m_IsTransaction = false;
			m_DbTransaction.Commit();
			m_DbCommand.Transaction = null;
		}

		public void RollBack()
		{
			m_IsTransaction = false;
			m_DbTransaction.Rollback();
			m_DbCommand.Transaction = null;
		}

		#region ExecuteReader/ExecuteScalar/ExecuteDataSet/ExecuteDataTable/ExecuteDataRow
		/// <summary>
		/// This method returns a similar DbDataReader object that will contains the results of
		/// the sql query execution on the database. It should be use when the expected result
		/// is going to be not to big or it should be process sequentially. Furthermore, it is very
		/// fast because an internal buffer is used.
		/// </summary>
		/// <param name="sql"></param>
		/// <returns></returns>
		public DbDataReader ExecuteReader(string sql)
		{
			return ExecuteReaderP(sql, null);
		}

		/// <summary>
		/// This method execute a sql query that returns a single object without a type cast.
		/// This method reduce all returned objects to the first one.
		/// </summary>
		/// <param name="sql"></param>
		/// <returns></returns>
		public object ExecuteScalar(string sql)
		{
			return ExecuteScalarP(sql, null);
		}

		/// <summary>
		/// This method executes a sql query that returns a bulk of information in a
		/// DataSet object.
		/// </summary>
		/// <param name="sql"></param>
		/// <returns></returns>
		public DataSet ExecuteDataSet(string sql)
		{
			return ExecuteDataSetP(sql, null);
		}

		/// <summary>
		/// This method executes a sql query that returns a bulk of information in a
		/// DataTable object.
		/// </summary>
		/// <param name="sql"></param>
		/// <returns></returns>
		public DataTable ExecuteDataTable(string sql)
		{
			return ExecuteDataTableP(sql, null);
		}

		/// <summary>
		/// This method executes a sql query that returns a single row that is convenient
		/// in selections that always return a single row.
		/// </summary>
		/// <param name="sql"></param>
		/// <returns></returns>
		public DataRow ExecuteDataRow(string sql)
		{
			return ExecuteDataRowP(sql, null);
		}

		/// <summary>
		/// This method executes a query with parameters using the DbDataReader object. The DbParameter
		/// object has to be built previously using the DbParameters class as follows:
		/// 
		/// DbParameters parameters = new DbParameters(providerName);
		/// parameters.Add("NAME", object Value);
		/// parameters.Add("AGE", object Value);
		/// 
		/// DbDataReader reader = hdb.ExecuteReaderP(@"SELECT * FROM IMPRODUCTO WHERE NOMBRE=:NAME AND AGE=:AGE", parameters);
		/// </summary>
		/// <param name="sql"></param>
		/// <param name="dbParams"></param>
		/// <returns></returns>
		public DbDataReader ExecuteReaderP(string sql, DbParameters dbParams)
		{
			// m_DbCommand is shared by every call, so the previous call's parameters are cleared
			// first. Otherwise they would be sent again with the new text.
			m_DbCommand.Parameters.Clear();
			m_DbCommand.CommandText = sql;
			if (dbParams != null)
			{
				m_DbCommand.Parameters.AddRange(dbParams.ToArray()); 
			}
			// The reader is returned open on the shared connection. The caller owns it and must
			// close it before issuing another command.
			DbDataReader datareader = m_DbCommand.ExecuteReader();
			return datareader;
		}

		/// <summary>
		/// This method executes a query that should return a single value but without any type cast
		/// with parameters. The DbParameter object has to be built previously using the DbParameters
		/// class as follows:
		/// 
		/// DbParameters parameters = new DbParameters(providerName);
		/// parameters.Add("NAME", object Value);
		/// parameters.Add("AGE", object Value);
		/// 
		/// object value = hdb.ExecuteScalarP(@"SELECT COUNT(*) FROM IMPRODUCTO WHERE NOMBRE=:NAME AND AGE=:AGE", parameters);
		/// </summary>
		/// <param name="sql"></param>
		/// <param name="dbParams"></param>
		/// <returns></returns>
		public object ExecuteScalarP(string sql, DbParameters dbParams)
		{
			m_DbCommand.Parameters.Clear();
			m_DbCommand.CommandText = sql;
			if (dbParams != null)
			{
				m_DbCommand.Parameters.AddRange(dbParams.ToArray()); 
			}
			// This is the first column of the first row. It is null when no rows come back and
			// DBNull when the value itself is NULL.
			object obj = m_DbCommand.ExecuteScalar();
			return obj;
		}

		/// <summary>
		/// This method executes a query with parameters using the DataSet object. The DbParameter object has
		/// to be built previously using the DbParameters class as follows:
		/// 
		/// DbParameters parameters = new DbParameters(providerName);
		/// parameters.Add("NAME", object Value);
		/// parameters.Add("AGE", object Value);
		/// 
		/// DataSet ds = hdb.ExecuteDataSetP(@"SELECT * FROM IMPRODUCTO WHERE NOMBRE=:NAME AND AGE=:AGE", parameters);
		/// </summary>
		/// <param name="sql"></param>
		/// <param name="dbParams"></param>
		/// <returns></returns>
		public DataSet ExecuteDataSetP(string sql, DbParameters dbParams)
		{
			DbDataAdapter dataAdapter = ExecuteDataAdapterP(sql, dbParams);
			DataSet ds = new DataSet();
			dataAdapter.Fill(ds);
			return ds;
		}

		/// <summary>
		/// This method executes a query with parameters using the DataTable object. The DbParameter object has
		/// to be built previously using the DbParameters class as follows:
		/// 
		/// DbParameters parameters = new DbParameters(providerName);
		/// parameters.Add("NAME", object Value);
		/// parameters.Add("AGE", object Value);
		/// 
		/// DataTable dt = hdb.ExecuteDataTableP(@"SELECT * FROM IMPRODUCTO WHERE NOMBRE=:NAME AND AGE=:AGE", parameters);
		/// </summary>
		/// <param name="sql"></param>
		/// <param name="dbParams"></param>
		/// <returns></returns>
		public DataTable ExecuteDataTableP(string sql, DbParameters dbParams)
		{
			DbDataAdapter dataAdapter = ExecuteDataAdapterP(sql, dbParams);
			DataTable dt = new DataTable();
			dataAdapter.Fill(dt);
			return dt;
		}

		/// <summary>
		/// This method execute a query that should return a single row with parameters. The DbParameter object has
		/// to be built previously using the DbParameters class as follows:
		/// 
		/// DbParameters parameters = new DbParameters(providerName);
		/// parameters.Add("NAME", object Value);
		/// parameters.Add("AGE", object Value);
		/// 
		/// DataRow Row = hdb.ExecuteDataRowP(@"SELECT * FROM IMPRODUCTO WHERE NOMBRE=:NAME AND AGE=:AGE", parameters);
		/// </summary>
		/// <param name="sql"></param>
		/// <param name="dbParams"></param>
		/// <returns></returns>
		public DataRow ExecuteDataRowP(string sql, DbParameters dbParams)
		{
			DataTable dt = ExecuteDataTableP(sql, dbParams);
			
			// An empty result gives null instead of throwing; any rows after the first are
			// ignored.
			if (dt.Rows.Count == 0)
			{
				return null;
			}

			return dt.Rows[0];
		}

		DbDataAdapter ExecuteDataAdapterP(string sql, DbParameters dbParams)
		{
			// The factory is found from the connection's namespace, so a SqlConnection resolves
			// "System.Data.SqlClient". This only works while the provider's invariant name equals
			// that namespace.
			DbProviderFactory factory = DbProviderFactories.GetFactory(m_Conn.GetType().Namespace);
			DbDataAdapter dataAdapter = factory.CreateDataAdapter();
			// The adapter gets its own command, not m_DbCommand, so it does not disturb that
			// command's text or parameters. The timeout is copied so TimeOut applies here too.
			dataAdapter.SelectCommand = m_Conn.CreateCommand();
			dataAdapter.SelectCommand.CommandText = sql;
			dataAdapter.SelectCommand.CommandTimeout = m_DbCommand.CommandTimeout;
			if (dbParams != null)
			{
				dataAdapter.SelectCommand.Parameters.AddRange(dbParams.ToArray());
			}

			// This command is not tied to m_DbCommand, so it has to be enlisted by hand. The flag
			// decides whether the select runs inside the open transaction.
			if (m_IsTransaction)
			{
				dataAdapter.SelectCommand.Transaction = m_DbTransaction;
			}

			return dataAdapter;
		}
		#endregion

		#region ExecuteNonQuery methods
		/// <summary>
		/// This method executes a NonQuery command (INSERT, UPDATE, DELETE)
		/// </summary>
		/// <param name="sql"></param>
		/// <returns></returns>
		public int ExecuteNonQuery(string sql)
		{
			return ExecuteNonQueryP(sql, null);
		}

		/// <summary>
		/// This method executes a NonQuery command using the DbParameter object. The DbParameter object has
		/// to be built previously using the DbParameters class as follows:
		/// 
		/// DbParameters parameters = new DbParameters(providerName);
		/// parameters.Add("NAME", object Value);
		/// parameters.Add("AGE", object Value);
		/// 
		/// hdb.ExecuteNonQueryP(@"UPDATE IMPRODUCTO SET AGE=:AGE WHERE NOMBRE=:NAME", parameters);
		/// </summary>
		/// <param name="sql"></param>
		/// <returns></returns>
		public int ExecuteNonQueryP(string sql, DbParameters dbParams)
		{
			m_DbCommand.Parameters.Clear();
			m_DbCommand.CommandText = sql;
			if (dbParams != null)
			{
				m_DbCommand.Parameters.AddRange(dbParams.ToArray());
			}

			return m_DbCommand.ExecuteNonQuery();
		}

		/// <summary>
		/// This method is used to performance a bunch of sql inserts, deletes and/or updates. It returns the
		/// sum of the rows affected by the commands. It receives a List(Of String) object with the sql scripts sequence.
		/// </summary>
		/// <param name="sqlList"></param>
		/// <returns>
		/// It returns the total number of affected rows.
		/// </returns>
		public int ExecuteNonQuery(List<string> sqlList)
		{
			// Parameters are cleared once, so every statement in the list runs without parameters.
			// An empty list returns 0. If one statement fails, the earlier ones have already run
			// unless a transaction is open.
			m_DbCommand.Parameters.Clear();
			int count=0;
			foreach (string sql in sqlList)
			{
				m_DbCommand.CommandText = sql;
				count+=m_DbCommand.ExecuteNonQuery();
			}
			return count;
		}
		#endregion

		public void UpdateTable(DataTable dataTable)
		{
			DbProviderFactory factory = DbProviderFactories.GetFactory(m_Conn.GetType().Namespace);
			DbDataAdapter dataAdapter = factory.CreateDataAdapter();
			dataAdapter.SelectCommand = m_Conn.CreateCommand();
			// "WHERE 1=2" returns no rows. Only the schema is fetched, which the command builder
			// needs to generate INSERT, UPDATE and DELETE for the table named by TableName.
			dataAdapter.SelectCommand.CommandText = "SELECT * FROM " + dataTable.TableName + " WHERE 1=2";
			if (m_IsTransaction)
			{
				dataAdapter.SelectCommand.Transaction = m_DbTransaction;
			}

			DbCommandBuilder builder = factory.CreateCommandBuilder();
			// With OverwriteChanges the generated WHERE clauses match on the key only, so the last
			// write wins. GetUpdateCommand and GetDeleteCommand throw if the table has no primary
			// key or unique column.
			builder.ConflictOption = ConflictOption.OverwriteChanges;
			builder.DataAdapter = dataAdapter;
			builder.GetInsertCommand().Connection=m_Conn;
			builder.GetUpdateCommand().Connection=m_Conn;
			builder.GetDeleteCommand().Connection=m_Conn;
			// Each row is sent according to its RowState; unchanged rows are skipped.
			dataAdapter.Update(dataTable);
		}

		#region IDisposable Members
		/// <summary>
		/// Only the connection is closed. Closing it while a transaction is still pending makes the
		/// provider roll that transaction back.
		/// </summary>
		public void Dispose()
		{
			if (m_Conn != null && m_Conn.State == ConnectionState.Open)
			{
				m_Conn.Close();
			}
		}
		#endregion
	}
}
