/*
 * Fetches one feed on a timer and posts its items into the news server. Start registers Pull with
 * the scheduler at the feed's interval. Each run downloads the feed, parses it with the feed's
 * parser and submits every article as a POST through one internal connection, then records the
 * ETag for the next conditional request. Failures are logged rather than thrown, so a failed run
 * leaves the schedule in place.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;
using System.Xml;
using LANNEVEL.Common.MIME;
using LANNEVEL.Common.Threading;
using LANNEVEL.BrariZo.Common;

namespace LANNEVEL.BrariZo.Blogging
{
  public class PullFeedWorker
  {
    private PullFeed _oFeed = null;
    /// <summary>
    /// Handle returned by the scheduler; it is null while the feed is not scheduled.
    /// </summary>
    private object _oThread = null;
    private ConnectionData _oConnection = null;

    public PullFeedWorker(PullFeed feed)
    {
      _oFeed = feed;
      _oConnection = ConnectionData.CreateInternalConnection();
    }

    private void Pull(object state)
    {
      try
      {
        using (WebResponse response = _oFeed.GetRequest().GetResponse())
        {
          Stream stream = response.GetResponseStream();

          XmlDocument document = new XmlDocument();
          // With no resolver, external DTDs and entities referenced by the feed are not fetched.
          document.XmlResolver = null;
          string charset = Message.DecodeCharset(response.ContentType);

          Encoding encoding = null;

          if (charset != null && charset != String.Empty)
          {
            try
            {
              encoding = Encoding.GetEncoding(charset);
            }
            catch {}
          }

          // Without a usable charset from Content-Type (one that is absent or unknown to
          // Encoding.GetEncoding), the XML declaration or byte-order mark decides the encoding.
          if (encoding == null)
          {
            document.Load(stream);
          }
          else
          {
            XmlParserContext context = new XmlParserContext(null, null, "", XmlSpace.Default, encoding);
            XmlTextReader xmlReader = new XmlTextReader(stream, XmlNodeType.Document, context);
            xmlReader.XmlResolver = null;
            document.Load(xmlReader);
          }

          BloggingParser parser = _oFeed.CreateParser(document);
          
          NewsArticle[] articles = parser.Parse();

          foreach (NewsArticle article in articles)
          {
            // The shared connection is reused, and each article gets a fresh POST command before
            // it is processed.
            _oConnection.CurrentCommand = new CommandData("POST");
            _oConnection.CurrentCommand.PostedArticle = article;

            CoreService.Current.ProcessCommand(_oConnection);
          }

          // The ETag is stored only after every article has been submitted. A run that fails
          // earlier sends the old ETag next time and fetches the whole feed again.
          _oFeed.ETag = response.Headers["ETag"];
        }
      }
      catch (WebException e)
      {
        // A 304 reply arrives as a ProtocolError WebException and is ignored silently; every other
        // web failure is logged.
        if (e.Status != WebExceptionStatus.ProtocolError || ((HttpWebResponse)e.Response).StatusCode != HttpStatusCode.NotModified)
          CoreService.Current.LogError(string.Format("Error retrieving blog posts from {0} - {1}", _oFeed.BlogFeed.Name, e.Message),  EventLogEntryType.Error, FailureTypes.Blog, FailureCategories.Blog);
      }
      catch (XmlException e)
      {
        CoreService.Current.LogError(string.Format("The blog posts from {0} are incorrectly formatted - {1}", _oFeed.BlogFeed.Name, e.Message), EventLogEntryType.Error, FailureTypes.Blog, FailureCategories.Blog);
      }
      catch (Exception e)
      {
        CoreService.Current.LogError(string.Format("Error retrieving blog posts from {0} - {1}", _oFeed.BlogFeed.Name, e.Message), EventLogEntryType.Error, FailureTypes.Blog, FailureCategories.Blog);
      }
    }

    internal void Start()
    {
      if (_oThread != null)
        this.Stop();

      _oThread = Scheduler.RegisterTask(new WaitCallback(Pull), null, new ConstantPeriodSchedule(TimeSpan.FromMinutes(_oFeed.Interval), true));
    }

    internal void Stop()
    {
      if (_oThread != null)
      {
        Scheduler.UnregisterTask(_oThread);
        _oThread = null;
      }
    }

    internal void PullNow()
    {
      if (_oThread != null)
        Scheduler.ForceTask(_oThread);
    }

    internal ConnectionData Connection
    {
      get { return _oConnection; }
    }
  }
}
