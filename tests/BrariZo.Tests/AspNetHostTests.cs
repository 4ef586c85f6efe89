using System;
using System.IO;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using EndPoint = LANNEVEL.Common.TcpServer.EndPoint;
using LANNEVEL.Common.AspNetHandler;
using Xunit;

namespace BrariZo.Tests
{
    public class AspNetHostTests
    {
        private const string Page =
            "<%@ Page Language=\"C#\" %>\n" +
            "<script runat=\"server\">\n" +
            "void Page_Load(object sender, EventArgs e) { if (IsPostBack) Message.Text = \"Hello \" + Name.Text; }\n" +
            "</script>\n" +
            "<html><body><form runat=\"server\"><asp:TextBox id=\"Name\" runat=\"server\" />" +
            "<asp:Button id=\"Go\" runat=\"server\" Text=\"Go\" /><asp:Label id=\"Message\" runat=\"server\" Text=\"Nobody\" /></form></body></html>\n";

        /// <summary>
        /// A site folder with one page, and in its bin/ the assemblies the hosted domain loads.
        /// </summary>
        private static string MakeSite()
        {
            string sSite = Path.Combine(Path.GetTempPath(), "site" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Path.Combine(sSite, "bin"));
            File.WriteAllText(Path.Combine(sSite, "Default.aspx"), Page);
            string sOut = AppDomain.CurrentDomain.BaseDirectory;
            foreach (string sFile in Directory.GetFiles(sOut, "LANNEVEL.Common*.dll"))
            {
                File.Copy(sFile, Path.Combine(sSite, "bin", Path.GetFileName(sFile)));
            }
            return sSite;
        }

        private static string Fetch(string url, string form)
        {
            HttpWebRequest oRequest = (HttpWebRequest)WebRequest.Create(url);
            oRequest.Timeout = oRequest.ReadWriteTimeout = 60000;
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
            using (WebResponse oResponse = oRequest.GetResponse())
            using (StreamReader oReader = new StreamReader(oResponse.GetResponseStream()))
            {
                return oReader.ReadToEnd();
            }
        }

        private static string Field(string page, string name)
        {
            Match oMatch = Regex.Match(page, "name=\"" + name + "\"[^>]*value=\"([^\"]*)\"");
            return oMatch.Success ? name + "=" + Uri.EscapeDataString(oMatch.Groups[1].Value) + "&" : string.Empty;
        }

        [Fact]
        public void PageIsServedAndPostedBack()
        {
            int iPort = Loopback.FreePort();
            IpAspNetServer oServer = new IpAspNetServer();
            oServer.ServerHeader = "Test";
            string sError = null;
            oServer.UnhandledException = delegate(object sender, UnhandledExceptionEventArgs e) { sError = e.ExceptionObject.ToString(); };
            EndPoint oEndPoint = new EndPoint();
            oEndPoint.IPAddress = "127.0.0.1";
            oEndPoint.Port = iPort;
            oServer.BindTo(oEndPoint);
            SimpleIpAspNetModule oModule = new SimpleIpAspNetModule();
            oModule.VirtualDir = "/";
            oModule.Path = MakeSite();
            oServer.AddModule(oModule);
            oServer.Start();
            try
            {
                string sUrl = "http://127.0.0.1:" + iPort + "/";
                string sPage = Fetch(sUrl, null);
                Assert.Null(sError);
                Assert.Contains("Nobody", sPage);

                string sForm = Field(sPage, "__VIEWSTATE") + Field(sPage, "__EVENTVALIDATION") + "Name=World&Go=Go";
                Assert.Contains("Hello World", Fetch(sUrl + "Default.aspx", sForm));
            }
            finally
            {
                oServer.Stop();
            }
        }
    }
}
