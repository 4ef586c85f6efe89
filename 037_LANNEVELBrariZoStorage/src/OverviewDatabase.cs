/*
 * Keeps overview records for one newsgroup in a B+ tree keyed by the article index as eight hex
 * digits. Each value is a serialized OverviewRecord: the overview fields plus integer links that
 * build each reply tree and two doubly linked lists of thread roots, one ordered by start and one
 * by latest reply. Index 0 means "no link". A separate "Header" entry stores the thread count and
 * the tails of both lists, and it is rewritten before each commit. The constructor opens or
 * creates the tree and can convert an old paged file. Save and Delete relink records under the
 * writer lock and then commit once. The collection classes walk the same records and share the
 * same lock.
 */
using System;
using System.IO;
using System.Text;
using System.Threading;
using System.Collections;
using System.Collections.Generic;
using LANNEVEL.Common;
using LANNEVEL.Common.Storage;
using LANNEVEL.Common.Serialization;
using LANNEVEL.Common.Threading;
using LANNEVEL.BrariZo.Common;

namespace LANNEVEL.BrariZo.Storage
{
	internal class OverviewDatabase : MarshalByRefObject, IThreadedOverviewStorage
	{
		/// <summary>
		/// This key is six characters long, so it can never equal one of the eight-character record
		/// keys that GetKey builds.
		/// </summary>
		internal const string HEADER_KEY = "Header";

		private string _strNewsgroup = null;
		private IArticleIndexLookup _oArticleLookup = null;
		private BplusTreeBytes _oTree = null;
		private ReaderWriterLock _oLock = null;
		private int _iThreadCount = 0;
		/// <summary>
		/// The tail of the by-start thread list, which is the thread that started last. 0 means
		/// there are no threads.
		/// </summary>
		private int _iLastThreadByStartDate = 0;
		/// <summary>
		/// The tail of the by-reply list, which is the thread whose latest reply came last. 0 means
		/// there are no threads.
		/// </summary>
		private int _iLastThreadByReplyDate = 0;

