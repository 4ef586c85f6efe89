/*
 * Loads the outbound proxy settings into the form on first request. On submit it saves them all
 * back, then returns to the general settings page.
 */
using System;
using System.Linq;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;

public partial class General_Proxy : System.Web.UI.Page
{
    protected void Page_Load(object sender, EventArgs e)
    {
        if (!this.Page.IsPostBack)
        {
            GeneralService service = new GeneralService();

            ServerTextBox.Text = service.GetProxyAddress();
            // A stored port of 0 is shown as 8080.
            PortTextBox.Text = (service.GetProxyPort() == 0 ? "8080" : service.GetProxyPort().ToString());
            // Exclusions are shown one per line; a null list shows as an empty box.
            ExcludeListTextBox.Text = string.Join("\r\n", service.GetProxyExcludeList() ?? new string[] { });
            BypassOnLocalCheckBox.Checked = service.GetBypassProxyOnLocal();

            UsernameTextBox.Text = service.GetProxyUsername();
            DomainTextBox.Text = service.GetProxyDomain();
        }
    }

    protected void SaveButton_Click(object sender, EventArgs e)
    {
        GeneralService service = new GeneralService();
        
        service.UpdateProxyAddress(ServerTextBox.Text);
        // int.Parse throws on an empty or non-numeric port.
        service.UpdateProxyPort(int.Parse(PortTextBox.Text));
        
        // One entry per non-empty line; an empty box stores null instead of a list.
        service.UpdateProxyExcludeList(!string.IsNullOrEmpty(ExcludeListTextBox.Text) ? ExcludeListTextBox.Text.Split("\r\n".ToCharArray(), StringSplitOptions.RemoveEmptyEntries) : null);
        service.UpdateBypassProxyOnLocal(BypassOnLocalCheckBox.Checked);

        service.UpdateProxyUsername(UsernameTextBox.Text);
        service.UpdateProxyDomain(DomainTextBox.Text);

        // A blank password box keeps the stored password, so the form can be saved without
        // retyping it.
        if (!string.IsNullOrEmpty(PasswordTextBox.Text))
        {
            service.UpdateProxyPassword(PasswordTextBox.Text);
        }

        Response.Redirect(this.ResolveClientUrl("~/General/Default.aspx"), true);
    }
}
