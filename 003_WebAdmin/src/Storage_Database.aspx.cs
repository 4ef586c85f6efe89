/*
 * Edits the database connection. The first load fills the connection string and selects the
 * matching supported-database entry, or else switches to the unsupported option with the raw type
 * name. Saving builds new ConnectionDetails from the form, derives the named parameter prefix for
 * supported types, and stores the details and any numeric maintenance interval through
 * DatabaseService. The grid links each region row to its edit page.
 */
using System;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using Infragistics.WebUI.UltraWebGrid;

public partial class Storage_Database : System.Web.UI.Page
{
	protected void Page_Load(object sender, EventArgs e)
	{
		if (!Page.IsPostBack)
		{
			DatabaseService databaseService = new DatabaseService();

			ConnectionDetails connectionDetails = databaseService.GetConnectionDetails();

			ConnectionStringTextBox.Text = connectionDetails.ConnectionString;

			// See if the type matches one of the supported databases
			bool found = false;
			foreach (ListItem item in SupportedDatabaseDropDownList.Items)
			{
				// Matching uses exact string equality between the item value and the stored
				// connection type.
				if (item.Value == connectionDetails.ConnectionType)
				{
					// We're using a supported database
					SupportedDatabaseDropDownList.SelectedIndex = SupportedDatabaseDropDownList.Items.IndexOf(item);
					found = true;
					break;
				}
			}
			if (!found)
			{
				// We're using an unsupported database
				UnsupportedDatabaseRadioButton.Checked = true;
				UnsupportedDatabaseTextBox.Text = connectionDetails.ConnectionType;
			}

			// Maintenance
			AutomaticMaintenanceIntervalTextBox.Text = databaseService.GetMaintenanceInterval().ToString();

			// Unsupported databases
			NamedParameterPrefixTextBox.Text = connectionDetails.NamedParameterPrefix;

		}
	}

    protected void saveButton_Click(object sender, EventArgs e)
    {
		DatabaseService databaseService = new DatabaseService();

		ConnectionDetails details = new ConnectionDetails();
		// If the unsupported option is chosen but its text box is empty, ConnectionType is left
		// unset.
		if (this.SupportedDatabaseRadioButton.Checked)
		{
			details.ConnectionType = this.SupportedDatabaseDropDownList.SelectedValue;
		}
		else if (!string.IsNullOrEmpty(this.UnsupportedDatabaseTextBox.Text))
		{
			details.ConnectionType = this.UnsupportedDatabaseTextBox.Text;
		}

		details.ConnectionString = this.ConnectionStringTextBox.Text;

		// Supported types get a fixed prefix, for example SqlClient gets @. A supported value that
		// matches none of the three branches leaves the prefix unset.
		if (this.SupportedDatabaseRadioButton.Checked)
		{
			if (this.SupportedDatabaseDropDownList.SelectedValue == "System.Data.SqlClient.SqlConnection")
			{
				details.NamedParameterPrefix = "@";
			}
			else if (this.SupportedDatabaseDropDownList.SelectedValue.StartsWith("MySql.Data.MySqlClient.MySqlConnection"))
			{
				details.NamedParameterPrefix = "?";
			}
			else if (this.SupportedDatabaseDropDownList.SelectedValue == "FenviRia.TurboDB.TurboDBConnection")
			{
				details.NamedParameterPrefix = ":";
			}
		}
		else
		{
			details.NamedParameterPrefix = this.NamedParameterPrefixTextBox.Text;
		}

		databaseService.UpdateConnectionDetails(details);

		int interval;
		// Non-numeric interval text is skipped, which keeps the stored interval, while the
		// connection details above have already been saved.
		if (int.TryParse(AutomaticMaintenanceIntervalTextBox.Text, out interval))
		{
			databaseService.UpdateMaintenanceInterval(interval);
		}
	}

	#region UltraWebGrid event handlers

	protected void UltraWebGrid_InitializeRow(object sender, RowEventArgs e)
	{
		// Rows without a bound item are skipped; the other rows get a Details cell linking to
		// EditLafsLocation.aspx with the region's ID.
		if (e.Data == null)
			return;

		// Set the target URL for the location details
		e.Row.Cells.FromKey("Details").TargetURL = "EditLafsLocation.aspx?ID=" + ((LafsRegion)e.Data).ID.ToString();
		e.Row.Cells.FromKey("Details").Text = "Edit Region";
	}

	#endregion
}
