/*
 * Exercises four plug-in modules on the shared core server: expiry, filtering with built-in rules
 * and a compiled C# rule plug-in, activity logging, and article removal. Each test starts one
 * module through Join, opens a connection with Connect so the module hears of it, and sends
 * commands through Run, which wraps the core's ProcessCommand in the module's hooks. It then
 * closes with Disconnect and stops the module in a finally block. Results are checked through
 * response codes and lines, article storage, the event log and the day's log file. Groups added
 * here are not removed again.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using LANNEVEL.BrariZo.AccessControl;
using LANNEVEL.BrariZo.Common;
using LANNEVEL.BrariZo.Expiry;
using LANNEVEL.BrariZo.Filtering;
using LANNEVEL.BrariZo.Logging;
using LANNEVEL.BrariZo.Removal;
using LANNEVEL.Common.Scripting;
using Xunit;

namespace BrariZo.Tests
{
    /// <summary>
    /// The plug-in modules Expiry, Filtering, Activity logging and Removal on the core and its TradIndex
    /// storage. None is Basic, so each is created behind the licence check and joined as
    /// CoreService.AddModule would: its settings, Load, ServerStarted for the running server; its
    /// Before hook runs ahead of CoreCommands and its After hook after it, as their priorities say.
    /// (The Before hooks of Basic modules in CoreService run after the module's here.)
    /// </summary>
    [Collection("Core")]
    public class ModuleTests
    {
        private readonly CoreFixture _oCore;

        /// <summary>
        /// xUnit passes in the collection's shared fixture; this class has no per-test cleanup of
        /// its own.
        /// </summary>
        public ModuleTests(CoreFixture core)
        {
            _oCore = core;
        }

        /// <summary>
        /// Settings are loaded before ServerStarted, so the module starts with them; the tests add
        /// their rules to the loaded settings after start.
        /// </summary>
        private T Join<T>() where T : IModuleServer, new()
        {
            T oModule = new T();
            oModule.Settings.Load();
            oModule.ServerStarted(_oCore.Server);
            return oModule;
        }

        /// <summary>
        /// Each test uses its own group name so that tests do not see each other's articles in the
        /// shared server.
        /// </summary>
        private void Group(string name)
        {
            _oCore.Server.Newsgroups.Add(CoreService.Current.NewsgroupCache.Add(name, "Module test", GroupStatus.Active));
        }

        /// <summary>
        /// A newsreader's connection to the test server, as the NNTP listener makes it.
        /// </summary>
        private ConnectionData Connect(IModuleServer module)
        {
            // The core's connect response is handed to the module's UserConnected hook, so modules
            // that log or track connections see it.
            ConnectionData oConnection = new ConnectionData(IPAddress.Loopback, IPAddress.Loopback, _oCore.Server);
            ResponseData oResponse = CoreService.Current.ConnectUser(oConnection);
            module.UserConnected(oConnection, oResponse);
            return oConnection;
        }

        /// <summary>
        /// The module hears of the disconnect before the core ends the connection, the reverse of
        /// Connect.
        /// </summary>
        private static void Disconnect(IModuleServer module, ConnectionData connection)
        {
            module.UserDisconnected(connection);
            CoreService.Current.DisconnectUser(connection);
        }

        private static ResponseData Run(IModuleServer module, ConnectionData connection, string command, string article)
        {
            connection.CurrentCommand = new CommandData(command);
            if (article != null)
            {
                // The article text is parsed against the connection's virtual server and attached
                // to the command, as a posted article would be.
                connection.CurrentCommand.PostedArticle = new NewsArticle(connection.VirtualServer, article);
            }
            module.BeforeExecuteCommand(connection);
            CoreService.Current.ProcessCommand(connection);
            module.AfterExecuteCommand(connection);
            return connection.CurrentResponse;
        }

        /// <summary>
        /// The Date is formatted with the invariant culture and a literal +0000, so it reads the
        /// same under any machine culture, and callers pass UTC times. The more argument must be
        /// whole header lines ending in CRLF, because it goes just before the blank line.
        /// </summary>
        private static string Article(string messageId, string newsgroups, string subject, DateTime date, string more, string body)
        {
            return "From: Ann <ann@example.org>\r\nNewsgroups: " + newsgroups + "\r\nSubject: " + subject +
                "\r\nMessage-ID: " + messageId + "\r\nDate: " + date.ToString("ddd, dd MMM yyyy HH:mm:ss +0000", CultureInfo.InvariantCulture) +
                "\r\n" + more + "\r\n" + body + "\r\n";
        }

        [Fact]
        public void ExpiryDeletesArticlesPastTheRuleAndRefusesOnesArrivingTooOld()
        {
            Group("expiry.test");
            foreach (string strArticle in new[] {
                Article("<old.expiry@example.org>", "expiry.test", "Old", DateTime.UtcNow.AddDays(-10), "", "Old news"),
                Article("<new.expiry@example.org>", "expiry.test", "New", DateTime.UtcNow, "", "New news") })
            {
                // These articles go straight to storage through an internal connection before the
                // module is joined, so no expiry check applies to them on the way in.
                new NewsArticle(CoreService.Current.VirtualServerCache.MainServer, strArticle).Save(ConnectionData.CreateInternalConnection());
            }

            ExpiryModule oModule = Join<ExpiryModule>();
            // expiry.* covers the group, and a MaxAge of 5 days puts the ten-day-old article past
            // the limit and the new one within it.
            oModule.ExpirySettings.Rules.Add(new ExpiryRule { Newsgroups = "expiry.*", MaxAge = 5 });
            try
            {
                ConnectionData oConnection = Connect(oModule);
                // GROUP answers with count, low and high: "2 1 2" means two articles numbered 1 to
                // 2.
                Assert.StartsWith("2 1 2 expiry.test", Run(oModule, oConnection, "GROUP expiry.test", null).ResponseLine);
                // Deletion is awaited by polling GROUP every 100 ms for at most 20 seconds until
                // the count reads 1; if it never does, the next assert fails on the last response.
                oModule.ExpirySettings.ExpireNow();
                Stopwatch oWatch = Stopwatch.StartNew();
                string strGroup;
                while (!(strGroup = Run(oModule, oConnection, "GROUP expiry.test", null).ResponseLine).StartsWith("1 ") && oWatch.Elapsed < TimeSpan.FromSeconds(20))
                {
                    Thread.Sleep(100);
                }
                // "1 2 2": one article is left, with low and high both 2, because article 1 was
                // the one removed.
                Assert.StartsWith("1 2 2 expiry.test", strGroup);
                Assert.Null(CoreService.Current.Storage.Load("<old.expiry@example.org>"));
                Assert.NotNull(CoreService.Current.Storage.Load("<new.expiry@example.org>"));

                // Six days old is one day past MaxAge. POST refuses it with PostingBlocked and the
                // age message, and TAKETHIS refuses it with the streaming failure code.
                string strTooOld = Article("<late.expiry@example.org>", "expiry.test", "Late", DateTime.UtcNow.AddDays(-6), "", "Late news");
                ResponseData oResponse = Run(oModule, oConnection, "POST", strTooOld);
                Assert.Equal(ResponseCode.PostingBlocked, oResponse.ResponseCode);
                Assert.Equal("Article is too old - maximum age is 5 days", oResponse.ResponseLine);
                Assert.Equal(ResponseCode.ArticleStreamFailed, Run(oModule, oConnection, "TAKETHIS", strTooOld).ResponseCode);
                Disconnect(oModule, oConnection);
                Assert.Null(CoreService.Current.Storage.Load("<late.expiry@example.org>"));
            }
            finally
            {
                oModule.ServerStopped(_oCore.Server);
            }
        }

        [Fact]
        public void FiltersRejectWhatTheirRulesMatchAndActionsEditThePostsTheyPass()
        {
            Group("filter.test");
            FilteringModule oModule = Join<FilteringModule>();
            {
                // A rejecting filter answers with its Message as the response line, so each case
                // below uses the filter's name both in its Message-ID and as the expected line.
                FilterCollection oFilters = ((FilteringSettings.ServerFilteringSetting)oModule.Settings[_oCore.Server]).Filters;
                oFilters.Add(Filter("size", new SizeRule { MaxBytes = 100 }));
                oFilters.Add(Filter("crossposted", new CrossPostingRule { MaxNewsgroups = 2 }));
                oFilters.Add(Filter("header", new HeaderRule { Header = "Subject", Value = "WIN", Comparison = LANNEVEL.BrariZo.Filtering.StringComparison.Contains }));
                oFilters.Add(Filter("newsgroup", new NewsgroupRule { Newsgroups = "filter.banned" }));
                // The kept post below passes every filter, so this rule does not match the
                // loopback client.
                oFilters.Add(Filter("ip", new IPAddressRule { NetworkAddress = "0.0.0.0" }));
                // A null Message and Reject set to false make this filter edit posts rather than
                // refuse them: every filter.* post that gets through gains X-Filtered and loses
                // X-Secret.
                Filter oEdit = Filter(null, new NewsgroupRule { Newsgroups = "filter.*" });
                oEdit.Reject = false;
                oEdit.Actions.Add(new AddHeaderAction { Header = "X-Filtered", Value = "yes" });
                oEdit.Actions.Add(new DeleteHeaderAction { Header = "X-Secret" });
                oFilters.Add(oEdit);
            }
            try
            {
                ConnectionData oConnection = Connect(oModule);
                // Each case trips one rule: a 200-byte body against MaxBytes 100, three groups
                // against MaxNewsgroups 2, WIN inside the subject, and a post only to
                // filter.banned.
                foreach (string[] oCase in new[] {
                    new[] { "size", "filter.test", "Hello", new string('x', 200) },
                    new[] { "crossposted", "filter.test,filter.a,filter.b", "Hello", "Text" },
                    new[] { "header", "filter.test", "I WIN", "Text" },
                    new[] { "newsgroup", "filter.banned", "Hello", "Text" } })
                {
                    string strId = "<" + oCase[0] + ".filter@example.org>";
                    ResponseData oResponse = Run(oModule, oConnection, "POST", Article(strId, oCase[1], oCase[2], DateTime.UtcNow, "", oCase[3]));
                    Assert.Equal(ResponseCode.PostingBlocked, oResponse.ResponseCode);
                    Assert.Equal(oCase[0], oResponse.ResponseLine);
                    Assert.Null(CoreService.Current.Storage.Load(strId));
                }

                // The kept post carries X-Secret so that the delete action has something to
                // remove; the stored copy is checked after disconnecting.
                Assert.Equal(ResponseCode.ArticlePosted, Run(oModule, oConnection, "POST",
                    Article("<kept.filter@example.org>", "filter.test", "Hello", DateTime.UtcNow, "X-Secret: hidden\r\n", "Text")).ResponseCode);
                Disconnect(oModule, oConnection);
                NewsArticle oStored = CoreService.Current.Storage.Load("<kept.filter@example.org>");
                Assert.Equal("yes", oStored.GetSingleHeaderString("X-Filtered"));
                Assert.Null(oStored.GetSingleHeaderString("X-Secret"));
            }
            finally
            {
                oModule.ServerStopped(_oCore.Server);
            }
        }

        /// <summary>
        /// Builds a filter with one rule, whose message is the rejection text.
        /// </summary>
        private static Filter Filter(string message, LANNEVEL.BrariZo.Filtering.Rule rule)
        {
            Filter oFilter = new Filter();
            oFilter.Message = message;
            oFilter.Rules.Add(rule);
            return oFilter;
        }

        /// <summary>
        /// The sample scripts that first settings install are not in the commit, so each fails and
        /// is logged; a C# rule plug-in compiled through the scripting part does its job.
        /// </summary>
        [Fact]
        public void CSharpRulePluginFiltersAndMissingSamplesAreLogged()
        {
            // A uniquely named temp file holds the plug-in source so that runs do not collide, and
            // the finally block deletes it.
            string strSource = Path.Combine(Path.GetTempPath(), "rule" + Guid.NewGuid().ToString("N") + ".cs");
            // The rule matches a body of at most 2 bytes. The Article helper still ends an empty
            // body with CRLF, so that post counts as empty while "Some text" does not.
            File.WriteAllText(strSource, "public class NoBodyRule : LANNEVEL.BrariZo.Filtering.Rule {\n" +
                " public override bool IsMatch(LANNEVEL.BrariZo.Common.ConnectionData c) { return c.CurrentCommand.PostedArticle.BodyBytes <= 2; }\n" +
                " public override void NotifySaved(LANNEVEL.BrariZo.Common.ConnectionData c) { }\n}\n");
            Group("plugin.test");
            FilteringModule oModule = Join<FilteringModule>();
            {
                FilteringSettings.GlobalFilteringSetting oGlobal = oModule.FilteringSettings.GlobalFilterSettings;
                // AddSource makes the entry and Add registers it; CreateRule then builds the rule
                // by the class name set here.
                SourceConfiguration oPlugin = oGlobal.RulePlugins.AddSource();
                oPlugin.FileName = strSource;
                oPlugin.ClassName = "NoBodyRule";
                oGlobal.RulePlugins.Add(oPlugin);
                ((FilteringSettings.ServerFilteringSetting)oModule.Settings[_oCore.Server]).Filters.Add(Filter("empty", oGlobal.CreateRule("NoBodyRule")));
            }
            try
            {
                // Reads entries of the BrariZo event log on the local machine ('.') through
                // System.Diagnostics.EventLog, keeping only the default-plugin install errors.
                string[] oLogged = new EventLog("BrariZo", ".", "BrariZo").Entries.Cast<EventLogEntry>()
                    .Where(e => e.Message.StartsWith("Error installing default plugin ")).Select(e => e.Message).ToArray();
                Assert.Contains(oLogged, s => s.StartsWith("Error installing default plugin Auto Header Action.js: "));
                Assert.Contains(oLogged, s => s.StartsWith("Error installing default plugin Date Filter.vbs: "));

                ConnectionData oConnection = Connect(oModule);
                // An empty body trips the plug-in rule, and the response line is the filter's
                // message; the post with text is accepted.
                Assert.Equal("empty", Run(oModule, oConnection, "POST", Article("<empty.plugin@example.org>", "plugin.test", "Hello", DateTime.UtcNow, "", "")).ResponseLine);
                Assert.Equal(ResponseCode.ArticlePosted, Run(oModule, oConnection, "POST",
                    Article("<full.plugin@example.org>", "plugin.test", "Hello", DateTime.UtcNow, "", "Some text")).ResponseCode);
                Disconnect(oModule, oConnection);
            }
            finally
            {
                oModule.ServerStopped(_oCore.Server);
                File.Delete(strSource);
            }
        }

        [Fact]
        public void ActivityLogOfTheDayGetsALinePerCommand()
        {
            LoggingModule oModule = Join<LoggingModule>();
            try
            {
                ConnectionData oConnection = Connect(oModule);
                Run(oModule, oConnection, "DATE", null);
                Run(oModule, oConnection, "GROUP no.such.group", null);
                Disconnect(oModule, oConnection);

                // The current file is named by the local date, not UTC, and sits under "Log Files"
                // in the server's folder.
                RolloverLogFile oToday = oModule.LoggingSettings.GetLogFiles(_oCore.Server).Current;
                Assert.Equal(Path.Combine(_oCore.Server.VirtualPath, "Log Files", DateTime.Now.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture) + ".log"), oToday.FileName);
                // The first tab-separated field of each line is dropped and the rest joined with
                // '|', so the expected strings below leave it out.
                string[] oLines = oToday.Read().Split(new[] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries)
                    .Select(l => string.Join("|", l.Split('\t').Skip(1))).ToArray();
                // One line for the connect, one per command and one for the disconnect.
                Assert.Equal(4, oLines.Length);
                Assert.Equal("Information|Connect|127.0.0.1||||", oLines[0]);
                // DATE answers 111 with a 14-digit timestamp, matched by pattern because it
                // changes; the unknown group is logged as a Warning with its 411 line.
                Assert.Matches(@"^Information\|Request\|127\.0\.0\.1\|\|DATE\|\|111 \d{14}$", oLines[1]);
                Assert.Equal("Warning|Request|127.0.0.1||GROUP no.such.group||411 No such newsgroup", oLines[2]);
                Assert.Equal("Information|Disconnect|127.0.0.1||||", oLines[3]);
            }
            finally
            {
                oModule.ServerStopped(_oCore.Server);
            }
        }

        /// <summary>
        /// Access Control is Basic and loaded by AddModule, with a default group for everyone that
        /// may read and post, and the user ann; it is removed again for the other core tests.
        /// </summary>
        [Fact]
        public void CancelWithTheCancelKeyRemovesItsArticleAndOneWithoutIsRefused()
        {
            // Same setup as the moderation tests but without a moderators group; the permission
            // covers removal.*.
            CoreService.Current.AddModule(typeof(AccessControlModule));
            AccessControlSettings.ServerSetting oAccess = (AccessControlSettings.ServerSetting)CoreService.Current.GetModuleSettings(typeof(AccessControlModule))[_oCore.Server];
            DefaultGroup oEveryone = oAccess.CreateGroup();
            oEveryone.Name = "Everyone";
            oEveryone.Default = true;
            oAccess.Groups.Add(oEveryone);
            oAccess.UserDatabase.Add(oAccess.CreateGenericPrincipal());
            GenericPrincipal oAnn = oAccess.CreateGenericPrincipal();
            oAnn.Username = "ann";
            oAnn.SetPassword("secret");
            oAccess.UserDatabase.Add(oAnn);
            DefaultPermission oPermission = oAccess.CreatePermission();
            oPermission.Read = oPermission.Post = oPermission.Reply = true;
            oPermission.Wildmat = "removal.*";
            oPermission.Roles.Add("Everyone");
            oAccess.Permissions.Add(oPermission);
            oAccess.Load();
            Group("removal.test");

            RemovalModule oModule = Join<RemovalModule>();
            try
            {
                ConnectionData oAnnConnection = Connect(oModule);
                // AUTHINFO USER answers AuthIncomplete until PASS completes the login.
                Assert.Equal(ResponseCode.AuthIncomplete, Run(oModule, oAnnConnection, "AUTHINFO USER ann", null).ResponseCode);
                Assert.Equal(ResponseCode.AuthAccepted, Run(oModule, oAnnConnection, "AUTHINFO PASS secret", null).ResponseCode);
                Assert.Equal(ResponseCode.ArticlePosted, Run(oModule, oAnnConnection, "POST",
                    Article("<kept.removal@example.org>", "removal.test", "Hello", DateTime.UtcNow, "", "Text")).ResponseCode);

                // A second, unauthenticated connection sends a cancel control message for the
                // logged-in user's post.
                ConnectionData oOther = Connect(oModule);
                ResponseData oRefused = Run(oModule, oOther, "POST",
                    Article("<cancel1.removal@example.org>", "removal.test", "cmsg cancel", DateTime.UtcNow, "Control: cancel <kept.removal@example.org>\r\n", "Cancel"));
                // The unauthenticated cancel gets no Cancel-Key header, is refused, and the
                // article stays in storage.
                Assert.Null(oOther.CurrentCommand.PostedArticle.GetSingleHeaderString(Headers.CancelKey));
                Assert.Equal("You do not have permission to delete this article", oRefused.ResponseLine);
                Assert.NotNull(CoreService.Current.Storage.Load("<kept.removal@example.org>"));
                Disconnect(oModule, oOther);

                // Sent from the connection that posted the article, the cancel gains a Cancel-Key
                // header starting with sha1: and the article is deleted.
                ResponseData oDeleted = Run(oModule, oAnnConnection, "POST",
                    Article("<cancel2.removal@example.org>", "removal.test", "cmsg cancel", DateTime.UtcNow, "Control: cancel <kept.removal@example.org>\r\n", "Cancel"));
                Assert.StartsWith("sha1:", oAnnConnection.CurrentCommand.PostedArticle.GetSingleHeaderString(Headers.CancelKey));
                Assert.Equal("Article deleted successfully", oDeleted.ResponseLine);
                Assert.Null(CoreService.Current.Storage.Load("<kept.removal@example.org>"));
                Disconnect(oModule, oAnnConnection);
            }
            finally
            {
                // Cleanup as in the moderation tests: stop the module, remove access control and
                // delete its user files, so later core tests run without it.
                oModule.ServerStopped(_oCore.Server);
                CoreService.Current.DeleteModule(typeof(AccessControlModule));
                File.Delete(Path.Combine(_oCore.Server.VirtualPath, "Users.idx"));
                File.Delete(Path.Combine(_oCore.Server.VirtualPath, "PendingUsers.idx"));
            }
        }
    }
}
