/*
 * Holds the module's configuration. A nested Settings object carries the global values: path,
 * SMTP, article limits, search, proxy, character sets, time zones and the admin SSL certificate.
 * CommonSettings passes most of its own properties straight through to that object and adds
 * behaviour around some of them: building the web proxy in Load, starting or deleting the search
 * engine, and per-virtual-server certificate settings. Members marked XmlIgnore are computed or
 * live values left out of XML serialization. DefaultCharacterSet entries map newsgroup wildmats to
 * encodings. The static Current instance is created on first use.
 */
using System;
using System.Collections;
using System.Xml.Serialization;
using LANNEVEL.Common.Collections;
using LANNEVEL.Common.Globalization;
using LANNEVEL.Common.Net;
using ByteSizeComponents.Services;
using System.Net;
using LANNEVEL.Common.TcpServer;

namespace LANNEVEL.BrariZo.Common
{
	public class CommonSettings : ModuleSettings
	{
		#region Public CommonSettings.Settings Class
		public class Settings : ServerEndPoint
		{
            #region Private TimeZoneComparer Class
            /// <summary>
            /// Orders time zones by their UTC offset at the moment the comparer was built. Two
            /// Win32 zones with the same offset are then ordered by Index. Any other tie, such as
            /// the UTC entry against a zero-offset Win32 zone, compares equal, and Array.Sort does
            /// not keep a fixed order among equal items.
            /// </summary>
            private class TimeZoneComparer : System.Collections.IComparer
            {
                private DateTime _dtNow;
                public TimeZoneComparer()
                {
                    _dtNow = DateTime.Now;
                }
                #region IComparer Members

                public int Compare(object x, object y)
                {
                    TimeZone t1 = (TimeZone)x;
                    TimeZone t2 = (TimeZone)y;
                    int c = t1.GetUtcOffset(_dtNow).CompareTo(t2.GetUtcOffset(_dtNow));
                    if (c != 0)
                    {
                        return c;
                    }
                    Win32TimeZone w1 = x as Win32TimeZone;
                    Win32TimeZone w2 = y as Win32TimeZone;
                    if (w1 != null && w2 != null)
                    {
                        return w1.Index.CompareTo(w2.Index);
                    }
                    return 0;
                }

                #endregion
            }
            #endregion

			#region Fields
            private string _strCertificate;
			private string _strPath;
			private bool _bAddPostingHost;
			private string _strPGP;
			private string _strSMTPServer;
			private int _iSMTPPort;
			private string _strSMTPUsername;
			private string _strSMTPPassword;
			private string _strSMTPFromAddress;
			private int _iMaxArticleSize;
			private string _strWeakHeaderNewsgroups;
			private Wildmat _oWeakHeaderWildmat;
			private bool _bEnableSearch;
			private RemoteCollection _oCommonWords;
			private int _iAutoCompactSearchInterval;
			private int _iMaxSearchResults;
			private string _strProxyAddress;
			private int _iProxyPort;
			private string[] _strProxyExcludeList;
			private bool _bBypassProxyOnLocal;
			private string _strProxyUsername;
			private string _strProxyPassword;
			private string _strProxyDomain;
			private TimeZone[] _oTimeZones;
			private DefaultCharacterSets _oDefaultCharacterSets;
			#endregion

			#region Construstors
			public Settings() : this(false)
			{}

