/*
 * Tests the in-process ASP.NET host by serving throwaway site folders on free loopback ports.
 * MakeSite writes a single Default.aspx and copies the LANNEVEL.Common assemblies into its bin
 * folder. Serve binds an IpAspNetServer whose single module maps the virtual root to that folder
 * and records any unhandled exception in _sError, and Fetch issues GET or form POST requests. Each
 * test stops the server and deletes the folder in its finally block. The tests cover a postback
 * round trip, two requests on one HTTP/1.1 connection, and a web.config change that reloads the
 * site's domain.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using EndPoint = LANNEVEL.Common.TcpServer.EndPoint;
using LANNEVEL.Common.AspNetHandler;
using Xunit;

namespace BrariZo.Tests
{
    public class AspNetHostTests
    {
        /// <summary>
        /// Page_Load writes "Hello" plus the posted name only on a postback, so the first GET shows
        /// the label's initial "Nobody".
        /// </summary>
        private const string PostBackPage =
            "<%@ Page Language=\"C#\" %>\n" +
            "<script runat=\"server\">\n" +
            "void Page_Load(object sender, EventArgs e) { if (IsPostBack) Message.Text = \"Hello \" + Name.Text; }\n" +
            "</script>\n" +
            "<html><body><form runat=\"server\"><asp:TextBox id=\"Name\" runat=\"server\" />" +
            "<asp:Button id=\"Go\" runat=\"server\" Text=\"Go\" /><asp:Label id=\"Message\" runat=\"server\" Text=\"Nobody\" /></form></body></html>\n";

        /// <summary>
        /// Prints the Greeting app setting between brackets, so the body is exactly [value], or []
        /// when the setting is missing.
        /// </summary>
        private const string SettingPage = "<%@ Page Language=\"C#\" %>[<%= ConfigurationManager.AppSettings[\"Greeting\"] %>]";

        /// <summary>
        /// string.Format fills {0} with the value as given, so the value must not contain a double
        /// quote.
        /// </summary>
        private const string Config = "<configuration><appSettings><add key=\"Greeting\" value=\"{0}\" /></appSettings></configuration>";

        /// <summary>
        /// Set from the server's UnhandledException callback; it stays null while the hosted site
        /// throws nothing unhandled.
        /// </summary>
        private string _sError;

        /// <summary>
        /// A site folder with one page, and in its bin/ the assemblies the hosted domain loads.
        /// </summary>
        internal static string MakeSite(string page)
        {
            // The Guid in N format, 32 hex digits, gives every site its own folder under the temp
            // path.
            string sSite = Path.Combine(Path.GetTempPath(), "site" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Path.Combine(sSite, "bin"));
            File.WriteAllText(Path.Combine(sSite, "Default.aspx"), page);
            // Copied from the test's own output folder into the new bin folder, where no file of
            // that name exists yet.
            foreach (string sFile in Directory.GetFiles(AppDomain.CurrentDomain.BaseDirectory, "LANNEVEL.Common*.dll"))
            {
                File.Copy(sFile, Path.Combine(sSite, "bin", Path.GetFileName(sFile)));
            }
            return sSite;
        }

        private IpAspNetServer Serve(string site, int port)
        {
            IpAspNetServer oServer = new IpAspNetServer();
            oServer.ServerHeader = "Test";
            oServer.UnhandledException = delegate(object sender, UnhandledExceptionEventArgs e) { _sError = e.ExceptionObject.ToString(); };
            EndPoint oEndPoint = new EndPoint();
            oEndPoint.IPAddress = "127.0.0.1";
            oEndPoint.Port = port;
            oServer.BindTo(oEndPoint);
            // A single module maps the virtual root / to the site folder.
            SimpleIpAspNetModule oModule = new SimpleIpAspNetModule();
            oModule.VirtualDir = "/";
            oModule.Path = site;
            oServer.AddModule(oModule);
            oServer.Start();
            return oServer;
        }

        internal static string Fetch(string url, string form)
        {
            HttpWebRequest oRequest = (HttpWebRequest)WebRequest.Create(url);
            // Connecting and stream reads each time out after 60000 ms.
            oRequest.Timeout = oRequest.ReadWriteTimeout = 60000;
            // A non-null form turns the request into a POST with an ASCII, url-encoded body;
            // ContentLength is set from the byte count before the request stream is opened.
            if (form != null)
            {
                byte[] aForm = Encoding.ASCII.GetBytes(form);
                oRequest.Method = "POST";
                oRequest.ContentType = "application/x-www-form-urlencoded";
                oRequest.ContentLength = aForm.Length;
                using (Stream oBody = oRequest.GetRequestStream())
                {
                    oBody.Write(aForm, 0, aForm.Length);
                }
            }
            // GetResponse throws a WebException on an error status, so a failing page fails the
            // test unless the caller catches it, as FetchDuringReload does.
            using (WebResponse oResponse = oRequest.GetResponse())
            using (StreamReader oReader = new StreamReader(oResponse.GetResponseStream()))
            {
                return oReader.ReadToEnd();
            }
        }

        /// <summary>
        /// A request that the unloading domain was still serving may fail; the next one is served
        /// by the new domain.
        /// </summary>
        private static string FetchDuringReload(string url)
        {
            try
            {
                return Fetch(url, null);
            }
            catch (WebException)
            {
                // null never equals the expected page, so the reload loop simply tries again.
                return null;
            }
        }

        private static string Field(string page, string name)
        {
            // Finds a field's value where the name attribute comes before value in the same tag. A
            // __VIEWSTATE value of abc gives "__VIEWSTATE=abc&", escaped for a url-encoded body. A
            // missing field gives an empty string, so the form still builds.
            Match oMatch = Regex.Match(page, "name=\"" + name + "\"[^>]*value=\"([^\"]*)\"");
            return oMatch.Success ? name + "=" + Uri.EscapeDataString(oMatch.Groups[1].Value) + "&" : string.Empty;
        }

        [Fact]
        public void PageIsServedAndPostedBack()
        {
            int iPort = Loopback.FreePort();
            string sSite = MakeSite(PostBackPage);
            IpAspNetServer oServer = Serve(sSite, iPort);
            try
            {
                string sUrl = "http://127.0.0.1:" + iPort + "/";
                string sPage = Fetch(sUrl, null);
                Assert.Null(_sError);
                Assert.Contains("Nobody", sPage);

                // Posting back the view state and event validation lets the page accept the
                // postback and treat Go as the clicked button, which gives "Hello World".
                string sForm = Field(sPage, "__VIEWSTATE") + Field(sPage, "__EVENTVALIDATION") + "Name=World&Go=Go";
                Assert.Contains("Hello World", Fetch(sUrl + "Default.aspx", sForm));
            }
            finally
            {
                oServer.Stop();
                Directory.Delete(sSite, true);
            }
        }

        [Fact]
        public void AnHttp11ConnectionServesOneRequestAfterAnother()
        {
            int iPort = Loopback.FreePort();
            string sSite = MakeSite(SettingPage);
            IpAspNetServer oServer = Serve(sSite, iPort);
            try
            {
                // One socket is used for both rounds: the reply to the second request shows that
                // the connection stayed open after the first.
                using (TcpClient oClient = Loopback.Connect(iPort))
                {
                    StreamReader oReader = new StreamReader(oClient.GetStream());
                    for (int i = 0; i < 2; i++)
                    {
                        byte[] aRequest = Encoding.ASCII.GetBytes("GET /Default.aspx HTTP/1.1\r\nHost: 127.0.0.1\r\n\r\n");
                        oClient.GetStream().Write(aRequest, 0, aRequest.Length);
                        Assert.StartsWith("HTTP/1.1 200", oReader.ReadLine());
                        // Reads the header lines up to the blank line, then exactly Content-Length
                        // characters of body, so the reader stops at the start of the next
                        // response.
                        int iLength = 0;
                        string sLine;
                        while ((sLine = oReader.ReadLine()) != "")
                        {
                            if (sLine.StartsWith("Content-Length:"))
                                iLength = int.Parse(sLine.Substring(15).Trim());
                        }
                        char[] aBody = new char[iLength];
                        oReader.ReadBlock(aBody, 0, iLength);
                    }
                }
            }
            finally
            {
                oServer.Stop();
                Directory.Delete(sSite, true);
            }
        }

        [Fact]
        public void SiteIsServedAgainAfterItsDomainReloads()
        {
            int iPort = Loopback.FreePort();
            string sSite = MakeSite(SettingPage);
            // The web.config is written before the server starts, so the first response is [one].
            File.WriteAllText(Path.Combine(sSite, "web.config"), string.Format(Config, "one"));
            IpAspNetServer oServer = Serve(sSite, iPort);
            try
            {
                string sUrl = "http://127.0.0.1:" + iPort + "/Default.aspx";
                Assert.Equal("[one]", Fetch(sUrl, null));

                // A changed web.config unloads the site's domain; the next requests get a new one.
                File.WriteAllText(Path.Combine(sSite, "web.config"), string.Format(Config, "two"));
                Stopwatch oWatch = Stopwatch.StartNew();
                string sPage;
                // Polls every 250 ms for up to 30 seconds; while the domain reloads, a request may
                // fail (null) or still return [one].
                while ((sPage = FetchDuringReload(sUrl)) != "[two]" && oWatch.Elapsed < TimeSpan.FromSeconds(30))
                {
                    Thread.Sleep(250);
                }
                Assert.Equal("[two]", sPage);
                // The reload must not surface as an unhandled exception in the host.
                Assert.Null(_sError);
            }
            finally
            {
                oServer.Stop();
                Directory.Delete(sSite, true);
            }
        }
    }
}
