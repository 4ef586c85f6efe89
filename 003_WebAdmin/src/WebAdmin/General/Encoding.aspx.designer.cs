namespace WebAdmin.General
{
    public partial class Encoding
    {
        protected global::System.Web.UI.WebControls.HyperLink HyperLink1;
        protected global::Infragistics.WebUI.UltraWebGrid.UltraWebGrid UltraWebGrid;
        protected global::System.Web.UI.WebControls.ObjectDataSource ObjectDataSource;
    }
}
