/*
 * Turns a loaded feed document into news articles. A subclass supplies the XPath of its item
 * elements and a per-item conversion, and Parse runs that conversion over every match, keeping the
 * non-null results. A static MD5 instance turns item identifiers into stable Message-IDs.
 */
using System;
using System.Collections;
using System.Security.Cryptography;
using System.Text;
using System.Xml;
using LANNEVEL.Common.Encoding;
using LANNEVEL.Common.MIME;
using LANNEVEL.Common.Threading;
using LANNEVEL.BrariZo.Common;

namespace LANNEVEL.BrariZo.Blogging
{
  abstract class BloggingParser
  {
    private PullFeed _oFeed = null;
    private XmlDocument _oDocument = null;
    private XmlNamespaceManager _oNamespaces = null;
    private static MD5 _oMD5 = null;

    protected abstract string ItemPath { get; }

    static BloggingParser()
    {
      _oMD5 = new MD5CryptoServiceProvider();
    }

    public BloggingParser(PullFeed feed, XmlDocument document)
    {
      _oFeed = feed;
      _oDocument = document;
      // The manager shares the document's name table, and subclasses register their prefixes on it
      // in their constructors, before Parse runs.
      _oNamespaces = new XmlNamespaceManager(document.NameTable);
    }

    public PullFeed Feed
    {
      get { return _oFeed; }
    }

    public XmlDocument Document
    {
      get { return _oDocument; }
    }

    protected XmlNamespaceManager Namespaces
    {
      get { return _oNamespaces; }
    }

    public NewsArticle[] Parse()
    {
      ArrayList list = new ArrayList();

      foreach (XmlNode node in this.Document.SelectNodes(this.ItemPath, this.Namespaces))
      {
        NewsArticle article = this.ParseItem(node);
        // Items whose conversion returns null are dropped, so one bad item does not stop the rest
        // of the feed.
        if (article != null)
          list.Add(article);
      }

      return (NewsArticle[])list.ToArray(typeof(NewsArticle));
    }

    protected abstract NewsArticle ParseItem(XmlNode node);

    internal static string GetMessageID(string id)
    {
      byte[] idBytes = Encoding.UTF8.GetBytes(id);

      // HashAlgorithm instances are not safe for concurrent use, and this one is static and shared
      // by every parser.
      lock (_oMD5)
        idBytes = _oMD5.ComputeHash(idBytes);

      // A 16-byte MD5 hash is 24 Base64 characters ending in "==", and trimming leaves 22, giving
      // "<22 chars@Path>". The same identifier always yields the same ID.
      return string.Format("<{0}@{1}>", Convert.ToBase64String(idBytes).TrimEnd(new char[] { '=' }), CommonSettings.Current.Path);
    }
  }
}
