/*
 * Edits the logging settings: the first load copies the log path, maximum log count and the two
 * logging flags from LoggingService into the form. Saving writes each value back and returns to
 * the site home page.
 */
using System;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;

public partial class Logging_Default : System.Web.UI.Page
{
	protected void Page_Load(object sender, EventArgs e)
	{
		if (!Page.IsPostBack)
		{
			LoggingService loggingService = new LoggingService();

			// Populate the edit boxes
			LogPathTextBox.Text = loggingService.GetLogPath();
			MaxLogsTextBox.Text = loggingService.GetMaxLogs().ToString();
			ClientHostCheckBox.Checked = loggingService.GetLogClientHost();
			PasswordsCheckBox.Checked = loggingService.GetLogPasswords();
		}
	}

	protected void SaveButton_Click(object sender, EventArgs e)
	{
		LoggingService loggingService = new LoggingService();

		// Each Update call saves the settings on its own, so the log path is already stored if
		// Int32.Parse throws on the next line.
		loggingService.UpdateLogPath(LogPathTextBox.Text);
		loggingService.UpdateMaxLogs(Int32.Parse(MaxLogsTextBox.Text));
		loggingService.UpdateLogClientHost(ClientHostCheckBox.Checked);
		loggingService.UpdateLogPasswords(PasswordsCheckBox.Checked);

		Response.Redirect(this.ResolveClientUrl("~/Default.aspx"), true);
	}
}
