/*
 * Keeps a virtual server's newsgroups in two parallel stores: a synchronized, case-insensitive
 * hashtable keyed by name for lookup, and a sorted RemoteCollection that backs Count, ToArray and
 * RegisterSponsor. Add and Remove change both stores under the hashtable's lock and, when a server
 * is attached, mirror the change in the storage's per-server newsgroup list. Enumeration builds a
 * freshly sorted list from the hashtable's values. Every IList member except IsReadOnly throws
 * NotImplementedException, and so does ICollection.CopyTo.
 */
using System.Collections;
using System;

using LANNEVEL.Common.Collections;

namespace LANNEVEL.BrariZo.Common
{
	/// <summary>
	/// Summary description for Newsgroups.
	/// </summary>
	public sealed class Newsgroups : MarshalByRefObject, IRemoteCollection
	{
		/// <summary>
		/// Keyed with InvariantCultureIgnoreCase, so names that differ only in case count as one
		/// newsgroup.
		/// </summary>
		private Hashtable _oNewsgroups;
		/// <summary>
		/// May be null; then Add and Remove touch only the in-memory stores and skip the
		/// allowed-newsgroup check.
		/// </summary>
		private VirtualServer _oServer;
		private RemoteCollection _oRemoteCollection;

		/// <summary>
		/// Creates a new set of Newsgroup objects for the virtual server specified
		/// </summary>
		/// <param name="server"></param>
		internal Newsgroups(VirtualServer server)
		{
			_oServer = server;
			_oNewsgroups = Hashtable.Synchronized(new Hashtable(StringComparer.InvariantCultureIgnoreCase));
			_oRemoteCollection = new RemoteCollection();
		}

		/// <summary>
		/// A name that is not present returns null, because Hashtable yields null for a missing
		/// key.
		/// </summary>
		public Newsgroup this[string name]
		{
			get
			{
				return (Newsgroup)_oNewsgroups[name];
			}
		}

		/// <summary>
		/// Skips the duplicate, wildmat and storage steps, and Hashtable.Add throws
		/// ArgumentException if the name is already present; the remote collection is re-sorted
		/// after each add.
		/// </summary>
		internal void AddInternal(Newsgroup newsgroup)
		{
			_oNewsgroups.Add(newsgroup.Name, newsgroup);
			_oRemoteCollection.Add(newsgroup);
			_oRemoteCollection.Sort();
		}

		/// <summary>
		/// Adds the specified newsgroup to this virtual server
		/// </summary>
		/// <param name="newsgroup"></param>
		public void Add(Newsgroup newsgroup)
		{
            lock (_oNewsgroups.SyncRoot)
            {
                // A duplicate name returns silently before the wildmat test, so adding a group
                // that is already present neither throws nor writes to storage.
                if (_oNewsgroups.ContainsKey(newsgroup.Name))
                {
                    return;
                }

                if (_oServer != null)
                {
                    // A null wildmat allows every name; otherwise a name that does not match
                    // throws before storage or either store is changed.
                    if (_oServer.AllowedNewsgroupsWildmat != null && !_oServer.AllowedNewsgroupsWildmat.Match(newsgroup.Name))
                    {
                        throw new ArgumentException("The specified newsgroup is not allowed in this virtual server");
                    }

                    // add newsgroup to the list of virtual server newsgroups
                    CoreService.Current.Storage.GetVirtualServerNewsgroupList(_oServer).Add(newsgroup);
                }

                AddInternal(newsgroup);
            }
		}

		/// <summary>
		/// Removes the specified newsgroup from this virtual server
		/// </summary>
		/// <param name="newsgroup"></param>
		public void Remove(Newsgroup newsgroup)
		{
            lock (_oNewsgroups.SyncRoot)
            {
                _oNewsgroups.Remove(newsgroup.Name);
                _oRemoteCollection.Remove(newsgroup);

                if (_oServer != null)
                {
                    // remove newsgroup from the list of virtual server newsgroups
                    CoreService.Current.Storage.GetVirtualServerNewsgroupList(_oServer).Delete(newsgroup);
                }
            }
		}

		/// <summary>
		/// Rekeys the hashtable entry from the old name to the new one; a null old name, an old
		/// name equal to the new one, or an old name that is not present leaves the table
		/// unchanged.
		/// </summary>
		internal void ChangedName(string from, string to)
		{
			if (from == null || from == to)
			{
				return;
			}
			Newsgroup newsgroup = this[from];
			if (newsgroup == null)
				return;

			_oNewsgroups.Remove(from);
			// Uses indexer assignment rather than Add, so an existing entry under the new name is
			// overwritten instead of throwing.
			_oNewsgroups[to] = newsgroup;
		}

		public IEnumerator GetEnumerator()
		{
			// Copies the values into a new list, so callers enumerate a snapshot; Sort orders the
			// items by Newsgroup's own IComparable comparison.
			ArrayList items = new ArrayList(_oNewsgroups.Values);
			items.Sort();
			return items.GetEnumerator();
		}

		public SerializedRemoteCollection ToArray(string[] properties, RemoteArrayMethod method)
		{
			return _oRemoteCollection.ToArray(properties, method);
		}

		public SerializedRemoteCollection ToArray(string[] properties)
		{
			return _oRemoteCollection.ToArray(properties);
		}

		public RemoteCollectionSponsor RegisterSponsor()
		{
			return _oRemoteCollection.RegisterSponsor();
		}

		#region IList Members

		bool IList.IsReadOnly
		{
			get { return _oRemoteCollection.IsReadOnly; }
		}

		object IList.this[int index]
		{
			get
			{
				throw new NotImplementedException("The method or operation is not implemented.");
			}
			set
			{
				throw new NotImplementedException("The method or operation is not implemented.");
			}
		}
		void IList.RemoveAt(int index)
		{
			throw new NotImplementedException("The method or operation is not implemented.");
		}

		void IList.Insert(int index, object value)
		{
			throw new NotImplementedException("The method or operation is not implemented.");
		}

		void IList.Remove(object value)
		{
			throw new NotImplementedException("The method or operation is not implemented.");
		}

		bool IList.Contains(object value)
		{
			throw new NotImplementedException("The method or operation is not implemented.");
		}

		void IList.Clear()
		{
			throw new NotImplementedException("The method or operation is not implemented.");
		}

		int IList.IndexOf(object value)
		{
			throw new NotImplementedException("The method or operation is not implemented.");
		}

		int IList.Add(object value)
		{
			throw new NotImplementedException("The method or operation is not implemented.");
		}

		bool IList.IsFixedSize
		{
			get { throw new NotImplementedException("The method or operation is not implemented."); }
		}

		#endregion

		#region ICollection Members

		public bool IsSynchronized
		{
			get
			{
				return true;
			}
		}

		public int Count
		{
			get { return _oRemoteCollection.Count; }
		}

		void ICollection.CopyTo(Array array, int index)
		{
			throw new NotImplementedException("The method or operation is not implemented.");
		}

		/// <summary>
		/// Returns null, not the hashtable SyncRoot that Add and Remove lock on.
		/// </summary>
		public object SyncRoot
		{
			get
			{
				return null;
			}
		}
		#endregion
	}
}
