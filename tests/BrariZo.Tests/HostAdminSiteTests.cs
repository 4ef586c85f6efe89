using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Web;
using LANNEVEL.BrariZo.AccessControl;
using LANNEVEL.BrariZo.Common;
using LANNEVEL.BrariZo.Filtering;
using LANNEVEL.BrariZo.NewsFeeds;
using LANNEVEL.Common.AspNetHandler;
using Xunit;

namespace BrariZo.Tests
{
    /// <summary>
    /// The host admin site as the README starts it: the first-run wizard makes a virtual server and
    /// its administrator, who logs in, opens every page and runs the jobs whose modules the
    /// running program loads.
    /// </summary>
    [Collection("Service")]
    public class HostAdminSiteTests : IDisposable
    {
        /// <summary>
        /// Pages of modules that the licence check refuses in the running program (Blogging, Expiry,
        /// Filtering, Activity logging, News feeds, the Database storage) and the two pages that read
        /// the licences, which need the maker's signed list of banned licences.
        /// </summary>
        private static readonly string[] Refused =
        {
            "/Blogging/Default.aspx", "/Blogging/FeedList.aspx", "/Expiry/Default.aspx", "/Filtering/Default.aspx",
            "/Filtering/EditAction.aspx", "/Filtering/EditRule.aspx", "/Filtering/Plugins.aspx",
            "/Filtering/ExportActionPlugin.ashx", "/Filtering/ExportRulePlugin.ashx", "/Logging/Default.aspx",
            "/NewsFeeds/Default.aspx", "/NewsFeeds/EditPullFeed.aspx", "/NewsFeeds/EditPushFeed.aspx",
            "/Storage/Database.aspx", "/Licenses/Default.aspx", "/Modules/Default.aspx"
        };

        private readonly InstallFolder _oInstall = new InstallFolder();

        public void Dispose()
        {
            _oInstall.Dispose();
        }

