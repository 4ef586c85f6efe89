/*
 * Stores newsgroups as rows of the Groups table and reads them back, running every statement
 * through a BrariZoTransaction. Add, Update and Delete each open and commit their own transaction.
 * GetEnumerator streams all rows as Newsgroup objects and, as it goes, refills an in-memory table
 * of per-group thread counts. GetThreadCount reads that table. IncrementThreadCount and
 * DecrementThreadCount change it and write the new count inside a transaction the caller supplies
 * and commits. Thread counts are therefore only known for groups returned by the latest
 * enumeration.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using LANNEVEL.Common;
using LANNEVEL.BrariZo.Common;

namespace LANNEVEL.BrariZo.Database
{
	internal class DatabaseNewsgroupList: MarshalByRefObject, INewsgroupList
	{
        private DatabaseStorage _oStorage;
        /// <summary>
        /// Thread counts keyed by Newsgroup, using Newsgroup's own equality; replaced at the start
        /// of each enumeration and changed by the increment and decrement methods.
        /// </summary>
        private IDictionary<Newsgroup, Int32> _oThreadCount = new Dictionary<Newsgroup, Int32>();

		/// <summary>
		/// The storage is handed to every Newsgroup built in GetEnumerator.
		/// </summary>
		public DatabaseNewsgroupList(DatabaseStorage storage)
		{
			_oStorage = storage;
		}

        #region INewsgroupList Members

        public void Add(Newsgroup newsgroup)
        {
            // The new ID is written back into the caller's object before the insert, so the caller
            // sees it even if the insert later fails.
            newsgroup.ID = DatabaseFunctions.Current.GetNextID();
            ParameterSettings paramID = DatabaseFunctions.CreateParam("Groups.ID", newsgroup.ID);
            ParameterSettings paramName = DatabaseFunctions.CreateParam("Groups.Name", newsgroup.Name);
            ParameterSettings paramCreatedDate = DatabaseFunctions.CreateParam("Groups.CreatedDate", newsgroup.Created);
            ParameterSettings paramDescription = DatabaseFunctions.CreateParam("Groups.Description", newsgroup.Description);
            ParameterSettings paramFirstMessageID = DatabaseFunctions.CreateParam("Groups.FirstMessageID", newsgroup.FirstMessageID);
            ParameterSettings paramLastMessageID = DatabaseFunctions.CreateParam("Groups.LastMessageID", newsgroup.LastMessageID);
            // The enum's numeric value is stored as a one-character string with that character
            // code; GetEnumerator reverses this by casting the first character back.
            ParameterSettings paramStatus = DatabaseFunctions.CreateParam("Groups.PostingStatus", new String((Char)newsgroup.Status, 1));
            ParameterSettings paramArticleCount = DatabaseFunctions.CreateParam("Groups.MessageCount", newsgroup.ArticleCount);
            ParameterSettings paramLastMessageDate = DatabaseFunctions.CreateParam("Groups.LastMessageDate", newsgroup.LastMessageDate);
            ParameterSettings paramFriendlyName = DatabaseFunctions.CreateParam("Groups.FriendlyName", newsgroup.FriendlyName);
            // New groups always start with a stored thread count of 0, and no entry is added to
            // the in-memory table, so GetThreadCount also gives 0 for them.
            ParameterSettings paramThreadCount = DatabaseFunctions.CreateParam("Groups.ThreadCount", 0);
            ParameterSettings paramType = DatabaseFunctions.CreateParam("Groups.GroupType", (int)newsgroup.Type);

			using(BrariZoTransaction oTranslation = new BrariZoTransaction())
			{
				// Parameters are positional, so their order must match the column list and the
				// twelve placeholders.
				oTranslation.ExecuteNonQuery(
					"INSERT INTO Groups (ID, Name, CreatedDate, Description, FirstMessageID, LastMessageID, PostingStatus, MessageCount, LastMessageDate, FriendlyName, ThreadCount, GroupType) VALUES (?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?)",
					paramID, paramName, paramCreatedDate, paramDescription, paramFirstMessageID, paramLastMessageID, paramStatus, paramArticleCount, paramLastMessageDate, paramFriendlyName, paramThreadCount, paramType);

                oTranslation.Commit();
			}
		}

		public void Delete(Newsgroup newsgroup)
		{
            ParameterSettings paramID = DatabaseFunctions.CreateParam("Groups.ID", newsgroup.ID);
			using(BrariZoTransaction oTransaction = new BrariZoTransaction())
			{
				// Rows that refer to the group are removed before the Groups row itself; Commit is
				// reached only if all four deletes succeed, and an exception skips it.
				oTransaction.ExecuteNonQuery(
                    "DELETE FROM ServerGroups WHERE GroupID = ?", paramID);

				oTransaction.ExecuteNonQuery(
                    "DELETE FROM GroupMessages WHERE GroupID = ?", paramID);

                oTransaction.ExecuteNonQuery(
                    "DELETE FROM GroupThreads WHERE GroupID = ?", paramID);
				
				oTransaction.ExecuteNonQuery(
                    "DELETE FROM Groups WHERE ID = ?", paramID);

				oTransaction.Commit();
			}
		}

		public void Update(Newsgroup newsgroup)
		{
			ParameterSettings paramID = DatabaseFunctions.CreateParam("Groups.ID", newsgroup.ID);
			ParameterSettings paramName = DatabaseFunctions.CreateParam("Groups.Name", newsgroup.Name);
			ParameterSettings paramCreatedDate = DatabaseFunctions.CreateParam("Groups.CreatedDate", newsgroup.Created);
			ParameterSettings paramDescription = DatabaseFunctions.CreateParam("Groups.Description", newsgroup.Description);
			ParameterSettings paramFirstMessageID = DatabaseFunctions.CreateParam("Groups.FirstMessageID", newsgroup.FirstMessageID);
			ParameterSettings paramLastMessageID = DatabaseFunctions.CreateParam("Groups.LastMessageID", newsgroup.LastMessageID);
            ParameterSettings paramStatus = DatabaseFunctions.CreateParam("Groups.PostingStatus", new String((Char)newsgroup.Status, 1));
			ParameterSettings paramArticleCount = DatabaseFunctions.CreateParam("Groups.MessageCount", newsgroup.ArticleCount);
			ParameterSettings paramLastMessageDate = DatabaseFunctions.CreateParam("Groups.LastMessageDate", newsgroup.LastMessageDate);
            ParameterSettings paramFriendlyName = DatabaseFunctions.CreateParam("Groups.FriendlyName", newsgroup.FriendlyName);
            ParameterSettings paramType = DatabaseFunctions.CreateParam("Groups.GroupType", (int)newsgroup.Type);

			using(BrariZoTransaction oTransaction = new BrariZoTransaction())
			{
				// The SET list leaves out CreatedDate and ThreadCount, so only the increment and
				// decrement methods change the stored thread count; paramID goes last to fill the
				// WHERE placeholder.
				oTransaction.ExecuteNonQuery(
					"UPDATE Groups SET Name = ?, Description = ?, FirstMessageID = ?, LastMessageID = ?, PostingStatus = ?, MessageCount = ? , LastMessageDate = ?, FriendlyName = ?, GroupType = ? WHERE ID = ?",
                    paramName, paramDescription, paramFirstMessageID, paramLastMessageID, paramStatus, paramArticleCount,
                    paramLastMessageDate, paramFriendlyName, paramType, paramID);

                oTransaction.Commit();
			}
		}

        public IEnumerator<Newsgroup> GetEnumerator()
        {
            // This is an iterator, so the table is cleared on the first MoveNext, not when
            // GetEnumerator is called.
            _oThreadCount = new Dictionary<Newsgroup, Int32>();

            // The transaction and reader stay open while the caller handles each yielded group,
            // until the enumeration ends or is disposed.
            using(BrariZoTransaction oTransaction = new BrariZoTransaction(true))
			{
                IDataReader oReader = oTransaction.ExecuteQuery(
                    "SELECT ID, Name, Description, FirstMessageID, LastMessageID, CreatedDate, PostingStatus, MessageCount, LastMessageDate, FriendlyName, ThreadCount, GroupType FROM Groups ORDER BY ID", null);

				try
				{
                    while(oReader.Read())
                    {
                        // Column indexes follow the SELECT list order.
                        Int32 iID = oReader.GetInt32(0);
                        String strName = oReader.GetString(1);
                        Object oDescription = oReader.GetValue(2);
                        Int32 iFirstMessageID = oReader.GetInt32(3);
                        Int32 iLastMessageID = oReader.GetInt32(4);
                        DateTime dtCreatedDate = oReader.GetDateTime(5);
                        String strStatus = oReader.GetString(6);
                        Object oArticleCount = oReader.GetValue(7);
                        DateTime dtLastMessageDate = oReader.GetDateTime(8);
                        Object oFriendlyName = oReader.GetValue(9);
                        Int32 iThreadCount = oReader.GetInt32(10);
                        Int32 iType = oReader.GetInt32(11);

                        String strDescription;
                        // A null description is turned into an empty string.
                        if(oDescription == null)
                        {
                            strDescription = String.Empty;
                        }
                        else
                        {
                            strDescription = (String)oDescription;
                        }

                        GroupStatus oStatus;
                        try
                        {
                            // An empty status string makes the index throw, and that case falls
                            // back to Unknown.
                            oStatus = (GroupStatus)strStatus[0];
                        }
                        catch(Exception)
                        {
                            oStatus = GroupStatus.Unknown;
                        }

                        Int32 iArticleCount;
                        if(oArticleCount == null)
                        {
                            iArticleCount = 0;
                        }
                        else
                        {
                            iArticleCount = (Int32)oArticleCount;
                        }

                        String strFriendlyName;
                        if(oFriendlyName == null)
                        {
                            strFriendlyName = null;
                        }
                        else
                        {
                            strFriendlyName = (String)oFriendlyName;
                        }
                        // A missing or empty friendly name falls back to the group name.
                        if(strFriendlyName == null || strFriendlyName == String.Empty)
                        {
                            strFriendlyName = strName;
                        }

                        Newsgroup oNewsgroup = new Newsgroup(_oStorage, iID, strName, strDescription, iFirstMessageID, iLastMessageID, dtCreatedDate, oStatus, iArticleCount, dtLastMessageDate, strFriendlyName, (NewsgroupType)iType);
                        // Add throws if an equal Newsgroup already appears earlier in the same
                        // enumeration.
                        _oThreadCount.Add(oNewsgroup, iThreadCount);
                        yield return oNewsgroup;
                    }
				}
				finally
				{
                    // Runs when the loop ends and also when the caller stops early and disposes
                    // the enumerator, so the reader is closed either way.
                    oTransaction.CloseResults(oReader);
				}
			}
        }

        IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        /// <summary>
        /// Nothing to release, because each method opens and disposes its own transaction.
        /// </summary>
        public void Dispose()
        {
        }

        public Int32 GetThreadCount(Newsgroup newsgroup)
        {
            Int32 iThreadCount;
            // TryGetValue leaves 0 for a group that is not in the table, for example one added
            // after the last enumeration.
            _oThreadCount.TryGetValue(newsgroup, out iThreadCount);
            return iThreadCount;
        }

        public Int32 IncrementThreadCount(Newsgroup newsgroup, BrariZoTransaction oTransaction)
        {
            // Locking on the newsgroup object serialises changes to one group's count, so two
            // callers cannot both read 4 and write 5.
            lock(newsgroup)
            {
                Int32 iThreadCount = GetThreadCount(newsgroup);
                // For example, a cached 4 becomes 5 and is written to the row; a group missing
                // from the table goes from 0 to 1.
                iThreadCount++;
                _oThreadCount[newsgroup] = iThreadCount;
                // Update thread count in database, in the caller's transaction: a second
                // connection would wait on the lock that transaction holds.
                ParameterSettings paramThreadCount = DatabaseFunctions.CreateParam("Groups.ThreadCount", iThreadCount);
                ParameterSettings paramID = DatabaseFunctions.CreateParam("Groups.ID", newsgroup.ID);
                // No Commit here; the new count is kept only if the caller commits its
                // transaction, while the in-memory value has already changed.
                oTransaction.ExecuteNonQuery(
                    "UPDATE Groups SET ThreadCount = ? WHERE ID = ?", paramThreadCount, paramID);
                return iThreadCount;
            }
        }

        public Int32 DecrementThreadCount(Newsgroup newsgroup, BrariZoTransaction oTransaction)
        {
            lock(newsgroup)
            {
                Int32 iThreadCount = GetThreadCount(newsgroup);
                // There is no lower bound: a count of 0 becomes -1.
                iThreadCount--;
                _oThreadCount[newsgroup] = iThreadCount;
                // Update thread count in database, in the caller's transaction: a second
                // connection would wait on the lock that transaction holds.
                ParameterSettings paramThreadCount = DatabaseFunctions.CreateParam("Groups.ThreadCount", iThreadCount);
                ParameterSettings paramID = DatabaseFunctions.CreateParam("Groups.ID", newsgroup.ID);
                oTransaction.ExecuteNonQuery(
                    "UPDATE Groups SET ThreadCount = ? WHERE ID = ?", paramThreadCount, paramID);
                return iThreadCount;
            }
        }
        #endregion
    }
}
