public partial class Moderation_ReviewArticle
{
    protected global::System.Web.UI.WebControls.Literal SubjectLiteral;
    protected global::System.Web.UI.WebControls.Literal AuthorLiteral;
    protected global::System.Web.UI.WebControls.Literal NewsgroupsLiteral;
    protected global::LANNEVEL.BrariZo.Web.UI.ArticleDisplay ArticleDisplay;
    protected global::System.Web.UI.WebControls.TextBox EmailToTextBox;
    protected global::System.Web.UI.WebControls.TextBox EmailSubjectTextBox;
    protected global::System.Web.UI.WebControls.TextBox EmailBodyTextBox;
    protected global::System.Web.UI.WebControls.CheckBox SendEmailCheckBox;
}
