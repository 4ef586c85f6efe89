/*
 * Edits the addresses and ports the web interface listens on. Host administrators get a grid whose
 * Address column offers a wildcard entry plus every unicast address found on the machine's network
 * interfaces. Saving sends one endpoint per grid row to WebInterfaceService. Other users see a
 * notice panel instead of the grid.
 */
using System;
using System.Linq;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Net;
using System.Net.NetworkInformation;
using System.Collections.Generic;

using Infragistics.WebUI.UltraWebGrid;

public partial class Web_IpAddress : System.Web.UI.Page
{
	protected void Page_Load(object sender, EventArgs e)
	{
		if (!IsPostBack)
		{
			// The role name is used exactly as written; users outside that role get the panel swap
			// below and no grid setup.
			if (User.IsInRole("Host\0Administrators"))
			{
				bindingsWebGrid.Visible = true;
				hostAdmin.Visible = true;
				serverAdmin.Visible = false;

				UltraGridColumn column = bindingsWebGrid.Columns.FromKey("Address");
				column.ValueList.ValueListItems.Add("0.0.0.0", "(All Addresses)");

				UltraGridColumn portColumn = bindingsWebGrid.Columns.FromKey("Port");
				portColumn.DefaultValue = 80;

				bool bLoopback = false;

				foreach (NetworkInterface nic in NetworkInterface.GetAllNetworkInterfaces())
				{
					foreach (UnicastIPAddressInformation info in nic.GetIPProperties().UnicastAddresses)
					{
						string strIPAddress = info.Address.ToString();

						column.ValueList.ValueListItems.Add(strIPAddress, strIPAddress);

						if (strIPAddress == IPAddress.Loopback.ToString())
						{
							bLoopback = true;
						}
					}
				}

				if (!bLoopback)
				{
					column.ValueList.ValueListItems.Add(IPAddress.Loopback.ToString(), IPAddress.Loopback.ToString());
				}
			}
			else
			{
				bindingsWebGrid.Visible = false;
				hostAdmin.Visible = false;
				serverAdmin.Visible = true;
			}
		}
	}

	protected void saveButton_Click(object sender, EventArgs e)
	{
		// The role is checked again because the click handler runs on a postback regardless of
		// what Page_Load chose to show.
		if (!User.IsInRole("Host\0Administrators")) return;

		// Save list of endpoints
		List<IPEndpoint> _endpoints = new List<IPEndpoint>();

		foreach (UltraGridRow row in bindingsWebGrid.Rows)
		{
			IPEndpoint _endpoint = new IPEndpoint();

			_endpoint.Address = (string)row.Cells.FromKey("Address").Value;
			// The casts require each row's Address, Port and Ssl cells to hold a string, an int
			// and a bool respectively.
			_endpoint.Port = (int)row.Cells.FromKey("Port").Value;
			_endpoint.Ssl = (bool)row.Cells.FromKey("Ssl").Value;

			_endpoints.Add(_endpoint);
		}

		WebInterfaceService _service = new WebInterfaceService();
		_service.UpdateEndpoints(_endpoints.ToArray());
	}
}
