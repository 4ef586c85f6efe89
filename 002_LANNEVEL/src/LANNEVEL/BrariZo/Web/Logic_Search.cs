/*
 * Web-facing data classes that copy values out of the news library's overview, article, attachment
 * and search-result types into flat objects with settable properties. The copying constructors
 * read everything once, so later changes to the source objects are not reflected. The
 * parameterless constructors leave every field at its default. ArticleOverview and ThreadOverview
 * decode header values in the context of a given newsgroup. DateTimeTZ stores local time, UTC time
 * and an offset, and compares by UTC alone. Article builds its Author, DateTimeTZ,
 * ArticleNewsgroup and Attachment members from one NewsArticle.
 */
using System;
using LANNEVEL.Common;
using LANNEVEL.Common.Net;
using LANNEVEL.BrariZo.Common;
using LANNEVEL.BrariZo.Filtering;
using LANNEVEL.BrariZo.Logging;
using LANNEVEL.BrariZo.AccessControl;
using LANNEVEL.BrariZo.MailGateway;
using LANNEVEL.BrariZo.Moderation;
using LANNEVEL.BrariZo.NNTP;
using LANNEVEL.BrariZo.CoreCommands;
using LANNEVEL.BrariZo.Removal;
using LANNEVEL.Common.Collections;
using A = LANNEVEL.Common.MIME;
using LANNEVEL.Common.Scripting;
using N = LANNEVEL.BrariZo.Common;
using M = LANNEVEL.BrariZo.MailGateway;
using LANNEVEL.Common.TCPServer;
namespace LANNEVEL.BrariZo.Web
{
	#region Classes
	/// <summary>
	/// Overview line for one article, with header values decoded for the newsgroup passed in and
	/// the From header split into an Author.
	/// </summary>
	public class ArticleOverview
	{
		private string _strMessageID = null;
		private string _strSubject = null;
		private Author _oAuthor = null;
		private DateTimeTZ _dtDate = null;
		private string[] _oReferences = null;
		private int _iIndex = 0;
		private int _iBytes = 0;
		private int _iLines = 0;

		public ArticleOverview(Overview overview, N.Newsgroup newsgroup)
		{
			// A missing header becomes an empty string, except Date, which stays null, and
			// References, which becomes an empty array. Every header but Author is decoded with
			// the third argument true.
			_strMessageID = overview.MessageID == null ? "" : Overview.GetHeaderString(overview.MessageID, newsgroup.Name, true);
			_strSubject   = overview.Subject   == null ? "" : Overview.GetHeaderString(overview.Subject,   newsgroup.Name, true);
			_oAuthor      = new Author();
			_dtDate       = overview.Date      == null ? null : new DateTimeTZ(new LANNEVEL.Common.Net.DateTimeTZ(Overview.GetHeaderString(overview.Date, newsgroup.Name, true)));
			// References are split on single spaces, so "a b" yields two IDs, while two spaces in
			// a row yield an empty entry between them.
			_oReferences  = overview.References == null ? new string[0] : Overview.GetHeaderString(overview.References, newsgroup.Name, true).Split(' ');
			_iIndex       = overview.Index;
			_iBytes       = overview.Bytes;
			_iLines       = overview.Lines;

			// The author header is decoded with false, unlike the other headers. An absent header
			// leaves FullAuthor as an empty string.
			_oAuthor.FullAuthor = overview.Author == null ? "" : Overview.GetHeaderString(overview.Author, newsgroup.Name, false);

			string strName;
			string strEmail;
			// DecodeAddress splits the full From value into display name and address, which fill
			// Name and Email. An empty author string is still passed through.
			LANNEVEL.Common.MIME.Message.DecodeAddress(_oAuthor.FullAuthor, out strName, out strEmail);
			_oAuthor.Name = strName;
			_oAuthor.Email = strEmail;
		}

		public ArticleOverview()
		{
		}

		public string ID
		{
			get { return _strMessageID; }
			set { _strMessageID = value; }
		}

