public partial class NewsFeeds_EditPushFeed
{
    protected global::System.Web.UI.WebControls.RadioButton IHaveRadioButton;
    protected global::System.Web.UI.WebControls.RadioButton PostRadioButton;
    protected global::System.Web.UI.WebControls.CheckBox KeepOriginalHeadersCheckBox;
    protected global::System.Web.UI.WebControls.CheckBox NumberingServerCheckBox;
    protected global::Controls_WildmatEditor WildmatEditor;
    protected global::System.Web.UI.WebControls.TextBox PathTextBox;
    protected global::System.Web.UI.WebControls.Button DetectPathButton;
    protected global::System.Web.UI.WebControls.TextBox WorkerCountTextBox;
    protected global::System.Web.UI.WebControls.TextBox RetryLimitTextBox;
    protected global::System.Web.UI.WebControls.TextBox RetryDelayTextBox;
    protected global::System.Web.UI.WebControls.Button PushAllButton;
    protected global::System.Web.UI.WebControls.Button saveButton;
}
