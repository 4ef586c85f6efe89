using System.Collections;
using System;
using System.IO;

using LANNEVEL.Common.Collections;

namespace LANNEVEL.BrariZo.Common
{
	/// <summary>
	/// Represents a virtual server event, such as Adding a server
	/// </summary>
	public class VirtualServerEventArgs : EventArgs
	{
		private VirtualServer _oServer;

		public VirtualServerEventArgs(VirtualServer server)
		{
			_oServer = server;
		}

		public VirtualServer Server
		{
			get
			{
				return _oServer;
			}
		}
	}

	/// <summary>
	/// VirtualServerCache is a collection of all the NNTP virtual servers that this
	/// machine has, and is responsible for loading and destroying them.
	/// </summary>
	public sealed class VirtualServerCache : MarshalByRefObject, IEnumerable
	{
		private static VirtualServerCache _oCurrent;

		private Hashtable _oServers;
		private VirtualServer _oMainServer;

		private VirtualServerCache()
		{
			_oServers = new Hashtable();
			// Servers are keyed by ID, so a storage list with two servers sharing an ID makes
			// Hashtable.Add throw and stops the cache from starting.
			foreach (VirtualServer server in CoreService.Current.Storage.VirtualServerList)
			{
				_oServers.Add(server.ID, server);
			}
			// The main server has ID 0, no name and no paths, and uses the local standard time
			// zone name. It is never put in the lookup table, so this[0] does not return it.
			_oMainServer = new VirtualServer(0, string.Empty, null, null, TimeZone.CurrentTimeZone.StandardName);
			CoreService.Current.LogError("Started virtual server cache", System.Diagnostics.EventLogEntryType.Information, FailureTypes.StartedVirtualServerCache, FailureCategories.ServerAdmin);
		}

		public VirtualServer this[int id]
		{
			get
			{
				// An unknown ID returns null rather than throwing.
				return (VirtualServer)_oServers[id];
			}
		}

		public VirtualServer MainServer
		{
			get
			{
				return _oMainServer;
			}
		}

		/// <summary>
		/// Returns an enumerator to go through all the servers in this database
		/// </summary>
		/// <returns></returns>
		public IEnumerator GetEnumerator()
		{
			// Enumeration runs over a sorted copy, so servers added or deleted during a loop do
			// not break the enumerator.
			ArrayList items = new ArrayList(_oServers.Values);
			items.Sort(new VirtualServerNameComparer());
			return items.GetEnumerator();
		}

		/// <summary>
		/// Creates an empty virtual server that is ready to be used
		/// </summary>
		/// <returns></returns>
		public VirtualServer CreateNew()
		{
			// The new server has ID 0 and is not stored; Add must be called to persist it and
			// register it in the cache.
			return new VirtualServer(0, "New virtual server", null, null, null);
		}

		/// <summary>
		/// Fires when a new server is added
		/// </summary>
		public event EventHandler<VirtualServerEventArgs> ServerAdded;

		/// <summary>
		/// Raises the ServerAdded event
		/// </summary>
		/// <param name="server"></param>
		private void OnServerAdded(VirtualServer server)
		{
			if (ServerAdded != null)
			{
				VirtualServerEventArgs e = new VirtualServerEventArgs(server);
				ServerAdded(this, e);
			}
		}

		/// <summary>
		/// Adds a new server to the database, and the server list
		/// </summary>
		/// <param name="server"></param>
		public void Add(VirtualServer server)
		{
			// Update comes first so the server has its stored ID before being keyed by it; adding
			// an ID already in the table throws after the database write.
			server.Update();
			_oServers.Add(server.ID, server);
			OnServerAdded(server);
		}

		/// <summary>
		/// Fires when a server is deleted
		/// </summary>
		public event EventHandler<VirtualServerEventArgs> ServerDeleted;

		/// <summary>
		/// Raises the ServerDeleted event
		/// </summary>
		/// <param name="server"></param>
		private void OnServerDeleted(VirtualServer server)
		{
			if (ServerDeleted != null)
			{
				VirtualServerEventArgs e = new VirtualServerEventArgs(server);
				ServerDeleted(this, e);
			}
		}

		/// <summary>
		/// Deletes the specified virtual server from the database
		/// </summary>
		/// <param name="server"></param>
		public void Delete(VirtualServer server)
		{
			// The database record is deleted before the in-memory entry. If Delete throws, the
			// server stays listed.
			server.Delete();
			_oServers.Remove(server.ID);
			OnServerDeleted(server);
		}

		/// <summary>
		/// Returns the virtual path for the specified virtual server. If the path is empty,
		/// then the default virtual path is returned.
		/// </summary>
		/// <param name="server"></param>
		/// <returns></returns>
		public string GetVirtualPath(VirtualServer server)
		{
			// An empty stored path falls back to the server's default, so callers always get a
			// usable root.
			if (string.IsNullOrEmpty(server.VirtualPath))
			{
				return server.GetDefaultVirtualPath();
			}
			return server.VirtualPath;
		}

