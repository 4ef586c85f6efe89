/*
 * Represents one virtual news server: its ID, data folder, allowed-newsgroup pattern, time zone
 * and running state, plus the article cache and connection list it owns. The setters do more than
 * store: AllowedNewsgroups compiles a pattern, TimeZoneName resolves a zone, VirtualPath creates
 * the folder and Name raises NameChanged. Start, Stop, Update and Delete hand the server to
 * CoreService.
 */
using System;
using System.IO;
using LANNEVEL.Common.IO;

namespace LANNEVEL.BrariZo.Common
{
	public sealed class VirtualServer: MarshalByRefObject
	{
		private int _iID;
		private string _strName;
		private string _strVirtualPath;
		private string _strAllowedNewsgroups;
		private Wildmat _oAllowedNewsgroups;
		private string _strTimeZoneName;
		private TimeZone _oTimeZone;
		private bool _bRunning;
		private Newsgroups _oNewsgroups;
		private ServerNewsArticleCache _oArticles;
		private Connections _oConnections;
		private static VirtualServer _oGlobalCurrent;
		[ThreadStatic]
		private static VirtualServer _oThreadCurrent;

		/// <summary>
		/// A non-null per-thread value wins over the global one. Setting Current changes only the
		/// global value, so a thread with its own ThreadCurrent does not see the change.
		/// </summary>
		public static VirtualServer Current
		{
			get
			{
				return _oThreadCurrent == null ? _oGlobalCurrent : _oThreadCurrent;
			}
			set
			{
				_oGlobalCurrent = value;
			}
		}

		/// <summary>
		/// Setting this assigns only the thread-local value, and setting it to null makes the
		/// thread fall back to the global Current.
		/// </summary>
		internal static VirtualServer ThreadCurrent
		{
			get
			{
				return Current;
			}
			set
			{
				_oThreadCurrent = value;
			}
		}

		public VirtualServer(int id, string name, string virtualPath, string newsgroups, string timezoneName)
		{
			_iID = id;
			_strName = name;
			_strVirtualPath = virtualPath;
			AllowedNewsgroups = newsgroups;
			TimeZoneName = timezoneName;
			_oArticles = new ServerNewsArticleCache(this);
			_oConnections = new Connections();
		}

		public int ID
		{
			get
			{
				return _iID;
			}
			set
			{
				_iID = value;
			}
		}

		private EventHandler _oNameChanged;
		public event EventHandler NameChanged
		{
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
			add
			{
				_oNameChanged += value;
			}
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
			remove
			{
				_oNameChanged -= value;
			}
		}
		private void OnNameChanged()
		{
			if(_oNameChanged != null)
			{
				_oNameChanged(this, EventArgs.Empty);
			}
		}
		public string Name
		{
			get
			{
				return _strName;
			}
			set
			{
				// NameChanged fires only when the value differs, so assigning the same name raises
				// nothing.
				if(_strName != value)
				{
					_strName = value;
					OnNameChanged();
				}
			}
		}

		public string VirtualPath
		{
			get
			{
				return _strVirtualPath;
			}
			set
			{
				_strVirtualPath = value;
				// The path is stored before the folder is created, and an IOException is
				// swallowed, so the new path is kept even if the folder could not be made.
				try
				{
					Directory.CreateDirectory(value);
				}
				catch(IOException)
				{
				}
			}
		}

		internal string GetDefaultVirtualPath()
		{
			return Path.Combine(Path.Combine(Modules.InstallPath, "Settings"), FileName.ReplaceInvalidChars(Name, '_'));
		}

		public VirtualFileSystemInfo VirtualFileSystem
		{
			get
			{
				if(_strVirtualPath == null || _strVirtualPath == string.Empty)
				{
					return null;
				}
				return new VirtualFileSystemInfo(new DirectoryInfo(_strVirtualPath), null, true);
			}
		}

		public string AllowedNewsgroups
		{
			get
			{
				return _strAllowedNewsgroups;
			}
			set
			{
				// Null is stored as empty, and empty leaves no compiled pattern, which
				// NewsgroupIsAllowed treats as allowing every name.
				if(value == null)
				{
					value = string.Empty;
				}
				_strAllowedNewsgroups = value;
				if(value == string.Empty)
				{
					_oAllowedNewsgroups = null;
				}
				else
				{
					_oAllowedNewsgroups = Wildmat.Compile(value);
				}
			}
		}

		internal Wildmat AllowedNewsgroupsWildmat
		{
			get
			{
				return _oAllowedNewsgroups;
			}
		}

		public bool NewsgroupIsAllowed(string name)
		{
			if(_oAllowedNewsgroups == null)
			{
				return true;
			}
			return _oAllowedNewsgroups.Match(name);
		}

		public string TimeZoneName
		{
			get
			{
				return _strTimeZoneName;
			}
			set
			{
				_strTimeZoneName = value;
				TimeZone[] tzList = CommonSettings.Current.TimeZones;
				// When no listed zone's StandardName matches, the machine's current zone is used
				// and the stored name is replaced with that zone's standard name, so the name read
				// back matches the zone.
				foreach(TimeZone tz in tzList)
				{
					if(TimeZoneName == tz.StandardName)
					{
						_oTimeZone = tz;
						return;
					}
				}
				_oTimeZone = TimeZone.CurrentTimeZone;
				_strTimeZoneName = _oTimeZone.StandardName;
			}
		}

		public TimeZone TimeZone
		{
			get
			{
				return _oTimeZone;
			}
		}

		public Newsgroups Newsgroups
		{
			get
			{
				if(_oNewsgroups == null)
				{
					_oNewsgroups = CoreService.Current.NewsgroupCache[this];
				}
				return _oNewsgroups;
			}
		}

		public ServerNewsArticleCache Articles
		{
			get
			{
				return _oArticles;
			}
		}

		public Connections Connections
		{
			get
			{
				return _oConnections;
			}
		}

		public bool Running
		{
			get
			{
				return _bRunning;
			}
		}

		public void Start()
		{
			lock(this)
			{
				// The flag is checked and flipped under the lock before CoreService is called, so
				// a repeated Start or Stop does not reach CoreService again.
				if(_bRunning == false)
				{
					_bRunning = true;
					CoreService.Current.StartServer(this);
				}
			}
		}

		public void Stop()
		{
			lock (this)
			{
				if(_bRunning == true)
				{
					_bRunning = false;
					CoreService.Current.StopServer(this);
				}
			}
		}

		public void Update()
		{
			// An ID of 0 marks a server that is not yet stored, so it is added; any other ID
			// updates the stored record.
			if(ID == 0)
			{
				CoreService.Current.Storage.VirtualServerList.Add(this);
			}
			else
			{
				CoreService.Current.Storage.VirtualServerList.Update(this);
			}
		}

		internal void Delete()
		{
			CoreService.Current.Storage.VirtualServerList.Delete(this);
		}

		public override string ToString()
		{
			return Name;
		}

		public override object InitializeLifetimeService()
		{
			return null;
		}

		public NewsArticle CreateArticle()
		{
			return new NewsArticle(this);
		}
  }
}
