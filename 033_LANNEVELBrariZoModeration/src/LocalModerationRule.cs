/*
 * Moderation rule that holds a posted article in the virtual server's moderation queue for manual
 * review. It can also e-mail a notification to the Notify address. Because IsModerated returns
 * false, every post matched by this rule is queued. After queuing, the module settings are saved
 * and the method reports success even when the notification mail failed.
 */
using System;
using LANNEVEL.BrariZo.Common;
using LANNEVEL.BrariZo.Storage;

namespace LANNEVEL.BrariZo.Moderation
{
    public class LocalModerationRule : ModerationRule
    {
        #region Fields

        /// <summary>
        /// Only null turns notification off; Target and PerformModeration both test for null alone.
        /// </summary>
        private string _strNotify;
        /// <summary>
        /// When this is null or empty, the SendMail overload without a sender is used.
        /// </summary>
        private string _strEmailFrom;
        #endregion
        #region Constructors

        public LocalModerationRule() : base ()
        {
        }

        #endregion
        #region Persistent Properties

        public string Notify
        {
            get
            {
                return _strNotify;
            }
            set
            {
                _strNotify = value;
            }
        }
        public string EmailFrom
        {
            get
            {
                return _strEmailFrom;
            }
            set
            {
                _strEmailFrom = value;
            }
        }

        #endregion

        #region Overrides

        public override string Target
        {
            get
            {
                if (Notify == null)
                {
                    return "Local moderator";
                }
                else
                {
                    return "Local moderator (e-mail notification to " + Notify + ")";
                }
            }
        }

        /// <summary>
        /// There is no approval header to check here. Approved articles reposted from the queue
        /// escape re-queuing through the module's repost-connection test instead.
        /// </summary>
        internal override bool IsModerated(ConnectionData connection, Newsgroup newsgroup)
        {
            return false;
        }

        internal override bool PerformModeration(ConnectionData connection, Newsgroup newsgroup)
        {
            // Relies on ServerStarted having registered a queue for this virtual server; GetQueue
            // returns null otherwise, and this call would then throw before anything is mailed.
            ModerationModule.Current.GetQueue(connection.VirtualServer).Enqueue(
                connection.CurrentCommand.PostedArticle,
                newsgroup.Name);

            if (Notify != null)
            {
                string strSubject = String.Format("New message for {0}", newsgroup.Name);
                // The body uses CRLF line breaks and quotes the group, the server name, the
                // Subject, From and Newsgroups headers, and then the article text as the client
                // sent it.
                string strBody = String.Format(
                    "A new message is available for moderation in {0} (server " +
                    "{1}). The details of the message are shown below.\r\n\r\n" +
                    "===== Original Message =====\r\n" +
                    "Subject: {2}\r\n" +
                    "From: {3}\r\n" + 
                    "Newsgroups: {4}\r\n\r\n" +
                    "{5}",
                    newsgroup.Name,
                    connection.VirtualServer.Name,
                    connection.CurrentCommand.PostedArticle.Subject,
                    connection.CurrentCommand.PostedArticle.From,
                    connection.CurrentCommand.PostedArticle.Newsgroups,
                    connection.CurrentCommand.PostedArticle.ClientArticle.Text);

                // Mail failures are logged and swallowed. The article stays queued, and the method
                // still returns true.
                try
                {
                    if ((EmailFrom == null) || (EmailFrom == String.Empty))
                        CoreService.Current.SendMail(
                            Notify,
                            strSubject,
                            strBody);
                    else
                        CoreService.Current.SendMail(
                            EmailFrom,
                            Notify,
                            strSubject,
                            strBody);
                }
                catch (Exception oExcept)
                {
                    CoreService.Current.LogError(oExcept.Message,
                        System.Diagnostics.EventLogEntryType.Error,
                        FailureTypes.EMailError, FailureCategories.ServerAdmin);
                }
            }

            // Persists the moderation module settings each time an article is queued, whether or
            // not a notification was sent.
            CoreService.Current.QuickSaveSettings(
                typeof(ModerationModule), ModerationModule.Current.Settings);

            // True makes the module give the poster a posted response with the awaiting-approval
            // note.
            return true;
        }
        #endregion
    }
}
