/*
 * Manages the subscribers of a mailing list whose GUID comes from the "id" parameter, with one
 * grid and text box for regular subscribers and another pair for digest subscribers. The boolean
 * passed to Subscribe and Unsubscribe selects the list: false for regular, true for digest.
 * Deleting a grid row unsubscribes the address in its Address cell. Adding takes one address per
 * non-empty line, clears the box and rebinds that grid so the new rows show.
 */
using System;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using Infragistics.WebUI.UltraWebGrid;
using LANNEVEL.BrariZo.Common;

public class MailingLists_Subscribers : System.Web.UI.Page
{
    protected UltraWebGrid SubscriberUltraWebGrid;
    protected TextBox SubscribeTextBox;
    protected Button AddSubscriberButton;
    protected UltraWebGrid DigestUltraWebGrid;
    protected TextBox DigestTextBox;
    protected Button AddBatchSubscriberButton;

    protected ObjectDataSource SubscriberDataSource;
    protected ObjectDataSource DigestDataSource;
    protected void Page_Load(object sender, EventArgs e)
    {

    }
    protected void SubscriberUltraWebGrid_DeleteRow(object sender, RowEventArgs e)
    {
        MailGatewayService service = new MailGatewayService();
        // A missing or malformed id makes the Guid constructor throw before the service is called.
        Guid id = new Guid(Request["id"]);
        string address = (string)e.Row.Cells.FromKey("Address").Value;
        service.Unsubscribe(id, false, new string[] {address});
    }
    protected void DigestUltraWebGrid_DeleteRow(object sender, RowEventArgs e)
    {
        MailGatewayService service = new MailGatewayService();
        Guid id = new Guid(Request["id"]);
        string address = (string)e.Row.Cells.FromKey("Address").Value;
        service.Unsubscribe(id, true, new string[] { address });
    }
    protected void AddSubscriberButton_Click(object sender, EventArgs e)
    {
        MailGatewayService service = new MailGatewayService();
        Guid id = new Guid(Request["id"]);
        // One address per non-empty line, whether the lines end in CRLF or LF.
        service.Subscribe(id, false, SubscribeTextBox.Text.Split(new char[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries));
        SubscribeTextBox.Text = "";

        SubscriberUltraWebGrid.DataBind();
    }
    protected void AddBatchSubscriberButton_Click(object sender, EventArgs e)
    {
        MailGatewayService service = new MailGatewayService();
        Guid id = new Guid(Request["id"]);
        // Same splitting as the regular list: "a\r\n\r\nb" yields two addresses, a and b.
        service.Subscribe(id, true, DigestTextBox.Text.Split(new char[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries));
        DigestTextBox.Text = "";

        DigestUltraWebGrid.DataBind();
    }
}
