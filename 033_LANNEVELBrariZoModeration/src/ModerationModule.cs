/*
 * Hooks the server's command pipeline to divert POST commands aimed at moderated newsgroups.
 * BeforeExecuteCommand picks the first listed group that exists, is moderated and is not
 * whitelisted for the user. It then tries that server's enabled matching rules in order. When a
 * rule takes the article, it stores a private temporary response code, which AfterExecuteCommand
 * turns into ArticlePosted with a note appended. ServerStarted creates one ModerationQueue per
 * virtual server and ServerStopped disposes it. The most recently constructed instance is exposed
 * through the static Current, which the rules and settings use.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using LANNEVEL.BrariZo.AccessControl;
using LANNEVEL.BrariZo.Common;
using LANNEVEL.BrariZo.Storage;

namespace LANNEVEL.BrariZo.Moderation
{
    [BrariZoModuleAttribute("Moderation", "Allows manual review of new messages",
        5, 0, Int32.MaxValue - 1, 2)]
    public class ModerationModule : IModuleServer
    {
        #region Constants

        /// <summary>
        /// Marker response code that carries the "queued for moderation" result from
        /// BeforeExecuteCommand to AfterExecuteCommand; it is never the final code sent.
        /// </summary>
        private const int MODERATED_TEMP_RESULT = 640;

        /// <summary>
        /// Registered as a custom newsgroup permission in the constructor. A connection holding it
        /// on a group skips moderation for that group.
        /// </summary>
        private const string WHITELIST_PERMISSION = "Bypass moderation";

        #endregion

        #region Fields

        private ModerationSettings _oSettings;

        /// <summary>
        /// Filled by ServerStarted and emptied by ServerStopped; the rules reach it through
        /// GetQueue.
        /// </summary>
        private IDictionary<VirtualServer, ModerationQueue> _oServerQueue;

        /// <summary>
        /// Overwritten by every construction, so Current points to the last instance built.
        /// </summary>
        private static ModerationModule _oCurrent;
        #endregion
        #region Constructors

        public ModerationModule() : base()
        {
            // Registers the whitelist permission before any command can check it.
            AccessControlModule.RegisterCustomNewsgroupPermission(WHITELIST_PERMISSION);

            _oCurrent = this;
            _oServerQueue = new Dictionary<VirtualServer, ModerationQueue>();
        }
        #endregion
        #region Properties

        /// <summary>
        /// Returns the field as it stands, which is null until the Settings getter creates it or
        /// the setter assigns it.
        /// </summary>
        public ModerationSettings ModerationSettings
        {
            get
            {
                return _oSettings;
            }
        }
        #endregion
        #region IModule Members

        /// <summary>
        /// BeforeExecuteCommand reads _oSettings directly, so settings must be created or assigned
        /// through this property before posts arrive.
        /// </summary>
        public ModuleSettings Settings
        {
            get
            {
                if (_oSettings == null)
                {
                    _oSettings = new ModerationSettings();
                }

                return _oSettings;
            }
            set
            {
                // A value that is not a ModerationSettings throws InvalidCastException.
                _oSettings = (ModerationSettings)value;
            }
        }

        #endregion
        #region IModuleServer Members
        public void ServerStarted(VirtualServer server)
        {
            // Dictionary.Add throws if the same server is started twice without ServerStopped in
            // between.
            _oServerQueue.Add(server, new ModerationQueue(server));
        }

        /// <summary>
        /// Returns null for a server with no running queue.
        /// </summary>
        public ModerationQueue GetQueue(VirtualServer server)
        {
            ModerationQueue oQueue;

            if (_oServerQueue.TryGetValue(server, out oQueue))
            {
                return oQueue;
            }

            return null;
        }

        public void UserConnected(ConnectionData connection, ResponseData response)
        {
        }

        public void BeforeExecuteCommand(ConnectionData connection)
        {
            // Acts only on a POST (compared case-insensitively) that carries an article with a
            // Newsgroups header, while the response code is still BadCommand and the connection is
            // not one reposting an approved article.
            if ((connection.CurrentCommand.PostedArticle != null) &&
                (connection.CurrentResponse.ResponseCode == ResponseCode.BadCommand) &&
                (!_oSettings.IsRepostConnection(connection)) &&
                (StringComparer.InvariantCultureIgnoreCase.Compare(connection.CurrentCommand.Command, "POST") == 0) &&
                (connection.CurrentCommand.PostedArticle.Newsgroups != null))
            {
                // Makes sure the posting-host header is added at most once per article.
                bool bAddedPostingHost = false;

                ModerationRuleCollection oRules = _oSettings.GetRules(connection.VirtualServer);
                // Null for the main server, whose posts are never moderated.
                if (oRules != null)
                {
                    // Group names are used exactly as split on commas, without trimming; unknown
                    // names are skipped.
                    foreach (string strNewsgroup in connection.CurrentCommand.PostedArticle.Newsgroups.Split(','))
                    {
                        Newsgroup oNewsgroup = connection.VirtualServer.Newsgroups[strNewsgroup];

                        if (oNewsgroup != null)
                        {
                            if (oNewsgroup.Status != GroupStatus.Moderated)
                            {
                                continue;
                            }

                            if (AccessControlModule.Current.HasCustomNewsgroupPermission(connection, oNewsgroup, WHITELIST_PERMISSION))
                            {
                                continue;
                            }

                            // Rules are tried in collection order, and the first rule that either
                            // finds the article approved or performs moderation ends the loop.
                            foreach (ModerationRule oRule in oRules)
                            {
                                if ((oRule.Enabled) && (oRule.AppliesTo(oNewsgroup)))
                                {
                                    // Already approved for this group: stop trying rules, and the
                                    // post proceeds normally.
                                    if (oRule.IsModerated(connection, oNewsgroup))
                                    {
                                        break;
                                    }
                                    // Prefers the resolved host name and falls back to the address
                                    // text. The header is set only once a rule is about to
                                    // moderate.
                                    if ((!bAddedPostingHost) && (CommonSettings.Current.AddPostingHost))
                                    {
                                        string strClientHost = null;
                                        if (connection.ClientHost != null)
                                        {
                                            strClientHost = connection.ClientHost.HostName;
                                        }
                                        if (strClientHost == null)
                                        {
                                            strClientHost = connection.ClientAddress.ToString();
                                        }
                                        connection.CurrentCommand.PostedArticle.SetHeaderValue(Headers.NNTPPostingHost,
                                                                                           strClientHost);
                                        bAddedPostingHost = true;
                                    }
                                    // Sets the Date header to the current time when the client
                                    // sent none.
                                    if (connection.CurrentCommand.PostedArticle.Date == null)
                                    {
                                        connection.CurrentCommand.PostedArticle.Date =
                                            ((LANNEVEL.Common.Net.DateTimeTZ)(LANNEVEL.Common.Net.DateTimeTZ.Now)).ToString();
                                    }
                                    if (oRule.PerformModeration(connection, oNewsgroup))
                                    {
                                        connection.CurrentResponse.ResponseCode = ResponseCode.ArticlePosted;
                                        // Overwrites the ArticlePosted code just set with the
                                        // marker code; AfterExecuteCommand later restores
                                        // ArticlePosted.
                                        connection.CurrentResponse.ResponseCode = (ResponseCode)
                                            MODERATED_TEMP_RESULT;
                                        break;
                                    }
                                }
                            }

                            // Only the first known, moderated, non-whitelisted group decides. With
                            // Newsgroups "a.mod,b.mod" where both are moderated, only the rules
                            // for a.mod run.
                            break;
                        }
                    }
                }
            }
        }

        public void AfterExecuteCommand(ConnectionData connection)
        {
            // Keeps the existing response line and appends the approval note.
            if (connection.CurrentResponse.ResponseCode == (ResponseCode) MODERATED_TEMP_RESULT)
            {
                string strResponse = connection.CurrentResponse.ResponseLine;
                connection.CurrentResponse.ResponseCode = ResponseCode.ArticlePosted;
                connection.CurrentResponse.ResponseLine = strResponse + " - awaiting moderator approval";
            }
        }

        public void UserDisconnected(ConnectionData connection)
        {
        }

        public void ServerStopped(VirtualServer server)
        {
            // After removal, GetQueue returns null for this server, so local rules can no longer
            // enqueue to it.
            lock (_oServerQueue)
            {
                ModerationQueue oQueue;

                if (_oServerQueue.TryGetValue(server, out oQueue))
                {
                    oQueue.Dispose();
                    _oServerQueue.Remove(server);
                }
            }
        }

        #endregion

        #region Properties

        public static ModerationModule Current
        {
            get
            {
                return _oCurrent;
            }
        }

        #endregion
    }
}
