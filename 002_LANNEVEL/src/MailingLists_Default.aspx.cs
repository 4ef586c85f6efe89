/*
 * Shows mailing lists in a grid where each bound row links to the list's edit page, and sends
 * in-grid cell edits and row deletions to a new MailGatewayService, keyed by the Guid in the row's
 * ID cell.
 */
using System;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using Infragistics.WebUI.UltraWebGrid;
using LANNEVEL.BrariZo.Web.UI;
using LANNEVEL.BrariZo.MailGateway;

public partial class MailingLists_Default : System.Web.UI.Page
{
    protected void Page_Load(object sender, EventArgs e)
    {
    }
    protected void UltraWebGrid_InitializeRow(object sender, RowEventArgs e)
    {
        // Rows with no bound list object get no edit link.
        if (e.Data == null) return;

        e.Row.Cells.FromKey("Details").TargetURL = "EditMailingList.aspx?id=" + ((MailingList)e.Data).ID.ToString();
        e.Row.Cells.FromKey("Details").Text = "Edit List";
    }

    protected void UltraWebGrid_UpdateCell(object sender, CellEventArgs e)
    {
        MailGatewayService service = new MailGatewayService();
        Guid id = (Guid)e.Cell.Row.Cells.FromKey("ID").Value;

        // The list is reloaded so ObjectBinder changes only the edited cell before the whole list
        // is saved. The ID cell must hold a Guid or the cast throws.
        MailingList list = service.GetMailingListDetails(id);

        // stick the updated values in
        ObjectBinder.ApplyUpdatedCell(list, e);

        service.UpdateMailingList(list);
    }

    protected void UltraWebGrid_DeleteRow(object sender, RowEventArgs e)
    {
        MailGatewayService service = new MailGatewayService();
        Guid id = (Guid)e.Row.Cells.FromKey("ID").Value;

        service.DeleteMailingList(id);
    }
}
