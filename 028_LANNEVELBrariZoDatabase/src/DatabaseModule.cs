using System;
using System.Text;
using System.Data;
using System.Threading;

using LANNEVEL.BrariZo.Common;

namespace LANNEVEL.BrariZo.Database
{
	/// <summary>
	/// Specifies the implementaiton of a core module that provides database-driven access
	/// to NewsPro resources.
	/// </summary>
	/// <remarks>
	/// This class is not thread-safe. If two threads use the same instance of this class
	/// simultaneously, database corruption or other unintended operation may result.
	/// </remarks>
	public class DatabaseModule
	{
		DatabaseSettings _oSettings;
		Random _oRandomDelay;
		/// <summary>
		/// Every transaction and every body save or load holds a reader lock. Maintenance takes the
		/// writer lock, so it waits for all open work and blocks new work.
		/// </summary>
		ReaderWriterLock _oCompactLock;
		/// <summary>
		/// This starts true and is cleared for good once a provider rejects CommandTimeout. After
		/// that, no later command tries to set it.
		/// </summary>
		bool _bSupportsCommandTimeout;

		/// <summary>
		/// Initializes a new instance of the database module class.
		/// </summary>
		public DatabaseModule()
			: base()
		{
			_oRandomDelay = new Random();
			_oCompactLock = new ReaderWriterLock();
			_bSupportsCommandTimeout = true;
		}

		DatabaseSettings DatabaseSettings
		{
			get
			{
				// Settings can only hold a DatabaseSettings: the getter creates one and the setter
				// casts to one.
				return (DatabaseSettings)this.Settings;
			}
		}

		internal void BeginMaintenance() {
			// The -1 timeout waits without limit for all reader holders to finish.
			_oCompactLock.AcquireWriterLock(-1);
		}

		internal void FinishMaintenance() {
			_oCompactLock.ReleaseWriterLock();
		}

		#region Internal Functions

		private Type GetType(string name)
		{
			// Type.GetType only finds names that are assembly-qualified or that live in this
			// assembly or mscorlib. The TurboDB connection type is mapped by hand below.
			Type output = Type.GetType(name);
			if (output != null)
				return output;

			// Handle common exceptions

			if (name == typeof(FenviRia.TurboDB.TurboDBConnection).FullName)
			{
				return typeof(FenviRia.TurboDB.TurboDBConnection);
			}

			return null;
		}

		private IDbConnection GetConnection(bool exclusive)
		{
			// An unresolved type name gives null, and CreateInstance then throws.
			IDbConnection connect = (IDbConnection)Activator.CreateInstance(GetType(this.DatabaseSettings.ConnectionType));
			// TurboDB takes DataSource and Exclusive instead of a connection string. For other
			// providers the exclusive flag is ignored.
			if (connect is FenviRia.TurboDB.TurboDBConnection)
			{
				((FenviRia.TurboDB.TurboDBConnection)connect).DataSource = 
					this.DatabaseSettings.ConnectionString;
				((FenviRia.TurboDB.TurboDBConnection)connect).Exclusive = 
					exclusive;
			}
			else 
			{
				connect.ConnectionString = this.DatabaseSettings.ConnectionString;
			}
			connect.Open();

			return connect;
		}

