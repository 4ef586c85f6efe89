using System.Collections.Generic;
using System.Xml.Serialization;

using LANNEVEL.BrariZo.Common;

namespace LANNEVEL.BrariZo.Web
{
	/// <summary>
	/// The web site of one virtual server: its end points, the folder of its template and whether
	/// it requires Windows authentication.
	/// </summary>
	public class WebServerSettings : ServerEndPoint
	{
		private string _strTemplatePath;
		private bool _bRequireWindowsAuth;

		public string TemplatePath
		{
			get { return _strTemplatePath; }
			set { _strTemplatePath = value; }
		}

		public bool RequireWindowsAuth
		{
			get { return _bRequireWindowsAuth; }
			set { _bRequireWindowsAuth = value; }
		}
	}

	/// <summary>
	/// Settings are held per virtual server as a WebServerSettings keyed by server ID; this type
	/// keeps no global settings.
	/// </summary>
	public class WebSettings : ModuleSettings
	{
		private WebModule _oModule;
		private IDictionary<int, WebServerSettings> _oSettingsByServer;

		public WebSettings()
		{
			_oSettingsByServer = new Dictionary<int, WebServerSettings>();
		}

		public override string[] ServerAdminSiteMapRoots
		{
			get { return new string[] { Properties.Resources.ServerAdminBindingsRoot }; }
		}

		[XmlIgnore]
		internal WebModule Module
		{
			get { return _oModule; }
			set { _oModule = value; }
		}

		[XmlIgnore]
		public override ModuleSetting GlobalSettings
		{
			get { return null; }
			set { return; }
		}

		/// <summary>
		/// The first read for a server creates, stores and loads its entry.
		/// </summary>
		[XmlIgnore]
		public override ModuleSetting this[VirtualServer server]
		{
			get
			{
				lock (_oSettingsByServer)
				{
					WebServerSettings oSettings;

					if (!_oSettingsByServer.TryGetValue(server.ID, out oSettings))
					{
						oSettings = new WebServerSettings();
						oSettings.Server = server.ID;

						_oSettingsByServer.Add(server.ID, oSettings);
						oSettings.Load();
					}

					oSettings.Module = Module;

					return oSettings;
				}
			}

			set
			{
				lock (_oSettingsByServer)
				{
					_oSettingsByServer[server.ID] = (WebServerSettings)value;
				}
			}
		}

		public override bool DefinesServer(VirtualServer server)
		{
			lock (_oSettingsByServer)
			{
				return _oSettingsByServer.ContainsKey(server.ID);
			}
		}
	}
}
