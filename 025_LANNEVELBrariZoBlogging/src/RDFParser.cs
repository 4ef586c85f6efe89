/*
 * Converts RSS 1.0 (RDF) documents into news articles. The RSS 1.0, RDF and Dublin Core namespaces
 * are registered, each rdf:RDF/rss:item becomes one article, and the channel title is kept as a
 * fallback author. W3C-style dates are rewritten with the local UTC offset, and a missing or
 * unparseable date becomes the current time.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using System.Xml;
using LANNEVEL.Common.Encoding;
using LANNEVEL.Common.Net;
using LANNEVEL.BrariZo.Common;

namespace LANNEVEL.BrariZo.Blogging
{
  class RDFParser : BloggingParser
  {
    private const string RSS_NS = "http://purl.org/rss/1.0/";
    private const string RDF_NS = "http://www.w3.org/1999/02/22-rdf-syntax-ns#";
    private const string DC_NS = "http://purl.org/dc/elements/1.1/";

    private string _strTitle = null;

    public RDFParser(PullFeed feed, XmlDocument document)
      : base(feed, document)
    {
      // The paths in this class use the "rss" prefix because unprefixed XPath names match only
      // elements with no namespace.
      this.Namespaces.AddNamespace(String.Empty, RSS_NS);
      this.Namespaces.AddNamespace("rss", RSS_NS);
      this.Namespaces.AddNamespace("rdf", RDF_NS);
      this.Namespaces.AddNamespace("dc", DC_NS);

      // Remember the title of the blog
      XmlNode title = document.SelectSingleNode("/rdf:RDF/rss:channel/rss:title", this.Namespaces);
      if (title != null)
        _strTitle = title.InnerText;
    }

    protected override string ItemPath
    {
      get { return "/rdf:RDF/rss:item"; }
    }

    protected override NewsArticle ParseItem(XmlNode node)
    {
      try
      {
        // Parse the info from the RSS node
        string messageID = GetMessageID(node.Attributes["about", RDF_NS].Value);
        string subject = String.Empty;
        XmlNode titleNode = node.SelectSingleNode("rss:title", this.Namespaces);
        XmlNode subjectNode = node.SelectSingleNode("dc:subject", this.Namespaces);

        // rss:title takes precedence over dc:subject; if neither exists, the subject is empty.
        if (titleNode != null)
          subject = titleNode.InnerText;
        else if (subjectNode != null)
          subject = subjectNode.InnerText;

        string postedDate;
        XmlNode dateNode = node.SelectSingleNode("dc:date", this.Namespaces);
        if (dateNode != null)
        {
          postedDate = dateNode.InnerText;
          try
          {
            // Patterns run from most to least precise: a value with fractional seconds and an
            // offset matches the first, and a bare year matches the last. An offset in the value
            // makes ParseExact return local time, which is then paired with the local UTC offset
            // in minutes, for example +120 for a zone two hours ahead.
            DateTime dateTime = DateTime.ParseExact(postedDate, new string[] { "yyyy-MM-dd'T'HH:mm:ss.FFFFFFFK", "yyyy-MM-dd'T'HH:mm:ssK", "yyyy-MM-dd'T'HH:mmK", "yyyy-MM-dd", "yyyy-MM", "yyyy" }, CultureInfo.InvariantCulture, DateTimeStyles.AllowWhiteSpaces);
            postedDate = new DateTimeTZ(dateTime, (int)TimeZone.CurrentTimeZone.GetUtcOffset(dateTime).TotalMinutes).ToString();
          }
          catch (FormatException)
          {
            postedDate = DateTimeTZ.Now.ToString();
          }
        }
        else
        {
          postedDate = DateTimeTZ.Now.ToString();
        }

        string author;
        XmlNode authorNode = node.SelectSingleNode("dc:creator", this.Namespaces);
        // The author falls back from dc:creator to the channel title, then to the configured feed
        // name.
        if (authorNode != null)
          author = authorNode.InnerText;
        else if (_strTitle != null)
          author = _strTitle;
        else
          author = this.Feed.BlogFeed.Name;

        string text = String.Empty;
        XmlNode textNode = node.SelectSingleNode("rss:description", this.Namespaces);
        XmlNode contentNode = node.SelectSingleNode("dc:description", this.Namespaces);

        // rss:description takes precedence over dc:description.
        if (textNode != null)
          text = textNode.InnerText;
        else if (contentNode != null)
          text = contentNode.InnerText;

        XmlNode linkNode = node.SelectSingleNode("rss:link", this.Namespaces);
        if (linkNode != null)
        {
          string link = linkNode.InnerText;
          // The item link is appended as a trailing HTML paragraph, matching the HTML Content-Type
          // set below.
          text = text + "\r\n<p>Read more at <a href=\"" + link + "\">" + link + "</a>";
        }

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
        // A failure in any one item is logged and reported as null, which Parse drops.
        CoreService.Current.LogError(string.Format("Error parsing blog posts - {0}", e.Message), EventLogEntryType.Error, FailureTypes.Blog, FailureCategories.Blog);
      }

      return null;
    }
  }
}
