/*
 * Shows NNTP endpoint bindings for editing to users in the role checked here, and a different
 * panel to everyone else. For that role, first load fills the grid's Address drop-down with an
 * all-addresses entry, every unicast address of every network interface, and the IPv4 loopback. It
 * also sets the port for new rows to 119. Saving turns each grid row into an IPEndpoint and hands
 * the full list to NntpService, replacing the stored endpoints.
 */
using System;
using System.Net;
using System.Net.NetworkInformation;
using System.Linq;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using LANNEVEL.BrariZo.NNTP;
using Infragistics.WebUI.UltraWebGrid;
using System.Collections.Generic;

public class Nntp_Default : System.Web.UI.Page
{
    protected System.Web.UI.HtmlControls.HtmlGenericControl hostAdmin;
    protected Infragistics.WebUI.UltraWebGrid.UltraWebGrid bindingsWebGrid;
    protected LANNEVEL.BrariZo.Web.UI.ObjectDataSource ObjectDataSource;
    protected System.Web.UI.HtmlControls.HtmlGenericControl serverAdmin;
    protected System.Web.UI.WebControls.Button saveButton;

    protected void Page_Load(object sender, EventArgs e)
    {
        if (Page.IsPostBack == false)
        {
            // Other users get the server panel and no grid.
            if (User.IsInRole("Host\0Administrators"))
            {
                bindingsWebGrid.Visible = true;

                hostAdmin.Visible = true;
                serverAdmin.Visible = false;

                UltraGridColumn oAddressColumn =
                    bindingsWebGrid.Columns.FromKey("Address");

                oAddressColumn.ValueList.ValueListItems.Add(
                    "0.0.0.0", "(All Addresses)");

                UltraGridColumn oPortColumn =
                    bindingsWebGrid.Columns.FromKey("Port");

                oPortColumn.DefaultValue = 119;

                bool isLoopbackPresent = false;

                foreach (NetworkInterface oInterface in
                    NetworkInterface.GetAllNetworkInterfaces())
                {
                    foreach (UnicastIPAddressInformation
                        oAddressInformation in
                        oInterface.GetIPProperties().UnicastAddresses)
                    {
                        string strAddress = oAddressInformation.Address.ToString();

                        oAddressColumn.ValueList.ValueListItems.Add(
                            strAddress, strAddress);

                        if (strAddress == IPAddress.Loopback.ToString())
                        {
                            isLoopbackPresent = true;
                        }
                    }
                }

                // The loopback entry is added when no interface reported it, so it is always
                // offered.
                if (isLoopbackPresent == false)
                {
                    oAddressColumn.ValueList.ValueListItems.Add(
                        IPAddress.Loopback.ToString(),
                        IPAddress.Loopback.ToString());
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
        // Save checks the same role again because only that role sees the grid; other users return
        // without saving anything.
        if (User.IsInRole("Host\0Administrators") == false)
        {
            return;
        }

        List<IPEndpoint> oArrayList = new List<IPEndpoint>();

        foreach (UltraGridRow oRow in bindingsWebGrid.Rows)
        {
            IPEndpoint oEndpoint = new IPEndpoint();

            // Each row must have all three cells filled with a string, an int and a bool, because
            // unboxing null to int or bool throws.
            oEndpoint.Address = (string)oRow.Cells.FromKey("Address").Value;
            oEndpoint.Port = (int)oRow.Cells.FromKey("Port").Value;
            oEndpoint.Ssl = (bool)oRow.Cells.FromKey("Ssl").Value;

            oArrayList.Add(oEndpoint);
        }

        NntpService oService = new NntpService();
        // Every row is sent, including unchanged ones, and the page stays where it is after
        // saving.
        oService.UpdateEndpoints(oArrayList.ToArray());
    }
}
