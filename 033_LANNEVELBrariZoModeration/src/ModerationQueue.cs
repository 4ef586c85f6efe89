using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using LANNEVEL.Common.Collections;
using LANNEVEL.BrariZo.Common;
using LANNEVEL.BrariZo.Storage;

namespace LANNEVEL.BrariZo.Moderation
{
    /// <summary>
    /// Represents the queue of messages awaiting moderator approval
    /// </summary>
    public class ModerationQueue : MarshalByRefObject, IDisposable
    {
        #region Private Members

        /// <summary>
        /// Underlying storage for the queue
        /// </summary>
        private TradIndex _oStorage;

        /// <summary>
        /// The virtual server serviced by this queue
        /// </summary>
        private VirtualServer _oServer;

        /// <summary>
        /// The newsgroups holding the queue
        /// </summary>
        private IDictionary<string, Newsgroup> _oNewsgroups;

        /// <summary>
        /// The list of newsgroup holding the queue
        /// </summary>
        private RemoteCollection<Newsgroup> _oRemoteNewsgroups;

        /// <summary>
        /// Internal connections currently reposting approved messages
        /// </summary>
        private static IDictionary<ConnectionData, bool> _oRepostConnections;

        #endregion

        #region Constructors

        /// <summary>
        /// The repost set is static and shared by the queues of all servers, so IsRepostConnection
        /// needs no queue instance.
        /// </summary>
        static ModerationQueue()
        {
            _oRepostConnections = new Dictionary<ConnectionData, bool>();
        }

        #endregion

        #region Internal

        /// <summary>
        /// Reads under the same lock that Repost uses to add and remove entries.
        /// </summary>
        internal static bool IsRepostConnection(ConnectionData connection)
        {
            bool bResult;

            lock (_oRepostConnections)
            {
                bResult = _oRepostConnections.ContainsKey(connection);
            }

            return bResult;
        }

        /// <summary>
        /// Initializes a new instance of the ModerationQueue class
        /// </summary>
        /// <param name="server">Virtual server the queue is for</param>
        internal ModerationQueue(VirtualServer server)
        {
            _oServer = server;

            // Queued articles live in a "Moderation Queue" directory below the server's virtual
            // path. Groups already stored there are reloaded below, so the queue survives
            // restarts.
            _oStorage = new TradIndex();
            ((TradIndexSettings)_oStorage.Settings).RootDirectory = Path.Combine(
                CoreService.Current.VirtualServerCache.GetVirtualPath(server),
                "Moderation Queue");

            _oNewsgroups = new Dictionary<string, Newsgroup>();
            _oRemoteNewsgroups = new RemoteCollection<Newsgroup>();

            // Add throws if the stored master list holds two groups with the same name.
            foreach (Newsgroup oGroup in _oStorage.MasterNewsgroupList)
            {
                _oNewsgroups.Add(oGroup.Name, oGroup);
                _oRemoteNewsgroups.Add(oGroup);
            }
        }

        #endregion

        #region Public

        /// <summary>
        /// Enqueues a message
        /// </summary>
        /// <param name="article">Article to hold for moderation</param>
        /// <param name="newsgroup">Name of the newsgroup the article was posted to</param>
        public void Enqueue(NewsArticle article, string newsgroup)
        {
            Newsgroup oGroup;
            int iIndex;
            IStorageToken oToken;
            INewsgroupStorage oNGStorage;

            // Only the lookup and creation of the group run under the lock. Index reservation and
            // saving happen outside it.
            lock (_oNewsgroups)
            {
                if (!_oNewsgroups.TryGetValue(newsgroup, out oGroup))
                {
                    // A new queue group starts as moderated with zero counters. It is added to the
                    // lookup map, the remote list and the stored master list, so it persists and
                    // is visible through Newsgroups.
                    oGroup = new Newsgroup(_oStorage, 0, newsgroup, "", 0, 0, DateTime.Now,
                                   GroupStatus.Moderated, 0, DateTime.Now, "",
                                   NewsgroupType.Unknown);
                    _oNewsgroups.Add(newsgroup, oGroup);
                    _oRemoteNewsgroups.Add(oGroup);
                    _oStorage.MasterNewsgroupList.Add(oGroup);
                }
            }
            iIndex = oGroup.ReserveArticleIndex();

            // Order matters here. The article is saved once, then placed in the group at the
            // reserved index, then the index is recorded on the token, and the token is committed
            // with Saved before the group's counters and master entry are updated.
            using (oToken = _oStorage.Save(article, true))
            {
                using (oNGStorage = _oStorage.Open(oGroup))
                {
                    oNGStorage.Save(article, iIndex, oToken);

                    oToken.Indexes.Add(
                        new ArticleIndex(newsgroup, iIndex));
                }
                _oStorage.Saved(oToken);
            }

            oGroup.ArticleSaved(article, iIndex);

            _oStorage.MasterNewsgroupList.Update(oGroup);
        }