		private IDbCommand GetCommand(string sql, ParameterSettings[] parameters,
			IDbTransaction transaction)
		{
			if (this.DatabaseSettings.RequiresNamedParameters)
			{
				// SQL is written with ? markers, and they are rewritten here for providers that
				// need named parameters.
				sql = this.DatabaseSettings.GetNamedParameterSql(sql);
			}

			IDbConnection connect = transaction.Connection;
			IDbCommand command = connect.CreateCommand();
			command.CommandText = sql;

			if (parameters != null)
			{
				// Names are numbered from 1 in array order. TurboDB gets param1, param2 and so on.
				// Others get the prefix added, such as @param1 when the prefix is @.
				int count = 1;
				foreach (ParameterSettings parameter in parameters)
				{
					IDbDataParameter param = command.CreateParameter();

					if (this.DatabaseSettings.RequiresNamedParameters)
					{
						if (param is FenviRia.TurboDB.TurboDBParameter)
						{
							param.ParameterName = string.Format("param{0}", count);
						}
						else
						{
							param.ParameterName = string.Format("{0}param{1}", this.DatabaseSettings.NamedParameterPrefix, count);
						}
					}
					else
					{
						// This is a positional marker, so the array order alone decides the
						// binding.
						param.ParameterName = "?";
					}
					count++;

					param.DbType = parameter.DbType;

					// A value of -1 means not set, and the provider default is kept.
					if (parameter.Size != -1)
						param.Size = parameter.Size;
					if (parameter.Scale != -1)
						param.Scale = (byte)parameter.Scale;
					if (parameter.Precision != -1)
						param.Precision = (byte)parameter.Precision;

					// A null value is sent as DBNull.Value, so the column receives SQL NULL.
					if (parameter.Value == null)
						param.Value = DBNull.Value;
					else
					{
						param.Value = parameter.Value;

						// For OLE DB date values, the Date type is forced instead of the type the
						// provider derives from DbType.DateTime. This only applies when the value
						// is not null.
						if (param is System.Data.OleDb.OleDbParameter
							&& parameter.DbType == System.Data.DbType.DateTime)
						{
							((System.Data.OleDb.OleDbParameter)param).OleDbType =
								System.Data.OleDb.OleDbType.Date;
						}
					}

					command.Parameters.Add(param);
				}
			}

			command.Transaction = transaction;

			if (_bSupportsCommandTimeout)
			{
				try
				{
					command.CommandTimeout = this.DatabaseSettings.CommandTimeout;
				}
				catch
				{
					// Some providers don't support this value - turn it off
					_bSupportsCommandTimeout = false;
				}
			}

			return command;
		}

		#endregion

		#region IModule Members

		/// <summary>
		/// Gets or sets the settings for this NewsPro module.
		/// </summary>
		public ModuleSettings Settings
		{
			get
			{
				if (_oSettings == null)
				{
					// Default settings are created lazily when none have been assigned.
					_oSettings = new DatabaseSettings(true);
				}

				return _oSettings;
			}
			set
			{
				_oSettings = (DatabaseSettings)value;
				// The settings share the maintenance lock, so settings loading is ordered against
				// maintenance.
				_oSettings.SettingsLoadLock = _oCompactLock;
			}
		}

		#endregion

		#region ITransactionalModule Members

		/// <summary>
		/// Begins a database transaction.
		/// </summary>
		/// <returns>The transaction object.</returns>
		/// <remarks>This transaction is not exclusive.</remarks>
		public IDbTransaction BeginTransaction()
		{
			return BeginTransaction(false);
		}

		/// <summary>
		/// Begins a database transaction.
		/// </summary>
		/// <param name="exclusive">Indicates whether the transaction should have exclusive
		/// access to the database. The meaning of this value may vary depending on the
		/// Database Engine used.</param>
		/// <returns>The transaction object.</returns>
		public IDbTransaction BeginTransaction(bool exclusive)
		{
			// The reader lock is held from here until CommitTransaction or RollbackTransaction
			// releases it. A transaction that is never ended keeps maintenance blocked
			// indefinitely.
			_oCompactLock.AcquireReaderLock(-1);

			IDbTransaction tr;

			try
			{
				IDbConnection connect = GetConnection(exclusive);

				// With ReadUncommitted, reads can see other transactions' uncommitted changes.
				tr = connect.BeginTransaction(IsolationLevel.ReadUncommitted);
			}
			catch
			{
				// If no transaction was created, the lock is released here because no commit or
				// rollback will follow.
				_oCompactLock.ReleaseReaderLock();
				throw;
			}

			return tr;
		}

