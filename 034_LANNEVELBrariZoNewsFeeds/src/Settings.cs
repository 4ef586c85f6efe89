using Microsoft.Win32;
using System.Xml.Serialization;

using LANNEVEL.Common;
using LANNEVEL.Common.Collections;
using LANNEVEL.BrariZo.Common;

namespace LANNEVEL.BrariZo.NewsFeeds
{
	/// <summary>
	/// Provides the configuration surface between the admin site and
	/// the underlying NewsFeedsModule, as well as provides the database
	/// persistence of configured objects.
	/// </summary>
	public class NewsFeedsSettings : ModuleSettings
	{
		private Settings _oGlobalSettings;

		/// <summary>
		/// Creates a new instance of the NewsFeedsSettings class.
		/// </summary>
		public NewsFeedsSettings() : base()
		{
			_oGlobalSettings = new Settings();
		}

		/// <summary>
		/// Returns an array of strings containing the sitemap to be
		/// used when the user is on BrariZoHostAdmin.
		/// </summary>
		public override string[] HostAdminSiteMapRoots
		{
			get
			{
				return new string[] { Properties.Resources.HostAdminRoot };
			}
		}

		/// <summary>
		/// Gets or sets the virtual-server-independent settings for the NewsFeedsModule.
		/// </summary>
		[XmlIgnore]
		public override ModuleSetting GlobalSettings
		{
			get { return _oGlobalSettings; }
			// The cast throws if the given value is not this module's Settings type.
			set { _oGlobalSettings = (Settings) value; }
		}

		/// <summary>
		/// Gets or sets the settings for the NewsFeedsModule corresponding to a specific virtual server.
		/// </summary>
		[XmlIgnore]
		public override ModuleSetting this[VirtualServer server]
		{
			// This module keeps no settings per virtual server; all its configuration is global.
			get { return null; }
			set { }
		}

		/// <summary>
		/// Determines if the specified virtual server is listed in the settings.
		/// </summary>
		/// <param name="server">The virtual server to test for.</param>
		public override bool DefinesServer(VirtualServer server)
		{
			return false;
		}

		/// <summary>
		/// Specifies the name of the virtual server to be marked as the
		/// Xref master (non-remote newsgroup master).
		/// </summary>
		public string XrefMaster
		{
			get { return _oGlobalSettings.XrefMaster; }
			set { _oGlobalSettings.XrefMaster = value; }
		}

		/// <summary>
		/// Returns a compiled Wildmat pattern object for the XrefMaster property.
		/// </summary>
		[XmlIgnore]
		public Wildmat XrefMasterWildmat { get { return _oGlobalSettings.XrefMasterWildmat; } }

		//
		// Feeds
		//

		internal void StartFeeds()
		{
			_oGlobalSettings.StartFeeds();
		}

		internal void StopFeeds()
		{
			_oGlobalSettings.StopFeeds();
		}

		/// <summary>
		/// Gets the configured NewsFeed object with the specified name.
		/// </summary>
		/// <param name="name">The name of the feed to retrieve.</param>
		internal NewsFeed GetFeed(string name)
		{
			return _oGlobalSettings.GetFeed(name);
		}

		/// <summary>
		/// Returns the configured news feed objects.
		/// </summary>
		public NewsFeeds Feeds { get { return _oGlobalSettings.Feeds; } }

		/// <summary>
		/// Provides a strongly typed collection of NewsFeed objects.
		/// </summary>
		public class NewsFeeds : RemoteCollection<NewsFeed>
		{
			/// <summary>
			/// Creates a new, empty collection.
			/// </summary>
			public NewsFeeds() : base()
			{
			}

			/// <summary>
			/// Gets or sets the NewsFeed object at the specified index.
			/// </summary>
			/// <param name="index">The index of the element in the collection to be set.</param>
			public new NewsFeed this[int index]
			{
				get { return (NewsFeed) base[index]; }
				set { base[index] = value; }
			}

			/// <summary>
			/// Creates a new, unconfigured instance of the NewsFeed class.
			/// </summary>
			public NewsFeed CreateNew()
			{
				return new NewsFeed();
			}
		}

		//
		// Filters
		//

		/// <summary>
		/// Returns the set of configured control message filters.
		/// </summary>
		public ControlMessageFilters ControlFilters
		{
			get
			{
				return _oGlobalSettings.ControlMessageFilters;
			}
			set
			{
				_oGlobalSettings.ControlMessageFilters = value;
			}
		}

		/// <summary>
		/// Provides a strongly typed collection of ControlMessageFilter objects.
		/// </summary>
		public class ControlMessageFilters : RemoteCollection
		{
			/// <summary>
			/// Creates a new, empty collection.
			/// </summary>
			public ControlMessageFilters() : base()
			{
			}

