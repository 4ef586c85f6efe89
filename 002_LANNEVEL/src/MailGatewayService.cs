/*
 * Exposes the mail gateway's settings for the current virtual server as SOAP web methods:
 * notification text and host, notification entries, listening endpoints, mailing-list feeds and
 * their subscribers. Every method reads the live server settings through GetSettings. Each mutator
 * changes that object and then calls SaveSettings, which persists by module type and server and
 * not by object, so edits reach storage only through that shared instance. Entries travel as the
 * plain Notification, MailingList and MailingListPosting classes below, copied field by field in
 * both directions. Endpoint methods act only for host administrators.
 */
using System;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Xml.Serialization;
using System.Web.Services;
using System.Collections;
using System.Collections.Generic;

using LANNEVEL.BrariZo.Common;
using LANNEVEL.BrariZo.MailGateway;
using LANNEVEL.BrariZo.Logging;
using LANNEVEL.Common.Collections;

/// <summary>
/// Provides methods for updating settings for the mail gateway.
/// </summary>
[WebService(Namespace = "http://newsserver.example/brarizo/webservices/server")]
[WebServiceBinding(ConformsTo = WsiProfiles.BasicProfile1_1)]
[Microsoft.Web.Services3.Policy("ServicePolicy")]
public class MailGatewayService : System.Web.Services.WebService
{
	/// <summary>
	/// Initializes a new instance of the <see cref="MailGatewayService"/> class.
	/// </summary>
	public MailGatewayService()
	{
	}

	private MailGatewaySettings.ServerSetting GetSettings()
	{
		// Indexes the gateway module's settings by the current virtual server; the cast requires
		// that entry to be a MailGatewaySettings.ServerSetting.
		return (MailGatewaySettings.ServerSetting)CoreService.Current.GetModuleSettings(typeof(MailGatewayModule))[VirtualServer.Current];
	}

	private void SaveSettings()
	{
		// Takes no settings argument and stores what the core holds for this module and server, so
		// callers must change the object from GetSettings first and save after.
		CoreService.Current.SaveSettings(typeof(MailGatewayModule), VirtualServer.Current);
	}

	// Notify - Subject
	[WebMethod]
	public string GetNotifySubject()
	{
		return this.GetSettings().NotifySubject;
	}

	[WebMethod]
	public void UpdateNotifySubject(string notifySubject)
	{
		// Assigns straight to the live settings; the value is neither checked nor trimmed.
		this.GetSettings().NotifySubject = notifySubject;
		this.SaveSettings();
	}

	// Notify - From Address
	[WebMethod]
	public string GetNotifyFromAddress()
	{
		return this.GetSettings().NotifyFromAddress;
	}

	[WebMethod]
	public void UpdateNotifyFromAddress(string notifyFromAddress)
	{
		this.GetSettings().NotifyFromAddress = notifyFromAddress;
		this.SaveSettings();
	}

	// Notify - From Name
	[WebMethod]
	public string GetNotifyFromName()
	{
		return this.GetSettings().NotifyFromName;
	}

	[WebMethod]
	public void UpdateNotifyFromName(string notifyFromName)
	{
		this.GetSettings().NotifyFromName = notifyFromName;
		this.SaveSettings();
	}

	// Notify - Host Name
	[WebMethod]
	public string GetNotifyHostName()
	{
		// Exposed as the host name but stored in NotifyConfirmHost.
		return this.GetSettings().NotifyConfirmHost;
	}

	[WebMethod]
	public void UpdateNotifyHostName(string notifyHostName)
	{
		this.GetSettings().NotifyConfirmHost = notifyHostName;
		this.SaveSettings();
	}

	// Notifications
	public IList<Notification> GetNotificationList()
	{
		// Not a web method; it wraps each stored notification in the serializable Notification
		// type, and GetNotifications turns the result into an array.
		List<Notification> _notifications = new List<Notification>();

		foreach (LANNEVEL.BrariZo.MailGateway.Notification _notification in GetSettings().Notifications)
		{
			_notifications.Add(new Notification(_notification));
		}

		return _notifications;
	}

	[WebMethod]
	public Notification[] GetNotifications()
	{
		IList<Notification> _list = GetNotificationList();
		// Web methods return arrays, so the list is copied into one of equal length; an empty
		// collection gives an empty array.
		Notification[] _array = new Notification[_list.Count];

		_list.CopyTo(_array, 0);

		return _array;
	}

