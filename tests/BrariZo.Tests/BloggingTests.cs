/*
 * Tests the blogging module against a fake blog web server on the loopback interface, in both
 * directions. In the first test, four pulled feeds fill a newsgroup. Posts then arrive over the
 * web template's MetaWeblog, Atom and comment endpoints, and the group is read back as RSS, Atom
 * 0.3 and Atom 1.0. In the second test, an NNTP POST is pushed to an Atom endpoint and to a
 * Blogger XML-RPC endpoint. Join and Leave bracket the module's lifetime in each test, BlogServer
 * records what the module sends, and both tests share the core held by CoreFixture.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Xml;
using LANNEVEL.BrariZo.AccessControl;
using LANNEVEL.BrariZo.Blogging;
using LANNEVEL.BrariZo.Common;
using LANNEVEL.BrariZo.Web;
using Xunit;

namespace BrariZo.Tests
{
    /// <summary>
    /// Blogging is not Basic: it is created behind the licence check and joined as
    /// CoreService.AddModule would (settings, Load, ServerStarted, its Before hook ahead of the
    /// core's). Its feed handlers read its settings through CoreService.GetModuleSettings, which
    /// finds the modules AddModule lists after the check, so the module is listed there too and
    /// taken out again with DeleteModule.
    /// </summary>
    [Collection("Core")]
    public class BloggingTests
    {
        /// <summary>
        /// A far blog's feed in each format the pull feed reads, by its path.
        /// </summary>
        private static readonly Dictionary<string, string> FEEDS = new Dictionary<string, string> {
            { "/feed.rss", "<?xml version=\"1.0\"?><rss version=\"2.0\"><channel><title>Far blog</title>" +
                "<item><title>First item</title><guid>http://blog.example/1</guid><pubDate>Sun, 13 Dec 2026 09:00:00 GMT</pubDate><description>One</description></item>" +
                "<item><title>Second item</title><link>http://blog.example/2</link><description>Two</description></item></channel></rss>" },
            { "/feed.rdf", "<rdf:RDF xmlns:rdf=\"http://www.w3.org/1999/02/22-rdf-syntax-ns#\" xmlns=\"http://purl.org/rss/1.0/\" xmlns:dc=\"http://purl.org/dc/elements/1.1/\">" +
                "<channel rdf:about=\"http://blog.example/\"><title>Far RDF</title></channel>" +
                "<item rdf:about=\"http://blog.example/rdf/1\"><title>RDF item</title><dc:date>2026-12-13</dc:date><description>Three</description></item></rdf:RDF>" },
            { "/feed.atom03", "<feed version=\"0.3\" xmlns=\"http://purl.org/atom/ns#\"><title>Far Atom</title><author><name>Far</name></author>" +
                "<entry><title mode=\"escaped\" type=\"text/plain\">Atom 0.3 item</title><id>urn:far:atom03</id><issued>2026-12-13T09:00:00Z</issued>" +
                "<content mode=\"escaped\" type=\"text/html\">Four</content></entry></feed>" },
            { "/feed.atom", "<feed xmlns=\"http://www.w3.org/2005/Atom\"><title>Far Atom</title><author><name>Far</name><email>far@blog.example</email></author>" +
                "<entry><title type=\"text\">Atom 1.0 item</title><id>urn:far:atom10</id><updated>2026-12-13T09:00:00Z</updated>" +
                "<content type=\"text\">Five</content></entry></feed>" } };

        /// <summary>
        /// The fixture is shared by every test in the "Core" collection, so the server, its
        /// newsgroups and its module list carry over from test to test.
        /// </summary>
        private readonly CoreFixture _oCore;

        /// <summary>
        /// xUnit hands in the collection's single CoreFixture instance.
        /// </summary>
        public BloggingTests(CoreFixture core)
        {
            _oCore = core;
        }

        /// <summary>
        /// Builds a module with the given feeds already in its settings, then joins it to the
        /// running core without going through the licence-checked path.
        /// </summary>
        private BloggingModule Join(params BlogFeed[] feeds)
        {
            BloggingModule oModule = new BloggingModule();
            foreach (BlogFeed oFeed in feeds)
            {
                oModule.BloggingSettings.Feeds.Add(oFeed);
            }
            oModule.Settings.Load();
            // The core's private module list is read by reflection, because this is the list
            // GetModuleSettings searches.
            IList<IModuleServer> oModules = (IList<IModuleServer>)typeof(CoreService)
                .GetField("_oModules", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(CoreService.Current);
            // The list object itself serves as the lock while the module is appended.
            lock (oModules)
            {
                oModules.Add(oModule);
            }
            // Nothing after this call drives the feeds, so the first test's wait for pulled
            // articles depends on work started here.
            oModule.ServerStarted(_oCore.Server);
            return oModule;
        }

        /// <summary>
        /// Undoes Join in reverse: first the server-stop hook, then removal from the core's module
        /// list.
        /// </summary>
        private void Leave(BloggingModule module)
        {
            module.ServerStopped(_oCore.Server);
            CoreService.Current.DeleteModule(typeof(BloggingModule));
        }

        /// <summary>
        /// A blog's web server on 127.0.0.1: answers each request with reply(path) and keeps the
        /// path, X-WSSE header and body of each.
        /// </summary>
        private sealed class BlogServer : IDisposable
        {
            /// <summary>
            /// The listener accepts requests asynchronously, and Answer re-arms it for each
            /// request.
            /// </summary>
            private readonly HttpListener _oListener = new HttpListener();
            private readonly Func<string, string> _oReply;
            /// <summary>
            /// One entry per request, in arrival order: the path, the X-WSSE header (null when
            /// absent) and the body text; it is locked because callbacks run on pool threads.
            /// </summary>
            public readonly List<string[]> Requests = new List<string[]>();
            public readonly string Url;

            public BlogServer(Func<string, string> reply)
            {
                _oReply = reply;
                // A free loopback port is picked, and the trailing slash is needed because
                // HttpListener prefixes must end in one.
                Url = "http://127.0.0.1:" + Loopback.FreePort() + "/";
                _oListener.Prefixes.Add(Url);
                _oListener.Start();
                // Starts the accept chain; each Answer call queues the next accept.
                _oListener.BeginGetContext(Answer, null);
            }

            /// <summary>
            /// Handles one request; several can overlap, because the next accept is queued before
            /// this one is served.
            /// </summary>
            private void Answer(IAsyncResult result)
            {
                HttpListenerContext oContext;
                try
                {
                    oContext = _oListener.EndGetContext(result);
                    // Re-arming before the reply lets a second request be accepted while this one
                    // is still being answered.
                    _oListener.BeginGetContext(Answer, null);
                }
                catch (Exception)
                {
                    return;
                }
                // The whole body is read and recorded before the reply is sent, so a recorded
                // request always carries its full body.
                using (StreamReader oReader = new StreamReader(oContext.Request.InputStream))
                {
                    lock (Requests)
                    {
                        Requests.Add(new[] { oContext.Request.Url.AbsolutePath, oContext.Request.Headers["X-WSSE"], oReader.ReadToEnd() });
                    }
                }
                // The reply text comes from the test's function for this path and is sent as UTF-8
                // XML.
                byte[] aReply = Encoding.UTF8.GetBytes(_oReply(oContext.Request.Url.AbsolutePath));
                oContext.Response.ContentType = "text/xml; charset=utf-8";
                oContext.Response.OutputStream.Write(aReply, 0, aReply.Length);
                oContext.Response.Close();
            }

            public void Dispose()
            {
                _oListener.Close();
            }
        }

        /// <summary>
        /// A GET, or a POST of the XML when one is given; one connection a request, as
        /// ReaderSiteTests found a kept-alive one to fail.
        /// </summary>
        private static string Request(string url, string xml)
        {
            HttpWebRequest oRequest = (HttpWebRequest)WebRequest.Create(url);
            // Both the connect/response timeout and the read/write timeout are 60000 ms, that is
            // 60 seconds.
            oRequest.Timeout = oRequest.ReadWriteTimeout = 60000;
            oRequest.KeepAlive = false;
            // A null xml argument makes the request a plain GET with no body.
            if (xml != null)
            {
                oRequest.Method = "POST";
                oRequest.ContentType = "text/xml";
                byte[] aBody = Encoding.UTF8.GetBytes(xml);
                using (Stream oBody = oRequest.GetRequestStream())
                {
                    oBody.Write(aBody, 0, aBody.Length);
                }
            }
            // GetResponse throws WebException on an error status, so a rejected call fails the
            // test at this point.
            using (WebResponse oResponse = oRequest.GetResponse())
            using (StreamReader oReader = new StreamReader(oResponse.GetResponseStream()))
            {
                return oReader.ReadToEnd();
            }
        }

        /// <summary>
        /// Builds a feed with only its pull side set, sending the far blog's items into the given
        /// newsgroup.
        /// </summary>
        private static BlogFeed Pulling(string group, string url, BlogFeedFormat format)
        {
            BlogFeed oFeed = new BlogFeed();
            oFeed.Name = "Far blog";
            oFeed.Newsgroup = group;
            oFeed.PullFeed.Url = url;
            oFeed.PullFeed.Format = format;
            return oFeed;
        }

        /// <summary>
        /// The feed's item titles, in order of their text.
        /// </summary>
        private static string[] Titles(string url, string path, string ns)
        {
            XmlDocument oDocument = new XmlDocument();
            // The feed is fetched with a GET, so the same endpoint path can serve both reading and
            // posting.
            oDocument.LoadXml(Request(url, null));
            XmlNamespaceManager oNamespaces = new XmlNamespaceManager(oDocument.NameTable);
            // The "a" prefix is bound to the feed's namespace; the RSS path uses no prefix, so its
            // empty namespace is never consulted.
            oNamespaces.AddNamespace("a", ns);
            // An ordinal sort makes the comparison independent of the order in which the group
            // received its articles.
            return oDocument.SelectNodes(path, oNamespaces).Cast<XmlNode>().Select(n => n.InnerText).OrderBy(t => t, StringComparer.Ordinal).ToArray();
        }

        /// <summary>
        /// The reader template, as the build leaves it in out/Web Templates/Default, maps the feed
        /// handlers; it is served by the Web module (not Basic either) with Access Control set up
        /// as the setup wizard does: a default Public group, here holding ann, may read and post,
        /// but only ann's Bloggers group may post to blog.closed.
        /// </summary>
        [Fact]
        public void PulledItemsAndPostsOverMetaWeblogAtomAndCommentApiAreListedInTheGroupsFeeds()
        {
            const string GROUP = "blog.pulled";
            // The Access Control module must be present before its per-server settings can be read
            // and filled.
            CoreService.Current.AddModule(typeof(AccessControlModule));
            AccessControlSettings.ServerSetting oAccess = (AccessControlSettings.ServerSetting)CoreService.Current.GetModuleSettings(typeof(AccessControlModule))[_oCore.Server];
            // The default group named Public is one the setup wizard would create.
            DefaultGroup oPublic = oAccess.CreateGroup();
            oPublic.Name = "Public";
            oPublic.Default = true;
            oAccess.Groups.Add(oPublic);
            // A principal with no username or password set goes into the user database ahead of
            // the named user.
            oAccess.UserDatabase.Add(oAccess.CreateGenericPrincipal());
            GenericPrincipal oAnn = oAccess.CreateGenericPrincipal();
            oPublic.AddMember(oAnn);
            DefaultGroup oBloggers = oAccess.CreateGroup();
            oBloggers.Name = "Bloggers";
            oAccess.Groups.Add(oBloggers);
            oBloggers.AddMember(oAnn);
            // The user is put into both groups first and only then given a name and password and
            // added to the user database.
            oAnn.Username = "ann";
            oAnn.SetPassword("secret");
            oAccess.UserDatabase.Add(oAnn);
            // Each role gets read, post and reply rights on its own wildmat. For example,
            // blog.pulled matches Public's "blog.*", whereas blog.closed is cut out of it by
            // "!blog.closed" and is covered only by Bloggers' "blog.closed".
            foreach (string strRole in new[] { "Public", "Bloggers" })
            {
                DefaultPermission oPermission = oAccess.CreatePermission();
                oPermission.Read = oPermission.Post = oPermission.Reply = true;
                oPermission.Wildmat = strRole == "Public" ? "blog.*,!blog.closed" : "blog.closed";
                oPermission.Roles.Add(strRole);
                oAccess.Permissions.Add(oPermission);
            }
            // Loading applies the groups, users and permissions built above.
            oAccess.Load();
            // The group is registered in the core's cache and on the server; the returned
            // newsgroup is then fetched by name.
            _oCore.Server.Newsgroups.Add(CoreService.Current.NewsgroupCache.Add(GROUP, "Pulled blog", GroupStatus.Active));
            Newsgroup oGroup = _oCore.Server.Newsgroups[GROUP];
            _oCore.Server.Newsgroups.Add(CoreService.Current.NewsgroupCache.Add("blog.closed", "Ann's blog", GroupStatus.Active));
            // Each request is answered with the FEEDS entry for its path.
            using (BlogServer oBlog = new BlogServer(path => FEEDS[path]))
            {
                // All four pulled feeds target the same group, so their items interleave there.
                BloggingModule oModule = Join(
                    Pulling(GROUP, oBlog.Url + "feed.rss", BlogFeedFormat.RSS), Pulling(GROUP, oBlog.Url + "feed.rdf", BlogFeedFormat.RDF),
                    Pulling(GROUP, oBlog.Url + "feed.atom03", BlogFeedFormat.Atom), Pulling(GROUP, oBlog.Url + "feed.atom", BlogFeedFormat.Atom1));

                string strSite;
                string strUrl;
                // Starts the Web module serving the reader template; strSite is the site directory
                // deleted in finally, and strUrl is the base of the handler URLs.
                WebModule oWeb = ReaderSiteTests.ServeTemplate(_oCore.Server, out strSite, out strUrl);
                try
                {
                    Stopwatch oWatch = Stopwatch.StartNew();
                    // The far blog offers 2 RSS items, 1 RDF, 1 Atom 0.3 and 1 Atom 1.0, for 5 in
                    // all; the group is polled every 100 ms for up to 20 seconds.
                    while (oGroup.ArticleCount < 5 && oWatch.Elapsed < TimeSpan.FromSeconds(20))
                    {
                        Thread.Sleep(100);
                    }
                    Assert.Equal(5, oGroup.ArticleCount);
                    // Atom 1.0's bare "text" is plain text.
                    Assert.StartsWith("text/plain", Enumerable.Range(1, 5).Select(i => oGroup.Articles[i]).Single(a => a.Subject == "Atom 1.0 item").GetSingleHeaderString("Content-Type"));

                    // The metaWeblog.newPost parameters are, in order: the blog id (here the
                    // closed group), the username, the password, the post struct with title and
                    // description, and the publish flag.
                    string strCall = "<?xml version=\"1.0\"?><methodCall><methodName>metaWeblog.newPost</methodName><params>" +
                        "<param><value>blog.closed</value></param><param><value><string>ann</string></value></param>" +
                        "<param><value><string>secret</string></value></param><param><value><struct>" +
                        "<member><name>title</name><value><string>Posted by XML-RPC</string></value></member>" +
                        "<member><name>description</name><value><string>Hello</string></value></member>" +
                        "</struct></value></param><param><value><boolean>1</boolean></value></param></params></methodCall>";
                    XmlDocument oResponse = new XmlDocument();
                    oResponse.LoadXml(Request(strUrl + "metaweblog.api/blog.closed", strCall));
                    // The call returns a string that the storage accepts as an article id, which
                    // is how the new post is looked up.
                    string strId = oResponse.SelectSingleNode("/methodResponse/params/param/value/string").InnerText;
                    Assert.Equal("Posted by XML-RPC", CoreService.Current.Storage.Load(strId).Subject);
                    Assert.Equal(1, _oCore.Server.Newsgroups["blog.closed"].ArticleCount);
                    // With a wrong password the caller is anonymous, which may not post there.
                    oResponse.LoadXml(Request(strUrl + "metaweblog.api/blog.closed", strCall.Replace("secret", "wrong")));
                    Assert.NotNull(oResponse.SelectSingleNode("/methodResponse/fault"));
                    // The failed call leaves the closed group's count at 1.
                    Assert.Equal(1, _oCore.Server.Newsgroups["blog.closed"].ArticleCount);

                    // The Atom entry becomes the group's sixth article, so the comment posted next
                    // is article 7.
                    Request(strUrl + "atom.api/" + GROUP, "<entry xmlns=\"http://www.w3.org/2005/Atom\"><title type=\"text\">Posted over Atom</title>" +
                        "<author><name>Ann</name><email>ann@example.org</email></author><id>urn:entry:1</id>" +
                        "<updated>2026-12-13T10:00:00Z</updated><content type=\"text\">Atom text</content></entry>");
                    // A comment on article 1 replies to it.
                    Request(strUrl + "comment.api/" + GROUP + "/1", "<item><title>A comment</title><author>Bob &lt;bob@example.org&gt;</author><description>Nice</description></item>");
                    // The comment's References header carries the Message-ID of article 1, the
                    // article named in the comment path.
                    Assert.Equal(oGroup.Articles[1].MessageID, oGroup.Articles[7].GetSingleHeaderString(Headers.References));

                    // The four feeds are pulled side by side, so their items come in any order.
                    string[] oExpected = { "A comment", "Atom 0.3 item", "Atom 1.0 item", "First item", "Posted over Atom", "RDF item", "Second item" };
                    // The same seven titles must appear in each of the three output formats.
                    Assert.Equal(oExpected, Titles(strUrl + "rss.api/" + GROUP, "/rss/channel/item/title", ""));
                    Assert.Equal(oExpected, Titles(strUrl + "atom0.3.api/" + GROUP, "/a:feed/a:entry/a:title", "http://purl.org/atom/ns#"));
                    Assert.Equal(oExpected, Titles(strUrl + "atom.api/" + GROUP, "/a:feed/a:entry/a:title", "http://www.w3.org/2005/Atom"));
                }
                finally
                {
                    // Teardown runs even when an assertion fails, so the shared core is left
                    // without this test's modules.
                    oWeb.ServerStopped(_oCore.Server);
                    Leave(oModule);
                    Directory.Delete(strSite, true);
                    CoreService.Current.DeleteModule(typeof(AccessControlModule));
                    // Removes the user index files from the server's virtual path, so that a later
                    // test does not start with this test's users.
                    File.Delete(Path.Combine(_oCore.Server.VirtualPath, "Users.idx"));
                    File.Delete(Path.Combine(_oCore.Server.VirtualPath, "PendingUsers.idx"));
                }
            }
        }

        [Fact]
        public void PostedArticleIsPushedToBlogsOverTheAtomApiAndXmlRpc()
        {
            // A separate group keeps this test's articles apart from the pulled group's count.
            const string GROUP = "blog.pushed";
            _oCore.Server.Newsgroups.Add(CoreService.Current.NewsgroupCache.Add(GROUP, "Pushed blog", GroupStatus.Active));
            // The fake blog answers /atom with an Atom entry carrying an id, and any other path
            // with an XML-RPC response holding a string.
            using (BlogServer oBlog = new BlogServer(path => path == "/atom"
                ? "<entry xmlns=\"http://purl.org/atom/ns#\"><id>tag:blog.example,2026:7</id></entry>"
                : "<?xml version=\"1.0\"?><methodResponse><params><param><value><string>7</string></value></param></params></methodResponse>"))
            {
                BlogFeed oAtom = new BlogFeed();
                oAtom.Name = "Atom blog";
                oAtom.Newsgroup = GROUP;
                // The Atom push feed carries credentials, which later show up in the recorded
                // X-WSSE header.
                oAtom.PushFeed.Url = oBlog.Url + "atom";
                oAtom.PushFeed.Format = BlogFeedAPI.Atom;
                oAtom.PushFeed.Username = "ann";
                oAtom.PushFeed.Password = "secret";
                BloggingModule oModule = Join(oAtom);
                // The Blogger feed is added to the settings after Join has already started the
                // module.
                BlogFeed oBlogger = new BlogFeed();
                oBlogger.Name = "Blogger blog";
                oBlogger.Newsgroup = GROUP;
                oBlogger.PushFeed.Url = oBlog.Url + "xmlrpc";
                oBlogger.PushFeed.Format = BlogFeedAPI.Blogger;
                oBlogger.PushFeed.BlogID = "42";
                oModule.BloggingSettings.Feeds.Add(oBlogger);
                try
                {
                    // A loopback connection is built and registered with the core so that a POST
                    // can be run through it without a socket.
                    ConnectionData oConnection = new ConnectionData(IPAddress.Loopback, IPAddress.Loopback, _oCore.Server);
                    CoreService.Current.ConnectUser(oConnection);
                    // The article is placed on the command as already posted, so the core stores
                    // it without a client sending it.
                    oConnection.CurrentCommand = new CommandData("POST");
                    oConnection.CurrentCommand.PostedArticle = new NewsArticle(_oCore.Server,
                        "From: Ann <ann@example.org>\r\nNewsgroups: " + GROUP + "\r\nSubject: Pushed post\r\n" +
                        "Message-ID: <push.blogging@example.org>\r\nDate: " + DateTime.UtcNow.ToString("r") + "\r\n\r\nPushed text\r\n");
                    // The module's Before hook runs ahead of the core's processing and its After
                    // hook follows it, as in a real session.
                    oModule.BeforeExecuteCommand(oConnection);
                    CoreService.Current.ProcessCommand(oConnection);
                    oModule.AfterExecuteCommand(oConnection);
                    // The core must report the article as posted.
                    Assert.Equal(ResponseCode.ArticlePosted, oConnection.CurrentResponse.ResponseCode);
                    CoreService.Current.DisconnectUser(oConnection);

                    // The Atom API's reply names the entry, which becomes the article's Message-ID.
                    string strId = oConnection.CurrentCommand.PostedArticle.MessageID;
                    // Pushing to the Atom API replaced the Message-ID given in the article's
                    // header.
                    Assert.NotEqual("<push.blogging@example.org>", strId);
                    // The article is stored under its new Message-ID.
                    Assert.NotNull(CoreService.Current.Storage.Load(strId));
                }
                finally
                {
                    Leave(oModule);
                }

                // Exactly two requests reached the fake blog: one for each push feed, with the
                // Atom one first.
                Assert.Equal(2, oBlog.Requests.Count);
                Assert.Equal("/atom", oBlog.Requests[0][0]);
                // The X-WSSE header starts with a UsernameToken naming the Atom feed's user,
                // followed by a password digest.
                Assert.StartsWith("UsernameToken Username=\"ann\", PasswordDigest=\"", oBlog.Requests[0][1]);
                Assert.Contains("Pushed post", oBlog.Requests[0][2]);
                Assert.Equal("/xmlrpc", oBlog.Requests[1][0]);
                XmlDocument oCall = new XmlDocument();
                // The second recorded body is the XML-RPC call made for the Blogger feed.
                oCall.LoadXml(oBlog.Requests[1][2]);
                Assert.Equal("blogger.newPost", oCall.SelectSingleNode("/methodCall/methodName").InnerText);
                // appkey, blog id, user, password, the article's body and subject, publish.
                string[] oParams = oCall.SelectNodes("/methodCall/params/param/value/*").Cast<XmlNode>().Select(n => n.InnerText).ToArray();
                Assert.Equal(7, oParams.Length);
                // The second parameter is the Blogger feed's BlogID.
                Assert.Equal("42", oParams[1]);
                // The body keeps its trailing CRLF in the value sent.
                Assert.Contains("Pushed text\r\n", oParams);
                Assert.Contains("Pushed post", oParams);
            }
        }
    }
}
