/*
 * Admin page for sign-up moderation. It shows and saves whether new sign-ups need moderation and
 * who moderates them, and it approves or rejects the pending users listed in the grid. Each action
 * goes through a new UsersService. Save, approve and reject all end by redirecting to the users
 * home page.
 */
using System;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using Infragistics.WebUI.UltraWebGrid;

public class Users_ModeratedUserList : System.Web.UI.Page {
    protected System.Web.UI.WebControls.CheckBox ModerateSignupRequestsCheckBox;
    protected System.Web.UI.WebControls.TextBox SignupModeratorAddressTextBox;
    protected System.Web.UI.WebControls.Button saveButton;
    protected Infragistics.WebUI.UltraWebGrid.UltraWebGrid UltraWebGrid1;
    protected LANNEVEL.BrariZo.Web.UI.ObjectDataSource ObjectDataSource1;
    protected System.Web.UI.WebControls.Button ApproveButton;
    protected System.Web.UI.WebControls.Button RejectButton;

    protected void Page_Load(object sender, EventArgs e) {
        // Stored options are read only on the first request, so a postback does not overwrite the
        // values the user has just edited.
        if(!Page.IsPostBack) {
            //Load stored options
            UsersService s = new UsersService();
            ModerateSignupRequestsCheckBox.Checked = s.GetSignupRequiresModeration();
            SignupModeratorAddressTextBox.Text = s.GetSignupModeratorAddress();
        }
    }

    protected void UltraWebGrid1_DeleteRow(object sender, RowEventArgs e) {
        UsersService s = new UsersService();
        // Deleting a grid row rejects that pending user. The row's "ID" cell must hold a Guid, or
        // the cast throws.
        Guid id = (Guid) e.Row.Cells.FromKey("ID").Value;
        s.RejectModeratedUser(id);
    }

    protected void saveButton_Click(object sender, EventArgs e) {
        UsersService s = new UsersService();
        s.UpdateSignupRequiresModeration(ModerateSignupRequestsCheckBox.Checked);
        s.UpdateSignupModeratorAddress(SignupModeratorAddressTextBox.Text);
        Response.Redirect(ResolveClientUrl("~/Users/Default.aspx"));
    }
    protected void approveButton_Click(object sender, EventArgs e) {
        UsersService s = new UsersService();
        // Only the first selected row is approved, because the loop breaks after it. With no row
        // selected, nothing is approved but the redirect still happens.
        foreach(Infragistics.WebUI.UltraWebGrid.UltraGridRow row in UltraWebGrid1.Rows) {
            if(row.Selected) {
                Guid id = (Guid) row.Cells.FromKey("ID").Value;
                s.ApproveModeratedUser(id);
                break;
            }
        }
        Response.Redirect(ResolveClientUrl("~/Users/Default.aspx"));
    }
    protected void rejectButton_Click(object sender, EventArgs e) {
        UsersService s = new UsersService();
        foreach(Infragistics.WebUI.UltraWebGrid.UltraGridRow row in UltraWebGrid1.Rows) {
            // As with approve, only the first selected row is rejected.
            if(row.Selected) {
                Guid id = (Guid)row.Cells.FromKey("ID").Value;
                s.RejectModeratedUser(id);
                break;
            }
        }
        Response.Redirect(ResolveClientUrl("~/Users/Default.aspx"));
    }
}
