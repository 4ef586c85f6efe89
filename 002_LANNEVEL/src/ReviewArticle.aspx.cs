/*
 * Shows one article waiting for moderation in a newsgroup, together with an optional reply email,
 * and then approves or rejects that article. The newsgroup and id come from the request on the
 * first load and again in each button handler. Each handler fetches the article again, passes the
 * email or null to the service, and returns to the queue page.
 */
using System;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;

using LANNEVEL.BrariZo.Common;
using LANNEVEL.BrariZo.CoreCommands;
using LANNEVEL.BrariZo.Removal;
using LANNEVEL.BrariZo.Moderation;
using LANNEVEL.BrariZo.Web.UI;
using LANNEVEL.BrariZo.Web;

public partial class Moderation_ReviewArticle : System.Web.UI.Page
{
    protected void Page_Load(object sender, EventArgs e)
    {
        if (!this.Page.IsPostBack)
        {
            string strNewsgroup = Request["newsgroup"];
            // int.Parse throws when id is missing or not a number, so the page fails before it
            // queries anything.
            int iArticleId = int.Parse(Request["id"]);

            ModerationService service = new ModerationService();
            Article article = service.GetModerationQueueDetails(strNewsgroup,iArticleId);

            // The subject, author and newsgroups are HTML-encoded because literals render their
            // text as markup.
            this.SubjectLiteral.Text = HttpUtility.HtmlEncode(article.Subject);
            this.AuthorLiteral.Text = HttpUtility.HtmlEncode(article.Author.FullAuthor);
            this.NewsgroupsLiteral.Text = HttpUtility.HtmlEncode(article.RawArticle.Newsgroups);
            this.ArticleDisplay.Article = article.RawArticle;
            this.EmailToTextBox.Text = article.Author.Email;
            this.EmailSubjectTextBox.Text = "Re: " + article.Subject;
        }
    }

    /// <summary>
    /// Create an email if requested
    /// </summary>
    /// <returns></returns>
    private Email GetEmail()
    {
        // Null means no reply is sent. Approve and Reject both receive the result of this method.
        if (SendEmailCheckBox.Checked == false)
            return null;
        Email email = new Email();
        email.To = EmailToTextBox.Text;
        email.Subject = EmailSubjectTextBox.Text;
        // The sender address is taken from the core module's settings, not from the form.
        email.From = ((CommonSettings)CoreService.Current.GetModuleSettings(typeof(LANNEVEL.BrariZo.CoreCommands.CoreCommands))).SMTPFromAddress;
        email.Body = EmailBodyTextBox.Text;
        return email;
    }

    protected void ApproveButton_Click(object sender, EventArgs e)
    {
        // The handler reads the query values again and reloads the article to get the ID that the
        // service expects.
        string strNewsgroup = Request["newsgroup"];
        int iArticleId = int.Parse(Request["id"]);

        ModerationService service = new ModerationService();
        Article article = service.GetModerationQueueDetails(strNewsgroup, iArticleId);

        service.Approve(article.ID, GetEmail());

        // Passing true ends the current response after the redirect.
        Response.Redirect(this.ResolveClientUrl("~/Moderation/Queue.aspx"), true);
    }

    protected void RejectButton_Click(object sender, EventArgs e)
    {
        string strNewsgroup = Request["newsgroup"];
        int iArticleId = int.Parse(Request["id"]);

        ModerationService service = new ModerationService();
        Article article = service.GetModerationQueueDetails(strNewsgroup, iArticleId);

        service.Reject(article.ID, GetEmail());
        Response.Redirect(this.ResolveClientUrl("~/Moderation/Queue.aspx"), true);
    }
}