		public OverviewDatabase(string filename, string newsgroup, IArticleIndexLookup lookup)
		{
			_oLock = new ReaderWriterLock();
			_strNewsgroup = newsgroup;
			_oArticleLookup = lookup;

			string dataname = filename + ".data";

			string oldfilename = filename + ".old";
			bool migrate = false;
			// An index file with no ".data" file next to it is taken to be the old format. It is
			// renamed to ".old", after any earlier ".old" is deleted so that File.Move can't fail
			// on an existing target. Since the file then no longer exists under its own name, the
			// code below creates a fresh tree.
			if (File.Exists(filename) && !File.Exists(dataname))
			{
				if (File.Exists(oldfilename))
				{
					File.Delete(oldfilename);
				}
				File.Move(filename, oldfilename);
				migrate = true;
			}

			if (File.Exists(filename) == true)
			{	// ReOpen the existing database
				_oTree = BplusTreeBytes.ReOpen(filename, dataname);
				// The header text has the form "count:startTail:replyTail", for example
				// "12:340:355". int.Parse throws if a part is not a number.
				string header = Encoding.UTF8.GetString(_oTree[HEADER_KEY]);
				string[] headerParts = header.Split(':');
				_iThreadCount = int.Parse(headerParts[0]);
				_iLastThreadByStartDate = int.Parse(headerParts[1]);
				_iLastThreadByReplyDate = int.Parse(headerParts[2]);
			}
			else
			{	// Create a new database
				// The key length of 8 fits the eight-character keys that GetKey produces.
				_oTree = BplusTreeBytes.Initialize(filename, dataname, 8, System.Globalization.CultureInfo.InvariantCulture.LCID,
					32, 192);
				// The header is written straight away, so a later ReOpen always has a header entry
				// to parse.
				WriteHeaderData();
				_oTree.Commit();
			}

			if (migrate)
			{	// Migrate old data
				OldOverviewDatabase oldDB = new OldOverviewDatabase(new FileInfo(oldfilename));
				oldDB.Open();
				OldOverviewDatabaseAccess dbAccess = new OldOverviewDatabaseAccess("", oldDB, null, true);

				// The header values are page numbers in the old file. They are turned into article
				// indexes before any record is copied.
				_iThreadCount = ((OldOverviewFileHeader)oldDB.PagedFileHeader).ThreadCount;
				_iLastThreadByStartDate = PageToIndex(oldDB, ((OldOverviewFileHeader)oldDB.PagedFileHeader).LastThreadPage);
				_iLastThreadByReplyDate = PageToIndex(oldDB, ((OldOverviewFileHeader)oldDB.PagedFileHeader).LastThreadByDate);

				WriteHeaderData();
				_oTree.Commit();

				// Starting from an empty key makes NextKey return the old file's keys from the
				// first one on.
				LANNEVEL.Common.Storage.Value key = new LANNEVEL.Common.Storage.Key("");
				long lPage;
				while ((key = oldDB.NextKey(key, out lPage)) != null)
				{
					LANNEVEL.Common.Storage.Page page = oldDB.GetPage(lPage);
					OverviewRecord record;
					record.Overview = dbAccess.LoadRecord(page);
					// Every link in the old page header is a page number, and each is turned into
					// the article index of the page it points to.
					record.NextSibling = PageToIndex(oldDB, ((OldOverviewPageHeader)page.PageHeader).NextSiblingPage);
					record.PrevSibling = PageToIndex(oldDB, ((OldOverviewPageHeader)page.PageHeader).PrevSiblingPage);
					record.FirstChild = PageToIndex(oldDB, ((OldOverviewPageHeader)page.PageHeader).FirstChildPage);
					record.Parent = PageToIndex(oldDB, ((OldOverviewPageHeader)page.PageHeader).ParentPage);
					record.Thread = PageToIndex(oldDB, ((OldOverviewPageHeader)page.PageHeader).ThreadPage);
					record.NextSiblingByDate = PageToIndex(oldDB, ((OldOverviewPageHeader)page.PageHeader).NextSiblingByDate);
					record.PrevSiblingByDate = PageToIndex(oldDB, ((OldOverviewPageHeader)page.PageHeader).PrevSiblingByDate);
					record.MostRecentChild = PageToIndex(oldDB, ((OldOverviewPageHeader)page.PageHeader).MostRecentChild);
					record.NumDecendents = ((OldOverviewPageHeader)page.PageHeader).NumDecendents;

					// Each copied record is committed on its own, so records copied before an
					// interruption stay stored.
					_oTree[GetKey(record.Overview.Index)] = SaveRecord(record);
					_oTree.Commit();
				}
				oldDB.Close();
			}
		}

		/// <summary>
		/// Converts an old page number to an article index. 0 and -1 give 0 ("no link"). Any other
		/// page is loaded, and its key bytes are decoded as an Int32 starting at offset 0.
		/// </summary>
		private int PageToIndex(OldOverviewDatabase db, long page)
		{
			if (page == 0 || page == -1)
			{
				return 0; // No index
			}

			LANNEVEL.Common.Storage.Page oldPage = db.GetPage(page);
			int pos = 0;
			return OldOverviewDatabaseAccess.ReadInt32(oldPage.Key.Data, ref pos);
		}

		private void WriteHeaderData()
		{
			// For example, 12 threads with tails 340 and 355 give "12:340:355", the same form the
			// constructor splits on ':'.
			string header = String.Format("{0}:{1}:{2}", _iThreadCount, _iLastThreadByStartDate, _iLastThreadByReplyDate);
			_oTree[HEADER_KEY] = Encoding.UTF8.GetBytes(header);
		}

		internal OverviewRecord ReadOverview(int index)
		{
			string key = GetKey(index);
			byte[] data = _oTree[key];
			return ReadOverview(index, data);
		}

		private void WriteOverview(OverviewRecord record)
		{
			string key = GetKey(record.Overview.Index);
			byte[] data = SaveRecord(record);
			_oTree[key] = data;
		}

		private bool ArticleExists(int index)
		{
			string key = GetKey(index);
			return _oTree.ContainsKey(key);
		}

