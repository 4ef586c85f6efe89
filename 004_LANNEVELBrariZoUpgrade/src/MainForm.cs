/*
 * Runs a wizard that upgrades an installation from version 4 to version 5. It stops both services,
 * then on a worker thread reads version 4's database and objects by reflection from assemblies
 * loaded out of the version 4 folder, copies or upgrades the stored data, and rewrites each
 * module's XML settings into a global file plus one file per virtual server. Navigation shows one
 * panel of panel3 at a time, in the order the panels were added; showing the progress panel starts
 * the conversion, and its success moves on to the last panel. The conversion steps share state
 * through fields (install paths, reflected version 4 types, per-server root folders, server ID
 * map), so they must run in the order Convert calls them. Every step reports through Log.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.ServiceProcess;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using System.Xml;
using System.Xml.Serialization;
using LANNEVEL.BrariZo.Common;
using LANNEVEL.BrariZo.Database;
using LANNEVEL.BrariZo.Storage;
using LANNEVEL.BrariZo.Upgrade.Converters;
using Microsoft.Win32;
using System.Xml.Xsl;
using LANNEVEL.Common.IO;
using LANNEVEL.Common.Reflection;
using ByteSizeComponents.Services;

namespace LANNEVEL.BrariZo.Upgrade
{
	public partial class MainForm : Form
	{
		/// <summary>
		/// Version 4 folder, taken from the directory of the database plug-in path in the registry;
		/// also the folder the assembly resolver loads dependencies from.
		/// </summary>
		private string _strBrariZo4InstallPath;
		private string _strBrariZo5InstallPath;
		/// <summary>
		/// Version 4 database assembly, module type and settings type, loaded by
		/// ConnectToOldDatabase and used again by StopV4 and UpgradeDatabase to reach and save the
		/// old settings.
		/// </summary>
		private Assembly _oDatabaseAssemblyV4;
		private Type _oDatabaseTypeV4;
		private Type _oDatabaseSettingsTypeV4;
		/// <summary>
		/// The live version 4 DatabaseModule instance; ConnectToOldDatabase installs it as the
		/// static Current of the version 4 DatabaseFunctions type so version 4 caches read through
		/// it.
		/// </summary>
		private object _oDatabaseModuleV4;
		private Assembly _oCommonAssemblyV4;
		private Type _oDatabaseFunctionsTypeV4;
		/// <summary>
		/// Version 4 server ID to the root folder that server's split settings files are written
		/// to, filled by CheckVirtualServerPaths before any settings are converted.
		/// </summary>
		private IDictionary<int, string> _oVirtualRoots;
		/// <summary>
		/// Version 4 server ID to version 5 server ID; ExtractVirtualServerSettings rewrites IDs
		/// through it, and IDs with no entry are left as they were.
		/// </summary>
		private IDictionary<int, int> _oVirtualServerIDMappings;
		/// <summary>
		/// Version 4 newsgroup ID to the version 5 newsgroup created for it, used to rebuild each
		/// server's newsgroup list.
		/// </summary>
		private IDictionary<int, Newsgroup> _oNewsgroupIDMappings;
		/// <summary>
		/// Upgrade.log in the current directory, opened with AutoFlush so each logged line reaches
		/// the file at once; closed in Dispose.
		/// </summary>
		private StreamWriter _oLogWriter;
		/// <summary>
		/// Set by the /settingsonly switch: stored data is left alone and only settings are
		/// converted against the existing version 5 data.
		/// </summary>
		private bool _bSettingsOnly;
		/// <summary>
		/// Set by /serverusersonly in the second argument: only Access Control.xml is converted.
		/// </summary>
		private bool _bServerUsersOnly;

		public MainForm(string[] args)
		{
			// The switches are positional: /serverusersonly counts only as the second argument, so
			// passing it alone as the first one has no effect.
			_bSettingsOnly = (args.Length > 0) && (args[0] == "/settingsonly");
			_bServerUsersOnly = (args.Length > 1) && (args[1] == "/serverusersonly");

			InitializeComponent();

			// Padding on the host panel insets every docked page by 10 pixels.
			panel3.DockPadding.All = 10;

			// Opened before the install checks so even a failed start leaves a log file.
			_oLogWriter = new StreamWriter("Upgrade.log");
			_oLogWriter.AutoFlush = true;

			try
			{
				// A missing registry key makes GetInstallPath throw, and an empty value is turned
				// into an exception too, so both cases end in the same message.
				_strBrariZo4InstallPath = GetInstallPath(4);

				if (String.IsNullOrEmpty(_strBrariZo4InstallPath))
					throw new Exception();
			}
			catch
			{
				MessageBox.Show("BrariZo 4 does not appear to be installed. Please leave BrariZo 4 installed until the conversion is complete.", "BrariZo 4 Missing", MessageBoxButtons.OK, MessageBoxIcon.Error);
				Close();
			}

			// Checked separately so the message names whichever version is missing.
			try
			{
				_strBrariZo5InstallPath = GetInstallPath(5);

				if (String.IsNullOrEmpty(_strBrariZo5InstallPath))
					throw new Exception();
			}
			catch
			{
				MessageBox.Show("BrariZo 5 does not appear to be installed. Please install BrariZo 5 before performing the conversion.", "BrariZo 5 Missing", MessageBoxButtons.OK, MessageBoxIcon.Error);
				Close();
			}

			// Later reflection loads version 4 assemblies with LoadFile, so their own references
			// are resolved here from the version 4 folder.
			AppDomain.CurrentDomain.AssemblyResolve += new ResolveEventHandler(CurrentDomain_AssemblyResolve);
		}

		private Assembly CurrentDomain_AssemblyResolve(object sender, ResolveEventArgs args)
		{
			return Assembly.LoadFile(Path.Combine(_strBrariZo4InstallPath, args.Name.Split(',')[0] + ".dll"));
		}

		/// <summary>
		/// The Cancel button also closes the form through its DialogResult and CancelButton
		/// setting; this handler only adds the confirmation.
		/// </summary>
		private void cancelButton_Click(object sender, EventArgs e)
		{
			if (MessageBox.Show("Are you sure you want to cancel? You can run the upgrade process later by re-running this utility.", "Confirm", MessageBoxButtons.YesNo, MessageBoxIcon.Warning) == DialogResult.Yes)
				Close();
		}

		/// <summary>
		/// Each time the page is shown the bars and label are reset and the timer starts polling;
		/// Next stays disabled until both services report Stopped. Leaving the page stops the
		/// polling.
		/// </summary>
		private void stopServicesPanel_VisibleChanged(object sender, EventArgs e)
		{
			if (stopServicesPanel.Visible)
			{
				stoppedLabel.Visible = false;
				stopBrariZo4ProgressBar.Value = 0;
				stopBrariZo5ProgressBar.Value = 0;
				StopServicesTimer.Enabled = true;
				nextButton.Enabled = false;
			}
			else
				StopServicesTimer.Enabled = false;
		}

		/// <summary>
		/// Runs once a second. Stop is sent only on the first tick (bar still at 0) for a running
		/// service; later ticks call Refresh, because ServiceController caches Status until
		/// refreshed.
		/// </summary>
		private void StopServicesTimer_Tick(object sender, EventArgs e)
		{
			if ((BrariZo4ServiceController.Status == ServiceControllerStatus.Running) && (stopBrariZo4ProgressBar.Value == 0))
				BrariZo4ServiceController.Stop();
			else
				BrariZo4ServiceController.Refresh();

			// A stopped service fills its bar to the maximum of 30 at once, so the bar only creeps
			// one step per tick while the service is still stopping.
			if (BrariZo4ServiceController.Status == ServiceControllerStatus.Stopped)
				stopBrariZo4ProgressBar.Value = stopBrariZo4ProgressBar.Maximum;

			if ((BrariZo5ServiceController.Status == ServiceControllerStatus.Running) && (stopBrariZo5ProgressBar.Value == 0))
				BrariZo5ServiceController.Stop();
			else
				BrariZo5ServiceController.Refresh();

			if (BrariZo5ServiceController.Status == ServiceControllerStatus.Stopped)
				stopBrariZo5ProgressBar.Value = stopBrariZo5ProgressBar.Maximum;

			// Each bar grows by one per tick and stops at 30, about thirty seconds; reaching the
			// maximum does not end polling, only both services stopping does.
			if (stopBrariZo4ProgressBar.Value < stopBrariZo4ProgressBar.Maximum)
				stopBrariZo4ProgressBar.Increment(1);
			if (stopBrariZo5ProgressBar.Value < stopBrariZo5ProgressBar.Maximum)
				stopBrariZo5ProgressBar.Increment(1);

			// Both services must be stopped at once, for example version 5 stopping on tick 3 and
			// version 4 on tick 7 lets the user go on at tick 7.
			if ((BrariZo4ServiceController.Status == ServiceControllerStatus.Stopped) && (BrariZo5ServiceController.Status == ServiceControllerStatus.Stopped))
			{
				stoppedLabel.Visible = true;
				StopServicesTimer.Enabled = false;
				nextButton.Enabled = true;
			}
		}

		/// <summary>
		/// Moves to the page after the first visible one; on the last page it finishes instead,
		/// starting version 5 if asked and closing the form.
		/// </summary>
		private void nextButton_Click(object sender, EventArgs e)
		{
			// Back becomes available as soon as the user leaves the first page, except when Next
			// is acting as Finish.
			if (nextButton.Text != "Finish")
				backButton.Enabled = true;

			Panel panel = null;

			// Only the first visible panel in collection order counts as the current page, so a
			// later panel left visible does not change where navigation starts.
			foreach (Panel contol in panel3.Controls)
			{
				if (contol.Visible)
				{
					panel = contol;
					break;
				}
			}

			int index = panel3.Controls.IndexOf(panel);
			// Pages are ordered as added to panel3: introduction, stop services, database options,
			// ready, progress, finished.
			if (index < panel3.Controls.Count - 1)
			{
				panel.Visible = false;

				panel = (Panel)panel3.Controls[index + 1];
				panel.Visible = true;

				++index;

				// With six pages, arriving at index 5 turns the button into Finish.
				if (index == panel3.Controls.Count - 1)
					nextButton.Text = "Finish";
			}
			else
			{
				// The service is started and waited on for up to 30 seconds; a timeout or failure
				// is reported, and the form closes either way.
				if (startBrariZo5CheckBox.Checked)
				{
					BrariZo5ServiceController.Start();

					try
					{
						BrariZo5ServiceController.WaitForStatus(ServiceControllerStatus.Running, TimeSpan.FromSeconds(30));
					}
					catch (Exception)
					{
						MessageBox.Show(this, "The BrariZo 5 service could not be started. Please review any errors in the Application event log for details.", "Error Starting Service", MessageBoxButtons.OK, MessageBoxIcon.Error);
					}
				}

				Close();
			}
		}

		/// <summary>
		/// Mirrors nextButton_Click: hides the current page, shows the previous one, and disables
		/// Back on reaching index 0. Next is re-enabled because the stop services page may have
		/// disabled it.
		/// </summary>
		private void backButton_Click(object sender, EventArgs e)
		{
			nextButton.Enabled = true;

			Panel panel = null;

			foreach (Panel contol in panel3.Controls)
			{
				if (contol.Visible)
				{
					panel = contol;
					break;
				}
			}

			int index = panel3.Controls.IndexOf(panel);
			if (index > 0)
			{
				panel.Visible = false;

				panel = (Panel)panel3.Controls[index - 1];
				panel.Visible = true;

				--index;

				if (index == 0)
					backButton.Enabled = false;
			}
		}

		/// <summary>
		/// Showing the progress page disables all three buttons and runs Convert on a thread-pool
		/// thread; only ConvertComplete enables Next again.
		/// </summary>
		private void progressPanel_VisibleChanged(object sender, EventArgs e)
		{
			if (progressPanel.Visible)
			{
				cancelButton.Enabled = false;
				backButton.Enabled = false;
				nextButton.Enabled = false;

				ThreadPool.QueueUserWorkItem(new WaitCallback(Convert));
			}
		}

		/// <summary>
		/// Delegate shapes used to marshal ConvertComplete and Log, and also
		/// MoveGlobalMailingListsToVirtualServer, back to the UI thread.
		/// </summary>
		public delegate void OnConvertComplete(Exception e);
		public delegate void OnLog(string msg);

		/// <summary>
		/// Worker-thread body. The order matters: the old database must be connected before its
		/// caches are read, server roots must be known and the server ID map built before settings
		/// are split, and access control settings exist before users are moved.
		/// </summary>
		private void Convert(object state)
		{
			try
			{
				ConnectToOldDatabase();
				CheckVirtualServerPaths();
				// Without /settingsonly the checkbox picks the storage path: copy everything into
				// the file-based TradIndex store, or keep and upgrade the old database in place.
				if (!_bSettingsOnly)
				{
					if (tradIndexCheckBox.Checked)
						ConvertToTradIndex();
					else
						UpgradeDatabase();
				}
				else
				{
					// Settings-only mode opens the existing TradIndex store under the version 5
					// Data folder and starts its caches, so the server ID map can be built against
					// servers already present.
					TradIndex storage = new TradIndex();
					((TradIndexSettings)storage.Settings).RootDirectory = Path.Combine(_strBrariZo5InstallPath, "Data");

					storage.Settings.Load();

					CoreService.Current.Storage = storage;

					VirtualServerCache.Startup();
					NewsgroupCache.Startup();

					// Servers are matched by exact, case-sensitive name; a version 4 server with
					// no same-named version 5 server gets no entry, so its IDs pass through
					// unchanged.
					_oVirtualServerIDMappings = new Dictionary<int, int>();
					Type oVirtualServerCacheTypeV4 = _oCommonAssemblyV4.GetType("LANNEVEL.BrariZo.Common.VirtualServerCache");
					Type oVirtualServerTypeV4 = _oCommonAssemblyV4.GetType("LANNEVEL.BrariZo.Common.VirtualServer");
					PropertyInfo oCurrentPropertyV4 = oVirtualServerCacheTypeV4.GetProperty("Current");
					object oVirtualServerCacheV4 = oCurrentPropertyV4.GetValue(null, null);
					PropertyInfo oIDPropertyV4 = oVirtualServerTypeV4.GetProperty("ID");
					PropertyInfo oNamePropertyV4 = oVirtualServerTypeV4.GetProperty("Name");

					foreach (object oVirtualServerV4 in (IEnumerable)oVirtualServerCacheV4)
					{
						int virtualServerIDV4 = (int)oIDPropertyV4.GetValue(oVirtualServerV4, null);
						string strVirtualServerNameV4 = (string)oNamePropertyV4.GetValue(oVirtualServerV4, null);

						foreach (VirtualServer virtualServer in CoreService.Current.VirtualServerCache)
						{
							if (virtualServer.Name == strVirtualServerNameV4)
							{
								_oVirtualServerIDMappings[virtualServerIDV4] = virtualServer.ID;
								break;
							}
						}
					}
				}
				// These steps run whatever storage was chosen; DisableBrariZo4Service runs only if
				// every earlier step succeeded.
				SeparateVirtualServerSettings();
				MoveUsersToDatabase();
				DisableBrariZo4Service();
				StopV5();
				ConvertComplete(null);
			}
			catch (Exception e)
			{
				// On any failure both versions are shut down so neither keeps caches or
				// connections open, then the error goes to the UI thread.
				StopV4();
				StopV5();
				ConvertComplete(e);
			}
		}

		/// <summary>
		/// Always finishes on the UI thread. Success moves the wizard to the finished page by
		/// simulating a Next click; failure logs the message and leaves the user on the progress
		/// page with Next enabled.
		/// </summary>
		private void ConvertComplete(Exception e)
		{
			if (InvokeRequired)
				Invoke(new OnConvertComplete(ConvertComplete), e);
			else
			{
				nextButton.Enabled = true;

				if (e != null)
				{
					// Reflection wraps the real error, for example a TargetInvocationException
					// around the version 4 failure, so the innermost message is the one logged.
					while (e.InnerException != null)
						e = e.InnerException;
					Log(e.Message);
					// A marquee speed of 0 stops the bar's animation, marking the run as halted.
					conversionProgressBar.MarqueeAnimationSpeed = 0;
					MessageBox.Show("An error occurred during the conversion. Please review the log messages displayed, and contact support@newsvendor.example if you are unsure of how to proceed.", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
				}
				else
					nextButton_Click(null, EventArgs.Empty);
			}
		}

		/// <summary>
		/// Version 4 stores a file path as the default value of its database plug-in key, so the
		/// folder is that path's directory; version 5 stores its folder directly under Install
		/// Path. A missing key throws a NullReferenceException.
		/// </summary>
		private string GetInstallPath(int version)
		{
			string strInstallPath;

			if (version == 4)
			{
				using (RegistryKey databasePluginKey = Registry.LocalMachine.OpenSubKey(string.Format("Software\\BrariZo{0}\\Database access", version)))
				{
					strInstallPath = Path.GetDirectoryName((string)databasePluginKey.GetValue(""));
				}
			}
			else
			{
				using (RegistryKey coreKey = Registry.LocalMachine.OpenSubKey(string.Format("Software\\BrariZo{0}", version)))
				{
					strInstallPath = (string)coreKey.GetValue("Install Path");
				}
			}

			return strInstallPath;
		}

		/// <summary>
		/// Safe to call from any thread: calls off the UI thread are sent to it with Invoke, which
		/// blocks the worker until the line has been shown and written.
		/// </summary>
		private void Log(string message)
		{
			if (InvokeRequired)
				Invoke(new OnLog(Log), message);
			else
			{
				// Auto-scroll is kept only if the caret was already at the end, so a user who
				// scrolled up to read is not pulled down.
				bool bAtEnd = (conversionLogTextBox.SelectionStart == conversionLogTextBox.Text.Length);
				conversionLogTextBox.Text = conversionLogTextBox.Text + message + Environment.NewLine;

				// The file copy carries a local timestamp that the on-screen log does not.
				_oLogWriter.WriteLine(DateTime.Now.ToString() + " - " + message);

				if (bAtEnd)
				{
					conversionLogTextBox.SelectionStart = conversionLogTextBox.Text.Length;
					conversionLogTextBox.ScrollToCaret();
				}

				// DoEvents lets the form repaint and process input between log lines, including
				// when Log is called on the UI thread during long work.
				Application.DoEvents();
			}
		}

		/// <summary>
		/// Builds a working version 4 database module by reflection: loads its assembly,
		/// deserializes Database Access.xml into its settings type, attaches the settings, installs
		/// the module as the global version 4 DatabaseFunctions.Current, and finally calls Load on
		/// the settings.
		/// </summary>
		private void ConnectToOldDatabase()
		{
			Log("Attempting to connect to BrariZo 4 database");

			string strDatabaseDllPath = Path.Combine(_strBrariZo4InstallPath, "LANNEVEL.BrariZo.Database.dll");
			// LoadFile loads this exact file; its dependencies are then found by the
			// AssemblyResolve handler.
			_oDatabaseAssemblyV4 = Assembly.LoadFile(strDatabaseDllPath);

			_oDatabaseTypeV4 = _oDatabaseAssemblyV4.GetType("LANNEVEL.BrariZo.Database.DatabaseModule");
			_oDatabaseSettingsTypeV4 = _oDatabaseAssemblyV4.GetType("LANNEVEL.BrariZo.Database.DatabaseSettings");

			// A parameterless constructor on the version 4 module type is required here.
			_oDatabaseModuleV4 = Activator.CreateInstance(_oDatabaseTypeV4);

			// The settings type is read with XmlSerializer, so the file must match that type's XML
			// shape or Deserialize throws.
			string strDatabaseSettingsPath = Path.Combine(_strBrariZo4InstallPath, "Database Access.xml");
			XmlSerializer settingsSerializer = new XmlSerializer(_oDatabaseSettingsTypeV4);
			object oDatabaseSettingsV4 = null;
			using (Stream settingsStream = File.OpenRead(strDatabaseSettingsPath))
			{
				oDatabaseSettingsV4 = settingsSerializer.Deserialize(settingsStream);
			}

			PropertyInfo settingsPropertyV4 = _oDatabaseTypeV4.GetProperty("Settings");
			settingsPropertyV4.SetValue(_oDatabaseModuleV4, oDatabaseSettingsV4, null);

			string strCommonDllPath = Path.Combine(_strBrariZo4InstallPath, "LANNEVEL.BrariZo.Common.dll");
			_oCommonAssemblyV4 = Assembly.LoadFile(strCommonDllPath);

			_oDatabaseFunctionsTypeV4 = _oCommonAssemblyV4.GetType("LANNEVEL.BrariZo.Common.DatabaseFunctions");

			// Current is static, so null is passed as the target; version 4 caches started later
			// read the database through this module.
			PropertyInfo currentPropertyV4 = _oDatabaseFunctionsTypeV4.GetProperty("Current");
			currentPropertyV4.SetValue(null, _oDatabaseModuleV4, null);

			// The parameterless Load overload is chosen explicitly, and it runs only after the
			// module and DatabaseFunctions hold the settings.
			MethodInfo loadMethodV4 = _oDatabaseSettingsTypeV4.GetMethod("Load", Type.EmptyTypes);
			loadMethodV4.Invoke(oDatabaseSettingsV4, null);

			Log("Connected to BrariZo 4 database");
		}

		/// <summary>
		/// Starts the version 4 server cache and makes sure every server has its own settings
		/// folder. Servers whose root path is empty, already taken, or equal to either install
		/// folder are moved to a folder named after the server under the version 5 Settings folder,
		/// and the change is saved back through version 4's Update.
		/// </summary>
		private void CheckVirtualServerPaths()
		{
			Log("Checking all virtual servers have a unique root path defined");

			// Rebuilt on each call; CheckVirtualServerPaths is the only place that fills this map.
			_oVirtualRoots = new Dictionary<int, string>();

			// Root path to the name of the first server using it. Keys match exactly, so two paths
			// differing only in case or a trailing slash are treated as different.
			IDictionary<string, string> usedPaths = new Dictionary<string, string>();

			Type oVirtualServerCacheTypeV4 = _oCommonAssemblyV4.GetType("LANNEVEL.BrariZo.Common.VirtualServerCache");
			MethodInfo startupMethodV4 = oVirtualServerCacheTypeV4.GetMethod("Startup");
			startupMethodV4.Invoke(null, null);
			PropertyInfo currentPropertyV4 = oVirtualServerCacheTypeV4.GetProperty("Current");
			object oVirtualServerCacheV4 = currentPropertyV4.GetValue(null, null);

			Type oVirtualServerTypeV4 = _oCommonAssemblyV4.GetType("LANNEVEL.BrariZo.Common.VirtualServer");
			PropertyInfo idPropertyV4 = oVirtualServerTypeV4.GetProperty("ID");
			// The root path is read as the first non-public instance property of the version 4
			// server type.
			PropertyInfo rootFilePathPropertyV4 = oVirtualServerTypeV4.GetProperties(BindingFlags.Instance | BindingFlags.NonPublic)[0];
			PropertyInfo namePropertyV4 = oVirtualServerTypeV4.GetProperty("Name");
			MethodInfo updateMethodV4 = oVirtualServerTypeV4.GetMethod("Update");

			foreach (object oVirtualServerV4 in (IEnumerable)oVirtualServerCacheV4)
			{
				int intVirtualServerIDV4 = (int)idPropertyV4.GetValue(oVirtualServerV4, null);
				string strRootPathV4 = (string)rootFilePathPropertyV4.GetValue(oVirtualServerV4, null);
				string strVirtualServerNameV4 = (string)namePropertyV4.GetValue(oVirtualServerV4, null);

				if (String.IsNullOrEmpty(strRootPathV4))
				{
					// For a server named Main the new path is the version 5 folder plus
					// Settings\Main; characters not allowed in file names are replaced with
					// underscores.
					strRootPathV4 = Path.Combine(Path.Combine(_strBrariZo5InstallPath, "Settings"), FileName.ReplaceInvalidChars(strVirtualServerNameV4, '_'));
					Log(string.Format("Virtual server {0} does not have a root file path defined - defaulting to {1}", strVirtualServerNameV4, strRootPathV4));
					rootFilePathPropertyV4.SetValue(oVirtualServerV4, strRootPathV4, null);
					updateMethodV4.Invoke(oVirtualServerV4, null);
				}
				else if (usedPaths.ContainsKey(strRootPathV4))
				{
					string strServerUsingPath = usedPaths[strRootPathV4];

					strRootPathV4 = Path.Combine(Path.Combine(_strBrariZo5InstallPath, "Settings"), FileName.ReplaceInvalidChars(strVirtualServerNameV4, '_'));
					Log(string.Format("Virtual server {0} uses the same root file path as server {2} - defaulting to {1}", strVirtualServerNameV4, strRootPathV4, strServerUsingPath));
					rootFilePathPropertyV4.SetValue(oVirtualServerV4, strRootPathV4, null);
					updateMethodV4.Invoke(oVirtualServerV4, null);
				}
				else if (strRootPathV4.TrimEnd('/', '\\').ToLowerInvariant() == _strBrariZo4InstallPath.TrimEnd('/', '\\').ToLowerInvariant())
				{
					strRootPathV4 = Path.Combine(Path.Combine(_strBrariZo5InstallPath, "Settings"), FileName.ReplaceInvalidChars(strVirtualServerNameV4, '_'));
					Log(string.Format("Virtual server {0} uses the main BrariZo 4 folder as its root path - defaulting to {1}", strVirtualServerNameV4, strRootPathV4));
					rootFilePathPropertyV4.SetValue(oVirtualServerV4, strRootPathV4, null);
					updateMethodV4.Invoke(oVirtualServerV4, null);
				}
				else if (strRootPathV4.TrimEnd('/', '\\').ToLowerInvariant() == _strBrariZo5InstallPath.TrimEnd('/', '\\').ToLowerInvariant())
				{
					strRootPathV4 = Path.Combine(Path.Combine(_strBrariZo5InstallPath, "Settings"), FileName.ReplaceInvalidChars(strVirtualServerNameV4, '_'));
					Log(string.Format("Virtual server {0} uses the main BrariZo 5 folder as its root path - defaulting to {1}", strVirtualServerNameV4, strRootPathV4));
					rootFilePathPropertyV4.SetValue(oVirtualServerV4, strRootPathV4, null);
					updateMethodV4.Invoke(oVirtualServerV4, null);
				}

				// The final path, whether kept or replaced, is recorded and created, so later
				// conversion steps can write files into it directly.
				usedPaths[strRootPathV4] = strVirtualServerNameV4;
				Directory.CreateDirectory(strRootPathV4);
				_oVirtualRoots[intVirtualServerIDV4] = strRootPathV4;
			}

			Log("Finished checking all virtual servers");
		}

		/// <summary>
		/// Copies all version 4 newsgroups, their articles and the virtual servers into a new
		/// TradIndex store under the version 5 Data folder. It records both ID maps on the way and
		/// finally restarts the version 5 caches so they reload from the new store.
		/// </summary>
		private void ConvertToTradIndex()
		{
			Log("Moving existing servers, newsgroups and messages from database to TradIndex storage");

			// Fresh maps on each run; every later step reads the server map.
			_oVirtualServerIDMappings = new Dictionary<int, int>();
			_oNewsgroupIDMappings = new Dictionary<int, Newsgroup>();

			Type oVirtualServerCacheTypeV4 = _oCommonAssemblyV4.GetType("LANNEVEL.BrariZo.Common.VirtualServerCache");
			PropertyInfo oCurrentPropertyV4 = oVirtualServerCacheTypeV4.GetProperty("Current");
			object oVirtualServerCacheV4 = oCurrentPropertyV4.GetValue(null, null);

			Type oNewsgroupCacheTypeV4 = _oCommonAssemblyV4.GetType("LANNEVEL.BrariZo.Common.NewsgroupCache");
			MethodInfo oStartupMethodV4 = oNewsgroupCacheTypeV4.GetMethod("Startup");
			oStartupMethodV4.Invoke(null, null);
			PropertyInfo oNewsgroupCacheCurrentPropertyV4 = oNewsgroupCacheTypeV4.GetProperty("Current");
			object oNewsgroupCacheV4 = oNewsgroupCacheCurrentPropertyV4.GetValue(null, null);

			Type oNewsgroupTypeV4 = _oCommonAssemblyV4.GetType("LANNEVEL.BrariZo.Common.Newsgroup");
			PropertyInfo oNewsgroupIDPropertyV4 = oNewsgroupTypeV4.GetProperty("ID");
			PropertyInfo oNewsgroupNamePropertyV4 = oNewsgroupTypeV4.GetProperty("Name");
			PropertyInfo oNewsgroupDescriptionPropertyV4 = oNewsgroupTypeV4.GetProperty("Description");
			PropertyInfo oNewsgroupFirstMessageIDPropertyV4 = oNewsgroupTypeV4.GetProperty("FirstMessageID");
			PropertyInfo oNewsgroupLastMessageIDPropertyV4 = oNewsgroupTypeV4.GetProperty("LastMessageID");
			PropertyInfo oNewsgroupCreatedPropertyV4 = oNewsgroupTypeV4.GetProperty("Created");
			PropertyInfo oNewsgroupStatusPropertyV4 = oNewsgroupTypeV4.GetProperty("Status");
			PropertyInfo oNewgroupArticleCountPropertyV4 = oNewsgroupTypeV4.GetProperty("ArticleCount");
			PropertyInfo oNewgroupLastMessageDatePropertyV4 = oNewsgroupTypeV4.GetProperty("LastMessageDate");
			PropertyInfo oNewgroupFriendlyNamePropertyV4 = oNewsgroupTypeV4.GetProperty("FriendlyName");
			PropertyInfo oNewsgroupArticlesPropertyV4 = oNewsgroupTypeV4.GetProperty("Articles");
			// The creation date is written into the first non-public DateTime instance field of
			// the version 5 Newsgroup, since the group is created with the current time otherwise.
			FieldInfo oNewsgroupCreatedFieldV5 = null;
			foreach (FieldInfo fieldInfo in typeof(Newsgroup).GetFields(BindingFlags.Instance | BindingFlags.NonPublic))
			{
				if (fieldInfo.FieldType == typeof(DateTime))
				{
					oNewsgroupCreatedFieldV5 = fieldInfo;
					break;
				}
			}

			// Fast invokers replace plain reflection for the calls made once per article: the
			// version 4 article cache indexer and the article Newsgroups property.
			Type oArticleCacheTypeV4 = _oCommonAssemblyV4.GetType("LANNEVEL.BrariZo.Common.NewsArticleCache");
			IFastMethodInvoker oArticleCacheGetArticleFastInvoker, oArticleCacheSetArticleFastInvoker;
			FastPropertyInvokerFactory.GetFastPropertyInvokers(oArticleCacheTypeV4.GetProperty("Item"), out oArticleCacheGetArticleFastInvoker, out oArticleCacheSetArticleFastInvoker);

			Type oArticleTypeV4 = _oCommonAssemblyV4.GetType("LANNEVEL.BrariZo.Common.NewsArticle");
			PropertyInfo oArticleMessageIDPropertyV4 = oArticleTypeV4.GetProperty("MessageID");
			// ToString(bool, bool) on a version 4 article is invoked with both flags true and its
			// result cast to the raw article bytes.
			MethodInfo oArticleGetRawMethodV4 = oArticleTypeV4.GetMethod("ToString", new System.Type[] { typeof(bool), typeof(bool) });
			MethodInfo oArticleGetHeaderMethodV4 = oArticleTypeV4.GetMethod("GetSingleHeaderString", new System.Type[] { typeof(string) });
			IFastMethodInvoker oArticleGetNewsgroupsFastInvoker, oArticleSetNewsgroupsFastInvoker;
			FastPropertyInvokerFactory.GetFastPropertyInvokers(oArticleTypeV4.GetProperty("Newsgroups"), out oArticleGetNewsgroupsFastInvoker, out oArticleSetNewsgroupsFastInvoker);

			Type oVirtualServerTypeV4 = _oCommonAssemblyV4.GetType("LANNEVEL.BrariZo.Common.VirtualServer");
			// Root path and connection string are the first and second non-public instance
			// properties of the version 4 server type.
			PropertyInfo orootFilePathPropertyV4 = oVirtualServerTypeV4.GetProperties(BindingFlags.Instance | BindingFlags.NonPublic)[0];
			PropertyInfo oConnectionStrPropertyV4 = oVirtualServerTypeV4.GetProperties(BindingFlags.Instance | BindingFlags.NonPublic)[1];
			PropertyInfo oVirtualServerIDPropertyV4 = oVirtualServerTypeV4.GetProperty("ID");
			PropertyInfo oVirtualServerNamePropertyV4 = oVirtualServerTypeV4.GetProperty("Name");
			PropertyInfo oVirtualServerTimeZoneNamePropertyV4 = oVirtualServerTypeV4.GetProperty("TimeZoneName");
			PropertyInfo oVirtualServerNewsgroupListPropertyV4 = oVirtualServerTypeV4.GetProperty("Newsgroups");

			// Becomes the core's storage before any newsgroup is added, so the version 5 newsgroup
			// cache writes into it.
			TradIndex storage = new TradIndex();
			((TradIndexSettings)storage.Settings).RootDirectory = Path.Combine(_strBrariZo5InstallPath, "Data");

			storage.Settings.Load();

			CoreService.Current.Storage = storage;

			// Maps each invalid version 4 group name to its replacement, so Xref headers naming
			// the old group can be rewritten when articles are re-posted.
			IDictionary<string, string> oNewsgroupNameLookup = new Dictionary<string, string>();
			foreach (object oNewsgroupV4 in (IEnumerable)oNewsgroupCacheV4)
			{
				int intNewsgroupIDV4 = (int)oNewsgroupIDPropertyV4.GetValue(oNewsgroupV4, null);
				string strNewsgroupNameV4 = (string)oNewsgroupNamePropertyV4.GetValue(oNewsgroupV4, null);
				string strNewsgroupDescriptionV4 = (string)oNewsgroupDescriptionPropertyV4.GetValue(oNewsgroupV4, null);
				int intNewsgroupFirstMessageIDV4 = (int)oNewsgroupFirstMessageIDPropertyV4.GetValue(oNewsgroupV4, null);
				int intNewsgroupLastMessageIDV4 = (int)oNewsgroupLastMessageIDPropertyV4.GetValue(oNewsgroupV4, null);
				DateTime oNewsgroupCreatedV4 = (DateTime)oNewsgroupCreatedPropertyV4.GetValue(oNewsgroupV4, null);
				GroupStatus status = (GroupStatus)oNewsgroupStatusPropertyV4.GetValue(oNewsgroupV4, null);
				int intNewsgroupArticleCountV4 = (int)oNewgroupArticleCountPropertyV4.GetValue(oNewsgroupV4, null);
				DateTime oNewsgroupLastMessageDateV4 = (DateTime)oNewgroupLastMessageDatePropertyV4.GetValue(oNewsgroupV4, null);
				string strNewsgroupFriendlyNameV4 = (string)oNewgroupFriendlyNamePropertyV4.GetValue(oNewsgroupV4, null);
				object oNewsgroupArticlesCacheV4 = oNewsgroupArticlesPropertyV4.GetValue(oNewsgroupV4, null);

				Log("Copying newsgroup " + strNewsgroupNameV4);

				// Invalid names are rebuilt one character at a time: letters and digits stay
				// anywhere, + - _ / = ? stay after the first character, and everything else
				// becomes an underscore, for example -x.y becomes _x_y.
				if (!Newsgroup.NameIsValid(strNewsgroupNameV4))
				{
					StringBuilder name = new StringBuilder(strNewsgroupNameV4.Length);
					bool isFirstChar = true;

					foreach (char c in strNewsgroupNameV4)
					{
						if (((c >= 'a') && (c <= 'z')) || ((c >= 'A') && (c <= 'Z')) || ((c >= '0') && (c <= '9')) || (!isFirstChar && ((c == '+') || (c == '-') || (c == '_') || (c == '/') || (c == '=') || (c == '?'))))
							name.Append(c);
						else
							name.Append('_');

						isFirstChar = false;
					}

					oNewsgroupNameLookup.Add(strNewsgroupNameV4, name.ToString());

					Log("Newsgroup name " + strNewsgroupNameV4 + " is invalid - replaced with " + name.ToString());

					strNewsgroupNameV4 = name.ToString();
				}

				// The version 5 group keeps the name, description, status and friendly name;
				// creation date follows, and the watermarks and count are only compared after the
				// copy.
				Newsgroup newsgroupV5 = CoreService.Current.NewsgroupCache.Add(strNewsgroupNameV4, strNewsgroupDescriptionV4, status, strNewsgroupFriendlyNameV4);
				oNewsgroupCreatedFieldV5.SetValue(newsgroupV5, oNewsgroupCreatedV4);
				_oNewsgroupIDMappings[intNewsgroupIDV4] = newsgroupV5;

				// Wildmat matches the group named control and any control.* group; their messages
				// are skipped unless the user ticked the option, but the group itself is still
				// created and mapped.
				if (!copyControlMessagesCheckBox.Checked && Wildmat.Match("control,control.*", strNewsgroupNameV4))
					Log("Newsgroup is control group - not copying messages");
				else
				{
					// One internal connection per group is opened for the Xref re-post path and
					// closed after the group's last article.
					ConnectionData connection = ConnectionData.CreateInternalConnection(true);
					CoreService.Current.ConnectUser(connection);

					int intNewsgroupArticleCountV5 = 0;
					int errorCount = 0;

					// Walks every article number from the low to the high watermark inclusive, so
					// the gaps left by removed articles come back as null and are skipped.
					for (int i = intNewsgroupFirstMessageIDV4; i <= intNewsgroupLastMessageIDV4; ++i)
					{
						object oArticleV4;

						// A load failure is retried after a one-second pause by stepping i back;
						// after the sixth failure in a row the article is skipped and the counter
						// reset. So article 42 failing every time costs five pauses, then the loop
						// moves on to 43.
						try
						{
							oArticleV4 = oArticleCacheGetArticleFastInvoker.Invoke(oNewsgroupArticlesCacheV4, i);
							errorCount = 0;
						}
						catch (Exception outerEx)
						{
							while (outerEx.InnerException != null)
								outerEx = outerEx.InnerException;

							Log("Error loading article " + i.ToString() + " - " + outerEx.Message);

							++errorCount;

							if (errorCount <= 5)
							{
								System.Threading.Thread.Sleep(1000);
								--i;
								continue;
							}
							else
							{
								errorCount = 0;
								continue;
							}
						}

						// Null means no article at that number; it is neither saved nor counted.
						if (oArticleV4 != null)
						{
							string strNewsgroupsV4 = (string)oArticleGetNewsgroupsFastInvoker.Invoke(oArticleV4);
							try
							{
								// An article without a Newsgroups header is given the group being
								// copied, so the version 5 parser can place it.
								if (string.IsNullOrEmpty(strNewsgroupsV4))
									oArticleSetNewsgroupsFastInvoker.Invoke(oArticleV4, strNewsgroupNameV4);

								byte[] rawArticleV4 = (byte[])oArticleGetRawMethodV4.Invoke(oArticleV4, new object[] { true, true });

								NewsArticle articleV5 = new NewsArticle(rawArticleV4);

								// Saved at its version 4 number so existing article numbers are
								// kept.
								SaveOverviewArticle(articleV5, newsgroupV5, i);
							}
							catch (Exception outerEx)
							{
								while (outerEx.InnerException != null)
									outerEx = outerEx.InnerException;

								bool blsError = true;

								// When the version 5 store rejects every listed group, the groups
								// are rebuilt from Xref and the article is saved as a normal post,
								// this time with header, group and size checks. Any other error is
								// only logged.
								if (outerEx.Message.StartsWith("None of the newsgroups "))
								{
									string strXRefV4 = (string)oArticleGetHeaderMethodV4.Invoke(oArticleV4, new object[] { "Xref" });
									if (!String.IsNullOrEmpty(strXRefV4))
									{
										blsError = false;

										StringBuilder newNewsgroups = new StringBuilder();

										// Xref is the host followed by group:number pairs; the
										// host is skipped. For example "host a.b:5 c_d:9" gives
										// the list a.b,c_d, each name first passed through the
										// rename map.
										string[] xrefs = strXRefV4.Split(' ');
										for (int n = 1; n < xrefs.Length; ++n)
										{
											string strNewsgroupV4 = xrefs[n].Split(':')[0];
											if (n > 1)
												newNewsgroups.Append(",");

											if (oNewsgroupNameLookup.ContainsKey(strNewsgroupV4))
												strNewsgroupV4 = oNewsgroupNameLookup[strNewsgroupV4];

											newNewsgroups.Append(strNewsgroupV4);
										}

										oArticleSetNewsgroupsFastInvoker.Invoke(oArticleV4, newNewsgroups.ToString());

										try
										{
											byte[] rawArticleV4 = (byte[])oArticleGetRawMethodV4.Invoke(oArticleV4, new object[] { true, true });
											NewsArticle articleV5 = new NewsArticle(rawArticleV4);
											articleV5.Save(connection, NewsArticleSaveOptions.ValidateHeaders | NewsArticleSaveOptions.ValidateNewsgroups | NewsArticleSaveOptions.ValidateLargestPostSize);
										}
										catch (Exception ex2)
										{
											while (ex2.InnerException != null)
												ex2 = ex2.InnerException;

											Log("Error saving article " + i.ToString() + " - " + ex2.Message);
										}
									}
								}

								if (blsError)
									Log("Error saving article " + i.ToString() + " - " + outerEx.Message);
							}

							// Counted after every attempt, saved or not, so this count can differ
							// from the new group's real article count.
							++intNewsgroupArticleCountV5;

							// Progress line every 100 articles, for example at 100, 200 and 300.
							if (intNewsgroupArticleCountV5 % 100 == 0)
								Log("Copied " + intNewsgroupArticleCountV5.ToString() + " articles...");
						}
					}

					CoreService.Current.DisconnectUser(connection);

					// The new group's watermarks and count are compared with version 4's;
					// differences are only logged as warnings and do not stop the conversion.
					if (newsgroupV5.FirstMessageID != intNewsgroupFirstMessageIDV4)
						Log(String.Format("Warning - newsgroup {0} used to have low watermark of {1}, is now {2}",
							strNewsgroupNameV4, intNewsgroupFirstMessageIDV4, newsgroupV5.FirstMessageID));
					if (newsgroupV5.LastMessageID != intNewsgroupLastMessageIDV4)
						Log(String.Format("Warning - newsgroup {0} used to have high watermark of {1}, is now {2}",
							strNewsgroupNameV4, intNewsgroupLastMessageIDV4, newsgroupV5.LastMessageID));
					if (newsgroupV5.ArticleCount != intNewsgroupArticleCountV4)
						Log(String.Format("Warning - newsgroup {0} used to have article count of {1}, is now {2}",
							strNewsgroupNameV4, intNewsgroupArticleCountV4, newsgroupV5.ArticleCount));

					Log("Copied newsgroup " + strNewsgroupNameV4);
				}
			}

			foreach (object oVirtualServerV4 in (IEnumerable)oVirtualServerCacheV4)
			{
				int intVirtualServerIDV4 = (int)oVirtualServerIDPropertyV4.GetValue(oVirtualServerV4, null);
				string strVirtualServerNameV4 = (string)oVirtualServerNamePropertyV4.GetValue(oVirtualServerV4, null);
				string strRootFilePathV4 = (string)orootFilePathPropertyV4.GetValue(oVirtualServerV4, null);
				string strConnectionStrV4 = (string)oConnectionStrPropertyV4.GetValue(oVirtualServerV4, null);
				string strTimeZoneNameV4 = (string)oVirtualServerTimeZoneNamePropertyV4.GetValue(oVirtualServerV4, null);
				object oNewsgroupListV4 = oVirtualServerNewsgroupListPropertyV4.GetValue(oVirtualServerV4, null);

				// Created with ID 0; the ID put in the map is read back after the server is added
				// to the store's list.
				VirtualServer virtualServerV5 = new VirtualServer(0, strVirtualServerNameV4, strRootFilePathV4, strConnectionStrV4, strTimeZoneNameV4);

				storage.VirtualServerList.Add(virtualServerV5);
				_oVirtualServerIDMappings[intVirtualServerIDV4] = virtualServerV5.ID;

				INewsgroupList oListV5 = storage.GetVirtualServerNewsgroupList(virtualServerV5);

				foreach (object oNewsgroup in (IEnumerable)oNewsgroupListV4)
				{
					int intNewsgroupIDV4 = (int)oNewsgroupIDPropertyV4.GetValue(oNewsgroup, null);
					// Every group a version 4 server lists must have been copied above; a missing
					// ID throws KeyNotFoundException, which aborts the conversion through
					// Convert's catch.
					oListV5.Add(_oNewsgroupIDMappings[intNewsgroupIDV4]);
				}

				Log("Copied virtual server " + strVirtualServerNameV4);
			}

			// Version 4 is released, then the version 5 caches are restarted so they reload
			// servers and groups from the filled store.
			StopV4();
			VirtualServerCache.Shutdown();
			NewsgroupCache.Shutdown();
			VirtualServerCache.Startup();
			NewsgroupCache.Startup();

			Log("Finished moving data to TradIndex storage");
		}

		/// <summary>
		/// Keeps the version 4 database: version 4 lets go of it, and the version 5 Database
		/// storage opens it with the same connection, which brings its tables up to date, and
		/// saves that connection for the service. Servers keep their IDs in the same database.
		/// </summary>
		private void UpgradeDatabase()
		{
			// Version 4's connection settings are read from the live module before StopV4 shuts it
			// down and saves them.
			Log("Upgrading existing database for use by BrariZo 5");

			object oDatabaseSettingsV4 = _oDatabaseTypeV4.GetProperty("Settings").GetValue(_oDatabaseModuleV4, null);
			StopV4();

			DatabaseStorage storage = new DatabaseStorage();
			DatabaseSettings settings = (DatabaseSettings)storage.Settings;
			settings.ConnectionType = (string)_oDatabaseSettingsTypeV4.GetProperty("ConnectionType").GetValue(oDatabaseSettingsV4, null);
			settings.ConnectionString = (string)_oDatabaseSettingsTypeV4.GetProperty("ConnectionString").GetValue(oDatabaseSettingsV4, null);

			storage.Settings.Load();

			CoreService.Current.Storage = storage;
			CoreService.Current.QuickSaveSettings(typeof(DatabaseStorage), storage.Settings, null);

			// The database is shared, so each server keeps its ID and the map sends every ID to
			// itself; ExtractVirtualServerSettings still needs an entry for each server.
			_oVirtualServerIDMappings = new Dictionary<int, int>();
			foreach (VirtualServer virtualServer in CoreService.Current.VirtualServerCache)
				_oVirtualServerIDMappings[virtualServer.ID] = virtualServer.ID;

			Log("Finished upgrading database");
		}

		/// <summary>
		/// Stores one article in the TradIndex store and makes sure it is indexed in the given
		/// group at the given number. If the general save already placed it in that group, under
		/// any case of the name, no second index is written.
		/// </summary>
		private void SaveOverviewArticle(NewsArticle article, Newsgroup newsgroup, int index)
		{
			using (INewsgroupStorage newsgroupStorage = CoreService.Current.Storage.Open(newsgroup))
			{
				bool saved = false;
				bool indexExists = false;

				IStorageToken storageToken = null;

				try
				{
					// The general save returns a token listing the group indexes it created; a
					// failure is logged and leaves the article unindexed.
					storageToken = CoreService.Current.Storage.Save(article, false);
					saved = true;

					foreach (ArticleIndex ai in storageToken.Indexes)
					{
						if (StringComparer.InvariantCultureIgnoreCase.Compare(ai.Newsgroup, newsgroup.Name) == 0)
						{
							indexExists = true;
							break;
						}
					}
				}
				catch (Exception ex)
				{
					Log(string.Format("Error saving article overview for {0}:{1} - {2}", newsgroup.Name, index, ex.Message));
				}

				if ((saved) && (!indexExists))
				{
					try
					{
						// Saving at an explicit number fails when that number is taken in the
						// group; this is logged as a rejection and the copy goes on.
						newsgroupStorage.Save(article, index, storageToken);

						newsgroup.ArticleSaved(null, index);
						// The token is told about the new index before Saved is called, so the
						// store's record of the article includes this group.
						storageToken.Indexes.Add(new ArticleIndex(newsgroup.Name, index));
					}
					catch (Exception)
					{
						Log(string.Format("Article {0} in {1} was rejected - message index is already in use", index, newsgroup.Name));
					}

				}

				CoreService.Current.Storage.Saved(storageToken);
				storageToken.Dispose();
			}
		}

		/// <summary>
		/// Copies each event log entry's message into the upgrade log.
		/// </summary>
		private void EventLog_EntryWritten(object sender, EntryWrittenEventArgs e)
		{
			Log(e.Entry.Message);
		}

		/// <summary>
		/// Converts each module's settings file. Access Control always goes first and is the only
		/// one with /serverusersonly; then the rest follow, the web template goes to every version
		/// 5 server, and the news feed and search folders are copied.
		/// </summary>
		private void SeparateVirtualServerSettings()
		{
			SeparateVirtualServerSettings("Access Control.xml");

			if (_bServerUsersOnly)
				return;

			// Two-name calls read the version 4 file under one name and write the version 5 file
			// under another that differs only in case.
			SeparateVirtualServerSettings("Activity Logging.xml", "Activity logging.xml");
			SeparateVirtualServerSettings("Bandwidth Limiter.xml");
			SeparateVirtualServerSettings("Blogging.xml");
			SeparateVirtualServerSettings("Expiry.xml");
			SeparateVirtualServerSettings("Filtering.xml");
			SeparateVirtualServerSettings("Mail Gateway.xml", "Mail gateway.xml");
			SeparateVirtualServerSettings("Moderation.xml");
			SeparateVirtualServerSettings("BrariZo Core.xml");
			SeparateVirtualServerSettings("News Feeds.xml", "News feeds.xml");
			SeparateVirtualServerSettings("Newsreader Access.xml", "Newsreader access.xml");
			SeparateVirtualServerSettings("Removal.xml");
			SeparateVirtualServerSettings("Web Access.xml", "Web access.xml");

			// The bandwidth settings are converted a second time into Resource Limiter.xml, on top
			// of the copy made above under their own name.
			ConvertSettings("Bandwidth Limiter.xml", "Resource Limiter.xml");

			Log("Copying default web template");
			// Runs after the server ID maps exist; the (root) path is resolved by the version 5
			// server cache for each server.
			foreach (VirtualServer virtualServer in CoreService.Current.VirtualServerCache)
			{
				string webFolder = CoreService.Current.VirtualServerCache.ResolveVirtualPath(virtualServer, @"(root)\Web Site");
				CopyDirectory(Path.Combine(_strBrariZo5InstallPath, "Web Templates\\Default"), webFolder);
			}
			Log("Copied default web template");

			Log("Copying news feed details");
			CopyDirectory(Path.Combine(_strBrariZo4InstallPath, "News Feeds"), Path.Combine(_strBrariZo5InstallPath, "News Feeds"));
			Log("Copied news feed details");

			Log("Copying full text search databases");
			CopyDirectory(Path.Combine(_strBrariZo4InstallPath, "Search"), Path.Combine(_strBrariZo5InstallPath, "Search"));
			Log("Copied full text search databases");
		}

		/// <summary>
		/// Copies a folder tree recursively, overwriting files of the same name and clearing the
		/// read-only flag on each copy. A missing source still leaves an empty destination folder.
		/// </summary>
		private void CopyDirectory(string source, string dest)
		{
			Directory.CreateDirectory(dest);

			if (!Directory.Exists(source))
				return;

			foreach (string filename in Directory.GetFiles(source))
			{
				string destFile = Path.Combine(dest, Path.GetFileName(filename));
				File.Copy(filename, destFile, true);
				File.SetAttributes(destFile, File.GetAttributes(destFile) & ~FileAttributes.ReadOnly);
			}

			// Subfolders are copied after the files at each level, keeping their names.
			foreach (string subfolder in Directory.GetDirectories(source))
				CopyDirectory(subfolder, Path.Combine(dest, Path.GetFileName(subfolder)));
		}

		private void SeparateVirtualServerSettings(string filename)
		{
			SeparateVirtualServerSettings(filename, filename);
		}

		/// <summary>
		/// The version 4 file is read under its own name and written as "<module name>.xml", the
		/// name the core reads; some differ in case only, which matters where file names do.
		/// </summary>
		private void SeparateVirtualServerSettings(string filename, string v5Filename)
		{
			Log("Converting " + Path.GetFileNameWithoutExtension(filename) + " module settings");

			ConvertSettings(filename, v5Filename);

			Log("Converted " + Path.GetFileNameWithoutExtension(filename) + " module settings");
		}

		/// <summary>
		/// Logs around a single call that adds the access control module type to the version 5 core
		/// service.
		/// </summary>
		private void MoveUsersToDatabase()
		{
			Log("Moving user definitions from configuration file to new user database");

			CoreService.Current.AddModule(typeof(LANNEVEL.BrariZo.AccessControl.AccessControlModule));

			Log("Moved user definitions to new user database");
		}

		/// <summary>
		/// Sets the version 4 service's start type to Disabled and saves it; the service is not
		/// stopped or removed here.
		/// </summary>
		private void DisableBrariZo4Service()
		{
			Log("Disabling BrariZo 4 Service");

			Service service = new Service("BrariZo4Svc");
			service.StartType = StartType.Disabled;
			service.Save();

			Log("Disabled BrariZo 4 Service");
		}

		/// <summary>
		/// Shuts down the version 4 server and newsgroup caches, then saves the version 4 database
		/// settings through the live module. Called after a TradIndex copy, before a database
		/// upgrade, and on failure.
		/// </summary>
		private void StopV4()
		{
			Type oVirtualServerCacheTypeV4 = _oCommonAssemblyV4.GetType("LANNEVEL.BrariZo.Common.VirtualServerCache");
			MethodInfo oCacheShutdownMethodV4 = oVirtualServerCacheTypeV4.GetMethod("Shutdown");
			oCacheShutdownMethodV4.Invoke(null, null);
			Type oNewsgroupCacheTypeV4 = _oCommonAssemblyV4.GetType("LANNEVEL.BrariZo.Common.NewsgroupCache");
			MethodInfo oNewsgroupShutdownMethodV4 = oNewsgroupCacheTypeV4.GetMethod("Shutdown");
			oNewsgroupShutdownMethodV4.Invoke(null, null);

			object dbSettings = _oDatabaseTypeV4.GetProperty("Settings").GetValue(_oDatabaseModuleV4, null);
			_oDatabaseSettingsTypeV4.GetMethod("Save").Invoke(dbSettings, null);
		}

		/// <summary>
		/// Shuts down the version 5 core, so the version 5 service can later open the data on its
		/// own.
		/// </summary>
		private void StopV5()
		{
			CoreService.Shutdown();
		}

		/// <summary>
		/// Both names are relative to their install folders. Nothing happens when the version 4
		/// file is missing; otherwise it is copied over any version 5 file of that name and then
		/// split by server.
		/// </summary>
		private void ConvertSettings(string v4Filename, string v5Filename)
		{
			v4Filename = Path.Combine(_strBrariZo4InstallPath, v4Filename);
			v5Filename = Path.Combine(_strBrariZo5InstallPath, v5Filename);

			if (File.Exists(v4Filename))
			{
				File.Copy(v4Filename, v5Filename, true);

				// The check uses the version 4 name; Mail Gateway.xml is written as Mail
				// gateway.xml.
				if (Path.GetFileName(v4Filename) == "Mail Gateway.xml")
					MoveGlobalMailingListsToVirtualServer(v5Filename);

				ExtractVirtualServerSettings(v5Filename);
			}
		}

		/// <summary>
		/// Shows a dialog per global mailing list, so the call is marshalled to the UI thread and
		/// the worker waits until the file is saved. Each list is moved under the chosen server's
		/// ServerSetting.
		/// </summary>
		private void MoveGlobalMailingListsToVirtualServer(string filename)
		{
			if (InvokeRequired)
				Invoke(new OnLog(MoveGlobalMailingListsToVirtualServer), filename);
			else
			{
				XmlDocument settings = new XmlDocument();
				settings.Load(filename);
				// A copy of the list, since each element is moved out of the document below.
				List<XmlElement> nl = new List<XmlElement>(System.Linq.Enumerable.Cast<XmlElement>(settings.SelectNodes(@"/MailGatewaySettings/GlobalLists/Feeds/MailFeed")));
				foreach (XmlElement element in nl)
				{
					using (SelectMailFeedServerForm form = new SelectMailFeedServerForm(element))
					{
						form.ShowDialog(this);
						// The file is split by version 4 ID later, so the chosen server's version 4 ID
						// is written.
						int intServerID = form.SelectedServer.ID;
						// The dialog returns a version 5 server, but the file is still keyed by
						// version 4 IDs; the last map entry with that value wins, and with no
						// entry the version 5 ID is used as it is.
						foreach (KeyValuePair<int, int> mapping in _oVirtualServerIDMappings)
							if (mapping.Value == form.SelectedServer.ID)
								intServerID = mapping.Key;

						XmlElement node = (XmlElement)settings.SelectSingleNode(@"/MailGatewaySettings/Settings/ServerSetting[Server/text()='" + intServerID.ToString() + "']");
						// A server with no settings yet gets a new ServerSetting holding its ID
						// and an empty Feeds element.
						if (node == null)
						{
							node = settings.CreateElement("ServerSetting");

							XmlElement idNode = settings.CreateElement("Server");
							idNode.InnerText = intServerID.ToString();
							node.AppendChild(idNode);

							XmlElement feedsNode = settings.CreateElement("Feeds");
							node.AppendChild(feedsNode);

							settings.SelectSingleNode(@"/MailGatewaySettings/Settings").AppendChild(node);
						}

						// The element is moved, not copied, so it leaves the global lists.
						element.ParentNode.RemoveChild(element);
						settings.SelectSingleNode(@"/MailGatewaySettings/Settings/ServerSetting[Server/text()='" + intServerID.ToString() + "']/Feeds").AppendChild(element);
					}
				}
				settings.Save(filename);
			}
		}

		/// <summary>
		/// Splits one settings file. Children of the root's first element named Shared... are
		/// merged into the one named Global..., then the per-server container is found, each server
		/// entry is written to its own file and converted, and the rest is converted as the main
		/// file.
		/// </summary>
		private void ExtractVirtualServerSettings(string filename)
		{
			XmlDocument settings = new XmlDocument();
			settings.Load(filename);

			// Both elements must exist for the merge; the Shared element is removed afterwards.
			XmlElement serverNode = (XmlElement)settings.SelectSingleNode(@"/*/*[starts-with(local-name(), 'Shared')]");
			XmlElement globalNode = (XmlElement)settings.SelectSingleNode(@"/*/*[starts-with(local-name(), 'Global')]");
			if ((serverNode != null) && (globalNode != null))
			{
				foreach (XmlNode node in serverNode.ChildNodes)
				{
					XmlNode clone = node.CloneNode(true);
					globalNode.AppendChild(clone);
				}

				serverNode.ParentNode.RemoveChild(serverNode);
			}

			// Modules name their per-server container differently, so five paths are tried in
			// order and the first match is used.
			XmlElement outerNode = (XmlElement)settings.SelectSingleNode(@"/*/ServerSettings");
			if (outerNode == null)
				outerNode = (XmlElement)settings.SelectSingleNode(@"/CommonSettings/CertificateSettings");
			if (outerNode == null)
				outerNode = (XmlElement)settings.SelectSingleNode(@"/*/Settings[ServerSetting]");
			if (outerNode == null)
				outerNode = (XmlElement)settings.SelectSingleNode(@"/*/ServerBindings");
			if (outerNode == null)
				outerNode = (XmlElement)settings.SelectSingleNode(@"/*/Limits");
			if (outerNode != null)
			{
				// Each child is one server's settings, with its version 4 ID in an ID or, failing
				// that, a Server child; entries with neither are dropped with the container.
				foreach (XmlElement node in outerNode.ChildNodes)
				{
					XmlElement idNode = (XmlElement)node.SelectSingleNode(@"ID");
					if (idNode == null)
						idNode = (XmlElement)node.SelectSingleNode(@"Server");
					if (idNode != null)
					{
						// int.Parse throws on text that is not a whole number, which aborts the
						// conversion.
						int intVirtualServerIDV4 = int.Parse(idNode.InnerText);

						int intVirtualServerIDV5;
						// For example Server 3 mapped to 7 is rewritten to 7 and saved, with the
						// module's file name, in server 3's root folder.
						if (_oVirtualServerIDMappings.TryGetValue(intVirtualServerIDV4, out intVirtualServerIDV5))
							idNode.InnerText = intVirtualServerIDV5.ToString();

						string strRootPath;
						if (_oVirtualRoots.TryGetValue(intVirtualServerIDV4, out strRootPath))
						{
							// Servers with no known root folder get no file; their entry is lost
							// when the container is removed.
							string strServerFilename = Path.Combine(strRootPath, Path.GetFileName(filename));
							XmlDocument serverSettings = new XmlDocument();
							XmlNode serverNewNode = serverSettings.ImportNode(node, true);
							serverSettings.AppendChild(serverNewNode);
							((XmlElement)serverNewNode).SetAttribute("xmlns:xsi", @"http://www.w3.org/2001/XMLSchema-instance");
							((XmlElement)serverNewNode).SetAttribute("xmlns:xsd", @"http://www.w3.org/2001/XMLSchema");
							// The saved entry becomes the new document's root element, with the
							// xsi and xsd namespace declarations added.
							serverSettings.Save(strServerFilename);

							ConvertVirtualServer(strServerFilename);
						}
					}
				}
				// With the container removed, the main file holds only global settings.
				outerNode.ParentNode.RemoveChild(outerNode);
				settings.Save(filename);
			}

			// Runs whether or not a server container was found.
			ConvertMain(filename);
		}

		/// <summary>
		/// Access Control goes through XsltHelper; every other file uses an embedded stylesheet
		/// named after it, for example Expiry.xml uses the VirtualServer Expiry.xslt resource.
		/// </summary>
		private void ConvertVirtualServer(string filename)
		{
			if (Path.GetFileName(filename) == "Access Control.xml")
			{
				XsltHelper helper = new XsltHelper(_strBrariZo4InstallPath, _strBrariZo5InstallPath, new OnLog(Log));
				helper.ConvertAccessControl(filename);
			}
			else
			{
				string resourceName = "LANNEVEL.BrariZo.Upgrade.Converters.VirtualServer." + Path.GetFileNameWithoutExtension(filename) + ".xslt";

				ConvertSettingsFile(filename, resourceName);
			}
		}

		/// <summary>
		/// Same choice as ConvertVirtualServer but with the Main stylesheets, followed by the
		/// plugin reference check on the result.
		/// </summary>
		private void ConvertMain(string filename)
		{
			if (Path.GetFileName(filename) == "Access Control.xml")
			{
				XsltHelper helper = new XsltHelper(_strBrariZo4InstallPath, _strBrariZo5InstallPath, new OnLog(Log));
				helper.ConvertAccessControl(filename);
			}
			else
			{
				string resourceName = "LANNEVEL.BrariZo.Upgrade.Converters.Main." + Path.GetFileNameWithoutExtension(filename) + ".xslt";

				ConvertSettingsFile(filename, resourceName);
			}

			EnsureBrariZoCommonPluginReferences(filename);
		}

		/// <summary>
		/// Each PluginConfiguration that has at least one ScriptReference but none named
		/// LANNEVEL.Common gets one added. It points to LANNEVEL.Common.dll in the settings file's
		/// own folder.
		/// </summary>
		private void EnsureBrariZoCommonPluginReferences(string filename)
		{
			XmlDocument doc = new XmlDocument();
			doc.Load(filename);
			foreach (XmlElement plugin in doc.SelectNodes("//PluginConfiguration"))
			{
				// Set when the plugin lists any script reference name at all.
				bool hasAccessControlRef = false;
				bool hasLANNEVELCommonRef = false;

				foreach (XmlElement reference in plugin.SelectNodes("References/ScriptReference/Name"))
				{
					hasAccessControlRef = true;

					if (reference.InnerText == "LANNEVEL.Common")
					{
						hasLANNEVELCommonRef = true;
						break;
					}
				}

				if (hasAccessControlRef && !hasLANNEVELCommonRef)
				{
					XmlElement references = (XmlElement)plugin.SelectSingleNode("References");
					XmlElement newReference = doc.CreateElement("ScriptReference");
					references.AppendChild(newReference);

					XmlElement name = doc.CreateElement("Name");
					name.InnerText = "LANNEVEL.Common";
					newReference.AppendChild(name);

					XmlElement filenameNode = doc.CreateElement("FileName");
					filenameNode.InnerText = Path.Combine(Path.GetDirectoryName(filename), "LANNEVEL.Common.dll");
					newReference.AppendChild(filenameNode);
				}
			}
			// The file is saved even when no reference was added.
			doc.Save(filename);
		}

		/// <summary>
		/// Transforms a settings file in place with an embedded XSLT. A missing resource leaves the
		/// file as it was copied. An XsltHelper is passed to the stylesheet as an extension object.
		/// </summary>
		private void ConvertSettingsFile(string filename, string xsltResource)
		{
			using (Stream xsltStream = GetType().Assembly.GetManifestResourceStream(xsltResource))
			{
				if (xsltStream == null)
					return;

				using (XmlReader xsltReader = new XmlTextReader(xsltStream))
				{
					XslCompiledTransform transform = new XslCompiledTransform();
					transform.Load(xsltReader);

					XsltArgumentList arguments = new XsltArgumentList();
					arguments.AddExtensionObject("http://www.newsvendor.example/brarizo/Conversion", new XsltHelper(_strBrariZo4InstallPath, _strBrariZo5InstallPath, new OnLog(Log)));

					// The whole file is read into memory first, because opening it below with
					// FileMode.Create empties it.
					XmlDocument doc = new XmlDocument();
					doc.Load(filename);
					using (XmlReader docReader = new XmlNodeReader(doc))
					{
						// A null encoding makes XmlTextWriter write UTF-8.
						using (Stream settingsStream = new FileStream(filename, FileMode.Create, FileAccess.Write))
						{
							using (XmlWriter settingsWriter = new XmlTextWriter(settingsStream, null))
							{
								transform.Transform(docReader, arguments, settingsWriter, null);
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Once the finished page is shown, going back into the conversion pages is blocked.
		/// </summary>
		private void finishedPanel_VisibleChanged(object sender, EventArgs e)
		{
			backButton.Enabled = false;
		}

		/// <summary>
		/// Also closes the upgrade log and clears the field, so a second Dispose does not close it
		/// again.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}

			if (_oLogWriter != null)
			{
				_oLogWriter.Close();
				_oLogWriter = null;
			}

			base.Dispose(disposing);
		}

		/// <summary>
		/// Control group messages are only skipped in the TradIndex copy, so the option is disabled
		/// when that path is not chosen.
		/// </summary>
		private void tradIndexCheckBox_CheckedChanged(object sender, EventArgs e)
		{
			copyControlMessagesCheckBox.Enabled = tradIndexCheckBox.Checked;
		}
	}
}
