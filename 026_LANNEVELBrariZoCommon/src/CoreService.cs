/*
 * Acts as the single remoted hub of the news server. It loads and licenses plug-in modules and
 * storage back ends, and reads and writes their XML settings. It routes each client connection and
 * command through the loaded modules and records errors in the event log. Modules are created in
 * AddModule and kept in a list, plus two priority-sorted lists that ProcessCommand walks. The
 * running virtual servers and the connection count are also shared state, used by the connect and
 * disconnect calls and the start and stop calls. Current creates the instance lazily. Shutdown
 * stops the servers, saves settings, shuts down the caches and disposes storage.
 */
namespace LANNEVEL.BrariZo.Common
{
    using System;
    using System.Collections;
    using System.Collections.Generic;

    using System.Diagnostics;
    using System.IO;
    using System.Reflection;
    using System.Security.Principal;
    using System.Threading;
    using System.Xml;
    using System.Xml.Serialization;
    using LANNEVEL.Common.Collections;
    using LANNEVEL.Common.Net;

    /// <summary>
    /// Implements the operations of the NNTP service
    /// </summary>
    public class CoreService : MarshalByRefObject
    {
        private IStorage _oStorage;
        /// <summary>
        /// Every loaded IModuleServer, in load order; they are notified of connections and server
        /// start and stop in this order.
        /// </summary>
        private IList<IModuleServer> _oModules;
        /// <summary>
        /// Every module type that passed AddModule's attribute and duplicate checks, whether or not
        /// it later passed licensing. LicenceStatus and UninstallModule read it.
        /// </summary>
        private IList<Type> _oUnlicencedModules;
        private IList<IStorage> _oAvailableStorageTypes;
        /// <summary>
        /// Modules with a BeforePriority above zero, kept sorted by ascending priority for the
        /// BeforeExecuteCommand pass.
        /// </summary>
        private List<ModulePriority> _oModulesBeforeOrder;
        /// <summary>
        /// Modules with an AfterPriority above zero, kept sorted by ascending priority for the
        /// AfterExecuteCommand pass.
        /// </summary>
        private List<ModulePriority> _oModulesAfterOrder;
        private IList<VirtualServer> _oRunningServers;
        /// <summary>
        /// Cap on simultaneous clients. It starts unlimited, and IsLicensed passes it by ref to the
        /// licence check, which can change it.
        /// </summary>
        private long _lMaxConnections;
        /// <summary>
        /// Changed only through Interlocked, because connect and disconnect calls can arrive on
        /// different threads.
        /// </summary>
        private long _lCurrentConnections;
        private Licenses _oLicenses;
        private EventLog _oEventLog;
        private PerformanceCounter _oTotalClientsCounter;
        private PerformanceCounter _oRecentClientsCounter;
        private bool _bShuttingDown;

        /// <summary>
        /// Holds a module's settings only while AddModule is loading them, so GetModuleSettings can
        /// find them before the module is in any list.
        /// </summary>
        private IDictionary<Type, ModuleSettings> _oLoadingSettings;

        private CoreService()
        {
            _oModules = new List<IModuleServer>();
            _oAvailableStorageTypes = new List<IStorage>();
            _oUnlicencedModules = new List<Type>();
            _oModulesBeforeOrder = new List<ModulePriority>();
            _oModulesAfterOrder = new List<ModulePriority>();
            _oRunningServers = new List<VirtualServer>();
            _oLoadingSettings = new Dictionary<Type, ModuleSettings>();
            
            _lMaxConnections = Int64.MaxValue;
            _lCurrentConnections = 0;

            // The "BrariZo Clients" counters opened below must already exist;
            // CreateCounterCategories makes them.
            _oEventLog = new EventLog("BrariZo", ".", "BrariZo");
            _oTotalClientsCounter = new PerformanceCounter("BrariZo Clients", "Connected clients", false);
            _oRecentClientsCounter = new PerformanceCounter("BrariZo Clients", "New clients/sec", false);
            // The connected-clients counter is reset to zero at construction, so a count left from
            // an earlier process is not carried over.
            _oTotalClientsCounter.RawValue = 0;
        }

        /// <summary>
        /// Returning null gives the remoted object a lease that never expires, so it stays alive as
        /// long as its application domain.
        /// </summary>
        public override object InitializeLifetimeService()
        {
            return null;
        }

        public Licenses InstalledLicenses
        {
            get
            {
                if (_oLicenses == null)
                {
                    _oLicenses = new Licenses();
                }
                return _oLicenses;
            }
        }

