/*
 * Shows and saves outgoing e-mail settings, and sends a test message through a client callback. On
 * first request the page loads the settings into its fields. Saving rereads the settings,
 * overwrites each field from the form and stores them. The callback stores the address in
 * RaiseCallbackEvent, which runs before GetCallbackResult sends to that address.
 */
using System;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using LANNEVEL.BrariZo.Common;

public partial class Email_Default : System.Web.UI.Page, ICallbackEventHandler
{
    protected void Page_Load(object sender, EventArgs e)
    {
        if (!this.Page.IsPostBack)
        {
            EmailService service = new EmailService();
            EmailSettings settings = service.GetEmailSettings();

            ServerTextBox.Text = settings.Server;
            PortTextBox.Text = settings.Port.ToString();
            UsernameTextBox.Text = settings.Username;
            PasswordTextBox.Text = settings.Password;
            FromAddressTextBox.Text = settings.FromAddress;
        }
    }

    protected void SaveButton_Click(object sender, EventArgs e)
    {
        EmailService service = new EmailService();
        EmailSettings settings = service.GetEmailSettings();

        settings.Server = ServerTextBox.Text;
        // int.Parse throws on an empty or non-numeric port.
        settings.Port = int.Parse(PortTextBox.Text);
        settings.Username = UsernameTextBox.Text;

        // A blank password box, or no username, keeps the stored password instead of clearing it.
        if (!string.IsNullOrEmpty(settings.Username) && !string.IsNullOrEmpty(PasswordTextBox.Text))
        {
            settings.Password = PasswordTextBox.Text;
        }

        settings.FromAddress = FromAddressTextBox.Text;

        service.UpdateEmailSettings(settings);
        
        Response.Redirect(this.ResolveClientUrl("~/General/Default.aspx"), true);
    }

    #region ICallbackEventHandler Members

    string _strTestAddress;

    public string GetCallbackResult()
    {
        // Failures are returned as message text, so the browser shows them instead of the callback
        // failing.
        try
        {
            CoreService.Current.SendMail(_strTestAddress, "BrariZo e-mail configuration test", "Congratulations, your e-mail settings are configured correctly and your BrariZo server can successfully send e-mails.");
            return "E-mail sent successfully";
        }
        catch (Exception exception)
        {
            return "Error sending e-mail: " + exception.Message;
        }
    }

    public void RaiseCallbackEvent(string eventArgument)
    {
        _strTestAddress = eventArgument;
    }

    #endregion
}
