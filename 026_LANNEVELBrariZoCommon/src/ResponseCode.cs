/*
 * Names the numeric NNTP reply codes: a reply's status is the member's int value, and each primary
 * member's Description attribute holds a default text to follow it. The first digit gives the
 * reply class: 1xx informational, 2xx success, 3xx send more data, 4xx a command that could not be
 * carried out, 5xx a faulty or refused command. Members after InternalError reuse earlier values.
 */
using System.Collections.Generic;
using System.ComponentModel;

namespace LANNEVEL.BrariZo.Common {
    /// <summary>
    /// Types of response code, from NNTP RFC
    /// </summary>
    public enum ResponseCode {

        [Description("Help text follows")]
        Help = 100,

        /// <summary>
        /// Unlike its neighbours, this text is a format rather than a message: the date reply
        /// carries the server's time as a four-digit year followed by month, day, hour, minute and
        /// second, each two digits.
        /// </summary>
        [Description("YYYYMMDDhhmmss")]
        ServerDate = 111,

        [Description("Server ready - posting allowed")]
        ServerReady = 200,

        [Description("Server ready - no posting allowed")]
        ServerReadyReadOnly = 201,

        [Description("Slave status noted")]
        SlaveNoted = 202,

        [Description("Streaming is OK")]
        StreamingNoted = 203,

        [Description("Closing connection - goodbye!")]
        Closing = 205,


        /// <summary>
        /// The letters stand for the estimated article count, the first and last article numbers
        /// and the group name, in that order after the code.
        /// </summary>
        [Description("n f l s group selected")]
        GroupSelected = 211,

        [Description("List of newsgroups follows")]
        NewsgroupList = 215,

        /// <summary>
        /// Here n is the article number and &lt;a&gt; the message-id in angle brackets; the same
        /// form applies to 221 through 223.
        /// </summary>
        [Description("n <a> article retrieved - head and body follow")]
        ArticleRetrieved = 220,

        [Description("n <a> article retrieved - head follows")]
        HeadRetrieved = 221,

        [Description("n <a> article retrieved - body follows")]
        BodyRetrieved = 222,

        [Description("n <a> article retrieved - request text separately")]
        ArticleSelected = 223,

        [Description("Overview information follows")]
        OverviewRetrieved = 224,

        [Description("List of new articles by message-id follows")]
        NewArticles = 230,

        [Description("List of new newsgroups follows")]
        NewNewsgroups = 231,


        [Description("Article transferred OK")]
        ArticleTransfered = 235,

        /// <summary>
        /// Codes 238, 431, 438 and 439 answer the streaming check and send commands, while 235 and
        /// 335 belong to the one-by-one IHAVE transfer.
        /// </summary>
        [Description("No such article found - please send it to me")]
        ArticleStreamWanted = 238,


        /// <summary>
        /// Shares its text with 235, so only the code value tells an IHAVE transfer from a streamed
        /// one.
        /// </summary>
        [Description("Article transferred OK")]
        ArticleStreamed = 239,


        [Description("Article posted OK")]
        ArticlePosted = 240,

        [Description("Authentication accepted")]
        AuthAccepted = 281,


        [Description("Send article to be transferred")]
        SendArticle = 335,

        [Description("Send article to be posted")]
        PostArticle = 340,

        [Description("More authentication information required")]
        AuthIncomplete = 381,


        [Description("Service discontinued")]
        ServerNotReady = 400,

        [Description("No such newsgroup")]
        BadNewsgroup = 411,

        [Description("No newsgroup has been selected")]
        NoCurrentNewsgroup = 412,

        [Description("No current article has been selected")]
        NoCurrentArticle = 420,

        [Description("No next article in this group")]
        NoNextArticle = 421,

        [Description("No previous article in this group")]
        NoPreviousArticle = 422,

        [Description("No such article number in this group")]
        BadArticleNumber = 423,

        [Description("No such article found")]
        BadArticle = 430,

        [Description("Try sending it again later")]
        StreamMaybeWanted = 431,

        [Description("Article not wanted - do not send it")]
        ArticleNotWanted = 435,

        [Description("Transfer failed - try again later")]
        TransferFailed = 436,

        [Description("Article rejected - do not try again")]
        TransferRejected = 437,

        [Description("Already have it - please don't send it to me")]
        ArticleAlreadyStreamed = 438,

        [Description("Article transfer failed")]
        ArticleStreamFailed = 439,

        [Description("Posting not allowed")]
        PostingBlocked = 440,

        [Description("Posting failed")]
        PostingFailed = 441,

        [Description("Authentication required")]
        AuthRequired = 480,

        [Description("Authentication rejected")]
        AuthRejected = 482,

        [Description("Command not recognised")]
        BadCommand = 500,

        [Description("Command syntax error")]
        SyntaxError = 501,

        [Description("Permission denied")]
        PermissionDenied = 502,

        [Description("Program fault - command not performed")]
        InternalError = 503,

        /// <summary>
        /// Other names of the codes above that the modules use; an alias takes no Description,
        /// since ResponseData's table holds one text per value.
        /// </summary>
        CommandSyntaxError = SyntaxError,
        /// <summary>
        /// Because several names share one value, Enum.ToString on such a value may return any of
        /// them, so compare by value rather than by name.
        /// </summary>
        ListFollows = NewsgroupList,
        NoGroupSelected = NoCurrentNewsgroup,
        ArticleIDRequestText = ArticleSelected,
        NoSuchArticle = BadArticleNumber,
        ArticleTransferredOk = ArticleTransfered,
        TakeThisOk = ArticleStreamed,
        ArticlePostedOk = ArticlePosted,
        /// <summary>
        /// Both ArticlePostedOk and ArticleReceived equal 240, so either name yields the same code.
        /// </summary>
        ArticleReceived = ArticlePosted
    }
}
