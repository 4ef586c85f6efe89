public partial class Delete_EditRule
{
    protected global::Controls_WildmatEditor WildmatEditor;
    protected global::System.Web.UI.WebControls.DropDownList CancelDropDownList;
    protected global::System.Web.UI.WebControls.DropDownList ReplacesDropDownList;
    protected global::System.Web.UI.WebControls.DropDownList SupersedesDropDownList;
}
