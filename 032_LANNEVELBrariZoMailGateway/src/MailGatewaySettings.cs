/*
 * Holds the mail gateway module's settings: one global setting plus one setting per virtual
 * server. Per-server settings are kept twice, in the Settings list and in a Hashtable keyed by
 * server ID for lookups, and both are changed together under the table's lock. Load drops entries
 * whose server is no longer in the virtual server cache, reattaches Module and rebuilds the table,
 * then calls the base Load. Looking up a server either returns its cached setting or creates,
 * registers and loads a new one. GlobalSettings and the server indexer are marked XmlIgnore, so
 * XML serialization sees the data only through GlobalLists and Settings.
 */
using System.Xml.Serialization;
using System.Collections;

using LANNEVEL.BrariZo.Common;

namespace LANNEVEL.BrariZo.MailGateway
{
	/// <summary>
	/// Summary description for MailGatewaySettings.
	/// </summary>
	public class MailGatewaySettings:
		ModuleSettings
	{
		public class GlobalSetting:
			ServerEndPoint
		{
			/// <summary>
			/// Starts as an empty collection, so Load can iterate it even if nothing was assigned.
			/// </summary>
			private MailFeedCollection _oFeeds;

			public GlobalSetting()
			{
				_oFeeds = new MailFeedCollection();
			}

			public MailFeedCollection Feeds
			{
				get
				{
					return _oFeeds;
				}
				set
				{
					_oFeeds = value;
				}
			}

			public override void Load()
			{
				base.Load ();
				foreach (MailFeed feed in this.Feeds)
				{
					// Each feed is loaded with the Server value of the endpoint that owns it.
					feed.Load(this.Server);
				}
			}
		}

		public class ServerSetting:
			GlobalSetting
		{
			private NotificationCollection _oNotifications;
			private string _strNotifySubject;
			private string _strNotifyFromName;
			private string _strNotifyFromAddress;
			private string _strNotifyHost;

			public ServerSetting()
			{
				_oNotifications = new NotificationCollection();
				_strNotifySubject = "Notify me";

				//Set the standard From address
				_strNotifyFromAddress = CommonSettings.Current.SMTPFromAddress;
			}

			public NotificationCollection Notifications
			{
				get
				{
					return _oNotifications;
				}
				set
				{
					_oNotifications = value;
				}
			}

			public string NotifySubject
			{
				get
				{
					return _strNotifySubject;
				}
				set
				{
					_strNotifySubject = value;
				}
			}

			public string NotifyConfirmHost
			{
				get
				{
					// A null or empty host falls back to the name of this server's entry in the
					// virtual server cache.
					if (this._strNotifyHost == null || this._strNotifyHost == "")
					{
						return CoreService.Current.VirtualServerCache[this.Server].Name;
					}
					else
					{
						return this._strNotifyHost;
					}
				}
				set
				{
					this._strNotifyHost = value;
				}
			}

			public bool SecureNotifyConfirmations
			{
				// The web module's settings for this server are fetched on every read; the result
				// is true if at least one endpoint has Ssl set and false if none does.
				get
				{
					//Get the web settings
					Web.WebServerSettings oWebSettings = (Web.WebServerSettings)
						CoreService.Current.GetModuleSettings(typeof(Web.WebModule))[
						CoreService.Current.VirtualServerCache[this.Server]];

					//Are there any SSL-enabled endpoints?
					foreach (LANNEVEL.Common.TcpServer.EndPoint oEP in oWebSettings.EndPoints)
					{
						if (oEP.Ssl)
							return true;
					}

					//If not, nothing is available
					return false;
				}
			}

			public string NotifyFromName
			{
				get
				{
					return _strNotifyFromName;
				}
				set
				{
					_strNotifyFromName = value;
				}
			}

			public string NotifyFromAddress
			{
				get
				{
					return _strNotifyFromAddress;
				}
				set
				{
					_strNotifyFromAddress = value;
				}
			}
		}

		public class ServerSettings: LANNEVEL.Common.Collections.RemoteCollection
		{
			/// <summary>
			/// Default constructor
			/// </summary>
			public ServerSettings()
			{
			}

			/// <summary>
			/// Gets or sets the <see cref="ServerSetting"/>
			/// element at the specified index.
			/// </summary>
			/// <param name="index">The index.</param>
			/// <returns></returns>
			public new ServerSetting this[int index]
			{
				get
				{
					return (ServerSetting)base[index];
				}
				set
				{
					base[index] = value;
				}
			}
		}

		private IModuleServer _oModule;
		private GlobalSetting _oGlobalSettings;
		private ServerSettings _oSettings;
		private Hashtable _oSettingsByServer;

		public MailGatewaySettings()
		{
			this.GlobalSettings = new GlobalSetting();
			_oSettings = new ServerSettings();
			_oSettingsByServer = new Hashtable();
		}

		internal IModuleServer Module
		{
			get
			{
				return _oModule;
			}
			set
			{
				_oModule = value;
			}
		}

		public override string[] ServerAdminSiteMapRoots
		{
			get
			{
				return new string[] {
					BrariZo.MailGateway.Properties.Resources.ServerAdminMailingListRoot,
					BrariZo.MailGateway.Properties.Resources.ServerAdminNotificationRoot};
			}
		}

		/// <summary>
		/// Loads the settings from the database
		/// </summary>
		public override void Load()
		{
			// The lookup table is rebuilt from scratch, so keys for servers that no longer exist
			// do not survive.
			_oSettingsByServer = new Hashtable();

			//Clean old servers
			ArrayList oDeletion = new ArrayList();
			// Stale entries are only collected here and removed after the loop, so the collection
			// is not changed while it is being enumerated.
			foreach (ServerSetting oSetting in _oSettings)
			{
				if (CoreService.Current.VirtualServerCache[oSetting.Server] == null)
				{
					oDeletion.Add(oSetting);
				}
				else
				{
					// Every setting that is kept gets the current Module and a table entry keyed
					// by its Server.
					oSetting.Module = (IModuleServer)this.Module;
					_oSettingsByServer[oSetting.Server] = oSetting;
				}
			}
			foreach (ServerSetting oSetting in oDeletion)
			{
				_oSettings.Remove(oSetting);
			}

			base.Load();
		}

		//Global settings
		[XmlIgnore()]
		public override ModuleSetting GlobalSettings
		{
			get
			{
				return _oGlobalSettings;
			}
			set
			{
				// The cast throws if the value is not a GlobalSetting. When this runs from the
				// constructor, Module is still null.
				_oGlobalSettings = (GlobalSetting)value;
				_oGlobalSettings.Module = (IModuleServer)this.Module;
			}
		}

		[XmlIgnore()]
		public override ModuleSetting this[VirtualServer server]
		{
			get
			{
				//Return global setting if applicable
				if (server == null)
					return this._oGlobalSettings;

				//Server setting
				ServerSetting oSetting;
				// The lock makes the lookup, creation and registration a single step. For example,
				// two first requests for the same server ID both get the instance that was created
				// once and added to both the list and the table.
				lock(_oSettingsByServer.SyncRoot)
				{
					oSetting = (ServerSetting)
						_oSettingsByServer[server.ID];

					if (oSetting != null)
					{
						oSetting.Module = this.Module;
						return oSetting;
					}

					oSetting = new ServerSetting();
					oSetting.Server = server.ID;
					oSetting.Module = (IModuleServer)this.Module;
					_oSettings.Add(oSetting);
					_oSettingsByServer[server.ID] = oSetting;
					// The new setting is loaded inside the lock, after it has been registered.
					oSetting.Load();
				}

				return oSetting;
			}
			set
			{
				//Set global setting?
				if (server == null)
				{
					this._oGlobalSettings = (GlobalSetting)value;
					return;
				}

				//Update server setting
				ServerSetting oSetting;
				lock(_oSettingsByServer.SyncRoot)
				{
					oSetting = (ServerSetting)
						_oSettingsByServer[server.ID];

					// The existing entry for this server ID is removed from the list first, so the
					// list keeps one entry per ID.
					if (oSetting != null)
						_oSettings.Remove(oSetting);

					_oSettings.Add(value);
					_oSettingsByServer[server.ID] = value;
				}
			}
		}

		/// <summary>
		/// Returns true if the specified <see cref="VirtualServer"/> defines
		/// this setting.
		/// </summary>
		/// <param name="server"></param>
		/// <returns></returns>
		public override bool DefinesServer(VirtualServer server)
		{
			// Every virtual server is reported as defining these settings.
			return true;
		}


		public GlobalSetting GlobalLists
		{
			// Same field as GlobalSettings, without XmlIgnore, so XML serialization reaches the
			// global setting through this property.
			get
			{
				return _oGlobalSettings;
			}
			set
			{
				_oGlobalSettings = value;
			}
		}

		public ServerSettings Settings
		{
			get
			{
				return _oSettings;
			}
			set
			{
				_oSettings = value;
			}
		}
	}
}
