/*
 * Holds the logging module's configuration, which has a global part and a part for each virtual
 * server. The global part sets the number of logs, the folder, and the host and password flags. It
 * also owns one LogFiles per server ID, built on Load in a folder under each server's virtual
 * path, and disposed and cleared on Save. Each per-server setting only references its server's
 * LogFiles. That reference is refreshed when the setting is created or assigned, and when these
 * settings reload. The main server never gets a per-server setting.
 */
using System;
using System.Xml.Serialization;
using System.IO;

using System.Collections;

using LANNEVEL.BrariZo.Common;

namespace LANNEVEL.BrariZo.Logging
{
	public class LoggingSettings : ModuleSettings
	{
		private GlobalLoggingSettings _oGlobalSettings;
		/// <summary>
		/// Maps a VirtualServer to its ServerLoggingSetting, and every access is locked on
		/// SyncRoot.
		/// </summary>
		private Hashtable _oServerSettings;

		public LoggingSettings()
		{
			_oGlobalSettings = new GlobalLoggingSettings();
			_oServerSettings = new Hashtable();
		}

		public override string[] HostAdminSiteMapRoots
		{
			get { return new string[] { Properties.Resources.HostAdminRoot }; }
		}

		public override string[] ServerAdminSiteMapRoots
		{
			get { return new string[] { Properties.Resources.ServerAdminRoot }; }
		}

		public override void Load()
		{
			base.Load();

			// Re-points each cached per-server setting at the LogFiles the global part now holds,
			// because that part may have rebuilt its table.
			foreach (VirtualServer server in _oServerSettings.Keys)
			{
				ServerLoggingSetting setting = (ServerLoggingSetting) _oServerSettings[server];

				setting.LogFiles = GetLogFiles(server);
			}
		}

		public int MaxLogs
		{
			get { return _oGlobalSettings.MaxLogs; }
			set { _oGlobalSettings.MaxLogs = value; }
		}

		public string LogPath
		{
			get { return _oGlobalSettings.LogPath; }
			set { _oGlobalSettings.LogPath = value; }
		}

		public bool LogClientHost
		{
			get { return _oGlobalSettings.LogClientHost; }
			set { _oGlobalSettings.LogClientHost = value; }
		}

		public bool LogPasswords
		{
			get { return _oGlobalSettings.LogPasswords; }
			set { _oGlobalSettings.LogPasswords = value; }
		}

		public LogFiles GetLogFiles(VirtualServer server)
		{
			return _oGlobalSettings.GetLogFiles(server);
		}

		#region ModuleSettings Members

		[XmlIgnore]
		public override ModuleSetting GlobalSettings
		{
			get { return _oGlobalSettings; }
			set { _oGlobalSettings = (GlobalLoggingSettings) value; }
		}

		[XmlIgnore]
		public override ModuleSetting this[VirtualServer server]
		{
			get
			{
				if (server == CoreService.Current.VirtualServerCache.MainServer)
				{
					return null;
				}

				// Lookup and creation share one lock, so concurrent callers for a new server get
				// the same setting.
				lock (_oServerSettings.SyncRoot)
				{
					ServerLoggingSetting setting = (ServerLoggingSetting) _oServerSettings[server];

					if (setting != null)
					{
						return setting;
					}

					setting = new ServerLoggingSetting();
					setting.LogFiles = GetLogFiles(server);
					// The setting is stored before its Load runs.
					_oServerSettings[server] = setting;
					setting.Load();

					return setting;
				}
			}
			set
			{
				// Assignments for the main server are ignored.
				if (server == CoreService.Current.VirtualServerCache.MainServer)
				{
					return;
				}

				lock (_oServerSettings.SyncRoot)
				{
					_oServerSettings[server] = value;
					((ServerLoggingSetting) value).LogFiles = GetLogFiles(server);
				}
			}
		}

		/// <summary>
		/// Returns true for every server, the main server included.
		/// </summary>
		public override bool DefinesServer(VirtualServer server)
		{
			return true;
		}

		#endregion

		public class GlobalLoggingSettings : ModuleSetting
		{
			private int _iMaxLogs;
			private string _strLogPath;
			private bool _bLogClientHost;
			private bool _bLogPasswords;
			private Hashtable _oServerLogFiles;

