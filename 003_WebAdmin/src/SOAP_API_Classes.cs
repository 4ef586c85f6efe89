using System;
using System.Collections.Generic;
using System.Web;
using System.Web.Services;
using Microsoft.Web.Services3;

using LANNEVEL.BrariZo.NewsFeeds;
using Wildmat = LANNEVEL.BrariZo.Common.Wildmat;

/// <summary>
/// Web service over the news-feeds module settings. Every per-feed method looks up the feed by GUID
/// and throws ArgumentOutOfRangeException when the feed, or the pull or push part it needs, is
/// absent.
/// </summary>
[WebService(Namespace="http://www.newsadmin.example/brarizo/webservices/host")]
[WebServiceBinding(ConformsTo=WsiProfiles.BasicProfile1_1)]
[Policy("ServicePolicy")]
public class NewsFeedsService : System.Web.Services.WebService
{
	#region================================================  CONSTRUCTOR

	/// <remarks/>
    public NewsFeedsService()
    {
	}

	#endregion

	#region====================================================  PUBLIC

	/// <summary>
	/// Gets the instance of the settings.
	/// </summary>
	/// <returns>The instance of the settings.</returns>
	private LANNEVEL.BrariZo.NewsFeeds.NewsFeedsSettings GetSettings()
	{
		// Returns the module's live settings object. Changes made to it take effect in memory, and
		// SaveSettings persists them.
		return (LANNEVEL.BrariZo.NewsFeeds.NewsFeedsSettings)LANNEVEL.BrariZo.Common.CoreService.Current.GetModuleSettings(typeof(LANNEVEL.BrariZo.NewsFeeds.NewsFeedsModule));
	}

	/// <summary>
	/// Saves the settings.
	/// </summary>
	private void SaveSettings()
	{
		LANNEVEL.BrariZo.Common.CoreService.Current.SaveSettings(typeof(LANNEVEL.BrariZo.NewsFeeds.NewsFeedsModule));
	}

	/// <summary>
	/// Gets the cross reference master value.
	/// </summary>
	/// <returns>Server used as the cross reference master for locating cross references.</returns>
	[WebMethod]
	public string GetXrefMaster()
	{
		return GetSettings().XrefMaster;
	}

	/// <summary>
	/// Sets the cross reference master.
	/// </summary>
	/// <param name="master">The cross refernece master server.</param>
	[WebMethod]
	public void SetXrefMaster(string master)
	{
		GetSettings().XrefMaster = master;
		SaveSettings();
	}

	/// <summary>
	/// Returns the list of feeds installed.
	/// </summary>
	/// <returns>List of feeds installed.</returns>
	public IList<NewsFeed> GetFeedList()
	{
		IList<NewsFeed> result = new List<NewsFeed>();

		foreach(LANNEVEL.BrariZo.NewsFeeds.NewsFeed feed in GetSettings().Feeds)
		{
			result.Add(new NewsFeed(feed));
		}

		return result;
	}

	/// <summary>
	/// Returns the list of feeds installed.
	/// </summary>
	/// <returns>List of feeds installed.</returns>
	[WebMethod]
	public NewsFeed[] GetFeeds()
	{
		IList<NewsFeed> feeds = GetFeedList();
		// Copies into an array because SOAP serialisation needs an array rather than an IList.
		NewsFeed[] results = new NewsFeed[feeds.Count];
		feeds.CopyTo(results, 0);
		return results;
	}

	/// <summary>
	/// Gets the feed by it's GUID.
	/// </summary>
	/// <param name="id">The feed's GUID.</param>
	/// <returns>The NewsFeed class specified.</returns>
	private LANNEVEL.BrariZo.NewsFeeds.NewsFeed GetFeed(Guid id)
	{
		return GetSettings().Feeds[id];
	}

	/// <summary>
	/// Gets the feed details.
	/// </summary>
	/// <param name="id">The feed's GUID.</param>
	/// <returns>The NewsFeed wrapper.</returns>
	[WebMethod]
	public NewsFeed GetFeedDetails(Guid id)
	{
		LANNEVEL.BrariZo.NewsFeeds.NewsFeed feed = GetFeed(id);
		if(feed == null)
			throw new ArgumentOutOfRangeException("id", String.Format("News feed '{0}' does not exist", id));

		return new NewsFeed(feed);
	}

