/*
 * Lists modules in a grid and shows a notice when any module is unlicensed. It replaces special
 * values in grid cells with readable text, and installs or uninstalls modules through
 * ModulesService.
 */
using System;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using Infragistics.WebUI.UltraWebGrid;

public partial class Modules_Default : System.Web.UI.Page
{
	protected void Page_Load(object sender, EventArgs e)
	{
		ModulesService service = new ModulesService();

		foreach (Module module in service.GetModules())
		{
			if (!module.Licensed)
			{
				this.Unlicensed.Visible = true;
				// A single unlicensed module is enough to show the notice.
				break;
			}
		}
	}

	protected void UltraWebGrid_InitializeRow(object sender, RowEventArgs e)
	{
		if (e.Data == null)
			return;

		Module module = (Module)e.Data;

		if (module.Licensed)
		{
			// Licensed modules show N/A for expiry; an unlicensed module whose expiry is
			// DateTime.MinValue shows Never, and other dates stay as bound.
			e.Row.Cells.FromKey("Expires").Value = "N/A";
		}
		else if (module.Expires == DateTime.MinValue)
		{
			e.Row.Cells.FromKey("Expires").Value = "Never";
		}

		// long.MaxValue stands for no client limit and is shown as Unlimited.
		if (module.MaxClients == long.MaxValue)
		{
			e.Row.Cells.FromKey("MaxClients").Value = "Unlimited";
		}
	}

	protected void InstallButton_Click(object sender, EventArgs e)
	{
		ModulesService service = new ModulesService();
		service.InstallModule(DirectoryBrowser.Path);

		// Rebinding makes the grid pick up the newly installed module.
		UltraWebGrid.DataBind();
	}

	protected void UltraWebGrid_DeleteRow(object sender, RowEventArgs e)
	{
		string name = (string)e.Row.Cells.FromKey("Name").Value;

		ModulesService service = new ModulesService();
		service.UninstallModule(name);
	}
}
