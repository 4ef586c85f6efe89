/*
 * Tests of the news feeds module against the core fixture shared by the Core collection, with
 * every peer reached over loopback. Each test registers its own groups and builds a
 * NewsFeedsModule with at most one feed. It joins that module to the running core through Join,
 * drives traffic, and removes it with Leave in a finally block before asserting on storage or on
 * what the peer saw. Two kinds of peer are used: PeerServer, a full second core in its own
 * application domain, and NntpPeer, a thread-per-connection script that answers a few commands and
 * records IHAVE offers. WaitFor polls without failing, so the asserts after it decide the outcome.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Threading;
using LANNEVEL.BrariZo.Common;
using LANNEVEL.BrariZo.NewsFeeds;
using LANNEVEL.BrariZo.NNTP;
using Xunit;

namespace BrariZo.Tests
{
    /// <summary>
    /// News feeds on the core and its TradIndex storage, with peers on 127.0.0.1: a scripted NNTP
    /// server for the feeds that connect out, our own NNTP listener for the peers that connect in.
    /// </summary>
    [Collection("Core")]
    public class NewsFeedTests
    {
        /// <summary>
        /// Shared fixture injected by xUnit for the Core collection; every test adds groups and
        /// modules to its single virtual server, which is why each test uses group names of its
        /// own.
        /// </summary>
        private readonly CoreFixture _oCore;

        public NewsFeedTests(CoreFixture core)
        {
            _oCore = core;
        }

        /// <summary>
        /// A module that is not Basic, created behind the licence check and joined as
        /// CoreService.AddModule joins a licensed one: its settings loaded, told of the running
        /// server, and put in the core's Before and After order by its priorities, so that the
        /// core runs its hooks for every connection (internal ones and the NNTP listener's).
        /// </summary>
        internal static void Join(IModuleServer module, VirtualServer server)
        {
            module.Settings.Load();
            module.ServerStarted(server);
            // Index 0 is read without a check, so a module type without BrariZoModuleAttribute
            // throws here; the attribute supplies the Before and After priorities used below.
            BrariZoModuleAttribute oAttribute = (BrariZoModuleAttribute)module.GetType().GetCustomAttributes(typeof(BrariZoModuleAttribute), false)[0];
            BindingFlags eFlags = BindingFlags.NonPublic | BindingFlags.Instance;
            ((IList<IModuleServer>)typeof(CoreService).GetField("_oModules", eFlags).GetValue(CoreService.Current)).Add(module);
            // ModulePriority is a private nested type, so order entries are built with Activator
            // from the pair (module, priority) rather than by a constructor call.
            Type oPriority = typeof(CoreService).GetNestedType("ModulePriority", BindingFlags.NonPublic);
            foreach (KeyValuePair<string, int> oOrder in new Dictionary<string, int> {
                { "_oModulesBeforeOrder", oAttribute.BeforePriority }, { "_oModulesAfterOrder", oAttribute.AfterPriority } })
            {
                // A priority of zero or less keeps the module out of that order list, so, for
                // example, a module whose BeforePriority is 0 gets no Before hooks while still
                // being in the module list.
                if (oOrder.Value > 0)
                {
                    IList oList = (IList)typeof(CoreService).GetField(oOrder.Key, eFlags).GetValue(CoreService.Current);
                    oList.Add(Activator.CreateInstance(oPriority, module, oOrder.Value));
                    // The parameterless Sort is invoked by reflection after every add, so the new
                    // entry moves to its place by the ModulePriority ordering instead of staying
                    // last.
                    oList.GetType().GetMethod("Sort", Type.EmptyTypes).Invoke(oList, null);
                }
            }
        }

        internal static void Leave(IModuleServer module, VirtualServer server)
        {
            // Undoes Join in reverse: the module hears ServerStopped first, then the core removes
            // it, and DeleteModule is given the module's type rather than the instance.
            module.ServerStopped(server);
            CoreService.Current.DeleteModule(module.GetType());
        }

        internal static void WaitFor(Func<bool> condition)
        {
            // Polls every 100 ms for at most 20 seconds and returns quietly on timeout; callers
            // must assert afterwards, since a condition that never came true is not reported here.
            Stopwatch oWatch = Stopwatch.StartNew();
            while (!condition() && oWatch.Elapsed < TimeSpan.FromSeconds(20))
            {
                Thread.Sleep(100);
            }
        }

        internal static string Article(string messageId, string newsgroups, string more)
        {
            // Headers end in CRLF and the extra headers in more must too, because one more CRLF
            // then closes the header block; with more empty that CRLF after Date is the blank
            // line, and with more = "Path: x\r\n" the text runs "...Date: ...\r\nPath:
            // x\r\n\r\nBody of <id>\r\n". A default Subject is added only when more carries none.
            return "From: Ann <ann@example.org>\r\nNewsgroups: " + newsgroups + "\r\n" + (more.Contains("Subject: ") ? "" : "Subject: Feed test\r\n") + "Message-ID: " + messageId +
                "\r\nDate: " + DateTime.UtcNow.ToString("ddd, dd MMM yyyy HH:mm:ss +0000", CultureInfo.InvariantCulture) + "\r\n" + more +
                "\r\nBody of " + messageId + "\r\n";
        }

        private static ResponseData Run(ConnectionData connection, string command, string article)
        {
            // Each call replaces the connection's current command, so one connection can run
            // several commands in turn and the response read back belongs to the last one.
            connection.CurrentCommand = new CommandData(command);
            if (article != null)
            {
                // The article is parsed against the connection's virtual server, so POST and
                // TAKETHIS see it as if a client had sent it after the command.
                connection.CurrentCommand.PostedArticle = new NewsArticle(connection.VirtualServer, article);
            }
            CoreService.Current.ProcessCommand(connection);
            return connection.CurrentResponse;
        }

        private void Group(string name)
        {
            // The group is created in the core's cache as active and also added to the fixture
            // server's own list, which is what readers and feeds on that server use.
            _oCore.Server.Newsgroups.Add(CoreService.Current.NewsgroupCache.Add(name, "Feed test", GroupStatus.Active));
        }

        private static NewsFeedsModule Module(NewsFeed feed)
        {
            NewsFeedsModule oModule = new NewsFeedsModule();
            // With null the module has no feeds, for tests that only need its listener-side
            // handling, XrefMaster or control filters.
            if (feed != null)
            {
                ((NewsFeedsSettings)oModule.Settings).Feeds.Add(feed);
            }
            return oModule;
        }

        private static NewsFeed Feed(string name, int port)
        {
            NewsFeed oFeed = new NewsFeed();
            oFeed.Name = name;
            // Every feed points at loopback; only the port differs between peers.
            oFeed.Server = "127.0.0.1";
            oFeed.Port = port;
            return oFeed;
        }

        [Fact]
        public void PullFeedCopiesThePeersNewArticles()
        {
            // The local group must exist before the pull, or the pulled articles have nowhere to
            // be filed.
            Group("feeds.pull");
            using (PeerServer oPeer = new PeerServer("feeds.pull"))
            {
                oPeer.Post(Article("<1.pull@peer.example>", "feeds.pull", ""));
                oPeer.Post(Article("<2.pull@peer.example>", "feeds.pull", ""));
                NewsFeed oFeed = Feed("pull", oPeer.Port);
                oFeed.CreatePullFeed();
                // One worker keeps the pull of the group on a single connection, so the two
                // articles arrive in order.
                oFeed.PullFeed.WorkerCount = 1;
                oFeed.PullFeed.AddGroup("feeds.pull");
                NewsFeedsModule oModule = Module(oFeed);
                Join(oModule, _oCore.Server);
                try
                {
                    // LastHigh reaches 2 once the pull has taken the peer's second article, the
                    // peer numbering its articles 1 and 2.
                    WaitFor(() => oFeed.PullFeed.GetGroupDetails("feeds.pull").LastHigh == 2);
                }
                finally
                {
                    // Leave runs even when the wait fails, so a stuck feed is not left running
                    // inside the shared core for later tests.
                    Leave(oModule, _oCore.Server);
                }
                // TrimEnd drops the CRLF that ends the stored body.
                Assert.Equal("Body of <2.pull@peer.example>", CoreService.Current.Storage.Load("<2.pull@peer.example>").Body.TrimEnd());
                Assert.NotNull(CoreService.Current.Storage.Load("<1.pull@peer.example>"));
                // Both pulled articles are numbered afresh in the local group, so its last number
                // is 2.
                Assert.Equal(2, CoreService.Current.NewsgroupCache["feeds.pull"].LastMessageID);
            }
        }

        [Fact]
        public void AnOverviewPlaceholderIsCompletedFromThePeerWhenAReaderAsksForIt()
        {
            Group("feeds.overview");
            // This peer serves one article numbered 1 and answers GROUP, XHDR, XOVER and ARTICLE
            // from that list.
            using (NntpPeer oPeer = new NntpPeer("feeds.overview", Article("<1.overview@peer.example>", "feeds.overview", "")))
            {
                NewsFeed oFeed = Feed("overview", oPeer.Port);
                oFeed.CreatePullFeed();
                oFeed.PullFeed.WorkerCount = 1;
                // OverviewOnly stores a placeholder built from the overview line instead of the
                // full article.
                oFeed.PullFeed.Method = PullFeed.PullMethod.OverviewOnly;
                oFeed.PullFeed.AddGroup("feeds.overview");
                NewsFeedsModule oModule = Module(oFeed);
                Join(oModule, _oCore.Server);
                try
                {
                    WaitFor(() => oFeed.PullFeed.GetGroupDetails("feeds.overview").LastHigh == 1);
                    // The placeholder body begins with the asserted marker line, then "overview",
                    // then the group and article number the peer gave, which is what lets the
                    // article be fetched later.
                    Assert.StartsWith("\x01\r\noverview\r\nfeeds.overview:1", CoreService.Current.Storage.Load("<1.overview@peer.example>").Body);

                    // An ARTICLE by message-id on an internal connection hits the placeholder, and
                    // the module fetches the real article from the peer before answering.
                    ResponseData oResponse = Run(ConnectionData.CreateInternalConnection(), "ARTICLE <1.overview@peer.example>", null);
                    Assert.Equal(ResponseCode.ArticleRetrieved, oResponse.ResponseCode);
                    Assert.Contains("Body of <1.overview@peer.example>", Encoding.UTF8.GetString(oResponse.ResponseBytes));
                    // The fetched article replaces the placeholder in storage, not only in this
                    // one response.
                    Assert.Equal("Body of <1.overview@peer.example>", CoreService.Current.Storage.Load("<1.overview@peer.example>").Body.TrimEnd());
                }
                finally
                {
                    Leave(oModule, _oCore.Server);
                }
            }
        }

        [Fact]
        public void PushFeedOffersOurPostsByIHaveRetriesA436AndSkipsThoseThatCameThroughThePeer()
        {
            Group("feeds.push");
            using (NntpPeer oPeer = new NntpPeer(null))
            {
                NewsFeed oFeed = Feed("push", oPeer.Port);
                oFeed.CreatePushFeed();
                oFeed.PushFeed.WorkerCount = 1;
                oFeed.PushFeed.Wildmat = "feeds.push";
                oFeed.PushFeed.Path = "peer.example";
                // No delay before a retry, so the refused offer is offered again at once and the
                // test stays within WaitFor's limit.
                oFeed.PushFeed.RetryDelay = 0;
                // The peer answers 436 to the first IHAVE after reading the article, forcing one
                // retry.
                oPeer.Refuse = 1;
                NewsFeedsModule oModule = Module(oFeed);
                Join(oModule, _oCore.Server);
                try
                {
                    ConnectionData oConnection = ConnectionData.CreateInternalConnection();
                    // Its Path begins with peer.example, the feed's own Path, so the feed treats
                    // the article as having come through the peer and never offers it.
                    Assert.Equal(ResponseCode.TakeThisOk, Run(oConnection, "TAKETHIS <looped.push@example.org>", Article("<looped.push@example.org>", "feeds.push", "Path: peer.example!elsewhere\r\n")).ResponseCode);
                    // A local POST into feeds.push matches the feed's wildmat and is queued for
                    // the peer.
                    Assert.Equal(ResponseCode.ArticlePostedOk, Run(oConnection, "POST", Article("<1.push@example.org>", "feeds.push", "")).ResponseCode);
                    // Received fills only after an accepted IHAVE, that is after the retry that
                    // follows the 436.
                    WaitFor(() => oPeer.Received.Count > 0);
                }
                finally
                {
                    Leave(oModule, _oCore.Server);
                }
                // Exactly two offers, both of the posted article: the refused one and its retry;
                // the looped article never appears.
                Assert.Equal(new[] { "<1.push@example.org>", "<1.push@example.org>" }, oPeer.Offered.ToArray());
                Assert.Single(oPeer.Received);
                Assert.Contains("Message-ID: <1.push@example.org>", oPeer.Received[0]);
            }
        }

        [Fact]
        public void PushFeedCarriesAPostToThePeersNntpListener()
        {
            Group("feeds.across");
            using (PeerServer oPeer = new PeerServer("feeds.across"))
            {
                NewsFeed oFeed = Feed("across", oPeer.Port);
                oFeed.CreatePushFeed();
                oFeed.PushFeed.WorkerCount = 1;
                oFeed.PushFeed.Wildmat = "feeds.across";
                // POST instead of IHAVE, so the peer files the article as a new post in its own
                // group.
                oFeed.PushFeed.Method = PushFeed.PushMethod.POST;
                NewsFeedsModule oModule = Module(oFeed);
                Join(oModule, _oCore.Server);
                try
                {
                    Assert.Equal(ResponseCode.ArticlePostedOk, Run(ConnectionData.CreateInternalConnection(), "POST", Article("<1.across@example.org>", "feeds.across", "")).ResponseCode);
                    WaitFor(() => oPeer.Article("<1.across@example.org>") != null);
                }
                finally
                {
                    Leave(oModule, _oCore.Server);
                }
                // Posted with its From, Subject and Newsgroups, into the peer's group.
                string strArticle = oPeer.Article("<1.across@example.org>");
                Assert.Contains("\r\nSubject: Feed test\r\n", strArticle);
                // The peer gives the article its own Xref, number 1 in its group, on whatever host
                // name it uses.
                Assert.Matches("\r\nXref: \\S+ feeds.across:1\r\n", strArticle);
                Assert.EndsWith("\r\n\r\nBody of <1.across@example.org>\r\n", strArticle);
            }
        }

        [Fact]
        public void PeersStreamAndOfferArticlesThroughTheNntpListenerAndTheXrefMasterNumbersThem()
        {
            Group("feeds.transit");
            // A free port is taken for the core's own NNTP listener, started through the TradIndex
            // session tests' helper.
            int iPort = Loopback.FreePort();
            NNTPModule oListener = new TradIndexSessionTests(_oCore).StartNewsreader(iPort);
            NewsFeedsModule oModule = Module(null);
            ((NewsFeedsSettings)oModule.Settings).XrefMaster = "master.*";
            Join(oModule, _oCore.Server);
            try
            {
                using (TcpClient oClient = Loopback.Connect(iPort))
                {
                    StreamReader oReader = new StreamReader(oClient.GetStream(), Encoding.UTF8);
                    StreamWriter oWriter = new StreamWriter(oClient.GetStream(), new UTF8Encoding(false));
                    oWriter.NewLine = "\r\n";
                    oWriter.AutoFlush = true;
                    // The listener greets with 200 before any command is read.
                    Assert.StartsWith("200 ", oReader.ReadLine());

                    // 238 means the listener wants the not yet seen message-id.
                    oWriter.WriteLine("CHECK <1.transit@peer.example>");
                    Assert.StartsWith("238 <1.transit@peer.example>", oReader.ReadLine());
                    string strArticle = Article("<1.transit@peer.example>", "feeds.transit", "Path: peer.example\r\n");
                    oWriter.Write("TAKETHIS <1.transit@peer.example>\r\n" + strArticle + ".\r\n");
                    Assert.StartsWith("239 <1.transit@peer.example>", oReader.ReadLine());
                    oWriter.Write("TAKETHIS <1.transit@peer.example>\r\n" + strArticle + ".\r\n");
                    // The same article again by TAKETHIS is rejected with 439, as it is now
                    // stored.
                    Assert.StartsWith("439 <1.transit@peer.example>", oReader.ReadLine());
                    oWriter.WriteLine("CHECK <1.transit@peer.example>");
                    // CHECK for a stored message-id answers 438, and IHAVE for it 435, so
                    // duplicates are refused by all three commands.
                    Assert.StartsWith("438 <1.transit@peer.example>", oReader.ReadLine());
                    oWriter.WriteLine("IHAVE <1.transit@peer.example>");
                    Assert.StartsWith("435 ", oReader.ReadLine());

                    oWriter.WriteLine("IHAVE <2.transit@peer.example>");
                    // 335 asks for the article; a line holding a single dot ends it and 235
                    // accepts it.
                    Assert.StartsWith("335 ", oReader.ReadLine());
                    oWriter.Write(Article("<2.transit@peer.example>", "feeds.transit", "") + ".\r\n");
                    Assert.StartsWith("235 ", oReader.ReadLine());

                    // The Xref here names master.example, which matches master.*, so article 3 is
                    // filed as number 7 in feeds.transit.
                    oWriter.Write("TAKETHIS <3.transit@peer.example>\r\n" + Article("<3.transit@peer.example>", "feeds.transit", "Xref: master.example feeds.transit:7\r\n") + ".\r\n");
                    Assert.StartsWith("239 <3.transit@peer.example>", oReader.ReadLine());
                }
            }
            finally
            {
                Leave(oModule, _oCore.Server);
                // The listener is stopped after the module leaves, reversing the order they were
                // started in.
                oListener.ServerStopped(_oCore.Server);
            }
            // The stored Path has one element put in front of the peer's own, so peer.example is
            // now its second element.
            Assert.Equal("peer.example", CoreService.Current.Storage.Load("<1.transit@peer.example>").GetSingleHeaderString(Headers.Path).Split('!')[1]);
            // The IHAVE article is numbered 2 locally, article 1 having taken number 1 by
            // TAKETHIS.
            Assert.Equal("<2.transit@peer.example>", CoreService.Current.NewsgroupCache["feeds.transit"].Articles[2].MessageID);
            // Number 7 comes from the master Xref, leaving numbers 3 to 6 unused.
            Assert.Equal("<3.transit@peer.example>", CoreService.Current.NewsgroupCache["feeds.transit"].Articles[7].MessageID);
        }

        /// <summary>
        /// A newgroup control article with an X-PGP-Sig over its Control and Message-ID headers
        /// and body, signed in the throwaway key ring in home.
        /// </summary>
        private static string SignedNewgroup(string home, string messageId, string group)
        {
            string strArticle = Article(messageId, "feeds.control", "Control: newgroup " + group + "\r\n");
            string strText = Path.Combine(home, "signed.txt");
            // The signed text is built from the headers named in X-Signed-Headers, in that order,
            // then a blank line and the body with a closing CRLF, which the verifier has to
            // rebuild the same way.
            File.WriteAllText(strText, "X-Signed-Headers: Control,Message-ID\r\nControl: newgroup " + group + "\r\nMessage-ID: " + messageId +
                "\r\n\r\n" + new NewsArticle(strArticle).Body + "\r\n");
            // An armoured detached signature in text mode is written beside the text as
            // signed.txt.asc, using the key in home.
            CommonNetTests.Gpg(home, "--yes --armor --textmode --detach-sign --output " + strText + ".asc " + strText);
            string[] strArmour = File.ReadAllLines(strText + ".asc");
            // Armour lines after the first empty line are the signature data; the last line, the
            // END marker, is left out by the count below.
            int iStart = Array.IndexOf(strArmour, "") + 1;
            // The signature lines are joined with spaces into one header value and inserted just
            // before the blank line that ends the headers.
            return strArticle.Replace("\r\n\r\n", "\r\nX-PGP-Sig: 1 Control,Message-ID " +
                string.Join(" ", strArmour, iStart, strArmour.Length - iStart - 1) + "\r\n\r\n");
        }

        [Fact]
        public void NewgroupAndRmgroupApplyThroughTheFirstFilterThatAcceptsAndGpgChecksSignatures()
        {
            // A throwaway gpg home under the temp folder, so the key ring and agent do not touch
            // the user's own.
            string strHome = Path.Combine(Path.GetTempPath(), "gpg-" + Guid.NewGuid().ToString("N").Substring(0, 8));
            Directory.CreateDirectory(strHome);
            // An ed25519 signing key that never expires, made without prompts by quick-gen-key.
            CommonNetTests.Gpg(strHome, "--quick-gen-key \"Control <control@example.org>\" ed25519 sign never");
            // The public key is exported as armour into ring.asc, the key ring the signed filter
            // checks against.
            CommonNetTests.Gpg(strHome, "--armor --output " + strHome + "/ring.asc --export");

            NewsFeedsModule oModule = Module(null);
            NewsFeedsSettings.ControlMessageFilters oFilters = ((NewsFeedsSettings)oModule.Settings).ControlFilters;
            ControlMessageFilter oSigned = oFilters.CreateNew();
            oSigned.Newsgroups = "feeds.signed.*";
            oSigned.Sender = "*";
            oSigned.NewGroup = true;
            oSigned.RequirePGP = true;
            // Only feeds.signed.* groups need a signature, verified against this ring.
            oSigned.PGPKeyRing = Path.Combine(strHome, "ring.asc");
            oSigned.VirtualServers.Add(_oCore.Server);
            oFilters.Add(oSigned);
            ControlMessageFilter oPlain = oFilters.CreateNew();
            oPlain.Newsgroups = "feeds.created";
            // The pattern matches the From that Article writes, so only that sender may create or
            // remove feeds.created.
            oPlain.Sender = "*<ann@example.org>";
            oPlain.NewGroup = oPlain.RmGroup = true;
            oPlain.VirtualServers.Add(_oCore.Server);
            oFilters.Add(oPlain);
            Join(oModule, _oCore.Server);
            try
            {
                ConnectionData oConnection = ConnectionData.CreateInternalConnection();
                // The body line "group, tab, description" supplies the new group's description;
                // the trailing "(Moderated)" is not kept, as the assert on Description shows.
                Run(oConnection, "TAKETHIS <1.control@example.org>", Article("<1.control@example.org>", "feeds.control",
                    "Control: newgroup feeds.created moderated\r\n") + "For your newsgroups file:\r\nfeeds.created\tMade by control (Moderated)\r\n");
                Run(oConnection, "TAKETHIS <2.control@example.org>", SignedNewgroup(strHome, "<2.control@example.org>", "feeds.signed.group"));
                // The Control line is changed after signing, so the signature no longer matches
                // and the group must not be created.
                string strForged = SignedNewgroup(strHome, "<3.control@example.org>", "feeds.signed.x").Replace("newgroup feeds.signed.x", "newgroup feeds.signed.forged");
                Run(oConnection, "TAKETHIS <3.control@example.org>", strForged);
                Newsgroup oCreated = _oCore.Server.Newsgroups["feeds.created"];
                Assert.NotNull(oCreated);
                Assert.Equal(GroupStatus.Moderated, oCreated.Status);
                Assert.Equal("Made by control", oCreated.Description);
                Assert.NotNull(_oCore.Server.Newsgroups["feeds.signed.group"]);
                // The forged group is looked for in the cache, not only in the server's list, so
                // it was not created at all.
                Assert.Null(CoreService.Current.NewsgroupCache["feeds.signed.forged"]);

                // An rmgroup given only in a "cmsg" Subject, with no Control header, is still
                // applied by the plain filter.
                Run(oConnection, "TAKETHIS <4.control@example.org>", Article("<4.control@example.org>", "feeds.control", "Subject: cmsg rmgroup feeds.created\r\n"));
                Assert.Null(_oCore.Server.Newsgroups["feeds.created"]);
            }
            finally
            {
                Leave(oModule, _oCore.Server);
                // The agent started for the temporary home is stopped before its folder is
                // deleted.
                Process.Start("gpgconf", "--homedir " + strHome + " --kill gpg-agent").WaitForExit(30000);
                Directory.Delete(strHome, true);
            }
        }
    }

    /// <summary>
    /// A second news server in an application domain of its own, with its own registry and install
    /// folder: the core on TradIndex with one group, Newsreader access listening on 127.0.0.1 and
    /// News feeds (which takes IHAVE), created behind the licence check as the tests create them.
    /// </summary>
    public class PeerServer : IDisposable
    {
        /// <summary>
        /// The domain reuses this domain's setup, so test assemblies load from the same folder
        /// there.
        /// </summary>
        private readonly AppDomain _oDomain = AppDomain.CreateDomain("peer", null, AppDomain.CurrentDomain.SetupInformation);
        private readonly Core _oCore;

        public int Port { get; private set; }

        public PeerServer(string group)
        {
            // The Core is created inside the peer domain and used here through a proxy, so its
            // statics, including CoreService.Current, stay apart from the test's core.
            _oCore = (Core)_oDomain.CreateInstanceAndUnwrap(typeof(Core).Assembly.FullName, typeof(Core).FullName);
            // Start returns the port of the peer's NNTP listener, which the feeds under test
            // connect to.
            Port = _oCore.Start(group);
        }

        public void Post(string article)
        {
            _oCore.Post(article);
        }

        public string Article(string messageId)
        {
            return _oCore.Article(messageId);
        }

        public void Dispose()
        {
            _oCore.Stop();
            // The core is stopped before the domain is unloaded, so its listener and modules are
            // shut down while they can still run.
            AppDomain.Unload(_oDomain);
        }

        internal class Core : MarshalByRefObject
        {
            /// <summary>
            /// A fresh folder per peer, holding its install files and its registry.
            /// </summary>
            private readonly string _strRoot = Path.Combine(Path.GetTempPath(), "brarizo-peer-" + Guid.NewGuid().ToString("N"));
            private CoreFixture _oCore;
            private NNTPModule _oListener;
            private NewsFeedsModule _oFeeds;

            public int Start(string group)
            {
                // Mono keeps HKLM where MONO_REGISTRY_PATH says, read once in each domain.
                typeof(Microsoft.Win32.Registry).Assembly.GetType("Microsoft.Win32.KeyHandler").GetField("machine_store", BindingFlags.Static | BindingFlags.NonPublic)
                    .SetValue(null, Path.Combine(_strRoot, "registry"));
                // The fixture is built on the peer's own folder after the registry path is set, so
                // it reads and writes there.
                _oCore = new CoreFixture(_strRoot);
                _oCore.Server.Newsgroups.Add(CoreService.Current.NewsgroupCache.Add(group, "Peer", GroupStatus.Active));
                int iPort = Loopback.FreePort();
                _oListener = new TradIndexSessionTests(_oCore).StartNewsreader(iPort);
                _oFeeds = new NewsFeedsModule();
                // The peer's NewsFeedsModule has no feeds; joining it gives the peer's listener
                // the module's handling of incoming articles.
                NewsFeedTests.Join(_oFeeds, _oCore.Server);
                return iPort;
            }

            public void Post(string article)
            {
                // Saved through an internal connection, so the article is filed and numbered in
                // the peer's group as a local post would be.
                new NewsArticle(_oCore.Server, article).Save(ConnectionData.CreateInternalConnection());
            }

            public string Article(string messageId)
            {
                NewsArticle oArticle = CoreService.Current.Storage.Load(messageId);
                // Null when the message-id is not stored; otherwise the whole article, headers and
                // body, as UTF-8 text.
                return oArticle == null ? null : Encoding.UTF8.GetString(oArticle.ToString(true, true));
            }

            public void Stop()
            {
                // The feeds module leaves first, then the listener stops and the fixture goes, the
                // reverse of Start.
                NewsFeedTests.Leave(_oFeeds, _oCore.Server);
                _oListener.ServerStopped(_oCore.Server);
                _oCore.Dispose();
            }

            public override object InitializeLifetimeService()
            {
                // A null lease keeps the remoting proxy alive for as long as the peer domain
                // exists, however long a test runs.
                return null;
            }
        }
    }

    /// <summary>
    /// A scripted NNTP peer on 127.0.0.1: it serves its articles, numbered from 1, in one group by
    /// GROUP, XHDR Message-ID, XOVER and ARTICLE (by number or message-id), and keeps what is
    /// offered to it by IHAVE (after answering 436 to the first Refuse of them).
    /// </summary>
    internal class NntpPeer : IDisposable
    {
        private TcpListener _oListener;
        private string _strGroup;
        private string[] _strArticles;

        public int Port { get; private set; }
        public List<string> Offered = new List<string>();
        public List<string> Received = new List<string>();
        /// <summary>How many of the next articles offered by IHAVE are answered 436.</summary>
        public int Refuse;

        public NntpPeer(string group, params string[] articles)
        {
            _strGroup = group;
            _strArticles = articles;
            // Port 0 lets the system pick a free loopback port, read back just below.
            _oListener = new TcpListener(IPAddress.Loopback, 0);
            _oListener.Start();
            Port = ((IPEndPoint)_oListener.LocalEndpoint).Port;
            // Background threads do not keep the test process alive if a connection is still open.
            new Thread(Accept) { IsBackground = true }.Start();
        }

        private void Accept()
        {
            try
            {
                while (true)
                {
                    // Stopping the listener in Dispose makes this call throw SocketException,
                    // which ends the loop quietly.
                    TcpClient oClient = _oListener.AcceptTcpClient();
                    new Thread(() => Serve(oClient)) { IsBackground = true }.Start();
                }
            }
            catch (SocketException)
            {
            }
        }

        private string Header(int number, string name)
        {
            // Takes the first line of the article that starts with the name and a colon, searching
            // headers and body alike; number is 1-based.
            foreach (string strLine in _strArticles[number - 1].Split(new[] { "\r\n" }, StringSplitOptions.None))
            {
                if (strLine.StartsWith(name + ": "))
                {
                    return strLine.Substring(name.Length + 2);
                }
            }
            // A missing header gives an empty field, not an error.
            return "";
        }

        private void Serve(TcpClient client)
        {
            using (client)
            {
                StreamReader oReader = new StreamReader(client.GetStream(), Encoding.UTF8);
                StreamWriter oWriter = new StreamWriter(client.GetStream(), new UTF8Encoding(false));
                oWriter.NewLine = "\r\n";
                oWriter.AutoFlush = true;
                oWriter.WriteLine("200 peer.example ready");
                string strLine;
                while ((strLine = oReader.ReadLine()) != null)
                {
                    string[] strArgs = strLine.Split(' ');
                    switch (strArgs[0].ToUpperInvariant())
                    {
                        case "DATE":
                            oWriter.WriteLine("111 " + DateTime.UtcNow.ToString("yyyyMMddHHmmss", CultureInfo.InvariantCulture));
                            break;
                        case "NEWGROUPS":
                            // One WriteLine carries both the status and the closing dot, so the
                            // new-groups list is empty.
                            oWriter.WriteLine("231 none\r\n.");
                            break;
                        case "GROUP":
                            // Reports the article count, low number 1 and high number equal to the
                            // count.
                            oWriter.WriteLine("211 {0} 1 {0} {1}", _strArticles.Length, _strGroup);
                            break;
                        case "XHDR":
                        case "XOVER":
                            oWriter.WriteLine(strArgs[0] == "XHDR" ? "221 headers" : "224 overview");
                            for (int i = 1; i <= _strArticles.Length; i++)
                            {
                                // XOVER fields are number, Subject, From, Date, Message-ID, an
                                // empty References, then a fixed 40 bytes and 1 line.
                                oWriter.WriteLine(strArgs[0] == "XHDR" ? i + " " + Header(i, "Message-ID") : string.Join("\t", i.ToString(),
                                    Header(i, "Subject"), Header(i, "From"), Header(i, "Date"), Header(i, "Message-ID"), "", "40", "1"));
                            }
                            oWriter.WriteLine(".");
                            break;
                        case "ARTICLE":
                            // A message-id argument finds its article by its Message-ID line; not
                            // found gives -1 + 1 = 0, so "ARTICLE 1" falls through and is parsed
                            // as a number.
                            int iNumber = Array.FindIndex(_strArticles, a => a.Contains("Message-ID: " + strArgs[1] + "\r\n")) + 1;
                            if (iNumber == 0)
                            {
                                int.TryParse(strArgs[1], out iNumber);
                            }
                            // Each article already ends in CRLF, so the terminating dot line
                            // follows directly.
                            oWriter.Write("220 {0} {1}\r\n{2}.\r\n", iNumber, Header(iNumber, "Message-ID"), _strArticles[iNumber - 1]);
                            break;
                        case "IHAVE":
                            lock (Offered)
                            {
                                Offered.Add(strArgs[1]);
                            }
                            oWriter.WriteLine("335 send it");
                            StringBuilder oArticle = new StringBuilder();
                            // The article is always read in full after 335, and any refusal is
                            // sent only after that.
                            while ((strLine = oReader.ReadLine()) != ".")
                            {
                                oArticle.Append(strLine + "\r\n");
                            }
                            // Each refusal uses up one count, so with Refuse = 1 the second offer
                            // of the same article is kept.
                            if (Refuse > 0)
                            {
                                Refuse--;
                                oWriter.WriteLine("436 try again later");
                                break;
                            }
                            lock (Received)
                            {
                                Received.Add(oArticle.ToString());
                            }
                            oWriter.WriteLine("235 thanks");
                            break;
                        case "QUIT":
                            oWriter.WriteLine("205 bye");
                            // Returning leaves the using block, which closes the connection after
                            // the 205.
                            return;
                        default:
                            oWriter.WriteLine("500 what?");
                            break;
                    }
                }
            }
        }

        public void Dispose()
        {
            // Ends the Accept loop through its SocketException; connections already open stay
            // served by their own threads.
            _oListener.Stop();
        }
    }
}