	/// <summary>
	/// Updates a news feed.
	/// </summary>
	/// <param name="feed">The NewsFeed wrapper to update with.</param>
	/// <returns>The GUID of the feed.</returns>
	[WebMethod]
	public Guid UpdateFeed(NewsFeed feed)
	{
		LANNEVEL.BrariZo.NewsFeeds.NewsFeed instance;

		// Guid.Empty marks a new feed. Any other ID has to match an existing feed.
		if(feed.ID == Guid.Empty)
			instance = GetSettings().Feeds.CreateNew();
		else
		{
			instance = GetFeed(feed.ID);
			if(instance == null)
				throw new ArgumentOutOfRangeException("id", String.Format("News feed '{0}' does not exist", feed.ID));
			else if(instance.Enabled == true)
				instance.Stop();
		}

		instance.Name = feed.Name;
		instance.Enabled = feed.Enabled;
		instance.MaxLogs = feed.MaxLogs;
		instance.Server = feed.Server;
		instance.Port = feed.Port;
		instance.Username = feed.Username;
		instance.Password = feed.Password;

		// A new feed is added to the collection only once its fields are set, and before the
		// settings are saved.
		if(feed.ID == Guid.Empty)
			GetSettings().Feeds.Add(instance);

		SaveSettings();

		if(instance.Enabled == true)
			instance.Start();

		return instance.ID;
	}

	/// <summary>
	/// Determines whether the news feed has a pull feed or not.
	/// </summary>
	/// <param name="id">The feed's GUID.</param>
	/// <returns>True if the feed has a PullFeed object, False otherwise.</returns>
	[WebMethod]
	public bool HasPullFeed(Guid id)
	{
		LANNEVEL.BrariZo.NewsFeeds.NewsFeed feed = GetFeed(id);
		if(feed == null)
			throw new ArgumentOutOfRangeException("id", String.Format("News feed '{0}' does not exist", id));

		return (feed.PullFeed != null);
	}

	/// <summary>
	/// Gets the details of the pull feed for a news feed.
	/// </summary>
	/// <param name="id">The feed's GUID.</param>
	/// <returns>The PullFeed wrapper.</returns>
	[WebMethod]
	public PullFeed GetPullFeed(Guid id)
	{
		LANNEVEL.BrariZo.NewsFeeds.NewsFeed feed = GetFeed(id);
		if(feed == null)
			throw new ArgumentOutOfRangeException("id", String.Format("News feed '{0}' does not exist", id));

		// Reading a pull feed creates one on demand and starts a group-list refresh. As a result,
		// HasPullFeed returns true after the first call.
		if(feed.PullFeed == null)
		{
			feed.CreatePullFeed();
			RefreshPullFeedGroupList(id);
		}

		return new PullFeed(feed.PullFeed);
	}

	/// <summary>
	/// Updates a pull feed.
	/// </summary>
	/// <param name="id">The feed's GUID.</param>
	/// <param name="feed">The PullFeed wrapper to update with.</param>
	[WebMethod]
	public void UpdatePullFeed(Guid id, PullFeed feed)
	{
		LANNEVEL.BrariZo.NewsFeeds.NewsFeed instance = GetFeed(id);
		if(instance == null)
			throw new ArgumentOutOfRangeException("id", String.Format("News feed '{0}' does not exist", id));

		if(instance.PullFeed == null)
			throw new ArgumentOutOfRangeException("id", String.Format("News feed '{0}' does not have a pull feed", id));

		// The feed is stopped while its pull settings change, then restarted, so a running pull
		// does not see half-applied values.
		if(instance.Enabled == true)
			instance.Stop();

		instance.PullFeed.CheckExisting = feed.CheckExisting;
		instance.PullFeed.Interval = feed.Interval;
		instance.PullFeed.MaxAge = feed.MaxAge;
		instance.PullFeed.MaxOverwrites = feed.MaxOverwrites;
		instance.PullFeed.MaxTimeouts = feed.MaxTimeouts;
		instance.PullFeed.Method = feed.Method;
		instance.PullFeed.NewGroups = feed.NewGroups;

		// The wrapper's int array is copied into an ArrayList, which is the type the pull feed's
		// VirtualServers property takes.
		System.Collections.ArrayList virtualServers = new System.Collections.ArrayList();

		foreach(int virtualServerId in feed.VirtualServers)
		{
			virtualServers.Add(virtualServerId);
		}

		instance.PullFeed.VirtualServers = virtualServers;
		instance.PullFeed.WorkerCount = feed.WorkerCount;
		// Rebuilds the selected-group data from the current group flags once the settings are
		// applied.
		instance.PullFeed.CreateSelectedGroups(null);

		if(instance.Enabled == true)
			instance.Start();
	}

