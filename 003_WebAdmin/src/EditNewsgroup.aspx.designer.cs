public partial class Newsgroups_EditNewsgroup
{
    protected global::System.Web.UI.WebControls.TextBox nameTextBox;
    protected global::System.Web.UI.WebControls.RegularExpressionValidator RegularExpressionValidator;
    protected global::System.Web.UI.WebControls.RequiredFieldValidator RequiredFieldValidator;
    protected global::System.Web.UI.WebControls.TextBox friendlyNameTextBox;
    protected global::System.Web.UI.WebControls.TextBox descriptionTextBox;
    protected global::System.Web.UI.WebControls.RadioButton activeRadioButton;
    protected global::System.Web.UI.WebControls.RadioButton moderatedRadioButton;
    protected global::System.Web.UI.WebControls.RadioButton archivedRadioButton;
    protected global::System.Web.UI.WebControls.RadioButton forumRadioButton;
    protected global::System.Web.UI.WebControls.RadioButton blogRadioButton;
    protected global::System.Web.UI.WebControls.RadioButton mediaLibraryRadioButton;
    protected global::System.Web.UI.WebControls.RadioButton binariesRadioButton;
    protected global::System.Web.UI.WebControls.Button saveButton;
    protected global::System.Web.UI.HtmlControls.HtmlGenericControl deleteOptions;
    protected global::System.Web.UI.WebControls.Button deleteButton;
    protected global::System.Web.UI.WebControls.Button deleteWithMoveButton;
    protected global::Controls_WildmatEditor wildmatEditor;
    protected global::System.Web.UI.WebControls.CustomValidator moveValidator;
}
