/*
 * Keeps a bounded cache in which each key maps to a node of a doubly linked list: reads,
 * overwrites and membership checks move the entry to the head, and inserts prepend it. When an
 * insert or a capacity cut pushes the count over the limit, entries are evicted from the tail. The
 * purge event is raised before each entry is dropped, and a reverse map from node to key tells
 * eviction which key to remove. The indexer and Contains serialize on a writer lock, while Add,
 * Remove and Capacity take no lock themselves.
 */
using System;
using System.Text;
using System.Threading;
using System.Collections; 
using System.Collections.Specialized;

namespace LANNEVEL.Common.Collections
{
    public class MostRecentlyUsed : DictionaryBase
    {
        /// <summary>
        /// Leaves the capacity at its field default of 50.
        /// </summary>
        public MostRecentlyUsed()
        {
        }

        public MostRecentlyUsed(uint maxItems)
        {
            _iMax = maxItems;
        }

        #region Public Methods
        /// <summary>
        /// Returns the linked list's sync object, which is separate from the reader-writer lock
        /// that the indexer and Contains use.
        /// </summary>
        public object SyncRoot
        {
            get { return _oList.SyncRoot; }
        }

        public object this[object key]
        {
            // Takes the writer lock even for a read because a hit reorders the list. A missing
            // key, or any exception during lookup, yields null, so a stored null and an absent key
            // look the same.
            get
            {
                _oLock.AcquireWriterLock(Timeout.Infinite);

                try
                {
                    DoubleLinkedList.LinkItem item = (DoubleLinkedList.LinkItem)Dictionary[key];

                    if (item == null)
                    {
                        return null;
                    }

                    _oList.MoveToHead(item);

                    return item.Item;
                }
                catch
                {
                    return null;
                }
                finally
                {
                    _oLock.ReleaseWriterLock();
                }
            }
            set
            {
                _oLock.AcquireWriterLock(Timeout.Infinite);

                try
                {
                    DoubleLinkedList.LinkItem item = null;

                    // An existing key keeps its list node: the value is swapped in place and the
                    // node is promoted, so no eviction happens. New keys go through Add, which may
                    // evict. Exceptions, including those from purge handlers, are swallowed.
                    if (Dictionary.Contains(key))
                    {
                        item = (DoubleLinkedList.LinkItem)Dictionary[key];
                        item.Item = value;
                        _oList.MoveToHead(item);
                        Dictionary[key] = item;
                        _oLinkToKey[item] = key;
                    }
                    else
                    {
                        Add(key, value);
                    }
                }
                catch
                {
                }
                finally
                {
                    _oLock.ReleaseWriterLock();
                }
            }
        }

        public ICollection Keys
        {
            get { return Dictionary.Keys; }
        }

        /// <summary>
        /// Yields the list nodes stored in the dictionary, not the cached values themselves.
        /// </summary>
        public ICollection Values
        {
            get { return Dictionary.Values; }
        }

        /// <summary>
        /// Prepend runs before Dictionary.Add. A duplicate key throws ArgumentException before
        /// Prepend.
        /// </summary>
        public void Add(object key, object value)
        {
            if (Dictionary.Contains(key))
            {
                throw new ArgumentException("An item with the same key has already been added.");
            }

            // The node is prepended before Dictionary.Add, so the eviction triggered by OnInsert
            // finds it at the head rather than at the tail, unless it is the only node.
            DoubleLinkedList.LinkItem item = _oList.Prepend(value);

            Dictionary.Add(key, item);
            // Written here so that a later eviction of this node can find its key.
            _oLinkToKey[item] = key;
        }

        public bool Contains(object key)
        {
            _oLock.AcquireWriterLock(Timeout.Infinite);

            try
            {
                bool contains = Dictionary.Contains(key);

                // A successful check counts as a use and promotes the entry.
                if (contains == true)
                {
                    _oList.MoveToHead((DoubleLinkedList.LinkItem)Dictionary[key]);
                }

                return contains;
            }
            finally
            {
                _oLock.ReleaseWriterLock();
            }
        }