        /// <summary>
        /// Reports only types carrying exactly one BrariZoModuleAttribute; the others are skipped.
        /// </summary>
        public LicenceStatus[] LicenceStatus
        {
            get
            {
                ArrayList oList = new ArrayList();
                foreach (Type oModule in _oUnlicencedModules)
                {
                    object[] oAttributes = oModule.GetCustomAttributes(typeof(BrariZoModuleAttribute), false);
                    BrariZoModuleAttribute oAttribute;
                    string strModuleName;
                    long lMaxClients;
                    if (oAttributes.Length == 1)
                    {
                        oAttribute = (BrariZoModuleAttribute)oAttributes[0];
                        strModuleName = oAttribute.Name;
                        // The count starts unlimited and the licence check may lower it through
                        // the ref argument; the result is reported as MaxClients.
                        lMaxClients = Int64.MaxValue;
                        LicenceStatus oStatus;
                        oStatus.Module = strModuleName;
                        oStatus.Licenced = InstalledLicenses.IsLicensed(oModule, ref lMaxClients);
                        oStatus.MaxClients = lMaxClients;
                        oStatus.Expires = InstalledLicenses.GetTrialExpiry(oModule);
                        oList.Add(oStatus);
                    }
                }
                return (LicenceStatus[])oList.ToArray(typeof(LicenceStatus));
            }
        }

        /// <summary>
        /// A licensed module returns true and may change _lMaxConnections through the ref argument.
        /// An unlicensed module with a trial expiry other than DateTime.MinValue logs a warning and
        /// also returns true. Otherwise an error is logged and false returned. An exception in the
        /// check is logged and gives false.
        /// </summary>
        private bool IsLicensed(Type module, string name)
        {
            try
            {
                if (_oLicenses == null)
                {
                    _oLicenses = new Licenses();
                }
                if (_oLicenses.IsLicensed(module, ref _lMaxConnections))
                {
                    return true;
                }
                DateTime dtTrial = _oLicenses.GetTrialExpiry(module);
                if (dtTrial != DateTime.MinValue)
                {
                    LogError(String.Format("{0} module is unlicensed - the trial period will expire at {1}", name, dtTrial), 
                        EventLogEntryType.Warning, FailureTypes.ModuleExpiry, FailureCategories.ServerAdmin);
                    return true;
                }
                LogError(String.Format("{0} module is unlicensed - module will not be loaded", name), 
                    EventLogEntryType.Error, FailureTypes.ModuleLoadError, FailureCategories.ServerAdmin);
            }
            catch (Exception e)
            {
                LogError(String.Format("Could not license module {0} - {1}", module.Name, e.Message),
                    EventLogEntryType.Error, FailureTypes.ModuleLoadError, FailureCategories.SystemError);
            }
            return false;
        }

        #region Modules
        /// <summary>
        /// Expects exactly one BrariZoModuleAttribute on the type; with none the array index throws.
        /// </summary>
        public string GetSettingsFilename(Type module)
        {
            object[] oAttributes = module.GetCustomAttributes(typeof(BrariZoModuleAttribute), false);
            BrariZoModuleAttribute oAttribute = (BrariZoModuleAttribute)oAttributes[0];
            string strModuleName = oAttribute.Name;
            // The settings file is named after the attribute's Name, not the type. For example,
            // Name "Auth" gives Auth.xml in Modules.InstallPath.
            return Path.Combine(Modules.InstallPath, strModuleName + ".xml");
        }

