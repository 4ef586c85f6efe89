/*
 * Moderation rule that forwards a posted article by e-mail to an address built from the Moderator
 * pattern. An article counts as already moderated when its Approved header equals that same
 * address. The module calls IsModerated first and calls PerformModeration only when that returns
 * false.
 */
using System;
using LANNEVEL.BrariZo.Common;

namespace LANNEVEL.BrariZo.Moderation
{
    public class EMailModerationRule : ModerationRule
    {
        #region Fields

        private string _strModerator;
        #endregion
        #region Constructors

        public EMailModerationRule() : base ()
        {
        }

        #endregion
        #region Persistent Properties

        public string Moderator
        {
            get
            {
                return _strModerator;
            }
            set
            {
                _strModerator = value;
            }
        }

        #endregion
        #region Operations

        /// <summary>
        /// Turns every "." in the group name into "-" and puts the result in place of each "%s" in
        /// Moderator, so the pattern "%s-mod" with group comp.lang gives "comp-lang-mod". A pattern
        /// without "%s" is returned unchanged, and a null Moderator throws here.
        /// </summary>
        private string GetModeratorEMail(Newsgroup newsgroup)
        {
            string strTemp1 = newsgroup.Name.Replace(".", "-");
            return Moderator.Replace("%s", strTemp1);
        }

        #endregion

        #region Overrides

        /// <summary>
        /// Shows the raw pattern, not the address expanded for a particular group.
        /// </summary>
        public override string Target
        {
            get
            {
                return "E-mail to " + Moderator;
            }
        }

        /// <summary>
        /// Uses ordinary string equality, so the Approved header must match the expanded address
        /// exactly, case included.
        /// </summary>
        internal override bool IsModerated(ConnectionData oConnection, Newsgroup oNewsgroup)
        {
            return (oConnection.CurrentCommand.PostedArticle.GetSingleHeaderString(Headers.Approved) ==
                    GetModeratorEMail(oNewsgroup));
        }

        /// <summary>
        /// Mails the whole article text from ToString. Any exception is logged and turned into
        /// false, which lets the module go on to the next matching rule.
        /// </summary>
        internal override bool PerformModeration(ConnectionData connection, Newsgroup newsgroup)
        {
            try
            {
                CoreService.Current.SendMail(
                    GetModeratorEMail(newsgroup),
                    connection.CurrentCommand.PostedArticle.ToString());
                return true;
            }
            catch (Exception oExcept)
            {
                CoreService.Current.LogError(oExcept.Message,
                    System.Diagnostics.EventLogEntryType.Error,
                    FailureTypes.EMailError, FailureCategories.ServerAdmin);
            }

            return false;
        }
        #endregion
    }
}
