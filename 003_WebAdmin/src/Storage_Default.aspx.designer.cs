public partial class Storage_Default
{
    protected global::System.Web.UI.WebControls.DropDownList SelectedProviderDropDownList;
    protected global::System.Web.UI.WebControls.DataList LinkRepeater;
}
