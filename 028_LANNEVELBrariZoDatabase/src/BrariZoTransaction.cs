using System;
using System.Data;

namespace LANNEVEL.BrariZo.Database
{
	/// <summary>
	/// Provides a Using statement for transaction handling.
	/// </summary>
	public class BrariZoTransaction : IDbTransaction
	{
		#region Fields

		/// <summary>Stores the transaction object.</summary>
		private IDbTransaction _oTransaction;
		/// <summary>Gets if this transaction is finished.</summary>
		private bool _bFinished;
		/// <summary>Gets if this transaction should be committed when closed.</summary>
		private bool _bAutoCommit;
		/// <summary>Gets if this transaction is a exclusive use transaction.</summary>
		private bool _bExclusive;

		#endregion

		#region Constructors

		/// <summary>Creates an instance of the BrariZoTransaction class.</summary>
		public BrariZoTransaction()
			: this(false)
		{
		}
		/// <summary>Creates an instance of the BrariZoTransaction class.</summary>
		/// <param name="autoCommit">Determines if this transaction is automatically committed when closed.</param>
		public BrariZoTransaction(bool autoCommit)
			: this(autoCommit ? TransactionOptions.AutoCommit : 0)
		{
		}
		/// <summary>Creates an instance of the BrariZoTransaction class.</summary>
		/// <param name="options">The options for the transaction.</param>
		public BrariZoTransaction(TransactionOptions options)
		{
			// Options are bit flags, so AutoCommit and Exclusive can be combined; 0 means neither,
			// which rolls back on Dispose.
			_bAutoCommit = (options & TransactionOptions.AutoCommit) != 0;
			_bExclusive = (options & TransactionOptions.Exclusive) != 0;
			// The transaction begins as soon as the object is built, so it is meant to be created
			// inside a using block.
			Start();
		}

		#endregion

		#region Utility Methods

		/// <summary>Does the actual work.</summary>
		private void Start()
		{
			_oTransaction = DatabaseFunctions.Current.BeginTransaction(_bExclusive);
			_bFinished = false;
		}
		/// <summary>Rolls this transaction back.</summary>
		public void Rollback()
		{
			try
			{
				// Failures are swallowed so a rollback never throws; the transaction is marked
				// finished either way.
				DatabaseFunctions.Current.RollbackTransaction(_oTransaction);
			}
			catch
			{
				// ignore
			}
			_bFinished = true;
		}
		/// <summary>Does the actual commitment.</summary>
		public void Commit()
		{
			try
			{
				// A failed commit is passed on to the caller; CommitTransaction has already closed
				// the connection and released the lock, so the transaction only counts as finished.
				DatabaseFunctions.Current.CommitTransaction(_oTransaction);
			}
			catch
			{
				_bFinished = true;
				throw;
			}
			_bFinished = true;
		}

		#endregion

		#region IDbTransaction Members

		/// <summary>Gets the database connection used.</summary>
		public IDbConnection Connection
		{
			get
			{
				return _oTransaction.Connection;
			}
		}
		/// <summary>Gets the isolation level active for this transaction.</summary>
		public IsolationLevel IsolationLevel
		{
			get
			{
				return _oTransaction.IsolationLevel;
			}
		}

		#endregion

		#region IDisposable Members

		/// <summary>Disposed of the object.</summary>
		public void Dispose()
		{
			// An explicit Commit or Rollback sets the finished flag, so Dispose then does nothing
			// more.
			if (!_bFinished)
			{
				if (_bAutoCommit)
				{
					Commit();
				}
				else
				{
					Rollback();
				}
			}
		}

		#endregion

		#region Query Methods

		/// <summary>
		/// Executes a SQL statement that returns no rows.
		/// </summary>
		/// <param name="sql">The SQL query to execute.</param>
		/// <param name="parameters">The parameter values.</param>
		/// <returns>The number of rows affected.</returns>
		public int ExecuteNonQuery(string sql, params ParameterSettings[] parameters)
		{
			try
			{
				// The finally block runs even when the statement throws, so an exclusive
				// transaction is still restarted after a failed statement.
				return DatabaseFunctions.Current.ExecuteNonQuery(sql, parameters, _oTransaction);
			}
			finally
			{
				// Exclusive transactions commit after every statement, which makes each statement
				// durable by itself; a later Rollback undoes only work done since the last
				// restart.
				if (_bExclusive)
				{
					RestartTransaction();
				}
			}
		}
		/// <summary>Executes a query that returns rows.</summary>
		/// <param name="sql">The SQL to execute.</param>
		/// <param name="parameters">The parameters to use.</param>
		/// <returns>The results.</returns>
		public IDataReader ExecuteQuery(string sql, params ParameterSettings[] parameters)
		{
			// Queries do not restart the transaction, because committing while a reader is still
			// open would end the transaction under it.
			return DatabaseFunctions.Current.ExecuteQuery(sql, parameters, _oTransaction);
		}
		/// <summary>Closes the input results.</summary>
		/// <param name="results">The results to close.</param>
		public void CloseResults(IDataReader results)
		{
			DatabaseFunctions.Current.CloseResults(results);
		}
		/// <summary>Restarts this transaction.</summary>
		public void RestartTransaction()
		{
			// When the module does not use restarts, exclusive statements all stay in one
			// transaction until it is disposed.
			if (DatabaseFunctions.Current.UseRestartTransaction)
			{
				// Commit and Start must run in this order: Start replaces the held transaction and
				// clears the finished flag, so the object can be used again and Dispose still
				// acts.
				Commit();
				Start();
			}
		}

		#endregion
	}
}
