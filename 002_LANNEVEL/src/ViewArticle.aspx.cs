/*
 * Shows one article, looked up by the id query value, with its subject, author, body and the
 * newsgroups it is linked to. The user can delete it, or add it to or remove it from a newsgroup
 * through client callbacks. Each step wraps the query id in angle brackets before passing it on.
 * For each callback ASP.NET calls RaiseCallbackEvent and then GetCallbackResult, and the argument
 * passes between the two through _strCallbackEvent.
 */
using System;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using LANNEVEL.BrariZo.Removal;
using LANNEVEL.BrariZo.Web.UI;
using LANNEVEL.BrariZo.Web;

public class Delete_ViewArticle : System.Web.UI.Page, ICallbackEventHandler
{
    /// <summary>
    /// Holds the current callback's argument until GetCallbackResult reads it.
    /// </summary>
    string _strCallbackEvent;

    protected System.Web.UI.WebControls.Literal SubjectLiteral;
    protected System.Web.UI.WebControls.Literal AuthorLiteral;
    protected LANNEVEL.BrariZo.Web.UI.ArticleDisplay ArticleDisplay;
    protected System.Web.UI.WebControls.ListBox NewsgroupsListBox;
    protected System.Web.UI.WebControls.Button RemoveButton;
    protected Controls_WildmatEditor WildmatEditor;
    protected System.Web.UI.WebControls.Button AddButton;
    protected System.Web.UI.WebControls.Button DeleteButton;

    protected void Page_Load(object sender, EventArgs e)
    {
        if (!Page.IsPostBack)
        {
            string strID = Request["id"];
            // A missing id, or an id that finds no article, sends the user back to the delete
            // page.
            if (string.IsNullOrEmpty(strID))
            {
                Response.Redirect(ResolveClientUrl("~/Delete/Default.aspx"), true);
                return;
            }

            // The ID we get from the query string doesn't have the surrounding <>, so reconstitute
            // them here.
            strID = "<" + strID + ">";

            ArticlesService oService = new ArticlesService();
            Article oArticle = oService.GetArticleByID(strID);
            if (oArticle == null)
            {
                Response.Redirect(ResolveClientUrl("~/Delete/Default.aspx"), true);
                return;
            }

            // Literal controls render their text as-is, so the subject and author are HTML-encoded
            // first.
            SubjectLiteral.Text = HttpUtility.HtmlEncode(oArticle.Subject);
            AuthorLiteral.Text = HttpUtility.HtmlEncode(oArticle.Author.FullAuthor);

            foreach (LANNEVEL.BrariZo.Common.NewsArticleNewsgroupLink oLink in oArticle.RawArticle.LinkedNewsgroups)
            {
                NewsgroupsListBox.Items.Add(oLink.Newsgroup.Name);
            }

            ArticleDisplay.Article = oArticle.RawArticle;
        }
    }

    protected void DeleteButton_Click(object sender, EventArgs e)
    {
        // Example: an id of abc becomes <abc>.
        string strID = "<" + Request["id"] + ">";

        RemovalService oService = new RemovalService();
        oService.DeleteArticle(strID);

        Response.Redirect(ResolveClientUrl("~/Delete/Default.aspx"), true);
    }

    #region ICallbackEventHandler Members

    public string GetCallbackResult()
    {
        // The argument must be a command and a newsgroup name separated by one space. For example,
        // "add alt.test" splits into "add" and "alt.test", while a name containing a space gives
        // three parts and is rejected.
        string[] oCommand = _strCallbackEvent.Split(' ');

        string strID = "<" + Request["id"] + ">";

        RemovalService oService = new RemovalService();

        if (oCommand.Length != 2)
        {
            throw new Exception("Invalid newsgroup name.");
        }

        string strCommand = oCommand[0];
        string strNewsgroupName = oCommand[1];

        // Only "remove" and "add" are accepted, matched case-sensitively; "Success" is returned
        // only after the service call returns.
        if (strCommand == "remove")
        {
            oService.RemoveArticleFromNewsgroup(strID, strNewsgroupName);
        }
        else if (strCommand == "add")
        {
            oService.AddArticleToNewsgroup(strID, strNewsgroupName);
        }
        else
        {
            throw new Exception("Unknown command '" + strCommand + "'");
        }

        return "Success";
    }

    public void RaiseCallbackEvent(string eventArgument)
    {
        // store the callback event in our member variable
        _strCallbackEvent = eventArgument;
    }

    #endregion
}