		public string Subject
		{
			get { return _strSubject; }
			set { _strSubject = value; }
		}

		public Author Author
		{
			get { return _oAuthor; }
			set { _oAuthor = value; }
		}

		public DateTimeTZ Date
		{
			get { return _dtDate; }
			set { _dtDate = value; }
		}

		public string[] References
		{
			get { return _oReferences; }
			set { _oReferences = value; }
		}

		public int Index
		{
			get { return _iIndex; }
			set { _iIndex = value; }
		}
		
		public int Bytes
		{
			get { return _iBytes; }
			set { _iBytes = value; }
		}
		
		public int Lines
		{
			get { return _iLines; }
			set { _iLines = value; }
		}
	}

	/// <summary>
	/// Thread summary pairing the first message and latest reply, both decoded against the same
	/// newsgroup, with the reply count.
	/// </summary>
	public class ThreadOverview
	{
		private ArticleOverview _oStartMessage = null;
		private ArticleOverview _oLastReply = null;
		private int _iReplyCount = 0;

		public ThreadOverview(LANNEVEL.BrariZo.Common.ThreadOverview overview, N.Newsgroup newsgroup)
		{
			_oStartMessage = new ArticleOverview(overview.StartMessage, newsgroup);
			_oLastReply = new ArticleOverview(overview.LastReply, newsgroup);
			_iReplyCount = overview.NumReplies;
		}

		public ThreadOverview()
		{
		}

		public ArticleOverview StartMessage
		{
			get { return _oStartMessage; }
			set { _oStartMessage = value; }
		}
		
		public ArticleOverview LastReply
		{
			get { return _oLastReply; }
			set { _oLastReply = value; }
		}

		public int ReplyCount
		{
			get { return _iReplyCount; }
			set { _iReplyCount = value; }
		}
	}

	/// <summary>
	/// Holds a message date as local time, UTC time and an offset in minutes. Sorting and comparing
	/// use only the UTC value.
	/// </summary>
	public class DateTimeTZ : IComparable
	{
		private DateTime _dtDateTime;
		private DateTime _dtUtcDateTime;
		private int      _iTimeZoneOffset = 0;

		public DateTimeTZ(LANNEVEL.Common.Net.DateTimeTZ date)
		{
			_dtDateTime = date.DateTime;
			_dtUtcDateTime = date.UtcDateTime;
			// The library's TimeZoneBias is stored unchanged as TimeZoneOffset.
			_iTimeZoneOffset = date.TimeZoneBias;
		}

		public DateTimeTZ()
		{
		}

		/// <summary>
		/// Gets or sets the time and date for this message in local time.
		/// </summary>
		public DateTime DateTime
		{
			get { return _dtDateTime; }
			set { _dtDateTime = value; }
		}

		/// <summary>
		/// Gets or sets the time zone offset in minutes.
		/// </summary>
		public int TimeZoneOffset
		{
			get { return _iTimeZoneOffset; }
			set { _iTimeZoneOffset = value; }
		}

		/// <summary>
		/// Gets or sets the time and date for this message in UTC.
		/// </summary>
		public DateTime UtcDateTime
		{
			get { return _dtUtcDateTime; }
			set { _dtUtcDateTime = value; }
		}

		/// <summary>
		/// Writes the date and time shifted back by the time zone offset.
		/// </summary>
		/// <returns></returns>
		public override string ToString()
		{
			// Example: DateTime 12:00 with offset 60 prints 11:00, formatted with the current
			// culture's default pattern.
			return (_dtDateTime - TimeSpan.FromMinutes(TimeZoneOffset)).ToString();
		}

		#region IComparable Members