        [Fact]
        public void WizardAdministratorLogsInOpensEveryPageAndRunsTheJobs()
        {
            _oInstall.InstallModules("LANNEVEL.BrariZo.Storage.dll", "LANNEVEL.BrariZo.CoreCommands.dll", "LANNEVEL.BrariZo.AccessControl.dll");
            _oInstall.Run("BrariZoControl.exe", "start");
            try
            {
                for (int i = 0; i < 120 && !Listening(); i++)
                {
                    Thread.Sleep(500);
                }

                // A fresh install goes to the wizard, which needs no log-in; the administrator it
                // makes then logs in from the same browser.
                Site oAdmin = new Site();
                oAdmin.Get("/Default.aspx");
                Assert.EndsWith("/ConfigWizard/Default.aspx", oAdmin.Url);
                oAdmin.Post("StartNextButton", "ServerNameTextBox", "news1");
                oAdmin.Post("StepNextButton", "NNTPPortTextBox", Loopback.FreePort().ToString(), "HTTPPortTextBox", Loopback.FreePort().ToString());
                oAdmin.Post("StepNextButton", "NewsgroupsUltraWebGrid$new_0", "test.one", "NewsgroupsUltraWebGrid$new_1", "Test one", "NewsgroupsUltraWebGrid$new_2", "Forum");
                oAdmin.Post("FinishButton", "SMTPServerTextBox", "127.0.0.1", "AdminUsernameTextBox", "admin", "AdminPasswordTextBox", "secret");
                Assert.Contains("The server is set up", oAdmin.Body);
                Assert.True(oAdmin.LogIn("admin", "secret"));
                Assert.False(new Site().LogIn("admin", "wrong"));

                string strSite = Path.Combine(_oInstall.App, "WebAdmin");
                foreach (string strFile in Directory.GetFiles(strSite, "*.as?x", SearchOption.AllDirectories))
                {
                    string strPage = strFile.Substring(strSite.Length).Replace('\\', '/');
                    if (strPage.EndsWith(".ascx") || strPage.EndsWith(".asax") || strPage == "/logout.aspx" || Array.IndexOf(Refused, strPage) >= 0)
                        continue;
                    oAdmin.Get(strPage);
                    Assert.True(oAdmin.Url.EndsWith(strPage) && !oAdmin.Body.Contains("Error 500"), strPage + " -> " + oAdmin.Url);
                }

                // A newsgroup added on its page is in the server's list and its event log.
                oAdmin.Get("/Newsgroups/EditNewsgroup.aspx");
                oAdmin.Post("saveButton", "nameTextBox", "test.two", "friendlyNameTextBox", "Test two", "descriptionTextBox", "Second group");
                Assert.Contains("test.two", oAdmin.Get("/Newsgroups/Default.aspx"));
                Assert.Contains("Created new newsgroup test.two", oAdmin.Get("/EventLog/Default.aspx"));
                oAdmin.Get("/Newsgroups/EditNewsgroup.aspx?name=test.two");
                oAdmin.Post("saveButton", "descriptionTextBox", "Edited group", "Type", "mediaLibraryRadioButton");
                Assert.Contains("Edited group", oAdmin.Get("/Newsgroups/Default.aspx"));
                Assert.Contains("value=\"mediaLibraryRadioButton\" checked", oAdmin.Get("/Newsgroups/EditNewsgroup.aspx?name=test.two"));

                // A blog feed's auto-configure reads an RDF feed's format and title.
                string strFeed = Path.Combine(_oInstall.App, "feed.rdf");
                File.WriteAllText(strFeed, "<rdf:RDF xmlns:rdf=\"http://www.w3.org/1999/02/22-rdf-syntax-ns#\" xmlns=\"http://purl.org/rss/1.0/\"><channel><title>Far RDF</title></channel></rdf:RDF>");
                oAdmin.Get("/Blogging/EditFeed.aspx");
                Assert.Contains("RDF\nFar RDF\n-1", oAdmin.Post(null, "__CALLBACKID", "__Page", "__CALLBACKPARAM", new Uri(strFeed).AbsoluteUri + "\n\n"));

                // A user added to the Administrators group may log in; a permission for the group
                // is kept under the group's name.
                oAdmin.Get("/Users/EditUser.aspx");
                oAdmin.Post("saveButton", "usernameTextBox", "carol", "passwordTextBox", "pw2", "RolesUltraWebGrid$0_1", "on");
                Assert.True(new Site().LogIn("carol", "pw2"));
                oAdmin.Get("/Users/EditPermission.aspx");
                oAdmin.Post("saveButton", "permissionNameTextBox", "Test groups", "wildmatEditor$wildmatTextBox", "test.*", "readCheckBox", "on", "membersWebGrid$0_1", "on");
                string strAccess = File.ReadAllText(Path.Combine(_oInstall.App, "Access Control.xml"));
                Assert.Matches("<Name>Test groups</Name>\\s*<Roles>\\s*<string>Administrators</string>\\s*</Roles>\\s*<Wildmat>test.\\*</Wildmat>\\s*<Read>true</Read>", strAccess);

                // The message store moves to the folder given on the storage page.
                string strData = Path.Combine(_oInstall.App, "Data2");
                oAdmin.Get("/Storage/TradIndex.aspx");
                oAdmin.Post("saveButton", "directoryBrowser$pathTextBox", strData);
                Assert.Contains("<RootDirectory>" + strData + "</RootDirectory>", File.ReadAllText(Path.Combine(_oInstall.App, "TradIndex.xml")));
            }
            finally
            {
                _oInstall.Run("BrariZoControl.exe", "stop waitforstop");
            }
        }

        private static bool Listening()
        {
            try
            {
                using (TcpClient oClient = Loopback.Connect(1234))
                {
                    return true;
                }
            }
            catch (SocketException)
            {
                return false;
            }
        }

        /// <summary>
        /// A browser's part: cookies, redirects, and posting a page's form back with some fields set.
        /// </summary>
        internal class Site
        {
            private readonly Dictionary<string, string> _oCookies = new Dictionary<string, string>();
            private readonly string _strRoot;

            public Site(string root = "http://127.0.0.1:1234/")
            {
                _strRoot = root;
            }

            public string Url;
            public string Body;

            public string Get(string path)
            {
                return Send(new Uri(new Uri(_strRoot), path.TrimStart('/')).ToString(), null);
            }

            /// <summary>
            /// Posts the form of the last page with the named fields (matched by the end of their
            /// name, else added) set and the named button pressed (none for a field's own postback
            /// or a callback).
            /// </summary>
            public string Post(string button, params string[] values)
            {
                Dictionary<string, string> oFields = Fields(Body);
                List<string> oNames = new List<string>(oFields.Keys);
                foreach (Match oName in Regex.Matches(Body, "name=\"([^\"]*)\""))
                {
                    oNames.Add(HttpUtility.HtmlDecode(oName.Groups[1].Value));
                }
                for (int i = 0; i < values.Length; i += 2)
                {
                    oFields[oNames.Find(n => n.EndsWith("$" + values[i]) || n == values[i]) ?? values[i]] = values[i + 1];
                }
                if (button != null)
                    oFields[oNames.Find(n => n.EndsWith("$" + button))] = button;
                StringBuilder oForm = new StringBuilder();
                foreach (KeyValuePair<string, string> oField in oFields)
                {
                    oForm.Append(HttpUtility.UrlEncode(oField.Key)).Append('=').Append(HttpUtility.UrlEncode(oField.Value)).Append('&');
                }
                return Send(Url, oForm.ToString());
            }

