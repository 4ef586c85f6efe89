/*
 * Lists blog feeds in a grid. Each row links to EditFeed.aspx, and cell edits and row deletions go
 * straight to BloggingService.
 */
using System;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;

public partial class Blogging_FeedList : Page
{
    protected void Page_Load(object sender, EventArgs e)
    {

    }

    protected void UltraWebGrid1_InitializeRow(object sender, Infragistics.WebUI.UltraWebGrid.RowEventArgs e)
    {
        if (e.Data == null)
            return;

        // Bound rows get a link that carries the feed's ID.
        e.Row.Cells.FromKey("Details").TargetURL = "EditFeed.aspx?id=" + ((BlogFeed) e.Data).ID.ToString();
        e.Row.Cells.FromKey("Details").Text = "Edit Feed";
    }

    protected void UltraWebGrid1_UpdateCell(object sender, Infragistics.WebUI.UltraWebGrid.CellEventArgs e)
    {
        BloggingService service = new BloggingService();

        // Each edited cell reloads the whole feed by its ID, applies that one cell through
        // ObjectBinder and saves the feed, so every cell edit costs a load and a save.
        Guid id = (Guid)e.Cell.Row.Cells.FromKey("ID").Value;
        BlogFeed feed = service.GetFeedDetails(id);
        ObjectBinder.ApplyUpdatedCell(feed, e);
        service.UpdateFeed(feed);
    }

    protected void UltraWebGrid1_DeleteRow(object sender, Infragistics.WebUI.UltraWebGrid.RowEventArgs e)
    {
        BloggingService service = new BloggingService();
        // The feed to delete is found from the row's ID cell.
        Guid id = (Guid) e.Row.Cells.FromKey("ID").Value;
        service.DeleteFeed(id);
    }
}