	private LANNEVEL.BrariZo.MailGateway.Notification GetNotification(Guid id)
	{
		// Uses the collection's Guid indexer; callers treat a null result as "not found".
		return GetSettings().Notifications[id];
	}

	[WebMethod]
	public Notification GetNotificationDetails(Guid id)
	{
		LANNEVEL.BrariZo.MailGateway.Notification _notification = GetNotification(id);

		if (_notification != null)
		{
			return new Notification(_notification);
		}

		// Unknown ids are reported as ArgumentOutOfRangeException, the same error the update and
		// delete methods raise.
		throw new ArgumentOutOfRangeException("id", String.Format("Notification {0} does not exist", id));
	}

	[WebMethod]
	public Guid UpdateNotification(Notification notification)
	{
		LANNEVEL.BrariZo.MailGateway.Notification _notification = null;
		
		// Guid.Empty marks a new entry, which CreateNew supplies; any other id must already exist
		// or the call fails.
		if (notification.ID == Guid.Empty)
		{
			_notification = GetSettings().Notifications.CreateNew();
		}
		else
		{
			_notification = GetNotification(notification.ID);

			if (_notification == null)
			{
				throw new ArgumentOutOfRangeException("id", String.Format("Notification {0} does not exist", notification.ID));
			}
		}

		_notification.Enabled = notification.Enabled;
		_notification.Email = notification.EmailAddress;
		_notification.Newsgroup = notification.Newsgroup;
		_notification.MessageID = notification.MessageID;
		_notification.Subject = notification.Subject;

		if (notification.ID == Guid.Empty)
		{
			// Only new entries are added here; an existing one is already in the collection and
			// was changed in place.
			GetSettings().Notifications.Add(_notification);
		}

		this.SaveSettings();

		// For a new entry this is the ID from CreateNew, so the caller learns the key needed for
		// later edits.
		return _notification.ID;
	}

	[WebMethod]
	public void DeleteNotification(Guid id)
	{
		LANNEVEL.BrariZo.MailGateway.Notification _notification = GetNotification(id);

		if (_notification == null)
		{
			throw new ArgumentOutOfRangeException("id", String.Format("Notification {0} does not exist", id));
		}

		GetSettings().Notifications.Remove(_notification);
		this.SaveSettings();
	}

	/// <summary>
	/// Gets the endpoint list.
	/// </summary>
	public IList<IPEndpoint> GetEndpointList()
	{
		// Converts each TcpServer.EndPoint into the serializable IPEndpoint; unlike GetEndpoints
		// it makes no role check.
		List<IPEndpoint> _endpoints = new List<IPEndpoint>();

		foreach (LANNEVEL.Common.TcpServer.EndPoint _endpoint in GetSettings().EndPoints)
		{
			_endpoints.Add(new IPEndpoint(_endpoint));
		}

		return _endpoints;
	}

	/// <summary>
	/// Returns the list of endpoints that the mail gateway should host on.
	/// </summary>
	[WebMethod]
	public IPEndpoint[] GetEndpoints()
	{
		// Callers outside the host administrator role get null, not an empty array.
		if (!User.IsInRole("Host\0Administrators"))
		{
			return null;
		}

		IList<IPEndpoint> _list = GetEndpointList();
		IPEndpoint[] _array = new IPEndpoint[_list.Count];

		_list.CopyTo(_array, 0);

		return _array;
	}

	/// <summary>
	/// Updates the endpoints.
	/// </summary>
	/// <param name="endpoints">The endpoints.</param>
	[WebMethod]
	public void UpdateEndpoints(IPEndpoint[] endpoints)
	{
		if (!User.IsInRole("Host\0Administrators"))
		{
			return;
		}

		ServerEndPoint _settings = GetSettings();

		// The stored list is replaced wholesale: any endpoint missing from the argument is
		// dropped, and an empty array leaves the gateway with no endpoints.
		_settings.EndPoints.Clear();

		foreach (IPEndpoint _endpoint in endpoints)
		{
			try
			{
				// Validate the IP address
				System.Net.IPAddress.Parse(_endpoint.Address);

				_settings.EndPoints.Add(_endpoint.Address, _endpoint.Port, _endpoint.Ssl);
			}
			catch (FormatException)
			{
			}
		}

		this.SaveSettings();
	}

