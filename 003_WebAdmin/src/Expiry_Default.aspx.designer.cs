public partial class Expiry_Default
{
    protected global::System.Web.UI.WebControls.HyperLink HyperLink1;
    protected global::Infragistics.WebUI.UltraWebGrid.UltraWebGrid UltraWebGrid1;
    protected global::LANNEVEL.BrariZo.Web.UI.ObjectDataSource ObjectDataSource;
    protected global::System.Web.UI.WebControls.CheckBox AutoExpireCheckBox;
    protected global::System.Web.UI.WebControls.TextBox ExpiryIntervalTextBox;
    protected global::System.Web.UI.WebControls.RequiredFieldValidator ExpiryIntervalRequiredFieldValidator;
    protected global::System.Web.UI.WebControls.RegularExpressionValidator ExpiryIntervalRegularExpressionValidator;
    protected global::System.Web.UI.WebControls.Button Button1;
    protected global::System.Web.UI.WebControls.Button saveButton;
}
