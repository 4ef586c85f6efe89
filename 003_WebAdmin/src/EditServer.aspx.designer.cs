public partial class VirtualServers_EditServer
{
    protected global::System.Web.UI.WebControls.TextBox ServerNameTextBox;
    protected global::System.Web.UI.WebControls.RequiredFieldValidator NameRequiredFieldValidator;
    protected global::System.Web.UI.WebControls.DropDownList TimeZoneDropDownList;
    protected global::System.Web.UI.WebControls.RequiredFieldValidator TimeZoneRequiredFieldValidator;
    protected global::Controls_WildmatEditor WildmatEditor;
    protected global::Controls_DirectoryBrowser DirectoryBrowser;
    protected global::System.Web.UI.WebControls.DropDownList SslCertificateDropDownList;
    protected global::System.Web.UI.WebControls.Button OKButton;
    protected global::System.Web.UI.WebControls.Button CancelButton;
}
