/*
 * Manages virtual servers from one grid: each bound row gets a details link and an administration
 * link, editing a row's cell starts or stops that server, and deleting a row deletes the server,
 * all keyed by the integer in the row's ID cell.
 */
using System;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using Infragistics.WebUI.UltraWebGrid;

public partial class VirtualServers_Default : System.Web.UI.Page
{
    protected void Page_Load(object sender, EventArgs e)
    {

    }

	protected void UltraWebGrid1_InitializeRow(object sender, RowEventArgs e)
	{
        if (e.Data == null)
        {
            return;
        }

        e.Row.Cells.FromKey("Details").TargetURL = "EditServer.aspx?id=" + ((VirtualServer)e.Data).ID.ToString();
        e.Row.Cells.FromKey("Details").Text = "Site details";

        // The URL is the application root plus "~" and the server name, so a server named news
        // resolves from "~/~news/".
        e.Row.Cells.FromKey("Administration").TargetURL = ResolveClientUrl("~/~" + ((VirtualServer)e.Data).Name + "/");
        e.Row.Cells.FromKey("Administration").Text = "Administer site";
    }
	protected void UltraWebGrid1_UpdateCell(object sender, CellEventArgs e)
	{
		VirtualServerService oService = new VirtualServerService();

		int nID = (int)e.Cell.Row.Cells.FromKey("ID").Value;

		// The edited cell's value is cast to bool, so this handler expects only the on/off column
		// to be edited.
		if ((bool)e.Cell.Value == true)
		{
			oService.StartServer(nID);
		}
		else
		{
			oService.StopServer(nID);
		}
	}
	protected void UltraWebGrid1_DeleteRow(object sender, RowEventArgs e)
	{
		VirtualServerService oService = new VirtualServerService();

		int nID = (int)e.Row.Cells.FromKey("ID").Value;

		oService.DeleteServer(nID);
	}
}