	/// <summary>
	/// Determines whether the news feed has a push feed or not.
	/// </summary>
	/// <param name="id">The feed's GUID.</param>
 	/// <returns>True if the feed has a PushFeed object, False otherwise.</returns>
	[WebMethod]
	public bool HasPushFeed(Guid id)
	{
		LANNEVEL.BrariZo.NewsFeeds.NewsFeed feed = GetFeed(id);
		if(feed == null)
			throw new ArgumentOutOfRangeException("id", String.Format("News feed '{0}' does not exist", id));

		return (feed.PushFeed != null);
	}

	/// <summary>
	/// Gets the details of the push feed for a news feed.
	/// </summary>
	/// <param name="id">The feed's GUID.</param>
	/// <returns>The PushFeed wrapper.</returns>
	[WebMethod]
	public PushFeed GetPushFeed(Guid id)
	{
		LANNEVEL.BrariZo.NewsFeeds.NewsFeed feed = GetFeed(id);
		if(feed == null)
			throw new ArgumentOutOfRangeException("id", String.Format("News feed '{0}' does not exist", id));

		// Like GetPullFeed, this creates the push feed on demand, but it starts no refresh.
		if(feed.PushFeed == null)
			feed.CreatePushFeed();

		return new PushFeed(feed.PushFeed);
	}

	/// <summary>
	/// Updates a push feed.
	/// </summary>
	/// <param name="id">The feed's GUID.</param>
	/// <param name="feed">The PushFeed wrapper to update with.</param>
	[WebMethod]
	public void UpdatePushFeed(Guid id, PushFeed feed)
	{
		LANNEVEL.BrariZo.NewsFeeds.NewsFeed instance = GetFeed(id);
		if(instance == null)
			throw new ArgumentOutOfRangeException("id", String.Format("News feed '{0}' does not exist", id));

		if(instance.PushFeed == null)
			throw new ArgumentOutOfRangeException("id", String.Format("News feed '{0}' does not have a push feed", id));

		if(instance.Enabled == true)
			instance.Stop();

		instance.PushFeed.KeepOriginalHeaders = feed.KeepOriginalHeaders;
		instance.PushFeed.Method = feed.Method;
		instance.PushFeed.NumberingServer = feed.NumberingServer;
		instance.PushFeed.Path = feed.Path;
		instance.PushFeed.RetryDelay = feed.RetryDelay;
		instance.PushFeed.RetryLimit = feed.RetryLimit;
		instance.PushFeed.Wildmat = feed.Wildmat;
		instance.PushFeed.WorkerCount = feed.WorkerCount;

		if(instance.Enabled == true)
			instance.Start();
	}

	/// <summary>
	/// Deletes the specified feed.
	/// </summary>
	/// <param name="id">The feed's GUID.</param>
	[WebMethod]
	public void DeleteFeed(Guid id)
	{
		LANNEVEL.BrariZo.NewsFeeds.NewsFeed feed = GetFeed(id);
		if(feed == null)
			throw new ArgumentOutOfRangeException("id", String.Format("News feed '{0}' does not exist", id));

		if(feed.Enabled == true)
			feed.Stop();
 
		GetSettings().Feeds.Remove(feed);
		SaveSettings();
	}

