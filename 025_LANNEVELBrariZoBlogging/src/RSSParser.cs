/*
 * Converts RSS 2.0 documents into news articles. Each /rss/channel/item becomes one article posted
 * to the feed's newsgroup, with the body sent as HTML. When the feed allows it, the channel ttl
 * replaces the polling interval.
 */
using System;
using System.Diagnostics;
using System.Xml;
using LANNEVEL.Common.Encoding;
using LANNEVEL.Common.MIME;
using LANNEVEL.Common.Net;
using LANNEVEL.Common.Threading;
using LANNEVEL.BrariZo.Common;

namespace LANNEVEL.BrariZo.Blogging
{
  class RSSParser : BloggingParser
  {
    public RSSParser(PullFeed feed, XmlDocument document)
      : base(feed, document)
    {
      this.Namespaces.AddNamespace("content", "http://purl.org/rss/1.0/modules/content/");
      try
      {
        // A missing ttl element throws NullReferenceException and a non-numeric one throws
        // FormatException; both leave Interval unchanged. The worker reads Interval only when it
        // registers the schedule, so a new value applies from the next Start.
        if (feed.UseTTL)
          feed.Interval = int.Parse(document.SelectSingleNode("/rss/channel/ttl").InnerText);
      }
      catch (FormatException) { }
      catch (NullReferenceException) { }
    }

    protected override string ItemPath
    {
      get { return "/rss/channel/item"; }
    }

    protected override NewsArticle ParseItem(XmlNode node)
    {
      try
      {
        // Parse the info from the RSS node
        string messageID;
        string subject;
        string postedDate;
        string author;
        string text;

        // The guid is preferred for the Message-ID, with the link used otherwise. An item with
        // neither, or with no title, throws and is logged and skipped.
        if (node.SelectSingleNode("guid") != null)
          messageID = GetMessageID(node.SelectSingleNode("guid").InnerText);
        else
          messageID = GetMessageID(node.SelectSingleNode("link").InnerText);

        subject = node.SelectSingleNode("title").InnerText;

        // pubDate is used as written, without the reformatting that RDFParser applies.
        if (node.SelectSingleNode("pubDate") != null)
          postedDate = node.SelectSingleNode("pubDate").InnerText;
        else
          postedDate = DateTimeTZ.Now.ToString();

        if (node.SelectSingleNode("author") != null)
          author = node.SelectSingleNode("author").InnerText;
        else
          author = this.Feed.BlogFeed.Name;

        text = string.Empty;
        // description takes precedence over content:encoded; with neither, the body starts empty
        // before the link and base tag are added.
        if (node.SelectSingleNode("description") != null)
          text = node.SelectSingleNode("description").InnerText;
        else if (node.SelectSingleNode("content:encoded", this.Namespaces) != null)
          text = node.SelectSingleNode("content:encoded", this.Namespaces).InnerText;

        // Add the link at the end of the text if available
        if (node.SelectSingleNode("link") != null)
        {
          string link = node.SelectSingleNode("link").InnerText;
          text = text + "\r\n<p>Read more at <a href=\"" + link + "\">" + link + "</a>";
        }

        // Add the base URL information to the text for images
        string strUrl = new Uri(this.Feed.Url).GetLeftPart(UriPartial.Path);
        // GetLeftPart drops any query, and then the last path segment is cut. A feed URL whose
        // path is /blog/rss.xml yields a base ending in /blog, with no trailing slash.
        strUrl = strUrl.Substring(0, strUrl.LastIndexOf('/'));

        // The base tag lets relative image and link addresses in the post resolve against the
        // feed's site.
        text = "<base href=\"" + strUrl + "\">" + text;

        NewsArticle article = new NewsArticle(CoreService.Current.VirtualServerCache.MainServer);
        article.MessageID = messageID;
        article.Subject = MessageEncoder.EscapeHeader(subject, false);
        article.Date = postedDate;
        article.From = MessageEncoder.EscapeHeader(author, false);
        article.Newsgroups = this.Feed.BlogFeed.Newsgroup;
        article.Body = text;
        article.SetHeaderValue("Content-Type", "text/html; charset=utf-8");

        return article;
      }
      catch (Exception e)
      {
        // Failures are handled per item: each is logged here, and Parse drops the null result.
        CoreService.Current.LogError(string.Format("Error parsing blog posts - {0}", e.Message), EventLogEntryType.Error, FailureTypes.Blog, FailureCategories.Blog);
      }

      return null;
    }
  }
}