	// Mailing lists
	public IList<MailingList> GetMailingListList()
	{
		// Wraps each MailFeed as a MailingList for transport; GetMailingLists returns the same
		// data as an array.
		List<MailingList> _mailingLists = new List<MailingList>();

		foreach (LANNEVEL.BrariZo.MailGateway.MailFeed _mailFeed in GetSettings().Feeds)
		{
			_mailingLists.Add(new MailingList(_mailFeed));
		}

		return _mailingLists;
	}

	[WebMethod]
	public MailingList[] GetMailingLists()
	{
		IList<MailingList> _list = GetMailingListList();
		MailingList[] _array = new MailingList[_list.Count];

		_list.CopyTo(_array, 0);

		return _array;
	}

	private LANNEVEL.BrariZo.MailGateway.MailFeed GetMailFeed(Guid id)
	{
		return GetSettings().Feeds[id];
	}

	[WebMethod]
	public MailingList GetMailingListDetails(Guid id)
	{
		LANNEVEL.BrariZo.MailGateway.MailFeed _mailFeed = GetMailFeed(id);

		if (_mailFeed != null)
		{
			return new MailingList(_mailFeed);
		}

		throw new ArgumentOutOfRangeException("id", String.Format("Mailing list {0} does not exist", id));
	}

	/// <summary>
	/// Follows the same create-or-update scheme as UpdateNotification, using Feeds.CreateNew for
	/// Guid.Empty.
	/// </summary>
	[WebMethod]
	public Guid UpdateMailingList(MailingList mailingList)
	{
		LANNEVEL.BrariZo.MailGateway.MailFeed _mailFeed = null;

		if (mailingList.ID == Guid.Empty)
		{
			_mailFeed = GetSettings().Feeds.CreateNew();
		}
		else
		{
			_mailFeed = GetMailFeed(mailingList.ID);

			if (_mailFeed == null)
			{
				throw new ArgumentOutOfRangeException("id", String.Format("Mailing list {0} does not exist", mailingList.ID));
			}
		}

		_mailFeed.Enabled = mailingList.Enabled;
		_mailFeed.Name = mailingList.Name;
		_mailFeed.Newsgroup = mailingList.Newsgroup;
		// The transport name Internal maps to the feed's IsMailingList flag.
		_mailFeed.IsMailingList = mailingList.Internal;
		_mailFeed.SubjectTag = mailingList.SubjectTag;
		_mailFeed.RemoveSubjectTag = mailingList.RemoveSubjectTag;
		_mailFeed.MaxLogs = mailingList.MaxLogs;

		// Posting
		_mailFeed.SmtpReceiveAddress = mailingList.Posting.ReceiveAddress;
		// The posting section maps onto fields of the feed itself, not a nested object.
		_mailFeed.SubscriptionRequired = mailingList.Posting.SubscriptionRequired;
		_mailFeed.BypassAccessControl = mailingList.Posting.BypassAccessControl;

		// Pull feed
		_mailFeed.PullFeed.Server = mailingList.PullFeed.Server;
		_mailFeed.PullFeed.Port = mailingList.PullFeed.Port;
		_mailFeed.PullFeed.Username = mailingList.PullFeed.Username;
		_mailFeed.PullFeed.Interval = mailingList.PullFeed.Interval;

		// A null or empty password leaves the stored one unchanged, so a form that sends it blank
		// does not wipe it.
		if (!String.IsNullOrEmpty(mailingList.PullFeed.Password))
		{
			_mailFeed.PullFeed.Password = mailingList.PullFeed.Password;
		}

		// Push feed
		_mailFeed.SubscribeAddress = mailingList.PushFeed.SubscribeAddress;
		// Push settings live on the feed, while its subscribers live in feed.PushFeed, as the
		// subscriber methods use.
		_mailFeed.UnsubscribeAddress = mailingList.PushFeed.UnsubscribeAddress;
		_mailFeed.WelcomeMessage = mailingList.PushFeed.WelcomeMessage;
		_mailFeed.GoodbyeMessage = mailingList.PushFeed.GoodbyeMessage;
		_mailFeed.ReplyToList = mailingList.PushFeed.ReplyToList;

		if (mailingList.ID == Guid.Empty)
		{
			GetSettings().Feeds.Add(_mailFeed);
		}

		this.SaveSettings();

		return _mailFeed.ID;
	}

	[WebMethod]
	public void DeleteMailingList(Guid id)
	{
		LANNEVEL.BrariZo.MailGateway.MailFeed _mailFeed = GetMailFeed(id);

		if (_mailFeed == null)
		{
			throw new ArgumentOutOfRangeException("id", String.Format("Mailing list {0} does not exist", id));
		}

		GetSettings().Feeds.Remove(_mailFeed);
		this.SaveSettings();
	}