        /// <summary>
        /// Only a type that is an IModuleServer or an IStorage and has exactly one
        /// BrariZoModuleAttribute is accepted. A type already loaded in either list is ignored. The
        /// type is recorded before licensing, so it shows in LicenceStatus even if it is then
        /// refused. Modules marked Basic skip the licence check.
        /// </summary>
        public void AddModule(Type module)
        {
            if (!typeof(IModuleServer).IsAssignableFrom(module) &&
                !typeof(IStorage).IsAssignableFrom(module))
            {
                return;
            }
            object[] oAttributes = module.GetCustomAttributes(typeof(BrariZoModuleAttribute), false);
            if (oAttributes.Length != 1)
            {
                return;
            }
            BrariZoModuleAttribute oAttribute = (BrariZoModuleAttribute)oAttributes[0];
            lock (_oModules)
            {
                foreach (IModuleServer oModule in _oModules)
                {
                    if (oModule.GetType() == module)
                    {
                        return;
                    }
                }
                foreach (IStorage oStorage in _oAvailableStorageTypes)
                {
                    if (oStorage.GetType() == module)
                    {
                        return;
                    }
                }
            }
            _oUnlicencedModules.Add(module);
            if (!oAttribute.Basic && !IsLicensed(module, oAttribute.Name))
            {
                return;
            }
            
            IModuleServer oModuleServer = null;
            IStorage oStorageModule = null;

            if (typeof(IModuleServer).IsAssignableFrom(module))
            {
                oModuleServer = (IModuleServer)Activator.CreateInstance(module);
            }
            else
            {
                oStorageModule = (IStorage)Activator.CreateInstance(module);
            }
            string strSettingsFilename = GetSettingsFilename(module);
            if (oModuleServer != null)
            {
                // The settings are registered before deserializing and Load, so code that calls
                // GetModuleSettings during loading finds this instance.
                _oLoadingSettings[module] = oModuleServer.Settings;
                if (oModuleServer.Settings.GlobalSettings != null)
                {
                    // The global XML file replaces the default object only if it exists and
                    // parses; otherwise the defaults built by the module are kept.
                    oModuleServer.Settings.GlobalSettings = (ModuleSetting)Deserialize(oModuleServer.Settings.GlobalSettings.GetType(),
                        strSettingsFilename, oModuleServer.Settings.GlobalSettings);
                }
                foreach (VirtualServer oServer in VirtualServerCache)
                {
                    if (oModuleServer.Settings[oServer] != null)
                    {
                        // Each virtual server reads a file of the same name from its own
                        // VirtualPath, for example VirtualPath\Auth.xml, and only for servers the
                        // module already gives a setting object.
                        oModuleServer.Settings[oServer] = (ModuleSetting)Deserialize(oModuleServer.Settings[oServer].GetType(),
                            Path.Combine(oServer.VirtualPath, Path.GetFileName(strSettingsFilename)), oModuleServer.Settings[oServer]);
                    }
                }
                oModuleServer.Settings.Load();
				
															
                // A module loaded after servers have started is told about each running server, so
                // it is in the same state as modules loaded at startup.
                lock (_oRunningServers)
                {
                    foreach (VirtualServer oServer in _oRunningServers)
                    {
                        oModuleServer.ServerStarted(oServer);
                    }
                }
 
				lock (_oModules)
				{
					_oModules.Add(oModuleServer);
				
					// A priority of zero or less leaves the module out of that pass, so
					// ProcessCommand never calls its Before or After hook.
					if (oAttribute.BeforePriority > 0)
					{
						_oModulesBeforeOrder.Add(new ModulePriority(oModuleServer, oAttribute.BeforePriority));
						// The list is sorted again after every add, so lower priority numbers
						// always run first. List.Sort is not stable, so equal priorities may run
						// in any order.
						_oModulesBeforeOrder.Sort();
					}
					if (oAttribute.AfterPriority > 0)
					{
						_oModulesAfterOrder.Add(new ModulePriority(oModuleServer, oAttribute.AfterPriority));
						_oModulesAfterOrder.Sort();
					}
				}
            }
            else
            {
                _oLoadingSettings[module] = oStorageModule.Settings;
                if (oStorageModule.Settings.GlobalSettings != null)
                {
                    oStorageModule.Settings.GlobalSettings = (ModuleSetting)Deserialize(oStorageModule.Settings.GlobalSettings.GetType(), 
                        strSettingsFilename, oStorageModule.Settings.GlobalSettings);
                }
                oStorageModule.Settings.Load();
                _oAvailableStorageTypes.Add(oStorageModule);
            }
            // Once the module is in its list, GetModuleSettings finds it there, and the temporary
            // entry is dropped.
            _oLoadingSettings.Remove(module);
        }

        /// <summary>
        /// Registers the first exported class in the assembly that has one BrariZoModuleAttribute
        /// and is a module or storage type; an assembly that fails to load is ignored.
        /// </summary>
        public void InstallModule(string fileName)
        {
            Type typeModule = null;
            try
            {
                Assembly oAssembly = Assembly.LoadFile(fileName);
                foreach (Type oType in oAssembly.GetExportedTypes())
                {
                    if (typeof(IModuleServer).IsAssignableFrom(oType) ||
                        typeof(IStorage).IsAssignableFrom(oType))
                    {
                        if (oType.IsClass)
                        {
                            object[] oAttributes = oType.GetCustomAttributes(typeof(BrariZoModuleAttribute), false);
                            if (oAttributes.Length == 1)
                            {
                                typeModule = oType;
                                break;
                            }
                        }
                    }
                }
            }
            catch (Exception)
            {
                // Not a valid assembly
                return;
            }
            if (typeModule == null)
            {
                return;
            }
            // Stores the assembly path under the type with a null key, then sets Enabled to 1,
            // before the module is added.
            Module.SetModuleSetting(typeModule, null, fileName);
            Module.SetModuleSetting(typeModule, "Enabled", 1);
            BrariZoModuleAttribute oAttribute = (BrariZoModuleAttribute)typeModule.GetCustomAttributes(
                typeof(BrariZoModuleAttribute), false)[0];

            // A trial is created only when no setting under the module's name exists yet. Its
            // expiry is 30 days from now, in sortable "s" date text, Base64 encoded over ASCII.
            if (Module.GetModuleSetting(null, oAttribute.Name) == null)
            {
                DateTime dtTrial = DateTime.Now + TimeSpan.FromDays(30);
                string strTrial = Convert.ToBase64String(System.Text.Encoding.ASCII.GetBytes(dtTrial.ToString("s")));
                Module.SetModuleSetting(null, oAttribute.Name, strTrial);
            }

            AddModule(typeModule);
        }

