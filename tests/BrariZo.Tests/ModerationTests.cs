using System;
using System.IO;
using System.Net;
using LANNEVEL.BrariZo.AccessControl;
using LANNEVEL.BrariZo.Common;
using LANNEVEL.BrariZo.Moderation;
using Xunit;

namespace BrariZo.Tests
{
    /// <summary>
    /// Moderation is not Basic: it is created behind the licence check and joined as
    /// CoreService.AddModule would (settings, Load, ServerStarted), its Before hook ahead of the
    /// core's and its After hook after. It needs Access Control, which is Basic and loaded by
    /// AddModule: everyone may read and post, and ann also bypasses moderation.
    /// </summary>
    [Collection("Core")]
    public class ModerationTests
    {
        private const string GROUP = "moderated.test";

        private readonly CoreFixture _oCore;

        public ModerationTests(CoreFixture core)
        {
            _oCore = core;
        }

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

        private static ResponseData Run(ModerationModule module, ConnectionData connection, string command, string messageId)
        {
            connection.CurrentCommand = new CommandData(command);
            if (messageId != null)
            {
                connection.CurrentCommand.PostedArticle = new NewsArticle(connection.VirtualServer,
                    "From: Ann <ann@example.org>\r\nNewsgroups: " + GROUP + "\r\nSubject: Held\r\nMessage-ID: " + messageId +
                    "\r\nDate: " + DateTime.UtcNow.ToString("r") + "\r\n\r\nText\r\n");
            }
            module.BeforeExecuteCommand(connection);
            CoreService.Current.ProcessCommand(connection);
            module.AfterExecuteCommand(connection);
            return connection.CurrentResponse;
        }

        [Fact]
        public void HeldPostAppearsOnlyWhenApprovedAndRejectedOneIsGone()
        {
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
            Permission(oAccess, "Everyone");
            Permission(oAccess, "Moderators", "Bypass moderation");
            oAccess.Load();
            _oCore.Server.Newsgroups.Add(CoreService.Current.NewsgroupCache.Add(GROUP, "Moderation test", GroupStatus.Moderated));

            ModerationModule oModule = new ModerationModule();
            oModule.Settings.Load();
            oModule.ServerStarted(_oCore.Server);
            try
            {
                ModerationQueue oQueue = oModule.GetQueue(_oCore.Server);
                ConnectionData oConnection = new ConnectionData(IPAddress.Loopback, IPAddress.Loopback, _oCore.Server);
                CoreService.Current.ConnectUser(oConnection);
                foreach (string strId in new[] { "<approve.moderation@example.org>", "<reject.moderation@example.org>" })
                {
                    ResponseData oResponse = Run(oModule, oConnection, "POST", strId);
                    Assert.Equal(ResponseCode.ArticlePosted, oResponse.ResponseCode);
                    Assert.Equal("Article posted OK - awaiting moderator approval", oResponse.ResponseLine);
                    Assert.Null(CoreService.Current.Storage.Load(strId));
                }
                Assert.Equal(GROUP, Assert.Single(oQueue.Newsgroups).Name);

                Assert.True(oQueue.Approve("<approve.moderation@example.org>", null, null, null, null));
                Assert.NotNull(CoreService.Current.Storage.Load("<approve.moderation@example.org>"));
                Assert.True(oQueue.Reject("<reject.moderation@example.org>", null, null, null, null));
                Assert.False(oQueue.Approve("<reject.moderation@example.org>", null, null, null, null));
                Assert.Null(CoreService.Current.Storage.Load("<reject.moderation@example.org>"));

                // A user with the custom permission posts straight through.
                Run(oModule, oConnection, "AUTHINFO USER ann", null);
                Assert.Equal(ResponseCode.AuthAccepted, Run(oModule, oConnection, "AUTHINFO PASS secret", null).ResponseCode);
                Assert.Equal("Article posted OK", Run(oModule, oConnection, "POST", "<bypass.moderation@example.org>").ResponseLine);
                Assert.NotNull(CoreService.Current.Storage.Load("<bypass.moderation@example.org>"));
                CoreService.Current.DisconnectUser(oConnection);
            }
            finally
            {
                oModule.ServerStopped(_oCore.Server);
                CoreService.Current.DeleteModule(typeof(AccessControlModule));
                File.Delete(Path.Combine(_oCore.Server.VirtualPath, "Users.idx"));
                File.Delete(Path.Combine(_oCore.Server.VirtualPath, "PendingUsers.idx"));
            }
        }
    }
}