        /// <summary>
        /// Approves a message
        /// </summary>
        /// <param name="messageid">Message-id of the posting to approve</param>
        /// <param name="emailTo">E-mail to notify of the acceptance</param>
        /// <param name="emailFrom">E-mail to notify the acceptance from</param>
        /// <param name="emailSubject">Subject of e-mail to notify the acceptance</param>
        /// <param name="emailBody">Body of e-mail to notify the acceptance</param>
        /// <returns>True if the operation completed successfully</returns>
        public bool Approve(string messageid, string emailTo, string emailFrom,
                            string emailSubject, string emailBody)
        {
            // The message is removed only after the repost is accepted. A failed repost leaves it
            // queued and sends no mail.
            if (!Repost(messageid))
            {
                return false;
            }

            return Dequeue(messageid, emailTo, emailFrom, emailSubject, emailBody);
        }

        /// <summary>
        /// Rejects a message
        /// </summary>
        /// <param name="messageid">Message-id of the posting to reject</param>
        /// <param name="emailTo">E-mail to notify of the rejection</param>
        /// <param name="emailFrom">E-mail to notify the rejection from</param>
        /// <param name="emailSubject">Subject of e-mail to notify the rejection</param>
        /// <param name="emailBody">Body of e-mail to notify the rejection</param>
        /// <returns>True if the operation completed successfully</returns>
        public bool Reject(string messageid, string emailTo, string emailFrom,
                            string emailSubject, string emailBody)
        {
            // Rejecting removes the message and optionally notifies, without reposting.
            return Dequeue(messageid, emailTo, emailFrom, emailSubject, emailBody);
        }

        private bool Repost(string messageid)
        {
            NewsArticle oArticle = _oStorage.Load(messageid);
            if (oArticle == null)
            {
                return false;
            }

            // The repost runs as an internal connection through normal command processing.
            // Registering it in the repost set keeps the moderation module from queuing it again.
            ConnectionData oConnection = ConnectionData.CreateInternalConnection(_oServer, true);
            ResponseData oResponse = CoreService.Current.ConnectUser(oConnection);
            try
            {
                // This returns before the connection is registered. The finally block still
                // disconnects it.
                if (oResponse.ResponseCode != ResponseCode.ServerReady)
                {
                    return false;
                }

                lock (_oRepostConnections)
                {
                    _oRepostConnections.Add(oConnection, true);
                }

                oConnection.CurrentCommand = new CommandData("POST");
                oConnection.CurrentCommand.PostedArticle = oArticle;

                CoreService.Current.ProcessCommand(oConnection);

                // Only ArticlePosted counts as success. Any other code, including a queued result,
                // is a failure.
                if (oConnection.CurrentResponse.ResponseCode != ResponseCode.ArticlePosted)
                {
                    return false;
                }

                return true;
            }
            finally
            {
                lock (_oRepostConnections)
                {
                    // The key is checked because the early return above leaves the connection
                    // unregistered.
                    if (_oRepostConnections.ContainsKey(oConnection))
                    {
                        _oRepostConnections.Remove(oConnection);
                    }
                }
                CoreService.Current.DisconnectUser(oConnection);
            }
        }

        private bool Dequeue(string messageid,
                            string emailTo, string emailFrom,
                            string emailSubject, string emailBody)
        {
            // Removes the message from every group index that lists it, then deletes the article
            // itself. The method returns true whenever it completes.
            NewsArticle oArticle = _oStorage.Load(messageid);
            ArticleIndex[] aIndexes = _oStorage.ArticleLookup.FindArticle(messageid);
            foreach (ArticleIndex oIndex in aIndexes)
            {
                Newsgroup oGroup;

                // Groups missing from the map are skipped, but the article is still deleted.
                _oNewsgroups.TryGetValue(oIndex.Newsgroup, out oGroup);
                if (oGroup != null)
                {
                    using (INewsgroupStorage oStorage = _oStorage.Open(oGroup))
                    {
                        oStorage.Remove(oIndex.Index);
                    }
                    oGroup.ArticleDeleted(oArticle, oIndex.Index);
                }
            }
            _oStorage.Delete(messageid);

            // Mail is sent only when emailTo is set. A mail exception reaches the caller after the
            // deletion has already happened.
            if (!String.IsNullOrEmpty(emailTo))
            {
                CoreService.Current.SendMail(emailFrom, emailTo, emailSubject, emailBody);
            }

            return true;
        }
        /// <summary>
        /// Gets the newsgroups holding queued messages
        /// </summary>
        public RemoteCollection<Newsgroup> Newsgroups
        {
            get
            {
                return _oRemoteNewsgroups;
            }
        }

        #endregion

        #region Disposal

        /// <summary>
        /// Safe to call twice. After disposal the storage is null, so the queue can no longer be
        /// used.
        /// </summary>
        public void Dispose()
        {
            if (_oStorage != null)
            {
                _oStorage.Dispose();
                _oStorage = null;
            }
        }
        #endregion
    }
}
