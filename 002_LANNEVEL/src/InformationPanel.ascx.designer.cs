public partial class InformationPanel
{
    protected global::System.Web.UI.WebControls.Image InformationImage;
    protected global::System.Web.UI.WebControls.Literal TitleLiteral;
    protected global::System.Web.UI.WebControls.Literal BodyLiteral;
}
