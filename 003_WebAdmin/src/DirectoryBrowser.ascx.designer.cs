public partial class Controls_DirectoryBrowser
{
    protected global::System.Web.UI.WebControls.TextBox pathTextBox;
    protected global::System.Web.UI.HtmlControls.HtmlImage dropdownImage;
    protected global::System.Web.UI.WebControls.RequiredFieldValidator RequiredFieldValidator;
    protected global::System.Web.UI.HtmlControls.HtmlGenericControl container;
    protected global::System.Web.UI.HtmlControls.HtmlGenericControl iframe;
    protected global::Infragistics.WebUI.UltraWebNavigator.UltraWebTree heirarchyWebTree;
}
