public partial class Logging_Default
{
    protected global::System.Web.UI.WebControls.ListBox DateListBox;
    protected global::System.Web.UI.WebControls.HyperLink DownloadHyperLink;
    protected global::Infragistics.WebUI.UltraWebGrid.UltraWebGrid UltraWebGrid;
    protected global::System.Web.UI.WebControls.ObjectDataSource ObjectDataSource;
}
