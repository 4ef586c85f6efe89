/*
 * Configures and runs a feed that pulls articles from a remote news server, keeping a sorted list
 * of per-group details (selected flag, last high article number, last access time, status) for its
 * workers to use. Load and Save keep that list in a tab-separated text file. Separate thread-pool
 * jobs rebuild the list from the server's LIST response and create the selected groups locally on
 * chosen virtual servers. Besides the per-index workers, a small pool of extra connections sized
 * by MaxOverwrites fetches single complete articles on demand: Start fills the pool and Stop
 * drains it. A semaphore and a synchronized queue are used together, so the semaphore count tracks
 * how many idle clients are queued.
 */
using System;
using System.Collections;
using System.IO;
using System.Net.Sockets;
using System.Threading;
using System.Xml.Serialization;
using System.Globalization;
using
    
System.Diagnostics;
using LANNEVEL.Common;
using LANNEVEL.Common.IO;
using LANNEVEL.Common.Collections;
using LANNEVEL.BrariZo.Common;

namespace LANNEVEL.BrariZo.NewsFeeds {
    public class PullFeed : Feed {
        internal const string INCOMPLETE_TAG = "\x0001\r\n";

        public PullFeed(NewsFeed feed) : this() {
            NewsFeed = feed;
            // A new pull feed's group list is the one in memory: the list its first run saves must
            // not be loaded over the groups selected since.
            _bLoadedGroups = true;
        }

        /// <summary>
        /// Sets defaults only; no NewsFeed is assigned here, so the performance counters stay unset
        /// until the NewsFeed setter runs. _bLoadedGroups is left false, so the first Load reads
        /// the saved group list.
        /// </summary>
        public PullFeed() {
            _oGroupDetails = new GroupDetailsCollection();
            _eMethod = PullMethod.EntireArticle;
            _bCheckExisting = true;
            _iInterval = 60;
            _iMaxAge = 0;
            _iMaxTimeouts = 2;
            _strNewGroups = string.Empty;
            _oVirtualServers = new ArrayList();
            _dtLastNewGroupsCheck = DateTime.UtcNow;

            // The synchronized wrappers serialize each single Add, Remove, Enqueue or Dequeue
            // call, because workers and on-demand article fetches reach these collections from
            // different threads.
            _oOverwriteConnections = ArrayList.Synchronized(new ArrayList());
            _iMaxOverwrites = 3;
            // The semaphore starts at zero and is released once for each client Start queues, so
            // WaitOne blocks while every pooled client is on loan.
            _oOverwriteSemaphore = new Semaphore(0, int.MaxValue);
            _oOverwriteClients = Queue.Synchronized(new Queue());
            _oSyncLock = new object();
        }

        [XmlIgnore]
        public override NewsFeed NewsFeed {
            get { return base.NewsFeed; }
            // Creates writable counters in the "BrariZo Feeds" category with the feed's name as
            // the instance, so each feed reports its own byte and article rates; setting a new
            // NewsFeed replaces both counters.
            set { 
                base.NewsFeed = value;
                _oBytesCounter = new PerformanceCounter("BrariZo Feeds", "Pull feed bytes/sec", NewsFeed.Name, false);
                _oArticlesCounter = new PerformanceCounter("BrariZo Feeds", "Pull feed articles/sec", NewsFeed.Name, false);
            }
        }

        private GroupDetailsCollection _oGroupDetails;
        private PullMethod _eMethod;
        private bool _bCheckExisting;
        private int _iInterval;
        private int _iMaxAge;
        private string _strNewGroups;
        private DateTime _dtLastNewGroupsCheck;
        private ArrayList _oVirtualServers;
        private int _iMaxOverwrites;
        private int _iMaxTimeouts;

        public enum PullMethod {
            EntireArticle,
            HeadersOnly,
            HeadersAndOverview,
            OverviewOnly
        }

        public PullMethod Method {
            get { return _eMethod; }
            set { _eMethod = value; }
        }

        public bool CheckExisting {
            get { return _bCheckExisting; }
            set { _bCheckExisting = value; }
        }

        public int Interval {
            get { return _iInterval; }
            set { _iInterval = value; }
        }

        public int MaxAge {
            get { return _iMaxAge; }
            set { _iMaxAge = value; }
        }

