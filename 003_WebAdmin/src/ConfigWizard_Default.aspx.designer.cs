public partial class ConfigWizard_Default
{
    protected global::System.Web.UI.WebControls.Wizard Wizard;
    protected global::Controls_DirectoryBrowser MessageStorageDirectoryBrowser;
    protected global::Controls_DirectoryBrowser SettingsStorageDirectoryBrowser;
    protected global::System.Web.UI.WebControls.TextBox SMTPServerTextBox;
    protected global::System.Web.UI.WebControls.RequiredFieldValidator SMTPServerRequiredFieldValidator;
    protected global::System.Web.UI.WebControls.TextBox EmailAddressTextBox;
    protected global::System.Web.UI.WebControls.RequiredFieldValidator EmailAddressRequiredFieldValidator;
    protected global::System.Web.UI.WebControls.TextBox SMTPUsernameTextBox;
    protected global::System.Web.UI.WebControls.TextBox SMTPPasswordTextBox;
    protected global::System.Web.UI.WebControls.TextBox ServerNameTextBox;
    protected global::System.Web.UI.WebControls.RequiredFieldValidator ServerNameRequiredFieldValidator;
    protected global::System.Web.UI.WebControls.TextBox AdminUsernameTextBox;
    protected global::System.Web.UI.WebControls.RequiredFieldValidator AdminUsernameRequiredFieldValidator;
    protected global::System.Web.UI.WebControls.TextBox AdminPasswordTextBox;
    protected global::System.Web.UI.WebControls.RequiredFieldValidator AdminPasswordRequiredFieldValidator;
    protected global::System.Web.UI.WebControls.DropDownList IPAddressDropDownList;
    protected global::System.Web.UI.WebControls.TextBox NNTPPortTextBox;
    protected global::System.Web.UI.WebControls.CustomValidator NNTPPortValidator;
    protected global::System.Web.UI.WebControls.TextBox HTTPPortTextBox;
    protected global::System.Web.UI.WebControls.CustomValidator HTTPPortValidator;
    protected global::Infragistics.WebUI.UltraWebGrid.UltraWebGrid NewsgroupsUltraWebGrid;
    protected global::System.Web.UI.WebControls.RequiredFieldValidator NewsgroupNameRequiredFieldValidator;
    protected global::System.Web.UI.WebControls.RegularExpressionValidator NewsgroupNameRegularExpressionValidator;
    protected global::System.Web.UI.WebControls.HyperLink NewsreaderLink;
    protected global::System.Web.UI.WebControls.HyperLink WebBrowserLink;
}
