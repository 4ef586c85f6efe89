/*
 * Edits the server's listening endpoints and its SSL certificate. On first load the Address column
 * of the bindings grid offers every unicast address of every local network interface. It also
 * offers an all-addresses entry and, if no interface reported it, the loopback address. The
 * certificate dropdown lists certificates from VirtualServerService after a "< None >" item with
 * an empty value, and selects the one AdminService reports. saveButton_Click turns the grid rows
 * into IPEndpoint objects, saves them and the chosen certificate through AdminService, and
 * redirects to the general page.
 */
using System;
using System.Collections.Generic;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using System.Net.NetworkInformation;
using System.Net;

public partial class General_Admin : Page
{
    protected void Page_Load(object sender, EventArgs e)
    {
        if (!this.Page.IsPostBack)
        {
            Infragistics.WebUI.UltraWebGrid.UltraGridColumn col;
            col = bindingsWebGrid.Columns.FromKey("Address");
            col.ValueList.ValueListItems.Add("0.0.0.0", "(All Addresses)");

            Infragistics.WebUI.UltraWebGrid.UltraGridColumn col2;
            col2 = bindingsWebGrid.Columns.FromKey("Port");
            // New binding rows start with port 1234.
            col2.DefaultValue = 1234;

            bool loopback = false;
            foreach (NetworkInterface card in NetworkInterface.GetAllNetworkInterfaces())
            {
                foreach (UnicastIPAddressInformation addr in card.GetIPProperties().UnicastAddresses)
                {
                    string address = addr.Address.ToString();
                    col.ValueList.ValueListItems.Add(address, address);
                    if (address == IPAddress.Loopback.ToString())
                        loopback = true;
                }
            }

            if (!loopback)
                col.ValueList.ValueListItems.Add(IPAddress.Loopback.ToString(), IPAddress.Loopback.ToString());

			// SSL Certificates
			VirtualServerService svsService = new VirtualServerService();
			SslCertificateDropDownList.Items.Add(new ListItem("< None >", ""));
			foreach (SslCertificate cert in svsService.GetSslCertificateList())
			{
				SslCertificateDropDownList.Items.Add(new ListItem(cert.Name, cert.Hash));
			}

			// set default selected
			AdminService adminService = new AdminService();
			// If the stored value is empty, the "< None >" item is selected.
			SslCertificateDropDownList.SelectedValue = adminService.GetSslCertificate();
        }
    }

    protected void saveButton_Click(object sender, EventArgs e)
    {
        List<IPEndpoint> endpoints = new List<IPEndpoint>();
        IPEndpoint endpoint;
        foreach (Infragistics.WebUI.UltraWebGrid.UltraGridRow binding in bindingsWebGrid.Rows)
        {
            endpoint = new IPEndpoint();
            endpoint.Address = (string)binding.Cells.FromKey("Address").Value;
            // Rows with no address are skipped before Port and Ssl are read, so those cells of
            // blank rows are never cast.
            if (String.IsNullOrEmpty(endpoint.Address))
                continue;
            endpoint.Port = (int)binding.Cells.FromKey("Port").Value;
            endpoint.Ssl = (bool)binding.Cells.FromKey("Ssl").Value;
            if (!String.IsNullOrEmpty(endpoint.Address))
                endpoints.Add(endpoint);
        }

        AdminService service = new AdminService();
        // The endpoints go to the service as one array, followed by the selected certificate hash,
        // which is empty for "< None >".
        service.UpdateEndpoints(endpoints.ToArray());
		service.UpdateSslCertificate(SslCertificateDropDownList.SelectedValue);

        Response.Redirect(this.ResolveClientUrl("~/General/Default.aspx"), true);
    }
}