        public int MaxTimeouts {
            get { return _iMaxTimeouts; }
            set { _iMaxTimeouts = value; }
        }

        public string NewGroups {
            get { return _strNewGroups; }
            set { _strNewGroups = value; }
        }

        public DateTime LastNewGroupsCheck {
            get { return _dtLastNewGroupsCheck; }
            set { _dtLastNewGroupsCheck = value; }
        }

		public ArrayList VirtualServers {
			get { return _oVirtualServers; }
			set { _oVirtualServers = value; }
		}

        /// <summary>
        /// Kept out of XML serialization because the group list is stored separately by Save and
        /// Load in "Newsgroup List.txt".
        /// </summary>
        [XmlIgnore]
        public GroupDetailsCollection Groups {
            get { return _oGroupDetails; }
            set { _oGroupDetails = value; }
        }

        public int MaxOverwrites {
            get { return _iMaxOverwrites; }
            set { _iMaxOverwrites = value; }
        }

		protected override FeedWorker CreateWorker(int index) {
			return new PullFeedWorker(this, index);
		}

		public GroupDetails AddGroup(string group) {
            GroupDetails detail = new GroupDetails(group);
			AddGroup(detail);
            return detail;
		}

        /// <summary>
        /// Sorts after every insert because GetGroupDetails depends on BinarySearch, which needs
        /// the collection to stay in order.
        /// </summary>
        public void AddGroup(GroupDetails group) {
            lock (_oGroupDetails.SyncRoot) {
                _oGroupDetails.Add(group);
                _oGroupDetails.Sort();
            }
        }

        /// <summary>
        /// Binary search on the group name under the collection's lock; returns null when the name
        /// is absent.
        /// </summary>
        public GroupDetails GetGroupDetails(string group) {
            lock(_oGroupDetails.SyncRoot) {
                int index = _oGroupDetails.BinarySearch(group);
                if (index >= 0)
                    return _oGroupDetails[index];
                return null;
            }
        }

        public void SelectGroup(string group, bool select) {
            GroupDetails gd = GetGroupDetails(group);
            if (gd != null)
                gd.Pull = select;
        }

