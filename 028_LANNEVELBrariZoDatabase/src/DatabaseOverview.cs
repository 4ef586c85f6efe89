using System;
using System.Collections.Generic;
using System.Data;
using System.Text;

using LANNEVEL.Common.Net;
using LANNEVEL.BrariZo.Common;

namespace LANNEVEL.BrariZo.Database
{
	/// <summary>
	/// Overview storage for one group, read straight from the article tables. Save and Delete do
	/// nothing because Save and Remove on the group already keep the rows in step.
	/// </summary>
	internal class DatabaseOverview : MarshalByRefObject, IThreadedOverviewStorage
	{
		/// <summary>
		/// Creates a new instance of DatabaseOverview
		/// </summary>
		/// <param name="storage">Database storage</param>
		/// <param name="newsgroupStorage">Storage of the newsgroup</param>
		/// <param name="newsgroup">Newsgroup</param>
		public DatabaseOverview(DatabaseStorage storage, DatabaseNewsgroup newsgroupStorage, Newsgroup newsgroup)
		{
			_oStorage = storage;
			_oNewsgroupStorage = newsgroupStorage;
			_oNewsgroup = newsgroup;
		}

		/// <summary>
		/// Saves an article overview.  Does nothing.
		/// </summary>
		/// <param name="overview">Overview to save.</param>
        public void Save(Overview overview)
		{
		}

		/// <summary>
		/// Removes an article from the overview. Does nothing.
		/// </summary>
		/// <param name="index">Index in the group of the article.</param>
		public void Delete(int index)
		{
		}

		/// <summary>
		/// Returns a collection of overviews for the specified range.
		/// </summary>
		/// <param name="min">The first index in the overview list.</param>
		/// <param name="max">The last index in the overview list.</param>
		/// <returns>The overview information.</returns>
        public IEnumerable<Overview> GetOverview(int min, int max)
		{
			// The returned collection can be enumerated only once. A max of Int32.MaxValue reads
			// up to the group's last article.
			return new OverviewCollection(_oNewsgroup, min, max);
		}

		/// <summary>
		/// Frees any resources being used.
		/// </summary>
		public void Dispose()
		{
		}

		internal static Overview LoadCurrent(IDataReader reader)
		{
			return LoadCurrent(reader, 0);
		}

        internal static ThreadOverview LoadThreadCurrent(IDataReader reader)
        {
            ThreadOverview result;
            result.StartMessage = LoadCurrent(reader, 0);
            // Thread rows hold 19 columns: 0 to 8 for the start message, 9 to 17 for the last
            // reply in the same order, and 18 for the reply count.
            result.LastReply = LoadCurrent(reader, 9);
            result.NumReplies = reader.GetInt32(18);
            return result;
        }

        /// <summary>
        /// The columns must come in this order from start onward: ID, MessageID, PostedDate,
        /// TimeZoneBias, BodyLines, BodyBytes, FromName, Subject, ReferencedMessages.
        /// </summary>
        private static Overview LoadCurrent(IDataReader reader, int start)
		{
            Overview result = new Overview();
			result.Index = reader.GetInt32(start + 0);
			result.MessageID = DatabaseStorage.DeserializeHeaderValue(reader.GetString(start + 1));
			DateTime date = reader.GetDateTime(start + 2);
			int timezone = reader.GetInt32(start + 3);
			result.Date = System.Text.Encoding.ASCII.GetBytes((new DateTimeTZ(date, timezone)).ToString());
			result.Lines = reader.GetInt32(start + 4);
			result.Bytes = reader.GetInt32(start + 5);
			result.Author = DatabaseStorage.DeserializeHeaderValue(reader.GetString(start + 6));
			result.Subject = DatabaseStorage.DeserializeHeaderValue(reader.GetString(start + 7));
			object references = reader.GetValue(start + 8);
			// A null references column leaves References at its default.
			if (references != null && references != DBNull.Value)
			{
				result.References = DatabaseStorage.DeserializeHeaderValue((string)references);
			}
			return result;
		}

		/// <summary>
		/// Gets the replies to a specific message
		/// </summary>
		/// <param name="index">Index in the article</param>
		/// <returns>Collection of overview objects.  The index will be set so that it stays consistant with the overall index.</returns>
        public IEnumerable<Overview> GetReplies(int index)
		{
            // Returns only the direct replies, not the deeper ones.
            List<Overview> result = new List<Overview>();
            using(BrariZoTransaction transaction = new BrariZoTransaction(true))
            {
                ParameterSettings pGID = DatabaseFunctions.CreateParam("GroupMessages.GroupID", _oNewsgroup.ID);
                ParameterSettings pParentID = DatabaseFunctions.CreateParam("GroupMessages.ParentID", index);
                IDataReader reader = transaction.ExecuteQuery("SELECT GroupMessages.ID, Messages.MessageID, Messages.PostedDate, Messages.TimeZoneBias, Messages.BodyLines, Messages.BodyBytes, Messages.FromName, Messages.Subject, Messages.ReferencedMessages FROM GroupMessages INNER JOIN Messages ON GroupMessages.MessageID = Messages.MessageID WHERE GroupMessages.GroupID = ? AND GroupMessages.ParentID = ?", pGID, pParentID);
                try
                {
                    while (reader.Read())
                    {
                        result.Add(LoadCurrent(reader));
                    }
                }
                finally
                {
                    transaction.CloseResults(reader);
                }
            }
			return result;
		}

        public IEnumerable<ThreadOverview> GetThreads(ThreadSortOrder order)
        {
            // Thread enumeration runs from the last message index down to the first.
            return new ThreadCollection(_oNewsgroup, order, _oNewsgroup.LastMessageID, _oNewsgroup.FirstMessageID);
        }

        public int ThreadCount
        {
            get
            {
                return ((DatabaseNewsgroupList)_oStorage.MasterNewsgroupList).GetThreadCount(_oNewsgroup);
            }
        }

        public ThreadOverview GetThreadFromArticle(int index)
        {
            using (BrariZoTransaction transaction = new BrariZoTransaction(true))
            {
                int start = _oNewsgroupStorage.FindStartMessage(transaction, index);
                // Passing start as both max and min reads a single thread. The enumerator is not
                // disposed here, because the loop returns early.
                ThreadCollection threadColl = new ThreadCollection(_oNewsgroup, ThreadSortOrder.RecentStartFirst, start, start);
                foreach (ThreadOverview ov in threadColl)
                {
                    return ov;
                }
            }
            // The default value is returned when the article's root has no GroupThreads row.
            return default(ThreadOverview);
        }

		private DatabaseStorage _oStorage;
		private DatabaseNewsgroup _oNewsgroupStorage;
		private Newsgroup _oNewsgroup;
	}
}
