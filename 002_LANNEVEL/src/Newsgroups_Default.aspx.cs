/*
 * Lists newsgroups in a grid for administration: each row gets an edit link, and cell edits and
 * row deletes are passed straight to NewsgroupService one row at a time. Page_Load is empty; all
 * work happens in grid events.
 */
using System;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using Infragistics.WebUI.UltraWebGrid;

public partial class Newsgroups_Default : System.Web.UI.Page
{
	protected void Page_Load(object sender, EventArgs e)
	{
	}

	#region Admin actions

	protected void UltraWebGrid1_InitializeRow(Object sender, Infragistics.WebUI.UltraWebGrid.RowEventArgs e)
	{
		// Rows with no bound data item get no link.
		if (e.Data == null) return;

		// The name is URL-encoded so characters such as '&' or spaces survive in the
		// EditNewsgroup.aspx query string.
		e.Row.Cells.FromKey("Details").TargetURL = "EditNewsgroup.aspx?name=" + HttpUtility.UrlEncode(((Newsgroup)e.Data).Name);
		e.Row.Cells.FromKey("Details").Text = "Edit Newsgroup";
	}

	protected void UltraWebGrid1_UpdateCell(Object sender, CellEventArgs e)
	{
		NewsgroupService _newsgroupService = new NewsgroupService();
		// The newsgroup is found by name: when the edited cell is Name itself the key comes from
		// e.Data, otherwise from the row's Name cell.
		string _strID = (e.Cell.Key == "Name" ? (string)e.Data : (string)e.Cell.Row.Cells.FromKey("Name").Value);
		Newsgroup _newsgroup = _newsgroupService.GetNewsgroupDetails(_strID);

		// The newsgroup is fetched fresh, changed for this one cell by ObjectBinder and saved
		// whole, so other fields keep their stored values.
		ObjectBinder.ApplyUpdatedCell(_newsgroup, e);

		_newsgroupService.UpdateNewsgroup(_newsgroup);
	}

	protected void UltraWebGrid1_DeleteRow(Object sender, RowEventArgs e)
	{
		NewsgroupService _newsgroupService = new NewsgroupService();
		// Deletion is keyed on the row's Name cell.
		string _strID = (string)e.Row.Cells.FromKey("Name").Value;

		_newsgroupService.DeleteNewsgroup(_strID);
	}

	#endregion
}
