/*
 * Shows a notice when the login has expired and shows the admin information panel only to local
 * requests.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;

public partial class login : System.Web.UI.Page
{
    protected void Page_Load(object sender, EventArgs e)
    {
        if (Request["BrariZoLoginExpired"] == "true")
        {
            // Expire the login expired cookie
            Response.Cookies["BrariZoLoginExpired"].Value = "false";
            // Setting the expiry date in the past makes the browser discard the cookie.
            Response.Cookies["BrariZoLoginExpired"].Expires = DateTime.Now.AddYears(-30);
            Reason.Text = "Your login has expired - please log in again.";
        }
        // Remote visitors never see the admin information panel.
        if (!Request.IsLocal)
        {
            AdminInformationPanel.Visible = false;
        }
    }
}