	/// <summary>
	/// Sent a refresh request for the list of groups for the given news feed.
	/// This will process in the background.
	/// </summary>
	/// <param name="id">The feed's GUID.</param>
	[WebMethod]
	public void RefreshPullFeedGroupList(Guid id)
	{
		LANNEVEL.BrariZo.NewsFeeds.NewsFeed feed = GetFeed(id);
		if(feed == null)
			throw new ArgumentOutOfRangeException("id", String.Format("News feed '{0}' does not exist", id));

		// Starts the refresh, which the summary above says runs in the background.
		// GetPullFeedRefreshProgress reports how it is going.
		feed.PullFeed.RefreshGroupList(null);
	}

	/// <summary>
	/// Gets the refresh progress for the given news feed.
	/// </summary>
	/// <param name="id">The feed's GUID.</param>
	[WebMethod]
	public string GetPullFeedRefreshProgress(Guid id)
	{
		LANNEVEL.BrariZo.NewsFeeds.NewsFeed feed = GetFeed(id);
		if(feed == null)
			throw new ArgumentOutOfRangeException("id", String.Format("News feed '{0}' does not exist", id));

		if(feed.PullFeed == null)
			throw new ArgumentOutOfRangeException("id", String.Format("News feed '{0}' does not have a pull feed", id));

		return feed.PullFeed.GetRefreshProgress();
	}

	/// <summary>
	/// Returns a list of the root heirarchies fomr the news feed.
	/// </summary>
	/// <param name="id">The news feed GUID.</param>
	/// <returns>List of the root heirarchies available from the news feed.</returns>
	[WebMethod]
	public PullFeedHeirarchy[] GetPullFeedRootHeirarchies(Guid id)
	{
		return GetPullFeedSubHeirarchies(id, null);
	}

	/// <summary>
	/// Returns a list of the sub heirarchies fomr the news feed.
	/// </summary>
	/// <param name="id">The news feed GUID.</param>
	/// <param name="parent">The parent group.</param>
	/// <returns>List of the sub heirarchies available from the news feed.</returns>
	[WebMethod]
	public PullFeedHeirarchy[] GetPullFeedSubHeirarchies(Guid id, string parent)
	{
		LANNEVEL.BrariZo.NewsFeeds.NewsFeed feed = GetFeed(id);
		if(feed == null)
			throw new ArgumentOutOfRangeException("id", String.Format("News feed '{0}' does not exist", id));

		if(feed.PullFeed == null)
			throw new ArgumentOutOfRangeException("id", String.Format("News feed '{0}' does not have a pull feed", id));

		List<PullFeedHeirarchy> groups = new List<PullFeedHeirarchy>();

		Wildmat wmParent = null;
		// A null or empty parent means the root level, so every group is kept.
		if(String.IsNullOrEmpty(parent) == false)
			wmParent = Wildmat.Compile(parent + ".*");

		foreach(LANNEVEL.Common.Collections.RemoteData data in feed.PullFeed.Groups.ToArray(new string[] { "Name", "Pull" }, LANNEVEL.Common.Collections.RemoteArrayMethod.EntireRow))
		{
			string strGroup = (string)((object[])data.Data)[0];
			bool bPull = (bool)((object[])data.Data)[1];

			if(wmParent == null || wmParent.Match(strGroup) == true)
				groups.Add(new PullFeedHeirarchy(strGroup, bPull));
		}

		int parentGroups = 0;
		if(String.IsNullOrEmpty(parent) == false)
			parentGroups = parent.Split('.').Length;

		String strLast = null;
		bool bLastLeaf = false;

		List<PullFeedHeirarchy> heirarchies = new List<PullFeedHeirarchy>();

		foreach(PullFeedHeirarchy group in groups)
		{
			string[] parts = group.Name.Split('.');
			string strGroup = parts[parentGroups];
			bool bIsLeaf = (parts.Length == parentGroups + 1);

			// Entries are merged only when they come one after another. Groups sharing a segment
			// therefore have to be adjacent in the group list to give a single entry. A leaf and a
			// branch with the same segment stay separate entries.
			if((strLast != strGroup) || (bLastLeaf != bIsLeaf))
			{
				string strParent = String.Empty;

				for(int i = 0; i <= parentGroups; i++)
				{
					if(i > 0)
						strParent += ".";

					strParent += parts[i];
				}

				if(bIsLeaf == false)
					strParent += ".*";

				// The Selected flag comes from the first group of each run, not from the whole
				// branch.
				heirarchies.Add(new PullFeedHeirarchy(strParent, group.Selected));

				strLast = strGroup;
				bLastLeaf = bIsLeaf;
			}
		}

		return heirarchies.ToArray();
	}

