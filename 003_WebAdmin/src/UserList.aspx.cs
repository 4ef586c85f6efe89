using System;
using Infragistics.WebUI.UltraWebGrid;
using LANNEVEL.BrariZo.AccessControl;
using WebAdmin;

public partial class Users_UserList : System.Web.UI.Page
{
    protected void Page_Load(object sender, EventArgs e)
    {
        // The checkbox toggles the IP address column in the browser without a postback.
        this.ShowHideIPAddress.Attributes.Add("onclick", "ShowHideIPAddress(this);");
    }

    protected void UltraWebGrid1_InitializeRow(object sender, RowEventArgs e)
    {
        // The add and template rows have no bound user, so they get no edit link.
        if (e.Data == null)
        {
            // Row is the add row or template row
            return;
        }

        e.Row.Cells.FromKey("Details").TargetURL
            = @"EditUser.aspx?id=" + ((User)e.Data).ID.ToString();
        e.Row.Cells.FromKey("Details").Text = @"Edit User";
    }

    /// <summary>
    /// One cell per call: the stored user is reloaded, the changed property applied, then saved
    /// back.
    /// </summary>
    protected void UltraWebGrid1_UpdateCell(object sender, CellEventArgs e)
    {
        // Create proxy service for accessing remote methods
        UsersService proxy = new UsersService();

        // Get identifier for record being updated
        Guid id = (Guid)e.Cell.Row.Cells.FromKey("ID").Value;

        // Get a live instance of the specified record
        User user = proxy.GetUserDetails(id);

        // Update the datarow property representing the specified cell
        LANNEVEL.BrariZo.Web.UI.ObjectBinder.ApplyUpdatedCell(user, e);

        // Send the data back to the server to save it in the database
        proxy.UpdateUser(user);
    }

    protected void UltraWebGrid1_DeleteRow(object sender, RowEventArgs e)
    {
        // Create proxy service for accessing remote methods
        UsersService proxy = new UsersService();

        Guid id = (Guid)e.Row.Cells.FromKey("ID").Value;

        proxy.DeleteUser(id);
    }
}
