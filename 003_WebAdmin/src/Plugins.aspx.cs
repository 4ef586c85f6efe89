/*
 * Lists filtering rule and action plugins in two grids. Deleting a row removes that plugin through
 * the filtering service, keyed by the row's TypeName cell, and each bound row gets an Export link
 * to a handler that takes the plugin's type name in the query string.
 */
using System;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;


public partial class Filtering_Plugins : System.Web.UI.Page
{
	protected void Page_Load(object sender, EventArgs e)
	{

	}

	protected void RulePluginsUltraWebGrid_DeleteRow(object sender, Infragistics.WebUI.UltraWebGrid.RowEventArgs e)
	{
		// The type name read from the row is the only key passed to the delete call.
		string strType = (string)e.Row.Cells.FromKey("TypeName").Value;
		FilteringService oFiltering = new FilteringService();
		oFiltering.DeleteRulePlugin(strType);
	}

	protected void ActionPluginsUltraWebGrid_DeleteRow(object sender, Infragistics.WebUI.UltraWebGrid.RowEventArgs e)
	{
		string strType = (string)e.Row.Cells.FromKey("TypeName").Value;
		FilteringService oFiltering = new FilteringService();
		oFiltering.DeleteActionPlugin(strType);
	}
	protected void RulePluginsUltraWebGrid_InitializeRow(object sender, Infragistics.WebUI.UltraWebGrid.RowEventArgs e)
	{
		// Rows with no bound data object are left untouched.
		if (e.Data == null)
		{
			return;
		}

		e.Row.Cells.FromKey("Export").TargetURL = "ExportRulePlugin.ashx?type=" + ((Plugin)e.Data).TypeName;
		e.Row.Cells.FromKey("Export").Text = "Export";
	}
	protected void ActionPluginsUltraWebGrid_InitializeRow(object sender, Infragistics.WebUI.UltraWebGrid.RowEventArgs e)
	{
		if (e.Data == null)
		{
			return;
		}

		e.Row.Cells.FromKey("Export").TargetURL = "ExportActionPlugin.ashx?type=" + ((Plugin)e.Data).TypeName;
		e.Row.Cells.FromKey("Export").Text = "Export";
	}
}
