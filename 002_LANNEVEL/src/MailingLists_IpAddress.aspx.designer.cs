public partial class MailingLists_IpAddress
{
    protected global::Infragistics.WebUI.UltraWebGrid.UltraWebGrid bindingsWebGrid;
    protected global::System.Web.UI.HtmlControls.HtmlGenericControl hostAdmin;
    protected global::System.Web.UI.HtmlControls.HtmlGenericControl serverAdmin;
}
