/*
 * Stores the articles of one newsgroup as GroupMessages rows, keyed by group ID and article index,
 * and keeps their threads in step. Each reply row holds a ParentID pointing to the article it
 * answers. Each thread start has a GroupThreads row with ReplyCount and LastReplyID. Save runs
 * inside the caller's token transaction, while Load and Remove open their own. FindStartMessage
 * walks ParentID links up to the thread start; Save, Remove and the DatabaseOverview returned by
 * OpenOverview use it to find which GroupThreads row to adjust.
 */
using System;
using System.Collections.Generic;
using System.Data;

using LANNEVEL.Common.Net;
using LANNEVEL.BrariZo.Common;

namespace LANNEVEL.BrariZo.Database
{
	internal class DatabaseNewsgroup : MarshalByRefObject, INewsgroupStorage
	{
		/// <summary>
		/// Creates a new instance of DatabaseNewsgroup
		/// </summary>
		/// <param name="storage">Database storage</param>
		/// <param name="newsgroup">Newsgroup</param>
		public DatabaseNewsgroup(DatabaseStorage storage, Newsgroup newsgroup)
		{
			_oStorage = storage;
			_oNewsgroup = newsgroup;
		}

		/// <summary>
		/// Loads an article from the group.
		/// </summary>
		/// <param name="index">Index in the group of the article.</param>
		/// <returns>The loaded article.</returns>
		public NewsArticle Load(int index)
		{
			// The join yields the Messages row of the article stored at this index in this group.
			// DatabaseStorage.LoadArticle reads it before the using block disposes the
			// transaction.
			ParameterSettings pGID = DatabaseFunctions.CreateParam("GroupMessages.GroupID", _oNewsgroup.ID);
			ParameterSettings pIndex = DatabaseFunctions.CreateParam("GroupMessages.ID", index);

			using (BrariZoTransaction transaction = new BrariZoTransaction(true))
			{
                IDataReader reader = transaction.ExecuteQuery("SELECT Messages.MessageID, Messages.Subject, Messages.PostedDate, Messages.TimeZoneBias, Messages.FromName, Messages.Body, Messages.ReferencedMessages, Messages.BodyLines, Messages.BodyBytes FROM GroupMessages, Messages WHERE Messages.MessageID = GroupMessages.MessageID AND GroupMessages.GroupID = ? AND GroupMessages.ID = ?", pGID, pIndex);
				return DatabaseStorage.LoadArticle(transaction, reader);
			}
		}

		/// <summary>
		/// Saves a newsarticle to storage.
		/// </summary>
		/// <param name="article">Article to save.</param>
		/// <param name="index">Index in the group of the article.</param>
		/// <param name="token">Storage token</param>
		public void Save(NewsArticle article, int index, IStorageToken token)
		{
			// The token must be a DatabaseStorageToken, or the cast throws. Every query here runs
			// on its transaction and nothing commits, so the new row and thread counters persist
			// only when the token's owner commits.
			DatabaseStorageToken dbtoken = (DatabaseStorageToken)token;
			ParameterSettings pGID = DatabaseFunctions.CreateParam("GroupMessages.GroupID", _oNewsgroup.ID);
			// One parameter object is reused. Each loop pass sets it to a referenced ID, and after
			// the loop it is set to the article's own ID for the insert.
			ParameterSettings pMessageID = DatabaseFunctions.CreateParam("GroupMessages.MessageID", null);
			ParameterSettings pID = DatabaseFunctions.CreateParam("GroupMessages.ID", index);
			string references = article.GetSingleHeaderString(Headers.References);

			int referenceIndex = -1;
			if (!string.IsNullOrEmpty(references))
			{
				// Entries are scanned from the last one backwards, and the first one stored in
				// this group becomes the parent. Example: for references "<a> <b> <c>" where only
				// <a> and <b> are stored, <c> finds no row, <b> matches, and <b>'s index becomes
				// the parent.
				string[] referencesList = references.Split(new char[] { ' ' });
				for (int x = referencesList.Length - 1; x >= 0; x--)
				{
					string messageID = referencesList[x];
					pMessageID.Value = messageID;
                    IDataReader reader = dbtoken.Transaction.ExecuteQuery("SELECT ID FROM GroupMessages WHERE GroupID = ? AND MessageID = ?", pGID, pMessageID);
					try
					{
						if (reader.Read())
						{
							referenceIndex = reader.GetInt32(0);
							break;
						}
					}
					finally
					{
						// The finally block also closes the reader on the break path.
						dbtoken.Transaction.CloseResults(reader);
					}
				}
			}

			pMessageID.Value = article.MessageID;

			// If no referenced message exists in this group, the article starts a new thread and
			// the group's thread count grows by one.
			if (referenceIndex == -1)
			{
				dbtoken.Transaction.ExecuteNonQuery("INSERT INTO GroupMessages (GroupID, MessageID, ID) VALUES (?, ?, ?)",
					pGID, pMessageID, pID);
				((DatabaseNewsgroupList)_oStorage.MasterNewsgroupList).IncrementThreadCount(_oNewsgroup, dbtoken.Transaction);
				// A new thread has zero replies, and its own index serves as both StartMessageID
				// and LastReplyID.
				dbtoken.Transaction.ExecuteNonQuery("INSERT INTO GroupThreads (GroupID, StartMessageID, ReplyCount, LastReplyID) VALUES (?, ?, 0, ?)", pGID, pID, pID);
			}
			else
			{
				ParameterSettings pParentID = DatabaseFunctions.CreateParam("GroupMessages.ParentID", referenceIndex);
				dbtoken.Transaction.ExecuteNonQuery("INSERT INTO GroupMessages (GroupID, MessageID, ID, ParentID) VALUES (?, ?, ?, ?)",
					pGID, pMessageID, pID, pParentID);
				// ReplyCount and LastReplyID belong to the root of the thread, not to the direct
				// parent. Example: if parent 7 has ParentID 4 and 4 has none, the thread row of 4
				// is incremented and its LastReplyID is set to this index.
				int startMessage = FindStartMessage(dbtoken.Transaction, referenceIndex);
				ParameterSettings pStartID = DatabaseFunctions.CreateParam("GroupMessages.ID", startMessage);
				dbtoken.Transaction.ExecuteNonQuery("UPDATE GroupThreads SET ReplyCount = ReplyCount + 1, LastReplyID = ? WHERE GroupID = ? AND StartMessageID = ?", pID, pGID, pStartID);
			}
		}

