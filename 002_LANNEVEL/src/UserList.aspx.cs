/*
 * Lists users in a grid with search boxes, and wires a checkbox's onclick to the client function
 * ShowHideIPAddress. Each bound row gets an "Edit User" link to EditUser.aspx carrying the user's
 * ID. A cell edit reloads the user by the row's ID, applies the changed cell through
 * ObjectBinder.ApplyUpdatedCell and saves the user. A deleted row deletes the user by ID, and a
 * page change rebinds the grid.
 */
using System;
using System.Web.UI;
using System.Web.UI.WebControls;
using Infragistics.WebUI.UltraWebGrid;
using LANNEVEL.BrariZo.Common;
using LANNEVEL.BrariZo.Web.UI;

public class Users_UserList : System.Web.UI.Page
{
    protected HyperLink HyperLink1;
    protected TextBox UsernameTextBox;
    protected TextBox EmailAddressTextBox;
    protected Button SearchButton;
    protected CheckBox ShowHideIPAddress;
    protected UltraWebGrid UltraWebGrid1;
    protected LANNEVEL.BrariZo.Web.UI.ObjectDataSource ObjectDataSource1;
    protected void Page_Load(object sender, EventArgs e)
    {
        ShowHideIPAddress.Attributes.Add("onclick", "ShowHideIPAddress(this);");
    }
    protected void UltraWebGrid1_InitializeRow(object sender, RowEventArgs e)
    {
        if (e.Data == null)
        {
            return;
        }

        e.Row.Cells.FromKey("Details").TargetURL = "EditUser.aspx?id=" + ((User)e.Data).ID.ToString();
        e.Row.Cells.FromKey("Details").Text = "Edit User";
    }
    protected void UltraWebGrid1_UpdateCell(object sender, CellEventArgs e)
    {
        UsersService service = new UsersService();
        Guid id = (Guid)e.Cell.Row.Cells.FromKey("ID").Value;
        // The user is reloaded by the row's ID cell, so the update starts from the stored record
        // rather than from the grid alone.
        User user = service.GetUserDetails(id);

        ObjectBinder.ApplyUpdatedCell(user, e);

        service.UpdateUser(user);
    }
    protected void UltraWebGrid1_DeleteRow(object sender, RowEventArgs e)
    {
        UsersService service = new UsersService();
        Guid id = (Guid)e.Row.Cells.FromKey("ID").Value;
        service.DeleteUser(id);
    }
    protected void UltraWebGrid1_PageIndexChanged(object sender, PageEventArgs e)
    {
        UltraWebGrid1.DataBind();
    }
}
