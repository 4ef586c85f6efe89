/*
 * Grid page for permissions. Each row gets a link to EditPermission.aspx carrying its ID, and cell
 * edits and row deletions are written back through UsersService.
 */
using System;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using LANNEVEL.BrariZo.Common;
using Infragistics.WebUI.UltraWebGrid;

public class Users_PermissionList : System.Web.UI.Page {
    protected System.Web.UI.WebControls.HyperLink HyperLink1;
    protected Infragistics.WebUI.UltraWebGrid.UltraWebGrid UltraWebGrid1;
    protected System.Web.UI.WebControls.ObjectDataSource ObjectDataSource1;

    protected void Page_Load(object sender, EventArgs e) {

    }
    protected void UltraWebGrid1_InitializeRow(object sender, RowEventArgs e) {
        // Rows without a bound data item get no edit link.
        if(e.Data == null) {
            return;
        }

        e.Row.Cells.FromKey("Details").TargetURL = "EditPermission.aspx?id=" + ((PermissionDetails) e.Data).ID.ToString();
        e.Row.Cells.FromKey("Details").Text = "Edit Permission";
    }
    protected void UltraWebGrid1_UpdateCell(object sender, CellEventArgs e) {
        // Reloads the stored details by the row's ID, applies only the edited cell, then saves the
        // whole object, so the other fields keep their stored values.
        UsersService s = new UsersService();
        Guid id = (Guid) e.Cell.Row.Cells.FromKey("ID").Value;        
        PermissionDetails details = s.GetPermissionDetails(id);
        ObjectBinder.ApplyUpdatedCell(details, e);
        s.UpdatePermission(details);
    }
    protected void UltraWebGrid1_DeleteRow(object sender, RowEventArgs e) {
        UsersService s = new UsersService();
        Guid id = (Guid) e.Row.Cells.FromKey("ID").Value;
        // Deletion needs only the Guid held in the row's "ID" cell.
        s.DeletePermission(id);
    }
    protected void UltraWebGrid1_InitializeBand(object sender, BandEventArgs e) {
        e.Band.ChildBandColumn = "dummy";
    }
}
