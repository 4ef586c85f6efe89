/*
 * Holds the blogging module's settings, which exist only at global level: the per-server indexer
 * returns null and ignores writes, and DefinesServer is always false. Every public value forwards
 * to one GlobalBloggingSettings instance. That instance also starts and stops the configured push
 * feeds when settings are loaded or saved.
 */
using LANNEVEL.BrariZo.Common;
using System.Xml.Serialization;

namespace LANNEVEL.BrariZo.Blogging
{
	public class BloggingSettings : ModuleSettings
	{
		#region Fields

		private GlobalBloggingSettings _oGlobalSettings;

		#endregion

		#region Constructors

		public BloggingSettings()
		{
			_oGlobalSettings = new GlobalBloggingSettings();
		}

		#endregion

		#region Properties


		public override string[] HostAdminSiteMapRoots
		{
			get
			{
				// A single site-map root for the host admin pages, taken from the module's
				// resources.
				return new string[]{Properties.Resources.HostBloggingSiteMap};
			}
		}

		/// <summary>
		/// Kept out of XML serialization; the forwarding properties below expose the same values.
		/// </summary>
		[XmlIgnore]
		public override ModuleSetting GlobalSettings
		{
			get
			{
				return _oGlobalSettings;
			}
			set
			{
				// Any ModuleSetting of another type throws InvalidCastException here.
				_oGlobalSettings = (GlobalBloggingSettings)value;
			}
		}

		[XmlIgnore]
		public override ModuleSetting this[VirtualServer server]
		{
			get
			{
				return null;
			}
			set
			{
			}
		}

		public override bool DefinesServer(VirtualServer server)
		{
			return false;
		}

		/// <summary>
		/// Setting Feeds replaces the collection without stopping feeds already started from the
		/// old one.
		/// </summary>
		public BlogFeedCollection Feeds
		{
			get
			{
				return _oGlobalSettings.Feeds;
			}
			set
			{
				_oGlobalSettings.Feeds = value;
			}
		}


        public int MaxArticles
        {
            get
            {
                return _oGlobalSettings.MaxArticles;
            }
            set
            {
                _oGlobalSettings.MaxArticles = value;
            }
        }


        public bool UseCorrectMimeType
        {
            get
            {
                return _oGlobalSettings.UseCorrectMimeType;
            }
            set
            {
                _oGlobalSettings.UseCorrectMimeType = value;
            }
        }


        public BlogTitleType TitleType
        {
            get
            {
                return _oGlobalSettings.TitleType;
            }
            set
            {
                _oGlobalSettings.TitleType = value;
            }
        }

		#endregion

		#region Internal Methods

		internal void StartFeeds()
		{
			_oGlobalSettings.StartFeeds();
		}

		internal void StopFeeds()
		{
			_oGlobalSettings.StopFeeds();
		}

		#endregion

		#region Inner Classes

		public class GlobalBloggingSettings : ModuleSetting
		{
			#region Fields

			private BlogFeedCollection _oFeeds;
            private int _iMaxArticles;
            private bool _bUseCorrectMimeType;
            private BlogTitleType _eTitleType;

			#endregion

			#region Constructors

			/// <summary>
			/// Defaults are 20 articles, the MIME type flag off, and titles taken from the friendly
			/// name.
			/// </summary>
			public GlobalBloggingSettings()
			{
				_oFeeds = new BlogFeedCollection();
                _iMaxArticles = 20;
                _bUseCorrectMimeType = false;
                _eTitleType = BlogTitleType.FriendlyName;
			}

			#endregion

			#region Properties

			public BlogFeedCollection Feeds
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

            public int MaxArticles
            {
                get
                {
                    return _iMaxArticles;
                }
                set
                {
                    _iMaxArticles = value;
                }
            }

            public bool UseCorrectMimeType
            {
                get
                {
                    return _bUseCorrectMimeType;
                }
                set
                {
                    _bUseCorrectMimeType = value;
                }
            }

            public BlogTitleType TitleType
            {
                get
                {
                    return _eTitleType;
                }
                set
                {
                    _eTitleType = value;
                }
            }

			#endregion

			#region Virtual Methods

			/// <summary>
			/// Feeds start on load only while the module reports its feeds as running, and only
			/// enabled feeds are started.
			/// </summary>
			public override void Load()
			{
				if(BloggingModule.FeedsRunning)
					StartFeeds();
			}

			/// <summary>
			/// Saving stops every feed, enabled or not, and restarts none.
			/// </summary>
			public override void Save()
			{
				StopFeeds();
			}

			#endregion

			#region Internal Methods

			internal void StartFeeds()
			{
				// Feeds can be set to null through the property, so both loops guard against it.
				if(_oFeeds == null)
					return;
				foreach(BlogFeed feed in _oFeeds)
				{
					if(feed.Enabled)
						feed.Start();
				}
			}

			internal void StopFeeds()
			{
				if(_oFeeds == null)
					return;
				foreach(BlogFeed feed in _oFeeds)
				{
					feed.Stop();
				}
			}

			#endregion
		}

		#endregion
	}
}