        /// <summary>
        /// Takes no lock. A key that is not present gives a null node, so the list and the reverse
        /// map are left untouched.
        /// </summary>
        public void Remove(object key)
        {
            DoubleLinkedList.LinkItem item = (DoubleLinkedList.LinkItem)Dictionary[key];
            Dictionary.Remove(key);

            if (item != null)
            {
                _oList.RemoveLink(item);
                _oLinkToKey.Remove(item);
            }
        }
        #endregion

        #region Custom Methods
        /// <summary>
        /// DictionaryBase calls this before a new key is stored, so trimming to one below capacity
        /// leaves room for it. With capacity 50 and 50 entries, one tail entry is evicted and the
        /// count returns to 50 after the insert.
        /// </summary>
        protected override void OnInsert(object key, object value)
        {
            TrimCache(1);
        }

        private void TrimCache(int space)
        {
            // The uint capacity and the int space are compared in long arithmetic, so capacity
            // minus space does not wrap. Each pass removes one tail entry.
            while (Dictionary.Keys.Count > _iMax - space)
            {
                //Find tail
                DoubleLinkedList.LinkItem oLink = _oList.TailLink;

                if (oLink != null)
                {
                    //Find key by tail
                    object key = _oLinkToKey[oLink];

                    // Handlers see the key and value before the entry is removed.
                    if (ListRemoved != null && ListRemoved.GetInvocationList().Length > 0)
                    {
                        ListRemoved(key, oLink.Item);
                    }

                    //Remove
                    Remove(key);
                }
                else
                {
                    // An empty list with entries still in the dictionary cannot be trimmed from
                    // the tail, so all three structures are cleared, which also ends the loop.
                    Clear();
                    _oList.Clear();
                    _oLinkToKey.Clear();
                }
            }
        }
        #endregion

        #region Public Properties
        public uint Capacity
        {
            get { return _iMax; }
            set
            {
                // Only shrinking trims. Trimming with no reserved space brings the count down to
                // the new capacity and raises the purge event for each evicted entry.
                bool trim = (value < _iMax);

                _iMax = value;

                if (trim == true)
                {
                    TrimCache(0);
                }
            }
        }
        #endregion

        #region Events
        public delegate void PurgedFromCacheDelegate(object key, object value);

        public event PurgedFromCacheDelegate OnPurgedFromCache
        {
            // Synchronized add and remove lock on this instance while the delegate is combined or
            // split.
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            add 
            {
                ListRemoved += value;
            }
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            remove
            {
                ListRemoved -= value;
            }
        }
        #endregion

        #region Overrides
        /// <summary>
        /// ToString routine for MostRecentlyUsed collection
        /// </summary>
        public override string ToString()
        {
            // The capacity serves only as the builder's initial size; Convert.ToInt32 throws if it
            // exceeds int.MaxValue.
            StringBuilder s = new StringBuilder(Convert.ToInt32(_iMax));

            s.Append("[");

            foreach (object o in _oList)
            {
                // A length above 1 means an item already follows the opening bracket, so a
                // separator is needed.
                if (s.Length > 1)
                {
                    s.Append(", ");
                }

                s.Append(o.ToString());
            }

            s.Append("]");

            return s.ToString();
        }
        #endregion

        #region Private Members
        uint _iMax = 50;

        DoubleLinkedList _oList = new DoubleLinkedList();

        /// <summary>
        /// Maps each list node back to its key, so eviction from the tail can remove the matching
        /// dictionary entry.
        /// </summary>
        HybridDictionary _oLinkToKey = new HybridDictionary();

        /// <summary>
        /// Guards only the indexer and Contains.
        /// </summary>
        ReaderWriterLock _oLock = new System.Threading.ReaderWriterLock();

        PurgedFromCacheDelegate ListRemoved;
        #endregion
    }
}
