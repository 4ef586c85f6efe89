/*
 * Event handlers for the newsgroup grid. Each bound row gets an edit link. An edited cell is
 * applied to a fresh copy of the group and written back through NewsgroupService, and a deleted
 * row deletes its group.
 */
using System;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using LANNEVEL.BrariZo.Common;
using Infragistics.WebUI.UltraWebGrid;

public partial class Newsgroups_Default : System.Web.UI.Page
{
    protected void Page_Load(object sender, EventArgs e)
    {
        
    }

    protected void UltraWebGrid1_InitializeRow(object sender, RowEventArgs e)
    {
        // Rows with no bound object get no link.
        if (e.Data == null)
        {
            return;
        }

        e.Row.Cells.FromKey("Details").TargetURL = "EditNewsgroup.aspx?name=" + HttpUtility.UrlEncode(((Newsgroup)e.Data).Name);
        e.Row.Cells.FromKey("Details").Text = "Edit Newsgroup";
    }

    protected void UltraWebGrid1_UpdateCell(object sender, CellEventArgs e)
    {
        NewsgroupService service = new NewsgroupService();
        // When the Name cell itself is edited, the name is taken from the event data rather than
        // from the row's Name cell.
        string strName = (e.Cell.Key == "Name" ? (string)e.Data : (string)e.Cell.Row.Cells.FromKey("Name").Value);
        Newsgroup newsgroup = service.GetNewsgroupDetails(strName);
        ObjectBinder.ApplyUpdatedCell(newsgroup, e);
        service.UpdateNewsgroup(newsgroup);
    }

    protected void UltraWebGrid1_DeleteRow(object sender, RowEventArgs e)
    {
        NewsgroupService service = new NewsgroupService();
        string strName = (string)e.Row.Cells.FromKey("Name").Value;
        service.DeleteNewsgroup(strName);
    }
}
