public partial class Expiry_EditRule
{
    protected global::Controls_WildmatEditor WildmatEditor;
    protected global::System.Web.UI.WebControls.TextBox MaxAgeTextBox;
}