			public Settings(bool defaults)
			{
				// The host name with spaces turned into hyphens. It also forms the default sender,
				// so a host named "news box" gives the path "news-box" and the sender
				// usenet@news-box.
				_strPath = Dns.GetHostName().Replace(" ", "-");
				_bAddPostingHost = true;
				_strPGP = string.Empty;
				_strSMTPServer = "localhost";
				_iSMTPPort = 25;
				_strSMTPUsername = string.Empty;
				_strSMTPPassword = string.Empty;
				_strSMTPFromAddress = string.Format(@"usenet@{0}", _strPath);
				// 10 << 20 = 10 × 1,048,576 = 10,485,760 bytes.
				_iMaxArticleSize = 10 << 20; // 10MB
				_strWeakHeaderNewsgroups = string.Empty;
				// Compiled from the empty pattern so WeakHeaderWildmat is never null before
				// WeakHeaderNewsgroups is first set.
				_oWeakHeaderWildmat = Wildmat.Compile(string.Empty);
				_bEnableSearch = true;
				_oCommonWords = new RemoteCollection();
				_iAutoCompactSearchInterval = 24;
				_iMaxSearchResults = 100;
				_oDefaultCharacterSets = new DefaultCharacterSets();
			
				string[] commonWords = new string[] {"any", "an", "at", "some", "their", "them",
					"There", "all", "m", "will", "like", "does", "only", "new", "me", "know", "Now",
					"do", "Or", "be", "use", "what", "just", "with", "http", "www", "so", "as", "don",
					"from", "this", "can", "t", "if", "your", "s", "are", "but", "not", "on", "wrote",
					"they", "have", "Re", "my", "you", "That", "for", "of", "Is", "in", "it", "and",
					"a", "com", "I", "to", "The", "no"};

				if (defaults)
				{
					foreach (string word in commonWords)
					{
						_oCommonWords.Add(word);
					}
					EndPoints.Add("0.0.0.0", 1234, false);
				}

				Win32TimeZone[] tzs = LANNEVEL.Common.Globalization.TimeZones.GetTimeZones();
				// One extra slot at index 0 holds the UTC zone. The whole array is then sorted, so
				// UTC lands among the zones with the same offset.
				_oTimeZones = new TimeZone[tzs.Length + 1];
				_oTimeZones[0] = new UtcTimeZone();
				tzs.CopyTo(_oTimeZones, 1);
				Array.Sort(_oTimeZones, new TimeZoneComparer());
			}
			#endregion

			#region General Properties
			public string Path
			{
				get
				{
					return _strPath;
				}
				set
				{
					// The same space-to-hyphen rule as the constructor is applied to every
					// assigned path.
					_strPath = value.Replace(" ", "-");
				}
			}

			public bool AddPostingHost
			{
				get
				{
					return _bAddPostingHost;
				}
				set
				{
					_bAddPostingHost = value;
				}
			}

			public string PGP
			{
				get
				{
					return _strPGP;
				}
				set
				{
					_strPGP = value;
				}
			}
			#endregion

			#region Service Properties
			/// <summary>
			/// Not stored in a field. Each read and write goes to the start type of the named
			/// Windows service. The setter writes only when the value changes: true means
			/// Automatic, false means Manual.
			/// </summary>
			public bool AutoStartService
			{
				get
				{
					return new ByteSizeComponents.Services.Service("BrariZo5Svc").StartType == StartType.Automatic;
				}
				set
				{
					if (value != AutoStartService)
					{
						ByteSizeComponents.Services.Service service = new ByteSizeComponents.Services.Service("BrariZo5Svc");
						if (value)
						{
							service.StartType = StartType.Automatic;
						}
						else
						{
							service.StartType = StartType.Manual;
						}
						service.Save();
					}
				}
			}
			#endregion
			
			/// <summary>
			/// Read live from the service's dependency list each time. The setter compares position
			/// by position, so the same names in a new order count as a change. On a change it
			/// clears the dependencies and adds each name again.
			/// </summary>
			public string[] ServiceDependencies
			{
				get
				{
					ByteSizeComponents.Services.Service service = new ByteSizeComponents.Services.Service("BrariZo5Svc");
					System.Collections.ArrayList services = new System.Collections.ArrayList();
					foreach (ByteSizeComponents.Services.Service dependency in service.Dependencies)
					{
						services.Add(dependency.Name);
					}
					return (string[])services.ToArray(typeof(string));
				}
				set
				{
					string[] current = ServiceDependencies;
					bool save = value.Length != current.Length;
					if (!save)
					{
						for (int i=0;i<value.Length;i++)
						{
							if (value[i] != current[i])
							{
								save = true;
								break;
							}
						}
					}
					if (save)
					{
						ByteSizeComponents.Services.Service service = new ByteSizeComponents.Services.Service("BrariZo5Svc");
						service.Dependencies.Clear();
						foreach (string name in value)
						{
							try
							{
								// A name that throws Win32Exception is skipped without notice, so
								// the saved list can be shorter than the value given.
								service.Dependencies.Add(new ByteSizeComponents.Services.Service(name));
							} 
							catch (System.ComponentModel.Win32Exception)
							{ }
						}
						service.Save();
					}
				}
			}

