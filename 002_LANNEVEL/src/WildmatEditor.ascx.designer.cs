public partial class Controls_WildmatEditor
{
    protected global::System.Web.UI.HtmlControls.HtmlGenericControl container;
    protected global::Infragistics.WebUI.UltraWebNavigator.UltraWebTree heirarchyWebTree;
    protected global::System.Web.UI.HtmlControls.HtmlGenericControl iframe;
    protected global::System.Web.UI.WebControls.TextBox wildmatTextBox;
    protected global::System.Web.UI.HtmlControls.HtmlImage dropdownImage;
    protected global::System.Web.UI.WebControls.RequiredFieldValidator RequiredFieldValidator;
}