		/// <summary>
		/// Executes a parameterized SQL statement with a T-SQL dialect that does not return
		/// result rows.
		/// </summary>
		/// <param name="sql">The SQL statement, with the appropriate parameter markers.</param>
		/// <param name="parameters">The parameters to the query in the correct order.</param>
		/// <param name="transaction">The database transaction context.</param>
		/// <returns>The number of rows affected by the query.</returns>
		public int ExecuteNonQuery(string sql, ParameterSettings[] parameters,
			IDbTransaction transaction)
		{
			// There are up to 100 attempts. Each lock retry sleeps 90 to 149 ms, since Next(60)
			// returns 0 to 59. That is about 14.9 s of sleeping at worst before the last error is
			// rethrown.
			for (int retry = 0; retry < 100; retry++)
			{
				// A fresh command is built for each attempt and disposed at the end of that
				// attempt.
				using (IDbCommand command = GetCommand(sql, parameters, transaction))
				{
					try
					{
						return command.ExecuteNonQuery();
					}
					catch (System.Data.OleDb.OleDbException exDb)
					{
						if (retry == 99)
						{
							throw;
						}

						// OLE DB lock conflicts are recognised by SQLState 3218 together with
						// "lock" in the message. Any other error is rethrown at once.
						if (exDb.Errors.Count > 0 && exDb.Errors[0].SQLState == "3218"
							&& exDb.Errors[0].Message.IndexOf("lock") > -1)
						{
							// Handle deadlock. Delay a variable amount of time
							// and then try again.

							Thread.Sleep(90 + _oRandomDelay.Next(60));
						}
						else
						{
							throw;
						}
					}
					catch (FenviRia.TurboDB.TurboDBException exDb)
					{
						if (retry == 99)
						{
							throw;
						}

						// Only these two TurboDB error codes are retried. All others are rethrown.
						if (exDb.ErrorCode == -47 || exDb.ErrorCode == -106)
						{
							// Handle deadlock. Delay a variable amount of time
							// and then try again.

							Thread.Sleep(90 + _oRandomDelay.Next(60));
						}
						else
						{
							throw;
						}
					}
					catch (NullReferenceException)
					{
						// Database or other deadlock

						if (retry == 99)
						{
							throw;
						}

						// A NullReferenceException is retried only under a TurboDB transaction.
						// Under other providers it propagates.
						if (transaction is FenviRia.TurboDB.TurboDBTransaction)
						{
							// Database or other deadlock

							Thread.Sleep(90 + _oRandomDelay.Next(60));
						}
						else
						{
							throw;
						}
					}
				}
			}

			throw new DataException(string.Format("The query '{0}' could not be executed after 100 attempts.", sql));
		}

		/// <summary>
		/// Executes a parameterized SQL statement with a T-SQL dialect that returns result rows.
		/// </summary>
		/// <param name="sql">The SQL statement, with the appropriate parameter markers.</param>
		/// <param name="parameters">The parameters to the query in the correct order.</param>
		/// <param name="transaction">The database transaction context.</param>
		/// <returns>The results of the query.</returns>
		/// <remarks>The results returned by this method must only be iterated through once.
		/// During iteration, calls to other database methods on this interface must not be
		/// made.</remarks>
		public IDataReader ExecuteQuery(string sql, ParameterSettings[] parameters,
			IDbTransaction transaction)
		{
			IDbCommand cmd = null;
			try
			{
				for (int retry = 0; retry < 100; retry++)
				{
					// This disposes the command from the failed previous attempt before a new one
					// is built.
					if (cmd != null)
						cmd.Dispose();

					cmd = GetCommand(sql, parameters, transaction);
					try
					{
						// With SequentialAccess, callers must read columns in increasing ordinal
						// order.
						IDataReader reader = cmd.ExecuteReader(CommandBehavior.SequentialAccess);

						IDataReader output = new DataReader(cmd, reader);
						// The wrapper now owns the command. Clearing the local copy stops the
						// finally block from disposing it.
						cmd = null;

						return output;
					}
					catch (System.Data.OleDb.OleDbException exDb)
					{
						if (retry == 99)
						{
							throw;
						}

						if (exDb.Errors.Count > 0 && exDb.Errors[0].SQLState == "3218"
							&& exDb.Errors[0].Message.IndexOf("lock") > -1)
						{
							// Handle deadlock. Delay a variable amount of time
							// and then try again.

							Thread.Sleep(90 + _oRandomDelay.Next(60));
						}
						else
						{
							throw;
						}
					}
					catch (FenviRia.TurboDB.TurboDBException exDb)
					{
						if (retry == 99)
						{
							throw;
						}

						if (exDb.ErrorCode == -47 || exDb.ErrorCode == -106)
						{
							// Handle deadlock. Delay a variable amount of time
							// and then try again.

							Thread.Sleep(90 + _oRandomDelay.Next(60));
						}
						else
						{
							throw;
						}
					}
					catch (NullReferenceException)
					{
						// Database or other deadlock

						if (retry == 99)
						{
							throw;
						}

						if (transaction is FenviRia.TurboDB.TurboDBTransaction)
						{
							// Database or other deadlock

							Thread.Sleep(90 + _oRandomDelay.Next(60));
						}
						else
						{
							throw;
						}
					}
				}
			}
			finally
			{
				if (cmd != null)
					cmd.Dispose();
			}

			return null;
		}