			#region SMTP Properties
			public string SMTPServer
			{
				get
				{
					return _strSMTPServer;
				}
				set
				{
					_strSMTPServer = value;
				}
			}

			public int SMTPPort
			{
				get
				{
					return _iSMTPPort;
				}
				set
				{
					_iSMTPPort = value;
				}
			}

			public string SMTPUsername
			{
				get
				{
					return _strSMTPUsername;
				}
				set
				{
					_strSMTPUsername = value;
				}
			}

			public string SMTPPassword
			{
				get
				{
					return _strSMTPPassword;
				}
				set
				{
					_strSMTPPassword = value;
				}
			}

			public string SMTPFromAddress
			{
				get
				{
					return _strSMTPFromAddress;
				}
				set
				{
					_strSMTPFromAddress = value;
				}
			}
			#endregion

			#region Article Properties
			public int MaxArticleSize
			{
				get
				{
					return _iMaxArticleSize;
				}
				set
				{
					_iMaxArticleSize = value;
				}
			}

			public string WeakHeaderNewsgroups
			{
				get
				{
					return _strWeakHeaderNewsgroups;
				}
				// Setting the pattern also recompiles the wildmat, keeping the two in step. Only
				// the pattern string is serialized; the compiled form is XmlIgnore.
				set
				{
					_strWeakHeaderNewsgroups = value;
					_oWeakHeaderWildmat = Wildmat.Compile(value);
				}
			}

			[XmlIgnore]
			public Wildmat WeakHeaderWildmat
			{
				get
				{
					return _oWeakHeaderWildmat;
				}
			}
			#endregion

			#region Search Properties
			public bool EnableSearch
			{
				get
				{
					return _bEnableSearch;
				}
				set
				{
					_bEnableSearch = value;
				}
			}

			public RemoteCollection CommonWords
			{
				get
				{
					return _oCommonWords;
				}
				set
				{
					_oCommonWords = value;
				}
			}

			public int AutoCompactSearchInterval
			{
				get
				{
					return _iAutoCompactSearchInterval;
				}
				set
				{
					_iAutoCompactSearchInterval = value;
				}
			}

			public int MaxSearchResults
			{
				get
				{
					return _iMaxSearchResults;
				}
				set
				{
					_iMaxSearchResults = value;
				}
			}			
			#endregion

			#region Proxy Properties
			public string ProxyAddress
			{
				get
				{
					return _strProxyAddress;
				}
				set
				{
					_strProxyAddress = value;
				}
			}

			public int ProxyPort
			{
				get
				{
					return _iProxyPort;
				}
				set
				{
					_iProxyPort = value;
				}
			}

			public string[] ProxyExcludeList
			{
				get
				{
					return _strProxyExcludeList;
				}
				set
				{
					_strProxyExcludeList = value;
				}
			}

			public bool BypassProxyOnLocal
			{
				get
				{
					return _bBypassProxyOnLocal;
				}
				set
				{
					_bBypassProxyOnLocal = value;
				}
			}

			public string ProxyUsername
			{
				get
				{
					return _strProxyUsername;
				}
				set
				{
					_strProxyUsername = value;
				}
			}

			public string ProxyPassword
			{
				get
				{
					return _strProxyPassword;
				}
				set
				{
					_strProxyPassword = value;
				}
			}

			public string ProxyDomain
			{
				get
				{
					return _strProxyDomain;
				}
				set
				{
					_strProxyDomain = value;
				}
			}
			#endregion

			#region Common Character Sets and Encodings
			public DefaultCharacterSets DefaultCharacterSets
			{
				get
				{
					return _oDefaultCharacterSets;
				}
				set
				{
					_oDefaultCharacterSets = value;
				}
			}

            [XmlIgnore]
            public System.TimeZone[] TimeZones
			{
				get
				{
					return _oTimeZones;
				}
			}

			#region Cultures
			[XmlIgnore]
			public System.Globalization.CultureInfo[] Cultures
			{
				get
				{
					return System.Globalization.CultureInfo.GetCultures(System.Globalization.CultureTypes.SpecificCultures);
				}
			}
			#endregion

