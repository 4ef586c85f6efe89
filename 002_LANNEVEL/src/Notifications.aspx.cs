/*
 * Edits mail-gateway notification settings through MailGatewayService. On first load it fills four
 * text boxes with the notify subject, sender address, sender name and host. The save button writes
 * them back and redirects to the site's default page. Grid events update or delete single
 * notifications, each found by the Guid in the row's "ID" cell. Every handler creates its own
 * service instance.
 */
using System;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;

using LANNEVEL.BrariZo.Web.UI;

using Infragistics.WebUI.UltraWebGrid;

public class Notifications_Default : System.Web.UI.Page
{
	protected TextBox NotifySubjectTextBox;
	protected RequiredFieldValidator NotifySubjectRequiredFieldValidator;
	protected TextBox FromAddressTextBox;
	protected TextBox FromNameTextBox;
	protected TextBox NotifyHostTextBox;
	protected Infragistics.WebUI.UltraWebGrid.UltraWebGrid UltraWebGrid;
	protected LANNEVEL.BrariZo.Web.UI.ObjectDataSource ObjectDataSource;
	protected Button saveButton;

	protected void Page_Load(object sender, EventArgs e)
	{
		// Filling the boxes only on first load keeps a postback from overwriting the user's edits
		// before saveButton_Click reads them.
		if (!Page.IsPostBack)
		{
			MailGatewayService s = new MailGatewayService();

			NotifySubjectTextBox.Text = s.GetNotifySubject();
			FromAddressTextBox.Text = s.GetNotifyFromAddress();
			FromNameTextBox.Text = s.GetNotifyFromName();
			NotifyHostTextBox.Text = s.GetNotifyHostName();
		}
	}

	protected void UltraWebGrid_UpdateCell(object sender, CellEventArgs e)
	{
		MailGatewayService s = new MailGatewayService();

		Guid id = (Guid)e.Cell.Row.Cells.FromKey("ID").Value;

		// The stored notification is fetched first, so only the edited cell is applied and its
		// other values are kept.
		Notification n = s.GetNotificationDetails(id);

		ObjectBinder.ApplyUpdatedCell(n, e);

		s.UpdateNotification(n);
	}

	protected void UltraWebGrid_DeleteRow(object sender, RowEventArgs e)
	{
		MailGatewayService s = new MailGatewayService();

		Guid id = (Guid)e.Row.Cells.FromKey("ID").Value;

		s.DeleteNotification(id);
	}

	protected void saveButton_Click(object sender, EventArgs e)
	{
		MailGatewayService s = new MailGatewayService();

		s.UpdateNotifySubject(NotifySubjectTextBox.Text);
		s.UpdateNotifyFromAddress(FromAddressTextBox.Text);
		s.UpdateNotifyFromName(FromNameTextBox.Text);
		s.UpdateNotifyHostName(NotifyHostTextBox.Text);

		Response.Redirect(this.ResolveClientUrl("~/Default.aspx"));
	}
}