		/// <summary>
		/// Follows ParentID links from the given index until it reaches a row with a NULL ParentID,
		/// a row that is its own parent, or an index with no row. It then returns the last index
		/// reached. Example: 9 with parent 7 and 7 with parent 4, where 4 has no parent, returns 4.
		/// </summary>
		internal int FindStartMessage(BrariZoTransaction transaction, int parent)
		{
			ParameterSettings pGID = DatabaseFunctions.CreateParam("GroupMessages.GroupID", _oNewsgroup.ID);
			ParameterSettings pSID = DatabaseFunctions.CreateParam("GroupMessages.ID", parent);
			while (true)
			{
                IDataReader reader = transaction.ExecuteQuery("SELECT ParentID FROM GroupMessages WHERE GroupID = ? AND ID = ?", pGID, pSID);
				try
				{
					if (reader.Read())
					{
                        object parentO = reader.GetValue(0);
						if (parentO == null || parentO == DBNull.Value)
						{
							return parent;
						}
						else
						{
							int pi = Convert.ToInt32(parentO);
							if (pi == parent)
							{
								// Can't be it's own parent ;-)
								return parent;
							}
							else
							{
								parent = pi;
								// The same parameter object is re-pointed at the parent, so the
								// next pass queries one level up.
								pSID.Value = pi;
							}
						}
					}
					else
					{
						return parent;
					}
				}
				finally
				{
					// The finally block runs on every pass, including the return paths, so each
					// reader is closed before the next query.
					transaction.CloseResults(reader);
				}
			}
		}

		/// <summary>
		/// Updates a newsarticle in storage.  Does nothing.
		/// </summary>
		/// <param name="article">Article to save.</param>
		/// <param name="index">Index in the group of the article.</param>
		/// <param name="token">Storage token</param>
		public void Update(NewsArticle article, int index, IStorageToken token)
		{
		}

