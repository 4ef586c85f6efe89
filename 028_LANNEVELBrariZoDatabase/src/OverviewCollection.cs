/*
 * Lazily enumerates article overviews of one newsgroup for an index range by querying
 * GroupMessages joined to Messages in windows of 1000 indexes. Each row becomes an Overview
 * through DatabaseOverview.LoadCurrent. The enumerator opens one transaction in its constructor
 * and disposes it in Dispose. The collection creates a single enumerator and returns that same
 * instance from every GetEnumerator call, so a second foreach resumes the same state after the
 * first has disposed the transaction.
 */
using System;
using System.Collections.Generic;
using System.Collections;

using LANNEVEL.Common.Net;
using LANNEVEL.BrariZo.Common;

namespace LANNEVEL.BrariZo.Database
{
    internal class OverviewCollection : MarshalByRefObject, IEnumerable<Overview>
    {
        private class OverviewEnumerator : MarshalByRefObject, IEnumerator<Overview>
        {
            public OverviewEnumerator(Newsgroup newsgroup, int startIndex, int maxIndex)
            {
                _oNewsgroup = newsgroup;
                _iStartIndex = startIndex;
                _iMaxIndex = maxIndex;
                _iCurrent = startIndex;
                _oTransaction = new BrariZoTransaction(true);

                // Int32.MaxValue as the maximum means "up to the highest index stored for the
                // group", which is looked up once here.
                if (_iMaxIndex == Int32.MaxValue)
                {
                    ParameterSettings pID = DatabaseFunctions.CreateParam("GroupMessages.GroupID", _oNewsgroup.ID);
                    System.Data.IDataReader reader = _oTransaction.ExecuteQuery("SELECT max(ID) FROM GroupMessages WHERE GroupID = ?", pID);
                    try
                    {
                        if (reader.Read())
                        {

                            // With no rows, max(ID) is NULL, so the maximum becomes 0 and any
                            // start of 1 or more yields nothing.
                            if (reader.IsDBNull(0))
                            {
                                _iMaxIndex = 0;
                            }
                            else
                            {
                                _iMaxIndex = reader.GetInt32(0);
                            }
                        }
                    }
                    finally
                    {
                        _oTransaction.CloseResults(reader);
                    }
                }
            }

            public Overview Current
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
                // Overviews already buffered from the last window are served first, and no query
                // runs until that list is used up.
                if (_oCurrent != null)
                {
                    if (_iIndex < _oCurrent.Count - 1)
                    {
                        _iIndex++;
                        return true;
                    }
                    _oCurrent = null;
                }
                // Windows with no rows are skipped, and the loop ends once the start passes the
                // maximum, leaving the reader null.
                while (_oReader == null || !_oReader.Read())
                {
                    if (_oReader != null)
                    {
                        _oTransaction.CloseResults(_oReader);
                        _oReader = null;
                    }
                    if (_iCurrent > _iMaxIndex)
                    {
                        break;
                    }
                    // Windows are inclusive and 1000 indexes wide, clamped to the maximum.
                    // Example: start 1 and max 2500 query 1-1000, 1001-2000 and 2001-2500, after
                    // which _iCurrent is 3001 and enumeration ends.
                    int max = Math.Min(_iCurrent + 999, _iMaxIndex);

                    ParameterSettings pGID = DatabaseFunctions.CreateParam("GroupMessages.GroupID", _oNewsgroup.ID);
                    ParameterSettings pMin = DatabaseFunctions.CreateParam("GroupMessages.ID", _iCurrent);
                    ParameterSettings pMax = DatabaseFunctions.CreateParam("GroupMessages.ID", max);

                    _oReader = _oTransaction.ExecuteQuery("SELECT GroupMessages.ID, Messages.MessageID, Messages.PostedDate, Messages.TimeZoneBias, Messages.BodyLines, Messages.BodyBytes, Messages.FromName, Messages.Subject, Messages.ReferencedMessages FROM GroupMessages, Messages WHERE Messages.MessageID = GroupMessages.MessageID AND GroupMessages.GroupID = ? AND GroupMessages.ID BETWEEN ? AND ? ORDER BY GroupMessages.ID", pGID, pMin, pMax);
                    _iCurrent += 1000;
                }
                // The whole window is read into memory and its reader closed, so Current indexes a
                // list rather than a live reader.
                if (_oReader != null)
                {
                    _oCurrent = new List<Overview>();
                    do
                    {
                        _oCurrent.Add(DatabaseOverview.LoadCurrent(_oReader));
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
            /// Reset rewinds the window start to the original start index and closes any open
            /// reader.
            /// </summary>
            public void Reset()
            {
                if (_oReader != null)
                {
                    _oTransaction.CloseResults(_oReader);
                    _oReader = null;
                }
                _iCurrent = _iStartIndex;
            }

            private Newsgroup _oNewsgroup;
            private int _iStartIndex;
            private int _iMaxIndex;
            /// <summary>
            /// This holds the overviews of the current window, and _iIndex is the position Current
            /// returns.
            /// </summary>
            private List<Overview> _oCurrent;
            private int _iIndex;

            private BrariZoTransaction _oTransaction;
            private System.Data.IDataReader _oReader;
            private int _iCurrent;
        }

        public OverviewCollection(Newsgroup newsgroup, int startIndex, int maxIndex)
        {
            _oEnumerator = new OverviewEnumerator(newsgroup, startIndex, maxIndex);
        }

        /// <summary>
        /// Every call returns the single enumerator built in the constructor.
        /// </summary>
        public IEnumerator<Overview> GetEnumerator()
        {
            return _oEnumerator;
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return this.GetEnumerator();
        }

        private OverviewEnumerator _oEnumerator;
    }
}
