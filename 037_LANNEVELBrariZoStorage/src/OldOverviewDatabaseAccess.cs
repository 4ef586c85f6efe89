/*
 * Keeps article overview records for one newsgroup in a paged B-tree keyed by article index, and
 * threads them by linking page headers into reply trees. Save serialises a record and looks for
 * its parent by trying the References header from its last entry backward through the article
 * lookup. It then appends the record to that parent's child list, or to the list of thread roots,
 * and moves the thread to the tail of a date-ordered list of roots. Delete unlinks a page, puts
 * its children in its place and updates the counters. Reads go through lazily stepping enumerators
 * that decode each page with LoadRecord. The file header stores the last thread root, the
 * date-list tail and the thread count.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using LANNEVEL.Common.Storage;
using LANNEVEL.BrariZo.Common;

namespace LANNEVEL.BrariZo.Storage
{
	/// <summary>
	/// Concrete class providing access to the underlying Overview database.
	/// Implements IOverviewStorage and IThreadedOverviewStorage.
	/// </summary>
	internal class OldOverviewDatabaseAccess : MarshalByRefObject, LANNEVEL.BrariZo.Common.IThreadedOverviewStorage
	{
		/// <summary>
		/// Compared against each lookup hit, so only references to articles in this same newsgroup
		/// can become a parent.
		/// </summary>
		private string m_strNewsgroup;
		/// <summary>
		/// When true, Dispose closes the index without flushing it first.
		/// </summary>
		private bool m_bReadOnly;
		/// <summary>
		/// One page per record; the page header carries the sibling, child, parent, thread and date
		/// links used for threading.
		/// </summary>
		private OldOverviewDatabase m_oIndex;
		/// <summary>
		/// Maps a message ID to article indices across newsgroups; only Save uses it.
		/// </summary>
		private LANNEVEL.BrariZo.Common.IArticleIndexLookup m_oArticleLookup;

		/// <summary>
		/// After construction this object owns the index, since Dispose closes it.
		/// </summary>
		public OldOverviewDatabaseAccess(string newsgroup, OldOverviewDatabase index, LANNEVEL.BrariZo.Common.IArticleIndexLookup lookup, bool readOnly)
		{
			m_strNewsgroup = newsgroup;
			m_oIndex = index;
			m_oArticleLookup = lookup;
			m_bReadOnly = readOnly;
		}

		/// <summary>
		/// Returns the number of descendants under root and the page of the descendant with the
		/// highest article index; mostRecentChild stays -1 when root has no children.
		/// </summary>
		private void CountChildren(LANNEVEL.Common.Storage.Page root, out long mostRecentChild, out int childCount)
		{
			int mostRecentIndex = 0;
			mostRecentChild = -1;
			childCount = 0;

			CountChildrenWorker(root, root.PageNum, ref mostRecentIndex, ref mostRecentChild, ref childCount);
		}

		/// <summary>
		/// Depth-first over FirstChildPage, then NextSiblingPage, where both -1 and 0 end a list.
		/// Each visited page is stamped with rootPageNum as its ThreadPage and written back, so
		/// calling it also changes which thread the pages belong to.
		/// </summary>
		private void CountChildrenWorker(LANNEVEL.Common.Storage.Page root, long rootPageNum, ref int mostRecentChildIndex, ref long mostRecentChild, ref int childCount)
		{
			//Recursively counts all the children of the specified page
			long nextPageNum = ((OldOverviewPageHeader)root.PageHeader).FirstChildPage;
			while (nextPageNum != -1 && nextPageNum != 0) 
			{
				LANNEVEL.Common.Storage.Page next = m_oIndex.GetPage(nextPageNum);
				++childCount;
				((OldOverviewPageHeader)next.PageHeader).ThreadPage = rootPageNum;
				next.Write();

				//Check if this is the latest child
				Overview record = LoadRecord(next);
				// The running maximum starts at 0, so only positive indices can win. For children
				// with indices 5, 12 and 9, the page holding 12 is returned.
				if (record.Index > mostRecentChildIndex)
				{
					mostRecentChildIndex = record.Index;
					mostRecentChild = nextPageNum;
				}

				CountChildrenWorker(next, rootPageNum, ref mostRecentChildIndex, ref mostRecentChild, ref childCount);
				nextPageNum = ((OldOverviewPageHeader)next.PageHeader).NextSiblingPage;
			}
		}

		/// <summary>
		/// Rebuilds a record whose Index comes from the page's 4-byte key rather than from the
		/// value. The value fields are read back in the order Save writes them.
		/// </summary>
		internal Overview LoadRecord(LANNEVEL.Common.Storage.Page page)
		{
			Value v = m_oIndex.ReadValue(page);
			byte[] buffer = v.Data;
			int index = 0;
			Overview record;
			record.Index = ReadInt32(page.Key.Data, ref index);
			// The cursor moves from the key buffer to the value buffer, so it starts again at 0.
			index = 0;
			record.MessageID = ReadBytes(buffer, ref index);
			record.Subject = ReadBytes(buffer, ref index);
			record.Author = ReadBytes(buffer, ref index);
			record.Date = ReadBytes(buffer, ref index);
			record.References = ReadBytes(buffer, ref index);
			record.Bytes = ReadInt32(buffer, ref index);
			record.Lines = ReadInt32(buffer, ref index);
			return record;
		}

		/// <summary>
		/// Adds a record and links it into its thread. It throws on a duplicate index before
		/// anything is written.
		/// </summary>
		public void Save(LANNEVEL.BrariZo.Common.Overview overview)
		{
			Key newKey = GetIndexKey(overview.Index);

			if (m_oIndex.ContainsKey(newKey))
				throw new ArgumentException("Duplicate index " + overview.Index.ToString());

			// Defaults the previous sibling to the last thread root, so a record without a parent
			// is appended to the list of roots.
			long head = ((OldOverviewFileHeader)m_oIndex.PagedFileHeader).LastThreadPage;
			long parent = -1;
			long thread = -1;

			if (overview.References != null && overview.References.Length > 0)
			{
				// Entries are split on single spaces and reversed so the last listed reference is
				// tried first. For "<a> <b> <c>" the order is <c>, <b>, <a>, and the first one
				// found in this group's index becomes the parent.
				string references = Encoding.UTF8.GetString(overview.References);
				string[] reference = references.Split(' ');
				Array.Reverse(reference);
				foreach (string refMessageID in reference)
				{
					ArticleIndex[] indices = m_oArticleLookup.FindArticle(refMessageID);
					bool found = false;
					foreach (ArticleIndex refIndex in indices)
					{
						// The out argument receives the page number of the referenced record when
						// its key is present.
						if (refIndex.Newsgroup == m_strNewsgroup && 
							m_oIndex.ContainsKey(GetIndexKey(refIndex.Index), out parent))
						{
							found = true;
							break;
						}
					}					

					if (found)
					{
						LANNEVEL.Common.Storage.Page page = m_oIndex.GetPage(parent);
						// A new reply goes after the parent's last child, so head walks to the end
						// of the sibling chain and becomes the new page's previous sibling.
						if (((OldOverviewPageHeader)page.PageHeader).FirstChildPage > -1)
						{
							head = ((OldOverviewPageHeader)page.PageHeader).FirstChildPage;
							LANNEVEL.Common.Storage.Page child = m_oIndex.GetPage(head);
							
							//Move to the end of the list
							while (((OldOverviewPageHeader)child.PageHeader).NextSiblingPage > -1)
							{
								head = ((OldOverviewPageHeader)child.PageHeader).NextSiblingPage;
								child = m_oIndex.GetPage(head);
							}
						}
						else
						{
							// The parent has no children yet; head -1 makes the new page the
							// parent's FirstChildPage further down.
							head = -1;
						}
						
						// A reply inherits its parent's thread root.
						thread = ((OldOverviewPageHeader)page.PageHeader).ThreadPage;
						break;
					}		
				}
			}

			// A new page is always a leaf at the end of its sibling list.
			long next = -1;
			long firstChild = -1;
			long mostRecentChild = -1;

			// Value layout is five length-prefixed byte fields (-1 for null) followed by Bytes and
			// Lines as big-endian 32-bit integers.
			System.IO.MemoryStream stream = new System.IO.MemoryStream(100);
			try
			{
				WriteBytes(stream,overview.MessageID);
				WriteBytes(stream,overview.Subject);
				WriteBytes(stream,overview.Author);
				WriteBytes(stream,overview.Date);
				WriteBytes(stream,overview.References);
				WriteInt32(stream,overview.Bytes);
				WriteInt32(stream,overview.Lines);
				byte[] buffer = stream.ToArray();
				// Returns the page number of the new record, which the links below point at.
				long newPage = m_oIndex.AddValue(newKey, new Value(buffer));

				// No parent was found in this group, so the record is its own thread root and the
				// thread count goes up.
				if (thread == -1)
				{
					thread = newPage;
					//Update the thread count
					((OldOverviewFileHeader)m_oIndex.PagedFileHeader).ThreadCount++;
				}

				//Update the fields on the thread
				LANNEVEL.Common.Storage.Page threadPage = m_oIndex.GetPage(thread);

				// For a reply, the root's descendant count and most recent child are updated. The
				// root is then taken out of its place in the date list so it can be re-appended at
				// the tail, unless it is already the tail.
				if (thread != newPage)
				{
					++((OldOverviewPageHeader)threadPage.PageHeader).NumDecendents;

					//Update the thread most recent child
					((OldOverviewPageHeader)threadPage.PageHeader).MostRecentChild = newPage;

					//Unlink this post from the previous sort by date
					if (thread != ((OldOverviewFileHeader)m_oIndex.PagedFileHeader).LastThreadByDate)
					{
						long prev = ((OldOverviewPageHeader)threadPage.PageHeader).PrevSiblingByDate;
						long next2 = ((OldOverviewPageHeader)threadPage.PageHeader).NextSiblingByDate;
						
						if (prev != -1)
						{
							LANNEVEL.Common.Storage.Page prevPage = m_oIndex.GetPage(prev);
							((OldOverviewPageHeader)prevPage.PageHeader).NextSiblingByDate = next2;
							prevPage.Write();
						}
				
						if (next2 != -1)
						{
							LANNEVEL.Common.Storage.Page nextPage = m_oIndex.GetPage(next2);
							((OldOverviewPageHeader)nextPage.PageHeader).PrevSiblingByDate = prev;
							nextPage.Write();
						}
					}
				}

				//Update the new thread to the head of sort by date (after all this)
				if (thread != ((OldOverviewFileHeader)m_oIndex.PagedFileHeader).LastThreadByDate)
				{
					// Moves the thread root to the tail of the date list. With date list A, B
					// (tail B), a reply to A unlinks A, sets B.Next to A and A.Prev to B, and
					// makes A the tail.
					if (((OldOverviewFileHeader)m_oIndex.PagedFileHeader).LastThreadByDate != -1)
					{
						LANNEVEL.Common.Storage.Page oldLastThreadByDate = m_oIndex.GetPage(((OldOverviewFileHeader)m_oIndex.PagedFileHeader).LastThreadByDate);
						((OldOverviewPageHeader)oldLastThreadByDate.PageHeader).NextSiblingByDate = thread;
						oldLastThreadByDate.Write();
					}
						
					((OldOverviewPageHeader)threadPage.PageHeader).PrevSiblingByDate = ((OldOverviewFileHeader)m_oIndex.PagedFileHeader).LastThreadByDate;
					((OldOverviewPageHeader)threadPage.PageHeader).NextSiblingByDate = -1;
					((OldOverviewFileHeader)m_oIndex.PagedFileHeader).LastThreadByDate = thread;
				}

				//Write back the thread changes
				threadPage.Write();

				//Add the reference
				LANNEVEL.Common.Storage.Page newPage2 = m_oIndex.GetPage(newPage);
				((OldOverviewPageHeader)newPage2.PageHeader).NextSiblingPage = next;
				((OldOverviewPageHeader)newPage2.PageHeader).PrevSiblingPage = head;
				((OldOverviewPageHeader)newPage2.PageHeader).FirstChildPage = firstChild;
				((OldOverviewPageHeader)newPage2.PageHeader).ParentPage = parent;
				((OldOverviewPageHeader)newPage2.PageHeader).ThreadPage = thread;
				((OldOverviewPageHeader)newPage2.PageHeader).MostRecentChild = mostRecentChild;

				//Link the reference in
				if (head > -1)
				{
					// Links the new page as the next sibling of the previous last child, or of the
					// previous last thread root.
					LANNEVEL.Common.Storage.Page headPage = m_oIndex.GetPage(head);
					((OldOverviewPageHeader)headPage.PageHeader).NextSiblingPage = newPage;
					headPage.Write();
				}
				else
				{
					// The first reply to a parent becomes its FirstChildPage.
					if (parent > -1)
					{
						LANNEVEL.Common.Storage.Page parentPage = m_oIndex.GetPage(parent);
						((OldOverviewPageHeader)parentPage.PageHeader).FirstChildPage = newPage;
						parentPage.Write();
					}
				}
				
				//Save the last item
				newPage2.Write();

				// Only a new thread root becomes LastThreadPage, so the next root is appended
				// after it.
				if (parent == -1)
				{
					((OldOverviewFileHeader)m_oIndex.PagedFileHeader).LastThreadPage = newPage;
				}			
			}
			finally
			{
				// The serialisation buffer is released even when AddValue or a page write throws.
				if (stream != null)
					stream.Dispose();
			}
		}

		/// <summary>
		/// Returns null when no record has this index.
		/// </summary>
		internal LANNEVEL.Common.Storage.Page GetPage(int index)
		{
			Key findKey = GetIndexKey(index);
			long pageNum = m_oIndex.FindValue(findKey);
			if (pageNum != -1)
			{
				return m_oIndex.GetPage(pageNum);
			}

			return null;
		}

		/// <summary>
		/// Gets a lazily evaluated collection of replies for the given message index.
		/// </summary>
		/// <param name="index">The index.</param>
		/// <returns></returns>
		public IEnumerable<Overview> GetReplies(int index)
		{
			return new OldReplyCollection(this, m_oIndex, index);
		}

		/// <summary>
		/// Builds a thread summary from a root page. A MostRecentChild of 0 or -1 means no replies,
		/// and LastReply is then a default Overview.
		/// </summary>
		internal ThreadOverview LoadThread(LANNEVEL.Common.Storage.Page startPage)
		{
			ThreadOverview v = new ThreadOverview();
			v.StartMessage = LoadRecord(startPage);
			
			long recentChild = ((OldOverviewPageHeader)startPage.PageHeader).MostRecentChild;
			
			if (recentChild != 0 && recentChild != -1)
			{
				LANNEVEL.Common.Storage.Page recentPage = m_oIndex.GetPage(recentChild);
				v.LastReply = LoadRecord(recentPage);
			}
			else
			{
				v.LastReply = new Overview();
			}

			// NumDecendents is incremented by Save for each reply and decremented by Delete.
			v.NumReplies = ((OldOverviewPageHeader)startPage.PageHeader).NumDecendents;
			return v;
		}

		public IEnumerable<ThreadOverview> GetThreads(ThreadSortOrder order)
		{
			return new OldThreadCollection(this, m_oIndex, order);
		}

		/// <summary>
		/// Counter kept in the file header; Save increments it for each new root and Delete
		/// decrements it when a root is removed.
		/// </summary>
		public int ThreadCount
		{
			get { return ((OldOverviewFileHeader)m_oIndex.PagedFileHeader).ThreadCount; }
		}

		/// <summary>
		/// Follows the article page's ThreadPage to its root and summarises that thread.
		/// </summary>
		public ThreadOverview GetThreadFromArticle(int index)
		{
			LANNEVEL.Common.Storage.Page page = GetPage(index);
			LANNEVEL.Common.Storage.Page threadPage = m_oIndex.GetPage(((OldOverviewPageHeader)page.PageHeader).ThreadPage);
			return LoadThread(threadPage);
		}

		public IEnumerable<Overview> GetOverview(int min, int max)
		{
			return new OldOverviewCollection(this, m_oIndex, min, max);
		}

		/// <summary>
		/// Removes a record and repairs the links around it; an index that is not present is
		/// ignored.
		/// </summary>
		public void Delete(int index)
		{
			//Delete this index
			Key overviewKey = GetIndexKey(index);
			long pageNum = m_oIndex.FindValue(overviewKey, false);
			if (pageNum != -1)
			{
				LANNEVEL.Common.Storage.Page page = m_oIndex.GetPage(pageNum);
				long firstChildPage = ((OldOverviewPageHeader)page.PageHeader).FirstChildPage;
				long prevPage = ((OldOverviewPageHeader)page.PageHeader).PrevSiblingPage;
				long nextPage = ((OldOverviewPageHeader)page.PageHeader).NextSiblingPage;
				long prevDatePage = ((OldOverviewPageHeader)page.PageHeader).PrevSiblingByDate;
				long nextDatePage = ((OldOverviewPageHeader)page.PageHeader).NextSiblingByDate;
				long parentPage = ((OldOverviewPageHeader)page.PageHeader).ParentPage;

				// A page with children has them put in its place. The last child in the sibling
				// chain and the last in the date chain are linked to the deleted page's next
				// sibling.
				if (firstChildPage != -1)
				{
					//Link the next page and the last child
					((OldOverviewPageHeader)page.PageHeader).NextSiblingPage = firstChildPage;
					((OldOverviewPageHeader)page.PageHeader).NextSiblingByDate = firstChildPage;
					((OldOverviewPageHeader)page.PageHeader).FirstChildPage = -1;

					//Link the last child to the next page					
					LANNEVEL.Common.Storage.Page childPage = m_oIndex.GetPage(firstChildPage);
					while (((OldOverviewPageHeader)childPage.PageHeader).NextSiblingPage != -1 && ((OldOverviewPageHeader)childPage.PageHeader).NextSiblingPage != 0)
					{
						childPage = m_oIndex.GetPage(((OldOverviewPageHeader)childPage.PageHeader).NextSiblingPage);
					}
					((OldOverviewPageHeader)childPage.PageHeader).NextSiblingPage = nextPage;
					childPage.Write();

					//Link the last child to the next page (sort by date)					
					childPage = m_oIndex.GetPage(firstChildPage);
					while (((OldOverviewPageHeader)childPage.PageHeader).NextSiblingByDate != -1 && ((OldOverviewPageHeader)childPage.PageHeader).NextSiblingByDate != 0)
					{
						childPage = m_oIndex.GetPage(((OldOverviewPageHeader)childPage.PageHeader).NextSiblingByDate);
					}
					((OldOverviewPageHeader)childPage.PageHeader).NextSiblingByDate = nextPage;
					childPage.Write();

					// From here on the first child stands in as the following page, so the
					// unlinking below points the neighbours at it.
					nextPage = firstChildPage;
					nextDatePage = firstChildPage;
					firstChildPage = -1;
				}	
				
				// The parent's FirstChildPage is set to whatever page now follows the deleted one.
				if (parentPage != -1)
				{
					LANNEVEL.Common.Storage.Page parent = m_oIndex.GetPage(parentPage);
					((OldOverviewPageHeader)parent.PageHeader).FirstChildPage = nextPage;
					parent.Write();
				}

				if (prevPage != -1)
				{
					LANNEVEL.Common.Storage.Page prev = m_oIndex.GetPage(prevPage);
					((OldOverviewPageHeader)prev.PageHeader).NextSiblingPage = nextPage;
					prev.Write();
				}
				// The following page also takes over the deleted page's parent, so a promoted
				// first child hangs from the same parent.
				if (nextPage != -1)
				{
					LANNEVEL.Common.Storage.Page next = m_oIndex.GetPage(nextPage);
					((OldOverviewPageHeader)next.PageHeader).PrevSiblingPage = prevPage;
					((OldOverviewPageHeader)next.PageHeader).ParentPage = parentPage;
					next.Write();
				}

				if (prevDatePage != -1)
				{
					LANNEVEL.Common.Storage.Page prev = m_oIndex.GetPage(prevDatePage);
					((OldOverviewPageHeader)prev.PageHeader).NextSiblingByDate = nextDatePage;
					prev.Write();
				}
				if (nextDatePage != -1)
				{
					LANNEVEL.Common.Storage.Page next = m_oIndex.GetPage(nextDatePage);
					((OldOverviewPageHeader)next.PageHeader).PrevSiblingByDate = prevDatePage;
					next.Write();
				}

				// Removing a root lowers the thread count and moves LastThreadPage and
				// LastThreadByDate back to the predecessor when this page was the tail. Removing a
				// reply lowers its root's descendant count instead.
				if (parentPage == -1)
				{
					//Update the counts
					((OldOverviewFileHeader)m_oIndex.PagedFileHeader).ThreadCount--;
					if (pageNum == ((OldOverviewFileHeader)m_oIndex.PagedFileHeader).LastThreadPage)
					{
						((OldOverviewFileHeader)m_oIndex.PagedFileHeader).LastThreadPage = prevPage;
					}
					if (pageNum == ((OldOverviewFileHeader)m_oIndex.PagedFileHeader).LastThreadByDate)
					{
						((OldOverviewFileHeader)m_oIndex.PagedFileHeader).LastThreadByDate = prevDatePage;
					}
				}
				else
				{
					LANNEVEL.Common.Storage.Page threadP = m_oIndex.GetPage(((OldOverviewPageHeader)page.PageHeader).ThreadPage);
					((OldOverviewPageHeader)threadP.PageHeader).NumDecendents--;
					threadP.Write();
				}

				//Delete this out of the database
				m_oIndex.DeleteValue(overviewKey);
			}
		}

		/// <summary>
		/// Flushes only when writable, but always closes the index.
		/// </summary>
		public void Dispose()
		{
			if (!m_bReadOnly)
			{
				m_oIndex.Flush();
			}
			m_oIndex.Close();
		}

		#region GetIndexKey

		/// <summary>
		/// Encodes the index as 4 big-endian bytes; 258 becomes 00 00 01 02. For non-negative
		/// indices, comparing these bytes left to right gives the same order as comparing the
		/// numbers.
		/// </summary>
		internal static Key GetIndexKey(int index)
		{
			byte[] buffer = new byte[4];
			buffer[0] = (byte)(index >> 24 & 0xFF);
			buffer[1] = (byte)(index >> 16 & 0xFF);
			buffer[2] = (byte)(index >> 8 & 0xFF);
			buffer[3] = (byte)(index & 0xFF);
			return new Key(buffer);
		}
		#endregion

		#region Read Methods
        /// <summary>
        /// A length prefix of -1 yields null; otherwise count bytes are copied and the cursor moves
        /// past them.
        /// </summary>
        private static byte[] ReadBytes(byte[] buffer, ref int index)
		{
			int count = OldOverviewDatabaseAccess.ReadInt32(buffer, ref index);
			if (count == -1)
				return null;
			
			int begin = index;
			index += count;
			byte[] data = new byte[count];
			Array.Copy(buffer, begin, data, 0, count);
			return data;
		}

		private static string ReadString(byte[] buffer, ref int index)
		{
			int count = OldOverviewDatabaseAccess.ReadInt32(buffer, ref index);
			if (count == -1)
				return null;
			
			int begin = index;			
			index += count;			
			return System.Text.Encoding.UTF8.GetString(buffer, begin, count);
		}

		/// <summary>
		/// Big-endian decode that advances the cursor by 4; bytes 00 00 01 2C give 300.
		/// </summary>
		internal static int ReadInt32(byte[] buffer, ref int index)
		{
			byte a3 = buffer[index];
			byte a2 = buffer[index + 1];
			byte a1 = buffer[index + 2];
			byte a0 = buffer[index + 3];
			index += 4;
			return (a3 << 24) | (a2 << 16) | (a1 << 8) | a0;
		}

		/// <summary>
		/// High word first; casting the low word to uint stops sign extension, so left 1 and right
		/// -1 give 0x1FFFFFFFF.
		/// </summary>
		private static long ReadInt64(byte[] buffer, ref int index)
		{
            int left = OldOverviewDatabaseAccess.ReadInt32(buffer, ref index);
            int right = OldOverviewDatabaseAccess.ReadInt32(buffer, ref index);
			return ((long)left << 32) | (uint)right;
		}
		#endregion

		#region Write Methods
		/// <summary>
		/// Mirror of ReadInt32: most significant byte first.
		/// </summary>
		private static void WriteInt32(Stream stream, int value)
		{
			byte[] buffer = new byte[4];
			buffer[0] = (byte)(value >> 24 & 0xFF);
			buffer[1] = (byte)(value >> 16 & 0xFF);
			buffer[2] = (byte)(value >> 8 & 0xFF);
			buffer[3] = (byte)(value & 0xFF);
			stream.Write(buffer, 0, 4);
		}

		/// <summary>
		/// Writes the high 32 bits, then the low 32 bits, matching ReadInt64.
		/// </summary>
		private static void WriteInt64(Stream stream, long value)
		{
			WriteInt32(stream, (int)(value >> 32 & 0xFFFFFFFF));
			WriteInt32(stream, (int)(value & 0xFFFFFFFF));
		}

		/// <summary>
		/// Null is written as a -1 prefix with no data. An empty array is written as 0, so the two
		/// read back differently.
		/// </summary>
		private static void WriteBytes(Stream stream, byte[] value)
		{
			if (value == null)
			{
				WriteInt32(stream, -1);
				return;
			}
			WriteInt32(stream, value.Length);
			stream.Write(value, 0, value.Length);
		}

		/// <summary>
		/// Same framing as WriteBytes, applied to the UTF-8 bytes of the string.
		/// </summary>
		private static void WriteString(Stream stream, string value)
		{
			if (value == null)
			{
				WriteInt32(stream, -1);
				return;
			}
			
			byte[] buffer = System.Text.Encoding.UTF8.GetBytes(value);
			WriteInt32(stream, buffer.Length);
			stream.Write(buffer, 0, buffer.Length);
		}
		#endregion
	}

	/// <summary>
	/// Enumerates overview records between min and max from a string-keyed B+ tree, holding the
	/// shared lock during each step.
	/// </summary>
	internal class OverviewCollection : MarshalByRefObject, IEnumerable<Overview>
	{
		private LANNEVEL.Common.Serialization.BplusTreeBytes m_oTree;
		private System.Threading.ReaderWriterLock m_oLock;
		private int m_iMin;
		private int m_iMax;

		public OverviewCollection(LANNEVEL.Common.Serialization.BplusTreeBytes tree, System.Threading.ReaderWriterLock lck, int min, int max)
		{
			m_oTree = tree;
			m_oLock = lck;
			m_iMin = min;
			m_iMax = max;
		}

		#region IEnumerator<Article> Members

		public IEnumerator<Overview> GetEnumerator()
		{
			return new OverviewEnumerator(this);
		}

		#endregion

		#region IEnumerator Members

		System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
		{
			return (System.Collections.IEnumerator)GetEnumerator();
		}

		#endregion

		class OverviewEnumerator : MarshalByRefObject, IEnumerator<Overview>
		{
			private OverviewCollection m_oOwner;			
			private Overview m_oCurrent;
			private string m_strKey;

			public OverviewEnumerator(OverviewCollection owner)
			{
				m_oOwner = owner;
			}
			
			/// <summary>
			/// Returns false when the key is absent; otherwise decodes the record, with its ID
			/// parsed from the key.
			/// </summary>
			private bool ReadOverview(string key)
			{
				byte[] buffer = m_oOwner.m_oTree.ContainsKey(key) ? m_oOwner.m_oTree[key] : null;
				if (buffer == null)
					return false;
				
				OverviewRecord record = OverviewDatabase.ReadOverview(OverviewDatabase.GetID(key), buffer);                
				m_oCurrent = record.Overview;
				return true;
			}

			#region IEnumerator<Article> Members

			public Overview Current
			{
				get { return m_oCurrent; }
			}

			#endregion

			#region IEnumerator Members

			#region IDisposable Members

			public void Dispose()
			{
			}
			#endregion

			object System.Collections.IEnumerator.Current
			{
				get { return m_oCurrent; }
			}

			/// <summary>
			/// Each step takes the writer lock, so it excludes every other holder of that lock. The
			/// first call tries the min key directly and falls back to NextKey from it. Enumeration
			/// stops at a null key, at the "Header" key, or at an ID above max.
			/// </summary>
			public bool MoveNext()
			{
				using (new LANNEVEL.Common.Threading.WriterLock(m_oOwner.m_oLock))
				{
					if (m_strKey == null)
					{
						m_strKey = OverviewDatabase.GetKey(m_oOwner.m_iMin);
						if (ReadOverview(m_strKey))
							return true;
					}

					m_strKey = m_oOwner.m_oTree.NextKey(m_strKey);
					if (m_strKey == null || m_strKey == "Header")
						return false;
					if (OverviewDatabase.GetID(m_strKey) > m_oOwner.m_iMax)
						return false;

					return ReadOverview(m_strKey);
				}
			}

			/// <summary>
			/// Clearing the key makes the next MoveNext start again from min.
			/// </summary>
			public void Reset()
			{
				m_strKey = null;
			}

			#endregion
		}
		
	}

	/// <summary>
	/// GetEnumerator returns the same enumerator every time, so a second enumeration continues from
	/// where the first stopped unless Reset is called.
	/// </summary>
	internal class OldOverviewCollection : MarshalByRefObject, IEnumerable<Overview>
	{
		private OverviewEnumerator m_oEnumerator;

		public OldOverviewCollection(OldOverviewDatabaseAccess database, OldOverviewDatabase index, int startIndex, int maxIndex)
		{
			m_oEnumerator = new OverviewEnumerator(database, index, startIndex, maxIndex);
		}

		public IEnumerator<Overview> GetEnumerator()
		{
			return m_oEnumerator;
		}

		System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
		{
			return (System.Collections.IEnumerator)this.GetEnumerator();
		}

		class OverviewEnumerator : MarshalByRefObject, IEnumerator<Overview>
		{
			private OldOverviewDatabaseAccess m_oDatabase;
			private OldOverviewDatabase m_oIndex;
			private int m_iStartIndex;
			private int m_iMaxIndex;
			private Overview m_oCurrent;
			private long m_lPos;
			private LANNEVEL.Common.Storage.Page m_oCurrentPage;
			private bool m_bFirst;

			public OverviewEnumerator(OldOverviewDatabaseAccess database, OldOverviewDatabase index, int startIndex, int maxIndex)
			{
				m_oDatabase = database;
				m_oIndex = index;
				m_iStartIndex = startIndex;
				m_iMaxIndex = maxIndex;
				m_bFirst = true;
			}

			#region IEnumerator<Overview> Members

			public Overview Current
			{
				get { return m_oCurrent; }
			}
			#endregion             

			#region IEnumerator Members

			#region IDisposable Members

			public void Dispose()
			{
			}
			#endregion

			object System.Collections.IEnumerator.Current
			{
				get { return m_oCurrent; }
			}

			/// <summary>
			/// The first call looks up the start index and, if it is absent, moves to the next key.
			/// Later calls step from the current record's key. With start 10, max 20 and keys 8,
			/// 12, 25, the first call yields 12 and the second sees 25 and returns false.
			/// </summary>
			public bool MoveNext()
			{
				if (m_bFirst)
				{
					Value key = OldOverviewDatabaseAccess.GetIndexKey(m_iStartIndex);
					m_lPos = m_oIndex.FindValue(key, false);
					if (m_lPos == -1)
					{
						key = this.m_oIndex.NextKey(key, out m_lPos);
						if (key == null)
							return false;
					}
					m_bFirst = false;
				}
				else
				{
					Value key = OldOverviewDatabaseAccess.GetIndexKey(m_oCurrent.Index);
					key = this.m_oIndex.NextKey(key, out m_lPos);
					if (key == null)
						return false;
				}

				if (m_lPos != -1)
				{
					m_oCurrentPage = m_oIndex.GetPage(m_lPos);
					m_oCurrent = m_oDatabase.LoadRecord(m_oCurrentPage);

					// The range check ends enumeration at the first record past maxIndex.
					if (m_oCurrent.Index >= m_iStartIndex && m_oCurrent.Index <= m_iMaxIndex)
						return true;
				}
				return false;
			}

			public void Reset()
			{
				m_bFirst = true;
			}
			#endregion
		}
	}

	/// <summary>
	/// Database header.
	/// </summary>
	internal class OldOverviewFileHeader : LANNEVEL.Common.Storage.BTreeFileHeader
	{
		/// <summary>
		/// Persisted after the base header in the order LastThreadPage, LastThreadByDate,
		/// ThreadCount; Read and Write must keep that order.
		/// </summary>
		private int m_iThreadCount;
		/// <summary>
		/// -1 means no thread root exists yet, which Save uses as the empty-list marker.
		/// </summary>
		private long m_lLastThreadPage = -1;
		private long m_lLastThreadByDate = -1;						

		public OldOverviewFileHeader(OldOverviewDatabase db) : base(db)
		{
		}

		public OldOverviewFileHeader(OldOverviewDatabase db, bool read) : base(db, read)
		{
		}

		public OldOverviewFileHeader(OldOverviewDatabase db, long pageCount) : base(db, pageCount)
		{                                                                                                                   
		}

		public OldOverviewFileHeader(OldOverviewDatabase db, long pageCount, int pageSize) : base(db, pageCount, pageSize)
		{            
		}

		/// <summary>
		/// Reads the base header first, then the three thread fields, under the same lock as the
		/// setters.
		/// </summary>
		public override void Read(FileStream raf)
		{
			lock(this)
			{
				base.Read(raf);
				this.m_lLastThreadPage = Paged.ReadLong(raf);
				this.m_lLastThreadByDate = Paged.ReadLong(raf);
				this.m_iThreadCount = Paged.ReadInt(raf);
			}			
		}

		public override void Write(FileStream raf)
		{
			lock(this)
			{
				base.Write(raf);
				Paged.WriteLong(raf, this.m_lLastThreadPage);
				Paged.WriteLong(raf, this.m_lLastThreadByDate);
				Paged.WriteInt(raf, this.m_iThreadCount);
			}
		}
        
		/// <summary>
		/// Setters lock and mark the header dirty so the change is written out later; getters read
		/// without locking.
		/// </summary>
		public long LastThreadPage
		{
			get { return m_lLastThreadPage; }
			set 
			{
				lock(this)
				{
					this.m_lLastThreadPage = value;
					this.Dirty = true;
				}
			}
		}

		public long LastThreadByDate
		{
			get { return m_lLastThreadByDate; }
			set 
			{
				lock(this)
				{
					this.m_lLastThreadByDate = value;
					this.Dirty = true;
				}
			}
		}

		public int ThreadCount
		{
			get { return m_iThreadCount; }
			set 
			{
				lock(this)
				{
					this.m_iThreadCount = value;
					this.Dirty = true;
				}
			}
		}
	}
}
