/*
 * Edits the pull settings of one news feed, identified by the GUID in the "id" query value. The
 * first GET fills a newsgroup tree, the status line, the settings fields and a grid of virtual
 * servers from NewsFeedsService. Saving reads those controls back into a PullFeed, sends it with
 * UpdatePullFeed and returns to the feed list. Client script reaches the page through ASP.NET
 * callbacks: RaiseCallbackEvent stores an event name and an optional parameter, and
 * GetCallbackResult then acts on them and returns text. Tree branches fetch their children when
 * expanded.
 */
#region Using Directives

using System;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using System.Collections.Generic;
using Infragistics.WebUI.UltraWebGrid;
using Infragistics.WebUI.UltraWebNavigator;

using LANNEVEL.BrariZo.NewsFeeds;

#endregion

public class NewsFeeds_EditPullFeed : System.Web.UI.Page, System.Web.UI.ICallbackEventHandler
{
	/// <summary>
	/// Set only during the first GET, before GetPullFeed runs, so it records whether the pull feed
	/// existed beforehand. On postbacks and callbacks it keeps its default of false.
	/// </summary>
	private bool _bHasPullFeed = false;
	/// <summary>
	/// Filled by RaiseCallbackEvent and read by GetCallbackResult, which ASP.NET calls in that
	/// order within one callback request; the parameter stays null when the argument has no tab.
	/// </summary>
	private string _strCallbackEvent;
	private string _strCallbackParameter;
	
	#region UI declarations

	protected Infragistics.WebUI.UltraWebNavigator.UltraWebTree NewsgroupsWebTree;
	protected System.Web.UI.WebControls.Button RefreshButton;
	protected System.Web.UI.WebControls.Button PullAllMessagesButton;
	protected System.Web.UI.WebControls.Literal StatusLiteral;
	protected System.Web.UI.WebControls.Button PullNowButton;
	protected System.Web.UI.WebControls.Button RefreshStatusButton;
	protected System.Web.UI.WebControls.TextBox IntervalTextBox;
	protected System.Web.UI.WebControls.RequiredFieldValidator RequiredFieldValidator;
	protected System.Web.UI.WebControls.RegularExpressionValidator RegularExpressionValidator;
	protected System.Web.UI.WebControls.RadioButton EntireArticleRadioButton;
	protected System.Web.UI.WebControls.RadioButton OverviewOnlyRadioButton;
	protected System.Web.UI.WebControls.RadioButton HeadersOnlyRadioButton;
	protected System.Web.UI.WebControls.RadioButton HeadersAndOverviewRadioButton;
	protected System.Web.UI.WebControls.CheckBox CheckExistingCheckBox;
	protected System.Web.UI.WebControls.CheckBox UseMaxAgeCheckBox;
	protected System.Web.UI.WebControls.TextBox MaxAgeTextBox;
	protected System.Web.UI.WebControls.RequiredFieldValidator RequiredFieldValidator1;
	protected System.Web.UI.WebControls.RegularExpressionValidator RegularExpressionValidator1;
	protected System.Web.UI.WebControls.TextBox WorkerCountTextBox;
	protected System.Web.UI.WebControls.TextBox MaxOverwritesTextBox;
	protected System.Web.UI.WebControls.TextBox MaxTimeoutsTextBox;
	protected Infragistics.WebUI.UltraWebGrid.UltraWebGrid VirtualServersWebGrid;
	protected System.Web.UI.WebControls.Button saveButton;

	#endregion

	#region Page Events

