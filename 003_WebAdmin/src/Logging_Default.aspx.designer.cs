public partial class Logging_Default
{
    protected global::System.Web.UI.WebControls.TextBox LogPathTextBox;
    protected global::System.Web.UI.WebControls.TextBox MaxLogsTextBox;
    protected global::System.Web.UI.WebControls.CheckBox ClientHostCheckBox;
    protected global::System.Web.UI.WebControls.CheckBox PasswordsCheckBox;
}