			#endregion

			#region SSL
			public string Certificate
			{
				get
				{
					return _strCertificate;
				}
				set
				{
					_strCertificate = value;
				}
			}
			#endregion
		}
		#endregion

		#region Public CommonSettings.DefaultCharacterSet Class
		/// <summary>
		/// Pairs a newsgroup wildmat with a character set name. Both are kept as strings for
		/// serialization, and each is compiled or resolved lazily.
		/// </summary>
		public class DefaultCharacterSet : MarshalByRefObject, IObjectWithIdentity
		{
			#region Fields
			private Guid _oID;

			private string _strWildmat;
			private string _strEncoding;

			private Wildmat _oWildmat;
			private System.Text.Encoding _oEncoding;
			#endregion

			#region Constructors
			/// <summary>
			/// A new entry gets a fresh Guid and matches every newsgroup with "*" using UTF-8.
			/// </summary>
			public DefaultCharacterSet()
			{
				_oID = Guid.NewGuid();
				Wildmat = "*";
				EncodingName = System.Text.Encoding.UTF8.HeaderName;
			}
			#endregion

			#region Public Properties
			public Guid ID
			{
				get
				{
					return _oID;
				}
				set
				{
					_oID = value;
				}
			}

			public string Wildmat
			{
				get
				{
					return _strWildmat;
				}
				set
				{
					// The compiled wildmat is dropped only when the text really changes, so
					// assigning the same pattern keeps the cached one.
					if (_strWildmat != value)
					{
						_strWildmat = value;
						_oWildmat = null;
					}
				}
			}

			public string EncodingName
			{
				get
				{
					return _strEncoding;
				}
				set
				{
					if (_strEncoding != value)
					{
						_strEncoding = value;
						_oEncoding = null;
					}
				}
			}

			[XmlIgnore]
			public Wildmat CompiledWildmat
			{
				get
				{
					if (_oWildmat == null)
						_oWildmat = BrariZo.Common.Wildmat.Compile(Wildmat);
					return _oWildmat;
				}
			}

			[XmlIgnore]
			public System.Text.Encoding Encoding
			{
				get
				{
					// The name is resolved once. Any failure to resolve it falls back to UTF-8, so
					// this property never throws for a bad name.
					if (_oEncoding == null)
					{
						try
						{
							_oEncoding = System.Text.Encoding.GetEncoding(EncodingName);
						}
						catch
						{
							_oEncoding = System.Text.Encoding.UTF8;
						}
					}
					return _oEncoding;
				}
			}
			#endregion
		}
		#endregion

		#region Public CommonSettings.DefaultCharacterSets Class
		public class DefaultCharacterSets : RemoteCollection<DefaultCharacterSet>
		{
			#region Public Indexer
			public DefaultCharacterSet this[int index]
			{
				get
				{
					return base[index];
				}
				set
				{
					base[index] = value;
				}
			}
			#endregion

			#region Public Methods
			/// <summary>
			/// Returns a new entry with the defaults above. It is not added to the collection; the
			/// caller has to add it.
			/// </summary>
			public DefaultCharacterSet CreateNew()
			{
				return new DefaultCharacterSet();
			}
			#endregion
		}
		#endregion

		#region Fields
		private Settings _oGlobalSettings;
		private CertificateSettings _oCertificateSettings;
		private IWebProxy _oProxy;
		#endregion

		#region Private Module Specific Implementation
		/// <summary>
		/// Starts from the full defaults, including common words and the admin endpoint.
		/// </summary>
		public CommonSettings()
		{
			_oGlobalSettings = new Settings(true);
			_oCertificateSettings = new CertificateSettings();
		}

		public override string[] HostAdminSiteMapRoots
		{
			get
			{
				return new string[] {LANNEVEL.BrariZo.Common.Properties.Resources.HostAdminVirtualServerRoot,
										LANNEVEL.BrariZo.Common.Properties.Resources.HostAdminNewsgroupsRoot,
										LANNEVEL.BrariZo.Common.Properties.Resources.HostAdminGeneralRoot};
			}
		}

		public override string[] ServerAdminSiteMapRoots
		{
			get
			{
				return new string[] {LANNEVEL.BrariZo.Common.Properties.Resources.ServerAdminNewsgroupsRoot};
			}
		}

