/*
 * Base for a blog feed source. It holds the configured BlogFeed and URL and builds the web request
 * that fetches the feed, using the configured proxy and optional credentials.
 */
using System;
using System.Net;
using LANNEVEL.Common.MIME;
using LANNEVEL.Common.Threading;
using LANNEVEL.BrariZo.Common;

namespace LANNEVEL.BrariZo.Blogging
{
  public abstract class Feed : MarshalByRefObject
  {
    private BlogFeed _oFeed = null;
    private string _strUrl = null;

    public Feed(BlogFeed feed)
    {
      _oFeed = feed;
    }

    internal BlogFeed BlogFeed
    {
      get { return _oFeed; }
      set { _oFeed = value; }
    }

    public string Url
    {
      get { return _strUrl; }
      set { _strUrl = value; }
    }

    internal virtual WebRequest GetRequest()
    {
      WebRequest request = WebRequest.Create(this.Url);
      request.Proxy = CommonSettings.Current.Proxy;

      // Credentials are attached only when a username is set; a null or empty username makes an
      // anonymous request.
      if (this.BlogFeed.Username != null && this.BlogFeed.Username != String.Empty)
      {
        request.PreAuthenticate = true;
        request.Credentials = new NetworkCredential(this.BlogFeed.Username, this.BlogFeed.Password);
      }

      return request;
    }
  }
}