		/// <summary>
		/// Commits the supplied database transaction.
		/// </summary>
		/// <param name="transaction">The transaction to commit.</param>
		/// <remarks>After this method returns, the transaction must not be used anymore.
		/// The implementation must dispose the transaction and dispose the active
		/// database connection.</remarks>
		public void CommitTransaction(IDbTransaction transaction)
		{
			// The connection is taken before Commit, since a finished transaction may no longer
			// report its connection.
			IDbConnection conn = transaction.Connection;

			try
			{
				transaction.Commit();
				transaction.Dispose();
			}
			finally
			{
				try
				{
					conn.Close();
					conn.Dispose();
				}
				finally
				{
					// The nested finally blocks release the reader lock even if the commit or the
					// connection close throws.
					_oCompactLock.ReleaseReaderLock();
				}
			}
		}

		/// <summary>
		/// Rolls back the supplied database transaction.
		/// </summary>
		/// <param name="transaction">The transaction to roll back.</param>
		/// <remarks>After this method returns, the transaction must not be used anymore.
		/// The implementation must dispose the transaction and dispose the active
		/// database connection.</remarks>
		public void RollbackTransaction(IDbTransaction transaction)
		{
			IDbConnection conn = transaction.Connection;

			try
			{
				transaction.Rollback();
				transaction.Dispose();
			}
			finally
			{
				try
				{
					conn.Close();
					conn.Dispose();
				}
				finally
				{
					// As with commit, the lock is released whatever the rollback or close does.
					_oCompactLock.ReleaseReaderLock();
				}
			}
		}

		/// <summary>
		/// Closes the result set, causing all resources associated with it to be freed.
		/// </summary>
		/// <param name="results">The results to be closed.</param>
		public void CloseResults(IDataReader results)
		{
			results.Close();
			results.Dispose();
		}

		#region High-Speed Storage Mechanism Support

		/// <summary>
		/// Attempts to save the body of an article to a file using the High Speed Storage
		/// Mechanism (HSSM).
		/// </summary>
		/// <param name="article">The article whose body is to be saved.</param>
		/// <returns>A string uniquely identifying an article body in the High Speed Storage
		/// Mechanism, or <see langword="null"/> if the body could not be saved.</returns>
		public string SaveBody(NewsArticle article)
		{
			// The reader lock keeps region files out of maintenance while a body is written.
			_oCompactLock.AcquireReaderLock(-1);
			try
			{
				return this.DatabaseSettings.Regions.SaveBody(article);
			}
			finally
			{
				_oCompactLock.ReleaseReaderLock();
			}
		}

		/// <summary>
		/// Attempts to load an article body from a file using the High Speed Storage
		/// Mechanism (HSSM).
		/// </summary>
		/// <param name="article">The article whose body is to be loaded.</param>
		/// <param name="key">The key that uniquely identifies the article body, as returned by
		/// <see cref="SaveBody"/>.</param>
		/// <returns><see langword="true"/> if the article body was loaded successfully,
		/// <see langword="false"/> if the article body could not be loaded.</returns>
		public bool LoadBody(NewsArticle article, string key)
		{
			_oCompactLock.AcquireReaderLock(-1);
			try
			{
				return this.DatabaseSettings.Regions.LoadBody(article, key);
			}
			finally
			{
				_oCompactLock.ReleaseReaderLock();
			}
		}

		#endregion

		/// <summary>
		/// Gets a unique value from an auto-incrementing counter.
		/// </summary>
		/// <returns>The next value.</returns>
		public int GetNextID()
		{
			// The lock only serialises callers inside this process. Other processes rely on the
			// database transaction.
			lock (this)
			{
				using (BrariZoTransaction t = new BrariZoTransaction(true))
				{
					// The counter is incremented before it is read, so the value returned is the
					// one this call reserved.
					t.ExecuteNonQuery("UPDATE DatabaseInfo SET LastCounter = LastCounter + 1", new ParameterSettings[0]);
					IDataReader r = t.ExecuteQuery("SELECT LastCounter FROM DatabaseInfo", new ParameterSettings[0]);
					try
					{
						if (r.Read())
						{
							return r.GetInt32(0);
						}
					}
					finally
					{
						t.CloseResults(r);
					}

					// An empty DatabaseInfo table means the UPDATE touched no row. The row is
					// seeded with counter 1, which is then returned.
					t.ExecuteNonQuery("INSERT INTO DatabaseInfo (CurrentVersion, LastCounter) VALUES (3, 1)", new ParameterSettings[0]);
					return 1;
				}
			}
		}

