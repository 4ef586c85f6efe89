public partial class Error_Exception
{
    protected global::System.Web.UI.WebControls.Literal ErrorLiteral;
    protected global::System.Web.UI.WebControls.Literal HelpLiteral;
    protected global::System.Web.UI.WebControls.Button Button1;
}
