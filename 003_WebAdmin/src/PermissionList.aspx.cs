/*
 * Event handlers for the permission grid. Each bound row links to its edit page by ID. An edited
 * cell is applied to the permission reread by that ID and then saved, and a deleted row deletes
 * the permission. Rows are identified only by the Guid held in their ID cell.
 */
using System;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using Infragistics.WebUI.UltraWebGrid;
using WebAdmin;

public partial class Users_PermissionList : System.Web.UI.Page
{
    protected void Page_Load(object sender, EventArgs e)
    {

    }

    protected void UltraWebGrid1_InitializeRow(object sender, RowEventArgs e)
    {
        if (e.Data == null)
        {
            return;
        }

        // The link carries the Guid, so the edit page can load the same permission.
        e.Row.Cells.FromKey("Details").TargetURL = "EditPermission.aspx?id=" + ((PermissionDetails)e.Data).ID.ToString();
        e.Row.Cells.FromKey("Details").Text = "Edit Permission";
    }

    protected void UltraWebGrid1_UpdateCell(object sender, CellEventArgs e)
    {
        UsersService uService = new UsersService();
        Guid id = (Guid)e.Cell.Row.Cells.FromKey("ID").Value;
        PermissionDetails permission = uService.GetPermissionDetails(id);
        ObjectBinder.ApplyUpdatedCell(permission, e);
        uService.UpdatePermission(permission);
    }

    protected void UltraWebGrid1_DeleteRow(object sender, RowEventArgs e)
    {
        UsersService uService = new UsersService();
        Guid id = (Guid)e.Row.Cells.FromKey("ID").Value;
        uService.DeletePermission(id);
    }

    protected void UltraWebGrid1_InitializeBand(object sender, BandEventArgs e)
    {
        e.Band.ChildBandColumn = "dummy";
    }
}
