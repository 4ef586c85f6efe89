using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.ServiceProcess;

using LANNEVEL.BrariZo.Common;
using LANNEVEL.BrariZo.CoreCommands;
using LANNEVEL.BrariZo.Web;
using LANNEVEL.Common.AspNetHandler;
using LANNEVEL.Common.TcpServer;

namespace BrariZo5Svc
{
	/// <summary>
	/// The BrariZo 5 service: starts the core with its storage and modules, and serves the host
	/// admin site at "/" and each virtual server's admin site at "/~name/" on the admin end points.
	/// On Linux it runs under Mono's mono-service.
	/// </summary>
	public class BrariZo5Svc : ServiceBase
	{
		private IpAspNetServer _oAdminServer;
		private HashSet<string> _oServerAdmins = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
		private string _strInstallPath = Path.GetDirectoryName(typeof(BrariZo5Svc).Assembly.Location);

		public BrariZo5Svc()
		{
			ServiceName = "BrariZo5Svc";
		}

		public static void Main()
		{
			ServiceBase.Run(new BrariZo5Svc());
		}

		protected override void OnStart(string[] args)
		{
			Modules.CreateBaseKey(_strInstallPath);

			CoreService.CreateCounterCategories();

			AppDomain.CurrentDomain.UnhandledException += new UnhandledExceptionEventHandler(CoreService.Current.LogUnhandledException);

			AddModules(typeof(IStorage));
			CoreService.Current.StorageModule = Modules.SelectedStorageType;
			if (CoreService.Current.Storage == null)
			{
				CoreService.Current.StorageModule = CoreService.Current.StorageModules[0].FullName;
			}

			CoreService.Current.AddModule(typeof(CoreCommands));
			AddModules(typeof(IModuleServer));
			CoreService.Current.AddModule(typeof(WebModule));

			StartAdminSites();
		}

		protected override void OnStop()
		{
			_oAdminServer.Stop();
			CoreService.Shutdown();
		}

		/// <summary>
		/// Adds the first exported type of the given kind with one module attribute of each
		/// registered module; a module that fails to load is logged.
		/// </summary>
		private static void AddModules(Type kind)
		{
			foreach (string strFilename in Modules.ModuleList)
			{
				try
				{
					foreach (Type oType in Assembly.LoadFrom(strFilename).GetExportedTypes())
					{
						if (kind.IsAssignableFrom(oType) && oType.GetCustomAttributes(typeof(BrariZoModuleAttribute), false).Length == 1)
						{
							CoreService.Current.AddModule(oType);
							break;
						}
					}
				}
				catch (Exception e)
				{
					CoreService.Current.LogError(String.Format("Could not load module {0} - {1}", strFilename, e.Message),
						EventLogEntryType.Error, FailureTypes.ModuleLoadError, FailureCategories.SystemError);
				}
			}
		}

		/// <summary>
		/// As WebModule.ServerStarted does for a virtual server's web site.
		/// </summary>
		private void StartAdminSites()
		{
			_oAdminServer = new IpAspNetServer();
			_oAdminServer.ServerHeader = "BrariZo " + FileVersionInfo.GetVersionInfo(typeof(CoreService).Assembly.Location).FileVersion;
			_oAdminServer.UnhandledException = new UnhandledExceptionEventHandler(CoreService.Current.LogUnhandledException);
			_oAdminServer.MaxBuffer = CommonSettings.Current.MaxArticleSize;
			_oAdminServer.Certificate = CommonSettings.Current.AdminSslCertificate;

			foreach (EndPoint oEndPoint in CommonSettings.Current.AdminEndPoints)
			{
				_oAdminServer.BindTo(oEndPoint);
			}

			// A storage change starts a new virtual server cache, whose servers are watched in turn.
			WatchServers(CoreService.Current.VirtualServerCache);
			VirtualServerCache.CacheStarted += delegate(object sender, EventArgs e) { WatchServers((VirtualServerCache)sender); };

			IpAspNetModule<LANNEVEL.BrariZo.Common.AspNetHandler> oHostAdmin = new IpAspNetModule<LANNEVEL.BrariZo.Common.AspNetHandler>();
			oHostAdmin.VirtualDir = "/";
			oHostAdmin.Path = Path.Combine(_strInstallPath, "WebAdmin");
			SetStatics(oHostAdmin);
			_oAdminServer.AddModule(oHostAdmin);

			_oAdminServer.Start();
		}

		private void WatchServers(VirtualServerCache cache)
		{
			foreach (VirtualServer oServer in cache)
			{
				AddServerAdmin(oServer);
			}
			cache.ServerAdded += delegate(object sender, VirtualServerEventArgs e) { AddServerAdmin(e.Server); };
		}

		/// <summary>
		/// Serves the admin site of a server at "/~name/", once per name.
		/// </summary>
		private void AddServerAdmin(VirtualServer server)
		{
			if (!_oServerAdmins.Add(server.Name))
			{
				return;
			}

			VirtualServerAspNetModule oServerAdmin = new VirtualServerAspNetModule();
			oServerAdmin.VirtualDir = "/~" + server.Name + "/";
			oServerAdmin.Path = Path.Combine(_strInstallPath, "ServerAdmin");
			oServerAdmin.VirtualServer = server;
			SetStatics(oServerAdmin);
			_oAdminServer.AddModule(oServerAdmin);
		}

		private static void SetStatics<T>(IpAspNetModule<T> module) where T : LANNEVEL.Common.AspNetHandler.AspNetHandler
		{
			module.SetStatic(typeof(CoreService).GetProperty("Current"), CoreService.Current);
			module.SetStatic(typeof(CommonSettings).GetProperty("Current"), CommonSettings.Current);
		}
	}
}
