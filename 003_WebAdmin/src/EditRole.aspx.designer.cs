public partial class Users_EditRole
{
    protected global::System.Web.UI.WebControls.TextBox groupNameTextBox;
    protected global::System.Web.UI.WebControls.RequiredFieldValidator RequiredFieldValidator;
    protected global::System.Web.UI.WebControls.CheckBox defaultCheckBox;
    protected global::System.Web.UI.HtmlControls.HtmlGenericControl saveRequired;
    protected global::System.Web.UI.HtmlControls.HtmlGenericControl availableMembers;
    protected global::Infragistics.WebUI.UltraWebGrid.UltraWebGrid membersWebGrid;
    protected global::LANNEVEL.BrariZo.Web.UI.ObjectDataSource ObjectDataSource1;
    protected global::System.Web.UI.WebControls.Button saveButton;
}
