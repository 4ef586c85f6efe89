public partial class Error_Default
{
    protected global::System.Web.UI.HtmlControls.HtmlAnchor SupportLink;
}
