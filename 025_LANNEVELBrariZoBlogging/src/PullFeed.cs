/*
 * A feed fetched on a schedule. It keeps the last ETag, the feed format and the polling interval,
 * and hands timing to a PullFeedWorker created with it. The worker calls back into GetRequest to
 * fetch the feed and into CreateParser to pick the parser that matches Format.
 */
using System;
using System.Net;
using System.Xml;
using LANNEVEL.Common.MIME;
using LANNEVEL.Common.Threading;
using LANNEVEL.BrariZo.Common;

namespace LANNEVEL.BrariZo.Blogging
{
  public class PullFeed : Feed
  {
    private string _strETag = null;
    private BlogFeedFormat _eFormat;
    private int _iInterval;
    private bool _bUseTTL;
    private PullFeedWorker _oWorker = null;

    public PullFeed(BlogFeed feed)
      : base(feed)
    {
      this.Initialize();
    }

    public PullFeed()
      : base(null)
    {
      this.Initialize();
    }

    private void Initialize()
    {
      _oWorker = new PullFeedWorker(this);
      // Interval is in minutes because the worker passes it to TimeSpan.FromMinutes, so by default
      // the feed is polled every 30 minutes. When UseTTL is true, an RSS feed's ttl may replace
      // this value.
      this.Interval = 30;
      this.UseTTL = true;
    }

    public string ETag
    {
      get { return _strETag; }
      set { _strETag = value; }
    }

    public BlogFeedFormat Format
    {
      get { return _eFormat; }
      set { _eFormat = value; }
    }

    public int Interval
    {
      get { return _iInterval; }
      set { _iInterval = value; }
    }

    public bool UseTTL
    {
      get { return _bUseTTL; }
      set { _bUseTTL = value; }
    }

    public void PullNow()
    {
      _oWorker.PullNow();
    }

    internal override WebRequest GetRequest()
    {
      WebRequest request = base.GetRequest();
      // Sending the previous ETag lets the server answer 304 Not Modified, which the worker treats
      // as no news rather than as an error.
      if (this.ETag != null)
        request.Headers["If-None-Match"] = this.ETag;

      return request;
    }

    internal BloggingParser CreateParser(XmlDocument document)
    {
      switch (this.Format)
      {
        case BlogFeedFormat.RSS:
          return new RSSParser(this, document);
        case BlogFeedFormat.RDF:
          return new RDFParser(this, document);
        case BlogFeedFormat.Atom:
          return new AtomParser(this, document);
        case BlogFeedFormat.Atom1:
          return new Atom1Parser(this, document);
        default:
          // Any other format value gets no parser.
          return null;
      }
    }

    internal void Start()
    {
      // With no URL the worker is never scheduled, and PullNow then does nothing.
      if (this.Url != null && this.Url != String.Empty)
        _oWorker.Start();
    }

    internal void Stop()
    {
      _oWorker.Stop();
    }

    internal ConnectionData Connection
    {
      get { return _oWorker.Connection; }
    }
  }
}
