/*
 * Drives the moderation module against the shared core fixture. The constructor sets up access
 * control with an everyone group and a moderators group, makes sure the moderated group exists and
 * starts the module. Dispose stops the module, removes access control and deletes its user files.
 * Each test sends NNTP commands through Run, which wraps the core's ProcessCommand in the module's
 * hooks, and checks storage to see whether a post was held or stored. One test works the queue of
 * held posts; the other mails a post to a local SMTP server and reposts it with an Approved
 * header.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using LANNEVEL.BrariZo.AccessControl;
using LANNEVEL.BrariZo.Common;
using LANNEVEL.BrariZo.Moderation;
using LANNEVEL.Common.SmtpServer;
using Xunit;

namespace BrariZo.Tests
{
    /// <summary>
    /// Moderation is not Basic: it is created behind the licence check and joined as
    /// CoreService.AddModule would (settings, Load, ServerStarted), its Before hook ahead of the
    /// core's and its After hook after. It needs Access Control, which is Basic and loaded by
    /// AddModule: everyone may read and post, and ann also bypasses moderation; it is removed
    /// again for the other core tests.
    /// </summary>
    [Collection("Core")]
    public class ModerationTests : IDisposable
    {
        /// <summary>
        /// Both tests post here, and the permissions' wildmat moderated.* covers the group.
        /// </summary>
        private const string GROUP = "moderated.test";

        private readonly CoreFixture _oCore;
        private readonly ModerationModule _oModule;

        /// <summary>
        /// xUnit builds a new instance for each test, so this setup and Dispose run around every
        /// test. The fixture and CoreService.Current are shared across the Core collection, which
        /// is why everything added here is removed again.
        /// </summary>
        public ModerationTests(CoreFixture core)
        {
            _oCore = core;
            CoreService.Current.AddModule(typeof(AccessControlModule));
            AccessControlSettings.ServerSetting oAccess = (AccessControlSettings.ServerSetting)CoreService.Current.GetModuleSettings(typeof(AccessControlModule))[_oCore.Server];
            DefaultGroup oEveryone = oAccess.CreateGroup();
            oEveryone.Name = "Everyone";
            oEveryone.Default = true;
            oAccess.Groups.Add(oEveryone);
            DefaultGroup oModerators = oAccess.CreateGroup();
            oModerators.Name = "Moderators";
            oAccess.Groups.Add(oModerators);
            oAccess.UserDatabase.Add(oAccess.CreateGenericPrincipal());
            GenericPrincipal oAnn = oAccess.CreateGenericPrincipal();
            oModerators.AddMember(oAnn);
            oAnn.Username = "ann";
            oAnn.SetPassword("secret");
            oAccess.UserDatabase.Add(oAnn);
            // Everyone may read, post and reply in moderated.*; only Moderators also get the
            // custom "Bypass moderation" group permission, which lets the logged-in moderator post
            // straight through.
            Permission(oAccess, "Everyone");
            Permission(oAccess, "Moderators", "Bypass moderation");
            // Load comes last, after groups, users and permissions are all in place.
            oAccess.Load();
            // The group stays in the shared server between tests, so it is added only when the
            // lookup finds none.
            if (_oCore.Server.Newsgroups[GROUP] == null)
            {
                _oCore.Server.Newsgroups.Add(CoreService.Current.NewsgroupCache.Add(GROUP, "Moderation test", GroupStatus.Moderated));
            }

            // The module is not registered with CoreService, so it sees only the commands that Run
            // passes to its hooks.
            _oModule = new ModerationModule();
            _oModule.Settings.Load();
            _oModule.ServerStarted(_oCore.Server);
        }

        public void Dispose()
        {
            // The module is stopped before access control is removed, the reverse of setup.
            _oModule.ServerStopped(_oCore.Server);
            CoreService.Current.DeleteModule(typeof(AccessControlModule));
            // The user database files in the server's folder are deleted so that the next test
            // that adds access control starts with no users.
            File.Delete(Path.Combine(_oCore.Server.VirtualPath, "Users.idx"));
            File.Delete(Path.Combine(_oCore.Server.VirtualPath, "PendingUsers.idx"));
        }

        /// <summary>
        /// Grants read, post and reply on moderated.* to one role, plus any named custom group
        /// permissions.
        /// </summary>
        private static void Permission(AccessControlSettings.ServerSetting access, string role, params string[] custom)
        {
            DefaultPermission oPermission = access.CreatePermission();
            oPermission.Read = oPermission.Post = oPermission.Reply = true;
            oPermission.Wildmat = "moderated.*";
            oPermission.Roles.Add(role);
            foreach (string strCustom in custom)
            {
                oPermission.GroupPermissions.Add(strCustom);
            }
            access.Permissions.Add(oPermission);
        }

        /// <summary>
        /// A null messageId means a command with no article, as for AUTHINFO. Otherwise a fixed
        /// article with that Message-ID and the current date is built, and headers are inserted
        /// just before the blank line, so they must be whole lines ending in CRLF.
        /// </summary>
        private ResponseData Run(ConnectionData connection, string command, string messageId, string headers)
        {
            connection.CurrentCommand = new CommandData(command);
            if (messageId != null)
            {
                connection.CurrentCommand.PostedArticle = new NewsArticle(connection.VirtualServer,
                    "From: Ann <ann@example.org>\r\nNewsgroups: " + GROUP + "\r\nSubject: Held\r\nMessage-ID: " + messageId +
                    "\r\nDate: " + DateTime.UtcNow.ToString("r") + "\r\n" + headers + "\r\nText\r\n");
            }
            _oModule.BeforeExecuteCommand(connection);
            CoreService.Current.ProcessCommand(connection);
            _oModule.AfterExecuteCommand(connection);
            return connection.CurrentResponse;
        }

        private ConnectionData Connect()
        {
            // Unlike the Connect helper in ModuleTests, this does not call the module's
            // UserConnected hook.
            ConnectionData oConnection = new ConnectionData(IPAddress.Loopback, IPAddress.Loopback, _oCore.Server);
            CoreService.Current.ConnectUser(oConnection);
            return oConnection;
        }

        /// <summary>
        /// A held post is answered as posted, with the awaiting-approval line, but is not in
        /// storage.
        /// </summary>
        private static void AssertHeld(ResponseData response, string messageId)
        {
            Assert.Equal(ResponseCode.ArticlePosted, response.ResponseCode);
            Assert.Equal("Article posted OK - awaiting moderator approval", response.ResponseLine);
            Assert.Null(CoreService.Current.Storage.Load(messageId));
        }

        [Fact]
        public void HeldPostAppearsOnlyWhenApprovedAndRejectedOneIsGone()
        {
            // Both posts come from an unauthenticated connection without the bypass permission, so
            // both are held.
            ModerationQueue oQueue = _oModule.GetQueue(_oCore.Server);
            ConnectionData oConnection = Connect();
            foreach (string strId in new[] { "<approve.moderation@example.org>", "<reject.moderation@example.org>" })
            {
                AssertHeld(Run(oConnection, "POST", strId, ""), strId);
            }
            // The queue lists just one group, the one both posts went to.
            Assert.Equal(GROUP, Assert.Single(oQueue.Newsgroups).Name);

            // Approve and Reject report whether the Message-ID was still in the queue: once
            // rejected, a post can no longer be approved.
            Assert.True(oQueue.Approve("<approve.moderation@example.org>", null, null, null, null));
            Assert.NotNull(CoreService.Current.Storage.Load("<approve.moderation@example.org>"));
            Assert.True(oQueue.Reject("<reject.moderation@example.org>", null, null, null, null));
            Assert.False(oQueue.Approve("<reject.moderation@example.org>", null, null, null, null));
            Assert.Null(CoreService.Current.Storage.Load("<reject.moderation@example.org>"));

            // A user with the custom permission posts straight through.
            Run(oConnection, "AUTHINFO USER ann", null, null);
            Assert.Equal(ResponseCode.AuthAccepted, Run(oConnection, "AUTHINFO PASS secret", null, null).ResponseCode);
            Assert.Equal("Article posted OK", Run(oConnection, "POST", "<bypass.moderation@example.org>", "").ResponseLine);
            Assert.NotNull(CoreService.Current.Storage.Load("<bypass.moderation@example.org>"));
            CoreService.Current.DisconnectUser(oConnection);
        }

        /// <summary>
        /// The e-mail rule sends the post to the moderator's address, '%s' being the group's name
        /// with '-' for '.'; the moderator's repost, approved with that address, is stored.
        /// </summary>
        [Fact]
        public void PostIsMailedToTheModeratorAndStoredWhenItComesBackApproved()
        {
            // The rules are cleared so that only the e-mail rule applies to the group in this
            // test.
            ServerModerationSetting oSetting = (ServerModerationSetting)_oModule.Settings[_oCore.Server];
            oSetting.Rules.Clear();
            EMailModerationRule oRule = new EMailModerationRule();
            oRule.Newsgroups = GROUP;
            // For moderated.test, %s becomes moderated-test, and the assertion on the received
            // mail looks for that address.
            oRule.Moderator = "%s@moderators.example";
            oSetting.Rules.Add(oRule);

            // CommonSettings.Current is shared, so its SMTP server and port are saved and then
            // pointed at a test server on a free local port. The finally block restores them even
            // when an assertion fails.
            CommonSettings oCommon = CommonSettings.Current;
            string strServer = oCommon.SMTPServer;
            int iOldPort = oCommon.SMTPPort;
            int iPort = Loopback.FreePort();
            List<string> oReceived = new List<string>();
            SmtpServer oSmtp = CommonNetTests.StartSmtpServer(iPort, oReceived);
            oCommon.SMTPServer = "127.0.0.1";
            oCommon.SMTPPort = iPort;
            try
            {
                ConnectionData oConnection = Connect();
                AssertHeld(Run(oConnection, "POST", "<mailed.moderation@example.org>", ""), "<mailed.moderation@example.org>");
                // Exactly one mail arrives, recorded by the test SMTP server with its envelope
                // recipient line followed by the article's own headers.
                string strMail = Assert.Single(oReceived);
                Assert.Contains(" -> moderated-test@moderators.example\n", strMail);
                Assert.Contains("\r\nMessage-ID: <mailed.moderation@example.org>\r\n", strMail);

                // The same Message-ID comes back with an Approved header naming the moderator
                // address, and this time it is stored instead of held.
                Assert.Equal("Article posted OK", Run(oConnection, "POST", "<mailed.moderation@example.org>",
                    "Approved: moderated-test@moderators.example\r\n").ResponseLine);
                Assert.NotNull(CoreService.Current.Storage.Load("<mailed.moderation@example.org>"));
                CoreService.Current.DisconnectUser(oConnection);
            }
            finally
            {
                oSmtp.Stop();
                oCommon.SMTPServer = strServer;
                oCommon.SMTPPort = iOldPort;
            }
        }
    }
}
