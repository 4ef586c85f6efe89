public partial class EventLog_Default
{
    protected global::Infragistics.WebUI.UltraWebGrid.UltraWebGrid UltraWebGrid;
    protected global::System.Web.UI.WebControls.ObjectDataSource ObjectDataSource;
}
