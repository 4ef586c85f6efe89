/*
 * Flat, settable copy of a blogging feed's settings for the admin pages, with one group of fields
 * for pulling posts from a source feed and one for pushing them to a blog. The mapping constructor
 * reads both sub-feeds of an MPN.BlogFeed. The empty constructor leaves every field at its
 * default, for callers that fill the properties one by one.
 */
using System;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using LANNEVEL.BrariZo.Expiry;
using MPN = LANNEVEL.BrariZo.Blogging;

public class BlogFeed
{
	private Guid _oID;
	private bool _bEnabled;
	private string _strName;
	private string _strNewsgroup;

	private string _strPullUrl;
	private MPN.BlogFeedFormat _ePullFormat;
	private int _iInterval;
	private bool _bUseTTL;
	private string _strPullUsername;
	private string _strPullPassword;

	private string _strPushUrl;
	private MPN.BlogFeedAPI _ePushFormat;
	private string _strBlogID;
	private string _strPushUsername;
	private string _strPushPassword;

	public BlogFeed()
	{
	}

	/// <summary>
	/// Both PullFeed and PushFeed are dereferenced, so neither can be null, and Url is read through
	/// a cast to MPN.Feed. Pull credentials come from the outer feed's Username and Password, while
	/// push credentials come from PushFeed, so the two pairs can differ.
	/// </summary>
	public BlogFeed(MPN.BlogFeed feed)
	{
		this._oID = feed.ID;
		this._bEnabled = feed.Enabled;
		this._strName = feed.Name;
		this._strNewsgroup = feed.Newsgroup;

		this._strPullUrl = ((MPN.Feed)feed.PullFeed).Url;
		this._ePullFormat = feed.PullFeed.Format;
		this._iInterval = feed.PullFeed.Interval;
		this._bUseTTL = feed.PullFeed.UseTTL;
		this._strPullUsername = feed.Username;
		this._strPullPassword = feed.Password;

		this._strPushUrl = ((MPN.Feed)feed.PushFeed).Url;
		this._ePushFormat = feed.PushFeed.Format;
		this._strBlogID = feed.PushFeed.BlogID;
		this._strPushUsername = feed.PushFeed.Username;
		this._strPushPassword = feed.PushFeed.Password;
	}

	public Guid ID
	{
		get { return this._oID; }
		set { this._oID = value; }
	}

	public bool Enabled
	{
		get { return this._bEnabled; }
		set { this._bEnabled = value; }
	}

	public string Name
	{
		get { return this._strName; }
		set { this._strName = value; }
	}

	public string Newsgroup
	{
		get { return this._strNewsgroup; }
		set { this._strNewsgroup = value; }
	}


	public string PullUrl
	{
		get { return this._strPullUrl; }
		set { this._strPullUrl = value; }
	}

	public MPN.BlogFeedFormat PullFormat
	{
		get { return this._ePullFormat; }
		set { this._ePullFormat = value; }
	}

	public int Interval
	{
		get { return this._iInterval; }
		set { this._iInterval = value; }
	}

	public bool UseTTL
	{
		get { return this._bUseTTL; }
		set { this._bUseTTL = value; }
	}

	public string PullUsername
	{
		get { return this._strPullUsername; }
		set { this._strPullUsername = value; }
	}

	public string PullPassword
	{
		get { return this._strPullPassword; }
		set { this._strPullPassword = value; }
	}


	public string PushUrl
	{
		get { return this._strPushUrl; }
		set { this._strPushUrl = value; }
	}

	public MPN.BlogFeedAPI PushFormat
	{
		get { return this._ePushFormat; }
		set { this._ePushFormat = value; }
	}

	public string BlogID
	{
		get { return this._strBlogID; }
		set { this._strBlogID = value; }
	}

	public string PushUsername
	{
		get { return this._strPushUsername; }
		set { this._strPushUsername = value; }
	}

	public string PushPassword
	{
		get { return this._strPushPassword; }
		set { this._strPushPassword = value; }
	}
}
