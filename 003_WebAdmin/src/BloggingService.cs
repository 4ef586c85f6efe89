/*
 * Exposes the blogging module's settings as SOAP web methods for the admin site: three feed-wide
 * values and a list of feeds keyed by Guid. Every method fetches the module's settings object from
 * the core service and reads or changes it. Setters then call SaveSettings, which is given only
 * the module type, so each edit must be made on that fetched object before the save. Feeds cross
 * the wire as transfer copies built from the stored feed objects, and UpdateFeed copies the fields
 * back one by one.
 */
using System;
using System.Web;
using System.Collections.Generic;
using System.Web.Services;
using System.Web.Services.Protocols;
using Microsoft.Web.Services3;
using LANNEVEL.Common.Collections;
using LANNEVEL.BrariZo.Blogging;
using LANNEVEL.BrariZo.Common;

[WebService(Namespace = "http://www.newsserver.example/webservices/host")]
[WebServiceBinding(ConformsTo = WsiProfiles.BasicProfile1_1)]
[Policy("ServicePolicy")]
public class BloggingService : System.Web.Services.WebService
{
    public BloggingService()
    {
    }

    /// <summary>
    /// Fetched again on each call rather than kept in a field.
    /// </summary>
    private BloggingSettings GetSettings()
    {
        return (BloggingSettings)CoreService.Current.GetModuleSettings(typeof(BloggingModule));
    }

    private void SaveSettings()
    {
        CoreService.Current.SaveSettings(typeof(BloggingModule));
    }

    #region Feed settings

    [WebMethod]
    public int GetMaxMessages()
    {
        BloggingSettings settings = GetSettings();

        return settings.MaxArticles;
    }

    [WebMethod]
    public void UpdateMaxMessages(int max)
    {
        BloggingSettings settings = GetSettings();

        settings.MaxArticles = max;

        SaveSettings();
    }

    [WebMethod]
    public bool GetUseCorrectMimeType()
    {
        BloggingSettings settings = GetSettings();

        return settings.UseCorrectMimeType;
    }

    [WebMethod]
    public void UpdateUseCorrectMimeType(bool useCorrectMimeType)
    {
        BloggingSettings settings = GetSettings();

        settings.UseCorrectMimeType = useCorrectMimeType;

        SaveSettings();
    }

    [WebMethod]
    public BlogTitleType GetTitleType()
    {
        BloggingSettings settings = GetSettings();

        return settings.TitleType;
    }

    [WebMethod]
    public void UpdateTitleType(BlogTitleType titleType)
    {
        BloggingSettings settings = GetSettings();

        settings.TitleType = titleType;

        SaveSettings();
    }

    #endregion

    #region Feeds

    /// <summary>
    /// Not a web method; builds one transfer copy per stored feed, in the settings collection's
    /// enumeration order.
    /// </summary>
    public IList<BlogFeed> GetFeedList()
    {
        List<BlogFeed> list = new List<BlogFeed>();

        foreach (LANNEVEL.BrariZo.Blogging.BlogFeed feed in GetSettings().Feeds)
        {
            list.Add(new BlogFeed(feed));
        }

        return list;
    }

    [WebMethod]
    public BlogFeed[] GetFeeds()
    {
        IList<BlogFeed> list = GetFeedList();

        BlogFeed[] d = new BlogFeed[list.Count];

        list.CopyTo(d, 0);

        return d;
    }

    /// <summary>
    /// Returns the stored feed itself, not a copy; callers treat null as no feed with that id.
    /// </summary>
    public LANNEVEL.BrariZo.Blogging.BlogFeed GetFeed(Guid id)
    {
        return GetSettings().Feeds[id];
    }

    [WebMethod]
    public BlogFeed GetFeedDetails(Guid id)
    {
        LANNEVEL.BrariZo.Blogging.BlogFeed o = GetFeed(id);

        if (o != null)
        {
            return new BlogFeed(o);
        }

        throw new ArgumentOutOfRangeException("id", string.Format("Feed {0} does not exist", id));
    }

    [WebMethod]
    public Guid UpdateFeed(BlogFeed feed)
    {
        LANNEVEL.BrariZo.Blogging.BlogFeed o = null;

        // Guid.Empty marks a new feed: it is created here, but it is only added to the collection
        // further down, after all its fields are filled.
        if (feed.ID == Guid.Empty)
        {
            o = GetSettings().Feeds.CreateNew();
        }
        else
        {
            o = GetFeed(feed.ID);

            if (o == null)
            {
                throw new ArgumentOutOfRangeException("id", string.Format("Feed {0} does not exist", feed.ID));
            }
        }

        o.Enabled = feed.Enabled;
        o.Name = feed.Name;
        o.Newsgroup = feed.Newsgroup;
        ((Feed)o.PullFeed).Url = feed.PullUrl;
        o.PullFeed.Format = feed.PullFormat;
        o.PullFeed.Interval = feed.Interval;
        o.PullFeed.UseTTL = feed.UseTTL;
        // Pull credentials are stored on the feed itself, whereas the push credentials below go on
        // PushFeed.
        o.Username = feed.PullUsername;
        o.Password = feed.PullPassword;
        ((Feed)o.PushFeed).Url = feed.PushUrl;
        o.PushFeed.Format = feed.PushFormat;
        o.PushFeed.BlogID = feed.BlogID;
        o.PushFeed.Username = feed.PushUsername;
        o.PushFeed.Password = feed.PushPassword;

        if (feed.ID == Guid.Empty)
        {
            GetSettings().Feeds.Add(o);
        }

        SaveSettings();

        // For a new feed this is the id assigned in CreateNew, which the caller needs for later
        // updates or deletes.
        return o.ID;
    }

    [WebMethod]
    public void DeleteFeed(Guid id)
    {
        LANNEVEL.BrariZo.Blogging.BlogFeed o = GetFeed(id);

        if (o == null)
        {
            throw new ArgumentOutOfRangeException("id", string.Format("Feed '{0}' does not exist", id));
        }

        GetSettings().Feeds.Remove(o);

        SaveSettings();
    }

    #endregion
}