		/// <summary>
		/// Sets the virtual path for the specified virtual server. If the path specified
		/// is null or empty, then the directory is made equal to the default path
		/// </summary>
		/// <param name="server"></param>
		/// <param name="path"></param>
		public void SetVirtualPath(VirtualServer server, string path)
		{
			if (string.IsNullOrEmpty(path))
			{
				path = server.GetDefaultVirtualPath();
			}
			server.VirtualPath = path;
		}

		/// <summary>
		/// Returns a virtual path with (root) resolved to the actual root path
		/// </summary>
		/// <param name="path"></param>
		/// <returns></returns>
		public string ResolveVirtualPath(VirtualServer server, string path)
		{
      if (server == null || path == null)
      {
        return path;
      }
			string root = GetVirtualPath(server);

			// map (root) to any correct form (i.e. //MyVirtualServer//filename.txt)
			string realpath = path;
			// "(root)" alone maps to the root folder itself.
			if (realpath == VirtualFileSystemInfo.ROOT_NAME)
			{
				realpath = string.Empty;
			}
			else if (realpath.StartsWith(VirtualFileSystemInfo.ROOT_NAME))
			{
				// The +1 also drops the separator after "(root)", so "(root)\a.txt" becomes
				// "a.txt".
				realpath = realpath.Substring(VirtualFileSystemInfo.ROOT_NAME.Length + 1);
			}

			// GetFullPath collapses ".." segments before the prefix check, so "(root)\..\x"
			// resolves outside root and is rejected.
			string resolvedpath = Path.GetFullPath(Path.Combine(root, realpath));
			// This is a plain string prefix test with the current culture's rules, and it requires
			// the path to be root itself or to continue with a separator after root.
			string rootdir = root.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
			if (resolvedpath == rootdir || resolvedpath.StartsWith(rootdir + Path.DirectorySeparatorChar))
			{
				return resolvedpath;
			}
			else
			{
				throw new FileNotFoundException("Filename outside virtual server root", path);
			}
		}

		/// <summary>
		/// Returns a list of newsgroups that the specified virtual server is allowed to handle. These
		/// newsgroups can contain '*' and '?' wildcard markers
		/// </summary>
		/// <param name="server"></param>
		/// <returns></returns>
		public string GetAllowedNewsgroups(VirtualServer server)
		{
			return server.AllowedNewsgroups;
		}

		/// <summary>
		/// Sets the list of newsgroups that this virtual server is able to host. These
		/// newsgroups can contain '*' and '?' wildcard markers
		/// </summary>
		/// <param name="server"></param>
		/// <param name="newsgroups"></param>
		public void SetAllowedNewsgroups(VirtualServer server, string newsgroups)
		{
			server.AllowedNewsgroups = newsgroups;
		}

		/// <summary>
		/// Returns the currently loaded virtual server cache
		/// </summary>
		public static VirtualServerCache Current
		{
			get
			{
				return _oCurrent;
			}

      set
      {
        _oCurrent = value;
      }
		}

		private class VirtualServerNameComparer : IComparer
		{
			public VirtualServerNameComparer()
			{
			}

			public int Compare(object x, object y)
			{
				// Servers are sorted by name with String.CompareTo, which uses the current
				// culture. A null name throws when sorting.
				return ((VirtualServer)x).Name.CompareTo(((VirtualServer)y).Name);
			}
		}

		/// <summary>
		/// Fires after a new virtual cache is created
		/// </summary>
		public static event System.EventHandler CacheStarted;

		/// <summary>
		/// Starts up a new virtual server cache. If an existing cache is already created,
		/// then it is shut down first
		/// </summary>
		public static void Startup()
		{
			// shut down old cache if present
			Shutdown();

			// create new cache
			_oCurrent = new VirtualServerCache();
			// The event is raised only after _oCurrent is set, so handlers can use Current.
			if (CacheStarted != null)
        CacheStarted(_oCurrent, EventArgs.Empty);
		}

		/// <summary>
		/// Fires after a virtual server cache is shutdown
		/// </summary>
		public static event System.EventHandler CacheShutdown;

		/// <summary>
		/// Shuts down the current virtual server cache, stopping all of its servers. If there
		/// is no cache running, then nothing happens
		/// </summary>
		public static void Shutdown()
		{
			// stop existing virtual server cache if present
			if (_oCurrent != null)
			{
				// Enumerating uses the sorted copy, so servers stop in name order.
				foreach (VirtualServer server in _oCurrent)
				{
					server.Stop();
				}
				VirtualServerCache current = _oCurrent;
        // Current is cleared before CacheShutdown fires, so handlers must use the sender rather
        // than Current.
        _oCurrent = null;
        if (CacheShutdown != null)
          CacheShutdown(current, EventArgs.Empty);
			}
		}
	}
}
