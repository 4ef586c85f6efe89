/*
 * Code-behind for the no-access page; it runs no logic of its own.
 */
using System;
using System.Web.UI;
using System.Web.UI.WebControls;

public partial class Error_NoAccess : System.Web.UI.Page
{
    protected void Page_Load(object sender, EventArgs e)
    {

    }
}