		[XmlIgnore]
		public override ModuleSetting GlobalSettings
		{
			get
			{
				return _oGlobalSettings;
			}
			set
			{
				_oGlobalSettings = (Settings) value;
			}
		}

		[XmlIgnore]
		public override ModuleSetting this[VirtualServer server]
		{
			// A null server gives null. Otherwise the certificate settings are searched by server
			// ID. When none exist, a new entry is created, added to the collection and loaded, so
			// this getter can grow the collection.
			get
			{
				if (server == null)
					return null;
				
				CertificateSetting serverSettings = null;
				foreach (CertificateSetting localSettings in _oCertificateSettings)
				{
					if (localSettings.Server == server.ID)
					{
						serverSettings = localSettings;
						break;
					}
				}
				if (serverSettings == null)
				{
					serverSettings = new CertificateSetting();
					serverSettings.Server = server.ID;
					_oCertificateSettings.Add(serverSettings);
					serverSettings.Load();
				}
				return serverSettings;
			}
			set
			{
				// Replaces any existing entry for the server and stamps the server ID on the new
				// value, leaving at most one entry per server from this path.
				foreach (CertificateSetting localSettings in _oCertificateSettings)
				{
					if (localSettings.Server == server.ID)
					{
						_oCertificateSettings.Remove(localSettings);
						break;
					}
				}
				((CertificateSetting)value).Server = server.ID;
				_oCertificateSettings.Add(value);
			}
		}

		/// <summary>
		/// Returns true for any server.
		/// </summary>
		public override bool DefinesServer(VirtualServer server)
		{
			return true;
		}

		/// <summary>
		/// Runs after base.Load has filled the settings. It starts search if enabled, drops
		/// certificate settings for servers no longer in the cache, builds the proxy, and flushes
		/// the article collections of every newsgroup and virtual server.
		/// </summary>
		public override void Load()
		{
			base.Load();
			if (EnableSearch && SearchEngine.Current == null)
			{
				SearchEngine.Initialize();
			}
			// Stale entries are gathered first and removed in a second loop, so the collection is
			// not changed while it is being enumerated.
			System.Collections.ArrayList remove = new System.Collections.ArrayList();
			foreach (CertificateSetting setting in _oCertificateSettings)
			{
				if (CoreService.Current.VirtualServerCache[setting.Server] == null)
				{
					remove.Add(setting);
				}
			}
			foreach (CertificateSetting setting in remove)
			{
				_oCertificateSettings.Remove(setting);
			}

			#region Setup Proxy
			// A null or empty address falls back to the system default proxy. Otherwise a WebProxy
			// built from host and port yields the address URI. Credentials are attached only when
			// a username is set.
			if (ProxyAddress == null || ProxyAddress == string.Empty)
			{
				_oProxy = WebProxy.GetDefaultProxy();
			}
			else
			{
				Uri address = new WebProxy(ProxyAddress, ProxyPort).Address;
				ICredentials credentials = null;
				if (ProxyUsername != null && ProxyUsername != string.Empty)
				{
					credentials = new NetworkCredential(ProxyUsername, ProxyPassword, ProxyDomain);
				}
				_oProxy = new WebProxy(address, BypassProxyOnLocal, ProxyExcludeList, credentials);
			}

            foreach (Newsgroup newsgroup in NewsgroupCache.Current)
            {
                newsgroup.Articles.Flush();
            }
			foreach (VirtualServer server in VirtualServerCache.Current)
			{
				server.Articles.Flush();
			}
			#endregion
		}
		#endregion

		#region Module Specific Implementation
		public string Path
		{
			get
			{
				return _oGlobalSettings.Path;
			}
			set
			{
				_oGlobalSettings.Path = value;
			}
		}

		public bool AddPostingHost
		{
			get
			{
				return _oGlobalSettings.AddPostingHost;
			}
			set
			{
				_oGlobalSettings.AddPostingHost = value;
			}
		}

		public string PGP
		{
			get
			{
				return _oGlobalSettings.PGP;
			}
			set
			{
				_oGlobalSettings.PGP = value;
			}
		}

