using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using LANNEVEL.BrariZo.Common;
using LANNEVEL.BrariZo.CoreCommands;
using Microsoft.Win32;
using Xunit;

namespace BrariZo.Tests
{
    /// <summary>
    /// Starts the core as the service's start does: the registry key, the performance-counter
    /// categories in this process (Mono keeps them per process), CoreService.Current, a storage
    /// holding one virtual server, and CoreCommands.
    /// </summary>
    public class CoreFixture : IDisposable
    {
        private string _strRoot;

        public VirtualServer Server { get; private set; }

        public CoreFixture()
        {
            string strRoot = _strRoot = Path.Combine(Path.GetTempPath(), "brarizo-tests-" + Process.GetCurrentProcess().Id);
            Directory.CreateDirectory(Path.Combine(strRoot, "Settings", "test"));
            using (RegistryKey oKey = Registry.LocalMachine.CreateSubKey(@"Software\BrariZo5"))
            {
                oKey.SetValue("Install Path", strRoot);
            }

            CounterCreationDataCollection oClients = new CounterCreationDataCollection();
            oClients.Add(new CounterCreationData("Connected clients", "Number of currently connected clients", PerformanceCounterType.NumberOfItems32));
            oClients.Add(new CounterCreationData("New clients/sec", "Number of clients connecting per second", PerformanceCounterType.RateOfCountsPerSecond32));
            oClients.Add(new CounterCreationData("Articles read/sec", "Number of articles per second read by clients", PerformanceCounterType.RateOfCountsPerSecond32));
            oClients.Add(new CounterCreationData("Articles posted/sec", "Number of articles per second posted by clients", PerformanceCounterType.RateOfCountsPerSecond32));
            if (!PerformanceCounterCategory.Exists("BrariZo Clients"))
            {
                PerformanceCounterCategory.Create("BrariZo Clients", "Provides information about clients connected to the server", PerformanceCounterCategoryType.SingleInstance, oClients);
            }

            AppDomain.CurrentDomain.UnhandledException += CoreService.Current.LogUnhandledException;
            Server = new VirtualServer(1, "test", Path.Combine(strRoot, "Settings", "test"), null, TimeZone.CurrentTimeZone.StandardName);
            CoreService.Current.Storage = new MemoryStorage(Server);
            CoreService.Current.AddModule(typeof(CoreCommands));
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

    /// <summary>
    /// The storage under test: virtual servers and newsgroup lists in memory, no articles.
    /// </summary>
    public class MemoryStorage : IStorage
    {
        private ServerList _oServers = new ServerList();
        private GroupList _oGroups = new GroupList();
        private Dictionary<VirtualServer, GroupList> _oServerGroups = new Dictionary<VirtualServer, GroupList>();

        public MemoryStorage(VirtualServer server)
        {
            _oServers.Add(server);
        }

        public ModuleSettings Settings { get; set; }
        public IVirtualServerList VirtualServerList { get { return _oServers; } }
        public INewsgroupList MasterNewsgroupList { get { return _oGroups; } }
        public IArticleIndexLookup ArticleLookup { get { throw new NotSupportedException(); } }

        public INewsgroupList GetVirtualServerNewsgroupList(VirtualServer server)
        {
            lock (_oServerGroups)
            {
                if (!_oServerGroups.ContainsKey(server))
                {
                    _oServerGroups[server] = new GroupList();
                }
                return _oServerGroups[server];
            }
        }

        public INewsgroupStorage Open(Newsgroup newsgroup) { throw new NotSupportedException(); }
        public void Delete(string messageid) { throw new NotSupportedException(); }
        public NewsArticle Load(string messageid) { throw new NotSupportedException(); }
        public IStorageToken Save(NewsArticle article, bool unique) { throw new NotSupportedException(); }
        public void Saved(IStorageToken token) { throw new NotSupportedException(); }
        public void Dispose() { }

        private class ServerList : List<VirtualServer>, IVirtualServerList
        {
            public void Delete(VirtualServer server) { Remove(server); }
            public void Update(VirtualServer server) { }
            public void Dispose() { }
        }

        private class GroupList : List<Newsgroup>, INewsgroupList
        {
            void INewsgroupList.Add(Newsgroup newsgroup)
            {
                if (newsgroup.ID == 0)
                {
                    newsgroup.ID = Count + 1;
                }
                Add(newsgroup);
            }

            public void Delete(Newsgroup newsgroup) { Remove(newsgroup); }
            public void Update(Newsgroup newsgroup) { }
            public void Dispose() { }
        }
    }
}
