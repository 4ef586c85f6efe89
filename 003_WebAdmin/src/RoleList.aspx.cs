/*
 * Event handlers for the group grid. Bound rows link to their edit page by ID. An edited cell is
 * applied to the group reread by that ID and then saved, and a deleted row deletes the group. The
 * data source is handed a UsersService instance created here rather than building its own.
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

public partial class Users_RoleList : System.Web.UI.Page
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

        // Rows without bound data return above, so only data rows get the link.
        e.Row.Cells.FromKey("Details").TargetURL = "EditRole.aspx?id=" + ((Group)e.Data).ID.ToString();
        e.Row.Cells.FromKey("Details").Text = "Edit Group";
    }

    protected void UltraWebGrid1_UpdateCell(object sender, CellEventArgs e)
    {
        UsersService uService = new UsersService();
        Guid id = (Guid)e.Cell.Row.Cells.FromKey("ID").Value;
        Group user = uService.GetGroupDetails(id);
        ObjectBinder.ApplyUpdatedCell(user, e);
        uService.UpdateGroup(user);
    }

    protected void UltraWebGrid1_DeleteRow(object sender, RowEventArgs e)
    {
        UsersService uService = new UsersService();
        Guid id = (Guid)e.Row.Cells.FromKey("ID").Value;
        uService.DeleteGroup(id);
    }

    protected void ObjectDataSource1_ObjectCreating(object sender, ObjectDataSourceEventArgs e)
    {
        e.ObjectInstance = new UsersService();
    }
}