		#region Service Properties
		[XmlIgnore]
		public bool AutoStartService
		{
			get
			{
				return _oGlobalSettings.AutoStartService;
			}
			set
			{
				_oGlobalSettings.AutoStartService = value;
			}
		}
		[XmlIgnore]
		public string[] ServiceDependencies
		{
			get
			{
				return _oGlobalSettings.ServiceDependencies;
			}
			set
			{
				_oGlobalSettings.ServiceDependencies = value;
			}
		}

		/// <summary>
		/// The constructed object is discarded. Any exception the constructor throws for the name
		/// reaches the caller.
		/// </summary>
		public void CheckServiceDependancyName(string name)
		{
			new ByteSizeComponents.Services.Service(name);
		}
		#endregion

		#region SMTP Properties
		public string SMTPServer
		{
			get
			{
				return _oGlobalSettings.SMTPServer;
			}
			set
			{
				_oGlobalSettings.SMTPServer = value;
			}
		}

		public int SMTPPort
		{
			get
			{
				return _oGlobalSettings.SMTPPort;
			}
			set
			{
				_oGlobalSettings.SMTPPort = value;
			}
		}

		public string SMTPUsername
		{
			get
			{
				return _oGlobalSettings.SMTPUsername;
			}
			set
			{
				_oGlobalSettings.SMTPUsername = value;
			}
		}

		public string SMTPPassword
		{
			get
			{
				return _oGlobalSettings.SMTPPassword;
			}
			set
			{
				_oGlobalSettings.SMTPPassword = value;
			}
		}

		public string SMTPFromAddress
		{
			get
			{
				return _oGlobalSettings.SMTPFromAddress;
			}
			set
			{
				_oGlobalSettings.SMTPFromAddress = value;
			}
		}
		#endregion

		#region Article Properties
		public int MaxArticleSize
		{
			get
			{
				return _oGlobalSettings.MaxArticleSize;
			}
			set
			{
				_oGlobalSettings.MaxArticleSize = value;
			}
		}

		public string WeakHeaderNewsgroups
		{
			get
			{
				return _oGlobalSettings.WeakHeaderNewsgroups;
			}
			set
			{
				_oGlobalSettings.WeakHeaderNewsgroups = value;
			}
		}

		[XmlIgnore]
		public Wildmat WeakHeaderWildmat
		{
			get
			{
				return _oGlobalSettings.WeakHeaderWildmat;
			}
		}
		#endregion

		#region Search Properties
		public bool EnableSearch
		{
			get
			{
				return _oGlobalSettings.EnableSearch;
			}
			// Each assignment acts, even when the value is unchanged: false deletes the search
			// engine and true initializes it.
			set
			{
				_oGlobalSettings.EnableSearch = value;
				if (!value)
				{
					SearchEngine.Delete();
				}
				else
				{
					SearchEngine.Initialize();
				}
			}
		}

		public string[] CommonWords
		{
			// Returns a copy, so changing the returned array does not change the stored list;
			// changes go through the setter.
			get
			{
				string[] words = new string[_oGlobalSettings.CommonWords.Count];
				for (int i=0;i<words.Length;i++)
				{
					words[i] = (string) _oGlobalSettings.CommonWords[i];
				}
				return words;
			}
			set
			{
				RemoteCollection words = new RemoteCollection();
				foreach (string word in value)
				{
					words.Add(word);
				}
				// The list is kept sorted case-insensitively.
				words.Sort(CaseInsensitiveComparer.DefaultInvariant);
				_oGlobalSettings.CommonWords = words;
			}
		}

		public bool IsCommonWord(string word)
		{
			// Scans the whole list, so the result does not depend on the order of the list.
			RemoteCollection words = _oGlobalSettings.CommonWords;
			for (int i=0;i<words.Count;i++)
			{
				if (CaseInsensitiveComparer.DefaultInvariant.Compare(word, words[i]) == 0)
				{
					return true;
				}
			}
			return false;
		}

		public int AutoCompactSearchInterval
		{
			get
			{
				return _oGlobalSettings.AutoCompactSearchInterval;
			}
			set
			{
				_oGlobalSettings.AutoCompactSearchInterval = value;
			}
		}

		public int MaxSearchResults
		{
			get
			{
				return _oGlobalSettings.MaxSearchResults;
			}
			set
			{
				_oGlobalSettings.MaxSearchResults = value;
			}
		}			
		#endregion