	public IList<Recipient> GetSubscriberList(Guid id, bool digest)
	{
		LANNEVEL.BrariZo.MailGateway.MailFeed _mailFeed = GetMailFeed(id);

		if (_mailFeed == null)
		{
			throw new ArgumentOutOfRangeException("id", String.Format("Mailing list {0} does not exist", id));
		}

		List<Recipient> _subscribers = new List<Recipient>();

		// digest selects DigestRecipients; otherwise the regular Recipients of the same feed are
		// returned.
		foreach (LANNEVEL.BrariZo.MailGateway.Recipient _recipient in (digest ? _mailFeed.PushFeed.DigestRecipients : _mailFeed.PushFeed.Recipients))
		{
			_subscribers.Add(new Recipient(_recipient));
		}

		return _subscribers;
	}

	[WebMethod]
	public Recipient[] GetSubscribers(Guid id, bool digest)
	{
		IList<Recipient> _list = GetSubscriberList(id, digest);
		Recipient[] _array = new Recipient[_list.Count];

		_list.CopyTo(_array, 0);

		return _array;
	}

	[WebMethod]
	public void Subscribe(Guid id, bool digest, string[] addresses)
	{
		LANNEVEL.BrariZo.MailGateway.MailFeed _mailFeed = GetMailFeed(id);

		if (_mailFeed == null)
		{
			throw new ArgumentOutOfRangeException("id", String.Format("Mailing list {0} does not exist", id));
		}

		// Subscribe and Unsubscribe share this choice, so digest and regular subscriptions are
		// managed separately.
		RecipientCollection _recipients = (digest ? _mailFeed.PushFeed.DigestRecipients : _mailFeed.PushFeed.Recipients);

		foreach (string strEmail in addresses)
		{
			try
			{
				// Each address is added on its own and any exception is swallowed, so one rejected
				// address does not stop the rest; settings are saved even if nothing was added.
				_recipients.Add(strEmail);
			}
			catch
			{
			}
		}

		this.SaveSettings();
	}

	[WebMethod]
	public void Unsubscribe(Guid id, bool digest, string[] addresses)
	{
		LANNEVEL.BrariZo.MailGateway.MailFeed _mailFeed = GetMailFeed(id);

		if (_mailFeed == null)
		{
			throw new ArgumentOutOfRangeException("id", String.Format("Mailing list {0} does not exist", id));
		}

		RecipientCollection _recipients = (digest ? _mailFeed.PushFeed.DigestRecipients : _mailFeed.PushFeed.Recipients);

		foreach (string strEmail in addresses)
		{
			try
			{
				// A failed removal is ignored whatever its cause, just as a failed add is in
				// Subscribe.
				_recipients.Remove(strEmail);
			}
			catch
			{
			}
		}

		this.SaveSettings();
	}
}

#region Map types to XML

/// <summary>
/// Serializable copy of a gateway notification, where EmailAddress maps to Email; the parameterless
/// constructor is what XmlSerializer uses to build instances from request data.
/// </summary>
public class Notification
{
	public Notification(LANNEVEL.BrariZo.MailGateway.Notification notification)
	{
		_oID = notification.ID;
		_bEnabled = notification.Enabled;
		_strEmailAddress = notification.Email;
		_strNewsgroup = notification.Newsgroup;
		_strMessageID = notification.MessageID;
		_strSubject = notification.Subject;
	}

	public Notification()
	{
	}

	private Guid _oID;
	private bool _bEnabled;
	private string _strEmailAddress;
	private string _strNewsgroup;
	private string _strMessageID;
	private string _strSubject;

	public Guid ID
	{
		get
		{
			return _oID;
		}

		set
		{
			_oID = value;
		}
	}

	public bool Enabled
	{
		get
		{
			return _bEnabled;
		}

		set
		{
			_bEnabled = value;
		}
	}

	public string EmailAddress
	{
		get
		{
			return _strEmailAddress;
		}

		set
		{
			_strEmailAddress = value;
		}
	}

	public string Newsgroup
	{
		get
		{
			return _strNewsgroup;
		}

		set
		{
			_strNewsgroup = value;
		}
	}

	public string MessageID
	{
		get
		{
			return _strMessageID;
		}

		set
		{
			_strMessageID = value;
		}
	}

	public string Subject
	{
		get
		{
			return _strSubject;
		}

		set
		{
			_strSubject = value;
		}
	}
}

