/*
 * Writes RSS 2.0 feeds of a group's articles or of search results. Each header override opens rss
 * and channel elements and leaves both open for AddFeedItem's items, and FinalizeFeed closes the
 * two. Items carry a permalink built from group, article number and subject, the body as
 * description, enclosures for attachments and a wfw comment endpoint.
 */
using System;
using System.Web;
using System.Xml;
using LANNEVEL.BrariZo.Common;
using LANNEVEL.BrariZo.Web;
using LANNEVEL.Common.Encoding;

namespace LANNEVEL.BrariZo.Blogging.RSS
{
	public class RSS : BloggingFormatter
	{
		public RSS()
		{
		}

		/// <summary>
		/// The channel title follows the module's TitleType, with any value other than Name or
		/// FriendlyName using the description. The ttl of 10 asks readers to cache for ten minutes.
		/// </summary>
		protected override void InitializeFeedHeader(HttpContext context, XmlWriter writer, ArticleRange range)
		{
			writer.WriteStartElement("rss");
			writer.WriteAttributeString("version", "2.0");
			writer.WriteStartElement("channel");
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
            writer.WriteElementString("title", title);
            writer.WriteElementString("link", HostHelper.GetProtocolAndHost() + "/" + UrlEncoder.EncodeQueryString(range.Newsgroup.Name));
			writer.WriteElementString("description", range.Newsgroup.Description);
			writer.WriteElementString("lastBuildDate", DateTime.Now.ToString("r"));
			writer.WriteElementString("generator", "BrariZo http://www.newsvendor.example");
			writer.WriteElementString("ttl", "10");
		}

		protected override void InitializeFeedHeader(HttpContext context, XmlWriter writer, Newsgroup[] newsgroups)
		{
			writer.WriteStartElement("rss");
			writer.WriteAttributeString("version", "2.0");
			writer.WriteStartElement("channel");
			// Exactly one group gives "Searching " plus its title; any other count, zero included,
			// gives a generic title.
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
                writer.WriteElementString("title", "Searching " + title);
            }
            else
            {
                writer.WriteElementString("title", "Searching all newsgroups");
            }
			writer.WriteElementString("link", HostHelper.GetProtocolAndHost() + "/");
			writer.WriteElementString("description", "Search results");
			writer.WriteElementString("lastBuildDate", DateTime.Now.ToString("r"));
			writer.WriteElementString("generator", "BrariZo http://www.newsvendor.example");
			writer.WriteElementString("ttl", "10");
		}


		/// <summary>
		/// Builds one item. It dereferences range.Newsgroup, so a range with a group is required
		/// here.
		/// </summary>
		protected override void AddFeedItem(HttpContext context, XmlWriter writer, NewsArticle article, ArticleRange range, int index)
		{
			string link = HostHelper.GetProtocolAndHost() + "/" + HttpUtility.UrlEncode(range.Newsgroup.Name) + "/" + index + "/" + HttpUtility.UrlEncode(article.ClientArticle.Subject) + ".html";

			bool createpre = false;
			string html = article.ClientArticle.Html;
			if(html == null || html == string.Empty)
			{
				createpre = true;
				html = article.ClientArticle.Text;
			}
			else
			{
				// HTML articles keep only what lies between the body tags, so "<html><body
				// class=x><p>Hi</p></body></html>" becomes "<p>Hi</p>". Without a body tag, the
				// HTML is used whole.
				int index1 = html.IndexOf("<body", StringComparison.InvariantCultureIgnoreCase);
				if(index1 != -1)
				{
					// If no '>' follows "<body", IndexOf gives -1 and Substring(0) keeps the whole
					// string.
					html = html.Substring(html.IndexOf('>', index1) + 1);
					int index2 = html.IndexOf("</body", StringComparison.InvariantCultureIgnoreCase);
					if(index2 != -1)
						html = html.Substring(0, index2);
				}
			}
			if(createpre)
			{
				// Plain-text articles are HTML-encoded inside pre, keeping line breaks and markup
				// characters.
				html = "<pre>" + HttpUtility.HtmlEncode(html) + "</pre>";
			}

			writer.WriteStartElement("item");
			writer.WriteStartElement("guid");
			writer.WriteAttributeString("isPermaLink", "true");
			writer.WriteString(link);
			writer.WriteEndElement();
			writer.WriteElementString("title", article.ClientArticle.Subject);
			writer.WriteElementString("pubDate", article.Date);
			writer.WriteElementString("link", link);
			writer.WriteElementString("comments", link);
			if(article.ClientArticle.FromEMail != null)
				writer.WriteElementString("author", article.ClientArticle.FromEMail);
			// WriteElementString escapes the HTML, so the description carries it as entity-encoded
			// text.
			writer.WriteElementString("description", html);

			int i = 0;
			// Attachments are numbered from 0 in message order, giving paths like
			// "/group/5/attachments/0/file.txt" after the host. The file name segment is left off
			// when the name is empty.
			foreach(ClientNewsArticleAttachment attachment in article.ClientArticle.Attachments)
			{
				string uri = HostHelper.GetProtocolAndHost() + "/" + HttpUtility.UrlEncode(range.Newsgroup.Name) + "/" + index + "/attachments/" + i + "/";
				if(!string.IsNullOrEmpty(attachment.FileName))
					uri += HttpUtility.UrlEncode(attachment.FileName);
				writer.WriteStartElement("enclosure");
				writer.WriteAttributeString("url", uri);
				writer.WriteAttributeString("length", attachment.Data.Length.ToString());
				writer.WriteAttributeString("type", attachment.MimeType);
				writer.WriteEndElement();
				i++;
			}

			// Comment element in the wfw namespace, pointing at the comment.api path for this
			// group and article number.
			writer.WriteElementString("comment", "http://wellformedweb.org/CommentAPI/", HostHelper.GetProtocolAndHost() + "/comment.api/" + UrlEncoder.EncodeQueryString(range.Newsgroup.Name) + "/" + index);
			writer.WriteEndElement();
		}

		/// <summary>
		/// Closes channel and then rss, both opened by the header methods.
		/// </summary>
		protected override void FinalizeFeed(XmlWriter writer)
		{
			writer.WriteEndElement();
			writer.WriteEndElement();
		}


		protected override string MimeType
		{
			get
			{
				return "application/rss+xml";
			}
		}
	}
}
