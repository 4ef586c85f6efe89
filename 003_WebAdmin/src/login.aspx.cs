/*
 * Login page code-behind that shows an expiry notice when flagged and hides the admin information
 * panel from non-local requests.
 */
using System;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;

public partial class login : System.Web.UI.Page
{
    protected void Page_Load(object sender, EventArgs e)
    {
        if (Request["BrariZoLoginExpired"] == "true")
        {
            Response.Cookies["BrariZoLoginExpired"].Value = "false";
            // An expiry date in the past makes the browser drop the cookie, so the flag is not
            // read again on later requests.
            Response.Cookies["BrariZoLoginExpired"].Expires = DateTime.Now.AddYears(-30);

            Reason.Text = "Your login has expired - please log in again."; 
        }

        if (!Request.IsLocal)
        {
            AdminInformationPanel.Visible = false;
        }
    }
}