        /// <summary>
        /// Takes the type out of every list under the _oModules lock. Each loop stops at its first
        /// match, which is needed because removing while enumerating would make the next step
        /// throw.
        /// </summary>
        public void DeleteModule(Type module)
        {
            lock (_oModules)
            {
                _oUnlicencedModules.Remove(module);
                foreach (IModuleServer oModule in _oModules)
                {
                    if (oModule.GetType() == module)
                    {
                        _oModules.Remove(oModule);
                        break;
                    }
                }
                foreach (IStorage oStorage in _oAvailableStorageTypes)
                {
                    if (oStorage.GetType() == module)
                    {
                        _oAvailableStorageTypes.Remove(oStorage);
                        break;
                    }
                }
				
				foreach (ModulePriority oPriority in _oModulesBeforeOrder)
				{
					if (oPriority.Module.GetType() == module)
					{
						_oModulesBeforeOrder.Remove(oPriority);
						break;
					}
				}
				foreach (ModulePriority oPriority in _oModulesAfterOrder)
				{
					if (oPriority.Module.GetType() == module)
					{
						_oModulesAfterOrder.Remove(oPriority);
						break;
					}
				}
            }
        }

        /// <summary>
        /// Finds the first recorded type whose attribute Name matches, unloads it and sets its
        /// Enabled setting to 0. A name with no match does nothing.
        /// </summary>
        public void UninstallModule(string module)
        {
            foreach (Type type in _oUnlicencedModules)
            {
                object[] oAttributes = type.GetCustomAttributes(typeof(BrariZoModuleAttribute), false);
                string strName = ((BrariZoModuleAttribute)oAttributes[0]).Name;
                if (strName == module)
                {
                    this.DeleteModule(type);
                    Module.SetModuleSetting(type, "Enabled", 0);
                    break;
                }
            }
        }

        /// <summary>
        /// Saves every loaded IModuleServer. Storage modules are not included in this loop.
        /// </summary>
        public void SaveSettings()
        {
            foreach (IModuleServer module in _oModules)
            {
                SaveSettings(module.Settings);
            }
        }

        /// <summary>
        /// Matches by settings type rather than by instance, and saves the first loaded module
        /// whose settings class is the same.
        /// </summary>
        public void SaveSettings(ModuleSettings settings)
        {
            if (settings == null)
            {
                return;
            }
            foreach (IModuleServer module in _oModules)
            {
                if (module.Settings.GetType() == settings.GetType())
                {
                    SaveSettings(module.GetType(), module.Settings);
                    return;
                }
            }
        }

        public void SaveSettings(Type moduleType)
        {
            ModuleSettings oSettings = GetModuleSettings(moduleType);
            if (oSettings != null)
            {
                SaveSettings(moduleType, oSettings);
            }
        }

        public void SaveSettings(Type moduleType, VirtualServer server)
        {
            ModuleSettings oSettings = GetModuleSettings(moduleType);
            // Saves only when the module's settings define this server.
            if (oSettings != null && oSettings.DefinesServer(server))
            {
                SaveSettings(moduleType, oSettings, server);
            }
        }

        /// <summary>
        /// Under a lock on the settings object, Save is called, every XML file is written, then
        /// Load is called, so writers to the same settings object wait for the whole sequence.
        /// </summary>
        private void SaveSettings(Type moduleType, ModuleSettings moduleSettings)
        {
            lock (moduleSettings)
            {
                moduleSettings.Save();
                QuickSaveSettings(moduleType, moduleSettings);
                moduleSettings.Load();
            }
        }

        private void SaveSettings(Type moduleType, ModuleSettings moduleSettings, VirtualServer server)
        {
            ModuleSetting setting = moduleSettings[server];
            lock (moduleSettings)
            {
                setting.Save();
                QuickSaveSettings(moduleType, moduleSettings, server);
                setting.Load();
            }
        }

