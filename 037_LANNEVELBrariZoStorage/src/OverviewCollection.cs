/*
 * Lazily enumerates the threads of a newsgroup by following linked overview records.
 * ThreadCollection walks a database where each record holds sibling indexes and 0 ends the chain;
 * each step holds a writer lock on the shared ReaderWriterLock. OldThreadCollection walks pages of
 * the older paged format, where -1 ends the chain, starting from a position stored in the file
 * header. Both fill a ThreadOverview with the start message, reply count or loaded thread data.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using LANNEVEL.Common.Storage;
using LANNEVEL.BrariZo.Common;
using System.Threading;
using LANNEVEL.Common.Threading;

namespace LANNEVEL.BrariZo.Storage
{
	internal class ThreadCollection : MarshalByRefObject, IEnumerable<ThreadOverview> 
	{
		private OverviewDatabase _oDatabase;
		private ReaderWriterLock _oLock;
		private ThreadSortOrder _eOrder;
		private int _iStartIndex;
		
		public ThreadCollection(OverviewDatabase database, ReaderWriterLock lck, ThreadSortOrder order, int startIndex)
		{
			_oDatabase = database;
			_oLock = lck;
			_eOrder = order;
			_iStartIndex = startIndex;
		}

		#region IEnumerable Members

		public IEnumerator<ThreadOverview> GetEnumerator()
		{
			// Each call builds a new enumerator starting again at _iStartIndex.
			return new ThreadEnumerator(this);
		}

		#endregion

		#region IEnumerable Members

		IEnumerator IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}
		
		#endregion

		#region ThreadCollection Members

		private class ThreadEnumerator : MarshalByRefObject, IEnumerator<ThreadOverview>	
		{
			private ThreadCollection _oOwner;
			private ThreadOverview _oCurrent;
			private int _iNext;
			
			public ThreadEnumerator(ThreadCollection owner)
			{
				_oOwner = owner;
				this.Reset ();
			}
			
			#region IEnumerator Members

			public ThreadOverview Current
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
					return Current;
				}
			}

			/// <summary>
			/// Record index 0 is the end marker, so enumeration stops as soon as _iNext reaches 0.
			/// </summary>
			public bool MoveNext()
			{
				using(new WriterLock(_oOwner._oLock))
				{
					if(_iNext == 0)
					{
						return false;
					}

					OverviewRecord oRecord =  _oOwner._oDatabase.ReadOverview(_iNext);
					
					_oCurrent.StartMessage = oRecord.Overview;
					_oCurrent.NumReplies = oRecord.NumDecendents;
					
					// A MostRecentChild of 0 means there are no replies, so LastReply is set to an
					// empty Overview instead of being read.
					if(oRecord.MostRecentChild == 0)
					{
						_oCurrent.LastReply = new Overview();
					}
					else
					{
						OverviewRecord oTemp = _oOwner._oDatabase.ReadOverview(oRecord.MostRecentChild);
						_oCurrent.LastReply = oTemp.Overview;
					}

					// The walk moves backwards through the sibling chain. RecentRepliesFirst
					// follows the by-date links; any other order follows the plain sibling links.
					if(_oOwner._eOrder == ThreadSortOrder.RecentRepliesFirst)
					{
						_iNext = oRecord.PrevSiblingByDate;
					}
					else
					{
						_iNext = oRecord.PrevSibling;
					}
					
					return true;
				}
			}

			public void Reset()
			{
				// A fresh ThreadOverview is used, and the walk restarts from the owner's start
				// index.
				_oCurrent = new ThreadOverview();
				_iNext = _oOwner._iStartIndex;
			}

			#endregion
		}

		#endregion
	}

	internal class OldThreadCollection : MarshalByRefObject, IEnumerable<ThreadOverview> 
	{
		private ThreadEnumerator _oEnumerator;

		public OldThreadCollection(OldOverviewDatabaseAccess database, OldOverviewDatabase index, ThreadSortOrder order)
		{
			_oEnumerator = new ThreadEnumerator (database, index, order);
		}

		#region IEnumerable Members

		public IEnumerator<ThreadOverview> GetEnumerator()
		{
			// The one enumerator built in the constructor is returned every time, so its position
			// is shared by all callers.
			return _oEnumerator;
		}
		
		#endregion
		#region IEnumerable Members

		IEnumerator IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}

		#endregion

		#region ThreadCollection Members

		private class ThreadEnumerator : MarshalByRefObject, IEnumerator<ThreadOverview>	
		{
			private OldOverviewDatabaseAccess _oDatabase;
			private OldOverviewDatabase _oIndex;
			private ThreadSortOrder _eOrder;
			private ThreadOverview _oCurrent;
			private long _lPos;
			private Page _oCurrentPage;
			private bool _bFirst;

			public ThreadEnumerator(OldOverviewDatabaseAccess database, OldOverviewDatabase index, ThreadSortOrder order)
			{
				_oDatabase = database;
				_oIndex = index;
				_eOrder = order;
				_bFirst = true;
			}

			#region IEnumerator Members

			public ThreadOverview Current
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
			/// On the first call, the start page comes from the file header: the last thread by
			/// date, or the last thread page. Later calls read the previous-sibling link from the
			/// current page's header. An unsupported order throws only here, not at construction.
			/// </summary>
			public bool MoveNext()
			{
				switch(_eOrder)
				{
					case ThreadSortOrder.RecentRepliesFirst:
						if(_bFirst)
						{
							_lPos = ((OldOverviewFileHeader)_oIndex.PagedFileHeader).LastThreadByDate;
							_bFirst = false;
						}
						else
						{
							_lPos = ((OldOverviewPageHeader) _oCurrentPage.PageHeader).PrevSiblingByDate;
						}
						break;
					case ThreadSortOrder.RecentStartFirst:
						if(_bFirst)
						{
							_lPos = ((OldOverviewFileHeader)_oIndex.PagedFileHeader).LastThreadPage;
							_bFirst = false;
						}
						else
						{
							_lPos = ((OldOverviewPageHeader) _oCurrentPage.PageHeader).PrevSiblingPage;
						}
						
						break;
					default:
						throw new ArgumentOutOfRangeException("order");
				}
				
				// -1 marks the end of the page chain.
				if(_lPos != -1)
				{
					_oCurrentPage = _oIndex.GetPage(_lPos);			
					_oCurrent = _oDatabase.LoadThread (_oCurrentPage);
					return true;
				}
				
				return false;
			}

			public void Reset()
			{
				_lPos = -1;
				_bFirst = true;
			}

			#endregion
		}

		#endregion

	}
}
