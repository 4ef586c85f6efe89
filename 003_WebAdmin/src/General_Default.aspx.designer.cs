public partial class General_Default
{
    protected global::System.Web.UI.WebControls.DataList LinkRepeater;
}