            public bool LogIn(string user, string password)
            {
                Get("/login.aspx");
                Post("LoginButton", "UserName", user, "Password", password);
                return Url.EndsWith("/Default.aspx") && Body.Contains("logout.aspx");
            }

            /// <summary>
            /// Cookies are kept by name and redirects are followed here, so that the cookies they set are
            /// kept too; each response is closed before the next request (Mono allows two connections
            /// to a server at once).
            /// </summary>
            private string Send(string url, string form)
            {
                HttpWebRequest oRequest = (HttpWebRequest)WebRequest.Create(url);
                oRequest.KeepAlive = false;
                oRequest.AllowAutoRedirect = false;
                List<string> oSent = new List<string>();
                foreach (KeyValuePair<string, string> oCookie in _oCookies)
                {
                    oSent.Add(oCookie.Key + "=" + oCookie.Value);
                }
                oRequest.Headers["Cookie"] = string.Join("; ", oSent);
                oRequest.Timeout = 120000;
                if (form != null)
                {
                    oRequest.Method = "POST";
                    oRequest.ContentType = "application/x-www-form-urlencoded";
                    byte[] arrForm = Encoding.UTF8.GetBytes(form);
                    using (Stream oStream = oRequest.GetRequestStream())
                    {
                        oStream.Write(arrForm, 0, arrForm.Length);
                    }
                }
                HttpWebResponse oResponse;
                string strRedirect = null;
                try
                {
                    oResponse = (HttpWebResponse)oRequest.GetResponse();
                }
                catch (WebException e) when (e.Response != null)
                {
                    oResponse = (HttpWebResponse)e.Response;
                }
                using (oResponse)
                using (StreamReader oReader = new StreamReader(oResponse.GetResponseStream()))
                {
                    Url = oResponse.ResponseUri.ToString();
                    Body = oReader.ReadToEnd();
                    // The header joins the cookies with commas; an emptied cookie is a removed one.
                    foreach (Match oCookie in Regex.Matches(oResponse.Headers["Set-Cookie"] ?? "", "(?:^|,)\\s*([^=;,\\s]+)=([^;]*)"))
                    {
                        if (oCookie.Groups[2].Value.Length == 0)
                            _oCookies.Remove(oCookie.Groups[1].Value);
                        else
                            _oCookies[oCookie.Groups[1].Value] = oCookie.Groups[2].Value;
                    }
                    if ((int)oResponse.StatusCode / 100 == 3)
                        strRedirect = new Uri(oResponse.ResponseUri, oResponse.Headers["Location"]).ToString();
                }
                return strRedirect == null ? Body : Send(strRedirect, null);
            }

            /// <summary>
            /// The values a browser would send: inputs (ticked boxes only), selected options and
            /// text areas.
            /// </summary>
            private static Dictionary<string, string> Fields(string html)
            {
                Dictionary<string, string> oFields = new Dictionary<string, string>();
                foreach (Match oInput in Regex.Matches(html, "<input\\b([^>]*)>"))
                {
                    string strName = Attribute(oInput.Groups[1].Value, "name");
                    string strType = Attribute(oInput.Groups[1].Value, "type") ?? "text";
                    if (strName == null || strType == "submit" || strType == "button" || strType == "image"
                        || ((strType == "checkbox" || strType == "radio") && !oInput.Groups[1].Value.Contains("checked")))
                        continue;
                    oFields[strName] = Attribute(oInput.Groups[1].Value, "value") ?? (strType == "checkbox" ? "on" : "");
                }
                foreach (Match oSelect in Regex.Matches(html, "<select\\b[^>]*name=\"([^\"]*)\"[^>]*>(.*?)</select>", RegexOptions.Singleline))
                {
                    Match oOption = Regex.Match(oSelect.Groups[2].Value, "<option[^>]*selected[^>]*value=\"([^\"]*)\"|<option[^>]*value=\"([^\"]*)\"[^>]*selected");
                    if (!oOption.Success)
                        oOption = Regex.Match(oSelect.Groups[2].Value, "<option[^>]*value=\"([^\"]*)\"");
                    if (oOption.Success)
                        oFields[HttpUtility.HtmlDecode(oSelect.Groups[1].Value)] = HttpUtility.HtmlDecode(oOption.Groups[1].Success ? oOption.Groups[1].Value : oOption.Groups[2].Value);
                }
                foreach (Match oArea in Regex.Matches(html, "<textarea\\b[^>]*name=\"([^\"]*)\"[^>]*>(.*?)</textarea>", RegexOptions.Singleline))
                {
                    // A browser drops the line break that opens the text.
                    oFields[HttpUtility.HtmlDecode(oArea.Groups[1].Value)] = Regex.Replace(HttpUtility.HtmlDecode(oArea.Groups[2].Value), "^\r?\n", "");
                }
                return oFields;
            }