	protected void Page_Load(object sender, EventArgs e)
	{
		if(!Page.IsPostBack == true)
		{
			String strID = Request["id"];
			NewsFeedsService service = new NewsFeedsService();
			VirtualServerService virtualServerService = new VirtualServerService();

			if(String.IsNullOrEmpty(strID) == false)
			{
				try
				{
					Guid oID;

					oID = new Guid(strID);

					// Must run before GetPullFeed, because GetPullFeed creates a missing pull feed
					// and starts a group-list refresh, after which HasPullFeed would return true.
					_bHasPullFeed = service.HasPullFeed(oID);

					PullFeed feed = service.GetPullFeed(oID);

					foreach(PullFeedHeirarchy heirarchy in service.GetPullFeedRootHeirarchies(oID))
					{
						Node node = NewsgroupsWebTree.Nodes.Add(heirarchy.ShortName);
						node.DataPath = heirarchy.Name;
						node.DataKey = heirarchy.Name;
						node.Checked = heirarchy.Selected;
						// Only non-group entries get an expander, so expanding one raises
						// NewsgroupsWebTree_DemandLoad to fetch its children.
						if(heirarchy.IsGroup == false)
							node.ShowExpand = true;
					}

					PullFeedStatus status =	service.GetPullFeedStatus(oID);
					StatusLiteral.Text = GetStatusString(status);

					IntervalTextBox.Text = feed.Interval.ToString();

					switch(feed.Method)
					{
						case LANNEVEL.BrariZo.NewsFeeds.PullFeed.PullMethod.EntireArticle:
							EntireArticleRadioButton.Checked = true;
							break;
						case LANNEVEL.BrariZo.NewsFeeds.PullFeed.PullMethod.OverviewOnly:
							OverviewOnlyRadioButton.Checked = true;
							break;
						case LANNEVEL.BrariZo.NewsFeeds.PullFeed.PullMethod.HeadersOnly:
							HeadersOnlyRadioButton.Checked = true;
							break;
						case LANNEVEL.BrariZo.NewsFeeds.PullFeed.PullMethod.HeadersAndOverview:
							HeadersAndOverviewRadioButton.Checked = true;
							break;
					}
					CheckExistingCheckBox.Checked = feed.CheckExisting;
					// A MaxAge of 0 leaves the check box unticked and the text box empty;
					// saveButton_Click writes 0 back when the box is unticked, so the value
					// round-trips.
					if(feed.MaxAge > 0)
					{
						UseMaxAgeCheckBox.Checked = true;
						MaxAgeTextBox.Text = feed.MaxAge.ToString();
					}

					WorkerCountTextBox.Text = feed.WorkerCount.ToString();
					MaxOverwritesTextBox.Text = feed.MaxOverwrites.ToString();
					MaxTimeoutsTextBox.Text = feed.MaxTimeouts.ToString();

					foreach(VirtualServer virtualServer in virtualServerService.GetVirtualServers())
					{
						UltraGridRow row = new UltraGridRow(true);
						UltraGridCell cellID = new UltraGridCell();

						// The cell keys "ID" and "Selected" are the ones saveButton_Click looks up
						// with FromKey, so renaming one here breaks saving.
						cellID.Key = "ID";
						cellID.Value = virtualServer.ID;

						row.Cells.Add(cellID);

						UltraGridCell cellSelected = new UltraGridCell();

						cellSelected.Key = "Selected";
						// True when the server's ID appears anywhere in the feed's VirtualServers;
						// with VirtualServers {1, 3}, the row for server 3 is ticked and the row
						// for server 2 is not.
						cellSelected.Value = (Array.IndexOf(feed.VirtualServers, virtualServer.ID) != -1);

						row.Cells.Add(cellSelected);

						UltraGridCell cellName = new UltraGridCell();

						cellName.Key = "Name";
						cellName.Value = virtualServer.Name;

						row.Cells.Add(cellName);

						VirtualServersWebGrid.Rows.Add(row);
					}
				}
				catch(FormatException)
				{
					// Only a malformed GUID lands here; the true argument ends the response so
					// nothing further renders.
					Response.Redirect(ResolveClientUrl("~/NewsFeeds/Default.aspx"), true);
				}
			}
			else
				Response.Redirect(ResolveClientUrl("~/NewsFeeds/Default.aspx"), true);
		}
	}

	#endregion

