public partial class login
{
    protected global::System.Web.UI.WebControls.Label Reason;
    protected global::InformationPanel AdminInformationPanel;
}