		#region Proxy Properties
		public string ProxyAddress
		{
			get
			{
				return _oGlobalSettings.ProxyAddress;
			}
			set
			{
				_oGlobalSettings.ProxyAddress = value;
			}
		}

		public int ProxyPort
		{
			get
			{
				return _oGlobalSettings.ProxyPort;
			}
			set
			{
				_oGlobalSettings.ProxyPort = value;
			}
		}

		public string[] ProxyExcludeList
		{
			get
			{
				return _oGlobalSettings.ProxyExcludeList;
			}
			set
			{
				_oGlobalSettings.ProxyExcludeList = value;
			}
		}

		public bool BypassProxyOnLocal
		{
			get
			{
				return _oGlobalSettings.BypassProxyOnLocal;
			}
			set
			{
				_oGlobalSettings.BypassProxyOnLocal = value;
			}
		}

		public string ProxyUsername
		{
			get
			{
				return _oGlobalSettings.ProxyUsername;
			}
			set
			{
				_oGlobalSettings.ProxyUsername = value;
			}
		}

		public string ProxyPassword
		{
			get
			{
				return _oGlobalSettings.ProxyPassword;
			}
			set
			{
				_oGlobalSettings.ProxyPassword = value;
			}
		}

		public string ProxyDomain
		{
			get
			{
				return _oGlobalSettings.ProxyDomain;
			}
			set
			{
				_oGlobalSettings.ProxyDomain = value;
			}
		}

		[XmlIgnore]
		public IWebProxy Proxy
		{
			get
			{
				return _oProxy;
			}
		}
		#endregion

		public void RebuildSearchIndexes(Progress progress)
		{
			SearchEngine.Current.Rebuild(progress);
		}

		#region Public Common SSL Methods
		public CertificateSettings CertificateSettings
		{
			get
			{
				return _oCertificateSettings;
			}
			set
			{
				_oCertificateSettings = value;
			}
		}
		
		public CertificateSetting GetCertificateSettings(VirtualServer server)
		{
			return (CertificateSetting) this[server];
		}
		#endregion

		#region Public Common Character Sets and Encodings
		public DefaultCharacterSets DefaultEncodings
		{
			get
			{
				return _oGlobalSettings.DefaultCharacterSets;
			}
		}

		/// <summary>
		/// Entries are checked in collection order and the first match wins. With entries "comp.*"
		/// → ISO-8859-1 and then "*" → UTF-8, "comp.lang" gets ISO-8859-1. When nothing matches,
		/// UTF-8 is returned.
		/// </summary>
		public System.Text.Encoding GetDefaultEncoding(string newsgroup)
		{
			foreach (DefaultCharacterSet set in DefaultEncodings)
			{
				if (set.CompiledWildmat.Match(newsgroup))
				{
					return set.Encoding;
				}
			}
			return System.Text.Encoding.UTF8;
		}

        [XmlIgnore]
        public TimeZone[] TimeZones
        {
            get
            {
                return _oGlobalSettings.TimeZones;
            }
        }

        #region Cultures
        [XmlIgnore]
        public System.Globalization.CultureInfo[] Cultures
        {
            get
            {
                return _oGlobalSettings.Cultures;
            }
        }
		#endregion
		#endregion

		public LANNEVEL.Common.TcpServer.EndPoints AdminEndPoints
		{
			get
			{
				return _oGlobalSettings.EndPoints;
			}
		}

		public string AdminSslCertificate
		{
			get
			{
				return _oGlobalSettings.Certificate;
			}
			set
			{
				_oGlobalSettings.Certificate = value;
			}
		}

		#endregion

		#region Global instance
		/// <summary>Holds the global settings instance.</summary>
		private static CommonSettings _oCurrent = null;

		/// <summary>Gets and sets the current settings for the module.</summary>
		public static CommonSettings Current
		{
			get
			{
				// Created on first read with full defaults. The setter replaces the instance, and
				// later reads return the new one.
				if (_oCurrent == null)
				{
					_oCurrent = new CommonSettings();
				}
				return _oCurrent;
			}
			set
			{
				_oCurrent = value;
			}
		}
		#endregion
	}
}
