public partial class Modules_Default
{
    protected global::System.Web.UI.HtmlControls.HtmlGenericControl Unlicensed;
    protected global::Infragistics.WebUI.UltraWebGrid.UltraWebGrid UltraWebGrid;
    protected global::Controls_DirectoryBrowser DirectoryBrowser;
}
