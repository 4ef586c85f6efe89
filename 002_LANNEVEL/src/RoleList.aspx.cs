/*
 * Lists user groups in a grid. Each row links to its group editor, and inline cell edits and row
 * deletions are written through UsersService as they happen. The ObjectCreating handler supplies
 * the data source's object.
 */
using System;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using LANNEVEL.BrariZo.AccessControl;
using Infragistics.WebUI.UltraWebGrid;

public class Users_RoleList : System.Web.UI.Page
{
    protected System.Web.UI.WebControls.HyperLink HyperLink1;
    protected Infragistics.WebUI.UltraWebGrid.UltraWebGrid UltraWebGrid1;
    protected LANNEVEL.BrariZo.Web.UI.ObjectDataSource ObjectDataSource;

    protected void Page_Load(object sender, EventArgs e)
    {
    }

    protected void UltraWebGrid1_InitializeRow(object sender, RowEventArgs e)
    {
        if (e.Data == null)
        {
            return;
        }

        // Each row's Details cell links to the editor, with the group's ID in the query string.
        e.Row.Cells.FromKey("Details").TargetURL =
            "EditRole.aspx?id=" + ((Group) e.Data).ID.ToString();
        e.Row.Cells.FromKey("Details").Text = "Edit User Group";
    }

    protected void UltraWebGrid1_UpdateCell(object sender, CellEventArgs e)
    {
        UsersService oService = new UsersService();

        Guid oGroupID = (Guid) e.Cell.Row.Cells.FromKey("ID").Value;
        // Reloading the group and applying only the changed cell keeps every other stored field as
        // it is.
        Group oDetails = oService.GetGroupDetails(oGroupID);

        ObjectBinder.ApplyUpdatedCell(oDetails, e);

        oService.UpdateGroup(oDetails);
    }

    protected void UltraWebGrid1_DeleteRow(object sender, RowEventArgs e)
    {
        UsersService oService = new UsersService();

        Guid oGroupID = (Guid) e.Row.Cells.FromKey("ID").Value;

        // Deletion goes straight to the service by ID.
        oService.DeleteGroup(oGroupID);
    }

    protected void ObjectDataSource1_ObjectCreating(object sender,
        System.Web.UI.WebControls.ObjectDataSourceEventArgs e)
    {
        // This is done in this manner because ObjectDataSource
        // doesn't support constructors with args using implicit binding
        e.ObjectInstance = new UsersService();
    }
}
