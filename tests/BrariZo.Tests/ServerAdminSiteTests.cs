/*
 * Tests drive the ServerAdmin pages over real HTTP on a loopback port, against the core shared by
 * the "Core" collection. The constructor adds the access-control module and fills it with two
 * groups, three principals and one permission. It then joins the six static module instances to
 * the core's module list and starts an IpAspNetServer that serves the site under "/~test/". Each
 * test logs in as "boss" through Open and PostBack, which share one cookie container and replay a
 * page's hidden fields, and then checks settings objects, storage or files. Post sends an article
 * through the modules' hooks around CoreService.ProcessCommand. Dispose stops everything and
 * clears what the site saved.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.IO;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Web;
using LANNEVEL.BrariZo.AccessControl;
using LANNEVEL.BrariZo.Common;
using FilteringModule = LANNEVEL.BrariZo.Filtering.FilteringModule;
using FilteringSettings = LANNEVEL.BrariZo.Filtering.FilteringSettings;
using LANNEVEL.BrariZo.Logging;
using LANNEVEL.BrariZo.MailGateway;
using LANNEVEL.BrariZo.Moderation;
using LANNEVEL.BrariZo.Removal;
using WebModule = LANNEVEL.BrariZo.Web.WebModule;
using LANNEVEL.Common.AspNetHandler;
using EndPoint = LANNEVEL.Common.TcpServer.EndPoint;
using Xunit;

namespace BrariZo.Tests
{
    /// <summary>
    /// The per-server admin site (002) from out/ServerAdmin, served at "/~test/" as BrariZo5Svc
    /// serves it, used by a member of the server's Administrators group.
    /// </summary>
    [Collection("Core")]
    public class ServerAdminSiteTests : IDisposable
    {
        /// <summary>
        /// The shared fixture; its Server is the virtual server that the site administers, posts go
        /// to and files are cleaned from.
        /// </summary>
        private readonly CoreFixture _oCore;
        /// <summary>
        /// The fixture server's access-control setting, filled in the constructor and emptied,
        /// saved and dropped in Dispose.
        /// </summary>
        private readonly AccessControlSettings.ServerSetting _oSetting;
        /// <summary>
        /// Started at the end of the constructor and stopped first in Dispose, so no page runs
        /// while modules are being removed.
        /// </summary>
        private readonly IpAspNetServer _oServer;
        /// <summary>
        /// Ends in "/~test/" to match the module's VirtualDir, so Open can simply append a relative
        /// page path with its query.
        /// </summary>
        private readonly string _strUrl;
        /// <summary>
        /// xUnit makes a new instance for each test, so each test starts with no cookies and must
        /// call LogIn before pages that need the authentication cookie.
        /// </summary>
        private readonly CookieContainer _oCookies = new CookieContainer();
        /// <summary>
        /// Set by the server's UnhandledException handler; Open asserts it is still null after
        /// every page, so a server-side exception fails the test that caused it.
        /// </summary>
        private string _strError;
        // One instance of each for the whole class, as the service has: a log file stays open
        // while its module lives.
        private static readonly IModuleServer[] _aModules = { new FilteringModule(), new LoggingModule(), MailGatewayTests._oModule, new ModerationModule(), new RemovalModule(), new WebModule() };

        /// <summary>
        /// Static like _aModules, so the log path change and each module's Settings.Load run only
        /// on the first test of the class.
        /// </summary>
        private static bool _bLoaded;

        /// <summary>
        /// Reads the core's private _oModules list by reflection, so the modules can be joined
        /// without going through AddModule; the cast expects an IList&lt;IModuleServer&gt;.
        /// </summary>
        private static IList<IModuleServer> CoreModules
        {
            get { return (IList<IModuleServer>)typeof(CoreService).GetField("_oModules", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(CoreService.Current); }
        }

        public ServerAdminSiteTests(CoreFixture core)
        {
            _oCore = core;
            // Added here and deleted in Dispose, so every test gets freshly built groups, users
            // and permission.
            CoreService.Current.AddModule(typeof(AccessControlModule));
            // Indexing the module settings by the fixture's server yields that server's
            // ServerSetting.
            _oSetting = (AccessControlSettings.ServerSetting)CoreService.Current.GetModuleSettings(typeof(AccessControlModule))[_oCore.Server];
            DefaultGroup oAdministrators = _oSetting.CreateGroup();
            oAdministrators.Name = "Administrators";
            _oSetting.Groups.Add(oAdministrators);
            DefaultGroup oEveryone = _oSetting.CreateGroup();
            oEveryone.Name = "Everyone";
            // Everyone is the default group; the anonymous principal and both named users are its
            // members.
            oEveryone.Default = true;
            _oSetting.Groups.Add(oEveryone);
            // An administrator as the EditUser form makes one: also in the default group, which
            // the anonymous principal is in too (as the wizard's Public group).
            GenericPrincipal oBoss = _oSetting.CreateGenericPrincipal();
            oAdministrators.AddMember(oBoss);
            oEveryone.AddMember(oBoss);
            oBoss.Username = "boss";
            oBoss.SetPassword("secret");
            _oSetting.UserDatabase.Add(oBoss);
            GenericPrincipal oReader = _oSetting.CreateGenericPrincipal();
            oEveryone.AddMember(oReader);
            oReader.Username = "reader";
            oReader.SetPassword("secret");
            _oSetting.UserDatabase.Add(oReader);
            // The anonymous principal gets no username or password; its membership in Everyone
            // gives it the permission below.
            GenericPrincipal oAnonymous = _oSetting.CreateGenericPrincipal();
            oEveryone.AddMember(oAnonymous);
            _oSetting.UserDatabase.Add(oAnonymous);
            // Read, post and reply on groups matching "site.*" for the Everyone role; every group
            // these tests create is named site.something, so anonymous posts in Post fall under
            // it.
            DefaultPermission oPermission = _oSetting.CreatePermission();
            oPermission.Read = oPermission.Post = oPermission.Reply = true;
            oPermission.Wildmat = "site.*";
            oPermission.Roles.Add("Everyone");
            _oSetting.Permissions.Add(oPermission);
            _oSetting.Load();
            // The site expects this template folder; CreateDirectory does nothing when it already
            // exists.
            Directory.CreateDirectory(Path.Combine(Modules.InstallPath, "Web Templates", "Default"));
            if (!_bLoaded)
            {
                // Another class's logging module keeps today's file in "Log Files" open.
                ((LoggingModule)_aModules[1]).LoggingSettings.LogPath = "Site Log Files";
                foreach (IModuleServer oLicensed in _aModules)
                {
                    oLicensed.Settings.Load();
                }
                _bLoaded = true;
            }
            // Runs for every test because Dispose removes each module with ServerStopped and
            // DeleteModule, while the instances themselves are reused.
            foreach (IModuleServer oLicensed in _aModules)
            {
                // Licensed: joined as CoreService.AddModule would.
                lock (CoreModules)
                {
                    CoreModules.Add(oLicensed);
                }
                oLicensed.ServerStarted(_oCore.Server);
            }

            int iPort = Loopback.FreePort();
            _oServer = new IpAspNetServer();
            // Records the exception text instead of letting it escape on a server thread; Open's
            // Assert.Null reports it.
            _oServer.UnhandledException = delegate(object sender, UnhandledExceptionEventArgs e) { _strError = e.ExceptionObject.ToString(); };
            EndPoint oEndPoint = new EndPoint();
            oEndPoint.IPAddress = "127.0.0.1";
            oEndPoint.Port = iPort;
            _oServer.BindTo(oEndPoint);
            VirtualServerAspNetModule oModule = new VirtualServerAspNetModule();
            oModule.VirtualDir = "/~test/";
            // Four levels up from the test output folder, then out/ServerAdmin, resolved to an
            // absolute path.
            oModule.Path = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "..", "..", "..", "..", "out", "ServerAdmin"));
            oModule.VirtualServer = _oCore.Server;
            // Passes the static Current properties of CoreService and CommonSettings with this
            // process's values, so the pages act on the fixture's core and settings.
            oModule.SetStatic(typeof(CoreService).GetProperty("Current"), CoreService.Current);
            oModule.SetStatic(typeof(CommonSettings).GetProperty("Current"), CommonSettings.Current);
            _oServer.AddModule(oModule);
            _oServer.Start();
            _strUrl = "http://127.0.0.1:" + iPort + "/~test/";
        }

        public void Dispose()
        {
            // Stopping the server before the modules keeps a late request from reaching a module
            // already stopped.
            _oServer.Stop();
            foreach (IModuleServer oModule in _aModules)
            {
                oModule.ServerStopped(_oCore.Server);
                CoreService.Current.DeleteModule(oModule.GetType());
            }
            // The moderation queue's groups stay on disk for the next module otherwise.
            if (Directory.Exists(Path.Combine(_oCore.Server.VirtualPath, "Moderation Queue")))
                Directory.Delete(Path.Combine(_oCore.Server.VirtualPath, "Moderation Queue"), true);
            // What the site saved goes, so the next test (and class) starts from nothing.
            _oSetting.Groups.Clear();
            _oSetting.Permissions.Clear();
            _oSetting.BlacklistAddresses.Clear();
            // Saving the emptied groups, permissions and blacklist overwrites whatever the site
            // saved, before the module itself is deleted.
            CoreService.Current.SaveSettings(typeof(AccessControlModule), _oCore.Server);
            CoreService.Current.DeleteModule(typeof(AccessControlModule));
            // File.Delete does not throw when the file is absent, so tests that never created
            // users still dispose cleanly.
            File.Delete(Path.Combine(_oCore.Server.VirtualPath, "Users.idx"));
            File.Delete(Path.Combine(_oCore.Server.VirtualPath, "PendingUsers.idx"));
        }

        /// <summary>
        /// Fetches a page of the site (a form POST when fields are given) and fails on an error
        /// page, a redirect to the log-in page or a server error.
        /// </summary>
        private string Open(string page, string fields, bool loggedIn = true)
        {
            // The page string may carry a query, for example "Users/EditUser.aspx?id=...", since
            // it is appended as is.
            HttpWebRequest oRequest = (HttpWebRequest)WebRequest.Create(_strUrl + page);
            // Both the connect and the read/write timeouts are 120000 ms.
            oRequest.Timeout = oRequest.ReadWriteTimeout = 120000;
            oRequest.CookieContainer = _oCookies;
            oRequest.KeepAlive = false;
            // A non-null fields string is sent as an urlencoded POST body exactly as given, so it
            // must already be encoded, as Field and PostBack produce it; null makes a GET.
            if (fields != null)
            {
                byte[] aForm = Encoding.UTF8.GetBytes(fields);
                oRequest.Method = "POST";
                oRequest.ContentType = "application/x-www-form-urlencoded";
                using (Stream oBody = oRequest.GetRequestStream())
                {
                    oBody.Write(aForm, 0, aForm.Length);
                }
            }
            try
            {
                using (HttpWebResponse oResponse = (HttpWebResponse)oRequest.GetResponse())
                using (StreamReader oReader = new StreamReader(oResponse.GetResponseStream()))
                {
                    string strPage = oReader.ReadToEnd();
                    string strPath = oResponse.ResponseUri.AbsolutePath;
                    // && binds tighter than ||, so with loggedIn false anything passes; otherwise
                    // the final URI after redirects must not hold "login.aspx" and must not hold
                    // "/Error/" unless the page itself starts with "Error/". Example: asking for
                    // "Users/Default.aspx" and landing on "/~test/Error/NoAccess.aspx" fails,
                    // while asking for "Error/NoAccess.aspx" passes.
                    Assert.True(!loggedIn || (page.StartsWith("Error/") || strPath.IndexOf("/Error/", StringComparison.OrdinalIgnoreCase) < 0)
                        && strPath.IndexOf("login.aspx", StringComparison.OrdinalIgnoreCase) < 0, page + " -> " + oResponse.ResponseUri + "\n" + strPage);
                    // Checked after every page, so a server exception shows up at the request that
                    // raised it.
                    Assert.Null(_strError);
                    return strPage;
                }
            }
            catch (WebException e)
            {
                // Rethrows with the error response's body when there is one, so the server's error
                // page text appears in the failure; otherwise only the exception message is used.
                throw new Exception(page + ": " + (e.Response == null ? e.Message : new StreamReader(e.Response.GetResponseStream()).ReadToEnd()), e);
            }
        }

        /// <summary>
        /// The page's hidden fields (view state, event validation) and the given fields, posted.
        /// </summary>
        private string PostBack(string page, string html, string fields)
        {
            StringBuilder oForm = new StringBuilder();
            // Matches only hidden inputs written with type before name; value may follow anywhere
            // later in the tag.
            foreach (Match oMatch in Regex.Matches(html, "<input type=\"hidden\" name=\"([^\"]+)\"[^>]*value=\"([^\"]*)\""))
            {
                // Event target and argument are left out so the caller can supply them, as the
                // blacklist delete does. Values are HTML-decoded, then URL-encoded: "a&amp;b"
                // becomes "a&b" and then "a%26b".
                if (oMatch.Groups[1].Value != "__EVENTTARGET" && oMatch.Groups[1].Value != "__EVENTARGUMENT")
                    oForm.Append(HttpUtility.UrlEncode(oMatch.Groups[1].Value)).Append('=').Append(HttpUtility.UrlEncode(HttpUtility.HtmlDecode(oMatch.Groups[2].Value))).Append('&');
            }
            // The caller's fields go last, after the trailing '&' of the hidden fields.
            return Open(page, oForm.Append(fields).ToString());
        }

        private void LogIn()
        {
            // Fetched with loggedIn false, because landing on login.aspx is expected here.
            string strLogin = Open("login.aspx", null, false);
            // The ReturnUrl decodes to "/~test/Default.aspx"; after the redirect that page must
            // contain "boss", which proves the log-in took effect.
            Assert.Contains("boss", PostBack("login.aspx?ReturnUrl=%2f%7etest%2fDefault.aspx", strLogin,
                "ctl00%24BodyPlaceHolder%24Login%24UserName=boss&ctl00%24BodyPlaceHolder%24Login%24Password=secret&ctl00%24BodyPlaceHolder%24Login%24LoginButton=Log+In"));
        }

        private static string Field(string name, string value)
        {
            return "ctl00%24BodyPlaceHolder%24" + HttpUtility.UrlEncode(name).Replace("%24", "$").Replace("$", "%24") + "=" + HttpUtility.UrlEncode(value) + "&";
        }

        /// <summary>
        /// An article posted by an anonymous newsreader to this server, through the joined
        /// modules' hooks as the NNTP session calls them.
        /// </summary>
        private ResponseData Post(string group, string messageId, string text = "Text")
        {
            // Local and remote addresses are both loopback and no user is authenticated, so the
            // post is made as the anonymous principal.
            ConnectionData oConnection = new ConnectionData(IPAddress.Loopback, IPAddress.Loopback, _oCore.Server);
            CoreService.Current.ConnectUser(oConnection);
            oConnection.CurrentCommand = new CommandData("POST");
            // The Date header uses the "r" (RFC 1123) format; the body is the given text, by
            // default "Text".
            oConnection.CurrentCommand.PostedArticle = new NewsArticle(_oCore.Server, "From: Ann <ann@example.org>\r\nNewsgroups: " + group +
                "\r\nSubject: Words\r\nMessage-ID: " + messageId + "\r\nDate: " + DateTime.UtcNow.ToString("r") + "\r\n\r\n" + text + "\r\n");
            // Only this class's modules get the before and after hooks; the result is whatever
            // CurrentResponse holds after them, such as a filter's rejection text.
            foreach (IModuleServer oModule in _aModules)
            {
                oModule.BeforeExecuteCommand(oConnection);
            }
            CoreService.Current.ProcessCommand(oConnection);
            foreach (IModuleServer oModule in _aModules)
            {
                oModule.AfterExecuteCommand(oConnection);
            }
            CoreService.Current.DisconnectUser(oConnection);
            return oConnection.CurrentResponse;
        }

        private void Group(string name, GroupStatus status)
        {
            // The group is added both to the global cache and to the fixture server's list.
            _oCore.Server.Newsgroups.Add(CoreService.Current.NewsgroupCache.Add(name, "Site test", status));
        }

        [Fact]
        public void HeldArticleIsReviewedAndApproved()
        {
            Group("site.held", GroupStatus.Moderated);
            // In a moderated group the article is held rather than stored, so it cannot be loaded
            // yet.
            Assert.Equal("Article posted OK - awaiting moderator approval", Post("site.held", "<held.site@example.org>").ResponseLine);
            Assert.Null(CoreService.Current.Storage.Load("<held.site@example.org>"));
            LogIn();
            // Choosing the group in the drop-down by postback lists its held articles; the first
            // ReviewArticle link is then taken from the page.
            string strQueue = PostBack("Moderation/Queue.aspx", Open("Moderation/Queue.aspx", null), Field("NewsgroupsDropDownList", "site.held"));
            // The match stops at the first quote, and HtmlDecode turns "&amp;" in the link back
            // into "&".
            string strReview = HttpUtility.HtmlDecode(Regex.Match(strQueue, "ReviewArticle\\.aspx\\?newsgroup=[^\"']+").Value);
            string strPage = Open("Moderation/" + strReview, null);
            Assert.Contains("Words", strPage);
            PostBack("Moderation/" + strReview, strPage, Field("ApproveButton", "Approve"));
            // After Approve the held article must be in storage.
            Assert.NotNull(CoreService.Current.Storage.Load("<held.site@example.org>"));
        }

        [Fact]
        public void ArticleIsRemoved()
        {
            Group("site.talk", GroupStatus.Active);
            Assert.Equal(ResponseCode.ArticlePosted, Post("site.talk", "<talk.site@example.org>").ResponseCode);
            LogIn();
            // The id is the Message-ID without angle brackets, with '@' encoded as %40.
            string strPage = Open("Delete/ViewArticle.aspx?id=talk.site%40example.org", null);
            Assert.Contains("site.talk", strPage);
            PostBack("Delete/ViewArticle.aspx?id=talk.site%40example.org", strPage, Field("DeleteButton", "Delete the article"));
            Assert.Null(CoreService.Current.Storage.Load("<talk.site@example.org>"));
        }

        [Fact]
        public void NewsgroupIsEdited()
        {
            Group("site.edit", GroupStatus.Active);
            LogIn();
            // Each radio button group posts the chosen button's ID as its value.
            PostBack("Newsgroups/EditNewsgroup.aspx?name=site.edit", Open("Newsgroups/EditNewsgroup.aspx?name=site.edit", null),
                Field("nameTextBox", "site.edit") + Field("friendlyNameTextBox", "Edited") + Field("descriptionTextBox", "Now moderated") +
                Field("Status", "moderatedRadioButton") + Field("Type", "binariesRadioButton") + Field("saveButton", "Save"));
            // Read back from the cache, which the save must have updated.
            Newsgroup oGroup = CoreService.Current.NewsgroupCache["site.edit"];
            Assert.Equal("Edited", oGroup.FriendlyName);
            Assert.Equal(GroupStatus.Moderated, oGroup.Status);
            Assert.Equal(NewsgroupType.Binaries, oGroup.Type);
        }

        [Fact]
        public void SubscriberAddedOnTheListPageIsSaved()
        {
            // The feed is added straight to the mail gateway's settings; the finally block takes
            // it out again.
            MailGatewaySettings.ServerSetting oLists = (MailGatewaySettings.ServerSetting)MailGatewayTests._oModule.Settings[_oCore.Server];
            MailFeed oFeed = oLists.Feeds.CreateNew();
            oFeed.Name = "saved";
            oFeed.Newsgroup = "site.saved";
            oLists.Feeds.Add(oFeed);
            try
            {
                LogIn();
                string strPage = "MailingLists/Subscribers.aspx?id=" + oFeed.ID;
                PostBack(strPage, Open(strPage, null), Field("SubscribeTextBox", "sam@example.org") + Field("AddSubscriberButton", "Subscribe"));
                // The check reads the mail gateway settings file in the server's folder, so the
                // subscriber must have been written to disk, not just kept in memory.
                Assert.Contains("sam@example.org", File.ReadAllText(Path.Combine(_oCore.Server.VirtualPath,
                    Path.GetFileName(CoreService.Current.GetSettingsFilename(typeof(MailGatewayModule))))));
            }
            finally
            {
                oLists.Feeds.Remove(oFeed);
            }
        }

        [Fact]
        public void AdministratorInTheDefaultGroupLogsInAndAReaderIsRefused()
        {
            LogIn();
            // "reader" is only in Everyone, not Administrators, so its log-in must fail even
            // though the password is right.
            Assert.False(new HostAdminSiteTests.Site(_strUrl).LogIn("reader", "secret"));
        }

        [Fact]
        public void UserKeepsItsTwoLineTextsOverTwoSaves()
        {
            HostAdminSiteTests.Site oAdmin = new HostAdminSiteTests.Site(_strUrl);
            Assert.True(oAdmin.LogIn("boss", "secret"));
            oAdmin.Get("Users/EditUser.aspx");
            // Creates user "dora" with CRLF line breaks in both the description and the signature.
            oAdmin.Post("saveButton", "usernameTextBox", "dora", "descriptionTextBox", "Keeps bees\r\nand goats", "signatureTextBox", "-- \r\nDora");
            Guid oId = Guid.Empty;
            // The new user's ID is found by scanning for its name.
            foreach (DefaultPrincipal oPrincipal in _oSetting.UserDatabase)
            {
                if (oPrincipal.Username == "dora")
                    oId = oPrincipal.ID;
            }
            // Two unchanged saves in a row; each round trip through the form must keep the line
            // breaks intact.
            for (int i = 0; i < 2; i++)
            {
                oAdmin.Get("Users/EditUser.aspx?id=" + oId);
                oAdmin.Post("saveButton");
            }
            Assert.Equal("Keeps bees\r\nand goats", _oSetting.UserDatabase[oId].Comments);
            Assert.Equal("-- \r\nDora", _oSetting.UserDatabase[oId].Signature);
        }

        [Fact]
        public void AddressIsBlacklistedAndADeletedRowStaysDeleted()
        {
            LogIn();
            foreach (string strAddress in new[] { "10.1.2.0", "10.9.9.0" })
            {
                PostBack("Users/Blacklist.aspx", Open("Users/Blacklist.aspx", null),
                    Field("UltraWebGrid$new_0", strAddress) + Field("UltraWebGrid$new_1", "255.255.255.0") + Field("saveButton", "Save"));
            }
            Assert.True(_oSetting.BlacklistAddresses.IsInRange(IPAddress.Parse("10.1.2.3")));
            Assert.False(_oSetting.BlacklistAddresses.IsInRange(IPAddress.Parse("10.1.3.3")));

            // Delete on the first row, then Save.
            string strDeleted = PostBack("Users/Blacklist.aspx", Open("Users/Blacklist.aspx", null), "__EVENTTARGET=ctl00%24BodyPlaceHolder%24UltraWebGrid&__EVENTARGUMENT=Delete%3a0&");
            PostBack("Users/Blacklist.aspx", strDeleted, Field("saveButton", "Save"));
            Assert.False(_oSetting.BlacklistAddresses.IsInRange(IPAddress.Parse("10.1.2.3")));
            Assert.True(_oSetting.BlacklistAddresses.IsInRange(IPAddress.Parse("10.9.9.9")));
        }

        [Fact]
        public void FilterWithKeywordsOnTwoLinesRejectsOnlyArticlesHoldingOne()
        {
            Group("site.fruit", GroupStatus.Active);
            HostAdminSiteTests.Site oAdmin = new HostAdminSiteTests.Site(_strUrl);
            Assert.True(oAdmin.LogIn("boss", "secret"));
            // Guid.Empty as the id opens an empty filter form.
            oAdmin.Get("Filtering/EditFilter.aspx?id=" + Guid.Empty);
            oAdmin.Post("AddRuleButton", "NameTextBox", "Fruit", "MessageTextBox", "No stinkfruit either");
            // Changing the rule type is a postback with the drop-down as event target and no
            // button.
            oAdmin.Post(null, "RuleTypeDropDownList", "LANNEVEL.BrariZo.Filtering.KeywordRule", "__EVENTTARGET", "ctl00$BodyPlaceHolder$RuleTypeDropDownList");
            // The first save stores the keyword rule, and the next one saves the filter.
            oAdmin.Post("saveButton", "Keywords", "durian\r\nstinkfruit");
            oAdmin.Post("saveButton");
            FilteringSettings.ServerFilteringSetting oFilters = (FilteringSettings.ServerFilteringSetting)_aModules[0].Settings[_oCore.Server];
            try
            {
                Assert.Equal(ResponseCode.ArticlePosted, Post("site.fruit", "<innocent.site@example.org>").ResponseCode);
                // Only the body holding "stinkfruit" is refused, with the filter's message as
                // response line; the default body "Text" posts.
                Assert.Equal("No stinkfruit either", Post("site.fruit", "<stinky.site@example.org>", "Ripe stinkfruit").ResponseLine);
            }
            finally
            {
                // The filter is cleared and saved even on failure, so later tests post unfiltered.
                oFilters.Filters.Clear();
                CoreService.Current.SaveSettings(typeof(FilteringModule), _oCore.Server);
            }
        }

        [Fact]
        public void SignupSettingsChange()
        {
            LogIn();
            PostBack("Users/Signup.aspx", Open("Users/Signup.aspx", null),
                Field("EnableSignupsCheckBox", "on") + Field("FromAddressTextBox", "news@example.org") + Field("FromNameTextBox", "News") + Field("saveButton", "Save"));
            Assert.True(_oSetting.EnableSignups);
            Assert.Equal("news@example.org", _oSetting.SignupFromAddress);
            Assert.Equal("News", _oSetting.SignupFromName);
        }

        [Fact]
        public void DayLogIsDownloaded()
        {
            Group("site.logged", GroupStatus.Active);
            Post("site.logged", "<logged.site@example.org>");
            LogIn();
            // The short date in the current culture is both the list value and the download query.
            string strDate = DateTime.Today.ToShortDateString();
            string strDay = PostBack("Logging/Default.aspx", Open("Logging/Default.aspx", null), Field("DateListBox", strDate));
            Assert.Contains("logged.site@example.org", strDay);
            Assert.Contains("href=\"Download.ashx?Date=" + strDate + "\"", strDay);
            // URL-encoded because a short date may contain '/'.
            Assert.Contains("<logged.site@example.org>", Open("Logging/Download.ashx?Date=" + HttpUtility.UrlEncode(strDate), null));
        }

        [Fact]
        public void WebInterfaceSettingsChange()
        {
            LogIn();
            PostBack("Web/Default.aspx", Open("Web/Default.aspx", null), Field("RequireWindowsAuthCheckBox", "on") + Field("saveButton", "Save"));
            // _aModules[5] is the WebModule, whose per-server settings the page changed.
            Assert.True(((LANNEVEL.BrariZo.Web.WebServerSettings)_aModules[5].Settings[_oCore.Server]).RequireWindowsAuth);
        }

        [Fact]
        public void AdministratorOpensEveryPage()
        {
            LogIn();
            // Open asserts that no page ends on an error or log-in page; the Error pages pass
            // because their own path starts with "Error/".
            foreach (string strPage in Pages)
            {
                Open(strPage, null);
            }
            // The articles service offers its search.
            Assert.Contains("FindArticles", Open("WebServices/ArticlesService.asmx", null));
        }

        private static readonly string[] Pages =
        {
            "Default.aspx", "Error/Default.aspx", "Error/Exception.aspx", "Error/FileNotFound.aspx", "Error/NoAccess.aspx",
            "Users/Default.aspx", "Users/UserList.aspx", "Users/EditUser.aspx", "Users/RoleList.aspx", "Users/EditRole.aspx",
            "Users/PermissionList.aspx", "Users/EditPermission.aspx", "Users/ModeratedUserList.aspx", "Users/Blacklist.aspx", "Users/Signup.aspx",
            "Newsgroups/Default.aspx", "Newsgroups/EditNewsgroup.aspx",
            "Filtering/Default.aspx", "Filtering/EditFilter.aspx", "Filtering/EditRule.aspx", "Filtering/EditAction.aspx",
            "Moderation/Default.aspx", "Moderation/RuleList.aspx", "Moderation/EditRule.aspx", "Moderation/Queue.aspx",
            "Delete/Default.aspx", "Delete/ViewArticle.aspx", "Delete/RuleList.aspx", "Delete/EditRule.aspx",
            "MailingLists/Default.aspx", "MailingLists/EditMailingList.aspx", "MailingLists/IpAddress.aspx", "Notifications/Default.aspx",
            "Logging/Default.aspx", "Nntp/Default.aspx", "Web/Default.aspx", "Web/IpAddress.aspx", "Web/Template.aspx","WebServices/ArticlesService.asmx","WebServices/FilteringService.asmx","WebServices/LoggingService.asmx","WebServices/MailGatewayService.asmx","WebServices/ModerationService.asmx","WebServices/NewsgroupService.asmx","WebServices/NntpService.asmx","WebServices/RemovalService.asmx","WebServices/ServerDetailsService.asmx","WebServices/UsersService.asmx","WebServices/WebInterfaceService.asmx",
        };
    }
}
