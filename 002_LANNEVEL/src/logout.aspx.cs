/*
 * Every load of this page signs the user out of forms authentication.
 */
using System;
using System.Web.UI;
using System.Web.Security;

/// <summary>
/// Logout BrariZo Administration
/// </summary>
public partial class logout : System.Web.UI.Page
{
    protected void Page_Load(object sender, EventArgs e)
    {
        FormsAuthentication.SignOut();
    }
}
