public partial class Filtering_EditRule
{
    protected global::System.Web.UI.WebControls.DropDownList RuleTypeDropDownList;
    protected global::System.Web.UI.WebControls.PlaceHolder PlaceHolder;
}
