/*
 * Lists filters in a grid and writes inline edits and deletions straight through FilteringService,
 * with one service call per changed cell or deleted row. Each row also gets a link to the full
 * filter editor.
 */
using System;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using LANNEVEL.BrariZo.Filtering;
using Infragistics.WebUI.UltraWebGrid;

public class Filtering_Default : System.Web.UI.Page
{
    protected System.Web.UI.WebControls.HyperLink AddNewHyperLink;
    protected Infragistics.WebUI.UltraWebGrid.UltraWebGrid UltraWebGrid;
    protected LANNEVEL.BrariZo.Web.UI.ObjectDataSource ObjectDataSource;

    protected void Page_Load(object sender, EventArgs e)
    {
        System.Guid oGroupID = System.Guid.Empty;
        if (!IsPostBack)
        {
            // On first load only, the add link gets an id query value built from Guid.Empty,
            // appended to the link's own URL.
            AddNewHyperLink.NavigateUrl = AddNewHyperLink.NavigateUrl + "?id=" + oGroupID.ToString();
        }
    }

    protected void UltraWebGrid_InitializeRow(object sender, RowEventArgs e)
    {
        // Rows with no bound object get no link.
        if (e.Data == null)
        {
            return;
        }

        e.Row.Cells.FromKey("Details").TargetURL =
            "EditFilter.aspx?id=" + ((Filter) e.Data).ID.ToString();
        e.Row.Cells.FromKey("Details").Text = "Edit Filter";
    }

    protected void UltraWebGrid_UpdateCell(object sender, CellEventArgs e)
    {
        FilteringService oService = new FilteringService();

        Guid oFilterID = (Guid) e.Cell.Row.Cells.FromKey("ID").Value;
        // The filter is reloaded from the service and only the edited cell is applied, so its
        // other fields are saved as stored, not as the grid shows them.
        Filter oDetails = oService.GetFilterDetails(oFilterID);

        ObjectBinder.ApplyUpdatedCell(oDetails, e);

        oService.UpdateFilter(oDetails);
    }

    protected void UltraWebGrid_DeleteRow(object sender, RowEventArgs e)
    {
        FilteringService oService = new FilteringService();

        // The ID cell must hold a Guid for this cast.
        Guid oFilterID = (Guid) e.Row.Cells.FromKey("ID").Value;

        oService.DeleteFilter(oFilterID);
    }

    protected void UltraWebGrid_InitializeBand(object sender, BandEventArgs e)
    {
        e.Band.ChildBandColumn = "invalid";
    }
}
