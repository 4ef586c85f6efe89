using System;
using LANNEVEL.BrariZo.NewsFeeds;

/// <summary>
/// A web admin version of the <see cref="PullFeed"/> 
/// class.
/// </summary>
public class PullFeedStatus
{
    #region Private variables

    /// <summary>
    /// All three stay at defaults (false, DateTime.MinValue) when the serializer uses the
    /// parameterless constructor.
    /// </summary>
    private bool _bPulling;
    private DateTime _dtNextPull;
    private bool _bEnabled;

    #endregion

    #region Constructors

    /// <summary>
    /// Initializes a new instance of the <see cref="PullFeedStatus"/> class.
    /// </summary>
    /// <param name="feed">The feed.</param>
    public PullFeedStatus(LANNEVEL.BrariZo.NewsFeeds.PullFeed feed)
    {
		// Counts as pulling while at least one worker is active; zero active workers means idle,
		// even if a pull is due.
		_bPulling = feed.ActiveWorkerCount > 0;
		// Taken from the feed when the wrapper is built, so the page shows the value as of that
		// request only.
		_dtNextPull = feed.NextPull;
		// Read from the parent news feed, not from the pull settings, so enabling and pulling are
		// reported on their own.
		_bEnabled = feed.NewsFeed.Enabled;
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="PullFeedStatus"/> class.
    /// </summary>
    public PullFeedStatus()
    {
    }

    #endregion

    #region Public properties

    /// <summary>
    /// Gets or sets a value indicating whether this <see cref="PullFeedStatus"/>
    /// is pulling.
    /// </summary>
    /// <value><c>true</c> if pulling; otherwise, <c>false</c>.</value>
    public bool Pulling
    {
        get { return _bPulling; }
        set { _bPulling = value; }
    }

    /// <summary>
    /// Gets or sets the next pull.
    /// </summary>
    /// <value>The next pull.</value>
    public DateTime NextPull
    {
        get { return _dtNextPull; }
        set { _dtNextPull = value; }
    }

    /// <summary>
    /// Gets or sets a value indicating whether this <see cref="PullFeedStatus"/>
    /// is enabled.
    /// </summary>
    /// <value><c>true</c> if enabled; otherwise, <c>false</c>.</value>
    public bool Enabled
    {
        get { return _bEnabled; }
        set { _bEnabled = value; }
    }
    #endregion
}
