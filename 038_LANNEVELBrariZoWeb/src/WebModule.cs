/*
 * Runs one embedded ASP.NET web server for each virtual server that has endpoints and a template
 * path configured. ServerStarted builds the server with its bindings, certificate, application
 * root and an /Upload folder, then starts it. It records the server in two maps kept in step, both
 * guarded by locking _oRunningServers. ServerStopped stops the server and drops it from both maps.
 * The static constructor reads the assembly's file version once, for the Server header.
 */
using System;
using System.Collections.Generic;
using LANNEVEL.BrariZo.Common;
using LANNEVEL.Common.AspNetHandler;
using LANNEVEL.Common.TcpServer;
using System.IO;

namespace LANNEVEL.BrariZo.Web
{
	/// <summary>
	/// Provides web access to an BrariZo server
	/// </summary>
	[BrariZoModule("Web access", "Provides access to your newsgroups through a web browser",
		5, 0, 0, 0)]
	public class WebModule : IModuleServer
	{
		/// <summary>
		/// Reads the file version from the assembly file on disk.
		/// </summary>
		static WebModule()
		{
			System.Diagnostics.FileVersionInfo version = System.Diagnostics.FileVersionInfo.GetVersionInfo(typeof(WebModule).Assembly.Location);
			_strVersion = version.FileVersion;
		}

		private static string _strVersion;
		private WebSettings _oWebSettings;

		private IDictionary<VirtualServer, IpAspNetServer> _oRunningServers;
		/// <summary>
		/// Reverse of _oRunningServers, updated together with it under the same lock.
		/// </summary>
		private IDictionary<IpAspNetServer, VirtualServer> _oServerIDs;

		private SimpleIpAspNetModule _oInfragisticsHandler;

		/// <summary>
		/// Creates a new WebModule
		/// </summary>
		public WebModule()
		{
			_oRunningServers = new Dictionary<VirtualServer, IpAspNetServer>();
			_oServerIDs = new Dictionary<IpAspNetServer, VirtualServer>();
		}

		/// <summary>
		/// Gets the settings for this module
		/// </summary>
		public WebSettings WebSettings
		{
			// Goes through Settings, so the settings object is created on first access.
			get { return (WebSettings)Settings; }
		}

		/// <summary>
		/// Gets the settings for this module
		/// </summary>
		public ModuleSettings Settings
		{
			get
			{
				if (_oWebSettings == null)
				{
					_oWebSettings = new WebSettings();
					_oWebSettings.Module = this;
				}

				return _oWebSettings;
			}
			set
			{
				// A value that is not WebSettings throws here. The module is set as the owner of
				// the new settings.
				_oWebSettings = (WebSettings)value;
				_oWebSettings.Module = this;
			}
		}

		/// <summary>
		/// Starts the web server for a virtual server
		/// </summary>
		public void ServerStarted(VirtualServer server)
		{
			lock (_oRunningServers)
			{
				// A server that is already running is left alone, so repeated start calls are
				// harmless.
				if (_oRunningServers.ContainsKey(server))
					return;

				WebServerSettings settings = (WebServerSettings)WebSettings[server];
				// Without an endpoint or a template path nothing is created or recorded, so a
				// later call tries again.
				if (settings.EndPoints != null && settings.EndPoints.Count > 0 && !String.IsNullOrEmpty(settings.TemplatePath))
				{
					//Create server instance
					IpAspNetServer oServer = new IpAspNetServer();
					oServer.ServerHeader = "BrariZo " + _strVersion;
					oServer.UnhandledException = new System.UnhandledExceptionEventHandler(CoreService.Current.LogUnhandledException);
					oServer.RequireWindowsAuth = settings.RequireWindowsAuth;
					oServer.MaxBuffer = CommonSettings.Current.MaxArticleSize;

					//Setup end points
					foreach (EndPoint pt in settings.EndPoints)
					{
						oServer.BindTo(pt);
					}

					//Setup ssl certificate
					CertificateSetting certSetting = CommonSettings.Current.GetCertificateSettings(server);
					oServer.Certificate = certSetting.Certificate;

					//Setup attachment path
					string attachPath = CoreService.Current.VirtualServerCache.ResolveVirtualPath(server, "(root)\\Upload");
					// Creates the upload folder if it does not exist yet. The folder is served
					// below as /Upload, the path AttachmentFolderManager works under as
					// "~/Upload".
					System.IO.Directory.CreateDirectory(attachPath);

					//Setup aspnet handler
					VirtualServerAspNetModule oRoot = new VirtualServerAspNetModule();
					oRoot.VirtualDir = "/";
					oRoot.Path = CoreService.Current.VirtualServerCache.ResolveVirtualPath(server, settings.TemplatePath);
					oRoot.VirtualServer = server;
					// Hands the host's CoreService, CommonSettings and WebConnectionCache
					// instances to the hosted application through their Current properties, so
					// both sides share one cache and service.
					oRoot.SetStatic(typeof(CoreService).GetProperty("Current"), CoreService.Current);
					oRoot.SetStatic(typeof(CommonSettings).GetProperty("Current"), CommonSettings.Current);
					oRoot.SetStatic(typeof(WebConnectionCache).GetProperty("Current"), WebConnectionCache.Current);
					oRoot.AddVirtualDirectory("/Upload", attachPath);

					//Add handlers
					oServer.AddModule(oRoot);

					// One handler for /ig_common/ is created once and shared by every virtual
					// server's web server.
					if (_oInfragisticsHandler == null)
					{
						_oInfragisticsHandler = new SimpleIpAspNetModule();
						_oInfragisticsHandler.VirtualDir = "/ig_common/";
						_oInfragisticsHandler.Path = Path.Combine(Modules.InstallPath, "ig_common") + Path.DirectorySeparatorChar;
					}
					oServer.AddModule(_oInfragisticsHandler);

					// If listening fails, a SocketException (for example, a port already in use)
					// is logged. The server is still recorded below, so later start calls return
					// early and ServerStopped still calls Stop on it.
					try
					{
						oServer.Start();
					}
					catch (System.Net.Sockets.SocketException err)
					{
						CoreService.Current.LogError(String.Format("Unable to listen for HTTP connections to virtual server {0} - {1}", server.Name, err.Message),
							System.Diagnostics.EventLogEntryType.Error, FailureTypes.BindError, FailureCategories.ServerAdmin);
					}

					_oRunningServers.Add(server, oServer);
					_oServerIDs.Add(oServer, server);
				}
			}
		}

		/// <summary>
		/// Does nothing
		/// </summary>
		public void AfterExecuteCommand(ConnectionData connection)
		{
		}

		/// <summary>
		/// Does nothing
		/// </summary>
		public void UserConnected(ConnectionData connection, ResponseData response)
		{
		}

		/// <summary>
		/// Does nothing
		/// </summary>
		public void BeforeExecuteCommand(ConnectionData connection)
		{
		}

		/// <summary>
		/// Does nothing
		/// </summary>
		public void UserDisconnected(ConnectionData connection)
		{
		}

		/// <summary>
		/// Stops the web server for a virtual server
		/// </summary>
		public void ServerStopped(VirtualServer server)
		{
			IpAspNetServer oServer;
			lock (_oRunningServers)
			{
				// An unknown or never-started server is ignored.
				if (_oRunningServers.TryGetValue(server, out oServer))
				{
					oServer.Stop();
					_oRunningServers.Remove(server);
					_oServerIDs.Remove(oServer);
				}
			}
		}
	}
}
