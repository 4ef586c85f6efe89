public partial class login
{
    protected global::System.Web.UI.WebControls.Literal Reason;
    protected global::InformationPanel AdminInformationPanel;
}