            private static string Attribute(string attributes, string name)
            {
                Match oMatch = Regex.Match(attributes, "\\b" + name + "=\"([^\"]*)\"");
                return oMatch.Success ? HttpUtility.HtmlDecode(oMatch.Groups[1].Value) : null;
            }
        }
    }

    /// <summary>
    /// The host admin site's pages of two modules that the licence check keeps out of the running
    /// program, on a core where they are joined as CoreService.AddModule would join them: a
    /// filter rule and a pull feed made on their pages reach the modules' settings.
    /// </summary>
    [Collection("Core")]
    public class HostAdminModulePagesTests : IDisposable
    {
        private readonly CoreFixture _oCore;
        private readonly AccessControlSettings.ServerSetting _oHost;
        private readonly IModuleServer[] _aModules = { new FilteringModule(), new NewsFeedsModule() };
        private readonly IpAspNetServer _oServer = new IpAspNetServer();
        private readonly string _strRoot;
        private PeerServer _oPeer;

        private static IList<IModuleServer> CoreModules
        {
            get { return (IList<IModuleServer>)typeof(CoreService).GetField("_oModules", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(CoreService.Current); }
        }

        public HostAdminModulePagesTests(CoreFixture core)
        {
            _oCore = core;
            CoreService.Current.AddModule(typeof(AccessControlModule));
            _oHost = (AccessControlSettings.ServerSetting)CoreService.Current.GetModuleSettings(typeof(AccessControlModule))[CoreService.Current.VirtualServerCache.MainServer];
            DefaultGroup oAdministrators = _oHost.CreateGroup();
            oAdministrators.Name = "Administrators";
            _oHost.Groups.Add(oAdministrators);
            GenericPrincipal oAdmin = _oHost.CreateGenericPrincipal();
            oAdministrators.AddMember(oAdmin);
            oAdmin.Username = "host";
            oAdmin.SetPassword("secret");
            _oHost.UserDatabase.Add(oAdmin);
            _oHost.Load();
            foreach (IModuleServer oLicensed in _aModules)
            {
                oLicensed.Settings.Load();
                lock (CoreModules)
                {
                    CoreModules.Add(oLicensed);
                }
                oLicensed.ServerStarted(_oCore.Server);
            }

            int iPort = Loopback.FreePort();
            LANNEVEL.Common.TcpServer.EndPoint oEndPoint = new LANNEVEL.Common.TcpServer.EndPoint();
            oEndPoint.IPAddress = "127.0.0.1";
            oEndPoint.Port = iPort;
            _oServer.BindTo(oEndPoint);
            IpAspNetModule<LANNEVEL.BrariZo.Common.AspNetHandler> oSite = new IpAspNetModule<LANNEVEL.BrariZo.Common.AspNetHandler>();
            oSite.VirtualDir = "/";
            oSite.Path = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "..", "..", "..", "..", "out", "WebAdmin"));
            oSite.SetStatic(typeof(CoreService).GetProperty("Current"), CoreService.Current);
            oSite.SetStatic(typeof(CommonSettings).GetProperty("Current"), CommonSettings.Current);
            _oServer.AddModule(oSite);
            _oServer.Start();
            _strRoot = "http://127.0.0.1:" + iPort + "/";
        }

