public partial class Users_UserList
{
    protected global::System.Web.UI.WebControls.HyperLink HyperLink1;
    protected global::System.Web.UI.WebControls.TextBox UsernameTextBox;
    protected global::System.Web.UI.WebControls.TextBox EmailAddressTextBox;
    protected global::System.Web.UI.WebControls.Button SearchButton;
    protected global::System.Web.UI.WebControls.CheckBox ShowHideIPAddress;
    protected global::Infragistics.WebUI.UltraWebGrid.UltraWebGrid UltraWebGrid1;
    protected global::LANNEVEL.BrariZo.Web.UI.ObjectDataSource ObjectDataSource1;
}