			/// <summary>
			/// Gets or sets the control message filter object at the specified index.
			/// </summary>
			/// <param name="index">The index of the element in the collection to be set.</param>
			public new ControlMessageFilter this[int index]
			{
				get { return (ControlMessageFilter) base[index]; }
				set { base[index] = value; }
			}

			/// <summary>
			/// Creates a new, unconfigured instance of the ControlMessageFilter class.
			/// </summary>
			public ControlMessageFilter CreateNew()
			{
				return new ControlMessageFilter();
			}
		}

		//
		// Configuration
		//
		// remoted object returned to or set in admin site to cause changes in server - services or Feeds are stopped & started as appropriate

		/// <summary>
		/// Holds the configurable properties of the NewsFeedsModule.
		/// </summary>
		public class Settings : ModuleSetting
		{
			private string _strXrefMaster;
			private Wildmat _oXrefMasterWildmat;
			private NewsFeeds _oFeeds;
			private ControlMessageFilters _oControlMessageFilters;

			/// <summary>
			/// Creates a new instance with empty feed and filter collections.
			/// </summary>
			public Settings() : base()
			{
				_oFeeds = new NewsFeeds();
				_oControlMessageFilters = new ControlMessageFilters();
			}

			/// <summary>
			/// Loads all persisted feeds from the database, and starts them
			/// if feeds are running.
			/// </summary>
			public override void Load()
			{
				foreach ( NewsFeed feed in _oFeeds )
				{
					feed.Load();
				}
				// Loaded feeds start only while feeds are running, so loading does not start
				// traffic on its own.
				if ( NewsFeedsModule.FeedsRunning )
				{
					StartFeeds();
				}
			}

			/// <summary>
			/// Stops all feeds and persists them to the database.
			/// </summary>
			public override void Save()
			{
				// Feeds stop before they are saved so that push feeds write out their backlog
				// first.
				StopFeeds();
				foreach ( NewsFeed feed in Feeds )
				{
					feed.Save();
				}
			}

			/// <summary>
			/// Specifies the name of the virtual server to be marked as the
			/// Xref master (non-remote newsgroup master).
			/// </summary>
			public string XrefMaster
			{
				get { return _strXrefMaster; }
				set
				{
					_strXrefMaster = value;
					// An empty or null pattern leaves no matcher; callers must handle a null
					// XrefMasterWildmat.
					if ( value != string.Empty && value != null )
					{
						_oXrefMasterWildmat = Wildmat.Compile(value);
					}
					else
					{
						_oXrefMasterWildmat = null;
					}
				}
			}

			/// <summary>
			/// Returns a compiled Wildmat pattern object for the XrefMaster property.
			/// </summary>
			public Wildmat XrefMasterWildmat
			{
				get
				{
					if ( _oXrefMasterWildmat == null )
					{
						if ( _strXrefMaster != string.Empty && _strXrefMaster != null )
						{
							_oXrefMasterWildmat = Wildmat.Compile(_strXrefMaster);
						}
						else
						{
							_oXrefMasterWildmat = null;
						}
					}
					return _oXrefMasterWildmat;
				}
			}

			//
			// Feeds
			//

			/// <summary>
			/// Calls <see cref="NewsFeed.Start"/> on all configured feeds.
			/// </summary>
			internal void StartFeeds()
			{
				if ( _oFeeds == null )
				{
					return;
				}
				foreach ( NewsFeed feed in _oFeeds )
				{
					feed.Start();
				}
			}

			/// <summary>
			/// Stops all configured feeds without saving their settings.
			/// </summary>
			internal void StopFeeds()
			{
				if ( _oFeeds == null )
				{
					return;
				}
				foreach ( NewsFeed feed in _oFeeds )
				{
					feed.Stop();
				}
			}

			/// <summary>
			/// Gets the configured NewsFeed object with the specified name.
			/// </summary>
			/// <param name="name">The name of the feed to retrieve.</param>
			internal NewsFeed GetFeed(string name)
			{
				if ( _oFeeds == null )
				{
					return null;
				}
				foreach ( NewsFeed feed in _oFeeds )
				{
					// Names are compared exactly and case-sensitively; the first match wins when
					// names repeat.
					if ( feed.Name == name )
					{
						return feed;
					}
				}
				return null;
			}

			/// <summary>
			/// Returns the configured news feed objects.
			/// </summary>
			public NewsFeeds Feeds { get { return _oFeeds; } }

			/// <summary>
			/// Returns the set of configured control message filters.
			/// </summary>
			public ControlMessageFilters ControlMessageFilters
			{
				get
				{
					return _oControlMessageFilters;
				}
				set
				{
					_oControlMessageFilters = value;
				}
			}
		}
	}
}