        /// <summary>
        /// Writes the global file and then one file per cached virtual server, reusing the same
        /// file name in each server's VirtualPath.
        /// </summary>
        public void QuickSaveSettings(Type moduleType, ModuleSettings moduleSettings)
        {
            lock (moduleSettings)
            {
                QuickSaveSettings(moduleType, moduleSettings, null);
                if (VirtualServerCache != null)
                {
                    foreach (VirtualServer server in VirtualServerCache)
                    {
                        QuickSaveSettings(moduleType, moduleSettings, server);
                    }
                }
            }
        }

        public void QuickSaveSettings(Type moduleType, ModuleSettings moduleSettings, VirtualServer server)
        {
            string strFile = GetSettingsFilename(moduleType);
            if (server == null)
            {
                Serialize(moduleSettings.GlobalSettings, strFile);
            }
            else
            {
                // Serialize skips a null value, so a server with no per-server setting gets no
                // file.
                Serialize(moduleSettings[server], Path.Combine(server.VirtualPath, Path.GetFileName(strFile)));
            }
        }

        private void Serialize(object value, string filename)
        {
            if (value == null)
            {
                return;
            }
            lock (value)
            {
                // The XML goes to a side file first, for example Auth.xml.new. The old file is
                // deleted and the new one renamed only after serialization has finished.
                using (StreamWriter oWriter = new StreamWriter(filename + ".new"))
                {
                    XmlSerializer oSerializer = new XmlSerializer(value.GetType());
                    oSerializer.Serialize(oWriter, value);
                }
                if (File.Exists(filename))
                {
                    File.Delete(filename);
                }
                File.Move(filename + ".new", filename);
            }
        }

        /// <summary>
        /// Returns def if the file is missing or fails to parse; a parse failure is also logged.
        /// DTDs are refused and no resolver is set, so the file cannot pull in external content.
        /// </summary>
        private object Deserialize(Type type, string filename, object def)
        {
            if (!File.Exists(filename))
            {
                return def;
            }
            try
            {
                using (StreamReader oReader = new StreamReader(filename))
                {
                    XmlReaderSettings oReaderSettings = new XmlReaderSettings();
                    oReaderSettings.DtdProcessing = DtdProcessing.Prohibit;
                    oReaderSettings.XmlResolver = null;
                    using (XmlReader oXmlReader = XmlReader.Create(oReader, oReaderSettings))
                    {
                        XmlSerializer oSerializer = new XmlSerializer(type);
                        return oSerializer.Deserialize(oXmlReader);
                    }
                }
            }
            catch (Exception e)
            {
                LogError("Error loading settings from file " + filename + " - " + e.ToString(),
                    EventLogEntryType.Error, FailureTypes.ModuleLoadError, FailureCategories.ServerAdmin);
            }
            return def;
        }
        #endregion

        #region Server events
        public ResponseData ConnectUser(ConnectionData connection)
        {
            // The count is raised before the check, so the caller that takes it over the cap gets
            // null instead of a response.
            if (Interlocked.Increment(ref _lCurrentConnections) > _lMaxConnections)
            {
                return null;
            }

            _oTotalClientsCounter.Increment();
            _oRecentClientsCounter.Increment();

            // The connection joins its virtual server's list before modules are told, so modules
            // see it listed.
            if (connection.VirtualServer != null)
            {
                connection.VirtualServer.Connections.Add(connection);
            }

            ResponseData oResponse = new ResponseData();
            // Every module writes into the same ResponseData, in load order, so a later module can
            // override an earlier one's response.
            foreach (IModuleServer module in _oModules)
            {
                module.UserConnected(connection, oResponse);
            }
            return oResponse;
        }

        public void ProcessCommand(ConnectionData connection)
        {
            // Sets the thread's current virtual server first, so code reached from the module
            // hooks can read VirtualServer.ThreadCurrent.
            VirtualServer.ThreadCurrent = connection.VirtualServer;
            try
            {
                // All Before hooks run in ascending priority, then all After hooks. Priorities 2
                // and 5, for example, run 2 then 5 in each pass.
                foreach (ModulePriority priority in _oModulesBeforeOrder)
                {
                    priority.Module.BeforeExecuteCommand(connection);
                }
                foreach (ModulePriority priority in _oModulesAfterOrder)
                {
                    priority.Module.AfterExecuteCommand(connection);
                }
            }
            catch (System.Threading.ThreadAbortException)
            {
            }
            catch (Exception e)
            {
                LogUnexpectedError(e);
                // Any other exception is logged and the client gets an internal error response
                // instead of the exception.
                connection.CurrentResponse.ResponseCode = ResponseCode.InternalError;
            }
        }

