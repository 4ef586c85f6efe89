public partial class NewsFeeds_Default
{
    protected global::System.Web.UI.WebControls.TextBox XrefMasterTextBox;
}
