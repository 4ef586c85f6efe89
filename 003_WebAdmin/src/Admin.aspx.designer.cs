public partial class General_Admin
{
    protected global::Infragistics.WebUI.UltraWebGrid.UltraWebGrid bindingsWebGrid;
    protected global::System.Web.UI.WebControls.DropDownList SslCertificateDropDownList;
}
