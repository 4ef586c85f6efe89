/*
 * Lets an administrator remove access control plugins from a grid. Deleting a row passes that
 * row's TypeName cell value to UsersService.DeletePlugin.
 */
using System;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;

using Infragistics.WebUI.UltraWebGrid;
using WebAdmin;

public partial class Users_Plugins : System.Web.UI.Page
{
	protected void Page_Load(object sender, EventArgs e)
	{

	}

	protected void AccessControlPluginsUltraWebGrid_DeleteRow(object sender, RowEventArgs e)
	{
		// The TypeName cell identifies the plugin to remove.
		string typeName = (string)e.Row.Cells.FromKey("TypeName").Value;

		UsersService service = new UsersService();
		service.DeletePlugin(typeName);
	}
}
