/*
 * This page's load handler is empty, so the class adds no behavior to the base Page.
 */
using System;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using LANNEVEL.BrariZo.Common;

public class Error_NoAccess : System.Web.UI.Page
{
	protected void Page_Load(object sender, EventArgs e)
	{

	}
}
