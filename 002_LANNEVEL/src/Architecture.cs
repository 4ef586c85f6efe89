/*
 * Holds three sets of mail gateway settings as plain classes with read-write properties: the
 * server settings of a mail feed that is polled, the subscription settings of a mailing list, and
 * a single recipient. Each class has a constructor that copies every value once from the matching
 * LANNEVEL.BrariZo.MailGateway object. Later changes to that source object therefore do not appear
 * here. The empty constructors leave strings null, numbers 0 and flags false until the properties
 * are set. The properties only read and write their backing fields and check nothing.
 */
using LANNEVEL.BrariZo.Common;

/// <summary>
/// Mailing list pull feed information
/// </summary>
public class MailingListPullFeed
{
	/// <summary>
	/// Copies the server, port, account and polling interval from the gateway feed exactly as
	/// given, with no range or null checks.
	/// </summary>
	public MailingListPullFeed(LANNEVEL.BrariZo.MailGateway.PullFeed feed)
	{
        _strServer = feed.Server;
        _iPort = feed.Port;
        _strUsername = feed.Username;
        _strPassword = feed.Password;
        _iInterval = feed.Interval;
	}

    public MailingListPullFeed()
    {
        
    }
	
    string _strServer;
    int _iPort;
    string _strUsername;
    string _strPassword;
    int _iInterval;

    public string Server
    {
        get { return _strServer; }
        set { _strServer = value; }
    }

    public int Port
    {
        get { return _iPort; }
        set { _iPort = value; }
    }

    public string Username
    {
        get { return _strUsername; }
        set { _strUsername = value; }
    }

    /// <summary>
    /// The password is kept and returned exactly as the feed supplied it.
    /// </summary>
    public string Password
    {
        get { return _strPassword; }
        set { _strPassword = value; }
    }

    public int Interval
    {
        get { return _iInterval; }
        set { _iInterval = value; }
    }
}

public class MailingListPushFeed
{
	
    string _strSubscribeAddress;
    string _strUnsubscribeAddress;
    bool _bReplyToList;
    string _strWelcomeMessage;
    string _strGoodbyeMessage;

    /// <summary>
    /// Copies the five list settings from the gateway mail feed, including the addresses used for
    /// subscribing and unsubscribing and the welcome and goodbye texts.
    /// </summary>
    public MailingListPushFeed(LANNEVEL.BrariZo.MailGateway.MailFeed feed)
    {
        _strSubscribeAddress = feed.SubscribeAddress;
        _strUnsubscribeAddress = feed.UnsubscribeAddress;
        _bReplyToList = feed.ReplyToList;
        _strWelcomeMessage = feed.WelcomeMessage;
        _strGoodbyeMessage = feed.GoodbyeMessage;
    }

    public MailingListPushFeed()
    {

    }

    public string SubscribeAddress
    {
        get { return _strSubscribeAddress; }
        set { _strSubscribeAddress = value; }
    }

    public string UnsubscribeAddress
    {
        get { return _strUnsubscribeAddress; }
        set { _strUnsubscribeAddress = value; }
    }

    public bool ReplyToList
    {
        get { return _bReplyToList; }
        set { _bReplyToList = value; }
    }

    public string WelcomeMessage
    {
        get { return _strWelcomeMessage; }
        set { _strWelcomeMessage = value; }
    }

    public string GoodbyeMessage
    {
        get { return _strGoodbyeMessage; }
        set { _strGoodbyeMessage = value; }
    }
}

/// <summary>
/// Recipient Information
/// </summary>
public class Recipient
{
	
    string _strAddress;
    string _strConfirmation;

    /// <summary>
    /// The parameter type is written with its full namespace because this class is also named
    /// Recipient, so the short name would refer to this class itself.
    /// </summary>
    public Recipient(LANNEVEL.BrariZo.MailGateway.Recipient recipient)
    {
        _strAddress = recipient.Address;
        _strConfirmation = recipient.Confirmation;
    }

    public Recipient()
    {
        
    }

    public string Address
    {
        get { return _strAddress; }
        set { _strAddress = value; }
    }

    public string Confirmation
    {
        get { return _strConfirmation; }
        set { _strConfirmation = value; }
    }
}