		/// <summary>
		/// The index is not part of the stored bytes; it is taken from the caller. The field order
		/// must match SaveRecord exactly.
		/// </summary>
		internal static OverviewRecord ReadOverview(int index, byte[] data)
		{
			OverviewRecord result = new OverviewRecord();
			using (MemoryStream ms = new MemoryStream(data))
			{
				ms.Position = 0;
				result.Overview.Index = index;
				result.Overview.MessageID = Paged.ReadBytes(ms);
				result.Overview.Subject = Paged.ReadBytes(ms);
				result.Overview.Author = Paged.ReadBytes(ms);
				result.Overview.Date = Paged.ReadBytes(ms);
				result.Overview.References = Paged.ReadBytes(ms);
				result.Overview.Bytes = Paged.ReadInt(ms);
				result.Overview.Lines = Paged.ReadInt(ms);
				result.NextSibling = Paged.ReadInt(ms);
				result.PrevSibling = Paged.ReadInt(ms);
				result.FirstChild = Paged.ReadInt(ms);
				result.Parent = Paged.ReadInt(ms);
				result.Thread = Paged.ReadInt(ms);
				result.NextSiblingByDate = Paged.ReadInt(ms);
				result.PrevSiblingByDate = Paged.ReadInt(ms);
				result.MostRecentChild = Paged.ReadInt(ms);
				result.NumDecendents = Paged.ReadInt(ms);
			}
			return result;
		}

		/// <summary>
		/// The layout is five byte fields (MessageID, Subject, Author, Date, References) followed
		/// by eleven ints (Bytes, Lines, eight links, and the descendant count). ReadOverview
		/// decodes the same sequence.
		/// </summary>
		internal static byte[] SaveRecord(OverviewRecord record)
		{
			using (MemoryStream ms = new MemoryStream())
			{
				Paged.WriteBytes(ms, record.Overview.MessageID);
				Paged.WriteBytes(ms, record.Overview.Subject);
				Paged.WriteBytes(ms, record.Overview.Author);
				Paged.WriteBytes(ms, record.Overview.Date);
				Paged.WriteBytes(ms, record.Overview.References);
				Paged.WriteInt(ms, record.Overview.Bytes);
				Paged.WriteInt(ms, record.Overview.Lines);
				Paged.WriteInt(ms, record.NextSibling);
				Paged.WriteInt(ms, record.PrevSibling);
				Paged.WriteInt(ms, record.FirstChild);
				Paged.WriteInt(ms, record.Parent);
				Paged.WriteInt(ms, record.Thread);
				Paged.WriteInt(ms, record.NextSiblingByDate);
				Paged.WriteInt(ms, record.PrevSiblingByDate);
				Paged.WriteInt(ms, record.MostRecentChild);
				Paged.WriteInt(ms, record.NumDecendents);
				return ms.ToArray();
			}
		}

		internal static string GetKey(int id)
		{
			// Lowercase hex padded to eight characters, for example 255 gives "000000ff". For
			// non-negative indexes the string order matches the numeric order.
			return id.ToString("x").PadLeft(8, '0');
		}

		internal static int GetID(string key)
		{
			// The reverse of GetKey: "000000ff" gives 255.
			return int.Parse(key, System.Globalization.NumberStyles.AllowHexSpecifier);
		}

		#region IThreadedOverviewStorage Members

		public IEnumerable<Overview> GetReplies(int index)
		{
			// We can't yield return from a function that has a lock section,
			// so I've farmed it all off into another class that implements IEnumerable ...
			return new ReplyCollection(this, _oLock, index);
		}

		public IEnumerable<ThreadOverview> GetThreads(ThreadSortOrder order)
		{
			// Recent-replies order walks from the thread with the latest reply, as ThreadCollection
			// then follows the by-date links. Any other order walks from the thread started last.
			return new ThreadCollection(this, _oLock, order,
				order == ThreadSortOrder.RecentRepliesFirst ? _iLastThreadByReplyDate : _iLastThreadByStartDate);
		}

		public int ThreadCount
		{
			get { return _iThreadCount; }
		}


