public partial class Default
{
    protected global::System.Web.UI.WebControls.DataList LinkRepeater;
}
