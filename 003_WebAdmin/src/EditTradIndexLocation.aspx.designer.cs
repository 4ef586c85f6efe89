public partial class Storage_EditTradIndexLocation
{
    protected global::Controls_WildmatEditor wildmatEditor;
    protected global::Controls_DirectoryBrowser directoryBrowser;
}
