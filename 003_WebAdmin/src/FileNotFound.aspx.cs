/*
 * Code-behind for the file-not-found error page; Page_Load does nothing, so the markup alone
 * renders it.
 */
using System;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;

public class Error_FileNotFound : System.Web.UI.Page
{
	protected void Page_Load(object sender, EventArgs e)
	{

	}
}
