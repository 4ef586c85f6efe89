public partial class Storage_TradIndex
{
    protected global::Controls_DirectoryBrowser directoryBrowser;
    protected global::Infragistics.WebUI.UltraWebGrid.UltraWebGrid UltraWebGrid;
    protected global::System.Web.UI.WebControls.ObjectDataSource ObjectDataSource;
    protected global::System.Web.UI.WebControls.Button saveButton;
}
