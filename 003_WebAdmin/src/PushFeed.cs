using LANNEVEL.BrariZo.NewsFeeds;

/// <summary>
/// A web admin version of the <see cref="PushFeed"/> 
/// class.
/// </summary>
public class PushFeed
{
    #region Private variables

    /// <summary>
    /// All fields keep their defaults (false, zero, null) after the parameterless constructor,
    /// which XML serialisation of the SOAP results relies on.
    /// </summary>
    private bool _bKeepOriginalHeaders;
    private LANNEVEL.BrariZo.NewsFeeds.PushFeed.PushMethod _eMethod;
    private bool _bNumberingServer;
    private string _strPath;
    private int _iRetryDelay;
    private int _iRetryLimit;
    private string _strWildmat;
    private int _iWorkerCount;

    #endregion

    #region Constructors

    /// <summary>
    /// Initializes a new instance of the <see cref="PushFeed"/> class.
    /// </summary>
    /// <param name="feed">The feed.</param>
    public PushFeed(LANNEVEL.BrariZo.NewsFeeds.PushFeed feed)
    {
        // Copies each setting once; the wrapper keeps no reference to the feed, so assigning
        // properties here does not change it.
        _bKeepOriginalHeaders = feed.KeepOriginalHeaders;
        _eMethod = feed.Method;
        _bNumberingServer = feed.NumberingServer;
        _strPath = feed.Path;
        _iRetryDelay = feed.RetryDelay;
        _iRetryLimit = feed.RetryLimit;
        _strWildmat = feed.Wildmat;
        _iWorkerCount = feed.WorkerCount;
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="PushFeed"/> class.
    /// </summary>
    public PushFeed()
    {
    }

    #endregion

    #region Public properties

    /// <summary>
    /// Gets or sets a value indicating whether this <see cref="PushFeed"/> 
    /// keeps the original headers.
    /// </summary>
    /// <value>
    /// <c>true</c> if we keep original headers; otherwise, <c>false</c>.
    /// </value>
    public bool KeepOriginalHeaders
    {
        get { return _bKeepOriginalHeaders; }
        set { _bKeepOriginalHeaders = value; }
    }

    /// <summary>
    /// Gets or sets the push method.
    /// </summary>
    public LANNEVEL.BrariZo.NewsFeeds.PushFeed.PushMethod Method
    {
        get { return _eMethod; }
        set { _eMethod = value; }
    }

    /// <summary>
    /// Gets or sets a value indicating whether we are the numbering server.
    /// </summary>
    /// <value>
    /// <c>true</c> if we are the numbering server; otherwise, <c>false</c>.
    /// </value>
    public bool NumberingServer
    {
        get { return _bNumberingServer; }
        set { _bNumberingServer = value; }
    }

    /// <summary>
    /// Gets or sets the path.
    /// </summary>
    /// <value>The path.</value>
    public string Path
    {
        // May be null after the parameterless constructor; nothing here checks it.
        get { return _strPath; }
        set { _strPath = value; }
    }
    
    /// <summary>
    /// Gets or sets the retry delay.
    /// </summary>
    /// <value>The retry delay.</value>
    public int RetryDelay
    {
        // Stored as given; the service decides whether zero or a negative delay is accepted.
        get { return _iRetryDelay; }
        set { _iRetryDelay = value; }
    }
    
    /// <summary>
    /// Gets or sets the retry limit.
    /// </summary>
    /// <value>The retry limit.</value>
    public int RetryLimit
    {
        get { return _iRetryLimit; }
        set { _iRetryLimit = value; }
    }
    
    /// <summary>
    /// Gets or sets the wildmat.
    /// </summary>
    /// <value>The wildmat.</value>
    public string Wildmat
    {
        // Stored as the raw pattern string, with no parsing or checking of the pattern.
        get { return _strWildmat; }
        set { _strWildmat = value; }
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
