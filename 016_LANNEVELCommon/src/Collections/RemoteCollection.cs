/*
 * Wraps an ArrayList in a MarshalByRefObject so that one list can be used by reference from
 * another app domain, and each list operation passes straight through to it. ToArray resolves the
 * requested property names against the item type, then builds a SerializedRemoteCollection over a
 * read-only view while holding the list's lock. RegisterSponsor ties the remoting lease to a
 * sponsor that the client keeps. RemoteCollection<T> adds typed and Guid lookup on top, and
 * RemoteStringCollection adds a string[] copy.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.Remoting.Lifetime;
using System.Threading;
using LANNEVEL.Common.Reflection;

namespace LANNEVEL.Common.Collections
{
    /// <summary>
    /// How ToArray reads the properties of each row: EntireRow keeps the objects, CallSafe gives
    /// values only, Expression takes dotted paths such as "LatestThread.ToArray()".
    /// </summary>
    public enum RemoteArrayMethod
    {
        EntireRow,
        CallSafe,
        Expression
    }

    /// <summary>
    /// An item that a collection can find by its Guid
    /// </summary>
    public interface IObjectWithIdentity
    {
        Guid ID { get; }
    }

    public interface IRemoteCollection : IList
    {
        SerializedRemoteCollection ToArray(string[] properties, RemoteArrayMethod method);
        SerializedRemoteCollection ToArray(string[] properties);
        RemoteCollectionSponsor RegisterSponsor();
    }

    /// <summary>
    /// Renews the lease of a remoted collection while its client holds this sponsor.
    /// </summary>
    public class RemoteCollectionSponsor : MarshalByRefObject, ISponsor
    {
        /// <summary>
        /// The lease asks its sponsor when it runs out, and answering InitialLeaseTime renews it by
        /// its full initial length each time.
        /// </summary>
        public TimeSpan Renewal(ILease lease)
        {
            return lease.InitialLeaseTime;
        }
    }

    /// <summary>
    /// A list that can be used across app domains and saved with XmlSerializer. Typed
    /// collections derive from it and hide the indexer with their own item type.
    /// </summary>
    public class RemoteCollection : MarshalByRefObject, IRemoteCollection
    {
        /// <summary>
        /// Its SyncRoot is the lock that BeginUpdate and ToArray take. The pass-through methods
        /// below do not take it, so writers that race with ToArray must lock it themselves.
        /// </summary>
        private ArrayList _oList = new ArrayList();

        public virtual int Add(object value)
        {
            return _oList.Add(value);
        }

        public virtual void Remove(object value)
        {
            _oList.Remove(value);
        }

        public void Clear()
        {
            _oList.Clear();
        }

        public bool Contains(object value)
        {
            return _oList.Contains(value);
        }

        public int IndexOf(object value)
        {
            return _oList.IndexOf(value);
        }

        public void Insert(int index, object value)
        {
            _oList.Insert(index, value);
        }

        public void RemoveAt(int index)
        {
            _oList.RemoveAt(index);
        }

        public void Sort()
        {
            _oList.Sort();
        }

        public void Sort(IComparer comparer)
        {
            _oList.Sort(comparer);
        }

        /// <summary>
        /// The result is meaningful only on a list sorted by the same comparer. A missing value
        /// gives the bitwise complement of its insertion point, which is a negative number.
        /// </summary>
        public int BinarySearch(object value)
        {
            return _oList.BinarySearch(value);
        }

        public int BinarySearch(object value, IComparer comparer)
        {
            return _oList.BinarySearch(value, comparer);
        }

        public object this[int index]
        {
            get { return _oList[index]; }
            set { _oList[index] = value; }
        }

        public int Count
        {
            get { return _oList.Count; }
        }

        public bool IsReadOnly
        {
            get { return false; }
        }

        public bool IsFixedSize
        {
            get { return false; }
        }

        public bool IsSynchronized
        {
            get { return false; }
        }

        public object SyncRoot
        {
            get { return _oList.SyncRoot; }
        }

        public void CopyTo(Array array, int index)
        {
            _oList.CopyTo(array, index);
        }

        public IEnumerator GetEnumerator()
        {
            return _oList.GetEnumerator();
        }

        /// <summary>
        /// Holds the collection's lock until EndUpdate, around a bulk reload.
        /// </summary>
        public void BeginUpdate()
        {
            // Monitor.Enter is re-entrant on one thread, but each BeginUpdate needs an EndUpdate
            // on the same thread, or the lock stays held or Exit throws.
            Monitor.Enter(SyncRoot);
        }

        public void EndUpdate()
        {
            Monitor.Exit(SyncRoot);
        }

        public SerializedRemoteCollection ToArray(params string[] properties)
        {
            return ToArray(properties, RemoteArrayMethod.EntireRow);
        }

        /// <summary>
        /// Property lookup runs outside the lock and only the construction runs under it. The
        /// read-only wrapper is a view of the list, not a copy of it.
        /// </summary>
        public SerializedRemoteCollection ToArray(string[] properties, RemoteArrayMethod method)
        {
            Type oItemType = ItemType;
            PropertyInfo[] oProperties = new PropertyInfo[properties.Length];

            for (int i = 0; i < properties.Length; i++)
            {
                oProperties[i] = method == RemoteArrayMethod.Expression ? new NestedPropertyInfo(oItemType, properties[i]) : oItemType.GetProperty(properties[i]);
            }

            lock (SyncRoot)
            {
                return new SerializedRemoteCollection(ArrayList.ReadOnly(_oList), oProperties, method == RemoteArrayMethod.EntireRow);
            }
        }

        public RemoteCollectionSponsor RegisterSponsor()
        {
            RemoteCollectionSponsor oSponsor = new RemoteCollectionSponsor();
            // When there is no lease, the sponsor is still returned but is registered with
            // nothing.
            ILease oLease = GetLifetimeService() as ILease;

            if (oLease != null)
            {
                oLease.Register(oSponsor);
            }

            return oSponsor;
        }

        /// <summary>
        /// The item type: the type of the most derived int indexer, or in an untyped collection
        /// the type of its first item.
        /// </summary>
        private Type ItemType
        {
            get
            {
                PropertyInfo oIndexer = null;

                // Example: for RemoteCollection<string>, both the object indexer and the string
                // one that hides it qualify. The one whose declaring type is the subclass wins in
                // either order, giving string, and the Guid indexer is skipped.
                foreach (PropertyInfo oProperty in GetType().GetProperties())
                {
                    ParameterInfo[] oParameters = oProperty.GetIndexParameters();

                    if (oParameters.Length == 1 && oParameters[0].ParameterType == typeof(int) && (oIndexer == null || oProperty.DeclaringType.IsSubclassOf(oIndexer.DeclaringType)))
                    {
                        oIndexer = oProperty;
                    }
                }

                // An untyped collection that is empty yields typeof(object).
                return oIndexer.PropertyType == typeof(object) && Count > 0 ? this[0].GetType() : oIndexer.PropertyType;
            }
        }
    }

    public class RemoteCollection<T> : RemoteCollection, IList<T>
    {
        public new T this[int index]
        {
            get { return (T)base[index]; }
            set { base[index] = value; }
        }

        /// <summary>
        /// The item whose IObjectWithIdentity.ID is id, or the default when there is none.
        /// </summary>
        public T this[Guid id]
        {
            get
            {
                // This is a linear scan, so the first match wins when IDs repeat. Every item must
                // implement IObjectWithIdentity, or the cast throws.
                foreach (object oItem in this)
                {
                    if (((IObjectWithIdentity)oItem).ID == id)
                    {
                        return (T)oItem;
                    }
                }

                return default(T);
            }
        }

        /// <summary>
        /// Goes through the virtual base Add, so overrides also see typed adds; AddRange relies on
        /// this.
        /// </summary>
        public int Add(T value)
        {
            return base.Add(value);
        }

        public void AddRange(IEnumerable<T> values)
        {
            foreach (T oValue in values)
            {
                Add(oValue);
            }
        }

        int IList<T>.IndexOf(T item)
        {
            return IndexOf(item);
        }

        void IList<T>.Insert(int index, T item)
        {
            Insert(index, item);
        }

        void ICollection<T>.Add(T item)
        {
            Add(item);
        }

        bool ICollection<T>.Contains(T item)
        {
            return Contains(item);
        }

        /// <summary>
        /// A T[] is an Array, so the untyped CopyTo fills it directly.
        /// </summary>
        void ICollection<T>.CopyTo(T[] array, int index)
        {
            CopyTo(array, index);
        }

        /// <summary>
        /// Reports false without changing the list when the item is absent; otherwise it removes
        /// the first equal item.
        /// </summary>
        bool ICollection<T>.Remove(T item)
        {
            if (!Contains(item))
            {
                return false;
            }
            Remove(item);
            return true;
        }

        /// <summary>
        /// Casts lazily, one item at a time, as the enumerator is advanced.
        /// </summary>
        IEnumerator<T> IEnumerable<T>.GetEnumerator()
        {
            foreach (object oItem in this)
            {
                yield return (T)oItem;
            }
        }
    }

    public class RemoteStringCollection : RemoteCollection<string>
    {
        /// <summary>
        /// A call with no arguments picks this method over the inherited ToArray(params string[]),
        /// since C# prefers the candidate that needs no params expansion. The array is a copy taken
        /// at the time of the call.
        /// </summary>
        public string[] ToArray()
        {
            string[] oArray = new string[Count];
            CopyTo(oArray, 0);
            return oArray;
        }
    }
}