		/// <summary>
		/// Finds the thread root: the article itself if it is a root, otherwise the record named by
		/// its Thread link. The root's MostRecentChild gives the last reply, and its NumDecendents
		/// gives the reply count.
		/// </summary>
		public ThreadOverview GetThreadFromArticle(int index)
		{
			// Reads move the shared file position, so they take the exclusive lock as the
			// collections do.
			using (new WriterLock(_oLock))
			{
			OverviewRecord original = ReadOverview(index);
			OverviewRecord threadParent = original.Thread == index ? original : ReadOverview(original.Thread);
			OverviewRecord mostRecentChild;
			// When the last reply is the article that was asked for, the record already in hand is
			// used instead of reading it again.
			if (threadParent.MostRecentChild == index)
			{
				mostRecentChild = original;
			}
			else if (threadParent.MostRecentChild == 0)
			{
				// A MostRecentChild of 0 means the thread has no replies, so LastReply is an empty
				// overview.
				mostRecentChild = new OverviewRecord();
			}
			else
			{
				mostRecentChild = ReadOverview(threadParent.MostRecentChild);
			}
			ThreadOverview result = new ThreadOverview();
			result.StartMessage = threadParent.Overview;
			result.LastReply = mostRecentChild.Overview;
			result.NumReplies = threadParent.NumDecendents;
			return result;
			}
		}

		#endregion

		#region IOverviewStorage Members

		/// <summary>
		/// Adds one article. The parent is found from the References header. A root is appended to
		/// both thread lists. A reply updates its thread root, moves that thread to the tail of the
		/// by-reply list, and is appended to the end of its parent's children. Everything is
		/// committed together.
		/// </summary>
		public void Save(Overview overview)
		{
			using (new WriterLock(_oLock))
			{
				// A duplicate throws before any record or header is changed.
				if (ArticleExists(overview.Index))
				{
					throw new ArgumentException("Duplicate index " + overview.Index);
				}

				OverviewRecord new_record = new OverviewRecord();
				new_record.Overview = overview;

				// Find the parent
				if ((overview.References != null) && (overview.References.Length > 0))
				{
					string refsField = Encoding.UTF8.GetString(overview.References);
					// The IDs are split on spaces and reversed, so the nearest ancestor, which is
					// listed last, is tried first. The first one found in this newsgroup and
					// stored in this tree becomes the parent.
					string[] references = refsField.Split(' ');
					Array.Reverse(references);

					foreach (string oldMsgId in references)
					{
						ArticleIndex[] indexes = _oArticleLookup.FindArticle(oldMsgId);
						bool found = false;
						foreach (ArticleIndex artIndex in indexes)
						{
							if (artIndex.Newsgroup == _strNewsgroup)
							{
								// If the lookup names this newsgroup but the record is not in the
								// tree, the inner loop stops and the next older reference is
								// tried.
								if (!_oTree.ContainsKey(GetKey(artIndex.Index)))
								{
									break; // Article does not exist in this earch
								}
								new_record.Parent = artIndex.Index;
								found = true;
								break;
							}
						}
						if (found)
						{
							break;
						}
					}
				}
				/* else, sometimes articles magically appear with no references 
				   field in them, even tho they're a reply to something else. */

				// Is this a Root node?
				if (new_record.Parent == 0)
				{
					// New Thread
					new_record.Thread = overview.Index;
					// A new root goes after both current tails, and its previous links point to
					// them. A tail of 0 means the list was empty, so there is no record to update.
					_iThreadCount++;
					new_record.PrevSibling = _iLastThreadByStartDate;
					new_record.PrevSiblingByDate = _iLastThreadByReplyDate;

					if (_iLastThreadByStartDate != 0)
					{
						OverviewRecord lastThreadByStartDate = ReadOverview(_iLastThreadByStartDate);
						lastThreadByStartDate.NextSibling = overview.Index;
						WriteOverview(lastThreadByStartDate);
					}

					if (_iLastThreadByReplyDate != 0)
					{
						OverviewRecord lastThreadByReplyDate = ReadOverview(_iLastThreadByReplyDate);
						lastThreadByReplyDate.NextSiblingByDate = overview.Index;
						WriteOverview(lastThreadByReplyDate);
					}

					_iLastThreadByStartDate = new_record.Thread;
					_iLastThreadByReplyDate = new_record.Thread;
				}
				else
				{
					// Get references from parent
					OverviewRecord parentOverview = ReadOverview(new_record.Parent);

					// Update the thread
					new_record.Thread = parentOverview.Thread;
					// The thread root's reply count and last reply change for every reply, however
					// deep it sits in the tree.
					OverviewRecord threadOverview = ReadOverview(parentOverview.Thread);
					threadOverview.NumDecendents += 1;
					threadOverview.MostRecentChild = overview.Index;
					WriteOverview(threadOverview);

					// Update the recent modified order
					if (_iLastThreadByReplyDate != new_record.Thread)
					{
						int oldPrevSibling = threadOverview.PrevSiblingByDate;
						int oldNextSibling = threadOverview.NextSiblingByDate;

						OverviewRecord lastThreadByReplyDate = ReadOverview(_iLastThreadByReplyDate);
						lastThreadByReplyDate.NextSiblingByDate = threadOverview.Thread;
						WriteOverview(lastThreadByReplyDate);

						if (oldPrevSibling != 0)
						{
							OverviewRecord oldPrevSiblingOverview = ReadOverview(oldPrevSibling);
							oldPrevSiblingOverview.NextSiblingByDate = oldNextSibling;
							WriteOverview(oldPrevSiblingOverview);
						}

						// The neighbour is read again, so the NextSiblingByDate written above,
						// when that neighbour is also the tail, is kept.
						OverviewRecord oldFirstSiblingOverview = ReadOverview(oldNextSibling);
						oldFirstSiblingOverview.PrevSiblingByDate = oldPrevSibling;
						WriteOverview(oldFirstSiblingOverview);

						threadOverview = ReadOverview(threadOverview.Overview.Index);
						threadOverview.PrevSiblingByDate = _iLastThreadByReplyDate;
						threadOverview.NextSiblingByDate = 0;
						WriteOverview(threadOverview);

						_iLastThreadByReplyDate = new_record.Thread;
					}

					// Update the tree
					if (parentOverview.FirstChild == 0)
					{	// Add as first child
						// The parent is read again because it may be the thread root, which was
						// just rewritten. Using the older copy would undo the new count and the
						// by-date links.
						parentOverview = ReadOverview(new_record.Parent);
						parentOverview.FirstChild = overview.Index;
						WriteOverview(parentOverview);
					}
					else
					{
						// Walks the parent's child chain to its last entry and links the new reply
						// after it, through both the sibling and the by-date links.
						int child = parentOverview.FirstChild;
						while (true)
						{
							OverviewRecord childOverview = ReadOverview(child);
							if (childOverview.NextSibling == 0)
							{	// Add to end of children
								childOverview.NextSibling = overview.Index;
								childOverview.NextSiblingByDate = overview.Index;
								WriteOverview(childOverview);
								new_record.PrevSibling = child;
								new_record.PrevSiblingByDate = child;
								break;
							}
							child = childOverview.NextSibling;
						}
					}
				}

				// The new record, the header and all relinked records go into a single Commit.
				WriteOverview(new_record);
				WriteHeaderData();
				_oTree.Commit();
			}
		}