/// <summary>
/// Transport form of a MailFeed, grouping its settings into Posting, PullFeed and PushFeed parts
/// that the feed constructor fills.
/// </summary>
public class MailingList
{
	public MailingList(LANNEVEL.BrariZo.MailGateway.MailFeed feed)
	{
		_oID = feed.ID;
		_bEnabled = feed.Enabled;
		_strName = feed.Name;
		_strNewsgroup = feed.Newsgroup;
		_bInternal = feed.IsMailingList;
		_strSubjectTag = feed.SubjectTag;
		_bRemoveSubjectTag = feed.RemoveSubjectTag;
		_iMaxLogs = feed.MaxLogs;
		_oPosting = new MailingListPosting(feed);
		// The pull section copies from feed.PullFeed, while the posting and push sections read the
		// feed directly.
		_oPullFeed = new MailingListPullFeed(feed.PullFeed);
		_oPushFeed = new MailingListPushFeed(feed);
	}

	public MailingList()
	{
		// Creating the nested parts here keeps Posting, PullFeed and PushFeed non-null when
		// incoming XML omits a section, which UpdateMailingList relies on as it reads them without
		// null checks.
		_oPosting = new MailingListPosting();
		_oPullFeed = new MailingListPullFeed();
		_oPushFeed = new MailingListPushFeed();
	}

	private Guid _oID;
	private bool _bEnabled;
	private string _strName;
	private string _strNewsgroup;
	private bool _bInternal;
	private string _strSubjectTag;
	private bool _bRemoveSubjectTag;
	private int _iMaxLogs;
	private MailingListPosting _oPosting;
	private MailingListPullFeed _oPullFeed;
	private MailingListPushFeed _oPushFeed;

	public Guid ID
	{
		get
		{
			return _oID;
		}

		set
		{
			_oID = value;
		}
	}

	public bool Enabled
	{
		get
		{
			return _bEnabled;
		}

		set
		{
			_bEnabled = value;
		}
	}

	public string Name
	{
		get
		{
			return _strName;
		}

		set
		{
			_strName = value;
		}
	}

	public string Newsgroup
	{
		get
		{
			return _strNewsgroup;
		}

		set
		{
			_strNewsgroup = value;
		}
	}

	public bool Internal
	{
		get
		{
			return _bInternal;
		}

		set
		{
			_bInternal = value;
		}
	}

	public string SubjectTag
	{
		get
		{
			return _strSubjectTag;
		}

		set
		{
			_strSubjectTag = value;
		}
	}

	public bool RemoveSubjectTag
	{
		get
		{
			return _bRemoveSubjectTag;
		}

		set
		{
			_bRemoveSubjectTag = value;
		}
	}

	public int MaxLogs
	{
		get
		{
			return _iMaxLogs;
		}

		set
		{
			_iMaxLogs = value;
		}
	}

	public MailingListPosting Posting
	{
		get
		{
			return _oPosting;
		}

		set
		{
			_oPosting = value;
		}
	}

	public MailingListPullFeed PullFeed
	{
		get
		{
			return _oPullFeed;
		}

		set
		{
			_oPullFeed = value;
		}
	}

	public MailingListPushFeed PushFeed
	{
		get
		{
			return _oPushFeed;
		}

		set
		{
			_oPushFeed = value;
		}
	}
}

/// <summary>
/// Posting section of a mailing list, holding the feed's receive address, subscription requirement
/// and access-control bypass flag.
/// </summary>
public class MailingListPosting
{
	public MailingListPosting(LANNEVEL.BrariZo.MailGateway.MailFeed feed)
	{
		_strReceiveAddress = feed.SmtpReceiveAddress;
		_bSubscriptionRequired = feed.SubscriptionRequired;
		_bBypassAccessControl = feed.BypassAccessControl;
	}

	public MailingListPosting()
	{
	}

	private string _strReceiveAddress;
	private bool _bSubscriptionRequired;
	private bool _bBypassAccessControl;

	public string ReceiveAddress
	{
		get
		{
			return _strReceiveAddress;
		}

		set
		{
			_strReceiveAddress = value;
		}
	}

	public bool SubscriptionRequired
	{
		get
		{
			return _bSubscriptionRequired;
		}

		set
		{
			_bSubscriptionRequired = value;
		}
	}

	public bool BypassAccessControl
	{
		get
		{
			return _bBypassAccessControl;
		}

		set
		{
			_bBypassAccessControl = value;
		}
	}
}

#endregion
