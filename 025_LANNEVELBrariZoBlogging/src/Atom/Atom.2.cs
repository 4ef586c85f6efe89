/*
 * Serves Atom 0.3 feeds over HTTP and accepts new entries posted back to the same handler. GET
 * requests go to the BloggingFormatter base. The header overrides here open a feed element that
 * FinalizeFeed closes, and AddFeedItem writes the entries in between. Any other method is treated
 * as a post: the request body is read as an Atom entry, turned into a NewsArticle by Parse and
 * handed to the core service as a POST command. The static Serialize writes a single entry and is
 * also called by AtomClient for outgoing posts.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Web;
using System.Xml;
using LANNEVEL.BrariZo.Common;
using LANNEVEL.BrariZo.Web;
using LANNEVEL.Common.Encoding;
using LANNEVEL.Common.Net;
using System.Xml.Serialization;
using System.Collections;
using System.Security;

namespace LANNEVEL.BrariZo.Blogging.Atom
{
	public class Atom : BloggingFormatter
	{
		internal const string ATOM_NS = "http://purl.org/atom/ns#";

		public Atom()
		{
		}

		/// <summary>
		/// Non-GET requests post an entry. The path segment after the second slash names the target
		/// group, so "/atom0.3.api/my.group" yields "my.group", the form the service.post link in
		/// the feed header uses. Failures answer 400 with the reason in the status description; a
		/// successful post leaves the default response untouched.
		/// </summary>
		public override void ProcessRequest(HttpContext context)
		{
			if(context.Request.HttpMethod == "GET")
			{
				base.ProcessRequest(context);
				return;
			}

			// With no second slash, IndexOf returns -1, so the whole path, leading slash included,
			// is taken as the name.
			string newsgroup = context.Request.Url.AbsolutePath.Substring(context.Request.Url.AbsolutePath.IndexOf('/', 1) + 1);
			if(newsgroup == null)
			{
				context.Response.StatusCode = 400;
				context.Response.StatusDescription = "No newsgroup specified";
				return;
			}

			Newsgroup grp = VirtualServer.Current.Newsgroups[newsgroup];
			if(grp == null)
			{
				context.Response.StatusCode = 400;
				context.Response.StatusDescription = "Invalid newsgroup specified";
				return;
			}

			try
			{
				XmlDocument atom = new XmlDocument();
				// Without a resolver, loading fetches no external DTDs or entities referenced by
				// the posted document.
				atom.XmlResolver = null;
				atom.Load(context.Request.InputStream);
				// No default author is given, so an entry without an author makes Parse throw,
				// which ends in the 400 below.
				NewsArticle article = Parse(atom, grp.Name, null);

				// The article runs through the core command pipeline as a POST on the current
				// session; only the ArticlePosted code counts as success.
				BrariZoSession.Current.CurrentCommand = new CommandData("POST");
				BrariZoSession.Current.CurrentCommand.PostedArticle = article;
				CoreService.Current.ProcessCommand(BrariZoSession.Current);
				if(BrariZoSession.Current.CurrentResponse.ResponseCode != ResponseCode.ArticlePosted)
				{
					context.Response.StatusCode = 400;
					context.Response.StatusDescription = BrariZoSession.Current.CurrentResponse.ResponseLine;
				}
			}
			catch(Exception)
			{
				context.Response.StatusCode = 400;
				context.Response.StatusDescription = "Incorrectly formatted entry";
			}
		}

		#region Serialization

		/// <summary>
		/// Builds an unsaved NewsArticle for the given group from an entry element. The entry's own
		/// author wins over defaultAuthor, and with neither an ArgumentException is thrown. Headers
		/// are escaped through MessageEncoder, the Message-ID is derived from the entry id, and
		/// Date is set only when created was present, with offset 0.
		/// </summary>
		internal static NewsArticle Parse(XmlNode atom, string newsgroup, authorType defaultAuthor)
		{
			XmlSerializer ser = new XmlSerializer(typeof(entryType));
			XmlReader read = new XmlNodeReader(atom);
			entryType entry = (entryType)ser.Deserialize(read);

			authorType author = defaultAuthor;
			if(entry.author != null)
				author = entry.author;
			if(author == null)
				throw new ArgumentException("No author defined", "defaultAuthor");

			NewsArticle article = new NewsArticle(CoreService.Current.VirtualServerCache.MainServer);
			article.From = MessageEncoder.EscapeHeader(string.Format("\"{0}\" <{1}>", author.name, author.email), false);
			article.Subject = MessageEncoder.EscapeHeader(Encoding.UTF8.GetString(DecodeBodyPart(entry.title)), false);
			article.MessageID = BloggingParser.GetMessageID(entry.id);
			article.Newsgroups = newsgroup;

			if(entry.createdSpecified)
				article.Date = new DateTimeTZ(entry.created, 0).ToString();

			// Generator value, version and url are joined into one X-Newsreader header of the form
			// "value version (url)".
			if(entry.generator != null)
				article.SetHeaderValue("X-Newsreader", string.Format("{0} {1} ({2})", entry.generator.Value, entry.generator.version, entry.generator.url));

			// A single content element becomes the body directly. XHTML, whose xml-mode nodes
			// arrive as raw markup, is labelled text/html.
			if(entry.content.Length == 1)
			{
				article.Body = Encoding.UTF8.GetString(DecodeBodyPart(entry.content[0]));
				if(entry.content[0].type == "application/xhtml+xml")
					article.SetHeaderValue("Content-Type", "text/html; charset=utf-8");
				else
					article.SetHeaderValue("Content-Type", entry.content[0].type + "; charset=utf-8");
			}
			else
			{
				// Several contents become alternatives of one multipart body, each part base64
				// encoded by GetBodyPart and delimited by a fresh GUID boundary. An empty content
				// array also lands here and yields only the closing "--boundary--" line.
				ArrayList body = new ArrayList();
				foreach(contentType content in entry.content)
					body.Add(GetBodyPart(content));

				Guid u = Guid.NewGuid();
				article.SetHeaderValue("Content-Type", "multipart/alternative; boundary=" + u.ToString());
				article.Body = string.Empty;
				foreach(string part in body)
				{
					article.Body += "--" + u.ToString() + "\r\n" + part + "\r\n\r\n";
				}
				article.Body += "--" + u.ToString() + "--";
			}

			return article;
		}

		/// <summary>
		/// Concatenates the bytes of every child node of a content element, decoded by the
		/// element's mode. Base64 text is decoded, escaped text is HTML-decoded and then UTF-8
		/// encoded, and xml mode keeps the node's outer markup. Any other mode adds nothing, so the
		/// result is an empty array.
		/// </summary>
		private static  byte[] DecodeBodyPart(contentType content)
		{
			ArrayList contentdata = new ArrayList();
			foreach(XmlNode val in content.Any)
			{
				switch(content.mode)
				{
					case contentTypeMode.base64:
						contentdata.AddRange(Convert.FromBase64String(val.Value));
						break;
					case contentTypeMode.escaped:
						contentdata.AddRange(Encoding.UTF8.GetBytes(HttpUtility.HtmlDecode(val.Value)));
						break;
					case contentTypeMode.xml:
						contentdata.AddRange(Encoding.UTF8.GetBytes(val.OuterXml));
						break;
				}
			}
			// The ArrayList holds boxed bytes, so ToArray needs the element type to return a
			// byte[].
			return (byte[])contentdata.ToArray(typeof(byte));
		}

		/// <summary>
		/// Produces one MIME part: headers, a blank line, then the decoded content re-encoded as
		/// base64 in lines of at most 72 characters. For example, 100 base64 characters become a
		/// 72-character line, CRLF and a 28-character tail.
		/// </summary>
		private static string GetBodyPart(contentType content)
		{
			string header = "Content-Type: " + content.type + "\r\n";
			header += "Transfer-Encoding: base64\r\n";
			header += "\r\n";
			string contentdata = Convert.ToBase64String(DecodeBodyPart(content));
			while(contentdata.Length > 72)
			{
				header += contentdata.Substring(0, 72) + "\r\n";
				contentdata = contentdata.Substring(72);
			}
			header += contentdata;
			return header;
		}

		#endregion

		/// <summary>
		/// Opens the feed element for one group's range and leaves it open for the entries. The
		/// title follows the module's TitleType, and any value other than Name or FriendlyName
		/// falls back to the description.
		/// </summary>
		protected override void InitializeFeedHeader(HttpContext context, XmlWriter writer, ArticleRange range)
		{
			writer.WriteStartElement("feed", ATOM_NS);
			writer.WriteAttributeString("version", "0.3");

            string title;
            BloggingSettings ms = (BloggingSettings)CoreService.Current.GetModuleSettings(typeof(BloggingModule));
            switch(ms.TitleType)
            {
                case BlogTitleType.Name:
                    title = range.Newsgroup.Name;
                    break;
                case BlogTitleType.FriendlyName:
                    title = range.Newsgroup.FriendlyName;
                    break;
                default:
                    title = range.Newsgroup.Description;
                    break;
            }
            writer.WriteElementString("title", ATOM_NS, title);
			
			writer.WriteStartElement("link", ATOM_NS);
			writer.WriteAttributeString("rel", "alternate");
            writer.WriteAttributeString("href", HostHelper.GetProtocolAndHost() + "/" + HttpUtility.UrlEncode(range.Newsgroup.Name));
			writer.WriteAttributeString("type", "text/html");
			writer.WriteEndElement();
			
			// The service.post link points at the path ProcessRequest parses, so clients can post
			// new entries to this group.
			writer.WriteStartElement("link", ATOM_NS);
			writer.WriteAttributeString("rel", "service.post");
            writer.WriteAttributeString("href", HostHelper.GetProtocolAndHost() + "/atom0.3.api/" + UrlEncoder.EncodeQueryString(range.Newsgroup.Name));
			writer.WriteAttributeString("type", "application/atom+xml");
			writer.WriteEndElement();

			// The sortable "s" format carries no zone, so Z is appended to mark the UTC time.
			writer.WriteElementString("modified", ATOM_NS, DateTime.UtcNow.ToString("s") + "Z");

			AddGenerator(writer);
		}

		/// <summary>
		/// Header for search results: exactly one group gives "Searching " plus its title, and any
		/// other count, zero included, gives a generic title. No post link is written here.
		/// </summary>
		protected override void InitializeFeedHeader(HttpContext context, XmlWriter writer, Newsgroup[] newsgroups)
		{
			writer.WriteStartElement("feed", ATOM_NS);
			writer.WriteAttributeString("version", "0.3");
			if(newsgroups.Length == 1)
			{
                string title;
                BloggingSettings ms = (BloggingSettings)CoreService.Current.GetModuleSettings(typeof(BloggingModule));
                switch (ms.TitleType)
                {
                    case BlogTitleType.Name:
                        title = newsgroups[0].Name;
                        break;
                    case BlogTitleType.FriendlyName:
                        title = newsgroups[0].FriendlyName;
                        break;
                    default:
                        title = newsgroups[0].Description;
                        break;
                }
                writer.WriteElementString("title", ATOM_NS, "Searching " + title);
            }
			else
			{
				writer.WriteElementString("title", ATOM_NS, "Searching all newsgroups");
			}

			writer.WriteStartElement("link", ATOM_NS);
			writer.WriteAttributeString("rel", "alternate");
            writer.WriteAttributeString("href", HostHelper.GetProtocolAndHost() + "/");
			writer.WriteAttributeString("type", "text/html");
			writer.WriteEndElement();

			writer.WriteElementString("modified", ATOM_NS, DateTime.UtcNow.ToString("s") + "Z");

			AddGenerator(writer);
		}

		protected override void FinalizeFeed(XmlWriter writer)
		{
			writer.WriteEndElement();
		}

		/// <summary>
		/// A null range, as in search results, passes a null group name, which leaves the group
		/// segment of the entry link empty.
		/// </summary>
		protected override void AddFeedItem(HttpContext context, XmlWriter writer, NewsArticle article, ArticleRange range, int index)
		{
			Serialize(article, range == null ? null : range.Newsgroup.Name, index, true, HostHelper.GetProtocolAndHost(), writer);
		}

		protected override string MimeType
		{
			get
			{
				return "application/atom+xml";
			}
		}


		#region Static Methods

		/// <summary>
		/// Writes one entry element. When existingMessage is true, the entry gets an id equal to
		/// its page link and a modified time. When it is false, the entry gets a generator element
		/// instead. A null host suppresses the link, and then any id written is empty.
		/// </summary>
		internal static void Serialize(NewsArticle article, string newsgroup, int index, bool existingMessage, string host, XmlWriter writer)
		{
			// Articles without HTML fall back to their text, HTML-encoded inside pre so that line
			// breaks and markup characters survive.
			string content = article.ClientArticle.Html;
			if(content == null || content == string.Empty)
				content = "<pre>" + HttpUtility.HtmlEncode(article.ClientArticle.Text) + "</pre>";

			string link = string.Empty;
			if(host != null)
			{
				// For group "a.b", index 5 and subject "Hi there", the link is the host followed
				// by "/a.b/5/Hi+there.html".
				link = host + "/" + HttpUtility.UrlEncode(newsgroup) + "/" + index + "/" + HttpUtility.UrlEncode(article.ClientArticle.Subject) + ".html";
			}

			writer.WriteStartElement("entry", ATOM_NS);

			writer.WriteStartElement("title", ATOM_NS);
			writer.WriteAttributeString("mode", "escaped");
			writer.WriteAttributeString("type", "text/plain");
			writer.WriteString(article.ClientArticle.Subject);
			writer.WriteEndElement();

			if(host != null)
			{
				writer.WriteStartElement("link", ATOM_NS);
				writer.WriteAttributeString("rel", "alternate");
				writer.WriteAttributeString("href", link);
				writer.WriteAttributeString("type", "text/html");
				writer.WriteEndElement();
			}

			if(existingMessage)
				writer.WriteElementString("id", ATOM_NS, link);

			writer.WriteElementString("issued", ATOM_NS, article.ClientArticle.Date.UtcDateTime.ToString("s") + "Z");
			if(existingMessage)
				writer.WriteElementString("modified", ATOM_NS, article.ClientArticle.Date.UtcDateTime.ToString("s") + "Z");
			writer.WriteStartElement("author", ATOM_NS);
			writer.WriteElementString("name", ATOM_NS, article.ClientArticle.FromName);
			if(article.ClientArticle.FromEMail != null)
				writer.WriteElementString("email", ATOM_NS, article.ClientArticle.FromEMail);
			writer.WriteEndElement();
			// WriteString entity-escapes the HTML, which matches the escaped mode declared here.
			writer.WriteStartElement("content", ATOM_NS);
			writer.WriteAttributeString("mode", "escaped");
			writer.WriteAttributeString("type", "text/html");
			writer.WriteString(content);
			writer.WriteEndElement();

			if(!existingMessage)
				AddGenerator(writer);

			writer.WriteEndElement();
		}

		/// <summary>
		/// Generator element shared by feed headers and outgoing entries.
		/// </summary>
		private static void AddGenerator(XmlWriter writer)
		{
			writer.WriteStartElement("generator", ATOM_NS);
			writer.WriteAttributeString("url", "http://www.newsvendor.example");
			writer.WriteString("BrariZo");
			writer.WriteEndElement();
		}

		#endregion
	}

}
