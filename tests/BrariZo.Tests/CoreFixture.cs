using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using LANNEVEL.BrariZo.Common;
using LANNEVEL.BrariZo.CoreCommands;
using LANNEVEL.BrariZo.Storage;
using Microsoft.Win32;
using Xunit;

namespace BrariZo.Tests
{
    /// <summary>
    /// Starts the core as the service's start does: the registry key, the performance-counter
    /// categories in this process (Mono keeps them per process), CoreService.Current, the TradIndex
    /// storage under the install folder holding one virtual server, and CoreCommands.
    /// </summary>
    public class CoreFixture : IDisposable
    {
        private string _strRoot;

        public VirtualServer Server { get; set; }

        public CoreFixture() : this(Path.Combine(Path.GetTempPath(), "brarizo-tests-" + Process.GetCurrentProcess().Id))
        {
        }

        /// <summary>The core with its install folder at root.</summary>
        internal CoreFixture(string root)
        {
            string strRoot = _strRoot = root;
            Directory.CreateDirectory(Path.Combine(strRoot, "Settings", "test"));
            using (RegistryKey oKey = Registry.LocalMachine.CreateSubKey(@"Software\BrariZo5"))
            {
                oKey.SetValue("Install Path", strRoot);
            }

            CoreService.CreateCounterCategories();

            AppDomain.CurrentDomain.UnhandledException += CoreService.Current.LogUnhandledException;
            Start();
            Server = new VirtualServer(0, "test", Path.Combine(strRoot, "Settings", "test"), null, TimeZone.CurrentTimeZone.StandardName);
            CoreService.Current.VirtualServerCache.Add(Server);
            Server.Start();
        }

        /// <summary>
        /// The start's storage and core steps: the storage types, the selected one (else the
        /// first), then CoreCommands. Server is the virtual server the storage holds.
        /// </summary>
        public void Start()
        {
            CoreService.Current.AddModule(typeof(TradIndex));
            CoreService.Current.StorageModule = Modules.SelectedStorageType;
            if (CoreService.Current.Storage == null)
            {
                CoreService.Current.StorageModule = CoreService.Current.StorageModules[0].FullName;
            }
            CoreService.Current.AddModule(typeof(CoreCommands));
            Server = CoreService.Current.VirtualServerCache[1];
        }

        public void Dispose()
        {
            CoreService.Shutdown();
            Directory.Delete(_strRoot, true);
        }
    }

    [CollectionDefinition("Core")]
    public class CoreCollection : ICollectionFixture<CoreFixture>
    {
    }
}