			public GlobalLoggingSettings()
			{
				// By default five logs are kept, in a "Log Files" folder relative to each server's
				// virtual path.
				_iMaxLogs = 5;
				_strLogPath = "Log Files";
			}

			public int MaxLogs
			{
				get { return _iMaxLogs; }
				set { _iMaxLogs = value; }
			}

			public string LogPath
			{
				get { return _strLogPath; }
				set { _strLogPath = value; }
			}

			public bool LogClientHost
			{
				get { return _bLogClientHost; }
				set { _bLogClientHost = value; }
			}

			public bool LogPasswords
			{
				get { return _bLogPasswords; }
				set { _bLogPasswords = value; }
			}

			public override void Load()
			{
				base.Load();

				// Rebuilt from scratch on each load. Servers missing from the cache at this point
				// are added later by GetLogFiles.
				_oServerLogFiles = new Hashtable();

				foreach (VirtualServer server in CoreService.Current.VirtualServerCache)
				{
					LogFiles logFiles = new LogFiles(MaxLogs, GetLogPath(server), LogClientHost, LogPasswords);
					// Entries are keyed by server ID, and Add throws ArgumentException if two
					// cached servers share an ID.
					_oServerLogFiles.Add(server.ID, logFiles);
				}
			}

			public override void Save()
			{
				base.Save();

				// After Save the table is empty but not null, so GetLogFiles creates fresh
				// LogFiles with the saved values when they are next needed.
				foreach (LogFiles logFiles in _oServerLogFiles.Values)
				{
					logFiles.Dispose();
				}

				_oServerLogFiles.Clear();
			}

			private string GetLogPath(VirtualServer server)
			{
				// Path.Combine returns LogPath unchanged when LogPath is rooted; otherwise the
				// folder sits under the server's virtual path. The folder is created if missing.
				string directory = Path.Combine(CoreService.Current.VirtualServerCache.GetVirtualPath(server), LogPath);

				if (!Directory.Exists(directory))
				{
					Directory.CreateDirectory(directory);
				}

				return directory;
			}

			public LogFiles GetLogFiles(VirtualServer server)
			{
				// Returns null until Load has run at least once.
				if (_oServerLogFiles == null)
				{
					return null;
				}

				lock (_oServerLogFiles.SyncRoot)
				{
					LogFiles logFiles = (LogFiles) _oServerLogFiles[server.ID];

					if (logFiles == null)
					{
						// A new set takes the current flag values, while existing sets keep the
						// values they were created with.
						logFiles = new LogFiles(MaxLogs, GetLogPath(server), LogClientHost, LogPasswords);
						_oServerLogFiles.Add(server.ID, logFiles);
					}

					return logFiles;
				}
			}
		}

		public class ServerLoggingSetting : ModuleSetting
		{
			/// <summary>
			/// Not serialized; it is reattached at runtime by the outer settings.
			/// </summary>
			private LogFiles _oLogFiles;

			public ServerLoggingSetting()
			{
			}

			[XmlIgnore]
			public LogFiles LogFiles
			{
				get { return _oLogFiles; }
				set { _oLogFiles = value; }
			}
		}
	}

	public class LogFiles : RolloverLogFiles
	{
		private int _iMaxLogs;
		private object _oSyncLock;
		private bool _bLogClientHost;
		private bool _bLogPasswords;

		public LogFiles(int maxLogs, string path, bool logClientHost, bool logPasswords)
			: base(path)
		{
			_iMaxLogs = maxLogs;
			_oSyncLock = new object();
			_bLogClientHost = logClientHost;
			_bLogPasswords = logPasswords;
			// Initialize runs only after every field is assigned, so MaxLogs and CreateLogFile
			// already return configured values if it calls them.
			Initialize();
		}

		protected override int MaxLogs
		{
			get { return _iMaxLogs; }
		}

		/// <summary>
		/// Returns the file already held for exactly this date, or creates and adds one. The lock
		/// keeps concurrent callers from adding two files for the same date.
		/// </summary>
		protected override RolloverLogFile CreateLogFile(DateTime date)
		{
			lock (_oSyncLock)
			{
				foreach (RolloverLogFile logFile in this)
				{
					if (logFile.Date == date)
					{
						return logFile;
					}
				}

				LogFile log = new LogFile(this, date, _bLogClientHost, _bLogPasswords);
				Add(log);

				return log;
			}
		}
	}
}