		/// <summary>
		/// Removes one article and relinks everything around it. An index that is not stored is
		/// ignored and nothing is written.
		/// </summary>
		public void Delete(int index)
		{
			using (new WriterLock(_oLock))
			{
				if (ArticleExists(index))
				{
					OverviewRecord deleted = ReadOverview(index);

					// If we're deleting a thread, make all child messages into the roots of new threads
					if (deleted.Parent == 0)
					{	// Deleting a thread start, make all children into thread roots
						// Deleting a root removes one thread, and each direct child becomes the
						// root of a thread of its own, adding one back for each child.
						_iThreadCount--;
						int child = deleted.FirstChild;
						while (child != 0)
						{
							MakeThreadRoot(child);
							_iThreadCount++;
							OverviewRecord childOverview = ReadOverview(child);
							child = childOverview.NextSibling;
						}
					}

					// Update reply counts
					if ((deleted.Parent != 0) && (deleted.Thread != 0))
					{	// Deleting a reply, Reduce the reply count and possibly recalc 
						// the most recent reply
						OverviewRecord threadRoot = ReadOverview(deleted.Thread);
						// The reply count falls by one. If the deleted reply was the last one, the
						// thread is searched again for the highest index, leaving out the one
						// being deleted.
						threadRoot.NumDecendents = threadRoot.NumDecendents - 1;
						if (threadRoot.MostRecentChild == index)
						{
							threadRoot.MostRecentChild = FindMostRecentChild(deleted.Thread, index);
						}
						WriteOverview(threadRoot);
					}

					// Relink the tree
					int deletedFirstChild = deleted.FirstChild;
					if (deletedFirstChild != 0)
					{	// Relink children
						int lastChild = deletedFirstChild;
						while (true)
						{
							OverviewRecord lastChildOverview = ReadOverview(lastChild);
							if (lastChildOverview.NextSibling == 0)
							{
								break;
							}
							lastChild = lastChildOverview.NextSibling;
						}
						int deletedNextSibling = deleted.NextSibling;
						int deletedNextSiblingByDate = deleted.NextSiblingByDate;
						deleted.NextSibling = deletedFirstChild;
						deleted.NextSiblingByDate = deletedFirstChild;
						deleted.FirstChild = 0;

						if (deletedNextSibling != 0)
						{	// Move children into place before next sibling pointer
							OverviewRecord deletedNextSiblingOverview = ReadOverview(deletedNextSibling);
							deletedNextSiblingOverview.PrevSibling = lastChild;
							WriteOverview(deletedNextSiblingOverview);
							if (lastChild != 0)
							{
								OverviewRecord lastChildOverview = ReadOverview(lastChild);
								lastChildOverview.NextSibling = deletedNextSibling;
								WriteOverview(lastChildOverview);
							}
						}
						else
						{
							// With no next sibling, a deleted root that was the by-start tail
							// hands the tail to its last child.
							if (index == _iLastThreadByStartDate)
							{	// We're deleting the last thread by start date, point to the last child
								_iLastThreadByStartDate = lastChild;
							}
						}
						if (deletedNextSiblingByDate != 0)
						{	// Move children into place before next sibling pointer
							OverviewRecord deletedNextSiblingByDateOverview = ReadOverview(deletedNextSiblingByDate);
							deletedNextSiblingByDateOverview.PrevSiblingByDate = lastChild;
							WriteOverview(deletedNextSiblingByDateOverview);
							if (lastChild != 0)
							{
								OverviewRecord lastChildOverview = ReadOverview(lastChild);
								lastChildOverview.NextSiblingByDate = deletedNextSiblingByDate;
								WriteOverview(lastChildOverview);
							}
						}
						else
						{
							if (index == _iLastThreadByReplyDate)
							{	// We're deleting the last thread by reply date, point to the last child
								_iLastThreadByReplyDate = lastChild;
							}
						}
						if (deletedFirstChild != 0)
						{
							OverviewRecord firstChild = ReadOverview(deletedFirstChild);
							// Parent is cleared here. When the deleted record had a parent, the
							// step further down sets it to that parent.
							firstChild.Parent = 0;
							firstChild.PrevSibling = index;
							firstChild.PrevSiblingByDate = index;
							WriteOverview(firstChild);
						}
					}

					// Relink the tree
					if (deleted.PrevSibling != 0)
					{
						// Unlinking uses the adjusted copy, so after a splice the neighbours point
						// at the children rather than at the deleted record.
						OverviewRecord deletedPrevSibling = ReadOverview(deleted.PrevSibling);
						deletedPrevSibling.NextSibling = deleted.NextSibling;
						WriteOverview(deletedPrevSibling);
					}
					if (deleted.PrevSiblingByDate != 0)
					{
						OverviewRecord deletedPrevSiblingByDate = ReadOverview(deleted.PrevSiblingByDate);
						deletedPrevSiblingByDate.NextSiblingByDate = deleted.NextSiblingByDate;
						WriteOverview(deletedPrevSiblingByDate);
					}
					if (deleted.NextSibling != 0)
					{
						OverviewRecord deletedNextSibling = ReadOverview(deleted.NextSibling);
						deletedNextSibling.PrevSibling = deleted.PrevSibling;
						WriteOverview(deletedNextSibling);
					}
					if (deleted.NextSiblingByDate != 0)
					{
						OverviewRecord deletedNextSiblingByDate = ReadOverview(deleted.NextSiblingByDate);
						deletedNextSiblingByDate.PrevSiblingByDate = deleted.PrevSiblingByDate;
						WriteOverview(deletedNextSiblingByDate);
					}
					if (deleted.Parent != 0)
					{
						OverviewRecord deletedParent = ReadOverview(deleted.Parent);
						// If the deleted record was the parent's first child, its next sibling takes that place.
						if (deletedParent.FirstChild == index)
						{
							deletedParent.FirstChild = deleted.NextSibling;
							WriteOverview(deletedParent);
						}
						if (deleted.NextSibling != 0)
						{
							OverviewRecord deletedNextSibling = ReadOverview(deleted.NextSibling);
							deletedNextSibling.Parent = deleted.Parent;
							WriteOverview(deletedNextSibling);
						}
					}
					// If the deleted record is still a tail, meaning the tail was not handed to a
					// child above, its previous entry becomes the new tail. That is 0 when the
					// list is now empty.
					if (_iLastThreadByReplyDate == index)
					{
						_iLastThreadByReplyDate = deleted.PrevSiblingByDate;
					}
					if (_iLastThreadByStartDate == index)
					{
						_iLastThreadByStartDate = deleted.PrevSibling;
					}

					// Save the header and commit
					WriteHeaderData();
					// The header is staged and the key removed, and then a single Commit writes
					// both.
					_oTree.RemoveKey(GetKey(index));
					_oTree.Commit();
				}
			}
		}

