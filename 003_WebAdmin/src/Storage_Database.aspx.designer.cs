public partial class Storage_Database
{
    protected global::System.Web.UI.WebControls.RadioButton SupportedDatabaseRadioButton;
    protected global::System.Web.UI.WebControls.DropDownList SupportedDatabaseDropDownList;
    protected global::System.Web.UI.WebControls.RadioButton UnsupportedDatabaseRadioButton;
    protected global::System.Web.UI.WebControls.TextBox UnsupportedDatabaseTextBox;
    protected global::System.Web.UI.WebControls.TextBox ConnectionStringTextBox;
    protected global::System.Web.UI.WebControls.TextBox NamedParameterPrefixTextBox;
    protected global::System.Web.UI.WebControls.TextBox AutomaticMaintenanceIntervalTextBox;
    protected global::Infragistics.WebUI.UltraWebGrid.UltraWebGrid UltraWebGrid;
}
