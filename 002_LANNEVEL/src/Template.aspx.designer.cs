public partial class Web_Template
{
    protected global::Controls_DirectoryBrowser DirectoryBrowser;
    protected global::System.Web.UI.WebControls.HiddenField OriginalLocation;
    protected global::System.Web.UI.WebControls.ListBox TemplatesListBox;
}