		/// <summary>
		/// Any object that is not a DateTimeTZ, null included, compares as equal (0). Otherwise
		/// only UtcDateTime is compared, so 10:00 at +01:00 and 09:00 at +00:00 are equal.
		/// </summary>
		public int CompareTo(object obj)
		{
			//default to same
			int iReturn = 0;

			if(obj is DateTimeTZ)
			{
				DateTimeTZ dateTimeTZ = (DateTimeTZ)obj;

				// Compare using the UTC dates
				iReturn = UtcDateTime.CompareTo(dateTimeTZ.UtcDateTime);
			}

			return iReturn;
		}

		#endregion
	}

	/// <summary>
	/// Sender of an article: the full From value plus its separate name and email parts.
	/// </summary>
	public class Author
	{
		private string _strAuthor = null;
		private string _strName   = null;
		private string _strEmail  = null;

		public Author(NewsArticle article)
		{
			_strAuthor = article.ClientArticle.From;
			_strName   = article.ClientArticle.FromName;
			_strEmail  = article.ClientArticle.FromEMail;
		}

		public Author()
		{
		}

		public string FullAuthor
		{
			get { return _strAuthor; }
			set { _strAuthor = value; }
		}
		
		public string Name
		{
			get { return _strName; }
			set { _strName = value; }
		}
		
		public string Email
		{
			get { return _strEmail; }
			set { _strEmail = value; }
		}

		public override string ToString()
		{
			// Falls back to Email only when Name is null; an empty Name is returned as it is.
			return Name ?? Email;
		}
	}

	/// <summary>
	/// One newsgroup an article is linked to; Index takes the link's ID.
	/// </summary>
	public class ArticleNewsgroup
	{
		private string _strNewsgroup = null;
		private int   _iIndex = 0;

		public ArticleNewsgroup(NewsArticleNewsgroupLink link)
		{
			_strNewsgroup = link.Newsgroup.Name;
			_iIndex       = link.ID;
		}

		public ArticleNewsgroup()
		{
		}

		public string Newsgroup
		{
			get { return _strNewsgroup; }
			set { _strNewsgroup = value; }
		}
		
		public int Index
		{
			get { return _iIndex; }
			set { _iIndex = value; }
		}
	}

	public class Attachment
	{
		private string _strFilename   = null;
		private string _strIdentifier = null;
		private string _strMimeType   = null;
		private int    _iSize         = 0;

		/// <summary>
		/// Size is the length of the attachment's Data at construction time; the data itself is not
		/// kept.
		/// </summary>
		public Attachment(ClientNewsArticleAttachment attachment)
		{
			_strFilename   = attachment.FileName;
			_strIdentifier = attachment.Identifier;
			_strMimeType   = attachment.MimeType;
			_iSize         = attachment.Data.Length;
		}

		public Attachment()
		{
		}

		public string Filename
		{
			get { return _strFilename; }
			set { _strFilename = value; }
		}
		
		public string Identifier
		{
			get { return _strIdentifier; }
			set { _strIdentifier = value; }
		}
		
		public string MimeType
		{
			get { return _strMimeType; }
			set { _strMimeType = value; }
		}
		
		public int Size
		{
			get { return _iSize; }
			set { _iSize = value; }
		}
	}

	/// <summary>
	/// Full view of a news article. The source NewsArticle stays reachable through RawArticle,
	/// while every other value is copied out at construction.
	/// </summary>
	public class Article
	{
		private NewsArticle _oArticle       = null;
		private string      _strMessageID   = null;
		private string      _strSubject     = null;
		private Author      _oAuthor        = null;
		private string      _strBodyText    = null;
		private string      _strBodyHtml    = null;
		private DateTimeTZ  _dtDate         = null;
		private ArticleNewsgroup[] _oNewsgroups   = null;
		private Attachment[]       _oAttachments  = null;
		private string[]           _oReferences   = null;

