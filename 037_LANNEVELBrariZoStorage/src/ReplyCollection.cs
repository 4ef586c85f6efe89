/*
 * Lazily enumerates the direct replies of one overview record. It reads the record's first child
 * and then follows next-sibling links. ReplyCollection uses the newer overview database, where 0
 * ends a chain, and holds a writer lock on the shared lock for each step. OldReplyCollection walks
 * pages of the older paged format, where -1 ends a chain.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading;
using LANNEVEL.BrariZo.Common;
using LANNEVEL.Common.Storage;
using LANNEVEL.Common.Threading;

namespace LANNEVEL.BrariZo.Storage
{
	internal class ReplyCollection : MarshalByRefObject, IEnumerable<Overview>
	{
		private OverviewDatabase _oDatabase;
		private ReaderWriterLock _oLock;
		private int _iStartIndex;
		
		public ReplyCollection (OverviewDatabase database, ReaderWriterLock lck, int startIndex)
		{
			_oDatabase = database;
			_oLock = lck;
			_iStartIndex = startIndex;
		}

		#region IEnumerable Members

		public IEnumerator<Overview> GetEnumerator()
		{
			return new ReplyEnumerator(this);
		}
		#endregion
		#region IEnumerable Members

		IEnumerator IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}

		#endregion
		
		#region ReplyEnumerator Class

		private class ReplyEnumerator : MarshalByRefObject, IEnumerator<Overview>
		{

			private ReplyCollection _oOwner;
			private OverviewRecord _oCurrent;
			
			public ReplyEnumerator(ReplyCollection owner)
			{
				_oOwner = owner;
			}
			
			public Overview Current
			{
				get
				{
					return _oCurrent.Overview;
				}
			}

			public void Dispose()
			{
			}

			object IEnumerator.Current
			{
				get
				{
					return Current;
				}
			}

			/// <summary>
			/// An Overview.Index of 0 in the default record marks the first call. In that case the
			/// parent at _iStartIndex is read, and its FirstChild of 0 means there are no replies.
			/// Later calls follow NextSibling until it is 0.
			/// </summary>
			public bool MoveNext()
			{
				using(new WriterLock(_oOwner._oLock))
				{
					if(_oCurrent.Overview.Index == 0)
					{
						_oCurrent = _oOwner._oDatabase.ReadOverview(_oOwner._iStartIndex);
						
						if(_oCurrent.FirstChild == 0)
						{
							return false;
						}
						
						_oCurrent = _oOwner._oDatabase.ReadOverview(_oCurrent.FirstChild);
						return true;
					}
					else
					{
						if(_oCurrent.NextSibling == 0)
						{
							return false;
						}

						_oCurrent = _oOwner._oDatabase.ReadOverview(_oCurrent.NextSibling);
					}
					
					return true;
				}
			}

			public void Reset()
			{
				// A default record makes the next MoveNext start again from the parent.
				_oCurrent = new OverviewRecord();
			}
		}

		#endregion

	}

	internal class OldReplyCollection : MarshalByRefObject, IEnumerable<Overview>
	{
		private ReplyEnumerator _oEnumerator;

		public OldReplyCollection(OldOverviewDatabaseAccess database, OldOverviewDatabase index, int startIndex)
		{
			_oEnumerator = new ReplyEnumerator (database, index, startIndex);
		}

		#region IEnumerable Members

		public IEnumerator<Overview> GetEnumerator()
		{
			// The same enumerator instance built in the constructor is returned on every call, so
			// its position carries over between enumerations.
			return _oEnumerator;
		}

		#endregion

		#region IEnumerable Members

		IEnumerator IEnumerable.GetEnumerator()
		{
			return GetEnumerator ();
		}
		#endregion

		#region ReplyEnumerator Class

		private class ReplyEnumerator : MarshalByRefObject, IEnumerator<Overview>
		{
			private OldOverviewDatabaseAccess _oDatabase;
			private OldOverviewDatabase _oIndex;
			private int _iStartIndex;
			private Overview _oCurrent;
			long _lPos;
			private Page _oCurrentPage;
			private bool _bFirst;
			
			public ReplyEnumerator(OldOverviewDatabaseAccess database, OldOverviewDatabase index, int startIndex)
			{
				_oDatabase = database;
				_oIndex = index;
				_iStartIndex = startIndex;
				_bFirst = true;
			}

			public Overview Current
			{
				get
				{
					return _oCurrent;
				}
			}

			public void Dispose()
			{
			}

			object IEnumerator.Current
			{
				get
				{
					return _oCurrent;
				}
			}

			/// <summary>
			/// The first call reads the parent page through the database and takes its
			/// FirstChildPage. Later calls take NextSiblingPage from the current page's header.
			/// Pages themselves are fetched through the index.
			/// </summary>
			public bool MoveNext()
			{
				if(_bFirst)
				{
					Page pg = _oDatabase.GetPage (_iStartIndex);
					_lPos = ((OldOverviewPageHeader) pg.PageHeader).FirstChildPage;
					_bFirst = false;
				}
				else
				{
					_lPos = ((OldOverviewPageHeader) _oCurrentPage.PageHeader).NextSiblingPage;
				}
				
				if(_lPos != -1)
				{
					_oCurrentPage = _oIndex.GetPage(_lPos);			
					_oCurrent = _oDatabase.LoadRecord (_oCurrentPage);
					return true;
				}
				
				return false;
			}

			public void Reset()
			{
				_lPos = -1;
				_bFirst = true;
			}
		}
		#endregion
	}
}