        public void Dispose()
        {
            _oServer.Stop();
            // What the pages saved goes, so the other tests' modules load without it.
            FilteringSettings oFiltering = (FilteringSettings)CoreService.Current.GetModuleSettings(typeof(FilteringModule));
            foreach (Filter oFilter in new System.Collections.ArrayList(oFiltering.GlobalFilterSettings.Filters))
            {
                if (oFilter.Name == "No spam")
                    oFiltering.GlobalFilterSettings.Filters.Remove(oFilter);
            }
            CoreService.Current.SaveSettings(typeof(FilteringModule));
            ((NewsFeedsSettings)CoreService.Current.GetModuleSettings(typeof(NewsFeedsModule))).Feeds.Clear();
            CoreService.Current.SaveSettings(typeof(NewsFeedsModule));
            // Once the feeds have stopped and left it.
            if (_oPeer != null)
                _oPeer.Dispose();
            foreach (IModuleServer oModule in _aModules)
            {
                oModule.ServerStopped(_oCore.Server);
                CoreService.Current.DeleteModule(oModule.GetType());
            }
            _oHost.Groups.Clear();
            CoreService.Current.SaveSettings(typeof(AccessControlModule));
            CoreService.Current.DeleteModule(typeof(AccessControlModule));
            File.Delete(Path.Combine(Modules.InstallPath, "Users.idx"));
            File.Delete(Path.Combine(Modules.InstallPath, "PendingUsers.idx"));
        }

        [Fact]
        public void FilterRuleAndPullFeedReachTheModules()
        {
            HostAdminSiteTests.Site oAdmin = new HostAdminSiteTests.Site(_strRoot);
            Assert.True(oAdmin.LogIn("host", "secret"));

            // A new filter with one rule of the first kind, saved from the session.
            oAdmin.Get("/Filtering/EditFilter.aspx?id=" + Guid.Empty);
            oAdmin.Post("AddRuleButton", "NameTextBox", "No spam");
            Assert.EndsWith("/Filtering/EditRule.aspx", oAdmin.Url);
            oAdmin.Post("saveButton");
            Assert.EndsWith("/Filtering/EditFilter.aspx", oAdmin.Url);
            oAdmin.Post("saveButton");
            FilteringSettings oFiltering = (FilteringSettings)CoreService.Current.GetModuleSettings(typeof(FilteringModule));
            Filter oFilter = null;
            foreach (Filter oCandidate in oFiltering.GetFilters(_oCore.Server))
            {
                if (oCandidate.Name == "No spam")
                    oFilter = oCandidate;
            }
            Assert.Single(oFilter.Rules);

            // A feed from another of our servers, then its pull settings; the group ticked in the
            // page's tree is pulled whole by the page's "Pull all messages" and "Pull now" (their
            // callbacks).
            _oPeer = new PeerServer("orchard.harvest");
            _oPeer.Post(NewsFeedTests.Article("<1.harvest@peer.example>", "orchard.harvest", ""));
            oAdmin.Get("/NewsFeeds/EditFeed.aspx");
            oAdmin.Post("saveButton", "NameTextBox", "upstream", "ServerTextBox", "127.0.0.1", "PortTextBox", _oPeer.Port.ToString());
            NewsFeed oFeed = ((NewsFeedsSettings)CoreService.Current.GetModuleSettings(typeof(NewsFeedsModule))).Feeds[0];
            Assert.Equal("upstream", oFeed.Name);
            oAdmin.Get("/NewsFeeds/EditPullFeed.aspx?id=" + oFeed.ID);
            oAdmin.Post("saveButton", "IntervalTextBox", "45", "Method", "OverviewOnlyRadioButton", "VirtualServersWebGrid$0_1", "on");
            oFeed = ((NewsFeedsSettings)CoreService.Current.GetModuleSettings(typeof(NewsFeedsModule))).Feeds[0];
            Assert.Equal(45, oFeed.PullFeed.Interval);
            Assert.Equal(PullFeed.PullMethod.OverviewOnly, oFeed.PullFeed.Method);

            NewsFeedTests.WaitFor(() => oFeed.PullFeed.GetRefreshProgress() == "Complete");
            Assert.Contains("pullfeed_NodeChecked(", oAdmin.Get("/NewsFeeds/EditPullFeed.aspx?id=" + oFeed.ID));
            foreach (string strCallback in new[] { "SelectGroup\torchard.harvest", "PullAllMessages\t*", "PullNow" })
            {
                oAdmin.Get("/NewsFeeds/EditPullFeed.aspx?id=" + oFeed.ID);
                oAdmin.Post(null, "__CALLBACKID", "__Page", "__CALLBACKPARAM", strCallback);
                NewsFeedTests.WaitFor(() => _oCore.Server.Newsgroups["orchard.harvest"] != null);
            }
            Assert.True(oFeed.PullFeed.GetGroupDetails("orchard.harvest").Pull);
            NewsFeedTests.WaitFor(() => CoreService.Current.Storage.Load("<1.harvest@peer.example>") != null);
            Assert.NotNull(CoreService.Current.Storage.Load("<1.harvest@peer.example>"));
        }
    }
}