		/// <summary>
		/// The record's Thread is pointed at itself, and its count and last reply are rebuilt from
		/// its whole subtree. The record is written after ResetParent, because ResetParent also
		/// writes this record, and writing in the other order would lose the rebuilt totals.
		/// </summary>
		private void MakeThreadRoot(int parent)
		{
			OverviewRecord parentOverview = ReadOverview(parent);
			parentOverview.NumDecendents = 0;
			parentOverview.MostRecentChild = 0;
			parentOverview.Thread = parent;

			ResetParent(parent, parent, ref parentOverview.NumDecendents, ref parentOverview.MostRecentChild);
			WriteOverview(parentOverview);
		}

		/// <summary>
		/// Walks the subtree depth first and sets every Thread link to threadParent. Each node
		/// below the root adds one to numChildren, and the highest index seen is kept as
		/// mostRecentChild.
		/// </summary>
		private void ResetParent(int threadParent, int parent, ref int numChildren, ref int mostRecentChild)
		{
			if (threadParent != parent)
			{
				numChildren++;
				mostRecentChild = Math.Max(mostRecentChild, parent);
			}
			OverviewRecord overview = ReadOverview(parent);
			overview.Thread = threadParent;
			WriteOverview(overview);

			foreach (Overview o in GetReplies(parent))
			{
				OverviewRecord child = ReadOverview(o.Index);
				child.Thread = threadParent;
				WriteOverview(child);
				ResetParent(threadParent, o.Index, ref numChildren, ref mostRecentChild);
			}
		}