        /// <summary>
        /// Modules are told before the connection leaves its server list, and the connection count
        /// and counter drop last, in the reverse order of ConnectUser.
        /// </summary>
        public void DisconnectUser(ConnectionData connection)
        {
            foreach (IModuleServer module in _oModules)
            {
                module.UserDisconnected(connection);
            }

            if (connection.VirtualServer != null)
            {
                connection.VirtualServer.Connections.Remove(connection);
            }

            Interlocked.Decrement(ref _lCurrentConnections);
            _oTotalClientsCounter.Decrement();
        }

        /// <summary>
        /// Modules are told before the server joins _oRunningServers, so a module loading at the
        /// same time in AddModule does not get a second ServerStarted for it.
        /// </summary>
        internal void StartServer(VirtualServer server)
        {
            foreach (IModuleServer module in _oModules)
            {
                module.ServerStarted(server);
            }
            LogError(String.Format("Started virtual server {0}", server.Name),
                EventLogEntryType.Information, FailureTypes.ServerStart, FailureCategories.ServerAdmin);
            lock (_oRunningServers)
            {
                _oRunningServers.Add(server);
            }
        }

        /// <summary>
        /// The server leaves _oRunningServers only after modules are told, so a module added after
        /// this point is not told about it.
        /// </summary>
        internal void StopServer(VirtualServer server)
        {
            foreach (IModuleServer module in _oModules)
            {
                module.ServerStopped(server);
            }
            LogError(String.Format("Stopped virtual server {0}", server.Name),
                EventLogEntryType.Information, FailureTypes.ServerStop, FailureCategories.ServerAdmin);
            lock (_oRunningServers)
            {
                _oRunningServers.Remove(server);
            }
        }

        /// <summary>
        /// Parses the whole file as one article for the main virtual server and saves it through an
        /// internal connection. The import flag picks NewsArticleSaveOptions.Import; otherwise the
        /// plain save is used. The reader is closed even if parsing or saving throws.
        /// </summary>
        public void ImportArticleFromFile(string fileName, bool import)
        {
            StreamReader oReader = new StreamReader(fileName);
            try
            {
                string strArticle = oReader.ReadToEnd();
                NewsArticle oArticle = new NewsArticle(VirtualServerCache.MainServer, strArticle);

                ConnectionData oData = ConnectionData.CreateInternalConnection();
                if (import)
                {
                    oArticle.Save(oData, NewsArticleSaveOptions.Import);
                }
                else
                {
                    oArticle.Save(oData);
                }
            }
            finally
            {
                oReader.Close();
            }
        }
        #endregion

        #region Logging
        /// <summary>
        /// Every failure to write the log is swallowed, so logging never throws to the caller. The
        /// failure type becomes the event ID and the category is cast to short.
        /// </summary>
        public void LogError(string error, EventLogEntryType type, FailureTypes id, FailureCategories category)
        {
            try
            {
                lock (_oEventLog)
                {
                    _oEventLog.WriteEntry(error, type, (int)id, (short)category);
                }
            }
            catch { }
        }