	#region Properties

	protected bool ForceRefresh
	{
		get
		{
			// True when the first load found no pull feed before one was created; because the
			// field is false outside the first GET, this is also true on postbacks.
			return (_bHasPullFeed == false);
		}
	}

	#endregion

	#region Private Methods

	private String GetStatusString(PullFeedStatus status)
	{
		// Checks run in order, so an active pull wins over a disabled flag. NextPull uses
		// DateTime.MaxValue and MinValue as markers for "not started" and "initializing".
		// Otherwise the minutes left are rounded to a whole number: a NextPull 12.6 minutes away
		// gives "Next pull in 13 minutes", and a time already past gives a negative count.
		if(status.Pulling == true)
			return "Downloading new messages...";
		else if(status.Enabled == false)
			return "Disabled.";
		else if(status.NextPull == DateTime.MaxValue)
			return "Not started.";
		else if(status.NextPull == DateTime.MinValue)
			return "Initializing...";
		else
			return "Waiting... Next pull in " + (status.NextPull - DateTime.Now).TotalMinutes.ToString("0") + " minutes";
 	}

	#endregion

	#region ICallbackHandler Members

	string System.Web.UI.ICallbackEventHandler.GetCallbackResult()
	{
		String strID = Request["id"];
		NewsFeedsService service = new NewsFeedsService();

		if(String.IsNullOrEmpty(strID) == false)
		{
			try
			{
				Guid oID;

				oID = new Guid(strID);

				// Refresh starts a group-list refresh and returns its progress straight away, so
				// the reply already carries progress text.
				if(_strCallbackEvent == "Refresh")
				{
					service.RefreshPullFeedGroupList(oID);
					return service.GetPullFeedRefreshProgress(oID);
				}
				else if(_strCallbackEvent == "SelectGroup")
					service.SelectPullFeedGroups(oID, _strCallbackParameter, true);
				else if(_strCallbackEvent == "DeselectGroup")
					service.SelectPullFeedGroups(oID, _strCallbackParameter, false);
				else if(_strCallbackEvent == "PullAllMessages")
					service.PullAllMessages(oID, _strCallbackParameter);
				else if(_strCallbackEvent == "GetRefreshProgress")
					return service.GetPullFeedRefreshProgress(oID);
				else if(_strCallbackEvent == "PullNow" || _strCallbackEvent == "RefreshStatus")
				{
					// PullNow refuses a disabled feed with a message. Otherwise it triggers a pull
					// and, like RefreshStatus, returns the freshly read status line.
					if(_strCallbackEvent == "PullNow")
					{
						if(service.GetFeedDetails(oID).Enabled == false)
							return "Feed is disabled - enable feed first.";
						else
							service.PullNow(oID);
					}

					PullFeedStatus status =	service.GetPullFeedStatus(oID);

					return GetStatusString(status);
				}
			}
			catch (FormatException)
			{
			}
		}

		// Reached for SelectGroup, DeselectGroup, PullAllMessages, unknown events, a missing id or
		// a malformed GUID; each of these replies with an empty string.
		return String.Empty;
	}

	void System.Web.UI.ICallbackEventHandler.RaiseCallbackEvent(string eventArgument)
	{
		// Only the first tab splits: "SelectGroup\tcomp.*" gives event SelectGroup and parameter
		// "comp.*", and any later tabs stay in the parameter.
		int index = eventArgument.IndexOf('\t');
		if(index == -1)
			_strCallbackEvent = eventArgument;
		else
		{
			_strCallbackEvent = eventArgument.Substring(0, index);
			_strCallbackParameter = eventArgument.Substring(index + 1);
		}
	}

	#endregion

	#region Webtree Events
	
