/*
 * Installs a license from pasted text and shows installed licenses in a grid. InitializeRow writes
 * a plain string into a row's first cell. For a License it replaces maximum-value limits with
 * words and adds one child row for each licensed module. Deleting a row uninstalls the license
 * named in its ID cell.
 */
using System;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;

public partial class Licenses_Default : Page
{
    protected void Page_Load(object sender, EventArgs e)
    {
    }

    protected void InstallButton_Click(object sender, EventArgs e)
    {
        LicensesService service = new LicensesService();
        service.InstallLicense(LicenseTextBox.Text);
    }

    protected void UltraWebGrid_InitializeRow(object sender, Infragistics.WebUI.UltraWebGrid.RowEventArgs e)
    {
        if (e.Data == null)
            return;

        if (e.Data is string)
        {
            e.Row.Cells[0].Value = e.Data;
        }
        else if (e.Data is License)
        {
            License license = (License) e.Data;

            // MaxValue in Expires, MaxVersion or MaxClients means no limit and is shown as "Never"
            // or "Unlimited"; other values keep their bound display.
            if (license.Expires == DateTime.MaxValue)
                e.Row.Cells.FromKey("Expires").Value = "Never";
            if (license.MaxVersion == Decimal.MaxValue)
                e.Row.Cells.FromKey("MaxVersion").Value = "Unlimited";
            if (license.MaxClients == Int64.MaxValue)
                e.Row.Cells.FromKey("MaxClients").Value = "Unlimited";

            Infragistics.WebUI.UltraWebGrid.UltraGridRow row;
            Infragistics.WebUI.UltraWebGrid.UltraGridCell cell;
            // Each module becomes a child row with one Module cell, so a license with two modules
            // gets two rows beneath it.
            foreach (string module in license.Modules)
            {
                row = new Infragistics.WebUI.UltraWebGrid.UltraGridRow();
                e.Row.Rows.Add(row);

                cell = new Infragistics.WebUI.UltraWebGrid.UltraGridCell();
                row.Cells.Add(cell);
                cell.Key = "Module";
                cell.Value = module;
            }
        }
    }

    protected void UltraWebGrid_DeleteRow(object sender, Infragistics.WebUI.UltraWebGrid.RowEventArgs e)
    {
        Infragistics.WebUI.UltraWebGrid.UltraGridCell idCell;
        idCell = e.Row.Cells.FromKey("ID");
        // Rows without an ID cell uninstall nothing.
        if (idCell != null)
        {
            string id = (string)idCell.Value;
            LicensesService service = new LicensesService();
            service.UninstallLicense(id);
        }
    }
}
