/*
 * Holds the settings of this storage module: one global LocationSettings that holds the location
 * list, whose root folder defaults to "Data" under the install path, and the cache size limit.
 * Loading it creates the root folder and applies the cache size. The outer Load then restarts the
 * virtual server and newsgroup caches while the service runs. Per-server settings are not
 * supported.
 */
using System.IO;

namespace LANNEVEL.BrariZo.Storage
{
	using Common;
	using Cache;
	using LANNEVEL.BrariZo.Storage.Properties;

	public class TradIndexSettings : ModuleSettings
	{
		public class LocationSettings : ModuleSetting
		{
			private TradIndexLocations _oLocations;
			private int _iMaxCacheSize;

			/// <summary>
			/// The default root is created at once by the TradIndexLocations setter. The default
			/// cache size is 1000.
			/// </summary>
			public LocationSettings()
			{
				_oLocations = new TradIndexLocations();
				_iMaxCacheSize = 1000;
				_oLocations.RootDirectory = Path.Combine(Modules.InstallPath, "Data");
			}

			public TradIndexLocations Locations
			{
				get { return _oLocations; }
			}

			public string RootDirectory
			{
				get { return _oLocations.RootDirectory; }
				set { _oLocations.RootDirectory = value; }
			}

			public int MaxCacheSize
			{
				get { return _iMaxCacheSize; }
				set { _iMaxCacheSize = value; }
			}

			public override void Load()
			{
				base.Load();

				if(!Directory.Exists(_oLocations.RootDirectory))
				{
					Directory.CreateDirectory(_oLocations.RootDirectory);
				}

				// The limit is pushed into the shared cache on every load.
				SharedCache.Current.MaxCacheSize = (uint)MaxCacheSize;
			}
		}

		private LocationSettings _oGlobalSettings = new LocationSettings();

		public TradIndexSettings() : base() { }

		public override string[] HostAdminSiteMapRoots
		{
			get
			{
				return new string[] {Resources.TradIndexSiteMap};
			}
		}

		public TradIndexLocations Locations
		{
			get { return _oGlobalSettings.Locations; }
		}

		public string RootDirectory
		{
			get { return Locations.RootDirectory; }
			set { Locations.RootDirectory = value; }
		}

		public int MaxCacheSize
		{
			get { return _oGlobalSettings.MaxCacheSize; }
			set { _oGlobalSettings.MaxCacheSize = value; }
		}

		public override void Load()
		{
			base.Load();

			// Skips the reload during shutdown and before any storage exists.
			if (!CoreService.Current.ShuttingDown && CoreService.Current.Storage != null)
			{
				ReloadCaches();
			}
		}

		/// <summary>
		/// Virtual servers restart before newsgroups.
		/// </summary>
		private void ReloadCaches()
		{
			VirtualServerCache.Shutdown();
			VirtualServerCache.Startup();
			NewsgroupCache.Shutdown();
			NewsgroupCache.Startup();
		}

		#region ModuleSettings Members

		public override ModuleSetting GlobalSettings
		{
			get
			{
				return _oGlobalSettings;
			}
			set
			{
				// The cast throws InvalidCastException for any other ModuleSetting type.
				_oGlobalSettings = (LocationSettings)value;
			}
		}

		/// <summary>
		/// There are no per-server settings: the getter returns null, the setter ignores its value,
		/// and DefinesServer reports false.
		/// </summary>
		public override ModuleSetting this[VirtualServer server]
		{
			get
			{
				// not designed for this
				return null;
			}
			set
			{
				// not designed for this
			}
		}

		public override bool DefinesServer(VirtualServer server)
		{
			// not designed for this
			return false;
		}

		#endregion
	}
}
