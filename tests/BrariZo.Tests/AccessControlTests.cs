/*
 * Exercises the access control module against the shared core server. The constructor registers
 * the module, builds groups, users and wildmat permissions on the server's settings, and calls
 * Load before any test runs; Dispose removes the module and its user index files afterwards. The
 * tests drive the module through a live NNTP session on a loopback port, its password and signup
 * calls, the blacklist check on connect, and the ASP.NET membership and role providers. The state
 * sits in CoreService.Current and the fixture's server, so the class joins the Core collection,
 * whose tests xunit runs one at a time rather than in parallel.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Web;
using LANNEVEL.BrariZo.AccessControl;
using LANNEVEL.BrariZo.AccessControl.AspNetProviders;
using LANNEVEL.BrariZo.Common;
using LANNEVEL.BrariZo.NNTP;
using Xunit;

namespace BrariZo.Tests
{
    /// <summary>
    /// Access Control is Basic, so AddModule loads it. Each test sets up the server as the setup
    /// wizard does (a default Public group holding the anonymous user, a Staff group holding ann)
    /// and then removes the module and its user files, so the other core tests run without it.
    /// </summary>
    [Collection("Core")]
    public class AccessControlTests : NntpClientTests, IDisposable
    {
        private readonly CoreFixture _oCore;
        /// <summary>
        /// The server's access control settings, cast from the per-server settings the module
        /// returns; the tests read and change this object directly.
        /// </summary>
        private readonly AccessControlSettings.ServerSetting _oSetting;
        /// <summary>
        /// The Staff member whose password, e-mail address, metadata and post count the tests
        /// check.
        /// </summary>
        private readonly GenericPrincipal _oAnn;

        public AccessControlTests(CoreFixture core)
        {
            _oCore = core;
            // Registered first so the next line can fetch this module's settings for
            // _oCore.Server.
            CoreService.Current.AddModule(typeof(AccessControlModule));
            _oSetting = (AccessControlSettings.ServerSetting)CoreService.Current.GetModuleSettings(typeof(AccessControlModule))[_oCore.Server];

            DefaultGroup oPublic = _oSetting.CreateGroup();
            oPublic.Name = "Public";
            oPublic.Default = true;
            _oSetting.Groups.Add(oPublic);
            DefaultGroup oStaff = _oSetting.CreateGroup();
            oStaff.Name = "Staff";
            _oSetting.Groups.Add(oStaff);

            // Added with no username and no AddMember call, unlike ann below; the last test
            // expects this principal to contribute the Public role.
            _oSetting.UserDatabase.Add(_oSetting.CreateGenericPrincipal());
            _oAnn = _oSetting.CreateGenericPrincipal();
            // Joined to Staff and given her name, password and address before Add puts her in
            // UserDatabase.
            oStaff.AddMember(_oAnn);
            _oAnn.Username = "ann";
            _oAnn.SetPassword("secret");
            // The NNTP test relies on this: ann's posts are expected to carry an
            // X-BrariZo-UserMetaData header with her ID.
            _oAnn.EnableMetaData = true;
            _oAnn.EMailAddress = "ann@example.org";
            _oSetting.UserDatabase.Add(_oAnn);

            // Public may use only acl.public, while Staff may use every group matching acl.*, so
            // acl.staff is reachable only after logging in as ann.
            AddPermission("Public", "acl.public");
            AddPermission("Staff", "acl.*");
            // Called after all the additions; the tests assume the groups, users and permissions
            // are in effect from here.
            _oSetting.Load();
        }

        /// <summary>
        /// Grants read, post and reply on the groups matching the wildmat to one role, named by its
        /// group name.
        /// </summary>
        private void AddPermission(string role, string wildmat)
        {
            DefaultPermission oPermission = _oSetting.CreatePermission();
            oPermission.Read = oPermission.Post = oPermission.Reply = true;
            oPermission.Wildmat = wildmat;
            oPermission.Roles.Add(role);
            _oSetting.Permissions.Add(oPermission);
        }

        /// <summary>
        /// xunit makes a new instance for each test and calls this after it, so each test starts
        /// from the constructor's setup alone.
        /// </summary>
        public void Dispose()
        {
            CoreService.Current.DeleteModule(typeof(AccessControlModule));
            File.Delete(Path.Combine(_oCore.Server.VirtualPath, "Users.idx"));
            File.Delete(Path.Combine(_oCore.Server.VirtualPath, "PendingUsers.idx"));
        }

        [Fact]
        public void NewsreaderLogsInAndUsesOnlyTheGroupsItMay()
        {
            // Both groups are created active and attached to the server; only the permissions
            // decide who sees each one.
            foreach (string strName in new[] { "acl.public", "acl.staff" })
            {
                _oCore.Server.Newsgroups.Add(CoreService.Current.NewsgroupCache.Add(strName, strName, GroupStatus.Active));
            }
            // Ann's avatar, from which her posts get an X-Face.
            string strAvatar = Path.Combine(_oCore.Server.VirtualPath, "avatar.png");
            // A 48 by 48 image with a filled black disc, saved as a PNG in the server's folder and
            // linked through a file URI.
            using (Bitmap oAvatar = new Bitmap(48, 48))
            {
                using (Graphics oGraphics = Graphics.FromImage(oAvatar))
                {
                    oGraphics.FillEllipse(Brushes.Black, 8, 8, 32, 32);
                }
                oAvatar.Save(strAvatar, ImageFormat.Png);
            }
            _oAnn.AvatarUrl = new Uri(strAvatar).AbsoluteUri;
            _oAnn.Save();
            // Newsreader access is not Basic: it is created behind the licence check and given its
            // settings and hooks as AddModule would.
            int iPort = Loopback.FreePort();
            NNTPModule oModule = new NNTPModule();
            ServerEndPoint oEndPoint = new ServerEndPoint();
            oEndPoint.Server = _oCore.Server.ID;
            oEndPoint.EndPoints.Add("127.0.0.1", iPort, false);
            oModule.Settings[_oCore.Server] = oEndPoint;
            // Settings are loaded before ServerStarted, which must leave the module accepting
            // connections; ServerStopped in the finally block runs even when an assertion fails.
            oModule.Settings.Load();
            oModule.ServerStarted(_oCore.Server);
            try
            {
                using (Connect(iPort))
                {
                    // An anonymous LIST (215) shows acl.public but not acl.staff, and GROUP
                    // acl.staff gets 480, the code that asks for authentication.
                    Assert.StartsWith("215 ", Send("LIST"));
                    List<string> oList = Block();
                    Assert.Contains(oList, l => l.StartsWith("acl.public "));
                    Assert.DoesNotContain(oList, l => l.StartsWith("acl.staff "));
                    Assert.StartsWith("480 ", Send("GROUP acl.staff"));

                    // 381 asks for the password and 482 rejects the wrong one; the user is then
                    // sent again before the right password gives 281.
                    Assert.StartsWith("381 ", Send("AUTHINFO USER ann"));
                    Assert.StartsWith("482 ", Send("AUTHINFO PASS wrong"));
                    Assert.StartsWith("381 ", Send("AUTHINFO USER ann"));
                    Assert.StartsWith("281 ", Send("AUTHINFO PASS secret"));

                    Assert.StartsWith("215 ", Send("LIST"));
                    Assert.Contains(Block(), l => l.StartsWith("acl.staff "));
                    Assert.StartsWith("211 ", Send("GROUP acl.staff"));
                    // 340 invites the article, which is written raw and ended by a line holding a
                    // single dot; 240 confirms that the server accepted it.
                    Assert.StartsWith("340 ", Send("POST"));
                    _oWriter.Write("From: Ann <ann@example.org>\r\nNewsgroups: acl.staff\r\nSubject: Staff only\r\n" +
                        "Message-ID: <1.acl@example.org>\r\nDate: " + DateTime.UtcNow.ToString("r") + "\r\n\r\nText\r\n.\r\n");
                    Assert.StartsWith("240 ", _oReader.ReadLine());
                    // The headers read back must hold the metadata header with ann's ID and an
                    // X-Face made from the avatar.
                    Assert.StartsWith("221 ", Send("HEAD <1.acl@example.org>"));
                    List<string> oHead = Block();
                    Assert.Contains("X-BrariZo-UserMetaData: " + _oAnn.ID, oHead);
                    Assert.Contains(oHead, l => l.StartsWith("X-Face: "));
                }
                // Fetched by message-id, a Staff article is withdrawn from an anonymous reader.
                using (Connect(iPort))
                {
                    // A fresh connection is anonymous, so both commands that take a message-id are
                    // refused with 480 rather than answered.
                    Assert.StartsWith("480 ", Send("HEAD <1.acl@example.org>"));
                    Assert.StartsWith("480 ", Send("XHDR Subject <1.acl@example.org>"));
                }
            }
            finally
            {
                oModule.ServerStopped(_oCore.Server);
            }
            // Checked after ServerStopped: the single accepted post must count toward ann's
            // NumberOfPosts.
            Assert.Equal(1, _oSetting.UserDatabase[_oAnn.ID].NumberOfPosts);
        }

        [Fact]
        public void PasswordIsChangedWithTheOldOneAndResetByEMailAddress()
        {
            // A wrong old password returns false and leaves the password unchanged, since "secret"
            // still works on the next line. The stored value is compared with EncryptPassword of
            // the expected new one.
            AccessControlModule oModule = AccessControlModule.Current;
            Assert.False(oModule.ChangePassword("ann", "wrong", "changed", _oCore.Server));
            Assert.True(oModule.ChangePassword("ann", "secret", "changed", _oCore.Server));
            Assert.Equal(PersistentPrincipal.EncryptPassword("changed"), ((GenericPrincipal)_oSetting.UserDatabase[_oAnn.ID]).Password);
            // ResetPassword finds the user by e-mail address: an unknown address returns false,
            // and an address that differs only in case from ann's still matches.
            Assert.False(oModule.ResetPassword("bob@example.org", "reset", _oCore.Server));
            Assert.True(oModule.ResetPassword("ANN@example.org", "reset", _oCore.Server));
            Assert.Equal(PersistentPrincipal.EncryptPassword("reset"), ((GenericPrincipal)_oSetting.UserDatabase[_oAnn.ID]).Password);
        }

        [Fact]
        public void SignupWaitsInThePendingQueueAndRefusesATakenName()
        {
            AccessControlModule oModule = AccessControlModule.Current;
            // A username already in the database makes CreatePrincipal throw an ArgumentException.
            Assert.Throws<ArgumentException>(() => oModule.CreatePrincipal("ann", "pw", "other@example.org", _oCore.Server));
            // A signup returns tokens but does not yet make a principal, so the name lookup finds
            // nothing. A second signup with the same name is still refused, so pending names count
            // as taken.
            string[] oTokens = oModule.CreatePrincipal("bob", "pw", "bob@example.org", _oCore.Server);
            Assert.Empty(oModule.GetPrincipalsFromUsername(_oCore.Server, "bob"));
            Assert.Throws<ArgumentException>(() => oModule.CreatePrincipal("bob", "pw", "bob@example.org", _oCore.Server));
            // The first token is the pending entry's Guid; deleting by it removes the entry from
            // PrincipalModerationQueue.
            oModule.DeletePrincipal(oTokens[0], _oCore.Server);
            Assert.Null(_oSetting.PrincipalModerationQueue[new Guid(oTokens[0])]);
        }

        [Fact]
        public void BlacklistedClientIsRefusedOnConnect()
        {
            NetworkAddressRange oRange = _oSetting.BlacklistAddresses.CreateNew();
            oRange.NetAddress = IPAddress.Loopback;
            oRange.SubnetMask = IPAddress.Broadcast;
            _oSetting.BlacklistAddresses.Add(oRange);
            // No socket is opened here: ConnectUser is called directly for a loopback client and
            // must answer ServerNotReady.
            ConnectionData oConnection = new ConnectionData(IPAddress.Loopback, IPAddress.Loopback, _oCore.Server);
            Assert.Equal(ResponseCode.ServerNotReady, CoreService.Current.ConnectUser(oConnection).ResponseCode);
            CoreService.Current.DisconnectUser(oConnection);
        }

        [Fact]
        public void AdminMembershipProviderValidatesTheUserWithItsGroupsAsRoles()
        {
            // A thread of its own, so that no virtual server an earlier command set for this
            // thread stands in for the request's; the domain is given the paths of an ASP.NET
            // application for the request's lifetime.
            string[] oAppKeys = { ".appPath", ".appVPath", ".hostingVirtualPath", ".hostingInstallDir" };
            string[] oAppValues = { _oCore.Server.VirtualPath + "/", "/", "/", Path.GetDirectoryName(typeof(object).Assembly.Location) };
            // bWrong starts true and bRight false, so a thread that never reaches ValidateUser
            // fails both assertions.
            bool bWrong = true, bRight = false;
            string[] oRoles = null;
            Exception oError = null;
            // Results leave the thread through captured locals, and any exception is kept in
            // oError so the test thread can assert on it.
            Thread oThread = new Thread(() =>
            {
                try
                {
                    for (int i = 0; i < oAppKeys.Length; i++)
                    {
                        AppDomain.CurrentDomain.SetData(oAppKeys[i], oAppValues[i]);
                    }
                    // A SimpleWorkerRequest for Default.aspx gives the providers an HttpContext to
                    // work in.
                    HttpContext.Current = new HttpContext(new System.Web.Hosting.SimpleWorkerRequest("Default.aspx", "", TextWriter.Null));
                    VirtualServer.Current = _oCore.Server;
                    BrariZoAdminMembershipProvider oProvider = new BrariZoAdminMembershipProvider();
                    bWrong = oProvider.ValidateUser("ann", "wrong");
                    bRight = oProvider.ValidateUser("ann", "secret");
                    oRoles = new BrariZoRoleProvider().GetRolesForUser("ann");
                }
                catch (Exception e)
                {
                    oError = e;
                }
                finally
                {
                    // Cleared in the finally block so the application paths and virtual server set
                    // for this request don't outlive it in the shared domain.
                    VirtualServer.Current = null;
                    foreach (string strKey in oAppKeys)
                    {
                        AppDomain.CurrentDomain.SetData(strKey, null);
                    }
                }
            });
            oThread.Start();
            // Waits at most 30 seconds, so a hang fails the test instead of blocking the run.
            Assert.True(oThread.Join(30000));
            Assert.Null(oError);
            Assert.False(bWrong);
            Assert.True(bRight);
            // Ann's groups and the anonymous user's; the process's own account never adds
            // Administrators.
            Assert.Equal(new[] { "Public", "Staff" }, oRoles.Distinct().OrderBy(r => r));
        }
    }
}
