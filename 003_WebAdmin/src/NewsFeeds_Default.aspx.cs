/*
 * Page listing news feeds in a grid with inline editing and deleting, plus a box for the Xref
 * master setting. Each grid row gets links to the feed, pull-feed and push-feed editors keyed by
 * the feed ID. Every edited cell or deleted row is written through NewsFeedsService straight away.
 */
using System;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using Infragistics.WebUI.UltraWebGrid;
using LANNEVEL.BrariZo.Web.UI;

public partial class NewsFeeds_Default : System.Web.UI.Page
{
	protected void Page_Load(object sender, EventArgs e)
	{
		if (!this.Page.IsPostBack)
		{
			NewsFeedsService service = new NewsFeedsService();
			this.XrefMasterTextBox.Text = service.GetXrefMaster();
		}
	}

	protected void UltraWebGrid1_InitializeRow(object sender, Infragistics.WebUI.UltraWebGrid.RowEventArgs e)
	{
		// Rows with no bound NewsFeed get no links.
		if (e.Data == null)
		{
			return;
		}

		e.Row.Cells.FromKey("Details").TargetURL = "EditFeed.aspx?id=" + ((NewsFeed)e.Data).ID.ToString();
		e.Row.Cells.FromKey("Details").Text = "Edit Feed";
		e.Row.Cells.FromKey("PullFeed").TargetURL = "EditPullFeed.aspx?id=" + ((NewsFeed)e.Data).ID.ToString();
		e.Row.Cells.FromKey("PullFeed").Text = "Edit Pull Feed";
		e.Row.Cells.FromKey("PushFeed").TargetURL = "EditPushFeed.aspx?id=" + ((NewsFeed)e.Data).ID.ToString();
		e.Row.Cells.FromKey("PushFeed").Text = "Edit Push Feed";
	}

	protected void UltraWebGrid1_UpdateCell(object sender, Infragistics.WebUI.UltraWebGrid.CellEventArgs e)
	{
		NewsFeedsService service = new NewsFeedsService();

		// The feed is re-read from the service by the row's ID, so only the edited cell's value
		// changes before the whole feed is saved back.
		Guid id = (Guid)e.Cell.Row.Cells.FromKey("ID").Value;
		NewsFeed entity = service.GetFeedDetails(id);

		ObjectBinder.ApplyUpdatedCell(entity, e);

		service.UpdateFeed(entity);
	}

	protected void UltraWebGrid1_DeleteRow(object sender, Infragistics.WebUI.UltraWebGrid.RowEventArgs e)
	{
		NewsFeedsService service = new NewsFeedsService();

		// The row's ID cell must hold a Guid; deletion goes by that ID alone.
		Guid id = (Guid)e.Row.Cells.FromKey("ID").Value;
		service.DeleteFeed(id);
	}

	protected void saveButton_Click(object sender, EventArgs e)
	{
		NewsFeedsService service = new NewsFeedsService();
		service.SetXrefMaster(this.XrefMasterTextBox.Text);
	}
}
