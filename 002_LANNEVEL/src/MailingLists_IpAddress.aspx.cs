/*
 * Edits the addresses and ports the mail gateway listens on, with port 25 as the default for new
 * rows. Host administrators get a grid whose Address column lists a wildcard entry, each unicast
 * address of the local interfaces and loopback. The save handler builds an endpoint from each grid
 * row and passes them to MailGatewayService in process. Other users see a notice panel instead.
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

public partial class MailingLists_IpAddress : System.Web.UI.Page
{
	protected void Page_Load(object sender, EventArgs e)
	{
		if (!IsPostBack)
		{
			if (User.IsInRole("Host\0Administrators"))
			{
				bindingsWebGrid.Visible = true;
				hostAdmin.Visible = true;
				serverAdmin.Visible = false;

				UltraGridColumn column = bindingsWebGrid.Columns.FromKey("Address");
				column.ValueList.ValueListItems.Add("0.0.0.0", "(All Addresses)");

				UltraGridColumn portColumn = bindingsWebGrid.Columns.FromKey("Port");
				portColumn.DefaultValue = 25;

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
		// Guarded again because a postback can reach this handler whatever Page_Load displayed.
		if (!User.IsInRole("Host\0Administrators")) return;

		// Save list of endpoints
		List<IPEndpoint> _endpoints = new List<IPEndpoint>();

		foreach (UltraGridRow row in bindingsWebGrid.Rows)
		{
			IPEndpoint _endpoint = new IPEndpoint();

			_endpoint.Address = (string)row.Cells.FromKey("Address").Value;
			// Port and Ssl are cast directly, so every row must hold an int and a bool in those
			// cells.
			_endpoint.Port = (int)row.Cells.FromKey("Port").Value;
			_endpoint.Ssl = (bool)row.Cells.FromKey("Ssl").Value;

			_endpoints.Add(_endpoint);
		}

		MailGatewayService _service = new MailGatewayService();
		// UpdateEndpoints replaces the whole stored list and silently drops rows whose address
		// does not parse.
		_service.UpdateEndpoints(_endpoints.ToArray());
	}
}