	/// <summary>
	/// Select the groups (or deselect) from a feed that match the given wildmat.
	/// You should refresh the group list for a feed before performing this option.
	/// </summary>
	/// <param name="id">The news feed GUID.</param>
	/// <param name="wildmat">The wildmat to use.</param>
	/// <param name="select">True to select, False to deselect.</param>
	[WebMethod]
	public void SelectPullFeedGroups(Guid id, string wildmat, bool select)
	{
		LANNEVEL.BrariZo.NewsFeeds.NewsFeed feed = GetFeed(id);
		if(feed == null)
			throw new ArgumentOutOfRangeException("id", String.Format("News feed '{0}' does not exist", id));

		if(feed.PullFeed == null)
			throw new ArgumentOutOfRangeException("id", String.Format("News feed '{0}' does not have a pull feed", id));

		Wildmat wm = LANNEVEL.BrariZo.Common.Wildmat.Compile(wildmat);

		foreach(LANNEVEL.Common.Collections.RemoteData data in feed.PullFeed.Groups.ToArray(new string[] { "Name", "Pull" }, LANNEVEL.Common.Collections.RemoteArrayMethod.EntireRow))
		{
			string strGroup = (string)((object[])data.Data)[0];
			bool bPull = (bool)((object[])data.Data)[1];

			// Only groups whose Pull flag differs from the requested state are matched and
			// changed.
			if(bPull != select)
			{
				if(wm.Match(strGroup) == true)
					feed.PullFeed.SelectGroup(strGroup, select);
			}
		}

		// Selected-group data is rebuilt only when groups are selected. Deselecting leaves it as
		// it was.
		if(select == true)
			feed.PullFeed.CreateSelectedGroups(null);

		SaveSettings();
	}

	/// <summary>
	/// Pulls all articles from the news feed.
	/// </summary>
	/// <param name="id">The news feed GUID.</param>
	/// <param name="newsgroup">The group to process, or null to process all.</param>
	[WebMethod]
	public void PullAllMessages(Guid id, string newsgroup)
	{
		LANNEVEL.BrariZo.NewsFeeds.NewsFeed feed = GetFeed(id);
		if(feed == null)
			throw new ArgumentOutOfRangeException("id", String.Format("News feed '{0}' does not exist", id));

		if(feed.PullFeed == null)
			throw new ArgumentOutOfRangeException("id", String.Format("News feed '{0}' does not have a pull feed", id));

		feed.PullFeed.PullAllArticles(newsgroup);

		SaveSettings();
	}

	/// <summary>
	/// Pulls now.
	/// </summary>
	/// <param name="id">The news fedd GUID.</param>
	[WebMethod]
	public void PullNow(Guid id)
	{
		LANNEVEL.BrariZo.NewsFeeds.NewsFeed feed = GetFeed(id);
		if(feed == null)
			throw new ArgumentOutOfRangeException("id", String.Format("News feed '{0}' does not exist", id));

		if(feed.PullFeed == null)
			throw new ArgumentOutOfRangeException("id", String.Format("News feed '{0}' does not have a pull feed", id));

		feed.PullFeed.PullNow();
	}

	/// <summary>
	/// Gets the status of the pull feed.
	/// </summary>
	/// <param name="id">The news fedd GUID.</param>
	/// <returns>The PullFeedStatus wrapper.</returns>
	[WebMethod]
	public PullFeedStatus GetPullFeedStatus(Guid id)
	{
		LANNEVEL.BrariZo.NewsFeeds.NewsFeed feed = GetFeed(id);
		if(feed == null)
			throw new ArgumentOutOfRangeException("id", String.Format("News feed '{0}' does not exist", id));

		if(feed.PullFeed == null)
			throw new ArgumentOutOfRangeException("id", String.Format("News feed '{0}' does not have a pull feed", id));

		return new PullFeedStatus(feed.PullFeed);
	}

