using System;

using LANNEVEL.BrariZo.NewsFeeds;

/// <summary>
/// A web admin version of the <see cref="PullFeed"/> 
/// class.
/// </summary>
public class PullFeed
{
    #region Private variables

    /// <summary>
    /// Fields stay at default values (zero, false, null, DateTime.MinValue) when the parameterless
    /// constructor is used, which the SOAP serializer needs to rebuild the object.
    /// </summary>
    private int _iInterval;
    private LANNEVEL.BrariZo.NewsFeeds.PullFeed.PullMethod _eMethod;
    private bool _bCheckExisting;
    private DateTime _dtLastNewGroupsCheck;
    private int _iMaxAge;
    private int _iMaxOverwrites;
    private int _iMaxTimeouts;
    private string _strNewGroups;
    /// <summary>
    /// Null after the parameterless constructor until a caller or the serializer assigns it.
    /// </summary>
    private int[] _oVirtualServers;
    private int _iWorkerCount;

    #endregion

    #region Constructors

    /// <summary>
    /// Initializes a new instance of the <see cref="PullFeed"/> class.
    /// </summary>
    /// <param name="feed">The feed.</param>
    public PullFeed(LANNEVEL.BrariZo.NewsFeeds.PullFeed feed)
    {
        // Every field is copied once here, so the wrapper is a snapshot; later changes to the feed
        // are not seen, and setters on this object never reach the feed.
        _iInterval = feed.Interval;       
        _eMethod = feed.Method;
        _bCheckExisting = feed.CheckExisting;
        _dtLastNewGroupsCheck = feed.LastNewGroupsCheck;
        _iMaxAge = feed.MaxAge;
        _iMaxOverwrites = feed.MaxOverwrites;
        _iMaxTimeouts = feed.MaxTimeouts;
        _strNewGroups = feed.NewGroups;
        // The feed's server list is copied into a fresh int array, so the service can serialise it
        // and the page's edits do not touch the feed's own list.
        _oVirtualServers = (int[])feed.VirtualServers.ToArray(typeof(int));
        _iWorkerCount = feed.WorkerCount;
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="PullFeed"/> class.
    /// </summary>
    public PullFeed()
    {
    }

    #endregion

    #region Public properties

    /// <summary>
    /// The pull interval in seconds.
    /// </summary>
    public int Interval
    {
        // Stored as given; nothing here checks for a zero or negative interval.
        get { return _iInterval; }
        set { _iInterval = value; }
    }

    /// <summary>
    /// Gets or sets the pull method.
    /// </summary>
    public LANNEVEL.BrariZo.NewsFeeds.PullFeed.PullMethod Method
    {
        get { return _eMethod; }
        set { _eMethod = value; }
    }

    /// <summary>
    /// Gets or sets a value indicating whether this check existing articles.
    /// </summary>
    /// <value><c>true</c> if check existing; otherwise, <c>false</c>.</value>
    public bool CheckExisting
    {
        get { return _bCheckExisting; }
        set { _bCheckExisting = value; }
    }

    /// <summary>
    /// Gets or sets the last new groups check.
    /// </summary>
    /// <value>The last new groups check.</value>
    public DateTime LastNewGroupsCheck
    {
        get { return _dtLastNewGroupsCheck; }
        set { _dtLastNewGroupsCheck = value; }
    }

    /// <summary>
    /// Gets or sets the max age.
    /// </summary>
    /// <value>The max age.</value>
    public int MaxAge
    {
        get { return _iMaxAge; }
        set { _iMaxAge = value; }
    }

    /// <summary>
    /// Gets or sets the max overwrites.
    /// </summary>
    /// <value>The max overwrites.</value>
    public int MaxOverwrites
    {
        get { return _iMaxOverwrites; }
        set { _iMaxOverwrites = value; }
    }

    /// <summary>
    /// Gets or sets the max timeouts.
    /// </summary>
    /// <value>The max timeouts.</value>
    public int MaxTimeouts
    {
        get { return _iMaxTimeouts; }
        set { _iMaxTimeouts = value; }
    }

    /// <summary>
    /// Gets or sets the new groups.
    /// </summary>
    /// <value>The new groups.</value>
    public string NewGroups
    {
        get { return _strNewGroups; }
        set { _strNewGroups = value; }
    }

    /// <summary>
    /// Gets or sets the virtual servers.
    /// </summary>
    /// <value>The virtual servers.</value>
    public int[] VirtualServers
    {
        // Returns the array itself, so a caller that changes an element changes this object.
        get { return _oVirtualServers; }
        set { _oVirtualServers = value; }
    }

    /// <summary>
    /// Gets or sets the worker count.
    /// </summary>
    /// <value>The worker count.</value>
    public int WorkerCount
    {
        get { return _iWorkerCount; }
        set { _iWorkerCount = value; }
    }

    #endregion
}