		/// <summary>
		/// Gets a value indicating whether Restart commands issued through this core
		/// service will respect the transaction context they were issued under. If not,
		/// they will issue the command on all committed transactions.
		/// </summary>
		public bool UseRestartTransaction
		{
			get
			{
				return true;
			}
		}

		#endregion

		// NOTE: This is little more than a wrapper over a normal data reader object.
		// Some providers only release all database resources activated by a command
		// if the command's dispose method is called too. Since this command would
		// otherwise never be disposed, we wrap a data reader so that disposing the
		// reader also disposes the command.

		sealed class DataReader : IDataReader
		{
			IDbCommand _oCommand;
			IDataReader _oReader;

			public DataReader(IDbCommand command, IDataReader reader)
			{
				_oCommand = command;
				_oReader = reader;
			}

			#region IDataReader Members

			public int RecordsAffected
			{
				get
                {
					return _oReader.RecordsAffected;
                }
			}

			public bool IsClosed
			{
				get
                {
					return _oReader.IsClosed;
                }
			}

			public bool NextResult()
			{
				return _oReader.NextResult();
			}

			public void Close()
			{
				_oReader.Close();
			}

			public bool Read()
			{
				return _oReader.Read();
			}

			public int Depth
			{
				get
                {
					return _oReader.Depth;
                }
			}

			public System.Data.DataTable GetSchemaTable()
			{
				return _oReader.GetSchemaTable();
			}

			#endregion

			#region IDisposable Members

			/// <summary>
			/// Disposing the reader also disposes the command that produced it. This is the reason
			/// the wrapper exists.
			/// </summary>
			public void Dispose()
			{
				_oReader.Dispose();
				_oCommand.Dispose();
			}

			#endregion

			#region IDataRecord Members

			public int GetInt32(int i)
			{
				return _oReader.GetInt32(i);
			}

			public object this[string name]
			{
				get {
					return _oReader[name];
				}
			}

			object IDataRecord.this[int i]
			{
				get {
					return _oReader[i];
				}
			}

			/// <summary>
			/// DBNull is returned as null, so callers test for null rather than calling IsDBNull.
			/// </summary>
			public object GetValue(int i)
			{
				object output = _oReader.GetValue(i);
				if (output == DBNull.Value)
					output = null;
				return output;
			}

			public bool IsDBNull(int i)
			{
				return _oReader.IsDBNull(i);
			}

			public long GetBytes(int i, long fieldOffset, byte[] buffer, int bufferoffset,
				int length)
			{
				return _oReader.GetBytes(i, fieldOffset, buffer, bufferoffset, length);
			}

			public byte GetByte(int i)
			{
				return _oReader.GetByte(i);
			}

			public Type GetFieldType(int i)
			{
				return _oReader.GetFieldType(i);
			}

			public decimal GetDecimal(int i)
			{
				return _oReader.GetDecimal(i);
			}

			public int GetValues(object[] values)
			{
				return _oReader.GetValues(values);
			}

			public string GetName(int i)
			{
				return _oReader.GetName(i);
			}

			public int FieldCount
			{
				get
                {
					return _oReader.FieldCount;
                }
			}

			public long GetInt64(int i)
			{
				return _oReader.GetInt64(i);
			}

			public double GetDouble(int i)
			{
				return _oReader.GetDouble(i);
			}

			public bool GetBoolean(int i)
			{
				return _oReader.GetBoolean(i);
			}

			public Guid GetGuid(int i)
			{
				return _oReader.GetGuid(i);
			}

			public DateTime GetDateTime(int i)
			{
				return _oReader.GetDateTime(i);
			}

			public int GetOrdinal(string name)
			{
				return _oReader.GetOrdinal(name);
			}

			public string GetDataTypeName(int i)
			{
				return _oReader.GetDataTypeName(i);
			}

			public float GetFloat(int i)
			{
				return _oReader.GetFloat(i);
			}

			public IDataReader GetData(int i)
			{
				return _oReader.GetData(i);
			}

			public long GetChars(int i, long fieldoffset, char[] buffer, int bufferoffset,
				int length)
			{
				return _oReader.GetChars(i, fieldoffset, buffer, bufferoffset, length);
			}

			public string GetString(int i)
			{
				return _oReader.GetString(i);
			}

			public char GetChar(int i)
			{
				return _oReader.GetChar(i);
			}

			public short GetInt16(int i)
			{
				return _oReader.GetInt16(i);
			}

			#endregion
		}
	}
}