		/// <summary>
		/// Removes an article.
		/// </summary>
		/// <param name="index">The index of the article in the group, as specified 
		/// to Save().</param>
		public void Remove(int index)
		{
			ParameterSettings pGID = DatabaseFunctions.CreateParam("GroupMessages.GroupID", _oNewsgroup.ID);
			ParameterSettings pSID = DatabaseFunctions.CreateParam("GroupMessages.ID", index);
			// If no row matches the index, startGroup stays false and parentID stays 0, so the
			// reply branch runs with parent 0.
			bool startGroup = false;
			int parentID = 0;

            using(BrariZoTransaction transaction = new BrariZoTransaction())
            {
                // ParentID must be read before the delete, because afterwards the row is gone.
                IDataReader reader = transaction.ExecuteQuery("SELECT ParentID FROM GroupMessages WHERE GroupID = ? AND ID = ?", pGID, pSID);
                try
                {
                    if (reader.Read())
                    {
                        object parentO = reader.GetValue(0);
                        if (parentO == null || parentO == DBNull.Value)
                        {
                            startGroup = true;
                        }
                        else
                        {
                            parentID = Convert.ToInt32(parentO);
                        }
                    }
                }
                finally
                {
                    transaction.CloseResults(reader);
                }
    
                transaction.ExecuteNonQuery("DELETE FROM GroupMessages WHERE GroupID = ? AND ID = ?", pGID, pSID);
                if (startGroup)
                {
                    ((DatabaseNewsgroupList)_oStorage.MasterNewsgroupList).DecrementThreadCount(_oNewsgroup, transaction);
    
                    transaction.ExecuteNonQuery("DELETE FROM GroupThreads WHERE GroupID = ? AND StartMessageID = ?",
                        pGID, pSID);
                    // The child IDs are collected in a list first, so the reader is closed before
                    // the inserts run on the same transaction.
                    List<int> childrenList = new List<int>();
                    reader = transaction.ExecuteQuery("SELECT ID FROM GroupMessages WHERE GroupID = ? AND ParentID = ?", pGID, pSID);
                    try
                    {
                        while (reader.Read())
                        {
                            childrenList.Add(reader.GetInt32(0));
                        }
                    }
                    finally
                    {
                        transaction.CloseResults(reader);
                    }
    
                    foreach (int child in childrenList)
                    {
                        // Each direct child of the removed thread start becomes a thread start of
                        // its own, with zero replies and itself as last reply. Deeper replies keep
                        // their ParentID to that child.
                        transaction.ExecuteNonQuery("INSERT INTO GroupThreads (GroupID, StartMessageID, ReplyCount, LastReplyID) VALUES (?, " + child.ToString() + ", 0, " + child.ToString() + ")", pGID);
                    }
    
                    // This runs after the new thread rows exist, so the children become roots that
                    // FindStartMessage stops at.
                    transaction.ExecuteNonQuery("UPDATE GroupMessages SET ParentID = NULL WHERE GroupID = ? AND ParentID = ?", pGID, pSID);
                }
                else
                {
                    // For a reply, the root's ReplyCount drops by one and the removed article's
                    // children are moved up to its parent. Example: in 4 <- 7 <- 9, removing 7
                    // decrements the thread of 4 and gives 9 the ParentID 4.
                    int startMessage = FindStartMessage(transaction, parentID);
                    transaction.ExecuteNonQuery("UPDATE GroupThreads SET ReplyCount = ReplyCount - 1 WHERE GroupID = ? AND StartMessageID = " + startMessage.ToString(), pGID);
                    transaction.ExecuteNonQuery("UPDATE GroupMessages SET ParentID = " + parentID.ToString() + " WHERE GroupID = ? AND ParentID = ?", pGID, pSID);
                }
    
                // Commit is reached only if every step above ran without throwing.
                transaction.Commit();
            }
		}

		/// <summary>
		/// Adds the direct children of parentID to the ReplyCount of the thread at startMessageID,
		/// then recurses into each child, so the whole subtree is counted. lastReply is passed by
		/// ref so the highest ID seen carries across sibling subtrees. Example: parent 4 with
		/// children 6 and 9 and lastReply 5 adds 2 and sets LastReplyID 9; child 6 with child 8
		/// then adds 1 but leaves LastReplyID at 9.
		/// </summary>
		internal static void UpdateThread(BrariZoTransaction transaction, int groupID, int startMessageID, int parentID, ref int lastReply)
		{
            IDataReader reader = transaction.ExecuteQuery("SELECT ID FROM GroupMessages WHERE GroupID = " + groupID.ToString() + " AND ParentID = " + parentID + " ORDER BY ID");
			List<int> children = new List<int>();
			try
			{
				while (reader.Read())
				{
					children.Add(reader.GetInt32(0));
				}
			}
			finally
			{
				transaction.CloseResults(reader);
			}

			if (children.Count > 0)
			{
				string query;
				query = "UPDATE GroupThreads SET ReplyCount = ReplyCount + " + children.Count.ToString();
				// The children are ordered by ID, so the last entry is the highest index among
				// them.
				if (children[children.Count - 1] > lastReply)
				{
					lastReply = children[children.Count - 1];
					query += ", LastReplyID = " + lastReply.ToString();
				}
				query += " WHERE GroupID = " + groupID.ToString() + " AND StartMessageID = " + startMessageID.ToString();
				transaction.ExecuteNonQuery(query);

				foreach (int child in children)
				{
					UpdateThread(transaction, groupID, startMessageID, child, ref lastReply);
				}
			}
		}

		/// <summary>
		/// Opens an overview storer for the newsgroup.
		/// </summary>
		/// <returns>An overview storer to add overview information.</returns>
		public IOverviewStorage OpenOverview()
		{
			// The overview is given this instance so it can call FindStartMessage when resolving a
			// thread from an article.
			return new DatabaseOverview(_oStorage, this, _oNewsgroup);
		}

		/// <summary>
		/// Frees any resources being used.
		/// </summary>
		public void Dispose()
		{
		}

		/// <summary>
		/// The storage supplies MasterNewsgroupList, which is cast to DatabaseNewsgroupList for the
		/// thread-count updates.
		/// </summary>
		private DatabaseStorage _oStorage;
		/// <summary>
		/// Its ID scopes every GroupMessages and GroupThreads query in this class.
		/// </summary>
		private Newsgroup _oNewsgroup;
	}
}
