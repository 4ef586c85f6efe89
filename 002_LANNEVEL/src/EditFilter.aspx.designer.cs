public partial class Filtering_EditFilter
{
    protected global::System.Web.UI.WebControls.TextBox NameTextBox;
    protected global::System.Web.UI.WebControls.RadioButton RejectRadioButton;
    protected global::System.Web.UI.WebControls.RadioButton ActionsRadioButton;
    protected global::System.Web.UI.WebControls.TextBox MessageTextBox;
    protected global::Infragistics.WebUI.UltraWebGrid.UltraWebGrid RulesUltraWebGrid;
    protected global::Infragistics.WebUI.UltraWebGrid.UltraWebGrid ActionsUltraWebGrid;
}