	protected void NewsgroupsWebTree_DemandLoad(object sender, Infragistics.WebUI.UltraWebNavigator.WebTreeNodeEventArgs e)
	{
		String strID = Request["id"];
		String strStem = e.Node.DataPath;
		NewsFeedsService service = new NewsFeedsService();

		// Branch paths end in a two-character suffix such as ".*". Cutting it turns "comp.lang.*"
		// into the stem "comp.lang", whose sub-hierarchies are then listed under the expanded
		// node.
		strStem = strStem.Substring(0, strStem.Length - 2);

		if(String.IsNullOrEmpty(strID) == false)
		{
			try
			{
				Guid oID;

				oID = new Guid(strID);

				foreach(PullFeedHeirarchy heirarchy in service.GetPullFeedSubHeirarchies(oID, strStem))
				{
					Node node = e.Node.Nodes.Add(heirarchy.ShortName);
					node.DataPath = heirarchy.Name;
					node.DataKey = heirarchy.Name;
					node.Checked = heirarchy.Selected;
					if(heirarchy.IsGroup == false)
						node.ShowExpand = true;
				}
			}
			catch(FormatException)
			{
			}
		}
	}
	#endregion

	#region Button Events

	/// <summary>
	/// Each text box goes through int.Parse. A non-numeric value throws FormatException, the catch
	/// shows a message in the status line, nothing is saved, and the page stays so the edits are
	/// kept. Otherwise the page redirects to the list.
	/// </summary>
	protected void saveButton_Click(object sender, EventArgs e)
	{
		String strID = Request["id"];
		NewsFeedsService service = new NewsFeedsService();

		if(String.IsNullOrEmpty(strID) == false)
		{
			try
			{
				Guid oID;

				oID = new Guid(strID);

				PullFeed feed = service.GetPullFeed(oID);

				// Parsing happens before any value is sent to the service, so one bad field stops
				// the whole update.
				feed.Interval = int.Parse(IntervalTextBox.Text);

				if(EntireArticleRadioButton.Checked == true)
					feed.Method = LANNEVEL.BrariZo.NewsFeeds.PullFeed.PullMethod.EntireArticle;
				else if(OverviewOnlyRadioButton.Checked == true)
					feed.Method = LANNEVEL.BrariZo.NewsFeeds.PullFeed.PullMethod.OverviewOnly;
				else if(HeadersOnlyRadioButton.Checked == true)
					feed.Method = LANNEVEL.BrariZo.NewsFeeds.PullFeed.PullMethod.HeadersOnly;
				else if(HeadersAndOverviewRadioButton.Checked == true)
					feed.Method = LANNEVEL.BrariZo.NewsFeeds.PullFeed.PullMethod.HeadersAndOverview;

				feed.CheckExisting = CheckExistingCheckBox.Checked;
				if(UseMaxAgeCheckBox.Checked == true)
					feed.MaxAge = int.Parse(MaxAgeTextBox.Text);
				else
					feed.MaxAge = 0;
				feed.WorkerCount = int.Parse(WorkerCountTextBox.Text);
				feed.MaxOverwrites = int.Parse(MaxOverwritesTextBox.Text);
				feed.MaxTimeouts = int.Parse(MaxTimeoutsTextBox.Text);

				// The list is rebuilt from the grid's Selected cells as posted, so unticking every
				// row saves an empty array.
				List<int> virtualServerList = new List<int>();
				foreach(UltraGridRow row in VirtualServersWebGrid.Rows)
				{
					bool bSelected = Convert.ToBoolean(row.Cells.FromKey("Selected").Value);
					if(bSelected == true)
					{
						virtualServerList.Add(Convert.ToInt32(row.Cells.FromKey("ID").Value));
					}
				}
				feed.VirtualServers = virtualServerList.ToArray();

				service.UpdatePullFeed(oID, feed);
			}
			catch(FormatException)
			{
				StatusLiteral.Text = "Settings not saved: please enter whole numbers in the numeric fields.";
				return;
			}
		}

		// Also reached when id is missing, in which case nothing is saved.
		Response.Redirect("~/NewsFeeds/Default.aspx", true);
	}

	#endregion
}
