using System;
using System.Collections.Generic;

namespace LANNEVEL.BrariZo.Common {
    /// <summary>
    /// Specifies the header fields of a NewsArticle.
    /// </summary>
    public enum Headers {

        /// <summary>
        /// Author's address, i.e. user@host
        /// </summary>
        [System.ComponentModel.Description("From")]
        From,

        /// <summary>
        /// Contents of the Subject header line
        /// </summary>
        [System.ComponentModel.Description("Subject")]
        Subject,

        /// <summary>
        /// List of newsgroups to which the article belongs.
        /// May exclude the sending host's name.
        /// </summary>
        [System.ComponentModel.Description("Newsgroups")]
        Newsgroups,

        /// <summary>
        /// Time of posting.
        /// Advisory only, because its timezone is not standardised.
        /// </summary>
        [System.ComponentModel.Description("Date")]
        Date,

        /// <summary>
        /// The address of the host from which the article was received
        /// </summary>
        [System.ComponentModel.Description("NNTP-Posting-Host")]
        NNTPPostingHost,

        /// <summary>
        /// Time of posting.
        /// Advisory only, because its timezone is not standardised.
        /// </summary>
        [System.ComponentModel.Description("NNTP-Posting-Date")]
        NNTPPostingDate,

        /// <summary>
        /// Lists the original newsgroups where this article was posted
        /// </summary>
        [System.ComponentModel.Description("Xref")]
        Xref,

        /// <summary>
        /// Tracking through news servers via this header is now deprecated as per RFC 1849
        /// </summary>
        [System.ComponentModel.Description("X-Trace")]
        XTrace,

        /// <summary>
        /// Points to the person to whom to report performance problems on the host. 
        /// </summary>
        [System.ComponentModel.Description("X-Complaints-To")]
        XComplaintsTo,

        /// <summary>
        /// The Description text is the literal header name written to and matched against articles,
        /// so renaming an enum member is safe but changing this string changes the wire format.
        /// </summary>
        [System.ComponentModel.Description("Injector-Info")]
        InjectorInfo,

        /// <summary>
        /// Should always be set to the same time as the Path line.
        /// </summary>
        [System.ComponentModel.Description("Date-Received")]
        DateReceived,

        /// <summary>
        /// Deprecated as per RFC 1849
        /// </summary>
        [System.ComponentModel.Description("Received")]
        Received,

        /// <summary>
        /// Deprecated as per RFC 1849
        /// </summary>
        [System.ComponentModel.Description("Posted")]
        Posted,

        /// <summary>
        /// Like the other members, the enum name drops the hyphen while the Description keeps the
        /// exact header spelling.
        /// </summary>
        [System.ComponentModel.Description("Posting-Version")]
        PostingVersion,

        [System.ComponentModel.Description("Relay-Version")]
        RelayVersion,

        /// <summary>
        /// The NNTP specification states that this header contains the List of NNTP hosts passed.
        /// </summary>
        [System.ComponentModel.Description("Path")]
        Path,

        /// <summary>
        /// Unique identifier restricted to ASCII characters up to 250 in length
        /// </summary>
        [System.ComponentModel.Description("Message-ID")]
        MessageID,

        /// <summary>
        /// server-command [argument]
        /// </summary>
        [System.ComponentModel.Description("Control")]
        Control,

        /// <summary>
        /// The Article's parent message. There may be multiple references
        /// </summary>
        [System.ComponentModel.Description("References")]
        References,

        /// <summary>
        /// MessageID of an article to cancel
        /// This gets replaced by Supersedes in RFC1036
        /// 
        /// If Cancel is being used the message ID will be that of the cancellation,
        /// not the article being cancelled. However this is now deprecated and
        /// Supersedes will be used instead.
        /// </summary>
        [System.ComponentModel.Description("Cancel")]
        Cancel,

        /// <summary>
        /// Not in RFC822, This header denotes that this article replaces the Message-ID
        /// </summary>
        [System.ComponentModel.Description("Replaces")]
        Replaces,

        /// <summary>
        /// Not in RFC822, This header denotes that this article supersedes the Message-ID
        /// 
        /// Supersedes support must be added manually to the reader. A cancel message has the
        /// Message-ID of the article being cancelled within the Supersedes header.
        /// </summary>
        [System.ComponentModel.Description("Supersedes")]
        Supersedes,

        /// <summary>
        /// Cancel-Key and Cancel-Lock are kept as separate members with their own header names.
        /// </summary>
        [System.ComponentModel.Description("Cancel-Key")]
        CancelKey,

        [System.ComponentModel.Description("Cancel-Lock")]
        CancelLock,

        /// <summary>
        /// Where moderated, approves message
        /// </summary>
        [System.ComponentModel.Description("Approved")]
        Approved,
        [System.ComponentModel.Description("Bytes")]
        Bytes,
        [System.ComponentModel.Description("Lines")]
        Lines,
        [System.ComponentModel.Description("Organization")]
        Organization,
        [System.ComponentModel.Description("Sender")]
        Sender,
        [System.ComponentModel.Description("Distribution")]
        Distribution,
        [System.ComponentModel.Description("Expires")]
        Expiration,
        [System.ComponentModel.Description("Followup-To")]
        FollowUpTo,
        [System.ComponentModel.Description("Content-Type")]
        Content_Type,
        [System.ComponentModel.Description("Content-Transfer-Encoding")]
        Content_Transfer_Encoding,
        [System.ComponentModel.Description("Content-Language")]
        Content_Language,
        [System.ComponentModel.Description("MIME-Version")]
        MIME_Version,
        [System.ComponentModel.Description("X-Mailer")]
        X_Mailer,
        [System.ComponentModel.Description("X-MimeOLE")]
        X_MimeOLE,
        [System.ComponentModel.Description("X-Newsreader")]
        X_Newsreader,
        [System.ComponentModel.Description("X-Original-Trace")]
        X_Original_Trace,
    }
}
