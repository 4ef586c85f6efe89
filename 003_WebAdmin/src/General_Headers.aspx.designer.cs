public partial class General_Headers
{
    protected global::System.Web.UI.WebControls.TextBox MaxArticleSizeTextBox;
    protected global::System.Web.UI.WebControls.DropDownList MaxArticleSizeUnitDropDownList;
    protected global::System.Web.UI.WebControls.TextBox PathTextBox;
    protected global::System.Web.UI.WebControls.CheckBox NNTPPostingHostCheckBox;
    protected global::Controls_WildmatEditor WeakHeaderWildmatEditor;
    protected global::Controls_DirectoryBrowser PGPDirectoryBrowser;
}