		public Article(NewsArticle article)
		{
			_oArticle       = article;
			_strMessageID = article.ClientArticle.MessageID;
			_strSubject = article.ClientArticle.Subject;
			_oAuthor = new Author(article);
			_strBodyText = article.ClientArticle.Text;
			_strBodyHtml = article.ClientArticle.Html;
			_dtDate = new DateTimeTZ(article.ClientArticle.Date);

			#region Retrieve Newsgroups
			// Linked newsgroups are copied in order, so Newsgroups[i] corresponds to
			// LinkedNewsgroups[i].
			_oNewsgroups = new ArticleNewsgroup[article.LinkedNewsgroups.Count];
			for(int iIndex = 0; iIndex < article.LinkedNewsgroups.Count; iIndex++)
			{
				_oNewsgroups[iIndex] = new ArticleNewsgroup(article.LinkedNewsgroups[iIndex]);
			}
			#endregion

			#region Retrieve Attachments
			_oAttachments = new Attachment[article.ClientArticle.Attachments.Count];
			for(int iIndex = 0; iIndex < article.ClientArticle.Attachments.Count; iIndex++)
			{
				_oAttachments[iIndex] = new Attachment(article.ClientArticle.Attachments[iIndex]);
			}
			#endregion

			#region Retrieve References
			// References are copied into a new array, so editing this array leaves the client
			// article's FullReferences untouched.
			_oReferences = new string[article.ClientArticle.FullReferences.Length];
			article.ClientArticle.FullReferences.CopyTo(_oReferences, 0);
			#endregion
		}

		public Article()
		{
		}

		/// <summary>
		/// Read-only. It is null for an Article made with the parameterless constructor.
		/// </summary>
		public NewsArticle RawArticle
		{
			get {return _oArticle;}
		}

		public string ID
		{
			get { return _strMessageID; }
			set { _strMessageID = value; }
		}

		public string Subject
		{
			get { return _strSubject; }
			set { _strSubject = value; }
		}

		public Author Author
		{
			get { return _oAuthor; }
			set { _oAuthor = value; }
		}

		public string Text
		{
			get { return _strBodyText; }
			set { _strBodyText = value; }
		}

		public string Html
		{
			get { return _strBodyHtml; }
			set { _strBodyHtml = value; }
		}

		public DateTimeTZ Date
		{
			get { return _dtDate; }
			set { _dtDate = value; }
		}

		public ArticleNewsgroup[] Newsgroups
		{
			get { return _oNewsgroups; }
			set { _oNewsgroups = value; }
		}

		public Attachment[] Attachments
		{
			get { return _oAttachments; }
			set { _oAttachments = value; }
		}

		public string[] References
		{
			get { return _oReferences; }
			set { _oReferences = value; }
		}
	}

	/// <summary>
	/// One hit from an article search, carrying author, date, highlight text, match rating, message
	/// ID and subject.
	/// </summary>
	public class ArticleSearchResult
	{
		private string   _strAuthor    = null;
		private DateTimeTZ _oDate        = null;
		private string   _strHighlight = null;
		private double   _dRating      = 0;
		private string   _strMessageID = null;
		private string   _strSubject   = null;

		public ArticleSearchResult()
		{
		}

		public ArticleSearchResult(SearchResult result)
		{
			_strAuthor = result.Author;
			// The raw date first becomes the library's DateTimeTZ, which supplies the local time,
			// UTC time and offset copied here.
			_oDate = new DateTimeTZ(new LANNEVEL.Common.Net.DateTimeTZ(result.Date));
			_strHighlight = result.Highlight;
			_dRating = result.MatchRating;
			_strMessageID = result.MessageID;
			_strSubject = result.Subject;
		}

		public string Author
		{
			get { return _strAuthor; }
			set { _strAuthor = value; }
		}
		
		public DateTimeTZ Date
		{
			get { return _oDate; }
			set { _oDate = value; }
		}

		public string Highlight
		{
			get { return _strHighlight; }
			set { _strHighlight = value; }
		}

		public double Rating
		{
			get { return _dRating; }
			set { _dRating = value; }
		}

		public string MessageID
		{
			get { return _strMessageID; }
			set { _strMessageID = value; }
		}

		public string Subject
		{
			get { return _strSubject; }
			set { _strSubject = value; }
		}
	}
	#endregion
}
