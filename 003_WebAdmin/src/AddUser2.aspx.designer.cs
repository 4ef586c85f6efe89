public partial class Users_Default2
{
    protected global::System.Web.UI.WebControls.RadioButton brarizoAuthRadioButton;
    protected global::System.Web.UI.WebControls.RadioButton windowsAuthRadioButton;
    protected global::System.Web.UI.WebControls.RadioButton windowsUserGroupRadioButton;
    protected global::System.Web.UI.WebControls.TextBox usernameTextBox;
    protected global::System.Web.UI.WebControls.TextBox passwordTextBox;
    protected global::Infragistics.WebUI.WebDataInput.WebMaskEdit netAddressWebMaskEdit;
    protected global::Infragistics.WebUI.WebDataInput.WebMaskEdit subnetMaskWebMaskEdit;
    protected global::System.Web.UI.WebControls.TextBox hostNameTextBox;
    protected global::System.Web.UI.WebControls.CheckBox EnableProfileCheckBox;
    protected global::System.Web.UI.WebControls.TextBox displayNameTextBox;
    protected global::System.Web.UI.WebControls.TextBox publicEmailAddressTextBox;
    protected global::System.Web.UI.WebControls.TextBox realNameTextBox;
    protected global::System.Web.UI.WebControls.TextBox realEmailAddressTextBox;
    protected global::System.Web.UI.WebControls.RadioButton gravatarRadioButton;
    protected global::System.Web.UI.WebControls.RadioButton avatarRadioButton;
    protected global::System.Web.UI.WebControls.TextBox avatarTextBox;
    protected global::System.Web.UI.WebControls.TextBox homepageTextBox;
    protected global::System.Web.UI.WebControls.TextBox roleTextBox;
    protected global::System.Web.UI.WebControls.TextBox descriptionTextBox;
    protected global::System.Web.UI.WebControls.TextBox signatureTextBox;
    protected global::Infragistics.WebUI.UltraWebGrid.UltraWebGrid RolesUltraWebGrid;
}