        public void LogUnexpectedError(Exception e)
        {
            try
            {
                if (e is ThreadAbortException)
                {
                    return;
                }
                // The full exception text, with its stack, is stored as raw ASCII event data. The
                // message line shows only the type name and message.
                byte[] bytDetail = System.Text.Encoding.ASCII.GetBytes(e.ToString());
                lock (_oEventLog)
                {
                    _oEventLog.WriteEntry(String.Format("Unexpected error - {0}\r\n{1}", e.GetType().FullName, e.Message),
                        EventLogEntryType.Error, 6, 0, bytDetail);
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Thread aborts and AppDomainUnloadedException are ignored. Other Exception objects go to
        /// LogUnexpectedError. For a non-Exception object, the message gets the event-args type and
        /// text and the current stack trace, and each part is added only if building it does not
        /// throw.
        /// </summary>
        public void LogUnhandledException(object sender, System.UnhandledExceptionEventArgs e)
        {
            if (e.ExceptionObject is Exception)
            {
                if (e.ExceptionObject is ThreadAbortException)
                {
                    /* Ignore thread aborts */
                    return;
                }
                // Some common useless exceptions that aren't actual bugs
                else if (e.ExceptionObject is AppDomainUnloadedException)
                {
                    return;
                }
                LogUnexpectedError((Exception)e.ExceptionObject);
                return;
            }
            string strError = "Unexpected error";
            if (e != null)
            {
                strError = strError + " - " + e.GetType().FullName;
                try
                {
                    strError = strError + "\r\n" + e.ToString();
                }
                catch { }
            }
            try
            {
                StackTrace stack = new StackTrace(true);
                strError = strError + "\r\n" + stack.ToString();
            }
            catch { }
            LogError(strError, EventLogEntryType.Error, FailureTypes.UnexpectedError, FailureCategories.SystemError);
        }
        #endregion

        #region Email
        public void SendMail(string to, string message)
        {
            // A Date header line is put before the raw message text, which is passed on to SendRaw
            // with the configured from address.
            message = string.Format("Date: {0}\r\n", DateTimeTZ.Now) + message;
            Smtp oClient = new Smtp(CommonSettings.Current.SMTPServer, CommonSettings.Current.SMTPPort,
                CommonSettings.Current.SMTPUsername, CommonSettings.Current.SMTPPassword);
            oClient.SendRaw(CommonSettings.Current.SMTPFromAddress, to, null, message);
        }

        public void SendMail(string to, string subject, string body)
        {
            SendMail(CommonSettings.Current.SMTPFromAddress, to, subject, body);
        }

        /// <summary>
        /// The from argument is set on the message. The configured SMTPFromAddress is also passed
        /// to Send as a separate argument.
        /// </summary>
        public void SendMail(string from, string to, string subject, string body)
        {
            System.Web.Mail.MailMessage oMessage = new System.Web.Mail.MailMessage();
            oMessage.From = from;
            oMessage.To = to;
            oMessage.Subject = subject;
            oMessage.Body = body;

            Smtp oClient = new Smtp(CommonSettings.Current.SMTPServer, CommonSettings.Current.SMTPPort,
                CommonSettings.Current.SMTPUsername, CommonSettings.Current.SMTPPassword);
            oClient.Send(oMessage, CommonSettings.Current.SMTPFromAddress);
        }
        #endregion

        #region Simple properties
        private static CoreService _oCurrent;
        /// <summary>
        /// Creates the performance counter categories, as InstallUtil installperf makes them, when
        /// they are missing. Mono keeps them per process, so a program that runs the core makes
        /// them before it first uses Current.
        /// </summary>
        public static void CreateCounterCategories()
        {
            if (!PerformanceCounterCategory.Exists("BrariZo Clients"))
            {
                CounterCreationDataCollection ccdc = new CounterCreationDataCollection();
                ccdc.Add(new CounterCreationData("Connected clients", "Number of currently connected clients", PerformanceCounterType.NumberOfItems32));
                ccdc.Add(new CounterCreationData("New clients/sec", "Number of clients connecting per second", PerformanceCounterType.RateOfCountsPerSecond32));
                ccdc.Add(new CounterCreationData("Articles read/sec", "Number of articles per second read by clients", PerformanceCounterType.RateOfCountsPerSecond32));
                ccdc.Add(new CounterCreationData("Articles posted/sec", "Number of articles per second posted by clients", PerformanceCounterType.RateOfCountsPerSecond32));
                PerformanceCounterCategory.Create("BrariZo Clients", "Provides information about clients connected to the server", PerformanceCounterCategoryType.SingleInstance, ccdc);
            }

            if (!PerformanceCounterCategory.Exists("BrariZo Feeds"))
            {
                CounterCreationDataCollection ccdc = new CounterCreationDataCollection();
                ccdc.Add(new CounterCreationData("Pull feed bytes/sec", "Number of bytes per second transferred through a pull feed", PerformanceCounterType.RateOfCountsPerSecond32));
                ccdc.Add(new CounterCreationData("Pull feed articles/sec", "Number of articles per second transferred through a pull feed", PerformanceCounterType.RateOfCountsPerSecond32));
                ccdc.Add(new CounterCreationData("Push feed bytes/sec", "Number of bytes per second transferred through a push feed", PerformanceCounterType.RateOfCountsPerSecond32));
                ccdc.Add(new CounterCreationData("Push feed articles/sec", "Number of articles per second transferred through a push feed", PerformanceCounterType.RateOfCountsPerSecond32));
                PerformanceCounterCategory.Create("BrariZo Feeds", "Provides throughput information about news feeds", PerformanceCounterCategoryType.MultiInstance, ccdc);
            }
        }

        /// <summary>
        /// The getter creates the instance lazily with no locking. The setter first stops and
        /// discards any existing instance through Shutdown.
        /// </summary>
        public static CoreService Current
        {
            get
            {
                if (_oCurrent == null)
                {
                    _oCurrent = new CoreService();
                }
                return _oCurrent;
            }
            set
            {
                Shutdown();
                _oCurrent = value;
            }
        }

        public static void Shutdown()
        {
            if (_oCurrent != null)
            {
                _oCurrent.Stop();
                _oCurrent = null;
            }
        }

        /// <summary>
        /// Sets ShuttingDown first, then stops each server before saving settings. The caches are
        /// shut down and storage disposed last.
        /// </summary>
        private void Stop()
        {
            _bShuttingDown = true;
            if (VirtualServerCache != null) 
            {
                foreach (VirtualServer server in VirtualServerCache)
                {
                    server.Stop();
                }
            }
            SaveSettings();
            NewsgroupCache.Shutdown();
            VirtualServerCache.Shutdown();
            if (Storage != null)
            {
                Storage.Dispose();
            }
        }

        public bool ShuttingDown
        {
            get
            {
                return _bShuttingDown;
            }
        }

        public IStorage Storage
        {
            get
            {
                return _oStorage;
            }
            // Replacing storage shuts down both caches before the swap. With new storage, the
            // caches restart and every cached virtual server is started.
            set
            {
                if (_oStorage != null)
                {
                    VirtualServerCache.Shutdown();
                    NewsgroupCache.Shutdown();
                }
                _oStorage = value;
                if (_oStorage != null)
                {
                    VirtualServerCache.Startup();
                    NewsgroupCache.Startup();
                    foreach (VirtualServer server in VirtualServerCache)
                    {
                        server.Start();
                    }
                }
            }
        }

        public VirtualServerCache VirtualServerCache
        {
            get
            {
                return VirtualServerCache.Current;
            }
        }

        public NewsgroupCache NewsgroupCache
        {
            get
            {
                return NewsgroupCache.Current;
            }
        }

        public SearchEngine SearchEngine
        {
            get
            {
                return SearchEngine.Current;
            }
        }

        public IModuleServer GetModule(Type type)
        {
            foreach (IModuleServer module in _oModules)
            {
                if (module.GetType() == type)
                {
                    return module;
                }
            }
            return null;
        }

        /// <summary>
        /// Looks up loaded modules first, then storage modules, then settings still being loaded by
        /// AddModule. Returns null if none of these has the type.
        /// </summary>
        public ModuleSettings GetModuleSettings(Type type)
        {
            IModuleServer module = GetModule(type);
            if (module != null)
            {
                return module.Settings;
            }
            foreach (IStorage storage in _oAvailableStorageTypes)
            {
                if (storage.GetType() == type)
                {
                    return storage.Settings;
                }
            }
            // For modules currently loading
            ModuleSettings settings;
            if (_oLoadingSettings.TryGetValue(type, out settings))
            {
                return settings;
            }
            return null;
        }

        public ModuleSettings[] GetModuleSettings()
        {
            List<ModuleSettings> oSettings = new List<ModuleSettings>();
            foreach (IModuleServer module in _oModules)
            {
                oSettings.Add(module.Settings);
            }
            foreach (IStorage storage in _oAvailableStorageTypes)
            {
                oSettings.Add(storage.Settings);
            }
            return oSettings.ToArray();
        }

        public Type[] StorageModules
        {
            get
            {
                List<Type> oStorage = new List<Type>();
                foreach (IStorage storage in _oAvailableStorageTypes)
                {
                    oStorage.Add(storage.GetType());
                }
                return oStorage.ToArray();
            }
        }

        public string StorageModule
        {
            get
            {
                return this.Storage.GetType().FullName;
            }
            // The value is matched against each available storage type's full name. The first
            // match becomes Storage and is saved as the selected type; an unknown name changes
            // nothing.
            set
            {
                foreach (IStorage storage in _oAvailableStorageTypes)
                {
                    if (storage.GetType().FullName == value)
                    {
                        this.Storage = storage;
                        Modules.SelectedStorageType = value;
                        break;
                    }
                }
            }
        }
        #endregion

        /// <summary>
        /// Stores a module and its priority in the module order
        /// </summary>
        private class ModulePriority : IComparable
        {
            private IModuleServer _oModule;
            private int _iPriority;

            public ModulePriority(IModuleServer module, int priority)
            {
                _oModule = module;
                _iPriority = priority;
            }

            public IModuleServer Module
            {
                get
                {
                    return _oModule;
                }
            }

            public int Priority
            {
                get
                {
                    return _iPriority;
                }
            }

            /// <summary>
            /// Compares by priority only, so ascending sort puts lower numbers first. Any other
            /// object compares as equal.
            /// </summary>
            public int CompareTo(object obj)
            {
                if (obj is ModulePriority)
                {
                    return Priority.CompareTo(((ModulePriority)obj).Priority);
                }
                return 0;
            }
        }
    }
}
