using System;
using System.IO;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Web;
using LANNEVEL.BrariZo.AccessControl;
using LANNEVEL.BrariZo.Common;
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
        private readonly CoreFixture _oCore;
        private readonly AccessControlSettings.ServerSetting _oSetting;
        private readonly IpAspNetServer _oServer;
        private readonly string _strUrl;
        private readonly CookieContainer _oCookies = new CookieContainer();
        private string _strError;

        public ServerAdminSiteTests(CoreFixture core)
        {
            _oCore = core;
            CoreService.Current.AddModule(typeof(AccessControlModule));
            _oSetting = (AccessControlSettings.ServerSetting)CoreService.Current.GetModuleSettings(typeof(AccessControlModule))[_oCore.Server];
            DefaultGroup oAdministrators = _oSetting.CreateGroup();
            oAdministrators.Name = "Administrators";
            _oSetting.Groups.Add(oAdministrators);
            GenericPrincipal oBoss = _oSetting.CreateGenericPrincipal();
            oAdministrators.AddMember(oBoss);
            oBoss.Username = "boss";
            oBoss.SetPassword("secret");
            _oSetting.UserDatabase.Add(oBoss);
            _oSetting.Load();

            int iPort = Loopback.FreePort();
            _oServer = new IpAspNetServer();
            _oServer.UnhandledException = delegate(object sender, UnhandledExceptionEventArgs e) { _strError = e.ExceptionObject.ToString(); };
            EndPoint oEndPoint = new EndPoint();
            oEndPoint.IPAddress = "127.0.0.1";
            oEndPoint.Port = iPort;
            _oServer.BindTo(oEndPoint);
            VirtualServerAspNetModule oModule = new VirtualServerAspNetModule();
            oModule.VirtualDir = "/~test/";
            oModule.Path = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "..", "..", "..", "..", "out", "ServerAdmin"));
            oModule.VirtualServer = _oCore.Server;
            oModule.SetStatic(typeof(CoreService).GetProperty("Current"), CoreService.Current);
            oModule.SetStatic(typeof(CommonSettings).GetProperty("Current"), CommonSettings.Current);
            _oServer.AddModule(oModule);
            _oServer.Start();
            _strUrl = "http://127.0.0.1:" + iPort + "/~test/";
        }

        public void Dispose()
        {
            _oServer.Stop();
            CoreService.Current.DeleteModule(typeof(AccessControlModule));
            File.Delete(Path.Combine(_oCore.Server.VirtualPath, "Users.idx"));
            File.Delete(Path.Combine(_oCore.Server.VirtualPath, "PendingUsers.idx"));
        }

        /// <summary>
        /// Fetches a page of the site (a form POST when fields are given) and fails on an error
        /// page, a redirect to the log-in page or a server error.
        /// </summary>
        private string Open(string page, string fields, bool loggedIn = true)
        {
            HttpWebRequest oRequest = (HttpWebRequest)WebRequest.Create(_strUrl + page);
            oRequest.Timeout = oRequest.ReadWriteTimeout = 120000;
            oRequest.CookieContainer = _oCookies;
            oRequest.KeepAlive = false;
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
                    Assert.True(!loggedIn || (page.StartsWith("Error/") || strPath.IndexOf("/Error/", StringComparison.OrdinalIgnoreCase) < 0)
                        && strPath.IndexOf("login.aspx", StringComparison.OrdinalIgnoreCase) < 0, page + " -> " + oResponse.ResponseUri + "\n" + strPage);
                    Assert.Null(_strError);
                    return strPage;
                }
            }
            catch (WebException e)
            {
                throw new Exception(page + ": " + (e.Response == null ? e.Message : new StreamReader(e.Response.GetResponseStream()).ReadToEnd()), e);
            }
        }

        /// <summary>
        /// The page's hidden fields (view state, event validation) and the given fields, posted.
        /// </summary>
        private string PostBack(string page, string html, string fields)
        {
            StringBuilder oForm = new StringBuilder();
            foreach (Match oMatch in Regex.Matches(html, "<input type=\"hidden\" name=\"([^\"]+)\"[^>]*value=\"([^\"]*)\""))
            {
                if (oMatch.Groups[1].Value != "__EVENTTARGET" && oMatch.Groups[1].Value != "__EVENTARGUMENT")
                    oForm.Append(HttpUtility.UrlEncode(oMatch.Groups[1].Value)).Append('=').Append(HttpUtility.UrlEncode(HttpUtility.HtmlDecode(oMatch.Groups[2].Value))).Append('&');
            }
            return Open(page, oForm.Append(fields).ToString());
        }

        private void LogIn()
        {
            string strLogin = Open("login.aspx", null, false);
            Assert.Contains("boss", PostBack("login.aspx?ReturnUrl=%2f%7etest%2fDefault.aspx", strLogin,
                "ctl00%24BodyPlaceHolder%24Login%24UserName=boss&ctl00%24BodyPlaceHolder%24Login%24Password=secret&ctl00%24BodyPlaceHolder%24Login%24LoginButton=Log+In"));
        }

        [Fact]
        public void AdministratorOpensEveryPage()
        {
            LogIn();
            foreach (string strPage in Pages)
            {
                Open(strPage, null);
            }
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
            "Logging/Default.aspx", "Nntp/Default.aspx", "Web/Default.aspx", "Web/IpAddress.aspx", "Web/Template.aspx",
        };
    }
}
