public partial class General_Proxy
{
    protected global::System.Web.UI.WebControls.TextBox ServerTextBox;
    protected global::System.Web.UI.WebControls.TextBox PortTextBox;
    protected global::System.Web.UI.WebControls.CheckBox BypassOnLocalCheckBox;
    protected global::System.Web.UI.WebControls.TextBox ExcludeListTextBox;
    protected global::System.Web.UI.WebControls.TextBox UsernameTextBox;
    protected global::System.Web.UI.WebControls.TextBox DomainTextBox;
    protected global::System.Web.UI.WebControls.TextBox PasswordTextBox;
}
