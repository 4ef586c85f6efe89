/*
 * HTTP handler that takes a blog comment posted as an RSS item and posts it as a reply article in
 * a newsgroup. The URL names the newsgroup and the parent article number, and the handler checks
 * both. It parses the request body into a NewsArticle whose References header holds the parent's
 * message ID, then runs it through the server's normal POST command. Failures are reported only
 * through the HTTP status code and description.
 */
using System;
using System.Xml;
using System.Xml.Serialization;
using System.Web;
using LANNEVEL.Common.Net;
using LANNEVEL.BrariZo.Common;
using LANNEVEL.BrariZo.Web;

namespace LANNEVEL.BrariZo.Blogging.RSS {
	public class CommentAPI: IHttpHandler {
		#region RSS item

		public class Source {
			[XmlText]
			public string name;
			[XmlAttribute]
			public string url;
		}

		public class Category {
			[XmlText]
			public string name;
			[XmlAttribute]
			public string domain;
		}

		public class Enclosure {
			[XmlAttribute]
			public string url;
			[XmlAttribute]
			public long length;
			[XmlAttribute]
			public string type;
		}

		/// <summary>
		/// Inside CommentAPI this nested class hides System.Guid, so Guid here means the RSS guid
		/// element.
		/// </summary>
		public class Guid {
			[XmlText]
			public string id;
			[XmlAttribute]
			public bool isPermaLink;
		}

		[XmlRoot("item")]
		public class Comment {
			public string title;
			public string link;
			public string description;
			public string author;
			public Category category;
			public string comments;
			public Enclosure enclosure;
			public Guid guid;
			public string pubDate;
			public Source source;
		}

		#endregion

		public CommentAPI() {
		}

		/// <summary>
		/// Deserializes the node as an RSS item and copies its author, title, description, guid and
		/// date into a new article on the main server. A missing guid or pubDate leaves those
		/// headers unset.
		/// </summary>
		internal static NewsArticle Parse(XmlNode comment, string newsgroup, string references) {
			XmlSerializer oSerializer = new XmlSerializer(typeof (Comment));
			XmlReader oReader = new XmlNodeReader(comment);
			Comment oComment = (Comment) oSerializer.Deserialize(oReader);
			NewsArticle oArticle = new NewsArticle(CoreService.Current.VirtualServerCache.MainServer);
			oArticle.From = oComment.author;
			oArticle.Subject = oComment.title;
			oArticle.Newsgroups = newsgroup;
			if (oComment.guid != null) {
				oArticle.MessageID = BloggingParser.GetMessageID(oComment.guid.id);
			}
			if (oComment.pubDate != null) {
				// pubDate is reparsed through DateTimeTZ and stored in that type's string form.
				oArticle.Date = new DateTimeTZ(oComment.pubDate).ToString();
			}
			oArticle.Body = oComment.description;
			if (references != null) {
				oArticle.SetHeaderValue(Headers.References, references);
			}
			return oArticle;
		}

		#region IHttpHandler Members

		/// <summary>
		/// The handler has no instance fields, so one instance can serve many requests.
		/// </summary>
		public bool IsReusable {
			get { return true; }
		}

		public void ProcessRequest(HttpContext context) {
			string strPath = context.Request.RawUrl;
			// Empty segments are dropped, so /comments/alt.test/42 gives three parts: part 1 is
			// the newsgroup and part 2 is the parent article number.
			string[] strPathParts = strPath.Split(new char[] {'/'}, StringSplitOptions.RemoveEmptyEntries);
			string strNewsgroup = strPathParts.Length >= 2 ? strPathParts[1] : null;
			if (strNewsgroup == null) {
				// No newsgroup name specified
				context.Response.StatusCode = 400;
				context.Response.StatusDescription = "No newsgroup specified";
				return;
			}
			Newsgroup oNewsgroup = VirtualServer.Current.Newsgroups[strNewsgroup];
			if (oNewsgroup == null) {
				// Newsgroup not found
				context.Response.StatusCode = 404;
				context.Response.StatusDescription = "No newsgroup specified";
				return;
			}
			int iRefArticle;
			// A missing or non-numeric third part becomes -1, and a literal -1 in the URL is
			// treated the same way.
			if (strPathParts.Length < 3 || !int.TryParse(strPathParts[2], out iRefArticle)) {
				iRefArticle = -1;
			}
			if (iRefArticle == -1) {
				// No reference article specified
				context.Response.StatusCode = 400;
				context.Response.StatusDescription = "No parent article specified";
				return;
			}
			NewsArticle oRefArticle = oNewsgroup.Articles[iRefArticle];
			if (oRefArticle == null) {
				// Reference article not found
				context.Response.StatusCode = 404;
				context.Response.StatusDescription = "No parent article specified";
				return;
			}
			// The try covers both parsing and posting, so an exception from either one is reported
			// as a 400 with the incorrectly formatted entry message.
			try {
				// Load comment
				XmlDocument oXml = new XmlDocument();
				// With no resolver, external DTDs and entities named in the posted body are not
				// fetched.
				oXml.XmlResolver = null;
				oXml.Load(context.Request.InputStream);
				// The whole document is passed as the node, so its root element must be item for
				// the serializer to accept it.
				NewsArticle oArticle = Parse(oXml, oNewsgroup.Name, oRefArticle.MessageID);
				// Post processed article
				BrariZoSession.Current.CurrentCommand = new CommandData("POST");
				BrariZoSession.Current.CurrentCommand.PostedArticle = oArticle;
				CoreService.Current.ProcessCommand(BrariZoSession.Current);
				// Any response other than ArticlePosted becomes a 400 carrying the server's
				// response line. Success leaves the default status.
				if (BrariZoSession.Current.CurrentResponse.ResponseCode != ResponseCode.ArticlePosted) {
					// Failed to post article
					context.Response.StatusCode = 400;
					context.Response.StatusDescription = BrariZoSession.Current.CurrentResponse.ResponseLine;
				}
			} catch (Exception) {
				// Failed to parse XML packet
				context.Response.StatusCode = 400;
				context.Response.StatusDescription = "Incorrectly formatted entry";
			}
		}

		#endregion
	}
}
