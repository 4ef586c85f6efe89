/*
 * Hooks server events and appends activity records to the log files that LoggingSettings keeps for
 * each virtual server. The connect, request and disconnect hooks skip internal connections. They
 * then look up the server's LogFiles and write to its Current file, cast to LogFile. When the
 * settings return no LogFiles for a server, nothing is written.
 */
using System;
using System.Diagnostics;


using LANNEVEL.BrariZo.Common;

namespace LANNEVEL.BrariZo.Logging
{
	[BrariZoModuleAttribute("Activity logging", "Records the use of your server", 5, 0, 0, Int32.MaxValue)]
	public class LoggingModule : IModuleServer
	{
		private LoggingSettings _oLoggingSettings;

		public LoggingModule()
		{
		}

		public LoggingSettings LoggingSettings
		{
			// This cast holds because the Settings setter casts every value it stores to
			// LoggingSettings.
			get { return (LoggingSettings) Settings; }
		}

		#region IModuleServer Members

		public ModuleSettings Settings
		{
			get
			{
				// Default settings are created on first read.
				if (_oLoggingSettings == null)
				{
					_oLoggingSettings = new LoggingSettings();
				}

				return _oLoggingSettings;
			}
			// Assigning any other ModuleSettings type throws InvalidCastException.
			set { _oLoggingSettings = (LoggingSettings) value; }
		}

		public void ServerStarted(VirtualServer server)
		{
		}

		public void AfterExecuteCommand(ConnectionData connection)
		{
			if (connection.IsInternal)
			{
				return;
			}
			// Requests are not logged on the main server. The field is read directly, not through
			// Settings, so Settings must have been set or read beforehand.
			if (connection.VirtualServer != null && connection.VirtualServer != CoreService.Current.VirtualServerCache.MainServer)
			{
				LogFiles logDir = _oLoggingSettings.GetLogFiles(connection.VirtualServer);

				if (logDir != null)
				{
					((LogFile) logDir.Current).WriteEntry(LogType.Request, connection);
				}
			}
		}

		public void UserConnected(ConnectionData connection, ResponseData response)
		{
			if (connection.IsInternal)
			{
				return;
			}
			// Connections to the main server are not logged either.
			if (connection.VirtualServer != null && connection.VirtualServer != CoreService.Current.VirtualServerCache.MainServer)
			{
				LogFiles logDir = _oLoggingSettings.GetLogFiles(connection.VirtualServer);

				if (logDir != null)
				{
					((LogFile) logDir.Current).WriteEntry(LogType.Connect, connection);
				}
			}
		}

		public void BeforeExecuteCommand(ConnectionData connection)
		{
		}

		public void UserDisconnected(ConnectionData connection)
		{
			if (connection.IsInternal)
			{
				return;
			}
			// Only a null virtual server is excluded here, so a disconnect from the main server is
			// written whenever that server has LogFiles.
			if (connection.VirtualServer != null)
			{
				LogFiles logDir = _oLoggingSettings.GetLogFiles(connection.VirtualServer);

				if (logDir != null)
				{
					((LogFile) logDir.Current).WriteEntry(LogType.Disconnect, connection);
				}
			}
		}

		public void ServerStopped(VirtualServer server)
		{
		}

		#endregion
	}
}
