public partial class Blogging_Default
{
    protected global::System.Web.UI.WebControls.TextBox NumMessagesTextBox;
    protected global::System.Web.UI.WebControls.DropDownList TitleTypeDropDownList;
    protected global::System.Web.UI.WebControls.RadioButton TextFormatRadioButton;
    protected global::System.Web.UI.WebControls.RadioButton ApplicationFormatRadioButton;
}