        /// <summary>
        /// An exact group name resets its LastHigh to 0 and selects it. Any other argument is
        /// compiled as a wildmat pattern, and only groups that are already selected and match have
        /// LastHigh reset; unselected matches stay unselected. For example, "comp.*" resets
        /// comp.lang.c only if its Pull flag is true.
        /// </summary>
        public void PullAllArticles(string group) {
            GroupDetails gd = GetGroupDetails(group);
            if (gd != null) {
                gd.LastHigh = 0;
                gd.Pull = true;
            } else {
                Wildmat w = Wildmat.Compile(group);

                lock (_oGroupDetails.SyncRoot) {
                    foreach (GroupDetails d in _oGroupDetails) {
                        if (d.Pull && w.Match(d.Name)) {
                            d.LastHigh = 0;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Each pooled client gets its own semaphore release, so after Start the semaphore count
        /// equals MaxOverwrites and equals the queue length.
        /// </summary>
        public override void Start() {
            base.Start();

            for (int i = 0; i < MaxOverwrites; i++) {
                _oOverwriteClients.Enqueue(new OverwriteClient(_oFeed, BytesCounter));
                _oOverwriteSemaphore.Release();
            }
        }

        /// <summary>
        /// Takes each idle client through the semaphore before dequeuing it. If a client is on loan
        /// in PullCompleteArticle, this waits until that call returns the client. If Start never
        /// ran, the queue is empty and the loop is skipped.
        /// </summary>
        public override void Stop() {
            base.Stop();
            if (_oOverwriteClients != null) {
                while (_oOverwriteClients.Count > 0) {
                    _oOverwriteSemaphore.WaitOne();
                    OverwriteClient client = (OverwriteClient) _oOverwriteClients.Dequeue();
                    if (client != null) {
                        client.Disconnect();
                    }
                }
            }
        }

		public void PullNow() {
			foreach (PullFeedWorker worker in _oWorkers)
				worker.PullNow();

		}

        /// <summary>
        /// Returns at once; the constructor of ResetGroupList queues the download on the thread
        /// pool, and progress is reported through the callback and GetRefreshProgress.
        /// </summary>
        public void RefreshGroupList(Progress progress) {
            new ResetGroupList(this, progress);
        }

        private string _strRefreshProgress;
        /// <summary>
        /// Reports the latest status text written by ResetGroupList, or "Not started" before any
        /// refresh has set one.
        /// </summary>
        public string GetRefreshProgress() {
            if (!String.IsNullOrEmpty(_strRefreshProgress))
                return _strRefreshProgress;
            return "Not started";
        }

        private int _iActiveWorkerCount;
        [XmlIgnore]
        public int ActiveWorkerCount {
            get { return _iActiveWorkerCount; }
            internal set { _iActiveWorkerCount = value; }
        }

        /// <summary>
        /// Earliest NextPull among the workers; with no workers the result stays DateTime.MaxValue.
        /// </summary>
        public DateTime NextPull {
            get {
                DateTime dt = DateTime.MaxValue;

                foreach (PullFeedWorker worker in _oWorkers)
                    if (worker.NextPull < dt)
                        dt = worker.NextPull;

                return dt;
            }
        }

        /// <summary>
        /// Returns selected names in collection order, which is sorted by name. The limit is
        /// checked only after an add, so a max of 0 or less never matches and every selected group
        /// is returned; with max 2 and three selected groups, the first two come back.
        /// </summary>
        public string[] GetSelectedGroups(int max) {
            ArrayList groups = new ArrayList();

            foreach (GroupDetails gd in Groups) {
                if (gd.Pull) {
                    groups.Add(gd.Name);
                    if (groups.Count == max)
                        break;
                }
            }

            return (string[]) groups.ToArray(typeof(string));
        }

        public void CreateSelectedGroups(Progress progress) {
            CreateSelectedGroupsWorker.CreateGroups(this, progress);
        }

        /// <summary>
        /// Fetches by article number inside the given group, which is selected first with GROUP.
        /// </summary>
        internal NewsArticle PullCompleteArticle(string group, int index) {
            return PullCompleteArticle(group, index.ToString());
        }

        /// <summary>
        /// Fetches by message ID; passing a null group skips the GROUP command.
        /// </summary>
        internal NewsArticle PullCompleteArticle(string messageID) {
            return PullCompleteArticle(null, messageID);
        }

        private class ResetGroupList {
            public ResetGroupList(PullFeed feed, Progress progress) {
                _oFeed = feed;
                _oProgress = progress;
                ThreadPool.QueueUserWorkItem(Reset);
            }

            /// <summary>
            /// Any failure inside the connection block is reported to the callback and the status
            /// text; the outer catch only logs errors thrown by that reporting itself.
            /// </summary>
            private void Reset(object state) {
                try {
                    if (_oProgress != null)
                        _oProgress(0, null);

                    _oFeed._strRefreshProgress = "Connecting to remote server...";

                    TcpClient client = new TcpClient();
                    try {
                        _oFeed.NewsFeed.ConnectToServer(client, null, ref _oReader, ref _oWriter);
                        // Reads the server's date first so LastNewGroupsCheck is taken from the
                        // server's clock at the moment the full list is fetched.
                        GetServerDate();

                        _oWriter.WriteLine("LIST");
                        string tsResponse = _oReader.ReadStringLine();
                        int iCode = 0;
                        string tsMessage = string.Empty;
                        _oFeed.NewsFeed.ParseResponseLine(tsResponse, ref iCode, ref tsMessage);

                        // 215 is the NNTP code for a following list; with any other code the
                        // current group list is kept unchanged.
                        if (iCode == 215) {
                            GroupDetailsCollection groups = new GroupDetailsCollection();
                            DateTime lastProgress = DateTime.Now;

                            while (true) {
                                string tsGroup = _oReader.ReadStringLine();
                                // A lone "." ends an NNTP multi-line response.
                                if (tsGroup == ".") break;

                                // lastProgress holds the time of the next allowed report, moved
                                // one second ahead after each report, so updates come at most
                                // about once a second however fast lines arrive.
                                if (DateTime.Now >= lastProgress) {
                                    if (_oProgress != null)
                                        _oProgress(groups.Count, null);
                                    _oFeed._strRefreshProgress = "Downloaded " + groups.Count + " newsgroups...";

                                    lastProgress = DateTime.Now.AddSeconds(1);
                                }

                                // Each line has the form "name high low status", so args[1] is the
                                // server's high article number and args[3] is the status flag.
                                string[] args = tsGroup.Split(' ');
                                string tsName = args[0];
                                if (Newsgroup.NameIsValid(tsName)) {
                                    // Known groups keep their existing details object, so their
                                    // Pull flag and LastHigh survive the refresh. New groups start
                                    // unselected, with the server's current high number as their
                                    // LastHigh.
                                    GroupDetails gd = _oFeed.GetGroupDetails(tsName);
                                    if (gd != null)
                                        groups.Add(gd);
                                    else
                                        groups.Add(new GroupDetails(tsName, int.Parse(args[1]), DateTime.Now, false, args[3]));
                                }
                            }
                            groups.Sort();
                            // The new list is built aside and swapped in whole, so readers see
                            // either the old or the new collection, never a partial one. Groups
                            // the server no longer lists are dropped.
                            _oFeed._oGroupDetails = groups;
                        }

                        _oWriter.WriteLine("QUIT");

                        if (_oProgress != null)
                            _oProgress(int.MaxValue, null);
                        _oFeed._strRefreshProgress = "Complete";
                    } catch (Exception e) {
                        if (_oProgress != null)
                            _oProgress(_oFeed._oGroupDetails.Count, e);
                        _oFeed._strRefreshProgress = "Error downloading newsgroup list - " + e.Message;
                    } finally {
                        client.Close();
                    }
                } catch (Exception err) {
                    CoreService.Current.LogUnexpectedError(err);
                }
            }

            private void GetServerDate() {
                _oWriter.WriteLine("DATE");
                string resp = _oReader.ReadStringLine();
                int resultCode = 0;
                string message = string.Empty;
                _oFeed.NewsFeed.ParseResponseLine(resp, ref resultCode, ref message);
                // 111 is the NNTP DATE reply, carrying the server time as yyyyMMddHHmmss, for
                // example 20240101120000. An unparsable value or any other code falls back to the
                // local UTC time.
                if (resultCode == 111) {
                    try {
                        _oFeed.LastNewGroupsCheck = DateTime.ParseExact(message, "yyyyMMddHHmmss", CultureInfo.InvariantCulture);
                    } catch (FormatException) {
                        _oFeed.LastNewGroupsCheck = DateTime.UtcNow;
                    }
                } else {
                    _oFeed.LastNewGroupsCheck = DateTime.UtcNow;
                }
            }

            private PullFeed _oFeed;
            private Progress _oProgress;
            private BinaryLineReader _oReader;
            private StreamWriter _oWriter;
        }

        private class CreateSelectedGroupsWorker {
            private CreateSelectedGroupsWorker(PullFeed feed, Progress progress) {
                _oFeed = feed;
                _oProgress = progress;
            }

            /// <summary>
            /// Works on a snapshot of the selected groups and of the virtual servers resolved from
            /// their IDs, so later edits to the feed do not change this run.
            /// </summary>
            private void Run(object state) {
                try {
                    if (_oProgress != null)
                        _oProgress(0, null);

                    DateTime lastProgress = DateTime.Now;

                    try {
                        ArrayList groups = new ArrayList();
                        foreach (GroupDetails gd in _oFeed.Groups) {
                            if (gd.Pull) {
                                groups.Add(gd);
                            }
                        }
                        ArrayList servers = new ArrayList();

                        foreach (int id in _oFeed.VirtualServers)
                            servers.Add(CoreService.Current.VirtualServerCache[id]);

                        for (int i = 0; i < groups.Count; i ++) {
                            GroupDetails gd = (GroupDetails) groups[i];

                            GroupStatus eStatus;

                            // The first character of Status is cast to GroupStatus by its
                            // character code. An empty or null status throws, and the group is
                            // then created as Allowed.
                            try {
                                eStatus = (GroupStatus) gd.Status[0];
                            } catch (Exception) {
                                eStatus = GroupStatus.Allowed;
                            }

                            // When the cache returns null, the group is not added to any virtual
                            // server. A failure on one server is logged and the loop moves on to
                            // the remaining servers.
                            Newsgroup ng = CoreService.Current.NewsgroupCache.Add(gd.Name, string.Empty, eStatus);
                            if (ng != null) {
                                foreach (VirtualServer vs in servers) {
                                    try {
                                        vs.Newsgroups.Add(ng);
                                    } catch (Exception e) {
                                        CoreService.Current.LogError("Could not add newsgroup " + ng.Name + " to virtual server " + vs.Name + " - " + e.Message, EventLogEntryType.Error, FailureTypes.CouldNotCreateNewsgroup, FailureCategories.FeedError);
                                    }
                                }
                            }

                            // Reports a percentage at most once a second, with the first report
                            // after one second; for example, i = 50 of 200 groups gives 50 * 100 /
                            // 200 = 25.
                            if (_oProgress != null && (DateTime.Now - lastProgress) > TimeSpan.FromSeconds(1)) {
                                _oProgress(((i * 100) / groups.Count), null);
                                lastProgress = DateTime.Now;
                            }
                        }

                        if (_oProgress != null)
                            _oProgress(int.MaxValue, null);
                    } catch (Exception e) {
                        if (_oProgress != null)
                            _oProgress(int.MaxValue, e);
                    }
                } catch (Exception err) {
                    CoreService.Current.LogUnexpectedError(err);
                }
            }

            /// <summary>
            /// Queues the run on the thread pool and returns immediately; completion or failure
            /// arrives as int.MaxValue through the callback.
            /// </summary>
            public static void CreateGroups(PullFeed feed, Progress progress) {
                CreateSelectedGroupsWorker worker = new CreateSelectedGroupsWorker(feed, progress);
                ThreadPool.QueueUserWorkItem(worker.Run);
            }

            private PullFeed _oFeed;
            private Progress _oProgress;
        }

        private NewsArticle PullCompleteArticle(string group, string id) {
            NewsArticle ret = null;

            // Borrows one pooled client. The semaphore guarantees the queue holds a client when
            // Dequeue runs, and the finally blocks return the client and release the slot even on
            // the early return.
            _oOverwriteSemaphore.WaitOne();
            try {
                OverwriteClient client = (OverwriteClient) _oOverwriteClients.Dequeue();
                try {
                    bool retry = true;

                    // Allows one reconnect: the first IOException disconnects and the loop tries
                    // again on a fresh connection, and a second IOException propagates to the
                    // outer catch, where it is logged and null is returned.
                    while (true) {
                        try {
                            client.Connect();

                            string line;
                            int resultCode = 0;
                            string message = string.Empty;

                            // GROUP is sent only when the client is not already in that group; 211
                            // is the NNTP success reply and records the group so later fetches
                            // from it skip this step.
                            if (group != null && group != client.CurrentGroup) {
                                client.Writer.WriteLine("GROUP {0}", group);
                                line = client.Reader.ReadStringLine();
                                NewsFeed.ParseResponseLine(line, ref resultCode, ref message);

                                if (resultCode == 211) {
                                    client.CurrentGroup = group;
                                }
                            }

                            // With a named group, ARTICLE runs only if the group is now current;
                            // otherwise the selection failure is logged and null results.
                            if (group == null || group == client.CurrentGroup) {
                                client.Writer.WriteLine("ARTICLE {0}", id);
                                line = client.Reader.ReadStringLine();
                                NewsFeed.ParseResponseLine(line, ref resultCode, ref message);

                                // 220 means the full article follows, and the NewsArticle is built
                                // from the client's reader. Any other reply is logged as a
                                // warning, and the loop breaks with a null result.
                                if (resultCode == 220) {
                                    ret = new NewsArticle(CoreService.Current.VirtualServerCache.MainServer, client.Reader);
                                    ArticlesCounter.Increment();
                                    return ret;
                                } else {
                                    ((LogFile)NewsFeed.LogFiles.Current).WriteEntry(EventLogEntryType.Warning, string.Format("Could not retrieve complete contents of article {0}:{1} - {2}", group, id, message), null);
                                }
                            } else {
                                ((LogFile)NewsFeed.LogFiles.Current).WriteEntry(EventLogEntryType.Warning, string.Format("Could not select group {0} to retrieve complete contents of article {0}:{1} - {2}", group, id, message), null);
                            }

                            break;
                        } catch (IOException) {
                            client.Disconnect();
                            if (retry) {
                                retry = false;
                            }
                            else
                                throw;
                        }
                    }
                } catch (Exception e) {
                    CoreService.Current.LogUnexpectedError(e);
                } finally {
                    _oOverwriteClients.Enqueue(client);
                }
            } finally {
                _oOverwriteSemaphore.Release();
            }
            return null;
        }

        private class OverwriteClient {
            public OverwriteClient(NewsFeed feed, PerformanceCounter counter) {
                _oFeed = feed;
                _oCounter = counter;
            }

            /// <summary>
            /// GetStream throws InvalidOperationException when the TcpClient is not connected, so
            /// an existing connection is reused and only a missing one is opened. A new session has
            /// no group selected, so CurrentGroup is cleared.
            /// </summary>
            public void Connect() {
                if (_oClient == null)
                    _oClient = new TcpClient();

                try {
                    _oClient.GetStream();
                } catch (InvalidOperationException) {
                    _oFeed.ConnectToServer(_oClient, _oCounter, ref _oReader, ref _oWriter);
                    _strCurrentGroup = null;
                }
            }

            /// <summary>
            /// A closed TcpClient cannot be reopened, so the reference is dropped and the next
            /// Connect creates a new one.
            /// </summary>
            public void Disconnect() {
                if (_oClient != null) {
                    try {
                        _oClient.Close();
                    } catch (SocketException) {
                    }
                    _oClient = null;
                }
            }

            public TcpClient Client {
                get { return _oClient; }
            }

            public BinaryLineReader Reader {
                get { return _oReader; }
            }

            public StreamWriter Writer {
                get { return _oWriter; }
            }

            public string CurrentGroup {
                get { return _strCurrentGroup; }
                set { _strCurrentGroup = value; }
            }

            private NewsFeed _oFeed;
            private PerformanceCounter _oCounter;
            private TcpClient _oClient;
            private BinaryLineReader _oReader;
            private StreamWriter _oWriter;
            private string _strCurrentGroup;
        }

        private ArrayList _oOverwriteConnections;
        private Semaphore _oOverwriteSemaphore;
        private Queue _oOverwriteClients;

        /// <summary>
        /// A connection belongs to this feed if it is one of the registered extra connections or
        /// the current connection of any worker.
        /// </summary>
        internal bool OwnsConnection(ConnectionData connection) {

            if (_oOverwriteConnections.Contains(connection))
                return true;

            foreach (PullFeedWorker pfw in _oWorkers)
                if (pfw.Connection == connection)
                    return true;
            return false;
        }

        internal void AddConnection(ConnectionData connection) {
            _oOverwriteConnections.Add(connection);
        }

        internal void RemoveConnection(ConnectionData connection) {
            _oOverwriteConnections.Remove(connection);
        }

        private string GroupListFileName { get { return Path.Combine(_oFeed.Path, "Newsgroup List.txt"); } }

        /// <summary>
        /// Runs at most once per feed: _bLoadedGroups is set only after a successful read, under
        /// _oSyncLock, which Save also takes. If neither file exists, the outer catch ignores the
        /// error and the flag stays false, so a later call tries again.
        /// </summary>
        internal void Load() {
            lock (_oSyncLock) {
                if (_bLoadedGroups)
                    return;

                StreamReader reader = null;
                try {
                    try {
                        reader = new StreamReader(GroupListFileName);
                        lock (_oGroupDetails.SyncRoot) {
                            _oGroupDetails.BeginUpdate();
                            _oGroupDetails.Clear();

                            while (true) {
                                string line = reader.ReadLine();
                                if (line == null)
                                    break;

                                // Each line holds five tab-separated fields in Save's order: name,
                                // last high, last access in sortable "s" format, the Pull flag and
                                // the status, for example
                                // "comp.lang.c\t1520\t2020-05-01T10:00:00\tTrue\ty".
                                string[] parts = line.Split('\t');
                                string name = parts[0];
                                int last_high = int.Parse(parts[1]);
                                DateTime last_access = DateTime.ParseExact(parts[2], "s", CultureInfo.InvariantCulture);
                                bool pull = Boolean.Parse(parts[3]);
                                string status = parts[4];

                                GroupDetails gd = new GroupDetails(name, last_high, last_access, pull, status);
                                _oGroupDetails.Add(gd);
                            }

                            _oGroupDetails.EndUpdate();
                            _oGroupDetails.Sort();
                        }
                        _bLoadedGroups = true;
                    } catch (FileNotFoundException)
                    {
                        // Backward compatibility
                        reader = new StreamReader(Path.ChangeExtension(GroupListFileName, ".xml"));
                        // Reads the older XML file of the same name, then deletes it and writes
                        // the text format at once with a forced Save, so later loads take the text
                        // path.
                        XmlSerializer ser = new XmlSerializer(typeof(GroupDetailsCollection));
                        _oGroupDetails = (GroupDetailsCollection) ser.Deserialize(reader);
                        reader.Close();

                        File.Delete(Path.ChangeExtension(GroupListFileName, ".xml"));
                        Save(true);
                        _bLoadedGroups = true;
                    }
                } catch (FileNotFoundException) {
                } catch (Exception e) {
                    CoreService.Current.LogUnexpectedError(e);
                } finally {
                    if (reader != null)
                        reader.Close();
                }
            }
        }

        /// <summary>
        /// Writes only when forced or when the service is shutting down; other calls do nothing.
        /// Holding both locks keeps the file from being written while Load is filling the
        /// collection.
        /// </summary>
        internal void Save(bool force) {
            if (force || CoreService.Current.ShuttingDown) {
                lock (_oSyncLock) {
                    StreamWriter writer = new StreamWriter(GroupListFileName);
                    lock (_oGroupDetails.SyncRoot) {
                        foreach (GroupDetails gd in _oGroupDetails) {
                            writer.WriteLine("{0}\t{1}\t{2}\t{3}\t{4}", gd.Name, gd.LastHigh, gd.LastAccess.ToString("s", CultureInfo.InvariantCulture), gd.Pull, gd.Status);
                        }
                    }
                    writer.Close();
                }
            }
        }

        /// <summary>
        /// Groups are copied as new GroupDetails objects and VirtualServers as a new list, so edits
        /// to the clone do not reach this feed. The clone is made by the parameterless constructor,
        /// which assigns no NewsFeed.
        /// </summary>
        public override object Clone() {
            PullFeed clone = new PullFeed();

            clone.Groups.BeginUpdate();

            foreach (GroupDetails gd in Groups)
                clone.AddGroup(new GroupDetails(gd.Name, gd.LastHigh, gd.LastAccess, gd.Pull, gd.Status));

            clone.Groups.EndUpdate();

            clone.Interval = Interval;
            clone.CheckExisting = CheckExisting;
            clone.LastNewGroupsCheck = LastNewGroupsCheck;
            clone.MaxAge = MaxAge;
            clone.MaxOverwrites = MaxOverwrites;
            clone.MaxTimeouts = MaxTimeouts;
            clone.Method = Method;
            clone.NewGroups = NewGroups;
            clone.VirtualServers = new ArrayList(VirtualServers);
            clone.WorkerCount = WorkerCount;

            return clone;
        }

        /// <summary>
        /// VirtualServers and, on reset, Groups are taken by reference from the copy rather than
        /// duplicated. Without a reset, only the Pull flags of groups already present here are
        /// merged; groups missing here are ignored.
        /// </summary>
        internal void Copy(PullFeed copy, bool resetGroupList) {
            this.Interval = copy.Interval;
            this.CheckExisting = copy.CheckExisting;
            this.MaxAge = copy.MaxAge;
            this.MaxOverwrites = copy.MaxOverwrites;
            this.MaxTimeouts = copy.MaxTimeouts;
            this.Method = copy.Method;
            this.NewGroups = copy.NewGroups;
            this.VirtualServers = copy.VirtualServers;
            this.WorkerCount = copy.WorkerCount;

            if (resetGroupList) {
                this.Groups = copy.Groups;
            } else {
                foreach (GroupDetails gd in copy.Groups) {
                    GroupDetails detail = GetGroupDetails(gd.Name);
                    if (detail != null) {
                        detail.Pull = gd.Pull;
                        // A LastHigh of 0 in the copy asks for a full re-pull and is applied. Any
                        // other value is ignored, so this feed's own progress through the group is
                        // kept.
                        if (gd.LastHigh == 0)
                            detail.LastHigh = 0;
                    }
                }
            }
        }

        private bool _bLoadedGroups;
        private object _oSyncLock;
    }
}
