public partial class Licenses_Default
{
    protected global::System.Web.UI.WebControls.TextBox LicenseTextBox;
}
