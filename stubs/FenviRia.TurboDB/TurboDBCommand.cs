// Stands in for the vendor's SQL layer (FenviRia.TurboDB): TurboDBCommand, TurboDBParameter and its
// collection, and TurboDBTransaction, with the members that 001's files and 028 use. The native
// engine that runs the SQL is not part of this build, so executing a command and committing or
// rolling back a transaction throw the engine's TurboDBException.
using System;
using System.Collections;
using System.ComponentModel;
using System.Data;

namespace FenviRia.TurboDB
{
	public sealed class TurboDBCommand : Component, IDbCommand
	{
		private TurboDBParameterCollection parameters = new TurboDBParameterCollection();

		public TurboDBCommand(string commandText, TurboDBConnection connection)
		{
			CommandText = commandText;
			Connection = connection;
			CommandType = CommandType.Text;
		}

		public TurboDBCommand(TurboDBCommand command)
		{
			CommandText = command.CommandText;
			Connection = command.Connection;
			CommandType = command.CommandType;
		}

		public string CommandText { get; set; }
		public int CommandTimeout { get; set; }
		public CommandType CommandType { get; set; }
		public IDbConnection Connection { get; set; }
		public IDataParameterCollection Parameters { get { return parameters; } }
		public IDbTransaction Transaction { get; set; }
		public UpdateRowSource UpdatedRowSource { get; set; }

		/// <summary>
		/// Cancel and Prepare do nothing in this stub. Under the IDbCommand contract, Prepare
		/// creates a prepared version of the command on the data source and Cancel tries to stop a
		/// running command.
		/// </summary>
		public void Cancel() { }
		public void Prepare() { }
		public IDbDataParameter CreateParameter() { return new TurboDBParameter(); }
		public int ExecuteNonQuery() { throw TurboDBEngine.NotAvailable(); }
		public object ExecuteScalar() { throw TurboDBEngine.NotAvailable(); }
		public TurboDBDataReader ExecuteReader(CommandBehavior behavior) { throw TurboDBEngine.NotAvailable(); }
		IDataReader IDbCommand.ExecuteReader() { return ExecuteReader(CommandBehavior.Default); }
		IDataReader IDbCommand.ExecuteReader(CommandBehavior behavior) { return ExecuteReader(behavior); }
		public short ExecuteHandle(out int cursorType) { throw TurboDBEngine.NotAvailable(); }
	}

	public sealed class TurboDBParameter : IDbDataParameter
	{
		public DbType DbType { get; set; }
		public ParameterDirection Direction { get; set; }
		public bool IsNullable { get { return true; } }
		public string ParameterName { get; set; }
		public string SourceColumn { get; set; }
		public DataRowVersion SourceVersion { get; set; }
		public object Value { get; set; }
		public byte Precision { get; set; }
		public byte Scale { get; set; }
		public int Size { get; set; }
	}

	public sealed class TurboDBParameterCollection : ArrayList, IDataParameterCollection
	{
		public object this[string parameterName]
		{
			get { return this[IndexOf(parameterName)]; }
			set { this[IndexOf(parameterName)] = value; }
		}

		public bool Contains(string parameterName) { return IndexOf(parameterName) >= 0; }

		public int IndexOf(string parameterName)
		{
			for (int i = 0; i < Count; i++)
				if (((TurboDBParameter)this[i]).ParameterName == parameterName)
					return i;
			return -1;
		}

		public void RemoveAt(string parameterName) { RemoveAt(IndexOf(parameterName)); }
	}

	public sealed class TurboDBTransaction : IDbTransaction
	{
		private TurboDBConnection connection;

		public TurboDBTransaction(TurboDBConnection connection) { this.connection = connection; }

		public IDbConnection Connection { get { return connection; } }
		public IsolationLevel IsolationLevel { get { return IsolationLevel.Unspecified; } }
		public void Commit() { throw TurboDBEngine.NotAvailable(); }
		public void Rollback() { throw TurboDBEngine.NotAvailable(); }
		public void Dispose() { }
	}
}
