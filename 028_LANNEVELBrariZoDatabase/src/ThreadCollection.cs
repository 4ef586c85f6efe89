/*
 * Lazily enumerates the threads of one newsgroup from a high key down to a low one. Each window
 * queries GroupThreads joined to the start message and the last-reply message, and each row
 * becomes a ThreadOverview through DatabaseOverview.LoadThreadCurrent. The sort order picks
 * whether windows run over LastReplyID or StartMessageID. One transaction is opened per enumerator
 * and disposed in Dispose. The collection returns the same enumerator from every GetEnumerator
 * call.
 */
using System;
using System.Collections.Generic;

using LANNEVEL.BrariZo.Common;

namespace LANNEVEL.BrariZo.Database
{
    internal class ThreadCollection : MarshalByRefObject, IEnumerable<ThreadOverview>
    {
        private class ThreadEnumerator : MarshalByRefObject, IEnumerator<ThreadOverview>
        {
            /// <summary>
            /// The maximum comes before the minimum, and enumeration runs downward from max.
            /// DatabaseOverview passes the same value for both to fetch a single thread by its
            /// start index.
            /// </summary>
            public ThreadEnumerator(Newsgroup newsgroup, ThreadSortOrder order, int max, int min)
            {
                _oNewsgroup = newsgroup;
                _eOrder = order;
                _iMax = max;
                _iMin = min;
                _iCurrent = _iMax;
                _oTransaction = new BrariZoTransaction(true);
            }

            public ThreadOverview Current
            {
                get { return _oCurrent[_iIndex]; }
            }

            public void Dispose()
            {
                if (_oReader != null)
                {
                    _oTransaction.CloseResults(_oReader);
                    _oReader = null;
                }
                _oTransaction.Dispose();
            }

            object System.Collections.IEnumerator.Current
            {
                get { return _oCurrent[_iIndex]; }
            }

            public bool MoveNext()
            {
                if (_oCurrent != null)
                {
                    if (_iIndex < _oCurrent.Count - 1)
                    {
                        _iIndex++;
                        return true;
                    }
                    _oCurrent = null;
                }
                while (_oReader == null || !_oReader.Read())
                {
                    if (_oReader != null)
                    {
                        _oTransaction.CloseResults(_oReader);
                        _oReader = null;
                    }
                    if (_iCurrent < _iMin)
                    {
                        break;
                    }

                    // The first window covers only _iMax, and later ones are 1000 wide, clamped at
                    // _iMin. Example: max 2500 and min 1 query 2500-2500, 1500-2499, 500-1499 and
                    // 1-499, after which _iCurrent is -501 and enumeration ends.
                    int bands = 1000;
                    if (_iCurrent == _iMax)
                    {
                        bands = 1;
                    }

                    int min = Math.Max(_iCurrent - bands + 1, _iMin);

                    string orderString;
                    // With RecentRepliesFirst, the window bounds and order apply to LastReplyID;
                    // any other order uses StartMessageID.
                    if (_eOrder == ThreadSortOrder.RecentRepliesFirst)
                    {
                        orderString = "LastReplyID";
                    }
                    else
                    {
                        orderString = "StartMessageID";
                    }

                    // Columns 0-8 describe the start message, 9-17 describe the last reply and 18
                    // is ReplyCount, the layout LoadThreadCurrent reads. DESC puts the highest key
                    // of each window first.
                    string query = "SELECT StartGroupMessages.ID, StartMessages.MessageID, StartMessages.PostedDate, StartMessages.TimeZoneBias, StartMessages.BodyLines, StartMessages.BodyBytes, StartMessages.FromName, StartMessages.Subject, StartMessages.ReferencedMessages, ReplyGroupMessages.ID, ReplyMessages.MessageID, ReplyMessages.PostedDate, ReplyMessages.TimeZoneBias, ReplyMessages.BodyLines, ReplyMessages.BodyBytes, ReplyMessages.FromName, ReplyMessages.Subject, ReplyMessages.ReferencedMessages, GroupThreads.ReplyCount FROM GroupThreads, GroupMessages AS StartGroupMessages, Messages AS StartMessages, GroupMessages AS ReplyGroupMessages, Messages AS ReplyMessages WHERE StartMessages.MessageID = StartGroupMessages.MessageID AND ReplyMessages.MessageID = ReplyGroupMessages.MessageID AND StartGroupMessages.ID = GroupThreads.StartMessageID AND StartGroupMessages.GroupID = GroupThreads.GroupID AND ReplyGroupMessages.ID = GroupThreads.LastReplyID AND ReplyGroupMessages.GroupID = GroupThreads.GroupID AND GroupThreads.GroupID = ? AND GroupThreads." + orderString + " BETWEEN ? AND ? ORDER BY GroupThreads." + orderString + " DESC";
                    ParameterSettings pGID = DatabaseFunctions.CreateParam("GroupMessages.GroupID", _oNewsgroup.ID);
                    ParameterSettings pMin = DatabaseFunctions.CreateParam("GroupMessages.ID", min);
                    ParameterSettings pMax = DatabaseFunctions.CreateParam("GroupMessages.ID", _iCurrent);

                    _oReader = _oTransaction.ExecuteQuery(query, pGID, pMin, pMax);
                    _iCurrent -= bands;
                }
                // A window with rows is read fully into _oCurrent and its reader closed, so a null
                // reader here means the range is exhausted.
                if (_oReader != null)
                {
                    _oCurrent = new List<ThreadOverview>();
                    do
                    {
                        _oCurrent.Add(DatabaseOverview.LoadThreadCurrent(_oReader));
                    } while (_oReader.Read());
                    _oTransaction.CloseResults(_oReader);
                    _oReader = null;
                    _iIndex = 0;
                    return true;
                }
                else
                {
                    return false;
                }
            }

            /// <summary>
            /// Reset drops the buffered window and restarts from _iMax. The reader is already null
            /// between MoveNext calls because each window is closed after it is buffered.
            /// </summary>
            public void Reset()
            {
                _oCurrent = null;
                _iCurrent = _iMax;
            }

            private Newsgroup _oNewsgroup;
            private ThreadSortOrder _eOrder;
            private List<ThreadOverview> _oCurrent;
            private int _iIndex;

            private BrariZoTransaction _oTransaction;
            private System.Data.IDataReader _oReader;
            private int _iMax;
            private int _iMin;
            private int _iCurrent;
        }

        public ThreadCollection(Newsgroup newsgroup, ThreadSortOrder order, int max, int min)
        {
            _oEnumerator = new ThreadEnumerator(newsgroup, order, max, min);
        }

        public IEnumerator<ThreadOverview> GetEnumerator()
        {
            // Every call returns the single enumerator built in the constructor.
            return _oEnumerator;
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return this.GetEnumerator();
        }

        private ThreadEnumerator _oEnumerator;
    }
}
