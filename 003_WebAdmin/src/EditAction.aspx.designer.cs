public partial class Filtering_EditAction
{
    protected global::System.Web.UI.WebControls.DropDownList ActionTypeDropDownList;
    protected global::System.Web.UI.WebControls.PlaceHolder PlaceHolder;
}
