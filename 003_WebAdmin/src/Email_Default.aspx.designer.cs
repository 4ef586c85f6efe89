public partial class Email_Default
{
    protected global::System.Web.UI.WebControls.TextBox ServerTextBox;
    protected global::System.Web.UI.WebControls.TextBox PortTextBox;
    protected global::System.Web.UI.WebControls.TextBox UsernameTextBox;
    protected global::System.Web.UI.WebControls.TextBox PasswordTextBox;
    protected global::System.Web.UI.WebControls.TextBox FromAddressTextBox;
}
