/*
 * Edits one news feed, chosen by the Guid in the id query value: on first load an existing feed
 * fills the form, and Save copies the form back and stores it through the service. With no id the
 * page creates a feed, so the same save path handles both adding and editing.
 */
using System;
using Infragistics.WebUI.UltraWebGrid;
using LANNEVEL.BrariZo.Web.UI;

public partial class NewsFeeds_EditFeed : System.Web.UI.Page
{
	protected void Page_Load(object sender, EventArgs e)
	{

		if (!Page.IsPostBack)
		{
			Title = @"Add News Feed";
			string editFeedID = Request[@"id"];

			NewsFeedsService newsFeedsService = new NewsFeedsService();
			NewsFeed newsFeed = new NewsFeed();

			// An empty id means a new feed, so the form stays blank and the pull and push links,
			// which need an id, are hidden.
			if (!string.IsNullOrEmpty(editFeedID))
			{
				try
				{
					Guid feedGuid = new Guid(editFeedID);
					newsFeed = newsFeedsService.GetFeedDetails(feedGuid);

					Title = @"Edit News Feed";
					NameTextBox.Text = newsFeed.Name;
					ServerTextBox.Text = newsFeed.Server;
					PortTextBox.Text = newsFeed.Port.ToString();
					UsernameTextBox.Text = newsFeed.Username;
					PasswordTextBox.Text = newsFeed.Password;

					// Populate the URLs
					PullFeedHyperLink.NavigateUrl += @"?id=" + editFeedID;
					PushFeedHyperLink.NavigateUrl += @"?id=" + editFeedID;
				}
				catch (FormatException)
				{
					// An id that is not a valid Guid sends the user back to the feed list; passing
					// true ends the response here.
					Response.Redirect(ResolveClientUrl(@"~/NewsFeeds/Default.aspx"), true);
				}
			}
			else
			{
				SaveRequired.Visible = true;

				// Disable the links to pull and push list edit pages
				PullFeedHyperLink.Visible = false;
				PushFeedHyperLink.Visible = false;
			}
		}
	}

	protected void saveButton_Click(object sender, EventArgs e)
	{
		string editFeedID = Request[@"id"];

		NewsFeedsService newsFeedsService = new NewsFeedsService();

		NewsFeed newsFeed = new NewsFeed();
		if (string.IsNullOrEmpty(editFeedID))
		{
			// Only a new feed gets Enabled set; an existing feed keeps the state loaded from the
			// service.
			newsFeed.Enabled = true;
		}
		else
		{
			try
			{
				Guid feedGuid = new Guid(editFeedID);
				newsFeed = newsFeedsService.GetFeedDetails(feedGuid);
			}
			catch (FormatException)
			{
				Response.Redirect(ResolveClientUrl(@"~/NewsFeeds/Default.aspx"), true);
			}
		}

		newsFeed.Name = NameTextBox.Text;
		newsFeed.Server = ServerTextBox.Text;
		newsFeed.Port = int.Parse(PortTextBox.Text);
		newsFeed.Username = UsernameTextBox.Text;
		newsFeed.Password = PasswordTextBox.Text;

		newsFeedsService.UpdateFeed(newsFeed);

		Response.Redirect(ResolveClientUrl(@"~/NewsFeeds/Default.aspx"), true);
	}
}