	/// <summary>
	/// Pushes all articles to the news feed.
	/// </summary>
	/// <param name="id">The news fedd GUID.</param>
	[WebMethod]
	public void PushAllMessages(Guid id)
	{
		LANNEVEL.BrariZo.NewsFeeds.NewsFeed feed = GetFeed(id);
		if(feed == null)
			throw new ArgumentOutOfRangeException("id", String.Format("News feed '{0}' does not exist", id));

		if(feed.PushFeed == null)
			throw new ArgumentOutOfRangeException("id", String.Format("News feed '{0}' does not have a push feed", id));

		feed.PushFeed.PushAll();
	}

	/// <summary>
	/// Detects the name of the server.
	/// </summary>
	/// <param name="id">The news fedd GUID.</param>
	/// <returns>The name reported by that host.</returns>
	[WebMethod]
	public string DetectServerName(Guid id)
	{
		LANNEVEL.BrariZo.NewsFeeds.NewsFeed feed = GetFeed(id);
		if(feed == null)
			throw new ArgumentOutOfRangeException("id", String.Format("News feed '{0}' does not exist", id));

		if(feed.PushFeed == null)
			throw new ArgumentOutOfRangeException("id", String.Format("News feed '{0}' does not have a push feed", id));

		return feed.PushFeed.DetectServerName();
	}

	#endregion
}

/// <summary>
/// This is a SOAP-friendly wrapper for the NewsFeed class.
/// </summary>
public class NewsFeed
{
	#region====================================================  PRIVATE

	private Guid _oID;
	private bool _bEnabled;
	private string _strFriendlyName;
	private string _strHostName;
	private int _iPort;
	private string _strUsername;
	private string _strPassword;
 	private int _iMaxLogs;

	#endregion

	#region== CONSTRUCTORS ==

	/// <summary>
	/// Constructs an instance from a NewsFeed class.
	/// </summary>
	/// <param name="feed">The NewsFeed class to wrap.</param>
	public NewsFeed(LANNEVEL.BrariZo.NewsFeeds.NewsFeed feed)
	{
		this._oID = feed.ID;
		this._bEnabled = feed.Enabled;
		this._strFriendlyName = feed.Name;
		this._strHostName = feed.Server;
		this._iPort = feed.Port;
		this._strUsername = feed.Username;
		this._strPassword = feed.Password;
		this._iMaxLogs = feed.MaxLogs;
	}

	/// <summary>
	/// Contstructs an empty NewsFeed class.
	/// </summary>
	public NewsFeed()
	{
	}

	#endregion

	#region Properties

	/// <summary>
	/// The GUID of the feed.
	/// </summary>
	public Guid ID
	{
		get
		{
			return this._oID;
		}
		set
		{
			this._oID = value;
		}
	}

	/// <summary>
	/// True to enable the feed, False to disable.
	/// </summary>
	public Boolean Enabled
	{
		get
		{
			return this._bEnabled;
		}
		set
		{
			this._bEnabled = value;
		}
	}

	/// <summary>
	/// The friendly name of the feed.
	/// </summary>
	public String Name
	{
		get
		{
			return this._strFriendlyName;
		}
		set
		{
			this._strFriendlyName = value;
		}
	}

	/// <summary>
	/// The server hostname to connect to.
	/// </summary>
	public String Server
	{
		get
		{
			return this._strHostName;
		}
		set
		{
			this._strHostName = value;
		}
	}

	/// <summary>
	/// The port number to use to connect to the server.
	/// </summary>
	public Int32 Port
	{
		get
		{
			return this._iPort;
		}
		set
		{
			this._iPort = value;
		}
	}

	/// <summary>
	/// The username used to authenticate with the reamote host.
	/// </summary>
	public String Username
	{
		get
		{
			return this._strUsername;
		}
		set
		{
			this._strUsername = value;
		}
	}

	/// <summary>
	/// The password used to authenticate with the reamote host.
	/// </summary>
	public String Password
	{
		get
		{
			return this._strPassword;
		}
		set
		{
			this._strPassword = value;
		}
	}

	/// <summary>
	/// Number of logs to store.
	/// </summary>
	public Int32 MaxLogs
	{
		get
		{
			return this._iMaxLogs;
		}
		set
		{
			this._iMaxLogs = value;
		}
	}

	#endregion
}
