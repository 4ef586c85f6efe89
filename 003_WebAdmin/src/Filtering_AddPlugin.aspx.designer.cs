public partial class Filtering_AddPlugin
{
    protected global::System.Web.UI.WebControls.DropDownList TypeDropDownList;
    protected global::Controls_DirectoryBrowser FileNameDirectoryBrowser;
    protected global::System.Web.UI.HtmlControls.HtmlGenericControl References;
    protected global::Controls_DirectoryBrowser AssemblyReferenceDirectoryBrowser;
    protected global::System.Web.UI.WebControls.Button AddFileReferenceButton;
    protected global::System.Web.UI.WebControls.DropDownList GACDropDownList;
    protected global::System.Web.UI.WebControls.Button AddGACReferenceButton;
    protected global::System.Web.UI.WebControls.ListBox ReferencesListBox;
    protected global::System.Web.UI.HtmlControls.HtmlInputHidden ReferencesField;
    protected global::System.Web.UI.HtmlControls.HtmlGenericControl SelectType;
    protected global::Infragistics.WebUI.UltraWebGrid.UltraWebGrid TypeListUltraWebGrid;
    protected global::System.Web.UI.HtmlControls.HtmlGenericControl ErrorText;
}
