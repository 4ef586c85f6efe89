public partial class Users_EditPermission
{
    protected global::System.Web.UI.WebControls.TextBox permissionNameTextBox;
    protected global::Controls_WildmatEditor wildmatEditor;
    protected global::System.Web.UI.WebControls.CheckBox readCheckBox;
    protected global::System.Web.UI.WebControls.CheckBox postCheckBox;
    protected global::System.Web.UI.WebControls.CheckBox replyCheckBox;
    protected global::System.Web.UI.WebControls.CheckBox feedCheckBox;
    protected global::Infragistics.WebUI.UltraWebGrid.UltraWebGrid newsgroupPermissionsWebGrid;
    protected global::Infragistics.WebUI.UltraWebGrid.UltraWebGrid membersWebGrid;
}
