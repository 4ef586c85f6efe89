namespace WebAdmin.General
{
    public partial class EditEncoding
    {
        protected global::Controls_WildmatEditor WildmatEditor;
        protected global::System.Web.UI.WebControls.TextBox EncodingTextBox;
    }
}
