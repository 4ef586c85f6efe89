/*
 * Loads three signup settings from UsersService on first load: whether signups are enabled, a from
 * address and a from name. Saving writes all three back and returns to the users overview.
 */
using System;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using LANNEVEL.BrariZo.AccessControl;

namespace ServerAdmin.Users
{
    public class Signup : System.Web.UI.Page
    {
        protected System.Web.UI.WebControls.CheckBox EnableSignupsCheckBox;
        protected System.Web.UI.WebControls.TextBox FromAddressTextBox;
        protected System.Web.UI.WebControls.TextBox FromNameTextBox;
        protected System.Web.UI.WebControls.Button saveButton;

        protected void Page_Load(object sender, EventArgs e)
        {
            if (!Page.IsPostBack)
            {
                UsersService oService = new UsersService();

                EnableSignupsCheckBox.Checked = oService.GetSignupsEnabled();
                FromAddressTextBox.Text = oService.GetSignupFromAddress();
                FromNameTextBox.Text = oService.GetSignupFromName();
            }
        }

        protected void saveButton_Click(object sender, EventArgs e)
        {
            UsersService oService = new UsersService();

            // All three settings are written on every save, even those left unchanged.
            oService.SetSignupsEnabled(EnableSignupsCheckBox.Checked);

            oService.UpdateSignupFromAddress(FromAddressTextBox.Text);
            oService.UpdateSignupFromName(FromNameTextBox.Text);

            Response.Redirect(ResolveClientUrl("~/Users/Default.aspx"), true);
        }
    }
}
