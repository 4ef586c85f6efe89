public partial class Storage_EditLafsLocation
{
    protected global::Controls_WildmatEditor wildmatEditor;
    protected global::Controls_DirectoryBrowser directoryBrowser;
    protected global::System.Web.UI.WebControls.TextBox SizeTextBox;
    protected global::System.Web.UI.WebControls.TextBox MinArticleSizeTextBox;
}
