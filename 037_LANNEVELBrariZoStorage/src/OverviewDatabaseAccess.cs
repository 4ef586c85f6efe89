/*
 * Exposes an OverviewDatabase through the threaded and plain overview storage interfaces,
 * forwarding each call unchanged to the wrapped instance. Deriving from MarshalByRefObject lets
 * remoting clients hold a proxy, so calls run against the database in the owning process. The
 * database's lifetime stays with whoever supplied it.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Remoting;

namespace LANNEVEL.BrariZo.Storage
{
	class OverviewDatabaseAccess : MarshalByRefObject, LANNEVEL.BrariZo.Common.IThreadedOverviewStorage, LANNEVEL.BrariZo.Common.IOverviewStorage
	{
		public OverviewDatabaseAccess(OverviewDatabase database)
		{
			_oDatabase=database;
		}

		private OverviewDatabase _oDatabase;

		#region IThreadedOverviewStorage Members

		public System.Collections.Generic.IEnumerable<LANNEVEL.BrariZo.Common.Overview> GetReplies(int index)
		{
			return _oDatabase.GetReplies(index);
		}

		public System.Collections.Generic.IEnumerable<LANNEVEL.BrariZo.Common.ThreadOverview> GetThreads(LANNEVEL.BrariZo.Common.ThreadSortOrder order)
		{
			return _oDatabase.GetThreads(order);
		}

		public int ThreadCount { get { return _oDatabase.ThreadCount; } }

		public LANNEVEL.BrariZo.Common.ThreadOverview GetThreadFromArticle(int index)
		{
			return _oDatabase.GetThreadFromArticle(index);
		}
		#endregion

		#region IOverviewStorage Members

		public void Save(LANNEVEL.BrariZo.Common.Overview overview)
		{
			_oDatabase.Save(overview);
		}

		public void Delete(int index)
		{
			_oDatabase.Delete(index);
		}

		public System.Collections.Generic.IEnumerable<LANNEVEL.BrariZo.Common.Overview> GetOverview(int min, int max)
		{
			return _oDatabase.GetOverview(min, max);
		}
		#endregion

		#region IDisposable Members

		/// <summary>
		/// Nothing is released here; the wrapped database stays open for other users.
		/// </summary>
		public void Dispose()
		{
		}

		#endregion
	}
}
