/*
 * Adds or edits a virtual server, chosen by an integer id query value. On the first load,
 * Page_Load fills the time zone and SSL certificate lists. It then either copies the stored server
 * into the form, or selects the machine's current time zone for a new server. OKButton_Click
 * builds a fresh VirtualServer from the form, saves it and starts it when it is new; both buttons
 * return to Default.aspx.
 */
#region Using directives

using System;
using System.Web.UI;
using System.Web.UI.WebControls;
using LANNEVEL.BrariZo.Common;
using LANNEVEL.BrariZo.CoreCommands;
using LANNEVEL.BrariZo.Database;

#endregion

public partial class VirtualServers_EditServer : System.Web.UI.Page
{
    #region Event handlers

    protected void Page_Load(object sender, EventArgs e)
    {
        if (Page.IsPostBack)
            return;

        // Timezones
        CommonSettings settings = (CommonSettings)CoreService.Current.GetModuleSettings(typeof(CoreCommands));
        // Each item shows the time zone's text and uses its standard name as the value; that value
        // is what VirtualServer.TimeZone holds and what the selection is matched against.
        foreach (TimeZone timeZone in settings.TimeZones)
            TimeZoneDropDownList.Items.Add(new ListItem(timeZone.ToString(), timeZone.StandardName));

        // SSL Certificates
        VirtualServerService virtualServerService = new VirtualServerService();
        // The first entry has an empty value, so choosing it saves an empty certificate.
        SslCertificateDropDownList.Items.Add(new ListItem("< None >", ""));
        foreach (SslCertificate sslCertificate in virtualServerService.GetSslCertificateList())
            SslCertificateDropDownList.Items.Add(new ListItem(sslCertificate.Name, sslCertificate.Hash));

        // Are we editing or creating?
        string strID = Request["id"];
        int nID;
        // Any id that parses as an int means edit mode, for example '7'; a missing or non-numeric
        // id such as 'abc' means add mode.
        if (strID != null && int.TryParse(strID, out nID)) {
            VirtualServer virtualServer;

            virtualServer = virtualServerService.GetVirtualServerDetails(nID);
            ServerNameTextBox.Text = virtualServer.Name;
            TimeZoneDropDownList.SelectedValue = virtualServer.TimeZone;
            WildmatEditor.Wildmat = virtualServer.AllowedNewsgroups;
            DirectoryBrowser.Path = virtualServer.RootDirectory;
            // The directory browser is marked required only in edit mode.
            DirectoryBrowser.Required = true;
            SslCertificateDropDownList.SelectedValue = virtualServer.SslCertificate;
            Page.Title = "Edit Server";
        } else {
            TimeZoneDropDownList.SelectedValue = TimeZone.CurrentTimeZone.StandardName;
            Page.Title = "Add Server";
        }
    }

    #endregion

    #region Controls event handlers

    protected void CancelButton_Click(object sender, EventArgs e)
    {
        Response.Redirect("Default.aspx", true);
    }

    protected void OKButton_Click(object sender, EventArgs e)
    {
        VirtualServerService virtualServerService = new VirtualServerService();
        VirtualServer virtualServer = new VirtualServer();

        string strID = Request["id"];
        int nID;
        bool bNew = false;
        // The server object is built from scratch, so only the ID and the fields set below are
        // sent to UpdateServer.
        if (strID != null && int.TryParse(strID, out nID)) {
            virtualServer.ID = nID;
        } else {
            bNew = true;
        }

        virtualServer.Name = ServerNameTextBox.Text;
        virtualServer.TimeZone = TimeZoneDropDownList.SelectedValue;
        virtualServer.AllowedNewsgroups = WildmatEditor.Wildmat;
        virtualServer.RootDirectory = DirectoryBrowser.Path;
        virtualServer.SslCertificate = SslCertificateDropDownList.SelectedValue;
        
        // UpdateServer returns the ID, which a new server needs before StartServer can be called.
        virtualServer.ID = virtualServerService.UpdateServer(virtualServer);
        if (bNew)
            virtualServerService.StartServer(virtualServer.ID);

        Response.Redirect("Default.aspx", true);
    }

    #endregion
}