		/// <summary>
		/// Returns the highest reply index anywhere below the parent, leaving out ignore, or 0 if
		/// no other reply exists. Example: replies 5, 9 and 12, with ignore 12, give 9.
		/// </summary>
		private int FindMostRecentChild(int parent, int ignore)
		{
			int mostRecent = 0;
			FindMostRecentChildWorker(parent, ignore, ref mostRecent);
			return mostRecent;
		}

		private void FindMostRecentChildWorker(int parent, int ignore, ref int mostRecent)
		{
			foreach (Overview overview in GetReplies(parent))
			{
				if (overview.Index != ignore)
				{
					if (overview.Index > mostRecent)
					{
						mostRecent = overview.Index;
					}
				}
				// The search still goes into the replies of the ignored record, so their indexes
				// are counted.
				FindMostRecentChildWorker(overview.Index, ignore, ref mostRecent);
			}
		}

		public IEnumerable<Overview> GetOverview(int min, int max)
		{
			// We can't yield return from a function that has a lock section,
			// so I've farmed it all off into another class that implements IEnumerable ...
			return new OverviewCollection(_oTree, _oLock, min, max);
		}

		public void Dispose()
		{
			if (_oTree != null)
			{
				// _oTree is set to null after shutdown, so a second Dispose does nothing.
				_oTree.Shutdown();
				_oTree = null;
			}
		}

		#endregion

	}
}
