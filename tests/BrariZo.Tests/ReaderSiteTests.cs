/*
 * Runs the built reader template against the core fixture's virtual server and checks what a
 * reader sees and posts. The constructor sets up Access Control; the test adds two groups and an
 * article, starts an NNTP module and a WebModule on free ports, and posts two articles over a raw
 * NNTP connection. HTTP requests share one CookieContainer, so a log-in carries over into later
 * requests. The test then checks listing, thread pages, redirects, search, avatars, captcha,
 * log-in and a web post, and finally reads the web post back over NNTP. Dispose removes the module
 * and its user index files.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using LANNEVEL.BrariZo.AccessControl;
using LANNEVEL.BrariZo.Common;
using LANNEVEL.BrariZo.NNTP;
using LANNEVEL.BrariZo.Web;
using LANNEVEL.Common.Encoding;
using Xunit;

namespace BrariZo.Tests
{
    /// <summary>
    /// The reader template as the build leaves it in out/Web Templates/Default, copied where the
    /// setup wizard puts it and served by the Web access module over the TradIndex storage, with
    /// Access Control set up as the wizard does (a default Public group that may read and post),
    /// and web.hidden only for ann's Members group.
    /// </summary>
    [Collection("Core")]
    public class ReaderSiteTests : IDisposable
    {
        private readonly CoreFixture _oCore;
        /// <summary>
        /// Shared by every Request, so the session cookie from the log-in is sent with the later
        /// pages.
        /// </summary>
        private readonly CookieContainer _oCookies = new CookieContainer();
        /// <summary>
        /// Set once the test opens its NNTP connection; Send and the article read use them.
        /// </summary>
        private StreamReader _oReader;
        private StreamWriter _oWriter;

        public ReaderSiteTests(CoreFixture core)
        {
            _oCore = core;
            CoreService.Current.AddModule(typeof(AccessControlModule));
            // The settings object is indexed by virtual server; these are the fixture server's
            // entry.
            AccessControlSettings.ServerSetting oSetting = (AccessControlSettings.ServerSetting)CoreService.Current.GetModuleSettings(typeof(AccessControlModule))[_oCore.Server];
            DefaultGroup oPublic = oSetting.CreateGroup();
            oPublic.Name = "Public";
            oPublic.Default = true;
            oSetting.Groups.Add(oPublic);
            // A principal with no name or password is added to the user database.
            oSetting.UserDatabase.Add(oSetting.CreateGenericPrincipal());
            DefaultGroup oMembers = oSetting.CreateGroup();
            oMembers.Name = "Members";
            oSetting.Groups.Add(oMembers);
            GenericPrincipal oAnn = oSetting.CreateGenericPrincipal();
            oPublic.AddMember(oAnn);
            // ann joins both groups, so she may read web.hidden while anonymous readers may not.
            oMembers.AddMember(oAnn);
            oAnn.Username = "ann";
            oAnn.SetPassword("secret");
            oAnn.EnableMetaData = true;
            oAnn.DisplayName = "Ann Example";
            oSetting.UserDatabase.Add(oAnn);
            // eve's profile is off: her posts link to her by user name.
            GenericPrincipal oEve = oSetting.CreateGenericPrincipal();
            oEve.Username = "eve";
            oEve.EMailAddress = "eve@example.org";
            oSetting.UserDatabase.Add(oEve);
            foreach (string strRole in new[] { "Public", "Members" })
            {
                DefaultPermission oPermission = oSetting.CreatePermission();
                oPermission.Read = oPermission.Post = oPermission.Reply = true;
                // Public may use every web.* group except web.hidden; Members may use only
                // web.hidden. Both may read, post and reply.
                oPermission.Wildmat = strRole == "Public" ? "web.*,!web.hidden" : "web.hidden";
                oPermission.Roles.Add(strRole);
                oSetting.Permissions.Add(oPermission);
            }
            // Load runs only after all groups, users and permissions are in place.
            oSetting.Load();
        }

        public void Dispose()
        {
            CoreService.Current.DeleteModule(typeof(AccessControlModule));
            // The user index files live in the virtual server's folder and are deleted so the next
            // test starts with no users.
            File.Delete(Path.Combine(_oCore.Server.VirtualPath, "Users.idx"));
            File.Delete(Path.Combine(_oCore.Server.VirtualPath, "PendingUsers.idx"));
        }

        private string Send(string line)
        {
            // Writes one command and reads one reply line only; multi-line replies such as ARTICLE
            // are read by the caller.
            _oWriter.WriteLine(line);
            return _oReader.ReadLine();
        }

        /// <summary>
        /// One request keeping the site's cookies; the answer's content type and body.
        /// </summary>
        private byte[] Request(string url, string form, out string contentType)
        {
            HttpWebRequest oRequest = (HttpWebRequest)WebRequest.Create(url);
            // Both the connect and the read time out after 60 seconds.
            oRequest.Timeout = oRequest.ReadWriteTimeout = 60000;
            oRequest.CookieContainer = _oCookies;
            // One connection a request: a kept-alive one was seen to fail on its second request.
            oRequest.KeepAlive = false;
            if (form != null)
            {
                byte[] aForm = Encoding.ASCII.GetBytes(form);
                oRequest.Method = "POST";
                oRequest.ContentType = "application/x-www-form-urlencoded";
                using (Stream oBody = oRequest.GetRequestStream())
                {
                    oBody.Write(aForm, 0, aForm.Length);
                }
            }
            // GetResponse throws a WebException for error statuses, which the test uses to check a
            // 404. Redirects are followed by default.
            using (HttpWebResponse oResponse = (HttpWebResponse)oRequest.GetResponse())
            using (MemoryStream oBody = new MemoryStream())
            {
                oResponse.GetResponseStream().CopyTo(oBody);
                contentType = oResponse.ContentType;
                // The body is returned as bytes so images and sound can be decoded as well as
                // text.
                return oBody.ToArray();
            }
        }

        private string Page(string url, string form = null)
        {
            string strType;
            // Pages are decoded as UTF-8.
            return Encoding.UTF8.GetString(Request(url, form, out strType));
        }

        /// <summary>
        /// The page's hidden fields (view state and the like) followed by the given fields.
        /// </summary>
        private static string Form(string page, params string[] fields)
        {
            StringBuilder oForm = new StringBuilder();
            // The regex needs type="hidden" before the name attribute, as ASP.NET writes its
            // hidden fields. For value="a&amp;b" on __VIEWSTATE, it HTML-decodes to "a&b" and
            // escapes to "__VIEWSTATE=a%26b&".
            foreach (Match oMatch in Regex.Matches(page, "<input type=\"hidden\" name=\"([^\"]*)\"[^>]*value=\"([^\"]*)\""))
            {
                oForm.Append(oMatch.Groups[1].Value).Append('=').Append(Uri.EscapeDataString(WebUtility.HtmlDecode(oMatch.Groups[2].Value))).Append('&');
            }
            for (int i = 0; i < fields.Length; i += 2)
            {
                // The given fields follow the hidden ones, each escaped, and a trailing '&' is
                // left on.
                oForm.Append(Uri.EscapeDataString(fields[i])).Append('=').Append(Uri.EscapeDataString(fields[i + 1])).Append('&');
            }
            return oForm.ToString();
        }

        /// <summary>
        /// Copies the reader template to "(root)\Web Site", as the setup wizard does, and serves it
        /// with WebModule, created behind the licence check, on 127.0.0.1.
        /// </summary>
        internal static WebModule ServeTemplate(VirtualServer server, out string site, out string url)
        {
            string strTemplate = AppDomain.CurrentDomain.BaseDirectory;
            // Climbs from the test output folder until out/Web Templates/Default is found. If the
            // drive root is passed, GetDirectoryName gives null and Path.Combine throws.
            while (!Directory.Exists(Path.Combine(strTemplate, "out", "Web Templates", "Default")))
            {
                strTemplate = Path.GetDirectoryName(strTemplate.TrimEnd(Path.DirectorySeparatorChar));
            }
            strTemplate = Path.Combine(strTemplate, "out", "Web Templates", "Default");
            // "(root)\Web Site" is resolved to a real folder for this virtual server.
            site = CoreService.Current.VirtualServerCache.ResolveVirtualPath(server, "(root)\\Web Site");
            foreach (string strFile in Directory.GetFiles(strTemplate, "*", SearchOption.AllDirectories))
            {
                // Cuts the template prefix and its separator, so Default\Users\Login.aspx lands at
                // site\Users\Login.aspx. File.Copy does not overwrite, so the folder must not be
                // left from an earlier run.
                string strTarget = Path.Combine(site, strFile.Substring(strTemplate.Length + 1));
                Directory.CreateDirectory(Path.GetDirectoryName(strTarget));
                File.Copy(strFile, strTarget);
            }
            int iPort = Loopback.FreePort();
            WebModule oWeb = new WebModule();
            WebServerSettings oSettings = new WebServerSettings();
            oSettings.Server = server.ID;
            oSettings.EndPoints.Add("127.0.0.1", iPort, false);
            oSettings.TemplatePath = "(root)\\Web Site";
            // The settings are keyed by server before ServerStarted, which uses them to bind the
            // endpoint.
            oWeb.WebSettings[server] = oSettings;
            oWeb.ServerStarted(server);
            url = "http://127.0.0.1:" + iPort + "/";
            return oWeb;
        }

        [Fact]
        public void ReaderSiteListsReadsAndPostsOverTheCore()
        {
            _oCore.Server.Newsgroups.Add(CoreService.Current.NewsgroupCache.Add("web.talk", "Talk about the web", GroupStatus.Active));
            _oCore.Server.Newsgroups.Add(CoreService.Current.NewsgroupCache.Add("web.hidden", "Members only", GroupStatus.Active));
            // Saved straight to web.hidden through an internal connection, so only a Members
            // reader should find it.
            new NewsArticle(_oCore.Server, "From: Ann <ann@example.org>\r\nNewsgroups: web.hidden\r\nSubject: Keeper's log\r\n" +
                "Message-ID: <hidden.web@example.org>\r\n\r\nThe lighthouse lamp\r\n").Save(ConnectionData.CreateInternalConnection());
            string strFace;
            // 48 by 48 white with a black circle from 8 to 40 on each axis, so the centre pixel
            // (24, 24) is black; the avatar check below relies on it.
            using (Bitmap oFace = new Bitmap(48, 48))
            {
                using (Graphics oGraphics = Graphics.FromImage(oFace))
                {
                    oGraphics.Clear(Color.White);
                    oGraphics.FillEllipse(Brushes.Black, 8, 8, 32, 32);
                }
                strFace = XFaceEncoder.EncodeXFace(oFace);
            }

            // Newsreader access and Web access are not Basic: they are created behind the licence
            // check and given their settings and hooks as AddModule would.
            int iNntpPort = Loopback.FreePort();
            NNTPModule oNntp = new NNTPModule();
            ServerEndPoint oNntpEndPoint = new ServerEndPoint();
            oNntpEndPoint.Server = _oCore.Server.ID;
            oNntpEndPoint.EndPoints.Add("127.0.0.1", iNntpPort, false);
            // The endpoint is keyed by the fixture server's ID, and the settings are loaded before
            // ServerStarted.
            oNntp.Settings[_oCore.Server] = oNntpEndPoint;
            oNntp.Settings.Load();
            oNntp.ServerStarted(_oCore.Server);

            // The setup wizard copies <Install Path>/Web Templates/Default to "(root)\Web Site".
            string strSite;
            string strUrl;
            WebModule oWeb = ServeTemplate(_oCore.Server, out strSite, out strUrl);
            // The finally block stops both modules and deletes the copied site even when an
            // assertion fails.
            try
            {
                using (TcpClient oClient = Loopback.Connect(iNntpPort))
                {
                    _oReader = new StreamReader(oClient.GetStream(), Encoding.UTF8);
                    // The writer has no byte order mark, so the first command is not preceded by
                    // stray bytes.
                    _oWriter = new StreamWriter(oClient.GetStream(), new UTF8Encoding(false));
                    // NNTP needs CRLF lines, and AutoFlush sends each command before its reply is
                    // read.
                    _oWriter.NewLine = "\r\n";
                    _oWriter.AutoFlush = true;
                    // The server greets with 200 before any command; 340 invites the article, and
                    // the "." line ends it.
                    Assert.StartsWith("200 ", _oReader.ReadLine());
                    Assert.StartsWith("340 ", Send("POST"));
                    // The HTML body carries an onclick handler that the thread page must strip,
                    // and the X-Face header feeds the avatar check.
                    _oWriter.Write("From: Bob <bob@example.org>\r\nNewsgroups: web.talk\r\nSubject: Opening words\r\n" +
                        "Message-ID: <1.web@example.org>\r\nX-Face: " + strFace + "\r\nContent-Type: text/html\r\n\r\n<p onclick=\"more()\">First body</p>\r\n.\r\n");
                    Assert.StartsWith("240 ", _oReader.ReadLine());
                    Assert.StartsWith("340 ", Send("POST"));
                    _oWriter.Write("From: Eve <eve@example.org>\r\nNewsgroups: web.talk\r\nSubject: Re: Opening words\r\n" +
                        "Message-ID: <2.web@example.org>\r\nReferences: <1.web@example.org>\r\n\r\nSecond body\r\n.\r\n");
                    Assert.StartsWith("240 ", _oReader.ReadLine());

                    // The front page lists groups by their description.
                    Assert.Contains("Talk about the web", Page(strUrl));
                    string strTopics = Page(strUrl + "web.talk");
                    string strLink = Regex.Match(strTopics, "<a href=\"([^\"]*)\">Opening words</a>").Groups[1].Value;
                    // The link is group, article number and the subject with spaces turned into
                    // hyphens.
                    Assert.Equal("web.talk/1/Opening-words.html", strLink);
                    string strThread = Page(strUrl + strLink);
                    Assert.Contains("First body", strThread);
                    Assert.Contains("Second body", strThread);
                    // The first article's HTML is shown without its event handler.
                    Assert.DoesNotContain("more()", strThread);
                    // A bare article number is sent on to the readable address of its subject.
                    Assert.Contains("Second body", Page(strUrl + "web.talk/2"));
                    // An attachment past the article's last is not found.
                    WebException oNoAttachment = Assert.Throws<WebException>(() => Page(strUrl + "web.talk/1/attachments/0"));
                    // An error status throws from GetResponse; the response inside the exception
                    // gives the 404.
                    Assert.Equal(HttpStatusCode.NotFound, ((HttpWebResponse)oNoAttachment.Response).StatusCode);
                    // A reply found by its words links to the start of its thread.
                    Assert.Contains("<a href=\"web.talk/1/Opening-words.html\">Re: Opening words</a>", Page(strUrl + "Search.aspx?q=body"));
                    // Anonymous searches must not reach web.hidden, and an unparsable query gets a
                    // message instead of an error.
                    Assert.DoesNotContain("Keeper", Page(strUrl + "Search.aspx?q=lighthouse"));
                    Assert.Contains("could not be searched", Page(strUrl + "Search.aspx?q=("));

                    string strType;
                    // The avatar is drawn from the article's X-Face and served as PNG; its centre
                    // matches the circle drawn above.
                    using (Bitmap oAvatar = new Bitmap(new MemoryStream(Request(strUrl + "web.talk/1/metadata/avatar.png", null, out strType))))
                    {
                        Assert.Equal("image/png", strType);
                        Assert.Equal(Color.Black.ToArgb(), oAvatar.GetPixel(24, 24).ToArgb());
                    }

                    // Anonymous readers post behind a captcha, whose picture the site serves.
                    string strPost = Page(strUrl + "Post.aspx?group=web.talk");
                    // The captcha address is HTML-encoded in the page, so it is decoded and
                    // resolved against Post.aspx.
                    string strCaptcha = Regex.Match(strPost, "src=\"([^\"]*CaptchaImage.ashx[^\"]*)\"").Groups[1].Value;
                    using (Bitmap oCaptcha = new Bitmap(new MemoryStream(Request(new Uri(new Uri(strUrl + "Post.aspx"), WebUtility.HtmlDecode(strCaptcha)).AbsoluteUri, null, out strType))))
                    {
                        Assert.Equal("image/jpeg", strType);
                    }
                    string strSound = Regex.Match(strPost, "href=\"([^\"]*CaptchaSound.ashx[^\"]*)\"").Groups[1].Value;
                    byte[] aSound = Request(new Uri(new Uri(strUrl + "Post.aspx"), WebUtility.HtmlDecode(strSound)).AbsoluteUri, null, out strType);
                    Assert.Equal("audio/x-wav", strType);
                    // A WAV file starts with the ASCII bytes RIFF.
                    Assert.Equal("RIFF", Encoding.ASCII.GetString(aSound, 0, 4));
                    // The form is rebuilt from the post page's hidden fields, and a wrong captcha
                    // is refused with a message.
                    strPost = Page(strUrl + "Post.aspx?group=web.talk", Form(strPost, "From", "Bob <bob@example.org>", "Subject", "Guessed",
                        "Article$ArticleTextBox", "No captcha", "CaptchaText", "wrong", "Send", "Post"));
                    Assert.Contains("do not match", strPost);

                    // A logged-in reader posts without one; a refused empty password before does not spoil the log-in.
                    string strLogin = Page(strUrl + "Users/Login.aspx");
                    // The refused empty password returns a new log-in page, whose hidden fields
                    // the real log-in then posts.
                    strLogin = Page(strUrl + "Users/Login.aspx", Form(strLogin, "UserName", "ann", "Password", "", "LogIn", "Log in"));
                    Page(strUrl + "Users/Login.aspx", Form(strLogin, "UserName", "ann", "Password", "secret", "LogIn", "Log in"));
                    // After the log-in, ann's Members permission lets the search find the
                    // web.hidden article.
                    Assert.Contains("Keeper", Page(strUrl + "Search.aspx?q=lighthouse"));
                    // Replying to the second article must show no captcha for a logged-in reader.
                    strPost = Page(strUrl + "Post.aspx?group=web.talk&replyto=" + Uri.EscapeDataString("<2.web@example.org>"));
                    Assert.DoesNotContain("CaptchaImage.ashx", strPost);
                    Page(strUrl + "Post.aspx?group=web.talk&replyto=" + Uri.EscapeDataString("<2.web@example.org>"),
                        Form(strPost, "From", "Ann <ann@example.org>", "Subject", "Re: Opening words", "Article$ArticleTextBox", "Posted on the web", "Send", "Post"));

                    // The web post makes three articles in web.talk, and ARTICLE 3 is that post.
                    Assert.StartsWith("211 3 ", Send("GROUP web.talk"));
                    Assert.StartsWith("220 ", Send("ARTICLE 3"));
                    List<string> oArticle = new List<string>();
                    string strLine;
                    // The article's lines are read until the lone "." that ends the reply.
                    while ((strLine = _oReader.ReadLine()) != ".")
                    {
                        oArticle.Add(strLine);
                    }
                    Assert.Contains("Subject: Re: Opening words", oArticle);
                    // The reply's References must hold both earlier message IDs.
                    Assert.Contains(oArticle, l => l.StartsWith("References: ") && l.Contains("<1.web@example.org>") && l.Contains("<2.web@example.org>"));
                    Assert.Contains("Posted on the web", oArticle);

                    // ann's name in the thread links to her profile, eve's to her name.
                    strThread = Page(strUrl + "web.talk/1/Opening-words.html");
                    foreach (string[] oAuthor in new[] { new[] { "Ann", "Ann Example" }, new[] { "Eve", "eve" } })
                    {
                        // The link text is the From name. ann's profile shows her display name;
                        // eve's shows her user name because her profile is off.
                        string strProfile = Regex.Match(strThread, "href=\"([^\"]*Users/Profile.aspx\\?id=[^\"]*)\">" + oAuthor[0] + "<").Groups[1].Value;
                        // Profile links are relative and HTML-encoded, so they are decoded and
                        // resolved against the thread's folder.
                        Assert.Contains("<h1>" + oAuthor[1] + "</h1>", Page(new Uri(new Uri(strUrl + "web.talk/1/"), WebUtility.HtmlDecode(strProfile)).AbsoluteUri));
                    }
                }
            }
            finally
            {
                oWeb.ServerStopped(_oCore.Server);
                oNntp.ServerStopped(_oCore.Server);
                // Deletes the copied template so a later copy does not meet existing files.
                Directory.Delete(strSite, true);
            }
        }
    }
}
